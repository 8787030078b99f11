namespace IxdaNix.PluginInterface
{
	/// <summary>
	/// Summary description for DisconnectMode.
	/// </summary>
	public enum DisconnectMode
	{
		/// <summary>
		/// IDEShutdown is 0, so an unset field reads as a shutdown rather than as Unknown.
		/// </summary>
		IDEShutdown,
		UserClosed,
		Error,
		Unknown
	}
}
