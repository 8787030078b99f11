/*
 * Six language codes numbered from zero, with Unknown last at five.
 */
namespace IxdaNix.DOM
{
	public enum CodeLanguage
	{
		CSharp,
		MicrosoftIDL,
		ManagedCPP,
		VBNet,
		VCNet,
		Unknown
	}
}
