using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using SqlObjects;

namespace IxdaNix.CodeLibrary
{
/// <summary>
///  Represents a collection of items
/// </summary>
internal class Items:System.Collections.ICollection,System.Collections.IEnumerable,IXmlPersistable
{
  /// <summary>
  /// Holds Item objects in load or insertion order; names stay unique because Add rejects a name
  /// already present.
  /// </summary>
  private ArrayList items;
  private Category parent;
  private CodeLibrary codeLibrary;
  
  private Items()
  {
  }
  
  internal Items(CodeLibrary codeLibrary,Category category)
  {
    this.codeLibrary = codeLibrary;
    parent = category;
    items = new ArrayList();
    // Loads the category's items at construction, so building the collection always costs a
    // database round trip.
    ReadFromDb();
  }

  internal Items(CodeLibrary codeLibrary,Category category,XmlElement Element)
  {
    this.codeLibrary = codeLibrary;
    parent = category;
    items = new ArrayList();
    // Loads straight into the list without Add, so duplicate names in the XML are kept rather than
    // rejected, and every child node must be an element or the cast fails.
    foreach(XmlElement e in Element.ChildNodes)
      items.Add(new Item(codeLibrary,this,category,e));
  }
  public Category Parent
  {
    get{return parent;}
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
 public Item this[int index]
 {
  get{ return (Item)items[index];}
 }

/// <summary>
/// Locate an element based on a name.
/// </summary>
/// <param name="name">name of item</param>
/// <returns>record if found else null</returns>
 private Item FindItem(string name)
 {
  // Comparison is exact and case-sensitive; names differing only in case count as different items.
  foreach(Item citem in items)
   if (citem.Name == name)
   {
    return citem;
   }
  
  return null;
 }

/// <summary>
/// gets the object with the specified name
/// </summary>
 public Item this[string name]
 {
  get
  {
    Item item = FindItem(name);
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
   // A failure inside RemoveAt is reported and swallowed, so the count would not shrink; the loop
   // only ends if every removal succeeds.
   while (items.Count > 0)
    try
    {
     RemoveAt(0);
    }
    catch {}
  }
 }

/// <summary>
///  Add an Item object to this collection
/// </summary>
/// <param name="item">Item object to add to collection</param>
 internal void Add(Item item)
 {
  // Uniqueness is by name only, so two items with the same ID but different names would both be
  // accepted.
  if (Contains(item.Name))
   throw new System.ArgumentException("The list already contains an item with the name '"+
    item.Name+"'");

  items.Add(item);
 }

 
/// <summary>
///  Removes an Item from the collection based on the id property
/// </summary>
/// <param name="ItemID">the Item's ItemID</param>
 internal void Remove(Guid ItemID)
 {
  // find location by scanning for the Guid
  for (int i = 0;i < items.Count;i++)
   if (this[i].ID == ItemID)
   {
    // Removes the first match only, so if an ID somehow occurs twice the later copy stays.
    RemoveAt(i);
    return;  // done, return out
   }
 }

/// <summary>
///  Removes a Item from the collection
/// </summary>
 /// <param name="item">the Item object of what you want to delete</param>
 internal void Remove(Item item)
 {
  Remove(item.ID);
 }


/// <summary>
///  Remove the item at the index specified from the collection
/// </summary>
/// <param name="index">collection indexer</param>
 internal void RemoveAt(int index)
 {
  // Errors such as an index out of range are published rather than thrown, so callers never see a
  // failed removal.
  try
  {
   items.RemoveAt(index);
  }
  catch(Exception e)
  {
   Globals.PublishError(e);
  }
 }

/// <summary>
///  Determine if the collection contains this Item object
/// </summary>
/// <param name="item">the Item object</param>
/// <returns>true if so, else false</returns>
  public bool Contains(Item item)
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
  Item item = FindItem(name);
  return (item != null);
 }

 internal void CopyTo(Items list)
 {
  foreach(Item i in items)
   list.Add(i);
 }
 #endregion

