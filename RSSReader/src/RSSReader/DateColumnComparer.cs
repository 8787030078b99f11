/*
 * Orders two cells by date, accepting DateTime values or strings read with DateTime.Parse; if
 * either side is neither type, the pair counts as equal (0).
 */
using System.Collections;
using System;

namespace RSSReader {
	/// <summary>
	/// Used by SubscriptionListView and FeedListView to sort by date/time.
	/// </summary>
	public class DateColumnComparer : IComparer {
 		public int Compare(object x, object y) {
			DateTime dateCell1;
			
			if (x is DateTime)
				dateCell1 = (DateTime)x;
			else if (x is string)
				dateCell1 = DateTime.Parse((string)x);
			else 
				return 0;

			DateTime dateCell2;

			if (y is DateTime)
				dateCell2 = (DateTime)y;
			else if (y is string)
				dateCell2 = DateTime.Parse((string)y);
			else 
				return 0;

			// A negative result means the first date is earlier, so ascending order puts older
			// dates first.
			return dateCell1.CompareTo(dateCell2);
		}
	}
}
