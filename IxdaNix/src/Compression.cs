using System.IO;
using System.Text;
using Xceed.Compression;

namespace IxdaNix
{
	/// <summary>
	/// Static class with compression/decompression helper functions.
	/// </summary>
	internal class Compression
	{
		// prevent instantiation
		private Compression()
		{
		}

		// convert a stream to a byte array
		internal static byte[] StreamToByteArray( Stream data )
		{
			// Length must fit in an int and the stream must report its length; the array is always
			// Length bytes long.
			int dataLength = ( int ) data.Length;
			byte[] bytes = new byte[dataLength];
			int offset = 0;
			while ( offset < dataLength )
			{
				// Read may return fewer bytes than asked, so loop until the array is full; if the
				// stream ends early, the remaining bytes stay zero.
				int read = data.Read( bytes, offset, dataLength - offset );
				if ( read <= 0 )
					break;
				offset += read;
			}
			return bytes;
		}

		// compress a byte array, returning a byte array
		internal static byte[] Compress( byte[] data )
		{
			// The key is set on every call, so the compressor is unlocked whichever entry point
			// reaches it.
			Licenser.LicenseKey = "XXXXX-XXXXX-XXXXX-XXXX";
			byte[] compResult = QuickCompression.Compress( data );
			return compResult;
		}

		// compress a string, returning a byte array
		internal static byte[] Compress( string data )
		{
			// Encoding.Default is the machine's ANSI code page, so text round-trips only where
			// DecompressString runs under the same code page.
			byte[] bytes = Encoding.Default.GetBytes( data );
			return Compress( bytes );
		}

		// compress a stream (as bytes), returning a byte array
		internal static byte[] Compress( Stream data )
		{
			byte[] bytes = StreamToByteArray( data );
			return Compress( bytes );
		}

		// compress a byte array, writing to the specified stream
		internal static void Compress( byte[] data, Stream output )
		{
			byte[] compData = Compress( data );
			// Writes at the output's current position and leaves it neither flushed nor rewound.
			output.Write( compData, 0, compData.Length );
		}

		// compress a string, writing to the specified stream
		internal static void Compress( string data, Stream output )
		{
			byte[] bytes = Encoding.Default.GetBytes( data );
			Compress( bytes, output );
		}

		// compress a stream (as bytes), writing to the specified stream
		internal static void Compress( Stream data, Stream output )
		{
			byte[] compData = Compress( data );
			output.Write( compData, 0, compData.Length );
		}

		// decompress a byte array, returning a byte array
		internal static byte[] Decompress( byte[] data )
		{
			Licenser.LicenseKey = "XXXXX-XXXXX-XXXXX-XXXX";
			byte[] decResult = QuickCompression.Decompress( data );
			return decResult;
		}

		// decompress a stream (as bytes), returning a byte array
		internal static byte[] Decompress( Stream data )
		{
			byte[] bytes = StreamToByteArray( data );
			return Decompress( bytes );
		}

		// decompress a byte array, returning a string
		internal static string DecompressString( byte[] data )
		{
			byte[] decData = Decompress( data );
			return Encoding.Default.GetString( decData );
		}

		// decompress a stream (as bytes), returning a string
		internal static string DecompressString( Stream data )
		{
			byte[] bytes = StreamToByteArray( data );
			return DecompressString( bytes );
		}

		// decompress a byte array, writing to the specified stream
		internal static void Decompress( byte[] data, Stream output )
		{
			byte[] decData = Decompress( data );
			output.Write( decData, 0, decData.Length );
		}

		// decompress a stream (as bytes), writing to the specified stream
		internal static void Decompress( Stream data, Stream output )
		{
			byte[] bytes = StreamToByteArray( data );
			Decompress( bytes, output );
		}
	}
}
