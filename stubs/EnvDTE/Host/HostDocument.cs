// Stand-in for Visual Studio's documents (EnvDTE.Document): a file's text buffer (HostTextDocument),
// shown and typed into in a document window of the host, saved back to the file; DocumentSaved /
// DocumentClosing raised. A project item's document is loaded once (its code model reads the same
// buffer) and shown when the item is opened; closing the window without saving puts the buffer back to
// the file's text. A file changed on disk is read again while the buffer has no unsaved edits. Own code.
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace EnvDTE.Host
{
	public class HostDocument : Document
	{
		/// <summary>The language GUIDs of the code model (C# and VB), by file extension.</summary>
		internal const string CSharpLanguage = "{B5E9BD34-6D3E-4B5D-925E-8A43B79820B4}";
		internal const string VBLanguage = "{B5E9BD33-6D3E-4B5D-925E-8A43B79820B4}";
		internal const string TextDocumentKind = "{8E7B96A8-E33D-11D0-A6D5-00C04FB67F6A}";

		HostDTE dte;
		HostDocumentWindow window;
		HostProjectItem item;
		TextBox view;
		HostTextDocument textDocument;
		string fullName;
		bool saved = true;
		bool reloading;
		DateTime fileTime;

		HostDocument(HostDTE dte, string fullName, HostProjectItem item)
		{
			this.dte = dte;
			this.fullName = fullName;
			this.item = item;
			view = HostWindow.CreateTextView(false);
			textDocument = new HostTextDocument(dte, this, ReadFile());
			textDocument.Bind(view);
			textDocument.Changed += delegate
			{
				if(!reloading)
					Saved = false;
			};
		}

		string ReadFile()
		{
			fileTime = File.Exists(fullName) ? File.GetLastWriteTimeUtc(fullName) : DateTime.MinValue;
			return File.Exists(fullName) ? File.ReadAllText(fullName) : "";
		}

		/// <summary>The document of a file, loaded but not shown.</summary>
		public static HostDocument Load(HostDTE dte, string fullName, HostProjectItem item)
		{
			return new HostDocument(dte, fullName, item);
		}

		/// <summary>Opens a file in a document window (a project item's own document), makes it the active one and returns the window.</summary>
		public static HostWindow Open(HostDTE dte, string fullName, HostProjectItem item)
		{
			return (item != null ? item.LoadDocument() : new HostDocument(dte, fullName, null)).Show();
		}

		/// <summary>Shows the document in its window (a new one when it has none open) and activates it.</summary>
		internal HostWindow Show()
		{
			CheckDisk();
			if(window == null || window.IsClosed)
			{
				window = new HostDocumentWindow(dte, this);
				Saved = saved;
			}
			window.Activate();
			return window;
		}

		/// <summary>Reads the file again when it changed on disk and the buffer has no unsaved edits.</summary>
		internal void CheckDisk()
		{
			if(saved && File.Exists(fullName) && File.GetLastWriteTimeUtc(fullName) != fileTime)
				Reload();
		}

		void Reload()
		{
			reloading = true;
			try
			{
				textDocument.SetText(ReadFile(), false);
				textDocument.ClearUndo();
				Saved = true;
			}
			finally
			{
				reloading = false;
			}
		}

		/// <summary>The window closed: unsaved edits are dropped, the buffer holds the file's text again.</summary>
		internal void WindowClosed()
		{
			if(!saved)
				Reload();
		}

		/// <summary>The document's text as the view shows it (line breaks "\r\n"); setting it is one edit.</summary>
		public string Text
		{
			get { return textDocument.Text.Replace("\n", "\r\n"); }
			set { textDocument.SetText(value, true); }
		}

		public TextBox View { get { return view; } }
		public HostTextDocument TextDocument { get { return textDocument; } }
		public HostWindow Window { get { return window; } }

		/// <summary>True while the document has no open window.</summary>
		public bool IsClosed { get { return window == null || window.IsClosed; } }

		public int IndentSize { get; set; } = 4;
		public int TabSize { get; set; } = 4;
		public string FullName { get { return fullName; } }
		public string Name { get { return System.IO.Path.GetFileName(fullName); } }
		public string Path { get { return System.IO.Path.GetDirectoryName(fullName) + System.IO.Path.DirectorySeparatorChar; } }
		public string Kind { get { return TextDocumentKind; } }
		public string Type { get { return "Text"; } }
		public ProjectItem ProjectItem { get { return item; } }

		public string Language
		{
			get
			{
				switch(System.IO.Path.GetExtension(fullName).ToLowerInvariant())
				{
					case ".cs": return CSharpLanguage;
					case ".vb": return VBLanguage;
				}
				return "Plain Text";
			}
		}

		public bool ReadOnly
		{
			get { return view.ReadOnly; }
			set { view.ReadOnly = value; }
		}

		public bool Saved
		{
			get { return saved; }
			set
			{
				saved = value;
				if(window != null && !window.IsClosed)
					window.Caption = Name + (saved ? "" : " *");
			}
		}

		/// <summary>The text selection of the document (an EnvDTE.TextSelection).</summary>
		public virtual object Selection { get { return textDocument.Selection; } }

		public void Activate()
		{
			Show();
		}

		public void Close(vsSaveChanges Save = vsSaveChanges.vsSaveChangesPrompt)
		{
			if(!IsClosed)
				window.Close(Save);
		}

		/// <summary>Writes the text to the file (or another), marks it saved and raises DocumentSaved.</summary>
		public vsSaveStatus Save(string FileName = "")
		{
			SaveTo(string.IsNullOrEmpty(FileName) ? fullName : System.IO.Path.GetFullPath(FileName));
			return vsSaveStatus.vsSaveSucceeded;
		}

		internal void SaveTo(string path)
		{
			File.WriteAllText(path, textDocument.Text.Replace("\n", textDocument.NewLine), new UTF8Encoding(false));
			if(path == fullName)
			{
				fileTime = File.GetLastWriteTimeUtc(path);
				Saved = true;
			}
			dte.HostEvents.RaiseDocumentSaved(this);
		}

		internal void Renamed(string newPath)
		{
			fullName = newPath;
			if(File.Exists(newPath))
				fileTime = File.GetLastWriteTimeUtc(newPath);
			Saved = saved;
		}

		public void ClearBookmarks() { textDocument.ClearBookmarks(); }
		public bool MarkText(string Pattern, int Flags = 0) { return textDocument.MarkText(Pattern, Flags); }
		public void PrintOut() { textDocument.PrintOut(); }
		public bool Redo() { return textDocument.Redo(); }
		public bool ReplaceText(string FindText, string ReplaceText, int Flags = 0) { return textDocument.ReplaceAll(FindText, ReplaceText, Flags); }
		public bool Undo() { return textDocument.Undo(); }
	}

	/// <summary>The document window of an open file: docked among the documents.</summary>
	public class HostDocumentWindow : HostWindow
	{
		HostDocument document;

		internal HostDocumentWindow(HostDTE dte, HostDocument document)
			: base(dte, document.Name, DocumentKind, HostDocument.TextDocumentKind, document.View, document, false)
		{
			this.document = document;
		}

		public override HostDocument HostDocument { get { return document; } }

		protected override void ReleaseMembers()
		{
			document.WindowClosed();
		}
	}
}
