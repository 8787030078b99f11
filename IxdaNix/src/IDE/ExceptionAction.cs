namespace IxdaNix.IDE
{
	/// <summary>
	/// Summary description for ExceptionAction.
	/// </summary>
	public enum ExceptionAction
	{
		/// <summary>
		/// Numbering starts at 1, so an unset 0 matches no action.
		/// </summary>
		Default = 1,
		Ignore = 2,
		Break = 3,
		Continue = 4
	}
}
