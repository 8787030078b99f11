using System;
using System.Collections;
using System.Windows.Forms;

namespace RSSReader.Controls
{
	/// <summary>
	/// A list of rows that belongs to no ListView: the child rows of a ThreadListItem, or a copy
	/// of a list's rows.
	/// </summary>
	public class ListViewItemCollection : IEnumerable
	{
		private ArrayList items = new ArrayList();
		private ThreadListItem owner = null;

		public ListViewItemCollection()
		{
		}

		internal ListViewItemCollection(ThreadListItem Owner)
		{
			owner = Owner;
		}

		public int Count
		{
			get{ return items.Count; }
		}

		public int Add(ListViewItem Item)
		{
			int index = items.Add(Item);
			if (owner != null)
				owner.ChildAdded(Item);
			return index;
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}
}
