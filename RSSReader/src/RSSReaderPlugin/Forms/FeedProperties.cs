using System;
using System.Windows.Forms;
using RSSReader.OPML;

namespace RSSReaderPlugin.Forms
{
	/// <summary>
	/// Edits a subscription's properties (name, description, feed and web addresses) in a
	/// property grid. Cancel puts the old values back.
	/// </summary>
	public class FeedProperties : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PropertyGrid propertyGrid1;
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.Button Cancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FeedProperties()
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
			this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
			this.OK = new System.Windows.Forms.Button();
			this.Cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// propertyGrid1
			// 
			this.propertyGrid1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.propertyGrid1.Location = new System.Drawing.Point(8, 8);
			this.propertyGrid1.Name = "propertyGrid1";
			this.propertyGrid1.Size = new System.Drawing.Size(376, 260);
			this.propertyGrid1.TabIndex = 0;
			this.propertyGrid1.ToolbarVisible = false;
			// 
			// OK
			// 
			this.OK.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OK.Location = new System.Drawing.Point(228, 278);
			this.OK.Name = "OK";
			this.OK.TabIndex = 1;
			this.OK.Text = "&OK";
			// 
			// Cancel
			// 
			this.Cancel.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Cancel.Location = new System.Drawing.Point(310, 278);
			this.Cancel.Name = "Cancel";
			this.Cancel.TabIndex = 2;
			this.Cancel.Text = "&Cancel";
			// 
			// FeedProperties
			// 
			this.AcceptButton = this.OK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.Cancel;
			this.ClientSize = new System.Drawing.Size(392, 310);
			this.Controls.Add(this.propertyGrid1);
			this.Controls.Add(this.OK);
			this.Controls.Add(this.Cancel);
			this.MinimizeBox = false;
			this.Name = "FeedProperties";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Feed Properties";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Shows the subscription's properties modally. The grid changes the subscription as the
		/// user edits; unless the dialog closes with OK its old values are put back.
		/// </summary>
		public static DialogResult EditFeed(OPMLItemNode Feed)
		{
			string title = Feed.Title;
			string description = Feed.Description;
			string xmlUrl = Feed.XmlUrl;
			string htmlUrl = Feed.HtmlUrl;

			using (FeedProperties frm = new FeedProperties())
			{
				frm.Text = "Feed Properties - " + Feed.Title;
				frm.propertyGrid1.SelectedObject = Feed;
				DialogResult result = frm.ShowDialog();
				if (result != DialogResult.OK)
				{
					Feed.Title = title;
					Feed.Description = description;
					Feed.XmlUrl = xmlUrl;
					Feed.HtmlUrl = htmlUrl;
				}
				return result;
			}
		}
	}
}
