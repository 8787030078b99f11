/*
 * Represents one node of the category tree: its ID, name, compressed notes, and the child
 * categories and items, which are loaded from the database on first access. Save inserts or
 * updates the row depending on whether the ID exists, and can recurse into children and items that
 * are already loaded. Delete removes descendants first, then takes this node out of its collection
 * and deletes its row; SetParent moves the node between collections and rewrites its Parent
 * column. Import takes exported XML, gives new IDs to anything already in the database, and then
 * saves the subtree.
 */
namespace IxdaNix.CodeLibrary
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using SqlObjects;
	using System.Xml;

	internal partial class Category : IXmlPersistable
	{
		#region Constructors

		private Category() {}

		internal Category(CodeLibrary codeLibrary, Categories collection, Category parent, Guid id, string name, byte[] notes)
		{
			this.codeLibrary = codeLibrary;
			this.parent = parent;
			this.collection = collection;
			this.id = id;

			this.Name = name;
			// notes holds already-compressed bytes, as read from the Notes column.
			this.notes = notes;
		}

		internal Category(CodeLibrary codeLibrary, Categories collection, Category parent, XmlElement Element)
		{
			this.codeLibrary = codeLibrary;
			this.parent = parent;
			this.collection = collection;
			this.ReadFromXml(Element);
		}
		#endregion

		internal Guid id; 

		public Guid ID
		{
			get {return id;}
		}

		private string name;

		public string Name 
		{
			get { return name; } 
			set
			{
					name = value; 
			}
		}

		private Categories collection;
		private CodeLibrary codeLibrary;
		private Category parent;
		private Categories children;

		public Categories Categories
		{
			get 
			{
				// First access builds a Categories collection, which reads this category's
				// children from the database immediately.
				if(children == null)
				{
					children = new Categories(codeLibrary, this);
				}
				return children; 
			}
		}

		public Categories Collection
		{
			get { return collection; }
		}

		public CodeLibrary CodeLibrary
		{
			get { return codeLibrary; }
		}

		byte[] notes;

		public string Notes
		{
			get 
			{
				// A null notes field reads as an empty string; setting Notes only changes memory
				// until Save writes it.
				if(notes == null) return "";
				return Compression.DecompressString(notes);
			}
			set 
			{
				notes = Compression.Compress(value); 
			}
		}


		Items items;

		public Items Items 
		{
			get 
			{
				if(items == null)
				{
					items = new Items(codeLibrary, this);
				}
				return items; 
			}
		}


		public void Save(bool SaveDependants)
		{
			// The Image parameter's size is the byte count, or 0 when notes is null, in which case
			// the value is DBNull; for 120 compressed bytes the size is 120.
			SqlParameter notesParam = new SqlParameter("@Notes", SqlDbType.Image, (notes == null) ? 0 : this.notes.Length); 
			notesParam.Value = (notes == null) ? (object)DBNull.Value : notes;

			// The existence check picks AddCategory or UpdateCategory; the update does not send
			// the parent, which only SetParent changes.
			if(!codeLibrary.CategoryExists(this.id))
			{
				SqlParameter parentID = new SqlParameter("@Parent", null);
			
				if(parent != null)
				{
					parentID.Value = parent.ID;
				}
				SqlHelper.ExecuteNonQuery(codeLibrary.ConnectionString, 
					CommandType.StoredProcedure, 
					"AddCategory", 
					new SqlParameter("@CategoryID", id),
					parentID,
					new SqlParameter("@Name", name),
					notesParam);
			}
			else
			{
				SqlHelper.ExecuteNonQuery(codeLibrary.ConnectionString, 
					CommandType.StoredProcedure, 
					"UpdateCategory", 
					new SqlParameter("@CategoryID", id), 
					new SqlParameter("@Name", Name),
					notesParam);
			}

			// The fields, not the properties, are checked, so only children and items already
			// loaded are saved and nothing is read from the database here.
			if(SaveDependants) 
			{
				if(this.children != null)
				{
					foreach(Category o in this.children)
					{
						o.Save(SaveDependants);
					}
				}
				if(this.items != null)
				{
					foreach(Item o in this.items)
					{
						o.Save(SaveDependants);
					}
				}
			}
		}

		/// <summary>
		/// The properties load children and items if needed, so every descendant is deleted one by
		/// one. Each loop deletes index 0 until the list is empty, which relies on each Delete
		/// taking its child out of this list, as collection.Remove does for a Category.
		/// </summary>
		public void Delete()
		{
			while(this.Categories.Count > 0) 
			{
				this.Categories[0].Delete();
			}
			while(this.Items.Count > 0)
			{
				this.Items[0].Delete();
			}
			collection.Remove(this);

			SqlHelper.ExecuteNonQuery(codeLibrary.ConnectionString, 
				CommandType.StoredProcedure, 
				"DeleteCategory", 
				new SqlParameter("@CategoryID", id));
		}

		/// <summary>
		/// The node leaves its old list by ID first; if the new list already holds its name, Add
		/// throws after that removal and the Parent column stays as it was.
		/// </summary>
		internal void SetParent(Category parent)
		{
			if(collection != null) 
			{
				collection.Remove(id);
			}

			this.parent = parent;
			if(parent != null)
			{
				this.parent.Categories.Add(this);
				collection = parent.Categories;
			}
			else
			{
				this.collection = codeLibrary.Categories;
				this.collection.Add(this);
			}

			string sql = "UPDATE Category SET Parent = @ParentID WHERE CategoryID = @CategoryID";

			// DBNull marks a top-level category in the Parent column.
			SqlParameter pID = new SqlParameter("@ParentID", System.DBNull.Value);
			
			if(parent != null)
			{
				pID.Value = parent.ID;
			}

			SqlHelper.ExecuteNonQuery(codeLibrary.ConnectionString, 
				CommandType.Text, 
				sql, 
				new SqlParameter("@CategoryID", id),
				pID);
		}

		#region IXmlPersistable implementation


		public IXmlPersistable CreateFromXml(XmlElement Element)
		{
			return new Category(codeLibrary, this.collection, this.parent, Element);
		}

		public XmlElement WriteToXml(XmlDocument Document)
		{
			// create the root element
			XmlElement Element = Document.CreateElement("Category");

			// create child elements
			XmlElement idElement = Document.CreateElement("ID");
			idElement.InnerText = id.ToString();
			Element.AppendChild(idElement);
			XmlElement nameElement = Document.CreateElement("Name");
			nameElement.InnerText = name;
			Element.AppendChild(nameElement);
			XmlElement notesElement = Document.CreateElement("Notes");
			if(notes != null) 
			{
				// Notes are written as Base64 of the compressed bytes; without notes the element
				// stays empty.
				notesElement.InnerText = Convert.ToBase64String(notes);
			}
			Element.AppendChild(notesElement);

			// add our Categories collection to our containing element
			Element.AppendChild(Categories.WriteToXml(Document));
			Element.AppendChild(Items.WriteToXml(Document));

			return Element;
		}

		/// <summary>
		/// Container elements go to ImportMultiple; a Category or Item element is built under this
		/// category. Save(true) runs at the end of every call, so each nested call made through
		/// ImportMultiple saves as well.
		/// </summary>
		internal void Import(XmlElement Element)
		{

			if(Element.Name == "CodeLibrary" || Element.Name == "Categories" || Element.Name == "Items") 
			{
				this.ImportMultiple(Element);
			}
			else if(Element.Name == "Category")
			{
				Category o = new Category(codeLibrary, this.Categories, this, Element);
				if(codeLibrary.CategoryExists(o.ID))
				{
					// A category whose ID is already in the database gets fresh IDs before it is
					// added, so it is stored as a copy.
					o.NewIDs();
				}
				this.Categories.Add(o);
			}
			else if(Element.Name == "Item")
			{
				// An item whose ID already exists gets a new one, as a category does above.
				Item o = new Item(codeLibrary, this.Items, this, Element);
				if(codeLibrary.ItemExists(o.ID))
				{
					o.NewID();
				}
				this.Items.Add(o);
			}
			else
			{
				// Any other element name throws before Save runs.
				throw new ArgumentException("Unexpected element type [" + Element.Name + "]");
			}
			this.Save(true);
		}

		private void ImportMultiple(XmlElement Element)
		{
			// Other element names are skipped here, and nested Categories or Items lists are
			// flattened into this category.
			foreach (XmlElement node in Element.ChildNodes)
			{
				if(node.Name == "Category" || node.Name == "Item") 
				{
					Import(node);
				}
				else if(node.Name == "Categories" || node.Name == "Items")
				{
					ImportMultiple(node);
				}
			}
		}
		#endregion
	}

}
