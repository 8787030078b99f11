using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using EnvDTE.Host;
using IxdaNix.DefaultPlugins;
using Microsoft.Office.Core;
using ScreenCapture;
using Xunit;

namespace IxdaNix.Tests
{
	/// <summary>
	/// Screen Capture (007, J30): the plugin loaded by the add-in's Plugin Manager, its bar, the
	/// captures in the "Screen Captures" window, the hot key and the startup-project entry.
	/// </summary>
	[Collection("IDE")]
	public class ScreenCaptureTests
	{
		private const string Bar = "IxdaNix.Plugins.ScreenCapture";
		private const string Caption = "IxdaNix Screen Capture";

		private readonly HostDTE dte;

		/// <summary>
		/// The plugin as the add-in found it, loaded anew as the Plugin Manager loads it (an earlier
		/// run in this process may have left controls of its own behind).
		/// </summary>
		public ScreenCaptureTests()
		{
			dte = Ide.Dte();
			dte.Solution.Close(false);
			dte.HostDebugger.Stop();
			PluginManagerLists.Plugin plugin = PluginManager.GetInstance().Plugins.FindByType(typeof(ScreenCapturePlugin).FullName);
			plugin.Disconnect(PluginInterface.DisconnectMode.UserClosed);
			plugin.Connect();
		}

		/// <summary>The capture-type combo of the connected plugin (a reconnected add-in leaves the old one hidden).</summary>
		private static HostCommandBarComboBox Combo()
		{
			HostCommandBarComboBox found = null;
			foreach (HostCommandBarControl control in ((HostCommandBar) Ide.Dte().CommandBars[Bar]).HostControls.List)
				if (control is HostCommandBarComboBox && control.Visible)
					found = (HostCommandBarComboBox) control;
			return found;
		}

		private static string[] Types()
		{
			List<string> items = new List<string>();
			foreach (object item in Combo().Combo.Items)
				items.Add((string) item);
			return items.ToArray();
		}

		/// <summary>Chooses the capture type and clicks Capture; the texts of the plugin's message boxes come back.</summary>
		private static List<string> Capture(int type)
		{
			Combo().Combo.SelectedIndex = type;
			return Boxes(delegate { Ide.Button(Bar, "Capture").PerformClick(); });
		}

