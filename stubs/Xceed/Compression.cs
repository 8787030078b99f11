// Stand-in for Xceed.Compression (Xceed Streaming Compression Library), which can't be had here, with the
// members IxdaNix's Compression class calls. QuickCompression compresses a whole byte array in one call
// with System.IO.Compression.DeflateStream and expands it again. The component's licence check stays in force:
// the stand-in can't tell a valid key, so, as a licence server's stand-in does, it refuses every key, and
// QuickCompression throws while unlicensed. Only a test's own call (the internal Licenser.Licensed) marks it
// licensed; no start, setting, environment variable, date or key does.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.IO;
using System.IO.Compression;

[assembly: InternalsVisibleTo("IxdaNix.Tests")]

namespace Xceed.Compression
{
	public sealed class Licenser
	{
		private static string licenseKey = "";

		// set by a test's own call only
		internal static bool Licensed;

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

		private static void CheckLicense()
		{
			if(!Licenser.Licensed)
				throw new LicenseException(typeof(QuickCompression), null, "Xceed Compression is not licensed: the licence key was refused.");
		}

		public static byte[] Compress(byte[] buffer)
		{
			CheckLicense();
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
			CheckLicense();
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
