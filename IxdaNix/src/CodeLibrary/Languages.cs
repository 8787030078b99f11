using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using SqlObjects;

namespace IxdaNix.CodeLibrary
{

/// <summary>
/// Represents a collection of language objects
/// </summary>
internal class Languages:System.Collections.ICollection,System.Collections.IEnumerable,IXmlPersistable
{
  /// <summary>
  /// Languages are unique by name; lookup by ID scans the whole list and returns the first match.
  /// </summary>
  private ArrayList items;
  private CodeLibrary codeLibrary;
  
  private Languages()
  {
  }
  
  internal Languages(CodeLibrary codeLibrary)
  {
    this.codeLibrary = codeLibrary;
    items = new ArrayList();
    // The full language list is loaded once at construction; later database changes are not seen
    // until it is reloaded.
    ReadFromDb();
  }

  internal Languages(CodeLibrary codeLibrary,XmlElement Element)
  {
    this.codeLibrary = codeLibrary;
    items = new ArrayList();
    // Loads without the duplicate-name check, and every child node must be an element or the cast
    // fails.
    foreach(XmlElement language in Element.ChildNodes)
      items.Add(new Language(this.codeLibrary,this,language));
  }

  public CodeLibrary CodeLibrary
  {
    get{return codeLibrary;}
  }
  
#region ICollection Members
///<summary>
/// returns an integer that represents the number of items in the buffer
/// </summary>
 public int Count
 {
  get{return items.Count;}
 }
  
 public bool IsSynchronized
 {
  get{return false;}
 }

 public object SyncRoot
 {
  get{return items.SyncRoot;}
 }

 public void CopyTo(Array array, int index)
 {
  items.CopyTo(array,index);
 }

#endregion

#region IEnumerable Members

 public IEnumerator GetEnumerator()
 {
  return items.GetEnumerator();
 }
#endregion


  #region IList Members
/// <summary>
///  Whether or not the list is read only
/// </summary>
 public bool IsReadOnly
 {
  get{ return items.IsReadOnly;}
 }

/// <summary>
/// gets the item at the specified index
/// </summary>
 public Language this[int index]
 {
  get{ return (Language)items[index];}
 }

/// <summary>
/// Locate an language based on a name.
/// </summary>
/// <param name="name">name of language</param>
/// <returns>record if found else null</returns>
 private Language FindItem(string name)
 {
  // Name matching is exact and case-sensitive.
  foreach(Language lang in items)
   if (lang.Name == name)
   {
    return lang;
   }
  
  return null;
 }
  
  /// <summary>
  /// Linear search, so each ItemCode.Language access costs time in proportion to the number of
  /// languages.
  /// </summary>
  private Language FindItem(Guid LanguageID)
  {
    foreach(Language lang in items)
    {
      if (lang.ID == LanguageID)
      {
        return lang;
      }
    }
    return null;
  }

/// <summary>
/// gets the object with the specified name
/// </summary>
 public Language this[string name]
 {
  get
  {
    Language item = FindItem(name);
    if(item == null)
      throw new IndexOutOfRangeException();
    return item;
  }
 }

/// <summary>
/// Throws instead of returning null, so callers that index by an unknown ID must catch or check
/// first.
/// </summary>
public Language this[Guid LanguageID]
{
  get
  {
    Language item = FindItem(LanguageID);
    if(item == null)
      throw new IndexOutOfRangeException();
    return item;
  }
}

 /// <summary>
 ///  Reset collection to original state
 /// </summary>
 internal void Clear()
 {
  if (items != null)
  {
   // A failed removal is swallowed, so the loop ends only once every removal succeeds.
   while (items.Count > 0)
    try
    {
     RemoveAt(0);
    }
    catch {}
  }
 }

/// <summary>
///  Add an language object to this collection
/// </summary>
/// <param name="item">language object to add to collection</param>
 internal void Add(Language item)
 {
  // Duplicates are detected by name, not by ID.
  if (Contains(item.Name))
   throw new System.ArgumentException("The list already contains an item with the name '"+
    item.Name+"'");

  items.Add(item);
 }

 
/// <summary>
///  Removes an language from the collection based on the id property
/// </summary>
/// <param name="LanguageID">the language's LanguageID</param>
 internal void Remove(Guid LanguageID)
 {
  // find location by scanning for the Guid
  for (int i = 0;i < items.Count;i++)
   if (this[i].ID == LanguageID)
   {
    RemoveAt(i);
    return;  // done, return out
   }
 }

/// <summary>
///  Removes a language from the collection
/// </summary>
/// <param name="item">the language object of what you want to delete</param>
 internal void Remove(Language item)
 {
  Remove(item.ID);
 }


/// <summary>
///  Remove the item at the index specified from the collection
/// </summary>
/// <param name="index">collection indexer</param>
 internal void RemoveAt(int index)
 {
  try
  {
    // Failures are published rather than thrown, so callers cannot tell whether the removal
    // happened.
    items.RemoveAt(index);
  }
  catch(Exception e)
  {
    Globals.PublishError(e);
  }
 }

/// <summary>
///  Determine if the collection contains this language object
/// </summary>
/// <param name="item">the language object</param>
/// <returns>true if so, else false</returns>
  public bool Contains(Language item)
 {
  return items.Contains(item);
 }

/// <summary>
///  Determine if the collection contains a member with this name
/// </summary>
/// <param name="name">the name</param>
/// <returns>true if so, else false</returns>
 public bool Contains(string name)
 {
  Language item = FindItem(name);
  return (item != null);
 }

