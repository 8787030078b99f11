/*
 * Wraps an IDE edit point so callers can move through and edit text with the same DOM types used
 * elsewhere, passing TextPoint wrappers where the IDE wants raw points and unwrapping them through
 * Object. The raw point lives in the point field inherited from TextPoint, set through
 * InitializeTextPoint, and each editing method casts it back to the IDE edit point type and
 * forwards the call. A static table keyed by the raw IDE point lets GetInstance hand back one
 * wrapper per IDE object.
 */
using System;
using System.Resources;
using System.Collections;
using EnvDTE;

namespace IxdaNix.DOM
{
	/// <summary>
	/// An edit point is a special kind of text point which understands how to edit.
	/// </summary>
	public class EditPoint : TextPoint
	{
		/// <summary>
		/// This table is separate from the base class table, so an IDE point can map to an
		/// EditPoint here and to a plain TextPoint wrapper there.
		/// </summary>
		private static Hashtable instances;

		static EditPoint()
		{
			instances = new Hashtable();
		}
		internal static EditPoint GetInstance(EnvDTE.EditPoint EditPoint)
		{
			// A null argument throws from the Hashtable lookup; on a miss a wrapper is created and
			// registered, so a second call with the same IDE point returns the first wrapper.
			EditPoint instance = instances[EditPoint] as EditPoint;
			if(instance == null){
				instance = new EditPoint(EditPoint);
				TrackInstance(instance);
			}
			return instance;
		}
		private static void TrackInstance(EditPoint instance)
		{
			// The ContainsKey check keeps Hashtable.Add from throwing on a duplicate key.
			if(!instances.ContainsKey(instance.point)){
				instances.Add(instance.point, instance);
			}
		}
		private static void RemoveInstance(EditPoint instance)
		{
			if(instances.ContainsKey(instance.point)){
				instances.Remove(instance.point);
			}
		}

		protected internal EditPoint() {}

		private EditPoint(EnvDTE.EditPoint point)
		{
			InitializeTextPoint(point);
		}

		internal void Dispose()
		{
			if(!IsDisposed){
				// This must run before base.Dispose, which clears point; the table lookup uses
				// point as its key and would throw on null.
				RemoveInstance(this);
				base.Dispose();
			}
		}
		~EditPoint()
		{
			Dispose();
		}

