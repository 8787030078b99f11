// Stand-in for the OLE picture type (stdole.IPictureDisp) that command bar buttons take their image as.
using System;

namespace stdole
{
	public interface IPictureDisp
	{
	}
}
