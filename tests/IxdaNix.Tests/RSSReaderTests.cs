/*
 * Tests of the RSS Reader plugin against feeds served over loopback. xUnit makes a new instance
 * for each test. The constructor starts the IDE, saves RSSReader.opml and notes whether the
 * RSSCache folder exists, then starts an HttpListener on a free port with a background thread
 * answering requests. Feed and direct writes put page bodies into the synchronized pages table
 * keyed by path, and Feed records each feed address. Dispose clears those feeds from the cache,
 * puts the opml file and cache folder back as they were, and stops the listener. Call reaches
 * private methods by reflection so UI handlers can run without real input.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using EnvDTE.Host;
using RSSReader;
using RSSReader.Controls;
using RSSReader.OPML;
using RSSReader.RSS;
using RSSReaderPlugin.Forms;
using Xunit;

namespace IxdaNix.Tests
{
	/// <summary>
	/// RSS Reader (006, J27-J29): subscriptions saved to RSSReader.opml, a feed's items in the
	/// list with their read flags kept through a refresh, feeds found from a web page. The feeds
	/// come from an HttpListener on loopback.
	/// </summary>
	[Collection("IDE")]
	public class RSSReaderTests : IDisposable
	{
		/// <summary>
		/// The key that dte.Windows.Item uses to find the subscription explorer's tool window.
		/// </summary>
		private const string EXPLORER = "{EF062910-1290-46e8-8560-1F4288DB1F28}";
		/// <summary>
		/// Selects private instance members for the reflection calls.
		/// </summary>
		private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

		private readonly HttpListener listener = new HttpListener();
		/// <summary>
		/// Synchronized because the serving thread reads this table while the test thread writes to
		/// it.
		/// </summary>
		private readonly Hashtable pages = Hashtable.Synchronized(new Hashtable());
		private readonly string root;
		private readonly string opml;
		private readonly string opmlBefore;
		private readonly bool cacheExisted;
		/// <summary>
		/// Holds every address Feed handed out, including repeats. Each one is removed from the
		/// feed cache in Dispose.
		/// </summary>
		private readonly ArrayList urls = new ArrayList();

		public RSSReaderTests()
		{
			Ide.Start();
			opml = Path.Combine(Ide.InstallPath, "RSSReader.opml");
			// Null records that no file existed, so Dispose deletes the file instead of rewriting
			// it.
			opmlBefore = File.Exists(opml) ? File.ReadAllText(opml) : null;
			cacheExisted = Directory.Exists(Path.Combine(Ide.InstallPath, "RSSCache"));

			// Binding port 0 makes the operating system pick a free port. The probe is stopped so
			// HttpListener can take that port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint) probe.LocalEndpoint).Port;
			probe.Stop();
			// HttpListener prefixes must end with a slash, and root also serves as the base for
			// every page address.
			root = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add(root);
			listener.Start();
			Thread serve = new Thread(Serve);
			// A background thread does not keep the test process alive once the tests finish.
			serve.IsBackground = true;
			serve.Start();
		}

		public void Dispose()
		{
			foreach (string url in urls)
				FeedManager.DeleteFeedFromCache(url);
			string cache = Path.Combine(Ide.InstallPath, "RSSCache");
			// The folder is removed only if the tests created it and left it empty.
			if (!cacheExisted && Directory.Exists(cache) && Directory.GetFiles(cache).Length == 0)
				Directory.Delete(cache);
			if (opmlBefore == null)
				File.Delete(opml);
			else
				File.WriteAllText(opml, opmlBefore);
			// Stopping a listener that has already been disposed throws ObjectDisposedException,
			// which is ignored here.
			try
			{
				listener.Stop();
				listener.Close();
			}
			catch (ObjectDisposedException)
			{
			}
		}

		private void Serve()
		{
			// The loop ends when the listener stops. A blocked GetContext then throws, and the
			// thread returns.
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				// The lookup uses only the path, so a query string is ignored. Index 0 holds the
				// content type and index 1 the body. An unknown path gets a 404 with an empty
				// body.
				string[] page = (string[]) pages[context.Request.Url.AbsolutePath];
				if (page == null)
					context.Response.StatusCode = 404;
				else
				{
					byte[] data = Encoding.UTF8.GetBytes(page[1]);
					context.Response.ContentType = page[0];
					// The length is set before the body is written.
					context.Response.ContentLength64 = data.Length;
					context.Response.OutputStream.Write(data, 0, data.Length);
				}
				// The response is closed in both branches, which sends it.
				context.Response.Close();
			}
		}

		/// <summary>Serves an RSS 2.0 feed at that path, with items given as guid, title pairs, and
		/// gives its address.</summary>
		private string Feed(string path, string title, params string[] items)
		{
			StringBuilder rss = new StringBuilder();
			rss.Append("<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>" + title + "</title><link>" + root + "</link><description>About " + title + "</description>");
			// Items are read in guid, title pairs, and an odd trailing value is ignored. For
			// example, three arguments make one item.
			for (int i = 0; i + 1 < items.Length; i += 2)
				rss.Append("<item><guid>" + items[i] + "</guid><title>" + items[i + 1] + "</title><link>" + root + items[i] + "</link><description>Text of " + items[i + 1]
					+ "</description><pubDate>" + DateTime.UtcNow.AddHours(-i).ToString("r") + "</pubDate></item>");
			rss.Append("</channel></rss>");
			// Registering the same path again replaces the body. The merge test uses this to serve
			// an updated feed at the same address.
			pages[path] = new[] { "text/xml", rss.ToString() };
			urls.Add(root + path.TrimStart('/'));
			return root + path.TrimStart('/');
		}

		private static object Call(object target, string method, params object[] args)
		{
			// With no matching private method, GetMethod returns null and the Invoke call throws.
			return target.GetType().GetMethod(method, Private).Invoke(target, args);
		}

		[Fact]
		public void J27_RSS_button_opens_the_subscriptions_and_a_new_subscription_is_saved_to_the_opml()
		{
			// The test starts with no subscription file, so exactly one subscription is expected
			// at the end. Dispose restores the earlier file.
			if (File.Exists(opml))
				File.Delete(opml);
			string url = Feed("/j27.xml", "Loopback News", "a1", "First story");

			HostDTE dte = Ide.Dte();
			HostCommandBarButton button = Ide.Button("RSS Reader Plugin", "RSS");
			Assert.NotNull(button);
			button.PerformClick();
			HostWindow window = (HostWindow) dte.Windows.Item(EXPLORER);
			Assert.True(window.Visible);
			SubscriptionExplorer explorer = Ide.Find<SubscriptionExplorer>(window.Content);
			Assert.NotNull(explorer);
			// the plugin loads RSSReader.opml from the install folder in the background
			for (int i = 0; i < 100 && explorer.SubscriptionFile == null; i++)
				Ide.Pump(100);
			Ide.Pump(300);
			Assert.Equal(opml, explorer.SubscriptionFile);

			// The handler is registered before AddNewSubscription shows the form. The spaces
			// around the URL check that it is trimmed, because the saved subscription must match
			// the bare URL.
			Ide.Answer<NewSubscription>(delegate(NewSubscription form)
			{
				Ide.Find<TextBox>(form, "txtUrl").Text = "  " + url + " ";
				Ide.Find<Button>(form, "OK").PerformClick();
			});
			Call(explorer, "AddNewSubscription");

			Assert.True(File.Exists(opml));
			OPMLFile saved = new OPMLFile(opml);
			Assert.True(saved.IsSubscribed(url));
			ArrayList all = saved.GetAllSubscriptions();
			Assert.Single(all);
			Assert.Equal("Loopback News", ((OPMLItemNode) all[0]).Title);
			TreeNode node = explorer.FindNodeForFeed(url);
			Assert.NotNull(node);
			// A new subscription is expected under the "My Feeds" folder.
			Assert.Equal("My Feeds", node.Parent.Text);
			Assert.True(FeedManager.IsFeedCached(url));
		}

		[Fact]
		public void J28_Feed_items_are_listed_and_marking_one_read_survives_a_merge()
		{
			string url = Feed("/j28.xml", "Loopback Items", "g1", "Alpha", "g2", "Beta", "g3", "Gamma");
			// Fetches from the loopback server. Three pairs were given, so three items are
			// expected.
			RSSFeed feed = FeedManager.RetrieveFeed(url);
			Assert.NotNull(feed);
			Assert.Equal("Loopback Items", feed.Title);
			Assert.Equal(3, feed.Items.Count);
			// Saving puts the feed in the cache, which the list view and GetCachedFeed read from.
			FeedManager.SaveFeed(feed);

			FeedListView view = new FeedListView();
			// Passing true lets a non-public parameterless constructor be used.
			OPMLItemNode subscription = (OPMLItemNode) Activator.CreateInstance(typeof(OPMLItemNode), true);
			subscription.Title = feed.Title;
			subscription.XmlUrl = url;
			view.Subscription = subscription;
			ListView list = (ListView) typeof(FeedListView).GetField("lvwItems", Private).GetValue(view);
			ArrayList titles = new ArrayList();
			foreach (ListViewItem row in list.Items)
				titles.Add(row.SubItems[1].Text);
			// Sorting makes the comparison independent of the order the view shows the rows in.
			titles.Sort();
			Assert.Equal(new object[] { "Alpha", "Beta", "Gamma" }, titles.ToArray());

			// a double-click on a row marks it read and saves the cached feed
			ListViewItem beta = null;
			foreach (ListViewItem row in list.Items)
				if (row.SubItems[1].Text == "Beta")
					beta = row;
			// The double-click handler is given its row through the private contextItem field,
			// which is set before the handler is called.
			typeof(FeedListView).GetField("contextItem", Private).SetValue(view, beta);
			Call(view, "lvwItems_DoubleClick", list, EventArgs.Empty);
			Assert.True(((RSSItem) beta.Tag).MarkedAsRead);

			// a refresh from the site merged into the cached copy keeps the flag
			RSSFeed cached = FeedManager.GetCachedFeed(url);
			// The new version keeps g1, retitles g2, drops g3 and adds g4.
			Feed("/j28.xml", "Loopback Items", "g1", "Alpha", "g2", "Beta (updated)", "g4", "Delta");
			RSSFeed fresh = FeedManager.RetrieveFeed(url);
			Assert.NotNull(fresh);
			// After the merge, g2's read flag must survive its new title, Gamma must stay although
			// the site dropped it, and Delta must arrive unread.
			cached.Merge(fresh);
			Hashtable read = new Hashtable();
			foreach (RSSItem item in cached.Items)
				read[item.Title] = item.MarkedAsRead;
			Assert.Equal(true, read["Beta (updated)"]);
			Assert.Equal(false, read["Alpha"]);
			Assert.Equal(false, read["Delta"]);
			Assert.True(read.ContainsKey("Gamma"));
			view.Dispose();
		}

		[Fact]
		public void J29_Locator_finds_the_feed_a_page_links_to()
		{
			string url = Feed("/j29.xml", "Linked Feed", "x1", "Linked story");
			// The page links to the feed through a link tag with rel alternate and the RSS content
			// type.
			pages["/page.html"] = new[] { "text/html", "<html><head><title>Home</title><link rel=\"alternate\" type=\"application/rss+xml\" title=\"RSS\" href=\"" + url
				+ "\"></head><body>Hello</body></html>" };

			RSSFeedLocator locator = new RSSFeedLocator();
			ArrayList found = new ArrayList();
			ArrayList searching = new ArrayList();
			locator.FeedFound += delegate(RSSFeed feed) { found.Add(feed); };
			locator.Searching += delegate(string u) { searching.Add(u); };
			// The checks follow the call directly, so both events are expected to be raised before
			// Search returns.
			locator.Search(root + "page.html");

			Assert.Contains(root + "page.html", searching.ToArray());
			Assert.Single(found);
			RSSFeed linked = (RSSFeed) found[0];
			Assert.Equal("Linked Feed", linked.Title);
			Assert.Equal(url, linked.XmlUrl);
			Assert.Equal("Linked story", linked.Items[0].Title);
		}
	}
}
