using System;
using System.ComponentModel;

namespace IxdaNix.DOM
{
	/// <summary>
	/// 	This represents solution items, such as folders, or files.  A project item represents a "node" in the solution tree.
	/// 	When you set the Value of a ProjectItem, all references to that item are also updated.  
	/// 	For example, if you have a CSFile reference to a project item, but you change the Name on the ProjectItem, then the 
	/// 	CSFile instance will also be updated.  It's the same object.
	/// </summary>
	public class ProjectItem : IComparable
	{
		/// <summary>
		/// View-kind GUID strings passed to the IDE's open and is-open calls; ViewMode values are
		/// mapped onto these in IsOpen and Open.
		/// </summary>
		private const string vsViewKindAny = "{FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF}";
		private const string vsViewKindCode = "{7651A701-06E5-11D1-8EBD-00A0C90F26EA}";
		private const string vsViewKindDebugging = "{7651A700-06E5-11D1-8EBD-00A0C90F26EA}";
		private const string vsViewKindDesigner = "{7651A702-06E5-11D1-8EBD-00A0C90F26EA}";
		private const string vsViewKindPrimary = "{00000000-0000-0000-0000-000000000000}";
		private const string vsViewKindText = "{7651A703-06E5-11D1-8EBD-00A0C90F26EA}";
		/// <summary>
		/// Cache of wrappers keyed by the underlying EnvDTE item, so every lookup of the same IDE
		/// item returns one shared ProjectItem and changes made through any reference are visible
		/// through all of them.
		/// </summary>
		private static System.Collections.Hashtable instances;

