/*
 * Drives the Data Viewer plugin in a hosted IDE. Each test opens a project with its locals file,
 * moves the debugger between run, break and stop, and checks the toolbar button, the helper file
 * added to the project, and the tree in the tool window. Tree finds that window by searching the
 * open forms for the viewer control, and Text flattens the nodes so one string comparison covers
 * the whole tree. The tests share the "IDE" xUnit collection, so none of them run in parallel with
 * each other.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using EnvDTE.Host;
using IxdaNix.DefaultPlugins;
using IxdaNix.DOM;
using Xunit;

namespace IxdaNix.Tests
{
	/// <summary>
	/// The Debug Data Viewer (J31): in break mode the DataSet/DataTable/DataView locals shown in the
	/// "Data Viewer" tool window, through the DebugViewerUtility class the plugin adds to the project.
	/// </summary>
	[Collection("IDE")]
	public class DebugViewerTests
	{
		private const string Program = "namespace Demo\n{\n\tpublic static class Program\n\t{\n\t\tpublic static void Main() {}\n\t}\n}\n";

		/// <summary>
		/// The last test writes this into its project as DebugViewerUtility.cs, so its click needs
		/// no requirements box. The DataTable overload adds Data.Copy() because a table that
		/// already belongs to a DataSet cannot be added to another one.
		/// </summary>
		internal const string Utility =
			"namespace IxdaNixUtil\n" +
			"{\n" +
			"\tpublic class DebugViewerUtility\n" +
			"\t{\n" +
			"\t\tpublic static string ConvertToXml(System.Data.DataSet Data) { return Data.GetXml(); }\n" +
			"\t\tpublic static string ConvertToXml(System.Data.DataTable Data) { System.Data.DataSet ds = new System.Data.DataSet(); ds.Tables.Add(Data.Copy()); return ds.GetXml(); }\n" +
			"\t}\n" +
			"}\n";

		/// <summary>A project with a locals file beside it: a DataSet "Shop" with two orders, its table and a number.</summary>
		private static string Open(HostDTE dte, params string[] files)
		{
			string project = Ide.Project(files);
			string folder = Path.GetDirectoryName(project);
			Ide.LocalsFile(folder);
			dte.Solution.Open(project);
			return folder;
		}

		/// <summary>The viewer's tree, where the Data Viewer window is open.</summary>
		private static TreeView Tree(out Form window)
		{
			// The out parameter must be set on every path; when no open form holds a
			// DebugViewerControl, both the window and the returned tree are null.
			window = null;
			foreach (Form form in Application.OpenForms)
			{
				DebugViewerControl viewer = Ide.Find<DebugViewerControl>(form);
				if (viewer != null)
				{
					window = form;
					return Ide.Find<TreeView>(viewer, "tvwData");
				}
			}
			return null;
		}

		/// <summary>The tree's text, a node a line, indented by depth.</summary>
		private static string Text(TreeView tree)
		{
			List<string> lines = new List<string>();
			// Declared as null first so the delegate can call itself. Each node is written before
			// its children, one tab deeper per level; for example "ds (System.Data.DataSet)" is
			// followed by "\tOrders (2 rows)".
			Action<TreeNodeCollection, string> add = null;
			add = delegate(TreeNodeCollection nodes, string indent)
			{
				foreach (TreeNode node in nodes)
				{
					lines.Add(indent + node.Text);
					add(node.Nodes, indent + "\t");
				}
			};
			add(tree.Nodes, "");
			// Lines are joined with no trailing newline, which matches the expected strings in the
			// J31 test.
			return string.Join("\n", lines);
		}

		[Fact]
		public void J31_The_first_click_in_break_mode_adds_the_helper_and_the_next_break_shows_the_tables()
		{
			HostDTE dte = Ide.Start();
			string folder = Open(dte, "Program.cs", Program);
			HostCommandBarButton button = Ide.Button("IxdaNix", "Data Viewer");
			try
			{
				// The button stays disabled while the program runs and becomes enabled only once
				// the debugger breaks.
				dte.MainWindow.DebugStart.PerformClick();
				Assert.False(button.Enabled);
				dte.MainWindow.DebugBreak.PerformClick();
				Assert.True(button.Enabled);

				// one project: the project dialog closes by itself with it selected
				Ide.Box("Data Viewer Requirements", DialogResult.Yes);
				button.PerformClick();
				Assert.True(File.Exists(Path.Combine(folder, "DebugViewerUtility.cs")));
				Assert.NotNull(Solution.GetInstance().Projects["Demo"].Find("DebugViewerUtility.cs"));

				// This second break fills the viewer: both the DataSet and the DataTable local
				// show the Orders table with 2 rows of Id and Item.
				dte.HostDebugger.BreakAtBreakpoint();
				Form window;
				TreeView tree = Tree(out window);
				Assert.Equal("ds (System.Data.DataSet)\n\tOrders (2 rows)\n\t\tRow 0\n\t\t\tId = 1\n\t\t\tItem = Pen\n\t\tRow 1\n\t\t\tId = 2\n\t\t\tItem = Ink\n"
					+ "orders (System.Data.DataTable)\n\tOrders (2 rows)\n\t\tRow 0\n\t\t\tId = 1\n\t\t\tItem = Pen\n\t\tRow 1\n\t\t\tId = 2\n\t\t\tItem = Ink", Text(tree));
				Assert.True(window.Visible);
			}
			finally
			{
				// Stopping in finally means the next test in the collection starts with the
				// debugger stopped.
				dte.HostDebugger.Stop(false);
			}
		}

		[Fact]
		public void Cancel_in_the_project_dialog_adds_nothing_and_the_next_click_asks_again()
		{
			HostDTE dte = Ide.Start();
			string folder = Path.GetDirectoryName(Ide.Project("Program.cs", Program));
			// A VB project in a subfolder and a solution listing both projects make the project
			// dialog offer 2 entries instead of closing by itself.
			Directory.CreateDirectory(Path.Combine(folder, "Tools"));
			File.WriteAllText(Path.Combine(folder, "Tools", "Tools.vbproj"), "<Project Sdk=\"Microsoft.NET.Sdk\"><PropertyGroup><TargetFramework>net48</TargetFramework></PropertyGroup></Project>");
			File.WriteAllText(Path.Combine(folder, "Both.sln"), "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"Demo\", \"Demo.csproj\", \"{11111111-1111-1111-1111-111111111111}\"\r\nEndProject\r\n"
				+ "Project(\"{F184B08F-C81C-45F6-A57F-5ABD9991F28F}\") = \"Tools\", \"Tools\\Tools.vbproj\", \"{22222222-2222-2222-2222-222222222222}\"\r\nEndProject\r\n");
			dte.Solution.Open(Path.Combine(folder, "Both.sln"));
			int listed = 0;
			try
			{
				dte.HostDebugger.BreakAtBreakpoint();
				Ide.Box("Data Viewer Requirements", DialogResult.Yes);
				// Every project is selected before Cancel, so nothing is added even though a
				// choice was made.
				Ide.Answer<ProjectSelectDialog>(delegate(ProjectSelectDialog dialog)
				{
					ListView projects = Ide.Find<ListView>(dialog, "lvwProjects");
					listed = projects.Items.Count;
					foreach (ListViewItem item in projects.Items)
						item.Selected = true;
					Ide.Find<Button>(dialog, "Cancel").PerformClick();
				});
				Ide.Button("IxdaNix", "Data Viewer").PerformClick();

				Assert.Equal(2, listed);
				Assert.False(File.Exists(Path.Combine(folder, "DebugViewerUtility.cs")));
				Assert.False(File.Exists(Path.Combine(folder, "Tools", "DebugViewerUtility.vb")));
				Assert.Null(Solution.GetInstance().Projects["Demo"].Find("DebugViewerUtility.cs"));

				dte.HostDebugger.BreakAtBreakpoint();
				// The single entry in asked shows that the requirements question came again after
				// the cancel.
				List<string> asked = Ide.Box("Data Viewer Requirements", DialogResult.No);
				Ide.Button("IxdaNix", "Data Viewer").PerformClick();
				Assert.Single(asked);
			}
			finally
			{
				dte.HostDebugger.Stop(false);
			}
		}

		[Fact]
		public void Unloaded_viewer_leaves_a_closing_solution_alone()
		{
			HostDTE dte = Ide.Start();
			Open(dte, "Program.cs", Program);
			// A Guid gives each run its own log, and the old variable is kept so finally can
			// restore it.
			string log = Path.Combine(Path.GetTempPath(), "errors-" + Guid.NewGuid().ToString("N") + ".log");
			string oldLog = Environment.GetEnvironmentVariable("IXDANIX_ERROR_LOG");
			PluginManagerLists.Plugin plugin = PluginManager.GetInstance().Plugins.FindByType(typeof(DebugViewer).FullName);
			Environment.SetEnvironmentVariable("IXDANIX_ERROR_LOG", log);
			try
			{
				plugin.Disconnect(PluginInterface.DisconnectMode.UserClosed);
				dte.Solution.Close(false);
				// A missing log counts as empty.
				Assert.DoesNotContain("DebugViewer", File.Exists(log) ? File.ReadAllText(log) : "");
			}
			finally
			{
				Environment.SetEnvironmentVariable("IXDANIX_ERROR_LOG", oldLog);
				// Reconnecting in finally leaves the plugin connected for the later tests.
				plugin.Connect();
			}
		}

		[Fact]
		public void The_button_works_only_in_break_mode_Go_clears_the_viewer_and_the_next_break_refreshes_it()
		{
			HostDTE dte = Ide.Start();
			Open(dte, "Program.cs", Program, "DebugViewerUtility.cs", Utility);
			HostCommandBarButton button = Ide.Button("IxdaNix", "Data Viewer");
			try
			{
				// Before any break the button is disabled; the helper is already in the project,
				// so the click below opens the viewer directly.
				Assert.False(button.Enabled);
				dte.HostDebugger.BreakAtBreakpoint();
				Assert.True(button.Enabled);
				button.PerformClick();
				Form window;
				TreeView tree = Tree(out window);
				Assert.Equal(new[] { "ds (System.Data.DataSet)", "orders (System.Data.DataTable)" }, new[] { tree.Nodes[0].Text, tree.Nodes[1].Text });

				// Go clears the tree and disables the button, and the next break refills the tree
				// without a click.
				dte.MainWindow.DebugStart.PerformClick();
				Assert.False(button.Enabled);
				Assert.Empty(tree.Nodes);

				dte.HostDebugger.BreakAtBreakpoint();
				Assert.Equal(2, tree.Nodes.Count);

				// Stop hides the viewer window.
				dte.MainWindow.DebugStop.PerformClick();
				Assert.False(button.Enabled);
				Assert.False(window.Visible);
			}
			finally
			{
				dte.HostDebugger.Stop(false);
			}
		}
	}
}
