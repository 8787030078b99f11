using System;
using System.Windows.Forms;
using IxdaNix;
using IxdaNix.DOM;
using IxdaNix.PluginInterface;

namespace CollectionBuilder
{
	/// <summary>
	/// Toolbar plugin for CollectionBuilder
	/// </summary>
	[Serializable]
	public class CollectionBuilderPlugin : IIxdaNixPlugin
	{
		/// <summary>
		/// Created in OnConnect; OnDisconnect disposes the toolbar, which removes its button.
		/// </summary>
		private Toolbar toolbar;
		private ToolbarButton cmdRun;

		/// <summary>Default Constructor</summary>
		public CollectionBuilderPlugin()
		{
		}

		/// <summary>
		/// The plugin description.
		/// </summary>
		public string Description
		{
			get
			{
				return "Builds a strongly-typed collection from any class in the current Project.";
			}
		}

		/// <summary>
		/// The plugin ID.
		/// </summary>
		public string ID
		{
			get
			{
				// Must stay fixed, since the host identifies this plugin by it.
				return "200FB539-F7AC-48e7-A2B8-D3862832F1C0";
			}
		}

		/// <summary>
		/// The plugin name.
		/// </summary>
		public string Name
		{
			get
			{
				return "CollectionBuilder";
			}
		}

		/// <summary>
		/// Called when the plugin is started.
		/// </summary>
		public void OnConnect()
		{
			// Add a toolbar
			toolbar = new Toolbar("IxdaNix");

			// Add a new button on the toolbar that we added
			cmdRun = (ToolbarButton) toolbar.Controls.Add(ControlType.Button, "Run");

			// Set the caption
			cmdRun.Caption = "Generate Collection";

			// Set a little help text
			cmdRun.Tooltip = "Create a strongly-typed collection";

			// Set the button style
			cmdRun.ButtonStyle = ButtonStyle.IconAndCaption;

			// Set the button image
			cmdRun.Picture = 312;

			// Add a click handler for the button
			cmdRun.Click += new EventHandler(cmdRun_Click);
		}

		/// <summary>
		/// Called when the plugin is ended.
		/// </summary>
		/// <param name="disconnectMode">Why the plugin is being disconnected.</param>
		public void OnDisconnect(DisconnectMode disconnectMode)
		{
			if(toolbar != null)
			{
				toolbar.Dispose();
				toolbar = null;
			}
		}

		/// <summary>
		/// Called when the command button is clicked.
		/// </summary>
		/// <param name="sender">Event params.</param>
		/// <param name="e">Event params.</param>
		private void cmdRun_Click(object sender, System.EventArgs e)
		{
			// The project is checked at click time, since one may be opened or closed after the
			// plugin connects.
			Project project = Globals.ActiveProject;
			if(project == null)
				MessageBox.Show("Please load a project before running this plugin", "IxdaNix Collection Builder");
			else
				CollectionProperties.ShowUI();
		}
		
	}
}
