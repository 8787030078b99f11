/*
 * Dialog that searches Syndic8 for feeds by keyword and lets the user tick the ones to subscribe
 * to. cmdSearch_Click starts a background thread running SearchThreadWorker. The worker gets feed
 * ids and feed info from Syndic8, filters them, retrieves each remaining feed and adds it as a row
 * through Invoke on the dialog's thread. The static Search method shows the dialog modally and
 * returns the checked feeds.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Collections;
using RSSReader.Controls;

namespace RSSReaderPlugin.Forms {
	public class Syndic8Search : System.Windows.Forms.Form {
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.Button cmdPreview;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.StatusBar Status;
		private System.Windows.Forms.StatusBarPanel statusBarPanel1;
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.Button Cancel;
		private System.Windows.Forms.Label label4;
		private RSSReader.Controls.FeedListView feedListView1;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button cmdSearch;
		private System.Windows.Forms.TextBox SearchUrl;
		private System.Windows.Forms.Label label2;
		private System.Threading.Thread searchThread;
		private RSSReader.Controls.ListViewSortHelper sortHelper;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Syndic8Search() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.cmdPreview = new System.Windows.Forms.Button();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.Status = new System.Windows.Forms.StatusBar();
			this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
			this.OK = new System.Windows.Forms.Button();
			this.Cancel = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.feedListView1 = new RSSReader.Controls.FeedListView();
			this.listView1 = new System.Windows.Forms.ListView();
			this.label3 = new System.Windows.Forms.Label();
			this.cmdSearch = new System.Windows.Forms.Button();
			this.SearchUrl = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
			this.SuspendLayout();
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Address";
			this.columnHeader2.Width = 497;
			// 
			// cmdPreview
			// 
			this.cmdPreview.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.cmdPreview.Location = new System.Drawing.Point(480, 182);
			this.cmdPreview.Name = "cmdPreview";
			this.cmdPreview.TabIndex = 39;
			this.cmdPreview.Text = "&Preview";
			this.cmdPreview.Click += new System.EventHandler(this.cmdPreview_Click);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Name";
			this.columnHeader1.Width = 206;
			// 
			// Status
			// 
			this.Status.Location = new System.Drawing.Point(0, 466);
			this.Status.Name = "Status";
			this.Status.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																					   this.statusBarPanel1});
			this.Status.ShowPanels = true;
			this.Status.Size = new System.Drawing.Size(570, 22);
			this.Status.SizingGrip = false;
			this.Status.TabIndex = 38;
			// 
			// statusBarPanel1
			// 
			this.statusBarPanel1.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.statusBarPanel1.Width = 570;
			// 
			// OK
			// 
			this.OK.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OK.Location = new System.Drawing.Point(398, 438);
			this.OK.Name = "OK";
			this.OK.TabIndex = 37;
			this.OK.Text = "&OK";
			// 
			// Cancel
			// 
			this.Cancel.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Cancel.Location = new System.Drawing.Point(480, 438);
			this.Cancel.Name = "Cancel";
			this.Cancel.TabIndex = 36;
			this.Cancel.Text = "&Cancel";
			// 
			// label4
			// 
			this.label4.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.label4.Location = new System.Drawing.Point(14, 222);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(542, 16);
			this.label4.TabIndex = 35;
			this.label4.Text = "Preview:";
			// 
			// feedListView1
			// 
			this.feedListView1.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.feedListView1.Location = new System.Drawing.Point(14, 238);
			this.feedListView1.Name = "feedListView1";
			this.feedListView1.Size = new System.Drawing.Size(542, 184);
			this.feedListView1.Subscription = null;
			this.feedListView1.TabIndex = 34;
			// 
			// listView1
			// 
			this.listView1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.listView1.CheckBoxes = true;
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.columnHeader1,
																						this.columnHeader2});
			this.listView1.FullRowSelect = true;
			this.listView1.GridLines = true;
			this.listView1.HideSelection = false;
			this.listView1.LabelWrap = false;
			this.listView1.Location = new System.Drawing.Point(14, 56);
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(542, 116);
			this.listView1.TabIndex = 33;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
			// 
			// label3
			// 
			this.label3.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.label3.Location = new System.Drawing.Point(14, 40);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(542, 16);
			this.label3.TabIndex = 32;
			this.label3.Text = "RSS feeds found.  Use check box to indicate which feeds to subscribe to.";
			// 
			// cmdSearch
			// 
			this.cmdSearch.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.cmdSearch.Location = new System.Drawing.Point(482, 10);
			this.cmdSearch.Name = "cmdSearch";
			this.cmdSearch.TabIndex = 31;
			this.cmdSearch.Text = "&Search";
			this.cmdSearch.Click += new System.EventHandler(this.cmdSearch_Click);
			// 
			// SearchUrl
			// 
			this.SearchUrl.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.SearchUrl.Location = new System.Drawing.Point(80, 10);
			this.SearchUrl.Name = "SearchUrl";
			this.SearchUrl.Size = new System.Drawing.Size(398, 21);
			this.SearchUrl.TabIndex = 30;
			this.SearchUrl.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 12);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(62, 18);
			this.label2.TabIndex = 29;
			this.label2.Text = "Keywords:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// Syndic8Search
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(570, 488);
			this.Controls.Add(this.cmdPreview);
			this.Controls.Add(this.Status);
			this.Controls.Add(this.OK);
			this.Controls.Add(this.Cancel);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.feedListView1);
			this.Controls.Add(this.listView1);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.cmdSearch);
			this.Controls.Add(this.SearchUrl);
			this.Controls.Add(this.label2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "Syndic8Search";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Search for feeds by Keyword";
			this.Load += new System.EventHandler(this.Syndic8Search_Load);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

///////////////////////////////////////////////////////////////////////////////////

		internal static ArrayList Search() {
			// Returns null on Cancel or close. If OK is pressed with nothing checked, it returns
			// an empty list, so callers must handle both cases.
			Syndic8Search frm = new Syndic8Search();
	
			if (frm.ShowDialog() != DialogResult.OK)
				return null;

			return frm.SelectedFeeds;
		}

		/// <summary>
		/// Collects the Tag of each checked row in list order. FeedFound sets each Tag to the
		/// retrieved RSSFeed.
		/// </summary>
		private ArrayList SelectedFeeds {
			get {
				ArrayList feeds = new ArrayList();

				foreach(ListViewItem item in listView1.Items){
					if (item.Checked)
						feeds.Add(item.Tag);
				}

				return feeds;
			}
		}

		private void listView1_SelectedIndexChanged(object sender, System.EventArgs e) {
			
		}

		private void cmdSearch_Click(object sender, System.EventArgs e) {
			// A search that is still running is aborted before a new one starts. The worker
			// catches the ThreadAbortException, and the short pause gives it time to unwind before
			// the list is cleared.
			if (searchThread != null){
				searchThread.Abort();
				searchThread = null;
				Thread.Sleep(100);
			}

			listView1.Items.Clear();

			searchThread = new Thread(new ThreadStart(this.SearchThreadWorker));
			// As a background thread it does not keep the process alive if the dialog closes
			// mid-search.
			searchThread.IsBackground = true;
			searchThread.Name = "RSS Locator Worker Thread";
			searchThread.Start();
		}

		/// <summary>
		/// The caller lowercases and trims the status before this check. Any status not in this
		/// list, an empty one included, counts as valid.
		/// </summary>
		private bool ValidStatus(string status){
			string[] badStatus = { "awaitingrepair", "dead", "rejected", "redirected" };

			foreach(string s in badStatus){
				if (status == s)
					return false;
			}

			return true;
		}

		private void SearchThreadWorker() { 
			Hashtable names;

			try {
				names = new Hashtable();

				// The dialog's controls are read and changed on its own thread, through Invoke.
				this.Invoke(new MethodInvoker(listView1.Items.Clear));

				string search = null;
				this.Invoke(new MethodInvoker(delegate { search = SearchUrl.Text.Trim(); }));

				// Returning here leaves the list cleared and the status text unchanged.
				if (search == "")
					return;

				this.Invoke(new MethodInvoker(delegate { Status.Panels[0].Text = "Searching Syndic8 for keywords: " + search; }));

				RSSReader.Syndic8 syndic8 = new RSSReader.Syndic8();
				int[] feedIds = syndic8.FindFeeds(search, "feedid", 150);
				this.Invoke(new MethodInvoker(delegate { Status.Panels[0].Text = feedIds.Length + " sites returned.  Processing..."; }));

				CookComputing.XmlRpc.XmlRpcStruct[] feeds = syndic8.GetFeedInfo(feedIds);
				foreach(CookComputing.XmlRpc.XmlRpcStruct feed in feeds){
					// Feeds with a listed bad status are dropped before any URL or name checks.
					if (!ValidStatus(feed["status"].ToString().ToLower().Trim()))
						continue;

					string url = (string)feed["dataurl"];
					
					// Make sure url isn't empty.
					if (url != null && url != ""){
						// Check to see if feed has already been found.  
						if (names.ContainsKey(url.ToLower()))
							continue;
						else 
							names.Add(url.ToLower(), true);
		
						// Check to see if this feed URL is already cached.  In most
						// cases, this probably indicates that the user already has the
						// feed in her subscription list.
						if (RSSReader.RSS.FeedManager.IsFeedCached(url))
							continue;
					
						// The names table holds both lowercased URLs and lowercased site names. A
						// second feed from the same site is skipped even at a different URL: two
						// feeds with sitename "Example News" keep only the first.
						if (feed["sitename"] != null){
							string siteName = feed["sitename"].ToString().ToLower();
							// Skip topix
							if (siteName.EndsWith("topix.net"))
								continue;

							// Check to see if feed has already been found.  
							if (names.ContainsKey(siteName.ToLower()))
								continue;
							else 
								names.Add(siteName.ToLower(), true);
						}

						this.Invoke(new MethodInvoker(delegate { Status.Panels[0].Text = "Retrieving feed: " + url; }));

						// Retrieval runs on the worker thread. Only feeds that come back with at
						// least one item are listed.
						RSSReader.RSS.RSSFeed f = RSSReader.RSS.FeedManager.RetrieveFeed(url);

						// FeedFound changes listView1, so it must run on the dialog's thread
						// through Invoke.
						if (f != null && f.Items.Count > 0)
							this.Invoke(new MethodInvoker(delegate { FeedFound(f, null); }));
						
					}
				}

				// Reached only when the loop finishes. An abort skips this and leaves the last
				// status text in place.
				this.Invoke(new MethodInvoker(delegate { Status.Panels[0].Text = "Search complete. " + listView1.Items.Count + " feeds found."; }));

			} catch (ThreadAbortException) {
			} catch (Exception ex) {
				// notify user so they dont think its the code taking forever to return/throw
				string s = "There was an error getting the results from Syndic8: " + ex.Message;
				// The message is built before Invoke so that the message box and the status bar
				// show the same text.
				this.Invoke(new MethodInvoker(delegate { MessageBox.Show(s, "RSSReader"); this.Status.Panels[0].Text = s; }));

			}

		}

		/// <summary>
		/// Titles are HTML-decoded for display. The row's Tag holds the feed itself, which
		/// SelectedFeeds and cmdPreview_Click read back.
		/// </summary>
		private void FeedFound(RSSReader.RSS.RSSFeed Feed, object Tag) {
			ListViewItem li = new ListViewItem(System.Web.HttpUtility.HtmlDecode(Feed.Title));
			li.SubItems.Add(Feed.XmlUrl);
			li.Tag = Feed;
			listView1.Items.Add(li);
			
			// Refresh and DoEvents repaint the dialog so that each row appears as soon as it is
			// added.
			this.Refresh();
			Application.DoEvents();
		}

		/// <summary>
		/// Only the first selected row is previewed. With none selected, nothing changes.
		/// </summary>
		private void cmdPreview_Click(object sender, System.EventArgs e) {
			if (listView1.SelectedItems.Count == 0)
				return;

			RSSReader.RSS.RSSFeed feed = (RSSReader.RSS.RSSFeed)listView1.SelectedItems[0].Tag;

			feedListView1.RefreshFeed(feed);
		}

		private void Syndic8Search_Load(object sender, System.EventArgs e) {
			// Closing is hooked here so that a search still running is aborted when the dialog
			// closes.
			sortHelper = new ListViewSortHelper(listView1);
			this.Closing += new System.ComponentModel.CancelEventHandler(Syndic8Search_Closing);
		}

		/// <summary>
		/// Any exception from Abort is ignored so that it does not stop the dialog from closing.
		/// </summary>
		private void Syndic8Search_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            try{
				if(searchThread != null)
					searchThread.Abort();
			} catch (Exception) {}
        }


	}
}
