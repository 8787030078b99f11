/*
 * A Windows Forms user control shows an OPML subscription list as a tree under one "My Feeds" root
 * and lets the user add, delete, rename, move, import, refresh and search feeds. Each edit changes
 * the OPMLFile model first, saves it to subscriptionFilePath, and then mostly calls RefreshTree,
 * which rebuilds every tree node from the model. Feed downloads go through FeedManager, and
 * asynchronous results come back through FeedRetrievedCallback or OnFeedRefreshed, which save the
 * feed and update the matching node. A five-minute timer started on Load re-fetches feeds that are
 * due, and Stop halts it. Selection, double-click, refresh and local search results are reported
 * to the host through the public events.
 */
#region Using directives

using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Timers;
using System.Runtime.CompilerServices;

using RSSReader.Controls;
using RSSReader;
using RSSReader.OPML;
using RSSReader.RSS;
using RSSReaderPlugin;
using RSSReaderPlugin.Forms;
using IxdaNix;


#endregion

namespace RSSReader
{
	public class SubscriptionExplorer : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Image indexes into imlTree; SetTreeNodeImageIndex gives category nodes FOLDER_OPEN or
		/// FOLDER_CLOSED according to whether they are expanded.
		/// </summary>
		private const int FOLDER_CLOSED = 3;
		private const int FOLDER_OPEN = 4;
		private const int FOLDER_UNREAD = 5;
		private System.Windows.Forms.Panel pnlTree;
		/// <summary>
		/// Tree whose My Feeds root is built by PopulateFeedsNode; each OPMLTreeNode below it
		/// carries its OPMLNode model object in Tag, which most handlers cast back.
		/// </summary>
		private RSSReader.Controls.JSTree tvwSubscriptions;
		private System.Windows.Forms.ToolBar toolBar1;
		private System.Windows.Forms.ToolBarButton tbNewCategory;
		private System.Windows.Forms.ToolBarButton tbNewSubscription;
		private System.Windows.Forms.ImageList imlTree;
		private System.Windows.Forms.ToolBarButton tbDelete;
		private System.Windows.Forms.ContextMenu mnuTree;
		private System.Windows.Forms.MenuItem mnuAddCategory;
		private System.Windows.Forms.MenuItem mnuAddSubscription;
		private System.Windows.Forms.MenuItem mnuDelete;
		private System.Windows.Forms.MenuItem mnuSeperator1;
		private System.Windows.Forms.ToolBarButton tbRefresh;
		private System.Windows.Forms.ToolBarButton tbImport;
		private System.Windows.Forms.ToolBarButton tbProperties;
		private System.Windows.Forms.MenuItem mnuProperties;
		private System.Windows.Forms.MenuItem mnuRefresh;
		private System.Windows.Forms.MenuItem mnuMarkAsRead;
		private System.Windows.Forms.MenuItem mnuRename;
		private System.Windows.Forms.ToolBarButton tbFindFeeds;
		private System.Windows.Forms.MenuItem mnuOpenInBrowser;
		private System.Windows.Forms.ToolBarButton tbSearch;
		private System.Windows.Forms.ToolBarButton tbSearchSyndic8;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		#region Event Handlers / Delegates

        /// <summary>
        /// Raised with the selected node's Tag, so a node that has no model object passes null.
        /// </summary>
        public event RSSReader.SubscriptionExplorer.NodeDoubleClickHandler NodeDoubleClick;
		public delegate void NodeDoubleClickHandler(object sender, RSSReader.OPML.OPMLNode node);

        public event RSSReader.SubscriptionExplorer.NodeSelectHandler NodeSelect;
		public delegate void NodeSelectHandler(object sender, RSSReader.OPML.OPMLNode node);

        /// <summary>
        /// Raised by OnFeedRefreshed with this control as sender, and by MarkAsRead with the
        /// refreshed feed as sender.
        /// </summary>
        public event RSSReader.SubscriptionExplorer.NodeFeedRefreshedHandler NodeFeedRefreshed;
		public delegate void NodeFeedRefreshedHandler(object sender, RSSReader.OPML.OPMLItemNode node);

		/// <summary>
		/// Raised once a local keyword search finishes, carrying the keywords and the sorted hits.
		/// </summary>
		public event SearchCompletedHandler SearchComplete;
		public delegate void SearchCompletedHandler(object sender, FeedSearchResults results);

		#endregion

		#region auto generated

