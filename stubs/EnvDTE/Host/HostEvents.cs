// Stand-in for Visual Studio's event hub (EnvDTE.Events) and its event sources: solution, project
// items, windows, documents, text editor and debugger events. The host raises them through the Raise
// methods; a handler that throws is reported on the trace and the other handlers still run. Own code.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace EnvDTE.Host
{
	/// <summary>
	/// Only the solution, debugger, window, document, text editor and C#/VB project item event
	/// sources exist in this stub, while Visual Studio's Events also offers BuildEvents,
	/// CommandEvents, DTEEvents, SelectionEvents, FindEvents, TaskListEvents and others.
	/// </summary>
	public class HostEvents : Events
	{
		HostDTE dte;
		HostSolutionEvents solutionEvents = new HostSolutionEvents();
		HostDebuggerEvents debuggerEvents = new HostDebuggerEvents();
		HostProjectItemsEvents csharpItemsEvents = new HostProjectItemsEvents();
		HostProjectItemsEvents vbItemsEvents = new HostProjectItemsEvents();
		// The filtered sources are held weakly: as in the IDE, a source its taker lets go of stops raising.
		List<WeakReference> windowEvents = new List<WeakReference>();
		List<WeakReference> documentEvents = new List<WeakReference>();
		List<WeakReference> textEditorEvents = new List<WeakReference>();

		internal HostEvents(HostDTE dte)
		{
			this.dte = dte;
		}

		public DebuggerEvents DebuggerEvents { get { return debuggerEvents; } }
		public SolutionEvents SolutionEvents { get { return solutionEvents; } }
		public HostSolutionEvents HostSolutionEvents { get { return solutionEvents; } }
		public HostDebuggerEvents HostDebuggerEvents { get { return debuggerEvents; } }

		public DocumentEvents get_DocumentEvents(Document WindowFilter = null)
		{
			HostDocumentEvents source = new HostDocumentEvents(WindowFilter);
			documentEvents.Add(new WeakReference(source));
			return source;
		}

		public TextEditorEvents get_TextEditorEvents(TextDocument TextDocumentFilter = null)
		{
			HostTextEditorEvents source = new HostTextEditorEvents(TextDocumentFilter);
			textEditorEvents.Add(new WeakReference(source));
			return source;
		}

		public WindowEvents get_WindowEvents(Window WindowFilter = null)
		{
			HostWindowEvents source = new HostWindowEvents(WindowFilter);
			windowEvents.Add(new WeakReference(source));
			return source;
		}

		/// <summary>The project item event sources by name: CSharpProjectItemsEvents and VBProjectItemsEvents.</summary>
		public object GetObject(string Name)
		{
			switch(Name)
			{
				case "CSharpProjectItemsEvents":
					return csharpItemsEvents;
				case "VBProjectItemsEvents":
					return vbItemsEvents;
			}
			throw new ArgumentException("No event object named " + Name, "Name");
		}

		/// <summary>The item event source of a project: VB projects have their own, the rest are C#.</summary>
		public HostProjectItemsEvents ItemsEventsFor(Project project)
		{
			return project.FileName.EndsWith(".vbproj", StringComparison.OrdinalIgnoreCase) ? vbItemsEvents : csharpItemsEvents;
		}

		public void RaiseWindowActivated(Window gotFocus, Window lostFocus)
		{
			foreach(HostWindowEvents source in Alive<HostWindowEvents>(windowEvents))
				if(source.Filter == null || source.Filter == gotFocus || source.Filter == lostFocus)
					Fire(source.Activated, gotFocus, lostFocus);
		}

		public void RaiseWindowClosing(Window window)
		{
			foreach(HostWindowEvents source in Alive<HostWindowEvents>(windowEvents))
				if(source.Filter == null || source.Filter == window)
					Fire(source.Closing, window);
		}

		public void RaiseDocumentSaved(Document document)
		{
			foreach(HostDocumentEvents source in Alive<HostDocumentEvents>(documentEvents))
				if(source.Filter == null || source.Filter == document)
					Fire(source.Saved, document);
		}

		public void RaiseDocumentClosing(Document document)
		{
			foreach(HostDocumentEvents source in Alive<HostDocumentEvents>(documentEvents))
				if(source.Filter == null || source.Filter == document)
					Fire(source.Closing, document);
		}

		/// <summary>LineChanged to the sources without a filter and those of the changed text document.</summary>
		public void RaiseLineChanged(TextDocument document, TextPoint startPoint, TextPoint endPoint, int hint)
		{
			foreach(HostTextEditorEvents source in Alive<HostTextEditorEvents>(textEditorEvents))
				if(source.Filter == null || source.Filter == document)
					Fire(source.Changed, startPoint, endPoint, hint);
		}

		static List<T> Alive<T>(List<WeakReference> sources) where T : class
		{
			sources.RemoveAll(r => !r.IsAlive);
			List<T> alive = new List<T>();
			foreach(WeakReference reference in sources)
			{
				T source = reference.Target as T;
				if(source != null)
					alive.Add(source);
			}
			return alive;
		}

		/// <summary>Calls each handler of a delegate; ref arguments come back in args.</summary>
		internal static void Fire(Delegate handlers, params object[] args)
		{
			if(handlers == null)
				return;
			foreach(Delegate handler in handlers.GetInvocationList())
			{
				try
				{
					handler.DynamicInvoke(args);
				}
				catch(TargetInvocationException exception)
				{
					Trace.WriteLine("Event handler " + handler.Method.Name + " failed: " + exception.InnerException);
				}
			}
		}
	}

	public class HostSolutionEvents : SolutionEvents
	{
		public event _dispSolutionEvents_BeforeClosingEventHandler BeforeClosing;
		public event _dispSolutionEvents_OpenedEventHandler Opened;
		public event _dispSolutionEvents_ProjectAddedEventHandler ProjectAdded;
		public event _dispSolutionEvents_ProjectRemovedEventHandler ProjectRemoved;
		public event _dispSolutionEvents_ProjectRenamedEventHandler ProjectRenamed;
		public event _dispSolutionEvents_QueryCloseSolutionEventHandler QueryCloseSolution;
		public event _dispSolutionEvents_RenamedEventHandler Renamed;

		public void RaiseBeforeClosing() { HostEvents.Fire(BeforeClosing); }
		public void RaiseOpened() { HostEvents.Fire(Opened); }
		public void RaiseProjectAdded(Project project) { HostEvents.Fire(ProjectAdded, project); }
		public void RaiseProjectRemoved(Project project) { HostEvents.Fire(ProjectRemoved, project); }
		public void RaiseProjectRenamed(Project project, string oldName) { HostEvents.Fire(ProjectRenamed, project, oldName); }
		public void RaiseRenamed(string oldName) { HostEvents.Fire(Renamed, oldName); }

		/// <summary>Asks the handlers; true when one of them cancels the close.</summary>
		public bool RaiseQueryCloseSolution()
		{
			object[] args = new object[] { false };
			HostEvents.Fire(QueryCloseSolution, args);
			return (bool)args[0];
		}
	}

	public class HostProjectItemsEvents : ProjectItemsEvents
	{
		public event _dispProjectItemsEvents_ItemAddedEventHandler ItemAdded;
		public event _dispProjectItemsEvents_ItemRemovedEventHandler ItemRemoved;
		public event _dispProjectItemsEvents_ItemRenamedEventHandler ItemRenamed;

		public void RaiseItemAdded(ProjectItem item) { HostEvents.Fire(ItemAdded, item); }
		public void RaiseItemRemoved(ProjectItem item) { HostEvents.Fire(ItemRemoved, item); }
		public void RaiseItemRenamed(ProjectItem item, string oldName) { HostEvents.Fire(ItemRenamed, item, oldName); }
	}

	public class HostWindowEvents : WindowEvents
	{
		internal HostWindowEvents(Window filter)
		{
			Filter = filter;
		}

		public Window Filter { get; private set; }
		public event _dispWindowEvents_WindowActivatedEventHandler WindowActivated;
		public event _dispWindowEvents_WindowClosingEventHandler WindowClosing;
		internal Delegate Activated { get { return WindowActivated; } }
		internal Delegate Closing { get { return WindowClosing; } }
	}

	public class HostDocumentEvents : DocumentEvents
	{
		internal HostDocumentEvents(Document filter)
		{
			Filter = filter;
		}

		public Document Filter { get; private set; }
		public event _dispDocumentEvents_DocumentClosingEventHandler DocumentClosing;
		public event _dispDocumentEvents_DocumentSavedEventHandler DocumentSaved;
		internal Delegate Closing { get { return DocumentClosing; } }
		internal Delegate Saved { get { return DocumentSaved; } }
	}

	public class HostTextEditorEvents : TextEditorEvents
	{
		internal HostTextEditorEvents(TextDocument filter)
		{
			Filter = filter;
		}

		public TextDocument Filter { get; private set; }
		public event _dispTextEditorEvents_LineChangedEventHandler LineChanged;
		internal Delegate Changed { get { return LineChanged; } }
	}

	public class HostDebuggerEvents : DebuggerEvents
	{
		public event _dispDebuggerEvents_OnContextChangedEventHandler OnContextChanged;
		public event _dispDebuggerEvents_OnEnterBreakModeEventHandler OnEnterBreakMode;
		public event _dispDebuggerEvents_OnEnterDesignModeEventHandler OnEnterDesignMode;
		public event _dispDebuggerEvents_OnEnterRunModeEventHandler OnEnterRunMode;
		public event _dispDebuggerEvents_OnExceptionNotHandledEventHandler OnExceptionNotHandled;
		public event _dispDebuggerEvents_OnExceptionThrownEventHandler OnExceptionThrown;

		public void RaiseContextChanged(Process process, Program program, Thread thread, StackFrame frame) { HostEvents.Fire(OnContextChanged, process, program, thread, frame); }
		public void RaiseEnterDesignMode(dbgEventReason reason) { HostEvents.Fire(OnEnterDesignMode, reason); }
		public void RaiseEnterRunMode(dbgEventReason reason) { HostEvents.Fire(OnEnterRunMode, reason); }

		/// <summary>Raises OnEnterBreakMode; returns the action the handlers chose.</summary>
		public dbgExecutionAction RaiseEnterBreakMode(dbgEventReason reason)
		{
			object[] args = new object[] { reason, dbgExecutionAction.dbgExecutionActionDefault };
			HostEvents.Fire(OnEnterBreakMode, args);
			return (dbgExecutionAction)args[1];
		}

		public dbgExceptionAction RaiseExceptionThrown(string type, string name, int code, string description)
		{
			object[] args = new object[] { type, name, code, description, dbgExceptionAction.dbgExceptionActionDefault };
			HostEvents.Fire(OnExceptionThrown, args);
			return (dbgExceptionAction)args[4];
		}

		public dbgExceptionAction RaiseExceptionNotHandled(string type, string name, int code, string description)
		{
			object[] args = new object[] { type, name, code, description, dbgExceptionAction.dbgExceptionActionDefault };
			HostEvents.Fire(OnExceptionNotHandled, args);
			return (dbgExceptionAction)args[4];
		}
	}
}
