using System;

namespace IxdaNix.IDE
{
	/// <summary>
	/// Raised when a window has been activated
	/// </summary>
	public delegate void WindowActivatedEventHandler(object sender, WindowActivatedEventArgs e);

	/// <summary>
	/// Raised when a window is closing
	/// </summary>
	public delegate void WindowClosingEventHandler(object sender, EventArgs e);
}
