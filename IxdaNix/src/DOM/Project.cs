using System;
using System.IO;
using System.Collections;

namespace IxdaNix.DOM
{
	/// <summary>
	/// 	This represents a project.  It has a collection of ProjectItem (singular) elements.
	/// </summary>
	public class Project
	{
		/// <summary>
		/// Cache of wrappers keyed by the underlying EnvDTE project, so each IDE project maps to
		/// one shared Project instance.
		/// </summary>
		private static Hashtable instances;
		
		#region THOU SHALT NOT EAT OF THY API
		#region Static Elements
		static Project()
		{
			instances = new Hashtable();
		}
		/// <summary>
		/// Returns the cached wrapper or creates and caches one; unlike ProjectItem, a null project
		/// is not rejected here.
		/// </summary>
		internal static Project GetInstance( EnvDTE.Project project )
		{
			Project ret = (Project) instances[ project ];
			if( ret == null )
			{
				ret = new Project( project );
				Project.TrackInstance( ret );
			}
			return ret;
		}
		private static void TrackInstance(Project instance)
		{
			if( !instances.ContainsKey( instance.project ) )
				instances.Add( instance.project, instance );
		}
		private static void RemoveInstance(Project instance)
		{
			// Only its own entry: a wrapper dropped by OnRemoved must not evict a newer one.
			if( instances[ instance.project ] == instance )
				instances.Remove( instance.project );
		}
		#endregion
		#region Events
		/// <summary>
		/// The delegate prototype event sink for the ProjectRenamed event.
		/// </summary>
		public delegate void ProjectRenamedEventHandler( Project sender, string oldName );
		/// <summary>
		/// The delegate prototype event sink for the ItemAdded, ItemRemoved events
		/// </summary>
		public delegate void ProjectItemEventHandler( Project sender, ProjectItem item );
		/// <summary>
		/// The delegate prototype event sink for the ItemRenamed event
		/// </summary>
		public delegate void ProjectItemRenamedEventHandler( Project sender, ProjectItem item, string OldName );

		/// <summary>
		/// An event that is raised when the project file has been renamed
		/// </summary>
		public event ProjectRenamedEventHandler ProjectRenamed;
		/// <summary>
		/// An event that is raised when the project has been removed from the containing solution.
		/// </summary>
		public event EventHandler ProjectRemoved;
		/// <summary>
		/// An event that is raised when a ProjectItem has been added to the project.
		/// </summary>
		public event ProjectItemEventHandler ItemAdded;
		/// <summary>
		/// An event that is raised when a ProjectItem has been removed from the project.
		/// </summary>
		public event ProjectItemEventHandler ItemRemoved;
		/// <summary>
		/// An event that is raised when a ProjectItem in the project has been renamed.
		/// </summary>
		public event ProjectItemRenamedEventHandler ItemRenamed;
		#endregion
		#region Interaction
		internal void OnItemAdded( ProjectItem item )
		{
			try
			{
				if( ItemAdded != null )
					ItemAdded( this, item );
			}
			catch
			{
			}
		}
		internal void OnItemRemoved( ProjectItem item )
		{
			try
			{
				if( ItemRemoved != null )
					ItemRemoved( this, item );
			}
			catch
			{
			}
		}
		internal void OnItemRenamed( ProjectItem item, string OldName )
		{
			try
			{
				if( ItemRenamed != null )
					ItemRenamed( this, item, OldName );
			}
			catch
			{
			}
		}
		internal void OnProjectRenamed( string oldName )
		{
			try
			{
				if( ProjectRenamed != null )
					ProjectRenamed( this, oldName );
			}
			catch
			{
			}
		}
		internal void OnRemoved()
		{
			try
			{
				// The wrapper leaves the cache before handlers run, so a later lookup builds a
				// fresh wrapper; handler exceptions are swallowed.
				RemoveInstance( this );
				if( ProjectRemoved != null )
					ProjectRemoved( this, EventArgs.Empty );
			}
			catch
			{
			}
		}
		#endregion
		// user-accessible properties
		#region Public Properties
		/// <summary>
		/// Returns a reference to the first parent item collection of this project if this is a sub-project, otherwise 
		/// it returns null.
		/// </summary>
		public ProjectItem ProjectItem
		{
			get
			{
				// A top-level project has no parent item, so null is returned.
				if( project.ParentProjectItem == null )
					return null;
				return ProjectItem.GetInstance( project.ParentProjectItem );
			}
		}
		/// <summary>
		/// Returns a reference to the project items within this project
		/// </summary>
		public ProjectItems ProjectItems
		{
			get
			{
				// Each call builds a new ProjectItems wrapper over the IDE collection.
				if( project.ProjectItems != null )
					return new ProjectItems( this, this.project.ProjectItems );
				return null;
			}
		}
		/// <summary>
		/// Returns the value of a given property, if it exists.
		/// </summary>
		/// <param name="name">The name of the property</param>
		/// <returns>object. Can return null</returns>
		public object GetProperty( string name )
		{
			try
			{
				// Names are matched case-insensitively and the first match with a non-null value
				// wins.
				name = name.ToLower();
				if( project.Properties != null )
				{
					foreach( EnvDTE.Property prop in project.Properties )
					{
						if( prop.Name.ToLower() == name )
						{
							if( prop.Value != null )
								return prop.Value;
						}
					}
				}
				return null;
			}
			catch( Exception e )
			{
				Globals.PublishError( e );
				// On failure this returns the empty string, not null, after publishing the error,
				// so callers must handle both null and "" as "no value".
				return "";
			}
		}
		/// <summary>
		/// Sets the value of a given property, if it exists.
		/// </summary>
		/// <param name="name">The name of the property</param>
		/// <param name="value">The value</param>
		public void SetProperty( string name, object value )
		{
			try
			{
				name = name.ToLower();
				if( project.Properties != null )
				{
					foreach( EnvDTE.Property prop in project.Properties )
					{
						if( prop.Name.ToLower() == name )
						{
							prop.Value = value;
							break;
						}
					}
				}
			}
			catch( Exception e )
			{
				Globals.PublishError( e );
			}
		}
		private string GetPropertyString( string name )
		{
			try
			{
				name = name.ToLower();
				if( project.Properties != null )
				{
					foreach( EnvDTE.Property prop in project.Properties )
					{
						if( prop.Name.ToLower() == name )
						{
							if( prop.Value != null )
								return prop.Value.ToString();
						}
					}
				}
				// Missing properties, null values and failures all come back as the empty string.
				return "";
			}
			catch( Exception e )
			{
				Globals.PublishError( e );
				return "";
			}
		}

