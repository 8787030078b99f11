namespace IxdaNix.IDE
{
	/// <summary>
	/// Summary description for WindowLinkStyle.
	/// </summary>
	public enum LinkedWindowStyle
	{
		/// <summary>
		/// Numbering starts at 1, so an unset 0 matches no style.
		/// </summary>
		Tabbed = 1,
		Vertical = 2,
		Horizontal = 3
	}
}
