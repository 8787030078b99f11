/*
 * Tests the add-in host through the Ide helper: starting and stopping it, discovering plugins, the
 * IxdaNix.xml settings file in Ide.InstallPath, toolbars and their saved layout, tool windows,
 * shortcut keys, the GUID dialog and the shared connection string. Most tests call Ide.Dte() first
 * to work on a running host. Tests that stop the host call Ide.Start again before they end, so the
 * tests after them find it running. The settings file is checked as raw text with substring
 * asserts.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using EnvDTE.Host;
using IxdaNix.IDE;
using IxdaNix.Settings;
using IxdaNix.UserInput;
using Microsoft.CSharp;
using Xunit;

namespace IxdaNix.Tests
{
	/// <summary>
	/// The add-in host (J1 to J6, J10, J15, J16): start and stop, discovery, settings, toolbars,
	/// tool windows, shortcut keys, the output pane, the GUID generator and the shared connection.
	/// </summary>
	[Collection("IDE")]
	public class IxdaNixTests
	{
		private static string Settings()
		{
			// Reads the settings file as plain text, which is what the Contains checks need.
			return File.ReadAllText(Path.Combine(Ide.InstallPath, "IxdaNix.xml"));
		}

		[Fact]
		public void J1_Start_connects_the_plugins_and_stop_writes_the_layout_back()
		{
			HostDTE dte = Ide.Start(true);

			Assert.Contains("IxdaNix loaded at", Ide.Output());
			Assert.Contains("Verifying plugin : GUID Generator", Ide.Output());
			Assert.Contains("IxdaNix.DefaultPlugins.GuidGeneratorPlugin", Settings());
			Assert.NotNull(Ide.Button("IxdaNix", "Create GUID"));
			// Activated as a window manager activates it when shown (the tests run without one), the
			// splash closes itself after 5 s, from its own thread: cross-thread calls are checked, as
			// on Windows.
			Splash splash = Ide.Open<Splash>();
			bool closed = false;
			splash.FormClosed += delegate { closed = true; };
			Control.CheckForIllegalCrossThreadCalls = true;
			// OnActivated is protected, so it is called through reflection.
			typeof(Form).GetMethod("OnActivated", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(splash, new object[] { EventArgs.Empty });
			// Waits up to 100 × 100 ms = 10 s, twice the splash's 5 s delay.
			for (int i = 0; i < 100 && !closed; i++)
				Ide.Pump(100);
			Control.CheckForIllegalCrossThreadCalls = false;
			Assert.True(closed);
			// The layout is not written yet; Stop writes it.
			Assert.DoesNotContain("Key=\"RowIndex\"", Settings());

			Ide.Stop();

			Assert.Contains("Key=\"RowIndex\"", Settings());
			Assert.False(Globals.IsInitialized);
			// Restarts the host for the tests that follow.
			Ide.Start();
		}

		[Fact]
		public void J2_Discovery_adds_a_plugin_in_a_subfolder_and_drops_a_vanished_one()
		{
			// Uses a fresh folder with a unique name, so discovery sees only the files copied
			// here.
			string install = Path.Combine(Path.GetTempPath(), "ixdanix-install-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(install, "Plugins"));
			foreach (string file in Directory.GetFiles(Ide.InstallPath))
				if (file.EndsWith(".dll") && !Path.GetFileName(file).StartsWith("xunit") || file.EndsWith("Discovery.exe"))
					File.Copy(file, Path.Combine(install, Path.GetFileName(file)));
			File.Delete(Path.Combine(install, "IxdaNix.Tests.dll"));

			// Builds a probe plugin into the Plugins subfolder, compiled against the copied
			// IxdaNix.dll.
			CompilerParameters options = new CompilerParameters(new string[] { Path.Combine(install, "IxdaNix.dll") }, Path.Combine(install, "Plugins", "Probe.dll"));
			CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(options,
				"public class ProbePlugin : IxdaNix.PluginInterface.IIxdaNixPlugin { public void OnConnect(){} " +
				"public void OnDisconnect(IxdaNix.PluginInterface.DisconnectMode m){} public string ID { get { return \"probe\"; } } " +
				"public string Name { get { return \"Probe\"; } } public string Description { get { return \"\"; } } }");
			Assert.False(built.Errors.HasErrors);

			Action discover = delegate
			{
				// Runs discovery in the copied folder, where it rewrites IxdaNix.xml, and waits up
				// to 60 s for it to finish.
				Process process = Process.Start(new ProcessStartInfo(Path.Combine(install, "Discovery.exe")) { UseShellExecute = false });
				Assert.True(process.WaitForExit(60000));
			};
			discover();
			string list = File.ReadAllText(Path.Combine(install, "IxdaNix.xml"));
			Assert.Contains("ProbePlugin", list);
			Assert.Contains("IxdaNix.DefaultPlugins.GuidGeneratorPlugin", list);

			// With the assembly gone, the next discovery run drops the plugin from the list.
			File.Delete(Path.Combine(install, "Plugins", "Probe.dll"));
			discover();
			Assert.DoesNotContain("ProbePlugin", File.ReadAllText(Path.Combine(install, "IxdaNix.xml")));
			Directory.Delete(install, true);
		}

		[Fact]
		public void A_listed_plugin_that_no_longer_loads_is_dropped_at_start()
		{
			// Stops the host first, because Stop writes settings back and would otherwise
			// overwrite the file written here.
			Ide.Stop();
			// Lists one plugin, "Gone", set to load at startup; starting the host then fails to
			// load it.
			File.WriteAllText(Path.Combine(Ide.InstallPath, "IxdaNix.xml"), "<?xml version=\"1.0\"?><PropertyFile Version=\"1.0.0\"><Properties>"
				+ "<Property Key=\"IxdaNix.General.ShowSplash\" IsComplex=\"False\"><Value>False</Value></Property>"
				+ "<Property Key=\"PluginList\" IsComplex=\"True\"><Properties><Property Key=\"Count\" IsComplex=\"False\"><Value>1</Value></Property>"
				+ "<Property Key=\"Plugin0\" IsComplex=\"True\"><Properties><Property Key=\"Name\" IsComplex=\"False\"><Value>Gone</Value></Property>"
				+ "<Property Key=\"ID\" IsComplex=\"False\"><Value>gone</Value></Property><Property Key=\"LoadAtStartup\" IsComplex=\"False\"><Value>True</Value></Property>"
				+ "<Property Key=\"TypeName\" IsComplex=\"False\"><Value>IxdaNix.Gone</Value></Property><Property Key=\"Assembly\" IsComplex=\"False\"><Value>[ApplicationPath]\\IxdaNix.dll</Value></Property>"
				+ "</Properties></Property></Properties></Property></Properties></PropertyFile>");
			Ide.Start(false, false);

			Assert.Contains("Plugin Gone failed to load and was removed from the list", Ide.Output());
			Assert.DoesNotContain("IxdaNix.Gone", Settings());
			// Dropping the failed entry leaves the default plugin in the list.
			Assert.Contains("IxdaNix.DefaultPlugins.GuidGeneratorPlugin", Settings());
		}

		[Fact]
		public void J3_Settings_are_typed_nested_and_read_back_from_the_file()
		{
			string file = Path.GetTempFileName();
			PropertyService written = new PropertyService();
			written.SetProperty("Name", "value");
			written.SetProperty("Count", 42);
			written.SetProperty("On", true);
			written.SetProperty("Position", ToolbarPosition.Bottom);
			// Passing a new Properties as the default stores it, so Depth is written nested under
			// Inner.
			IProperties inner = (IProperties) written.GetProperty("Inner", new Properties());
			inner.SetProperty("Depth", 2);
			written.WriteToFile(file);

			PropertyService read = new PropertyService();
			read.ReadFromFile(file);
			Assert.Equal("value", read.GetProperty("Name", ""));
			Assert.Equal(42, read.GetProperty("Count", 0));
			Assert.True(read.GetProperty("On", false));
			Assert.Equal(ToolbarPosition.Bottom, read.GetProperty("Position", ToolbarPosition.Top));
			Assert.Equal(2, ((IProperties) read.GetProperty("Inner", new Properties())).GetProperty("Depth", 0));
			// A missing key returns the default given.
			Assert.Equal(7, read.GetProperty("Missing", 7));
			File.Delete(file);
		}

		[Fact]
		public void J3_A_settings_collection_finds_a_top_level_key_and_keeps_accented_text()
		{
			string file = Path.GetTempFileName();
			SettingsCollection written = new SettingsCollection();
			Setting folder = written.Add("Folder", "C:\\Données\\Café");
			// Add returns the setting it stores.
			Assert.Same(folder, written.GetSetting("Folder"));
			SettingsCollection.WriteToFile(written, file);

			// The lookup ignores case, and the accented text survives the round trip through the
			// file.
			Assert.Equal("C:\\Données\\Café", SettingsCollection.ReadFromFile(file).GetSetting("folder").Value);
			File.Delete(file);
		}

		[Fact]
		public void J3_An_old_format_file_is_converted()
		{
			string file = Path.GetTempFileName();
			// Each Key/Value pair of the old format becomes a plain property.
			File.WriteAllText(file, "<?xml version=\"1.0\"?><Settings><Setting><Key>ConnectionString</Key><Value>Data Source=old</Value></Setting>"
				+ "<Setting><Key>CodeLibraryConnection</Key><Value>Data Source=lib</Value></Setting></Settings>");
			PropertyService read = new PropertyService();
			read.ReadFromFile(file);
			Assert.Equal("Data Source=old", read.GetProperty("ConnectionString", ""));
			Assert.Equal("Data Source=lib", read.GetProperty("CodeLibraryConnection", ""));
			File.Delete(file);
		}

		[Fact]
		public void J4_A_click_and_a_change_reach_the_plugin_and_the_layout_is_restored()
		{
			Ide.Dte();
			Toolbar toolbar = new Toolbar("Tests");
			ToolbarButton button = (ToolbarButton) toolbar.Controls.Add(ControlType.Button, "Run");
			ToolbarCombo combo = (ToolbarCombo) toolbar.Controls.Add(ControlType.ComboBox, "Pick");
			int clicks = 0, changes = 0;
			button.Caption = "Run";
			button.Click += delegate { clicks++; };
			combo.AddItem("one");
			combo.AddItem("two");
			combo.Change += delegate { changes++; };

			HostCommandBar bar = (HostCommandBar) Ide.Dte().CommandBars["Tests"];
			((HostCommandBarButton) bar.HostControls.List[0]).Item.PerformClick();
			((HostCommandBarComboBox) bar.HostControls.List[1]).Combo.SelectedIndex = 1;
			Assert.Equal(1, clicks);
			Assert.Equal(1, changes);
			Assert.Equal("two", combo.Text);

			// A second control with an id the list holds is refused and leaves nothing on the bar.
			int shown = bar.HostControls.List.Count;
			// "run" differs from "Run" only in case, and is still refused.
			Assert.Throws<ArgumentException>(() => toolbar.Controls.Add(ControlType.Button, "run"));
			Assert.Equal(shown, bar.HostControls.List.Count);

			// Two bars in a row after a bar that two plugins share, made in the order plugins connect:
			// the two keep their order over two starts.
			Func<Toolbar[]> connect = delegate
			{
				// The first and third bars share the "Tests" bar.
				Toolbar[] made = { new Toolbar("Tests"), new Toolbar("Tests2"), new Toolbar("Tests"), new Toolbar("Tests3") };
				foreach (Toolbar each in made)
					((ToolbarButton) each.Controls.Add(ControlType.Button, "Show")).Caption = each.ID;
				return made;
			};
			toolbar.Position = ToolbarPosition.Bottom;
			Toolbar[] bars = connect();
			bars[1].Position = ToolbarPosition.Bottom;
			bars[3].Position = ToolbarPosition.Bottom;
			// Over two restarts, "Tests" stays at the bottom and "Tests2" stays left of "Tests3".
			for (int start = 0; start < 2; start++)
			{
				Ide.Stop();
				Ide.Start(false, false);
				bars = connect();
				Assert.Equal(ToolbarPosition.Bottom, bars[0].Position);
				Assert.True(bars[1].Left < bars[3].Left);
			}
			// Restarts the host for the tests that follow.
			Ide.Start();
		}

		[Fact]
		public void J5_A_plugin_control_is_hosted_in_a_tool_window()
		{
			Ide.Dte();
			Label control = new Label();
			Guid guid = Guid.NewGuid();
			Toolwindow window = new Toolwindow(guid, "Probe", control);
			bool closing = false;
			window.WindowClosing += delegate { closing = true; };

			window.Visible = true;
			window.Activate();
			window.Width = 300;
			Assert.True(window.Visible);
			Assert.Same(control, window.HostedControl);
			Assert.NotNull(Ide.Find<Label>(control.FindForm()));

			// Closing raises WindowClosing and releases the hosted control.
			window.Close(IxdaNix.DOM.SaveMode.No);
			Assert.True(closing);
			Assert.Null(window.HostedControl);
		}

		[Fact]
		public void J6_A_registered_key_pressed_in_the_host_reaches_its_handler_and_is_swallowed()
		{
			Ide.Dte();
			KeyDefinition pressed = null;
			KeyDefinition key = new KeyDefinition(Keys.F7);
			ShortcutKeyHandler.GetInstance().Add(key, delegate(KeyDefinition k) { pressed = k; });

			// 0x100 is WM_KEYDOWN.
			Message down = Message.Create(IntPtr.Zero, 0x100, (IntPtr) (int) Keys.F7, IntPtr.Zero);
			Message other = Message.Create(IntPtr.Zero, 0x100, (IntPtr) (int) Keys.F8, IntPtr.Zero);
			// F8 is not registered, so the message passes through and no handler runs.
			Assert.False(LocalKeyboardHook.GetInstance().PreFilterMessage(ref other));
			Assert.Null(pressed);
			// F7 is registered, so the message is swallowed and its handler receives the key.
			Assert.True(LocalKeyboardHook.GetInstance().PreFilterMessage(ref down));
			Assert.Equal(Keys.F7, pressed.KeyCode);
			// Unregisters the key, so it does not reach later tests.
			ShortcutKeyHandler.GetInstance().Remove(key);
		}

		[Fact]
		public void J15_The_GUID_generator_copies_a_braced_quoted_GUID_to_the_clipboard()
		{
			Ide.Dte();
			string text = null;
			// The handler answers the next GUIDGenerator dialog: it sets the options and reads the
			// GUID text before closing the dialog.
			Ide.Answer<GUIDGenerator>(delegate(GUIDGenerator dialog)
			{
				Ide.Find<CheckBox>(dialog, "chkBraces").Checked = true;
				Ide.Find<CheckBox>(dialog, "chkAsString").Checked = true;
				Ide.Find<RadioButton>(dialog, "optClipboard").Checked = true;
				text = Ide.Find<TextBox>(dialog, "txtGUID").Text;
				Ide.Find<Button>(dialog, "button2").PerformClick();
			});
			Ide.Button("IxdaNix", "Create GUID").Item.PerformClick();

			// Braces and quotes wrap the 36-character GUID.
			Assert.Matches("^\"\\{[0-9a-f-]{36}\\}\"$", text);
			Assert.Equal(text, Clipboard.GetText());
		}

		[Fact]
		public void J16_The_shared_connection_string_is_tested_on_the_server()
		{
			Ide.Dte();
			string oldRoot = Environment.GetEnvironmentVariable("IXDANIX_SQL_ROOT");
			// Points the SQL data at a fresh folder and restores the old value in finally.
			Environment.SetEnvironmentVariable("IXDANIX_SQL_ROOT", Path.Combine(Path.GetTempPath(), "ixdanix-sql-" + Guid.NewGuid().ToString("N")));
			try
			{
				string connection = "Data Source=(local);Integrated Security=SSPI;Initial Catalog=master;";
				Globals.Properties.SetProperty("ConnectionString", connection);
				// A connection string that passes the test on the server comes back unchanged.
				Assert.Equal(connection, Globals.ActiveConnectionString);
			}
			finally
			{
				Environment.SetEnvironmentVariable("IXDANIX_SQL_ROOT", oldRoot);
			}
		}
	}
}
