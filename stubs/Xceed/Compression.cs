// Stand-in for Xceed.Compression (Xceed Streaming Compression Library), which can't be had here, with the
// members IxdaNix's Compression class calls. QuickCompression compresses a whole byte array in one call
// with System.IO.Compression.DeflateStream and expands it again; Licenser.LicenseKey is a plain property
// (the stand-in has no licensing of its own).
using System;
using System.IO;
using System.IO.Compression;

namespace Xceed.Compression
{
	public sealed class Licenser
	{
		private static string licenseKey = "";

		private Licenser() {}

		public static string LicenseKey
		{
			get { return licenseKey; }
			set { licenseKey = value; }
		}
	}

	public sealed class QuickCompression
	{
		private QuickCompression() {}

		public static byte[] Compress(byte[] buffer)
		{
			if(buffer == null) throw new ArgumentNullException("buffer");
			using(MemoryStream output = new MemoryStream())
			{
				using(DeflateStream deflate = new DeflateStream(output, CompressionMode.Compress, true))
				{
					deflate.Write(buffer, 0, buffer.Length);
				}
				return output.ToArray();
			}
		}

		public static byte[] Decompress(byte[] buffer)
		{
			if(buffer == null) throw new ArgumentNullException("buffer");
			using(MemoryStream input = new MemoryStream(buffer))
			using(DeflateStream inflate = new DeflateStream(input, CompressionMode.Decompress))
			using(MemoryStream output = new MemoryStream())
			{
				byte[] block = new byte[4096];
				int read;
				while((read = inflate.Read(block, 0, block.Length)) > 0)
				{
					output.Write(block, 0, read);
				}
				return output.ToArray();
			}
		}
	}
}
