/*
 * A fixed-size modal dialog collects search keywords with case and whole-word options. Its static
 * GetSearchTerms turns a confirmed, non-blank entry into a SearchTerms object.
 */
using System;
using System.Windows.Forms;
using RSSReader;

namespace RSSReaderPlugin.Forms
{
	/// <summary>
	/// Asks for the keywords to look for in the cached feeds, and how to match them.
	/// </summary>
	public class SearchLocalFeeds : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblKeywords;
		private System.Windows.Forms.TextBox txtKeywords;
		private System.Windows.Forms.CheckBox chkMatchCase;
		private System.Windows.Forms.CheckBox chkWholeWord;
		private System.Windows.Forms.Label lblHint;
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.Button Cancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SearchLocalFeeds()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are released only on explicit disposal; the base call runs in
			// both cases.
			if( disposing )
			{
				if(components != null)
					components.Dispose();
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
			this.lblKeywords = new System.Windows.Forms.Label();
			this.txtKeywords = new System.Windows.Forms.TextBox();
			this.chkMatchCase = new System.Windows.Forms.CheckBox();
			this.chkWholeWord = new System.Windows.Forms.CheckBox();
			this.lblHint = new System.Windows.Forms.Label();
			this.OK = new System.Windows.Forms.Button();
			this.Cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblKeywords
			// 
			this.lblKeywords.Location = new System.Drawing.Point(8, 12);
			this.lblKeywords.Name = "lblKeywords";
			this.lblKeywords.Size = new System.Drawing.Size(64, 18);
			this.lblKeywords.TabIndex = 0;
			this.lblKeywords.Text = "Keywords:";
			this.lblKeywords.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtKeywords
			// 
			this.txtKeywords.Location = new System.Drawing.Point(76, 10);
			this.txtKeywords.Name = "txtKeywords";
			this.txtKeywords.Size = new System.Drawing.Size(300, 21);
			this.txtKeywords.TabIndex = 1;
			this.txtKeywords.Text = "";
			// 
			// chkMatchCase
			// 
			this.chkMatchCase.Location = new System.Drawing.Point(76, 58);
			this.chkMatchCase.Name = "chkMatchCase";
			this.chkMatchCase.Size = new System.Drawing.Size(140, 18);
			this.chkMatchCase.TabIndex = 3;
			this.chkMatchCase.Text = "Match &case";
			// 
			// chkWholeWord
			// 
			this.chkWholeWord.Location = new System.Drawing.Point(220, 58);
			this.chkWholeWord.Name = "chkWholeWord";
			this.chkWholeWord.Size = new System.Drawing.Size(156, 18);
			this.chkWholeWord.TabIndex = 4;
			this.chkWholeWord.Text = "Match &whole words only";
			// 
			// lblHint
			// 
			this.lblHint.Location = new System.Drawing.Point(76, 36);
			this.lblHint.Name = "lblHint";
			this.lblHint.Size = new System.Drawing.Size(300, 16);
			this.lblHint.TabIndex = 2;
			this.lblHint.Text = "Put a phrase in quotes to search for it as a whole.";
			// 
			// OK
			// 
			this.OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OK.Location = new System.Drawing.Point(220, 88);
			this.OK.Name = "OK";
			this.OK.TabIndex = 5;
			this.OK.Text = "&Search";
			// 
			// Cancel
			// 
			this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Cancel.Location = new System.Drawing.Point(302, 88);
			this.Cancel.Name = "Cancel";
			this.Cancel.TabIndex = 6;
			this.Cancel.Text = "&Cancel";
			// 
			// SearchLocalFeeds
			// 
			this.AcceptButton = this.OK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.Cancel;
			this.ClientSize = new System.Drawing.Size(386, 122);
			this.Controls.Add(this.lblKeywords);
			this.Controls.Add(this.txtKeywords);
			this.Controls.Add(this.lblHint);
			this.Controls.Add(this.chkMatchCase);
			this.Controls.Add(this.chkWholeWord);
			this.Controls.Add(this.OK);
			this.Controls.Add(this.Cancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SearchLocalFeeds";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Search all feeds for key words";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Shows the dialog modally. Gives back the search terms, or null when it is cancelled or
		/// no keywords were entered.
		/// </summary>
		public static SearchTerms GetSearchTerms()
		{
			// The using block disposes the form, so the text and check states are read inside it,
			// before disposal.
			using (SearchLocalFeeds frm = new SearchLocalFeeds())
			{
				// Search carries DialogResult.OK and is the AcceptButton, so Enter also confirms;
				// Escape or Cancel gives Cancel and a null result.
				if (frm.ShowDialog() != DialogResult.OK)
					return null;
				// Trimming makes input of only spaces count as empty: "   " becomes "" and null is
				// returned.
				string keywords = frm.txtKeywords.Text.Trim();
				if (keywords == "")
					return null;
				return new SearchTerms(keywords, frm.chkMatchCase.Checked, frm.chkWholeWord.Checked);
			}
		}
	}
}
