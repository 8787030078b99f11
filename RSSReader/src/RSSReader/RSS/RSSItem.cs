/*
 * Holds one feed item, read from an RSS item element and written back in the reader's own RSS
 * 2.0-style form. The internal constructor runs ReadFromXml, which binds namespace prefixes and
 * fills each field through the GetValue overloads. Each overload tries a list of XPath names
 * against the stored source node and returns the first match. WriteToXml emits the same fields
 * plus the Deleted, MarkedAsRead and MarkedForFollowUp flags, which ReadFromXml reads back on
 * reload. CompareTo orders items by the per-item SortField and SortOrder, which the owning
 * collection sets and which are pushed down to any loaded comment feed.
 */
using System;
using System.Collections;
using System.Xml;

namespace RSSReader.RSS
{
	/// <summary>
	/// Represents an item within an Rss Feed file, and its subordinate RssFeed Comment collection.
	/// </summary>
	public class RSSItem : IComparable
	{
		private RSSItem() {}

		internal RSSItem(XmlNode Element)
		{
			ReadFromXml(Element);
		}

		/// <summary>
		/// Built in ReadFromXml and reused by every later lookup, so prefixed names resolve only
		/// after it is set.
		/// </summary>
		private XmlNamespaceManager ns;
		/// <summary>
		/// The item element that all lookups start from; GetCreator also walks up from it to find
		/// the channel.
		/// </summary>
		private XmlNode sourceNode;
		private RSSFeed parent;
		private RSSFeed comments;

		/// <summary>
		/// Newest first by date until the collection's Sort assigns other values.
		/// </summary>
		private ItemSortField sortField = ItemSortField.Date;
		private ItemSortOrder sortOrder = ItemSortOrder.Descending;

		private string title = "";
		/// <summary><para>Item title element</para></summary>
		public string Title 
		{ 
			get{ return title; } 
			set{ title = value; } 
		}

		private string link = "";
		/// <summary><para>Item link element</para></summary>
		public string Link 
		{ 
			get{ return link; } 
			set{ link = value; } 
		}

		private string guid = "";
		/// <summary><para>Item unique identifier element</para></summary>
		public string Guid 
		{ 
			get{ return guid; } 
			set{ guid = value; } 
		}

		private string description = "";
		/// <summary><para>Item description element</para></summary>
		public string Description
		{ 
			get{ return description; } 
			set{ description = value; } 
		}

		private string subject = "";
		/// <summary><para>Item primary subject element</para></summary>
		public string Subject
		{ 
			get{ return subject; } 
			set{ subject = value; } 
		}

		private string creator = "";
		/// <summary><para>Item creator element</para></summary>
		public string Creator
		{ 
			get{ return creator; } 
			set{ creator = value; } 
		}

		/// <summary>
		/// Placeholder until ReadFromXml replaces it with the parsed date, or with today's date if
		/// none is found.
		/// </summary>
		private System.DateTime date = System.DateTime.Now;
		/// <summary><para>Item date element</para></summary>
		public System.DateTime DatePublished 
		{ 
			get{ return date; } 
			set{ date = value; } 
		}

		private string commentPostUrl = "";
		/// <summary><para>Item comment post url element</para></summary>
		public string CommentPostUrl
		{ 
			get{ return commentPostUrl; } 
			set{ commentPostUrl = value; } 
		}

		private string commentFeedUrl = "";
		/// <summary><para>Item comment rss feed url element</para></summary>
		public string CommentFeedUrl
		{ 
			get{ return commentFeedUrl; } 
			set{ commentFeedUrl = value; } 
		}

		private string sourceUrl = "";
		private string sourceTitle = "";

		private bool markedAsRead = false;
		/// <summary><para>Item marked as read boolean</para></summary>
		public bool MarkedAsRead
		{ 
			get{ return markedAsRead; } 
			set{ markedAsRead = value; } 
		}

		private bool markedForFollowUp = false;
		/// <summary><para>Item marked for follow flag boolean</para></summary>
		public bool MarkedForFollowUp
		{ 
			get{ return markedForFollowUp; } 
			set{ markedForFollowUp = value; } 
		}
		
