/*
 * Lists search results in a details view and reports the chosen result's RSSItem through
 * ItemSelected. Setting SearchResults rebuilds every row and stores each row's RSSItem in its Tag;
 * the selection handler reads that Tag back to raise the event.
 */
namespace RSSReader.Controls
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using RSSReader.RSS;

	// A control that lists the items found by a search of the cached feeds, best match first
	public class SearchResultsView : System.Windows.Forms.UserControl
	{
		#region Event Handling

		public delegate void ItemSelectedHandler(object sender, RSSItem item);

		/// <summary>
		/// Raised when a result is selected, with the RSSItem it stands for.
		/// </summary>
		public event ItemSelectedHandler ItemSelected;

		#endregion

		#region Minutia
		private System.Windows.Forms.ListView lvwResults;
		private System.Windows.Forms.ColumnHeader chRank;
		private System.Windows.Forms.ColumnHeader chTitle;
		private System.Windows.Forms.ColumnHeader chFeed;
		private System.Windows.Forms.ColumnHeader chDate;
		private System.ComponentModel.IContainer components = null;
		#endregion

		private FeedSearchResults searchResults;

		#region Contruction / Initialization
		public SearchResultsView()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if( disposing )
				if(components != null)
					components.Dispose();

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.lvwResults = new System.Windows.Forms.ListView();
			this.chRank = new System.Windows.Forms.ColumnHeader();
			this.chTitle = new System.Windows.Forms.ColumnHeader();
			this.chFeed = new System.Windows.Forms.ColumnHeader();
			this.chDate = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// lvwResults
			// 
			this.lvwResults.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						 this.chRank,
																						 this.chTitle,
																						 this.chFeed,
																						 this.chDate});
			this.lvwResults.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvwResults.FullRowSelect = true;
			this.lvwResults.HideSelection = false;
			this.lvwResults.LabelWrap = false;
			this.lvwResults.MultiSelect = false;
			this.lvwResults.Name = "lvwResults";
			this.lvwResults.TabIndex = 0;
			this.lvwResults.View = System.Windows.Forms.View.Details;
			this.lvwResults.SelectedIndexChanged += new System.EventHandler(this.lvwResults_SelectedIndexChanged);
			// 
			// chRank
			// 
			this.chRank.Text = "Matches";
			this.chRank.Width = 60;
			// 
			// chTitle
			// 
			this.chTitle.Text = "Title";
			this.chTitle.Width = 280;
			// 
			// chFeed
			// 
			this.chFeed.Text = "Feed";
			this.chFeed.Width = 160;
			// 
			// chDate
			// 
			this.chDate.Text = "Date";
			this.chDate.Width = 117;
			// 
			// SearchResultsView
			// 
			this.Controls.Add(this.lvwResults);
			this.Name = "SearchResultsView";
			this.Size = new System.Drawing.Size(520, 200);
			this.ResumeLayout(false);

		}
		#endregion

		#region Properties
		/// <summary>
		/// Setting the results fills the list, one row per item found, in the order of the
		/// results.
		/// </summary>
		public FeedSearchResults SearchResults
		{
			get {return searchResults;}
			set
			{
				searchResults = value;
				// EndUpdate sits in the finally block, so the list redraws even after the early
				// return for null or an exception.
				this.lvwResults.BeginUpdate();
				try
				{
					this.lvwResults.Items.Clear();
					// A null value leaves the list empty, and the getter then returns null.
					if (value == null)
						return;
					foreach (FeedSearchResult result in value.Results)
					{
						// Results that are not RSSItems get no row, so there can be fewer rows
						// than results.
						RSSItem item = result.SearchResult as RSSItem;
						if (item == null)
							continue;
						ListViewItem row = new ListViewItem(result.MatchCount.ToString());
						row.SubItems.Add(StripHtml.Strip(System.Web.HttpUtility.HtmlDecode(item.Title)));
						// An item with no Parent shows an empty Feed column.
						row.SubItems.Add(item.Parent != null ? System.Web.HttpUtility.HtmlDecode(item.Parent.Title) : "");
						row.SubItems.Add(item.DatePublished.ToShortDateString() + " " + item.DatePublished.ToShortTimeString());
						row.Tag = item;
						this.lvwResults.Items.Add(row);
					}
				}
				finally
				{
					this.lvwResults.EndUpdate();
				}
			}
		}
		#endregion

		#region Event Handlers
		private void lvwResults_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Clearing the list in the setter also raises this event, with nothing selected; no
			// ItemSelected is raised then.
			if (this.lvwResults.SelectedItems.Count == 0)
				return;

			RSSItem item = this.lvwResults.SelectedItems[0].Tag as RSSItem;
			if (item != null && ItemSelected != null)
				ItemSelected(this, item);
		}
		#endregion
	}
}
