// Stand-in for CookComputing.XmlRpc (XML-RPC.NET), the client side the RSS Reader's Syndic8
// proxy uses: XmlRpcClientProtocol.Invoke over HTTP POST, XmlRpcStruct, the XmlRpcUrl and
// XmlRpcMethod attributes and XmlRpcFaultException. Written from its callers for this project.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml;

namespace CookComputing.XmlRpc
{
	/// <summary>
	/// An XML-RPC struct: member names to values.
	/// </summary>
	[Serializable]
	public class XmlRpcStruct : Hashtable
	{
		public XmlRpcStruct()
		{
		}
	}

	/// <summary>
	/// The default endpoint of a proxy class.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
	public class XmlRpcUrlAttribute : Attribute
	{
		private string uri;

		public XmlRpcUrlAttribute(string Uri)
		{
			uri = Uri;
		}

		public string Uri
		{
			get { return uri; }
		}
	}

	/// <summary>
	/// The remote name of a proxy method.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class XmlRpcMethodAttribute : Attribute
	{
		private string method;

		public XmlRpcMethodAttribute(string Method)
		{
			method = Method;
		}

		public string Method
		{
			get { return method; }
		}
	}

	/// <summary>
	/// A fault answered by the server.
	/// </summary>
	public class XmlRpcFaultException : Exception
	{
		private int faultCode;
		private string faultString;

		public XmlRpcFaultException(int FaultCode, string FaultString)
			: base("Server returned a fault exception: [" + FaultCode + "] " + FaultString)
		{
			faultCode = FaultCode;
			faultString = FaultString;
		}

		public int FaultCode
		{
			get { return faultCode; }
		}

		public string FaultString
		{
			get { return faultString; }
		}
	}

	/// <summary>
	/// Base of a proxy class. A proxy method calls Invoke with its own name; the remote method name
	/// comes from its XmlRpcMethod attribute and the answer is converted to its return type.
	/// </summary>
	public class XmlRpcClientProtocol : System.ComponentModel.Component
	{
		private string url;

		public XmlRpcClientProtocol()
		{
			object[] attrs = GetType().GetCustomAttributes(typeof(XmlRpcUrlAttribute), true);
			url = attrs.Length > 0 ? ((XmlRpcUrlAttribute)attrs[0]).Uri : "";
		}

		public string Url
		{
			get { return url; }
			set { url = value; }
		}

		public object Invoke(string MethodName, params object[] Parameters)
		{
			MethodInfo method = GetType().GetMethod(MethodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			if (method == null)
				throw new ArgumentException("No method named " + MethodName + " on " + GetType().FullName, "MethodName");

			string remoteName = MethodName;
			object[] attrs = method.GetCustomAttributes(typeof(XmlRpcMethodAttribute), true);
			if (attrs.Length > 0 && ((XmlRpcMethodAttribute)attrs[0]).Method != "")
				remoteName = ((XmlRpcMethodAttribute)attrs[0]).Method;

			byte[] body = Encoding.UTF8.GetBytes(XmlRpcSerializer.SerializeRequest(remoteName, Parameters));

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "POST";
			request.ContentType = "text/xml";
			request.ContentLength = body.Length;
			using (Stream requestStream = request.GetRequestStream())
				requestStream.Write(body, 0, body.Length);

			string responseText;
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
				responseText = reader.ReadToEnd();

			object result = XmlRpcSerializer.DeserializeResponse(responseText);
			return XmlRpcSerializer.ConvertTo(result, method.ReturnType);
		}
	}

	/// <summary>
	/// Writes method calls and reads method responses.
	/// </summary>
	internal class XmlRpcSerializer
	{
		private XmlRpcSerializer() {}

