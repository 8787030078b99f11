using System.Collections;
using System;

namespace RSSReader {
	/// <summary>
	/// Used by SubscriptionListView and FeedListView to sort by column that 
	/// contains an integer value.
	/// </summary>
	public class IntColumnComparer : IComparer {
 		/// <summary>
 		/// Strings go through Int32.Parse, which throws on non-numeric text. Any other type
 		/// compares equal to everything.
 		/// </summary>
 		public int Compare(object x, object y) {
			int cell1;
			
			if (x is int)
				cell1 = (int)x;
			else if (x is string)
				cell1 = Int32.Parse((string)x);
			else 
				return 0;

			int cell2;

			if (y is int)
				cell2 = (int)y;
			else if (y is string)
				cell2 = Int32.Parse((string)y);
			else 
				return 0;

			return cell1.CompareTo(cell2);
		}
	}
}
