/*
 * Adds an "IxdaNix" toolbar with three caption buttons, which open the preferences admin UI, the
 * plugin manager dialog and the About box. It also registers a PluginManagerUI property page with
 * the shared PropertyPageManager. OnConnect creates the toolbar before adding buttons, because
 * AddButton uses that field. OnDisconnect unregisters the page and disposes the toolbar, then
 * nulls both fields.
 */
using System;
using IxdaNix.PluginInterface;

namespace IxdaNix.DefaultPlugins
{
	/// <summary>
	/// The built-in IxdaNix main plugin (the system plugin): its buttons open the Preferences
	/// dialog, the Plugin Manager and the About box, and it registers the Plugin Manager page.
	/// </summary>
	public class IxdaNixPlugin : IIxdaNixPlugin
	{
		private Toolbar toolbar;
		private PluginManagerUI pluginManagerPage;

		public string ID
		{
			// PluginManagerLists.Plugin.IsSystemPlugin looks for this ID in IxdaNix.dll.
			get { return "D0277BE0-3B4F-4f03-A980-ED8A7B79FCD0"; }
		}

		public string Name
		{
			get { return "IxdaNix"; }
		}

		public string Description
		{
			get { return "Preferences, Plugin Manager and About"; }
		}

		public void OnConnect()
		{
			toolbar = new Toolbar("IxdaNix");
			AddButton("Preferences", "Preferences", "Set the IxdaNix preferences", new EventHandler(Preferences_Click));
			AddButton("PluginManager", "Plugin Manager", "Choose the plugins to load", new EventHandler(PluginManager_Click));
			AddButton("About", "About", "About IxdaNix and its plugins", new EventHandler(About_Click));

			pluginManagerPage = new PluginManagerUI();
			Globals.PropertyPageManager.RegisterPropertyPage(pluginManagerPage);
		}

		public void OnDisconnect(DisconnectMode disconnectMode)
		{
			// The null checks make a disconnect without an earlier connect, or a repeated
			// disconnect, do nothing.
			if (pluginManagerPage != null)
			{
				Globals.PropertyPageManager.UnRegisterPropertyPage(pluginManagerPage);
				pluginManagerPage = null;
			}
			if (toolbar != null)
			{
				toolbar.Dispose();
				toolbar = null;
			}
		}

		private void AddButton(string id, string caption, string tooltip, EventHandler click)
		{
			// The cast expects Controls.Add to return a ToolbarButton for ControlType.Button. The
			// id passed here is the control's key, while caption and tooltip are what the user
			// sees.
			ToolbarButton button = (ToolbarButton) toolbar.Controls.Add(ControlType.Button, id);
			button.Caption = caption;
			button.Tooltip = tooltip;
			button.ButtonStyle = ButtonStyle.Caption;
			button.Click += click;
		}

		private void Preferences_Click(object sender, EventArgs e)
		{
			Globals.PropertyPageManager.ShowAdminUI();
		}

		private void PluginManager_Click(object sender, EventArgs e)
		{
			PluginManagerDialog.ManagePlugins();
		}

		private void About_Click(object sender, EventArgs e)
		{
			About.DisplayAbout(true, 0);
		}
	}
}
