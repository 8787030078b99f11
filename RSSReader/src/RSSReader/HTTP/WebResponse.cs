using System;
using System.IO;
using System.Collections.Specialized;
using System.Net;

namespace RSSReader.HTTP
{
	/// <summary>
	/// Holds one HTTP response as status, headers and body text. Everything is read inside the
	/// constructor so the connection can be released there.
	/// </summary>
	public class WebResponse
	{
		private string url;
		private string data;
		private StringDictionary headers;
		private object tag;
		private HttpStatusCode statusCode;
		
		private WebResponse() {}

		public WebResponse( HttpWebResponse Response, string Url, object Tag )
		{
			tag = Tag;
			url = Url;
			data = "";
				
			// Disposing closes the underlying response. Everything callers need is copied out
			// first by ProcessResponse.
			using( Response )
			{
				ProcessResponse( Response );
			}
			
		}
		
		public HttpStatusCode StatusCode
		{
			get { return statusCode; }
		}
		
		public string LastModified
		{
			get
			{
				// When there is no Last-Modified header, the local current time is returned as
				// text instead.
				if( !headers.ContainsKey( "Last-Modified" ) )
					return DateTime.Now.ToString();
				else
					return headers["Last-Modified"];
			}
		}
		
		public string ETag
		{
			get
			{
				if( !headers.ContainsKey( "eTag" ) )
					return "";
				else
					return headers["eTag"];
			}
		}

		public string Data
		{
			get { return data; }
		}
		
		public StringDictionary Headers
		{
			get { return headers; }
		}
		
		public object Tag 
		{
			get { return tag; }
		}
		
		public string Url
		{
			get { return url; }
		}
		
		
		/// <summary>
		/// Headers are captured before the status check. A non-OK response, such as a redirect
		/// (auto-redirect is off), still exposes its headers while Data stays empty.
		/// </summary>
		private void ProcessResponse( HttpWebResponse response )
		{
			// Extract the headers
			ExtractHeaders( response.Headers );
			
			// in no point continuing unless the response worked
			statusCode = response.StatusCode;
			if( response.StatusCode != HttpStatusCode.OK )
				return;
				
			// had no data found it.
			if( response.ContentLength == 0 )
				return;
				
			// Open the data stream
			Stream stream = null;

			// If the response is compressed.  Decompress it
			if( response.ContentEncoding == "gzip" || response.ContentEncoding == "deflate" )
					stream = DecompressStream( response.ContentEncoding, response.GetResponseStream() );
			else
					stream = response.GetResponseStream();
					
			// Gobble it up!  Om Nom Nom
			using( StreamReader sr = new StreamReader( stream ) )
			{
				data = sr.ReadToEnd();
			}
		}
		
		/// <summary>
		/// Decompression errors from SharpZipLib surface here, inside the constructor. WebRequest
		/// relies on that to retry without compression.
		/// </summary>
		private Stream DecompressStream( string encoding, Stream stream )
		{
			Stream result = null;
			
			if( encoding == "deflate" )
				result = new ICSharpCode.SharpZipLib.Zip.Compression.Streams.InflaterInputStream( stream );
			else if( encoding == "gzip" )
				result = new ICSharpCode.SharpZipLib.GZip.GZipInputStream( stream );

			// An unrecognised encoding falls back to the raw stream.
			if( result == null )
				return stream;
			
			// copy the data to a new writable memory stream.  This is a
			// limitation of the ZIPLib which needs a readable stream as
			// its base
			MemoryStream ms = new MemoryStream();
			int size = 0x800;
			byte[] data = new byte[ 0x800 ];
			
			// Reads until the inflater returns zero bytes. Size also caps each read at the buffer
			// length.
			while( size > 0 )
			{
				size = result.Read( data, 0, size );
				if( size > 0 )
					ms.Write( data, 0, size );
				else
					break;
			}
			
			// Rewind so the StreamReader starts at the first decompressed byte.
			ms.Seek( 0, SeekOrigin.Begin );
			return ms;			
		}
		
		private void ExtractHeaders( WebHeaderCollection responseHeaders )
		{
			headers = new CaseInsensitiveStringDictionary();
			string[] keys = responseHeaders.AllKeys;
			
			foreach( string key in keys )
			{
				string value = responseHeaders[key];
				headers.Add( key, value );
			}
		}
	}
}
