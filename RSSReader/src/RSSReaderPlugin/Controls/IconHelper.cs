namespace RSSReaderPlugin.Controls
{
	using System;
	using System.Drawing;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;

	public class IconHelper
	{
		[DllImport("user32.dll", EntryPoint="LoadBitmapA")]
		private static extern int LoadBitmap(int hInstance, int iBitmapIndex);
		[DllImport("oleaut32.dll", CharSet=CharSet.Unicode, EntryPoint="OleLoadPictureFile")]
		private static extern void OleLoadPictureFile(
			object varFileName,
			[MarshalAs(UnmanagedType.IDispatch)]
			ref object lpIPictureDisp);
		[DllImport("oleaut32.dll", EntryPoint="OleCreatePictureIndirect")]
		private static extern int OleCreatePictureIndirect(
			ref PICTDESC pPictDesc,	// Pointer to structure with creation info
			ref Guid riid,			// Reference to IPicture GUID
			int fOwn,				// Specifies whether IPicture owns the given handle
			[MarshalAs(UnmanagedType.IDispatch)]
			ref object ppvObj);		// The object retrieved

		/// <summary>
		/// Layout is handed to OleCreatePictureIndirect, so field order and size must stay as
		/// declared.
		/// </summary>
		private struct PICTDESC
		{
			public int SizeOfStruct;	// Size of this structure in bytes
			public int PicType;			// Indicates type of picture - i.e.: bitmap
			public System.IntPtr hBitmap;	// Handle to GDI bitmap or Metafile object
			public System.IntPtr hPal;		// Not used for bitmaps
			public int Padding;			// Two reserved integers inserted for word alignment.
			
			public PICTDESC(System.IntPtr hBitmap)
			{
				// Contruct an instance of this structure
				PicType = 1;
				this.hBitmap = hBitmap;
				hPal = IntPtr.Zero;
				Padding = 0;
				SizeOfStruct = 0;
				// SizeOfStruct must hold the marshalled size of the whole structure, measured
				// after every field is set.
				SizeOfStruct = Marshal.SizeOf(this.GetType());
			}
		}

		/// <summary>
		/// Private so the helper is used only through static members.
		/// </summary>
		private IconHelper()
		{
			// prevent construction of an object
		}
	}

}
