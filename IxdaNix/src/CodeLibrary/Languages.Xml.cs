/*
 * Rebuilds a Language from its XML element by matching each child element's name. Unknown children
 * are ignored, and a missing child leaves its field unset.
 */
using System;
using System.Xml;

namespace IxdaNix.CodeLibrary
{
	internal partial class Language
	{
		/// <summary>
		/// Reads what WriteToXml writes: ID, Name, INIFile and Extension.
		/// </summary>
		internal Language(CodeLibrary codeLibrary, Languages collection, XmlElement Element)
		{
			this.codeLibrary = codeLibrary;
			this.collection = collection;

			foreach(XmlNode node in Element.ChildNodes)
			{
				switch(node.Name)
				{
					case "ID":
						// A malformed ID makes the Guid constructor throw, which ends the read.
						this.id = new Guid(node.InnerText);
						break;
					case "Name":
						this.name = node.InnerText;
						break;
					case "INIFile":
						this.iniFile = node.InnerText;
						break;
					case "Extension":
						this.extension = node.InnerText;
						break;
				}
			}
		}
	}
}
