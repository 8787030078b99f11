using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;

namespace RSSReader.OPML
{
	/// <summary>
	/// OPMLFile is a representation of an OPML file from disk to memory.
	/// </summary>
	public class OPMLFile
	{
		/// <summary>
		/// Holds a list of all feed items and category items in thr root of the OPML File
		/// </summary>
		public OPMLNodeCollection nodes;
		
		/// <summary>
		/// Prevent creation of this object without specifying a filename.
		/// </summary>
		private OPMLFile()
		{
		}

		/// <summary>
		/// Creates an OPMLFile from the given file.
		/// </summary>
		/// <param name="Filename">File to load from.</param>
		public OPMLFile( string Filename )
		{
			ReadFromFile( Filename );
		}

		/// <summary>
		/// Provides access to the list of all nodes at the root of the OPML file.
		/// </summary>
		public OPMLNodeCollection Nodes
		{
			get { return nodes; }
		}
		
		/// <summary>
		/// Determines whether or not the specified path exists in the current OPML file hierarchy.
		/// </summary>
		/// <param name="Path">The path to check for existence.  "/" is the path separator.</param>
		/// <returns>True if the node exists.  False if it doesn't.</returns>
		public bool PathExists( string Path )
		{
			return PathExists( nodes, Path );
		}
		
		/// <summary>
		/// Determines whether the specified feed is in the OPML file.
		/// </summary>
		/// <param name="FeedUrl">The URL of the feed to check.</param>
		/// <returns>Whether or not the feed is already subscribed.</returns>
		public bool IsSubscribed( string FeedUrl )
		{
			return IsSubscribed( nodes, FeedUrl );
		}

		/// <summary>
		/// Loads OPML data from the given file.
		/// </summary>
		/// <param name="Filename">Filename to load from.</param>
		public void ReadFromFile( string Filename )
		{
			nodes = new OPMLNodeCollection();
			// Root-level nodes get a null Parent, so their Path starts at their own title.
			nodes.InsertComplete += new OPMLNodeCollection.OPMLNodeCollectionChangedEventHandler( nodes_InsertComplete );
			
			// A missing file leaves an empty, usable collection rather than throwing.
			if( File.Exists( Filename ) )
			{
				using( StreamReader sr = File.OpenText( Filename ) )
				{
					string data = sr.ReadToEnd();
					XmlDocument doc = new XmlDocument();
					// With no resolver, DTDs and external entities named in the file are not
					// fetched.
					doc.XmlResolver = null;
					doc.LoadXml( data );
			
					if( doc.DocumentElement.Name != "opml" )
						throw new Exception( "Invalid OPML file: Invalid root element <"+ doc.DocumentElement.Name +">" );
			
					// Get the OPML body
					System.Xml.XmlNode body = doc.SelectSingleNode( "//body" );
					if( body == null )
						throw new Exception( "Invalid OPML file: <body> element not found" );
			
					// Make a node for each child node						
					foreach( System.Xml.XmlNode child in body.ChildNodes )
						if( child.Name == "outline" )
							nodes.Add( OPMLNode.FromXml( child ) );
				}
				
				// Categories sort before feeds, and each group sorts by title (see
				// GetCompareString).
				nodes.Sort();
			}
		}
		
		/// <summary>
		/// Saves OPML data to the given file.
		/// </summary>
		/// <param name="Filename">Filename to save to.</param>
		public void SaveToFile( string Filename )
		{
			// Sorting before writing makes the saved order match the order a later load produces.
			nodes.Sort();
			StringBuilder sb = new StringBuilder();
			XmlTextWriter writer = XmlHelper.CreateXmlWriter( new StringWriter( sb ) );
			writer.WriteStartElement( "opml" );
			writer.WriteAttributeString( "xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema" );
			writer.WriteAttributeString( "xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance" );

			writer.WriteStartElement( "body" );
			foreach( OPMLNode node in nodes )
				node.WriteToXml( writer );
			writer.WriteEndElement();

			writer.WriteEndElement();
			
			// The whole document is built in memory first, so errors while generating XML happen
			// before the old file is deleted.
			if( File.Exists( Filename ) )
				File.Delete( Filename );
			
			using( StreamWriter sw = File.CreateText( Filename ) )
			{
				sw.WriteLine( sb.ToString() );
			}
		}
		/// <summary>
		/// Getss all OPMLNodeItems and returns them in an arraylist.
		/// </summary>
		/// <returns>ArrayList</returns>
		public ArrayList GetAllSubscriptions()
		{
			ArrayList results = new ArrayList();
			
			GetAllSubscriptions( results, Nodes );
			
			return results;
		}
		
		private void GetAllSubscriptions( ArrayList results, OPMLNodeCollection nodes )
		{
			foreach( OPMLNode node in nodes )
			{
				// Anything that is not an item is treated as a category. Results come out
				// depth-first in collection order.
				if( node is OPMLItemNode )
					results.Add( node );
				else
					GetAllSubscriptions( results, ((OPMLCategoryNode) node).Nodes );
			}
		}
		
		/// <summary>
		/// Paths are compared without regard to case: both sides are lowered before comparing.
		/// </summary>
		private bool PathExists( OPMLNodeCollection collection, string Path )
		{
			foreach( OPMLNode node in collection )
			{
				if( node.Path.ToLower() == Path.ToLower() )
					return true;
					
				if( node is OPMLCategoryNode )
					if( PathExists( ((OPMLCategoryNode) node).Nodes, Path ) )
						return true;
			}
			
			return false;
		}
		
		private bool IsSubscribed( OPMLNodeCollection collection, string feedUrl )
		{
			foreach( OPMLNode node in collection )
			{
				if( node is OPMLItemNode )
				{
					// Feed URLs are compared whole and case-insensitively.
					if( ((OPMLItemNode) node).XmlUrl.ToLower() == feedUrl.ToLower() )
						return true;
				}
				else
					if( IsSubscribed( ((OPMLCategoryNode) node).Nodes, feedUrl ) )
						return true;
			}
			
			return false;
		}

		private void nodes_InsertComplete(object sender, OPMLNode value)
		{
			value.Collection = nodes;
			value.Parent = null;
		}
	}
}
