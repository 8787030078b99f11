/*
 * Public choice between two authentication modes, Windows (0) and SqlServer (1).
 */
namespace IxdaNix 
{
	public enum AuthenticationMode
	{
		Windows,
		SqlServer
	}
}
