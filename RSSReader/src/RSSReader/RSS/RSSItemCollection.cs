using System.Collections;

namespace RSSReader.RSS
{
	/// <summary><para>List of RssItems</para></summary>
	/// <seealso cref="RSSFeed">RssFeed.Items</seealso>
	/// <seealso cref="RSSItem">RssItem Comments</seealso>
	public class RSSItemCollection : ICollection, IEnumerable
	{
		private ArrayList items;
		/// <summary>
		/// Version is raised on every Add, Remove, Insert and Clear, so holders can tell that the
		/// list changed since they last looked.
		/// </summary>
		private int listVersion;

		internal RSSItemCollection()
		{
			items = new ArrayList();
			listVersion = 0;
		}

		private void IncrementVersion()
		{
			listVersion = listVersion + 1;
		}
		
		internal int Version {
			get{return listVersion;}
		}

		/// <summary>Gets the number of items in the collection</summary>
		public virtual int Count
		{
			get{return items.Count;}
		}

		/// <summary>IsSynchronized value from internal ArrayList</summary>
		public virtual bool IsSynchronized
		{
			get{return items.IsSynchronized;}
		}

		/// <summary>SyncRoot value from internal ArrayList</summary>
		public virtual object SyncRoot
		{
			get{return items.SyncRoot;}
		}

		/// <summary>Indexer into internal list of items</summary>
		public virtual RSSItem this[int index] 
		{
			get
			{
				return (RSSItem)(items[index]);
			}
		}

		/// <summary>Retrieves an enumerator</summary>
		public virtual IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		/// <summary>Copies colleciton to another array</summary>
		public virtual void CopyTo(System.Array array, int index)
		{
			items.CopyTo(array, index);
		}

		/// <summary>Adds an item to the collection</summary>
		public virtual int Add(RSSItem value)
		{
			IncrementVersion();
			return items.Add(value);
		}

		/// <summary>Removes an item from the collection</summary>
		public virtual void Remove(RSSItem value)
		{
			IncrementVersion();
			items.Remove(value);
		}

		/// <summary>Removes an item at the specified index</summary>
		public virtual void RemoveAt(int index)
		{
			// This routes through Remove, which removes the first item equal to this one, so the
			// version is bumped in one place.
			this.Remove((RSSItem)items[index]);
		}

		/// <summary>Inserts an item at the specified index</summary>
		public virtual void Insert(int index, RSSItem value)
		{
			IncrementVersion();
			items.Insert(index, value);
		}

		/// <summary>Determines if value is contained within collection</summary>
		public virtual bool Contains(RSSItem value)
		{
			return items.Contains(value);
		}

		/// <summary>Clears collection</summary>
		public virtual void Clear()
		{
			IncrementVersion();
			items.Clear();
		}

		/// <summary>Creates a copy with its own value members</summary>
		public virtual RSSItemCollection Clone()
		{
			// The copy is shallow: both collections share the same RSSItem objects, and only the
			// list itself is copied.
			RSSItemCollection clone = new RSSItemCollection();
			clone.items = (ArrayList)(this.items.Clone());
			clone.listVersion = listVersion;
			return clone;
		}

		/// <summary>
		/// Each item stores its own sort field and order because ArrayList.Sort uses
		/// RSSItem.CompareTo, so these have to be set on every item before sorting.
		/// </summary>
		internal void Sort(ItemSortField SortField, ItemSortOrder SortOrder)
		{
			foreach(RSSItem item in items)
			{
				item.SortField = SortField;
				item.SortOrder = SortOrder;
			}

			items.Sort();

			// Reading Comments can load the comment feed from cache, so sorting may fill in
			// comment feeds that were never loaded.
			foreach(RSSItem item in items)
				if (item.Comments != null)
					item.Comments.Sort(SortField, SortOrder);
		}
	}
}
