using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Text;

namespace RSSReader{


	/// <summary>
	/// The SearchTerms class encapsulationlates the search terms parsed from
	/// a user search query.  It takes care of parsing a search query into
	/// separate terms and provides utility functions on the parsed terms
	/// such as ranking given a piece of data.
	/// </summary>
	public class SearchTerms{
		private ArrayList	searchTerms;
		private bool		isCaseSensitive;
		private bool		matchWholeWord;
		private string		keywords;

		/// <summary>
		/// Keywords must not be null, because the tokenizer trims it. Terms are parsed once here
		/// with these flags, so changing case or whole-word mode needs a new instance.
		/// </summary>
		public SearchTerms(string Keywords, bool CaseSensitive, bool MatchWholeWord){
			isCaseSensitive = CaseSensitive;
			matchWholeWord	= MatchWholeWord;
			keywords		= Keywords;

			ParseSearchTerms(Keywords);
		}

		/// <summary>
		/// The original search term the was entered.
		/// </summary>
		public string Keywords {
			get { return keywords; }
		}

		/// <summary>
		/// The set of individual search terms parsed from the full Keywords string.
		/// </summary>
		public ArrayList Terms {
			get {
				return searchTerms; 
			}
		}

		public bool IsCaseSensitive{
			get { 
				return isCaseSensitive; 
			}
		}

		public bool MatchWholeWord{
			get { 
				return matchWholeWord; 
			}
		}
		
		/// <summary>
		/// Terms with no hits are skipped instead of zeroing the product. So "stock market" against
		/// text with stock 3 times and no market ranks 3. Text matching no term ranks 0, and so
		/// does any text when there are no terms.
		/// </summary>
		public int GetRank(string Data){
			int totalHits = 0;

			// The number of hits is calculated by multiplying the number
			// of matches between each search term and the Data.
			// So, if the search term contains "Stock market" and Data contains
			// The word stock 3 times and market 4 times, the ranking
			// for Data would equal 12 (3 * 4).
			foreach(SearchTerm term in searchTerms){
				int hits = term.GetMatchCount(Data);

				if (hits != 0){
					if (totalHits == 0)
						totalHits = hits;
					else 
						totalHits = totalHits * hits;
				}
			}

			return totalHits;
		}

		private void ParseSearchTerms(string Keywords){
			Tokenizer tokenizer = new Tokenizer(Keywords);
			searchTerms = new ArrayList();

			while(!tokenizer.EOF){
				// An empty quoted term ("") would match everywhere, so it is not kept.
				string token = tokenizer.ReadNext();
				if (token != "")
					searchTerms.Add(new SearchTerm(token, IsCaseSensitive, matchWholeWord));
			}
		}
		
		/// <summary>
		/// The SearchTerm class is just a simple way to take care of some of the
		/// grungy details of case sensitivity, substring vs. whole word matching, etc...
		/// </summary>
		private class SearchTerm {
			private string  token;
			private bool	isCaseSensitive;
			private bool	matchWholeWord;
			private Regex	searchPattern;

			public SearchTerm(string Token, bool IsCaseSensitive, bool MatchWholeWord){
				token			= Token;
				isCaseSensitive = IsCaseSensitive;
				matchWholeWord  = MatchWholeWord;

				// Lower-casing happens before whole-word escaping, so the regex is built from the
				// lower-cased token.
				if (!isCaseSensitive)
					token = token.ToLower();

				if (matchWholeWord)
					token = FormatForWholeWordMatch(token);
			}

			/// <summary>
			/// The actual search string used while searching Data.
			/// </summary>
			public string Value {
				get {
					return token;
				}
			}

			public bool IsCaseSensitive {
				get {
					return isCaseSensitive;
				}
			}

			public int GetMatchCount(string Data){
				// Always strip any HTML from the given data.  If the HTML isn't
				// first stripped, it skews the results because for example, <b>Stock</b> market
				// counting both stock and market would count stock twice - once in
				// <b> and once in </b>.
				Data = StripHtml.Strip(Data);

				if (matchWholeWord)
					return GetMatchCountRegex(Data);
				else 
					return GetMatchCountSubstring(Data);
			}
			
			private int GetMatchCountRegex(string Data){
				// The regex is built on first use and reused for every later call on this term.
				if (searchPattern == null){
					// Set default regex options
					RegexOptions options = RegexOptions.Compiled | RegexOptions.Multiline;

					if (!isCaseSensitive)
						options = options | RegexOptions.IgnoreCase;

					// In whole-word mode the token is already escaped and wrapped in \b, so regex
					// characters in the keywords match literally.
					searchPattern = new Regex(token, options);
				}
				
				return searchPattern.Matches(Data).Count;
			}

