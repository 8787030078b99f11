/*
 * Registers an "API Lookup" button on an IxdaNix toolbar when the host connects, and disposes that
 * toolbar on disconnect. The first click builds an ApiLookupUI, fills it, and wraps it in a tool
 * window. Later clicks reuse that same window.
 */
using System;

namespace ApiLookup
{
	using IxdaNix;
	using IxdaNix.PluginInterface;
	using IxdaNix.IDE;
	
	public class ApiLookupPlugin:IIxdaNixPlugin
	{
		#region Constances

		/// <summary>
		/// Fixed identity handed to the Toolwindow when it is first created.
		/// </summary>
		private const string TOOLWINDOWGUID = "{0D2936A5-BC2E-48cd-9ED3-75FCD6075032}";

		#endregion

		#region Private Fields

		private Toolbar toolbar;
		private ToolbarButton cmdRun; 
		private Toolwindow toolWindow;

		#endregion

		#region IIxdaNixPlugin Core Implementation

		public string Description
		{
			get { return "Maps Win32 API functions to .NET equivalents, and assists in searching for more information about any API or .NET method found"; }
		}

		public string ID
		{
			get { return "IxdaNix.Plugins.APILookup"; }
		}
        
		public string Name
		{
			get { return "API to .NET Mapping and Search"; }
		}
        
		public void OnConnect()
		{
			this.toolbar = new Toolbar("IxdaNix");
			this.cmdRun = (ToolbarButton) this.toolbar.Controls.Add(IxdaNix.ControlType.Button, "Google");
			this.cmdRun.Caption = "API Lookup";
			this.cmdRun.Tooltip = "Lookup API to .NET mapping";
			this.cmdRun.ButtonStyle = ButtonStyle.Caption;
			this.cmdRun.Picture = 460;
			this.cmdRun.Click += new EventHandler(cmdRun_Click);
		}

		public void OnDisconnect(IxdaNix.PluginInterface.DisconnectMode disconnectMode)
		{
			if (this.toolbar != null)
			{
				this.toolbar.Dispose();
				// Clearing the field makes a second disconnect skip Dispose instead of disposing
				// the toolbar twice.
				this.toolbar = null;
			}
		}

		#endregion

		#region Event Handlers

		private void cmdRun_Click(object sender, EventArgs e)
		{
			// Initialize runs before the control is wrapped, so the tree is already filled when
			// the window first shows. Later clicks only reactivate the existing window.
			if (this.toolWindow == null)
			{
				ApiLookupUI ui = new ApiLookupUI();
                ui.Initialize();
				this.toolWindow = new Toolwindow(new Guid(TOOLWINDOWGUID), "Api Lookup", ui);
				this.toolWindow.Width = 250;
				this.toolWindow.Height = 550;
			}

			this.toolWindow.Activate();
		}

		#endregion
	}
}
