/*
 * Searches from a starting URL for RSS and RDF feeds and reports them through events. Search
 * clears the visited table and calls CheckForRSSLinks at depth 1. That method fetches one URL. An
 * XML response whose root is rss or RDF is parsed into an RSSFeed and raised through FeedFound.
 * For an HTML page, each link element of type application/rss+xml is checked at depth 0, and while
 * depth is above zero every absolute http or https URL in the page is checked one level lower. The
 * searched table is shared by the whole recursion, so no URL is fetched twice in one search.
 */
using System;
using System.Collections;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using System.Collections.Specialized;

namespace RSSReader.RSS
{
	/// <summary>
	/// Summary description for RSSFeedLocator.
	/// </summary>
	public class RSSFeedLocator
	{
		/// <summary>
		/// Keys are lower-cased URLs, so two URLs differing only in case count as one visit.
		/// </summary>
		private Hashtable searched;

		public RSSFeedLocator()
		{
			searched = new Hashtable();
		}

		public void Search(string url)
		{
			searched = new Hashtable();

			CheckForRSSLinks(url, 1);
		}

		/// <summary>
		/// Matches by prefix after lower-casing, so "text/xml; charset=utf-8" is accepted. A null
		/// content type throws here, and the caller's catch then skips that URL.
		/// </summary>
		private bool IsRSSContentType(string contentType)
		{
			contentType = contentType.ToLower();
			string[] rsstypes = {"text/xml", "application/xml", "application/rss+xml", "text/rss", "xml", "rss"};

			foreach(string rsstype in rsstypes)
				if (contentType.StartsWith(rsstype)) return true;

			return false;
		}

		/// <summary>
		/// Finds absolute http and https URLs anywhere in the text, inside tags or not, in document
		/// order with duplicates kept. Relative hrefs are not found, and repeats are filtered later
		/// by the searched table.
		/// </summary>
		private ArrayList ExtractLinksFromHtml(string htmlData)
		{
			ArrayList links = new ArrayList();
			Regex regex = new Regex(@"(http|https):\/\/[\w-_]+(\.[\w-_]+)+([\w\-\.,@?^=%&:/~\+#]*[\w\-\@?^=%&/~\+#])?", RegexOptions.IgnoreCase | RegexOptions.Singleline);

			MatchCollection matches = regex.Matches(htmlData);

			foreach (Match match in matches)
				links.Add(match.Value);

			return links;
		}

