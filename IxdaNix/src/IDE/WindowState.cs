namespace IxdaNix.IDE
{
	/// <summary>
	/// Summary description for WindowState.
	/// </summary>
	public enum WindowState
	{
		/// <summary>
		/// Normal is 0 and is the value of an unset field.
		/// </summary>
		Normal = 0,
		Minimize = 1,
		Maximize = 2
	}
}
