namespace IxdaNix 
{
	/// <summary>
	/// Specifies the style of a combobox toolbar control
	/// </summary>
	public enum ListStyle
	{
		/// <summary>
		/// A combobox where the user can type a value
		/// </summary>
		ComboBox,
		/// <summary>
		/// A combobox where the user must select from the options
		/// </summary>
		DropDown
	}
}
