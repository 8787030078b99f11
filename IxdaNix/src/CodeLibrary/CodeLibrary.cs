/*
 * Acts as the root of the code library: it finds and keeps the database connection string, owns
 * the top-level Categories and Languages, which load on first use, and looks up code for a keyword
 * through a static cache before substituting date, time and user tags. InsertTemplate puts such
 * code into an editor selection and moves the caret to a {CURSOR} marker. WriteToXml exports
 * categories and languages, while Import writes an export back with direct SQL, languages first,
 * then categories level by level, then items and their code, inserting rows that are missing by
 * ID.
 */
namespace IxdaNix.CodeLibrary
{
	using System;
	using System.Windows.Forms;
	using System.Xml;
	using System.Collections;
	using System.Security.Principal;
	using System.Resources;
	using System.Data;
	using System.Data.SqlClient;

	using SqlObjects;

	public class CodeLibrary : IXmlPersistable
	{
		public CodeLibrary()
		{
			// An empty connection string means it is not resolved yet; the ConnectionString getter
			// resolves it on first use.
			connectionString = "";
		}

		internal CodeLibrary(XmlElement Element)
		{
			connectionString = "";

			// Only a Categories child is read; other children are ignored and the connection
			// string stays unresolved.
			foreach(XmlElement n in Element.ChildNodes)
			{
				if(n.Name == "Categories")
				{
					categories = new Categories(this, null, n);
				}
			}

		}

		internal const string CONNECTIONKEY = "CodeLibraryConnection";

		/// <summary>
		/// Returns true only when the database holds a stored procedure named GetItemCodeKeyword,
		/// used as the marker of a code library. An empty string returns false without a query;
		/// each failure, including a missing marker, ends in the catch and returns false, with a
		/// message box only when ShowErrors is true.
		/// </summary>
		static internal bool TestConnectionString(string connectionString, bool ShowErrors)
		{
			try
			{
				if(connectionString == "") 
				{
					return false;
				}

				IDataReader rdr = null;
				try 
				{
					rdr = SqlHelper.ExecuteReader(connectionString, CommandType.Text, "SELECT id FROM SysObjects WHERE name='GetItemCodeKeyword' AND type='P'");

					if(rdr.Read())
					{
						return true;
					}
					else
					{
						throw new Exception("The indicated database does not appear to contain the CodeLibrary data.");
					}
				}
				finally
				{
					if(rdr != null) 
					{
						rdr.Close();
					}
				}
			}
			catch(Exception err)
			{
				if(ShowErrors)
				{
					MessageBox.Show(err.Message, "Error connecting to Code Library Database");
				}
			}
			return false;
		}
		
		static internal string GetConnectionString()
		{
			string retVal = "";

			// The saved setting is tried first and returned if it passes the test, with errors
			// shown.
			if(Globals.Properties.GetProperty(CONNECTIONKEY, "") != "")
			{
				retVal = Globals.Properties.GetProperty(CONNECTIONKEY, "");
				if(TestConnectionString(retVal, true))
				{
					return retVal;
				} 
			}

			//Default to telling them to set it up...
			string dbErrMsg = "The database connection for the Code Library has not been set or is no longer valid.\r\nPlease go to the IxdaNix Preferences and set the CodeLibarary Database options.";
			// This message has only an OK button; when Show returns OK, an empty string is
			// returned.
			if(MessageBox.Show(dbErrMsg, "Code Library Database not defined", MessageBoxButtons.OK) == DialogResult.OK)
			{
				return "";
			}

			// Otherwise the user picks profiles until one passes the test, which is then saved and
			// written to the settings, or until a null or empty profile comes back, leaving an
			// empty result.
			while(true)
			{
				ConnectionProfile prof = ConnectionManager.SelectConnection();
				if(prof == null)
				{
					break;
				}
				string cs = prof.ToString();
				if(cs == "")
				{
					break;
				}
				retVal = cs;
				if(TestConnectionString(retVal, true))
				{
					Globals.Properties.SetProperty(CONNECTIONKEY, retVal);
					Globals.WriteApplicationSettings();
					break;
				}
				retVal = "";
			}

			return retVal;
		}
		