		/// <summary><para>Feed Collection.  This is loaded only one time, so any changes to the
		/// Comment Rss/Xml file after its first loading will not show up in this collection.</para>
		/// </summary>
		public RSSFeed Comments
		{
			// Loads from the feed cache on first access, and only when a comment feed URL is
			// known. If the cache returns null, the field stays null and the next access asks
			// again.
			get
			{
				if (comments == null && commentFeedUrl != "")
					comments = FeedManager.GetCachedFeed(commentFeedUrl);

				return comments;
			}
		}

		private bool isDeleted = false;
		/// <summary>Item marked as deleted</summary>
		internal bool Deleted
		{
			get{ return isDeleted; }
			// One-way: true cannot be reset to false, and assigning false to a live item does
			// nothing. Each true assignment removes the comment feed from the cache.
			set
			{
				if (isDeleted && !value) 
					throw new Exception("Cannot set Deleted property to FALSE, there is not enough information persisted to 'Undelete' an item");

				if (value == false) return;

				isDeleted = true;
				FeedManager.DeleteFeedFromCache(commentFeedUrl);
			}
		}

		/// <summary>
		/// Fetches the comment feed fresh and caches it when the fetch returned a feed. Comments is
		/// replaced even when the result is null.
		/// </summary>
		internal void RetrieveComments()
		{
			if (commentFeedUrl != "")
			{
				comments = FeedManager.RetrieveFeed(commentFeedUrl);
				if (comments != null) FeedManager.SaveFeed(comments);
			}
		}

		internal RSSFeed Parent
		{
			get {return parent;}
			set {parent = value;}
		}

		internal ItemSortField SortField
		{
			get {return sortField;}
			// Applied recursively, so already loaded comment items at any depth take the parent's
			// setting; comment feeds not yet loaded are untouched.
			set 
			{
				sortField = value;
				if (comments != null)
					foreach(RSSItem item in comments.Items)
						item.SortField = value;
			}
		}
		internal ItemSortOrder SortOrder
		{
			get {return sortOrder;}
			set 
			{
				sortOrder = value;
				if (comments != null)
					foreach(RSSItem item in comments.Items)
						item.SortOrder = value;
			}
		}

		/// <summary>
		/// Names are tried in order, so guid falls back to link and link falls back to guid. A
		/// Deleted flag ends reading after guid, leaving the other fields at their defaults, which
		/// matches what WriteToXml saves for deleted items. The flags go through bool.Parse, so any
		/// value other than true or false throws out of the constructor.
		/// </summary>
		private void ReadFromXml(XmlNode Element)
		{
			ns = new XmlNamespaceManager(Element.OwnerDocument.NameTable);
			ns.AddNamespace("dc", "http://purl.org/dc/elements/1.1/");
			ns.AddNamespace("content", "http://purl.org/rss/1.0/modules/content/");
			ns.AddNamespace("wfw", "http://wellformedweb.org/CommentAPI/");
			// The rss prefix is bound to the item element's own namespace, so rss:name matches a
			// child in that same namespace.
			ns.AddNamespace("rss", Element.NamespaceURI);

			this.sourceNode = Element;

			this.guid = GetValue("", new string[] {"rss:guid", "rss:link"});
			this.isDeleted = GetValue( false, new string[] { "Deleted" });
			if (isDeleted) return;

			this.title = GetValue("", new string[] {"rss:title"});
			this.link = GetValue("", new string[] {"rss:link", "rss:guid"});
			this.subject = GetValue("", new string[] {"dc:subject", "rss:category", "subject"});
			// InnerXml keeps child markup and entity escapes as written, unlike the other fields,
			// which take InnerText.
			this.description = GetValueXml("", new string[] {"content:encoded", "rss:description", "dc:description"});
			this.commentPostUrl = GetValue("", new string[] {"rss:comments", "wfw:comment", "comments"});
			this.commentFeedUrl = GetValue("", new string[] {"wfw:commentRss", "commentRss"});

			this.markedAsRead = GetValue( false, new string[] {"MarkedAsRead"});
			this.markedForFollowUp = GetValue( false, new string[] {"MarkedForFollowUp"});

			// The check is case-insensitive and removes 9 leading and 3 trailing characters; for
			// example "<![CDATA[abc]]>" becomes "abc".
			if (description.ToLower().StartsWith("<![cdata["))
			{
				description = description.Substring(9);
				description = description.Substring(0, description.Length - 3);
				// Kept escaped, as the text of any other description is, so that WriteToXml's raw
				// write stays well-formed.
				description = System.Web.HttpUtility.HtmlEncode(description);
			}

			if (title == "")
			{
				// Take the first 70 letters of the item description field and strip away html
				string text = StripHtml.Strip(System.Web.HttpUtility.HtmlDecode(this.description));
				// Example: 100 characters of text give the first 70 plus "...", while 40
				// characters are kept whole.
				if (text.Length > 70)
					title = text.Substring(0, 70) + "...";
				else
					title = text.Substring(0, Math.Min(70, text.Length));
			}

			date = GetDate();

			creator = GetCreator();

			// No prefix here, so only a source child with no namespace is found. Without a url
			// attribute, sourceUrl stays at its empty default.
			XmlNode node = Element.SelectSingleNode("source");
			if (node == null)
			{
				sourceUrl = "";
				sourceTitle = "";
			}
			else
			{
				if (node.Attributes["url"] != null)
					sourceUrl = node.Attributes["url"].InnerText;

				sourceTitle = node.InnerText;
			}
		}
		
