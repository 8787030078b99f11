/*
 * Loads the saved plugin list, adds newly found plugins, then saves it.
 */
using System;

namespace Discovery
{
	public class Launcher
	{
		[STAThread]
		static void Main()
		{
			DiscoveryEngine engine = new DiscoveryEngine();
			engine.LoadPluginList();
			engine.DiscoverPlugins();
			engine.SavePluginList();
		}
	}
}
