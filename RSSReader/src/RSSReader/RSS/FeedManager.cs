using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;

namespace RSSReader.RSS
{
	/// <summary>
	/// Downloads feeds and keeps the feed cache: one RSS file per feed address in the RSSCache
	/// folder under the install folder, named from a hash of the lower-cased address (addresses
	/// are compared without regard to case throughout the reader).
	/// </summary>
	public class FeedManager
	{
		public delegate void RetrieveFeedAsyncCallback(RSSFeed feed, object tag);

		private static object cacheLock = new object();

		/// <summary>
		/// Raised by Stop; a download started before it never calls back.
		/// </summary>
		private static int generation = 0;

		private FeedManager()
		{
		}

		#region Cache

		private static string CacheFolder
		{
			get{ return Path.Combine(IxdaNix.Globals.InstallPath, "RSSCache"); }
		}

		private static string GetCacheFileName(string url)
		{
			byte[] hash;
			using (MD5 md5 = MD5.Create())
				hash = md5.ComputeHash(Encoding.UTF8.GetBytes(url.ToLower()));
			StringBuilder name = new StringBuilder();
			foreach (byte b in hash)
				name.Append(b.ToString("x2"));
			return Path.Combine(CacheFolder, name.ToString() + ".xml");
		}

		public static bool IsFeedCached(string url)
		{
			if (url == null || url == "")
				return false;
			lock (cacheLock)
				return File.Exists(GetCacheFileName(url));
		}

		/// <summary>
		/// The cached copy of a feed, or null when there is none or it cannot be read.
		/// </summary>
		public static RSSFeed GetCachedFeed(string url)
		{
			if (url == null || url == "")
				return null;
			lock (cacheLock)
			{
				string fileName = GetCacheFileName(url);
				if (!File.Exists(fileName))
					return null;
				try
				{
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.Load(fileName);
					RSSFeed feed = new RSSFeed();
					feed.ReadFromXml(doc.DocumentElement, url);
					return feed;
				}
				catch (Exception ex)
				{
					Debug.WriteLine("Cannot read the cached copy of " + url + ": " + ex.ToString());
					return null;
				}
			}
		}

		/// <summary>
		/// Writes the feed to the cache under its XmlUrl, replacing an earlier copy.
		/// </summary>
		public static void SaveFeed(RSSFeed feed)
		{
			if (feed == null || feed.XmlUrl == null || feed.XmlUrl == "")
				return;

			StringBuilder data = new StringBuilder();
			XmlTextWriter writer = XmlHelper.CreateXmlWriter(new StringWriter(data));
			feed.WriteToXml(writer);
			writer.Flush();

			lock (cacheLock)
			{
				Directory.CreateDirectory(CacheFolder);
				string fileName = GetCacheFileName(feed.XmlUrl);
				string tempName = fileName + ".tmp";
				using (StreamWriter sw = new StreamWriter(tempName, false, new UTF8Encoding(false)))
					sw.Write(data.ToString());
				if (File.Exists(fileName))
					File.Delete(fileName);
				File.Move(tempName, fileName);
			}
		}

		public static void DeleteFeedFromCache(string url)
		{
			if (url == null || url == "")
				return;
			lock (cacheLock)
			{
				string fileName = GetCacheFileName(url);
				if (File.Exists(fileName))
					File.Delete(fileName);
			}
		}

		#endregion

		#region Download

		/// <summary>
		/// Downloads and reads a feed through the reader's own HTTP request. Returns null when
		/// the address cannot be fetched or does not hold an RSS feed.
		/// </summary>
		public static RSSFeed RetrieveFeed(string url)
		{
			try
			{
				RSSReader.HTTP.WebRequest request = new RSSReader.HTTP.WebRequest();
				request.Url = url;
				request.eTag = "";
				RSSReader.HTTP.WebResponse response = request.GetResponse();
				if (response == null || response.StatusCode != HttpStatusCode.OK || response.Data == "")
					return null;

				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(response.Data);
				RSSFeed feed = new RSSFeed();
				feed.ReadFromXml(doc.DocumentElement, url);
				feed.LastRefresh = DateTime.Now;
				return feed;
			}
			catch (Exception ex)
			{
				Debug.WriteLine("Cannot retrieve the feed " + url + ": " + ex.ToString());
				return null;
			}
		}

		/// <summary>
		/// Downloads a feed on a pool thread and hands it (null on failure) with the tag to the
		/// callback: on the caller's thread when the caller has a synchronization context (a
		/// Windows Forms thread), otherwise on the pool thread.
		/// </summary>
		public static void RetrieveFeedAsync(string url, object tag, RetrieveFeedAsyncCallback callback)
		{
			AsyncRequest request = new AsyncRequest();
			request.Url = url;
			request.Tag = tag;
			request.Callback = callback;
			request.Context = SynchronizationContext.Current;
			request.Generation = generation;
			ThreadPool.QueueUserWorkItem(new WaitCallback(request.Run));
		}

		/// <summary>
		/// Stops background work: downloads under way no longer call back.
		/// </summary>
		public static void Stop()
		{
			Interlocked.Increment(ref generation);
		}

		private class AsyncRequest
		{
			public string Url;
			public object Tag;
			public RetrieveFeedAsyncCallback Callback;
			public SynchronizationContext Context;
			public int Generation;
			private RSSFeed feed;

			public void Run(object state)
			{
				feed = RetrieveFeed(Url);
				if (Callback == null || Generation != generation)
					return;
				if (Context != null)
					Context.Post(new SendOrPostCallback(Deliver), null);
				else
					Deliver(null);
			}

			private void Deliver(object state)
			{
				if (Generation != generation)
					return;
				try
				{
					Callback(feed, Tag);
				}
				catch (Exception ex)
				{
					Debug.WriteLine(ex.ToString());
				}
			}
		}

		#endregion
	}
}
