using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using EnvDTE.Host;
using IxdaNix.DOM;
using Xunit;
using GooglePlugin;
using Plugin = GooglePlugin.GooglePlugin;

namespace IxdaNix.Tests
{
	/// <summary>
	/// Google search (004, J26): keywords from the selection or the keyword dialog searched in the
	/// browser stand-in; the search history in IxdaNix.xml.
	/// </summary>
	[Collection("IDE")]
	public class GooglePluginTests : IDisposable
	{
		private const string MRU = "IxdaNix.Plugins.Google.MRU";
		private readonly string log = Path.Combine(Path.GetTempPath(), "google-browser-" + Guid.NewGuid().ToString("N") + ".log");

		public GooglePluginTests()
		{
			// connected at start: found by discovery in the install folder
			Ide.Start();
			ApiLookupTests.Browser.Use(log);
		}

		public void Dispose()
		{
			File.Delete(log);
		}

		/// <summary>
		/// Answers the keyword dialog: types the keywords and clicks Search, or clicks Cancel for
		/// null; the history it offered goes into <paramref name="offered"/>.
		/// </summary>
		private static void Answer(string keywords, ArrayList offered)
		{
			Ide.Answer<EnterSearchText>(delegate(EnterSearchText form)
			{
				ComboBox box = Ide.Find<ComboBox>(form, "Keywords");
				if (offered != null)
					offered.AddRange(box.Items);
				box.Text = keywords;
				Ide.Find<Button>(form, keywords == null ? "Cancel" : "Search").PerformClick();
			});
		}

		private static string[] History()
		{
			Properties mru = (Properties) Globals.Properties.GetProperty(MRU, new Properties());
			string[] items = new string[mru.GetProperty("Count", 0)];
			for (int i = 0; i < items.Length; i++)
				items[i] = mru.GetProperty(i.ToString(), "");
			return items;
		}

		[Fact]
		public void J26_Nothing_selected_asks_for_keywords_and_searches_them_encoded()
		{
			HostCommandBarButton button = Ide.Button("IxdaNix", "Google");
			Assert.NotNull(button.Item.Image);

			Answer("  a b&c ", null);
			button.PerformClick();

			Assert.Equal(new[] { "http://www.google.com/search?hl=en&ie=UTF-8&q=a+b%26c" }, ApiLookupTests.Browser.Urls(log, 1));
			Assert.Equal("a b&c", History()[0]);
		}

		[Fact]
		public void J26_Words_selected_in_the_editor_are_searched_without_asking()
		{
			string project = Ide.Project("Find.cs", "class Find\n{\n\t// EnumWindows callback\n}\n");
			Ide.Dte().Solution.Open(project);
			Solution.GetInstance().Projects["Demo"].Find("Find.cs").Open(ViewMode.Code);
			HostDocument document = (HostDocument) Globals.ActiveDocument.Object;
			document.View.Select(document.View.Text.IndexOf("EnumWindows"), "EnumWindows callback".Length);

			// should the dialog come after all, it is cancelled rather than left waiting
			Timer guard = new Timer();
			guard.Interval = 500;
			guard.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
					if (form is EnterSearchText)
						((EnterSearchText) form).DialogResult = DialogResult.Cancel;
			};
			guard.Start();
			Ide.Button("IxdaNix", "Google").PerformClick();
			guard.Dispose();

			Assert.Equal(new[] { "http://www.google.com/search?hl=en&ie=UTF-8&q=EnumWindows+callback" }, ApiLookupTests.Browser.Urls(log, 1));
			Globals.ActiveDocument.Close(SaveMode.No);
		}

		[Fact]
		public void History_keeps_the_25_newest_first_and_is_read_back_after_a_restart()
		{
			Plugin plugin = new Plugin();
			plugin.OnConnect();
			for (int i = 1; i <= 30; i++)
				plugin.PerformSearch("k" + i);
			ApiLookupTests.Browser.Urls(log, 30);

			// a restart reads the settings back from IxdaNix.xml
			Globals.ReadApplicationSettings();
			string[] expected = new string[25];
			for (int i = 0; i < 25; i++)
				expected[i] = "k" + (30 - i);
			Assert.Equal(expected, History());
		}

		[Fact]
		public void Blank_keywords_or_Cancel_search_nothing()
		{
			HostCommandBarButton button = Ide.Button("IxdaNix", "Google");
			string[] before = History();
			Answer("   ", null);
			button.PerformClick();
			Answer(null, null);
			button.PerformClick();

			Assert.Empty(ApiLookupTests.Browser.Urls(log));
			Assert.Equal(before, History());
		}
	}
}
