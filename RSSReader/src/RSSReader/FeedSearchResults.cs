/*
 * Holds the results of a keyword search, each pairing a match count with the object that matched.
 * Sort orders them by count, highest first.
 */
using System;
using System.Collections;

namespace RSSReader {
	internal class FeedSearchResult : IComparable {
		private int		matchCount;
		private object	result;

		public FeedSearchResult(int MatchCount, object SearchResult){
			matchCount  = MatchCount;
			result		= SearchResult;
		}

		public int MatchCount{
			get { 
				return matchCount; 
			}
		}

		/// <summary>
		/// could be a subscription or an rssItem
		/// </summary>
		public object SearchResult{
			get { 
				return result; 
			}
		}

		/// <summary>
		/// The -1 reverses ascending order: counts 5 and 2 give 1 * -1 = -1, so 5 sorts first.
		/// </summary>
		public int CompareTo(object obj){
			return this.matchCount.CompareTo(((FeedSearchResult)obj).matchCount) * -1;
		}
	}


	public class FeedSearchResults {
		private string	keywords;
		private ArrayList results;

		public FeedSearchResults(string Keywords, ArrayList Results){
			keywords = Keywords;
			results	 = Results;
		}

		public string Keywords {
			get {
				return keywords;
			}
		}

		public ICollection Results {
			get {
				return results; 
			}
		}

		/// <summary>
		/// ArrayList.Sort uses each element's CompareTo, so every element must be a
		/// FeedSearchResult.
		/// </summary>
		public void Sort(){
			results.Sort();
		}
	}
}
