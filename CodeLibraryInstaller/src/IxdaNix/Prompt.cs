/*
 * Asks in a modal dialog whether to install the CodeLibrary database. Each button carries a
 * DialogResult, so a click closes the form with Yes or No without any handler, and Enter or Escape
 * pick the same buttons. ShowCancel writes the refusal to setup.log before showing its message.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace IxdaNix
{
	/// <summary>
	/// Modal dialog that asks whether to install the CodeLibrary database now. Yes closes it with
	/// DialogResult.Yes and No with DialogResult.No; the Launcher ends only on No.
	/// </summary>
	public class Prompt : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.Button cmdYes;
		private System.Windows.Forms.Button cmdNo;

		private System.ComponentModel.Container components = null;

		public Prompt()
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

		private void InitializeComponent()
		{
			this.lblMessage = new System.Windows.Forms.Label();
			this.cmdYes = new System.Windows.Forms.Button();
			this.cmdNo = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.Location = new System.Drawing.Point(12, 12);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(314, 64);
			this.lblMessage.TabIndex = 0;
			this.lblMessage.Text = "This program restores the CodeLibrary database on a SQL Server of this computer and saves its connection in the IxdaNix settings.\r\n\r\nDo you want to install the CodeLibrary database now?";
			// 
			// cmdYes
			// 
			this.cmdYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.cmdYes.Location = new System.Drawing.Point(164, 88);
			this.cmdYes.Name = "cmdYes";
			this.cmdYes.TabIndex = 1;
			this.cmdYes.Text = "&Yes";
			// 
			// cmdNo
			// 
			this.cmdNo.DialogResult = System.Windows.Forms.DialogResult.No;
			this.cmdNo.Location = new System.Drawing.Point(248, 88);
			this.cmdNo.Name = "cmdNo";
			this.cmdNo.TabIndex = 2;
			this.cmdNo.Text = "&No";
			// 
			// Prompt
			// 
			this.AcceptButton = this.cmdYes;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cmdNo;
			this.ClientSize = new System.Drawing.Size(338, 122);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.cmdNo,
				this.cmdYes,
				this.lblMessage});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Prompt";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "IxdaNix CodeLibrary";
			this.ResumeLayout(false);
		}

		#region static methods
		/// <summary>
		/// Tells the user that nothing was installed and how to install the database later.
		/// </summary>
		public static void ShowCancel()
		{
			// If this is the first call into Globals, its static constructor writes the start line
			// to the log before this entry.
			Globals.LogToFile("Install : Cancelled by the user");
			MessageBox.Show("The CodeLibrary database was not installed.\r\n\r\nYou may install it at another time by re-running this program, located in the CodeLibrary folder in your IxdaNix installation folder.", "CodeLibrary installation cancelled");
		}
		#endregion
	}
}
