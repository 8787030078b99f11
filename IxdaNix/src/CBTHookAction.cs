/*
 * Ten internal action codes, implicitly numbered zero through nine in declaration order.
 */
namespace IxdaNix
{
	internal enum CBTHookAction
	{
		HCBT_MOVESIZE,
		HCBT_MINMAX,
		HCBT_QS,
		HCBT_CREATEWND,
		HCBT_DESTROYWND,
		HCBT_ACTIVATE,
		HCBT_CLICKSKIPPED,
		HCBT_KEYSKIPPED,
		HCBT_SYSCOMMAND,
		HCBT_SETFOCUS
	}
}
