namespace IxdaNix.DOM
{
using System;
using System.Collections;

/// <summary>
/// Represents a span within a file.
/// </summary>
public class FileSpan : IComparable
{
	/// <summary>
	/// The starting point of the span.
	/// </summary>
	TextPoint startPoint;
	
	/// <summary>
	/// The ending point of the span.
	/// </summary>
	TextPoint endPoint;
	
	/// <summary>
	/// Protected constructor.
	/// </summary>
	protected internal FileSpan()
	{
	}
	
	/// <summary>
	/// Internal initializer.
	/// </summary>
	/// <param name="start">The starting point of the span</param>
	/// <param name="end">The ending point of the span</param>
	internal void Initialize(TextPoint start, TextPoint end)
	{
		// Endpoints may arrive in either order; swapping them here keeps startPoint at or before
		// endPoint, which Contains, Lines and the Text range rely on.
		if(start.GreaterThan(end))
		{
			TextPoint temp = start;
			start = end;
			end = temp;
		}
	
		this.startPoint = start;
		this.endPoint = end;
	}

	/// <summary>
	/// Internal constructor.
	/// </summary>
	/// <param name="start">The starting point of the span</param>
	/// <param name="end">The ending point of the span</param>
	internal FileSpan(TextPoint start, TextPoint end)
	{
		Initialize(start, end);
	}
	
	/// <summary>
	/// Internal constructor.
	/// </summary>
	/// <param name="start">The starting point of the span</param>
	/// <param name="end">The ending point of the span</param>
	internal FileSpan(EnvDTE.TextPoint start, EnvDTE.TextPoint end)
	{
		Initialize(TextPoint.GetInstance(start), TextPoint.GetInstance(end));
	}
	
	/// <summary>
	/// Internal constructor.
	/// </summary>
	/// <param name="selection">A selection within a document</param>
	internal FileSpan(TextSelection selection)
	{
		// TopPoint and BottomPoint are already ordered top to bottom, so this constructor skips
		// Initialize and its swap.
		startPoint = selection.TopPoint;
		endPoint = selection.BottomPoint;
	}
	
	/// <summary>
	/// Internal constructor.
	/// </summary>
	/// <param name="element">A code element within a document</param>
	internal FileSpan(CodeElement element)
	{
		// Assigned directly without the ordering check in Initialize, so the element's StartPoint
		// is taken to precede its EndPoint.
		startPoint = element.StartPoint;
		endPoint = element.EndPoint;
	}
	
	/// <summary>
	/// Internal constructor.
	/// </summary>
	/// <param name="range">A range within a document</param>
	internal FileSpan(EnvDTE.TextRange range)
	{
		// Both range ends are wrapped as edit points before ordering, so the stored points can
		// later create edit points for text access.
		Initialize(EditPoint.GetInstance(range.StartPoint), EditPoint.GetInstance(range.EndPoint));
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
			// Dispose clears startPoint, so a null start is the single marker of a disposed span;
			// any other constructor path that leaves it null also reads as disposed.
			return (startPoint == null);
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
		// The guard makes Dispose idempotent, so the finalizer may run it after an explicit call.
		if(!IsDisposed)
		{
			startPoint = null;
			endPoint = null;
		}
	}
	
	/// <summary>
	/// Called upon garbage collection.
	/// </summary>
	~FileSpan()
	{
		Dispose();
	}

	/// <summary>
	/// Gets the start of a file.
	/// </summary>
	/// <value>The start of a file</value>
	public FileLocation Start
	{
		get
		{
			// A new FileLocation is built on every read, so callers comparing Start values compare
			// separate wrapper instances.
			return new FileLocation((EnvDTE.TextPoint)startPoint.Object);
		}
	}

	/// <summary>
	/// Gets the end of a file.
	/// </summary>
	/// <value>The end of a file</value>
	public FileLocation Stop
	{
		get
		{
			return new FileLocation((EnvDTE.TextPoint)endPoint.Object);
		}
	}

	/// <summary>
	/// Gets or sets the text of a specified file location in a file.
	/// </summary>
	/// <value>The text of a specified file location</value>
	public string Text
	{
		get
		{
			// The edit point is created from startPoint so reading or replacing leaves the stored
			// points untouched; endPoint bounds the range.
			EditPoint anchor = startPoint.CreateEditPoint();
			return anchor.GetText(endPoint);
		}
		set
		{
			EditPoint anchor = startPoint.CreateEditPoint();
			// The final 0 passes no replace-option flags to ReplaceText.
			anchor.ReplaceText(endPoint, value, 0);
		}
	}
	
