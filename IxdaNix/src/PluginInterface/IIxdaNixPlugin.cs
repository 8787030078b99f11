namespace IxdaNix.PluginInterface
{
	/// <summary>
	/// Defines the minimum requirements for a plugin
	/// </summary>
	public interface IIxdaNixPlugin
	{
		/// <summary>
		/// Called when the plugin is connected to the IDE
		/// </summary>
		void OnConnect();

		/// <summary>
		/// Called when the plugin is disconnected from the IDE
		/// </summary>
		/// <param name="disconnectMode"></param>
		void OnDisconnect(DisconnectMode disconnectMode);

		/// <summary>
		/// A unique, but user-viewable ID for your app
		/// </summary>
		string ID
		{ 
			// The value must stay unique among plugins and stay readable, because users see it.
			get;
		}

		/// <summary>
		/// A friendly name for your app
		/// </summary>
		string Name
		{ 
			get;
		}

		/// <summary>
		/// The description of the application
		/// </summary>
		string Description
		{ 
			get;
		}
	}
}
