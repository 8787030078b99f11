using System;
using System.Collections;
using System.IO;
using EnvDTE;
using IxdaNix.DOM;

using projItemsType = EnvDTE.ProjectItems;

namespace IxdaNix.DOM
{
	/// <summary>
	/// Wraps a project's automation item collection as a snapshot list of DOM items, sorted when
	/// built and looked up by name.
	/// </summary>
	public class ProjectItems : ICollection
	{
		#region Properties

		private ArrayList items;
		private projItemsType projectItems;
		private Project parentProject;

		private ProjectItems() {}

		internal ProjectItems( Project parentProject, projItemsType projectItems )
		{
			// On a new instance projectItems is still null, so IsDisposed is true and this call
			// does nothing.
			if( !IsDisposed ) Dispose();

			this.parentProject = parentProject;
			this.projectItems = projectItems;
			this.items = new ArrayList();
			// Items that GetInstance or Add reject, including a second item with the same name,
			// are skipped silently, so the list can hold fewer items than the project.
			foreach( EnvDTE.ProjectItem _item in projectItems )
			{
				try
				{
					this.Add( IxdaNix.DOM.ProjectItem.GetInstance( _item ) );
				}
				catch {}
			}
			// Sort uses each item's IComparable, so a ProjectItem type without it throws here.
			this.items.Sort();
		}

		internal bool IsDisposed
		{
			// Disposed means the automation collection was released; after that items is also null
			// and Count, indexers and enumeration throw.
			get { return projectItems == null; }
		}

		internal void Dispose()
		{
			if( !this.IsDisposed )
			{
				// Only references are dropped; the project's items themselves are not removed.
				this.items = null;
				this.projectItems = null;
			}
		}

		#endregion
		#region Destructor
		~ProjectItems()
		{
			this.Dispose();
		}
		#endregion

		#region ICollection
		#region Count
		public int Count
		{ get { return items.Count; } }
		#endregion
		#region IsSynchronized
		public bool IsSynchronized
		{	get { return false; }	}
		#endregion
		#region SyncRoot
		public object SyncRoot
		{
			get { return items.SyncRoot; }
		}
		#endregion
		#region CopyTo
		public void CopyTo(Array array, int index)
		{
			items.CopyTo( array, index );
		}
		#endregion
		#region GetEnumerator
		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
		#endregion
		#endregion

		#region IList

		#region IsReadOnly

		public bool IsReadOnly
		{ get { return items.IsReadOnly; } }

		#endregion

		#region Item
		/// <summary>
		/// Gets the element at the specified index in the list. Index uses zero-based numbering.
		/// </summary>
		/// <param name="index">The zero-based index of the element to get.</param>
		/// <returns>The element at the specified index in the list.</returns>
		/// <exception cref="System.ArgumentOutOfRangeException">index is out of range. </exception>
		public ProjectItem this[int index] 
		{
			get 
			{
				return (ProjectItem)(items[index]);
			}
		}

		private ProjectItem FindItem( string name )
		{
			foreach( ProjectItem item in items )
				if( item.Name == name ) return item;
			return null;
		}

		/// <summary>
		/// Gets the element with the specified name in the list.
		/// </summary>
		/// <param name="name">The string value of the name of the element to get.</param>
		/// <returns>The element with the specified name in the list.</returns>
		/// <exception cref="System.IndexOutOfRangeException">The element with the specified name is not present in the list. </exception>
		public ProjectItem this[string name]
		{
			get
			{
				ProjectItem item = FindItem( name );
				if( item != null ) return item;
				// A missing name throws rather than returning null; check Contains first to avoid
				// the exception.
				throw new System.IndexOutOfRangeException();
			}
		}
		#endregion
		#region Clear
		/// <summary>
		/// Removes all elements from the list.
		/// </summary>
		internal void Clear()
		{
			if( items != null )
			{
				// RemoveAt publishes and swallows its own errors, so this loop relies on each call
				// removing the first item to terminate.
				while( items.Count > 0 )
				{
					try
					{
						this.RemoveAt( 0 );
					}
					catch
					{
					}
				}
			}
		}
		#endregion
		#region Add
		/// <summary>
		/// Adds an item to the list.
		/// </summary>
		/// <param name="item">The item to add to the list.</param>
		/// <exception cref="System.ArgumentException">The list already contains an item with the same name. </exception>
		internal void Add( ProjectItem item )
		{
			// Names must be unique in the list, which the name indexer and Remove depend on.
			if( this.Contains( item.Name ) )
				throw new ArgumentException( "The list already contains an item with the name '" + item.Name + "'" );

			items.Add( item );
		}
		#endregion
		#region Remove
		/// <summary>
		/// Removes the first element with the specified name from the list.
		/// </summary>
		/// <param name="name">The name of the element to remove from the list.</param>
		public void Remove(string name)
		{
			// Only the first match is removed; names are unique anyway because of Add.
			for( int Index = 0; Index < items.Count; Index++ )
			{
				if( this[Index].Name == name )
				{
					this.RemoveAt( Index );
					break;
				}
			}
		}

