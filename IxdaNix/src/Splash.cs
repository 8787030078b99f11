using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.Diagnostics;

namespace IxdaNix
{
	/// <summary>
	/// This form will display the splash screen on startup
	/// </summary>
	public class Splash : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.LinkLabel lnkOBVITO;
		private System.Windows.Forms.Label lblCopyright;
		private System.Windows.Forms.Label lblClickToClose;
		private System.Timers.Timer dismissTimer;
		private System.ComponentModel.Container components = null;

		public Splash()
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
				if (components != null) 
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Splash));
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.lnkOBVITO = new System.Windows.Forms.LinkLabel();
			this.lblCopyright = new System.Windows.Forms.Label();
			this.lblClickToClose = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(4, 4);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(385, 77);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 11;
			this.pictureBox1.TabStop = false;
			// 
			// lnkOBVITO
			// 
			this.lnkOBVITO.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.lnkOBVITO.Location = new System.Drawing.Point(0, 159);
			this.lnkOBVITO.Name = "lnkOBVITO";
			this.lnkOBVITO.Size = new System.Drawing.Size(390, 23);
			this.lnkOBVITO.TabIndex = 12;
			this.lnkOBVITO.TabStop = true;
			this.lnkOBVITO.Text = "http://www.vendor.example";
			this.lnkOBVITO.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblCopyright
			// 
			this.lblCopyright.Anchor = (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.lblCopyright.Location = new System.Drawing.Point(0, 96);
			this.lblCopyright.Name = "lblCopyright";
			this.lblCopyright.Size = new System.Drawing.Size(392, 40);
			this.lblCopyright.TabIndex = 13;
			this.lblCopyright.Text = "(C) 2005 Example Vendor, Inc.  All rights reserved.  This product is protected" +
				" under US Copyright Law.";
			this.lblCopyright.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblClickToClose
			// 
			this.lblClickToClose.Anchor = (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.lblClickToClose.ForeColor = System.Drawing.Color.Gray;
			this.lblClickToClose.Location = new System.Drawing.Point(0, 144);
			this.lblClickToClose.Name = "lblClickToClose";
			this.lblClickToClose.Size = new System.Drawing.Size(392, 12);
			this.lblClickToClose.TabIndex = 14;
			this.lblClickToClose.Text = "This dialog will close in 5 seconds.  Click this dialog to close immediately.";
			this.lblClickToClose.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// Splash
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(390, 182);
			this.ControlBox = false;
			this.Controls.Add(this.lblClickToClose);
			this.Controls.Add(this.lblCopyright);
			this.Controls.Add(this.lnkOBVITO);
			this.Controls.Add(this.pictureBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "Splash";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.Load += new System.EventHandler(this.Splash_Load);
			this.Activated += new System.EventHandler(this.Splash_Activated);
			this.ResumeLayout(false);

		}
		#endregion

		//show the window if needed
		public static void ShowSplash()
		{
			//check for the show value
			bool show = Globals.Properties.GetProperty("IxdaNix.General.ShowSplash", true);	
			// The setting defaults to true when it is absent, so the splash shows unless it has
			// been turned off.
			if (!show)
				return;

			//shows a new splash window
			IxdaNix.Splash newSplash = new IxdaNix.Splash();

			//show it
			newSplash.Show();
			// Show does not block. Refresh plus DoEvents paint the window before this method
			// returns to the caller.
			newSplash.Refresh();
			System.Windows.Forms.Application.DoEvents();
		}

		//loads the splash window
		private void Splash_Load(object sender, System.EventArgs e)
		{
			//if any control besides the linklabel is clicked, dismiss the form
			foreach (Control ctrl in this.Controls) 
			{
				// The link label is left out here because lnkOBVITO_Click handles it separately.
				if (ctrl != lnkOBVITO)
				{
					ctrl.Click += new EventHandler(control_Click);
				}
			}

			//a user can click the web link
			this.lnkOBVITO.Click += new EventHandler(lnkOBVITO_Click);

			//make sure we stop the timer if the form is closed
			this.Closing += new CancelEventHandler(Splash_Closing);
		}

		//when the form is activated, start the timer thread
		private void Splash_Activated(object sender, System.EventArgs e)
		{
			//create the notification system timer
			dismissTimer = new System.Timers.Timer(TimeSpan.FromSeconds(5).TotalMilliseconds);
			// The interval is TimeSpan.FromSeconds(5).TotalMilliseconds, which is 5000 ms and
			// matches the "5 seconds" label text.
			dismissTimer.Elapsed += new System.Timers.ElapsedEventHandler(dismissTimer_Elapsed);
			// Elapsed is raised on the form's own thread, which alone may close it.
			dismissTimer.SynchronizingObject = this;

			dismissTimer.Enabled = true;
			dismissTimer.Start();
		}

		//on click(s) of the window, just close it
		private void control_Click(object sender, EventArgs e)
		{
			// A click only hides the form. The timer still closes it when it elapses.
			Hide();
			Application.DoEvents();
		}

		//when our dismisstimer has elapsed the 5 seconds..
		//just close the window
		private void dismissTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			Close();
		}

		//when the site link is clicked, show the site
		private void lnkOBVITO_Click(object sender, EventArgs e)
		{
			// BeginInvoke posts the browser launch to the message queue. It runs during the
			// DoEvents below, after the form is hidden.
			BeginInvoke(new MethodInvoker(ShowOBVITOWebsite));
			Hide();
			Application.DoEvents();
		}

		//when our form is closing..
		//make sure we shut off our timer
		private void Splash_Closing(object sender, CancelEventArgs e)
		{
			// Disabling the timer stops further Elapsed events once the form is closing.
			dismissTimer.Enabled = false;
		}

		//show the OBVITO website (static method so the Splash context is called in another thread)
		private static void ShowOBVITOWebsite()
		{
			Process process = new Process();
			process.StartInfo.FileName = "IExplore.exe";
			process.StartInfo.Arguments = "http://www.vendor.example";
			process.Start();
		}
	}
}