		public SubscriptionExplorer()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			
			// Load, not the constructor, wires the JSTree drag and label events and starts the
			// refresh timer, so none of that exists until the control is first loaded.
			this.Load+=new EventHandler(SubscriptionExplorer_Load);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only designer components such as imlTree are disposed here; refreshTimer is not
			// among them and is halted by Stop.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SubscriptionExplorer));
			this.pnlTree = new System.Windows.Forms.Panel();
			this.tvwSubscriptions = new RSSReader.Controls.JSTree();
			this.mnuTree = new System.Windows.Forms.ContextMenu();
			this.mnuAddCategory = new System.Windows.Forms.MenuItem();
			this.mnuAddSubscription = new System.Windows.Forms.MenuItem();
			this.mnuSeperator1 = new System.Windows.Forms.MenuItem();
			this.mnuRename = new System.Windows.Forms.MenuItem();
			this.mnuMarkAsRead = new System.Windows.Forms.MenuItem();
			this.mnuDelete = new System.Windows.Forms.MenuItem();
			this.mnuProperties = new System.Windows.Forms.MenuItem();
			this.mnuOpenInBrowser = new System.Windows.Forms.MenuItem();
			this.mnuRefresh = new System.Windows.Forms.MenuItem();
			this.imlTree = new System.Windows.Forms.ImageList(this.components);
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.tbNewCategory = new System.Windows.Forms.ToolBarButton();
			this.tbNewSubscription = new System.Windows.Forms.ToolBarButton();
			this.tbDelete = new System.Windows.Forms.ToolBarButton();
			this.tbProperties = new System.Windows.Forms.ToolBarButton();
			this.tbRefresh = new System.Windows.Forms.ToolBarButton();
			this.tbFindFeeds = new System.Windows.Forms.ToolBarButton();
			this.tbSearchSyndic8 = new System.Windows.Forms.ToolBarButton();
			this.tbSearch = new System.Windows.Forms.ToolBarButton();
			this.tbImport = new System.Windows.Forms.ToolBarButton();
			this.pnlTree.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlTree
			// 
			this.pnlTree.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlTree.Controls.Add(this.tvwSubscriptions);
			this.pnlTree.Controls.Add(this.toolBar1);
			this.pnlTree.Location = new System.Drawing.Point(0, 0);
			this.pnlTree.Name = "pnlTree";
			this.pnlTree.Size = new System.Drawing.Size(240, 504);
			this.pnlTree.TabIndex = 1;
			// 
			// tvwSubscriptions
			// 
			this.tvwSubscriptions.AllowDrop = true;
			this.tvwSubscriptions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tvwSubscriptions.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tvwSubscriptions.ContextMenu = this.mnuTree;
			this.tvwSubscriptions.Enabled = false;
			this.tvwSubscriptions.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tvwSubscriptions.HideSelection = false;
			this.tvwSubscriptions.ImageList = this.imlTree;
			this.tvwSubscriptions.Indent = 20;
			this.tvwSubscriptions.Location = new System.Drawing.Point(0, 26);
			this.tvwSubscriptions.Name = "tvwSubscriptions";
			this.tvwSubscriptions.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
																						  new System.Windows.Forms.TreeNode("Loading subscriptions...", 14, 14)});
			this.tvwSubscriptions.ShowRootLines = false;
			this.tvwSubscriptions.Size = new System.Drawing.Size(240, 478);
			this.tvwSubscriptions.TabIndex = 1;
			this.tvwSubscriptions.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvwSubscriptions_MouseDown);
			this.tvwSubscriptions.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.tvwSubscriptions_AfterExpand);
			this.tvwSubscriptions.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.tvwSubscriptions_AfterCollapse);
			this.tvwSubscriptions.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvwSubscriptions_AfterSelect);
			this.tvwSubscriptions.DoubleClick += new System.EventHandler(this.tvwSubscriptions_DoubleClick);
			this.tvwSubscriptions.MouseMove += new System.Windows.Forms.MouseEventHandler(this.tvwSubscriptions_MouseMove);
			this.tvwSubscriptions.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.tvwSubscriptions_ItemDrag);
			// 
			// mnuTree
			// 
			this.mnuTree.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.mnuAddCategory,
																					this.mnuAddSubscription,
																					this.mnuSeperator1,
																					this.mnuRename,
																					this.mnuMarkAsRead,
																					this.mnuDelete,
																					this.mnuProperties,
																					this.mnuOpenInBrowser,
																					this.mnuRefresh});
			this.mnuTree.Popup += new System.EventHandler(this.mnuTree_Popup);
			// 
			// mnuAddCategory
			// 
			this.mnuAddCategory.Index = 0;
			this.mnuAddCategory.Text = "Add new &Category";
			this.mnuAddCategory.Click += new System.EventHandler(this.mnuAddCategory_Click);
			// 
			// mnuAddSubscription
			// 
			this.mnuAddSubscription.Index = 1;
			this.mnuAddSubscription.Text = "Add new Feed &Subscription";
			this.mnuAddSubscription.Click += new System.EventHandler(this.mnuAddSubscription_Click);
			// 
			// mnuSeperator1
			// 
			this.mnuSeperator1.Index = 2;
			this.mnuSeperator1.Text = "-";
			// 
			// mnuRename
			// 
			this.mnuRename.Index = 3;
			this.mnuRename.Text = "Re&name";
			this.mnuRename.Click += new System.EventHandler(this.mnuRename_Click);
			// 
			// mnuMarkAsRead
			// 
			this.mnuMarkAsRead.Index = 4;
			this.mnuMarkAsRead.Text = "&Mark all as Read";
			this.mnuMarkAsRead.Click += new System.EventHandler(this.mnuMarkAsRead_Click);
			// 
			// mnuDelete
			// 
			this.mnuDelete.Index = 5;
			this.mnuDelete.Text = "&Delete";
			this.mnuDelete.Click += new System.EventHandler(this.mnuDelete_Click);
			// 
			// mnuProperties
			// 
			this.mnuProperties.Index = 6;
			this.mnuProperties.Text = "&Properties";
			this.mnuProperties.Click += new System.EventHandler(this.mnuProperties_Click);
			// 
			// mnuOpenInBrowser
			// 
			this.mnuOpenInBrowser.Index = 7;
			this.mnuOpenInBrowser.Text = "Open in default &Browser";
			this.mnuOpenInBrowser.Click += new System.EventHandler(this.mnuOpenInBrowser_Click);
			// 
			// mnuRefresh
			// 
			this.mnuRefresh.Index = 8;
			this.mnuRefresh.Text = "&Refresh";
			this.mnuRefresh.Click += new System.EventHandler(this.mnuRefresh_Click);
			// 
			// imlTree
			// 
			this.imlTree.ImageSize = new System.Drawing.Size(16, 16);
			this.imlTree.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlTree.ImageStream")));
			this.imlTree.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// toolBar1
			// 
			this.toolBar1.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.toolBar1.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolBar1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.tbNewCategory,
																						this.tbNewSubscription,
																						this.tbDelete,
																						this.tbProperties,
																						this.tbRefresh,
																						this.tbFindFeeds,
																						this.tbSearchSyndic8,
																						this.tbSearch,
																						this.tbImport});
			this.toolBar1.ButtonSize = new System.Drawing.Size(16, 16);
			this.toolBar1.Dock = System.Windows.Forms.DockStyle.None;
			this.toolBar1.DropDownArrows = true;
			this.toolBar1.ImageList = this.imlTree;
			this.toolBar1.Location = new System.Drawing.Point(0, 0);
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.ShowToolTips = true;
			this.toolBar1.Size = new System.Drawing.Size(240, 29);
			this.toolBar1.TabIndex = 3;
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			// 
			// tbNewCategory
			// 
			this.tbNewCategory.ImageIndex = 10;
			this.tbNewCategory.ToolTipText = "Add new category";
			// 
			// tbNewSubscription
			// 
			this.tbNewSubscription.ImageIndex = 2;
			this.tbNewSubscription.ToolTipText = "Add a new subscription";
			// 
			// tbDelete
			// 
			this.tbDelete.ImageIndex = 8;
			this.tbDelete.ToolTipText = "Delete";
			// 
			// tbProperties
			// 
			this.tbProperties.ImageIndex = 18;
			this.tbProperties.ToolTipText = "Feed Properties";
			// 
			// tbRefresh
			// 
			this.tbRefresh.ImageIndex = 14;
			this.tbRefresh.ToolTipText = "Refresh the selected node and all nodes below it";
			// 
			// tbFindFeeds
			// 
			this.tbFindFeeds.ImageIndex = 19;
			this.tbFindFeeds.ToolTipText = "Find all RSS feeds on a web page";
			// 
			// tbSearchSyndic8
			// 
			this.tbSearchSyndic8.ImageIndex = 24;
			this.tbSearchSyndic8.ToolTipText = "Find feeds by keyword";
			// 
			// tbSearch
			// 
			this.tbSearch.ImageIndex = 23;
			this.tbSearch.ToolTipText = "Search all feeds for key words";
			// 
			// tbImport
			// 
			this.tbImport.ImageIndex = 17;
			this.tbImport.ToolTipText = "Import Subscriptions from an OPML file";
			// 
			// SubscriptionExplorer
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.pnlTree);
			this.Name = "SubscriptionExplorer";
			this.Size = new System.Drawing.Size(240, 504);
			this.pnlTree.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#endregion

		#region Local Vars

		/// <summary>
		/// Static, so every instance shares these fonts; each Load replaces them with fonts derived
		/// from that instance's tree font.
		/// </summary>
		public static Font NodeDefaultFont = Control.DefaultFont;
		public static Font NodeBoldFont = new Font(NodeDefaultFont.FontFamily, NodeDefaultFont.SizeInPoints, FontStyle.Bold);
        /// <summary>
        /// Created in Load; set to null by Stop, or by the Elapsed handler once the control is
        /// disposed or hidden.
        /// </summary>
        private System.Timers.Timer refreshTimer;

		/// <summary>
		/// Progress counters for the status bar while AddSubscriptionNode walks the model;
		/// PopulateFeedsNode resets both before each build.
		/// </summary>
		private int totalSubscriptionCount = 0;
		private int currentSubscriptionIndex = 0;
		private string subscriptionFilePath;
		/// <summary>
		/// The in-memory OPML model that every edit changes before it is saved back to
		/// subscriptionFilePath.
		/// </summary>
		private OPMLFile subscriptions;

		#endregion

		#region Properties

		/// <summary>
		/// Setting the path loads the OPML file at once, but the tree is rebuilt here only when it
		/// has no nodes; while the designer's "Loading subscriptions..." node is present the caller
		/// must call RefreshTree.
		/// </summary>
		public string SubscriptionFile{
			get{return this.subscriptionFilePath;}
			set{
				this.subscriptionFilePath = value;
				subscriptions = new OPMLFile(subscriptionFilePath);
				if(this.tvwSubscriptions.Nodes.Count==0)
					this.RefreshTree();
			}
		}

        /// <summary>
        /// Stop all background operations
        /// </summary>
        /// <remarks>this must be called before the Subscription explorer is disposed</remarks>
        public void Stop()
        {
            // Locking this serialises Stop with other code that locks the same instance; after the
            // timer is nulled, DoEvents pumps pending window messages before returning.
            lock(this)
            {
                if (this.refreshTimer != null)
                {
                    refreshTimer.Stop();
                    refreshTimer.Enabled = false;
                    refreshTimer = null;
                    Application.DoEvents();
                }
            }
        }

		#endregion

		#region Subscription Population

		/// <summary>
		/// Builds the single My Feeds root and adds each top-level model node beneath it, recursing
		/// through categories; a top-level entry titled "RSSReader: FollowUp" is left out of the
		/// tree.
		/// </summary>
		private void PopulateFeedsNode()
		{
			TreeNode myFeedsNode = new RSSReader.Controls.MyFeedsNode();
			myFeedsNode.Text = "My Feeds";
			myFeedsNode.ImageIndex = 12;
			myFeedsNode.SelectedImageIndex = 12;
			this.tvwSubscriptions.Nodes.Add(myFeedsNode);
			
			// The total drives the status-bar progress shown by AddSubscriptionNode as nodes are
			// added.
			totalSubscriptionCount = subscriptions.GetAllSubscriptions().Count;
			currentSubscriptionIndex = 0;			

			foreach(OPMLNode node in subscriptions.Nodes){
                if (!(node.Title == "RSSReader: FollowUp"))
			        AddSubscriptionNode(myFeedsNode, node);
			}
		}

		/// <summary>
		/// Rebuilds the whole tree from the model inside BeginUpdate/EndUpdate, capturing the
		/// tree's state before clearing and restoring it afterwards so nodes keep their previous
		/// state where PersistedTreeState can match them.
		/// </summary>
		public void RefreshTree()
		{
            try
            {
				this.Cursor = Cursors.WaitCursor;
				this.tvwSubscriptions.Enabled = true;
                this.tvwSubscriptions.BeginUpdate();
				
				RSSReader.Controls.PersistedTreeState state = new RSSReader.Controls.PersistedTreeState(this.tvwSubscriptions);
				this.tvwSubscriptions.Nodes.Clear();

				// Returning here still runs the finally block, so the tree is left enabled but
				// empty and the cursor and status are reset.
				if(subscriptions == null) return;

				PopulateFeedsNode();
				foreach(TreeNode node in this.tvwSubscriptions.Nodes)
					node.Expand();

				state.Restore();
            }
            finally
            {
                this.tvwSubscriptions.EndUpdate();
                this.Cursor = Cursors.Default;
				this.ShowStatus("Done");
            }
		}


		/// <summary>
		/// Returns null when the selection is not an OPMLTreeNode, which includes the My Feeds root
		/// and an empty selection.
		/// </summary>
		public OPMLTreeNode SelectedNode
		{
			get
			{
				TreeNode n = this.tvwSubscriptions.SelectedNode;
				if(n is OPMLTreeNode)
					return (OPMLTreeNode)n;
				else
					return null;
			}
			set{this.tvwSubscriptions.SelectedNode = value;}
		}

		/// <summary>
		/// Categories switch between the open and closed folder icons; subscriptions show icon 22
		/// when they have follow-up items and icon 2 otherwise; any other node, or null, is left
		/// unchanged.
		/// </summary>
		private void SetTreeNodeImageIndex(TreeNode node)
		{
			if(node is RSSReader.Controls.CategoryTreeNode)
				if(node.IsExpanded){
					node.ImageIndex = FOLDER_OPEN;
					node.SelectedImageIndex = FOLDER_OPEN;
				}else{
					node.ImageIndex = FOLDER_CLOSED;
					node.SelectedImageIndex = FOLDER_CLOSED;
				}
			else
				if(node is RSSReader.Controls.SubscriptionTreeNode)
				if(((RSSReader.Controls.SubscriptionTreeNode)node).HasFollowUpItems)
				{
					node.ImageIndex = 22;
					node.SelectedImageIndex = 22;
				}
				else
				{
					node.ImageIndex = 2;
					node.SelectedImageIndex = 2;
				}

		}

		/// <summary>
		/// Depth-first: the new node is attached to Parent, or at tree root when Parent is null,
		/// then a category's children are added recursively before its icon is set; the progress
		/// counter grows for every node, categories included.
		/// </summary>
		private TreeNode AddSubscriptionNode(TreeNode Parent, OPMLNode Subscription)
		{
			currentSubscriptionIndex ++;
			this.ShowStatus("Loading subscription tree: " + Subscription.Title,
				this.currentSubscriptionIndex, this.totalSubscriptionCount);
			TreeNode newNode = OPMLTreeNode.Create(Subscription);
			if(Parent!=null)
				Parent.Nodes.Add(newNode);
			else
				this.tvwSubscriptions.Nodes.Add(newNode);

			if(newNode is RSSReader.Controls.CategoryTreeNode){
				foreach(OPMLNode sub in ((OPMLCategoryNode)Subscription).Nodes){
					AddSubscriptionNode(newNode, sub);
				}
			}
			SetTreeNodeImageIndex(newNode);
			return newNode;
		}

		/// <summary>
		/// Linear scan over every tree node, comparing XmlUrl with url case-insensitively through
		/// ToLower; returns the first subscription node that matches, or null when none does.
		/// </summary>
		public TreeNode FindNodeForFeed(string url)
		{
			ArrayList nodes = TreeViewHelper.GetAllNodes(this.tvwSubscriptions);
			foreach(TreeNode node in nodes)
				if(node is RSSReader.Controls.SubscriptionTreeNode)
				{
					OPMLItemNode sub = ((RSSReader.Controls.SubscriptionTreeNode)node).Subscription;
					if(sub.XmlUrl.ToLower()==url.ToLower())
						return node;
				}

			return null;
		}

		#endregion		
		
		#region Node Handlers

		/// <summary>
		/// Updates toolbar enablement for the new selection; mnuTree_Popup later copies these
		/// states into the context menu, so the order MouseDown, AfterSelect, Popup matters.
		/// </summary>
		private void tvwSubscriptions_AfterSelect(object sender, TreeViewEventArgs e)
		{
			if(e.Node==null)
				return;
			try
			{
				this.Cursor = Cursors.WaitCursor;
				this.tbDelete.Enabled = e.Node is OPMLTreeNode;
				// New categories and subscriptions may only go into a node that has no model
				// object or into a category.
				this.tbNewCategory.Enabled = (e.Node.Tag==null) || (e.Node is CategoryTreeNode);
				this.tbNewSubscription.Enabled = tbNewCategory.Enabled;
				this.tbProperties.Enabled = e.Node is SubscriptionTreeNode;
				if(NodeSelect!=null)
					NodeSelect(this,(OPMLNode) this.tvwSubscriptions.SelectedNode.Tag);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// The return inside try still runs finally, so the cursor is always reset.
		/// </summary>
		private void tvwSubscriptions_DoubleClick(object sender, System.EventArgs e)
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;
				if(this.tvwSubscriptions.SelectedNode==null)
					return;
				if(NodeDoubleClick!=null)
					NodeDoubleClick(this,(OPMLNode) this.tvwSubscriptions.SelectedNode.Tag);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}
		#endregion

		#region Toolbar / Menu Handlers

		/// <summary>
		/// Dispatches each toolbar button to the same operation its context-menu item uses; a click
		/// on an unknown button does nothing.
		/// </summary>
		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if(e.Button==this.tbNewCategory)
				this.AddNewCategory();
			else
				if(e.Button==this.tbNewSubscription)
				AddNewSubscription();
			else
				if(e.Button==this.tbDelete)
				this.DeleteNode();
			else
				if(e.Button==this.tbRefresh)
					RefreshCurrentNode();
			else
				if(e.Button==this.tbImport)
					ImportSubscriptions();
			else
				if(e.Button==this.tbProperties)
					this.EditProperties();
			else
				if(e.Button==this.tbFindFeeds)
					this.SearchWebForFeeds();
			else
				if(e.Button==this.tbSearch)
					this.SearchLocalFeeds();
			else
				if(e.Button==this.tbSearchSyndic8)
					this.SearchSyndic8();

		}

		/// <summary>
		/// A null result from the search dialog means nothing to add; each returned feed is cached,
		/// then appended at the top level of the model, and the file is saved once after the loop.
		/// </summary>
		private void SearchSyndic8()
		{
			ArrayList results = Syndic8Search.Search();
			if(results==null)
				return;

			foreach(RSSFeed feed in results)
			{
				OPMLItemNode node = new OPMLItemNode();
				node.XmlUrl = feed.XmlUrl;
				node.HtmlUrl = feed.HtmlUrl;
				node.Title = feed.Title;
				node.Description = feed.Description;
				FeedManager.SaveFeed(feed);
				this.subscriptions.Nodes.Add(node);
			}
			subscriptions.SaveToFile(this.subscriptionFilePath);
			this.RefreshTree();
			
		}


		/// <summary>
		/// Clears and shows the output window, searches every cached subscription, sorts the hits
		/// and hands them to SearchComplete listeners; cancelling the terms dialog returns before
		/// any of that.
		/// </summary>
		private void SearchLocalFeeds()
		{
			SearchTerms terms = RSSReaderPlugin.Forms.SearchLocalFeeds.GetSearchTerms();
			if(terms==null) return;
			Globals.OutputWindow.Clear();
			Globals.OutputWindow.Activate();
			ArrayList results = new ArrayList();
			ArrayList nodes = this.subscriptions.GetAllSubscriptions();
			SearchLocalFeeds(results, terms, nodes);
			results.Sort();
			if(this.SearchComplete!=null)
				this.SearchComplete(this, new FeedSearchResults(terms.Keywords, results));
		}

		/// <summary>
		/// Every entry in Nodes is cast to OPMLItemNode, so the caller passes GetAllSubscriptions;
		/// feeds missing from the cache are skipped, and DoEvents after each feed keeps the UI
		/// responsive while the status bar shows progress.
		/// </summary>
		private void SearchLocalFeeds(ArrayList Results, SearchTerms Terms, ArrayList Nodes)
		{
			int maxProgress = Nodes.Count;
			int currentProgress = 0;
			this.Cursor = Cursors.WaitCursor;
			try
			{
				foreach(OPMLNode node in Nodes)
				{
					currentProgress++;
					RSSReaderPlugin.Plugin.VSIDE.StatusBar.Progress(true,"Searching for " + Terms.Keywords,currentProgress,maxProgress);
					Application.DoEvents();
					RSSFeed feed = FeedManager.GetCachedFeed(((OPMLItemNode)node).XmlUrl);
					if(feed==null) continue;
					foreach(RSSItem item in feed.Items)
					{
						int titleRank = Terms.GetRank(item.Title);
						int subjectRank = Terms.GetRank(item.Subject);
						int descriptionRank = Terms.GetRank(item.Description);
						// An item's rank is the sum over three fields: for example title 2,
						// subject 0, description 1 gives 3 and the item is kept, while 0 in all
						// three drops it.
						int rank = titleRank + subjectRank + descriptionRank;

						if(rank>0)
							Results.Add(new FeedSearchResult(rank, item));
					}
				}
			}
			catch(Exception e)
			{
				Debug.WriteLine(e.ToString());
			}
			finally
			{
				this.Cursor = Cursors.Default;
				RSSReaderPlugin.Plugin.VSIDE.StatusBar.Progress(false,"Done",0,0);
			}
		}

		/// <summary>
		/// Same flow as SearchSyndic8, with a status line for each added feed and the cursor reset
		/// even if a step throws.
		/// </summary>
		private void SearchWebForFeeds()
		{
			ArrayList results = SearchForFeeds.Search();
			if(results==null)
				return;

			try
			{
				this.Cursor = Cursors.WaitCursor;
				foreach(RSSFeed feed in results)
				{
					this.ShowStatus("Adding subscription to feed: " + feed.Title);
					OPMLItemNode node = new OPMLItemNode();
					node.XmlUrl = feed.XmlUrl;
					node.HtmlUrl = feed.HtmlUrl;
					node.Title = feed.Title;
					node.Description = feed.Description;
					FeedManager.SaveFeed(feed);
					this.subscriptions.Nodes.Add(node);
				}
				subscriptions.SaveToFile(this.subscriptionFilePath);
				this.RefreshTree();
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Acts on the right-clicked ContextNode rather than the selection; only an OK result from
		/// the dialog saves the file and rebuilds the tree.
		/// </summary>
		private void EditProperties()
		{
			if(!(this.tvwSubscriptions.ContextNode is SubscriptionTreeNode)) return;
            if (DialogResult.OK != FeedProperties.EditFeed(((RSSReader.Controls.SubscriptionTreeNode)this.tvwSubscriptions.ContextNode).Subscription)) return;
			this.subscriptions.SaveToFile(this.subscriptionFilePath);
			this.RefreshTree();
		}

		/// <summary>
		/// Adds every imported top-level entry to the model. Every imported feed, those inside
		/// imported categories included, starts an asynchronous download, and its tag makes the
		/// callback save the result.
		/// </summary>
		private void ImportSubscriptions()
		{
			OPMLFile opml = ImportOPML.ImportOPMLFile(subscriptions,""); 
			if(opml==null) return;
			foreach(OPMLItemNode feed in opml.GetAllSubscriptions())
				FeedManager.RetrieveFeedAsync(feed.XmlUrl, feed, new RSSReader.RSS.FeedManager.RetrieveFeedAsyncCallback(FeedRetrievedCallback));
			foreach(OPMLNode node in opml.Nodes)
				subscriptions.Nodes.Add(node);
			subscriptions.SaveToFile(this.subscriptionFilePath);
			this.RefreshTree();
		}

		
		/// <summary>
		/// Refreshes the selected node, or everything under it when it is a category or the My
		/// Feeds root.
		/// </summary>
		private void RefreshCurrentNode()
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;
				TreeNode node = this.tvwSubscriptions.SelectedNode;
				if(node==null)
					return;
				RefreshNodeFeed(node);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
			
		}

		/// <summary>
		/// A subscription node starts an asynchronous download that OnFeedRefreshed completes,
		/// while the comment feeds are refreshed at once from the currently cached copy; other
		/// nodes recurse into their children.
		/// </summary>
		private void RefreshNodeFeed(TreeNode node)
		{
			if(node is SubscriptionTreeNode)
			{
				string xmlUrl = ((SubscriptionTreeNode)node).Subscription.XmlUrl;
				this.ShowStatus("Refreshing RSS feed: " + node.Text);
				FeedManager.RetrieveFeedAsync(xmlUrl, node, new RSSReader.RSS.FeedManager.RetrieveFeedAsyncCallback(OnFeedRefreshed));
				RSSFeed feed = FeedManager.GetCachedFeed(xmlUrl);
				if(feed != null)
					RefreshFeedComments(feed);
			}
			else
			{
				foreach(TreeNode sub in node.Nodes)
					RefreshNodeFeed(sub);
			}

		}

		/// <summary>
		/// An empty name cancels. With no selection or a non-category selection, the category goes
		/// under My Feeds and into the model's top level; otherwise into the selected category.
		/// </summary>
		private void AddNewCategory()
		{
			string catName = NewCategory.GetCategoryName(this);
			if(catName=="") return;
			OPMLCategoryNode category = new OPMLCategoryNode();
			category.Title = catName;
			category.Description = "";
			TreeNode newNode = null;
			bool isRoot = (this.tvwSubscriptions.SelectedNode==null) || !(this.tvwSubscriptions.SelectedNode is CategoryTreeNode);
			TreeNode parentNode;
			if(isRoot)
				parentNode = this.tvwSubscriptions.Nodes[0];
			else
				parentNode= this.tvwSubscriptions.SelectedNode;
			// Rejects a name that exactly matches, case included, a category that is a direct
			// child of the chosen parent; deeper levels are not checked.
			foreach(TreeNode node in parentNode.Nodes)
				if(node is CategoryTreeNode)
					if(((OPMLCategoryNode)node.Tag).Title == catName)
					{
						MessageBox.Show("You already have a Category at the current tree level with the same name",
							"RSS Reader");
						return;
					}
			
			if(isRoot)
			{
				this.subscriptions.Nodes.Add(category);
				this.subscriptions.Nodes.Sort();
				newNode = AddSubscriptionNode(this.tvwSubscriptions.Nodes[0], category);
			}
			else
			{
				OPMLCategoryNode parent;
				parent = (OPMLCategoryNode)this.tvwSubscriptions.SelectedNode.Tag;
				parent.Nodes.Add(category);
				parent.Nodes.Sort();
				newNode = AddSubscriptionNode(this.tvwSubscriptions.SelectedNode, category);
			}
			// The rebuild replaces every tree node from the model; the file is saved afterwards.
			this.RefreshTree();
			this.subscriptions.SaveToFile(this.subscriptionFilePath);
		}

		/// <summary>
		/// An empty URL cancels; a URL already in the tree, compared case-insensitively, only
		/// selects and reveals the existing node. Placement follows the same rule as
		/// AddNewCategory.
		/// </summary>
		private void AddNewSubscription()
		{
			string url = NewSubscription.GetFeedUrl(this);
			if(url=="") return;
			TreeNode node = FindNodeForFeed(url);
			if(node!=null)
			{
				MessageBox.Show("You are already subscribed to this feed.", "RSSReader");
				this.tvwSubscriptions.SelectedNode = node;
                node.EnsureVisible();
                return;
			}
			bool isRoot = (this.tvwSubscriptions.SelectedNode==null) || !(this.tvwSubscriptions.SelectedNode is CategoryTreeNode);
			OPMLNodeCollection nodeCol;
			if(isRoot)
				nodeCol = this.subscriptions.Nodes;
			else
				nodeCol = ((OPMLCategoryNode)this.tvwSubscriptions.SelectedNode.Tag).Nodes;

			this.ShowStatus("Retrieving RSS Feed: " + url);
			// Synchronous download; on failure nothing is added or saved. The stored XmlUrl is the
			// URL the user typed.
			RSSFeed feed = FeedManager.RetrieveFeed(url);
			if(feed==null) return;
			FeedManager.SaveFeed(feed);
			OPMLItemNode item = new OPMLItemNode();
			item.Title = feed.Title;
			item.Description = feed.Description;
			item.XmlUrl = url;
			item.HtmlUrl = feed.HtmlUrl;
			nodeCol.Add(item);
			nodeCol.Sort();
			this.RefreshTree();
			this.subscriptions.SaveToFile(this.subscriptionFilePath);
		}

		/// <summary>
		/// Nodes whose Tag is null, such as the My Feeds root, cannot be deleted. After
		/// confirmation the model node is deleted and saved, and the tree node is removed directly
		/// without a rebuild.
		/// </summary>
		private void DeleteNode()
		{
			TreeNode node = this.tvwSubscriptions.SelectedNode;
			if(node==null || node.Tag==null) return;
			OPMLNode subNode = (OPMLNode)node.Tag;
			if(DialogResult.Yes != MessageBox.Show("Are you sure you wish to delete \"" + subNode.Title + "\"?",
					"RSS Reader", MessageBoxButtons.YesNo)) return;
            subNode.Delete(true);
				
			this.subscriptions.SaveToFile(this.subscriptionFilePath);
			node.Remove();
		}
		
		/// <summary>
		/// Switches a category between the open and closed folder icons when it collapses.
		/// </summary>
		private void tvwSubscriptions_AfterCollapse(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if(e.Node is CategoryTreeNode)
				this.SetTreeNodeImageIndex(e.Node);
		}

		/// <summary>
		/// Switches a category between the open and closed folder icons when it expands.
		/// </summary>
		private void tvwSubscriptions_AfterExpand(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if(e.Node is CategoryTreeNode)
				this.SetTreeNodeImageIndex(e.Node);
		}

		private void mnuAddCategory_Click(object sender, System.EventArgs e)
		{
			this.AddNewCategory();
		}

		private void mnuAddSubscription_Click(object sender, System.EventArgs e)
		{
			this.AddNewSubscription();
		}

		private void mnuDelete_Click(object sender, System.EventArgs e)
		{
			this.DeleteNode();
		}

		/// <summary>
		/// Hides every item when the click hit no node; otherwise mirrors the toolbar states that
		/// AfterSelect set for the node MouseDown just selected.
		/// </summary>
		private void mnuTree_Popup(object sender, System.EventArgs e)
		{
			if(this.tvwSubscriptions.ContextNode==null)
				foreach(MenuItem mnu in this.mnuTree.MenuItems)
					mnu.Visible = false;
			else
			{
				this.mnuAddCategory.Visible = this.tbNewCategory.Enabled;
				this.mnuAddSubscription.Visible = this.tbNewSubscription.Enabled;
				this.mnuDelete.Visible = this.tbDelete.Enabled;
				this.mnuMarkAsRead.Visible = this.tbRefresh.Enabled;
				this.mnuRefresh.Visible = this.tbRefresh.Enabled;
				this.mnuProperties.Visible = this.tvwSubscriptions.ContextNode is SubscriptionTreeNode;
				this.mnuOpenInBrowser.Visible = this.tvwSubscriptions.ContextNode is SubscriptionTreeNode;
				this.mnuRename.Visible = this.tvwSubscriptions.ContextNode is OPMLTreeNode;
				// The separator shows only when Delete is visible together with at least one of
				// the add items.
				this.mnuSeperator1.Visible = (this.mnuAddCategory.Visible && this.mnuDelete.Visible) ||
					(this.mnuAddSubscription.Visible && this.mnuDelete.Visible);
			}
		}

		/// <summary>
		/// Only nodes backed by an OPML model object start a move drag.
		/// </summary>
		private void tvwSubscriptions_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			if(e.Item is OPMLTreeNode)
				this.tvwSubscriptions.DoDragDrop(e.Item,DragDropEffects.Move);
		}

		private void tvwSubscriptions_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
		}

		/// <summary>
		/// Selects the node under the mouse, as reported by JSTree's ContextNode, or clears the
		/// selection when the press lands on empty space.
		/// </summary>
		private void tvwSubscriptions_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(this.tvwSubscriptions.ContextNode!=null)
				this.tvwSubscriptions.SelectedNode = this.tvwSubscriptions.ContextNode;
			else
				this.tvwSubscriptions.SelectedNode = null;
		}

		/// <summary>
		/// The tree's font becomes bold while NodeDefaultFont keeps the regular one; the timer
		/// interval is 5 minutes, 300000 ms.
		/// </summary>
		private void SubscriptionExplorer_Load(object sender, System.EventArgs e)
		{
			NodeDefaultFont = this.tvwSubscriptions.Font;
			NodeBoldFont = new Font(NodeDefaultFont.FontFamily, NodeDefaultFont.SizeInPoints, FontStyle.Bold);
			this.tvwSubscriptions.Font = NodeBoldFont;
			this.tvwSubscriptions.NodeStartDrag +=new RSSReader.Controls.JSTree.NodeStartDragEventHandler(tvwSubscriptions_NodeStartDrag);
			this.tvwSubscriptions.NodeDragOver +=new RSSReader.Controls.JSTree.NodeDragOverEventHandler(tvwSubscriptions_NodeDragOver);
			this.tvwSubscriptions.NodeDragDrop +=new RSSReader.Controls.JSTree.NodeDragDropEventHandler(tvwSubscriptions_NodeDragDrop);
			this.tvwSubscriptions.AfterLabelEdit +=new NodeLabelEditEventHandler(tvwSubscriptions_AfterLabelEdit);

			refreshTimer = new System.Timers.Timer(TimeSpan.FromMinutes(5).TotalMilliseconds);
			refreshTimer.SynchronizingObject = this;
			refreshTimer.Elapsed +=new ElapsedEventHandler(refreshTimer_Elapsed);
			refreshTimer.Enabled = true;
			refreshTimer.Start();
		}

		/// <summary>
		/// When the feed has no node in the tree, node is null and both steps do nothing.
		/// </summary>
		public void UpdateFeedNode(RSSFeed feed)
		{
			TreeNode node = this.FindNodeForFeed(feed.XmlUrl);
			if(node is RSSReader.Controls.SubscriptionTreeNode)
				((RSSReader.Controls.SubscriptionTreeNode)node).RefreshNode(feed);
			this.SetTreeNodeImageIndex(node);
		}

		/// <summary>
		/// Callback for imported feeds: a failed download (null) is ignored; the feed is saved only
		/// when the tag is an OPMLItemNode, but the tree node is updated in either case.
		/// </summary>
		private void FeedRetrievedCallback(RSSFeed feed, object tag)
		{
			if(feed==null) return;
			ShowStatus("RSS feed retrieved: " + feed.Title);
			if(tag is OPMLItemNode)
				FeedManager.SaveFeed(feed);
			this.UpdateFeedNode(feed);
		}

		/// <summary>
		/// Runs on the UI thread: the timer raises it through this control (SynchronizingObject),
		/// so the downloads it starts call back on the UI thread too. It skips work while the
		/// debugger is not in design mode, and stops the timer for good once the control is
		/// disposed or hidden.
		/// </summary>
		private void refreshTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			try
			{
				if(IxdaNix.IDE.Debugger.GetInstance().CurrentMode != IxdaNix.IDE.DebuggerMode.Design) return;
				if(this.IsDisposed || !this.Visible)
				{
					refreshTimer.Stop();
					refreshTimer = null;
					return;
				}
				int numFeeds = 0;
				// Nodes are gathered once per tick, so nodes added later are not seen until the
				// next tick.
				ArrayList nodes = TreeViewHelper.GetAllNodes(this.tvwSubscriptions);
				foreach(TreeNode node in nodes)
				{
					// Sleeps briefly between nodes and re-checks disposal and visibility.
					System.Threading.Thread.Sleep(5);
					if(this.IsDisposed || !this.Visible)
						return;

					// Only subscription nodes that are due count toward the per-tick limit, so at
					// most nine feeds are fetched on each five minute tick and the later ones in
					// tree order are fetched on the next ticks.
					if(!(node is SubscriptionTreeNode)) continue;
					OPMLItemNode feedNode = (OPMLItemNode)node.Tag;
					RSSFeed feed = FeedManager.GetCachedFeed(feedNode.XmlUrl);
					// Feeds that were never cached are not fetched by the timer.
					if(feed==null) continue;
					
					// A feed is due once LastRefresh plus RefreshRate has passed; for example,
					// refreshed at 10:00 with a 30 minute rate, it becomes due after 10:30.
					if(feed.LastRefresh.Add(feed.RefreshRate) < DateTime.Now)
					{
						numFeeds++;
						if(numFeeds >= 10) break;
						ShowStatus("Checking RSS Feed for updates: " + feed.Title);
						// A null tag is passed; OnFeedRefreshed locates the node by URL instead.
						FeedManager.RetrieveFeedAsync(feed.XmlUrl, null, new RSSReader.RSS.FeedManager.RetrieveFeedAsyncCallback(OnFeedRefreshed));
					}
				}
			}
			catch(Exception ex)
			{
				Debug.WriteLine(ex.ToString());
			}
		}

		private void ShowStatus(string Text)
		{
			RSSReaderPlugin.Plugin.VSIDE.StatusBar.Text = Text;
		}
		/// <summary>
		/// The progress bar is shown only while CurrentProgress is below MaxProgress: 3 of 5 shows
		/// it, 5 of 5 hides it.
		/// </summary>
		private void ShowStatus(string Text, int CurrentProgress, int MaxProgress)
		{
			RSSReaderPlugin.Plugin.VSIDE.StatusBar.Progress((CurrentProgress<MaxProgress),Text,CurrentProgress,MaxProgress);
		}
		/// <summary>
		/// Downloads each item's comment feed synchronously; items with an empty CommentFeedUrl and
		/// failed downloads are skipped. New comments are merged into existing ones, and the saved
		/// feed takes the parent's MaxItemAge.
		/// </summary>
		private void RefreshFeedComments(RSSFeed feed)
		{
			int maxProgress = feed.GetItemCount();
			int currentProgress = 0;
			
			foreach(RSSItem item in feed.Items)
			{
				ShowStatus("Refreshing comments for " + feed.Title + " > " + item.Title, ++currentProgress, maxProgress);
				string url = item.CommentFeedUrl;
				if(url=="") continue;
				RSSFeed comments = FeedManager.RetrieveFeed(url);
				if(comments==null) continue;
				if(item.Comments!=null)
				{
					item.Comments.Merge(comments);
					comments = item.Comments;
				}
				comments.MaxItemAge = feed.MaxItemAge;
				FeedManager.SaveFeed(comments);
			}
			RSSReaderPlugin.Plugin.VSIDE.StatusBar.Progress(false,"Done",0,0);
		}
		/// <summary>
		/// Merges the freshly downloaded feed into the cached copy, keeping local state such as
		/// read flags, then saves it and updates the tree node; a feed not cached yet is saved as
		/// it came, and a failed download changes nothing. Listeners receive the subscription
		/// of the matching tree node, if one is still present.
		/// </summary>
		private void OnFeedRefreshed(RSSFeed feed, object tag)
		{
			if(feed==null) return;
			ShowStatus("Refreshed RSS Feed: " + feed.Title);
            RSSFeed cachedFeed = FeedManager.GetCachedFeed(feed.XmlUrl);
            if(cachedFeed==null)
                cachedFeed = feed;
            else
                cachedFeed.Merge(feed);
            FeedManager.SaveFeed(cachedFeed);
            UpdateFeedNode(cachedFeed);
			// The node is looked up again only when someone is listening.
			if(this.NodeFeedRefreshed!=null)
			{
				TreeNode node = this.FindNodeForFeed(feed.XmlUrl);
				if(node is RSSReader.Controls.SubscriptionTreeNode)
					this.NodeFeedRefreshed(this, ((RSSReader.Controls.SubscriptionTreeNode)node).Subscription);
			}
		}

		private void mnuProperties_Click(object sender, System.EventArgs e)
		{
			this.EditProperties();
		}

		private void mnuRefresh_Click(object sender, System.EventArgs e)
		{
			this.RefreshCurrentNode();
		}

		private void mnuMarkAsRead_Click(object sender, System.EventArgs e)
		{
			this.MarkAsRead(this.tvwSubscriptions.ContextNode);
		}

		/// <summary>
		/// Recursive: each subscription node with unread items has every cached item marked read,
		/// saved and redrawn; children are walked in all cases, so a category or the root marks its
		/// whole branch.
		/// </summary>
		private void MarkAsRead(TreeNode node)
		{
			if(node is RSSReader.Controls.SubscriptionTreeNode && ((RSSReader.Controls.SubscriptionTreeNode)node).UnreadMessageCount > 0)
			{
				RSSFeed feed = FeedManager.GetCachedFeed(((RSSReader.Controls.SubscriptionTreeNode)node).Subscription.XmlUrl);
				foreach(RSSItem item in feed.Items)
					item.MarkedAsRead = true;
				FeedManager.SaveFeed(feed);
				((RSSReader.Controls.SubscriptionTreeNode)node).RefreshNode(feed);
				if(this.NodeFeedRefreshed!=null)
					this.NodeFeedRefreshed(feed, ((RSSReader.Controls.SubscriptionTreeNode)node).Subscription);
			}

			foreach(TreeNode n in node.Nodes)
				this.MarkAsRead(n);
		}

		/// <summary>
		/// Walks up to the top-level node of the branch; a null node comes back as null.
		/// </summary>
		private TreeNode GetBranchParent(TreeNode node)
		{
			while(node!=null && node.Parent!=null)
				node = node.Parent;
			return node;
		}

		/// <summary>
		/// Cancels the drag unless the node has an OPML model object and lies under the My Feeds
		/// branch.
		/// </summary>
		private void tvwSubscriptions_NodeStartDrag(object sender, RSSReader.Controls.NodeStartDragEventArgs e)
		{
			if(!(e.Node is RSSReader.Controls.OPMLTreeNode))
				e.Cancel = true;
			if(!(GetBranchParent(e.Node) is RSSReader.Controls.MyFeedsNode))
				e.Cancel = true;
		}

		/// <summary>
		/// Drops are allowed only inside the My Feeds branch and only onto a category or onto the
		/// first root node itself.
		/// </summary>
		private void tvwSubscriptions_NodeDragOver(object sender, RSSReader.Controls.NodeDragOverEventArgs e)
		{
			if(!(GetBranchParent(e.TargetNode) is RSSReader.Controls.MyFeedsNode))
				e.Effect = DragDropEffects.None;
			else
				if(e.TargetNode is RSSReader.Controls.CategoryTreeNode ||
				e.TargetNode == this.tvwSubscriptions.Nodes[0])
				e.Effect = DragDropEffects.Move;
			else
				e.Effect = DragDropEffects.None;

		}

		/// <summary>
		/// Detaches the dragged model node from its old parent, appends it to the target category
		/// or the model's top level without sorting, then saves and rebuilds the tree.
		/// </summary>
		private void tvwSubscriptions_NodeDragDrop(object sender, RSSReader.Controls.NodeDragDropEventArgs e)
		{
			RSSReader.Controls.OPMLTreeNode dragNode = (RSSReader.Controls.OPMLTreeNode)e.DragNode;
			RSSReader.OPML.OPMLNode subNode = (RSSReader.OPML.OPMLNode)dragNode.Tag;
			subNode.Delete();
			
			if(e.TargetNode is RSSReader.Controls.CategoryTreeNode)
				((RSSReader.Controls.CategoryTreeNode)e.TargetNode).Category.Nodes.Add(subNode);
			else
				this.subscriptions.Nodes.Add(subNode);

			this.subscriptions.SaveToFile(this.subscriptionFilePath);
			this.RefreshTree();
		}

		/// <summary>
		/// LabelEdit is switched off again so editing is only possible through mnuRename; a
		/// cancelled edit (null label) or a label equal after trimming changes nothing.
		/// </summary>
		private void tvwSubscriptions_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
		{
			this.tvwSubscriptions.LabelEdit = false;
			if(e.Label == null || e.Label.Trim()==e.Node.Text.Trim())
				return;
			if(e.Node is RSSReader.Controls.CategoryTreeNode)
				((RSSReader.Controls.CategoryTreeNode)e.Node).Category.Title = e.Label;
			else
				if(e.Node is RSSReader.Controls.SubscriptionTreeNode)
				((RSSReader.Controls.SubscriptionTreeNode)e.Node).Subscription.Title = e.Label;
			e.Node.Text = e.Label.Trim();
			this.tvwSubscriptions.SelectedNode = e.Node;
			// The rebuild recreates the node from the model, so the new title comes from the model
			// object.
			this.subscriptions.SaveToFile(this.subscriptionFilePath);
			this.RefreshTree();
		}

		/// <summary>
		/// Resets the node text to the stored model title before editing, so the editor starts from
		/// that title rather than whatever the node displays.
		/// </summary>
		private void mnuRename_Click(object sender, System.EventArgs e)
		{
			TreeNode node = this.tvwSubscriptions.ContextNode;
			if(node is RSSReader.Controls.CategoryTreeNode)
				node.Text = ((RSSReader.Controls.CategoryTreeNode)node).Category.Title;
			else
				if(node is RSSReader.Controls.SubscriptionTreeNode)
				node.Text = ((RSSReader.Controls.SubscriptionTreeNode)node).Subscription.Title;
			this.tvwSubscriptions.LabelEdit = true;
			node.BeginEdit();
			this.tvwSubscriptions.Refresh();
		}
		
		/// <summary>
		/// Uses HtmlUrl when present; otherwise derives it from XmlUrl by cutting at the last '/',
		/// so "a/b/feed.xml" becomes "a/b", and saves that into the model. An XmlUrl with no '/' is
		/// used whole.
		/// </summary>
		private void mnuOpenInBrowser_Click(object sender, System.EventArgs e)
		{
			SubscriptionTreeNode node = (SubscriptionTreeNode)this.tvwSubscriptions.ContextNode;
			if(node!=null)
			{
				string url = node.Subscription.HtmlUrl;
				if(url.Equals(""))
				{
					url = node.Subscription.XmlUrl;
					int pos = url.LastIndexOf("/");
					if(pos!=-1)
						url = url.Substring(0,pos);
					node.Subscription.HtmlUrl = url;
					this.subscriptions.SaveToFile(this.subscriptionFilePath);
				}
				if(!IsWebUrl(url))
				{
					MessageBox.Show("This feed does not have a web address that can be opened in a browser.", "RSS Reader");
					return;
				}
				// Mono's shell start does not hand an address to the desktop's browser: xdg-open does.
				if(Environment.OSVersion.Platform == PlatformID.Unix)
					Process.Start("xdg-open", "\"" + url + "\"");
				else
					Process.Start(url);
			}
		}

		/// <summary>
		/// True only for absolute URIs with the http or https scheme; relative or malformed strings
		/// make the Uri constructor throw UriFormatException, which yields false.
		/// </summary>
		private static bool IsWebUrl(string url)
		{
			try
			{
				Uri uri = new Uri(url);
				return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
			}
			catch(UriFormatException)
			{
				return false;
			}
		}

		#endregion	
	}
}
