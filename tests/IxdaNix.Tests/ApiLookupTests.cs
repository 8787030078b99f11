using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ApiLookup;
using EnvDTE.Host;

namespace IxdaNix.Tests
{
	/// <summary>
	/// API Lookup (001, J24): the mapping tree, a function's details and mappings, and the web
	/// search on double-click, which reaches the browser stand-in in stubs/bin.
	/// </summary>
	[Collection("IDE")]
	public class ApiLookupTests : IDisposable
	{
		private readonly string log = Path.Combine(Path.GetTempPath(), "apilookup-browser-" + Guid.NewGuid().ToString("N") + ".log");
		private readonly ApiLookupUI ui = new ApiLookupUI();
		private readonly Form window = new Form();

		public ApiLookupTests()
		{
			Browser.Use(log);
			// filled first, then shown, as the plugin hands it to its tool window
			ui.Initialize();
			window.Controls.Add(ui);
			window.Show();
		}

		public void Dispose()
		{
			window.Dispose();
			File.Delete(log);
		}

		/// <summary>
		/// Puts the browser stand-ins (stubs/bin/iexplore.exe, xdg-open) first on PATH and reads
		/// back the URLs they log.
		/// </summary>
		internal static class Browser
		{
			public static void Use(string log)
			{
				string dir = AppDomain.CurrentDomain.BaseDirectory;
				while (!File.Exists(Path.Combine(dir, "stubs", "bin", "iexplore.exe")))
					dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
				string bin = Path.Combine(dir, "stubs", "bin");
				string path = Environment.GetEnvironmentVariable("PATH");
				if (!path.StartsWith(bin + Path.PathSeparator))
					Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
				Environment.SetEnvironmentVariable("IXDANIX_BROWSER_LOG", log);
			}

			/// <summary>The URLs logged, once there are <paramref name="count"/> (the browser runs on its
			/// own); with no count, what a second brought.</summary>
			public static string[] Urls(string log, int count = 0)
			{
				for (int i = 0; i < (count > 0 ? 50 : 10); i++)
				{
					System.Threading.Thread.Sleep(100);
					if (count > 0 && File.Exists(log) && File.ReadAllLines(log).Length >= count)
						break;
				}
				return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
			}
		}

		private T Part<T>(string name) where T : Control
		{
			return (T) ui.Controls[name];
		}

		private TreeNode Node(string category, string member)
		{
			TreeNode cat = null;
			foreach (TreeNode n in Part<TreeView>("tvwMap").Nodes)
				if (n.Text == category)
					cat = n;
			Assert.NotNull(cat);
			if (member == null)
				return cat;
			foreach (TreeNode n in cat.Nodes)
				if (n.Text == member)
					return n;
			throw new Xunit.Sdk.XunitException(member + " not under " + category);
		}

		private static void DoubleClick(Control control)
		{
			typeof(Control).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(control, new object[] { EventArgs.Empty });
		}

		[Fact]
		public void J24_Button_opens_the_sorted_map_and_a_double_click_searches_the_web()
		{
			// connected at start: found by discovery in the install folder
			HostDTE dte = Ide.Start();
			HostCommandBarButton button = Ide.Button("IxdaNix", "API Lookup");
			button.PerformClick();

			HostWindow window = (HostWindow) dte.Windows.Item("{0D2936A5-BC2E-48cd-9ED3-75FCD6075032}");
			Assert.True(window.Visible);
			ApiLookupUI shown = Ide.Find<ApiLookupUI>(window.Content);
			TreeView tree = (TreeView) shown.Controls["tvwMap"];
			string[] categories = new string[tree.Nodes.Count];
			for (int i = 0; i < categories.Length; i++)
				categories[i] = tree.Nodes[i].Text;
			Assert.Equal(new[] { "File Functions", "Process and Thread Functions", "Registry Functions", "System Information Functions", "Window Functions" }, categories);

			foreach (TreeNode member in tree.Nodes[4].Nodes)
				if (member.Text == "GetWindowText")
					tree.SelectedNode = member;
			Assert.Equal("Copies the text of a window's title bar, or of a control, into a buffer.", shown.Controls["lblDescription"].Text);
			ListBox mappings = (ListBox) shown.Controls["lstMappings"];
			Assert.Equal(new object[] { "System.Windows.Forms.Control.Text" }, new ArrayList(mappings.Items).ToArray());
			mappings.SelectedIndex = 0;
			DoubleClick(mappings);
			Assert.Equal("http://search.microsoft.com/default.asp?siteid=us/dev&nq=NEW&boolean=PHRASE&ig=01&i=99&qu=System.Windows.Forms.Control.Text", Browser.Urls(log, 1)[0]);

			window.Visible = false;
			button.PerformClick();
			Assert.True(window.Visible);
			Assert.Same(shown, Ide.Find<ApiLookupUI>(window.Content));
			Assert.Single(((HostWindows) dte.Windows).List, w => w.ObjectKind == window.ObjectKind);

			// closed here as the add-in's shutdown closes it, not later by the wrapper's finalizer
			// (Windows Forms calls from the finalizer thread hang the runner)
			IxdaNix.IDE.Window.GetInstance(window).Dispose();
		}

		[Fact]
		public void Category_selected_clears_details_and_its_double_click_searches_nothing()
		{
			TreeView tree = Part<TreeView>("tvwMap");
			tree.SelectedNode = Node("File Functions", "CreateFile");
			Assert.NotEmpty(Part<ListBox>("lstMappings").Items);

			tree.SelectedNode = Node("File Functions", null);
			Assert.Equal("", Part<Label>("lblDescription").Text);
			Assert.Empty(Part<ListBox>("lstMappings").Items);

			DoubleClick(tree);
			Assert.Empty(Browser.Urls(log));
		}

		[Fact]
		public void Mapping_and_function_double_clicks_search_the_chosen_site()
		{
			TreeView tree = Part<TreeView>("tvwMap");
			ListBox mappings = Part<ListBox>("lstMappings");
			tree.SelectedNode = Node("Registry Functions", "RegOpenKeyEx");
			Assert.Equal("Microsoft.Win32.RegistryKey.OpenSubKey", mappings.Items[0]);

			mappings.SelectedIndex = 0;
			DoubleClick(mappings);
			Assert.Equal("http://search.microsoft.com/default.asp?siteid=us/dev&nq=NEW&boolean=PHRASE&ig=01&i=99&qu=Microsoft.Win32.RegistryKey.OpenSubKey", Browser.Urls(log, 1)[0]);

			Part<RadioButton>("rdoGoogle").Checked = true;
			DoubleClick(tree);
			Assert.Equal("http://www.google.com/microsoft?hl=en&newwindow=1&num=100&ie=UTF-8&q=RegOpenKeyEx", Browser.Urls(log, 2)[1]);
		}
	}
}
