namespace IxdaNix
{
using System.Xml;


/// <summary>
/// Encapsulates basic file I/O functions.
/// </summary>
public class FileServices
{
	/// <summary>
	/// Read an entire textual file into a string.
	/// </summary>
	/// <param name="path">The file path to read from</param>
	/// <returns>The file contents</returns>
	public static string ReadTextFile(string path)
	{
		// The reader takes the encoding from a byte-order mark and falls back to UTF-8.
		using(System.IO.StreamReader reader = System.IO.File.OpenText(path))
		{
			return reader.ReadToEnd();
		}
	}
	
	/// <summary>
	/// Write an entire textual file.
	/// </summary>
	/// <param name="path">The file path to write to</param>
	/// <param name="contents">The contents to write</param>
	public static void WriteTextFile(string path, string contents)
	{
		// CreateText overwrites an existing file and writes UTF-8 without a byte-order mark.
		using(System.IO.StreamWriter writer = System.IO.File.CreateText(path))
		{
			writer.Write(contents);
		}
	}
	
	/// <summary>
	/// Append an entire textual file and close it.
	/// </summary>
	/// <param name="path">The file path to append to</param>
	/// <param name="contents">The contents to append</param>
	public static void AppendTextFile(string path, string contents)
	{
		// Creates the file if it is missing; otherwise the text is added after the existing
		// content.
		using(System.IO.StreamWriter writer = System.IO.File.AppendText(path))
		{
			writer.Write(contents);
		}
	}
	
	/// <summary>
	/// Read and entire XML file into an XmlDocument instance.
	/// </summary>
	/// <param name="path">The file path</param>
	/// <returns>The XML document</returns>
	public static XmlDocument ReadXmlFile(string path)
	{
		XmlDocument document = new XmlDocument();
		// The whole file is read as a string and parsed with LoadXml, so a declared encoding in
		// the XML does not change how the bytes were decoded.
		document.LoadXml(ReadTextFile(path));
		return document;
	}
	
	/// <summary>
	/// Write an XmlDocument to an XML file.
	/// </summary>
	/// <param name="path">The file path</param>
	/// <param name="contents">The XML document</param>
	public static void WriteXmlFile(string path, XmlDocument contents)
	{
		// Saved through WriteTextFile as UTF-8 whatever encoding the XML declaration names.
		WriteTextFile(path, contents.OuterXml);
	}
}
}
