using System;
using System.Xml;

namespace IxdaNix.CodeLibrary
{
	internal partial class Item
	{
		/// <summary>
		/// Reads what WriteToXml writes: ID, Name, Notes (the compressed bytes in base64, empty for
		/// none) and the CodeItems, which are built from the XML as well.
		/// </summary>
		internal Item(CodeLibrary codeLibrary, Items collection, Category parent, XmlElement Element)
		{
			this.codeLibrary = codeLibrary;
			this.collection = collection;
			this.parent = parent;

			foreach(XmlNode node in Element.ChildNodes)
			{
				switch(node.Name)
				{
					case "ID":
						this.id = new Guid(node.InnerText);
						break;
					case "Name":
						this.name = node.InnerText;
						break;
					case "Notes":
						this.notes = (node.InnerText == "") ? null : Convert.FromBase64String(node.InnerText);
						break;
					case "CodeItems":
						this.items = new CodeItems(codeLibrary, this, (XmlElement)node);
						break;
				}
			}
		}

		/// <summary>
		/// Gives the item a new ID, so that saving it makes a copy; its code follows the item.
		/// </summary>
		internal void NewID()
		{
			this.id = Guid.NewGuid();
		}
	}

	internal partial class ItemCode
	{
		/// <summary>
		/// Reads what WriteToXml writes: the Language's ID, the Keyword and the Code (the
		/// compressed bytes in base64, empty for none).
		/// </summary>
		internal ItemCode(CodeLibrary codeLibrary, CodeItems collection, Item parent, XmlElement Element)
		{
			this.codeLibrary = codeLibrary;
			this.collection = collection;
			this.parent = parent;

			foreach(XmlNode node in Element.ChildNodes)
			{
				switch(node.Name)
				{
					case "Language":
						this.languageID = new Guid(node.InnerText);
						break;
					case "Keyword":
						this.keyword = node.InnerText;
						break;
					case "Code":
						this.code = (node.InnerText == "") ? null : Convert.FromBase64String(node.InnerText);
						break;
				}
			}
		}
	}
}
