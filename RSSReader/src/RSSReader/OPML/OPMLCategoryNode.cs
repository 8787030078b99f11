/*
 * Models an OPML outline that groups other outlines. Every insert into the child list fires
 * InsertComplete, whose handler points the child's Parent at this node and its Collection at the
 * list, which Path and Delete depend on. Children are built recursively through FromXml and
 * sorted, categories before items, each by title.
 */
using System;
using System.ComponentModel;
using System.Xml;

namespace RSSReader.OPML
{
	public class OPMLCategoryNode : OPMLNode
	{
		protected OPMLNodeCollection nodes;
		
		internal OPMLCategoryNode()
		{
			nodes = new OPMLNodeCollection();
			nodes.InsertComplete += new OPMLNodeCollection.OPMLNodeCollectionChangedEventHandler( nodes_InsertComplete );
		}
				
		internal OPMLCategoryNode( System.Xml.XmlNode Element )
			: base( Element )
		{
			nodes = new OPMLNodeCollection();
			nodes.InsertComplete += new OPMLNodeCollection.OPMLNodeCollectionChangedEventHandler( nodes_InsertComplete );
			
			foreach( XmlNode node in Element.ChildNodes )
				if( node.Name == "outline" )
					nodes.Add( FromXml( node ) );
					
			nodes.Sort();
		}
			
			
		[BrowsableAttribute(false)]
		public OPMLNodeCollection Nodes
		{
			get{ return nodes; }
		}
		
		public override void Delete(bool DeleteCachedData)
		{
			if( DeleteCachedData )
			{
				// Iterates a clone because each child's Delete removes it from nodes, and changing
				// the live list mid-enumeration would throw.
				foreach( OPMLNode node in nodes.Clone() )
					node.Delete( DeleteCachedData );
			}
			
			Collection.Remove( this );
		}
		
		public override void WriteToXml(XmlTextWriter writer)
		{
			nodes.Sort();

			writer.WriteStartElement( "outline" );
			writer.WriteAttributeString( "title", title );
			writer.WriteAttributeString( "description", description );
			
			foreach( OPMLNode node in nodes )
				node.WriteToXml( writer );
			
			writer.WriteEndElement();
		}

		private void nodes_InsertComplete(object sender, OPMLNode value)
		{
			value.Parent = this;
			value.Collection = nodes;
		}
	}
}
