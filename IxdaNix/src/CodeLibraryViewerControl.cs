/*
 * Hosts a user control that browses and edits a code library: a sorted tree of categories and
 * items on the left, and on the right a name box plus a tab control holding a rich-text Notes tab
 * and one code editor tab per library language. Selecting a tree node flows through
 * ProcessNodeClick into the category or item handlers, which fill the name, notes and editors.
 * Edits are written back by PerformSave, which the toolbar, Ctrl/Alt+S and the before-select save
 * prompt all use. The tree nodes carry their library objects in Tag, and most handlers branch on
 * that type.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;
using IxdaNix.CodeLibrary;
using System.IO;

namespace IxdaNix
{
	/// <summary>
	/// Summary description for CodeLibraryViewerControl.
	/// </summary>
	internal class CodeLibraryViewerControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Set by the constructor to the most recently built control and handed out by GetInstance.
		/// </summary>
		private static CodeLibraryViewerControl instance;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox ItemName;
		private System.Windows.Forms.TreeView tvwLib;
		private System.Windows.Forms.ContextMenu Options;
		private System.Windows.Forms.MenuItem mnuAddCategory;
		private System.Windows.Forms.MenuItem mnuAddTemplate;
		private System.Windows.Forms.MenuItem mnuDelete;
		private System.Windows.Forms.MenuItem mnuRefresh;
		private System.Windows.Forms.ImageList imlCodeEditor;
		private System.Windows.Forms.SaveFileDialog sfd;
		private System.Windows.Forms.OpenFileDialog ofd;
		private System.Windows.Forms.ImageList imlTree;
		private System.Windows.Forms.ImageList imlNotes;
		private System.Windows.Forms.ColorDialog cdlg;
		private System.Windows.Forms.ToolBar toolBar1;
		private System.Windows.Forms.ImageList imlToolbar;
		private System.Windows.Forms.ToolBarButton tbConnect;
		private System.Windows.Forms.ToolBarButton tbRefresh;
		private System.Windows.Forms.TabPage tabNotes;
		private System.Windows.Forms.ToolBar tbrNotes;
		private System.Windows.Forms.ToolBarButton tbNotesCopy;
		private System.Windows.Forms.ToolBarButton tbNotesCut;
		private System.Windows.Forms.ToolBarButton tbNotesPaste;
		private System.Windows.Forms.ToolBarButton toolBarSeperator1;
		private System.Windows.Forms.ToolBarButton tbBold;
		private System.Windows.Forms.ToolBarButton tbItalic;
		private System.Windows.Forms.ToolBarButton tbUnderline;
		private System.Windows.Forms.ToolBarButton tbFontColor;
		private System.Windows.Forms.ToolBarButton Seperator1;
		private System.Windows.Forms.ToolBarButton tbLeftJustify;
		private System.Windows.Forms.ToolBarButton tbCenter;
		private System.Windows.Forms.ToolBarButton tbRightJustify;
		private System.Windows.Forms.ToolBarButton Seperator2;
		private System.Windows.Forms.ToolBarButton tbPicture;
		private System.Windows.Forms.ToolBarButton Seperator3;
		private System.Windows.Forms.ToolBarButton tbUndoNotes;
		private System.Windows.Forms.ToolBarButton tbRedoNotes;
		private System.Windows.Forms.RichTextBox Notes;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.Panel pnlCode;
		private System.Windows.Forms.ImageList imlLanguages;
		private System.Windows.Forms.ToolBarButton tbSave;
		private System.Windows.Forms.MenuItem mnuExport;
		private System.Windows.Forms.ToolBarButton tbExport;
		private System.Windows.Forms.ToolBarButton tbImport;
		private System.Windows.Forms.MenuItem mnuImport;
		private System.Windows.Forms.MenuItem mnuMove;
		private System.Windows.Forms.MenuItem mnuMark;
		private System.Windows.Forms.MenuItem mnuSeperator1;
		private System.Windows.Forms.MenuItem mnuSeperator2;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Offset between a language tab's normal image and its image for empty code; it equals the
		/// library's language count. With 3 languages, language 1 uses image 1 when it has code and
		/// image 4 when empty.
		/// </summary>
		private int disabledIndex;

		internal static CodeLibraryViewerControl GetInstance() { return instance; }

		private CodeLibrary.CodeLibrary library = null;
		/// <summary>
		/// Tab index restored when an item is shown; index 0 is Notes, so language tabs start at 1.
		/// </summary>
		private int activeTab = 0;
		/// <summary>
		/// Node chosen by Mark for Move; PerformMove clears it after every attempt, so each move
		/// needs a fresh mark.
		/// </summary>
		private TreeNode marked = null;
		private string selectedItemID = "";
		/// <summary>
		/// Set by any Notes text change and reset after notes are loaded; PromptSave reads it only
		/// for categories.
		/// </summary>
		private bool notesChanged = false;

		public CodeLibraryViewerControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Overwrites any earlier instance, so GetInstance returns the last control built.
			instance = this;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only on an explicit dispose are the designer-owned components, such as the image
			// lists, released.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CodeLibraryViewerControl));
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.panel2 = new System.Windows.Forms.Panel();
			this.ItemName = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabNotes = new System.Windows.Forms.TabPage();
			this.tbrNotes = new System.Windows.Forms.ToolBar();
			this.tbNotesCopy = new System.Windows.Forms.ToolBarButton();
			this.tbNotesCut = new System.Windows.Forms.ToolBarButton();
			this.tbNotesPaste = new System.Windows.Forms.ToolBarButton();
			this.toolBarSeperator1 = new System.Windows.Forms.ToolBarButton();
			this.tbBold = new System.Windows.Forms.ToolBarButton();
			this.tbItalic = new System.Windows.Forms.ToolBarButton();
			this.tbUnderline = new System.Windows.Forms.ToolBarButton();
			this.tbFontColor = new System.Windows.Forms.ToolBarButton();
			this.Seperator1 = new System.Windows.Forms.ToolBarButton();
			this.tbLeftJustify = new System.Windows.Forms.ToolBarButton();
			this.tbCenter = new System.Windows.Forms.ToolBarButton();
			this.tbRightJustify = new System.Windows.Forms.ToolBarButton();
			this.Seperator2 = new System.Windows.Forms.ToolBarButton();
			this.tbPicture = new System.Windows.Forms.ToolBarButton();
			this.Seperator3 = new System.Windows.Forms.ToolBarButton();
			this.tbUndoNotes = new System.Windows.Forms.ToolBarButton();
			this.tbRedoNotes = new System.Windows.Forms.ToolBarButton();
			this.imlNotes = new System.Windows.Forms.ImageList(this.components);
			this.Notes = new System.Windows.Forms.RichTextBox();
			this.imlLanguages = new System.Windows.Forms.ImageList(this.components);
			this.imlCodeEditor = new System.Windows.Forms.ImageList(this.components);
			this.panel1 = new System.Windows.Forms.Panel();
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.tbConnect = new System.Windows.Forms.ToolBarButton();
			this.tbRefresh = new System.Windows.Forms.ToolBarButton();
			this.tbSave = new System.Windows.Forms.ToolBarButton();
			this.tbExport = new System.Windows.Forms.ToolBarButton();
			this.tbImport = new System.Windows.Forms.ToolBarButton();
			this.imlToolbar = new System.Windows.Forms.ImageList(this.components);
			this.tvwLib = new System.Windows.Forms.TreeView();
			this.Options = new System.Windows.Forms.ContextMenu();
			this.mnuAddCategory = new System.Windows.Forms.MenuItem();
			this.mnuAddTemplate = new System.Windows.Forms.MenuItem();
			this.mnuSeperator1 = new System.Windows.Forms.MenuItem();
			this.mnuImport = new System.Windows.Forms.MenuItem();
			this.mnuExport = new System.Windows.Forms.MenuItem();
			this.mnuMove = new System.Windows.Forms.MenuItem();
			this.mnuMark = new System.Windows.Forms.MenuItem();
			this.mnuSeperator2 = new System.Windows.Forms.MenuItem();
			this.mnuDelete = new System.Windows.Forms.MenuItem();
			this.mnuRefresh = new System.Windows.Forms.MenuItem();
			this.imlTree = new System.Windows.Forms.ImageList(this.components);
			this.sfd = new System.Windows.Forms.SaveFileDialog();
			this.ofd = new System.Windows.Forms.OpenFileDialog();
			this.cdlg = new System.Windows.Forms.ColorDialog();
			this.pnlCode = new System.Windows.Forms.Panel();
			this.panel2.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.tabNotes.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(172, 0);
			this.splitter1.MinExtra = 250;
			this.splitter1.MinSize = 150;
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(4, 592);
			this.splitter1.TabIndex = 8;
			this.splitter1.TabStop = false;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.ItemName);
			this.panel2.Controls.Add(this.label1);
			this.panel2.Controls.Add(this.tabControl1);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(172, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(456, 592);
			this.panel2.TabIndex = 7;
			this.panel2.Paint += new System.Windows.Forms.PaintEventHandler(this.panel2_Paint);
			// 
			// ItemName
			// 
			this.ItemName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.ItemName.Location = new System.Drawing.Point(56, 8);
			this.ItemName.Name = "ItemName";
			this.ItemName.Size = new System.Drawing.Size(394, 20);
			this.ItemName.TabIndex = 2;
			this.ItemName.Text = "";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(41, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "&Name :";
			// 
			// tabControl1
			// 
			this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl1.Controls.Add(this.tabNotes);
			this.tabControl1.ImageList = this.imlLanguages;
			this.tabControl1.ItemSize = new System.Drawing.Size(42, 18);
			this.tabControl1.Location = new System.Drawing.Point(4, 32);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(448, 558);
			this.tabControl1.TabIndex = 0;
			this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
			// 
			// tabNotes
			// 
			this.tabNotes.Controls.Add(this.tbrNotes);
			this.tabNotes.Controls.Add(this.Notes);
			this.tabNotes.Location = new System.Drawing.Point(4, 22);
			this.tabNotes.Name = "tabNotes";
			this.tabNotes.Size = new System.Drawing.Size(440, 532);
			this.tabNotes.TabIndex = 0;
			this.tabNotes.Text = "Notes";
			// 
			// tbrNotes
			// 
			this.tbrNotes.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.tbrNotes.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.tbNotesCopy,
																						this.tbNotesCut,
																						this.tbNotesPaste,
																						this.toolBarSeperator1,
																						this.tbBold,
																						this.tbItalic,
																						this.tbUnderline,
																						this.tbFontColor,
																						this.Seperator1,
																						this.tbLeftJustify,
																						this.tbCenter,
																						this.tbRightJustify,
																						this.Seperator2,
																						this.tbPicture,
																						this.Seperator3,
																						this.tbUndoNotes,
																						this.tbRedoNotes});
			this.tbrNotes.ButtonSize = new System.Drawing.Size(8, 8);
			this.tbrNotes.Divider = false;
			this.tbrNotes.DropDownArrows = true;
			this.tbrNotes.ImageList = this.imlNotes;
			this.tbrNotes.Location = new System.Drawing.Point(0, 0);
			this.tbrNotes.Name = "tbrNotes";
			this.tbrNotes.ShowToolTips = true;
			this.tbrNotes.Size = new System.Drawing.Size(440, 26);
			this.tbrNotes.TabIndex = 2;
			this.tbrNotes.TabStop = true;
			this.tbrNotes.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tbrNotes_ButtonClick);
			// 
			// tbNotesCopy
			// 
			this.tbNotesCopy.ImageIndex = 2;
			this.tbNotesCopy.Tag = "tbNotesCopy";
			this.tbNotesCopy.ToolTipText = "Copy to Clipboard";
			// 
			// tbNotesCut
			// 
			this.tbNotesCut.ImageIndex = 3;
			this.tbNotesCut.Tag = "tbNotesCut";
			this.tbNotesCut.ToolTipText = "Cut to Clipboard";
			// 
			// tbNotesPaste
			// 
			this.tbNotesPaste.ImageIndex = 13;
			this.tbNotesPaste.Tag = "tbNotesPaste";
			this.tbNotesPaste.ToolTipText = "Paste from Clipboard";
			// 
			// toolBarSeperator1
			// 
			this.toolBarSeperator1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbBold
			// 
			this.tbBold.ImageIndex = 0;
			this.tbBold.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.tbBold.Tag = "tbBold";
			this.tbBold.ToolTipText = "Font Bold";
			// 
			// tbItalic
			// 
			this.tbItalic.ImageIndex = 4;
			this.tbItalic.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.tbItalic.Tag = "tbItalic";
			this.tbItalic.ToolTipText = "Font Italic";
			// 
			// tbUnderline
			// 
			this.tbUnderline.ImageIndex = 8;
			this.tbUnderline.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.tbUnderline.Tag = "tbUnderline";
			this.tbUnderline.ToolTipText = "Font Underline";
			// 
			// tbFontColor
			// 
			this.tbFontColor.ImageIndex = 11;
			this.tbFontColor.Tag = "tbFontColor";
			this.tbFontColor.ToolTipText = "Font Color";
			// 
			// Seperator1
			// 
			this.Seperator1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbLeftJustify
			// 
			this.tbLeftJustify.ImageIndex = 6;
			this.tbLeftJustify.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.tbLeftJustify.Tag = "tbLeftJustify";
			this.tbLeftJustify.ToolTipText = "Left Justify";
			// 
			// tbCenter
			// 
			this.tbCenter.ImageIndex = 1;
			this.tbCenter.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.tbCenter.Tag = "tbCenter";
			this.tbCenter.ToolTipText = "Center Justify";
			// 
			// tbRightJustify
			// 
			this.tbRightJustify.ImageIndex = 7;
			this.tbRightJustify.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.tbRightJustify.Tag = "tbRightJustify";
			this.tbRightJustify.ToolTipText = "Right Justify";
			// 
			// Seperator2
			// 
			this.Seperator2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbPicture
			// 
			this.tbPicture.ImageIndex = 12;
			this.tbPicture.Tag = "tbPicture";
			this.tbPicture.ToolTipText = "Insert Image";
			// 
			// Seperator3
			// 
			this.Seperator3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.Seperator3.Visible = false;
			// 
			// tbUndoNotes
			// 
			this.tbUndoNotes.ImageIndex = 9;
			this.tbUndoNotes.Tag = "tbUndoNotes";
			this.tbUndoNotes.ToolTipText = "Undo";
			this.tbUndoNotes.Visible = false;
			// 
			// tbRedoNotes
			// 
			this.tbRedoNotes.ImageIndex = 10;
			this.tbRedoNotes.Tag = "tbRedoNotes";
			this.tbRedoNotes.ToolTipText = "Redo";
			this.tbRedoNotes.Visible = false;
			// 
			// imlNotes
			// 
			this.imlNotes.ImageSize = new System.Drawing.Size(16, 16);
			this.imlNotes.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlNotes.ImageStream")));
			this.imlNotes.TransparentColor = System.Drawing.Color.Silver;
			// 
			// Notes
			// 
			this.Notes.AcceptsTab = true;
			this.Notes.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.Notes.Location = new System.Drawing.Point(2, 26);
			this.Notes.Name = "Notes";
			this.Notes.Size = new System.Drawing.Size(434, 502);
			this.Notes.TabIndex = 0;
			this.Notes.Text = "";
			this.Notes.TextChanged += new System.EventHandler(this.Notes_TextChanged);
			this.Notes.SelectionChanged += new System.EventHandler(this.Notes_SelectionChanged);
			// 
			// imlLanguages
			// 
			this.imlLanguages.ImageSize = new System.Drawing.Size(16, 16);
			this.imlLanguages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlLanguages.ImageStream")));
			this.imlLanguages.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// imlCodeEditor
			// 
			this.imlCodeEditor.ImageSize = new System.Drawing.Size(16, 16);
			this.imlCodeEditor.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlCodeEditor.ImageStream")));
			this.imlCodeEditor.TransparentColor = System.Drawing.Color.Silver;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.toolBar1);
			this.panel1.Controls.Add(this.tvwLib);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(172, 592);
			this.panel1.TabIndex = 6;
			// 
			// toolBar1
			// 
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.tbConnect,
																						this.tbRefresh,
																						this.tbSave,
																						this.tbExport,
																						this.tbImport});
			this.toolBar1.ButtonSize = new System.Drawing.Size(18, 18);
			this.toolBar1.DropDownArrows = true;
			this.toolBar1.ImageList = this.imlToolbar;
			this.toolBar1.Location = new System.Drawing.Point(0, 0);
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.ShowToolTips = true;
			this.toolBar1.Size = new System.Drawing.Size(172, 28);
			this.toolBar1.TabIndex = 1;
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			// 
			// tbConnect
			// 
			this.tbConnect.ImageIndex = 0;
			this.tbConnect.Tag = "tbConnect";
			this.tbConnect.ToolTipText = "Update Data Connection";
			// 
			// tbRefresh
			// 
			this.tbRefresh.ImageIndex = 1;
			this.tbRefresh.Tag = "tbRefresh";
			this.tbRefresh.ToolTipText = "Refresh";
			// 
			// tbSave
			// 
			this.tbSave.ImageIndex = 3;
			this.tbSave.Tag = "tbSave";
			this.tbSave.ToolTipText = "Save Changes";
			// 
			// tbExport
			// 
			this.tbExport.ImageIndex = 4;
			this.tbExport.Tag = "tbExport";
			this.tbExport.ToolTipText = "Export";
			this.tbExport.Visible = false;
			// 
			// tbImport
			// 
			this.tbImport.ImageIndex = 5;
			this.tbImport.Tag = "tbImport";
			this.tbImport.ToolTipText = "Import";
			this.tbImport.Visible = false;
			// 
			// imlToolbar
			// 
			this.imlToolbar.ImageSize = new System.Drawing.Size(16, 16);
			this.imlToolbar.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlToolbar.ImageStream")));
			this.imlToolbar.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// tvwLib
			// 
			this.tvwLib.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tvwLib.ContextMenu = this.Options;
			this.tvwLib.HideSelection = false;
			this.tvwLib.ImageList = this.imlTree;
			this.tvwLib.Location = new System.Drawing.Point(4, 28);
			this.tvwLib.Name = "tvwLib";
			this.tvwLib.ShowRootLines = false;
			this.tvwLib.Size = new System.Drawing.Size(164, 558);
			this.tvwLib.TabIndex = 0;
			this.tvwLib.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvwLib_MouseDown);
			this.tvwLib.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.tvwLib_AfterExpand);
			this.tvwLib.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.tvwLib_AfterCollapse);
			this.tvwLib.DoubleClick += new System.EventHandler(this.tvwLib_DoubleClick);
			this.tvwLib.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvwLib_AfterSelect);
			this.tvwLib.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvwLib_BeforeSelect);
			// 
			// Options
			// 
			this.Options.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.mnuAddCategory,
																					this.mnuAddTemplate,
																					this.mnuSeperator1,
																					this.mnuImport,
																					this.mnuExport,
																					this.mnuMove,
																					this.mnuMark,
																					this.mnuSeperator2,
																					this.mnuDelete,
																					this.mnuRefresh});
			// 
			// mnuAddCategory
			// 
			this.mnuAddCategory.Index = 0;
			this.mnuAddCategory.Text = "Add &Folder";
			this.mnuAddCategory.Click += new System.EventHandler(this.mnuAddCategory_Click);
			// 
			// mnuAddTemplate
			// 
			this.mnuAddTemplate.Index = 1;
			this.mnuAddTemplate.Text = "Add &Item";
			this.mnuAddTemplate.Click += new System.EventHandler(this.mnuAddTemplate_Click);
			// 
			// mnuSeperator1
			// 
			this.mnuSeperator1.Index = 2;
			this.mnuSeperator1.Text = "-";
			// 
			// mnuImport
			// 
			this.mnuImport.Index = 3;
			this.mnuImport.Text = "I&mport";
			this.mnuImport.Visible = false;
			this.mnuImport.Click += new System.EventHandler(this.mnuImport_Click);
			// 
			// mnuExport
			// 
			this.mnuExport.Index = 4;
			this.mnuExport.Text = "E&xport";
			this.mnuExport.Visible = false;
			this.mnuExport.Click += new System.EventHandler(this.mnuExport_Click);
			// 
			// mnuMove
			// 
			this.mnuMove.Enabled = false;
			this.mnuMove.Index = 5;
			this.mnuMove.Text = "&Move";
			this.mnuMove.Click += new System.EventHandler(this.mnuMove_Click);
			// 
			// mnuMark
			// 
			this.mnuMark.Index = 6;
			this.mnuMark.Text = "M&ark for Move";
			this.mnuMark.Click += new System.EventHandler(this.mnuMark_Click);
			// 
			// mnuSeperator2
			// 
			this.mnuSeperator2.Index = 7;
			this.mnuSeperator2.Text = "-";
			// 
			// mnuDelete
			// 
			this.mnuDelete.Index = 8;
			this.mnuDelete.Text = "&Delete";
			this.mnuDelete.Click += new System.EventHandler(this.mnuDelete_Click);
			// 
			// mnuRefresh
			// 
			this.mnuRefresh.Enabled = false;
			this.mnuRefresh.Index = 9;
			this.mnuRefresh.Text = "&Refresh";
			this.mnuRefresh.Click += new System.EventHandler(this.mnuRefresh_Click);
			// 
			// imlTree
			// 
			this.imlTree.ImageSize = new System.Drawing.Size(16, 16);
			this.imlTree.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlTree.ImageStream")));
			this.imlTree.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// sfd
			// 
			this.sfd.DefaultExt = "cs";
			this.sfd.FileName = "doc1";
			this.sfd.Filter = "C# Code Files|*.cs";
			this.sfd.Title = "Save C# Code File";
			// 
			// ofd
			// 
			this.ofd.DefaultExt = "cs";
			this.ofd.Filter = "C# Code Files|*.cs";
			this.ofd.Title = "Load C# Code File";
			// 
			// cdlg
			// 
			this.cdlg.SolidColorOnly = true;
			// 
			// pnlCode
			// 
			this.pnlCode.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlCode.Enabled = false;
			this.pnlCode.Location = new System.Drawing.Point(0, 0);
			this.pnlCode.Name = "pnlCode";
			this.pnlCode.Size = new System.Drawing.Size(440, 460);
			this.pnlCode.TabIndex = 0;
			// 
			// CodeLibraryViewerControl
			// 
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.Name = "CodeLibraryViewerControl";
			this.Size = new System.Drawing.Size(628, 592);
			this.Load += new System.EventHandler(this.CodeLibraryViewerControl_Load);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CodeLibraryViewerControl_KeyDown);
			this.panel2.ResumeLayout(false);
			this.tabControl1.ResumeLayout(false);
			this.tabNotes.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Private Methods
		/// <Summary>
		/// Set the image for the treenode
		/// </Summary>
		/// <param name="node">TreeNode to set the image for</param>
		private void SetNodeImage(TreeNode node)
		{
			// Picks a tree image: 2 for the root or an untagged node, 0 for an item, 2 for a
			// category and 4 once it has at least one loaded item child; expanded nodes use the
			// next image, so an expanded category with items shows 5.
			int idx = 0;
			try
			{
				if(node.Tag == null || node.Tag is CodeLibrary.CodeLibrary)
				{
					idx = 2;
				}
				else if(node.Tag is CodeLibrary.Item)
				{
					idx = 0;
				}
				else if(node.Tag is CodeLibrary.Category)
				{
					idx = 2;
					// Only child nodes already in the tree count, so a category whose children
					// have not been loaded shows the plain folder image.
					foreach(TreeNode n in node.Nodes)
					{
						if(n.Tag is CodeLibrary.Item)
						{
							idx = 4;
							break;
						}
					}
				}
			}
			catch{}//Non Critical Error

			// Expand and collapse handlers call this again, so the image keeps the open or closed
			// state.
			if(node.IsExpanded)
				idx ++;
			node.ImageIndex = idx;
			node.SelectedImageIndex = idx;
		}

		/// <summary>
		/// Show the notes text in the Notes tab
		/// </summary>
		/// <param name="Text">The notes to load into the window</param>
		private void ShowSelectedNotes(string Text)
		{
			// Assigning Rtf raises TextChanged, which sets notesChanged; the flag is cleared
			// afterwards so freshly loaded notes are not seen as edits.
			Notes.ResetText();
			Notes.Rtf = Text;
			notesChanged = false;
		}

		/// <summary>
		/// Returns the Tag of the selected node, or null when nothing is selected.
		/// </summary>
		private object SelectedObject()
		{
			if(tvwLib.SelectedNode == null)
				return null;

			return tvwLib.SelectedNode.Tag;
		}

		/// <summary>
		/// Binds each code entry of the selected item to its language tab's editor; for anything
		/// other than an item, the code panel is disabled and the Notes tab is shown instead.
		/// </summary>
		private void ShowCodeItem(int languageIndex)
		{
			if(SelectedObject() == null)
				return;

			if(!(SelectedObject() is CodeLibrary.Item))
			{
				pnlCode.Enabled = false;
				tabControl1.SelectedTab = tabNotes;
				return;
			}

			pnlCode.Enabled = true;
			CodeLibrary.Item item = (CodeLibrary.Item)SelectedObject();

			int tabIndex = 1;
			foreach(CodeLibrary.ItemCode ic in item.CodeItems)
			{
				// tabIndex starts at 1 because Controls[0] is the Notes tab. CodeItems must line up
				// one to one with the language tabs.
				TabPage tp = (TabPage)tabControl1.Controls[tabIndex++];
				CodeEditor ce = (CodeEditor)tp.Controls[0];
				ce.SourceCodeItem = ic;
			}
		}

		/// <summary>
		/// Save the category
		/// </summary>
		/// <param name="category">Category to save</param>
		private void SaveCategory(CodeLibrary.Category category)
		{
			// The duplicate check runs only when the name has changed, so saving a category under
			// its own name passes; on a clash nothing is saved.
			if(ItemName.Text != category.Name &&category.Collection.Contains(ItemName.Text))
			{
				MessageBox.Show("There is already a Category named '"+ItemName.Text+"' at this level.  Please rename this category before saving.", "Duplicate Category");
				return;
			}

			category.Name = ItemName.Text;
			category.Notes = Notes.Rtf;
			category.Save(false);

			// Keeps the tree label in step with the saved name; PerformSave then re-sorts the
			// node.
			tvwLib.SelectedNode.Text = category.Name;
		}

		/// <summary>
		/// Delete a Category and its children
		/// </summary>
		/// <param name="categoryNode">Category to delete</param>
		private void DeleteCategory(TreeNode categoryNode)
		{
			// The parent is read before Remove, after which the node no longer has a parent.
			TreeNode parentNode = categoryNode.Parent;

			((CodeLibrary.Category)categoryNode.Tag).Delete();
			categoryNode.Remove();
			tvwLib.SelectedNode = parentNode;
			// Called directly so the name box, notes and editors show the parent rather than the
			// deleted category.
			ProcessNodeClick(parentNode);
		}

		/// <summary>
		/// Save the item
		/// </summary>
		/// <param name="item">Item to save</param>
		private void SaveItem(CodeLibrary.Item item)
		{
			item.Name = ItemName.Text;
			item.Notes = Notes.Rtf;
			item.Save(false);

			// Each language tab's editor saves its own code entry; the Notes tab has no Language
			// tag and is skipped.
			foreach(TabPage tp in tabControl1.Controls)
			{
				if(tp.Tag is Language)
				{
					CodeEditor ce = (CodeEditor)tp.Controls[0];
					ce.Save();
				}
			}
			tvwLib.SelectedNode.Text = item.Name;
		}

		/// <summary>
		/// Delete an Item
		/// </summary>
		/// <param name="itemNode">Item to delete</param>
		private void DeleteItem(TreeNode itemNode)
		{
			// Same order as DeleteCategory: capture the parent, delete the data, drop the node,
			// then show the parent.
			TreeNode parentNode = itemNode.Parent;

			((CodeLibrary.Item)itemNode.Tag).Delete();
			itemNode.Remove();
			tvwLib.SelectedNode = parentNode;
			ProcessNodeClick(parentNode);
		}

		/// <summary>
		/// Add a new Tab for the code items
		/// </summary>
		/// <param name="language">The language object</param>
		private void AddLanguageTab(Language language)
		{
			// The tab's Tag holds the Language, which is how the rest of the control tells
			// language tabs from the Notes tab.
			TabPage tp = new TabPage(language.Name);
			CodeEditor ce = new CodeEditor();
			ce.Dock = DockStyle.Fill;
			ce.CodeLanguage = language;
			ce.Clear();
			// Every editor reports edits here so the tab image and asterisk follow the code's
			// state.
			ce.CodeChanged += new EventHandler(Code_Changed);
			tp.Controls.Add(ce);
			tp.Tag = language;
			tabControl1.Controls.Add(tp);
		}

		/// <summary>
		/// Triggered when code is changed in the editor
		/// </summary>
		private void Code_Changed(object sender, EventArgs e)
		{
			CodeEditor ce = (CodeEditor)sender;
			TabPage tp = (TabPage)ce.Parent;
			Language lang = (Language)tp.Tag;
			// Strips the empty-code offset if present, then adds it back only when the code is
			// empty. With 3 languages, a tab at image 4 whose code becomes non-empty moves to 1.
			int index = tp.ImageIndex;
			if(index >= disabledIndex)
				index -= disabledIndex;
			if(ce.SourceCode.Length == 0)
				index += disabledIndex;
			tp.ImageIndex = index;
			// An asterisk after the language name marks unsaved code.
			if(ce.IsDirty)
				tp.Text = lang.Name + "*";
			else
				tp.Text = lang.Name;
			
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Load the Code Library into the interface
		/// </summary>
		/// <param name="library">The library to load</param>
		public void LoadLibrary(CodeLibrary.CodeLibrary library)
		{
			// Rebuilds the tree from scratch with the library as the single root and its top-level
			// categories as children; deeper levels load on demand when a category is clicked.
			this.library = library;
			tvwLib.Nodes.Clear();
			// Sorting keeps siblings in alphabetical order; SortNode relies on this to reposition
			// renamed nodes.
			tvwLib.Sorted = true;
			TreeNode node = tvwLib.Nodes.Add("Code Library");
			node.Tag = library;
			SetNodeImage(node);
			foreach(CodeLibrary.Category cat in library.Categories)
			{
				TreeNode child = node.Nodes.Add(cat.Name);
				child.Tag = cat;
				SetNodeImage(child);
			}
			// Must be set before the tabs are reset below, since ResetLanguageButtons adds this
			// offset to each tab image.
			disabledIndex = library.Languages.Count;

			//Add Language Tabs
			if(tabControl1.TabCount == 1)
			{
				foreach(CodeLibrary.Language lang in library.Languages)
				{
					AddLanguageTab(lang);
				}
			}
			// Restores the last chosen language tab, defaulting to 1, the first language tab.
			activeTab = Globals.Properties.GetProperty("ActiveCodeLanguage", 1);
			node.Expand();
			ResetLanguageButtons();
		}

		/// <summary>
		/// Process a tree node click
		/// </summary>
		/// <param name="node">TreeNode to process</param>
		private void ProcessNodeClick(TreeNode node)
		{
			// Save stays disabled unless the node turns out to be a category or item, the only
			// cases that reach the end.
			tbSave.Enabled = false;

			if(node.Tag == null)
			{
				ResetLanguageButtons();
				return;
			}

			// Categories clear the editors and load notes; items fill the editors and skip the
			// reset so tab images are set from their code.
			if(node.Tag is CodeLibrary.Category)
			{
				ResetLanguageButtons();
				ProcessCategoryClick(node);
			}
			else if(node.Tag is CodeLibrary.Item)
			{
				ProcessItemClick(node);
			}
			else if(node.Tag is CodeLibrary.CodeLibrary)
			{
				ResetLanguageButtons();
				ShowSelectedNotes("");
				return;
			}
			else
			{
				ResetLanguageButtons();
				return;
			}
			tbSave.Enabled = true;
			// The root and untagged nodes return before this, so their context menu is set only by
			// the right-click handler.
			SetContextMenu(node);
		}

		/// <summary>
		/// Process a category node click
		/// </summary>
		/// <param name="node">The category node that was clicked</param>
		private void ProcessCategoryClick(TreeNode node)
		{
			CodeLibrary.Category category = (CodeLibrary.Category)node.Tag;
			ItemName.Text = category.Name;
			selectedItemID = category.ID.ToString();
			
			//Load Children
			if(node.Nodes.Count == 0)
			{
				foreach(CodeLibrary.Category temp in category.Categories)
				{
					TreeNode child = node.Nodes.Add(temp.Name);
					child.Tag = temp;
					SetNodeImage(child);
				}
				foreach(CodeLibrary.Item item in category.Items)
				{
					TreeNode child = node.Nodes.Add(item.Name);
					child.Tag = item;
					SetNodeImage(child);
				}
				// Refreshes the category's image now that its item children exist.
				SetNodeImage(node);
			}
			
			ShowSelectedNotes(category.Notes);
			// Unbinds every editor so no item's code stays editable while a category is shown.
			foreach(TabPage tp in tabControl1.Controls)
				if(tp.Tag is Language)
					((CodeEditor)tp.Controls[0]).SourceCodeItem = null;

			// Shows the Notes tab; selecting index 0 does not change the remembered language tab.
			tabControl1.SelectedIndex = 0;
		}

		private void ResetLanguageButtons()
		{
			// Puts every language tab back in its empty state: offset image, name without asterisk
			// and a cleared editor. The counter advances only for language tabs, so the first
			// language gets 0 + disabledIndex.
			int index = 0;
			foreach(TabPage tp in tabControl1.Controls)
				if(tp.Tag is Language)
				{
					tp.ImageIndex = index + disabledIndex;
					index++;
					tp.Text = ((Language)tp.Tag).Name;
					((CodeEditor)tp.Controls[0]).Clear();
				}
		}

		private void SetActiveTab(int index)
		{
			// Stored in the shared properties so the choice survives the next LoadLibrary.
			Globals.Properties.SetProperty("ActiveCodeLanguage", index);
			activeTab = index;
		}

		/// <summary>
		/// Process a item node click
		/// </summary>
		/// <param name="node">The item node that was clicked</param>
		private void ProcessItemClick(TreeNode node)
		{
			CodeLibrary.Item item = (CodeLibrary.Item)node.Tag;
			ItemName.Text = item.Name;
			selectedItemID = item.ID.ToString();

			ShowSelectedNotes(item.Notes);
			int languageIndex = 0;
			foreach(CodeLibrary.ItemCode ic in item.CodeItems)
			{
				// This assumes CodeItems are in the same order as library.Languages and that there
				// is no more than one per language tab. Tab languageIndex + 1 skips the Notes tab, so a
				// longer list would index past the last tab.
				TabPage tp = (TabPage)tabControl1.Controls[languageIndex + 1];
				CodeLibrary.Language lang =(CodeLibrary.Language)tp.Tag;
				// A language with code gets its plain image and an empty one gets the offset
				// image, the same rule Code_Changed applies while editing.
				if(ic.Code != "")
					tp.ImageIndex = languageIndex;
				else
					tp.ImageIndex = languageIndex + disabledIndex;
				CodeEditor ce = (CodeEditor)tp.Controls[0];
				ce.SourceCodeItem = ic;
				// Redraws the tab so the new image shows at once.
				tp.Refresh();
				languageIndex++;
			}
			// Opens the remembered language tab for items.
			tabControl1.SelectedIndex = activeTab;
		}

		private void tvwLib_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Every valid selection, by mouse, keyboard or code, is routed through
			// ProcessNodeClick.
			if(e.Node == null)
				return;
			ProcessNodeClick(e.Node);
		}

		private void Notes_TextChanged(object sender, System.EventArgs e)
		{
			notesChanged = true;
		}

		/// <summary>
		/// Re-adds a clone under the same parent so the sorted tree places it by its new text, then
		/// selects the clone because the old node is gone.
		/// </summary>
		private void SortNode(TreeNode parent, TreeNode node)
		{
			TreeNode newNode = (TreeNode)node.Clone();
			node.Remove();
			parent.Nodes.Add(newNode);
			tvwLib.SelectedNode = newNode;
		}
		#endregion

		#region Process Buttons

		/// <summary>
		/// Saves whatever the selected node holds, then re-sorts it; the root has no parent and
		/// keeps its place.
		/// </summary>
		private void PerformSave()
		{
			if(SelectedObject() == null)
				return;

			if(SelectedObject() is CodeLibrary.Category)
			{
				SaveCategory((CodeLibrary.Category)SelectedObject());
			}
			else if(SelectedObject() is CodeLibrary.Item)
			{
				SaveItem((CodeLibrary.Item)SelectedObject());
			}
			TreeNode node = tvwLib.SelectedNode;
			TreeNode parent = node.Parent;
			if(parent != null)
				SortNode(parent, node);
		}

		private void PerformExport()
		{
			TreeNode node = tvwLib.SelectedNode;

			// Only nodes whose Tag can write itself to XML are exported.
			if(node == null || !(node.Tag is IXmlPersistable))
				return;

			// These settings stay on the shared save dialog after the export.
			sfd.DefaultExt = ".clx";
			sfd.Filter = "CodeLibrary Export Files|*.clx";
			sfd.FileName = node.Text + ".clx";
			sfd.CheckPathExists = true;
			sfd.OverwritePrompt = true;
			sfd.Title = "Export CodeLibrary data";
			DialogResult result = sfd.ShowDialog();
			if(result != DialogResult.OK)
				return;

			if(sfd.FileName == "")
				return;

			XmlDocument xml = new XmlDocument();
			// The object's XML element becomes the root of a new document saved to the chosen
			// file.
			xml.AppendChild(((IXmlPersistable)node.Tag).WriteToXml(xml));
			xml.Save(sfd.FileName);
		}

		private void PerformImport()
		{
			TreeNode node = tvwLib.SelectedNode;

			if(node == null || !(node.Tag is IXmlPersistable))
				return;

			ofd.DefaultExt = ".clx";
			ofd.Filter = "CodeLibrary Export Files|*.clx";
			ofd.CheckFileExists = true;
			ofd.CheckPathExists = true;
			ofd.Title = "Import CodeLibrary data";
			DialogResult result = ofd.ShowDialog();
			if(result != DialogResult.OK)
				return;

			if(ofd.FileName == "")
				return;

			// A category imports from the document's root element, while the whole library takes
			// the full document and is then reloaded through LoadLibrary.
			XmlDocument xml = FileServices.ReadXmlFile(ofd.FileName);
			if(node.Tag is CodeLibrary.Category)
			{
				((CodeLibrary.Category)node.Tag).Import(xml.DocumentElement);
				// The children are listed again, so the imported ones join them.
				node.Nodes.Clear();
				ProcessCategoryClick(node);
				// Expands so the re-listed children, imported ones included, are visible.
				if(!node.IsExpanded)
					node.Expand();
			}
			else if(node.Tag is CodeLibrary.CodeLibrary)
			{
				((CodeLibrary.CodeLibrary)node.Tag).Import(xml);
				LoadLibrary((CodeLibrary.CodeLibrary)node.Tag);
			}
		}

		private void PerformMove()
		{
			try
			{
				// The selected node is the destination and the marked node is what moves.
				TreeNode node = tvwLib.SelectedNode;
				if(node == null || !(node.Tag is IXmlPersistable))
					return;

				if(node.Tag is CodeLibrary.Category)
				{
					CodeLibrary.Category newParent = ((CodeLibrary.Category)node.Tag);
					// Items and categories each re-parent themselves to the chosen category.
					if(marked.Tag is CodeLibrary.Item)
					{
						((CodeLibrary.Item)marked.Tag).SetParent(newParent);
					}
					else
					{
						((CodeLibrary.Category)marked.Tag).SetParent(newParent);
					}
				}
				else if(node.Tag is CodeLibrary.CodeLibrary)
				{
					((CodeLibrary.Category)marked.Tag).SetParent(null);
				}
			
				// The tree is updated only after the data move succeeds, by adding a clone under
				// the target and removing the original.
				node.Nodes.Add((TreeNode)marked.Clone());
				marked.Remove();
			}
			catch(Exception ex)
			{
				// On failure the tree is left unchanged and the error text is shown.
				MessageBox.Show("The move operation failed: " + ex.Message, "Operation failed");
			}
			marked = null;
		}

		private void PerformMark()
		{
			TreeNode node = tvwLib.SelectedNode;

			// Only tagged library objects can be marked; the mark stays until a move is attempted.
			if(node == null || !(node.Tag is IXmlPersistable))
				return;

			marked = node;
		}
		#endregion
		#region Context Menu Methods
		/// <summary>
		/// Allows a move only when both nodes exist, the target is not the marked node or one of
		/// its descendants, the target is a category or the root, and an item is going into a
		/// category.
		/// </summary>
		private bool CanMoveNode(TreeNode marked, TreeNode current)
		{
			TreeNode node = current;
			
			if(current == null || marked == null)
				return false;

			// Walks up from the target to the root; meeting the marked node means the target lies
			// inside the marked subtree. Marking folder A and choosing A's child B stops at A, so
			// the move is refused.
			do
			{
				if(marked == node)
					return false;
				node = node.Parent;
			}while(node != null);

			if(!(current.Tag is Category) && !(current.Tag is CodeLibrary.CodeLibrary))
				return false;

			if((marked.Tag is Item) && !(current.Tag is Category))
				return false;

			return true;
		}

		private void SetContextMenu(TreeNode node)
		{
			// Delete is offered only for nodes without child nodes in the tree.
			mnuDelete.Enabled = node.Nodes.Count == 0;
			// Recomputed for each node because whether a move is possible depends on both the mark
			// and the target.
			mnuMove.Enabled = CanMoveNode(marked, node);

			if(node.Tag == null) return;

			if(node.Tag is CodeLibrary.Category)
			{
				mnuSeperator1.Visible = true;
				mnuAddCategory.Visible = true;
				mnuAddTemplate.Visible = true;
				mnuExport.Enabled = true;
				mnuImport.Enabled = true;
			}
			else if(node.Tag is CodeLibrary.Item)
			{
				mnuSeperator1.Visible = false;
				mnuAddCategory.Visible = false;
				mnuAddTemplate.Visible = false;
				mnuExport.Enabled = true;
				mnuImport.Enabled = false;
			}
			else if(node.Tag is CodeLibrary.CodeLibrary)
			{
				mnuAddCategory.Visible = true;
				mnuAddTemplate.Visible = false;
				mnuExport.Enabled = true;
				mnuImport.Enabled = true;
			}
			// Regardless of the branch above, Export is enabled and shown only while a debugger is
			// attached, and the toolbar buttons follow the menu items.
			mnuExport.Enabled = Debugger.IsAttached;
			mnuExport.Visible = mnuExport.Enabled;
			mnuImport.Enabled = mnuImport.Enabled;
			mnuImport.Visible = mnuImport.Enabled;
			tbExport.Enabled = mnuExport.Enabled;
			tbImport.Enabled = mnuImport.Enabled;
		}

		private void tvwLib_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Right-clicking selects the node under the pointer first, so the context menu acts on
			// that node.
			if(e.Button != MouseButtons.Right)
				return;

			TreeNode node = tvwLib.GetNodeAt(e.X, e.Y);
			if(node == null)
				return;

			tvwLib.SelectedNode = node;
			SetContextMenu(node);
		}

		private void mnuAddCategory_Click(object sender, System.EventArgs e)
		{
			TreeNode node = tvwLib.SelectedNode;

			if(node == null)
				return;

			if(!(node.Tag is CodeLibrary.Category) && !(node.Tag is CodeLibrary.CodeLibrary))
				return;

			// Finds the first free name: if "New Topic" and "New Topic 1" exist, the loop moves to
			// "New Topic 1" and then settles on "New Topic 2".
			string text = "New Topic";
			CodeLibrary.Category cat = null;

			if(node.Tag is CodeLibrary.Category)
			{
				int i = 1;
				CodeLibrary.Category category = (CodeLibrary.Category)node.Tag;
				while(category.Categories.Contains(text))
					text = "New Topic " + i++;
				cat = category.Categories.AddNew(text);
			}
			else
			{
				int i = 1;
				while(library.Categories.Contains(text))
					text = "New Topic " + i++;
				cat = library.Categories.AddNew(text);
			}
			// Selecting the new node loads its name into the box, which is then selected and
			// focused so typing renames it.
			TreeNode newNode = node.Nodes.Add(text);
			newNode.Tag = cat;
			SetNodeImage(newNode);
			tvwLib.SelectedNode = newNode;
			ItemName.SelectAll();
			ItemName.Focus();
			// The parent's image is refreshed since it gained a child.
			SetNodeImage(node);
		}

		private void mnuAddTemplate_Click(object sender, System.EventArgs e)
		{
			TreeNode node = tvwLib.SelectedNode;
			if(node == null)
				return;

			if(!(node.Tag is CodeLibrary.Category))
				return;

			// Same naming loop as for folders, giving "New Item", "New Item 1" and so on; items
			// are only added under categories.
			string text = "New Item";
			CodeLibrary.Item item = null;
			int i=1;

			CodeLibrary.Category category = (CodeLibrary.Category)node.Tag;
			while(category.Items.Contains(text))
				text = "New Item " + i++;	
			item = category.Items.AddNew(text);

			TreeNode newNode = node.Nodes.Add(text);
			newNode.Tag = item;
			SetNodeImage(newNode);
			tvwLib.SelectedNode = newNode;
			ItemName.SelectAll();
			ItemName.Focus();
			SetNodeImage(node);
		}

		private void mnuDelete_Click(object sender, System.EventArgs e)
		{
			TreeNode node = tvwLib.SelectedNode;
			if(node == null)
				return;

			// A node that is its parent's only child collapses the parent first, so it is not left
			// expanded with nothing under it.
			if(node.Parent != null && node.Parent.Nodes.Count == 1)
			{
				node.Parent.Collapse();
			}

			if(node.Tag is CodeLibrary.Category)
			{
				DeleteCategory(node);
				return;
			}
			else if(node.Tag is CodeLibrary.Item)
			{
				DeleteItem(node);
			}
		}

		private void mnuRefresh_Click(object sender, System.EventArgs e)
		{
		}
		#endregion

		#region Other Event Handlers
		private void tvwLib_DoubleClick(object sender, System.EventArgs e)
		{
			TreeNode node = tvwLib.SelectedNode;

			if(node == null)
				return;

			if(node.Tag is CodeLibrary.Item)
			{
			}
		}

		private void tvwLib_AfterExpand(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			SetNodeImage(e.Node);
		}

		private void tvwLib_AfterCollapse(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			SetNodeImage(e.Node);
		}

		private void ShowHorizontalAlignment()
		{
			// Exactly one alignment button is pushed, matching the alignment at the caret.
			tbCenter.Pushed = Notes.SelectionAlignment == HorizontalAlignment.Center;
			tbRightJustify.Pushed = Notes.SelectionAlignment == HorizontalAlignment.Right;
			tbLeftJustify.Pushed = Notes.SelectionAlignment == HorizontalAlignment.Left;
		}

		private void ShowFontStyle()
		{
			// RichTextBox returns null when the selection spans more than one font, so the
			// control's own font stands in.
			Font font = Notes.SelectionFont;
			if(font == null)
				font = Notes.Font;

			FontStyle fs = font.Style;
			tbBold.Pushed = (fs & FontStyle.Bold) == FontStyle.Bold;
			tbItalic.Pushed = (fs & FontStyle.Italic) == FontStyle.Italic;
			tbUnderline.Pushed = (fs & FontStyle.Underline) == FontStyle.Underline;
		}

		private void ShowUndoState()
		{
			// An empty action name means nothing can be undone or redone, so the buttons are
			// disabled with no tooltip.
			string undo = Notes.UndoActionName;
			if(undo != "")
			{
				tbUndoNotes.ToolTipText = undo;
				tbUndoNotes.Enabled = true;
			}
			else
			{
				tbUndoNotes.ToolTipText = "";
				tbUndoNotes.Enabled = false;
			}

			undo = Notes.RedoActionName;
			if(undo != "")
			{
				tbRedoNotes.ToolTipText = undo;
				tbRedoNotes.Enabled = true;
			}
			else
			{
				tbRedoNotes.ToolTipText = "";
				tbRedoNotes.Enabled = false;
			}
		}

		private Font SetFontStyle(Font original, FontStyle style)
		{
			// Builds a copy of the font that differs only in style, since a Font's style cannot be
			// changed in place.
			return new Font(original.FontFamily, original.Size, style, original.Unit, original.GdiCharSet,original.GdiVerticalFont);
		}

		private void ToggleStyle(FontStyle style)
		{
			Font font = Notes.SelectionFont;
			if(font == null)
				font = Notes.Font;
			// XOR flips just the chosen flag: Bold|Italic toggled with Bold becomes Italic.
			Notes.SelectionFont = SetFontStyle(font, font.Style ^ style);
			ShowFontStyle();
		}

		private void tbrNotes_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Buttons are told apart by the Tag strings set in InitializeComponent.
			string tag = e.Button.Tag.ToString();

			switch(tag)
			{
				case "tbNotesCopy":
					Notes.Copy();
					break;
				case "tbNotesCut":
					Notes.Cut();
					break;
				case "tbNotesPaste":
					Notes.Paste();
					break;
				case "tbBold":
					ToggleStyle(FontStyle.Bold);
					break;
				case "tbItalic":
					ToggleStyle(FontStyle.Italic);
					break;
				case "tbUnderline":
					ToggleStyle(FontStyle.Underline);
					break;
				case "tbLeftJustify":
					Notes.SelectionAlignment = HorizontalAlignment.Left;
					ShowHorizontalAlignment();
					break;
				case "tbRightJustify":
					Notes.SelectionAlignment = HorizontalAlignment.Right;
					ShowHorizontalAlignment();
					break;
				case "tbCenter":
					Notes.SelectionAlignment = HorizontalAlignment.Center;
					ShowHorizontalAlignment();
					break;
				case "tbFontColor":
					// The dialog starts at the current color and its result is not checked, so
					// cancelling reapplies the same color.
					cdlg.Color = Notes.SelectionColor;
					cdlg.ShowDialog(this);
					Notes.SelectionColor = cdlg.Color;
					break;
				case "tbPicture":
					try
					{
						// The shared open dialog is switched to images here; import sets its own
						// filter before use.
						ofd.Filter = "Graphics Files|*.gif;*.jpg;*.bmp";
						ofd.Title = "Insert Picture";
						if(ofd.ShowDialog(this) != DialogResult.OK) break;
						if(ofd.FileName != "" && File.Exists(ofd.FileName))
						{
							Image i = Image.FromFile(ofd.FileName);
							// The image is inserted by putting it on the clipboard and pasting,
							// which replaces the clipboard contents.
							Clipboard.SetDataObject(i, true);
							Notes.Paste();
						}
					}
					catch{}
					break;
				case "tbUndoNotes":
					Notes.Undo();
					ShowUndoState();
					break;
				case "tbRedoNotes":
					Notes.Redo();
					ShowUndoState();
					break;
			}
		}

		private void Notes_SelectionChanged(object sender, System.EventArgs e)
		{
			// Keeps the formatting toggles and undo buttons in step with the caret.
			ShowHorizontalAlignment();
			ShowFontStyle();
			ShowUndoState();
		}
		#endregion

		#region Toolbar
		internal void RefreshConnection(string connectionString)
		{
			// When the connection test fails, nothing changes and the current library stays
			// loaded.
			if(!CodeLibrary.CodeLibrary.TestConnectionString(connectionString, true))
				return;
			library = new CodeLibrary.CodeLibrary();
			library.ConnectionString = connectionString;
			LoadLibrary(library);
		}

		private void ChangeConnection()
		{
			// A null profile means no connection was chosen, so nothing changes.
			ConnectionProfile cp = ConnectionManager.SelectConnection();
			if(cp == null)
				return;
			RefreshConnection(cp.ToString());
		}

		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			string tag = e.Button.Tag.ToString();
			CodeLibrary.CodeLibrary lib;
			switch (tag)
			{
				case "tbConnect":
					ChangeConnection();
					break;
				case "tbRefresh":
					// Refresh builds a new library object on the same connection, so all cached
					// data is dropped and the tree is rebuilt.
					lib = new CodeLibrary.CodeLibrary();
					lib.ConnectionString = library.ConnectionString;
					LoadLibrary(lib);
					break;
				case "tbSave":
					PerformSave();
					break;
				case "tbExport":
					PerformExport();
					break;
				case "tbImport":
					PerformImport();
					break;

			}
		}
		#endregion

		private void CodeLibraryViewerControl_Load(object sender, System.EventArgs e)
		{
			// Puts all language tabs in their empty state when the control first loads.
			ResetLanguageButtons();
		}

		private void tabControl1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Only language tabs are remembered; showing Notes keeps the previous choice.
			if(tabControl1.SelectedIndex > 0)
				SetActiveTab(tabControl1.SelectedIndex);
		}

		private void panel2_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
		}

		private void CodeLibraryViewerControl_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Either Ctrl+S or Alt+S saves the selected node.
			if(e.Control||e.Alt)
			{
				if(e.KeyCode == Keys.S)
				{
					PerformSave();
				}
			}
		}
		
		private void PromptSave()
		{
			// Items count as changed when the name differs or any editor is dirty; categories when
			// the notes were edited or the name differs.
			bool hasChanged = false;
			if(tvwLib.SelectedNode != null && tvwLib.SelectedNode.Tag is CodeLibrary.Item)
			{
				CodeLibrary.Item item = (CodeLibrary.Item)tvwLib.SelectedNode.Tag;

				if(item.Name != ItemName.Text)
					hasChanged = true;

				if(!hasChanged)
				{
					foreach(TabPage tp in tabControl1.TabPages)
					{
						if(tp.Tag is CodeLibrary.Language)
						{
							CodeEditor ce = ((CodeEditor)tp.Controls[0]);
							if(ce.IsDirty)
							{
								hasChanged = true;
								break;
							}
						}
					}
				}
			}
			else if(tvwLib.SelectedNode != null && tvwLib.SelectedNode.Tag is CodeLibrary.Category)
			{
				CodeLibrary.Category category = (CodeLibrary.Category)tvwLib.SelectedNode.Tag;
				if(notesChanged)
					hasChanged = true;
				if(ItemName.Text != category.Name)
					hasChanged = true;
			}

			if(!hasChanged)
				return;

			// Declining discards nothing here; the edits stay in the controls until the next node
			// loads over them.
			DialogResult res = MessageBox.Show("Would you like to save your changes before proceeding?", "Save Changes?", MessageBoxButtons.YesNo);
			if(res != DialogResult.Yes)
				return;
			PerformSave();
		}

		private void tvwLib_BeforeSelect(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			// Runs before the selection moves, so PerformSave still acts on the node being left.
			PromptSave();
		}

		private void mnuExport_Click(object sender, System.EventArgs e)
		{
			PerformExport();
		}

		private void mnuImport_Click(object sender, System.EventArgs e)
		{
			PerformImport();
		}

		private void mnuMove_Click(object sender, System.EventArgs e)
		{
			PerformMove();
		}

		private void mnuMark_Click(object sender, System.EventArgs e)
		{
			PerformMark();
		}
	}
}
