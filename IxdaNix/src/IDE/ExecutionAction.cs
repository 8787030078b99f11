namespace IxdaNix.IDE
{
	/// <summary>
	/// Invalid is -1 and no member is 0, so an unset field matches neither Invalid nor any action.
	/// </summary>
	public enum ExecutionAction
	{
		// Summary:
		//     No action taken.
		Invalid = -1,
		//
		// Summary:
		//     Same as the Go action.
		Default = 1,
		//
		// Summary:
		//     Continue running the program being debugged. This is the same as the Continue
		//     command.
		Go = 2,
		//
		// Summary:
		//     Stop running the program being debugged.
		StopDebugging = 3,
		//
		// Summary:
		//     Step into the next line of code.
		StepInto = 4,
		//
		// Summary:
		//     Step out of the procedure the debugger is currently in.
		StepOut = 5,
		//
		// Summary:
		//     Step over the next line of code.
		StepOver = 6,
		//
		// Summary:
		//     Run to the current cursor position.
		RunToCursor = 7,
	}
}
