using System;
using System.IO;
using System.Net;
using ICSharpCode.SharpZipLib;
using IxdaNix;

namespace RSSReader.HTTP
{
	/// <summary>
	/// WebRequest is a class designed to allow us to use
	/// advanced HTTP features in our requests.  It wraps
	/// some rather clumsy handling and presents it behind
	/// a rather elegant interface.
	/// </summary>
	public class WebRequest
	{
		private string url;
		private string etag;
		private DateTime lastModified;
		private object tag;
		private IWebProxy proxy;
		private ICredentials credentials;
	
		/// <summary>
		/// Gets or sets the URL property.
		/// </summary>
		public string Url
		{
			get { return url; }
			set { url = value; }
		}
		
		/// <summary>
		/// Gets or sets the eTag property.
		/// </summary>
		public string eTag
		{
			get { return etag; }
			set { etag = value; }
		}
		
		/// <summary>
		/// Gets or sets the LastModified parameter
		/// </summary>
		public DateTime LastModified
		{
			get { return lastModified; }
			set { lastModified = value; }
		}
		
		/// <summary>
		/// Gets or sets the Proxy property
		/// </summary>
		public IWebProxy Proxy
		{
			get { return proxy; }
			set { proxy = value; }
		}
		
		/// <summary>
		/// Gets or sets the Credentials property
		/// </summary>
		public ICredentials Credentials
		{
			get { return credentials; }
			set { credentials = value; }
		}

		/// <summary>
		/// Wrapper function for backward compatibility
		/// </summary>
		/// <returns>For further documentation, see
		///  <code>GetResponse( bool AllowCompression, int Attempt )</code>
		/// .</returns>		
		public WebResponse GetResponse()
		{
			return GetResponse( true, 1 );
		}

		/// <summary>
		/// <p>Performs the HTTP 1.1/1.0 get request including acceptance
		/// of enhanced HTTP headers if AllowCompression is true.</p>
		/// <p>The returned headers are made available on the resulting
		/// <code>WebResponse</code> together with its data.</p>
		/// </summary>
		/// 
		/// <param name="AllowCompression">Passing <code>True</code> for this
		/// parameter causes the <code>WebRequest</code> to request a GZipped or
		/// DeflateStream.  This is not always supported by the HTTP server so we
		/// still need to check for an intact encoding header.  <code>False</code> 
		/// causes the <code>WebRequest</code> to specifically disable compression.
		/// This is a *friendliness* parameter rather than and advanced HTTP header
		/// </param>
		/// <param name="Attempt">An advisory count of the number of attempts to 
		/// call <code>GetResponse()</code> on this <code>WebRequest</code> object.
		/// The proper way to use the object is to call <code>GetResponse()</code>
		/// and expect back in the response a Stream containing the result.
		/// Here we allow up to three retries if limitations in the Http Host's
		/// implementation cause the object to throw a <code>SharpZipBaseException</code>
		/// after we've asked for advanced Http Headers</param>
		/// <returns>Returns a WebResponse which, minimally, will contain the requested
		/// data as a stream and the ETag (Entity Tag) of the last downloaded version
		/// of the requested data according to the server.</returns>
		public WebResponse GetResponse( bool AllowCompression, int Attempt )
		{
			// Attempt starts at 1 and the compression retry below raises it, so at most two
			// requests are made. Reaching 3 throws here, outside the try, so this exception
			// reaches the caller.
			if( url == "" || Attempt >= 3 )
				throw new Exception( "You must provide a value for the Url property" );
				
			HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create( url );

			// Set advanced HTTP informational headers
			request.Timeout = (int)TimeSpan.FromSeconds( 30 ).TotalMilliseconds;
			request.UserAgent = "IxdaNix RSS Reader V0.3A";
			// Redirects are not followed, so a 3xx comes back as a WebResponse with a non-OK
			// status and no data.
			request.AllowAutoRedirect = false;
			// Makes the request conditional: the server may skip the body if nothing changed since
			// this time.
			request.IfModifiedSince = lastModified;
			request.Referer = "http://www.feedreader.example";
			
			// Set field-value headers
			request.Headers.Add( "If-None-Match", etag );
			
			// This only advertises compression. WebResponse still checks the actual
			// Content-Encoding before inflating.
			if( AllowCompression )
				request.Headers.Add( "Accept-Encoding", "gzip, deflate" );
			
			// Do not want to use keep-alives unless we are authenticating
			// Also, we must not use the default Web Proxy Selection logic
			if( proxy == null )
			{
				request.KeepAlive = false;
				request.Proxy = GlobalProxySelection.GetEmptyWebProxy();
				request.Proxy.Credentials = CredentialCache.DefaultCredentials;
			}
			else
				request.Proxy = proxy;

			// We have to use authentication so we must keep alives to keep the connection open
			// for as many requests as we need until authenticated
			if( credentials != null )
			{
				request.KeepAlive = true;
				request.ProtocolVersion = HttpVersion.Version11;
				request.Credentials = credentials;
			}
			
			// Attempt to get the response.  An invalid compressed stream
			// causes a retry to get an uncompressed stream
			try
			{
				return new WebResponse( (HttpWebResponse) request.GetResponse(), url, tag ) ;
			}
			catch( SharpZipBaseException )
			{
				Globals.OutputWindow.WriteLine( "Invalid HttpCompress header received from: " + url + "\r\n\tRetrying without compression");
				return GetResponse( false, Attempt + 1 );
			}
			catch( Exception e )
			{
				string msg = "Error retrieving feed data (" + e.Message + ") from " + url;
				Globals.OutputWindow.WriteLine( msg );
				return null;
			}
		}
	}
}
