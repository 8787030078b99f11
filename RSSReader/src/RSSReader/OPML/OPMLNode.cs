using System;
using System.ComponentModel;
using System.Text;
using System.Xml;

namespace RSSReader.OPML
{
	/// <summary>
	/// A base class for all OPML node objects
	/// </summary>
	[DefaultProperty("Title")]
	public class OPMLNode : IComparable
	{
		/// <summary>
		/// The parent list to which this nodes belongs.
		/// </summary>
		private OPMLNodeCollection collection;
		/// <summary>
		/// The parent NODE of this node (the node which holds 'collection')
		/// </summary>
		protected OPMLNode parent;
		protected string title;
		protected string description;
		
		/// <summary>
		/// Constructor to create an empty node instance.
		/// </summary>
		protected OPMLNode()
		{
			parent = null;
			title = "";
			description = "";
		}
		
		/// <summary>
		/// Creates a node, and sets the title and description from the given element.
		/// </summary>
		/// <param name="Element">The OPML outline element to read from.</param>
		protected OPMLNode( XmlNode Element )
		{
			// Only outline elements are accepted, which is why callers filter children by name
			// first.
			if( Element.Name != "outline" )
				throw new Exception( "Element is not a valid OPML element: " + Element.Name );
			
			title = XmlHelper.GetAttribute( Element, "title", "" );
			description = XmlHelper.GetAttribute( Element, "description", "" );
			parent = null;
		}
		
		/// <summary>
		/// Gets or sets the title of the node.
		/// </summary>
		[Category("Feed"),Description("The name of the RSS Feed")]
		public string Title
		{
			get { return title; }
			set { title = value; }
		}
		
		/// <summary>
		/// Gets or sets the description of the node.
		/// </summary>
		[Category("Feed"),Description("A brief description of the feed's typical content")]
		public string Description
		{
			get { return description; }
			set { description = value; }
		}
		
		/// <summary>
		/// Gets the path to this current node.
		/// </summary>
		[Browsable(false)]
		public string Path
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				
				// Walks up through Parent, prepending titles. For example, category "News" holding
				// feed "Daily" gives "News/Daily".
				for( OPMLNode n = this; n != null; n = n.parent )
				{
					if( sb.Length > 0 )
						sb.Insert( 0, "/" );
					sb.Insert( 0, n.Title );
				}
				
				return sb.ToString();
			}
		}
		
		/// <summary>
		/// Gets or sets the parent node of this node object.
		/// </summary>
		internal OPMLNode Parent
		{
			get { return parent; }
			set { parent = value; }
		}

		/// <summary>
		/// Gets or sets the OPMLNodeCollection which holds this node instance.
		/// </summary>
		internal OPMLNodeCollection Collection
		{
			get { return collection; }
			set { collection = value; }
		}
		
		/// <summary>
		/// Deletes the current OPML node.
		/// </summary>
		public virtual void Delete()
		{
			// Keeps the cached subscription data.
			Delete( false );
		}
		
		/// <summary>
		/// Instructs the object to delete itself from its parent.
		/// </summary>
		/// <param name="DeleteCachedData">Whether or not to delete the subscription data from the cache.</param>
		public virtual void Delete( bool DeleteCachedData )
		{
			// A node that was never added has no collection and is left alone.
			if( collection != null )
				collection.Remove( this );
		}
		
		/// <summary>
		/// Instructs the object to write its contents as an OPML nodes to the current XML stream.
		/// </summary>
		/// <param name="writer">The writer object to which the data will be written.</param>
		public virtual void WriteToXml( XmlTextWriter writer )
		{
			// Subclasses must override this. FromXml only ever builds category or item nodes.
			throw new Exception( "Base virtual method called.  This method must be overridden in an inherited class." );
		}
		
		/// <summary>
		/// Creates an OPMLNode from an XML node.
		/// </summary>
		/// <param name="Element">OPML node</param>
		/// <returns>OPMLNode object representing the Element.</returns>
		public static OPMLNode FromXml( System.Xml.XmlNode Element )
		{
			// Category nodes don't have an xmlUrl
			if( Element.Attributes["xmlUrl"] == null )
				return new OPMLCategoryNode( Element );
			else
				return new OPMLItemNode( Element );
		}
		
		/// <summary>
		/// Creates a unique, sortable string for uniqeness checking and sorting.
		/// </summary>
		/// <returns>(1 or 2)(node name)</returns>
		internal string GetCompareString()
		{
			// The prefix "1" sorts categories ahead of items ("2"). For example, "1Tech" sorts
			// before "2Alpha".
			string s = "";
			if( this is OPMLCategoryNode )
				s = "1";
			else // OPMLItemNode
				s = "2";
			
			return s + title;
		}
		
		/// <summary>
		/// Compares one node with another to determine sort order.
		/// </summary>
		/// <param name="obj">Object to compare with.</param>
		/// <returns>-1, 0, or 1 indicating how this object sorts relative to the other.</returns>
		public int CompareTo(object obj)
		{
			// obj must be a non-null OPMLNode, otherwise the cast or the call throws.
			return GetCompareString().CompareTo( ((OPMLNode)obj).GetCompareString() );
		}
	}
}