	/// <summary>
	/// Gets all of the lines within a file.
	/// </summary>
	/// <value>All of the lines within a file</value>
	public FileLines Lines
	{
		get
		{
			return new FileLines(this);
		}
	}
	
	/// <summary>
	/// Determines whether the file span contains the specified file location.
	/// </summary>
	/// <param name="location">The location to search for</param>
	/// <returns>True if the span contains the location</returns>
	public bool Contains(FileLocation location)
	{
		// Both ends are inclusive: a location equal to Start or to Stop counts as inside the span.
		if(location.LessThan(Start) || location.GreaterThan(Stop))
		{
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Determines whether the file span contains the specified text point.
	/// </summary>
	/// <param name="point">The text point to search for</param>
	/// <returns>True if the span contains the text point</returns>
	public bool Contains(TextPoint point)
	{
		// Same inclusive test as the location overload, compared against the underlying points of
		// Start and Stop.
		if(point.LessThan(TextPoint.GetInstance(Start.Point)) || point.GreaterThan(TextPoint.GetInstance(Stop.Point)))
		{
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Selects all of the text within the code file.
	/// </summary>
	/// <returns>The entire file selected</returns>
	public TextSelection Select()
	{
		// The selection is first collapsed to the end and then extended back to the start, so the
		// caret finishes at the top of the span.
		TextSelection selection = startPoint.Parent.Selection;
		selection.MoveTo(false, endPoint);
		selection.MoveTo(true, startPoint);
		return selection;
	}

	/// <summary>
	/// Opens the owning document and shows the span.
	/// </summary>
	/// <param name="how">Indicates how to show the span</param>
	/// <returns>True if the span could be shown</returns>
	public virtual bool Show(ShowMode how)
	{
		startPoint.Parent.Open();
		// The owning document is opened first because showing a point in a closed document can
		// fail; the result reports whether the point was shown.
		return startPoint.TryToShow(how);
	}
	
	/// <summary>
	/// Comparison routine used by array sorting functions.
	/// </summary>
	/// <param name="obj">Object to compare against</param>
	/// <returns>-1 if less than 0 if equal and 1 if greater than</returns>
	public int CompareTo(object obj)
	{
		// Ordering is by starting line only: spans that start on the same line compare equal
		// whatever their columns or ends.
		try
		{
			FileSpan item = (FileSpan)obj;
			if(startPoint.Line < item.startPoint.Line)
			{
				return -1;
			}
			else if(startPoint.Line > item.startPoint.Line)
			{
				return 1;
			}
		}
		catch
		{
		}

		// A non-FileSpan argument, or a disposed span whose points are null, lands in the empty
		// catch and compares as equal instead of throwing.
		return 0;
	}
}

/// <summary>
/// Enumerate the lines within a file.
/// </summary>
internal class FileLinesEnumerator : IEnumerator
{
	/// <summary>
	/// Message used when a disposed object is accessed.
	/// </summary>
	private const string disposedMessage = "The object referred to by this enumerator has been disposed and is no longer available.";

	/// <summary>
	/// The contents of the file.
	/// </summary>
	FileLines lines;
	
	/// <summary>
	/// The current line (remove one from this for index).
	/// </summary>
	int currentLine;

	/// <summary>
	/// Private, default contructor.
	/// </summary>
	private FileLinesEnumerator()
	{
	}
	
	/// <summary>
	/// Internal constructor.
	/// </summary>
	/// <param name="lines">A reference to the outer container (set to null when we are disposed)</param>
	internal FileLinesEnumerator(FileLines lines)
	{
		// The enumerator holds the collection itself, not a copy, so Count is re-read on every
		// MoveNext and edits during enumeration change the range.
		this.lines = lines;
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
			return (this.lines == null);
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
			lines = null;
		}
	}
	
	/// <summary>
	/// Called upon garbage collection.
	/// </summary>
	~FileLinesEnumerator()
	{
		Dispose();
	}

	/// <summary>
	/// Moves to the next selected item.
	/// </summary>
	/// <returns>True if the move to the next selected item succeeded; otherwise, false</returns>
	public bool MoveNext()
	{
		// The disposed check runs on the collection, not on this enumerator; once this enumerator
		// has been disposed, lines is null and the access throws NullReferenceException.
		if(lines.IsDisposed)
		{
			throw new ObjectDisposedException(lines.ToString(), disposedMessage);
		}
		else if(currentLine < lines.Count)
		{
			currentLine++;
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Resets the iteration to the first selected item.
	/// </summary>
	/// <remarks>Use MoveNext to move to the first selected item.</remarks>
	public void Reset()
	{
		if(lines.IsDisposed)
		{
			throw new ObjectDisposedException(lines.ToString(), disposedMessage);
		}

		this.currentLine = 0;
	}
	
	/// <summary>
	/// Gets the current selected item.
	/// </summary>
	/// <value>The current selected item</value>
	public object Current
	{
		get
		{
			if(lines.IsDisposed)
			{
				throw new ObjectDisposedException(lines.ToString(), disposedMessage);
			}
			
			// Read before the first MoveNext, currentLine is 0, the index is -1 and the indexer
			// throws IndexOutOfRangeException.
			return lines[currentLine - 1];
		}
	}
}

/// <summary>
/// A collection of lines contained within a code file.
/// </summary>
public class FileLines : IEnumerable
{
	/// <summary>
	/// The file which owns me.
	/// </summary>
	FileSpan span;
	
	/// <summary>
	/// Protected constructor.
	/// </summary>
	protected internal FileLines()
	{
	}
	
	/// <summary>
	/// Protected constructor.
	/// </summary>
	/// <param name="span">A file</param>
	protected internal FileLines(FileSpan span)
	{
		this.span = span;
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
			return (span == null);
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
			span = null;
		}
	}
	
	/// <summary>
	/// Called upon garbage collection.
	/// </summary>
	~FileLines()
	{
		Dispose();
	}

	/// <summary>
	/// Gets the total count of lines in the file.
	/// </summary>
	/// <value>The total count of lines in the file</value>
	public int Count
	{
		get
		{
			// Both end lines are counted, so a span on lines 3 to 5 gives 5 - 3 + 1 = 3, and a
			// span on a single line gives 1.
			return (span.Stop.Line - span.Start.Line + 1);
		}
	}

	/// <summary>
	/// Gets or sets a single line corresponding to the specified index.
	/// </summary>
	/// <value>The item corresponding to the specified index</value>
	public string this[int index]
	{
		get
		{
			EditPoint lineAnchor, eolAnchor;
			
			// Valid indexes are 0 to Count - 1, relative to the span's first line rather than to
			// the document.
			if(index < 0 || index >= this.Count)
			{
				throw new IndexOutOfRangeException();
			}
			
			lineAnchor = EditPoint.GetInstance(span.Start.Point.CreateEditPoint());
			// Index 0 is the span's own first line, so a span starting on line 10 maps index 2 to
			// document line 12.
			lineAnchor.LineDown(index);
			lineAnchor.StartOfLine();
			// The end anchor starts on the same line and moves to its end, so the text read
			// excludes the line break.
			eolAnchor = lineAnchor.CreateEditPoint();
			eolAnchor.EndOfLine();
			return lineAnchor.GetText(eolAnchor);
		}
		set
		{
			EditPoint lineAnchor, eolAnchor;
			
			if(index < 0 || index >= this.Count)
			{
				throw new IndexOutOfRangeException();
			}

			lineAnchor = EditPoint.GetInstance(span.Start.Point.CreateEditPoint());
			lineAnchor.LineDown(index);
			lineAnchor.StartOfLine();
			eolAnchor = lineAnchor.CreateEditPoint();
			eolAnchor.EndOfLine();

			// On the first line the anchor may sit at or before the span start; that case deletes
			// and inserts instead of calling ReplaceText.
			if(lineAnchor.GreaterThan(TextPoint.GetInstance(span.Start.Point)))
			{
				lineAnchor.ReplaceText(eolAnchor, value, 0);
			}
			else
			{
				// Removing the old text before inserting leaves the insertion at the start of the
				// line, with the new text after the anchor.
				lineAnchor.Delete(eolAnchor);
				lineAnchor.Insert(value);
			}
		}
	}
	
	/// <summary>
	/// Returns an enumerator that can iterate through the lines in the code file.
	/// </summary>
	/// <returns>An enumerator</returns>
	public IEnumerator GetEnumerator()
	{
		// Each call returns a new enumerator positioned before the first line.
		return new FileLinesEnumerator(this);
	}
}

/// <summary>
/// A specialized collection of regions.
/// </summary>
public class Regions : ICollection
{
	/// <summary>
	/// The items in this collection.
	/// </summary>
	ArrayList items;
	
	/// <summary>
	/// Protected constructor.
	/// </summary>
	internal Regions()
	{
		// A fresh list per instance; Dispose nulls it, and every member except Clear then throws
		// on the null list.
		items = new ArrayList();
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
	internal void Dispose()
	{
		if(!IsDisposed)
		{
			items = null;
		}
	}
	
	/// <summary>
	/// Called upon garbage collection.
	/// </summary>
	~Regions()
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
			// Provided only to satisfy ICollection; no member of this class locks on it.
			return items.SyncRoot;
		}
	}

	/// <summary>
	/// Copies the region items into a one-dimensional array instance at the specified index.
	/// </summary>
	/// <param name="array"></param>
	/// <param name="index"></param>
	public void CopyTo(Array array, int index)
	{
		items.CopyTo(array, index);
	}
	
	/// <summary>
	/// Returns a basic enumerator that can iterate through the region collection.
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
	/// Gets a CodeRegion corresponding to the specified index.
	/// </summary>
	/// <value>The matching item</value>
	public CodeRegion this[int index]
	{
		get
		{
			return (CodeRegion)items[index];
		}
	}
	
	/// <summary>
	/// Clears the arraylist of all items.
	/// </summary>
	internal void Clear()
	{
		// The null check lets Clear run on a disposed collection without throwing.
		if(items != null)
		{
			while(items.Count > 0)
			{
				// Items are removed one at a time from the front so that each removal passes
				// through RemoveAt and its error publishing.
				RemoveAt(0);
			}
		}
	}
	
	/// <summary>
	/// Adds a new item
	/// </summary>
	/// <param name="item">The new item</param>
	internal void Add(CodeRegion item)
	{
		items.Add(item);
	}
	
	/// <summary>
	/// Removes a region at the specified index.
	/// </summary>
	/// <param name="index">Index of the item to be removed</param>
	internal void RemoveAt(int index)
	{
		try
		{
			// An out-of-range index is reported through Globals.PublishError and swallowed; the
			// caller sees no exception.
			items.RemoveAt(index);
		}
		catch(Exception exception)
		{
			Globals.PublishError(exception);
		}
	}
	
	/// <summary>
	/// Determines whether the specified region exists.
	/// </summary>
	/// <param name="item">Item to check for (case-sensitive)</param>
	/// <returns>True if the item exists in the collection</returns>
	public bool Contains(CodeRegion item)
	{
	  return items.Contains(item);
	}

	/// <summary>
	/// Copies the items in the collection to the specified list.
	/// </summary>
	/// <param name="list">List to append items from this collection to</param>
	internal void CopyTo(Regions list)
	{
		// Items are appended to the target, not replacing it, so duplicates can build up if called
		// twice on the same list.
		foreach(CodeRegion item in items)
		{
			list.Add(item);
		}
	}

	/// <summary>
	/// Sorts the items.
	/// </summary>
	internal void Sort()
	{
		// Sorting uses FileSpan.CompareTo, so regions are ordered by starting line only.
		items.Sort();
	}
}


/// <summary>
/// Represents a region in a code file.
/// </summary>
public class CodeRegion : FileSpan
{
	/// <summary>
	/// The parent region.
	/// </summary>
	FileSpan parent;

	/// <summary>
	/// Private, default constructor.
	/// </summary>
	private CodeRegion()
	{
	}

	/// <summary>
	/// Internal constructor.
	/// </summary>
	internal CodeRegion(FileSpan parent, EditPoint startPoint, ArrayList points)
	{
		// Leading and trailing whitespace and line breaks are trimmed before the match, and the
		// line is lowered so "#Region" also matches.
		char[] trimChars = new char[]{' ', '\t', '\r', '\n'};
		children = new Regions();
		this.parent = parent;
		// points holds the remaining directive positions in document order; this loop consumes
		// them, so nested regions and the caller share the list.
		while(points.Count > 0)
		{
			EditPoint currentPoint = (EditPoint)points[0];
			// Removing the point before recursing lets a nested region continue from the next
			// directive without seeing this one again.
			points.RemoveAt(0);
			currentPoint.StartOfLine();
			string text = currentPoint.GetLine().Trim(trimChars).ToLower();
			// A further #region opens a child region, which consumes points up to and including
			// its own closing directive.
			if(text.StartsWith("#region"))
			{
				this.children.Add(new CodeRegion(this, currentPoint, points));
			}
			else
			{
				// The first directive that is not #region is taken as the closing one; the region
				// runs from its opening line to this line.
				this.Initialize(startPoint, currentPoint);
				return;
			}
		}
		// When the points run out with no closing directive, the region extends to the end of the
		// document.
		this.Initialize(startPoint, startPoint.Parent.EndPoint.CreateEditPoint());
	}
	
	/// <summary>
	/// Disposes of all managed and unmanaged objects contained in or associated with the class.
	/// </summary>
	/// <remarks>
	/// For internal use only.
	/// </remarks>
	internal new void Dispose()
	{
		// The base IsDisposed is used, so a second call or a later finalizer run does nothing
		// after the start point has been cleared.
		if(!IsDisposed)
		{
			base.Dispose();
			this.children = null;
		}
	}
	
	/// <summary>
	/// Called upon garbage collection.
	/// </summary>
	~CodeRegion()
	{
		Dispose();
	}

	/// <summary>
	/// Gets a reference to the parent span.
	/// </summary>
	/// <value>A reference to the parent span</value>
	public FileSpan Parent
	{
		get
		{
			return parent;
		}
	}

	/// <summary>
	/// Only set in the constructor and cleared by Dispose, so it is null after disposal.
	/// </summary>
	Regions children;
	
	/// <summary>
	/// Gets all of the children regions.
	/// </summary>
	/// <value>All of the children regions</value>
	public Regions Children
	{
		get
		{
			return children;
		}
	}
	
	/// <summary>
	/// Gets the name of the region.
	/// </summary>
	/// <value>The name of the region</value>
	public string Name
	{
		get
		{
			// Line 0 is the #region line; the keyword length is cut from the trimmed text, so
			// "#region Helpers" gives "Helpers".
			string name = this.Lines[0].Trim();
			// Substring assumes the first line starts with the keyword exactly as "#region" is
			// long; a line of fewer than 7 characters makes it throw.
			name = name.Substring("#region".Length).Trim();
			return name;
		}
	}
	
	/// <summary>
	/// Shows the next selected item.
	/// </summary>
	/// <param name="how">Indicates how to display the item</param>
	public void Show(ShowMode how)
	{
		// Ancestor regions are shown first, outermost ending first, so an enclosing region is open
		// before this one is shown.
		if((parent != null) && (parent is CodeRegion))
		{
			((CodeRegion)parent).Show(how);
		}
		base.Show(how);
		// Select moves the caret to the top, and moving it again to Start without extending
		// collapses the selection there.
		Select().MoveTo(false, TextPoint.GetInstance(Start.Point));
	}
}

/// <summary>
/// Represents a single code file the C# language.
/// </summary>
public class CodeFile : FileSpan
{
	/// <summary>
	/// A hashtable containing all of the wrapper instances returned to the end-user.
	/// </summary>
	static Hashtable instances;

	static CodeFile()
	{
		// One cache shared by all CodeFile wrappers, keyed by the project item.
		instances = new Hashtable();
	}
	
	/// <summary>
	/// Gets a reference to the instance of the file referenced by the specified COM Interop 
	/// Primary Interop Assembly.
	/// </summary>
	/// <param name="item">A COM Interop Primary Interop Assembly base project item interface</param>
	/// <returns>A reference to the instance of the object</returns>
	internal static CodeFile GetInstance(EnvDTE.ProjectItem item)
	{
		// The table is looked up with the key TrackInstance stores: the item's ProjectItem wrapper.
		CodeFile instance = (CodeFile)instances[ProjectItem.GetInstance(item)];
		if(instance == null)
		{
			instance = new CodeFile(item);
			TrackInstance(instance);
		}
		return instance;
	}
	
	/// <summary>
	/// Tracks an instance of the specified object.
	/// </summary>
	/// <param name="instance">The instance to track</param>
	/// <remarks>
	/// It is safe to call this method multiple times for the same instance.
	/// </remarks>
	private static void TrackInstance(CodeFile instance)
	{
		// The presence check makes a repeated call a no-op instead of having Hashtable.Add throw
		// on a duplicate key.
		if(!instances.ContainsKey(instance.projectItem))
		{
			instances.Add(instance.projectItem, instance);
		}
	}

	/// <summary>
	/// Removes an instance of the specified object from tracking.
	/// </summary>
	/// <param name="instance">The instance to remove</param>
	/// <remarks>
	/// It is safe to call this method multiple times for the same instance.
	/// </remarks>
	private static void RemoveInstance(CodeFile instance)
	{
		// A check followed by a remove, so calling it for an instance that is not tracked does
		// nothing.
		if(instances.ContainsKey(instance.projectItem))
		{
			instances.Remove(instance.projectItem);
		}
	}
	
	/// <summary>
	/// Private, default constructor.
	/// </summary>
	private CodeFile()
	{
	}
	
	/// <summary>
	/// Private constructor.
	/// </summary>
	/// <param name="item">A project item corresponding to a C# file</param>
	private CodeFile(EnvDTE.ProjectItem item)
	{
		try
		{
			this.projectItem = ProjectItem.GetInstance(item);
			this.fcm = item.FileCodeModel;
			// The first top-level code element is used only to reach the text document; a file
			// with no code elements fails here.
			CodeElement module = CodeElement.GetInstance(fcm.CodeElements.Item(1));
			this.textDocument = module.StartPoint.Parent;
			this.document = textDocument.Document;
			// The subscription runs before Initialize; if a later step throws, the handler stays
			// attached to a half-built instance.
			this.textDocument.LineChanged += new IxdaNix.DOM.LineChangedEventHandler(TextDocument_LineChanged);
			EditPoint start = module.StartPoint.CreateEditPoint();
			// The module's points are only a starting place: both ends are moved to the document
			// bounds, so the span covers the whole file.
			start.StartOfDocument();
			EditPoint end = module.EndPoint.CreateEditPoint();
			end.EndOfDocument();
			Initialize(start, end);
		}
		finally
		{
			// In a finally block, so the instance is tracked even when setup throws, as long as
			// projectItem was assigned first.
			TrackInstance(this);
		}
	}
	
	/// <summary>
	/// Determines if the associated object or COM Interop Primary Interop Assembly is disposed.
	/// </summary>
	/// <remarks>
	/// For internal use only.
	/// </remarks>
	/// <value>True if the associated object has been disposed</value>
	internal new bool IsDisposed
	{
		get
		{
			// Disposal is keyed on fcm rather than on the base start point, so this can report
			// live while the base span is already cleared.
			return (fcm == null);
		}
	}
	
	/// <summary>
	/// Disposes of all managed and unmanaged objects contained in 
	/// or associated with the class.
	/// </summary>
	/// <remarks>
	/// For internal use only.
	/// </remarks>
	internal new void Dispose()
	{
		if(!IsDisposed)
		{
			// The instance is removed from the cache before its fields are cleared, while
			// projectItem is still available as the key.
			RemoveInstance(this);
			if(textDocument != null)
			{
				textDocument.LineChanged -= new IxdaNix.DOM.LineChangedEventHandler(TextDocument_LineChanged);
			}
			fcm = null;
			textDocument = null;
			document = null;
			base.Dispose();
		}
	}
	
	/// <summary>
	/// Called upon garbage collection.
	/// </summary>
	~CodeFile()
	{
		Dispose();
	}

	/// <summary>
	/// Gets all of the classes within a file.
	/// </summary>
	/// <value>All of the classes</value>
	public CodeElements Classes
	{
		get
		{
			return GetChildrenOfType(typeof(CodeClass));
		}
	}
	
	/// <summary>
	/// Gets all of the code elements within the file.
	/// </summary>
	/// <value>A collection of code elements</value>
	public CodeElements CodeElements
	{
		get
		{
			try
			{
				// Returns null, not an empty collection, when the model has no elements; callers
				// that foreach over it then throw.
				if((fcm == null) || (fcm.CodeElements == null) || (fcm.CodeElements.Count == 0))
				{
					return null;
				}
				else
				{
					return new CodeElements(fcm.CodeElements, this);
				}
			}
			catch(Exception exception)
			{
				Globals.PublishError(exception);
				return null;
			}
		}
	}

	/// <summary>
	/// Gets the indent size of the document.
	/// </summary>
	/// <value>The indent size of the document</value>
	public int IndentSize
	{
		get
		{
			return textDocument.IndentSize;
		}
	}
	
	/// <summary>
	/// Determines whether the project item is considered open.
	/// </summary>
	/// <value>True if the file is open</value>
	public bool IsOpen
	{
		get
		{
			// The file counts as open when either the code view or the text view is open.
			return projectItem.IsOpen(ViewMode.Code) || projectItem.IsOpen(ViewMode.Text);
		}
	}
	
	/// <summary>
	/// Gets the code language of the document.
	/// </summary>
	/// <value>The code language of the document</value>
	public CodeLanguage Language
	{
		get
		{
			return textDocument.Language;
		}
	}

	/// <summary>
	/// Gets all of the namespaces within a file.
	/// </summary>
	/// <value>All of the namespaces</value>
	public CodeElements Namespaces
	{
		get
		{
			CodeElements namespaces = new CodeElements(this);
			// Descends through namespace members only for namespaces, and class members only for
			// classes, matching on exact runtime type.
			WalkCodeElements(this.CodeElements, namespaces, typeof(CodeNamespace));
			return namespaces;
		}
	}
	
	/// <summary>
	/// Gets the project which owns the code file.
	/// </summary>
	/// <value>The project which owns the code file</value>
	public ProjectItem Parent
	{
		get
		{
			return projectItem;
		}
	}
	
	/// <summary>
	/// Gets all of the source code regions within the file.
	/// </summary>
	/// <value>All of the source code regions</value>
	public Regions Regions
	{
		get
		{
			// Regions are rebuilt from the document text on each read; the result is not cached.
			return FindRegions();
		}
	}
	
	/// <summary>
	/// Gets the text selection within the document.
	/// </summary>
	/// <value>The text selection</value>
	public TextSelection Selection
	{
		get
		{
			return textDocument.Selection;
		}
	}
	
	/// <summary>
	/// Gets the tab size of the documnet.
	/// </summary>
	/// <value>The tab size</value>
	public int TabSize
	{
		get
		{
			return textDocument.TabSize;
		}
	}

	/// <summary>
	/// Gets the type of the text document.
	/// </summary>
	/// <remarks>
	/// Currently specified as one of 4 values: code (fals back to text), 
	/// object designer, xml designer, or XDCR.
	/// </remarks>
	/// <value>The type of the text document</value>
	public string Type
	{
		get
		{
			return textDocument.Type;
		}
	}

	/// <summary>
	/// Shows the code file and its associated owner.
	/// </summary>
	public void Activate()
	{
		// Opens in code view if the file is not open, so the document can be activated.
		if(!IsOpen)
		{
			Open();
		}
		document.Activate();
	}
	
	/// <summary>
	/// Clears all bookmarks pointing to lines in the file.
	/// </summary>
	public void ClearBookmarks()
	{
		textDocument.ClearBookmarks();
	}
	
	/// <summary>
	/// Closes the code file.
	/// </summary>
	/// <param name="save">Specifies if the file should be saved</param>
	public void Close(SaveMode save)
	{
		document.Close(save);
	}
	
	/// <summary>
	/// Locates a code element in the file from a specified point.
	/// </summary>
	/// <param name="kind">The type of element to search for</param>
	/// <param name="point">The text point to search from</param>
	/// <returns>The code element</returns>
	public CodeElement CodeElementFromPoint(ElementKind kind, TextPoint point)
	{
		// Returns the first top-level element whose search finds a match; throws when CodeElements
		// is null for an empty file.
		foreach(CodeElement element in this.CodeElements)
		{
			CodeElement item = element.CodeElementFromPoint(kind, point);
			if(item != null)
			{
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// Gets all of the children code elements of the specified type.
	/// </summary>
	/// <param name="type">Type of code element to get (eg. typeof(CodeFunction))</param>
	/// <returns>All children of the specified type</returns>
	public CodeElements GetChildrenOfType(Type type)
	{
		CodeElements children = new CodeElements(this);
		try
		{
			foreach(CodeElement element in CodeElements)
			{
				// Matches on the exact wrapper type, so subclasses of the requested type are not
				// included.
				if(element.GetType() == type)
				{
					children.Add(element);
				}
				// Each element's own matching descendants are appended after it, giving a
				// depth-first order.
				children.AppendFrom(element.GetChildrenOfType(type));
			}
		}
		catch(Exception exception)
		{
			Globals.PublishError(exception);
		}
		return children;
	}

	/// <summary>
	/// Opens the code file.
	/// </summary>
	public void Open()
	{
		textDocument.ProjectItem.Open(ViewMode.Code);
	}
	
	/// <summary>
	/// Displays the print dialog box and prints the active file to the specified printer.
	/// </summary>
	public void Print()
	{
		this.textDocument.Print();
	}
	
	/// <summary>
	/// Walks all of the code elements beneath the specified root.
	/// </summary>
	/// <param name="source">Root code element</param>
	/// <param name="dest">All children code elements</param>
	/// <param name="type">Type of code element to search for</param>
	private void WalkCodeElements(CodeElements source, CodeElements dest, Type type)
	{
		try
		{
			foreach(IxdaNix.DOM.CodeElement item in source)
			{
				if(item.GetType() == type)
				{
					dest.Add(item);
				}
				// Namespaces are not walked into when collecting namespaces, so nested namespaces
				// are left out.
				if(item is IxdaNix.DOM.CodeNamespace && type != typeof(IxdaNix.DOM.CodeNamespace))
				{
					WalkCodeElements(((IxdaNix.DOM.CodeNamespace)item).Members, dest, type);
				}
				if(item is IxdaNix.DOM.CodeClass && type != typeof(IxdaNix.DOM.CodeClass))
				{
					WalkCodeElements(((IxdaNix.DOM.CodeClass)item).Members, dest, type);
				}
			}
		}
		catch
		{
		}
	}
	
	/// <summary>
	/// Locates every region in the file.
	/// </summary>
	/// <returns>All of the regions</returns>
	private Regions FindRegions()
	{
		Regions regions = new Regions();
		ArrayList matches = new ArrayList();
		EditPoint last, ptr = EditPoint.GetInstance(Start.Point.CreateEditPoint());
		// The search starts from the beginning of the document, not from the span start.
		ptr.StartOfDocument();
		while(!ptr.AtEndOfDocument)
		{
			// The pattern uses the environment's own regular-expression syntax, where "@" means
			// zero or more; it matches "#region" and "#end region" or "#endregion" at the start of
			// a line, including hidden text.
			if(!ptr.FindPattern(@"(^[ \t]*\#region)|(^[ \t]*\#end[ ]@region)", (int)EnvDTE.vsFindOptions.vsFindOptionsMatchInHiddenText |
				(int)EnvDTE.vsFindOptions.vsFindOptionsRegularExpression))
			{
				break;
			}
			// Each match is stored as its own edit point because ptr keeps moving.
			matches.Add(ptr.CreateEditPoint());
			// Moving to the end of the line keeps the next search from matching the same directive
			// again.
			ptr.EndOfLine();
		}
		// Each pass opens a top-level region, which takes its nested and closing directives from
		// matches; a stray closing directive starts a region of its own.
		while(matches.Count > 0)
		{
			last = (EditPoint)matches[0];
			matches.RemoveAt(0);
			regions.Add(new CodeRegion(this, last, matches));
		}
		return regions;
	}

	/// <summary>
	/// Occurs when a line within the document has changed.
	/// </summary>
	public event LineChangedEventHandler LineChanged;

	/// <summary>
	/// Called whenever a line in the document changes.
	/// </summary>
	/// <param name="sender">The sender of the event</param>
	/// <param name="e">The arguments for the event</param>
	private void TextDocument_LineChanged(object sender, LineChangedEventArgs e)
	{
		try
		{
			// Exceptions from subscriber handlers are published, so a faulty subscriber does not
			// reach the document's event source.
			if(LineChanged != null)
			{
				LineChanged(sender, e);
			}
		}
		catch(Exception exception)
		{
			Globals.PublishError(exception);
		}
	}

	/// <summary>
	/// Internal COM Interop Primary Interop Assembly base project item interface.
	/// </summary>
	ProjectItem projectItem;

	/// <summary>
	/// Internal COM Interop Primary Interop Assembly file code model.
	/// </summary>
	EnvDTE.FileCodeModel fcm;
	
	/// <summary>
	/// Internal COM Interop Primary Interop Assembly text document.
	/// </summary>
	TextDocument textDocument;
	
	/// <summary>
	/// Internal COM Interop Primary Interop Assembly document.
	/// </summary>
	Document document;
}
}
