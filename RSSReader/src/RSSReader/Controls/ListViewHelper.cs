using System;
using System.Drawing;
using System.Windows.Forms;

namespace RSSReader.Controls
{
	public class ListViewHelper
	{
		private const string ASCENDING_MARK = " \u25B2";
		private const string DESCENDING_MARK = " \u25BC";

		private ListViewHelper()
		{
		}

		/// <summary>
		/// The row whose state image (the +/- glyph at the left of the row, before its icon) lies
		/// under the point, or null.
		/// </summary>
		public static ListViewItem StateImageHitTest(ListView View, Point Location)
		{
			if (View.StateImageList == null)
				return null;
			ListViewItem item = View.GetItemAt(Location.X, Location.Y);
			if (item == null || item.StateImageIndex < 0)
				return null;

			Rectangle icon = item.GetBounds(ItemBoundsPortion.Icon);
			int width = View.StateImageList.ImageSize.Width;
			Rectangle state = new Rectangle(icon.Left - width, icon.Top, width, icon.Height);
			// Mono draws no state images and leaves them no room before the icon: there the
			// icon stands in for the glyph.
			if (state.Left < item.GetBounds(ItemBoundsPortion.Entire).Left)
				state = icon;
			if (state.Contains(Location))
				return item;
			return null;
		}

		/// <summary>
		/// Marks the sorted column's header with an arrow for the order, and clears the mark from
		/// the other headers.
		/// </summary>
		public static void ShowSortIndicator(ListView View, int Column, SortOrder Order)
		{
			for (int i = 0; i < View.Columns.Count; i++)
			{
				ColumnHeader header = View.Columns[i];
				string text = header.Text;
				if (text.EndsWith(ASCENDING_MARK) || text.EndsWith(DESCENDING_MARK))
					text = text.Substring(0, text.Length - ASCENDING_MARK.Length);
				if (i == Column && Order == SortOrder.Ascending)
					text = text + ASCENDING_MARK;
				else if (i == Column && Order == SortOrder.Descending)
					text = text + DESCENDING_MARK;
				if (header.Text != text)
					header.Text = text;
			}
		}
	}
}
