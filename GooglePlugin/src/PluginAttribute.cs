using System;

namespace IxdaNix.DataStructures
{
	/// <summary>
	/// Names a plugin class by its ID, name and description. Nothing reads it; the plugin manager
	/// takes these from the IIxdaNixPlugin members.
	/// </summary>
	public class PluginAttribute : Attribute
	{
		public PluginAttribute(string id, string name, string description)
		{
		}
	}
}
