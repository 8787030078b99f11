namespace IxdaNix.DOM
{
	/// <summary>
	/// Summary description for FunctionKind.
	/// Combination of SourceBrowse.PDS_MemberType, SourceBrowse.PDS_FuncKind,
	/// and SourceBrowse.PDS_MemberSpecifier projected into a single enumeration
	/// </summary>
	public enum FunctionKind
	{
		/// <summary>(SourceBrowse.PDS_VARIABLE)</summary>
		Other = 0x0000,

		/// <summary> (1) (SourceBrowse.PDS_CONSTRUCTOR)</summary>
		Constructor = 0x0001,

		/// <summary>2 (SourceBrowse.PDS_FUNC_GET)</summary>
		PropertyGet = 0x0002,

		/// <summary>4 (SourceBrowse.PDS_FUNC_LET)</summary>
		PropertyLet = 0x0004,

		/// <summary> 8 (SourceBrowse.PDS_FUNC_SET)</summary>
		PropertySet = 0x0008,

		/// <summary> 16 (0x0010) (SourceBrowse.PDS_FUNC_PUTREF)</summary>
		PutRef = 0x0010,

		/// <summary> 32 (0x0020) (SourceBrowse.PDS_FUNC_ASSIGN)</summary>
		PropertyAssign = 0x0020,

		/// <summary>64 (0x0040) (SourceBrowse.PDS_FUNC_SUB)</summary>
		Sub = 0x0040,

		/// <summary>128 (0x0080) (SourceBrowse.PDS_FUNC_FUNCTION)</summary>
		Function = 0x0080,

		/// <summary>256 (0x0100) (SourceBrowse.PDS_FUNC_TOP)</summary>
		TopLevel = 0x0100,

		/// <summary>512 (0x0200) (SourceBrowse.PDS_NEW_DESTRUCTOR)</summary>
		Destructor = 0x0200,

		/// <summary>1024 (0x0400) (SourceBrowse.PDS_FUNC_OPERATOR)</summary>
		Operator = 0x0400,

		/// <summary>2048 (0x0800)(SourceBrowse.PDS_IS_VIRTUAL)</summary>
		Virtual = 0x0800,

		/// <summary>4096 (0x1000) (SourceBrowse.PDS_IS_PURE)</summary>
		Pure = 0x1000,

		/// <summary>8192 (0x2000) (SourceBrowse.PDS_IS_CONST)</summary>
		Constant = 0x2000,

		/// <summary>16384 (0x4000) (SourceBrowse.PDS_IS_STATIC)</summary>
		Shared = 0x4000,

		/// <summary>32768 (0x8000) (SourceBrowse.PDS_IS_INLINE)</summary>
		Inline = 0x8000
	}
}
