/*
 * Static helpers build XML through one shared indented writer, read attributes with defaults, and
 * turn values, sequences and dictionaries into flat element lists. FormatAsXml supplies the text
 * for every element that the writer and ToXml methods emit, applying the date and number format
 * strings. The ToXml overloads return a StringReader that can be passed as Data to RenderXML.
 * RenderXML takes the data and the stylesheet from readers or paths and returns the transform
 * output as a string.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Xml.Xsl;

public sealed class XmlHelper
{
	/// <summary>
	/// The private constructor prevents instances, since every member is static.
	/// </summary>
	private XmlHelper() {}

	public static XmlAttribute CreateAttribute(XmlDocument Doc, string Name, string Value)
	{
		XmlAttribute newAtt = Doc.CreateAttribute(Name);
		newAtt.Value = Value;
		return newAtt;
	}

	public static string GetAttribute(XmlNode Element, string Attribute, string DefaultValue)
	{
		// The default is returned only when the attribute is missing, so a present but empty
		// attribute gives "".
		if(Element.Attributes[Attribute] != null)
			return Element.Attributes[Attribute].Value;

		return DefaultValue;
	}

	/// <summary>
	/// Returns the document's content serialised with four-space indentation.
	/// </summary>
	public static string FormatXml(XmlDocument Document)
	{	
		StringBuilder sb = new StringBuilder();
		XmlTextWriter	xw = CreateXmlWriter(new StringWriter(sb));
		Document.WriteContentTo(xw);
		return sb.ToString();
	}

	public static XmlValidator CreateValidator()
	{
		return new XmlValidator();
	}

	/// <summary>
	/// Every writer made here indents child elements by four spaces, which gives the layout of the
	/// text from FormatXml, RenderXML and the ToXml methods.
	/// </summary>
	public static XmlTextWriter CreateXmlWriter(TextWriter BaseStream)
	{
		XmlTextWriter xmlWriter = new XmlTextWriter(BaseStream);
		xmlWriter.Formatting = Formatting.Indented;
		xmlWriter.Indentation = 4;
		xmlWriter.IndentChar = ' ';
		return xmlWriter;
	}

	public static XmlTextReader StringToXmlTextReader(string XmlText)
	{
		try
		{
			// The reader wraps the string without parsing it, so bad XML shows up only when the
			// reader is read.
			StringReader reader = new StringReader(XmlText);
			return new XmlTextReader(reader);
		}
		catch(Exception ex)
		{throw ex;}
	}

	#region Utility Methods

		#region Element Writers
		/// <summary>
		/// Starts from value.ToString() and replaces it only for DateTime, decimal, double and
		/// float, so other types, ints included, ignore both formats. Under an en-US culture,
		/// 1234.5 as a double with "N" gives "1,234.50". The result is trimmed in every case.
		/// </summary>
		public static string FormatAsXml(object value, string dateFormat, string numberFormat)
		{
			string data = value.ToString();
			if (value is DateTime) 
				data = ((DateTime)value).ToString(dateFormat);
			if (value is decimal) 
				data = ((decimal)value).ToString(numberFormat);
			if (value is double) 
				data = ((double)value).ToString(numberFormat);
			if (value is float) 
				data = ((float)value).ToString(numberFormat);
			return data.Trim();
		}

		public static void WriteSimpleElement(XmlTextWriter writer, string elementName, object value, string dateFormat, string numberFormat)
		{
			writer.WriteStartElement(elementName);
			writer.WriteString(FormatAsXml(value, dateFormat, numberFormat));
			writer.WriteEndElement();
		}

		/// <summary>
		/// The value is written as CDATA, unescaped; XmlTextWriter refuses text that contains
		/// "]]&gt;".
		/// </summary>
		public static void WriteCDATAElement(XmlTextWriter writer, string elementName, string value)
		{
			writer.WriteStartElement(elementName);			
			writer.WriteCData(value);
			writer.WriteEndElement();
		}

		public static void WriteSimpleElement(XmlTextWriter writer, string elementName, object value)
		{
			// Uses "d", the short date, and "n"; the ToXml defaults use "D", which gives the long
			// date, while "n" and "N" format numbers alike.
			WriteSimpleElement(writer, elementName, value, "d", "n");
		}
		#endregion

		#region Transform Methods
		private static string LoadTextFile(string Filename)
		{
			using (StreamReader reader = File.OpenText(Filename))
			{
				return reader.ReadToEnd();
			}
		}

		/// <summary>
		/// Loads the stylesheet as text from the given path, then transforms Data into an indented
		/// string; a null Parameters gets the same call as passing no arguments.
		/// </summary>
		public static string RenderXML(TextReader Data, string TransformFile, XsltArgumentList Parameters)
		{
			try
			{
				
				StringWriter sw = new StringWriter();
				XmlTextWriter xw = CreateXmlWriter(sw);
			
				XPathDocument doc = new XPathDocument(Data);
				XslTransform t = new XslTransform();
				t.Load(new XmlTextReader(new StringReader(LoadTextFile(TransformFile))));
				if(Parameters != null)
					t.Transform(doc, Parameters, xw);
				else
					t.Transform(doc, null, xw);

				return sw.ToString();
			}
			catch(Exception ex)
			{throw ex;}
		}

		/// <summary>
		/// The stylesheet is read from the reader as given; BuildItemPreview uses this overload
		/// with an embedded resource.
		/// </summary>
		public static string RenderXML(TextReader Data, TextReader TransformFile, XsltArgumentList Parameters)
		{
			try
			{
				StringWriter sw = new StringWriter();
				XmlTextWriter xw = CreateXmlWriter(sw);
			
				XPathDocument doc = new XPathDocument(Data);
				XslTransform t = new XslTransform();
				t.Load(new XmlTextReader(TransformFile));
				if(Parameters != null)
					t.Transform(doc, Parameters, xw);
				else
					t.Transform(doc, null, xw);

				return sw.ToString();
			}
			catch(Exception ex)
			{throw ex;}
		}

		/// <summary>
		/// Both arguments are paths or URIs that XPathDocument and XslTransform.Load open
		/// themselves.
		/// </summary>
		public static string RenderXML(string DataFile, string TransformFile, XsltArgumentList Parameters)
		{
			try
			{
				StringWriter sw = new StringWriter();
				XmlTextWriter xw = CreateXmlWriter(sw);
			
				XPathDocument doc = new XPathDocument(DataFile);
				XslTransform t = new XslTransform();
				t.Load(TransformFile);
				if(Parameters != null)
					t.Transform(doc, Parameters, xw);
				else
					t.Transform(doc, null, xw);

				return sw.ToString();
			}
			catch(Exception ex)
			{throw ex;}
		}
		#endregion

		#region ToXml Methods
		/// <summary>
		/// Writes one rowElement per item inside rootElement, and an empty sequence gives only the
		/// empty root. With {1, 2}, "root" and "row", the output is a root holding two row elements
		/// with the texts 1 and 2.
		/// </summary>
		public static void ArrayToXml(XmlTextWriter writer, IEnumerable data, string rootElement, string rowElement, string dateFormat, string numberFormat)
		{
			writer.WriteStartElement(rootElement);				
			foreach(object item in data)
			{
				writer.WriteStartElement(rowElement);			
				writer.WriteString(FormatAsXml(item, dateFormat, numberFormat));			
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		public static StringReader ArrayToXml(IEnumerable data, string rootElement, string rowElement, string dateFormat, string numberFormat)
		{
			// Returns a reader over the finished text, ready to pass to RenderXML as Data.
			StringWriter sw = new StringWriter();
			XmlTextWriter writer = XmlHelper.CreateXmlWriter(sw);
			ArrayToXml(writer, data, rootElement, rowElement, dateFormat, numberFormat);
			return new StringReader(sw.ToString());
		}

		public static StringReader ArrayToXml(IEnumerable data, string rootElement, string rowElement)
		{
			return ArrayToXml(data, rootElement, rowElement, "D", "N");
		}

		public static StringReader ArrayToXml(IEnumerable data)
		{
			return ArrayToXml(data, "root", "row");
		}

		/// <summary>
		/// Produces the same output as ArrayToXml, under an ICollection signature.
		/// </summary>
		public static void CollectionToXml(XmlTextWriter writer, ICollection data, string rootElement, string rowElement, string dateFormat, string numberFormat)
		{
			writer.WriteStartElement(rootElement);				
			foreach(object item in data)
			{				
				writer.WriteStartElement(rowElement);			
				writer.WriteString(FormatAsXml(item, dateFormat, numberFormat));			
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		public static StringReader CollectionToXml(ICollection data, string rootElement, string rowElement, string dateFormat, string numberFormat)
		{
			StringWriter sw = new StringWriter();
			
			XmlTextWriter writer = CreateXmlWriter(sw);
			CollectionToXml(writer, data, rootElement, rowElement, dateFormat, numberFormat);
			
			return new StringReader(sw.ToString());
		}

		public static StringReader CollectionToXml(ICollection data, string rootElement, string rowElement)
		{
			return CollectionToXml(data, rootElement, rowElement, "D", "N");
		}

		public static StringReader CollectionToXml(ICollection data)
		{
			return CollectionToXml(data, "root", "row");
		}

		public static void DictionaryToXml(XmlTextWriter writer, IDictionary data, string rootElement, string dateFormat, string numberFormat)
		{
			writer.WriteStartElement(rootElement);				
			foreach(object key in data.Keys)
			{
				// The element name is the key's text with spaces removed, so "Feed Name" becomes
				// FeedName; no other change is made to the key.
				writer.WriteStartElement(key.ToString().Replace(" ", ""));			
				writer.WriteString(FormatAsXml(data[key], dateFormat, numberFormat));			
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		public static StringReader DictionaryToXml(IDictionary data, string rootElement, string dateFormat, string numberFormat)
		{
			StringWriter sw = new StringWriter();
			XmlTextWriter writer = XmlHelper.CreateXmlWriter(sw);
			DictionaryToXml(writer, data, rootElement, dateFormat, numberFormat);
			return new StringReader(sw.ToString());
		}

		public static StringReader DictionaryToXml(IDictionary data, string rootElement)
		{
			return DictionaryToXml(data, rootElement, "D", "N");
		}

		public static StringReader DictionaryToXml(IDictionary data)
		{
			// Defaults to the root element "root" and the formats "D" and "N".
			return DictionaryToXml(data, "root");
		}
		#endregion
	#endregion
}
