// Stand-in for Visual Studio's automation model (EnvDTE): documents and their text buffers -
// Document, TextDocument, TextPoint, EditPoint, VirtualPoint, TextSelection, TextRange(s) - and the
// document / text editor event sources. Written from the IxdaNix callers; members are only those the
// project uses. Lines and columns count from 1.
using System;
using System.Collections;

namespace EnvDTE
{
	/// <summary>
	/// EnvDTE's Document also has Object, which given "TextDocument" returns the document's
	/// TextDocument; this stub declares no member that leads from a Document to its TextDocument.
	/// </summary>
	public interface Document
	{
		string FullName { get; }
		int IndentSize { get; }
		string Kind { get; }
		string Language { get; }
		string Name { get; }
		string Path { get; }
		ProjectItem ProjectItem { get; }
		bool ReadOnly { get; set; }
		bool Saved { get; set; }
		object Selection { get; }
		int TabSize { get; }
		string Type { get; }
		void Activate();
		void ClearBookmarks();
		void Close(vsSaveChanges Save = vsSaveChanges.vsSaveChangesPrompt);
		bool MarkText(string Pattern, int Flags = 0);
		void PrintOut();
		bool Redo();
		bool ReplaceText(string FindText, string ReplaceText, int Flags = 0);
		vsSaveStatus Save(string FileName = "");
		bool Undo();
	}

	public interface TextDocument
	{
		TextPoint EndPoint { get; }
		int IndentSize { get; }
		string Language { get; }
		Document Parent { get; }
		TextSelection Selection { get; }
		TextPoint StartPoint { get; }
		int TabSize { get; }
		string Type { get; }
		void ClearBookmarks();
		void PrintOut();
	}

	public interface TextPoint
	{
		int AbsoluteCharOffset { get; }
		bool AtEndOfDocument { get; }
		bool AtEndOfLine { get; }
		bool AtStartOfDocument { get; }
		bool AtStartOfLine { get; }
		int DisplayColumn { get; }
		int Line { get; }
		int LineCharOffset { get; }
		int LineLength { get; }
		TextDocument Parent { get; }
		EditPoint CreateEditPoint();
		bool EqualTo(TextPoint Point);
		bool GreaterThan(TextPoint Point);
		bool LessThan(TextPoint Point);
		bool TryToShow(vsPaneShowHow How = vsPaneShowHow.vsPaneShowCentered, object PointOrCount = null);
	}

	public interface VirtualPoint : TextPoint
	{
		int VirtualCharOffset { get; }
		int VirtualDisplayColumn { get; }
	}

	public interface EditPoint : TextPoint
	{
		void CharLeft(int Count = 1);
		void CharRight(int Count = 1);
		void ClearBookmark();
		void Copy(object PointOrCount, bool Append = false);
		void Cut(object PointOrCount, bool Append = false);
		void Delete(object PointOrCount);
		void EndOfDocument();
		void EndOfLine();
		/// <summary>
		/// In EnvDTE the last three arguments of FindPattern are optional; here all four must be
		/// given.
		/// </summary>
		bool FindPattern(string Pattern, int vsFindOptionsValue, ref EditPoint EndPoint, ref TextRanges Tags);
		string GetLines(int Start, int ExclusiveEnd);
		string GetText(object PointOrCount);
		void Indent(TextPoint Point = null, int Count = 1);
		void Insert(string Text);
		void InsertFromFile(string File);
		void LineDown(int Count = 1);
		void LineUp(int Count = 1);
		void MoveToAbsoluteOffset(int Offset);
		void MoveToLineAndOffset(int Line, int Offset);
		void MoveToPoint(TextPoint Point);
		bool NextBookmark();
		void OutlineSection(object PointOrCount);
		void PadToColumn(int Column);
		void Paste();
		bool PreviousBookmark();
		bool ReadOnly(object PointOrCount);
		bool ReplaceText(object PointOrCount, string Text, int Flags);
		void SetBookmark();
		void SmartFormat(TextPoint Point);
		void StartOfDocument();
		void StartOfLine();
		void Unindent(TextPoint Point = null, int Count = 1);
		void WordLeft(int Count = 1);
		void WordRight(int Count = 1);
	}

