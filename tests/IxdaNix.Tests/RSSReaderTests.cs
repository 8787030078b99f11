/*
 * Runs the RSS reader plugin inside the hosted IDE against feeds served from a local HttpListener,
 * and checks subscriptions, the item list, the preview and feed discovery. The constructor starts
 * the IDE, records the subscription file's text and whether the cache folder existed, then starts
 * a background thread that answers each request from the pages table. Feed writes an RSS 2.0
 * document into that table and records its address, so writing the same path again stands for the
 * site changing. Dispose undoes the constructor's setup and removes every feed Feed handed out
 * from the cache. Private members are reached through reflection with the Private flags, so tests
 * can set fields and call event handlers directly.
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
	/// RSS Reader (006, J27-J29): subscriptions saved to RSSReader.opml and refreshed in the
	/// background, a feed's items in the list (read flags kept through a refresh, sorting, menu)
	/// and its preview, feeds found from a web page, through Syndic8 and by local search. The
	/// feeds come from an HttpListener on loopback.
	/// </summary>
	[Collection("IDE")]
	public class RSSReaderTests : IDisposable
	{
		/// <summary>
		/// Key passed to dte.Windows.Item to get the tool window that holds the
		/// SubscriptionExplorer.
		/// </summary>
		private const string EXPLORER = "{EF062910-1290-46e8-8560-1F4288DB1F28}";
		/// <summary>
		/// Flags for reflection lookups of non-public instance members, used by Call and by the
		/// GetField calls in the tests.
		/// </summary>
		private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

		private readonly HttpListener listener = new HttpListener();
		/// <summary>
		/// Maps a request's absolute path to a two-element array of content type and body;
		/// synchronized because Feed writes it on the test thread while Serve reads it on the
		/// listener thread.
		/// </summary>
		private readonly Hashtable pages = Hashtable.Synchronized(new Hashtable());
		private readonly string root;
		private readonly string opml;
		/// <summary>
		/// The subscription file's text before the test, or null when there was none; Dispose
		/// restores or deletes the file from it.
		/// </summary>
		private readonly string opmlBefore;
		/// <summary>
		/// Lets Dispose remove the RSSCache folder only when this test created it.
		/// </summary>
		private readonly bool cacheExisted;
		/// <summary>
		/// Every address Feed returned, with a repeat for each path written again; Dispose deletes
		/// each one's cached copy.
		/// </summary>
		private readonly ArrayList urls = new ArrayList();

		public RSSReaderTests()
		{
			Ide.Start();
			opml = Path.Combine(Ide.InstallPath, "RSSReader.opml");
			// Taken before any test runs, since several tests overwrite or delete this file.
			opmlBefore = File.Exists(opml) ? File.ReadAllText(opml) : null;
			cacheExisted = Directory.Exists(Path.Combine(Ide.InstallPath, "RSSCache"));

			root = "http://127.0.0.1:" + FreePort() + "/";
			listener.Prefixes.Add(root);
			listener.Start();
			// A background thread cannot keep the process alive; Serve ends when GetContext throws
			// after Dispose stops the listener.
			Thread serve = new Thread(Serve);
			serve.IsBackground = true;
			serve.Start();
		}

		public void Dispose()
		{
			// Cached feeds go first, so the cache folder can be empty when it is checked below.
			foreach (string url in urls)
				FeedManager.DeleteFeedFromCache(url);
			string cache = Path.Combine(Ide.InstallPath, "RSSCache");
			// The folder is removed only if it was absent before and nothing is left in it.
			if (!cacheExisted && Directory.Exists(cache) && Directory.GetFiles(cache).Length == 0)
				Directory.Delete(cache);
			if (opmlBefore == null)
				File.Delete(opml);
			else
				File.WriteAllText(opml, opmlBefore);
			// A listener already closed throws ObjectDisposedException, which is ignored so
			// Dispose still finishes.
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
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					// Blocks until a request arrives; once the listener is stopped it throws, and
					// the thread returns.
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				// Looked up by path alone, so a query string does not change the page; page[0] is
				// the content type, page[1] the body.
				string[] page = (string[]) pages[context.Request.Url.AbsolutePath];
				if (page == null)
					context.Response.StatusCode = 404;
				else
				{
					// The length set is that of the UTF-8 bytes, not of the characters.
					byte[] data = Encoding.UTF8.GetBytes(page[1]);
					context.Response.ContentType = page[0];
					context.Response.ContentLength64 = data.Length;
					context.Response.OutputStream.Write(data, 0, data.Length);
				}
				// Sends the response for both outcomes, including the empty 404 body for a path
				// such as "/not-cached.xml".
				context.Response.Close();
			}
		}

		/// <summary>Serves an RSS 2.0 feed at that path, with items given as guid, title pairs, and
		/// gives its address.</summary>
		private string Feed(string path, string title, params string[] items)
		{
			StringBuilder rss = new StringBuilder();
			// The title goes in as given, so an entity such as "&lt;" stays escaped in the XML;
			// the preview test depends on this.
			rss.Append("<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>" + title + "</title><link>" + root + "</link><description>About " + title + "</description>");
			// Items are read as pairs; an unpaired last argument is dropped. Each pubDate is i
			// hours earlier, i being the pair's index in the array: the first item is dated now,
			// the second two hours ago.
			for (int i = 0; i + 1 < items.Length; i += 2)
				rss.Append("<item><guid>" + items[i] + "</guid><title>" + items[i + 1] + "</title><link>" + root + items[i] + "</link><description>Text of " + items[i + 1]
					+ "</description><pubDate>" + DateTime.UtcNow.AddHours(-i).ToString("r") + "</pubDate></item>");
			rss.Append("</channel></rss>");
			// Replacing the entry makes the next fetch of that path return the new items.
			pages[path] = new[] { "text/xml", rss.ToString() };
			urls.Add(root + path.TrimStart('/'));
			// Root plus the path without its leading slash: "/j27.xml" becomes root + "j27.xml".
			return root + path.TrimStart('/');
		}

		private static object Call(object target, string method, params object[] args)
		{
			// GetMethod returns null when no non-public instance method has that name, and Invoke
			// then fails; exceptions from the method arrive wrapped in TargetInvocationException.
			return target.GetType().GetMethod(method, Private).Invoke(target, args);
		}

		private static int FreePort()
		{
			// Port 0 lets the system choose a free port, which is read back and released so
			// HttpListener can bind it.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint) probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		/// <summary>The titles of the list's rows, in their order.</summary>
		private static string Titles(ListView list)
		{
			StringBuilder titles = new StringBuilder();
			foreach (ListViewItem row in list.Items)
				titles.Append(row.SubItems[1].Text + " ");
			return titles.ToString().Trim();
		}

		[Fact]
		public void J27_RSS_button_opens_the_subscriptions_and_a_new_subscription_is_saved_to_the_opml()
		{
			// Starting without a file is what lets Assert.Single below hold.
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
			// Extra pumping after SubscriptionFile is set lets the rest of the load finish.
			Ide.Pump(300);
			Assert.Equal(opml, explorer.SubscriptionFile);

			// Registers the handling of the NewSubscription form shown next; the spaces around the
			// address check that it is trimmed.
			Ide.Answer<NewSubscription>(delegate(NewSubscription form)
			{
				Ide.Find<TextBox>(form, "txtUrl").Text = "  " + url + " ";
				Ide.Find<Button>(form, "OK").PerformClick();
			});
			// The handler is called directly, and the form opened inside it is answered by the
			// delegate above.
			Call(explorer, "AddNewSubscription");

			Assert.True(File.Exists(opml));
			OPMLFile saved = new OPMLFile(opml);
			Assert.True(saved.IsSubscribed(url));
			ArrayList all = saved.GetAllSubscriptions();
			Assert.Single(all);
			Assert.Equal("Loopback News", ((OPMLItemNode) all[0]).Title);
			TreeNode node = explorer.FindNodeForFeed(url);
			Assert.NotNull(node);
			// A new subscription lands under the "My Feeds" folder.
			Assert.Equal("My Feeds", node.Parent.Text);
			Assert.True(FeedManager.IsFeedCached(url));
		}

		[Fact]
		public void J28_Feed_items_are_listed_and_marking_one_read_survives_a_merge()
		{
			string url = Feed("/j28.xml", "Loopback Items", "g1", "Alpha", "g2", "Beta", "g3", "Gamma");
			RSSFeed feed = FeedManager.RetrieveFeed(url);
			Assert.NotNull(feed);
			Assert.Equal("Loopback Items", feed.Title);
			Assert.Equal(3, feed.Items.Count);
			// The cached copy is what the view shows; a subscription with no cached copy shows no
			// rows.
			FeedManager.SaveFeed(feed);

			FeedListView view = new FeedListView();
			// Passing true lets Activator use a non-public parameterless constructor.
			OPMLItemNode subscription = (OPMLItemNode) Activator.CreateInstance(typeof(OPMLItemNode), true);
			subscription.Title = feed.Title;
			subscription.XmlUrl = url;
			view.Subscription = subscription;
			ListView list = (ListView) typeof(FeedListView).GetField("lvwItems", Private).GetValue(view);
			ArrayList titles = new ArrayList();
			foreach (ListViewItem row in list.Items)
				titles.Add(row.SubItems[1].Text);
			// Sorted because the row order is not what is being checked here.
			titles.Sort();
			Assert.Equal(new object[] { "Alpha", "Beta", "Gamma" }, titles.ToArray());

			// a double-click on a row marks it read and saves the cached feed
			ListViewItem beta = null;
			foreach (ListViewItem row in list.Items)
				if (row.SubItems[1].Text == "Beta")
					beta = row;
			// The handler acts on the row held in contextItem, so it is set first.
			typeof(FeedListView).GetField("contextItem", Private).SetValue(view, beta);
			Call(view, "lvwItems_DoubleClick", list, EventArgs.Empty);
			Assert.True(((RSSItem) beta.Tag).MarkedAsRead);

			// a refresh from the site merged into the cached copy keeps the flag
			RSSFeed cached = FeedManager.GetCachedFeed(url);
			// New content: g2 gets a new title, g3 is gone and g4 is new.
			Feed("/j28.xml", "Loopback Items", "g1", "Alpha", "g2", "Beta (updated)", "g4", "Delta");
			RSSFeed fresh = FeedManager.RetrieveFeed(url);
			Assert.NotNull(fresh);
			// By the assertions, the read flag follows guid g2 to its new title, and Gamma is kept
			// though the site dropped it.
			cached.Merge(fresh);
			Hashtable read = new Hashtable();
			foreach (RSSItem item in cached.Items)
				read[item.Title] = item.MarkedAsRead;
			// The Hashtable boxes the flags, so they are compared as objects with true and false.
			Assert.Equal(true, read["Beta (updated)"]);
			Assert.Equal(false, read["Alpha"]);
			Assert.Equal(false, read["Delta"]);
			Assert.True(read.ContainsKey("Gamma"));
			view.Dispose();
		}

		[Fact]
		public void J27_Subscription_paths_match_in_any_case_and_a_document_that_breaks_its_DTD_is_invalid()
		{
			File.WriteAllText(opml, "<?xml version=\"1.0\"?><opml><body><outline title=\"Tech\"><outline type=\"rss\" title=\"Daily News\" xmlUrl=\"" + root
				+ "daily.xml\"/></outline></body></opml>");
			OPMLFile file = new OPMLFile(opml);
			// A path is folder and title joined by a slash.
			Assert.True(file.PathExists("Tech/Daily News"));
			Assert.True(file.PathExists("tech/daily news"));
			Assert.False(file.PathExists("Tech/Weekly"));

			// Inline DTD: opml may contain only body, so a head element before body makes the
			// second document invalid.
			string dtd = "<!DOCTYPE opml [<!ELEMENT opml (body)><!ELEMENT body EMPTY>]>";
			Assert.True(XmlHelper.CreateValidator().ValidateXml(dtd + "<opml><body/></opml>"));
			Assert.False(XmlHelper.CreateValidator().ValidateXml(dtd + "<opml><head/><body/></opml>"));
		}

		[Fact]
		public void J27_Background_refresh_runs_on_the_UI_thread_and_reaches_every_feed()
		{
			// eleven subscriptions, each with a cached copy that is due for a refresh
			string[] feeds = new string[11];
			StringBuilder outlines = new StringBuilder();
			for (int i = 0; i < feeds.Length; i++)
			{
				feeds[i] = Feed("/due" + i + ".xml", "Due " + i.ToString("00"), "d" + i, "Story " + i);
				RSSFeed cached = FeedManager.RetrieveFeed(feeds[i]);
				// A refresh a day old makes each copy due.
				cached.LastRefresh = DateTime.Now.AddDays(-1);
				FeedManager.SaveFeed(cached);
				// "00" formatting gives titles Due 00 to Due 10.
				outlines.Append("<outline type=\"rss\" title=\"Due " + i.ToString("00") + "\" xmlUrl=\"" + feeds[i] + "\"/>");
			}
			File.WriteAllText(opml, "<?xml version=\"1.0\"?><opml><body>" + outlines + "</body></opml>");

			// Restored in the finally block so later tests see the thread's original context.
			SynchronizationContext context = SynchronizationContext.Current;
			// the host's message loop gives its thread this context
			SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			SubscriptionExplorer explorer = null;
			try
			{
				Ide.Button("RSS Reader Plugin", "RSS").PerformClick();
				// this start's explorer: the tool window keeps those of earlier starts before it
				foreach (Control control in Ide.Find<SubscriptionExplorer>(((HostWindow) Ide.Dte().Windows.Item(EXPLORER)).Content).Parent.Controls)
					explorer = control as SubscriptionExplorer ?? explorer;
				// Waits for the eleventh feed's node, by which time all subscriptions are loaded.
				for (int i = 0; i < 100 && explorer.FindNodeForFeed(feeds[10]) == null; i++)
					Ide.Pump(100);
				ArrayList offThread = new ArrayList();
				// Records InvokeRequired at each refresh; a true entry means the event came from a
				// thread other than the explorer's.
				explorer.NodeFeedRefreshed += delegate { offThread.Add(explorer.InvokeRequired); };
				// the five minute tick, sooner
				((System.Timers.Timer) typeof(SubscriptionExplorer).GetField("refreshTimer", Private).GetValue(explorer)).Interval = 300;

				// The cached copies were set a day back, so any copy refreshed now is newer than
				// this hour-old mark.
				DateTime fresh = DateTime.Now.AddHours(-1);
				for (int i = 0; i < 100 && Array.Exists(feeds, delegate(string url) { return FeedManager.GetCachedFeed(url).LastRefresh < fresh; }); i++)
					Ide.Pump(100);
				foreach (string url in feeds)
					Assert.True(FeedManager.GetCachedFeed(url).LastRefresh > fresh, url + " was not refreshed");
				// Checked first so the test cannot pass without the event having fired at all.
				Assert.NotEmpty(offThread);
				Assert.DoesNotContain(true, offThread.ToArray());
			}
			finally
			{
				if (explorer != null)
					explorer.Stop();
				SynchronizationContext.SetSynchronizationContext(context);
			}
		}

		[Fact]
		public void J28_Preview_keeps_text_the_feed_escaped_as_text()
		{
			// The title holds escaped markup; once the XML is read the text is "List<T>", and the
			// page must escape it again.
			string url = Feed("/preview.xml", "Preview Feed", "p1", "Generics: List&lt;T&gt; explained");
			RSSFeed feed = FeedManager.RetrieveFeed(url);
			string page = (string) Call(new RSSReaderPlugin.Plugin(), "BuildItemPreview", feed.Items[0]);
			Assert.Contains("<title>Generics: List&lt;T&gt; explained</title>", page);
			Assert.Contains("Text of Generics: List&lt;T&gt; explained", page);
			Assert.DoesNotContain("List<T>", page);
		}

		[Fact]
		public void J28_List_sorts_around_deleted_items_follows_the_subscription_and_keeps_delete_in_its_menu()
		{
			string url = Feed("/sorted.xml", "Sorted Items", "k", "Kilo", "a", "Alpha", "e", "Echo", "b", "Bravo", "g", "Golf", "d", "Delta",
				"j", "Juliet", "c", "Charlie", "i", "India", "f", "Foxtrot", "h", "Hotel");
			RSSFeed feed = FeedManager.RetrieveFeed(url);
			// every third item deleted by the user
			for (int i = 1; i < feed.Items.Count; i += 3)
				typeof(RSSItem).GetProperty("Deleted", Private).SetValue(feed.Items[i], true);
			// Indexes 1, 4, 7 and 10 are deleted: Alpha, Golf, Charlie and Hotel. That leaves
			// seven titles, which the column-1 click sorts ascending.
			FeedManager.SaveFeed(feed);

			FeedListView view = new FeedListView();
			OPMLItemNode subscription = (OPMLItemNode) Activator.CreateInstance(typeof(OPMLItemNode), true);
			subscription.XmlUrl = url;
			view.Subscription = subscription;
			ListView list = (ListView) typeof(FeedListView).GetField("lvwItems", Private).GetValue(view);
			Call(view, "lvwItems_ColumnClick", list, new ColumnClickEventArgs(1));
			Assert.Equal("Bravo Delta Echo Foxtrot India Juliet Kilo", Titles(list));

			// a right-click on empty space empties the menu; one on a row shows Delete again
			object menu = typeof(FeedListView).GetField("contextMenu1", Private).GetValue(view);
			MenuItem delete = (MenuItem) typeof(FeedListView).GetField("mnuDeleteItem", Private).GetValue(view);
			// A null contextItem is what a right-click on empty space leaves.
			typeof(FeedListView).GetField("contextItem", Private).SetValue(view, null);
			Call(view, "contextMenu1_Popup", menu, EventArgs.Empty);
			Assert.False(delete.Visible);
			typeof(FeedListView).GetField("contextItem", Private).SetValue(view, list.Items[0]);
			Call(view, "contextMenu1_Popup", menu, EventArgs.Empty);
			Assert.True(delete.Visible);

			// a subscription not cached yet shows no rows, not those of the one before
			OPMLItemNode uncached = (OPMLItemNode) Activator.CreateInstance(typeof(OPMLItemNode), true);
			// Neither served nor cached, so the view has no feed to show.
			uncached.XmlUrl = root + "not-cached.xml";
			view.Subscription = uncached;
			Assert.Null(view.Feed);
			Assert.Empty(list.Items);
			view.Dispose();
		}

		[Fact]
		public void J28_A_feed_is_fetched_through_the_proxy_set_on_the_request()
		{
			// the proxy: answers one request with a feed, and keeps its request line
			TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
			proxy.Start();
			// Written by the proxy thread; GetResponse returns only after the reply, so it is set
			// by the time it is checked.
			string requestLine = null;
			Thread answer = new Thread(delegate()
			{
				using (TcpClient client = proxy.AcceptTcpClient())
				using (NetworkStream stream = client.GetStream())
				{
					StreamReader reader = new StreamReader(stream);
					requestLine = reader.ReadLine();
					while (reader.ReadLine() != "")
					{
					}
					// HTTP/1.0 with Connection: close, so the body ends when the connection closes
					// and no Content-Length is needed.
					byte[] reply = Encoding.UTF8.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/xml\r\nConnection: close\r\n\r\n"
						+ "<rss version=\"2.0\"><channel><title>Proxied</title><item><title>Through the proxy</title></item></channel></rss>");
					stream.Write(reply, 0, reply.Length);
				}
			});
			answer.IsBackground = true;
			answer.Start();

			// a name that only the proxy can reach (requests to loopback addresses skip proxies)
			string url = "http://feeds.example/proxied.xml";
			RSSReader.HTTP.WebRequest request = new RSSReader.HTTP.WebRequest();
			request.Url = url;
			request.eTag = "";
			request.Proxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint) proxy.LocalEndpoint).Port + "/");
			RSSReader.HTTP.WebResponse response = request.GetResponse();
			// The proxy answers one request and is stopped once it is done.
			proxy.Stop();
			Assert.NotNull(response);
			// A request sent through a proxy carries the absolute URL in its request line.
			Assert.Equal("GET " + url + " HTTP/1.1", requestLine);
			Assert.Contains("Through the proxy", response.Data);
		}

		[Fact]
		public void J29_Locator_finds_the_feed_a_page_links_to()
		{
			string url = Feed("/j29.xml", "Linked Feed", "x1", "Linked story");
			// A link element with rel alternate and an RSS type is how the page points at the
			// feed.
			pages["/page.html"] = new[] { "text/html", "<html><head><title>Home</title><link rel=\"alternate\" type=\"application/rss+xml\" title=\"RSS\" href=\"" + url
				+ "\"></head><body>Hello</body></html>" };

			RSSFeedLocator locator = new RSSFeedLocator();
			ArrayList found = new ArrayList();
			ArrayList searching = new ArrayList();
			locator.FeedFound += delegate(RSSFeed feed) { found.Add(feed); };
			locator.Searching += delegate(string u) { searching.Add(u); };
			locator.Search(root + "page.html");

			// The Searching event reports the page being scanned.
			Assert.Contains(root + "page.html", searching.ToArray());
			Assert.Single(found);
			RSSFeed linked = (RSSFeed) found[0];
			Assert.Equal("Linked Feed", linked.Title);
			Assert.Equal(url, linked.XmlUrl);
			Assert.Equal("Linked story", linked.Items[0].Title);
		}

		[Fact]
		public void J29_Locator_follows_single_quoted_unquoted_and_relative_links()
		{
			string quoted = Feed("/feeds/quoted.xml", "Single Quoted", "q1", "Quoted story");
			string bare = Feed("/feeds/bare.xml", "Unquoted", "u1", "Unquoted story");
			// The first link is single-quoted and relative to the page, resolving to
			// /feeds/quoted.xml; the second is unquoted and rooted.
			pages["/feeds/page.html"] = new[] { "text/html", "<html><head><title>Home</title><link rel='alternate' type='application/rss+xml' href='quoted.xml'>"
				+ "<link rel=alternate type=application/rss+xml href=/feeds/bare.xml></head><body>Hello</body></html>" };

			RSSFeedLocator locator = new RSSFeedLocator();
			ArrayList found = new ArrayList();
			locator.FeedFound += delegate(RSSFeed feed) { found.Add(feed.Title + " " + feed.XmlUrl); };
			locator.Search(root + "feeds/page.html");
			// Sorted because the order in which feeds are found is not checked.
			found.Sort();
			Assert.Equal(new object[] { "Single Quoted " + quoted, "Unquoted " + bare }, found.ToArray());
		}

		[Fact]
		public void J29_Found_feeds_sort_on_a_column_that_a_row_lacks()
		{
			Form form = new Form();
			ListView list = new ListView();
			list.View = View.Details;
			list.Columns.Add("Name");
			list.Columns.Add("Address");
			form.Controls.Add(list);
			// Shown so the list has a handle and sorting runs as in the dialog.
			form.Show();
			ListViewSortHelper sorter = new ListViewSortHelper(list);
			list.Items.Add(new ListViewItem(new[] { "Beta", "http://b.example/" }));
			// This row has no second subitem, so column 1 is missing; the test passes if sorting
			// keeps all three rows without throwing.
			list.Items.Add(new ListViewItem("No address"));
			list.Items.Add(new ListViewItem(new[] { "Alpha", "http://a.example/" }));
			sorter.SortOnColumn(1);
			Assert.Equal(3, list.Items.Count);
			form.Dispose();
		}

		[Fact]
		public void J29_Local_search_ends_with_an_empty_phrase_or_an_unclosed_tag()
		{
			int emptyPhrase = -1, openTag = -1;
			// Run on its own thread so that a search that never ends fails the Join after ten
			// seconds instead of hanging the run.
			Thread search = new Thread(delegate()
			{
				// The query has an empty quoted phrase next to "loop"; both searches are expected
				// to give rank 1.
				emptyPhrase = new SearchTerms("loop \"\"", false, false).GetRank("the loop runs over the items");
				// The text holds an unclosed "<b" tag.
				openTag = new SearchTerms("loop", false, true).GetRank("when a <b the loop runs over each of the many items in the list one at a time"
					+ " until it is done and then it stops and starts over again");
			});
			search.IsBackground = true;
			search.Start();
			Assert.True(search.Join(10000), "the search did not end");
			Assert.Equal(1, emptyPhrase);
			Assert.Equal(1, openTag);
		}

		[Fact]
		public void J29_Syndic8_search_fills_the_list_from_the_dialogs_own_thread()
		{
			string alpha = Feed("/syndic8/alpha.xml", "Keyword Alpha", "s1", "Alpha story");
			string beta = Feed("/syndic8/beta.xml", "Keyword Beta", "s2", "Beta story");
			string list = Path.GetTempFileName();
			// Two outlines carry the description "keyword" and one does not, which is why two
			// feeds are expected.
			File.WriteAllText(list, "<opml><body><outline title=\"Alpha site\" description=\"keyword\" xmlUrl=\"" + alpha + "\"/><outline title=\"Beta site\" description=\"keyword\" xmlUrl=\""
				+ beta + "\"/><outline title=\"Other site\" xmlUrl=\"" + root + "other.xml\"/></body></opml>");
			// A second free port, for the directory server.
			string directory = "http://127.0.0.1:" + FreePort() + "/";
			// the Syndic8 stand-in, built with the programs into the root bin/
			Type serverType = Assembly.LoadFrom(Path.Combine(Ide.InstallPath, "..", "..", "..", "bin", "Syndic8.exe")).GetType("Syndic8.Syndic8Server");
			object server = Activator.CreateInstance(serverType, directory, list);
			serverType.GetMethod("Start").Invoke(server, null);
			// Points the plugin's directory address setting at that server.
			Globals.Properties.SetProperty(RSSReader.Syndic8.UrlSetting, directory);

			// as under a debugger: a control used from another thread throws
			Control.CheckForIllegalCrossThreadCalls = true;
			Syndic8Search form = new Syndic8Search();
			try
			{
				form.Show();
				Ide.Find<TextBox>(form, "SearchUrl").Text = "keyword";
				Ide.Find<Button>(form, "cmdSearch").PerformClick();
				StatusBarPanel status = Ide.Find<StatusBar>(form, "Status").Panels[0];
				// Waits about ten seconds at most for the status to report completion.
				for (int i = 0; i < 100 && !status.Text.StartsWith("Search complete"); i++)
					Ide.Pump(100);
				Assert.Equal("Search complete. 2 feeds found.", status.Text);
				Assert.Equal(2, Ide.Find<ListView>(form, "listView1").Items.Count);
			}
			finally
			{
				// Reset before the cleanup, so later tests run with the default and the form is
				// closed without the check.
				Control.CheckForIllegalCrossThreadCalls = false;
				form.Close();
				form.Dispose();
				serverType.GetMethod("Stop").Invoke(server, null);
				File.Delete(list);
			}
		}
	}
}
