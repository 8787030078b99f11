namespace IxdaNix.DOM
{
	/// <summary>
	/// Summary description for ShowMode.
	/// </summary>
	public enum ShowMode
	{
		/// <summary>
		/// Centered is 0 and is the value of an unset field.
		/// </summary>
		Centered = 0,
		Top = 1,
		AsIs = 2
	}
}
