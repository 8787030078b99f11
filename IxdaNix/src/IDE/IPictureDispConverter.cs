using System.Drawing;
using System.Windows.Forms;

namespace IxdaNix.IDE
{
	/// <summary>
	/// This class insures the AxHost is loaded and has the opportunity to initialize itself.
	/// Without the AxHost being initialized, the other methods of this class will simply return null.
	/// </summary>
	public class IPictureDispConverter : AxHost
	{
		/// <summary>
		/// The base call passes the control's CLSID; the instance itself is never used for anything
		/// else.
		/// </summary>
		public IPictureDispConverter() : base("59EE46BA-677D-4d20-BF10-8D8067CB8B33")
		{
		}
		
		
		/// <summary>
		/// Converts an image object to an IPictureDisp object.
		/// </summary>
		/// <param name="image"></param>
		public static object ImageToIPictureDisp(Image image)
		{
			// Relies on AxHost's protected static helpers, which are reachable only from a
			// subclass.
			try
			{
				return AxHost.GetIPictureDispFromPicture(image);
			}
			catch(System.NotImplementedException)
			{
				// Mono has no OLE pictures: the Visual Studio stand-in's buttons take the image as it is.
				return new EnvDTE.Host.HostPicture(image);
			}
		}

		/// <summary>
		/// Converts an IPictureDisp object to an image object.
		/// </summary>
		/// <param name="picture"></param>
		public static Image IPictureDispToImage(object picture)
		{
			return AxHost.GetPictureFromIPicture(picture);
		}
	}
}
