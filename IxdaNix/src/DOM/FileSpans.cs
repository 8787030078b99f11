/*
 * Holds an ArrayList-backed list of FileSpan objects, created either empty or with one span per
 * code element in the collection's enumeration order. The list can be sorted and appended to
 * another list. Its mutators are internal, so outside code only reads it through ICollection and
 * the indexer.
 */
using System;
using System.Collections;

namespace IxdaNix.DOM
{
	public class FileSpans : ICollection
	{
		private ArrayList items;

		protected internal FileSpans() 
		{
			items = new ArrayList();
		}
		
		internal FileSpans(CodeElements elements) 
		{
			items = new ArrayList();
			foreach (CodeElement element in elements) 
			{
				this.Add(new FileSpan(element));
			}
		}

		internal bool IsDisposed 
		{
			get { return items == null;	}
		}

		internal void Dispose()
		{
			if (!this.IsDisposed) 
			{
				// Setting the list to null is what marks the collection disposed; the spans
				// themselves are left untouched.
				this.items = null;
			}
		}

		~FileSpans() 
		{
			Dispose();
		}
			
		public int Count 
		{
			get { return items.Count; }
		}

		public bool IsSynchronized 
		{
			get { return false; }
		}

		public object SyncRoot 
		{
			get { return items.SyncRoot; }
		}

		public void CopyTo(System.Array array, int index)
		{
			items.CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		public bool IsReadOnly 
		{
			get { return items.IsReadOnly; }
		}
		
		public FileSpan this[int index] 
		{
			get { return (FileSpan) items[index]; }
		}

		internal void Clear()
		{
			if (this.items != null) 
			{
				// Removes from the front one item at a time through RemoveAt, so any failure is
				// published rather than thrown.
				while (items.Count > 0) 
				{
					this.RemoveAt(0);
				}
			}
		}

		internal void Add(FileSpan item)
		{
			items.Add(item);
		}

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

		public bool Contains(FileSpan item)
		{
			return items.Contains(item);
		}

		/// <summary>
		/// Appends the same span objects to the target without clearing it first.
		/// </summary>
		internal void CopyTo(FileSpans list)
		{
			foreach (FileSpan span in items) 
			{
				list.Add(span);
			}
		}

		internal void Sort()
		{
			// ArrayList.Sort uses the default comparer, so the order comes from the spans'
			// IComparable implementation.
			items.Sort();
		}
	}
}
