/*
 * A user control for editing one code-library item's source text and keyword in an EditControl,
 * and for inserting that text into the IDE. Binding an item through SourceCodeItem loads its
 * keyword, code and language settings, and records the code as a baseline. Save writes both back
 * and resets that baseline; IsDirty compares the baseline and the item's keyword against the
 * current text. Edits in either box raise CodeChanged. Toolbar clicks are routed by each button's
 * Tag to editor commands or to three paste modes, each of which runs the text through
 * SubstituteTags first.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using IxdaNix.CodeLibrary;

namespace IxdaNix
{
	internal partial class CodeEditor : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ImageList imlCodeEditor;
		private System.Windows.Forms.TextBox Keyword;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ToolBar tbrCodeEditor;
		private System.Windows.Forms.ToolBarButton tbOpen;
		private System.Windows.Forms.ToolBarButton tb1;
		private System.Windows.Forms.ToolBarButton tbCut;
		private System.Windows.Forms.ToolBarButton tbCopy;
		private System.Windows.Forms.ToolBarButton tbPaste;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton tbPasteSelection;
		private System.Windows.Forms.ToolBarButton tbPasteMethod;
		private System.Windows.Forms.ToolBarButton tbPasteFile;
		private System.Windows.Forms.ToolBarButton tb2;
		private System.Windows.Forms.ToolBarButton tbUndo;
		private System.Windows.Forms.ToolBarButton tbRedo;
		private System.Windows.Forms.ToolBarButton tb3;
		private System.Windows.Forms.ToolBarButton tbComment;
		private System.Windows.Forms.ToolBarButton tbUnComment;
		private System.Windows.Forms.ToolBarButton tb4;
		private System.Windows.Forms.ToolBarButton tbBookmark;
		private System.Windows.Forms.ToolBarButton tbNextBookmark;
		private System.Windows.Forms.ToolBarButton tbPreviousBookmark;
		private System.Windows.Forms.ToolBarButton tbClearBookmark;
		private System.Windows.Forms.ToolBarButton tb5;
		private System.Windows.Forms.ToolBarButton tbViewWhiteSpace;
		private System.Windows.Forms.ToolBarButton tb6;
		private System.Windows.Forms.ToolBarButton tbPrint;
		private System.Windows.Forms.ToolBarButton tbPrintPreview;
		private Syncfusion.Windows.Forms.Edit.EditControl Code;
		private System.Windows.Forms.OpenFileDialog ofd;
		private System.Windows.Forms.SaveFileDialog sfd;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Its Extension is used by PasteAsFile. It is set only through CodeLanguage; binding an
		/// item loads that item's language settings without assigning this field.
		/// </summary>
		private Language codeLanguage;
		private ItemCode codeItem;
		/// <summary>
		/// The code text as last loaded or saved. IsDirty measures unsaved edits against it.
		/// </summary>
		private string compareSource;

		/// <summary>
		/// Raised for edits to either the code or the keyword box, once Code_Load has attached the
		/// code handler.
		/// </summary>
		public event EventHandler CodeChanged;

		public CodeEditor()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Resets the baseline before clearing the text, so an empty editor counts as unchanged
		/// code.
		/// </summary>
		public void Clear()
		{
			this.compareSource = "";
			this.Code.Text = "";
		}

		public string SourceCode
		{
			get {return this.Code.Text;}
		}

		/// <summary>
		/// The setter dereferences value.INIFile, so a null language throws.
		/// </summary>
		internal Language CodeLanguage
		{
			get {return this.codeLanguage;}
			set 
			{
				this.codeLanguage = value;
				this.LoadSettingsFile(value.INIFile);
			}
		}

		private string CodeKeyword
		{
			get {return this.Keyword.Text;}
			set {this.Keyword.Text = value;}
		}

		internal ItemCode SourceCodeItem
		{
			get {return this.codeItem;}
			set 
			{
				this.codeItem = value;
				if (this.codeItem != null)
				{
					this.Enabled = true;
					this.Keyword.Text = this.codeItem.Keyword;
					// The baseline is set before Code.Text is assigned. A CodeChanged listener
					// that checks IsDirty during that assignment therefore sees both values equal
					// and gets false.
					this.compareSource = this.codeItem.Code;
					this.LoadSettingsFile(this.codeItem.Language.INIFile);
					this.Code.StatusBarVisible = false;
					this.Code.UserMarginVisible = false;
					this.Code.SelectionMarginVisible = false;
					this.Code.LineNumberMarginVisible = true;
					this.Code.ContextMenuVisible = false;
					this.Code.Text = this.codeItem.Code;
					this.Code.Select(1, 1, 1, 1);
					this.Code.ScrollToViewCaret();
					this.Code.Refresh();
					return;
				}
				this.Keyword.Text = "";
				this.Code.Text = "";
				this.Enabled = false;
			}
		}

		/// <summary>
		/// Does nothing without a bound item. The baseline is refreshed after saving, so IsDirty
		/// turns false. No keyword baseline is needed, because IsDirty reads the keyword from the
		/// item itself.
		/// </summary>
		public void Save()
		{
			if (this.codeItem == null) return;
			this.codeItem.Code = this.Code.Text;
			this.codeItem.Keyword = this.Keyword.Text;
			this.codeItem.Save();
			this.compareSource = this.codeItem.Code;
		}

		/// <summary>
		/// For example, with baseline "a" and editor text "ab", the first test returns true. The
		/// keyword is compared only when an item is bound.
		/// </summary>
		public bool IsDirty
		{
			get 
			{
				if (this.compareSource != this.Code.Text) return true;
				if ((this.codeItem != null) && (this.codeItem.Keyword != this.Keyword.Text)) return true;
				return false;
			}
		}

		/// <summary>
		/// Exceptions thrown by subscribers are published rather than passed back into the editor's
		/// event.
		/// </summary>
		private void Code_Changed(object sender, EventArgs e)
		{
			try 
			{
				if (this.CodeChanged != null)
					this.CodeChanged(this, EventArgs.Empty);
			}
			catch (Exception ex) {Globals.PublishError(ex);}
		}

		/// <summary>
		/// Any failure also yields "", which LoadSettingsFile treats as having no settings.
		/// </summary>
		private string ReadSettingsFile(string filename)
		{
			try 
			{
				Assembly thisExe = Assembly.GetExecutingAssembly();
				// The resource name is "IxdaNix." plus the file name. A missing resource
				// returns "".
				Stream file = thisExe.GetManifestResourceStream("IxdaNix." + filename);
				if (file == null) return "";
				StreamReader sr = new StreamReader(file);
				return sr.ReadToEnd();
			}
			catch (Exception ex) 
			{
				Globals.PublishError(ex);
				return "";
			}
		}

		/// <summary>
		/// Names that start with "*" go straight to the editor. Any other name is looked for under
		/// InstallPath. If the file is missing, it is created there from the embedded resource, and
		/// later loads use the disk copy. If no resource text is found, SettingFile is left as it
		/// was.
		/// </summary>
		private void LoadSettingsFile(string iniFile)
		{
			try 
			{
				if (iniFile.StartsWith("*"))
				{
					this.Code.SettingFile = iniFile;
					return;
				}
				// The name is appended with no separator, so InstallPath must end with one.
				string path = Globals.InstallPath + iniFile;
				if (!File.Exists(path))
				{
					string settings = this.ReadSettingsFile(iniFile);
					if (settings == "") return;
					using (StreamWriter sw = File.CreateText(path))
					{
						sw.Write(settings);
					}
				}
				this.Code.SettingFile = path;
			}
			catch (Exception ex) {Globals.PublishError(ex);}
		}

		/// <summary>
		/// Replaces the editor text with the file's contents. The baseline is left unchanged, so
		/// the loaded text shows as unsaved.
		/// </summary>
		private void OpenCodeFile()
		{
			this.ofd.Filter = "Source Code Files|*.cs;*.vb;*.html;*.xml;*.sql;*.h;*.c;*.cpp;*.vbs;*.js";
			this.ofd.Multiselect = false;
			this.ofd.CheckFileExists = true;
			this.ofd.CheckPathExists = true;
			if (this.ofd.ShowDialog() != DialogResult.OK) return;
			if ((this.ofd.FileName != "") && File.Exists(this.ofd.FileName))
			{
				StreamReader reader = null;
				try 
				{
					reader = File.OpenText(this.ofd.FileName);
					this.Code.Text = reader.ReadToEnd();
				}
				catch (Exception ex) 
				{
					MessageBox.Show(ex.Message, "Could not open the indicated file");
				}
				finally 
				{
					if (reader != null) reader.Close();
				}
			}
		}

		/// <summary>
		/// Needs an active selection in the IDE. Where the text lands and how "{CURSOR}" is handled
		/// are left to InsertTemplate.
		/// </summary>
		private void PasteAsSelection()
		{
			DOM.TextSelection sel = Globals.ActiveSelection;
			if (sel == null)
			{
				MessageBox.Show("You must have a source code file open and the cursor placed in the desired location", "Cannot insert code");
				return;
			}
			// Tags are filled as in the other paste modes and SharpInsert.
			CodeLibrary.CodeLibrary.InsertTemplate(sel, CodeLibrary.CodeLibrary.SubstituteTags(this.Code.Text));
		}

		/// <summary>
		/// Finds the class enclosing the top of the current selection. The text is inserted at the
		/// start of the line holding that class's end point, ahead of its closing line, and
		/// SmartFormat then re-indents it.
		/// </summary>
		private void PasteAsMethod()
		{
			DOM.TextSelection sel = Globals.ActiveSelection;
			if (sel == null)
			{
				MessageBox.Show("You must have a source code file open", "Cannot insert code");
				return;
			}
			DOM.CodeFile codeFile = sel.Parent.ProjectItem.CodeFile;
			DOM.CodeElement classElement = codeFile.CodeElementFromPoint(DOM.ElementKind.Class, sel.TopPoint);
			if (classElement == null)
			{
				MessageBox.Show("You must have the cursor placed inside of the class where you would like to insert the method", "Cannot insert code");
				return;
			}
			DOM.EditPoint insertPoint = classElement.EndPoint.CreateEditPoint();
			insertPoint.StartOfLine();
			string text = CodeLibrary.CodeLibrary.SubstituteTags(this.Code.Text);
			// The marker is dropped here because this mode leaves the cursor wherever the insert
			// ends.
			text = text.Replace("{CURSOR}", "");
			// The method ends its own line, so the class's closing line stays after it.
			if (!text.EndsWith("\n")) text += "\r\n";
			sel.MoveTo(false, insertPoint);
			sel.Insert(text);
			sel.SmartFormat();
		}

		/// <summary>
		/// The new file's name is the project folder, then the bound item's parent name, then the
		/// language extension. For example, "C:\Proj\" + "Helpers" + ".cs" gives
		/// "C:\Proj\Helpers.cs". An existing file of that name is never overwritten.
		/// </summary>
		private void PasteAsFile()
		{
			if (!DOM.Solution.GetInstance().IsOpen)
			{
				MessageBox.Show("You must have an open Solution in order to add a new file", "Cannot insert code");
				return;
			}
			DOM.Project project = Globals.ActiveProject;
			if (project == null)
			{
				MessageBox.Show("You must have an active Project in order to add a new file", "Cannot insert code");
				return;
			}
			string folder = project.LocalPath;
			string extension = this.codeLanguage.Extension;
			// LocalPath is concatenated directly, so it must end with a separator.
			string fileName = folder + this.codeItem.Parent.Name + extension;
			if (File.Exists(fileName))
			{
				MessageBox.Show("There is already a file in the project folder named '" + this.codeItem.Parent.Name + "'", "Cannot create file");
				return;
			}
			StreamWriter writer = null;
			try 
			{
				string text = CodeLibrary.CodeLibrary.SubstituteTags(this.Code.Text);
				text = text.Replace("{CURSOR}", "");
				writer = File.CreateText(fileName);
				// WriteLine adds a trailing line break after the template.
				writer.WriteLine(text);
			}
			catch (Exception ex) 
			{
				MessageBox.Show(ex.Message, "Could not create file");
			}
			finally 
			{
				if (writer != null) writer.Close();
			}
			// Adds the written file to the project and opens it in code view.
			DOM.ProjectItem item = project.ProjectItems.AddFromFile(fileName);
			item.Open(DOM.ViewMode.Code);
		}

		private void tbrCodeEditor_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Buttons are matched by their Tag string, not by reference. A tag with no case here
			// does nothing.
			switch (e.Button.Tag.ToString())
			{
				case "tbOpen":
					this.OpenCodeFile();
					break;
				case "tbCut":
					this.Code.Cut();
					break;
				case "tbCopy":
					this.Code.Copy();
					break;
				case "tbPaste":
					this.Code.Paste();
					break;
				case "tbPasteSelection":
					this.PasteAsSelection();
					break;
				case "tbPasteMethod":
					this.PasteAsMethod();
					break;
				case "tbPasteFile":
					this.PasteAsFile();
					break;
				case "tbUndo":
					this.Code.Undo();
					break;
				case "tbRedo":
					this.Code.Redo();
					break;
				case "tbComment":
					this.Code.CommentSelection();
					break;
				case "tbUnComment":
					this.Code.UncommentSelection();
					break;
				case "tbBookmark":
					this.Code.ToggleBookmark();
					break;
				case "tbNextBookmark":
					this.Code.NextBookmark();
					break;
				case "tbPreviousBookmark":
					this.Code.PreviousBookmark();
					break;
				case "tbClearBookmark":
					this.Code.ClearBookmarks();
					break;
				case "tbViewWhiteSpace":
					// Toggles between showing and hiding whitespace.
					this.Code.WhiteSpaceVisible = !this.Code.WhiteSpaceVisible;
					break;
				case "tbPrint":
					this.Code.Print();
					break;
				case "tbPrintPreview":
					this.Code.PrintPreview();
					break;
			}
		}

		private void label3_Click(object sender, System.EventArgs e)
		{
		}

		private void Languages_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}

		private void label2_Click(object sender, System.EventArgs e)
		{
		}

		private void Code_Load(object sender, System.EventArgs e)
		{
			// The editor of a tab first shown after its item was bound loads with the item's code,
			// which is not a change.
			this.compareSource = this.Code.Text;
			// The handler is attached only here, so text set before the editor loads raises no
			// CodeChanged.
			this.Code.TextChanged += new EventHandler(this.Code_Changed);
		}

		private void Keyword_TextChanged(object sender, System.EventArgs e)
		{
			// Routes keyword edits through the same path, so one event reports both kinds of
			// change.
			this.Code_Changed(sender, e);
		}
	}
}