		/// <summary>
		/// Removes the first occurrence of a specific element from the list.
		/// </summary>
		/// <param name="item">The item to remove from the list.</param>
		public void Remove(ProjectItem item)
		{
			this.Remove( item.Name );
		}
		#endregion
		#region RemoveAt
		/// <summary>
		/// Removes the element at the specified index of the list.
		/// </summary>
		/// <param name="index">The zero-based index of the element to remove.</param>
		internal void RemoveAt(int index)
		{
			try
			{
				// Removes only from this list, never from the project; an out-of-range index is
				// published instead of thrown.
				items.RemoveAt( index );
			}
			catch( Exception ex )
			{
				Globals.PublishError( ex );
			}
		}
		#endregion
		#region Contains
		/// <summary>
		/// Determines whether the list contains a specific item.
		/// </summary>
		/// <param name="item">The item to locate in the list.</param>
		/// <returns>true if the item is found in the list; otherwise, false.</returns>
		public bool Contains(ProjectItem item)
		{
			return items.Contains( item );
		}

		/// <summary>
		/// Determines whether the list contains an item with the specified name.
		/// </summary>
		/// <param name="name">The name of the item to locate in the list.</param>
		/// <returns>true if the item is found in the list; otherwise, false.</returns>
		public bool Contains(string name)
		{
			return this.FindItem( name ) != null;
		}
		#endregion

		#endregion

		#region CopyTo
		internal void CopyTo( ProjectItems list )
		{
			foreach( ProjectItem item in items )
			{
				// Add throws on a name already in the target list, leaving the copy partly done.
				list.Add( item );
			}
		}
		#endregion

		#region Parent

		public Project Project { get { return parentProject; } }

		#endregion

		#region AddFolder
		/// <summary>
		/// Adds a new folder to a project.
		/// </summary>
		/// <param name="folderName">The name of the folder. Must be a valid filename, not a relative or absolute path.</param>
		/// <returns>A ProjectItem object representing the newly created folder.</returns>
		public ProjectItem AddFolder( string folderName )
		{
			// None of the Add helpers update this list; the new item appears only in a newly built
			// ProjectItems.
			return ProjectItem.GetInstance(
				this.projectItems.AddFolder(folderName, "6BB5F8EF-4483-11D3-8BCF-00C04F8EC28C") );
		}
		#endregion
		#region AddFromDirectory
		/// <summary>
		/// Adds a new project item to a project from a directory.
		/// </summary>
		/// <param name="directory">The path that describes the directory.</param>
		/// <returns>A ProjectItem object representing the newly created project.</returns>
		public ProjectItem AddFromDirectory( string directory )
		{
			return ProjectItem.GetInstance( this.projectItems.AddFromDirectory(directory) );
		}
		#endregion
		#region AddFromFile
		/// <summary>
		/// Creates a new project item from an existing file.
		/// </summary>
		/// <param name="filename">The full path and file name of the new project item file.</param>
		/// <returns>A ProjectItem object representing the new project item.</returns>
		/// <see cref="AddFromFileText"/>
		public ProjectItem AddFromFile( string filename )
		{
			return ProjectItem.GetInstance( 
				this.projectItems.AddFromFile( filename ) );
		}
		#endregion
		#region AddFromFileText
		/// <summary>
		/// Creates a new project item and corresponding file from text.
		/// </summary>
		/// <param name="filename">The file name of the item being created.</param>
		/// <param name="Contents">The text contents of the file.</param>
		/// <param name="ReplaceIfExists">If true, any existing file is replaced.  If false and the file exists, an exception is thrown.</param>
		/// <returns>A ProjectItem object representing the new file item.</returns>
		public ProjectItem AddFromFileText( string filename, string Contents, bool ReplaceIfExists )
		{
			string shortFileName = Path.GetFileName( filename );

			// When the name exists and replacing is off, the existing item is returned and
			// Contents is ignored.
			if( this.Contains( shortFileName ) == true && ReplaceIfExists == false )
				return this[shortFileName];

			// Any directory in filename is dropped; the file is always written in the project's
			// local path, which is assumed to end with a separator.
			filename = this.parentProject.LocalPath + shortFileName;
			if( File.Exists( filename ) == true )
			{
				if( ReplaceIfExists == true )
				{
					File.Delete( filename );
				}
				else
				{
					throw new System.IO.FileLoadException(
						"The file already exists in the project directory", filename );
				}
			}
			StreamWriter writer = null;
			try
			{
				writer = File.CreateText( filename );
				// WriteLine adds a line break after Contents, so the file ends with one more
				// newline than given.
				writer.WriteLine( Contents );
			}
			finally
			{
				// Closed before the file is added so the project can read it.
				if( writer != null ) writer.Close();
			}

			return this.AddFromFile( filename );
		}
		#endregion
		#region AddFromFileCopy
		/// <summary>
		/// Creates a new project item by copying an existing project item file to a new directory.
		/// </summary>
		/// <param name="filename">Full path and name of the existing source file to be copied for the new ProjectItem object.</param>
		/// <returns>A ProjectItem object representing the new project item.</returns>
		public ProjectItem AddFromFileCopy( string filename )
		{
			return ProjectItem.GetInstance(
				this.projectItems.AddFromFileCopy(filename) );
		}
		#endregion
		#region AddFromTemplate
		/// <summary>
		/// Creates a new project item based on a template file and adds it to the project.
		/// </summary>
		/// <param name="filename">The full path and file name of the template project file.</param>
		/// <param name="name">The file name to use for the new project item.</param>
		/// <returns>A ProjectItem object representing the new project item.</returns>
		/// <remarks>This method is supported only for use with projects that are based on the VSProjectItem framework.</remarks>
		public ProjectItem AddFromTemplate( string filename, string name )
		{
			return ProjectItem.GetInstance( 
				this.projectItems.AddFromTemplate(filename, name) );
		}
		#endregion

	}
}
