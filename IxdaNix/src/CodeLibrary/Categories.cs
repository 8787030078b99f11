/*
 * Keeps the Category objects that share one parent, or the top level when that parent is null, in
 * an ArrayList and lets callers find them by index, name or ID. The list is filled from the
 * GetCategories stored procedure when no XML is given, or from the child elements of an XML
 * element otherwise. Add keeps names unique, and AddNew writes a row through AddCategory before
 * adding the category in memory. Removal changes only the in-memory list, and WriteToXml wraps
 * each Category's own element in a Categories element.
 */
namespace IxdaNix.CodeLibrary
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Collections;
	using System.Xml;
	using SqlObjects;

	internal class Categories : ICollection, IXmlPersistable
	{
		#region Constructors and private methods

		private ArrayList items;
		private CodeLibrary codeLibrary;
		private Category parent;

		private Categories() {}

		internal Categories(CodeLibrary codeLibrary, Category parent)
		{
			this.codeLibrary = codeLibrary;
			this.parent = parent;
			items = new ArrayList();
			// The database is queried as soon as the collection is built; a failure is published,
			// not thrown, and leaves the list partly filled or empty.
			ReadFromDb();
		}

		internal Categories(CodeLibrary codeLibrary, Category parent,  XmlElement Element) 
		{
			this.codeLibrary = codeLibrary;
			this.parent = parent;
			items = new ArrayList();
			foreach(XmlElement node in Element.ChildNodes)
			{
				// items.Add is used directly, so names read from XML are not checked against each
				// other the way Add checks them.
				items.Add(new Category(codeLibrary, this, parent, node));
			}
		}

		#endregion

		#region ICollection Members

		public int Count
		{
			get { return items.Count; }
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return items.SyncRoot; }
		}

		public void CopyTo(Array array, int index)
		{
			items.CopyTo(array, index);
		}

		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		#endregion

		#region IList Members

		public bool IsReadOnly
		{
			get { return items.IsReadOnly; }
		}

		public Category this[int index]
		{
			get
			{
				return (Category)items[index];
			}
		}

		#endregion 

		#region Iterators and searchers
		/// <summary>
		/// Linear scan with case-sensitive string equality; the first match wins, and null means no
		/// match.
		/// </summary>
		private Category FindItem(string name)
		{
			foreach(Category cat in items)
			{
				if(cat.Name == name) return cat;
			}
			return null;
		}

		#endregion

		#region Manage the Items collection

		public Category this[string name]
		{
			get 
			{
				Category item = FindItem(name);

				if(item != null) return item;

				// A missing name throws here, so Contains(name) is the way to test for a name
				// without an exception.
				throw new IndexOutOfRangeException();
			}
		}

		/// <summary>
		/// Only the in-memory list is emptied; no database rows are deleted.
		/// </summary>
		internal void Clear()
		{
			if(items != null)
			{
				while(items.Count > 0)
				{
					try
					{
						this.RemoveAt(0);
					}
					catch{}
				}
			}
		}
		internal void Add(Category item)
		{
			// For example, adding a second category named "Utils" throws and leaves the list
			// unchanged.
			if(this.Contains(item.Name)) 
			{
				throw new ArgumentException("The list already contains an item with the name '" + item.Name + "'");
			}
			items.Add(item);
		}

		internal void Remove(Guid CategoryID)
		{
				// Only the first category with that ID is removed; an unknown ID does nothing.
				for(int i = 0; i < items.Count; i++)
				{
					if(this[i].ID == CategoryID)
					{
						this.RemoveAt(i);
						return;
					}
				}
		}

		internal void Remove(Category item)
		{
			Remove(item.ID);
		}

		internal void RemoveAt(int index)
		{
			try
			{
				items.RemoveAt(index);
			}
			catch(Exception e)
			{
				// A bad index is published as an error instead of being thrown to the caller.
				Globals.PublishError(e);
			}

		}
		
		public bool Contains(Category item)
		{
			return items.Contains(item);
		}

		public bool Contains(string name)
		{
			return FindItem(name) != null;

		}
		#endregion

		internal void CopyTo(Categories list)
		{
			// Each copy goes through list.Add, so a name already in the target throws part way,
			// after the earlier categories have been copied.
			foreach(Category o in items)
			{
				list.Add(o);
			}
		}

		public CodeLibrary CodeLibrary
		{
			get { return codeLibrary; }
		}

		public Category Parent 
		{
			get { return parent; } 
		}

		/// <summary>
		/// A duplicate name throws before the row is written; the row is written first and only
		/// then added in memory.
		/// </summary>
		public Category AddNew(string name)
		{
			if(this.Contains(name))
				throw new ArgumentException("The list already contains an item with the name '" + name + "'");
			Guid id = Guid.NewGuid();

			SqlParameter parentID = new SqlParameter("@Parent", null);
			
			if(parent != null)
			{
				parentID.Value = parent.ID;
			}

			// The row is inserted before the in-memory add, and the new category starts with no
			// notes.
			SqlHelper.ExecuteNonQuery(codeLibrary.ConnectionString, 
				CommandType.StoredProcedure, 
				"AddCategory", 
				new SqlParameter("@CategoryID", id),
				parentID,
				new SqlParameter("@Name", name),
				new SqlParameter("@Notes", null));

			Category item = new Category(codeLibrary, this, parent, id, name, null);
			Add(item);

			return item;
		}

		internal void ReadFromDb()
		{
			try
			{
				IDataReader rdr = null;

				try
				{
					SqlParameter parentID;
					if(parent != null)
					{
						parentID = new SqlParameter("@Parent", parent.ID);
					}
					else
					{
						parentID = new SqlParameter("@Parent", null);
					}

					rdr = SqlHelper.ExecuteReader(codeLibrary.ConnectionString, CommandType.StoredProcedure, "GetCategories", 
						parentID);

					// Rows are appended to whatever is already in the list; a duplicate name makes
					// Add throw, which the outer catch publishes, and reading stops there.
					while(rdr.Read()) 
					{
						Guid id = (Guid)rdr["CategoryID"];
						string category = (string)rdr["Name"];
						byte[] note = null;
						// Notes stay as the stored bytes, or null for a database null;
						// Category.Notes decompresses them when read.
						if(!rdr.IsDBNull(rdr.GetOrdinal("Notes")))
						{
							note = (byte[])rdr["Notes"];
						}
						Category item = new Category(codeLibrary, this, parent, id, category, note);
						Add(item);
					}
				}
				finally
				{
					if(rdr != null) rdr.Close();
				}
			}
			catch(Exception error)
			{
				Globals.PublishError(error);
			}
		}

		#region IXmlPersistable implementation

		public IXmlPersistable CreateFromXml(XmlElement Element)
		{
			// A new collection is returned; this one is left unchanged.
			return new Categories(codeLibrary, parent, Element);
		}

		public XmlElement WriteToXml(XmlDocument Document)
		{
			// create the root element
			XmlElement Element = Document.CreateElement("Categories");

			foreach (Category item in items)
				Element.AppendChild(item.WriteToXml(Document));

			return Element;
		}
		#endregion
	}
}
