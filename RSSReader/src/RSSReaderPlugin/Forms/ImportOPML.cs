using System;
using System.IO;
using System.Windows.Forms;
using RSSReader.OPML;

namespace RSSReaderPlugin.Forms
{
	/// <summary>
	/// Picks an OPML file of subscriptions to import.
	/// </summary>
	public class ImportOPML : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblFile;
		private System.Windows.Forms.TextBox txtFile;
		private System.Windows.Forms.Button cmdBrowse;
		private System.Windows.Forms.Label lblNote;
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.Button Cancel;
		private OPMLFile subscriptions;
		private OPMLFile imported;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ImportOPML()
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
			this.lblFile = new System.Windows.Forms.Label();
			this.txtFile = new System.Windows.Forms.TextBox();
			this.cmdBrowse = new System.Windows.Forms.Button();
			this.lblNote = new System.Windows.Forms.Label();
			this.OK = new System.Windows.Forms.Button();
			this.Cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblFile
			// 
			this.lblFile.Location = new System.Drawing.Point(8, 12);
			this.lblFile.Name = "lblFile";
			this.lblFile.Size = new System.Drawing.Size(64, 18);
			this.lblFile.TabIndex = 0;
			this.lblFile.Text = "OPML file:";
			this.lblFile.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtFile
			// 
			this.txtFile.Location = new System.Drawing.Point(76, 10);
			this.txtFile.Name = "txtFile";
			this.txtFile.Size = new System.Drawing.Size(300, 21);
			this.txtFile.TabIndex = 1;
			this.txtFile.Text = "";
			// 
			// cmdBrowse
			// 
			this.cmdBrowse.Location = new System.Drawing.Point(382, 9);
			this.cmdBrowse.Name = "cmdBrowse";
			this.cmdBrowse.TabIndex = 2;
			this.cmdBrowse.Text = "&Browse...";
			this.cmdBrowse.Click += new System.EventHandler(this.cmdBrowse_Click);
			// 
			// lblNote
			// 
			this.lblNote.Location = new System.Drawing.Point(76, 38);
			this.lblNote.Name = "lblNote";
			this.lblNote.Size = new System.Drawing.Size(380, 16);
			this.lblNote.TabIndex = 3;
			this.lblNote.Text = "Feeds you are already subscribed to are left out.";
			// 
			// OK
			// 
			this.OK.Location = new System.Drawing.Point(300, 64);
			this.OK.Name = "OK";
			this.OK.TabIndex = 4;
			this.OK.Text = "&Import";
			this.OK.Click += new System.EventHandler(this.OK_Click);
			// 
			// Cancel
			// 
			this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Cancel.Location = new System.Drawing.Point(382, 64);
			this.Cancel.Name = "Cancel";
			this.Cancel.TabIndex = 5;
			this.Cancel.Text = "&Cancel";
			// 
			// ImportOPML
			// 
			this.AcceptButton = this.OK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.Cancel;
			this.ClientSize = new System.Drawing.Size(466, 98);
			this.Controls.Add(this.lblFile);
			this.Controls.Add(this.txtFile);
			this.Controls.Add(this.cmdBrowse);
			this.Controls.Add(this.lblNote);
			this.Controls.Add(this.OK);
			this.Controls.Add(this.Cancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ImportOPML";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Import Subscriptions from an OPML file";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Shows the dialog modally, starting with the given file name (which may be ""). Gives
		/// back the chosen file's subscriptions, without those already in Subscriptions, or null
		/// when the dialog is cancelled.
		/// </summary>
		public static OPMLFile ImportOPMLFile(OPMLFile Subscriptions, string FileName)
		{
			using (ImportOPML frm = new ImportOPML())
			{
				frm.subscriptions = Subscriptions;
				frm.txtFile.Text = FileName;
				if (frm.ShowDialog() != DialogResult.OK)
					return null;
				return frm.imported;
			}
		}

		private void cmdBrowse_Click(object sender, System.EventArgs e)
		{
			using (OpenFileDialog dlg = new OpenFileDialog())
			{
				dlg.Title = "Import Subscriptions";
				dlg.Filter = "OPML files (*.opml)|*.opml|XML files (*.xml)|*.xml|All files (*.*)|*.*";
				dlg.FileName = txtFile.Text;
				if (dlg.ShowDialog(this) == DialogResult.OK)
					txtFile.Text = dlg.FileName;
			}
		}

		/// <summary>
		/// Reads the file; the dialog stays open with a message when it is missing or not OPML.
		/// </summary>
		private void OK_Click(object sender, System.EventArgs e)
		{
			string fileName = txtFile.Text.Trim();
			if (!File.Exists(fileName))
			{
				MessageBox.Show(this, "The file \"" + fileName + "\" does not exist.", "RSS Reader");
				return;
			}

			try
			{
				imported = new OPMLFile(fileName);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, "The file could not be read as OPML: " + ex.Message, "RSS Reader");
				return;
			}

			if (subscriptions != null)
				RemoveSubscribed(imported.Nodes);
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Takes out the feeds already subscribed to, and the categories left empty by that.
		/// </summary>
		private void RemoveSubscribed(OPMLNodeCollection Nodes)
		{
			foreach (OPMLNode node in Nodes.Clone())
			{
				if (node is OPMLItemNode)
				{
					if (subscriptions.IsSubscribed(((OPMLItemNode)node).XmlUrl))
						node.Delete();
				}
				else
				{
					OPMLCategoryNode category = (OPMLCategoryNode)node;
					int count = category.Nodes.Count;
					RemoveSubscribed(category.Nodes);
					if (count > 0 && category.Nodes.Count == 0)
						node.Delete();
				}
			}
		}
	}
}