		private string connectionString;
		internal string ConnectionString
		{
			get
			{
				// A non-empty value is reused; an empty result from GetConnectionString is not
				// kept, so the next access asks again.
				if(connectionString != "") { return connectionString; }
				connectionString = GetConnectionString();
				return connectionString;
			}
			set
			{
				connectionString = value;
				// The value is kept even when the test fails, but saved to the settings only when
				// it passes; this test shows no errors.
				if(TestConnectionString(connectionString, false))
				{
					Globals.Properties.SetProperty(CONNECTIONKEY, connectionString);
				}
			}
		}

		internal bool CategoryExists(Guid categoryID)
		{
			int count = (int)SqlHelper.ExecuteScalar(ConnectionString, 
				CommandType.Text, 
				@"SELECT COUNT(*) FROM Category WHERE CONVERT(varchar(40),CategoryID) = @CategoryID", 
				new SqlParameter("@CategoryID", categoryID));
			// Any count above zero means the row exists.
			return (count == 0) ? false : true;
		}

		internal bool ItemExists(Guid itemID)
		{
			int count = (int)SqlHelper.ExecuteScalar(ConnectionString, 
				CommandType.Text, 
				@"SELECT COUNT(*) FROM Item WHERE CONVERT(varchar(40),ItemID) = @ItemID",
				new SqlParameter("@ItemID", itemID));
			return (count == 0) ? false : true;
		}

		private Languages languages;
		internal Languages Languages
		{
			get
			{
				if(languages == null)
				{
					languages = new Languages(this);
				}
				return languages;
			}
		}

		private Categories categories;
		internal Categories Categories
		{
			get
			{	
				if(categories == null)
				{
					categories = new Categories(this, null);
				}
				return categories;
			}
		}