			/// <summary>
			/// Counts non-overlapping matches, because the search resumes after each hit. For
			/// example, "aa" in "aaaa" counts 2.
			/// </summary>
			private int GetMatchCountSubstring(string Data){
				// Convert all non case-insensitive searches to lower case.
				if (!isCaseSensitive)
					Data = Data.ToLower();

				int matchCount = 0;
	
				int index = 0;
				int maxIndex = (Data.Length);

				while (index < maxIndex){
					int foundAt = Data.IndexOf(token, index);
					
					if (foundAt == -1)
						break;

					matchCount++;
					index = foundAt + token.Length;
				}

				return matchCount;
			}

			/// <summary>
			/// For example, "a.b" becomes \b(a\.b)\b.
			/// </summary>
			private string FormatForWholeWordMatch(string token){
            return @"\b(" + Regex.Escape(token) + @")\b";
			}
		}

		/// <summary>
		/// The Tokenizer class parses a search keyword string into
		/// separate keywords.  
		/// </summary>
		/// <example>
		/// Tokens can be  wrapped in quotes for exact searching.
		/// "stock market" 
		/// www.example.org
		/// result
		/// </example>
		private class Tokenizer {
			/// <summary>
			/// pos is the next unread character, and tokenStart is where the current token began.
			/// GetTokenValue moves tokenStart up to pos.
			/// </summary>
			private char[]	buffer;
			private int		pos;
			private int		tokenStart;

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="Data">the string to parse</param>
			public Tokenizer(string Data){
				tokenStart	= 0;
				pos			= 0;
				buffer		= Data.Trim().ToCharArray();
			}

			/// <summary>
			/// Indicates whether the end of the buffer has been reached.
			/// </summary>
			public bool EOF {
				get { 
					return (pos >= buffer.Length); 
				}
			}

			/// <summary>
			/// Returns the next token.
			/// </summary>
			public string ReadNext() {
				// Past the end, an empty string is returned. The input is trimmed, so this only
				// happens when the caller ignores EOF.
				if (EOF)
					return "";

				ConsumeWhitespace();

				char cur = Peek();

				if (cur == '\'' || cur == '"')
					return ReadQuotedString();
				else
					return ReadToken();
			}

			/// <summary>
			/// Reads the next non whitespace delimited token in the buffer.
			/// </summary>
			private string ReadToken() {
				while(!EOF && !Char.IsWhiteSpace(Peek()))
					Consume();

				return GetTokenValue();
			}
			
			/// <summary>
			/// Reads the next quoted (either single or double quotes)
			/// string in the buffer.
			/// </summary>
			private string ReadQuotedString() {
				// With no closing quote, the token runs to the end of the input. Inner whitespace
				// is kept, so "stock market" yields the single term stock market.
				char quote = Peek();

				Consume();

				while(!EOF && Peek() != quote)
					Consume();

				// Trim drops the opening quote, and also any matching quote characters at either
				// end of the token.
				string result = GetTokenValue().Trim(new char[] { quote });

				// Eat the closing quote
				if (!EOF && Peek() == quote)
					Consume();

				return result;
			}

			/// <summary>
			/// Reads the characters between the tokenStart and pos
			/// 'pointers' and returns the string value.
			/// </summary>
			private string GetTokenValue() {
				StringBuilder builder = new StringBuilder();

				while(tokenStart < pos)
					builder.Append(buffer[tokenStart++]);

				return builder.ToString();
			}

			/// <summary>
			/// Throws at the end of the buffer, so every loop checks EOF first.
			/// </summary>
			private char Peek() {
				if (EOF)
					throw new IndexOutOfRangeException();

				// Peek doesn't move the pos pointer.
				return buffer[pos];
			}

			/// <summary>
			/// Move the current position forward a single character in the buffer.
			/// </summary>
			private void Consume() {
				if (EOF)
					throw new IndexOutOfRangeException();

				pos++;
			}

			/// <summary>
			/// Consumes all characters until a non-whitespace character is found.
			/// </summary>
			private void ConsumeWhitespace(){
				while(!EOF && Char.IsWhiteSpace(Peek()))
					Consume();

				// Marks the token start after the whitespace, so tokens never begin with spaces.
				tokenStart = pos;
			}
		}
	}

}