		/// <summary>
		/// Uses the item's own creator if it has one. Otherwise it walks up from the item to the
		/// nearest ancestor named channel and takes that element's creator. With no such ancestor
		/// the result is empty.
		/// </summary>
		private string GetCreator()
		{
			string creator = GetValue("", new string[] {"dc:creator", "rss:creator", "creator"});

			if (creator != "")
				return creator;

			XmlNode channel = sourceNode;
			for(; channel != null; channel = channel.ParentNode)
				if (channel.LocalName == "channel") break;

			if (channel == null) return "";

			return GetValue(channel, "", new string[] {"dc:creator", "rss:creator", "creator"});
		}

		/// <summary>
		/// dc:date is read as an XML Schema date-time, and pubDate by DateTime.Parse under the
		/// current culture, which also reads back the date.ToString() that WriteToXml saves. A
		/// FormatException from either gives today's date at midnight; other exceptions pass
		/// through.
		/// </summary>
		private System.DateTime GetDate()
		{
			try
			{
				string dateStr = GetValue("", new string[] {"dc:date", "date"});
				if (dateStr != "") 
					return XmlConvert.ToDateTime(dateStr);

				dateStr = GetValue("", new string[] {"rss:pubDate"});
				if (dateStr != "")
					return DateTime.Parse(dateStr);

			}
			catch(FormatException)
			{}

			return DateTime.Today;
		}

		/// <summary>
		/// Same search as GetValue, but returns the first match's InnerXml; an empty name list
		/// throws ArgumentException.
		/// </summary>
		private string GetValueXml(XmlNode Node, string DefaultValue, params string[] ElementNames)
		{
			if (ElementNames == null || ElementNames.Length == 0)
				throw new ArgumentException("You must provide an Element Name or a list of Element Names", "ElementNames");

			foreach(string elementName in ElementNames)
			{
				XmlNode valueNode = Node.SelectSingleNode(elementName, ns);
				if (valueNode != null)
					return valueNode.InnerXml;
			}
			return DefaultValue;
		}

		/// <summary>
		/// Returns the default when no element is found; otherwise the element's content must parse
		/// as a bool.
		/// </summary>
		private bool GetValueXml(bool DefaultValue, params string[] ElementNames)
		{
			string val = GetValueXml(DefaultValue.ToString(), ElementNames);
			return bool.Parse(val);
		}

		private string GetValueXml(string DefaultValue, params string[] ElementNames)
		{
			return GetValueXml(this.sourceNode, DefaultValue, ElementNames);
		}

		/// <summary>
		/// Returns the InnerText of the first name in the list that selects a node, or DefaultValue
		/// if none does.
		/// </summary>
		private string GetValue(XmlNode Node, string DefaultValue, params string[] ElementNames)
		{
			if (ElementNames == null || ElementNames.Length == 0)
				throw new ArgumentException("You must provide an Element Name or a list of Element Names", "ElementNames");

			foreach(string elementName in ElementNames)
			{
				XmlNode valueNode = Node.SelectSingleNode(elementName, ns);
				if (valueNode != null)
					return valueNode.InnerText;
			}
			return DefaultValue;
		}

