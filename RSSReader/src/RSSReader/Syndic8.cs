using System;
using CookComputing.XmlRpc;

namespace RSSReader
{
	/// <summary>
	/// XML-RPC proxy for the Syndic8 feed directory. The service address is the application
	/// setting "IxdaNix.Plugins.RSSReader.Syndic8Url", which starts as the service's own address.
	/// </summary>
	[XmlRpcUrl(Syndic8.DefaultUrl)]
	public class Syndic8 : XmlRpcClientProtocol
	{
		public const string DefaultUrl = "http://www.syndic8.com/xmlrpc.php";
		public const string UrlSetting = "IxdaNix.Plugins.RSSReader.Syndic8Url";

		public Syndic8()
		{
			Url = IxdaNix.Globals.Properties.GetProperty(UrlSetting, DefaultUrl);
		}

		/// <summary>
		/// The ids of the feeds matching a pattern, sorted by the named field, at most Limit.
		/// </summary>
		[XmlRpcMethod("syndic8.FindFeeds")]
		public int[] FindFeeds(string Pattern, string SortField, int Limit)
		{
			return (int[])Invoke("FindFeeds", new object[] {Pattern, SortField, Limit});
		}

		/// <summary>
		/// A struct of fields (sitename, siteurl, dataurl, status, ...) for each feed id.
		/// </summary>
		[XmlRpcMethod("syndic8.GetFeedInfo")]
		public XmlRpcStruct[] GetFeedInfo(int[] FeedIds)
		{
			return (XmlRpcStruct[])Invoke("GetFeedInfo", new object[] {FeedIds});
		}
	}
}
