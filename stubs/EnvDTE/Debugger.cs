// Stand-in for Visual Studio's automation model (EnvDTE): the debugger, its processes, stack frame
// and expressions, and the debugger event source. Written from the IxdaNix callers; members are only
// those the project uses. Collections count from 1.
using System;
using System.Collections;

namespace EnvDTE
{
	public interface Debugger
	{
		dbgDebugMode CurrentMode { get; }
		StackFrame CurrentStackFrame { get; }
		Processes DebuggedProcesses { get; }
		bool HexDisplayMode { get; set; }
		bool HexInputMode { get; set; }
		dbgEventReason LastBreakReason { get; }
		void Break(bool WaitForBreakMode = true);
		void DetachAll();
		void ExecuteStatement(string Statement, int Timeout = -1, bool TreatAsExpression = false);
		Expression GetExpression(string ExpressionText, bool UseAutoExpandRules = false, int Timeout = -1);
		void Go(bool WaitForBreakOrEnd = true);
		void RunToCursor(bool WaitForBreakOrEnd = true);
		void SetNextStatement();
		void StepInto(bool WaitForBreakOrEnd = true);
		void StepOut(bool WaitForBreakOrEnd = true);
		void StepOver(bool WaitForBreakOrEnd = true);
		void Stop(bool WaitForDesignMode = true);
	}

	public interface Processes
	{
		Process Item(object index);
	}

	/// <summary>
	/// Only the process ID here; Visual Studio's Process also has Name, Programs, and the Attach,
	/// Detach, Break and Terminate methods.
	/// </summary>
	public interface Process
	{
		int ProcessID { get; }
	}

	/// <summary>
	/// Empty in this stub; Visual Studio's Program has members such as Name, Process and Threads.
	/// </summary>
	public interface Program
	{
	}

	/// <summary>
	/// Empty in this stub; Visual Studio's Thread has members such as ID, Name and StackFrames.
	/// </summary>
	public interface Thread
	{
	}

	public interface StackFrame
	{
		Expressions Locals { get; }
	}

	/// <summary>
	/// Only enumeration here; Visual Studio's Expressions also has Count and Item.
	/// </summary>
	public interface Expressions : IEnumerable
	{
	}

	public interface Expression
	{
		Expressions DataMembers { get; }
		bool IsValidValue { get; }
		string Name { get; }
		string Type { get; }
		string Value { get; set; }
	}

	public interface DebuggerEvents
	{
		event _dispDebuggerEvents_OnContextChangedEventHandler OnContextChanged;
		event _dispDebuggerEvents_OnEnterBreakModeEventHandler OnEnterBreakMode;
		event _dispDebuggerEvents_OnEnterDesignModeEventHandler OnEnterDesignMode;
		event _dispDebuggerEvents_OnEnterRunModeEventHandler OnEnterRunMode;
		event _dispDebuggerEvents_OnExceptionNotHandledEventHandler OnExceptionNotHandled;
		event _dispDebuggerEvents_OnExceptionThrownEventHandler OnExceptionThrown;
	}

	public delegate void _dispDebuggerEvents_OnContextChangedEventHandler(Process NewProcess, Program NewProgram, Thread NewThread, StackFrame NewStackFrame);
	public delegate void _dispDebuggerEvents_OnEnterBreakModeEventHandler(dbgEventReason Reason, ref dbgExecutionAction ExecutionAction);
	public delegate void _dispDebuggerEvents_OnEnterDesignModeEventHandler(dbgEventReason Reason);
	public delegate void _dispDebuggerEvents_OnEnterRunModeEventHandler(dbgEventReason Reason);
	public delegate void _dispDebuggerEvents_OnExceptionNotHandledEventHandler(string ExceptionType, string Name, int Code, string Description, ref dbgExceptionAction ExceptionAction);
	public delegate void _dispDebuggerEvents_OnExceptionThrownEventHandler(string ExceptionType, string Name, int Code, string Description, ref dbgExceptionAction ExceptionAction);

	/// <summary>Debugger modes (numbers as IxdaNix.IDE.DebuggerMode).</summary>
	public enum dbgDebugMode
	{
		dbgDesignMode = 1,
		dbgBreakMode = 2,
		dbgRunMode = 3
	}

	/// <summary>Reasons of debugger events (numbers as IxdaNix.IDE.DebugEventReason).</summary>
	public enum dbgEventReason
	{
		dbgEventReasonNone = 1,
		dbgEventReasonGo = 2,
		dbgEventReasonAttachProgram = 3,
		dbgEventReasonDetachProgram = 4,
		dbgEventReasonLaunchProgram = 5,
		dbgEventReasonEndProgram = 6,
		dbgEventReasonStopDebugging = 7,
		dbgEventReasonStep = 8,
		dbgEventReasonBreakpoint = 9,
		dbgEventReasonExceptionThrown = 10,
		dbgEventReasonExceptionNotHandled = 11,
		dbgEventReasonUserBreak = 12,
		dbgEventReasonContextSwitch = 13
	}

	/// <summary>What the debugger does after a break (numbers as IxdaNix.IDE.ExecutionAction).</summary>
	public enum dbgExecutionAction
	{
		dbgExecutionActionDefault = 1,
		dbgExecutionActionGo = 2,
		dbgExecutionActionStopDebugging = 3,
		dbgExecutionActionStepInto = 4,
		dbgExecutionActionStepOut = 5,
		dbgExecutionActionStepOver = 6,
		dbgExecutionActionRunToCursor = 7
	}

	/// <summary>What the debugger does with an exception (numbers as IxdaNix.IDE.ExceptionAction).</summary>
	public enum dbgExceptionAction
	{
		dbgExceptionActionDefault = 1,
		dbgExceptionActionIgnore = 2,
		dbgExceptionActionBreak = 3,
		dbgExceptionActionContinue = 4
	}
}
