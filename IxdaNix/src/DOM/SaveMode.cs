namespace IxdaNix.DOM
{
	/// <summary>
	/// Summary description for SaveMode.
	/// </summary>
	public enum SaveMode
	{
		/// <summary>
		/// Numbering starts at 1, so an unset 0 matches no mode.
		/// </summary>
		Yes = 1,
		No = 2,
		Prompt = 3
	}
}
