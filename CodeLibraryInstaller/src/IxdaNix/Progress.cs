using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace IxdaNix
{
	/// <summary>
	/// Shows the progress of a DMOHelper backup or restore from its events: the window opens when
	/// the process begins, follows PercentComplete, NextMedia and Complete, and closes when the
	/// process ends. The process runs on the UI thread, so each change is painted at once.
	/// </summary>
	internal class Progress : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.ProgressBar prgPercent;

		private System.ComponentModel.Container components = null;

		public Progress()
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
			this.prgPercent = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.Location = new System.Drawing.Point(12, 12);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(314, 32);
			this.lblMessage.TabIndex = 0;
			// 
			// prgPercent
			// 
			this.prgPercent.Location = new System.Drawing.Point(12, 50);
			this.prgPercent.Name = "prgPercent";
			this.prgPercent.Size = new System.Drawing.Size(314, 20);
			this.prgPercent.TabIndex = 1;
			// 
			// Progress
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.Text = "Installing the CodeLibrary database";
			this.ClientSize = new System.Drawing.Size(338, 84);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.prgPercent,
				this.lblMessage});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "Progress";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
		}

		#region static methods
		/// <summary>
		/// Follows the events of the helper's next backup or restore in a new progress window.
		/// </summary>
		internal static void DisplayProgress(DMOHelper sql)
		{
			Progress dlg = new Progress();
			sql.ProcessBegin += new DMOHelper.ProgressEventHandler(dlg.sql_ProcessBegin);
			sql.PercentComplete += new DMOHelper.ProgressEventHandler(dlg.sql_Progress);
			sql.NextMedia += new DMOHelper.ProgressEventHandler(dlg.sql_Progress);
			sql.Complete += new DMOHelper.ProgressEventHandler(dlg.sql_Progress);
			sql.ProcessEnd += new DMOHelper.ProgressEventHandler(dlg.sql_ProcessEnd);
		}
		#endregion
		#region event handlers
		private void sql_ProcessBegin(object sender, DMOHelper.ProgressEventArgs e)
		{
			Show();
			sql_Progress(sender, e);
		}

		private void sql_Progress(object sender, DMOHelper.ProgressEventArgs e)
		{
			// NextMedia reports no percentage, so the bar keeps its place then.
			lblMessage.Text = e.Message;
			if (e.PercentComplete > 0)
				prgPercent.Value = e.PercentComplete;
			Refresh();
		}

		private void sql_ProcessEnd(object sender, DMOHelper.ProgressEventArgs e)
		{
			Close();
		}
		#endregion
	}
}
