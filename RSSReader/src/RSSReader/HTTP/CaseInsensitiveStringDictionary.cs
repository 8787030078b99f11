/*
 * Lowers the key given to Add, ContainsKey and the indexer, so "ETag" and "etag" reach the same
 * entry; a null key fails at ToLower.
 */
using System;
using System.Collections.Specialized;

namespace RSSReader.HTTP
{
	public class CaseInsensitiveStringDictionary : StringDictionary
	{
		public override void Add(String key, String value)
		{
			base.Add( key.ToLower(), value );
		}

		public override bool ContainsKey( String key )
		{
			return base.ContainsKey( key.ToLower() );
		}
	
		public override string this[String key]
		{
			get { return base[ key.ToLower() ]; }
			set { base[ key.ToLower() ] = value; }
		}
	}
}
