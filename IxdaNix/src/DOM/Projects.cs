using System;
using System.Collections;

namespace IxdaNix.DOM
{
	/// <summary>
	/// 	This class represents a collection of Project (plural) elements. This is like the projects collection in 
	/// 	Visual Basic.NET with the exception that it does extend Collection and not implement the ICollection interface.  
	/// 	It also returns IxdaNix.DOM.Project elements rather than the EnvDTE.Project interface objects.
	/// 
	/// 	It's state is tied to the underlying 'Projects collection' maintained by the environment.  So if you add an item to
	/// 	the underlying Projects collection that item will appear in this collection.  The same thing applies for removal of 
	/// 	items.  If you remove an item here, the env will remove the element from the Projects collection.
	/// </summary>
	public class Projects : ICollection
	{
		#region THOU SHALT NOT EAT OF THY API
		// Properties
		public int Count { get { return items.Count; } }
		public bool IsSynchronized { get { return false; } }
		public object SyncRoot { get { return items.SyncRoot; } }
		public void CopyTo( System.Array array, int index ) { items.CopyTo(array, index); }
		/// <summary>
		/// Enumerates a snapshot built at construction time, holding IxdaNix.DOM.Project
		/// wrappers rather than EnvDTE objects.
		/// </summary>
		public IEnumerator GetEnumerator() { return items.GetEnumerator(); }

		// IList
		public bool IsReadOnly{ get{ return items.IsReadOnly; } }
		public Project this[int index]{ get{ return (Project) items[index]; } }
		/// <summary>
		/// Finds an item in the list with a specified name
		/// </summary>
		/// <param name="name">The name to search for</param>
		private Project FindItem( string name )
		{
			foreach( Project val in items )
			{
				// Names are compared with case-sensitive ordinal equality, unlike the
				// case-insensitive lookups in ProjectItem.
				if( val.Name == name )
					return val;
			}
			return null;
		}
		public Project this[string name]
		{
			get
			{
				Project item = FindItem( name );
				if( item != null )
					return item;
				// An unknown name throws instead of returning null; use Contains first to test.
				throw new System.IndexOutOfRangeException();
			}
		}
		internal void Clear()
		{
			if( this.items != null )
			{
				while( items.Count > 0 )
					this.RemoveAt( 0 );
			}
		}
		internal void Add( Project project )
		{
			// Project names must be unique within the list; a duplicate name throws
			// ArgumentException.
			if( Contains( project.Name ) )
				throw new System.ArgumentException( "The list already contains a project with the name '" + project.Name + "'" );
			items.Add( project );
		}
		/// <summary>
		/// Removes an item by name from the list.
		/// </summary>
		/// <param name="name">The name of the project to remove.</param>
		public void Remove( string name )
		{
			for( int i = 0; i < items.Count; i++ )
			{
				if( this[i].Name == name )
				{
					// Only the first project with a matching name is removed; an unknown name is
					// ignored.
					this.RemoveAt( i );
					return;
				}
			}
		}
		public void Remove( Project project )
		{
			this.Remove( project.Name );
		}
		internal void RemoveAt( int index )
		{
			try
			{
				// Out-of-range indexes are published as errors rather than thrown.
				items.RemoveAt( index );
			}
			catch( Exception e )
			{
				IxdaNix.Globals.PublishError( e );
			}
		}
		public bool Contains( Project project )
		{
			return items.Contains( project );
		}
		public bool Contains( string name )
		{
			return ( FindItem( name ) != null );
		}
		internal void CopyTo( Projects list )
		{
			foreach( Project p in items )
				list.Add( p );
		}
		#endregion

		#region Private stuff
		private System.Collections.ArrayList items;
		private EnvDTE.Projects projects;
		
		/// <summary>
		/// Private constructor - don't allow siblings to build this class.
		/// </summary>
		private Projects()
		{
		}
		internal Projects( EnvDTE.Projects projects )
		{
			items = new ArrayList();
			this.projects = projects;
			// The list is filled once from the IDE collection at construction, each entry taken
			// from the shared Project instance cache.
			foreach( EnvDTE.Project p in projects )
				this.Add( Project.GetInstance( p ) );
		}
		internal bool IsDisposed
		{
			get
			{
				return projects == null;
			}
		}
		internal void Dispose()
		{
			if( !IsDisposed )
			{
				// After disposal items is null, so Count, indexers and enumeration throw
				// NullReferenceException.
				items = null;
				projects = null;
			}
		}
		~Projects()
		{
			Dispose();
		}
		#endregion

	}
}
