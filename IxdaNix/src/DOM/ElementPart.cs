/*
 * Single-bit element parts plus composites formed by ORing them; bit 0x0040 has no name of its own
 * and appears only inside composites, e.g. BodyWithDelimiter is 0x40 | 0x10 = 0x50.
 */
namespace IxdaNix.DOM
{
	/// <summary>
	/// Summary description for ElementPartFlag.
	/// </summary>
	public enum ElementPart
	{
		Name = 0x0001,
		Attributes = 0x0002,
		Header = 0x0004,
		Whole = 0x0008,
		Body = 0x0010,
		Navigate = 0x0020,
		AttributesWithDelimiter = 0x0040 | 0x0004,
		BodyWithDelimiter = 0x0040 | 0x0010,
		HeaderWithAttributes = 0x0002 | 0x0004,
		WholeWithAttributes = 0x0002 | 0x0008
	}
}