		// Properties
		#region Public Properties
		/// <summary>
		/// Gets the BuildAction of the specified file, see BuildAction
		/// </summary>
		public BuildAction BuildAction
		{
			get
			{
				// Any value other than "1", "2" or "3", including the empty string returned when
				// the property is missing or unreadable, is reported as BuildAction.None.
				string buildActionValue = GetPropertyString( "BuildAction" );
				switch( buildActionValue )
				{
					case "1":
						return BuildAction.Compile;
					case "2":
						return BuildAction.Content;
					case "3":
						return BuildAction.EmbeddedResource;
					default:
						return BuildAction.None;
				}
			}
		}
		/// <summary>
		/// Gets a reference to the codefile that this project item represents.  This can return null.
		/// </summary>
		public CodeFile CodeFile
		{
			get
			{
				// Items that are neither code files nor web forms have no code file, so null is
				// returned before any child scan.
				if( !IsCodeFile && !IsWebForm )
					return null;

				if( IsCodeFile )
					return CodeFile.GetInstance( item );
				else if( IsWebForm )
				{
					// For a web form the code lives in a child item whose SubType is
					// "aspxcodebehind"; the first such child wins and null is returned if none
					// exists.
					foreach( ProjectItem pi in this.ProjectItems )
					{
						if( pi.SubType.ToLower() == "aspxcodebehind" )
						{
							return CodeFile.GetInstance( (EnvDTE.ProjectItem) pi.Object );
						}
					}
				}
				return null;
			}
		}
		/// <summary>
		/// Gets the items within this. 
		/// </summary>
		public ProjectItems Collection
		{
			get
			{
				try
				{
					// Any failure while reading the collection is swallowed and reported as null
					// rather than thrown.
					if( item.Collection != null )
						return new ProjectItems( ContainingProject, item.Collection );
				}
				catch
				{
				}
				return null;
			}
		}
		/// <summary>
		/// Gets the Project that this ProjectItem is a part of.
		/// </summary>
		public Project ContainingProject
		{
			get
			{
				if( IsDisposed )
					throw new ObjectDisposedException( this.ToString() );
				return Project.GetInstance( item.ContainingProject );
			}
		}
		/// <summary>
		/// Gets a reference to the "Document" object of this item.  This can throw an exception.
		/// </summary>
		public Document Document
		{
			get
			{
				if( IsDisposed )
					throw new ObjectDisposedException( this.ToString() );
				try
				{
					// Exceptions from the IDE are swallowed here, so callers see null both when
					// there is no document and when reading it failed.
					if( item.Document != null )
						return Document.GetInstance( item.Document );
				}
				catch
				{
				}
				return null;
			}
		}
		/// <summary>
		/// Returns the number of sub-files associated with this ProjectItem. For example, in Driject 
		/// codebehind files on forms count as subfiles.  In this case, calling fileCount on the parent 
		/// will return 2 because there is a forms file, and a forms code behind file.
		/// </summary>
		public short FileCount
		{
			get
			{
				if( IsDisposed )
					throw new ObjectDisposedException( this.ToString() );
				return item.FileCount;
			}
		}
		/// <summary>
		/// Gets the full path and filename of the file.
		/// </summary>
		public string FileName
		{
			get
			{
				return GetPropertyString( "FileName" );
			}
		}
		/// <summary>
		/// Gets the full path of a project item. For a solution folder, the value is the solution path.
		/// </summary>
		public string FullPath
		{
			get
			{
				return GetPropertyString( "FullPath" );
			}
		}
		/// <summary>
		/// Gets/Sets whether or not some change has been made to the file that has not been saved yet.
		/// </summary>
		public bool IsDirty
		{
			get
			{
				if( IsDisposed )
					throw new ObjectDisposedException( this.ToString() );
				return item.IsDirty;
			}
			set
			{
				if( IsDisposed )
					throw new ObjectDisposedException( this.ToString() );
				item.IsDirty = value;
			}
		}
		/// <summary>
		/// Returns whether or not this project item is a code file.
		/// </summary>
		public bool IsCodeFile
		{
			get
			{
				try
				{
					if( IsDisposed )
						throw new ObjectDisposedException( this.ToString() );
					// An item only counts as a code file when its code model exists and has at
					// least one element; an empty source file therefore reports false. Any
					// exception, including the disposed check above, also yields false.
					EnvDTE.FileCodeModel fcm = item.FileCodeModel;
					if( fcm == null || fcm.CodeElements == null || fcm.CodeElements.Count == 0  )
						return false;
					return true;
				}
				catch
				{
					return false;
				}
			}
		}
		/// <summary>
		/// Returns whether or not this project item is a folder.
		/// </summary>
		public bool IsFolder
		{
			get
			{
				// A folder is recognised only by a trailing directory separator on FullPath; an
				// item with an empty FullPath is treated as a file.
				string fullPath = FullPath;
                // Handle both directory types (traditional and alternative)
				if( fullPath.EndsWith( System.IO.Path.DirectorySeparatorChar.ToString() ) || fullPath.EndsWith( System.IO.Path.AltDirectorySeparatorChar.ToString() ) )
					return true;
				return false;
			}
		}
		/// <summary>
		/// Returns whether or not this project item represents a designable area.
		/// </summary>
		public bool IsForm
		{
			get
			{
				// A missing SubType reads as the empty string, so this is false rather than
				// throwing.
				return GetPropertyString( "SubType" ).ToLower() == "form";
			}
		}
		/// <summary>
		/// An ASP.net form differs from a regular form in that its code-behind is actually a file wherein 
		/// a regular form tends to use InitializeComponent().  Returns whether or not this is an ASP.net form.
		/// </summary>
		public bool IsWebForm
		{
			get
			{
				try
				{
					// Only items whose SubType is "form" are checked, and a web form is one with a
					// code-behind child; any exception during the scan yields false.
					if( !IsForm )
						return false;
					if( this.ProjectItems == null )
						return false;
					foreach( ProjectItem pi in this.ProjectItems )
					{
						if( pi.SubType.ToLower() == "aspxcodebehind" )
						{
							return true;
						}
					}
					return false;
				}
				catch
				{
				}
				return false;
			}
		}
		/// <summary>
		/// Gets the project item within this project.
		/// </summary>
		public string Kind
		{
			get
			{
				if( IsDisposed )
					throw new ObjectDisposedException( this.ToString() );
				return item.Kind;
			}
		}
		/// <summary>
		/// Gets the local file path on the drive where the project resides.
		/// </summary>
		public string LocalPath
		{
			get
			{
				return GetPropertyString( "LocalPath" );
			}
		}
		/// <summary>
		/// Gets/Sets the filename of this item
		/// </summary>
		public string Name
		{
			get
			{
				if( IsDisposed )
					throw new ObjectDisposedException( this.ToString() );
				return item.Name;
			}
			set
			{
				if( this.IsDisposed )
					throw new ObjectDisposedException( ToString() );
				item.Name = value;
			}
		}
		/// <summary>
		/// Gets a reference to the underlying EnvDTE object
		/// </summary>
		public object Object
		{
			get
			{
				if( IsDisposed )
					throw new ObjectDisposedException( this.ToString() );
				return item;
			}
		}
		/// <summary>
		/// Returns a reference to the child items in this item
		/// </summary>
		public ProjectItems ProjectItems
		{
			get
			{
				if( IsDisposed )
					throw new ObjectDisposedException( this.ToString() );
				try
				{
					if( item.ProjectItems != null )
						return new ProjectItems( ContainingProject, item.ProjectItems );
				}
				catch( Exception e )
				{
					// Failures are published through the global error handler and null is
					// returned, so callers must check for null before enumerating.
					IxdaNix.Globals.PublishError( e );
				}
				return null;
			}
		}
		/// <summary>
		/// Gets/Sets whether or not this file has been saved.
		/// </summary>
		public bool Saved
		{
			get
			{
				if( IsDisposed )
					throw new ObjectDisposedException( this.ToString() );
				return item.Saved;
			}
			set
			{
				// Unlike the getter, this setter does not check for disposal, so a disposed item
				// fails on the null reference instead.
				item.Saved = value;
			}
		}
		/// <summary>
		/// Returns a reference to the (sub)project that this project item represents, if it represents one.  Otherwise, null.
		/// </summary>
		public Project SubProject
		{
			get
			{
				try
				{
					// Exceptions are swallowed; null means either no subproject or a failed read.
					if( item.SubProject != null )
						return Project.GetInstance( item.SubProject );
				}
				catch
				{
				}
				return null;
			}
		}
		/// <summary>
		/// Gets a linking path to a subproject, if this Project Item represents one
		/// </summary>
		public string SubType
		{
			get
			{
				string subtype = GetPropertyString("SubType");
				// Folder and web-form checks override the stored SubType, so callers comparing
				// against "aspxcodebehind" only see that value on children, not on the form
				// itself.
				if( IsFolder )
					subtype = "Folder";
				else if( IsWebForm )
					subtype = "WebForm";
				return subtype;
			}
		}
		/// <summary>
		/// Gets the URL to this file from the web
		/// </summary>
		public string URL
		{
			get
			{
				return GetPropertyString( "URL" );
			}
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// Deletes the item and all subitems from the project.
		/// </summary>
		public void Delete()
		{
			if( IsDisposed )
				throw new ObjectDisposedException( this.ToString() );
			item.Delete();
			// After the IDE deletes the item the wrapper is disposed and removed from the instance
			// cache; any later member access throws ObjectDisposedException.
			Dispose();
		}
		/// <summary>
		/// Returns a reference to a project item whose name matches the item requested.  This may return 'this' if 'this' matches.
		/// </summary>
		/// <param name="Name">Name of the file to look for.</param>
		/// <returns>The ProjectItem found (or null, if not found)</returns>
		public ProjectItem Find( string Name )
		{
			try
			{
				// The match ignores case and is depth-first, checking this item before its
				// children; any exception, including a null Name, ends the search with null.
				if( this.Name.ToLower() == Name.ToLower() )
					return this;
				if( this.ProjectItems != null )
				{
					foreach( ProjectItem pi in this.ProjectItems )
					{
						ProjectItem totest = pi.Find( Name );
						if( totest != null )
							return totest;
					}
				}
				return null;
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Returns whether or not the file is currently being edited
		/// </summary>
		/// <param name="ViewType">View mode to open the file under.</param>
		/// <returns>boolean determining whether the file is open in the specified mode.</returns>
		public bool IsOpen( ViewMode ViewType )
		{
			string view = ProjectItem.vsViewKindPrimary;
			switch( ViewType )
			{
				case ViewMode.Any:
					view = ProjectItem.vsViewKindAny;
					break;
				case ViewMode.Code:
					view = ProjectItem.vsViewKindCode;
					break;
				case ViewMode.Debugging:
					view = ProjectItem.vsViewKindDebugging;
					break;
				case ViewMode.Designer:
					view = ProjectItem.vsViewKindDesigner;
					break;
				case ViewMode.Primary:
					view = ProjectItem.vsViewKindPrimary;
					break;
				case ViewMode.Text:
					view = ProjectItem.vsViewKindText;
					break;
			}
			// A window this wrapper opened for the same view mode counts as open even if the IDE
			// would report otherwise; the IDE is asked only when none is cached.
			if( this.viewWindows.ContainsKey( ViewType ) )
			{
				try
				{
					// A window the user closed throws on any property; its entry is dropped, as Open does.
					int top = ((EnvDTE.Window) viewWindows[ ViewType ]).Top;
					return true;
				}
				catch( System.Runtime.InteropServices.COMException )
				{
					viewWindows.Remove( ViewType );
				}
			}
			return item.get_IsOpen(view);
		}
		/// <summary>
		///  Expands an item's node in the solution explorer.
		/// </summary>
		public void ExpandView()
		{
			item.ExpandView();
		}
		/// <summary>
		/// Opens the file in the specified manner, if it is a file.  This can throw exceptions.
		/// </summary>
		/// <param name="ViewType">The view to open the item as.  See the VSLangProj.prjBrowseObject enumerable for more information</param>
		public void Open( ViewMode ViewType )
		{
			try
			{
				// Folders cannot be opened, so the call returns silently.
				if( IsFolder )
					return;
				string view = ProjectItem.vsViewKindPrimary;
				switch( ViewType )
				{
					case ViewMode.Any:
						view = ProjectItem.vsViewKindAny;
						break;
					case ViewMode.Code:
						view = ProjectItem.vsViewKindCode;
						break;
					case ViewMode.Debugging:
						view = ProjectItem.vsViewKindDebugging;
						break;
					case ViewMode.Designer:
						view = ProjectItem.vsViewKindDesigner;
						break;
					case ViewMode.Primary:
						view = ProjectItem.vsViewKindPrimary;
						break;
					case ViewMode.Text:
					// Both HTML modes open the text view; the designer or source tab is chosen
					// after activation below.
					case ViewMode.HtmlSource:
					case ViewMode.HtmlDesigner:
						view = ProjectItem.vsViewKindText;
						break;
				}
				EnvDTE.Window window = null;
				if( this.viewWindows.ContainsKey( ViewType ) )
				{
					try
					{
						// Reading a property of a cached window forces a COM call, which throws
						// once the window has been closed; the stale entry is then dropped and the
						// window reopened.
						window = (EnvDTE.Window) viewWindows[ ViewType ];
						// attempt to get a property to see if this will throw a com exception
						// meaning we need to remove the window and reopen it.
						int top = window.Top;
					}
					catch( System.Runtime.InteropServices.COMException )
					{
						viewWindows.Remove( ViewType );
						window = null;
					}	
				}
				if( window == null )
				{
					window = item.Open(view);
					// If the IDE returns no window nothing is cached or activated.
					if( window == null )
						return;
					viewWindows.Add( ViewType, window );
				}
				// Activation comes before switching the HTML tab so the tab change applies to the
				// visible window.
				window.Activate();
				if( ViewType == ViewMode.HtmlDesigner || ViewType == ViewMode.HtmlSource )
				{
					EnvDTE.HTMLWindow htmlWindow = (EnvDTE.HTMLWindow) window.Object;
					if( ViewType == ViewMode.HtmlDesigner )
						htmlWindow.CurrentTab = EnvDTE.vsHTMLTabs.vsHTMLTabsDesign;
					else
						htmlWindow.CurrentTab = EnvDTE.vsHTMLTabs.vsHTMLTabsSource;
				}
			}
			catch( Exception e )
			{
				// Errors are published rather than rethrown, so a failed open is invisible to the
				// caller apart from the published error.
				IxdaNix.Globals.PublishError(e);
			}
		}
		/// <summary>
		/// Removes the item and subitems from the solution.  It doesn't delete the files, just clears them from the project/solution.
		/// </summary>
		public void Remove()
		{
			if( IsDisposed )
				throw new ObjectDisposedException( this.ToString() );
			item.Remove();
		}
		/// <summary>
		/// Saves a file if it hasn't been saved yet, if it has then it's the same as SaveAs
		/// </summary>
		public void Save()
		{
			if( this.IsDisposed )
				throw new ObjectDisposedException( this.ToString() );
			// Saves to the current FileName; if that property cannot be read the empty string is
			// passed through.
			item.Save(FileName);
		}
		/// <summary>
		/// Saves a file under a new filename
		/// </summary>
		/// <param name="filename">Filename to save under</param>
		public void Save( string filename )
		{
			if( IsDisposed )
				throw new ObjectDisposedException( this.ToString() );
			item.Save( filename );
		}
		/// <summary>
		/// Saves a file under a new filename and marks it as a different file on disk
		/// </summary>
		/// <param name="filename">Filename to save under</param>
		public void SaveAs( string filename )
		{
			if( IsDisposed )
				throw new ObjectDisposedException( this.ToString() );
			item.SaveAs( filename );
		}
		#endregion
		/// <summary>
		/// Compares two objects together 
		/// </summary>
		/// <param name="obj">Another item</param>
		/// <returns></returns>
		public int CompareTo(object obj)
		{
			// Non-ProjectItem arguments compare as equal rather than throwing.
			if( !(obj is ProjectItem) )
				return 0;
			ProjectItem ToTest = (ProjectItem) obj;
			// Two types of item here, File, and Folder.
			if( ToTest.IsFolder && !IsFolder )
				return 1;
			if( IsFolder && !ToTest.IsFolder )
				return -1;
			return this.Name.CompareTo( ToTest.Name );
		}
		#region Private elements
		private System.Collections.Hashtable viewWindows = new System.Collections.Hashtable();
		private EnvDTE.ProjectItem item = null;
		#endregion
		#region ctor, interaction
		static ProjectItem()
		{
			instances = new System.Collections.Hashtable();
		}
		/// <summary>
		/// Returns the cached wrapper for this EnvDTE item, creating and caching one on first use;
		/// a null item throws ArgumentNullException from the constructor.
		/// </summary>
		internal static ProjectItem GetInstance(EnvDTE.ProjectItem item)
		{
			ProjectItem ret = (ProjectItem) instances[item];
			if( ret == null )
			{
				ret = new ProjectItem( item );
				ProjectItem.TrackInstance( ret );
			}
			return ret;
		}
		private static void TrackInstance(ProjectItem instance)
		{
			// The key check keeps a second wrapper for the same item from replacing the first.
			if( !instances.ContainsKey( instance.item ) )
				instances.Add( instance.item, instance );
		}
		private static void RemoveInstance(ProjectItem instance)
		{
			// Only its own entry: a wrapper dropped by OnRemoved must not evict a newer one.
			if( instances[ instance.item ] == instance )
				instances.Remove( instance.item );
		}

		/// <summary>
		/// Creates a new ProjectItem instance and returns a reference to that instance.
		/// This should be passed a solution item, usually from an item.Collection command.
		/// </summary>
		ProjectItem()
		{
		}
		ProjectItem( EnvDTE.ProjectItem item )
		{
			if( item == null )
				throw new System.ArgumentNullException( "item", "Cannot create a ProjectItem without a valid reference" );
			this.item = item;
		}
		internal bool IsDisposed
		{
			get
			{
				return item == null;
			}
		}
		internal void Dispose()
		{
			if( !IsDisposed )
			{
				// viewWindows is set to null, so view methods called after disposal fail with a
				// null reference rather than ObjectDisposedException.
				if( viewWindows != null )
				{
					viewWindows.Clear();
					viewWindows = null;
				}
				// The cache entry must be removed while item still holds the key, so this runs
				// before item is cleared.
				ProjectItem.RemoveInstance( this );
				item = null;
			}
		}
		~ProjectItem()
		{
			// The static cache keeps a reference to every tracked instance, so this finalizer only
			// runs for wrappers that were already removed from the cache.
			Dispose();
		}
		#endregion
		#region User-accessible properties
		/// <summary>
		/// Returns the value of a given property, if it exists.
		/// </summary>
		/// <param name="name">The name of the property</param>
		/// <returns>object</returns>
		public object GetProperty( string name )
		{
			try
			{
				// Scan the properties and find the requested one.
				name = name.ToLower();
				if( item.Properties != null )
				{
					foreach( EnvDTE.Property prop in item.Properties )
					{
						if( prop.Name.ToLower() == name )
						{
							// A matching property whose value is null does not stop the scan; a
							// later property with the same name can still supply a value.
							if( prop.Value != null )
								return prop.Value;
						}
					}
				}
			}
			catch
			{
			}
			return null;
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
				// Scan the properties and find the requested one.
				name = name.ToLower();
				if( item.Properties != null )
				{
					foreach( EnvDTE.Property prop in item.Properties )
					{
						// Only the first matching property is set; no match, or any exception, is
						// ignored silently.
						if( prop.Name.ToLower() == name )
						{
							prop.Value = value;
							break;
						}
					}
				}
			}
			catch
			{
			}
		}
		private string GetPropertyString( string name )
		{
			try
			{
				// Scan the properties and find the requested one.
				name = name.ToLower();
				if( item.Properties != null )
				{
					foreach( EnvDTE.Property prop in item.Properties )
					{
						if( prop.Name.ToLower() == name )
						{
							if( prop.Value != null )
								return prop.Value.ToString();
						}
					}
				}
				// Missing properties, null values and read failures all come back as the empty
				// string, so callers can call string methods without a null check.
				return "";
			}
			catch( Exception e )
			{
				Globals.PublishError( e );
				return "";
			}
		}

		#endregion
		#region Events
		/// <summary>
		/// An event that is raised when the document has been removed from the containing project.
		/// </summary>
		public event System.EventHandler ItemRemoved;
		/// <summary>
		/// The delegate protoype event sink for the ItemRenamed event
		/// </summary>
		public delegate void ProjectItemRenamedEventHandler( ProjectItem sender, string OldName );
		/// <summary>
		/// An event that is raised when the project file has been renamed
		/// </summary>
		public event ProjectItemRenamedEventHandler ItemRenamed;
		internal void OnRemoved()
		{
			try
			{
				// The wrapper leaves the cache before handlers run, so a later lookup of the same
				// EnvDTE item builds a new wrapper; exceptions thrown by handlers are swallowed.
				RemoveInstance( this );
				if( ItemRemoved != null )
					ItemRemoved( this, EventArgs.Empty );
			}
			catch
			{
			}
		}
		internal void OnRenamed( string oldName )
		{
			try
			{
				// Exceptions thrown by handlers are swallowed so one subscriber cannot break the
				// caller raising the event.
				if( ItemRenamed != null )
					ItemRenamed( this, oldName );
			}
			catch
			{
			}
		}
		#endregion
	}
}
