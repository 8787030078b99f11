using System;
using System.Resources;
using System.Collections;
using EnvDTE;

namespace IxdaNix.DOM
{
	/// <summary>
	/// This is a base class for all TextPoints
	/// </summary>
	public class TextPoint : IComparable
	{
		/// <summary>
		/// Keyed by the raw EnvDTE point object. One table is kept per wrapper class, since each
		/// subclass declares its own.
		/// </summary>
		private static Hashtable instances;
		protected EnvDTE.TextPoint point;

		static TextPoint()
		{
			instances = new Hashtable();
		}
		/// <summary>
		/// Looks in the table first and creates and registers a new wrapper when no entry is found.
		/// </summary>
		internal static TextPoint GetInstance(EnvDTE.TextPoint TextPoint)
		{
			TextPoint instance = instances[TextPoint] as TextPoint;
			if(instance == null){
				instance = new TextPoint(TextPoint);
				TrackInstance(instance);
			}
			return instance;
		}
		private static void TrackInstance(TextPoint instance)
		{
			if(!instances.ContainsKey(instance.point)){
				instances.Add(instance.point, instance);
			}
		}
		private static void RemoveInstance(TextPoint instance)
		{
			if(instances.ContainsKey(instance.point)){
				instances.Remove(instance.point);
			}
		}

		/// <summary>
		/// A parameterless constructor must be protected/internal in derived classes
		/// so that it can be used in the accompanying static GetInstance routines.
		/// </summary>
		protected internal TextPoint() {}

		/// <summary>
		/// Constructor for a new TextPoint
		/// </summary>
		/// <param name="point"></param>
		private TextPoint(EnvDTE.TextPoint point)
		{
			InitializeTextPoint(point);
		}

		/// <summary>
		/// Initializes the underlying point; derived classes call this from their constructors
		/// </summary>
		/// <param name="point"></param>
		protected internal void InitializeTextPoint(EnvDTE.TextPoint point)
		{
			this.point = point;
		}

		internal bool IsDisposed
		{
			get {
				return (point == null);
			}
		}

		/// <summary>
		/// Removes the table entry before clearing the point, because the entry is keyed by the
		/// point and the key is lost once it is null.
		/// </summary>
		internal void Dispose()
		{
			if(!IsDisposed){
				RemoveInstance(this);
				point = null;
			}
		}
		~TextPoint()
		{
			Dispose();
		}

		#region public read-only properties
		public object Object
		{
			get {
				return point;
			}
		}
		public int AbsoluteCharOffset
		{
			get {
				return point.AbsoluteCharOffset;
			}
		}
		public bool AtEndOfDocument
		{
			get {
				return point.AtEndOfDocument;
			}
		}
		public bool AtEndOfLine
		{
			get {
				return point.AtEndOfLine;
			}
		}
		public bool AtStartOfDocument
		{
			get {
				return point.AtStartOfDocument;
			}
		}
		public bool AtStartOfLine
		{
			get {
				return point.AtStartOfLine;
			}
		}
		public int DisplayColumn
		{
			get {
				return point.DisplayColumn;
			}
		}
		public int Line
		{
			get {
				return point.Line;
			}
		}
		public int LineCharOffset
		{
			get {
				return point.LineCharOffset;
			}
		}
		public int LineLength
		{
			get {
				return point.LineLength;
			}
		}
		public TextDocument Parent
		{
			get {
				return TextDocument.GetInstance(point.Parent);
			}
		}
		#endregion

		#region public methods and routines
		public EditPoint CreateEditPoint()
		{
			return EditPoint.GetInstance(point.CreateEditPoint());
		}
		public bool EqualTo(TextPoint point)
		{
			return this.point.EqualTo((EnvDTE.TextPoint)point.Object);
		}
		public bool GreaterThan(TextPoint point)
		{
			return this.point.GreaterThan((EnvDTE.TextPoint)point.Object);
		}
		public bool LessThan(TextPoint point)
		{
			return this.point.LessThan((EnvDTE.TextPoint)point.Object);
		}
		/// <summary>
		/// Opens the file first because the IDE cannot show a point in a closed document. Open
		/// failures are ignored so the show attempts still run.
		/// </summary>
		public bool TryToShow(ShowMode how)
		{
			try {
				CodeFile file = CodeFile.GetInstance(point.Parent.Parent.ProjectItem);
				if(!file.IsOpen){
					file.Open();
				}
			} catch {}
			bool ret = false;
			// Makes up to three attempts, pumping the Windows message queue after each one. This
			// gives a freshly opened editor time to load before the next try.
			for(int i=0; i<3 && !ret; i++) {
				try {
					if(point.TryToShow((vsPaneShowHow)how, point)) {
						ret = true;
					}
				} catch {}
				System.Windows.Forms.Application.DoEvents();
			}
			return ret;
		}
		/// <summary>
		/// A non-TextPoint compares as equal (0) rather than throwing. Points at the same position
		/// also return 0.
		/// </summary>
		public int CompareTo(object obj) {
			if(!(obj is TextPoint)) {
				return 0;
			} else {
				TextPoint p = (TextPoint)obj;
				if(LessThan(p)) {
					return -1;
				} else if(GreaterThan(p)) {
					return 1;
				} else {
					return 0;
				}
			}
		}
		#endregion
	}
}
