using System;
using System.Collections;
using System.Xml;

namespace RSSReader.RSS
{
	/// <summary>
	/// An RSS channel and its items. Reads RSS 2.0 (items inside the channel, no namespace) and
	/// RSS 1.0 (rdf:RDF, items beside the channel, RSS 1.0 namespace), and writes itself back as
	/// RSS 2.0 for the feed cache together with the local state the cache keeps: the refresh
	/// time and rate, the item age limit and, through RSSItem.WriteToXml, each item's flags.
	/// </summary>
	public class RSSFeed
	{
		private string title = "";
		private string xmlUrl = "";
		private string htmlUrl = "";
		private string description = "";
		private RSSImage image = null;
		private DateTime lastRefresh = DateTime.Now;
		private TimeSpan refreshRate = TimeSpan.FromHours(1);
		private TimeSpan maxItemAge = TimeSpan.FromDays(30);
		private RSSItemCollection items = new RSSItemCollection();

		public RSSFeed()
		{
		}

		#region Properties

		public string Title
		{
			get{ return title; }
			set{ title = value; }
		}

		/// <summary>
		/// The address the feed was read from; the cache is keyed by it.
		/// </summary>
		public string XmlUrl
		{
			get{ return xmlUrl; }
			set{ xmlUrl = value; }
		}

		/// <summary>
		/// The channel link: the web site the feed belongs to.
		/// </summary>
		public string HtmlUrl
		{
			get{ return htmlUrl; }
			set{ htmlUrl = value; }
		}

		public string Description
		{
			get{ return description; }
			set{ description = value; }
		}

		/// <summary>
		/// The channel image, or null when the feed has none.
		/// </summary>
		public RSSImage Image
		{
			get{ return image; }
			set{ image = value; }
		}

		/// <summary>
		/// When the feed was last downloaded.
		/// </summary>
		public DateTime LastRefresh
		{
			get{ return lastRefresh; }
			set{ lastRefresh = value; }
		}

		/// <summary>
		/// How long after LastRefresh the background refresh fetches the feed again.
		/// </summary>
		public TimeSpan RefreshRate
		{
			get{ return refreshRate; }
			set{ refreshRate = value; }
		}

		/// <summary>
		/// How long an item the site no longer lists is kept by Merge (follow-up items are kept
		/// whatever their age). Zero keeps every item.
		/// </summary>
		public TimeSpan MaxItemAge
		{
			get{ return maxItemAge; }
			set{ maxItemAge = value; }
		}

		public RSSItemCollection Items
		{
			get{ return items; }
		}

		#endregion

		public int GetItemCount()
		{
			return items.Count;
		}

		public void Sort(ItemSortField SortField, ItemSortOrder SortOrder)
		{
			items.Sort(SortField, SortOrder);
		}

		#region Reading

		/// <summary>
		/// Reads the channel and its items from the document element of a feed (or of a cached
		/// copy). Throws when the element holds no channel.
		/// </summary>
		public void ReadFromXml(XmlElement Element, string Url)
		{
			XmlElement channel = null;
			if (Element.LocalName == "channel")
				channel = Element;
			else
				foreach (XmlNode child in Element.ChildNodes)
					if (child is XmlElement && child.LocalName == "channel")
					{
						channel = (XmlElement)child;
						break;
					}
			if (channel == null)
				throw new Exception("Not an RSS feed: <" + Element.Name + "> has no channel");

			XmlNamespaceManager ns = new XmlNamespaceManager(Element.OwnerDocument.NameTable);
			ns.AddNamespace("rss", channel.NamespaceURI);

			xmlUrl = Url;
			title = GetText(channel, ns, "rss:title", "");
			htmlUrl = GetText(channel, ns, "rss:link", "");
			description = GetText(channel, ns, "rss:description", "");

			// RSS 1.0 keeps the image element beside the channel, which only points at it.
			string imageUrl = GetText(channel, ns, "rss:image/rss:url", "");
			if (imageUrl == "")
				imageUrl = GetText(Element, ns, "rss:image/rss:url", "");
			image = null;
			if (imageUrl.Trim() != "")
			{
				image = new RSSImage();
				image.Url = imageUrl.Trim();
			}

			// Local state, present only in a cached copy.
			string value = GetText(channel, ns, "lastRefresh", "");
			if (value != "")
				lastRefresh = XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind);
			value = GetText(channel, ns, "refreshRate", "");
			if (value != "")
				refreshRate = XmlConvert.ToTimeSpan(value);
			value = GetText(channel, ns, "maxItemAge", "");
			if (value != "")
				maxItemAge = XmlConvert.ToTimeSpan(value);

