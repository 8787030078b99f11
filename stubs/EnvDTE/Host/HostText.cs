// Stand-in for Visual Studio's text buffers (EnvDTE.TextDocument, TextPoint, EditPoint, VirtualPoint,
// TextSelection, TextRange(s)): the text of an open file, an output pane or the command window. Points
// move with the edits; the selection is kept in step with the text view that shows the buffer (what is
// typed there is an edit of the buffer, an edit through the API shows there); undo/redo, bookmarks,
// find (plain text, wildcards, the IDE's regular expressions), indenting and a plain brace-depth smart
// format; every edit raises TextEditorEvents.LineChanged. Lines, columns and absolute offsets count
// from 1; a line break counts as one character and comes back as the document's own ("\r\n" or "\n").
// Own code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace EnvDTE.Host
{
	public class HostTextDocument : TextDocument
	{
		HostDTE dte;
		Document parent;
		string text = "";
		List<int> lineStarts = new List<int> { 0 };
		List<WeakReference> points = new List<WeakReference>();
		List<HostTextPoint> bookmarks = new List<HostTextPoint>();
		List<List<HostEdit>> undo = new List<List<HostEdit>>();
		List<List<HostEdit>> redo = new List<List<HostEdit>>();
		List<HostEdit> group;
		int groupDepth;
		HostTextSelection selection;
		TextBox view;
		string viewText = "";
		bool updatingView;
		int pushedStart = -1;
		int pushedLength = -1;

		/// <summary>A buffer with the text given (any line breaks); its parent is the document it belongs to.</summary>
		public HostTextDocument(HostDTE dte, Document parent, string text)
		{
			this.dte = dte;
			this.parent = parent;
			text = text ?? "";
			NewLine = text.Contains("\r\n") || !text.Contains("\n") ? "\r\n" : "\n";
			this.text = Normalize(text);
			RebuildLines();
			selection = new HostTextSelection(this);
		}

		/// <summary>The line break the buffer's text comes back with (the file's own).</summary>
		public string NewLine { get; set; }

		/// <summary>Counts the edits: a reader can tell that the text changed.</summary>
		public int Version { get; private set; }

		/// <summary>Raised after every edit, typed or through the API.</summary>
		public event EventHandler Changed;

		/// <summary>The text with "\n" line breaks (offsets in it are the buffer's 0-based offsets).</summary>
		public string Text { get { return text; } }

		public int Length { get { return text.Length; } }
		public int LineCount { get { return lineStarts.Count; } }
		public HostDTE DTE { get { return dte; } }
		public TextBox View { get { return view; } }

		#region TextDocument
		public TextPoint EndPoint { get { return new HostTextPoint(this, text.Length); } }
		public TextPoint StartPoint { get { return new HostTextPoint(this, 0); } }
		public int IndentSize { get { return parent != null ? parent.IndentSize : 4; } }
		public int TabSize { get { return parent != null ? parent.TabSize : 4; } }
		public string Language { get { return parent != null ? parent.Language : "Plain Text"; } }
		public Document Parent { get { return parent; } }
		public TextSelection Selection { get { return selection; } }
		public HostTextSelection HostSelection { get { return selection; } }
		public string Type { get { return "Text"; } }

		public void ClearBookmarks()
		{
			bookmarks.Clear();
		}

		/// <summary>Prints the text on the default printer, a page of lines at a time.</summary>
		public void PrintOut()
		{
			string[] lines = text.Split('\n');
			int next = 0;
			using(PrintDocument printing = new PrintDocument())
			using(Font font = new Font(FontFamily.GenericMonospace, 9f))
			{
				printing.DocumentName = parent != null ? parent.Name : "Text";
				printing.PrintPage += delegate(object sender, PrintPageEventArgs e)
				{
					float y = e.MarginBounds.Top;
					float height = font.GetHeight(e.Graphics);
					while(next < lines.Length && y + height <= e.MarginBounds.Bottom)
					{
						e.Graphics.DrawString(lines[next++].Replace("\t", new string(' ', TabSize)), font, Brushes.Black, e.MarginBounds.Left, y);
						y += height;
					}
					e.HasMorePages = next < lines.Length;
				};
				printing.Print();
			}
		}
		#endregion

		#region Lines and offsets
		static string Normalize(string value)
		{
			return (value ?? "").Replace("\r\n", "\n").Replace('\r', '\n');
		}

		void RebuildLines()
		{
			lineStarts.Clear();
			lineStarts.Add(0);
			for(int index = 0; index < text.Length; index++)
				if(text[index] == '\n')
					lineStarts.Add(index + 1);
		}

		internal int Clamp(int offset)
		{
			return Math.Max(0, Math.Min(offset, text.Length));
		}

		/// <summary>The 0-based line of an offset.</summary>
		internal int LineOf(int offset)
		{
			int index = lineStarts.BinarySearch(Clamp(offset));
			return index >= 0 ? index : ~index - 1;
		}

		internal int LineStart(int line)
		{
			return lineStarts[Math.Max(0, Math.Min(line, lineStarts.Count - 1))];
		}

		internal int LineEnd(int line)
		{
			line = Math.Max(0, Math.Min(line, lineStarts.Count - 1));
			return line + 1 < lineStarts.Count ? lineStarts[line + 1] - 1 : text.Length;
		}

		/// <summary>The offset of a 1-based line and 1-based character offset in it, kept inside the line.</summary>
		internal int OffsetOf(int line, int charOffset)
		{
			int index = Math.Max(0, Math.Min(line - 1, lineStarts.Count - 1));
			return Math.Min(LineStart(index) + Math.Max(0, charOffset - 1), LineEnd(index));
		}

		/// <summary>The 1-based column of an offset with tabs expanded.</summary>
		internal int DisplayColumn(int offset)
		{
			int column = 0;
			for(int index = LineStart(LineOf(offset)); index < offset; index++)
				column = text[index] == '\t' ? (column / TabSize + 1) * TabSize : column + 1;
			return column + 1;
		}

		/// <summary>The offset in a 0-based line at a 1-based display column (or the line's end).</summary>
		internal int OffsetAtDisplayColumn(int line, int column)
		{
			int end = LineEnd(line);
			int offset = LineStart(line);
			while(offset < end && DisplayColumn(offset + 1) <= column)
				offset++;
			return offset;
		}

		/// <summary>The text between two offsets (either order) with the document's line breaks.</summary>
		internal string Slice(int a, int b)
		{
			a = Clamp(a);
			b = Clamp(b);
			return text.Substring(Math.Min(a, b), Math.Abs(b - a)).Replace("\n", NewLine);
		}

		internal string LineText(int line)
		{
			return text.Substring(LineStart(line), LineEnd(line) - LineStart(line));
		}

		/// <summary>The other end of a PointOrCount argument: a point of this buffer, or a count of characters.</summary>
		internal int Other(int from, object pointOrCount)
		{
			HostTextPoint point = pointOrCount as HostTextPoint;
			if(point != null)
			{
				if(point.doc != this)
					throw new ArgumentException("The point is in another document", "PointOrCount");
				return point.offset;
			}
			if(pointOrCount == null)
				throw new ArgumentNullException("PointOrCount");
			return Clamp(from + Convert.ToInt32(pointOrCount));
		}

		internal void Track(HostTextPoint point)
		{
			points.Add(new WeakReference(point));
		}
		#endregion

		#region Edits
		internal bool IsReadOnly
		{
			get { return parent is HostDocument && parent.ReadOnly; }
		}

		/// <summary>Replaces the text between two offsets; returns the length of the text put in.</summary>
		internal int Replace(int start, int end, string inserted)
		{
			return Edit(start, end, inserted, true, false);
		}

		/// <summary>Replaces the whole text; recorded for undo when asked.</summary>
		public void SetText(string value, bool undoable)
		{
			Edit(0, text.Length, value, undoable, false);
		}

		/// <summary>Appends text at the end (what a pane writes), not for undo.</summary>
		public void Append(string value)
		{
			Edit(text.Length, text.Length, value, false, false);
		}

		/// <summary>Edits made until EndGroup undo as one.</summary>
		internal void BeginGroup()
		{
			if(groupDepth++ == 0)
				group = new List<HostEdit>();
		}

		internal void EndGroup()
		{
			if(--groupDepth == 0)
			{
				if(group.Count > 0)
					undo.Add(group);
				group = null;
			}
		}

		int Edit(int start, int end, string inserted, bool record, bool typed)
		{
			if(!typed && record && IsReadOnly)
				throw new COMException("The document " + parent.Name + " is read-only.");
			inserted = Normalize(inserted);
			start = Clamp(start);
			end = Clamp(end);
			if(start > end)
			{
				int swap = start;
				start = end;
				end = swap;
			}
			string removed = text.Substring(start, end - start);
			if(removed.Length == 0 && inserted.Length == 0)
				return 0;
			if(record)
			{
				HostEdit edit = new HostEdit(start, removed, inserted);
				if(group != null)
					group.Add(edit);
				else
					undo.Add(new List<HostEdit> { edit });
				redo.Clear();
			}
			int firstLine = LineOf(start);
			text = text.Substring(0, start) + inserted + text.Substring(end);
			RebuildLines();
			int delta = inserted.Length - removed.Length;
			points.RemoveAll(r => !r.IsAlive);
			foreach(WeakReference reference in points.ToArray())
			{
				HostTextPoint point = reference.Target as HostTextPoint;
				if(point == null)
					continue;
				if(point.offset >= end && point.offset > start)
					point.offset += delta;
				else if(point.offset > start)
					point.offset = start;
			}
			Version++;
			if(!typed)
				UpdateView();
			int hint = 0;
			if(removed.Contains("\n") || inserted.Contains("\n"))
				hint |= (int)vsTextChanged.vsTextChangedMultiLine;
			if(inserted.Contains("\n"))
				hint |= (int)vsTextChanged.vsTextChangedNewline;
			if(Changed != null)
				Changed(this, EventArgs.Empty);
			dte.HostEvents.RaiseLineChanged(this, new HostTextPoint(this, LineStart(firstLine)), new HostTextPoint(this, LineEnd(LineOf(start + inserted.Length))), hint);
			return inserted.Length;
		}

		/// <summary>Undoes the last edit (or group of edits); false when there is none.</summary>
		public bool Undo()
		{
			return Replay(undo, redo, true);
		}

		public bool Redo()
		{
			return Replay(redo, undo, false);
		}

		bool Replay(List<List<HostEdit>> from, List<List<HostEdit>> to, bool back)
		{
			if(from.Count == 0)
				return false;
			List<HostEdit> edits = from[from.Count - 1];
			from.RemoveAt(from.Count - 1);
			int caret = 0;
			for(int index = 0; index < edits.Count; index++)
			{
				HostEdit edit = edits[back ? edits.Count - 1 - index : index];
				string now = back ? edit.Inserted : edit.Removed;
				string then = back ? edit.Removed : edit.Inserted;
				Edit(edit.Start, edit.Start + now.Length, then, false, false);
				caret = edit.Start + then.Length;
			}
			to.Add(edits);
			selection.Set(caret, caret);
			PushSelection();
			return true;
		}

		/// <summary>Forgets the undo and redo history (a document reloaded from its file).</summary>
		public void ClearUndo()
		{
			undo.Clear();
			redo.Clear();
		}
		#endregion

		#region The text view
		/// <summary>Shows the buffer in a text box; what is typed there becomes an edit of the buffer.</summary>
		public void Bind(TextBox textBox)
		{
			view = textBox;
			UpdateView();
			view.TextChanged += delegate
			{
				if(!updatingView)
					Typed();
			};
		}

		static string ViewForm(string value)
		{
			return value.Replace("\n", "\r\n");
		}

		void UpdateView()
		{
			if(view == null)
				return;
			updatingView = true;
			try
			{
				view.Text = ViewForm(text);
				viewText = view.Text;
			}
			finally
			{
				updatingView = false;
			}
			PushSelection();
		}

		/// <summary>The user typed: the difference between the view and the buffer becomes one edit.</summary>
		void Typed()
		{
			viewText = view.Text;
			string now = Normalize(viewText);
			int prefix = 0;
			int shortest = Math.Min(now.Length, text.Length);
			while(prefix < shortest && now[prefix] == text[prefix])
				prefix++;
			int suffix = 0;
			while(suffix < shortest - prefix && now[now.Length - 1 - suffix] == text[text.Length - 1 - suffix])
				suffix++;
			Edit(prefix, text.Length - suffix, now.Substring(prefix, now.Length - prefix - suffix), true, true);
			pushedStart = -1;
			PullSelection();
		}

		/// <summary>A view offset (its line breaks may be two characters) as a buffer offset.</summary>
		int ViewToModel(int position)
		{
			int offset = 0;
			for(int index = 0; index < position && index < viewText.Length; index++)
				if(!(viewText[index] == '\r' && index + 1 < viewText.Length && viewText[index + 1] == '\n'))
					offset++;
			return Clamp(offset);
		}

		int ModelToView(int offset)
		{
			int index = 0;
			for(int count = 0; count < offset && index < viewText.Length; count++)
				index += viewText[index] == '\r' && index + 1 < viewText.Length && viewText[index + 1] == '\n' ? 2 : 1;
			return index;
		}

		/// <summary>Takes the selection the user made in the view, when it differs from the one last shown.</summary>
		internal void PullSelection()
		{
			if(view == null || updatingView)
				return;
			int start = view.SelectionStart;
			int length = view.SelectionLength;
			if(start == pushedStart && length == pushedLength)
				return;
			pushedStart = start;
			pushedLength = length;
			selection.Set(ViewToModel(start), ViewToModel(start + length));
		}

		/// <summary>Shows the selection in the view.</summary>
		internal void PushSelection()
		{
			if(view == null)
				return;
			int anchor = ModelToView(selection.anchor.offset);
			int active = ModelToView(selection.active.offset);
			updatingView = true;
			try
			{
				view.Select(Math.Min(anchor, active), Math.Abs(active - anchor));
				if(view.IsHandleCreated)
					view.ScrollToCaret();
			}
			finally
			{
				updatingView = false;
			}
			pushedStart = view.SelectionStart;
			pushedLength = view.SelectionLength;
		}

		/// <summary>Shows a place of the buffer: its document's window is activated and scrolled there.</summary>
		internal bool Show(int offset)
		{
			if(parent != null)
				parent.Activate();
			if(view == null || !view.IsHandleCreated)
				return view != null;
			updatingView = true;
			try
			{
				view.Select(ModelToView(offset), 0);
				view.ScrollToCaret();
			}
			finally
			{
				updatingView = false;
			}
			PushSelection();
			return true;
		}

		/// <summary>Lines that fit in the view (a page), at least one.</summary>
		internal int PageLines
		{
			get { return view != null && view.Font.Height > 0 && view.ClientSize.Height > 0 ? Math.Max(1, view.ClientSize.Height / view.Font.Height) : 20; }
		}
		#endregion

		#region Words, indenting, formatting
		static int CharKind(char c)
		{
			if(c == '\n')
				return 0;
			if(c == ' ' || c == '\t')
				return 1;
			return char.IsLetterOrDigit(c) || c == '_' ? 2 : 3;
		}

		internal static bool IsWordChar(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_';
		}

		/// <summary>The start of the next word: past the word (or run of punctuation) and the blanks after it.</summary>
		internal int WordRight(int offset)
		{
			if(offset >= text.Length)
				return text.Length;
			if(text[offset] == '\n')
				offset++;
			else
			{
				int kind = CharKind(text[offset]);
				if(kind != 1)
					while(offset < text.Length && CharKind(text[offset]) == kind)
						offset++;
			}
			while(offset < text.Length && CharKind(text[offset]) == 1)
				offset++;
			return offset;
		}

		/// <summary>The start of the word before (blanks skipped); from a line's start, the end of the line above.</summary>
		internal int WordLeft(int offset)
		{
			while(offset > 0 && CharKind(text[offset - 1]) == 1)
				offset--;
			if(offset == 0)
				return 0;
			if(text[offset - 1] == '\n')
				return offset - 1;
			int kind = CharKind(text[offset - 1]);
			while(offset > 0 && CharKind(text[offset - 1]) == kind)
				offset--;
			return offset;
		}

		/// <summary>One level of indent: a tab where the text indents with tabs, else IndentSize spaces.</summary>
		internal string IndentUnit
		{
			get
			{
				for(int line = 0; line < LineCount; line++)
				{
					string value = LineText(line);
					if(value.StartsWith("\t"))
						return "\t";
					if(value.StartsWith(" "))
						break;
				}
				return new string(' ', IndentSize);
			}
		}

		static int Leading(string line)
		{
			int count = 0;
			while(count < line.Length && (line[count] == ' ' || line[count] == '\t'))
				count++;
			return count;
		}

		/// <summary>Indents (or unindents, count below 0) the non-empty lines from one line to another (0-based).</summary>
		internal void IndentLines(int first, int last, int count)
		{
			string unit = IndentUnit;
			BeginGroup();
			try
			{
				for(int line = Math.Min(first, last); line <= Math.Max(first, last); line++)
				{
					string value = LineText(line);
					if(value.Trim().Length == 0)
						continue;
					if(count > 0)
						Replace(LineStart(line), LineStart(line), string.Concat(Enumerable.Repeat(unit, count)));
					else
					{
						int remove = 0;
						for(int level = 0; level < -count; level++)
						{
							if(remove < value.Length && value[remove] == '\t')
								remove++;
							else
							{
								int spaces = 0;
								while(spaces < IndentSize && remove < value.Length && value[remove] == ' ')
								{
									remove++;
									spaces++;
								}
							}
						}
						Replace(LineStart(line), LineStart(line) + remove, "");
					}
				}
			}
			finally
			{
				EndGroup();
			}
		}

		/// <summary>The brace depth at the start of a line: braces outside strings, characters and comments.</summary>
		int DepthAt(int line)
		{
			int depth = 0;
			int end = LineStart(line);
			for(int index = 0; index < end; index++)
			{
				char c = text[index];
				if(c == '/' && index + 1 < end && text[index + 1] == '/')
				{
					while(index < end && text[index] != '\n')
						index++;
				}
				else if(c == '/' && index + 1 < end && text[index + 1] == '*')
				{
					index += 2;
					while(index + 1 < end && !(text[index] == '*' && text[index + 1] == '/'))
						index++;
					index++;
				}
				else if(c == '"' || c == '\'')
				{
					bool verbatim = c == '"' && index > 0 && text[index - 1] == '@';
					for(index++; index < end && text[index] != c && (verbatim || text[index] != '\n'); index++)
						if(text[index] == '\\' && !verbatim)
							index++;
				}
				else if(c == '{')
					depth++;
				else if(c == '}')
					depth = Math.Max(0, depth - 1);
			}
			return depth;
		}

		/// <summary>Indents the lines from one line to another (0-based) by their brace depth.</summary>
		internal void SmartFormat(int first, int last)
		{
			string unit = IndentUnit;
			BeginGroup();
			try
			{
				for(int line = Math.Min(first, last); line <= Math.Max(first, last); line++)
				{
					string value = LineText(line);
					string trimmed = value.TrimStart(' ', '\t');
					int depth = DepthAt(line) - (trimmed.StartsWith("}") ? 1 : 0);
					string indent = trimmed.Length == 0 ? "" : string.Concat(Enumerable.Repeat(unit, Math.Max(0, depth)));
					int leading = Leading(value);
					if(value.Substring(0, leading) != indent)
						Replace(LineStart(line), LineStart(line) + leading, indent);
				}
			}
			finally
			{
				EndGroup();
			}
		}

		/// <summary>Leading blanks of the lines as tabs (tabify) or as spaces.</summary>
		internal void Tabify(int first, int last, bool tabs)
		{
			BeginGroup();
			try
			{
				for(int line = Math.Min(first, last); line <= Math.Max(first, last); line++)
				{
					string value = LineText(line);
					int leading = Leading(value);
					int width = DisplayColumn(LineStart(line) + leading) - 1;
					string indent = tabs ? new string('\t', width / TabSize) + new string(' ', width % TabSize) : new string(' ', width);
					if(value.Substring(0, leading) != indent)
						Replace(LineStart(line), LineStart(line) + leading, indent);
				}
			}
			finally
			{
				EndGroup();
			}
		}
		#endregion

		#region Find and bookmarks
		/// <summary>The regular expression for a find pattern and its vsFindOptions.</summary>
		internal static Regex BuildRegex(string pattern, int flags)
		{
			string expression;
			if((flags & (int)vsFindOptions.vsFindOptionsRegularExpression) != 0)
				expression = TranslatePattern(pattern);
			else if((flags & (int)vsFindOptions.vsFindOptionsWildcards) != 0)
				expression = TranslateWildcards(pattern);
			else
				expression = Regex.Escape(Normalize(pattern));
			RegexOptions options = RegexOptions.Multiline;
			if((flags & (int)vsFindOptions.vsFindOptionsMatchCase) == 0)
				options |= RegexOptions.IgnoreCase;
			return new Regex(expression, options);
		}

		static readonly Dictionary<char, string> shorthands = new Dictionary<char, string>
		{
			{ 'b', "[ \\t]" },
			{ 'i', "[a-zA-Z_$][a-zA-Z0-9_$]*" },
			{ 'q', "(\"[^\"\\n]*\"|'[^'\\n]*')" },
			{ 'z', "[0-9]+" },
			{ 'n', "([0-9]+\\.[0-9]*|[0-9]*\\.[0-9]+|[0-9]+)" },
			{ 'h', "[0-9a-fA-F]+" },
			{ 'w', "[a-zA-Z]+" },
			{ 'c', "[a-zA-Z]" },
			{ 'd', "[0-9]" },
			{ 'a', "[a-zA-Z0-9]" }
		};

		/// <summary>
		/// The IDE's regular expression syntax as .NET's: @ and # are the shortest zero-or-more and
		/// one-or-more, { } tag an expression, ~( ) prevents a match, &lt; &gt; are a word's start and end,
		/// ^n repeats, :b :i :q :z :n :h :w :c :d :a are the shorthands; \x is the character x.
		/// </summary>
		internal static string TranslatePattern(string pattern)
		{
			StringBuilder result = new StringBuilder();
			bool inClass = false;
			for(int index = 0; index < pattern.Length; index++)
			{
				char c = pattern[index];
				if(c == '\\' && index + 1 < pattern.Length)
				{
					result.Append(c).Append(pattern[++index]);
					continue;
				}
				if(inClass)
				{
					inClass = c != ']';
					result.Append(c);
					continue;
				}
				switch(c)
				{
					case '[':
						inClass = true;
						result.Append(c);
						if(index + 1 < pattern.Length && pattern[index + 1] == ']')
							result.Append(pattern[++index]);
						break;
					case '@':
						result.Append("*?");
						break;
					case '#':
						result.Append("+?");
						break;
					case '{':
						result.Append('(');
						break;
					case '}':
						result.Append(')');
						break;
					case '~':
						if(index + 1 < pattern.Length && pattern[index + 1] == '(')
						{
							result.Append("(?!");
							index++;
						}
						else
							result.Append("~");
						break;
					case '<':
						result.Append(@"\b(?=\w)");
						break;
					case '>':
						result.Append(@"\b(?<=\w)");
						break;
					case ':':
						if(index + 1 < pattern.Length && shorthands.ContainsKey(pattern[index + 1]))
							result.Append(shorthands[pattern[++index]]);
						else
							result.Append(':');
						break;
					case '^':
						int digits = index + 1;
						while(digits < pattern.Length && char.IsDigit(pattern[digits]))
							digits++;
						if(digits > index + 1 && index > 0 && "(|{".IndexOf(pattern[index - 1]) < 0)
						{
							result.Append('{').Append(pattern, index + 1, digits - index - 1).Append('}');
							index = digits - 1;
						}
						else
							result.Append('^');
						break;
					default:
						result.Append(c);
						break;
				}
			}
			return result.ToString();
		}

		/// <summary>Wildcards: * any characters of a line, ? one, # a digit, [!x] not x.</summary>
		static string TranslateWildcards(string pattern)
		{
			StringBuilder result = new StringBuilder();
			for(int index = 0; index < pattern.Length; index++)
			{
				char c = pattern[index];
				if(c == '*')
					result.Append("[^\\n]*");
				else if(c == '?')
					result.Append("[^\\n]");
				else if(c == '#')
					result.Append("[0-9]");
				else if(c == '[')
				{
					int close = pattern.IndexOf(']', index + 1);
					if(close < 0)
						result.Append(@"\[");
					else
					{
						string set = pattern.Substring(index + 1, close - index - 1);
						result.Append('[').Append(set.StartsWith("!") ? "^" + set.Substring(1) : set).Append(']');
						index = close;
					}
				}
				else
					result.Append(Regex.Escape(c.ToString()));
			}
			return result.ToString();
		}

		bool WholeWord(int start, int end)
		{
			if(end <= start)
				return true;
			if(IsWordChar(text[start]) && start > 0 && IsWordChar(text[start - 1]))
				return false;
			if(IsWordChar(text[end - 1]) && end < text.Length && IsWordChar(text[end]))
				return false;
			return true;
		}

		/// <summary>The matches of a pattern in the whole text, in order (whole words only when the flags say so).</summary>
		internal List<Match> FindAll(string pattern, int flags)
		{
			bool whole = (flags & (int)vsFindOptions.vsFindOptionsMatchWholeWord) != 0;
			List<Match> found = new List<Match>();
			for(Match match = BuildRegex(pattern, flags).Match(text); match.Success; match = match.NextMatch())
				if(!whole || WholeWord(match.Index, match.Index + match.Length))
					found.Add(match);
			return found;
		}

		/// <summary>The first match at or after an offset (before it, backwards), or null.</summary>
		internal Match Find(string pattern, int flags, int from)
		{
			bool backwards = (flags & (int)vsFindOptions.vsFindOptionsBackwards) != 0;
			bool whole = (flags & (int)vsFindOptions.vsFindOptionsMatchWholeWord) != 0;
			Regex regex = BuildRegex(pattern, flags);
			if(backwards)
			{
				Match last = null;
				for(Match match = regex.Match(text); match.Success && match.Index < from; match = match.NextMatch())
					if(!whole || WholeWord(match.Index, match.Index + match.Length))
						last = match;
				return last;
			}
			for(Match match = regex.Match(text, Clamp(from)); match.Success; match = match.NextMatch())
				if(!whole || WholeWord(match.Index, match.Index + match.Length))
					return match;
			return null;
		}

		/// <summary>Replaces every match; \1.. in the replacement stand for tagged expressions of a regular expression.</summary>
		public bool ReplaceAll(string findText, string replaceText, int flags)
		{
			List<Match> found = FindAll(findText, flags);
			bool regular = (flags & (int)vsFindOptions.vsFindOptionsRegularExpression) != 0;
			BeginGroup();
			try
			{
				for(int index = found.Count - 1; index >= 0; index--)
				{
					Match match = found[index];
					string replacement = regular ? Regex.Replace(replaceText, @"\\(\d)", delegate(Match tag) { return match.Groups[int.Parse(tag.Groups[1].Value)].Value; }) : replaceText;
					Replace(match.Index, match.Index + match.Length, replacement);
				}
			}
			finally
			{
				EndGroup();
			}
			return found.Count > 0;
		}

		/// <summary>Bookmarks every line with a match; true when there was one.</summary>
		public bool MarkText(string pattern, int flags)
		{
			List<Match> found = FindAll(pattern, flags);
			foreach(Match match in found)
				SetBookmark(LineOf(match.Index));
			return found.Count > 0;
		}

		/// <summary>The 0-based lines with a bookmark, in order.</summary>
		public List<int> BookmarkLines
		{
			get { return bookmarks.Select(b => LineOf(b.offset)).Distinct().OrderBy(l => l).ToList(); }
		}

		internal void SetBookmark(int line)
		{
			if(!BookmarkLines.Contains(line))
				bookmarks.Add(new HostTextPoint(this, LineStart(line)));
		}

		internal void ClearBookmark(int line)
		{
			bookmarks.RemoveAll(b => LineOf(b.offset) == line);
		}

		/// <summary>The start of the next (previous) bookmarked line, round the end; -1 when there is no bookmark.</summary>
		internal int NextBookmark(int line, bool forward)
		{
			List<int> lines = BookmarkLines;
			if(lines.Count == 0)
				return -1;
			int next = forward ? lines.FirstOrDefault(l => l > line) : lines.LastOrDefault(l => l < line);
			if(forward ? next <= line : next >= line)
				next = forward ? lines[0] : lines[lines.Count - 1];
			return LineStart(next);
		}
		#endregion

		/// <summary>The host's clipboard: the system one, and a copy of our own where that fails.</summary>
		internal static class Clip
		{
			static string own = "";

			public static string Text
			{
				get
				{
					try
					{
						if(Clipboard.ContainsText())
							return Clipboard.GetText();
					}
					catch(Exception)
					{
					}
					return own;
				}
				set
				{
					own = value;
					try
					{
						Clipboard.SetText(value.Length > 0 ? value : " ");
					}
					catch(Exception)
					{
					}
				}
			}
		}
	}

	/// <summary>One edit: at Start, Removed was replaced by Inserted.</summary>
	internal class HostEdit
	{
		public HostEdit(int start, string removed, string inserted)
		{
			Start = start;
			Removed = removed;
			Inserted = inserted;
		}

		public int Start { get; private set; }
		public string Removed { get; private set; }
		public string Inserted { get; private set; }
	}

	/// <summary>A place in a buffer; it moves with the edits before it.</summary>
	public class HostTextPoint : TextPoint
	{
		internal HostTextDocument doc;
		internal int offset;

		internal HostTextPoint(HostTextDocument doc, int offset)
		{
			this.doc = doc;
			this.offset = doc.Clamp(offset);
			doc.Track(this);
		}

		/// <summary>The 0-based offset in the buffer's text.</summary>
		public int Offset { get { return offset; } }

		public int AbsoluteCharOffset { get { return offset + 1; } }
		public bool AtEndOfDocument { get { return offset >= doc.Length; } }
		public bool AtEndOfLine { get { return offset == doc.LineEnd(doc.LineOf(offset)); } }
		public bool AtStartOfDocument { get { return offset == 0; } }
		public bool AtStartOfLine { get { return offset == doc.LineStart(doc.LineOf(offset)); } }
		public int DisplayColumn { get { return doc.DisplayColumn(offset); } }
		public int Line { get { return doc.LineOf(offset) + 1; } }
		public int LineCharOffset { get { return offset - doc.LineStart(doc.LineOf(offset)) + 1; } }
		public int LineLength { get { int line = doc.LineOf(offset); return doc.LineEnd(line) - doc.LineStart(line); } }
		public TextDocument Parent { get { return doc; } }

		public EditPoint CreateEditPoint()
		{
			return new HostEditPoint(doc, offset);
		}

		int Compare(TextPoint point)
		{
			HostTextPoint other = point as HostTextPoint;
			if(other == null || other.doc != doc)
				throw new ArgumentException("The point is in another document", "Point");
			return offset.CompareTo(other.offset);
		}

		public bool EqualTo(TextPoint Point) { return Compare(Point) == 0; }
		public bool GreaterThan(TextPoint Point) { return Compare(Point) > 0; }
		public bool LessThan(TextPoint Point) { return Compare(Point) < 0; }

		/// <summary>Shows the point: its document's window is activated and scrolled to it.</summary>
		public bool TryToShow(vsPaneShowHow How = vsPaneShowHow.vsPaneShowCentered, object PointOrCount = null)
		{
			return doc.Show(offset);
		}

		public override string ToString()
		{
			return "(" + Line + "," + LineCharOffset + ")";
		}
	}

	/// <summary>A place in a buffer at which it is edited.</summary>
	public class HostEditPoint : HostTextPoint, EditPoint
	{
		internal HostEditPoint(HostTextDocument doc, int offset) : base(doc, offset)
		{
		}

		public void CharLeft(int Count = 1) { offset = doc.Clamp(offset - Count); }
		public void CharRight(int Count = 1) { offset = doc.Clamp(offset + Count); }
		public void ClearBookmark() { doc.ClearBookmark(doc.LineOf(offset)); }
		public void SetBookmark() { doc.SetBookmark(doc.LineOf(offset)); }
		public void EndOfDocument() { offset = doc.Length; }
		public void StartOfDocument() { offset = 0; }
		public void EndOfLine() { offset = doc.LineEnd(doc.LineOf(offset)); }
		public void StartOfLine() { offset = doc.LineStart(doc.LineOf(offset)); }
		public void WordLeft(int Count = 1) { for(int i = 0; i < Count; i++) offset = doc.WordLeft(offset); }
		public void WordRight(int Count = 1) { for(int i = 0; i < Count; i++) offset = doc.WordRight(offset); }
		public void MoveToAbsoluteOffset(int Offset) { offset = doc.Clamp(Offset - 1); }
		public void MoveToLineAndOffset(int Line, int Offset) { offset = doc.OffsetOf(Line, Offset); }
		public void MoveToPoint(TextPoint Point) { offset = doc.Other(offset, Point); }

		public void LineDown(int Count = 1) { MoveLines(Count); }
		public void LineUp(int Count = 1) { MoveLines(-Count); }

		void MoveLines(int count)
		{
			int column = LineCharOffset;
			offset = doc.OffsetOf(doc.LineOf(offset) + 1 + count, column);
		}

		public void Copy(object PointOrCount, bool Append = false)
		{
			string value = doc.Slice(offset, doc.Other(offset, PointOrCount));
			HostTextDocument.Clip.Text = Append ? HostTextDocument.Clip.Text + value : value;
		}

		public void Cut(object PointOrCount, bool Append = false)
		{
			Copy(PointOrCount, Append);
			Delete(PointOrCount);
		}

		public void Delete(object PointOrCount)
		{
			int other = doc.Other(offset, PointOrCount);
			int start = Math.Min(offset, other);
			doc.Replace(start, Math.Max(offset, other), "");
			offset = start;
		}

		/// <summary>
		/// Moves to the next match of a pattern (at or after the point; before it, backwards); the end
		/// of the match comes back in EndPoint and its tagged expressions in Tags. False leaves the point.
		/// </summary>
		public bool FindPattern(string Pattern, int vsFindOptionsValue, ref EditPoint EndPoint, ref TextRanges Tags)
		{
			int from = (vsFindOptionsValue & (int)vsFindOptions.vsFindOptionsFromStart) != 0 ? 0 : offset;
			System.Text.RegularExpressions.Match match = doc.Find(Pattern, vsFindOptionsValue, from);
			if(match == null)
				return false;
			offset = match.Index;
			EndPoint = new HostEditPoint(doc, match.Index + match.Length);
			HostTextRanges ranges = new HostTextRanges();
			for(int index = 1; index < match.Groups.Count; index++)
				if(match.Groups[index].Success)
					ranges.List.Add(new HostTextRange(new HostEditPoint(doc, match.Groups[index].Index), new HostEditPoint(doc, match.Groups[index].Index + match.Groups[index].Length)));
			Tags = ranges;
			return true;
		}

		/// <summary>The lines from Start up to ExclusiveEnd (1-based), with line breaks between them.</summary>
		public string GetLines(int Start, int ExclusiveEnd)
		{
			List<string> lines = new List<string>();
			for(int line = Math.Max(1, Start); line < ExclusiveEnd && line <= doc.LineCount; line++)
				lines.Add(doc.LineText(line - 1));
			return string.Join(doc.NewLine, lines.ToArray());
		}

		public string GetText(object PointOrCount)
		{
			return doc.Slice(offset, doc.Other(offset, PointOrCount));
		}

		public void Indent(TextPoint Point = null, int Count = 1)
		{
			doc.IndentLines(doc.LineOf(offset), doc.LineOf(Point == null ? offset : doc.Other(offset, Point)), Count);
		}

		public void Unindent(TextPoint Point = null, int Count = 1)
		{
			doc.IndentLines(doc.LineOf(offset), doc.LineOf(Point == null ? offset : doc.Other(offset, Point)), -Count);
		}

		/// <summary>Inserts text at the point, which moves to its end.</summary>
		public void Insert(string Text)
		{
			int at = offset;
			offset = at + doc.Replace(at, at, Text);
		}

		public void InsertFromFile(string File)
		{
			Insert(System.IO.File.ReadAllText(File));
		}

		public void Paste()
		{
			Insert(HostTextDocument.Clip.Text);
		}

		public void OutlineSection(object PointOrCount)
		{
			throw new NotSupportedException("The stand-in's text view has no outlining.");
		}

		/// <summary>Pads the line with spaces up to a display column.</summary>
		public void PadToColumn(int Column)
		{
			int width = Column - DisplayColumn;
			if(width > 0)
				Insert(new string(' ', width));
		}

		public bool NextBookmark()
		{
			int next = doc.NextBookmark(doc.LineOf(offset), true);
			if(next < 0)
				return false;
			offset = next;
			return true;
		}

		public bool PreviousBookmark()
		{
			int next = doc.NextBookmark(doc.LineOf(offset), false);
			if(next < 0)
				return false;
			offset = next;
			return true;
		}

		public bool ReadOnly(object PointOrCount)
		{
			return doc.IsReadOnly;
		}

		/// <summary>Replaces the text up to the other point; vsEPReplaceTextAutoformat (8) formats the new lines.</summary>
		public bool ReplaceText(object PointOrCount, string Text, int Flags)
		{
			int other = doc.Other(offset, PointOrCount);
			int start = Math.Min(offset, other);
			doc.BeginGroup();
			try
			{
				int length = doc.Replace(start, Math.Max(offset, other), Text);
				if((Flags & 8) != 0)
					doc.SmartFormat(doc.LineOf(start), doc.LineOf(start + length));
			}
			finally
			{
				doc.EndGroup();
			}
			return true;
		}

		public void SmartFormat(TextPoint Point)
		{
			doc.SmartFormat(doc.LineOf(offset), doc.LineOf(doc.Other(offset, Point)));
		}
	}

	/// <summary>A point of the selection: no virtual space, so its virtual offsets are the real ones.</summary>
	public class HostVirtualPoint : HostTextPoint, VirtualPoint
	{
		internal HostVirtualPoint(HostTextDocument doc, int offset) : base(doc, offset)
		{
		}

		public int VirtualCharOffset { get { return LineCharOffset; } }
		public int VirtualDisplayColumn { get { return DisplayColumn; } }
	}

	public class HostTextRange : TextRange
	{
		internal HostTextRange(EditPoint start, EditPoint end)
		{
			StartPoint = start;
			EndPoint = end;
		}

		public EditPoint StartPoint { get; private set; }
		public EditPoint EndPoint { get; private set; }
	}

	public class HostTextRanges : TextRanges, IEnumerable
	{
		internal List<HostTextRange> List = new List<HostTextRange>();

		public int Count { get { return List.Count; } }

		public TextRange Item(object index)
		{
			return List[Convert.ToInt32(index) - 1];
		}

		public IEnumerator GetEnumerator()
		{
			return List.GetEnumerator();
		}
	}

	/// <summary>
	/// The selection of a buffer: an anchor and an active point. Each member first takes what the user
	/// selected in the view and afterwards shows the result there.
	/// </summary>
	public class HostTextSelection : TextSelection
	{
		HostTextDocument doc;
		internal HostTextPoint anchor;
		internal HostTextPoint active;

		internal HostTextSelection(HostTextDocument doc)
		{
			this.doc = doc;
			anchor = new HostTextPoint(doc, 0);
			active = new HostTextPoint(doc, 0);
		}

		/// <summary>Sets the anchor and the active end (0-based offsets) without showing them.</summary>
		internal void Set(int anchorOffset, int activeOffset)
		{
			anchor.offset = doc.Clamp(anchorOffset);
			active.offset = doc.Clamp(activeOffset);
		}

		int Top { get { doc.PullSelection(); return Math.Min(anchor.offset, active.offset); } }
		int Bottom { get { doc.PullSelection(); return Math.Max(anchor.offset, active.offset); } }

		/// <summary>Moves the active end (and the anchor too unless extending), then shows the selection.</summary>
		void Move(int offset, bool extend)
		{
			active.offset = doc.Clamp(offset);
			if(!extend)
				anchor.offset = active.offset;
			doc.PushSelection();
		}

		int ActiveOffset { get { doc.PullSelection(); return active.offset; } }

		public VirtualPoint ActivePoint { get { return new HostVirtualPoint(doc, ActiveOffset); } }
		public VirtualPoint AnchorPoint { get { doc.PullSelection(); return new HostVirtualPoint(doc, anchor.offset); } }
		public VirtualPoint BottomPoint { get { return new HostVirtualPoint(doc, Bottom); } }
		public VirtualPoint TopPoint { get { return new HostVirtualPoint(doc, Top); } }
		public int CurrentColumn { get { return doc.DisplayColumn(ActiveOffset); } }
		public int CurrentLine { get { return doc.LineOf(ActiveOffset) + 1; } }
		public bool IsActiveEndGreater { get { doc.PullSelection(); return active.offset > anchor.offset; } }
		public bool IsEmpty { get { doc.PullSelection(); return active.offset == anchor.offset; } }
		public TextDocument Parent { get { return doc; } }

		/// <summary>The selected text; setting it replaces the selection, the caret after the new text.</summary>
		public string Text
		{
			get { return doc.Slice(Top, Bottom); }
			set { Insert(value, 1); }
		}

		void ReplaceSelection(string value, int flags)
		{
			int start = Top;
			int end = Bottom;
			if((flags & 8) != 0)
				start = end;
			else if((flags & 16) != 0)
				end = start;
			int length = doc.Replace(start, end, value);
			if((flags & 4) != 0)
				Set(start, start + length);
			else if((flags & 2) != 0)
				Set(start, start);
			else
				Set(start + length, start + length);
			doc.PushSelection();
		}

		/// <summary>
		/// Inserts text: over the selection, or at its end (8) or start (16); afterwards the caret is at
		/// the end (1), at the start (2), or the new text is selected (4).
		/// </summary>
		public void Insert(string Text, int vsInsertFlagsCollapseToEndValue = 1)
		{
			ReplaceSelection(Text, vsInsertFlagsCollapseToEndValue);
		}

		public void InsertFromFile(string File)
		{
			Insert(System.IO.File.ReadAllText(File), 1);
		}

		public void Paste()
		{
			Insert(HostTextDocument.Clip.Text, 1);
		}

		public void Copy()
		{
			if(!IsEmpty)
				HostTextDocument.Clip.Text = Text;
		}

		public void Cut()
		{
			Copy();
			Insert("", 1);
		}

		/// <summary>Deletes the selection, or else Count characters after the caret.</summary>
		public void Delete(int Count = 1)
		{
			if(IsEmpty)
				doc.Replace(active.offset, doc.Clamp(active.offset + Count), "");
			else
				Insert("", 1);
			doc.PushSelection();
		}

		/// <summary>Deletes the selection, or else Count characters before the caret.</summary>
		public void DeleteLeft(int Count = 1)
		{
			if(IsEmpty)
			{
				int start = doc.Clamp(active.offset - Count);
				doc.Replace(start, active.offset, "");
				Set(start, start);
				doc.PushSelection();
			}
			else
				Insert("", 1);
		}

		public void Backspace(int Count = 1)
		{
			DeleteLeft(Count);
		}

		/// <summary>Types over the characters after the caret (not past the line's end).</summary>
		public void DestructiveInsert(string Text)
		{
			int start = Top;
			int over = Math.Min((Text ?? "").Replace("\r\n", "\n").Length, doc.LineEnd(doc.LineOf(start)) - start);
			int length = doc.Replace(start, Math.Max(start + over, Bottom), Text);
			Set(start + length, start + length);
			doc.PushSelection();
		}

		public void Cancel() { Move(ActiveOffset, false); }
		public void Collapse() { Move(ActiveOffset, false); }

		public void SwapAnchor()
		{
			doc.PullSelection();
			int swap = anchor.offset;
			anchor.offset = active.offset;
			active.offset = swap;
			doc.PushSelection();
		}

		public void CharLeft(bool Extend = false, int Count = 1)
		{
			if(!Extend && !IsEmpty)
			{
				Move(Top, false);
				Count--;
			}
			Move(ActiveOffset - Count, Extend);
		}

		public void CharRight(bool Extend = false, int Count = 1)
		{
			if(!Extend && !IsEmpty)
			{
				Move(Bottom, false);
				Count--;
			}
			Move(ActiveOffset + Count, Extend);
		}

		public void WordLeft(bool Extend = false, int Count = 1)
		{
			int offset = ActiveOffset;
			for(int i = 0; i < Count; i++)
				offset = doc.WordLeft(offset);
			Move(offset, Extend);
		}

		public void WordRight(bool Extend = false, int Count = 1)
		{
			int offset = ActiveOffset;
			for(int i = 0; i < Count; i++)
				offset = doc.WordRight(offset);
			Move(offset, Extend);
		}

		public void LineDown(bool Extend = false, int Count = 1) { MoveLines(Count, Extend); }
		public void LineUp(bool Extend = false, int Count = 1) { MoveLines(-Count, Extend); }
		public void PageDown(bool Extend = false, int Count = 1) { MoveLines(Count * doc.PageLines, Extend); }
		public void PageUp(bool Extend = false, int Count = 1) { MoveLines(-Count * doc.PageLines, Extend); }

		void MoveLines(int count, bool extend)
		{
			int column = doc.DisplayColumn(ActiveOffset);
			int line = Math.Max(0, Math.Min(doc.LineOf(active.offset) + count, doc.LineCount - 1));
			Move(doc.OffsetAtDisplayColumn(line, column), extend);
		}

		public void StartOfDocument(bool Extend = false) { Move(0, Extend); }
		public void EndOfDocument(bool Extend = false) { Move(doc.Length, Extend); }
		public void EndOfLine(bool Extend = false) { Move(doc.LineEnd(doc.LineOf(ActiveOffset)), Extend); }

		/// <summary>To the line's first column, or to its first non-blank character.</summary>
		public void StartOfLine(vsStartOfLineOptions Where = vsStartOfLineOptions.vsStartOfLineOptionsFirstColumn, bool Extend = false)
		{
			int line = doc.LineOf(ActiveOffset);
			int offset = doc.LineStart(line);
			if(Where == vsStartOfLineOptions.vsStartOfLineOptionsFirstText)
				while(offset < doc.LineEnd(line) && (doc.Text[offset] == ' ' || doc.Text[offset] == '\t'))
					offset++;
			Move(offset, Extend);
		}

		/// <summary>To the start of a line; Select selects the whole line.</summary>
		public void GotoLine(int Line, bool Select = false)
		{
			int start = doc.LineStart(Line - 1);
			Move(start, false);
			if(Select)
				SelectLine();
		}

		/// <summary>Column is a display column.</summary>
		public void MoveTo(int Line, int Column, bool Extend = false)
		{
			MoveToDisplayColumn(Line, Column, Extend);
		}

		public void MoveToDisplayColumn(int Line, int Column, bool Extend = false)
		{
			Move(doc.OffsetAtDisplayColumn(Math.Max(0, Math.Min(Line - 1, doc.LineCount - 1)), Column), Extend);
		}

		public void MoveToLineAndOffset(int Line, int Offset, bool Extend = false)
		{
			Move(doc.OffsetOf(Line, Offset), Extend);
		}

		public void MoveToAbsoluteOffset(int Offset, bool Extend = false)
		{
			Move(Offset - 1, Extend);
		}

		public void MoveToPoint(TextPoint Point, bool Extend = false)
		{
			doc.PullSelection();
			Move(doc.Other(active.offset, Point), Extend);
		}

		/// <summary>Starts Count new lines, each indented as the line the caret was on.</summary>
		public void NewLine(int Count = 1)
		{
			string line = doc.LineText(doc.LineOf(Top));
			string indent = line.Substring(0, line.Length - line.TrimStart(' ', '\t').Length);
			Insert(string.Concat(Enumerable.Repeat("\n" + indent, Count)), 1);
		}

		public void SelectAll()
		{
			Set(0, doc.Length);
			doc.PushSelection();
		}

		/// <summary>Selects the caret's line with its line break.</summary>
		public void SelectLine()
		{
			int line = doc.LineOf(ActiveOffset);
			Set(doc.LineStart(line), line + 1 < doc.LineCount ? doc.LineStart(line + 1) : doc.Length);
			doc.PushSelection();
		}

		public void SetBookmark() { doc.SetBookmark(doc.LineOf(ActiveOffset)); }
		public void ClearBookmark() { doc.ClearBookmark(doc.LineOf(ActiveOffset)); }

		public bool NextBookmark()
		{
			int next = doc.NextBookmark(doc.LineOf(ActiveOffset), true);
			if(next >= 0)
				Move(next, false);
			return next >= 0;
		}

		public bool PreviousBookmark()
		{
			int next = doc.NextBookmark(doc.LineOf(ActiveOffset), false);
			if(next >= 0)
				Move(next, false);
			return next >= 0;
		}

		int FirstLine { get { return doc.LineOf(Top); } }

		/// <summary>The last line the selection covers (a selection ending at a line's start leaves that line out).</summary>
		int LastLine
		{
			get
			{
				int bottom = Bottom;
				int line = doc.LineOf(bottom);
				return bottom > Top && bottom == doc.LineStart(line) ? line - 1 : line;
			}
		}

		public void Indent(int Count = 1) { doc.IndentLines(FirstLine, LastLine, Count); doc.PushSelection(); }
		public void Unindent(int Count = 1) { doc.IndentLines(FirstLine, LastLine, -Count); doc.PushSelection(); }
		public void SmartFormat() { doc.SmartFormat(FirstLine, LastLine); doc.PushSelection(); }
		public void Tabify() { doc.Tabify(FirstLine, LastLine, true); doc.PushSelection(); }
		public void Untabify() { doc.Tabify(FirstLine, LastLine, false); doc.PushSelection(); }

		public void PadToColumn(int Column)
		{
			int width = Column - CurrentColumn;
			if(width > 0)
				Insert(new string(' ', width), 1);
		}

		public void OutlineSection()
		{
			throw new NotSupportedException("The stand-in's text view has no outlining.");
		}
	}

	/// <summary>
	/// The document of a text that is not a file (an output pane, the command window): its buffer, its
	/// window, and what Activate and Close do with that window.
	/// </summary>
	public class HostPaneDocument : Document
	{
		HostTextDocument textDocument;
		Func<HostWindow> window;
		Action activate;

		internal HostPaneDocument(HostDTE dte, string name, string text, Func<HostWindow> window, Action activate)
		{
			Name = name;
			this.window = window;
			this.activate = activate;
			textDocument = new HostTextDocument(dte, this, text);
		}

		public HostTextDocument TextDocument { get { return textDocument; } }
		public string FullName { get { return Name; } }
		public int IndentSize { get { return 4; } }
		public int TabSize { get { return 4; } }
		public string Kind { get { return HostDocument.TextDocumentKind; } }
		public string Language { get { return "Plain Text"; } }
		public string Name { get; private set; }
		public string Path { get { return ""; } }
		public ProjectItem ProjectItem { get { return null; } }
		public bool ReadOnly { get; set; }
		public bool Saved { get; set; } = true;
		public object Selection { get { return textDocument.Selection; } }
		public string Type { get { return "Text"; } }

		public void Activate() { activate(); }
		public void Close(vsSaveChanges Save = vsSaveChanges.vsSaveChangesPrompt) { window().Visible = false; }
		public void ClearBookmarks() { textDocument.ClearBookmarks(); }
		public bool MarkText(string Pattern, int Flags = 0) { return textDocument.MarkText(Pattern, Flags); }
		public void PrintOut() { textDocument.PrintOut(); }
		public bool Redo() { return textDocument.Redo(); }
		public bool ReplaceText(string FindText, string ReplaceText, int Flags = 0) { return textDocument.ReplaceAll(FindText, ReplaceText, Flags); }
		public bool Undo() { return textDocument.Undo(); }

		/// <summary>Writes the text to a file; a pane has no file of its own, so one must be named.</summary>
		public vsSaveStatus Save(string FileName = "")
		{
			if(string.IsNullOrEmpty(FileName))
				throw new ArgumentException("The text of " + Name + " has no file; name one", "FileName");
			File.WriteAllText(FileName, textDocument.Text.Replace("\n", textDocument.NewLine));
			return vsSaveStatus.vsSaveSucceeded;
		}
	}
}