		static private string CurrentUser()
		{
			string user = WindowsIdentity.GetCurrent().Name;

			int iUserName = user.LastIndexOf(@"\");

			if (iUserName != -1)
				user = user.Substring(iUserName+1);

			return user;
		}
		static public string SubstituteTags(string code)
		{

			// No tag is contained in another, so the order of replacements does not matter:
			// "{DATETIME}" contains neither "{DATE}" nor "{TIME}". {DATETIME} receives the long
			// time string only.
			code = code.Replace("{TIME}", DateTime.Now.ToShortTimeString());
			code = code.Replace("{DATE}", DateTime.Today.ToShortDateString());
			code = code.Replace("{LONGDATE}", DateTime.Today.ToLongDateString());
			code = code.Replace("{DATETIME}", DateTime.Now.ToLongTimeString());
			code = code.Replace("{USERNAME}", CurrentUser());

			return code;
		}

		/// <summary>
		/// Static and shared by all instances, keyed by keyword; it holds code before tag
		/// substitution, so dates and times are fresh on each call. Entries are never removed.
		/// </summary>
		static Hashtable cache = new Hashtable();

		static public string GetKeywordCode(string keyword)
		{

			if(cache.Contains(keyword))
			{
				return SubstituteTags((string)cache[keyword]);
			}

			//Get it from Database...

			string retVal = "";

			// This static method reads the saved setting directly rather than ConnectionString,
			// and throws when none is saved.
			if(Globals.Properties.GetProperty(CONNECTIONKEY, "") == "")
			{
				throw new Exception("The database connection for the Code Library has not been set up by the user.");
			}

			string connectionString = Globals.Properties.GetProperty(CONNECTIONKEY, "");

			string resultString = "";

			IDataReader rdr = null;

			try 
			{
				rdr = SqlHelper.ExecuteReader(connectionString, CommandType.StoredProcedure, "GetItemCodeKeyword", new SqlParameter("@Keyword", keyword));

				if(rdr.Read())
				{
					byte[] compressedRslt = null;
					if(!rdr.IsDBNull(rdr.GetOrdinal("Code")))
					{
						compressedRslt = (byte[])rdr["Code"];
					}
					// A null Code column returns null without caching; with no row at all,
					// resultString stays empty.
					if(compressedRslt != null) 
						resultString = Compression.DecompressString(compressedRslt);
					else return null;
				}
			}
			catch(Exception error)
			{
				Globals.PublishError(error);
				// Errors are published and then passed on to the caller.
				throw error;
			}
			finally
			{
				if(rdr != null) 
				{
					rdr.Close();
				}
			}

			// Empty results are not cached, so the next call for that keyword queries again.
			if(resultString != "")
			{
				cache.Add(keyword, resultString);
			}

			return SubstituteTags(resultString);
		}
		/// <summary>
		/// Replaces the selection with the template, lets pending window messages run, then looks
		/// for the first whole-word {CURSOR} from the template's top and deletes it. After
		/// SmartFormat the caret moves to where the marker was, or the selection collapses when
		/// there was none.
		/// </summary>
		static internal void InsertTemplate(IxdaNix.DOM.TextSelection selection, string template) 
		{		
			selection.Text = "";
			selection.Insert(template);

			System.Windows.Forms.Application.DoEvents();

			IxdaNix.DOM.EditPoint templatePoint = selection.AnchorPoint.CreateEditPoint();
			// The search starts at the top of the inserted template, so a {CURSOR} text earlier in
			// the file is left alone.
			templatePoint.MoveToPoint(selection.TopPoint);
			string pattern = "{CURSOR}";
			if(templatePoint.FindPattern(pattern, IxdaNix.DOM.FindOptions.MatchWholeWord))
			{
				templatePoint.Delete(pattern.Length);
			} 
			else
			{
				templatePoint = null;
			}
			selection.SmartFormat();
			if(templatePoint != null)
			{
				selection.MoveTo(false, templatePoint);
			} 
			else 
			{
				selection.Collapse();//End Of Selection...
			}
		}

		#region IXmlPersistable implementation


		public IXmlPersistable CreateFromXml(XmlElement Element)
		{
			return new CodeLibrary(Element);
		}

		public XmlElement WriteToXml(XmlDocument Document)
		{
			// create the root element
			XmlElement Element = Document.CreateElement("CodeLibrary");

			// Reading Categories and Languages here loads them from the database if they are not
			// loaded yet.
			Element.AppendChild(Categories.WriteToXml(Document));
			Element.AppendChild(Languages.WriteToXml(Document));

			return Element;
		}


		internal bool Import(XmlDocument importData)
		{
			//Get the categories from the XML document.
			//Write them to the current database...

			try
			{
				// The connection string is resolved first; an empty result ends the import with
				// false.
				if(connectionString == "")
				{
					connectionString = ConnectionString;
					
					if(connectionString == "")
					{
						return false;
					}
				}

				if(!CodeLibraryPlugin.CheckLibraryVersion())
				{
					return false;
				}

				// Languages go first so the item code imported later can refer to them by
				// LanguageID.
				ImportLanguages(importData);
				// A whole library's export, or one folder's (whose root element is the Category).
				XmlNodeList categoryNodes = importData.SelectNodes("//CodeLibrary/Categories/Category | /Category");

				this.ImportCategories(categoryNodes, null);
				// The top level is read again on its next use, so it shows what was imported.
				categories = null;

				return true;
			}
			catch(Exception err)
			{
				Globals.PublishError(err);
				return false;
			}
		}

		/// <summary>
		/// Two passes over one level: the first inserts each category missing by ID under the given
		/// parent (null for the top level), the second recurses into child categories and items, so
		/// a parent's row exists before its children are written. Categories already present keep
		/// their stored name and notes.
		/// </summary>
		private void ImportCategories(XmlNodeList categories, object parent)
		{
			foreach(XmlNode node in categories)
			{
				XmlNode id = node.SelectSingleNode("ID");
				XmlNode name = node.SelectSingleNode("Name");
				XmlNode notes = node.SelectSingleNode("Notes");

				Guid idGuid = new Guid(id.InnerText);

				string sql = "SELECT CategoryID FROM Category WHERE CategoryID = @CategoryID";

				object exists = SqlHelper.ExecuteScalar(connectionString, CommandType.Text, sql, 
														new SqlParameter("@CategoryID", idGuid));

				// ExecuteScalar yields null when the query finds no row.
				if(exists == null)
				{
					// An empty Notes element becomes a null parameter; otherwise the Base64 text
					// is decoded back into the compressed bytes.
					SqlHelper.ExecuteNonQuery(connectionString, CommandType.StoredProcedure, "AddCategory",
						new SqlParameter("@CategoryID", idGuid),
						new SqlParameter("@Parent", parent),
						new SqlParameter("@Name", name.InnerText),
						new SqlParameter("@Notes", (notes.InnerText == "") ? null : Convert.FromBase64String(notes.InnerText)));
				}

			}
			foreach(XmlNode node in categories) 
			{
				XmlNode id = node.SelectSingleNode("ID");

				Guid idGuid = new Guid(id.InnerText);

				XmlNodeList childNodes = node.SelectNodes("./Categories/Category");

				if(childNodes != null && childNodes.Count > 0) 
				{
					ImportCategories(childNodes, idGuid);
				}
				XmlNodeList itemNodes = node.SelectNodes("Items/Item");

				if(itemNodes != null && itemNodes.Count > 0) 
				{
					this.ImportItems(itemNodes, idGuid);
				}
			}
		}

		/// <summary>
		/// Inserts each item missing by ID under parentID; an item's code is imported whether or
		/// not its row was new.
		/// </summary>
		private void ImportItems(XmlNodeList items, Guid parentID)
		{
			foreach(XmlNode node in items)
			{
				XmlNode id = node.SelectSingleNode("ID");
				XmlNode name = node.SelectSingleNode("Name");
				XmlNode notes = node.SelectSingleNode("Notes");

				Guid idGuid = new Guid(id.InnerText);

				string sql = "SELECT ItemID FROM Item WHERE ItemID = @ItemID";

				object exists = SqlHelper.ExecuteScalar(connectionString, CommandType.Text, sql, 
														new SqlParameter("@ItemID", idGuid));

				if(exists == null)
				{
					SqlHelper.ExecuteNonQuery(connectionString, CommandType.StoredProcedure, "AddItem",
						new SqlParameter("@ItemID", idGuid),
						new SqlParameter("@Parent", parentID),
						new SqlParameter("@Name", name.InnerText),
						new SqlParameter("@Notes", (notes.InnerText == "") ? null : Convert.FromBase64String(notes.InnerText)));
				}

				XmlNodeList codeNodes = node.SelectNodes("CodeItems/ItemCode");

				if(codeNodes != null && codeNodes.Count > 0) 
				{
					ImportItemCode(codeNodes, idGuid);
				}
			}
		}

		/// <summary>
		/// Acts as an upsert per item and language: UpdateItemCode when a row for the pair exists,
		/// AddItemCode otherwise, so imported code replaces the stored code for that language.
		/// </summary>
		private void ImportItemCode(XmlNodeList items, Guid parentID)
		{
			foreach(XmlNode node in items)
			{
				XmlNode language = node.SelectSingleNode("Language");
				XmlNode keyword = node.SelectSingleNode("Keyword");
				XmlNode code = node.SelectSingleNode("Code");

				Guid languageGuid = new Guid(language.InnerText);

				string commandText = "UpdateItemCode";

				string sql = "SELECT ItemID FROM ItemCode WHERE ItemID = @ItemID AND LanguageID = @LanguageID";

				object exists = SqlHelper.ExecuteScalar(connectionString, CommandType.Text, sql, 
					new SqlParameter("@ItemID", parentID),
					new SqlParameter("@LanguageID", languageGuid));

				if(exists == null)
				{
					commandText = "AddItemCode";
				}
				SqlHelper.ExecuteNonQuery(connectionString, CommandType.StoredProcedure, commandText,
					new SqlParameter("@ItemID", parentID),
					new SqlParameter("@LanguageID", languageGuid),
					new SqlParameter("@Keyword", keyword.InnerText),
					new SqlParameter("@Code", (code.InnerText == "") ? null : Convert.FromBase64String(code.InnerText)));
			}
		}

		private void ImportLanguages(XmlDocument importData)
		{
			// The // path collects Language elements under any Languages element in the document.
			XmlNodeList items = importData.SelectNodes("//Languages/Language");

			foreach(XmlNode node in items)
			{
				XmlNode name = node.SelectSingleNode("Name");
				XmlNode id = node.SelectSingleNode("ID");
				XmlNode iniFile = node.SelectSingleNode("INIFile");
				XmlNode extension = node.SelectSingleNode("Extension");

				string sql = "SELECT LanguageID FROM Language WHERE LanguageID = @LanguageID";

				// The existence check sends the ID as text, while the insert below sends it as a
				// Guid.
				object exists = SqlHelper.ExecuteScalar(connectionString, CommandType.Text, sql, 
					new SqlParameter("@LanguageID", id.InnerText));

				if(exists == null)
				{
					SqlHelper.ExecuteNonQuery(connectionString, CommandType.StoredProcedure, "InsertLanguage",
						new SqlParameter("@LanguageID", new Guid(id.InnerText)),
						new SqlParameter("@Name", name.InnerText),
						new SqlParameter("@INIFile", iniFile.InnerText),
						new SqlParameter("@Extension", extension.InnerText));
				}
			}
		}
		#endregion

	}
}