		/// <summary>Runs the action and closes each message box of the plugin it shows, keeping its text.</summary>
		private static List<string> Boxes(Action action)
		{
			List<string> texts = new List<string>();
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
					if (form.Text == Caption && form.Visible)
					{
						// Mono's MessageBox form keeps its text in this field
						texts.Add((string) form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form));
						form.Close();
						return;
					}
			};
			timer.Start();
			try
			{
				action();
				Ide.Pump(200);
			}
			finally
			{
				timer.Dispose();
			}
			return texts;
		}

		/// <summary>The plugin's control in the "Screen Captures" window (the newest there).</summary>
		private Captures Window()
		{
			HostWindow window = (HostWindow) dte.Windows.Item("{4A3840E0-0C5D-43f8-B03C-025B32BE72B4}");
			Control host = Ide.Find<Captures>(window.Content).Parent;
			return (Captures) host.Controls[host.Controls.Count - 1];
		}

		private ListBox Captures()
		{
			return Ide.Find<ListBox>(Window(), "lstCaptures");
		}

		/// <summary>The size of the capture shown, in the window shown.</summary>
		private Size Shown()
		{
			Assert.True(((HostWindow) dte.Windows.Item("{4A3840E0-0C5D-43f8-B03C-025B32BE72B4}")).Visible);
			return Ide.Find<PictureBox>(Window(), "picCapture").Image.Size;
		}

		/// <summary>A solution of two projects, Alpha and Beta.</summary>
		private static string Solution()
		{
			string alpha = Ide.Project(), beta = Ide.Project();
			string sln = Path.Combine(Path.GetDirectoryName(alpha), "Two.sln");
			File.WriteAllText(sln, "Microsoft Visual Studio Solution File, Format Version 8.00\r\n"
				+ "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"Alpha\", \"" + alpha + "\", \"{" + Guid.NewGuid() + "}\"\r\nEndProject\r\n"
				+ "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"Beta\", \"" + beta + "\", \"{" + Guid.NewGuid() + "}\"\r\nEndProject\r\n");
			return sln;
		}

		/// <summary>
		/// Captures the startup project, choosing the project named when the project dialog asks;
		/// how many times it asked comes back.
		/// </summary>
		private static int Asked(string project)
		{
			int asked = 0;
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
					if (form is ProjectSelectDialog && form.Visible)
					{
						asked++;
						foreach (ListViewItem item in Ide.Find<ListView>(form, "lvwProjects").Items)
							item.Selected = item.Text == project;
						Ide.Find<Button>(form, "OK").PerformClick();
						return;
					}
			};
			timer.Start();
			try
			{
				Capture(0);
			}
			finally
			{
				timer.Dispose();
			}
			return asked;
		}

		/// <summary>Keys and focus come from the X server as the user's do.</summary>
		private static void Xdotool(string arguments)
		{
			Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }).WaitForExit();
			Ide.Pump(500);
		}

		[Fact]
		public void J30_Entire_screen_and_active_window_are_captured_at_their_size_into_the_window()
		{
			Assert.Equal(MsoButtonStyle.msoButtonIconAndCaptionBelow, Ide.Button(Bar, "Capture").Style);
			dte.Solution.Open(Ide.Project());
			Assert.Equal(new[] { "Demo", "Entire Screen", "Active Window", "Select the window object with mouse" }, Types());

			Assert.Empty(Capture(1));
			Assert.Equal(Screen.PrimaryScreen.Bounds.Size, Shown());

			Xdotool("search --name \" - DevEnv$\" windowfocus");
			Assert.Same(dte.MainWindow, Form.ActiveForm);
			Assert.Empty(Capture(2));
			Assert.Equal(dte.MainWindow.Bounds.Size, Shown());

			// maximized, the window's frame reaches past the screen (set so by hand: no window manager here maximizes)
			Rectangle normal = dte.MainWindow.Bounds;
			dte.MainWindow.Bounds = Rectangle.Inflate(Screen.PrimaryScreen.Bounds, 4, 4);
			try
			{
				Assert.Empty(Capture(2));
				Assert.Equal(Screen.PrimaryScreen.Bounds.Size, Shown());
			}
			finally
			{
				dte.MainWindow.Bounds = normal;
			}

			ListBox captures = Captures();
			Assert.Equal(3, captures.Items.Count);
			Assert.Equal(2, captures.SelectedIndex);

			dte.Solution.Close(false);
			Assert.Equal("Startup Project", Types()[0]);
		}

		[Fact]
		public void Ctrl_Shift_C_in_the_host_captures_with_the_chosen_type()
		{
			Combo().Combo.SelectedIndex = 1;

			Xdotool("key ctrl+shift+c");

			Assert.Single(Captures().Items);
			Assert.Equal(Screen.PrimaryScreen.Bounds.Size, Shown());
		}

		[Fact]
		public void A_picked_window_that_vanished_is_reported_and_the_overlay_closes()
		{
			Form gone = new Form();
			IntPtr handle = gone.Handle;
			gone.Dispose();
			StartSelectCapture.SelectWindow(delegate { ScreenCapture.Capture.CaptureWindow(handle); });
			StartSelectCapture overlay = Ide.Open<StartSelectCapture>();

			// the mouse pressed on the overlay's picture and released over the window
			MouseEventArgs mouse = new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0);
			List<string> shown = Boxes(delegate
			{
				foreach (string handler in new[] { "pictureBox1_MouseDown", "pictureBox1_MouseUp" })
					typeof(StartSelectCapture).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(overlay, new object[] { overlay, mouse });
			});

			Assert.StartsWith("There was an error capturing a snapshot: There is no window " + handle + " in this program.", Assert.Single(shown));
			Assert.True(overlay.IsDisposed);
		}

		[Fact]
		public void Startup_project_entry_needs_a_project_and_run_mode_and_captures_nothing_else()
		{
			Assert.Equal(new[] { "This plugin captures screenshots of your program running in debug mode.  Please load a project and run it before using this plugin." }, Capture(0));

			dte.Solution.Open(Ide.Project());
			Assert.Equal(new[] { "You are currently in design mode.  Please enter run mode and use this plugin to capture snapshots of Demo." }, Capture(0));
			dte.HostDebugger.Go();
			dte.HostDebugger.Break();
			Assert.Equal(new[] { "You are currently in break mode.  Please enter run mode and use this plugin to capture snapshots of Demo." }, Capture(0));

			Assert.Empty(Captures().Items);
		}

		[Fact]
		public void Without_a_startup_project_the_one_chosen_is_kept_by_name()
		{
			dte.Solution.Open(Solution());
			Assert.Equal("Alpha", Types()[0]);
			DOM.Solution.GetInstance().StartupProject = "";
			Assert.Equal("", DOM.Solution.GetInstance().StartupProject);
			dte.HostDebugger.Go();

			Assert.Equal(1, Asked("Beta"));
			Assert.Equal("Beta", DOM.Solution.GetInstance().StartupProject);
			Assert.Equal("Beta", DOM.Solution.GetInstance().Projects[DOM.Solution.GetInstance().StartupProject].AssemblyName);

			// the next capture takes it without asking
			Assert.Equal(0, Asked("Alpha"));
			Assert.Equal("Beta", DOM.Solution.GetInstance().StartupProject);
		}
	}
}
