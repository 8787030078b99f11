namespace IxdaNix
{
	internal partial class CodeEditor
	{
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CodeEditor));
			this.label3 = new System.Windows.Forms.Label();
			this.Keyword = new System.Windows.Forms.TextBox();
			this.tbrCodeEditor = new System.Windows.Forms.ToolBar();
			this.tbOpen = new System.Windows.Forms.ToolBarButton();
			this.tb1 = new System.Windows.Forms.ToolBarButton();
			this.tbCut = new System.Windows.Forms.ToolBarButton();
			this.tbCopy = new System.Windows.Forms.ToolBarButton();
			this.tbPaste = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
			this.tbPasteSelection = new System.Windows.Forms.ToolBarButton();
			this.tbPasteMethod = new System.Windows.Forms.ToolBarButton();
			this.tbPasteFile = new System.Windows.Forms.ToolBarButton();
			this.tb2 = new System.Windows.Forms.ToolBarButton();
			this.tbUndo = new System.Windows.Forms.ToolBarButton();
			this.tbRedo = new System.Windows.Forms.ToolBarButton();
			this.tb3 = new System.Windows.Forms.ToolBarButton();
			this.tbComment = new System.Windows.Forms.ToolBarButton();
			this.tbUnComment = new System.Windows.Forms.ToolBarButton();
			this.tb4 = new System.Windows.Forms.ToolBarButton();
			this.tbBookmark = new System.Windows.Forms.ToolBarButton();
			this.tbNextBookmark = new System.Windows.Forms.ToolBarButton();
			this.tbPreviousBookmark = new System.Windows.Forms.ToolBarButton();
			this.tbClearBookmark = new System.Windows.Forms.ToolBarButton();
			this.tb5 = new System.Windows.Forms.ToolBarButton();
			this.tbViewWhiteSpace = new System.Windows.Forms.ToolBarButton();
			this.tb6 = new System.Windows.Forms.ToolBarButton();
			this.tbPrint = new System.Windows.Forms.ToolBarButton();
			this.tbPrintPreview = new System.Windows.Forms.ToolBarButton();
			this.imlCodeEditor = new System.Windows.Forms.ImageList(this.components);
			this.Code = new Syncfusion.Windows.Forms.Edit.EditControl();
			this.ofd = new System.Windows.Forms.OpenFileDialog();
			this.sfd = new System.Windows.Forms.SaveFileDialog();
			this.SuspendLayout();
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(4, 36);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(52, 16);
			this.label3.TabIndex = 2;
			this.label3.Text = "&Keyword :";
			this.label3.Click += new System.EventHandler(this.label3_Click);
			// 
			// Keyword
			// 
			this.Keyword.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
			this.Keyword.Location = new System.Drawing.Point(64, 32);
			this.Keyword.MaxLength = 50;
			this.Keyword.Name = "Keyword";
			this.Keyword.Size = new System.Drawing.Size(160, 20);
			this.Keyword.TabIndex = 3;
			this.Keyword.Text = "";
			this.Keyword.TextChanged += new System.EventHandler(this.Keyword_TextChanged);
			// 
			// tbrCodeEditor
			// 
			this.tbrCodeEditor.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.tbrCodeEditor.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
					this.tbOpen,
					this.tb1,
					this.tbCut,
					this.tbCopy,
					this.tbPaste,
					this.toolBarButton1,
					this.tbPasteSelection,
					this.tbPasteMethod,
					this.tbPasteFile,
					this.tb2,
					this.tbUndo,
					this.tbRedo,
					this.tb3,
					this.tbComment,
					this.tbUnComment,
					this.tb4,
					this.tbBookmark,
					this.tbNextBookmark,
					this.tbPreviousBookmark,
					this.tbClearBookmark,
					this.tb5,
					this.tbViewWhiteSpace,
					this.tb6,
					this.tbPrint,
					this.tbPrintPreview});
			this.tbrCodeEditor.Divider = false;
			this.tbrCodeEditor.DropDownArrows = true;
			this.tbrCodeEditor.ImageList = this.imlCodeEditor;
			this.tbrCodeEditor.Location = new System.Drawing.Point(0, 0);
			this.tbrCodeEditor.Name = "tbrCodeEditor";
			this.tbrCodeEditor.ShowToolTips = true;
			this.tbrCodeEditor.Size = new System.Drawing.Size(440, 26);
			this.tbrCodeEditor.TabIndex = 1;
			this.tbrCodeEditor.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.tbrCodeEditor_ButtonClick);
			// 
			// tbOpen
			// 
			this.tbOpen.ImageIndex = 0;
			this.tbOpen.Tag = "tbOpen";
			this.tbOpen.ToolTipText = "Open a Code File";
			// 
			// tb1
			// 
			this.tb1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbCut
			// 
			this.tbCut.ImageIndex = 1;
			this.tbCut.Tag = "tbCut";
			this.tbCut.ToolTipText = "Cut to Clipboard";
			// 
			// tbCopy
			// 
			this.tbCopy.ImageIndex = 2;
			this.tbCopy.Tag = "tbCopy";
			this.tbCopy.ToolTipText = "Copy to Clipboard";
			// 
			// tbPaste
			// 
			this.tbPaste.ImageIndex = 3;
			this.tbPaste.Tag = "tbPaste";
			this.tbPaste.ToolTipText = "Paste from Clipboard";
			// 
			// toolBarButton1
			// 
			this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbPasteSelection
			// 
			this.tbPasteSelection.ImageIndex = 4;
			this.tbPasteSelection.Tag = "tbPasteSelection";
			this.tbPasteSelection.ToolTipText = "Paste Code as Selection";
			// 
			// tbPasteMethod
			// 
			this.tbPasteMethod.ImageIndex = 5;
			this.tbPasteMethod.Tag = "tbPasteMethod";
			this.tbPasteMethod.ToolTipText = "Paste Code as Method";
			// 
			// tbPasteFile
			// 
			this.tbPasteFile.ImageIndex = 6;
			this.tbPasteFile.Tag = "tbPasteFile";
			this.tbPasteFile.ToolTipText = "Paste Code as File";
			// 
			// tb2
			// 
			this.tb2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbUndo
			// 
			this.tbUndo.ImageIndex = 7;
			this.tbUndo.Tag = "tbUndo";
			this.tbUndo.ToolTipText = "Undo";
			// 
			// tbRedo
			// 
			this.tbRedo.ImageIndex = 8;
			this.tbRedo.Tag = "tbRedo";
			this.tbRedo.ToolTipText = "Redo";
			// 
			// tb3
			// 
			this.tb3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbComment
			// 
			this.tbComment.ImageIndex = 9;
			this.tbComment.Tag = "tbComment";
			this.tbComment.ToolTipText = "Comment Selection";
			// 
			// tbUnComment
			// 
			this.tbUnComment.ImageIndex = 10;
			this.tbUnComment.Tag = "tbUnComment";
			this.tbUnComment.ToolTipText = "Uncomment Selection";
			// 
			// tb4
			// 
			this.tb4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbBookmark
			// 
			this.tbBookmark.ImageIndex = 11;
			this.tbBookmark.Tag = "tbBookmark";
			this.tbBookmark.ToolTipText = "Toggle Bookmark";
			// 
			// tbNextBookmark
			// 
			this.tbNextBookmark.ImageIndex = 12;
			this.tbNextBookmark.Tag = "tbNextBookmark";
			this.tbNextBookmark.ToolTipText = "Next Bookmark";
			// 
			// tbPreviousBookmark
			// 
			this.tbPreviousBookmark.ImageIndex = 13;
			this.tbPreviousBookmark.Tag = "tbPreviousBookmark";
			this.tbPreviousBookmark.ToolTipText = "Previous Bookmark";
			// 
			// tbClearBookmark
			// 
			this.tbClearBookmark.ImageIndex = 14;
			this.tbClearBookmark.Tag = "tbClearBookmark";
			this.tbClearBookmark.ToolTipText = "Clear Bookmarks";
			// 
			// tb5
			// 
			this.tb5.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbViewWhiteSpace
			// 
			this.tbViewWhiteSpace.ImageIndex = 15;
			this.tbViewWhiteSpace.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.tbViewWhiteSpace.Tag = "tbViewWhiteSpace";
			this.tbViewWhiteSpace.ToolTipText = "View White Space";
			// 
			// tb6
			// 
			this.tb6.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// tbPrint
			// 
			this.tbPrint.ImageIndex = 16;
			this.tbPrint.Tag = "tbPrint";
			this.tbPrint.ToolTipText = "Print";
			// 
			// tbPrintPreview
			// 
			this.tbPrintPreview.ImageIndex = 17;
			this.tbPrintPreview.Tag = "tbPrintPreview";
			this.tbPrintPreview.ToolTipText = "Print Preview";
			// 
			// imlCodeEditor
			// 
			this.imlCodeEditor.ImageSize = new System.Drawing.Size(16, 16);
			this.imlCodeEditor.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlCodeEditor.ImageStream")));
			this.imlCodeEditor.TransparentColor = System.Drawing.Color.Silver;
			// 
			// Code
			// 
			this.Code.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.Code.Location = new System.Drawing.Point(0, 58);
			this.Code.Name = "Code";
			this.Code.Size = new System.Drawing.Size(440, 402);
			this.Code.TabIndex = 0;
			this.Code.Load += new System.EventHandler(this.Code_Load);
			// 
			// ofd
			// 
			this.ofd.Title = "Open Code File";
			// 
			// sfd
			// 
			this.sfd.Title = "Save Code File";
			// 
			// CodeEditor
			// 
			this.Controls.Add(this.Code);
			this.Controls.Add(this.Keyword);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.tbrCodeEditor);
			this.Name = "CodeEditor";
			this.Size = new System.Drawing.Size(440, 460);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
