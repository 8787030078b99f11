/*
 * Plugs an RSS reader into the host IDE. OnConnect stores the automation object taken from the
 * command window and adds a toolbar button; the first click builds the subscription explorer,
 * which loads its OPML file later on a background thread. Double-clicking a subscription opens or
 * reuses the feed-list tool window. Selecting an item there or in the search results renders it
 * through an embedded XSLT into an HTML file, opens that file in the IDE browser and syncs the
 * tree selection. Explorer events for feed refreshes and completed searches update the other two
 * windows, and OnDisconnect stops the toolbar, the feed window and the background managers.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using IxdaNix.PluginInterface;
namespace RSSReaderPlugin
{
	public class Plugin : IIxdaNixPlugin
	{
		/// <summary>
		/// Fixed identifiers passed to the Toolwindow constructor, one for each kind of tool
		/// window.
		/// </summary>
		private const string EXPLORER_TOOLWINDOW		= "{EF062910-1290-46e8-8560-1F4288DB1F28}";
		private const string FEEDLIST_TOOLWINDOW		= "{1FC57319-4FCA-4560-841F-29A85F9FFE5F}";
		private const string SEARCHRESULTS_TOOLWINDOW = "{586B81FE-623A-4c23-83E9-720E99D7DBB2}";	
		/// <summary>
		/// Static, so other classes reach the automation object through VSIDE; it stays null until
		/// OnConnect has run.
		/// </summary>
		private static EnvDTE._DTE dte;
	
		private IxdaNix.Toolbar toolbar;
		private IxdaNix.ToolbarButton button;
		private RSSReader.SubscriptionExplorer tvwSubscriptions;
		private RSSReader.Controls.FeedListView feedView;
		private RSSReader.Controls.SearchResultsView searchResults;
		private IxdaNix.IDE.Toolwindow feedViewWindow;
		private IxdaNix.IDE.Toolwindow subscriptionsWindow;
		private IxdaNix.IDE.Toolwindow searchResultsWindow;
		private EnvDTE.Window browserWindow;

		public static EnvDTE._DTE VSIDE
		{
			get{return dte;}
		}

		public Plugin()
		{}

		#region IIxdaNixPlugin Members

		public string Description
		{
			get
			{
				return "Provides an RSS Aggregator integrated with the VS.NET IDE";
			}
		}

		public string ID
		{
			get
			{
				return "IxdaNix.Plugins.RSSReader";
			}
		}

		public string Name
		{
			get
			{
				return "RSS Reader Plugin";
			}
		}

		public void OnConnect()
		{
			// The automation object is found as the parent of the command window's collection, and
			// every later use of VSIDE depends on this step.
			EnvDTE.Window cmdWindow = (EnvDTE.Window)IxdaNix.IDE.CommandWindow.GetInstance().Object;
			dte = cmdWindow.Collection.Parent;
			InitToolbar();
			RSSReader.PopupManager.SetFormSize(new Size(250, 120));
		}

		public void OnDisconnect(IxdaNix.PluginInterface.DisconnectMode disconnectMode)
		{
			// Each step is guarded for parts that were never created, and any exception is only
			// written to debug output, so none leaves this method.
			try
			{
				if(toolbar != null)
				{
					toolbar.Dispose();
					toolbar = null;
				}
				// Only the feed-list window is closed, without saving; for the explorer, its Stop
				// is called instead.
				if(feedViewWindow != null)
					feedViewWindow.Close(IxdaNix.DOM.SaveMode.No);
				if(tvwSubscriptions != null)
					tvwSubscriptions.Stop();
				RSSReader.PopupManager.Stop();
				RSSReader.RSS.FeedManager.Stop();
			}
			catch(Exception ex)
			{
				System.Diagnostics.Debug.WriteLine(ex.ToString());
			}
		}

		private void InitToolbar()
		{
			toolbar = new IxdaNix.Toolbar("RSS Reader Plugin");
			button = (IxdaNix.ToolbarButton)toolbar.Controls.Add(IxdaNix.ControlType.Button, "RSSReader");

			button.Caption = "RSS";
			button.Picture = 2569;
			button.Tooltip = "Show the IxdaNix RSS Reader window";
			button.ButtonStyle = IxdaNix.ButtonStyle.IconAndCaption;
			button.Click+=new EventHandler(button_Click);
		}

		/// <summary>
		/// Reads the MSINC.gif resource embedded under the plugin's namespace; each tool window
		/// calls this and gets its own bitmap.
		/// </summary>
		private Image GetToolwindowIcon()
		{
			Type plugin = GetType();
			string baseNS = plugin.Namespace;
			string resourceName = baseNS + ".MSINC.gif";
			using (Stream iconStream = plugin.Assembly.GetManifestResourceStream(resourceName))
			using (Image icon = Image.FromStream(iconStream))
			{
				// A copy, since an image read from a stream needs the stream for as long as it lives.
				return new Bitmap(icon);
			}
		}

		/// <summary>
		/// Runs only on the first toolbar click; the explorer's events are wired before its window
		/// is shown.
		/// </summary>
		private void InitExplorer()
		{
			tvwSubscriptions = new RSSReader.SubscriptionExplorer();
			tvwSubscriptions.NodeDoubleClick+=new RSSReader.SubscriptionExplorer.NodeDoubleClickHandler(tvwSubscriptions_NodeDoubleClick);
			tvwSubscriptions.NodeFeedRefreshed+=new RSSReader.SubscriptionExplorer.NodeFeedRefreshedHandler(tvwSubscriptions_NodeFeedRefreshed);
			tvwSubscriptions.SearchComplete+=new RSSReader.SubscriptionExplorer.SearchCompletedHandler(tvwSubscriptions_SearchComplete);
			subscriptionsWindow = new IxdaNix.IDE.Toolwindow(new Guid(EXPLORER_TOOLWINDOW),"RSS Reader - Subscribed Feeds", tvwSubscriptions);
			subscriptionsWindow.Visible = true;
			subscriptionsWindow.SetTabPicture(GetToolwindowIcon());

			try
			{
				// DoEvents lets the new window process pending messages before it is sized; any
				// failure in sizing is swallowed, so the window still opens.
				System.Windows.Forms.Application.DoEvents();
				subscriptionsWindow.Width = 200;
				subscriptionsWindow.Height = 500;
			}
			catch(Exception) {}
			tvwSubscriptions.Refresh();			
			// Loading runs on a low-priority background thread, so it does not hold up the IDE and
			// does not keep the process alive on exit.
			System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(LoadSubscriptions));
			t.IsBackground = true;
			t.Priority = System.Threading.ThreadPriority.BelowNormal;
			t.Start();
		}

		private void LoadSubscriptions()
		{
			// Waits five seconds, then moves both steps onto the tree's thread. Invoke blocks
			// until the file is set, and BeginInvoke then queues the refresh behind it.
			System.Threading.Thread.Sleep(TimeSpan.FromSeconds(5));
			// The file is set on the tree's own thread, since setting it may rebuild the tree.
			tvwSubscriptions.Invoke(new System.Windows.Forms.MethodInvoker(delegate { tvwSubscriptions.SubscriptionFile = Path.Combine(IxdaNix.Globals.InstallPath, "RSSReader.opml"); }));
			tvwSubscriptions.BeginInvoke(new System.Windows.Forms.MethodInvoker(tvwSubscriptions.RefreshTree));
		}

		/// <summary>
		/// The feed list and its window are created once and reused; every call, including the
		/// first, shows and activates the window and then sets the caption and subscription.
		/// </summary>
		private void ShowFeedList(RSSReader.Controls.SubscriptionTreeNode node)
		{
			if(feedViewWindow == null) 
			{			
				feedView = new RSSReader.Controls.FeedListView();
				feedView.FeedItemChanged+=new RSSReader.Controls.FeedListView.FeedItemChangedHandler(FeedView_FeedItemChanged);
				feedView.FeedItemSelected+=new RSSReader.Controls.FeedListView.FeedItemSelectedHandler(FeedView_FeedItemSelected);
				feedViewWindow = new IxdaNix.IDE.Toolwindow(new Guid(FEEDLIST_TOOLWINDOW), "RSS Reader", feedView);
				feedViewWindow.Visible = true;
				feedViewWindow.Linkable = true;
				feedViewWindow.IsFloating = false;
				feedViewWindow.SetTabPicture(GetToolwindowIcon());
			}
			
			feedViewWindow.Visible = true;
			feedViewWindow.Activate();
			feedViewWindow.Caption = "RSS Reader - " + node.Subscription.Title;
			feedView.Subscription = node.Subscription;
		}

		private void tvwSubscriptions_NodeDoubleClick(object sender, RSSReader.OPML.OPMLNode node)
		{
			// Acts on the tree's selected node rather than the node argument, and only when it is
			// a SubscriptionTreeNode; any other node type is ignored.
			if(tvwSubscriptions.SelectedNode is RSSReader.Controls.SubscriptionTreeNode)
				ShowFeedList((RSSReader.Controls.SubscriptionTreeNode)tvwSubscriptions.SelectedNode);
		}

		/// <summary>
		/// Serialises the item to indented XML in memory, then transforms it with the embedded
		/// RSSItemTemplate.xslt, passing the feed, item and comment links as parameters.
		/// </summary>
		private string BuildItemPreview(RSSReader.RSS.RSSItem item)
		{
			StringBuilder outputBuilder = new StringBuilder();
			System.Xml.XmlTextWriter writer = XmlHelper.CreateXmlWriter(new StringWriter(outputBuilder));
			item.WriteToXml(writer);
			Type plugin = GetType();
			System.Reflection.Assembly pluginAssembly = plugin.Assembly;
			string baseNS = plugin.Namespace;
			string transformResourceName = baseNS + ".XSLT.RSSItemTemplate.xslt";
			System.Xml.Xsl.XsltArgumentList xslArgs = new System.Xml.Xsl.XsltArgumentList();
			xslArgs.AddParam("FeedUrl", "", item.Parent.HtmlUrl);
			xslArgs.AddParam("FeedName", "", item.Parent.Title);
			xslArgs.AddParam("ItemUrl", "", item.Link);
			xslArgs.AddParam("CommentUrl", "", item.CommentPostUrl);
			// CommentCount is always passed, either as the loaded comment count or as "0".
			// ImageUrl is passed only when the feed has an image.
			if(item.Comments != null)
				xslArgs.AddParam("CommentCount", "", item.Comments.Items.Count);
			else
				xslArgs.AddParam("CommentCount", "", "0");
			if(item.Parent.Image != null)
				xslArgs.AddParam("ImageUrl", "", item.Parent.Image.Url);
			using (StreamReader xslReader = new StreamReader(pluginAssembly.GetManifestResourceStream(transformResourceName)))
			{
				string renderedData = XmlHelper.RenderXML(new StringReader(outputBuilder.ToString()), xslReader, xslArgs);
				// Not HTML-decoded: text the feed escaped stays text in the page, so markup in it
				// is shown, never run.
				string decoded = renderedData;
				// Typographic quotes, the ellipsis and the en dash are turned into ASCII, so “Hi…”
				// becomes "Hi...".
				decoded = decoded.Replace("’", "'");
				decoded = decoded.Replace("‘", "'");
				decoded = decoded.Replace("“", "\"");
				decoded = decoded.Replace("”", "\"");
				decoded = decoded.Replace("…", "...");
				decoded = decoded.Replace("–", "-");
				return decoded;
			}
		}

		/// <summary>
		/// Every preview goes to the same file in the install folder and replaces the previous one;
		/// the lock stops two callers on this plugin from writing it at the same time.
		/// </summary>
		private string WritePreviewToFile(string htmlData)
		{
			string fileName;
			lock(this)
			{
				fileName = Path.Combine(IxdaNix.Globals.InstallPath, "RSSReaderPreview.htm");
				if(File.Exists(fileName))
					File.Delete(fileName);
				using (StreamWriter tw = File.CreateText(fileName))
				{
					tw.WriteLine(htmlData);
				}
			}
			return @"file://" + fileName;
		}

		private void FeedView_FeedItemSelected(object sender, RSSReader.RSS.RSSItem item)
		{			
			string data = BuildItemPreview(item);
			string url = WritePreviewToFile(data);			
			// Navigate returns the browser window it used, and that window is stored only when it
			// differs from the one already held.
			EnvDTE.Window browser = VSIDE.ItemOperations.Navigate(url, EnvDTE.vsNavigateOptions.vsNavigateOptionsDefault); 
			if(browser != browserWindow)
				AttachBrowserEvents(browser);

			// The tree follows the item's feed, matched by XmlUrl; nothing changes when that node
			// is already selected. Its parent is scrolled into view first, then the node itself.
			System.Windows.Forms.TreeNode node = tvwSubscriptions.FindNodeForFeed(item.Parent.XmlUrl);
			if(node != null && node != tvwSubscriptions.SelectedNode)
			{
				tvwSubscriptions.SelectedNode = (RSSReader.Controls.OPMLTreeNode)node;
				node.Parent.EnsureVisible();
				node.EnsureVisible();
			}
		}

		/// <summary>
		/// Only records the window, which FeedView_FeedItemSelected compares against on later
		/// selections.
		/// </summary>
		private void AttachBrowserEvents(EnvDTE.Window browser)
		{
			browserWindow = browser;
		}

		private void tvwSubscriptions_NodeFeedRefreshed(object sender, RSSReader.OPML.OPMLItemNode node)
		{
			// There is nothing to update until a feed list has been opened.
			if(feedView == null)
				return;					
			if(feedView.Subscription.XmlUrl.ToLower() == node.XmlUrl.ToLower())
				feedView.Subscription = node;
		}
		
		/// <summary>
		/// The results window is created on the first completed search and reused after that; item
		/// selection in it goes to the same preview handler as the feed list.
		/// </summary>
		private void tvwSubscriptions_SearchComplete(object sender, RSSReader.FeedSearchResults results)
		{
			if(searchResultsWindow == null)
			{
				searchResults = new RSSReader.Controls.SearchResultsView();
				searchResults.ItemSelected+=new RSSReader.Controls.SearchResultsView.ItemSelectedHandler(FeedView_FeedItemSelected);
				searchResultsWindow = new IxdaNix.IDE.Toolwindow(new Guid(SEARCHRESULTS_TOOLWINDOW), "RSS Reader Search Results", searchResults);
				searchResultsWindow.Visible = true;				
				searchResultsWindow.Linkable = true;
				searchResultsWindow.IsFloating = false;
				searchResultsWindow.SetTabPicture(GetToolwindowIcon());
			}
			// For example, keywords xml with 3 results give "Search Results for xml - 3 matches
			// found".
			searchResultsWindow.Caption = "Search Results for " + results.Keywords + " - " + results.Results.Count + " matches found";
			searchResults.SearchResults = results;
			searchResultsWindow.Activate();
		}

		private void FeedView_FeedItemChanged(object sender, RSSReader.RSS.RSSItem item)
		{
			// Passes the whole feed shown in the list, not the changed item, so the tree updates
			// that feed's node.
			tvwSubscriptions.UpdateFeedNode(feedView.Feed);
		}
		#endregion

		private void button_Click(object sender, EventArgs e)
		{
			// Builds the explorer and its window on the first click only; later clicks just show
			// and focus the window.
			if(subscriptionsWindow == null)
				InitExplorer();
			subscriptionsWindow.Visible = true;
			subscriptionsWindow.Activate();
		}
	}
}
