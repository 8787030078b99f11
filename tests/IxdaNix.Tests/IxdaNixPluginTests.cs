/*
 * Tests that drive the built-in plugin's dialogs. Each test registers a handler with Ide.Answer
 * and then clicks the IxdaNix command-bar button that opens the dialog. The handler reads and
 * changes the dialog's controls, then closes it. The assertions afterwards check what the handler
 * captured in local variables, the IxdaNix.xml settings file in the install folder, or the command
 * bars.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using EnvDTE.Host;
using IxdaNix.DefaultPlugins;
using Xunit;

namespace IxdaNix.Tests
{
	/// <summary>
	/// The built-in IxdaNix plugin's screens (J12 to J14): Preferences, the Plugin Manager and About.
	/// </summary>
	[Collection("IDE")]
	public class IxdaNixPluginTests
	{
		/// <summary>
		/// Returns the first row whose Text equals the name exactly, or null if no row matches.
		/// Callers that set a property straight on the result throw NullReferenceException when the
		/// row is absent.
		/// </summary>
		private static ListViewItem Item(ListView list, string name)
		{
			foreach (ListViewItem item in list.Items)
				if (item.Text == name)
					return item;
			return null;
		}

		/// <summary>The shown buttons of that caption on the command bar named (none while the bar is hidden).</summary>
		private static int Buttons(string name, string caption)
		{
			// The cast to HostCommandBar exposes HostControls, the host's own list of the bar's
			// controls.
			HostCommandBar bar = (HostCommandBar) Ide.Dte().CommandBars[name];
			int count = 0;
			// Visibility of the bar is checked inside the loop, so a hidden bar counts 0 even when
			// its controls are visible.
			foreach (HostCommandBarControl control in bar.HostControls.List)
				if (bar.Visible && control.Caption == caption && control.Visible)
					count++;
			return count;
		}

		[Fact]
		public void J12_Preferences_shows_the_registered_pages_and_OK_saves_them()
		{
			Ide.Start();
			List<string> pages = new List<string>();
			// The handler has to be registered before the click that shows the dialog, because the
			// dialog is answered while the click is running.
			Ide.Answer<PropertyPageUI>(delegate(PropertyPageUI ui)
			{
				TreeView tree = Ide.Find<TreeView>(ui, "tvwSections");
				foreach (TreeNode section in tree.Nodes)
					foreach (TreeNode page in section.Nodes)
					{
						// Entries take the form "section / page", the same form as the expected
						// "Administer Plugins / Preferences".
						pages.Add(section.Text + " / " + page.Text);
						if (page.Text == "Preferences")
							tree.SelectedNode = page;
					}
				ListView plugins = Ide.Find<ListView>(ui, "lvwPlugins");
				// GUID Generator is selected first so that unticking LoadOnStartup applies to that
				// plugin's entry, which is what the saved file is checked for.
				Item(plugins, "GUID Generator").Selected = true;
				Ide.Find<CheckBox>(ui, "LoadOnStartup").Checked = false;
				// The width is changed before OK so the dialog's size can be found under
				// "PropertyPageUI" in Globals.Properties afterwards.
				ui.Width = 700;
				Ide.Find<Button>(ui, "OK").PerformClick();
			});
			Ide.Button("IxdaNix", "Preferences").Item.PerformClick();

			Assert.Contains("Administer Plugins / Preferences", pages);
			// If nothing was stored, the defaults give an empty group and a width of 0, and the
			// check fails.
			Assert.Equal(700, ((IProperties) Globals.Properties.GetProperty("PropertyPageUI", new Properties())).GetProperty("Width", 0));
			string list = File.ReadAllText(Path.Combine(Ide.InstallPath, "IxdaNix.xml"));
			// The pattern requires GUID Generator's Name value to be followed directly by its ID
			// and then LoadAtStartup False. This ties the flag to that plugin's entry and not to
			// any other plugin.
			Assert.Matches("GUID Generator</Value></Property><Property Key=\"ID\"[^>]*><Value>[^<]*</Value></Property><Property Key=\"LoadAtStartup\"[^>]*><Value>False", list);
		}

		[Fact]
		public void J13_The_Plugin_Manager_unloads_and_loads_a_plugin_and_leaves_the_system_plugin_out()
		{
			Ide.Start();
			bool listsSystemPlugin = true;
			Action<bool> manage = delegate(bool load)
			{
				Ide.Answer<PluginManagerDialog>(delegate(PluginManagerDialog dialog)
				{
					ListView plugins = Ide.Find<ListView>(dialog, "lvwPlugins");
					listsSystemPlugin = Item(plugins, "IxdaNix") != null;
					Item(plugins, "GUID Generator").Checked = load;
					Item(plugins, "RSS Reader Plugin").Checked = load;
					Ide.Find<Button>(dialog, "OK").PerformClick();
				});
				Ide.Button("IxdaNix", "Plugin Manager").Item.PerformClick();
			};

			manage(false);
			Assert.Null(Ide.Button("IxdaNix", "Create GUID"));
			Assert.Equal(0, Buttons("RSS Reader Plugin", "RSS"));
			Assert.False(listsSystemPlugin);
			manage(true);
			Assert.NotNull(Ide.Button("IxdaNix", "Create GUID"));
			Assert.Equal(1, Buttons("RSS Reader Plugin", "RSS"));
		}

		[Fact]
		public void J14_About_lists_the_loaded_plugins_with_versions_and_paths()
		{
			Ide.Start();
			ListViewItem guid = null;
			Ide.Answer<About>(delegate(About about)
			{
				guid = Item(Ide.Find<ListView>(about, "Plugins"), "GUID Generator");
				about.Close();
			});
			Ide.Button("IxdaNix", "About").Item.PerformClick();

			Assert.NotNull(guid);
			Assert.Equal("0.0.0.0", guid.SubItems[1].Text);
			Assert.Equal(typeof(Globals).Assembly.Location, guid.SubItems[2].Text);
		}
	}
}
