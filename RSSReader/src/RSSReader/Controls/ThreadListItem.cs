using System;
using System.Windows.Forms;

namespace RSSReader.Controls
{
	/// <summary>
	/// A list row that can hold child rows (an item's comments). The child rows are in the list
	/// only while the row is expanded, right below it and indented one level deeper.
	/// </summary>
	public class ThreadListItem : ListViewItem
	{
		private ListViewItemCollection items;
		private bool expanded = false;
		private bool hasChildItems = false;
		private int indentLevel = 0;

		public event EventHandler ExpandedChanged;

		public ThreadListItem(string Text) : base(Text)
		{
			items = new ListViewItemCollection(this);
		}

		/// <summary>
		/// The child rows. A row added while this row is expanded and listed shows at once.
		/// </summary>
		public ListViewItemCollection Items
		{
			get{ return items; }
		}

		/// <summary>
		/// Whether the row offers to expand; the list shows the +/- glyph for it.
		/// </summary>
		public bool HasChildItems
		{
			get{ return hasChildItems; }
			set{ hasChildItems = value; }
		}

		/// <summary>
		/// How deep the row sits in its thread; top-level rows are at 0.
		/// </summary>
		public int IndentLevel
		{
			get{ return indentLevel; }
			set
			{
				indentLevel = value;
				IndentCount = value;
			}
		}

		/// <summary>
		/// Expanding puts the child rows into the list, collapsing takes them (and theirs) out.
		/// ExpandedChanged is raised after either.
		/// </summary>
		public bool Expanded
		{
			get{ return expanded; }
			set
			{
				if (expanded == value)
					return;
				expanded = value;
				if (expanded)
				{
					if (ListView != null)
					{
						int index = Index + 1;
						foreach (ListViewItem child in items)
							if (child is ThreadListItem)
								index = ((ThreadListItem)child).InsertInto(ListView, index);
					}
				}
				else
					HideChildItems();

				if (ExpandedChanged != null)
					ExpandedChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Removing a row takes its child rows out of the list with it.
		/// </summary>
		public override void Remove()
		{
			HideChildItems();
			if (ListView != null)
				base.Remove();
		}

		private void HideChildItems()
		{
			foreach (ListViewItem child in items)
				if (child.ListView != null)
					child.Remove();
		}

		/// <summary>
		/// Inserts this row at the index, followed by its child rows when it is expanded, and
		/// gives back the index after the last row inserted.
		/// </summary>
		private int InsertInto(ListView list, int index)
		{
			list.Items.Insert(index++, this);
			if (expanded)
				foreach (ListViewItem child in items)
					if (child is ThreadListItem)
						index = ((ThreadListItem)child).InsertInto(list, index);
			return index;
		}

		/// <summary>
		/// The number of rows listed below this one that belong to its thread.
		/// </summary>
		private int ListedChildRows()
		{
			int count = 0;
			foreach (ListViewItem child in items)
			{
				if (child.ListView == null)
					continue;
				count++;
				if (child is ThreadListItem)
					count += ((ThreadListItem)child).ListedChildRows();
			}
			return count;
		}

		internal void ChildAdded(ListViewItem child)
		{
			if (child is ThreadListItem)
				((ThreadListItem)child).IndentLevel = indentLevel + 1;
			if (expanded && ListView != null && child.ListView == null)
			{
				int index = Index + 1 + ListedChildRows();
				if (child is ThreadListItem)
					((ThreadListItem)child).InsertInto(ListView, index);
				else
					ListView.Items.Insert(index, child);
			}
		}
	}
}
