namespace IxdaNix
{
	/// <summary>
	/// Specifies the location of a toolbar
	/// </summary>
	public enum ToolbarPosition
	{
		/// <summary>
		/// Left is 0, and the order sets every value; add new members at the end.
		/// </summary>
		Left,
		Top,
		Right,
		Bottom,
		Floating,
		Popup,
		MenuBar
	}
}
