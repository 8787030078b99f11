/*
 * Data types mapped to sequential codes from 0x00 to 0x10, so the members are distinct values
 * rather than combinable bits; Other, at zero, is the default.
 */
namespace IxdaNix.DOM
{
	/// <summary>
	/// Summary description for VariableDataType.
	/// </summary>
	public enum DataType
	{
		Other = 0x00000000,
		CodeType = 0x00000001,
		Array = 0x00000002,
		Void = 0x00000003,
		Pointer = 0x00000004,
		String = 0x00000005,
		Object = 0x00000006,
		Byte = 0x00000007,
		Char = 0x00000008,
		Short = 0x00000009,
		Int = 0x0000000A,
		Long = 0x0000000B,
		Float = 0x0000000C,
		Double = 0x0000000D,
		Decimal = 0x0000000E,
		Bool = 0x0000000F,
		Variant = 0x00000010
	}
}