 internal void CopyTo(Languages list)
 {
  foreach(Language i in items)
   list.Add(i);
 }
 #endregion

 /// <summary>
 ///  reads all languages from the database
 /// </summary>
 internal void ReadFromDb()
 {
  // Errors are published and swallowed, so a failed read leaves a partial or empty list and later
  // ID lookups throw.
  try
  {
   IDataReader reader = null;
   try
   {
    reader = SqlHelper.ExecuteReader(codeLibrary.ConnectionString,
     CommandType.StoredProcedure,
     "GetLanguages");

    while(reader.Read())
    {
     Guid  LanguageID 			= (Guid)reader["LanguageID"];
		 string	Name 			= (string)reader["Name"];
		 // A direct cast, so a NULL INIFile or Extension column throws and stops the load at that
		 // row.
		 string	INIFile 		= (string)reader["INIFile"];
		 string	Extension 		= (string)reader["Extension"];
    
     Language lang = new Language(this.CodeLibrary,this,LanguageID,Name,INIFile,Extension);
     // A repeated name in the result set throws here, which ends the load with the rows read so
     // far.
     Add(lang);
    }
   }
   finally
   {
    if (reader != null)
     reader.Close();
   }
  }
  catch(Exception e)
  {
   Globals.PublishError(e);
  }
 }  

#region IXmlPersistable Members

public IXmlPersistable CreateFromXml(XmlElement Element)
{
    return new Languages(codeLibrary,Element);
}

public XmlElement WriteToXml(XmlDocument Document)
{
        XmlElement xmlLanguages = Document.CreateElement("Languages");
  
        foreach(Language lang in items)
          xmlLanguages.AppendChild(lang.WriteToXml(Document));
                    
        return xmlLanguages;
}

#endregion
}

/// <summary>
/// Represents one language
/// </summary>
internal partial class Language:IXmlPersistable
{
        private Guid id;
        private string name;
        private string iniFile;
        private string extension;
        private CodeLibrary codeLibrary;
        private Languages collection;
       
        private Language(){}

        internal Language(CodeLibrary codeLibrary,Languages collection,Guid id,string name,
                                  string iniFile,string extension)
        {
          this.codeLibrary    = codeLibrary;
          this.collection     = collection;
        this.id				  = id;
          this.name			  = name;
          this.iniFile		  = iniFile;
          this.extension      = extension; 
        }


#region Properties
		public CodeLibrary CodeLibrary
		{
		  get{return codeLibrary;}
		}

		public Languages Collection
		{
		  get{return collection;}
		}

		public Guid ID
		{
		  get{return id;}
		}
        
		public string Name
		{
		  get{return name;}
		}

		public string INIFile
		{
		  get{return iniFile;}
		}

		public string Extension
		{
		  get{return extension;}
		}
    #endregion
#region IXmlPersistable Members

public IXmlPersistable CreateFromXml(XmlElement Element)
{
    return new Language(codeLibrary,collection,Element);
}

public XmlElement WriteToXml(XmlDocument Document)
{
  XmlElement xmlLanguage = Document.CreateElement("Language");
  
  XmlElement xmlID = Document.CreateElement("ID");
  xmlID.InnerText = id.ToString();
  xmlLanguage.AppendChild(xmlID);

  XmlElement xmlName = Document.CreateElement("Name");
  xmlName.InnerText = name;
  xmlLanguage.AppendChild(xmlName);

  XmlElement xmlINIFile = Document.CreateElement("INIFile");
  // A null INIFile or Extension would produce an empty element; the database load never yields
  // null, since it casts directly.
  xmlINIFile.InnerText = iniFile;
  xmlLanguage.AppendChild(xmlINIFile);

  XmlElement xmlExtension = Document.CreateElement("Extension");
  xmlExtension.InnerText = extension;
  xmlLanguage.AppendChild(xmlExtension);
      
  return xmlLanguage;

}

#endregion
}
}
