/*
 * Four build actions implicitly numbered from zero, so None is the default value.
 */
namespace IxdaNix.DOM
{
	public enum BuildAction
	{
		None,
		Compile,
		Content,
		EmbeddedResource,
	}
}