		/// <summary>
		/// Returns the path and assembly name that contains information about the current project. Read-only.
		/// </summary>
		public string AssemblyName{ get{ return GetPropertyString("AssemblyName"); } }
		/// <summary>
		/// Returns the value of the assembly's entry point. Read-only.
		/// </summary>
		public string StartupObject{ get{ return GetPropertyString("StartupObject"); } }
		/// <summary>
		/// Returns the project's root namespace. Read-only.
		/// </summary>
		public string RootNamespace{ get{ return GetPropertyString("RootNamespace"); } }
		/// <summary>
		/// Returns the share path of the project. Read-only.
		/// </summary>
		public string FileSharePath{ get{ return GetPropertyString("FileSharePath"); } }
		/// <summary>
		/// Returns the actual path within the project. Read-only.
		/// </summary>
		public string LocalPath{ get{ return GetPropertyString("LocalPath"); } }
		/// <summary>
		/// Returns the reference path within the project. Read-only.
		/// </summary>
		public string ReferencePath{ get{ return GetPropertyString("ReferencePath"); } }
		/// <summary>
		/// Returns the compiled output file for the project. Read-only.
		/// </summary>
		public string OutputFileName{ get{ return GetPropertyString("OutputFileName"); } }
		/// <summary>
		/// Returns the default namespace of the project. Read-only.
		/// </summary>
		public string DefaultNamespace{ get{ return GetPropertyString("DefaultNamespace"); } }
		/// <summary>
		/// Returns the name of the project.
		/// </summary>
		public string Name
		{
			get
			{
				return project.Name;
			}
			set
			{
				project.Name = value;
			}
		}
		/// <summary>
		/// Returns the File Name of the project. Read-only.
		/// </summary>
		public string FileName
		{
			get
			{
				return project.FileName;
			}
		}
		/// <summary>
		/// Returns the full name, including the file system path. Read-only.
		/// </summary>
		public string FullName
		{
			get
			{
				return project.FullName;
			}
		}
		/// <summary>
		/// Returns whether or not the project has been saved since it was last modified
		/// </summary>
		public bool IsDirty
		{
			get
			{
				return project.IsDirty;
			}
			set
			{
				project.IsDirty = value;
			}
		}
		/// <summary>
		/// Returns the kind of solution item the project is. Read-only.
		/// </summary>
		public string Kind
		{
			get
			{
				return project.Kind;
			}
		}
		/// <summary>
		/// Returns the underlying object for this instance of the project class. Read-only.
		/// </summary>
		public object Object
		{
			get
			{
				return project;
			}
		}
		/// <summary>
		/// Gets/Sets whether or not the project has been saved.
		/// </summary>
		public bool Saved
		{
			get
			{
				return project.Saved;
			}
			set
			{
				project.Saved = value;
			}
		}
		/// <summary>
		/// Returns the UniqueName of the project, which can be passed to Solution.GetItem() which returns an item in the solution tree. Read-only.
		/// </summary>
		public string UniqueName
		{
			get
			{
				return project.UniqueName;
			}
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// Finds a child item within this project's hierarchy.
		/// </summary>
		/// <param name="Name">Name of the item to look for.</param>
		/// <returns>The ProjectItem found (or null, if not found)</returns>
		public ProjectItem Find( string Name )
		{
			// Searches each top-level item depth-first; a null ProjectItems collection makes this
			// throw NullReferenceException instead of returning null.
			foreach( ProjectItem item in this.ProjectItems )
			{
				ProjectItem ret = item.Find( Name );
				if( ret != null )
					return ret;
			}
			return null;
		}
		public void Delete()
		{
			project.Delete();
		}
		public void Save()
		{
			// Saves in place under the project's current FileName.
			Save( this.FileName );
		}
		/// <summary>
		/// Saves the current project under a new file name.
		/// </summary>
		/// <param name="filename">The new filename</param>
		public void Save( string filename )
		{
			project.Save( filename );
		}
		/// <summary>
		/// Saves the current project under a new file name, specifying that the solution you're saving this under is a
		/// different file from the one you're saving under.
		/// </summary>
		/// <param name="filename">The new filename</param>
		public void SaveAs( string filename )
		{
			project.SaveAs( filename );
		}
		#endregion
		private EnvDTE.Project project = null;
		#region Constructors
		private Project()
		{
		}
		private Project( EnvDTE.Project project )
		{
			this.project = project;
		}
		internal bool IsDisposed
		{
			get
			{
				return project == null;
			}
		}
		internal void Dispose()
		{
			if( !IsDisposed )
			{
				// The cache entry must be removed while project still holds the key, so this runs
				// before project is cleared.
				Project.RemoveInstance( this );
				project = null;
			}
		}
		~Project()
		{
			// The static cache keeps every tracked instance reachable, so this finalizer only runs
			// for wrappers already removed from the cache.
			Dispose();
		}
		#endregion
		#endregion
	}
}
