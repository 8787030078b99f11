namespace IxdaNix.CodeLibrary
{
	using System;
	using System.Xml;

	internal partial class Category
	{
		/// <summary>
		/// Reads what WriteToXml writes: ID, Name, Notes (the compressed bytes in base64, empty for
		/// none) and the Categories and Items below, which are built from the XML as well.
		/// </summary>
		private void ReadFromXml(XmlElement Element)
		{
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
					case "Categories":
						this.children = new Categories(codeLibrary, this, (XmlElement)node);
						break;
					case "Items":
						this.items = new Items(codeLibrary, this, (XmlElement)node);
						break;
				}
			}
		}

		/// <summary>
		/// Gives this category and all it holds new IDs, so that saving it makes a copy.
		/// </summary>
		private void NewIDs()
		{
			this.id = Guid.NewGuid();
			if(this.children != null)
			{
				foreach(Category o in this.children)
				{
					o.NewIDs();
				}
			}
			if(this.items != null)
			{
				foreach(Item o in this.items)
				{
					o.NewID();
				}
			}
		}
	}
}
