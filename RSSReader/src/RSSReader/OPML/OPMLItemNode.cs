/*
 * Represents an OPML outline that points at a feed: xmlUrl locates the feed data and htmlUrl its
 * website, both read through XmlHelper.GetAttribute with an empty-string fallback. Writing emits
 * one childless outline element tagged type "rss" with all five attributes.
 */
using System.ComponentModel;
using System.Xml;
using RSSReader.RSS;

namespace RSSReader.OPML
{
	public class OPMLItemNode : OPMLNode
	{
		protected string xmlUrl;
		protected string htmlUrl;
		
		internal OPMLItemNode()
		{
		}
		
		internal OPMLItemNode( System.Xml.XmlNode Element )
			: base( Element )
		{
			xmlUrl = XmlHelper.GetAttribute( Element, "xmlUrl", "" );
			htmlUrl = XmlHelper.GetAttribute( Element, "htmlUrl", "" );
		}
		
		[Description("The URL from which to retrieve the RSS feed data."),Category("URL")]
		public string XmlUrl
		{
			get { return xmlUrl; }
			set { xmlUrl = value; }
		}
		
		[Description("The address of the website hosting this feed."),Category("URL")]
		public string HtmlUrl
		{
			get { return htmlUrl; }
			set { htmlUrl = value; }
		}
		
		public override void Delete( bool DeleteCachedData )
		{
			// The cache is addressed by the current xmlUrl, and the node leaves its collection
			// whether or not cached data is dropped.
			if( DeleteCachedData )
				FeedManager.DeleteFeedFromCache( xmlUrl );
			
			Collection.Remove( this );
		}
			
		public override void WriteToXml(XmlTextWriter writer)
		{
			writer.WriteStartElement( "outline" );
			writer.WriteAttributeString( "type", "rss" );
			writer.WriteAttributeString( "title", title );
			writer.WriteAttributeString( "description", description );
			writer.WriteAttributeString( "xmlUrl", xmlUrl );
			writer.WriteAttributeString( "htmlUrl", htmlUrl );
			writer.WriteEndElement();
		}
	}
}
