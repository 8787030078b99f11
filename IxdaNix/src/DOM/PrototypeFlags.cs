/*
 * Nine single-bit flags that can be ORed together, e.g. ParamTypes | ParamNames gives 0x18.
 */
namespace IxdaNix.DOM
{
	public enum PrototypeFlags
	{
		Fullname = 0x00000001,
		NoName = 0x00000002,
		ClassName = 0x00000004,		
		ParamTypes = 0x00000008,
		ParamNames = 0x00000010,
		ParamDefaultValues = 0x00000020,
		UniqueSignature = 0x00000040,
		Type = 0x00000080,
		InitExpression = 0x00000100
	}
}