	public interface TextSelection
	{
		VirtualPoint ActivePoint { get; }
		VirtualPoint AnchorPoint { get; }
		VirtualPoint BottomPoint { get; }
		int CurrentColumn { get; }
		int CurrentLine { get; }
		bool IsActiveEndGreater { get; }
		bool IsEmpty { get; }
		TextDocument Parent { get; }
		string Text { get; set; }
		VirtualPoint TopPoint { get; }
		void Backspace(int Count = 1);
		void Cancel();
		void CharLeft(bool Extend = false, int Count = 1);
		void CharRight(bool Extend = false, int Count = 1);
		void ClearBookmark();
		void Collapse();
		void Copy();
		void Cut();
		void Delete(int Count = 1);
		void DeleteLeft(int Count = 1);
		void DestructiveInsert(string Text);
		void EndOfDocument(bool Extend = false);
		void EndOfLine(bool Extend = false);
		void GotoLine(int Line, bool Select = false);
		void Indent(int Count = 1);
		void Insert(string Text, int vsInsertFlagsCollapseToEndValue = 1);
		void InsertFromFile(string File);
		void LineDown(bool Extend = false, int Count = 1);
		void LineUp(bool Extend = false, int Count = 1);
		void MoveTo(int Line, int Column, bool Extend = false);
		void MoveToAbsoluteOffset(int Offset, bool Extend = false);
		void MoveToDisplayColumn(int Line, int Column, bool Extend = false);
		void MoveToLineAndOffset(int Line, int Offset, bool Extend = false);
		void MoveToPoint(TextPoint Point, bool Extend = false);
		void NewLine(int Count = 1);
		bool NextBookmark();
		void OutlineSection();
		void PadToColumn(int Column);
		void PageDown(bool Extend = false, int Count = 1);
		void PageUp(bool Extend = false, int Count = 1);
		void Paste();
		bool PreviousBookmark();
		void SelectAll();
		void SelectLine();
		void SetBookmark();
		void SmartFormat();
		void StartOfDocument(bool Extend = false);
		void StartOfLine(vsStartOfLineOptions Where = vsStartOfLineOptions.vsStartOfLineOptionsFirstColumn, bool Extend = false);
		void SwapAnchor();
		void Tabify();
		void Unindent(int Count = 1);
		void Untabify();
		void WordLeft(bool Extend = false, int Count = 1);
		void WordRight(bool Extend = false, int Count = 1);
	}

	/// <summary>
	/// EnvDTE's TextRanges has Count and Item and can be enumerated; this one has no members, so
	/// the Tags that FindPattern gives back cannot be read.
	/// </summary>
	public interface TextRanges
	{
	}

	public interface TextRange
	{
		EditPoint StartPoint { get; }
		EditPoint EndPoint { get; }
	}

	public interface DocumentEvents
	{
		event _dispDocumentEvents_DocumentClosingEventHandler DocumentClosing;
		event _dispDocumentEvents_DocumentSavedEventHandler DocumentSaved;
	}

	public delegate void _dispDocumentEvents_DocumentClosingEventHandler(Document Document);
	public delegate void _dispDocumentEvents_DocumentSavedEventHandler(Document Document);

	public interface TextEditorEvents
	{
		event _dispTextEditorEvents_LineChangedEventHandler LineChanged;
	}

	public delegate void _dispTextEditorEvents_LineChangedEventHandler(TextPoint StartPoint, TextPoint EndPoint, int Hint);

	[Flags]
	public enum vsTextChanged
	{
		vsTextChangedMultiLine = 1,
		vsTextChangedSave = 2,
		vsTextChangedCaretMoved = 4,
		vsTextChangedReplaceAll = 8,
		vsTextChangedNewline = 16,
		vsTextChangedFindStarting = 32
	}

	[Flags]
	public enum vsFindOptions
	{
		vsFindOptionsNone = 0,
		vsFindOptionsMatchWholeWord = 2,
		vsFindOptionsMatchCase = 4,
		vsFindOptionsRegularExpression = 8,
		vsFindOptionsBackwards = 128,
		vsFindOptionsFromStart = 256,
		vsFindOptionsMatchInHiddenText = 512,
		vsFindOptionsWildcards = 1024,
		vsFindOptionsSearchSubfolders = 4096,
		vsFindOptionsKeepModifiedDocumentsOpen = 8192
	}

	public enum vsPaneShowHow
	{
		vsPaneShowCentered = 0,
		vsPaneShowTop = 1,
		vsPaneShowAsIs = 2
	}

	public enum vsStartOfLineOptions
	{
		vsStartOfLineOptionsFirstColumn = 0,
		vsStartOfLineOptionsFirstText = 1
	}

	public enum vsSaveStatus
	{
		vsSaveCancelled = 2,
		vsSaveSucceeded = 1
	}
}
