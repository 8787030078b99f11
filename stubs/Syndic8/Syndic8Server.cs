// Stand-in for the Syndic8 feed directory web service: a small XML-RPC server on loopback that
// answers syndic8.FindFeeds and syndic8.GetFeedInfo from a local list of feeds (an OPML file:
// every outline with an xmlUrl is a feed; title, htmlUrl, description and an optional status
// attribute give its fields, and feeds are numbered from 1 in file order).
//   mono Syndic8.exe http://127.0.0.1:8731/ feeds.opml
// The RSS Reader points at it through its Syndic8 URL setting.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace Syndic8
{
	public class Syndic8Server
	{
		private HttpListener listener;
		private Thread worker;
		private ArrayList feeds;

		/// <summary>
		/// Prefix is an HttpListener prefix on loopback, e.g. http://127.0.0.1:8731/.
		/// </summary>
		public Syndic8Server(string Prefix, string FeedListFile)
		{
			Uri uri = new Uri(Prefix);
			if (!uri.IsLoopback)
				throw new ArgumentException("The Syndic8 stand-in listens on loopback only", "Prefix");
			feeds = LoadFeeds(FeedListFile);
			listener = new HttpListener();
			listener.Prefixes.Add(Prefix);
		}

		public int FeedCount
		{
			get { return feeds.Count; }
		}

		public void Start()
		{
			listener.Start();
			worker = new Thread(new ThreadStart(Serve));
			worker.IsBackground = true;
			worker.Name = "Syndic8 stand-in";
			worker.Start();
		}

		public void Stop()
		{
			try { listener.Stop(); } catch (Exception) {}
			try { listener.Close(); } catch (Exception) {}
		}

		private static ArrayList LoadFeeds(string fileName)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(fileName);
			ArrayList list = new ArrayList();
			foreach (XmlElement outline in doc.SelectNodes("//outline[@xmlUrl]"))
			{
				Hashtable feed = new Hashtable();
				feed["feedid"] = list.Count + 1;
				feed["sitename"] = outline.GetAttribute("title");
				feed["siteurl"] = outline.GetAttribute("htmlUrl");
				feed["dataurl"] = outline.GetAttribute("xmlUrl");
				feed["description"] = outline.GetAttribute("description");
				feed["status"] = outline.HasAttribute("status") ? outline.GetAttribute("status") : "Syndicated";
				list.Add(feed);
			}
			return list;
		}

		private void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}

				string answer;
				try
				{
					string body;
					using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
						body = reader.ReadToEnd();
					answer = Answer(body);
				}
				catch (Exception ex)
				{
					answer = Fault(1, ex.Message);
				}

				try
				{
					byte[] data = Encoding.UTF8.GetBytes(answer);
					context.Response.ContentType = "text/xml";
					context.Response.ContentLength64 = data.Length;
					context.Response.OutputStream.Write(data, 0, data.Length);
					context.Response.OutputStream.Close();
				}
				catch (Exception)
				{
				}
			}
		}

		#region Calls

		internal string Answer(string request)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(request);
			XmlNode name = doc.SelectSingleNode("/methodCall/methodName");
			if (name == null)
				return Fault(2, "Not an XML-RPC method call");

			ArrayList args = new ArrayList();
			foreach (XmlElement value in doc.SelectNodes("/methodCall/params/param/value"))
				args.Add(ReadValue(value));

			switch (name.InnerText.Trim())
			{
				case "syndic8.FindFeeds":
					return Response(FindFeeds(args));
				case "syndic8.GetFeedInfo":
					return Response(GetFeedInfo(args));
				default:
					// Only these two method names get an answer. Any other call the Syndic8
					// directory service offers comes back as XML-RPC fault 3, "Unknown method".
					return Fault(3, "Unknown method " + name.InnerText);
			}
		}

		/// <summary>
		/// FindFeeds(pattern, sortField, limit): the ids of the feeds whose name, description or
		/// addresses contain the pattern (any case), sorted by the field, at most limit of them.
		/// </summary>
		private object FindFeeds(ArrayList args)
		{
			string pattern = args.Count > 0 ? Convert.ToString(args[0]).ToLower() : "";
			string sortField = args.Count > 1 ? Convert.ToString(args[1]) : "feedid";
			int limit = args.Count > 2 ? Convert.ToInt32(args[2]) : int.MaxValue;

			ArrayList found = new ArrayList();
			foreach (Hashtable feed in feeds)
			{
				string text = (feed["sitename"] + "\n" + feed["description"] + "\n" + feed["siteurl"] + "\n" + feed["dataurl"]).ToLower();
				if (text.IndexOf(pattern) >= 0)
					found.Add(feed);
			}
			found.Sort(new FieldComparer(sortField));

			ArrayList ids = new ArrayList();
			foreach (Hashtable feed in found)
			{
				if (ids.Count >= limit)
					break;
				ids.Add(feed["feedid"]);
			}
			return ids;
		}

		/// <summary>
		/// GetFeedInfo(ids): one struct per known id, in the order asked.
		/// </summary>
		private object GetFeedInfo(ArrayList args)
		{
			ArrayList result = new ArrayList();
			if (args.Count == 0 || !(args[0] is ArrayList))
				return result;
			foreach (object id in (ArrayList)args[0])
			{
				int index = Convert.ToInt32(id) - 1;
				if (index >= 0 && index < feeds.Count)
					result.Add(feeds[index]);
			}
			return result;
		}

		private class FieldComparer : IComparer
		{
			private string field;

			public FieldComparer(string Field)
			{
				field = Field;
			}

			public int Compare(object x, object y)
			{
				object a = ((Hashtable)x)[field];
				object b = ((Hashtable)y)[field];
				if (a is int && b is int)
					return ((int)a).CompareTo((int)b);
				return string.Compare(Convert.ToString(a), Convert.ToString(b), true, CultureInfo.InvariantCulture);
			}
		}

		#endregion

		#region XML-RPC

		private static object ReadValue(XmlElement value)
		{
			XmlElement typed = null;
			foreach (XmlNode child in value.ChildNodes)
				if (child is XmlElement) { typed = (XmlElement)child; break; }
			if (typed == null)
				return value.InnerText;

			switch (typed.Name)
			{
				case "i4":
				case "int":
					return int.Parse(typed.InnerText.Trim(), CultureInfo.InvariantCulture);
				case "boolean":
					return typed.InnerText.Trim() == "1";
				case "double":
					return double.Parse(typed.InnerText.Trim(), CultureInfo.InvariantCulture);
				case "array":
					ArrayList items = new ArrayList();
					foreach (XmlElement element in typed.SelectNodes("data/value"))
						items.Add(ReadValue(element));
					return items;
				case "struct":
					Hashtable members = new Hashtable();
					foreach (XmlElement member in typed.SelectNodes("member"))
						members[member.SelectSingleNode("name").InnerText] = ReadValue((XmlElement)member.SelectSingleNode("value"));
					return members;
				default:
					return typed.InnerText;
			}
		}

		private static void WriteValue(XmlTextWriter writer, object value)
		{
			writer.WriteStartElement("value");
			if (value is int)
				writer.WriteElementString("int", ((int)value).ToString(CultureInfo.InvariantCulture));
			else if (value is Hashtable)
			{
				writer.WriteStartElement("struct");
				foreach (DictionaryEntry entry in (Hashtable)value)
				{
					writer.WriteStartElement("member");
					writer.WriteElementString("name", entry.Key.ToString());
					WriteValue(writer, entry.Value);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			else if (value is ArrayList)
			{
				writer.WriteStartElement("array");
				writer.WriteStartElement("data");
				foreach (object element in (ArrayList)value)
					WriteValue(writer, element);
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			else
				writer.WriteElementString("string", Convert.ToString(value));
			writer.WriteEndElement();
		}

		private static string Response(object value)
		{
			StringWriter sw = new StringWriter(CultureInfo.InvariantCulture);
			XmlTextWriter writer = new XmlTextWriter(sw);
			writer.WriteRaw("<?xml version=\"1.0\"?>");
			writer.WriteStartElement("methodResponse");
			writer.WriteStartElement("params");
			writer.WriteStartElement("param");
			WriteValue(writer, value);
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.Flush();
			return sw.ToString();
		}

		private static string Fault(int code, string message)
		{
			Hashtable fault = new Hashtable();
			fault["faultCode"] = code;
			fault["faultString"] = message;
			StringWriter sw = new StringWriter(CultureInfo.InvariantCulture);
			XmlTextWriter writer = new XmlTextWriter(sw);
			writer.WriteRaw("<?xml version=\"1.0\"?>");
			writer.WriteStartElement("methodResponse");
			writer.WriteStartElement("fault");
			WriteValue(writer, fault);
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.Flush();
			return sw.ToString();
		}

		#endregion

		public static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: Syndic8.exe http://127.0.0.1:PORT/ FEEDLIST.opml");
				return 2;
			}
			Syndic8Server server = new Syndic8Server(args[0], args[1]);
			server.Start();
			Console.WriteLine("Syndic8 stand-in on " + args[0] + " with " + server.FeedCount + " feeds");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
