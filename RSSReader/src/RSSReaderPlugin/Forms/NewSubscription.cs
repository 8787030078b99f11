using System;
using System.Windows.Forms;

namespace RSSReaderPlugin.Forms
{
	/// <summary>
	/// Asks for the address of a feed to subscribe to.
	/// </summary>
	public class NewSubscription : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblUrl;
		private System.Windows.Forms.TextBox txtUrl;
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.Button Cancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public NewSubscription()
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
			this.lblUrl = new System.Windows.Forms.Label();
			this.txtUrl = new System.Windows.Forms.TextBox();
			this.OK = new System.Windows.Forms.Button();
			this.Cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblUrl
			// 
			this.lblUrl.Location = new System.Drawing.Point(8, 12);
			this.lblUrl.Name = "lblUrl";
			this.lblUrl.Size = new System.Drawing.Size(96, 18);
			this.lblUrl.TabIndex = 0;
			this.lblUrl.Text = "Feed address:";
			this.lblUrl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtUrl
			// 
			this.txtUrl.Location = new System.Drawing.Point(104, 10);
			this.txtUrl.Name = "txtUrl";
			this.txtUrl.Size = new System.Drawing.Size(332, 21);
			this.txtUrl.TabIndex = 1;
			this.txtUrl.Text = "";
			// 
			// OK
			// 
			this.OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OK.Location = new System.Drawing.Point(280, 44);
			this.OK.Name = "OK";
			this.OK.TabIndex = 2;
			this.OK.Text = "&OK";
			// 
			// Cancel
			// 
			this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Cancel.Location = new System.Drawing.Point(362, 44);
			this.Cancel.Name = "Cancel";
			this.Cancel.TabIndex = 3;
			this.Cancel.Text = "&Cancel";
			// 
			// NewSubscription
			// 
			this.AcceptButton = this.OK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.Cancel;
			this.ClientSize = new System.Drawing.Size(446, 78);
			this.Controls.Add(this.lblUrl);
			this.Controls.Add(this.txtUrl);
			this.Controls.Add(this.OK);
			this.Controls.Add(this.Cancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewSubscription";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Add new Feed Subscription";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Shows the dialog modally and gives back the trimmed address, or "" when it is cancelled.
		/// </summary>
		public static string GetFeedUrl(IWin32Window owner)
		{
			using (NewSubscription frm = new NewSubscription())
			{
				if (frm.ShowDialog(owner) != DialogResult.OK)
					return "";
				return frm.txtUrl.Text.Trim();
			}
		}
	}
}
