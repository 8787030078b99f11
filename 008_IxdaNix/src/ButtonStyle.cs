namespace IxdaNix 
{
	/// <summary>
	/// Automatic is 0 and is the value of an unset field.
	/// </summary>
	public enum ButtonStyle
	{
		Automatic,
		Caption,
		Icon,
		IconAndCaption
	}
}
