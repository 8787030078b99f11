using System;
using System.Xml;
using System.IO;

namespace IxdaNix
{
	/// <summary>
	/// Summary description for PropertyService.
	/// </summary>
	public class PropertyService : IxdaNix.Properties
	{
		private static PropertyService		instance;

		private const string	propertyFileVersion = "1.0.0";
		private const string	propertyDocElement = "PropertyFile";

		/// <summary>
		/// Shared settings instance, created on first use.
		/// </summary>
		public static PropertyService GetInstance()
		{
			if (instance == null)
			{
				instance = new PropertyService();
			}
			return instance;
		}

		/// <summary>
		/// Stores the current list to a file.
		/// </summary>
		/// <param name="filename"></param>
		public void WriteToFile(string filename)
		{
			XmlDocument doc = new XmlDocument();

			try 
			{
				// The Version attribute marks the file format. ReadFromFile compares it with
				// propertyFileVersion to choose between a direct read and an upgrade.
				doc.LoadXml("<?xml version=\"1.0\"?><PropertyFile Version=\"" + propertyFileVersion + "\" />");
				doc.DocumentElement.AppendChild(WriteToXml(doc));

				FileServices.WriteXmlFile(filename, doc);
			}
			catch (Exception e)
			{
				Globals.PublishError(e);
			}
			finally 
			{
				doc = null;
			}
		}

		/// <summary>
		/// Converts the plugin properties to the new format.
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="version"></param>
		private void ConvertPluginProperties(XmlDocument doc, string version)
		{
			// Only files without a version are handled; other versions fall through with no
			// effect.
			if (version == "")
			{
				XmlNode node = doc.SelectSingleNode("//Setting[Key='PluginList']/SubKeys");

				if (node == null)
				{
					return;
				}
			}
		}

    
		/// <summary>
		/// Converts the old global settings file into the new format.
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="version"></param>
		private void ConvertPropertyFile(XmlDocument doc, string version)
		{
			// An empty version means the file has no Version attribute and uses the older Setting
			// layout. Known keys are copied over one by one, and other versions are ignored.
			if (version == "")
			{
				XmlNode node = doc.SelectSingleNode("//Setting[Key='ConnectionString']/Value");

				if (node != null)
				{
					SetProperty("ConnectionString", node.InnerText);
				}

				node = doc.SelectSingleNode("//Setting[Key='ActiveCodeLanguage']/Value");
				if (node != null)
				{
					SetProperty("ActiveCodeLanguage", node.InnerText);
				}

				node = doc.SelectSingleNode("//Setting[Key='LocalServerConnectionString']/Value");
				if (node != null)
				{
					SetProperty("LocalServerConnectionString", node.InnerText);
				}

				node = doc.SelectSingleNode("//Setting[Key='CodeLibraryConnection']/Value");
				if (node != null)
				{
					SetProperty("CodeLibraryConnection", node.InnerText);
				}

				ConvertPluginProperties(doc, version);	
			}
		}

		/// <summary>
		/// Replaces the lists with the values from file.
		/// </summary>
		/// <param name="filename"></param>
		public void ReadFromFile(string filename)
		{
			XmlDocument doc = null;

			try
			{
				// A missing file leaves the current values untouched. Loading merges into the
				// existing entries and does not clear them first.
				if (File.Exists(filename))
				{
					doc = FileServices.ReadXmlFile(filename);

					string version = "";
					if (doc.DocumentElement.Attributes["Version"] != null)
					{
						version = doc.DocumentElement.Attributes["Version"].InnerText; 
					}

					if (version == propertyFileVersion)
					{
						// Reads the first Properties child element. If none exists, this passes
						// null and the error is published.
						ReadXmlProperties(doc.DocumentElement["Properties"]);
					}
					else
					{
						ConvertPropertyFile(doc, version);			
					}
				}
			}
			catch (Exception e)
			{
				Globals.PublishError(e);
			}
			finally 
			{
				doc = null;
			}
		}
	}
}
