/*
 * Turns the integer reason of an editor line-change notification into readable flags and packages
 * it with the changed span as event data. LineChangedHint tests six vsTextChanged bits.
 * LineChangedEventArgs builds one hint plus a FileSpan from the start and end points and exposes
 * both read-only.
 */
using System;
using EnvDTE;

namespace IxdaNix.DOM
{
	#region LineChangedHint structure
	public struct LineChangedHint
	{
		public readonly bool MultiLine;
		public readonly bool Save;
		public readonly bool CaretMoved;
		public readonly bool ReplaceAll;
		public readonly bool NewLine;
		public readonly bool FindStarting;

		/// <summary>
		/// Each flag is true only when every bit of its vsTextChanged value is present in reason,
		/// and bits outside these six are ignored. For example, a reason combining the caret-moved
		/// and save values sets CaretMoved and Save and leaves the other four false.
		/// </summary>
		internal LineChangedHint(int reason)
		{
			if ((reason & (int)vsTextChanged.vsTextChangedCaretMoved) == (int)vsTextChanged.vsTextChangedCaretMoved)
				CaretMoved = true;
			else
				CaretMoved = false;

			if ((reason & (int)vsTextChanged.vsTextChangedFindStarting) == (int)vsTextChanged.vsTextChangedFindStarting)
				FindStarting = true;
			else
				FindStarting = false;

			if ((reason & (int)vsTextChanged.vsTextChangedMultiLine) == (int)vsTextChanged.vsTextChangedMultiLine)
				MultiLine = true;
			else
				MultiLine = false;

			if ((reason & (int)vsTextChanged.vsTextChangedNewline) == (int)vsTextChanged.vsTextChangedNewline)
				NewLine = true;
			else
				NewLine = false;

			if ((reason & (int)vsTextChanged.vsTextChangedReplaceAll) == (int)vsTextChanged.vsTextChangedReplaceAll)
				ReplaceAll = true;
			else
				ReplaceAll = false;

			if ((reason & (int)vsTextChanged.vsTextChangedSave) == (int)vsTextChanged.vsTextChangedSave)
				Save = true;
			else
				Save = false;
		}
	}
	#endregion

	public partial class LineChangedEventArgs : System.EventArgs
	{
		#region LineChangedEventArgs
		/// <summary>
		/// Keeps instances from being made without data, so each one comes from the internal
		/// constructor with raw points and a hint.
		/// </summary>
		private LineChangedEventArgs() { }

		internal LineChangedEventArgs(EnvDTE.TextPoint startPoint, EnvDTE.TextPoint endPoint, int hint)
		{
			this.span = new FileSpan(startPoint, endPoint);
			// The hint is decoded once here, so the Hint property only returns the stored struct.
			this.hint = new LineChangedHint(hint);
		}
		#endregion

		#region Span property
		private FileSpan span;

		public FileSpan Span
		{
			get { return span; }
		}
		#endregion

		#region Hint property
		private LineChangedHint hint;

		public LineChangedHint Hint
		{
			get { return hint; }
		}
		#endregion
	}
}