 public Item AddNew(string name)
 {
  if (Contains(name))
   throw new System.ArgumentException("The list already contains an item with the name '"+
    name+"'");
  Guid ItemID = Guid.NewGuid();
        
  // A duplicate name has thrown above, before the row is written and the item added in memory.
  SqlHelper.ExecuteNonQuery(codeLibrary.ConnectionString,
      CommandType.StoredProcedure,
      "AddItem",
      new SqlParameter("@ItemID", ItemID),
      new SqlParameter("@Parent",parent.ID),
      new SqlParameter("@Name",name),
      new SqlParameter("@Notes",null));

		Item item = new Item(codeLibrary,this,parent,ItemID,name,null);
		Add(item);
		return item;
 }

/// <summary>
///  reads all items of the category from the database
/// </summary>
 internal void ReadFromDb()
 {
  // Any database or cast failure is published and swallowed, leaving the collection with whatever
  // rows were read before the error.
  try
  {
   IDataReader reader = null;
   try
   {
    reader = SqlHelper.ExecuteReader(codeLibrary.ConnectionString,
     CommandType.StoredProcedure,
     "GetItems",
     new SqlParameter("@Category", parent.ID));

    while(reader.Read())
    {
     Guid  ItemID 			= (Guid)reader["ItemID"];
		 string	Name 			= (string)reader["Name"];
     byte[]  Notes       = null;
     // A NULL Notes column becomes a null array, which the Notes property turns into an empty
     // string.
     if (!reader.IsDBNull(reader.GetOrdinal("Notes")))
       Notes = (byte[])reader["Notes"];

     Item item = new Item(codeLibrary,this,parent,ItemID,Name,Notes);
    
     // A duplicate name in the result set throws here, which the outer catch turns into a partial
     // load.
     Add(item);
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
            return new Items(codeLibrary,parent,Element);
        }

        public XmlElement WriteToXml(XmlDocument Document)
        {
            XmlElement xmlItems = Document.CreateElement("Items");
  
            foreach(Item item in items)
                  xmlItems.AppendChild(item.WriteToXml(Document));
                    
            return xmlItems;
        }

#endregion
}

/// <summary>
/// Represents one item from CodeLibrary.Item
/// </summary>
internal partial class Item:IXmlPersistable
{
        private Guid id;
        private byte[] notes;
        private string name;
        private CodeLibrary codeLibrary;
        private Items collection;
        private CodeItems items;
        private Category parent;

        private Item(){}

        internal Item(CodeLibrary codeLibrary,Items collection,Category parent,
            Guid id,string name,byte[] notes)
        {
          this.codeLibrary    = codeLibrary;
          this.collection     = collection;
          this.parent        = parent;
          this.id				= id;
          // Goes through the Name property setter, which currently just stores the value.
          Name					= name;
          this.notes			= notes;

        }

#region Properties
        public Guid ID
        {
          get{return id;}
        }

        public Items Collection
        {
          get{return collection;}
        }

        public CodeLibrary CodeLibrary
        {
          get{return codeLibrary;}
        }

        public Category Parent
        {
          get{return parent;}
        }

        public string Name
        {
          get{return name;}
          set{name=value;}
        }

        public string Notes
        {
          get
          {
            // Notes is kept compressed; it is decompressed on every read and compressed on every
            // write.
            if (notes == null)
              return "";
            else
              return Compression.DecompressString(notes);
          }
          set
          {
              notes=Compression.Compress(value);
          }
        }

        public CodeItems CodeItems
        {
          get
          {
            // Code bodies are loaded lazily, on first access, so an item that is never opened
            // never queries its code.
            if (items == null)
              items = new CodeItems(codeLibrary,this);
            return items;
          }
        }
        #endregion


//saves to database
public void Save(bool SaveDependants)
{
  SqlParameter nParam = new SqlParameter("@Notes",notes);

	// Chooses between insert and update by asking the library whether the ID already exists, which
	// costs an extra round trip per save.
	if (!codeLibrary.ItemExists(id))
	{
    SqlHelper.ExecuteNonQuery(codeLibrary.ConnectionString,
      CommandType.StoredProcedure,
      "AddItem",
      new SqlParameter("@ItemID", id),
      new SqlParameter("@Parent",parent.ID),
      new SqlParameter("@Name",name),
      nParam);
	}
	else
	{
    SqlHelper.ExecuteNonQuery(codeLibrary.ConnectionString,
      CommandType.StoredProcedure,
      "UpdateItem",
      new SqlParameter("@ItemID",id),
      new SqlParameter("@Name",Name),
      nParam);
	}

	// Code bodies are saved only if they were ever loaded, because an unloaded collection has
	// nothing changed to write.
	if (SaveDependants && items != null)
	{
    foreach(ItemCode itemcode in items)
			itemcode.Save();
	}
}  

public void Delete() 
{
  //delete it from its collection
  collection.Remove(this);

  SqlHelper.ExecuteNonQuery(codeLibrary.ConnectionString,
    CommandType.StoredProcedure,
    "DeleteItem",
    new SqlParameter("@ItemID",id));
}

/// <summary>
/// sets the parent of this item
/// </summary>
internal void SetParent(Category parent)
{
  // Detaches from the old collection first so the item is never listed under two categories.
  if (collection != null)
    collection.Remove(id);

  this.parent = parent;
  collection = parent.Items;
  // Add throws if the target category already has an item with this name, after the item has
  // already left its old collection and the parent has changed.
  parent.Items.Add(this);

  const string sql = "UPDATE Item SET CategoryID = @CategoryID WHERE ItemID = @ItemID";

  SqlHelper.ExecuteNonQuery(codeLibrary.ConnectionString, 
                            CommandType.Text, 
                            sql, 
                            new SqlParameter("@ItemID", ID),
                            new SqlParameter("@CategoryID", parent.ID));

}
#region IXmlPersistable Members

public XmlElement WriteToXml(XmlDocument Document)
{
	XmlElement xmlItem = Document.CreateElement("Item");
  
  XmlElement xmlID = Document.CreateElement("ID");
  xmlID.InnerText = id.ToString();
  xmlItem.AppendChild(xmlID);

  XmlElement xmlName = Document.CreateElement("Name");
  xmlName.InnerText = name;
  xmlItem.AppendChild(xmlName);

  XmlElement xmlNotes = Document.CreateElement("Notes");
  // A null body is written as an empty element, so empty and missing notes look the same in the
  // export.
  if (notes != null)
    xmlNotes.InnerText = Convert.ToBase64String(notes);
  xmlItem.AppendChild(xmlNotes);
  
  // Reading CodeItems here forces the lazy load, so exporting an item always queries its code
  // bodies.
  xmlItem.AppendChild(this.CodeItems.WriteToXml(Document));
      
  return xmlItem;
}

public IXmlPersistable CreateFromXml(XmlElement Element)
{
            return new Item(codeLibrary,collection,parent,Element);
}

#endregion
}

/// <summary>
///  Collection of ItemCode objects
/// </summary>
internal class CodeItems:System.Collections.ICollection,System.Collections.IEnumerable,IXmlPersistable
{
 /// <summary>
 /// Entries are unique per pair of item ID and language ID, so one item holds at most one body per
 /// language.
 /// </summary>
 private ArrayList items;
 private CodeLibrary codeLibrary;
 private Item parent;

 private CodeItems()
 {
 }

 internal CodeItems(CodeLibrary codeLibrary,Item parent)
 {
  this.codeLibrary = codeLibrary;
  this.parent = parent;
  items = new ArrayList();

  ReadFromDb();
 }

 internal CodeItems(CodeLibrary codeLibrary,Item parent,XmlElement Element)
 {
  this.codeLibrary = codeLibrary;
  this.parent = parent;
  items = new ArrayList();
  
  // Entries are added without the duplicate check, so the XML may hold two bodies for the same
  // language.
  foreach(XmlElement e in Element.ChildNodes)
   items.Add(new ItemCode(codeLibrary,this,parent,e));
 }
  
 /// <summary>
 /// gets the CodeLibrary object
 /// </summary>
 public CodeLibrary CodeLibrary
 {
  get{return codeLibrary;}
 }

 /// <summary>
 /// gets the item object that contains this collection
 /// </summary>
 public Item Parent
 {
  get{return parent;}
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

  #region collection members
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
 public ItemCode this[int index]
 {
  get{ return (ItemCode)items[index];}
 }

/// <summary>
/// Locate an element based on a ItemID and a LanguageID.
/// </summary>
/// <param name="ItemID">ItemID of item</param>
/// <param name="LanguageID">LanguageID of item</param>
/// <returns>record if found else null</returns>
 private ItemCode FindItem(Guid ItemID,Guid LanguageID)
 {
	foreach(ItemCode item in items)
	{
	  if (item.Parent.ID == ItemID && item.Language.ID == LanguageID)
	  {
		return item;
	  }
	}
	return null;
 }

 
/// <summary>
///  Reset collection to original state
/// </summary>
 internal void Clear()
 {
  if (items != null)
  {
   while (items.Count > 0)
    try
    {
     RemoveAt(0);
    }
    catch {}
  }
 }

/// <summary>
///  Add an ItemCode object to this collection
/// </summary>
/// <param name="item">ItemCode object to add to collection</param>
 internal void Add(ItemCode item)
 {
  // Reading Language looks the ID up in the library's languages and throws
  // IndexOutOfRangeException for an unknown language.
  if ( Contains(item.Parent.ID ,item.Language.ID) )
   throw new System.ArgumentException("The list already contains this item.");
	
	items.Add(item);
 }

 
/// <summary>
///  Removes an ItemCode from the collection based on the ItemID and the LanguageID
/// </summary>
/// <param name="ItemID">the ItemCode's ItemID</param>
/// <param name="LanguageID">the ItemCode's LanguageID</param>
 internal void Remove(Guid ItemID,Guid LanguageID)
 {
  // find location by scanning for the Guid
  for (int i = 0;i < items.Count;i++)
  {
   ItemCode item = this[i];
   if (item.Parent.ID == ItemID && item.Language.ID == LanguageID)
   {
    RemoveAt(i);
    return;  // done, return out
   }
  }
 }

/// <summary>
///  Removes an ItemCode from the collection
/// </summary>
 /// <param name="item">the ItemCode object of what you want to delete</param>
 internal void Remove(ItemCode item)
 {
  Remove(item.Parent.ID,item.Language.ID);
 }


/// <summary>
///  Remove the ItemCode at the index specified from the collection
/// </summary>
/// <param name="index">collection indexer</param>
 internal void RemoveAt(int index)
 {
	try
	{
	 items.RemoveAt(index);
	}
	catch(Exception e)
	{
	 Globals.PublishError(e);
	}
 }

/// <summary>
///  Determine if the collection contains this ItemCode object
/// </summary>
/// <param name="item">the ItemCode object</param>
/// <returns>true if so, else false</returns>
  public bool Contains(ItemCode item)
 {
  return items.Contains(item);
 }

/// <summary>
///  Determine if the collection contains the ItemCode represented by the ItemID and LanguageID
/// </summary>
/// <param name="ItemID">the ItemCode ItemID</param>
/// <param name="LanguageID">the ItemCode LanguageID</param>
/// <returns>true if so, else false</returns>
 public bool Contains(Guid ItemID,Guid LanguageID)
 {
	ItemCode item = FindItem(ItemID,LanguageID);
	return (item != null);
 }
#endregion

#region copyto
 //copies the current collection's items to a another collection
 internal void CopyTo(CodeItems list)
 {
  foreach(ItemCode i in items)
   list.Add(i);
 }
#endregion

 /// <summary>
 ///  reads all ItemCode from the database
 /// </summary>
 internal void ReadFromDb()
 {
  try
  {
   IDataReader reader = null;
   try
   {
    reader = SqlHelper.ExecuteReader(codeLibrary.ConnectionString,
     CommandType.StoredProcedure,
     "GetItemCode",
     new SqlParameter("@Item",parent.ID));
	
    while(reader.Read())
    {
     Guid  ItemID = (Guid)reader["ItemID"];
     Guid  LanguageID = (Guid)reader["LanguageID"];
     string Keyword = (string)reader["Keyword"];
     byte[]  code = null;
     if (!reader.IsDBNull(reader.GetOrdinal("Code")))
      code = (byte[])reader["Code"];
	
     // The ItemID column is read but the entry is bound to this collection's parent, so rows are
     // assumed to belong to that item.
     ItemCode item = new ItemCode(codeLibrary,this,parent,LanguageID,Keyword,code);
    
     // A repeated language in the result set throws here; the outer catch publishes it and ends
     // the load early.
     Add(item);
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
            return new CodeItems(codeLibrary,parent,Element);
        }

        public XmlElement WriteToXml(XmlDocument Document)
        {
            XmlElement xmlItems = Document.CreateElement("CodeItems");
  
            foreach(ItemCode item in items)
                  xmlItems.AppendChild(item.WriteToXml(Document));
                    
            return xmlItems;
        }

#endregion
}

/// <summary>
/// Represents collection item, ItemCode.Item
/// </summary>
internal partial class ItemCode:IXmlPersistable
{
        private Guid	languageID;
        private string	keyword;
        private byte[]	code;
        private CodeLibrary codeLibrary;
        private CodeItems collection;
        private Item parent;

        private ItemCode(){}
 
        internal ItemCode(CodeLibrary codeLibrary,CodeItems collection,Item parent,
            Guid languageID,string keyword,byte[] code)
        {
          this.codeLibrary    = codeLibrary;
          this.collection     = collection;
          this.parent        = parent;
          this.languageID			= languageID;
          this.keyword				= keyword;
          this.code				= code;
        }

        #region properties
        public CodeItems Collection
        {
          get{return collection;}
        }

        public CodeLibrary CodeLibrary
        {
          get{return codeLibrary;}
        }
        
        public Item Parent
        {
          get{return parent;}
        }

        public Language Language
        {
          // Looked up on every access rather than cached, so a language missing from the library
          // throws IndexOutOfRangeException.
          get{ return codeLibrary.Languages[languageID];}
        }

        public string Keyword
        {
          get{return keyword;}
          set{keyword=value;}
        }

        public string Code
        {
          get
          {
            // A null body reads back as an empty string, and setting the property always stores a
            // compressed array.
            if (code == null)
              return "";
            else
              return Compression.DecompressString(code);
          }
          set
          {
              code=Compression.Compress(value);
          }
        }
        #endregion


//saves to database
public void Save()
{
  // Different to normal, for image data you need to initialise size
  SqlParameter imageParam = new SqlParameter("@Code",SqlDbType.Image,(code != null)?code.Length:4);
  // Always sent through UpdateItemCode; whether that procedure inserts missing rows is decided in
  // the database.
  imageParam.Value = code;
 		SqlHelper.ExecuteNonQuery(codeLibrary.ConnectionString,
    CommandType.StoredProcedure,
    "UpdateItemCode",
    new SqlParameter("@ItemID",parent.ID),
    new SqlParameter("@LanguageID",languageID),
    new SqlParameter("@Keyword",keyword),
    imageParam);    
}    

#region IXmlPersistable Members

public IXmlPersistable CreateFromXml(XmlElement Element)
{
  return new ItemCode(codeLibrary,collection,parent,Element);
}

public XmlElement WriteToXml(XmlDocument Document)
{
	XmlElement xmlItemCode = Document.CreateElement("ItemCode");
  
  XmlElement xmlLanguageID = Document.CreateElement("Language");
  xmlLanguageID.InnerText = languageID.ToString();
  xmlItemCode.AppendChild(xmlLanguageID);

  XmlElement xmlKeyword = Document.CreateElement("Keyword");
  xmlKeyword.InnerText = keyword;
  xmlItemCode.AppendChild(xmlKeyword);

  XmlElement xmlCode = Document.CreateElement("Code");
  // Base64 keeps the compressed bytes intact in XML text; a null body becomes an empty element.
  if (code != null)
    xmlCode.InnerText = Convert.ToBase64String(code);
  xmlItemCode.AppendChild(xmlCode);

	
  return xmlItemCode;
}

#endregion
}
}