		/// <summary>
		/// Depth example: Search calls this at level 1, and that page's feed links and plain links
		/// are checked at level 0. A level-0 page still reports its own feed link elements but
		/// follows no plain links. Any failure, such as a timeout or an error status thrown by
		/// GetResponse, is written to debug output and the URL is skipped.
		/// </summary>
		private void CheckForRSSLinks(string url, int crawlLevel)
		{
			try
			{
				if (FeedManager.IsFeedCached(url)) return;
				if (searched.ContainsKey(url.ToLower())) return;
	
				// Recorded before the request, so a URL that fails is not tried again within the
				// same search.
				searched.Add(url.ToLower(), url);
				if (Searching != null) Searching(url);

				HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
				request.Timeout = (int)TimeSpan.FromSeconds(25).TotalMilliseconds;
				request.UserAgent = "IxdaNix RSS Reader V0.3A";
				// With redirects off, only a 200 response passes the status check below; a
				// redirect is not followed.
				request.AllowAutoRedirect = false;
				request.Referer = "http://www.feedreader-vendor.example";
				request.KeepAlive = false;
				request.Proxy = GlobalProxySelection.GetEmptyWebProxy();
				request.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;

				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					if (response.StatusCode != HttpStatusCode.OK) return;
					// Only an explicit zero length stops here; an unknown length (-1) goes on.
					if (response.ContentLength == 0) return;

					if (IsRSSContentType(response.ContentType))
					{
						using (System.IO.Stream stream = response.GetResponseStream()) 
						{
							XmlTextReader reader = new XmlTextReader(stream);
							reader.XmlResolver = null; // don't use network at all
							XmlNodeType nt = reader.MoveToContent();
							// MoveToContent skips the declaration, comments and whitespace;
							// anything other than an element at that point means no feed.
							if (nt != XmlNodeType.Element) return;

							if(reader.LocalName == "rss" || reader.LocalName == "RDF")
							{
								XmlDocument xmlDoc = new XmlDocument();
								xmlDoc.Load(reader);

								RSSFeed feed = new RSSFeed();
								feed.ReadFromXml(xmlDoc.DocumentElement, url);

								if (FeedFound != null) FeedFound(feed);
							}
						}
						// An XML response that is not a feed is not scanned as HTML.
						return;
					}

					if (!response.ContentType.ToLower().StartsWith("text/htm")) return;

					string htmlData = "";
					using (System.IO.StreamReader responseReader = new System.IO.StreamReader(response.GetResponseStream())) 
					{
						htmlData = responseReader.ReadToEnd();
					}

					// Runs before the depth check, so even level-0 pages report the feeds they
					// advertise.
					CheckForRSSLinkElement(htmlData, url);

					if (crawlLevel == 0) return;

					ArrayList links = ExtractLinksFromHtml(htmlData);

					foreach(string link in links)
					{
						CheckForRSSLinks(link, crawlLevel - 1);
					}
				}
			} 
			catch(Exception err)
			{
				System.Diagnostics.Debug.WriteLine("Failed to load document: " + err.ToString());
			}
		}

		/// <summary>
		/// Example: rel="alternate" type="application/rss+xml" href='/feed' gives rel, type and
		/// href with their quotes removed. The regex can match empty text at many positions; those
		/// matches have an empty key and are skipped. For a repeated attribute the first value
		/// wins.
		/// </summary>
		private StringDictionary ParseAttributes(string element)
		{
			StringDictionary dict = new StringDictionary();
			// Quoted values are taken whole, and an unquoted value runs to the next space or '>'.
			Regex attribs = new Regex(@"(\s*(\w*\s*)=\s*(""[^""]*""|'[^']*'|[^\s>]+))?", RegexOptions.IgnoreCase | RegexOptions.Singleline);

			foreach(Match attrib in attribs.Matches(element))
			{
				string key = attrib.Groups[2].Value.ToLower();
				if (key=="") continue;

				string val = attrib.Groups[3].Value.Trim().Trim('"', '\'');

				if (!dict.ContainsKey(key))
					dict.Add(key, val);
			}

			return dict;
		}

		private void CheckForRSSLinkElement(string htmlData, string pageUrl)
		{
			// Group 1 is the tag name and group 2 the text after it up to the closing '>', so only
			// tags with at least one attribute are seen.
			Regex regex = new Regex("<([^\\s>]*)(\\s[^<]*)>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

			foreach (Match match in regex.Matches(htmlData))
			{
				if (match.Groups[1].Value.ToLower() != "link") continue;

				StringDictionary dict = this.ParseAttributes(match.Groups[2].Value.Trim());

				// StringDictionary yields null for a missing key, so tags without a type fall
				// through; the type value must match exactly.
				if (dict["type"] == "application/rss+xml")
				{
					string link = dict["href"];

					// A relative href is resolved against the page's own address.
					if (link != null && link != "")
						link = new Uri(new Uri(pageUrl), link).AbsoluteUri;
					if (link != null && link != "" && !searched.ContainsKey(link.ToLower()))
						CheckForRSSLinks(link, 0);
				}
			}
		}

		public delegate void FeedbackEventHandler(string Url);

		public delegate void FeedFoundEventHandler(RSSFeed Feed);

		/// <summary>
		/// Raised synchronously with each URL just before it is requested.
		/// </summary>
		public event FeedbackEventHandler Searching;

		public event FeedFoundEventHandler FeedFound;
	}
}