		internal static string SerializeRequest(string methodName, object[] parameters)
		{
			StringWriter sw = new StringWriter(CultureInfo.InvariantCulture);
			XmlTextWriter writer = new XmlTextWriter(sw);
			writer.WriteRaw("<?xml version=\"1.0\"?>");
			writer.WriteStartElement("methodCall");
			writer.WriteElementString("methodName", methodName);
			writer.WriteStartElement("params");
			if (parameters != null)
			{
				foreach (object parameter in parameters)
				{
					writer.WriteStartElement("param");
					WriteValue(writer, parameter);
					writer.WriteEndElement();
				}
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.Flush();
			return sw.ToString();
		}

		private static void WriteValue(XmlTextWriter writer, object value)
		{
			writer.WriteStartElement("value");
			// A null value is written as an empty string, whether it is a parameter or a member
			// inside a struct or array. XML-RPC.NET instead rejects a null parameter with its
			// XmlRpcNullParameterException.
			if (value == null)
				writer.WriteElementString("string", "");
			else if (value is string)
				writer.WriteElementString("string", (string)value);
			else if (value is int || value is short || value is byte)
				writer.WriteElementString("i4", Convert.ToInt32(value).ToString(CultureInfo.InvariantCulture));
			else if (value is bool)
				writer.WriteElementString("boolean", (bool)value ? "1" : "0");
			else if (value is double || value is float || value is decimal)
				writer.WriteElementString("double", Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
			else if (value is DateTime)
				writer.WriteElementString("dateTime.iso8601", ((DateTime)value).ToString("yyyyMMdd'T'HH':'mm':'ss", CultureInfo.InvariantCulture));
			else if (value is byte[])
				writer.WriteElementString("base64", Convert.ToBase64String((byte[])value));
			else if (value is IDictionary)
			{
				writer.WriteStartElement("struct");
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					writer.WriteStartElement("member");
					writer.WriteElementString("name", entry.Key.ToString());
					WriteValue(writer, entry.Value);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			else if (value is IEnumerable)
			{
				writer.WriteStartElement("array");
				writer.WriteStartElement("data");
				foreach (object element in (IEnumerable)value)
					WriteValue(writer, element);
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			else
				throw new ArgumentException("Type not supported by XML-RPC: " + value.GetType().FullName);
			writer.WriteEndElement();
		}

		internal static object DeserializeResponse(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(xml);
			XmlElement root = doc.DocumentElement;
			if (root == null || root.Name != "methodResponse")
				throw new Exception("Response is not an XML-RPC methodResponse");

			XmlNode fault = root.SelectSingleNode("fault/value");
			if (fault != null)
			{
				XmlRpcStruct info = ReadValue((XmlElement)fault) as XmlRpcStruct;
				int code = info != null && info["faultCode"] != null ? Convert.ToInt32(info["faultCode"]) : 0;
				string text = info != null && info["faultString"] != null ? info["faultString"].ToString() : "";
				throw new XmlRpcFaultException(code, text);
			}

			XmlNode value = root.SelectSingleNode("params/param/value");
			if (value == null)
				return null;
			return ReadValue((XmlElement)value);
		}

		private static object ReadValue(XmlElement value)
		{
			XmlElement typed = null;
			foreach (XmlNode child in value.ChildNodes)
			{
				if (child is XmlElement)
				{
					typed = (XmlElement)child;
					break;
				}
			}

			// A value without a type element is a string.
			if (typed == null)
				return value.InnerText;

			string text = typed.InnerText;
			switch (typed.Name)
			{
				case "i4":
				case "int":
					return int.Parse(text.Trim(), CultureInfo.InvariantCulture);
				case "boolean":
					return text.Trim() == "1";
				case "double":
					return double.Parse(text.Trim(), CultureInfo.InvariantCulture);
				case "string":
					return text;
				case "dateTime.iso8601":
					return DateTime.ParseExact(text.Trim(), new string[] {"yyyyMMdd'T'HH':'mm':'ss", "yyyy-MM-dd'T'HH':'mm':'ss"}, CultureInfo.InvariantCulture, DateTimeStyles.None);
				case "base64":
					return Convert.FromBase64String(text.Trim());
				case "nil":
					return null;
				case "struct":
					XmlRpcStruct result = new XmlRpcStruct();
					foreach (XmlNode member in typed.SelectNodes("member"))
					{
						XmlNode name = member.SelectSingleNode("name");
						XmlNode memberValue = member.SelectSingleNode("value");
						if (name != null && memberValue != null)
							result[name.InnerText] = ReadValue((XmlElement)memberValue);
					}
					return result;
				case "array":
					ArrayList items = new ArrayList();
					foreach (XmlNode element in typed.SelectNodes("data/value"))
						items.Add(ReadValue((XmlElement)element));
					return items.ToArray();
				default:
					// An unrecognised type element raises a plain Exception in this stub.
					// XML-RPC.NET reports an invalid response with its own
					// XmlRpcInvalidXmlRpcException.
					throw new Exception("Unknown XML-RPC type: " + typed.Name);
			}
		}

		internal static object ConvertTo(object value, Type type)
		{
			if (type == typeof(void) || value == null || type.IsInstanceOfType(value))
				return value;

			if (type.IsArray && value is object[])
			{
				object[] source = (object[])value;
				Array target = Array.CreateInstance(type.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++)
					target.SetValue(ConvertTo(source[i], type.GetElementType()), i);
				return target;
			}

			if (type == typeof(XmlRpcStruct) && value is IDictionary)
			{
				XmlRpcStruct result = new XmlRpcStruct();
				foreach (DictionaryEntry entry in (IDictionary)value)
					result[entry.Key] = entry.Value;
				return result;
			}

			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
	}
}
