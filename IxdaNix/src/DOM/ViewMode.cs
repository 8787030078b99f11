namespace IxdaNix.DOM
{
	/// <summary>
	/// Summary description for ViewMode.
	/// </summary>
	public enum ViewMode
	{		
		/// <summary>
		/// Any is 0 and is the value of an unset field.
		/// </summary>
		Any = 0,
		Code = 1,
		Debugging = 2,
		Designer = 3,
		Primary = 4,
		Text = 5,
		HtmlSource = 6,
		HtmlDesigner = 7
	}
}
