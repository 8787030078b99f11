namespace IxdaNix.IDE
{
	/// <summary>
	/// Summary description for DebugEvent.
	/// </summary>
	public enum DebugEventReason
	{

		// Summary:
		//     No debug event has occurred.
		None = 1,
		//
		// Summary:
		//     The program was started without debugging, or the program was continued with
		//     the Continue or Step commands and has not broken at all.
		Go = 2,
		//
		// Summary:
		//     A program that is already running has been attached to by the debugger.
		AttachProgram = 3,
		//
		// Summary:
		//     The debugger has been detached from a program that is running.
		DetachProgram = 4,
		//
		// Summary:
		//     The program was launched so that the debugger could attach to it.
		LaunchProgram = 5,
		//
		// Summary:
		//     The program being debugged has ended.
		EndProgram = 6,
		//
		// Summary:
		//     The debugger was stopped with the Stop command while a program was running.
		//
		// Remarks:
		//     This event does not occur if the program being debugged has ended normally.
		StopDebugging = 7,
		//
		// Summary:
		//     The program being debugged has broken as a result of a Step command.
		Step = 8,
		//
		// Summary:
		//     The program being debugged has broken because a breakpoint has been hit.
		Breakpoint = 9,
		//
		// Summary:
		//     The program being debugged has thrown an exception.
		//
		// Remarks:
		//     By default, this event is sent when any exception is thrown. You can specify
		//     which exceptions stop the program, and which exceptions do not stop the program.
		ExceptionThrown = 10,
		//
		// Summary:
		//     The program being debugged has thrown an exception that is not handled.
		ExceptionNotHandled = 11,
		//
		// Summary:
		//     The debugger was stopped with the Break command while a program was running.
		UserBreak = 12,
		//
		// Summary:
		//     A thread in the program being debugged has become the current thread.
		//
		// Remarks:
		//     This event is displayed in a warning dialog box when the Notify when current
		//     thread changes check box in the Preferences section of the Tools Options
		//     dialog box is selected.
		ContextSwitch = 13,
	}
}
