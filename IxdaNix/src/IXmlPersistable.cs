using System.Xml;

namespace IxdaNix
{
	/// <summary>
	/// Summary description for IXmlPersistable.
	/// </summary>
	public interface IXmlPersistable
	{
		/// <summary>
		/// CreateFromXml must accept the element layout that WriteToXml produces.
		/// </summary>
		IXmlPersistable CreateFromXml(XmlElement Element);
		XmlElement WriteToXml(XmlDocument Document);
	}
}
