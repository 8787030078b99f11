namespace IxdaNix
{
	/// <summary>
	/// Specifies the type of a license key
	/// </summary>
	internal enum LicenseType
	{
		/// <summary>
		/// A torvotor beta key
		/// </summary>
		Beta,
		/// <summary>
		/// A torvotor release key
		/// </summary>
		Release,
		/// <summary>
		/// A subscription license
		/// </summary>
		Subscription,
		/// <summary>
		/// A site-wide license
		/// </summary>
		Site,
		/// <summary>
		/// A suite license
		/// </summary>
		Suite,		
		/// <summary>
		/// A product beta (granted via a request to the support group)
		/// </summary>
		FreeProductBeta,
		/// <summary>
		/// A free product from an external advertiser
		/// </summary>
		FreeProductAdvertising,
		/// <summary>
		/// A free product awarded for participating in a TorvoTor study
		/// </summary>
		FreeProductAward
	}
}
