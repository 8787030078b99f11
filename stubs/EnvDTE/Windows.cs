// Stand-in for Visual Studio's automation model (EnvDTE): windows, tool windows, linked window
// frames, the output window and its panes, the command window, the task list, the HTML window and
// the window event source. Written from the IxdaNix callers; members are only those the project
// uses. Collections count from 1.
using System;
using System.Collections;

namespace EnvDTE
{
	public interface Window
	{
		bool AutoHides { get; set; }
		string Caption { get; set; }
		Windows Collection { get; }
		Document Document { get; }
		int Height { get; set; }
		int HWnd { get; }
		bool IsFloating { get; set; }
		string Kind { get; }
		int Left { get; set; }
		bool Linkable { get; set; }
		Window LinkedWindowFrame { get; }
		LinkedWindows LinkedWindows { get; }
		object Object { get; }
		string ObjectKind { get; }
		Project Project { get; }
		ProjectItem ProjectItem { get; }
		object Selection { get; }
		int Top { get; set; }
		bool Visible { get; set; }
		int Width { get; set; }
		vsWindowState WindowState { get; set; }
		void Activate();
		void Attach(int lWindowHandle);
		void Close(vsSaveChanges SaveChanges = vsSaveChanges.vsSaveChangesNo);
		void Detach();
		void SetFocus();
		void SetTabPicture(object Picture);
	}

	/// <summary>
	/// EnvDTE's Windows also has Count; it is not declared here, so windows are counted by
	/// enumerating.
	/// </summary>
	public interface Windows : IEnumerable
	{
		DTE Parent { get; }
		Window CreateLinkedWindowFrame(Window Window1, Window Window2, vsLinkedWindowType Link);
		Window CreateToolWindow(AddIn AddInInst, string ProgID, string Caption, string GuidPosition, ref object DocObj);
		Window Item(object index);
	}

	public interface LinkedWindows : IEnumerable
	{
		Window Parent { get; }
		void Add(Window Window);
		void Remove(Window Window);
	}

	public interface WindowEvents
	{
		event _dispWindowEvents_WindowActivatedEventHandler WindowActivated;
		event _dispWindowEvents_WindowClosingEventHandler WindowClosing;
	}

	public delegate void _dispWindowEvents_WindowActivatedEventHandler(Window GotFocus, Window LostFocus);
	public delegate void _dispWindowEvents_WindowClosingEventHandler(Window Window);

	public interface OutputWindow
	{
		OutputWindowPane ActivePane { get; }
		OutputWindowPanes OutputWindowPanes { get; }
		Window Parent { get; }
	}

	public interface OutputWindowPanes : IEnumerable
	{
		int Count { get; }
		OutputWindow Parent { get; }
		OutputWindowPane Add(string Name);
		OutputWindowPane Item(object index);
	}

	public interface OutputWindowPane
	{
		OutputWindowPanes Collection { get; }
		string Guid { get; }
		string Name { get; }
		TextDocument TextDocument { get; }
		void Activate();
		void Clear();
		void ForceItemsToTaskList();
		void OutputString(string Text);
	}

	public interface CommandWindow
	{
		Window Parent { get; }
		TextDocument TextDocument { get; }
		void Clear();
		void OutputString(string Text);
		void SendInput(string Command, bool Execute);
	}

	public interface TaskList
	{
		TaskItems TaskItems { get; }
	}

	public interface TaskItems
	{
		TaskItem Add(string Category, string SubCategory, string Description, vsTaskPriority Priority = vsTaskPriority.vsTaskPriorityMedium, object Icon = null, bool Checkable = false, string File = "", int Line = -1, bool CanUserDelete = true, bool FlushItem = true);
	}

	/// <summary>
	/// EnvDTE's TaskItem has members such as Description, Navigate and Delete; this one has none,
	/// so the item that TaskItems.Add returns can only be held as a reference.
	/// </summary>
	public interface TaskItem
	{
	}

	public interface HTMLWindow
	{
		vsHTMLTabs CurrentTab { get; set; }
	}

	public enum vsWindowState
	{
		vsWindowStateNormal = 0,
		vsWindowStateMinimize = 1,
		vsWindowStateMaximize = 2
	}

	public enum vsLinkedWindowType
	{
		vsLinkedWindowTypeTabbed = 1,
		vsLinkedWindowTypeVertical = 2,
		vsLinkedWindowTypeHorizontal = 3
	}

	public enum vsTaskPriority
	{
		vsTaskPriorityLow = 1,
		vsTaskPriorityMedium = 2,
		vsTaskPriorityHigh = 3
	}

	public enum vsSaveChanges
	{
		vsSaveChangesYes = 1,
		vsSaveChangesNo = 2,
		vsSaveChangesPrompt = 3
	}

	public enum vsHTMLTabs
	{
		vsHTMLTabsSource = 0,
		vsHTMLTabsDesign = 1
	}
}
