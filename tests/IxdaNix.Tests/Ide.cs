using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using EnvDTE.Host;
using Extensibility;
using Xunit;

// The add-in keeps its state in static singletons (Globals, PluginManager, Solution): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxdaNix.Tests
{
	[CollectionDefinition("IDE")]
	public class IdeCollection
	{
	}

	/// <summary>
	/// The add-in started in the Visual Studio stand-in as DevEnv.exe starts it: a HostDTE, then
	/// Connect.OnConnection, which reads IxdaNix.xml, runs Discovery.exe and connects the plugins.
	/// </summary>
	internal static class Ide
	{
		private static Connect connect;
		private static Array custom = new object[0];

		public static string InstallPath
		{
			get { return Globals.InstallPath; }
		}

		/// <summary>Starts the add-in, with new settings (the splash turned off unless asked for) or with
		/// those the last run left. There is one HostDTE, as there is one Visual Studio.</summary>
		public static HostDTE Start(bool splash = false, bool fresh = true)
		{
			Stop();
			if (fresh)
				File.WriteAllText(Path.Combine(InstallPath, "IxdaNix.xml"), "<?xml version=\"1.0\"?><PropertyFile Version=\"1.0.0\"><Properties>"
					+ "<Property Key=\"IxdaNix.General.ShowSplash\" IsComplex=\"False\"><Value>" + splash + "</Value></Property></Properties></PropertyFile>");
			HostDTE dte = Globals.Application as HostDTE;
			if (dte == null)
			{
				dte = new HostDTE();
				dte.MainWindow.Show();
			}
			// a start begins with no solution and no document open
			dte.Solution.Close(false);
			connect = new Connect();
			connect.OnConnection(dte, ext_ConnectMode.ext_cm_Startup, new HostAddIn("IxdaNix.Connect", "IxdaNix"), ref custom);
			return dte;
		}

		/// <summary>The running add-in's HostDTE; starts it the first time.</summary>
		public static HostDTE Dte()
		{
			if (connect == null || !Globals.IsInitialized)
				return Start();
			return (HostDTE) Globals.Application;
		}

		/// <summary>Closes the add-in as the host does at shutdown.</summary>
		public static void Stop()
		{
			if (connect == null && !Globals.IsInitialized)
				return;
			if (connect == null)
				connect = new Connect();
			connect.OnBeginShutdown(ref custom);
			connect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
			connect = null;
		}

		/// <summary>The newest visible button of that caption on the command bar named.</summary>
		public static HostCommandBarButton Button(string bar, string caption)
		{
			HostCommandBarButton found = null;
			foreach (HostCommandBarControl control in ((HostCommandBar) Dte().CommandBars[bar]).HostControls.List)
				if (control is HostCommandBarButton && control.Caption == caption && control.Visible)
					found = (HostCommandBarButton) control;
			return found;
		}

		/// <summary>The IxdaNix output pane's text.</summary>
		public static string Output()
		{
			foreach (HostOutputWindowPane pane in Dte().OutputWindow.Panes.List)
				if (pane.Name == "IxdaNix")
					return pane.Text;
			return "";
		}

		/// <summary>Runs the message loop for a while.</summary>
		public static void Pump(int milliseconds)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		/// <summary>The first open form of that type, after the message loop had a chance to show it.</summary>
		public static T Open<T>() where T : Form
		{
			for (int i = 0; i < 100; i++)
			{
				foreach (Form form in Application.OpenForms)
					if (form is T)
						return (T) form;
				Pump(20);
			}
			return null;
		}

		/// <summary>Answers the next modal dialog of that type from inside its own message loop.</summary>
		public static void Answer<T>(Action<T> answer) where T : Form
		{
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
					if (form is T && form.Visible)
					{
						timer.Dispose();
						try
						{
							answer((T) form);
						}
						catch
						{
							// a failed answer must not leave the modal dialog open for the next test
							form.Close();
							throw;
						}
						return;
					}
			};
			timer.Start();
		}

		public static T Find<T>(Control parent, string name = null) where T : Control
		{
			if (parent is T && (name == null || parent.Name == name))
				return (T) parent;
			foreach (Control child in parent.Controls)
			{
				T found = Find<T>(child, name);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>A C# project in a new temporary folder, with the files given as name, text pairs.</summary>
		public static string Project(params string[] files)
		{
			string dir = Path.Combine(Path.GetTempPath(), "ixdanix-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string project = Path.Combine(dir, "Demo.csproj");
			File.WriteAllText(project, "<Project Sdk=\"Microsoft.NET.Sdk\"><PropertyGroup><TargetFramework>net48</TargetFramework><RootNamespace>Demo</RootNamespace></PropertyGroup></Project>");
			for (int i = 0; i + 1 < files.Length; i += 2)
				File.WriteAllText(Path.Combine(dir, files[i]), files[i + 1]);
			return project;
		}

		/// <summary>Answers the next message box of that caption with the result given; its text comes back.</summary>
		public static List<string> Box(string caption, DialogResult answer)
		{
			List<string> texts = new List<string>();
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
					if (form.Text == caption && form.Visible)
					{
						timer.Dispose();
						// Mono's MessageBox form keeps its text in this field
						texts.Add((string) form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form));
						form.DialogResult = answer;
						return;
					}
			};
			timer.Start();
			return texts;
		}

		/// <summary>A locals file beside the project: a DataSet "Shop" with two orders, its table and a number.</summary>
		public static string LocalsFile(string folder)
		{
			DataSet data = new DataSet("Shop");
			DataTable orders = data.Tables.Add("Orders");
			orders.Columns.Add("Id", typeof(int));
			orders.Columns.Add("Item", typeof(string));
			orders.Rows.Add(1, "Pen");
			orders.Rows.Add(2, "Ink");
			StringWriter written = new StringWriter();
			data.WriteXml(written, XmlWriteMode.WriteSchema);
			string path = Path.Combine(folder, "Demo.locals.xml");
			File.WriteAllText(path, "<Locals><Local name=\"ds\" type=\"System.Data.DataSet\">" + written + "</Local>"
				+ "<Local name=\"orders\" type=\"System.Data.DataTable\" dataSet=\"ds\" table=\"Orders\"/>"
				+ "<Local name=\"count\" type=\"System.Int32\">2</Local></Locals>");
			return path;
		}
	}
}
