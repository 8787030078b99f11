/*
 * Adds a Google toolbar button to the host and searches the web for the editor's selected text, or
 * for keywords entered in the EnterSearchText dialog when nothing is selected. Searches are kept
 * in the static mruList, newest first. OnConnect loads that list from the application settings,
 * and each search saves it back, capped at 25 entries. Each search starts Internet Explorer on a
 * Google query URL built from the URL-encoded keywords.
 */
using System;
using System.IO;
using IxdaNix;
using System.Drawing;
using System.Diagnostics;
using System.Collections;
using IxdaNix.DataStructures;
using Web = System.Web;
using IxdaNix.PluginInterface;
using IxdaNix.DOM;

namespace GooglePlugin
{
	[Plugin("IxdaNix.Plugins.GooglePlugin", "Google Search Plugin", "Allows the developer to search on Google for text that is selected in the source code editor")]
	public class GooglePlugin : IIxdaNixPlugin
	{
		private Toolbar		toolbar;
		private ToolbarButton cmdRun;

		/// <summary>
		/// Shared with the dialog as its list of earlier searches, and must be loaded by OnConnect
		/// before any search adds to it.
		/// </summary>
		internal static ArrayList mruList;

		private Image GetIcon()
		{
			Type type = typeof(GooglePlugin);
			using(Stream stream = type.Assembly.GetManifestResourceStream(type.Namespace + ".GoogleIcon.png"))
			{
				// An image read from a stream needs the stream for its lifetime; the copy doesn't.
				using(Image image = Image.FromStream(stream))
					return new Bitmap(image);
			}
		}

		#region IIxdaNixPlugin Members
		public string Name
		{
			get { return "Google Search Plugin"; }
		}

		public string ID
		{
			get { return "IxdaNix.Plugins.GooglePlugin"; }
		}
		public string Description
		{
			get { return "Allows the developer to search on Google for text that is selected in the source code editor"; }
		}

		public void OnConnect()
		{
			toolbar = new Toolbar("IxdaNix");
			cmdRun = (ToolbarButton)toolbar.Controls.Add(ControlType.Button, "Google");
			cmdRun.Caption = "Google";
            cmdRun.Tooltip = "Search Google";
			cmdRun.ButtonStyle = ButtonStyle.Icon;
			cmdRun.Picture = GetIcon();
            cmdRun.Click += new EventHandler(cmdRun_Click);

            ReadMRUList();
		}

		public void OnDisconnect(DisconnectMode disconnectMode)
		{
			if (toolbar != null)
			{
				toolbar.Dispose();
				toolbar = null;
			}
		}
		#endregion

		void cmdRun_Click(object sender, EventArgs e)
		{
            string keywords = "";
            TextSelection selection = Globals.ActiveSelection;
            // A selection holding only whitespace counts as none and opens the dialog instead.
            if (selection != null && selection.Text.Trim() != "")
                keywords = selection.Text.Trim();
            else
            {
                keywords = EnterSearchText.GetKeywords(mruList);
            }
            PerformSearch(keywords);
        }

        private void ReadMRUList()
        {
            mruList = new ArrayList();
            // Stored as a nested property set that holds Count and one entry for each index, under
            // the keys "0", "1" and so on.
            Properties mru = (Properties) Globals.Properties.GetProperty("IxdaNix.Plugins.Google.MRU", new Properties());
            int count = mru.GetProperty("Count", 0);
            for (int i = 0; i < count; i++)
            {
                string s = mru.GetProperty(i.ToString(), "");
                // Empty entries are skipped, so the list can end up shorter than Count.
                if (s != "")
                    mruList.Add(s);
            }
        }

        private void SaveMRUList()
        {
            // Drops the oldest entries from the end; for example, when a 26th search is inserted
            // at the front, the last entry is removed.
            while (mruList.Count > 25)
                mruList.RemoveAt(mruList.Count - 1);

            Properties mru = new Properties();
            mru.SetProperty("Count", mruList.Count);
            for (int i = 0; i < mruList.Count; i++)
                mru.SetProperty(i.ToString(), (string)mruList[i]);

            Globals.Properties.SetProperty("IxdaNix.Plugins.Google.MRU", mru);
            Globals.WriteApplicationSettings();
        }

        private void AddToMRUList(string keywords)
        {
            mruList.Insert(0, keywords.Trim());
            SaveMRUList();
        }

        public void PerformSearch(string keywords)
        {
            // The dialog returns an empty string on Cancel or when nothing is typed, so no entry
            // is recorded and no browser is started.
            if (keywords == "")
                return;

            AddToMRUList(keywords);
            // Encodes spaces as '+' and escapes reserved characters, so "a b&c" becomes "a+b%26c"
            // in the q parameter.
            string args = Web.HttpUtility.UrlEncode(keywords);

            string url = string.Format("http://www.google.com/search?hl=en&ie=UTF-8&q={0}", args);

            Process process = new Process();
            process.StartInfo.FileName = "iexplore.exe";
            process.StartInfo.Arguments = url;
            process.Start();
        }

	}
}
