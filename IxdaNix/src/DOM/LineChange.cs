namespace IxdaNix.DOM
{
	/// <summary>
	/// Defines an event which represents any changes to any lines
	/// </summary>
	public delegate void LineChangedEventHandler(object sender, LineChangedEventArgs e);

}
