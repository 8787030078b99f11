/*
 * Joins two existing IDE windows into one linked frame of the given style and wraps it as a
 * Window.
 */
using System;
using IxdaNix.DOM;

namespace IxdaNix.IDE
{
	/// <summary>
	/// Summary description for LinkedWindowFrame.
	/// </summary>
	public class LinkedWindowFrame : Window
	{
		private LinkedWindowFrame()
		{
		}

		public LinkedWindowFrame(Window Window1, Window Window2, LinkedWindowStyle Style)
		{
			// Both arguments' Object must be an EnvDTE.Window, or the cast throws.
			window = Globals.Application.Windows.CreateLinkedWindowFrame((EnvDTE.Window)Window1.Object, (EnvDTE.Window)Window2.Object, (EnvDTE.vsLinkedWindowType)Style);
			InitializeWindow(window);
		}
	}
}