		#region public methods and routines
		public void CharLeft(int count)
		{
			((EnvDTE.EditPoint)point).CharLeft(count);
		}
		public void CharRight(int count)
		{
			((EnvDTE.EditPoint)point).CharRight(count);
		}
		public void ClearBookmark()
		{
			((EnvDTE.EditPoint)point).ClearBookmark();
		}
		public void Copy(TextPoint EndPoint, bool Append)
		{
			((EnvDTE.EditPoint)point).Copy(EndPoint.Object, Append);
		}
		public void Cut(TextPoint EndPoint, bool Append)
		{
			((EnvDTE.EditPoint)point).Cut(EndPoint.Object, Append);
		}
		public void Delete(TextPoint EndPoint)
		{
			((EnvDTE.EditPoint)point).Delete(EndPoint.Object);
		}
		public void Delete(int CharacterCount)
		{
			((EnvDTE.EditPoint)point).Delete(CharacterCount);
		}
		public void EndOfDocument()
		{
			((EnvDTE.EditPoint)point).EndOfDocument();
		}
		public void EndOfLine()
		{
			((EnvDTE.EditPoint)point).EndOfLine();
		}
		public bool FindPattern(string pattern, int FindOptions)
		{
			// The match end and tagged ranges the IDE can return through these ref arguments are
			// discarded; callers only learn whether the pattern was found.
			EnvDTE.EditPoint TagEndPoint = null;
			EnvDTE.TextRanges Tags = null;

			return ((EnvDTE.EditPoint)point).FindPattern(pattern, FindOptions, ref TagEndPoint, ref Tags);
		}
		public string GetLine()
		{
			// Two new edit points are made from point, so moving them to the line's start and end
			// leaves this wrapper's own position unchanged; the whole line comes back wherever the
			// point sits in it.
			EnvDTE.EditPoint start = point.CreateEditPoint();
			EnvDTE.EditPoint end = start.CreateEditPoint();
			start.StartOfLine();
			end.EndOfLine();
			return start.GetText(end);
		}
		public string GetLines(int start, int exclusiveEnd)
		{
			return ((EnvDTE.EditPoint)point).GetLines(start, exclusiveEnd);
		}
		public string GetText(TextPoint EndPoint)
		{
			return ((EnvDTE.EditPoint)point).GetText(EndPoint.Object);
		}
		public string GetText(int CountOfChars)
		{
			return ((EnvDTE.EditPoint)point).GetText(CountOfChars);
		}
		public void Indent(TextPoint EndPoint, int Count)
		{
			((EnvDTE.EditPoint)point).Indent((EnvDTE.TextPoint)EndPoint.Object, Count);
		}
		public void Insert(string text)
		{
			((EnvDTE.EditPoint)point).Insert(text);
		}
		public void InsertFromFile(string filename)
		{
			((EnvDTE.EditPoint)point).InsertFromFile(filename);
		}
		public void LineDown(int count)
		{
			((EnvDTE.EditPoint)point).LineDown(count);
		}
		public void LineUp(int count)
		{
			((EnvDTE.EditPoint)point).LineUp(count);
		}
		public void MoveToAbsoluteOffset(int offset)
		{
			((EnvDTE.EditPoint)point).MoveToAbsoluteOffset(offset);
		}
		public void MoveToLineAndOffset(int line, int offset)
		{
			((EnvDTE.EditPoint)point).MoveToLineAndOffset(line, offset);
		}
		public void MoveToPoint(TextPoint Point)
		{
			((EnvDTE.EditPoint)point).MoveToPoint((EnvDTE.TextPoint)Point.Object);
		}
		public bool NextBookmark()
		{
			return ((EnvDTE.EditPoint)point).NextBookmark();
		}
		public void OutlineSection(TextPoint EndPoint)
		{
			((EnvDTE.EditPoint)point).OutlineSection(EndPoint.Object);
		}
		public void PadToColumn(int column)
		{
			((EnvDTE.EditPoint)point).PadToColumn(column);
		}
		public void Paste()
		{
			((EnvDTE.EditPoint)point).Paste();
		}
		public bool PreviousBookmark()
		{
			return ((EnvDTE.EditPoint)point).PreviousBookmark();
		}
		public bool ReadOnly(TextPoint EndPoint)
		{
			return ((EnvDTE.EditPoint)point).ReadOnly(EndPoint.Object);
		}
		public void ReplaceText(TextPoint EndPoint, string Text, int Flags)
		{
			((EnvDTE.EditPoint)point).ReplaceText(EndPoint.Object, Text, Flags);
		}
		public void SetBookmark()
		{
			((EnvDTE.EditPoint)point).SetBookmark();
		}
		public void SmartFormat(TextPoint EndPoint)
		{
			((EnvDTE.EditPoint)point).SmartFormat((EnvDTE.TextPoint)EndPoint.Object);
		}
		public void StartOfDocument()
		{
			((EnvDTE.EditPoint)point).StartOfDocument();
		}
		public void StartOfLine()
		{
			((EnvDTE.EditPoint)point).StartOfLine();
		}
		public void Unindent(TextPoint EndPoint, int count)
		{
			((EnvDTE.EditPoint)point).Unindent((EnvDTE.TextPoint)EndPoint.Object, count);
		}
		public void WordLeft(int count)
		{
			((EnvDTE.EditPoint)point).WordLeft(count);
		}
		public void WordRight(int count)
		{
			((EnvDTE.EditPoint)point).WordRight(count);
		}
		#endregion
	}
}
