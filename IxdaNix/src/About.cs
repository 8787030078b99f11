/*
 * Shows a top-most About dialog with the product version and a list of loaded plugins, giving each
 * one's name, assembly version and assembly file path. DisplayAbout builds the form and shows it
 * either modally or modelessly. Load fills the plugin list from the plugin manager singleton and
 * overwrites the version label. The first Activated event builds a list of gradient colours and
 * stores it in a field. Both version strings come from GetProductVersion, and the link label
 * starts a browser process on a fixed URL.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;

namespace IxdaNix
{
	/// <summary>
	/// Summary description for About.
	/// </summary>
	internal class About : System.Windows.Forms.Form
	{
		/// <summary>
		/// Stays null until the first activation fills it, and it is not rebuilt after that.
		/// </summary>
		private ArrayList gradients;
		
		/// <summary>
		/// With Modal set, ShowDialog blocks the caller until the dialog closes; otherwise Show
		/// returns at once and the form stays open on its own.
		/// </summary>
		static internal void DisplayAbout(bool Modal, int DismissAfter)
		{
			About about = new About();
			about.TopMost = true;
			if(Modal)
			{
				about.ShowDialog();
			}
			else
			{
				about.Show();
			}
		}

		public About()
		{
			InitializeComponent();
		}
		#region windows generated code
		private System.Windows.Forms.Label Copyright;
		private System.Windows.Forms.Label Warning;
		private System.Windows.Forms.Label Version;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label lblInstalled;
		private System.Windows.Forms.ListView Plugins;
		private System.Windows.Forms.ColumnHeader PluginName;
		private System.Windows.Forms.ColumnHeader PluginVersion;
		private System.Windows.Forms.ColumnHeader PluginPath;
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.LinkLabel lnkOBVITO;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.PictureBox LogoImage;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set on the first Activated event and never cleared, so it marks that this form instance
		/// has already been activated once.
		/// </summary>
		private bool isActive = false;

		/// <summary>
		/// Builds up to steps colours from startColor toward endColor. Each channel step is
		/// truncated by integer division, so with white to (0,0,32) over 255 steps R, G move by -1
		/// and B by 0. Steps must be non-zero or the division throws.
		/// </summary>
		private ArrayList BuildGradientArray(Color startColor, Color endColor, int steps)
		{
			ArrayList clList=new ArrayList();
			int dR=(endColor.R-startColor.R)/steps;
			int dG=(endColor.G-startColor.G)/steps;
			int dB=(endColor.B-startColor.B)/steps;
			int dA=(endColor.A-startColor.A)/steps;
			int iR = startColor.R;
			int iG = startColor.G;
			int iB = startColor.B;
			int iA = startColor.A;
			
			// A channel whose step truncated to 0 never reaches its end value, so the early exit
			// cannot fire and the loop runs all steps.
			for(int i = 0; i < steps; i++)
			{
				int counter=0;
				// A channel stops only when it exactly equals its end value. From 0 to 10 over 3
				// steps, the step is 3, so the channel reads 3, 6 and 9 and never lands on 10.
				if(iR != endColor.R)
					iR += dR;
				else
					counter++;

				if(iG != endColor.G)
					iG += dG;
				else
					counter++;

				if(iB != endColor.B)
					iB += dB;
				else
					counter++;

				if(iA != endColor.A)
					iA += dA;
				else
					counter++;

				clList.Add(Color.FromArgb(iA, iR, iG, iB));
				
				// Stop early once all four channels sit on their end values, so the list may hold
				// fewer than steps entries.
				if(counter == 4)
					break;
			}

			return clList;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Components are disposed only on an explicit Dispose call, not on finalization.
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(About));
			this.Copyright = new System.Windows.Forms.Label();
			this.Version = new System.Windows.Forms.Label();
			this.Warning = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.lblInstalled = new System.Windows.Forms.Label();
			this.Plugins = new System.Windows.Forms.ListView();
			this.PluginName = new System.Windows.Forms.ColumnHeader();
			this.PluginVersion = new System.Windows.Forms.ColumnHeader();
			this.PluginPath = new System.Windows.Forms.ColumnHeader();
			this.OK = new System.Windows.Forms.Button();
			this.lnkOBVITO = new System.Windows.Forms.LinkLabel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.LogoImage = new System.Windows.Forms.PictureBox();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// Copyright
			// 
			this.Copyright.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.Copyright.Location = new System.Drawing.Point(12, 120);
			this.Copyright.Name = "Copyright";
			this.Copyright.Size = new System.Drawing.Size(508, 13);
			this.Copyright.TabIndex = 1;
			this.Copyright.Text = "Copyright (C) 2004-2005 QuateNor, Inc.  All rights reserved.";
			this.Copyright.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// Version
			// 
			this.Version.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.Version.Location = new System.Drawing.Point(12, 104);
			this.Version.Name = "Version";
			this.Version.Size = new System.Drawing.Size(508, 13);
			this.Version.TabIndex = 2;
			this.Version.Text = "IxdaNix Version 1.0.923";
			this.Version.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// Warning
			// 
			this.Warning.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.Warning.Location = new System.Drawing.Point(16, 320);
			this.Warning.Name = "Warning";
			this.Warning.Size = new System.Drawing.Size(436, 72);
			this.Warning.TabIndex = 4;
			this.Warning.Text = "Warning: This computer program is protected by copyright law and international tr" +
				"eaties.  Unauthorized reproduction or distribution of this program, or any porti" +
				"on of it, may result in severe civil and criminal penalties, and will be prosecu" +
				"ted to the maximum extent possible under the law.";
			this.Warning.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.groupBox1.Location = new System.Drawing.Point(12, 160);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(504, 8);
			this.groupBox1.TabIndex = 5;
			this.groupBox1.TabStop = false;
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox2.Location = new System.Drawing.Point(15, 304);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(504, 8);
			this.groupBox2.TabIndex = 6;
			this.groupBox2.TabStop = false;
			// 
			// lblInstalled
			// 
			this.lblInstalled.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.lblInstalled.AutoSize = true;
			this.lblInstalled.Location = new System.Drawing.Point(12, 168);
			this.lblInstalled.Name = "lblInstalled";
			this.lblInstalled.Size = new System.Drawing.Size(87, 16);
			this.lblInstalled.TabIndex = 7;
			this.lblInstalled.Text = "Installed Plugins";
			// 
			// Plugins
			// 
			this.Plugins.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.Plugins.BackColor = System.Drawing.SystemColors.Control;
			this.Plugins.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					  this.PluginName,
																					  this.PluginVersion,
																					  this.PluginPath});
			this.Plugins.Location = new System.Drawing.Point(12, 184);
			this.Plugins.Name = "Plugins";
			this.Plugins.Size = new System.Drawing.Size(504, 112);
			this.Plugins.TabIndex = 8;
			this.Plugins.View = System.Windows.Forms.View.Details;
			// 
			// PluginName
			// 
			this.PluginName.Text = "Name";
			this.PluginName.Width = 118;
			// 
			// PluginVersion
			// 
			this.PluginVersion.Text = "Version";
			this.PluginVersion.Width = 91;
			// 
			// PluginPath
			// 
			this.PluginPath.Text = "Path";
			this.PluginPath.Width = 512;
			// 
			// OK
			// 
			this.OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OK.Location = new System.Drawing.Point(456, 328);
			this.OK.Name = "OK";
			this.OK.Size = new System.Drawing.Size(64, 23);
			this.OK.TabIndex = 9;
			this.OK.Text = "&OK";
			this.OK.Click += new System.EventHandler(this.OK_Click);
			// 
			// lnkOBVITO
			// 
			this.lnkOBVITO.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.lnkOBVITO.Location = new System.Drawing.Point(0, 136);
			this.lnkOBVITO.Name = "lnkOBVITO";
			this.lnkOBVITO.Size = new System.Drawing.Size(534, 23);
			this.lnkOBVITO.TabIndex = 13;
			this.lnkOBVITO.TabStop = true;
			this.lnkOBVITO.Text = "http://www.obvito.example";
			this.lnkOBVITO.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.lnkOBVITO.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkOBVITO_LinkClicked);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.White;
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.LogoImage);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(534, 98);
			this.panel1.TabIndex = 17;
			// 
			// LogoImage
			// 
			this.LogoImage.BackColor = System.Drawing.Color.White;
			this.LogoImage.Image = ((System.Drawing.Image)(resources.GetObject("LogoImage.Image")));
			this.LogoImage.Location = new System.Drawing.Point(136, -4);
			this.LogoImage.Name = "LogoImage";
			this.LogoImage.Size = new System.Drawing.Size(400, 105);
			this.LogoImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.LogoImage.TabIndex = 17;
			this.LogoImage.TabStop = false;
			// 
			// About
			// 
			this.AcceptButton = this.OK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(534, 414);
			this.ControlBox = false;
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.lnkOBVITO);
			this.Controls.Add(this.OK);
			this.Controls.Add(this.Plugins);
			this.Controls.Add(this.lblInstalled);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.Warning);
			this.Controls.Add(this.Version);
			this.Controls.Add(this.Copyright);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "About";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Load += new System.EventHandler(this.About_Load);
			this.Activated += new System.EventHandler(this.About_Activate);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		#endregion

		private void About_Activate(object sender, System.EventArgs e)
		{
			// Activated fires every time the form regains focus; the flag keeps the gradient from
			// being rebuilt on each activation.
			if(isActive) return;

			isActive = true;
		
			// Here alpha is 255 at both ends and the B step truncates to 0. R and G fall by 1 from
			// 255 and reach 0 on the last pass. The list therefore holds all 255 entries and ends
			// at A=255, R=0, G=0, B=255.
			gradients = BuildGradientArray(Color.FromArgb(255, 255, 255),Color.FromArgb(0, 0, 32),255);
			DrawNextColor(Color.White);
		}

		private void DrawNextColor(Color color)
		{
		}
		string GetProductVersion(Assembly assembly)
		{
			string retStr = assembly.FullName;
			int index = retStr.ToLower().IndexOf("version=");

			if(index == -1)
				return retStr;

			retStr = retStr.Substring(index + "version=".Length);
			index = retStr.IndexOf(",");

			if(index == -1)
				return retStr;

			retStr = retStr.Substring(0, index);
			return retStr;
		}

		private void About_Load(object sender, System.EventArgs e)
		{
			DrawNextColor(Color.White);

			foreach(PluginManagerLists.Plugin plug in PluginManager.GetInstance().Plugins)
			{
				// Plugins that have no instance are left out, since their assembly and version
				// come from the instance's type.
				if(plug.Instance != null)
				{
					Assembly asm = plug.Instance.GetType().Assembly;
					
						ListViewItem itm = Plugins.Items.Add(plug.Name);
						itm.SubItems.Add(GetProductVersion(asm));
						itm.SubItems.Add(asm.Location);
				}
			}

			// Replaces the designer's placeholder text with the running assembly's version.
			Version.Text = "IxdaNix Version : " + GetProductVersion(Assembly.GetExecutingAssembly());
			Plugins.Sort();
		}

		private void OK_Click(object sender, System.EventArgs e)
		{
			try
			{
				// On a modal dialog, the button's DialogResult already ends ShowDialog; Close also
				// shuts a form opened with Show. Any exception Close throws is swallowed.
				Close();
			}
			catch
			{
			}
		}

		private void lnkOBVITO_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// TopMost is cleared first so the launched browser is not hidden behind this box.
			TopMost = false;
			// The browser is found by executable name alone. The URL is a literal that matches the
			// label's text, so changing one means changing the other.
			Process p = new Process();
			p.StartInfo.FileName = "IExplore.exe";
			p.StartInfo.Arguments = "http://www.obvito.example";
			p.Start();
		}
	}
}
