/*
 * A process-wide key/value store reached through the lazily created Members instance. Entries are
 * kept in a list in insertion order and found by a linear scan on exact key match. Add rejects a
 * key that already exists, while the indexer's setter adds a new key or overwrites an existing
 * one.
 */
using System;
using EnvDTE;
using Microsoft.Office.Core;

namespace IxdaNix
{

	public class Shared
	{
		#region member class
		private class Member
		{
			internal readonly string Key;
			internal object Value;

			internal Member(string key, object value)
			{
				Key = key;
				Value = value;
			}
		}
		#endregion

		private System.Collections.ArrayList members;
		private static Shared instance;

		private Shared()
		{
			this.members = new System.Collections.ArrayList();
		}

		public static Shared Members
		{
			get
			{
				if( instance == null ) instance = new Shared();
				return instance;
			}
		}

		private Member FindMember( string key )
		{
			Member member = null;

			foreach( Member m in members )
			{
				// Keys are unique because Add checks first, so the first match is the only one.
				if( m.Key == key ) { member = m; break; }
			}
			return member;
		}

		/// <remarks>If the specified key is not found, a get returns null and a set adds a new member.</remarks>
		public object this[string key]
		{
			get 
			{
				Member member = FindMember( key );
				if( member == null ) return null;
				return member.Value;
			} 
			set 
			{
				Member member = FindMember( key );
				if( member == null )
				{
					Add( key, value );
				}
				else
				{
					member.Value = value;
				}
			}
		}

		public void Add( string key, object value )
		{
			Member member = FindMember( key );
			if( member != null ) throw new ArgumentException( "Duplicate key in call to Add method.  Key='" + key + "'" );
			members.Add( new Member( key, value ) );
		}

		public bool Contains( string key )
		{
			return this.FindMember( key ) != null;
		}

	}
}
