namespace IxdaNix.DOM
{
	/// <summary>
	/// Summary description for ElementAccess.
	/// </summary>
	public enum ElementAccess
	{
		/// <summary>
		/// These are flag values; ProjectOrProtected is Project | Protected, 0x4 | 0x8 = 0xC.
		/// </summary>
		Public = 0x0001,
		Private = 0x0002,
		Project = 0x0004,
		Protected = 0x0008,
		ProjectOrProtected = 0x000C,
		Default = 0x0020,
		AssemblyOrFamily = 0x0040,
		WithEvents = 0x0080
	}
}
