using EnvDTE;

namespace IxdaNix.DOM
{
	/// <summary>
	/// Thin wrapper around an EnvDTE.TextPoint. After Dispose, every member except IsDisposed and
	/// Point throws NullReferenceException.
	/// </summary>
	public class FileLocation
	{
		private EnvDTE.TextPoint point;

		/// <summary>
		/// Initializes a new instance of the <see cref="IxdaNix.DOM.FileLocation"/> class.
		/// </summary>
		protected internal FileLocation() {}

		/// <summary>
		/// Initializes a new instance of the <see cref="IxdaNix.DOM.FileLocation"/> class.
		/// </summary>
		/// <param name="point">An EnvDTE.TextPoint object that represents a point within the file.</param>
		internal FileLocation(EnvDTE.TextPoint point)
		{
			this.point = point;
		}

		internal bool IsDisposed 
		{
			// Disposal is marked only by dropping the point reference; no COM release happens
			// here.
			get { return point == null;	}
		}

		internal void Dispose()
		{
			if (!this.IsDisposed)
			{
				this.point = null;
			}
		}

		/// <summary>
		/// Dispose only clears a field, so running it from the finalizer touches no other object.
		/// </summary>
		~FileLocation() 
		{
			this.Dispose();
		}

		/// <summary>
		/// Gets the absolute character offset from the start of the document, including
		/// all line-ending characters.
		/// </summary>
		public int AbsoluteCharOffset 
		{
			get { return point.AbsoluteCharOffset; }
		}
	
		/// <summary>
		/// Gets a value indicating whether or not the current location is at the end of the document.
		/// </summary>
		public bool AtEndOfDocument 
		{
			get { return point.AtEndOfDocument; }
		}
	
		/// <summary>
		/// Gets a value indicating whether or not the current location is at the end of the line.
		/// </summary>
		public bool AtEndOfLine 
		{
			get { return point.AtEndOfLine; }
		}
	
		/// <summary>
		/// Gets a value indicating whether or not the current location is at the beginning of the document.
		/// </summary>
		public bool AtStartOfDocument 
		{
			get { return point.AtStartOfDocument; }
		}
	
		/// <summary>
		/// Gets a value indicating whether or not the current location is at the beginning of the line.
		/// </summary>
		public bool AtStartOfLine 
		{
			get { return point.AtStartOfLine; }
		}
	
		/// <summary>
		/// Gets the DisplayColumn of the current location. A tab character is expanded
		/// based on the position. Use LineCharOffset if a tab should be treated as a single
		/// character.
		/// </summary>
		public int Column 
		{
			// DisplayColumn counts a tab as its expanded width, so it can differ from
			// LineCharOffset on lines that contain tabs.
			get { return point.DisplayColumn; }
		}
	
		/// <summary>
		/// Gets the line number of the current location.
		/// </summary>
		public int Line 
		{
			get { return point.Line; }
		}
	
		/// <summary>
		/// Gets the line character offset of the current location.
		/// </summary>
		public int LineCharOffset 
		{
			get { return point.LineCharOffset; }
		}
	
		/// <summary>
		/// Gets the length of the line including any line-ending characters.
		/// </summary>
		public int LineLength 
		{
			get { return point.LineLength; }
		}
	
		/// <summary>
		/// Gets the EnvDTE.TextPoint object associated with the current location.
		/// </summary>
		internal EnvDTE.TextPoint Point 
		{
			get { return point; }
		}

		/// <summary>
		/// Creates an edit point at the current location within the buffer.
		/// </summary>
		/// <returns>An EditPoint object already attached to the buffer.</returns>
		public EditPoint CreateEditPoint()
		{
			return EditPoint.GetInstance(point.CreateEditPoint());
		}
	
		/// <summary>
		/// Compares the Column, Line, and characterOffset of two points to determine if
		/// they are equal.
		/// </summary>
		/// <param name="point">A TextPoint object to compare.</param>
		/// <returns>
		/// true if the Column, Line, and characterOffset are equal. 
		/// </returns>
		public bool EqualTo(TextPoint point)
		{
			// The argument is a raw TextPoint, unlike GreaterThan and LessThan, which take a
			// FileLocation.
			return this.point.EqualTo((EnvDTE.TextPoint)point.Object);
		}
	
		/// <summary>
		/// Compares the Line, Column and characterOffset of two points to determine which
		/// is greater.
		/// </summary>
		/// <param name="location">A FileLocation object to compare.</param>
		/// <returns>
		/// true if the Line and Column of this point are greater than those of the specified
		/// point. 
		/// </returns>
		public bool GreaterThan(FileLocation location)
		{
			// location must not be null or disposed, or the comparison receives a null point or
			// throws.
			return point.GreaterThan(location.Point);
		}
	
		/// <summary>
		/// Compares the Line, Column and characterOffset of two points to determine which
		/// is less.
		/// </summary>
		/// <param name="location">A FileLocation object to compare.</param>
		/// <returns>
		/// true if the Line and Column of this point are less than those of the specified
		/// point. 
		/// </returns>
		public bool LessThan(FileLocation location)
		{
			return point.LessThan(location.Point);
		}
	
		/// <summary>
		/// Opens a text window, loads the file (if necessary), makes the window active,
		/// and shows the cursor at the text point's location.
		/// </summary>
		/// <param name="how">Specifies how to show the location.</param>
		/// <returns>True if location can be shown; false if it cannot be shown.</returns>
		public bool TryToShow(ShowMode how)
		{
			return point.TryToShow((vsPaneShowHow)how);
		}
	}
}