		private bool GetValue(bool DefaultValue, params string[] ElementNames)
		{
			string val = GetValue(DefaultValue.ToString(), ElementNames);
			return bool.Parse(val);
		}

		private string GetValue(string DefaultValue, params string[] ElementNames)
		{
			return GetValue(this.sourceNode, DefaultValue, ElementNames);
		}

		/// <summary><para>Writes Item to Xml in Rss 2.0 specification.</para></summary>
		/// <note>Uses the System.Xml.XmlTextWriter class</note>
		public void WriteToXml(XmlTextWriter writer)
		{ 
			// guid and Deleted are always written, so a deleted item is saved as a marker that
			// holds only its identity.
			writer.WriteStartElement("item");

			XmlHelper.WriteSimpleElement(writer, "guid", guid);
			XmlHelper.WriteSimpleElement(writer, "Deleted", isDeleted);
			
			if (!isDeleted)
			{
				XmlHelper.WriteSimpleElement(writer, "title", title);
				XmlHelper.WriteSimpleElement(writer, "link", link);
				XmlHelper.WriteSimpleElement(writer, "subject", subject);
				XmlHelper.WriteSimpleElement(writer, "creator", creator);
				// Saved in the current culture's format and read back by DateTime.Parse in
				// GetDate.
				XmlHelper.WriteSimpleElement(writer, "pubDate", date.ToString());
				XmlHelper.WriteSimpleElement(writer, "comments", commentPostUrl);
				XmlHelper.WriteSimpleElement(writer, "commentRss", commentFeedUrl);

				XmlHelper.WriteSimpleElement(writer, "MarkedAsRead", markedAsRead);
				XmlHelper.WriteSimpleElement(writer, "MarkedForFollowUp", markedForFollowUp);

				// The source element is written only when it has a URL or a title.
				if (sourceUrl != "" || sourceTitle != "")
				{
					writer.WriteStartElement("source");

					if (sourceUrl != "")
					{
						writer.WriteStartAttribute("", "url", "");
						writer.WriteString(sourceUrl);
						writer.WriteEndAttribute();
					}

					if (sourceTitle != "") writer.WriteString(sourceTitle);

					writer.WriteEndElement();
				}

				writer.WriteStartElement("description");
				// Written unescaped, so description must already hold escaped text or well-formed
				// markup.
				writer.WriteRaw(description);
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

		/// <summary>Implements IComparable on Item for sorting within sorted list</summary>
		/// <param name="obj">Argument to compare against</param>
		/// <returns>Result of comparison</returns>
		public int CompareTo(object obj)
		{
			// A deleted item always compares as greater than a live one, whatever the sort order,
			// and two deleted items compare as equal.
			if (isDeleted || ((RSSItem)obj).isDeleted) return isDeleted.CompareTo(((RSSItem)obj).isDeleted);
			int result = 0;

			RSSItem argument = (RSSItem)obj;

			switch(sortField)
			{
				case ItemSortField.MarkedAsRead:
					// In ascending order unread comes before read, since false is less than true;
					// items with the same flag are ordered by date.
					if (this.MarkedAsRead == argument.MarkedAsRead)
						result = (new DateColumnComparer()).Compare(this.date, argument.date);
					else
						result = this.MarkedAsRead.CompareTo(argument.MarkedAsRead);
					break;

				case ItemSortField.Title:
					// CaseInsensitiveComparer compares by the current culture, ignoring case.
					result = ( new System.Collections.CaseInsensitiveComparer()).Compare(this.title, argument.title);
					break;

				case ItemSortField.Creator:
					result = ( new System.Collections.CaseInsensitiveComparer()).Compare(this.creator, argument.creator);
					break;
				
				case ItemSortField.Subject:
					result = ( new System.Collections.CaseInsensitiveComparer()).Compare(this.subject, argument.subject);
					break;

				case ItemSortField.Date:
					result = (new DateColumnComparer()).Compare(this.date, argument.date);
					break;

				default:
					// Each ItemSortField value needs its own case here, or sorting throws.
					throw new Exception("Unhandled sort type: " + sortField.ToString());
			}

			// Example: a title comparison of 1 becomes -1. The deleted check above returns before
			// this point, so deleted items end up last in either order.
			if (sortOrder == ItemSortOrder.Descending)
				result = result * -1;

			return result;
		}
	}
}
