namespace IxdaNix
{
	/// <summary>
	/// Specifies the type of a toolbar control to create
	/// </summary>
	public enum ControlType
	{
		/// <summary>
		/// A button
		/// </summary>
		Button,
		/// <summary>
		/// A menu
		/// </summary>
		Popup,
		/// <summary>
		/// A dropdown list
		/// </summary>
		Dropdown,
		/// <summary>
		/// A combobox
		/// </summary>
		ComboBox
	}
}
