/*
 * Holds a name-sorted, name-unique list of Expression wrappers built from a DTE expression list.
 * Items enter only through Add, which rejects a repeated name, and lookups by name scan the list
 * through FindItem. Dispose drops the list: Clear tolerates that, while other members expect the
 * list to be present.
 */
using System;
using System.Collections;
using IxdaNix;

namespace IxdaNix.IDE
{
	/// <summary>
	/// Summary description for Expressions.
	/// </summary>
	public class Expressions : ICollection
	{
		private ArrayList	items;

		private Expressions()
		{
		}

		internal Expressions(EnvDTE.Expressions list)
		{
			items = new ArrayList();

			foreach (EnvDTE.Expression item in list)
			{
				// If the source holds two items with the same Name, Add throws and the constructor
				// fails.
				Add(new Expression(item));
			}
			// Sorting uses Expression.CompareTo, which orders by Name, so names b, a, c become a,
			// b, c.
			items.Sort();
		}

		#region Dispose and Destructor

		internal bool IsDisposed
		{
			get
			{
				return (items == null);
			}
		}


		internal void Dispose()
		{
			if (!IsDisposed)
			{
				items = null;
			}
		}


		~Expressions()
		{
			Dispose();
		}
		#endregion

		#region ICollection implementation

		public int Count
		{
			get
			{
				return items.Count;
			}
		}


		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}


		public object SyncRoot
		{
			get
			{
				return items.SyncRoot;
			}
		}


		public void CopyTo(Array array, int index)
		{
			items.CopyTo(array, index);
		}


		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
		#endregion

		#region IList implementation
	
		public bool IsReadOnly
		{
			get
			{
				return items.IsReadOnly;
			}
		}


		#region Indexers
		public Expression this[int index]
		{
			get
			{
				return (Expression)items[index];
			}
		}

		/// <summary>
		/// Throws instead of returning null when the name is absent; Contains(string) tests first.
		/// </summary>
		public Expression this[string key]
		{
			get
			{
				Expression expr = FindItem(key);

				if (expr == null)
				{
					throw new IndexOutOfRangeException("The given key was not found in the list. Key = " + key);
				}

				return expr;
			}
		}
		#endregion


		/// <summary>
		/// Linear scan with exact, case-sensitive string equality; returns the first match, or
		/// null.
		/// </summary>
		private Expression FindItem(string name)
		{
			foreach (Expression item in items)
			{
				if (item.Name == name)
				{
					return item;
				}
			}

			return null;
		}


		/// <summary>
		/// Keeping names unique lets FindItem and Remove(string) stop at the first match.
		/// </summary>
		private void Add (Expression item)
		{
			if (FindItem(item.Name) != null)
			{
				throw new ArgumentException("This list already contains an item named " + item.Name, "item");
			}

			items.Add(item);
		}


		internal void Clear()
		{
			if (items != null)
			{
				while (items.Count > 0)
				{
					RemoveAt(0);
				}
			}
		}


		/// <summary>
		/// Adds each item of the other list here through Add, so a name already present throws
		/// ArgumentException, and the items added before it stay.
		/// </summary>
		internal void AppendFrom(Expressions list)
		{
			list.CopyTo(this);
		}


		/// <summary>
		/// Removes only the first item with that name; no match does nothing.
		/// </summary>
		public void Remove(string name)
		{
			for (int i = 0; i < items.Count; i++)
			{
				if (this[i].Name == name)
				{
					RemoveAt (i);
					return;
				}
			}
		}


		/// <summary>
		/// Works by name, so any item with the same name is removed, not necessarily this object.
		/// </summary>
		public void Remove(Expression item)
		{
			Remove (item.Name);
		}


		/// <summary>
		/// Errors such as a bad index are published through Globals.PublishError and not rethrown.
		/// </summary>
		internal void RemoveAt(int index)
		{
			try
			{
				items.RemoveAt(index);
			}
			catch (Exception e)
			{
				Globals.PublishError(e);
			}
		}

		/// <summary>
		/// Expression does not override Equals, so only the very same object matches.
		/// </summary>
		public bool Contains(Expression item)
		{
			return items.Contains(item);
		}

		public bool Contains(string name)
		{
			return (FindItem(name) != null);
		}


		internal void CopyTo(Expressions list)
		{
			foreach (Expression item in items)
			{
				list.Add(item);
			}
		}
		#endregion
	}
}
