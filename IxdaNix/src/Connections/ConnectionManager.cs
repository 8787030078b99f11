using System;
using System.Windows.Forms;
using IxdaNix.Connections;

namespace IxdaNix
{
	/// <summary>
	/// A database connection chosen by the user.  ToString gives its connection string.
	/// </summary>
	public class ConnectionProfile
	{
		private string connectionString;

		internal ConnectionProfile(string connectionString)
		{
			this.connectionString = connectionString;
		}

		public override string ToString()
		{
			return connectionString;
		}
	}

	/// <summary>
	/// Lets the user pick a SQL Server connection in a dialog around EditConnectionUI.
	/// </summary>
	public class ConnectionManager
	{
		private ConnectionManager(){}

		/// <summary>
		/// Returns null when the dialog is cancelled.  OK is enabled only while the connection is valid.
		/// </summary>
		public static ConnectionProfile SelectConnection()
		{
			using(Form dlg = new Form())
			{
				EditConnectionUI ui = new EditConnectionUI();
				Button cmdOK = new Button();
				Button cmdCancel = new Button();

				cmdOK.Text = "&OK";
				cmdOK.Enabled = false;
				cmdOK.DialogResult = DialogResult.OK;
				cmdOK.Location = new System.Drawing.Point(164, ui.Height + 4);
				cmdCancel.Text = "&Cancel";
				cmdCancel.DialogResult = DialogResult.Cancel;
				cmdCancel.Location = new System.Drawing.Point(248, ui.Height + 4);
				ui.ValidChanged += delegate(object sender, bool isConnectionValid) { cmdOK.Enabled = isConnectionValid; };

				dlg.Text = "Connect to SQL Server";
				dlg.ClientSize = new System.Drawing.Size(ui.Width, ui.Height + 34);
				dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
				dlg.MaximizeBox = false;
				dlg.MinimizeBox = false;
				dlg.StartPosition = FormStartPosition.CenterScreen;
				dlg.AcceptButton = cmdOK;
				dlg.CancelButton = cmdCancel;
				dlg.Controls.AddRange(new Control[] { ui, cmdOK, cmdCancel });

				if(dlg.ShowDialog() != DialogResult.OK)
					return null;
				return new ConnectionProfile(ui.ConnectionString);
			}
		}
	}
}
