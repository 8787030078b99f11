namespace IxdaNix.IDE
{
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;


/// <summary>
/// Collection of Window instances.
/// </summary>
public class Windows : ICollection
{
	/// <summary>
	/// Internal ArrayList.
	/// </summary>
	ArrayList items;
	
	/// <summary>
	/// Private, default constructor.
	/// </summary>
	private Windows()
	{
	}
	
	/// <summary>
	/// Internal constructor.
	/// </summary>
	/// <remarks>
	/// This constructor takes a COM Interop Primary Interop Assembly collection object, and assigns our internal 
	/// collection as the stand-in. Since enumerating the COM Interop Primary Interop Assembly object will return a 
	/// different COM Interop Primary Interop Assembly wrapper (thus keeping our proxy instance in control of the process), 
	/// we are assured that our events will fire.
	/// </remarks>
	/// <param name="elements">The COM Interop Primary Interop Assembly collection to assign</param>
	internal Windows(IEnumerable elements)
	{
		items = new ArrayList();
		// Each COM window is mapped through the shared instance cache, so the same window always
		// gives the same Window wrapper.
		foreach(EnvDTE.Window window in elements)
		{
			items.Add(Window.GetInstance(window));
		}
	}
	
	/// <summary>
	/// Determines if the container is disposed.
	/// </summary>
	/// <value>True if the container is disposed</value>
	public bool IsDisposed
	{
		get
		{
			return (items == null);
		}
	}
	
	/// <summary>
	/// Disposes of all managed and unmanaged objects contained in 
	/// or associated with the class.
	/// </summary>
	/// <remarks>
	/// For internal use only.
	/// </remarks>
	public void Dispose()
	{
		// Only the list is dropped; the windows it held are not disposed.
		if(!IsDisposed)
		{
			items = null;
		}
	}
	
	/// <summary>
	/// Called upon garbage collection.
	/// </summary>
	~Windows()
	{
		Dispose();
	}
	
	/// <summary>
	/// Gets the number of items in the collection.
	/// </summary>
	/// <value>The number of items in the collection</value>
	public int Count
	{
		get
		{
			return items.Count;
		}
	}

	/// <summary>
	/// Gets a value indicating whether access to the collection is synchronized (thread-safe).
	/// </summary>
	/// <remarks>
	/// This project currently does not implement thread safe access to collection members. In an IDE, code execution
	/// always occurs on the user interface thread.
	/// </remarks>
	/// <value>False always</value>
	public bool IsSynchronized
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Gets an object that can be used to synchronize access to the collection
	/// </summary>
	/// <value>An object that can be used to synchronize access to the collection</value>
	/// <remarks>
	/// This project currently does not implement thread safe access to collection members. In an IDE, code execution
	/// always occurs on the user interface thread.
	/// </remarks>
	public object SyncRoot
	{
		get
		{
			return items.SyncRoot;
		}
	}

	/// <summary>
	/// Copies the window items into a one-dimensional array instance at the specified index.
	/// </summary>
	/// <param name="array"></param>
	/// <param name="index"></param>
	public void CopyTo(Array array, int index)
	{
		items.CopyTo(array, index);
	}
	
	/// <summary>
	/// Returns a basic enumerator that can iterate through the window collection.
	/// </summary>
	/// <returns>An IEnumerator</returns>
	/// <remarks>
	/// This method exists for purposes of backwards compatability. The preferred method is to use for-each.
	/// </remarks>
	public IEnumerator GetEnumerator()
	{
		return items.GetEnumerator();
	}
	
	/// <summary>
	/// Gets a value indicating whether the collection is read-only.
	/// </summary>
	/// <returns>True if this class can't be modified</returns>
	public bool IsReadOnly
	{
		get
		{
			return items.IsReadOnly;
		}
	}
	
	/// <summary>
	/// Gets a window corresponding to the specified index.
	/// </summary>
	/// <value>The matching item</value>
	public Window this[int index]
	{
		get
		{
			return (Window)items[index];
		}
	}
	
	/// <summary>
	/// Clears the arraylist of all items.
	/// </summary>
	public void Clear()
	{
		// Tolerates a disposed collection, where items is null.
		if(items != null)
		{
			while(items.Count > 0)
			{
				// Removal goes through RemoveAt so each failure is published instead of thrown.
				RemoveAt(0);
			}
		}
	}
	
	/// <summary>
	/// Adds a new item
	/// </summary>
	/// <param name="item">The new item</param>
	/// <remarks>NOT SUPPORTED</remarks>
	public virtual void Add(Window item)
	{
		// In this class, Add changes only the local list and never the environment's windows.
		items.Add(item);
	}
	
	/// <summary>
	/// Adds a new COM Interop Primary Interop Assembly item
	/// </summary>
	/// <param name="item">The new item</param>
	/// <remarks>NOT SUPPORTED</remarks>
	private void Add(EnvDTE.Window item)
	{
		Add(Window.GetInstance(item));
	}
	
	/// <summary>
	/// Removes the specified item from the collection.
	/// </summary>
	/// <param name="item">The item to remove</param>
	/// <remarks>NOT SUPPORTED: (This method only updates the internal structure)</remarks>
	public virtual void Remove(Window item)
	{
		items.Remove(item);
	}

	/// <summary>
	/// Removes a window at the specified index.
	/// </summary>
	/// <param name="index">Index of the item to be removed</param>
	/// <remarks>NOT SUPPORTED: (This method only updates the internal structure)</remarks>
	public void RemoveAt(int index)
	{
		try
		{
			// An index error is published and swallowed.
			items.RemoveAt(index);
		}
		catch(Exception exception)
		{
			Globals.PublishError(exception);
		}
	}
	
	/// <summary>
	/// Determines whether the specified window exists.
	/// </summary>
	/// <param name="item">Item to check for (case-sensitive)</param>
	/// <returns>True if the item exists in the collection</returns>
	public bool Contains(Window item)
	{
	  return items.Contains(item);
	}

	/// <summary>
	/// Copies the items in the collection to the specified list.
	/// </summary>
	/// <param name="list">List to append items from this collection to</param>
	public void CopyTo(Windows list)
	{
		foreach(Window window in items)
		{
			list.Add(window);
		}
	}

	/// <summary>
	/// Gets a Windows collection representing all open windows in the development environment.
	/// </summary>
	/// <value>Collection of Window instances representing all open windows</value>
	public static Windows AllWindows
	{
		get
		{
			// A new snapshot on every read; windows opened later do not appear in it.
			return new Windows(Globals.Application.Windows);
		}
	}
}


/// <summary>
/// Collection of Window instances that are linked.
/// </summary>
public class LinkedWindows : Windows
{
	/// <summary>
	/// Private instance of the COM Interop Primary Interop Assembly object we are proxying.
	/// </summary>
	EnvDTE.LinkedWindows linkedWindows;
	
	/// <summary>
	/// Internal constructor.
	/// </summary>
	/// <remarks>
	/// This constructor takes a COM Interop Primary Interop Assembly collection object, and assigns our internal 
	/// collection as the stand-in. Since enumerating the COM Interop Primary Interop Assembly object will return a 
	/// different COM Interop Primary Interop Assembly wrapper (thus keeping our proxy instance in control of the process), 
	/// we are assured that our events will fire.
	/// </remarks>
	/// <param name="collection">The COM Interop Primary Interop Assembly collection to assign</param>
	internal LinkedWindows(EnvDTE.LinkedWindows collection) : base(collection)
	{
		linkedWindows = collection;
	}
		
	/// <summary>
	/// Creates a new object for the Windows collection.
	/// </summary>
	/// <value>The parent collection for a Windows collection</value>
	public Window Parent
	{
		get
		{
			return Window.GetInstance(linkedWindows.Parent);
		}
	}

	/// <summary>
	/// Adds a new item
	/// </summary>
	/// <param name="window">The item to add</param>
	public override void Add(Window window)
	{
		// The environment collection is changed first; if the COM call throws, the local list
		// stays unchanged.
		linkedWindows.Add((EnvDTE.Window)window.Object);
		base.Add(window);
	}
	
	/// <summary>
	/// Removes the specified item from the collection.
	/// </summary>
	/// <param name="window">The item to remove</param>
	public override void Remove(Window window)
	{
		// Same order as Add: the COM collection first, then the local list.
		linkedWindows.Remove((EnvDTE.Window)window.Object);
		base.Remove(window);
	}
}


/// <summary>
/// Event arguments for the WindowActivated event.
/// </summary>
public class WindowActivatedEventArgs : System.EventArgs
{
	/// <summary>
	/// The window gaining focus.
	/// </summary>
	private EnvDTE.Window gotFocus;

	/// <summary>
	/// The window losing focus.
	/// </summary>
	private EnvDTE.Window lostFocus;

	/// <summary>
	/// Default constructor.
	/// </summary>
	private WindowActivatedEventArgs()
	{
	}
	
	/// <summary>
	/// Internal constructor.
	/// </summary>
	/// <param name="gotfocus">The window receiving focus</param>
	/// <param name="lostfocus">The window losing focus</param>
	internal WindowActivatedEventArgs(EnvDTE.Window gotfocus, EnvDTE.Window lostfocus)
	{
		gotFocus = gotfocus;
		lostFocus = lostfocus;
	}

	/// <summary>
	/// Gets the window gaining focus.
	/// </summary>
	/// <value>The window gaining focus</value>
	public Window GotFocus
	{
		get
		{
			// The wrapper is built lazily through the cache on each read, so the arguments hold
			// only the raw COM windows.
			return Window.GetInstance(gotFocus);
		}
	}
	
	/// <summary>
	/// Gets the window losing focus.
	/// </summary>
	/// <value>The window losing focus</value>
	public Window LostFocus
	{
		get
		{
			return Window.GetInstance(lostFocus);
		}
	}	
}


/// <summary>
/// Generic behavior for a window.
/// </summary>
public partial class Window
{
	/// <summary>
	/// A hashtable containing all of the wrapper instances returned to the end-user.
	/// </summary>
	static Hashtable instances;

	/// <summary>
	/// The underlying COM Interop Primary Interop Assembly window.
	/// </summary>
	protected EnvDTE.Window window;

	/// <summary>
	/// The events of the underlying window.
	/// </summary>
	private EnvDTE.WindowEvents events;

	static Window()
	{
		instances = new Hashtable();
	}
	
	/// <summary>
	/// Gets a reference to the instance of the window referenced by the base object.
	/// </summary>
	/// <param name="window">The COM Interop Primary Interop Assembly window object to use in the lookup</param>
	/// <returns>A reference to the instance of the window</returns>
	internal static Window GetInstance(EnvDTE.Window window)
	{
		// Cached by COM reference, so the same window returns the same wrapper and the events
		// attached to it. No window, such as no frame or no window losing focus, gives null.
		if(window == null)
		{
			return null;
		}
		Window instance = (Window)instances[window];
		if(instance == null)
		{
			instance = new Window(window);
			TrackInstance(instance);
		}
		return instance;
	}
	
	/// <summary>
	/// Tracks an instance of the specified object.
	/// </summary>
	/// <param name="window">The instance to track</param>
	/// <remarks>
	/// It is safe to call this method multiple times for the same instance.
	/// </remarks>
	private static void TrackInstance(Window window)
	{
		// The check makes a repeat call a no-op instead of a duplicate-key exception.
		if(!instances.ContainsKey(window.window))
		{
			instances.Add(window.window, window);
		}
	}

	/// <summary>
	/// Removes an instance of the specified object from tracking.
	/// </summary>
	/// <param name="window">The instance to remove</param>
	/// <remarks>
	/// It is safe to call this method multiple times for the same instance.
	/// </remarks>
	private static void RemoveInstance(Window window)
	{
		// Only its own entry: a wrapper dropped at WindowClosing must not evict a newer one.
		if(instances[window.window] == window)
		{
			instances.Remove(window.window);
		}
	}
	
	/// <summary>
	/// Protected constructor.
	/// </summary>
	protected internal Window()
	{
	}
	
	/// <summary>
	/// Internal constructor.
	/// </summary>
	/// <param name="window">A COM Interop Primary Interop Assembly window object instance</param>
	private Window(EnvDTE.Window window)
	{
		InitializeWindow(window);
	}
	
	/// <summary>
	/// Sets the underlying window, hooks its events and tracks the instance.
	/// </summary>
	/// <param name="window">A COM Interop Primary Interop Assembly window object instance</param>
	protected internal void InitializeWindow(EnvDTE.Window window)
	{
		this.window = window;
		events = Globals.Application.Events.get_WindowEvents(window);
		events.WindowActivated += new EnvDTE._dispWindowEvents_WindowActivatedEventHandler(Window_Activated);
		events.WindowClosing += new EnvDTE._dispWindowEvents_WindowClosingEventHandler(Window_Closing);
		TrackInstance(this);
	}
	
	/// <summary>
	/// Determines if the associated object or COM Interop Primary Interop Assembly is disposed.
	/// </summary>
	/// <remarks>
	/// For internal use only.
	/// </remarks>
	/// <value>True if the associated object has been disposed</value>
	protected internal bool IsDisposed
	{
		get
		{
			return (window == null);
		}
	}
	
	/// <summary>
	/// Disposes of all managed and unmanaged objects contained in 
	/// or associated with the class.
	/// </summary>
	/// <remarks>
	/// For internal use only.
	/// </remarks>
	protected internal void Dispose()
	{
		if(!IsDisposed)
		{
			// Removed from the cache first, so a later GetInstance for the same window builds a
			// new wrapper.
			RemoveInstance(this);
			try
			{
				// Hiding may fail on a window that is already closed; the failure is ignored so
				// the dispose continues.
				Visible = false;
			}
			catch
			{
			}
			try
			{
				if(this is Toolwindow)
				{
					Toolwindow.RemoveInstance((Toolwindow)this);
				}
			}
			catch
			{
			}
			// Dispose closes the real window and saves it: its callers release the add-in's own
			// tool windows (Toolwindow.DisposeAll at shutdown, a plugin's unload).
			Close(IxdaNix.DOM.SaveMode.Yes);
			events = null;
			// Cleared last, because Close above still needs the COM window.
			window = null;
			
		}
	}
	
	/// <summary>
	/// Called upon garbage collection. Only the cache entry is dropped: the real window may be open
	/// under a newer wrapper, and it is not to be hidden or closed from the finalizer thread.
	/// </summary>
	~Window()
	{
		if(!IsDisposed)
		{
			RemoveInstance(this);
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether the document window supporting IWindow* is set to auto hide.
	/// </summary>
	/// <value>True if the window auto hides</value>
	public bool AutoHides
	{
		get
		{
			return window.AutoHides;
		}
		set
		{
			window.AutoHides = value;
		}
	}
	
	/// <summary>
	/// Gets or sets the document window title in the title bar, on window tabs, or in the Window dialog box.
	/// </summary>
	/// <value>The window title</value>
	public string Caption
	{
		get
		{
			return window.Caption;
		}
		set
		{
			window.Caption = value;
		}
	}
	
	/// <summary>
	/// Gets a reference to the document for this window.
	/// </summary>
	/// <value>A reference to the document</value>
	public IxdaNix.DOM.Document Document
	{
		get
		{
			// A window with no document, such as a tool window, gives null rather than a wrapper.
			if(window.Document != null)
			{
				return IxdaNix.DOM.Document.GetInstance(window.Document);
			}
			else
			{
				return null;
			}
		}
	}
	
	/// <summary>
	/// Gets or sets the height of the document window frame.
	/// </summary>
	/// <value>The height of the document window</value>
	public int Height
	{
		get
		{
			return window.Height;
		}
		set
		{
			window.Height = value;
		}
	}

	/// <summary>
	/// Gets the window handle to the top-level window in the environment.
	/// </summary>
	/// <value>The window handle to the top-level window</value>
	public int HWnd
	{
		get
		{
			return window.HWnd;
		}
	}
	
	/// <summary>
	/// Gets or sets a value that indicates whether the tool window is in the floating state.
	/// </summary>
	/// <value>True if the window is floating</value>
	public bool IsFloating
	{
		get
		{
			return window.IsFloating;
		}
		set
		{
			window.IsFloating = value;
		}
	}
	
	/// <summary>
	/// Gets the kind of window represented.
	/// </summary>
	/// <value>The kind of window represented</value>
	public string Kind
	{
		get
		{
			return window.Kind;
		}
	}
	
	/// <summary>
	/// Gets or sets the x coordinate of the upper left corner of the window frame.
	/// </summary>
	/// <value>The x coordinate of the upper left corner of the window frame</value>
	public int Left
	{
		get
		{
			return window.Left;
		}
		set
		{
			window.Left = value;
		}
	}
	
	/// <summary>
	/// Gets or sets a value indicating whether the tool window is available for linking.
	/// </summary>
	/// <value>True if the window is linkable</value>
	public bool Linkable
	{
		get
		{
			return window.Linkable;
		}
		set
		{
			window.Linkable = value;
		}
	}
	
	/// <summary>
	/// Gets the parent frame of the window.
	/// </summary>
	/// <value>The parent frame of the window</value>
	public Window LinkedWindowFrame
	{
		get
		{
			return Window.GetInstance(window.LinkedWindowFrame);
		}
	}
	
	/// <summary>
	/// Gets or sets the linked window of the tool window.
	/// </summary>
	/// <value>The linked window of the tool window</value>
	public LinkedWindows LinkedWindows
	{
		get
		{
			try
			{
				// Reading LinkedWindows can throw for windows that do not support linking; the
				// message goes to the output window and null is returned.
				if(window.LinkedWindows != null)
				{
					return new LinkedWindows(window.LinkedWindows);
				}
			}
			catch(Exception exception)
			{
				Globals.OutputWindow.WriteLine(exception.Message);
			}
			return null;
		}
	}
	
	/// <summary>
	/// Gets a reference to the underlying COM Interop Primary Interop Assembly object.
	/// </summary>
	/// <value>A reference to the underlying COM Interop Primary Interop Assembly object</value>
	public object Object
	{
		get
		{
			return window;
		}
	}
	
	/// <summary>
	/// Gets a unique identification of the underlying object which is exposed through the Object 
	/// property. Once collected, the object's unique ID (returned as a GUID string in registry 
	/// format) may be used to correctly type the object with code such as the following (in C#).
	/// </summary>
	/// <code>
	/// window.Object = EnvDTE.Window MyWindow = 
	/// System.Runtime.InteropServices.Marshal.CreateWrapperOfType(
	/// window.Object, 
	/// typeof(EnvDTE.Window);
	/// </code>
	/// <value>A unique object identification</value>
	public string ObjectKind
	{
		get
		{
			return window.ObjectKind;
		}
	}
	
	/// <summary>
	/// Gets a reference to the IxdaNix.DOM.Project object containing this Window.
	/// </summary>
	/// <value>A reference to the IxdaNix.DOM.Project object</value>
	public IxdaNix.DOM.Project Project
	{
		get
		{
			return IxdaNix.DOM.Project.GetInstance(window.Project);
		}
	}
	
	/// <summary>
	/// Gets the ProjectItem in which this window exists.
	/// </summary>
	/// <value>The ProjectItem in which this window exists</value>
	public IxdaNix.DOM.ProjectItem ProjectItem
	{
		get
		{
			return IxdaNix.DOM.ProjectItem.GetInstance(window.ProjectItem);
		}
	}
	
	/// <summary>
	/// Gets the Selection object if the document window has a selection.
	/// </summary>
	/// <value>The Selection object if the document window has a selection</value>
	public object Selection
	{
		get
		{
			return window.Selection;
		}
	}
	
	/// <summary>
	/// Gets or sets the location of the top of the document window.
	/// </summary>
	/// <value>The location of the top of the document window</value>
	public int Top
	{
		get
		{
			return window.Top;
		}
		set
		{
			window.Top = value;
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether the window is visible.
	/// </summary>
	/// <value>True if the window is visible</value>
	public bool Visible
	{
		get
		{
			return window.Visible;
		}
		set
		{
			window.Visible = value;
		}
	}
	
	/// <summary>
	/// Gets   or sets the width of the of the document window frame.
	/// </summary>
	/// <value>The width of the document window</value>
	public int Width
	{
		get
		{
			return window.Width;
		}
		set
		{
			window.Width = value;
		}
	}
	
	/// <summary>
	/// Gets or sets the current state of the document window.
	/// </summary>
	/// <value>The current state of the document window</value>
	public WindowState WindowState
	{
		get
		{
			return (WindowState)window.WindowState;
		}
		set
		{
			window.WindowState = (EnvDTE.vsWindowState)value;
		}
	}

	/// <summary>
	/// Activates the document window (switches to the document window. 
	/// </summary>
	public void Activate()
	{
		window.Activate();
	}
	
	/// <summary>
	/// Allows an add-in to immediately attach the base window to a property page or to any other wizard form
	/// that can be hosted inside the IDE.
	/// </summary>
	/// <remarks>
	/// Only use this method if you have a specific window you want to attach to.
	/// </remarks>
	/// <param name="WindowHandle">The window handle to attach</param>
	public void Attach(int WindowHandle)
	{
		window.Attach(WindowHandle);
	}
	
	/// <summary>
	/// Closes a window, with the option to save it first.
	/// </summary>
	/// <param name="Mode">Specifies vsSaveChanges to save the window, or vsSaveChangesNo to close without saving</param>
	public virtual void Close(IxdaNix.DOM.SaveMode Mode)
	{
		try
		{
			// Errors on close, such as a window that is already closed, are ignored.
			window.Close((EnvDTE.vsSaveChanges)Mode);
		}
		catch
		{
		}
	}
	
	/// <summary>
	/// Hides the base window by making it invisible to the user.
	/// </summary>
	public void Detach()
	{
		try
		{
			window.Detach();
		}
		catch
		{
		}
	}
	
	/// <summary>
	/// Shifts the input focus to the tool window you specify.
	/// </summary>
	public void SetFocus()
	{
		window.SetFocus();
	}
	
	/// <summary>
	/// Sets the image displayed on the window's document tab.
	/// </summary>
	/// <param name="picture">Image to place on the window's document tab</param>
	public void SetTabPicture(System.Drawing.Image picture)
	{
		try
		{
			// The image is converted to an OLE picture for COM; conversion or call failures are
			// ignored.
			this.window.SetTabPicture(IPictureDispConverter.ImageToIPictureDisp(picture));
		}
		catch
		{
		}
	}
	
	/// <summary>
	/// Occurs when the window changed input focus.
	/// </summary>
	public event WindowActivatedEventHandler WindowActivated;

	/// <summary>
	/// Occurs when the window is closing.
	/// </summary>
	public event WindowClosingEventHandler WindowClosing;

	/// <summary>
	/// Called when the window changed input focus.
	/// </summary>
	/// <param name="gotFocus">The window which has gotten focus</param>
	/// <param name="lostFocus">The window which lost focus</param>
	private void Window_Activated(EnvDTE.Window gotFocus, EnvDTE.Window lostFocus)
	{
		try
		{
			if(WindowActivated != null)
			{
				WindowActivated(this, new WindowActivatedEventArgs(gotFocus, lostFocus));
			}
		}
		catch(Exception exception)
		{
			Globals.PublishError(exception);
		}
	}

	/// <summary>
	/// Called when the window is closing.
	/// </summary>
	/// <param name="target">The window which is closing</param>
	protected void Window_Closing(EnvDTE.Window target)
	{
		try
		{
			// The wrapper leaves the cache before subscribers run, so their handlers that call
			// GetInstance get a new wrapper.
			RemoveInstance(this);
			if(WindowClosing != null)
			{
				WindowClosing(this, EventArgs.Empty);
			}
		}
		catch(Exception exception)
		{
			Globals.PublishError(exception);
		}
	}
}


/// <summary>
/// A readonly copy of the OutputWindow instance for the IDE. The IDE maintains only one instance of this object
/// at any time.
/// </summary>
public class OutputWindow
{
	/// <summary>
	/// A COM Interop Primary Interop Assembly instance of the Output Window
	/// </summary>
	private EnvDTE.OutputWindow window;
	
	/// <summary>
	/// Retrieve the singleton Output Window instance from the IDE (do not set).
	/// </summary>
	/// <returns>The OutputWindow instance (my version)</returns>
	public static OutputWindow GetInstance()
	{
		try
		{
			// Looks up the output window by its kind constant; each call builds a new wrapper
			// rather than a singleton.
			EnvDTE.Window window = Globals.Application.Windows.Item(EnvDTE.Constants.vsWindowKindOutput);
			EnvDTE.OutputWindow instance = (EnvDTE.OutputWindow)window.Object;
			return new OutputWindow(instance);
		}
		catch(Exception exception)
		{
			// A failed lookup is published and gives null, so callers must check the result.
			Globals.PublishError(exception);
			return null;
		}
	}
	
	/// <summary>
	/// Protected constructor.
	/// </summary>
	private OutputWindow()
	{
	}
		
	/// <summary>
	/// Internal constructor.
	/// </summary>
	/// <param name="window">An OutputWindow instance</param>
	internal OutputWindow(EnvDTE.OutputWindow window)
	{
		this.window = window;
	}
	
	/// <summary>
	/// Determines if the associated object or COM Interop Primary Interop Assembly is disposed.
	/// </summary>
	/// <remarks>
	/// For internal use only.
	/// </remarks>
	/// <value>True if the associated object has been disposed</value>
	internal bool IsDisposed
	{
		get
		{
			return (window == null);
		}
	}
	
	/// <summary>
	/// Disposes of all managed and unmanaged objects contained in 
	/// or associated with the class.
	/// </summary>
	/// <remarks>
	/// For internal use only.
	/// </remarks>
	internal void Dispose()
	{
		if(!IsDisposed)
		{
			window = null;
		}
	}
	
	/// <summary>
	/// Called upon garbage collection.
	/// </summary>
	~OutputWindow()
	{
		Dispose();
	}

	/// <summary>
	/// Gets the active pane in the Windows Collection.
	/// </summary>
	/// <value>The active pane</value>
	public OutputWindowPane ActivePane
	{
		get
		{
			// Each read builds a new pane wrapper; panes are not cached.
			return new OutputWindowPane(window.ActivePane);
		}
	}
	
	/// <summary>
	/// Gets the collection of panes hosted by the output window.
	/// </summary>
	/// <value>The collection of panes</value>
	public OutputWindowPanes OutputWindowPanes
	{
		get
		{
			return new OutputWindowPanes(window.OutputWindowPanes);
		}
	}
	
	/// <summary>
	/// Gets a Window object that represents the window that acts as the parent object for the OutputWindow object.
	/// </summary>
	/// <value>A Window object that represents the window that acts as the parent object for the OutputWindow object</value>
	public Window Parent
	{
		get
		{
			return Window.GetInstance(window.Parent);
		}
	}
}


/// <summary>
/// Enumerate through the set of OutputWindowPane objects.
/// </summary>
internal class OutputWindowPanesEnumerator : IEnumerator
{
	/// <summary>
	/// The current COM Interop Primary Interop Assembly enumerator.
	/// </summary>
	private IEnumerator enumerator;

	/// <summary>
	/// Private, default constructor.
	/// </summary>
	private OutputWindowPanesEnumerator()
	{
	}

	/// <summary>
	/// Internal constructor.
	/// </summary>
	internal OutputWindowPanesEnumerator(IEnumerator enumerator)
	{
		this.enumerator = enumerator;
	}
	
	/// <summary>
	/// Determines if the associated object or COM Interop Primary Interop Assembly is disposed.
	/// </summary>
	/// <remarks>
	/// For internal use only.
	/// </remarks>
	/// <value>True if the associated object has been disposed</value>
	internal bool IsDisposed
	{
		get
		{
			return (this.enumerator == null);
		}
	}
	
	/// <summary>
	/// Disposes of all managed and unmanaged objects contained in 
	/// or associated with the class.
	/// </summary>
	/// <remarks>
	/// For internal use only.
	/// </remarks>
	internal void Dispose()
	{
		if(!IsDisposed)
		{
			this.enumerator = null;
		}
	}
	
	/// <summary>
	/// Called upon garbage collection.
	/// </summary>
	~OutputWindowPanesEnumerator()
	{
		Dispose();
	}

	/// <summary>
	/// Gets the current selected item.
	/// </summary>
	/// <value>The current selected item</value>
	public object Current
	{
		get
		{
			// Each COM pane is wrapped as it is read, so the same pane yields different wrapper
			// objects on separate passes.
			return new IxdaNix.IDE.OutputWindowPane((EnvDTE.OutputWindowPane)enumerator.Current);
		}
	}
	
	/// <summary>
	/// Moves to the next selected item.
	/// </summary>
	/// <returns>True if the move to the next selected item succeeded; otherwise, false</returns>
	public bool MoveNext()
	{
		return enumerator.MoveNext();
	}
	
	/// <summary>
	/// Resets the iteration to the first selected item.
	/// </summary>
	public void Reset()
	{
		enumerator.Reset();
	}
}


/// <summary>
/// A collection of OutputWindowPane objects.
/// </summary>
public class OutputWindowPanes : IEnumerable
{
	/// <summary>
	/// A COM Interop Primary Interop Assembly instance.
	/// </summary>
	private EnvDTE.OutputWindowPanes panes;

	/// <summary>
	/// Private, default constructor.
	/// </summary>
	private OutputWindowPanes()
	{
	}

	/// <summary>
	/// Internal constructor.
	/// </summary>
	internal OutputWindowPanes(EnvDTE.OutputWindowPanes panes)
	{
		this.panes = panes;
	}
	
	/// <summary>
	/// Determines if the associated object or COM Interop Primary Interop Assembly is disposed.
	/// </summary>
	/// <remarks>
	/// For internal use only.
	/// </remarks>
	/// <value>True if the associated object has been disposed</value>
	internal bool IsDisposed
	{
		get
		{
			return (this.panes == null);
		}
	}
	
	/// <summary>
	/// Disposes of all managed and unmanaged objects contained in 
	/// or associated with the class.
	/// </summary>
	/// <remarks>
	/// For internal use only.
	/// </remarks>
	internal void Dispose()
	{
		if(!IsDisposed)
		{
			panes = null;
		}
	}
	
	/// <summary>
	/// Called upon garbage collection.
	/// </summary>
	~OutputWindowPanes()
	{
		Dispose();
	}

	/// <summary>
	/// Gets the number of items in the collection.
	/// </summary>
	/// <value>The number of items in the collection</value>
	public int Count
	{
		get
		{
			return panes.Count;
		}
	}

	/// <summary>
	/// Gets a reference to the underlying COM Interop Primary Interop Assembly object.
	/// </summary>
	/// <value>A reference to the underlying COM Interop Primary Interop Assembly object</value>
	public object Object
	{
		get
		{
			return panes;
		}
	}
	
	/// <summary>
	/// Gets a reference to a panes collection's parent object.
	/// </summary>
	/// <remarks>
	/// Using a panes collection's Parent property to get an object's parent can be faster than walking 
	/// up the object model from the Application object.
	/// </remarks>
	/// <value>A reference to a panes collection's parent object</value>
	public OutputWindow Parent
	{
		get
		{
			return new OutputWindow(panes.Parent);
		}
	}

	/// <summary>
	/// Gets an OutputWindowPane corresponding to the specified index.
	/// </summary>
	/// <value>The matching OutputWindowPane</value>
	public OutputWindowPane this[int index]
	{
		get
		{
			return new OutputWindowPane( panes.Item( index ) );
		}
	}
	
	/// <summary>
	/// Gets an OutputWindowPane corresponding to the specified key.
	/// </summary>
	/// <value>The matching OutputWindowPane</value>
	public OutputWindowPane this[string key]
	{
		get
		{
			return new OutputWindowPane(panes.Item(key));
		}
	}
	
	/// <summary>
	/// Adds a new pane to the OutputWindowPanes collection.
	/// </summary>
	/// <param name="Name">Name of the pane you want to add  to the collection. This key can then be used to reference the pane.</param>
	/// <returns>The newly created or an existing pane of the given name</returns>
	public OutputWindowPane Add(string Name)
	{
		try
		{
			// If adding throws, the existing pane is looked up by name; null comes back only when
			// that lookup fails too.
			return new OutputWindowPane(panes.Add(Name));
		}
		catch
		{
			try
			{
				return this[Name];
			}
			catch(Exception exception)
			{
				Globals.PublishError(exception);
			}
		}
		return null;
	}
	
	/// <summary>
	/// Returns an enumerator that can iterate through the collection of OutputWindowPane objects.
	/// </summary>
	/// <returns>An enumerator</returns>
	public IEnumerator GetEnumerator()
	{
		return new OutputWindowPanesEnumerator(panes.GetEnumerator());
	}
}


/// <summary>
/// An individual pane within an output window.
/// </summary>
public class OutputWindowPane
{
	/// <summary>
	/// A COM Interop Primary Interop Assembly instance.
	/// </summary>
	private EnvDTE.OutputWindowPane pane;

	/// <summary>
	/// Private, default constructor.
	/// </summary>
	private OutputWindowPane()
	{
	}

	/// <summary>
	/// Gets the null output window pane.
	/// </summary>
	internal static OutputWindowPane Empty
	{
		get
		{
			// Built once and reused; with a null pane every member is a no-op or gives an empty
			// value.
			if(emptyOutputWindowPane == null)
			{
				emptyOutputWindowPane = new OutputWindowPane();
				emptyOutputWindowPane.pane = null;
			}
			return emptyOutputWindowPane;
		}
	}
	
	/// <summary>
	/// Internal constructor.
	/// </summary>
	internal OutputWindowPane(EnvDTE.OutputWindowPane pane)
	{
		this.pane = pane;
	}
	
	/// <summary>
	/// Determines if the associated object or COM Interop Primary Interop Assembly is disposed.
	/// </summary>
	/// <remarks>
	/// For internal use only.
	/// </remarks>
	/// <value>True if the associated object has been disposed</value>
	internal bool IsDisposed
	{
		get
		{
			return (this.pane == null);
		}
	}
	
	/// <summary>
	/// Disposes of all managed and unmanaged objects contained in 
	/// or associated with the class.
	/// </summary>
	/// <remarks>
	/// For internal use only.
	/// </remarks>
	internal void Dispose()
	{
		if(!IsDisposed)
		{
			pane = null;
		}
	}
	
	/// <summary>
	/// Called upon garbage collection.
	/// </summary>
	~OutputWindowPane()
	{
		Dispose();
	}

	/// <summary>
	/// Gets the object OutputWindowPanes collection.
	/// </summary>
	/// <value>The object OutputWindowPanes collection</value>
	public OutputWindowPanes Collection
	{
		get
		{
			if(pane != null)
			{
				return new OutputWindowPanes(pane.Collection);
			}
			else
			{
				return null;
			}
		}
	}
	
	/// <summary>
	/// Gets pane object's GUID key.
	/// </summary>
	/// <value>Pane object's GUID key</value>
	public string GUID
	{
		get
		{
			if(pane != null)
			{
				return pane.Guid;
			}
			else
			{
				return "";
			}
		}
	}
	
	/// <summary>
	/// Gets the display name of the pane.
	/// </summary>
	/// <value>The display name of the pane</value>
	public string Name
	{
		get
		{
			if(pane != null)
			{
				return pane.Name;
			}
			else
			{
				return "";
			}
		}
	}
	
	/// <summary>
	/// Gets a reference to the TextDocument object corresponding to the pane.
	/// </summary>
	/// <value>A reference to the TextDocument object corresponding to the pane</value>
	public IxdaNix.DOM.TextDocument TextDocument
	{
		get
		{
			if(pane != null)
			{
				return IxdaNix.DOM.TextDocument.GetInstance(pane.TextDocument);
			}
			else
			{
				return null;
			}
		}
	}
	
	/// <summary>
	/// Makes the corresponding pane active/visible.
	/// </summary>
	public void Activate()
	{
		if(pane == null)
		{
			return;
		}
		try
		{
			pane.Activate();
			// Activating the pane's document parent brings the output window into view as well as
			// selecting the pane.
			pane.TextDocument.Parent.Activate();
		}
		catch
		{
			// All sorts of strange exceptions can occur here so we just catch.
		}
	}
	
	/// <summary>
	/// Clears the pane of all items.
	/// </summary>
	public void Clear()
	{
		if(pane != null)
		{
			pane.Clear();
		}
	}
	
	/// <summary>
	/// Forces all text TextDocument text to task list compatible items so they will 
	/// appear in the Visual Studio .NET task list.
	/// </summary>
	public void ForceItemsToTaskList()
	{
		if(pane != null)
		{
			pane.ForceItemsToTaskList();
		}
	}
	
	/// <summary>
	/// Writes the specified text.
	/// </summary>
	/// <param name="text">Text to write</param>
	public void Write(string text)
	{
		if(pane == null)
		{
			return;
		}
		try
		{
			// Empty text is skipped; null is too, though WriteLine never passes null.
			if(text == null || text == "")
			{
				return;
			}
			pane.OutputString(text);
		}
		catch
		{
			// All sorts of strange exceptions can occur here so we just catch.
		}
	}

	/// <summary>
	/// Writes the specified text, followed by "\r\n".
	/// </summary>
	/// <param name="text">Text to write</param>
	public void WriteLine(string text)
	{
		if(text == null)
		{
			// A null line becomes an empty one, so WriteLine(null) still writes "\r\n".
			text = "";
		}
		Write(text + "\r\n");
	}

	/// <summary>
	/// The blank output window pane.
	/// </summary>
	private static OutputWindowPane emptyOutputWindowPane = null;
}
}
