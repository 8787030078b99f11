// Stand-in for Syncfusion's EditControl (namespace Syncfusion.Windows.Forms.Edit), the code editing control
// of IxdaNix's CodeEditor, which can't be had here. A Windows Forms control with the members CodeEditor
// calls: a plain text area with a line number margin (bookmarked lines are marked there), a status bar
// with the caret's line and column, clipboard, undo and redo, line comments, bookmarks, visible white
// space, and printing with a preview. Lines and columns count from 1.
//
// SettingFile names the language's settings file, a text file of "key=value" lines; the stand-in reads
// LineComment, the text CommentSelection puts before each line ("//" until a file says otherwise). A name
// that is not an existing file leaves the settings as they are.
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Edit
{
	public class EditControl : UserControl
	{
		#region Fields
		private EditArea area;
		private EditMargin margin;
		private Label statusBar;
		private ContextMenu editMenu;

		private string settingFile = "";
		private string lineComment = "//";
		private bool lineNumberMarginVisible = true;
		private bool selectionMarginVisible = true;
		private bool userMarginVisible = false;
		private bool contextMenuVisible = true;

		// Undo and redo keep whole states of the text; a change made by one call is one step.
		private ArrayList undo = new ArrayList();
		private ArrayList redo = new ArrayList();
		private EditState current;
		private int suspendRecording = 0;

		// Bookmarked lines, ascending.
		private ArrayList bookmarks = new ArrayList();

		private PrintDocument printDocument;
		private int printLine;
		#endregion

		public EditControl()
		{
			this.area = new EditArea(this);
			this.margin = new EditMargin(this);
			this.statusBar = new Label();
			this.editMenu = new ContextMenu(new MenuItem[] {
				new MenuItem("Cu&t", new EventHandler(this.Menu_Cut)),
				new MenuItem("&Copy", new EventHandler(this.Menu_Copy)),
				new MenuItem("&Paste", new EventHandler(this.Menu_Paste)),
				new MenuItem("-"),
				new MenuItem("&Undo", new EventHandler(this.Menu_Undo)),
				new MenuItem("&Redo", new EventHandler(this.Menu_Redo))});

			this.area.Dock = DockStyle.Fill;
			this.area.Multiline = true;
			this.area.WordWrap = false;
			this.area.AcceptsTab = true;
			this.area.HideSelection = false;
			this.area.DetectUrls = false;
			this.area.ScrollBars = RichTextBoxScrollBars.Both;
			this.area.Font = new Font(FontFamily.GenericMonospace, 9.75F);
			this.area.ContextMenu = this.editMenu;
			this.area.TextChanged += new EventHandler(this.Area_TextChanged);
			this.area.SelectionChanged += new EventHandler(this.Area_SelectionChanged);
			this.area.VScroll += new EventHandler(this.Area_Scrolled);
			this.area.Resize += new EventHandler(this.Area_Scrolled);

			this.margin.Dock = DockStyle.Left;
			this.statusBar.Dock = DockStyle.Bottom;
			this.statusBar.Height = 18;
			this.statusBar.BorderStyle = BorderStyle.Fixed3D;
			this.statusBar.TextAlign = ContentAlignment.MiddleLeft;
			this.statusBar.Visible = false;

			this.Controls.Add(this.area);
			this.Controls.Add(this.margin);
			this.Controls.Add(this.statusBar);
			this.current = this.State();
			this.LayoutMargin();
			this.ShowCaretPosition();
		}

		#region Text
		public override string Text
		{
			get { return this.area.Text; }
			set
			{
				// New text starts a new history: nothing to undo and no bookmarks.
				this.suspendRecording++;
				try
				{
					this.area.Text = (value == null) ? "" : value;
				}
				finally
				{
					this.suspendRecording--;
				}
				this.undo.Clear();
				this.redo.Clear();
				this.bookmarks.Clear();
				this.current = this.State();
				this.margin.Invalidate();
			}
		}

		/// <summary>
		/// The settings file of the language in the control; see the header for what is read.
		/// </summary>
		public string SettingFile
		{
			get { return this.settingFile; }
			set
			{
				this.settingFile = value;
				if(value == null || !File.Exists(value)) return;
				using(StreamReader reader = File.OpenText(value))
				{
					string line;
					while((line = reader.ReadLine()) != null)
					{
						int pos = line.IndexOf('=');
						if(pos == -1) continue;
						if(line.Substring(0, pos).Trim().ToLower() == "linecomment")
							this.lineComment = line.Substring(pos + 1).Trim();
					}
				}
			}
		}

		/// <summary>
		/// Selects from (startLine, startColumn) to (endLine, endColumn); positions past the end
		/// of a line or of the text stop there.
		/// </summary>
		public void Select(int startLine, int startColumn, int endLine, int endColumn)
		{
			int start = this.Offset(startLine, startColumn);
			int end = this.Offset(endLine, endColumn);
			if(end < start)
			{
				int swap = start; start = end; end = swap;
			}
			this.area.Select(start, end - start);
		}

		public void ScrollToViewCaret()
		{
			this.area.ScrollToCaret();
			this.margin.Invalidate();
		}
		#endregion

		#region Views
		public bool StatusBarVisible
		{
			get { return this.statusBar.Visible; }
			set { this.statusBar.Visible = value; }
		}

		public bool LineNumberMarginVisible
		{
			get { return this.lineNumberMarginVisible; }
			set { this.lineNumberMarginVisible = value; this.LayoutMargin(); }
		}

		/// <summary>
		/// The strip beside the line numbers where bookmarks are marked.
		/// </summary>
		public bool SelectionMarginVisible
		{
			get { return this.selectionMarginVisible; }
			set { this.selectionMarginVisible = value; this.LayoutMargin(); }
		}

		/// <summary>
		/// A blank strip left of the others, for the user's own marks.
		/// </summary>
		public bool UserMarginVisible
		{
			get { return this.userMarginVisible; }
			set { this.userMarginVisible = value; this.LayoutMargin(); }
		}

		public bool ContextMenuVisible
		{
			get { return this.contextMenuVisible; }
			set
			{
				this.contextMenuVisible = value;
				this.area.ContextMenu = value ? this.editMenu : null;
			}
		}

		/// <summary>
		/// Spaces are shown as dots and tabs as arrows.
		/// </summary>
		public bool WhiteSpaceVisible
		{
			get { return this.area.WhiteSpaceVisible; }
			set
			{
				this.area.WhiteSpaceVisible = value;
				this.area.Invalidate();
			}
		}
		#endregion

		#region Clipboard, undo and redo
		public void Cut()
		{
			this.area.Cut();
		}

		public void Copy()
		{
			this.area.Copy();
		}

		/// <summary>
		/// Pastes the clipboard's text (only the text, without formatting).
		/// </summary>
		public void Paste()
		{
			IDataObject data = Clipboard.GetDataObject();
			if(data == null || !data.GetDataPresent(DataFormats.Text)) return;
			this.area.SelectedText = (string)data.GetData(DataFormats.Text);
		}

		public void Undo()
		{
			if(this.undo.Count == 0) return;
			this.redo.Add(this.current);
			this.Restore((EditState)this.undo[this.undo.Count - 1]);
			this.undo.RemoveAt(this.undo.Count - 1);
		}

		public void Redo()
		{
			if(this.redo.Count == 0) return;
			this.undo.Add(this.current);
			this.Restore((EditState)this.redo[this.redo.Count - 1]);
			this.redo.RemoveAt(this.redo.Count - 1);
		}

		private EditState State()
		{
			return new EditState(this.area.Text, this.area.SelectionStart, this.area.SelectionLength);
		}

		private void Restore(EditState state)
		{
			this.suspendRecording++;
			try
			{
				this.area.Text = state.Text;
				this.area.Select(Math.Min(state.SelectionStart, this.area.TextLength), state.SelectionLength);
			}
			finally
			{
				this.suspendRecording--;
			}
			this.current = this.State();
			this.margin.Invalidate();
		}

		private void Area_TextChanged(object sender, EventArgs e)
		{
			if(this.suspendRecording == 0)
			{
				this.undo.Add(this.current);
				this.redo.Clear();
				this.current = this.State();
			}
			this.margin.Invalidate();
			this.OnTextChanged(EventArgs.Empty);
		}
		#endregion

		#region Comments
		/// <summary>
		/// Puts the line comment before every line of the selection (the caret's line when
		/// nothing is selected).
		/// </summary>
		public void CommentSelection()
		{
			int first, last;
			this.SelectedLines(out first, out last);
			this.BeginStep();
			for(int line = first; line <= last; line++)
			{
				this.area.Select(this.area.GetFirstCharIndexFromLine(line), 0);
				this.area.SelectedText = this.lineComment;
			}
			this.EndStep(first, last);
		}

		/// <summary>
		/// Takes the line comment off the lines of the selection that start with it (after their
		/// indentation).
		/// </summary>
		public void UncommentSelection()
		{
			int first, last;
			this.SelectedLines(out first, out last);
			this.BeginStep();
			for(int line = first; line <= last; line++)
			{
				string text = this.LineText(line);
				string code = text.TrimStart(' ', '\t');
				if(this.lineComment == "" || !code.StartsWith(this.lineComment)) continue;
				this.area.Select(this.area.GetFirstCharIndexFromLine(line) + text.Length - code.Length, this.lineComment.Length);
				this.area.SelectedText = "";
			}
			this.EndStep(first, last);
		}

		private void BeginStep()
		{
			this.suspendRecording++;
		}

		/// <summary>
		/// Records the changes since BeginStep as one undo step and selects the lines.
		/// </summary>
		private void EndStep(int first, int last)
		{
			this.suspendRecording--;
			int start = this.area.GetFirstCharIndexFromLine(first);
			int end = start + this.LineText(first).Length;
			if(last > first) end = this.area.GetFirstCharIndexFromLine(last) + this.LineText(last).Length;
			this.area.Select(start, end - start);
			if(this.area.Text != this.current.Text)
			{
				this.undo.Add(this.current);
				this.redo.Clear();
			}
			this.current = this.State();
			this.margin.Invalidate();
		}

		/// <summary>
		/// The lines (from 0) the selection covers; a selection that ends at the start of a
		/// line does not take that line.
		/// </summary>
		private void SelectedLines(out int first, out int last)
		{
			int start = this.area.SelectionStart;
			int end = start + this.area.SelectionLength;
			first = this.area.GetLineFromCharIndex(start);
			last = this.area.GetLineFromCharIndex(end);
			if(last > first && this.area.GetFirstCharIndexFromLine(last) == end) last--;
		}
		#endregion

		#region Bookmarks
		/// <summary>
		/// Sets or clears the bookmark of the caret's line.
		/// </summary>
		public void ToggleBookmark()
		{
			int line = this.CaretLine();
			int index = this.bookmarks.IndexOf(line);
			if(index != -1)
			{
				this.bookmarks.RemoveAt(index);
			}
			else
			{
				this.bookmarks.Add(line);
				this.bookmarks.Sort();
			}
			this.margin.Invalidate();
		}

		/// <summary>
		/// Moves the caret to the next bookmarked line, from the last one back to the first.
		/// </summary>
		public void NextBookmark()
		{
			if(this.bookmarks.Count == 0) return;
			int line = this.CaretLine();
			int target = (int)this.bookmarks[0];
			foreach(int mark in this.bookmarks)
			{
				if(mark > line)
				{
					target = mark;
					break;
				}
			}
			this.GoToLine(target);
		}

		/// <summary>
		/// Moves the caret to the previous bookmarked line, from the first one back to the last.
		/// </summary>
		public void PreviousBookmark()
		{
			if(this.bookmarks.Count == 0) return;
			int line = this.CaretLine();
			int target = (int)this.bookmarks[this.bookmarks.Count - 1];
			for(int i = this.bookmarks.Count - 1; i >= 0; i--)
			{
				if((int)this.bookmarks[i] < line)
				{
					target = (int)this.bookmarks[i];
					break;
				}
			}
			this.GoToLine(target);
		}

		public void ClearBookmarks()
		{
			this.bookmarks.Clear();
			this.margin.Invalidate();
		}

		internal bool IsBookmarked(int line)
		{
			return this.bookmarks.Contains(line);
		}

		private void GoToLine(int line)
		{
			this.Select(line, 1, line, 1);
			this.ScrollToViewCaret();
		}
		#endregion

		#region Printing
		/// <summary>
		/// Prints the text on the printer chosen in the print dialog.
		/// </summary>
		public void Print()
		{
			using(PrintDialog dialog = new PrintDialog())
			{
				dialog.Document = this.PrintDocument();
				if(dialog.ShowDialog(this) == DialogResult.OK)
					dialog.Document.Print();
			}
		}

		/// <summary>
		/// Shows the pages as Print prints them (a letter page with inch margins), one under the
		/// other, in a window of their own. The pages are drawn here, so no printer is needed.
		/// </summary>
		public void PrintPreview()
		{
			using(Form preview = new Form())
			{
				Panel pages = new Panel();
				pages.Dock = DockStyle.Fill;
				pages.AutoScroll = true;
				pages.BackColor = SystemColors.AppWorkspace;
				Rectangle page = new Rectangle(0, 0, 850, 1100);
				Rectangle margins = new Rectangle(100, 100, 650, 900);
				int top = 10;
				this.printLine = 0;
				bool more = true;
				while(more)
				{
					Bitmap image = new Bitmap(page.Width, page.Height);
					using(Graphics g = Graphics.FromImage(image))
					{
						g.Clear(Color.White);
						more = this.DrawPage(g, margins);
					}
					PictureBox box = new PictureBox();
					box.Image = image;
					box.SizeMode = PictureBoxSizeMode.AutoSize;
					box.Location = new Point(10, top);
					pages.Controls.Add(box);
					top += page.Height + 10;
				}
				preview.Text = "Print Preview";
				preview.ClientSize = new Size(page.Width + 40, 700);
				preview.StartPosition = FormStartPosition.CenterParent;
				preview.Controls.Add(pages);
				preview.ShowDialog(this);
				foreach(Control box in pages.Controls)
					((PictureBox)box).Image.Dispose();
			}
		}

		private PrintDocument PrintDocument()
		{
			if(this.printDocument == null)
			{
				this.printDocument = new PrintDocument();
				this.printDocument.BeginPrint += new PrintEventHandler(this.Document_BeginPrint);
				this.printDocument.PrintPage += new PrintPageEventHandler(this.Document_PrintPage);
			}
			return this.printDocument;
		}

		private void Document_BeginPrint(object sender, PrintEventArgs e)
		{
			this.printLine = 0;
		}

		private void Document_PrintPage(object sender, PrintPageEventArgs e)
		{
			e.HasMorePages = this.DrawPage(e.Graphics, e.MarginBounds);
		}

		/// <summary>
		/// Draws the lines from printLine on that fit in the margins, one line of text per printed
		/// line in the editor's font (a line too long for the page is cut at its margin); true
		/// while lines are left for another page.
		/// </summary>
		private bool DrawPage(Graphics g, Rectangle margins)
		{
			string[] lines = this.area.Lines;
			float height = this.area.Font.GetHeight(g);
			float y = margins.Top;
			while(this.printLine < lines.Length && y + height <= margins.Bottom)
			{
				RectangleF bounds = new RectangleF(margins.Left, y, margins.Width, height);
				g.DrawString(lines[this.printLine].Replace("\t", "    "), this.area.Font, Brushes.Black, bounds);
				this.printLine++;
				y += height;
			}
			return this.printLine < lines.Length;
		}
		#endregion

		#region Lines and positions
		internal int LineCount
		{
			get { return Math.Max(this.area.Lines.Length, 1); }
		}

		internal EditArea Area
		{
			get { return this.area; }
		}

		private string LineText(int line)
		{
			string[] lines = this.area.Lines;
			return (line < lines.Length) ? lines[line] : "";
		}

		/// <summary>
		/// The caret's line, from 1.
		/// </summary>
		private int CaretLine()
		{
			return this.area.GetLineFromCharIndex(this.area.SelectionStart) + 1;
		}

		private int Offset(int line, int column)
		{
			line = Math.Max(1, Math.Min(line, this.LineCount)) - 1;
			int start = this.area.GetFirstCharIndexFromLine(line);
			if(start < 0) start = this.area.TextLength;
			return start + Math.Max(0, Math.Min(column - 1, this.LineText(line).Length));
		}

		private void LayoutMargin()
		{
			this.margin.Width = (this.lineNumberMarginVisible ? EditMargin.NumberWidth : 0)
				+ (this.selectionMarginVisible ? EditMargin.StripWidth : 0)
				+ (this.userMarginVisible ? EditMargin.StripWidth : 0);
			this.margin.Visible = this.margin.Width > 0;
			this.margin.Invalidate();
		}

		private void ShowCaretPosition()
		{
			int line = this.area.GetLineFromCharIndex(this.area.SelectionStart);
			int start = this.area.GetFirstCharIndexFromLine(line);
			this.statusBar.Text = "Ln " + (line + 1) + ", Col " + (this.area.SelectionStart - Math.Max(start, 0) + 1);
		}

		private void Area_SelectionChanged(object sender, EventArgs e)
		{
			this.ShowCaretPosition();
			this.margin.Invalidate();
		}

		private void Area_Scrolled(object sender, EventArgs e)
		{
			this.margin.Invalidate();
		}
		#endregion

		#region Menu
		private void Menu_Cut(object sender, EventArgs e) { this.Cut(); }
		private void Menu_Copy(object sender, EventArgs e) { this.Copy(); }
		private void Menu_Paste(object sender, EventArgs e) { this.Paste(); }
		private void Menu_Undo(object sender, EventArgs e) { this.Undo(); }
		private void Menu_Redo(object sender, EventArgs e) { this.Redo(); }
		#endregion

		#region Parts
		private class EditState
		{
			internal readonly string Text;
			internal readonly int SelectionStart;
			internal readonly int SelectionLength;

			internal EditState(string text, int selectionStart, int selectionLength)
			{
				this.Text = text;
				this.SelectionStart = selectionStart;
				this.SelectionLength = selectionLength;
			}
		}

		/// <summary>
		/// The text area: a rich text box holding plain text, whose undo keys go to the editor's
		/// own history and which draws the white space marks over its text.
		/// </summary>
		internal class EditArea : RichTextBox
		{
			private const int WM_PAINT = 0x000F;
			private EditControl owner;
			internal bool WhiteSpaceVisible = false;

			internal EditArea(EditControl owner)
			{
				this.owner = owner;
			}

			protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
			{
				switch(keyData)
				{
					case Keys.Control | Keys.Z:
						this.owner.Undo();
						return true;
					case Keys.Control | Keys.Y:
						this.owner.Redo();
						return true;
					case Keys.Control | Keys.V:
					case Keys.Shift | Keys.Insert:
						this.owner.Paste();
						return true;
				}
				return base.ProcessCmdKey(ref msg, keyData);
			}

			protected override void WndProc(ref Message m)
			{
				base.WndProc(ref m);
				if(m.Msg == WM_PAINT && this.WhiteSpaceVisible)
					this.DrawWhiteSpace();
			}

			/// <summary>
			/// A dot in the middle of each space and an arrow along each tab of the lines in view.
			/// Positions are taken from the box at the start of a line and at and after a tab, and
			/// counted in characters of the (fixed width) font from there.
			/// </summary>
			private void DrawWhiteSpace()
			{
				string text = this.Text;
				int first = this.GetCharIndexFromPosition(new Point(1, 1));
				int last = this.GetCharIndexFromPosition(new Point(this.ClientSize.Width - 1, this.ClientSize.Height - 1));
				int start = this.GetFirstCharIndexFromLine(this.GetLineFromCharIndex(first));
				int lineHeight = this.Font.Height;
				int charWidth = this.CharWidth(text);
				int anchor = -1;
				Point anchorPoint = Point.Empty;
				using(Graphics g = this.CreateGraphics())
				using(Pen pen = new Pen(Color.DarkCyan))
				{
					for(int i = Math.Max(start, 0); i <= last && i < text.Length; i++)
					{
						char c = text[i];
						if(c == '\r' || c == '\n')
						{
							anchor = -1;
							continue;
						}
						if(anchor == -1 || c == '\t' || text[i - 1] == '\t')
						{
							anchor = i;
							anchorPoint = this.GetPositionFromCharIndex(i);
						}
						int x = anchorPoint.X + (i - anchor) * charWidth;
						int mid = anchorPoint.Y + lineHeight / 2;
						if(c == ' ')
						{
							g.FillRectangle(Brushes.DarkCyan, x + charWidth / 2 - 1, mid - 1, 2, 2);
						}
						else if(c == '\t')
						{
							int end = (i + 1 < text.Length) ? this.GetPositionFromCharIndex(i + 1).X : x + 4 * charWidth;
							g.DrawLine(pen, x + 1, mid, end - 2, mid);
							g.DrawLine(pen, end - 5, mid - 3, end - 2, mid);
							g.DrawLine(pen, end - 5, mid + 3, end - 2, mid);
						}
					}
				}
			}

			/// <summary>
			/// The width of a character, from the first two characters of a line that has them.
			/// </summary>
			private int CharWidth(string text)
			{
				int lines = this.Lines.Length;
				for(int line = 0; line < lines; line++)
				{
					int s = this.GetFirstCharIndexFromLine(line);
					if(s < 0 || s + 2 > text.Length) break;
					if(" \t\r\n".IndexOf(text[s]) == -1 && " \t\r\n".IndexOf(text[s + 1]) == -1)
						return Math.Max(1, this.GetPositionFromCharIndex(s + 1).X - this.GetPositionFromCharIndex(s).X);
				}
				return Math.Max(1, TextRenderer.MeasureText("MM", this.Font).Width - TextRenderer.MeasureText("M", this.Font).Width);
			}
		}

		/// <summary>
		/// The margin left of the text: the user strip, the line numbers and the bookmark strip,
		/// each when visible. A bookmarked line has a mark in the bookmark strip, or its number
		/// drawn on a highlight when the strip is hidden.
		/// </summary>
		private class EditMargin : Control
		{
			internal const int NumberWidth = 40;
			internal const int StripWidth = 14;
			private EditControl owner;

			internal EditMargin(EditControl owner)
			{
				this.owner = owner;
				this.BackColor = SystemColors.Control;
				this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.DoubleBuffer, true);
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				base.OnPaint(e);
				EditArea area = this.owner.Area;
				int lineHeight = area.Font.Height;
				int first = area.GetLineFromCharIndex(area.GetCharIndexFromPosition(new Point(1, 1)));
				int firstStart = area.GetFirstCharIndexFromLine(first);
				int top = ((firstStart < 0) ? 1 : area.GetPositionFromCharIndex(firstStart).Y) + area.Top - this.Top;
				int x = this.owner.UserMarginVisible ? StripWidth : 0;
				using(StringFormat format = new StringFormat())
				{
					format.Alignment = StringAlignment.Far;
					for(int line = first; line < this.owner.LineCount && top < this.Height; line++, top += lineHeight)
					{
						bool marked = this.owner.IsBookmarked(line + 1);
						if(this.owner.LineNumberMarginVisible)
						{
							Rectangle bounds = new Rectangle(x, top, NumberWidth - 4, lineHeight);
							if(marked && !this.owner.SelectionMarginVisible)
								e.Graphics.FillRectangle(Brushes.LightSkyBlue, bounds);
							e.Graphics.DrawString((line + 1).ToString(), area.Font, Brushes.Teal, bounds, format);
						}
						if(marked && this.owner.SelectionMarginVisible)
						{
							int left = this.Width - StripWidth + 2;
							e.Graphics.FillRectangle(Brushes.SteelBlue, left, top + 2, StripWidth - 4, lineHeight - 4);
						}
					}
				}
			}
		}
		#endregion
	}
}
