/*
 * Wraps the IDE's text selection and forwards each call to it, reordering some arguments so the
 * extend flag comes first. Unlike the point wrappers it keeps no instance table: each wrapper is
 * built directly around the selection it is given. The points and document it hands out go through
 * TextPoint.GetInstance and TextDocument.GetInstance, so they share wrappers with the rest of the
 * DOM. Once Dispose clears selection, any further member call throws NullReferenceException.
 */
using System;
using System.Resources;
using EnvDTE;

namespace IxdaNix.DOM
{
	public class TextSelection
	{
		private EnvDTE.TextSelection selection;


		/// <summary>
		/// It's not possible to instantiate this class without a parent
		/// </summary>
		private TextSelection() {}

		internal TextSelection(EnvDTE.TextSelection selection)
		{
			this.selection = selection;
		}

		internal bool IsDisposed
		{
			get {
				return (selection == null);
			}
		}

		internal void Dispose()
		{
			if(!IsDisposed){
				selection = null;
			}
		}
		~TextSelection()
		{
			Dispose();
		}

		#region public properties
		public TextPoint ActivePoint
		{
			get {
				// The point is read from the IDE on each access, so it follows the current
				// selection; a wrapper is reused only when the IDE returns a raw point already in
				// the TextPoint table.
				return TextPoint.GetInstance(selection.ActivePoint);
			}
		}
		public TextPoint AnchorPoint
		{
			get {
				return TextPoint.GetInstance(selection.AnchorPoint);
			}
		}
		public TextPoint BottomPoint
		{
			get {
				return TextPoint.GetInstance(selection.BottomPoint);
			}
		}
		public int CurrentColumn
		{
			get {
				return selection.CurrentColumn;
			}
		}
		public int CurrentLine
		{
			get {
				return selection.CurrentLine;
			}
		}
		public bool IsActiveEndGreater
		{
			get {
				return selection.IsActiveEndGreater;
			}
		}
		public bool IsEmpty
		{
			get {
				return selection.IsEmpty;
			}
		}
		public TextDocument Parent
		{
			get {
				return TextDocument.GetInstance(selection.Parent);
			}
		}
		public string Text
		{
			get {
				return selection.Text;
			}
			set {
				selection.Text = value;
			}
		}
		public TextPoint TopPoint
		{
			get {
				return TextPoint.GetInstance(selection.TopPoint);
			}
		}
		#endregion

		#region public methods and routines
		public void Backspace(int count)
		{
			selection.Backspace(count);
		}
		public void Cancel()
		{
			selection.Cancel();
		}
		public void CharLeft(bool extend, int count)
		{
			selection.CharLeft(extend, count);
		}
		public void CharRight(bool extend, int count)
		{
			selection.CharRight(extend, count);
		}
		public void ClearBookmark()
		{
			selection.ClearBookmark();
		}
		public void Collapse()
		{
			selection.Collapse();
		}
		public void Copy()
		{
			selection.Copy();
		}
		public void Cut()
		{
			selection.Cut();
		}
		public void Delete(int count)
		{
			selection.Delete(count);
		}
		public void DeleteLeft(int count)
		{
			selection.DeleteLeft(count);
		}
		public void DestructiveInsert(string text)
		{
			selection.DestructiveInsert(text);
		}
		public void EndOfDocument(bool extend)
		{
			selection.EndOfDocument(extend);
		}
		public void EndOfLine(bool extend)
		{
			selection.EndOfLine(extend);
		}
		public void GotoLine(int line, bool select)
		{
			selection.GotoLine(line, select);
		}
		public void Indent(int count)
		{
			selection.Indent(count);
		}
		public void Insert(string text)
		{
			// A fixed options value of 4 is always passed, so callers cannot choose the insert
			// options.
			selection.Insert(text, 4);
		}
		public void InsertFromFile(string filename)
		{
			selection.InsertFromFile(filename);
		}
		public void LineDown(bool extend, int count)
		{
			selection.LineDown(extend, count);
		}
		public void LineUp(bool extend, int count)
		{
			selection.LineUp(extend, count);
		}
		public void MoveTo(bool extend, int line, int column)
		{
			// The wrapper takes extend first while the IDE call wants it last; with extend true
			// the anchor stays put and the text up to line and column becomes selected.
			selection.MoveTo(line, column, extend);
		}
		public void MoveTo(bool extend, FileLocation location)
		{
			// The location's raw point is wrapped here and then unwrapped again through Object by
			// the TextPoint overload.
			MoveTo(extend, TextPoint.GetInstance(location.Point));
		}
		public void MoveTo(bool extend, TextPoint point)
		{
			// Object gives back the raw IDE point, which the cast restores to the type MoveToPoint
			// needs.
			selection.MoveToPoint((EnvDTE.TextPoint)point.Object, extend);
		}
		public void MoveToAbsoluteOffset(bool extend, int offset)
		{
			selection.MoveToAbsoluteOffset(offset, extend);
		}
		public void MoveToDisplayColumn(bool extend, int line, int column)
		{
			selection.MoveToDisplayColumn(line, column, extend);
		}
		public void MoveToLineAndOffset(bool extend, int line, int offset)
		{
			selection.MoveToLineAndOffset(line, offset, extend);
		}
		public void NewLine(int count)
		{
			selection.NewLine(count);
		}
		public bool NextBookmark()
		{
			return selection.NextBookmark();
		}
		public void OutlineSection()
		{
			selection.OutlineSection();
		}
		public void PadToColumn(int column)
		{
			selection.PadToColumn(column);
		}
		public void PageDown(bool extend, int count)
		{
			selection.PageDown(extend, count);
		}
		public void PageUp(bool extend, int count)
		{
			selection.PageUp(extend, count);
		}
		public void Paste()
		{
			selection.Paste();
		}
		public bool PreviousBookmark()
		{
			return selection.PreviousBookmark();
		}
		public void SelectAll()
		{
			selection.SelectAll();
		}
		public void SelectLine()
		{
			selection.SelectLine();
		}
		public void SetBookmark()
		{
			selection.SetBookmark();
		}
		public void SmartFormat()
		{
			selection.SmartFormat();
		}
		public void StartOfDocument(bool extend)
		{
			selection.StartOfDocument(extend);
		}
		public void StartOfLine(bool extend)
		{
			// The option is fixed, so this always goes to the first non-blank character of the
			// line rather than to column one.
			selection.StartOfLine(vsStartOfLineOptions.vsStartOfLineOptionsFirstText, extend);
		}
		public void SwapAnchor()
		{
			selection.SwapAnchor();
		}
		public void Tabify()
		{
			selection.Tabify();
		}
		public void Unindent(int count)
		{
			selection.Unindent(count);
		}
		public void Untabify()
		{
			selection.Untabify();
		}
		public void WordLeft(bool extend, int count)
		{
			selection.WordLeft(extend, count);
		}
		public void WordRight(bool extend, int count)
		{
			selection.WordRight(extend, count);
		}
		#endregion
	}
}
