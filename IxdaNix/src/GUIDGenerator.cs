/*
 * Makes a new GUID string, optionally wrapped in braces and then in quotes, and then either
 * inserts it into the active selection or copies it to the clipboard before closing. ShowUI keeps
 * at most one form in the static toolWindow, shows it modally and disposes it afterwards. The
 * form's Closing handler clears that field, so the next call builds a new form. Each option change
 * makes a fresh GUID instead of reformatting the one shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;


namespace IxdaNix
{
	internal class GUIDGenerator : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtGUID;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.CheckBox chkAsString;
		private System.Windows.Forms.RadioButton optDocument;
		private System.Windows.Forms.RadioButton optClipboard;
		private System.Windows.Forms.Button button2;
    private System.Windows.Forms.CheckBox chkBraces;
    private System.Windows.Forms.GroupBox groupBox1;
    internal static GUIDGenerator toolWindow = null;

		private System.ComponentModel.Container components = null;

    public GUIDGenerator()
    {
      InitializeComponent();

    }

    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
    private void InitializeComponent()
    {
      this.label1 = new System.Windows.Forms.Label();
      this.txtGUID = new System.Windows.Forms.TextBox();
      this.chkAsString = new System.Windows.Forms.CheckBox();
      this.button1 = new System.Windows.Forms.Button();
      this.optDocument = new System.Windows.Forms.RadioButton();
      this.optClipboard = new System.Windows.Forms.RadioButton();
      this.button2 = new System.Windows.Forms.Button();
      this.chkBraces = new System.Windows.Forms.CheckBox();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(4, 4);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(196, 16);
      this.label1.TabIndex = 0;
      this.label1.Text = "New GUID value :";
      // 
      // txtGUID
      // 
      this.txtGUID.Location = new System.Drawing.Point(4, 24);
      this.txtGUID.Name = "txtGUID";
      this.txtGUID.ReadOnly = true;
      this.txtGUID.Size = new System.Drawing.Size(196, 20);
      this.txtGUID.TabIndex = 1;
      this.txtGUID.Text = "";
      // 
      // chkAsString
      // 
      this.chkAsString.Location = new System.Drawing.Point(8, 56);
      this.chkAsString.Name = "chkAsString";
      this.chkAsString.TabIndex = 2;
      this.chkAsString.Text = "Format as string ( quotes )";
      this.chkAsString.Size = new System.Drawing.Size(192, 16);
      this.chkAsString.CheckedChanged += new System.EventHandler(this.chkAsString_CheckedChanged);
      // 
      // button1
      // 
      this.button1.Location = new System.Drawing.Point(204, 24);
      this.button1.Name = "button1";
      this.button1.Size = new System.Drawing.Size(48, 20);
      this.button1.TabIndex = 3;
      this.button1.Text = "&New";
      this.button1.Click += new System.EventHandler(this.button1_Click);
      // 
      // optDocument
      // 
      this.optDocument.Checked = true;
      this.optDocument.Location = new System.Drawing.Point(8, 116);
      this.optDocument.Name = "optDocument";
      this.optDocument.Size = new System.Drawing.Size(192, 20);
      this.optDocument.TabIndex = 4;
      this.optDocument.TabStop = true;
      this.optDocument.Text = "Paste to current document";
      // 
      // optClipboard
      // 
      this.optClipboard.Location = new System.Drawing.Point(8, 140);
      this.optClipboard.Name = "optClipboard";
      this.optClipboard.Size = new System.Drawing.Size(192, 20);
      this.optClipboard.TabIndex = 5;
      this.optClipboard.Text = "Copy to Clipboard";
      // 
      // button2
      // 
      this.button2.Location = new System.Drawing.Point(144, 168);
      this.button2.Name = "button2";
      this.button2.Size = new System.Drawing.Size(56, 24);
      this.button2.TabIndex = 6;
      this.button2.Text = "&Go";
      this.button2.Click += new System.EventHandler(this.button2_Click);
      // 
      // chkBraces
      // 
      this.chkBraces.Location = new System.Drawing.Point(8, 76);
      this.chkBraces.Name = "chkBraces";
      this.chkBraces.Size = new System.Drawing.Size(192, 16);
      this.chkBraces.TabIndex = 7;
      this.chkBraces.Text = "Include Braces";
      this.chkBraces.CheckedChanged += new System.EventHandler(this.chkBraces_CheckedChanged);
      // 
      // groupBox1
      // 
      this.groupBox1.Location = new System.Drawing.Point(4, 100);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(248, 4);
      this.groupBox1.TabIndex = 8;
      this.groupBox1.TabStop = false;
      // 
      // GUIDGenerator
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(256, 194);
      this.Controls.Add(this.groupBox1);
      this.Controls.Add(this.chkBraces);
      this.Controls.Add(this.button2);
      this.Controls.Add(this.optClipboard);
      this.Controls.Add(this.optDocument);
      this.Controls.Add(this.button1);
      this.Controls.Add(this.chkAsString);
      this.Controls.Add(this.txtGUID);
      this.Controls.Add(this.label1);
      this.MaximizeBox = false;
      this.MaximumSize = new System.Drawing.Size(284, 288);
      this.MinimizeBox = false;
      this.MinimumSize = new System.Drawing.Size(264, 228);
      this.Name = "GUIDGenerator";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "GUIDGenerator";
      this.Load += new System.EventHandler(this.GUIDGenerator_Load);
      this.ResumeLayout(false);

    }
		#endregion

	  /// <summary>
	  /// Braces go on first and the quotes go outside them, so with both boxes checked the
	  /// 36-character value becomes 40 characters: quote, brace, value, brace, quote.
	  /// </summary>
	  private void GenerateGUID() {
      string s = Guid.NewGuid().ToString();
      if (chkBraces.Checked) {
        s = "{" + s + "}";
      }
      if (chkAsString.Checked) {
        s = "\"" + s + "\"";
      }
			txtGUID.Text = s;
		}

    private void button1_Click(object sender, System.EventArgs e)
    {
      GenerateGUID();
    }

    private void DisableDocumentInsert() {
      optDocument.Enabled = false;
      optClipboard.Checked = true;
    }

    /// <summary>
    /// With no open solution or no active selection, the document option is turned off and
    /// Clipboard is chosen, so Go never calls Insert on a missing selection.
    /// </summary>
    private void GUIDGenerator_Load(object sender, System.EventArgs e)
    {
      if (DOM.Solution.GetInstance().IsOpen == false 
        || Globals.ActiveSelection == null) {
        DisableDocumentInsert();
      }
      GenerateGUID();
    }

    private void button2_Click(object sender, System.EventArgs e)
    {
      if (optDocument.Checked) {
        Globals.ActiveSelection.Insert(txtGUID.Text);
      } else {
        // Passing true asks the clipboard to keep the text after the application exits.
        Clipboard.SetDataObject(txtGUID.Text, true);
      }
      Close ();
    }

    private void chkAsString_CheckedChanged(object sender, System.EventArgs e)
    {
      GenerateGUID ();
    }

    private void chkBraces_CheckedChanged(object sender, System.EventArgs e)
    {
      GenerateGUID();
    }

    internal static void onToolClosing(object sender, CancelEventArgs args) {
      toolWindow = null; // Gets rid of the form
    }

    public static void ShowUI() {
      try {
        if (toolWindow == null) {
          toolWindow = new GUIDGenerator ();
          toolWindow.Closing += new CancelEventHandler (onToolClosing);
        }
        // Closing clears toolWindow; the modal form is released once it returns.
        using (GUIDGenerator window = toolWindow) window.ShowDialog ();
      } catch (Exception e) {
        Globals.PublishError (e);
      }
    }

    /// <summary>
    /// Errors from Close are ignored, and the finally block clears toolWindow in every case.
    /// </summary>
    public static void Cleanup() {
        try {
            if (toolWindow != null) toolWindow.Close();
        } catch (Exception) {
        } finally {
            toolWindow = null;
        }
    }
	}
}
