/*
 * Shows the items of one cached RSS feed in a details-mode list, one row per item not flagged
 * Deleted, with comment rows loaded under an item when it is expanded. Setting Subscription looks
 * up the cached feed by the node's XmlUrl and calls RefreshFeed, which sorts the feed by the
 * current column and order and rebuilds every row; header clicks change that sort and rebuild.
 * contextItem, set by mouse-down, selection changes and SelectItem, is the row that double-click,
 * Enter and the context menu act on. Each menu action that changes a read, follow-up or deleted
 * flag saves the item's parent feed through FeedManager and raises FeedItemChanged, and opening a
 * row raises FeedItemSelected.
 */
namespace RSSReader.Controls
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using RSSReader.OPML;
	using RSSReader.RSS;
	using System.Diagnostics;
	// A control that displays the items in an RSS feed (channel)
	public class FeedListView : System.Windows.Forms.UserControl
	{
		#region Event Handling

		/// <summary>
		/// Handlers receive the RSSItem behind the row, not the list row itself.
		/// </summary>
		public delegate void FeedItemSelectedHandler(object sender, RSSItem item);
		public delegate void FeedItemChangedHandler(object sender, RSSItem item);

		/// <summary>
		/// Backing delegate for FeedItemSelected; it is null while no handler is attached, so every
		/// raise checks it first.
		/// </summary>
		private FeedItemSelectedHandler FeedItemSelectedEvent = null;

		public event FeedItemSelectedHandler FeedItemSelected
		{
			// Synchronized makes add and remove lock on this instance, so two threads subscribing
			// at once cannot lose one of the combined delegates.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				FeedItemSelectedEvent = (FeedItemSelectedHandler)Delegate.Combine(FeedItemSelectedEvent, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				FeedItemSelectedEvent = (FeedItemSelectedHandler)Delegate.Remove(FeedItemSelectedEvent, value);
			}
		}

		/// <summary>
		/// Backing delegate for FeedItemChanged, raised after a row's item is marked, flagged,
		/// deleted or opened with a subscription set.
		/// </summary>
		private FeedItemChangedHandler FeedItemChangedEvent = null;
		public event FeedItemChangedHandler FeedItemChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				FeedItemChangedEvent = (FeedItemChangedHandler)Delegate.Combine(FeedItemChangedEvent, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				FeedItemChangedEvent = (FeedItemChangedHandler)Delegate.Remove(FeedItemChangedEvent, value);
			}
		}

		#endregion

		#region Minutia
		private System.Windows.Forms.ListView lvwItems;
		private System.Windows.Forms.ColumnHeader chItemTitle;
		private System.Windows.Forms.ColumnHeader chItemDate;
		private System.Windows.Forms.ColumnHeader chItemAuthor;
		private System.Windows.Forms.ColumnHeader chItemSubject;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ImageList listStateImages;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem mnuMarkAsRead;
		private System.Windows.Forms.MenuItem mnuMarkAsUnread;
		private System.Windows.Forms.MenuItem mnuOpenExternal;
		private System.Windows.Forms.MenuItem mnuFollowUp;
		private System.Windows.Forms.MenuItem mnuRemoveFollowUp;
		private System.Windows.Forms.ColumnHeader chMarkedAsRead;
		private System.Windows.Forms.MenuItem mnuDeleteItem;
		private System.ComponentModel.IContainer components;
		#endregion

		/// <summary>
		/// Node whose XmlUrl is the cache key for the feed; while it is null the context menu is
		/// hidden and double-click does not mark items read.
		/// </summary>
		private OPMLItemNode subscription;
		private RSSFeed feed;

		/// <summary>
		/// Row the user last pressed, selected or stepped to; it is null after a mouse-down over
		/// empty space, and then double-click does nothing and the menu is hidden.
		/// </summary>
		private ThreadListItem contextItem;

		/// <summary>
		/// Newest first by date until a header is clicked; both fields are used by RefreshFeed,
		/// GetCommentFeed and UpdateSortIndicator.
		/// </summary>
		private ItemSortField sortColumn = ItemSortField.Date;
		private ItemSortOrder sortOrder = ItemSortOrder.Descending;

		#region Contruction / Initialization
		// Constructor
		public FeedListView()
		{
			InitializeComponent();
			// The sort arrow is first drawn when the control loads; header clicks redraw it
			// afterwards.
			this.Load +=new EventHandler(FeedListView_Load);
		}

		// Cleanup
		protected override void Dispose(bool disposing)
		{
			if( disposing )
				if(components != null)
					components.Dispose();

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FeedListView));
			this.lvwItems = new System.Windows.Forms.ListView();
			this.chMarkedAsRead = new System.Windows.Forms.ColumnHeader();
			this.chItemTitle = new System.Windows.Forms.ColumnHeader();
			this.chItemDate = new System.Windows.Forms.ColumnHeader();
			this.chItemAuthor = new System.Windows.Forms.ColumnHeader();
			this.chItemSubject = new System.Windows.Forms.ColumnHeader();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.mnuMarkAsRead = new System.Windows.Forms.MenuItem();
			this.mnuMarkAsUnread = new System.Windows.Forms.MenuItem();
			this.mnuFollowUp = new System.Windows.Forms.MenuItem();
			this.mnuRemoveFollowUp = new System.Windows.Forms.MenuItem();
			this.mnuOpenExternal = new System.Windows.Forms.MenuItem();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.listStateImages = new System.Windows.Forms.ImageList(this.components);
			this.mnuDeleteItem = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// lvwItems
			// 
			this.lvwItems.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right;
			this.lvwItems.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					   this.chMarkedAsRead,
																					   this.chItemTitle,
																					   this.chItemDate,
																					   this.chItemAuthor,
																					   this.chItemSubject});
			this.lvwItems.ContextMenu = this.contextMenu1;
			this.lvwItems.FullRowSelect = true;
			this.lvwItems.HideSelection = false;
			this.lvwItems.LabelWrap = false;
			this.lvwItems.Location = new System.Drawing.Point(0, 0);
			this.lvwItems.MultiSelect = false;
			this.lvwItems.Name = "lvwItems";
			this.lvwItems.Size = new System.Drawing.Size(520, 330);
			this.lvwItems.SmallImageList = this.imageList1;
			this.lvwItems.StateImageList = this.listStateImages;
			this.lvwItems.TabIndex = 7;
			this.lvwItems.View = System.Windows.Forms.View.Details;
			this.lvwItems.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lvwItems_MouseDown);
			this.lvwItems.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.lvwItems_KeyPress);
			this.lvwItems.DoubleClick += new System.EventHandler(this.lvwItems_DoubleClick);
			this.lvwItems.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.lvwItems_ColumnClick);
			this.lvwItems.SelectedIndexChanged += new System.EventHandler(this.lvwItems_SelectedIndexChanged);
			// 
			// chMarkedAsRead
			// 
			this.chMarkedAsRead.Text = "";
			this.chMarkedAsRead.Width = 35;
			// 
			// chItemTitle
			// 
			this.chItemTitle.Text = "Title";
			this.chItemTitle.Width = 256;
			// 
			// chItemDate
			// 
			this.chItemDate.Text = "Date";
			this.chItemDate.Width = 117;
			// 
			// chItemAuthor
			// 
			this.chItemAuthor.Text = "Author";
			this.chItemAuthor.Width = 120;
			// 
			// chItemSubject
			// 
			this.chItemSubject.Text = "Subject";
			this.chItemSubject.Width = 181;
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.mnuMarkAsRead,
																						 this.mnuMarkAsUnread,
																						 this.mnuFollowUp,
																						 this.mnuRemoveFollowUp,
																						 this.mnuOpenExternal,
																						 this.mnuDeleteItem});
			this.contextMenu1.Popup += new System.EventHandler(this.contextMenu1_Popup);
			// 
			// mnuMarkAsRead
			// 
			this.mnuMarkAsRead.Index = 0;
			this.mnuMarkAsRead.Text = "Mark as &Read";
			this.mnuMarkAsRead.Click += new System.EventHandler(this.mnuMarkAsRead_Click);
			// 
			// mnuMarkAsUnread
			// 
			this.mnuMarkAsUnread.Index = 1;
			this.mnuMarkAsUnread.Text = "Mark as &Unread";
			this.mnuMarkAsUnread.Click += new System.EventHandler(this.mnuMarkAsUnread_Click);
			// 
			// mnuFollowUp
			// 
			this.mnuFollowUp.Index = 2;
			this.mnuFollowUp.Text = "Mark for &Follow-Up";
			this.mnuFollowUp.Click += new System.EventHandler(this.mnuFollowUp_Click);
			// 
			// mnuRemoveFollowUp
			// 
			this.mnuRemoveFollowUp.Index = 3;
			this.mnuRemoveFollowUp.Text = "&Remove Follow-Up flag";
			this.mnuRemoveFollowUp.Click += new System.EventHandler(this.mnuRemoveFollowUp_Click);
			// 
			// mnuOpenExternal
			// 
			this.mnuOpenExternal.Index = 4;
			this.mnuOpenExternal.Text = "Open in default &Browser";
			this.mnuOpenExternal.Click += new System.EventHandler(this.mnuOpenExternal_Click);
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// listStateImages
			// 
			this.listStateImages.ImageSize = new System.Drawing.Size(16, 16);
			this.listStateImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("listStateImages.ImageStream")));
			this.listStateImages.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// mnuDeleteItem
			// 
			this.mnuDeleteItem.Index = 5;
			this.mnuDeleteItem.Text = "&Delete";
			this.mnuDeleteItem.Click += new System.EventHandler(this.mnuDeleteItem_Click);
			// 
			// FeedListView
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.lvwItems});
			this.Name = "FeedListView";
			this.Size = new System.Drawing.Size(520, 328);
			this.ResumeLayout(false);

		}
		#endregion
		#region Properties
		/// <summary>
		/// Assigning null keeps the rows already shown; any other value reloads from the cache.
		/// </summary>
		public OPMLItemNode Subscription
		{
			get {return subscription;}
			set
			{
				subscription = value;
				
				if (value != null)
					RefreshFeed();
			}
		}

		public RSSFeed Feed
		{
			get {return feed;}
		}
		#endregion

		#region General Methods
		private void FeedListView_Load(object sender, EventArgs e)
		{
			UpdateSortIndicator();
		}

		// Get the feed corresponding to the subscription
		private void RefreshFeed()
		{
			// A feed missing from the cache leaves no feed and an empty list, not the rows of the
			// previous subscription.
			if (subscription != null)
				feed = FeedManager.GetCachedFeed(subscription.XmlUrl);

			if (feed != null)
				RefreshFeed(feed);
			else
				Clear();
		}
		
		public void Clear()
		{
			this.lvwItems.Items.Clear();
		}

		// Redraw the list using the given feed
		public void RefreshFeed(RSSFeed feed)
		{
			this.feed = feed;
			// The sort runs before the rows are cleared and rebuilt, so rows appear in the current
			// column and order, and items flagged Deleted get no row.
			feed.Sort(this.sortColumn, this.sortOrder);

			this.lvwItems.Items.Clear();
			foreach (RSSItem feedItem in feed.Items)
				if (!feedItem.Deleted)
					ShowFeedItem(feedItem, null);
		}

		// Add the given item to the list
		private void ShowFeedItem(RSSItem feedItem, ThreadListItem parent)
		{
			// An item that fails to become a row is written to the debug output and left out, so
			// the rest of the feed still shows.
			try
			{
				ThreadListItem item = CreateListItemFromRSSItem(feedItem);
			
				if (parent == null)
					this.lvwItems.Items.Add(item);
				else
					parent.Items.Add(item);
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// Chooses the icon from the RSSItem in the row's Tag; follow-up is checked before read, so
		/// a read item flagged for follow-up shows the follow-up icon.
		/// </summary>
		private int GetImageIndexForItem(ThreadListItem item)
		{
			RSSItem feedItem = (RSSItem)item.Tag;

			if (feedItem.MarkedForFollowUp)
				return 19;
			else if (feedItem.MarkedAsRead)
				return 13;
			else
				return 10;
		}

		// Formats the specified date for display
		private string GetDateString(DateTime date)
		{
			return date.ToShortDateString() + " " + date.ToShortTimeString();
		}

		private ThreadListItem CreateListItemFromRSSItem(RSSItem feedItem)
		{
			// The title is HTML-decoded before StripHtml.Strip sees it.
			string title = StripHtml.Strip(System.Web.HttpUtility.HtmlDecode(feedItem.Title));

			// The first column holds a single space; the subitems added next fill Title, Date,
			// Author and Subject in header order.
			ThreadListItem item = new ThreadListItem(" ");
			item.SubItems.Add(title);
			item.SubItems.Add(GetDateString(feedItem.DatePublished));
			item.SubItems.Add(feedItem.Creator);
			item.SubItems.Add(feedItem.Subject);
			item.Tag = feedItem;
			item.ExpandedChanged +=new EventHandler(item_ExpandedChanged);
			// Only items whose Comments feed already has entries start with an expander;
			// GetCommentFeed sets the flag again once the comment feed is looked up.
			item.HasChildItems = feedItem.Comments != null && feedItem.Comments.Items.Count > 0;
			item.ImageIndex = GetImageIndexForItem(item);

			if (item.HasChildItems)
				item.StateImageIndex = 0;	// collapsed

			return item;
		}

		/// <summary>
		/// Fills a row with comment rows from the feed cached under the item's CommentFeedUrl; on a
		/// cache miss the row loses its expander (state image -1, no children). Called on first
		/// expand and from OnCommentsRetrieved.
		/// </summary>
		private void GetCommentFeed(ThreadListItem item)
		{
			// ignore comment requests for items that have been removed
			if (!lvwItems.Items.Contains(item))
				return;

			RSSItem feedItem = (RSSItem)item.Tag;
			
			RSSFeed comments = FeedManager.GetCachedFeed(feedItem.CommentFeedUrl);
			if (comments == null)
			{
				item.StateImageIndex = -1;
				item.HasChildItems = false;
				item.ListView.Refresh();

				return;
			}

			item.StateImageIndex = 0;
			item.HasChildItems = true;
			item.ListView.Refresh();

			// Comments use the opposite order to the main list: with the list Descending by date,
			// comments run oldest first.
			if (this.sortOrder == ItemSortOrder.Ascending)
				comments.Sort(this.sortColumn, ItemSortOrder.Descending);
			else
				comments.Sort(this.sortColumn, ItemSortOrder.Ascending);

			foreach (RSSItem childFeedItem in comments.Items)
			{
				if (childFeedItem.Deleted)
					continue;

				// Child rows are built here rather than by CreateListItemFromRSSItem: titles are
				// only decoded, dates show no time, and no ExpandedChanged handler is attached, so
				// comments never nest a further level.
				ThreadListItem childItem = new ThreadListItem(" ");
				childItem.Tag = childFeedItem;
				childItem.ImageIndex = GetImageIndexForItem(childItem);

				item.Items.Add(childItem);

				string title = System.Web.HttpUtility.HtmlDecode(childFeedItem.Title);

				childItem.SubItems.Add(title);
				childItem.SubItems.Add(childFeedItem.DatePublished.ToShortDateString());
				childItem.SubItems.Add(childFeedItem.Creator);
				childItem.SubItems.Add(childFeedItem.Subject);
			}
		}

		/// <summary>
		/// Comments are fetched only on the first expand, while the row has no children; later
		/// expands reuse the rows already added.
		/// </summary>
		private void item_ExpandedChanged(object sender, EventArgs e)
		{
			ThreadListItem item = (ThreadListItem)sender;
			if (item.Expanded)
			{
				item.StateImageIndex = 1;
				
				if (item.Items.Count == 0)
					GetCommentFeed(item);
			}
			else
				item.StateImageIndex = 0;	// collapsed
			
		}

		private void lvwItems_DoubleClick(object sender, EventArgs e)
		{
			// Nothing happens when no row is current, such as after a mouse-down on empty space.
			if (contextItem == null)
				return;
			
			RSSItem item = (RSSItem)contextItem.Tag;

			// mark the selected item as read
			if (!item.MarkedAsRead && subscription != null)
			{
				item.MarkedAsRead = true;
				this.contextItem.ImageIndex = GetImageIndexForItem(this.contextItem);

				// update the cached feed
				FeedManager.SaveFeed(item.Parent);
			}

			// notify listeners
			if (subscription != null && FeedItemChangedEvent != null)
				FeedItemChangedEvent(this, item);

			// Selection is reported whether or not a subscription is set.
			if (FeedItemSelectedEvent != null)
				FeedItemSelectedEvent(this, item);
		}

		private void lvwItems_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Records the row under the pointer for every button, so a right-click sets the row
			// the context menu then acts on; null over empty space.
			this.contextItem = (ThreadListItem)this.lvwItems.GetItemAt(e.X, e.Y);

			if (e.Button != System.Windows.Forms.MouseButtons.Left)
				return;
			
			// trap clicks on the +/- state image
			Point p = new Point(e.X, e.Y);
			ListViewItem si = ListViewHelper.StateImageHitTest(this.lvwItems, p);
			if (si != null)
			{
				si.Selected = true;

				if (si is ThreadListItem)
				{
					ThreadListItem item = (ThreadListItem)si;
					// Only rows with children toggle; the state image is then set to match, 1
					// expanded and 0 collapsed.
					if (item.HasChildItems)
						item.Expanded = !item.Expanded;
					if (item.Expanded)
						item.StateImageIndex = 1;
					else if (item.HasChildItems)
						item.StateImageIndex = 0;	// collapsed																			
				}
			}
		}

		private void lvwItems_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Rows with no Tag are ignored, so contextItem set here always carries an RSSItem.
			if (this.lvwItems.SelectedItems == null || this.lvwItems.SelectedItems.Count == 0)
				return;

			ListViewItem item = this.lvwItems.SelectedItems[0];
			if (item.Tag == null)
				return;

			this.contextItem = (ThreadListItem)item;
		}

		// unexpand all expanded list items in preparation for resorting
		private void sorter_BeforeSort(object sender, EventArgs e)
		{
			// Collapsing runs over a copy of the rows rather than over lvwItems.Items itself.
			ListViewItemCollection items = new ListViewItemCollection();
			foreach (ListViewItem li in this.lvwItems.Items)
				items.Add(li);

			foreach (ThreadListItem item in items)
				if (item.Expanded)
					item.Expanded = false;
		}

		// Handle comment feeds as they are downloaded
		private void OnCommentsRetrieved(RSSFeed feed, Object Tag)
		{
			// Tag is the row the comments belong to; a null feed leaves that row unchanged and
			// saves nothing, and any other failure goes to the debug output.
			try
			{
				if (feed == null)
					return;

				// save the feed to disk
				FeedManager.SaveFeed(feed);

				// load the items into the list
				GetCommentFeed((ThreadListItem)Tag);
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// Column indexes match the header order set in InitializeComponent; UpdateSortIndicator
		/// holds the reverse mapping, and any other index falls back to Date.
		/// </summary>
		private ItemSortField GetSortFieldForColumn(int Column)
		{
			switch (Column)
			{
				case 0:
					return ItemSortField.MarkedAsRead;
				case 1:
					return ItemSortField.Title;
				case 2:
					return ItemSortField.Date;
				case 3:
					return ItemSortField.Creator;
				case 4:
					return ItemSortField.Subject;
			}
			return ItemSortField.Date;
		}

		/// <summary>
		/// Maps the sort field back to its column, e.g. Creator to column 3, and the order to the
		/// list's SortOrder for the header arrow.
		/// </summary>
		private void UpdateSortIndicator()
		{
			SortOrder order = SortOrder.Ascending;
			if (sortOrder == ItemSortOrder.Descending)
				order = SortOrder.Descending;

			int col = 0;
			switch (sortColumn)
			{
				case ItemSortField.MarkedAsRead:
					col = 0;
					break;
				case ItemSortField.Title:
					col = 1;
					break;
				case ItemSortField.Date:
					col = 2;
					break;
				case ItemSortField.Creator:
					col = 3;
					break;
				case ItemSortField.Subject:
					col = 4;
					break;
			}

			ListViewHelper.ShowSortIndicator(this.lvwItems, col, order);
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Does nothing before a feed is loaded. Clicking the current column flips the order;
		/// another column starts Ascending. Example: Date Descending, click Date gives Date
		/// Ascending, then click Title gives Title Ascending.
		/// </summary>
		private void lvwItems_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			if (this.feed == null)
				return;

			ItemSortField field = GetSortFieldForColumn(e.Column);

			if (field == sortColumn)
			{
				if (sortOrder == ItemSortOrder.Ascending)
					sortOrder = ItemSortOrder.Descending;
				else
					sortOrder = ItemSortOrder.Ascending;
			}
			else
				sortOrder = ItemSortOrder.Ascending;

			sortColumn = field;
				
			this.RefreshFeed(feed);
			this.UpdateSortIndicator();
		}

		private void contextMenu1_Popup(object sender, System.EventArgs e)
		{
			// The whole menu is hidden for no row, for indented rows, which are comments, and when
			// no subscription is set.
			if (contextItem == null || contextItem.IndentLevel > 0 || subscription == null)
			{
				foreach(MenuItem mnu in this.contextMenu1.MenuItems)
					mnu.Visible = false;

				return;
			}
	
			RSSItem item = (RSSItem)contextItem.Tag;
			mnuMarkAsRead.Visible = !item.MarkedAsRead;
			mnuMarkAsUnread.Visible = item.MarkedAsRead;
			mnuFollowUp.Visible = !item.MarkedForFollowUp;
			mnuRemoveFollowUp.Visible = item.MarkedForFollowUp;
			
			// Delete and open are shown again after the empty-menu branch above hid them.
			mnuOpenExternal.Visible = true;
			mnuDeleteItem.Visible = true;
		}

		/// <summary>
		/// Sets the flag, redraws the icon from it, saves the parent feed, then notifies; the other
		/// flag handlers below follow the same order.
		/// </summary>
		private void mnuMarkAsRead_Click(object sender, System.EventArgs e)
		{
			RSSItem item = (RSSItem)contextItem.Tag;
			item.MarkedAsRead = true;
			this.contextItem.ImageIndex = GetImageIndexForItem(this.contextItem);
			FeedManager.SaveFeed(item.Parent);

			// notify listeners
			if (FeedItemChangedEvent != null)
				FeedItemChangedEvent(this, item);
		}

		private void mnuMarkAsUnread_Click(object sender, System.EventArgs e)
		{
			RSSItem item = (RSSItem)contextItem.Tag;
			item.MarkedAsRead = false;
			this.contextItem.ImageIndex = GetImageIndexForItem(this.contextItem);
			FeedManager.SaveFeed(item.Parent);

			// notify listeners
			if (FeedItemChangedEvent != null)
				FeedItemChangedEvent(this, item);
		}

		/// <summary>
		/// The item stays in its feed flagged Deleted and the feed is saved; RefreshFeed and
		/// GetCommentFeed skip such items, so the row does not come back.
		/// </summary>
		private void mnuDeleteItem_Click(object sender, System.EventArgs e)
		{
			string strMsg = "Are you sure you wish to delete this post?  Deleted posts cannot be recovered.";

			if (MessageBox.Show(strMsg, "Confirm Delete", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				RSSItem item = (RSSItem)contextItem.Tag;
				item.Deleted = true;
				contextItem.Remove();
				FeedManager.SaveFeed(item.Parent);

				// notify listeners
				if (FeedItemChangedEvent != null)
					FeedItemChangedEvent(this, item);
			}
		}

		/// <summary>
		/// Marking read goes through mnuMarkAsRead_Click, so the save and FeedItemChanged happen
		/// even when the link is not opened.
		/// </summary>
		private void mnuOpenExternal_Click(object sender, System.EventArgs e)
		{
			RSSItem rssItem = (RSSItem)contextItem.Tag;
			if (!rssItem.MarkedAsRead)
				this.mnuMarkAsRead_Click(sender, EventArgs.Empty);

			// only hand web addresses to the shell
			Uri link;
			if (Uri.TryCreate(rssItem.Link, UriKind.Absolute, out link)
				&& (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
			{
				// Mono's shell start does not hand an address to the desktop's browser: xdg-open does.
				if (Environment.OSVersion.Platform == PlatformID.Unix)
					Process.Start("xdg-open", "\"" + link.AbsoluteUri + "\"");
				else
					Process.Start(link.AbsoluteUri);
			}
			
		}

		private void mnuFollowUp_Click(object sender, System.EventArgs e)
		{
			RSSItem item = (RSSItem)contextItem.Tag;
			item.MarkedForFollowUp = true;
			this.contextItem.ImageIndex = GetImageIndexForItem(this.contextItem);
			FeedManager.SaveFeed(item.Parent);

			// notify listeners
			if (FeedItemChangedEvent != null)
				FeedItemChangedEvent(this, item);
		}

		private void mnuRemoveFollowUp_Click(object sender, System.EventArgs e)
		{
			RSSItem item = (RSSItem)contextItem.Tag;
			item.MarkedForFollowUp = false;
			this.contextItem.ImageIndex = GetImageIndexForItem(this.contextItem);
			FeedManager.SaveFeed(item.Parent);

			// notify listeners
			if (FeedItemChangedEvent != null)
				FeedItemChangedEvent(this, item);
		}

		/// <summary>
		/// Clears the selection and lets pending messages run, then makes the row current, selects
		/// and scrolls to it, and reuses the double-click path to mark it read and raise both
		/// events before focus returns to the control.
		/// </summary>
		private void SelectItem(ThreadListItem item)
		{
			this.lvwItems.SelectedItems.Clear();
			Application.DoEvents();

			contextItem = item;

			item.Focused = true;
			item.Selected = true;
			item.EnsureVisible();

			this.lvwItems_DoubleClick(this.lvwItems, EventArgs.Empty);
			Application.DoEvents();

			this.Focus();
		}

		/// <summary>
		/// Scans lvwItems.Items in display order and opens the first unread row; when every row is
		/// read nothing changes.
		/// </summary>
		public void SelectNextUnreadItem()
		{
			RSSItem feedItem;
			foreach (ThreadListItem item in this.lvwItems.Items)
			{
				feedItem = (RSSItem)item.Tag;
				if (!feedItem.MarkedAsRead)
				{
					SelectItem(item);
					return;
				}
			}
		}

		private void lvwItems_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Enter acts like a double-click on the current row.
			if (e.KeyChar == Convert.ToChar(Keys.Enter))
			{
				e.Handled = true;
				this.lvwItems_DoubleClick(sender, EventArgs.Empty);
			}
			else if (e.KeyChar == Convert.ToChar(Keys.Space))
			{
				// Space opens the single selected row if it is unread; when it is read or nothing
				// is selected, it jumps to the first unread row instead.
				e.Handled = true;

				ThreadListItem item = null;
				if (this.lvwItems.SelectedItems.Count == 1)
					item = (ThreadListItem)this.lvwItems.SelectedItems[0];

				RSSItem feedItem = null;
				if (item != null)
				{
					feedItem = (RSSItem)item.Tag;
					if (feedItem.MarkedAsRead)
						item = null;
					else
						SelectItem(item);
				}

				if (item == null)
					SelectNextUnreadItem();
			}
		}
		#endregion
	}
}
