namespace IxdaNix.IDE
{
	/// <summary>
	/// Numbering starts at 1, so an unset 0 matches no mode.
	/// </summary>
	public enum DebuggerMode
	{
		// Summary:
		//     Indicates your code is not being debugged.
		Design = 1,
		//
		// Summary:
		//     Indicates your code is currently in debug mode.
		Break = 2,
		//
		// Summary:
		//     Indicates your code is currently running, but is not in debug mode.
		Run = 3,
	}
}
