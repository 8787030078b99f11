using System;
using System.Windows.Forms;
using System.Collections;


namespace RSSReader.Controls
{
	/// <summary>
	/// Sorts a ListView by the clicked column. A second click on the same column reverses the
	/// order. Columns without a custom comparer compare their text case-insensitively.
	/// </summary>
	public class ListViewSortHelper : IComparer
	{
		public event EventHandler BeforeSort;
		public event EventHandler AfterSort;


		private int ColumnToSort = 0; // the column number the user selected the sort by
		private SortOrder OrderOfSort = SortOrder.Ascending; // the order in which the user wanted the columns sorted
		ListView view;
		Hashtable customComparers; // used to sort a given column with the specified comparer;

		private ListViewSortHelper() {}
		public ListViewSortHelper(ListView view)
		{
			ColumnToSort = 0;
			OrderOfSort = SortOrder.None;
			customComparers = new Hashtable();

			this.view = view;
			// Registers itself as the view's sorter and click handler, so creating one is enough
			// to attach it.
			view.ListViewItemSorter = this;
			view.ColumnClick += new ColumnClickEventHandler(view_ColumnClick);
		}

		private IComparer GetComparer(int columnIndex)
		{
			if (!customComparers.ContainsKey(columnIndex) || customComparers[columnIndex] == null)
				return new CaseInsensitiveComparer();
			else
				return (IComparer)customComparers[columnIndex];
		}

		// compare two listview items - used during sorting
		public int Compare(object x, object y)
		{
			ListViewItem item1 = (ListViewItem)x;
			ListViewItem item2 = (ListViewItem)y;

			// Threaded items keep their order (returning 0) unless both are top-level. Replies are
			// never reordered relative to each other, and items missing the sort column, threaded
			// or not, also compare as equal.
			if (item1.SubItems.Count <= SortColumn || item2.SubItems.Count <= SortColumn)
				return 0;
			if (item1 is ThreadListItem && item2 is ThreadListItem) {
				// handle threads
				int level1 = ((ThreadListItem)item1).IndentLevel;
				int level2 = ((ThreadListItem)item2).IndentLevel;

				if (level1 != level2)
					return 0;
				if (level1 > 0 || level2 > 0)
					return 0;
			}

			IComparer comp = GetComparer(ColumnToSort);
			int rc = comp.Compare(item1.SubItems[ColumnToSort].Text, item2.SubItems[ColumnToSort].Text);

			if (OrderOfSort == SortOrder.Ascending)
				return rc;
			else if (OrderOfSort == SortOrder.Descending)
				return -rc;
			else
				return 0;
		}

		// column to sort property
		public int SortColumn
		{
			get { return ColumnToSort; }
			set { ColumnToSort = value; }
		}

		// sort order property
		public SortOrder Order
		{
			get { return OrderOfSort; }
			set { OrderOfSort = value; }
		}

		public void SetColumnComparer(int ColumnIndex, IComparer Comparer)
		{
			// Storing null for a column restores the default case-insensitive comparison.
			customComparers[ColumnIndex] = Comparer;
		}

		public void SortOnColumn(int column)
		{
			// Acts like a user click, so calling it for the current column reverses the direction.
			view_ColumnClick(view, new ColumnClickEventArgs(column));
		}

		// event handler for column click
		private void view_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			if (BeforeSort != null)
				BeforeSort(sender, EventArgs.Empty);

			// From the initial None state, the first click on column 0 gives Ascending, because
			// any order other than Ascending switches to Ascending.
			if (e.Column == SortColumn) {
				// reverse the current sort direction for this column
				if (Order == SortOrder.Ascending) {
					Order = SortOrder.Descending;
				} else {
					Order = SortOrder.Ascending;
				}
			}
			else {
				// sort by a new column
				SortColumn = e.Column;
				Order = SortOrder.Ascending;
			}
		
			ListViewHelper.ShowSortIndicator(view, SortColumn, Order);

			view.Sort();

			if (view.SelectedItems.Count > 0)
				view.SelectedItems[0].EnsureVisible();

			if (AfterSort != null)
				AfterSort(sender, EventArgs.Empty);
		}
	}
}
