using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace RSSReader.OPML
{
	/// <summary>
	/// A collection of OPMLNodes
	/// </summary>
	public class OPMLNodeCollection : ICollection
	{
		/// <summary>
		/// Delegate declaration for event handlers handling feed modification
		/// </summary>
		public delegate void OPMLNodeCollectionChangedEventHandler( object sender, OPMLNode value );

		/// <summary>
		/// Delegate declaration for event handlers handling Clear() calls.
		/// </summary>
		public delegate void OPMLNodeCollectionClearedEventHandler( object sender );

		/// <summary>
		/// Wraps an ArrayList and raises events around each change. InsertComplete is how the
		/// owning file or category sets Parent and Collection on added nodes.
		/// </summary>
		private ArrayList items;
		/// <summary>
		/// Bumped on every Add, Remove, Insert and Clear, but not on Sort.
		/// </summary>
		private int listVersion;

		/// <summary>
		/// Creates a new collection from an empty ArrayList.
		/// </summary>
		public OPMLNodeCollection()
		{
			items = new ArrayList();
			listVersion = 0;
		}

		/// <summary>
		/// Provides a measure for cross-reference integrity.
		/// </summary>
		internal int Version
		{
			get { return listVersion; }
		}
		
		/// <summary>
		/// Gets the immediate number of child nodes in this list.
		/// </summary>
		public virtual int Count
		{
			get { return items.Count; }
		}

		/// <summary>
		/// Returns whether the underlying arraylist is synchronized.
		/// </summary>
		public virtual bool IsSynchronized
		{
			get { return items.IsSynchronized; }
		}

		/// <summary>
		/// Returns the SyncRoot of the underlying arraylist.
		/// </summary>
		public virtual object SyncRoot
		{
			get { return items.SyncRoot; }
		}

		/// <summary>
		/// Provides access to the OPMLNode in the current collection
		/// specified by the given zero-based index.
		/// </summary>
		public virtual OPMLNode this[ int index ]
		{
			get { return (OPMLNode) items[ index ]; }
		}

		/// <summary>
		/// Event that is fired just before the underlying arraylist
		/// is modified.
		/// </summary>
		internal event OPMLNodeCollectionChangedEventHandler Inserting;

		/// <summary>
		/// Event that is fired after the underlying arraylist is modified.
		/// </summary>
		internal event OPMLNodeCollectionChangedEventHandler InsertComplete;

		/// <summary>
		/// Event that is fired immediately prior to removing a value from the
		/// underlying arraylist.
		/// </summary>
		internal event OPMLNodeCollectionChangedEventHandler Removing;

		/// <summary>
		/// Event that is fired after a value is removed from the underlying arraylist.
		/// </summary>
		internal event OPMLNodeCollectionChangedEventHandler RemoveComplete;

		/// <summary>
		/// Event that is fired immediately before the underlying arraylist is cleared.
		/// </summary>
		internal event OPMLNodeCollectionClearedEventHandler Clearing;

		/// <summary>
		/// Event that is fired immediately after the underlying arraylist is cleared.
		/// </summary>
		internal event OPMLNodeCollectionClearedEventHandler ClearComplete;

		/// <summary>
		/// Increments the underlying list version counter.
		/// </summary>
		private void IncrementVersion()
		{
			listVersion++;
		}

		/// <summary>
		/// Provides an IEnumerator for browsing the list's contents.
		/// </summary>
		public virtual IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		/// <summary>
		/// Copies the contents of the current list into the specified
		/// array and the index within that array.
		/// </summary>
		public virtual void CopyTo( Array array, int index )
		{
			items.CopyTo( array, index );
		}

		/// <summary>
		/// Adds the specified node to the end of the current
		/// List and returns the index of the added item.
		/// </summary>
		public virtual int Add( OPMLNode value )
		{
			if( Inserting != null )
				Inserting( this, value );

			IncrementVersion();
			// InsertComplete fires after the item is in the list. A node added to two collections
			// ends up pointing at the last one.
			int i = items.Add( value );

			if( InsertComplete != null )
				InsertComplete( this, value );

			return i;
		}

		/// <summary>
		/// Removes the specified node from the List.
		/// </summary>
		public virtual void Remove( OPMLNode value )
		{
			if( Removing != null )
				Removing( this, value );

			IncrementVersion();
			// ArrayList.Remove drops only the first reference match and does nothing if the value
			// is absent. The version bump and events happen either way.
			items.Remove( value );

			if( RemoveComplete != null )
				RemoveComplete( this, value );
		}

		/// <summary>
		/// Removes the item at the specified index from the List.
		/// </summary>
		public virtual void RemoveAt( int index )
		{
			// Goes through Remove so the events fire. If the same node appears twice, the first
			// occurrence is removed, not necessarily this index.
			OPMLNode value = (OPMLNode) items[ index ];
			Remove( value );
		}

		/// <summary>
		/// Inserts an OPMLNode into the current list at the given index.
		/// </summary>
		public virtual void Insert( int index, OPMLNode value )
		{
			if( Inserting != null )
				Inserting( this, value );

			IncrementVersion();
			items.Insert( index, value );

			if( InsertComplete != null )
				InsertComplete( this, value );
		}

		/// <summary>
		/// Determines whether the list contains a specific value.
		/// </summary>
		public virtual bool Contains( OPMLNode value )
		{
			return items.Contains( value );
		}

		/// <summary>
		/// Removes all values from the list.
		/// </summary>
		public virtual void Clear()
		{
			if( Clearing != null )
				Clearing( this );

			IncrementVersion();
			items.Clear();

			if( ClearComplete != null )
				ClearComplete( this );
		}

		/// <summary>
		/// Creates a duplicate of the current object.
		/// </summary>
		public virtual OPMLNodeCollection Clone()
		{
			// A shallow copy: it shares the node objects and has no event handlers, so adding to
			// it does not reparent anything.
			OPMLNodeCollection clone = new OPMLNodeCollection();
			clone.items = (ArrayList) items.Clone();
			clone.listVersion = listVersion;
			return clone;
		}
		
		public void Sort()
		{
			// Uses OPMLNode.CompareTo and raises no events. ArrayList.Sort is not stable, so nodes
			// with equal compare strings may swap places.
			items.Sort();
		}
	}
}
