using System.IO;
using System.Xml;

namespace IxdaNix
{
	/// <summary>
	/// Static helpers for text and XML files; paths are used as given.
	/// </summary>
	public class FileServices
	{
		#region Text file methods
		/// <summary>
		/// Reads the contents of a text file into a string
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static string ReadTextFile(string path)
		{
			using (StreamReader reader = File.OpenText(path))
			{
				return reader.ReadToEnd();
			}
		}

		/// <summary>
		/// (Over)writes the specified file with the contents specified
		/// </summary>
		/// <param name="path"></param>
		/// <param name="contents"></param>
		public static void WriteTextFile(string path, string contents)
		{
			// CreateText replaces any existing content, while AppendText creates the file when it
			// is missing.
			using (StreamWriter writer = File.CreateText(path))
				writer.Write(contents);
		}

		public static void AppendTextFile(string path, string contents)
		{
			using (StreamWriter writer = File.AppendText(path))
				writer.Write(contents);
		}
		#endregion

		#region Xml file methods
		public static XmlDocument ReadXmlFile(string path)
		{
			XmlDocument doc = new XmlDocument();
			// With a null resolver, loading never fetches external DTDs or entities.
			doc.XmlResolver = null;
			doc.LoadXml(ReadTextFile(path));
			return doc;
		}

		public static void WriteXmlFile(string path, XmlDocument contents)
		{
			WriteTextFile(path, contents.OuterXml);
		}
	
		#endregion
	}
}