			items = new RSSItemCollection();
			XmlNodeList itemNodes = channel.SelectNodes("rss:item", ns);
			if (itemNodes.Count == 0)
				itemNodes = Element.SelectNodes("rss:item", ns);
			foreach (XmlNode itemNode in itemNodes)
			{
				RSSItem item = new RSSItem(itemNode);
				item.Parent = this;
				items.Add(item);
			}
		}

		private static string GetText(XmlNode Node, XmlNamespaceManager ns, string Path, string DefaultValue)
		{
			XmlNode valueNode = Node.SelectSingleNode(Path, ns);
			if (valueNode == null)
				return DefaultValue;
			return valueNode.InnerText;
		}

		#endregion

		#region Writing

		/// <summary>
		/// Writes the feed as an RSS 2.0 document, the form the feed cache keeps.
		/// </summary>
		public void WriteToXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("rss");
			writer.WriteAttributeString("version", "2.0");
			writer.WriteStartElement("channel");

			XmlHelper.WriteSimpleElement(writer, "title", title);
			XmlHelper.WriteSimpleElement(writer, "link", htmlUrl);
			XmlHelper.WriteSimpleElement(writer, "description", description);
			if (image != null)
			{
				writer.WriteStartElement("image");
				XmlHelper.WriteSimpleElement(writer, "url", image.Url);
				writer.WriteEndElement();
			}
			XmlHelper.WriteSimpleElement(writer, "lastRefresh", XmlConvert.ToString(lastRefresh, XmlDateTimeSerializationMode.RoundtripKind));
			XmlHelper.WriteSimpleElement(writer, "refreshRate", XmlConvert.ToString(refreshRate));
			XmlHelper.WriteSimpleElement(writer, "maxItemAge", XmlConvert.ToString(maxItemAge));

			foreach (RSSItem item in items)
				item.WriteToXml(writer);

			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		#endregion

		#region Merging

		/// <summary>
		/// Takes in a freshly downloaded copy of this feed. Items are matched by guid (their link
		/// when they have none, their title when they have neither): a matched item takes the
		/// new content and keeps its read and follow-up flags, and a deleted one stays deleted.
		/// Items the site no longer lists are kept while they are marked for follow-up or younger
		/// than MaxItemAge; deleted ones are dropped. The channel fields and LastRefresh come
		/// from the new copy.
		/// </summary>
		public void Merge(RSSFeed Feed)
		{
			Hashtable local = new Hashtable();
			foreach (RSSItem item in items)
			{
				string key = GetItemKey(item);
				if (!local.ContainsKey(key))
					local[key] = item;
			}

			RSSItemCollection merged = new RSSItemCollection();
			Hashtable seen = new Hashtable();
			foreach (RSSItem item in Feed.Items)
			{
				string key = GetItemKey(item);
				if (seen.ContainsKey(key))
					continue;
				seen[key] = true;

				RSSItem old = (RSSItem)local[key];
				if (old != null && old.Deleted)
				{
					merged.Add(old);
					continue;
				}
				if (old != null)
				{
					item.MarkedAsRead = old.MarkedAsRead;
					item.MarkedForFollowUp = old.MarkedForFollowUp;
				}
				item.Parent = this;
				merged.Add(item);
			}

			foreach (RSSItem item in items)
			{
				if (item.Deleted || seen.ContainsKey(GetItemKey(item)))
					continue;
				if (item.MarkedForFollowUp || maxItemAge == TimeSpan.Zero || item.DatePublished.Add(maxItemAge) > DateTime.Now)
					merged.Add(item);
			}

			items = merged;

			if (Feed.Title != "")
				title = Feed.Title;
			if (Feed.HtmlUrl != "")
				htmlUrl = Feed.HtmlUrl;
			if (Feed.Description != "")
				description = Feed.Description;
			if (Feed.Image != null)
				image = Feed.Image;
			lastRefresh = Feed.LastRefresh;
		}

		private static string GetItemKey(RSSItem item)
		{
			if (item.Guid != "")
				return item.Guid;
			return "title:" + item.Title;
		}

		#endregion
	}

	/// <summary>
	/// The image a channel names for itself.
	/// </summary>
	public class RSSImage
	{
		private string url = "";

		public string Url
		{
			get{ return url; }
			set{ url = value; }
		}
	}
}
