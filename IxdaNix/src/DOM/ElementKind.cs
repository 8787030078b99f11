namespace IxdaNix.DOM
{
	/// <summary>
	/// Counterpart for the DTE CodeModel.vsCMElement enumeration, included here
	/// so that additional element code can be identified by the same type 
	/// as the DTE CodeModel items
	/// </summary>
	public enum ElementKind
	{
		/// <summary>
		/// The numbers must match vsCMElement so that a DTE value converts by cast. Members marked
		/// as having no VS counterpart still sit in the same numbering.
		/// </summary>
		Other = 0x0000,
			Class = 0x0001,
			Function = 0x0002,
			Variable = 0x0003,
			Property = 0x0004,
			Namespace = 0x0005,
			Parameter = 0x0006,
			Attribute = 0x0007,
			Interface = 0x0008,
			Delegate = 0x0009,
			Enum = 0x000A,
			Struct = 0x000B,
			Union = 0x000C,
			LocalDeclStmt = 0x000D,
			FunctionInvokeStmt = 0x000E,
			PropertySetStmt = 0x000F,
			AssignmentStmt = 0x0010,
			InheritsStmt = 0x0011,
			
			ImplementsStmt = 0x0012,
			OptionStmt = 0x0013,
			VBAttributeStmt = 0x0014,
			VBAttributeGroup = 0x0015,
			EventsDeclaration = 0x0016,
			UDTDecl = 0x0017,
			DeclareDecl = 0x0018,
			DefineStmt = 0x0019,
			TypeDef = 0x001A,
			IncludeStmt = 0x001B,
			UsingStmt = 0x001C,
			Macro = 0x001D,
			Map = 0x001E,
			IDLImport = 0x001F, // no VS counterpart
			IDLImportLib = 0x0020, // no VS counterpart
			IDLCoClass = 0x0021, // no VS counterpart
			IDLLibrary = 0x0022, // no VS counterpart
			ImportStmt = 0x0023,
			MapEntry = 0x0024,
			VCBase = 0x0025, // no VS counterpart
			Event = 0x0026,
			Module = 0x0027
	}
}
