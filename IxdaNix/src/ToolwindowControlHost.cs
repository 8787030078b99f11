/*
 * A user control whose only child is a panel docked to fill it; other controls are shown by adding
 * them to that panel. A control can be passed in directly, or created by loading an assembly file
 * and instantiating a named type. Creation failures are published through Globals.PublishError and
 * yield null.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Reflection;


namespace IxdaNix
{
	/// <summary>
	/// This hosts the toolwindow overlay control
	/// </summary>
	public class ToolwindowControlHost : System.Windows.Forms.UserControl
	{		
		private System.Windows.Forms.Panel Host;
		private System.Windows.Forms.Control hostedControl;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ToolwindowControlHost()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			try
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
			catch (Exception e)
			{
				Globals.PublishError(e);
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Host = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// Host
			// 
			this.Host.BackColor = System.Drawing.SystemColors.Control;
			this.Host.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Host.Name = "Host";
			this.Host.Size = new System.Drawing.Size(180, 172);
			this.Host.TabIndex = 0;
			// 
			// ToolwindowControlHost
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.Host});
			this.Name = "ToolwindowControlHost";
			this.Size = new System.Drawing.Size(180, 172);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// A missing file, an unknown type (CreateInstance returns null) or a non-Control instance
		/// all end in a published error and a null result.
		/// </summary>
		public Control CreateControl(string AssemblyPath, string ProgID, bool IgnoreCase)
		{
			try
			{
				if (!(System.IO.File.Exists(AssemblyPath)))
				{
					throw new Exception("Cannot load assembly " + AssemblyPath + ".  File does not exist");
				}
				Assembly assembly = Assembly.LoadFrom(AssemblyPath);
				object instance = assembly.CreateInstance(ProgID, IgnoreCase);
				if (!(instance is Control))
				{
					throw new Exception("The class " + ProgID + " is not a valid System.Windows.Forms.Control type");
				}
				return (Control)instance;
			}
			catch (Exception ex)
			{
				Globals.PublishError(ex);
			}
			return null;
		}

		public void HostControl(string AssemblyPath, string ProgID, bool IgnoreCase)
		{
			// Only this overload records the control, so HostedControl reflects the last control
			// created by path.
			hostedControl = CreateControl(AssemblyPath, ProgID, IgnoreCase);
			Host.Controls.Add(hostedControl);
		}

		public void HostControl(Control control)
		{
			// Does not update hostedControl, so HostedControl keeps returning any earlier control
			// created by path.
			Host.Controls.Add(control);
		}

		public void ReleaseControl()
		{
			try
			{
				// Empties the panel but leaves hostedControl set; exceptions are swallowed.
				Host.Controls.Clear();
			}
			catch
			{}
		}
		public Control HostedControl
		{
			get
			{
				return this.hostedControl;
			}
		}
	}
}
