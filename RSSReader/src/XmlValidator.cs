/*
 * Checks XML text against a chosen validation type and any registered schemas, stopping at the
 * first validation event. AddSchema collects namespace and URL pairs, and each ValidateXml call
 * adds them to a new validating reader. The string and TextReader overloads all end in the same
 * method, with Auto as the default type. ValidationError records the line, position and message,
 * and ValidateXml returns true only if that handler never ran.
 */
using System;
using System.Xml;
using System.IO;
using System.Xml.Schema;
using System.Collections;

/// <summary>
/// Namespace and schema URL pair, kept by AddSchema until validation.
/// </summary>
internal class SchemaInfo
{
	public string Namespace
	{
		get { return _namespace; }
		set { _namespace = value; }
	}

	public string URL
	{
		get { return _url; }
		set { _url = value; }
	}

	private string _namespace = "";
	private string _url = "";

	public SchemaInfo(string Namespace, string URL)
	{
		_namespace = Namespace;
		_url = URL;
	}
}

public class XmlValidator
{
	public int ErrorLine
	{
		get { return errorLine; }
	}

	public int ErrorPosition
	{
		get { return errorPosition; }
	}

	public string ErrorMessage
	{
		get { return errorMessage; }
	}

	private XmlTextReader xmlReader      = null;
	private XmlValidatingReader xmlValidator = null;
	private ArrayList schemas = new ArrayList();

	private int errorLine = 0;
	private int errorPosition = 0;
	private string errorMessage = "";

	public XmlValidator()
	{
	}

	public void AddSchema(string ns, string url)
	{
		schemas.Add(new SchemaInfo(ns, url));
	}

	public bool ValidateXml(System.IO.TextReader xmlText, ValidationType validationType)
	{
		try
		{
			// -1 means no error yet. ErrorMessage is not reset, so after a clean run it still
			// holds the previous message.
			errorLine = -1;
			errorPosition = -1;

			xmlReader = new XmlTextReader(xmlText);
			xmlReader.XmlResolver = null;

			xmlValidator = new XmlValidatingReader(xmlReader);
			xmlValidator.ValidationType = validationType;

			xmlValidator.ValidationEventHandler += new ValidationEventHandler(ValidationError);

			foreach(SchemaInfo schema in schemas)
				xmlValidator.Schemas.Add(schema.Namespace, schema.URL);

			xmlValidator.XmlResolver = null;

			while (xmlValidator.Read() && errorLine == -1);
			xmlValidator.Close();
		}
		catch(Exception err)
		{
			// Failures that are not validation events, such as malformed XML, arrive here and are
			// rethrown wrapped instead of giving a false result.
			throw new Exception("Error attempting to validate XML document", err);
		}

		return (errorLine == -1);
	}

	public bool ValidateXml(System.IO.TextReader xmlText)
	{
		return ValidateXml(xmlText, ValidationType.Auto);
	}

	public bool ValidateXml(string xmlText, ValidationType validationType)
	{
		return ValidateXml(new System.IO.StringReader(xmlText), validationType);
	}

	public bool ValidateXml(string xmlText)
	{
		return ValidateXml(xmlText, ValidationType.Auto);
	}

	private void ValidationError(object sender, System.Xml.Schema.ValidationEventArgs args)
	{
		// Errors and warnings are both recorded.  There seems to be a bug with how declarations are
		// handled which class them as warnings when they are really errors.
		// The position is taken from the inner text reader at the moment the event fires.
		errorLine = xmlReader.LineNumber;
		errorPosition = xmlReader.LinePosition;
		errorMessage = args.Message;
	}
}
