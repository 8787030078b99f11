/*
 * A modal dialog that searches in the background. The Search button starts a worker thread that
 * runs RSSFeedLocator on the typed address. The worker passes each status message and each found
 * feed to the dialog's thread with BeginInvoke. FeedFound adds a row for each feed address not
 * already listed, and Search returns the feeds in the ticked rows. StopSearch aborts any running
 * worker before a new search starts and when the dialog closes.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Collections;
using RSSReader.Controls;
using RSSReader.RSS;

namespace RSSReaderPlugin.Forms
{
	/// <summary>
	/// Finds the RSS feeds a web page offers (its feed links, and the pages it links to) and lets
	/// the user tick the ones to subscribe to.
	/// </summary>
	public class SearchForFeeds : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblUrl;
		private System.Windows.Forms.TextBox SearchUrl;
		private System.Windows.Forms.Button cmdSearch;
		private System.Windows.Forms.Label lblFound;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.StatusBar Status;
		private System.Windows.Forms.StatusBarPanel statusBarPanel1;
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.Button Cancel;
		/// <summary>
		/// The one worker at a time. It is null before the first search and after StopSearch.
		/// </summary>
		private System.Threading.Thread searchThread;
		private RSSReader.Controls.ListViewSortHelper sortHelper;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SearchForFeeds()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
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
		private void InitializeComponent()
		{
			this.lblUrl = new System.Windows.Forms.Label();
			this.SearchUrl = new System.Windows.Forms.TextBox();
			this.cmdSearch = new System.Windows.Forms.Button();
			this.lblFound = new System.Windows.Forms.Label();
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.Status = new System.Windows.Forms.StatusBar();
			this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
			this.OK = new System.Windows.Forms.Button();
			this.Cancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
			this.SuspendLayout();
			// 
			// lblUrl
			// 
			this.lblUrl.Location = new System.Drawing.Point(16, 12);
			this.lblUrl.Name = "lblUrl";
			this.lblUrl.Size = new System.Drawing.Size(62, 18);
			this.lblUrl.TabIndex = 0;
			this.lblUrl.Text = "Web page:";
			this.lblUrl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// SearchUrl
			// 
			this.SearchUrl.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.SearchUrl.Location = new System.Drawing.Point(80, 10);
			this.SearchUrl.Name = "SearchUrl";
			this.SearchUrl.Size = new System.Drawing.Size(398, 21);
			this.SearchUrl.TabIndex = 1;
			this.SearchUrl.Text = "http://";
			// 
			// cmdSearch
			// 
			this.cmdSearch.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.cmdSearch.Location = new System.Drawing.Point(482, 10);
			this.cmdSearch.Name = "cmdSearch";
			this.cmdSearch.TabIndex = 2;
			this.cmdSearch.Text = "&Search";
			this.cmdSearch.Click += new System.EventHandler(this.cmdSearch_Click);
			// 
			// lblFound
			// 
			this.lblFound.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.lblFound.Location = new System.Drawing.Point(14, 40);
			this.lblFound.Name = "lblFound";
			this.lblFound.Size = new System.Drawing.Size(542, 16);
			this.lblFound.TabIndex = 3;
			this.lblFound.Text = "RSS feeds found.  Use check box to indicate which feeds to subscribe to.";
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
			this.listView1.Size = new System.Drawing.Size(542, 250);
			this.listView1.TabIndex = 4;
			this.listView1.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Name";
			this.columnHeader1.Width = 206;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Address";
			this.columnHeader2.Width = 330;
			// 
			// Status
			// 
			this.Status.Location = new System.Drawing.Point(0, 346);
			this.Status.Name = "Status";
			this.Status.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																					   this.statusBarPanel1});
			this.Status.ShowPanels = true;
			this.Status.Size = new System.Drawing.Size(570, 22);
			this.Status.SizingGrip = false;
			this.Status.TabIndex = 7;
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
			this.OK.Location = new System.Drawing.Point(398, 316);
			this.OK.Name = "OK";
			this.OK.TabIndex = 5;
			this.OK.Text = "&OK";
			// 
			// Cancel
			// 
			this.Cancel.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Cancel.Location = new System.Drawing.Point(480, 316);
			this.Cancel.Name = "Cancel";
			this.Cancel.TabIndex = 6;
			this.Cancel.Text = "&Cancel";
			// 
			// SearchForFeeds
			// 
			this.AcceptButton = this.cmdSearch;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.Cancel;
			this.ClientSize = new System.Drawing.Size(570, 368);
			this.Controls.Add(this.lblUrl);
			this.Controls.Add(this.SearchUrl);
			this.Controls.Add(this.cmdSearch);
			this.Controls.Add(this.lblFound);
			this.Controls.Add(this.listView1);
			this.Controls.Add(this.OK);
			this.Controls.Add(this.Cancel);
			this.Controls.Add(this.Status);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SearchForFeeds";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Find all RSS feeds on a web page";
			this.Load += new System.EventHandler(this.SearchForFeeds_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.SearchForFeeds_Closing);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Shows the dialog modally. Gives back the ticked feeds (possibly none) when it is closed
		/// with OK, null otherwise.
		/// </summary>
		public static ArrayList Search()
		{
			using (SearchForFeeds frm = new SearchForFeeds())
			{
				if (frm.ShowDialog() != DialogResult.OK)
					return null;

				ArrayList feeds = new ArrayList();
				// Each row's Tag holds the RSSFeed that FeedFound stored for it, so this list
				// holds RSSFeed objects.
				foreach (ListViewItem item in frm.listView1.Items)
					if (item.Checked)
						feeds.Add(item.Tag);
				return feeds;
			}
		}

		private void SearchForFeeds_Load(object sender, System.EventArgs e)
		{
			sortHelper = new ListViewSortHelper(listView1);
		}

		/// <summary>
		/// A search under way is stopped before the list is cleared, so only one search fills it.
		/// </summary>
		private void cmdSearch_Click(object sender, System.EventArgs e)
		{
			StopSearch();
			listView1.Items.Clear();

			string url = SearchUrl.Text.Trim();
			if (url == "" || url == "http://")
				return;

			searchThread = new Thread(new ThreadStart(new SearchWorker(this, url).Run));
			// A background thread does not keep the process alive if the application exits while a
			// search is still running.
			searchThread.IsBackground = true;
			searchThread.Name = "RSS Locator Worker Thread";
			searchThread.Start();
		}

		private void StopSearch()
		{
			try
			{
				// Any exception from checking or aborting the thread is ignored, and the field is
				// cleared either way.
				if (searchThread != null && searchThread.IsAlive)
					searchThread.Abort();
			}
			catch (Exception) {}
			searchThread = null;
		}

		private void SearchForFeeds_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			StopSearch();
		}

		#region Worker

		private void ShowStatus(string Text)
		{
			Status.Panels[0].Text = Text;
		}

		private void FeedFound(RSSFeed Feed)
		{
			foreach (ListViewItem listed in listView1.Items)
				if (((RSSFeed)listed.Tag).XmlUrl.ToLower() == Feed.XmlUrl.ToLower())
					return;

			// Titles are HTML-decoded for display, so "Tom &amp; Jerry" shows as "Tom & Jerry".
			ListViewItem li = new ListViewItem(System.Web.HttpUtility.HtmlDecode(Feed.Title));
			li.SubItems.Add(Feed.XmlUrl);
			li.Tag = Feed;
			listView1.Items.Add(li);
		}

		private void SearchComplete()
		{
			ShowStatus("Search complete. " + listView1.Items.Count + " feeds found.");
		}

		private delegate void StatusHandler(string Text);
		private delegate void FeedHandler(RSSFeed Feed);

		/// <summary>
		/// Runs the locator on the worker thread and hands what it reports to the dialog's thread.
		/// </summary>
		private class SearchWorker
		{
			private SearchForFeeds form;
			private string url;

			public SearchWorker(SearchForFeeds Form, string Url)
			{
				form = Form;
				url = Url;
			}

			public void Run()
			{
				try
				{
					RSSFeedLocator locator = new RSSFeedLocator();
					locator.Searching += new RSSFeedLocator.FeedbackEventHandler(locator_Searching);
					locator.FeedFound += new RSSFeedLocator.FeedFoundEventHandler(locator_FeedFound);
					locator.Search(url);
					// This is queued only when Search returns normally. After an abort or a
					// failure, the status bar keeps the last "Searching:" text.
					form.BeginInvoke(new MethodInvoker(form.SearchComplete));
				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception ex)
				{
					// Other failures go only to debug output, and the dialog shows no error.
					System.Diagnostics.Debug.WriteLine(ex.ToString());
				}
			}

			private void locator_Searching(string Url)
			{
				// BeginInvoke posts the call without waiting. This means the dialog's controls are
				// changed only on the dialog's own thread.
				form.BeginInvoke(new StatusHandler(form.ShowStatus), new object[] {"Searching: " + Url});
			}

			private void locator_FeedFound(RSSFeed Feed)
			{
				form.BeginInvoke(new FeedHandler(form.FeedFound), new object[] {Feed});
			}
		}

		#endregion
	}
}
