namespace IxdaNix.DOM
{
	/// <summary>
	/// Summary description for FindOptions.
	/// </summary>
	public struct FindOptions
	{
		/// <summary>0 (zero))</summary>
		public const int None = 0;

		/// <summary>2</summary>
		public const int MatchWholeWord = 2;

		/// <summary>4</summary>
		public const int MatchCase = 4;

		/// <summary>8</summary>
		public const int RegularExpression = 8;

		/// <summary>128</summary>
		public const int Backwards = 128;

		/// <summary>256</summary>
		public const int FromStart = 256;

		/// <summary>512</summary>
		public const int MatchInHiddenText = 512;

		/// <summary>1024</summary>
		public const int Wildcards = 1024;

		/// <summary>4096</summary>
		public const int SearchSubfolders = 4096;

		/// <summary>8192</summary>
		public const int KeepModifiedDocumentsOpen = 8192;
	}
}
