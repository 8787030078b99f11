/*
 * Holds a flat list of key/value Setting objects, each of which can own a nested
 * SettingsCollection, so together they form a tree that XmlSerializer writes to and reads from an
 * XML file. Contains, Remove and the indexer match keys exactly, while GetSetting walks a
 * slash-separated path case-insensitively and hands each step after the first to Setting.GetKey.
 * File errors are published and shown in a message box rather than thrown. The one exception is
 * ReadFromFile, which throws FileNotFoundException when the file does not exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace IxdaNix.Settings
{
	/// <summary>
	/// Encapsulates multiple Setting objects
	/// </summary>
	public class SettingsCollection
	{
		public SettingsCollection()
		{
			items = new ArrayList();
		}

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		#endregion

		public Setting Add(string key, Object value)
		{
			// The new Setting is returned even when a setting with that key already exists and
			// this one is not stored.
			Setting setting = new Setting(key, value);
			Add(setting);
			return setting;
		}

		public void Add(Setting setting)
		{
			// Duplicate keys are dropped silently; the comparison is case-sensitive, so "Left" and
			// "left" can both be stored.
			if (!Contains(setting.Key))
			{
				items.Add(setting);
			}
		}

		public void Clear()
		{
			items.Clear();
		}

		public void Remove(string key)
		{
			for (int i = 0; i < items.Count; i++)
			{
				Setting setting = (Setting) items[i];
				if (setting.Key == key)
				{
					// Only the first match is removed, which is enough because Add keeps keys
					// unique.
					items.RemoveAt(i);
					return;
				}
			}
		}

		/// <summary>
		/// Gets whether this setting exists in this collection
		/// </summary>
		public bool Contains(string key)
		{
			foreach (Setting setting in items)
			{
				if (setting.Key == key)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Gets the setting from this collection as specified by the hierarchical key
		/// </summary>
		public Setting GetSetting(String key)
		{
			
			string rootKey = key;
			
			// Example: "Toolbars/Main/Left" gives rootKey "toolbars" and key "Main/Left"; the root
			// is matched ignoring case, and Setting.GetKey then walks "Main" and then "Left" in
			// the subkeys.
			int index = key.IndexOf("/");
			if (index != -1)
			{
				rootKey = key.Substring(0, index).ToLower();
				key = key.Substring(index + 1);
			}

			// With no match for the root, null is returned rather than an exception.
			foreach(Setting setting in items)
			{
				if(setting.Key.ToLower() == rootKey.ToLower())
				{
					// A key with no "/" names the matched setting itself.
					if(index != -1 && key != "")
					{
						// still more steps
						return setting.GetKey(key);
					}
					else
					{
						return setting;
					}
				}
			}
			return null;
		}

		public Setting[] Items
		{
			get
			{
				// Returns a copy, so changing the array does not change the collection.
				Setting[] array = new Setting[items.Count];
				items.CopyTo(array);
				return array;
			}
			set
			{
				// Replaces the whole list; a null value throws when the loop enumerates it.
				items = new ArrayList();
				foreach (Setting s in value)
				{
					items.Add(s);
				}
			}
		}

		public Setting this[String key]
		{
			get
			{
				for (int i = 0; i < items.Count; i++)
				{
					Setting setting = (Setting) items[i];
					if (setting.Key == key)
					{
						return setting;
					}
				}
				return null;
			}
		}

		#region Settings File IO

		public static void WriteToFile(SettingsCollection settings, String filename)
		{
			try
			{
				DebugOutput("Saving IxdaNix settings");
				try
				{
					StringBuilder buffer = new StringBuilder();
					// Serializing into a StringWriter produces a UTF-16 declaration, which is
					// removed below before the text is written as UTF-8 bytes.
					System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(new StringWriter(buffer));
					writer.Formatting = System.Xml.Formatting.Indented;
					writer.Indentation = 4;
					writer.IndentChar = ' ';

					System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(SettingsCollection));
					serializer.Serialize(writer, settings);
					serializer = null;

					string bufferString = buffer.ToString();
					// Drops the encoding declaration, since the text is then written as UTF-8
					// rather than UTF-16, the encoding XML assumes when none is declared.
					bufferString = bufferString.Replace("encoding=\"utf-16\"", "");

					byte[] bytes = System.Text.Encoding.UTF8.GetBytes(bufferString);


					// FileMode.Create truncates an existing file, and FileShare.ReadWrite lets
					// other readers and writers keep it open meanwhile.
					using(FileStream fs = System.IO.File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
					{
						fs.Write(bytes, 0, bytes.Length);
					}
				}
				catch(Exception ex)
				{
					// A failed write leaves the caller unaware except through the published error
					// and the message box.
					Globals.PublishError(ex);
					string msg = "There was an error accessing the settings file. " + 
						Environment.NewLine + 
						"Although the file exists, it could not be opened.  This may be a " + 
						Environment.NewLine + 
						"problem with the file access permissions.  Please make sure that you " + 
						Environment.NewLine + 
						"have proper access permissions on the file '" + filename + "'r\n" + 
						Environment.NewLine + 
						"Error: " + ex.Message;
					System.Windows.Forms.MessageBox.Show(msg, "Error writing settings file");
				}
			}
			finally
			{
				DebugOutput("Closing settings file");
				GC.Collect();
			}
		}

		public static SettingsCollection ReadFromFile(String filename)
		{
			// This check sits outside the try, so a missing file is thrown to the caller without
			// the message box or the finally block.
			if(!System.IO.File.Exists(filename)) throw new FileNotFoundException();

			try
			{
				
				DebugOutput("Reading IxdaNix application settings");
				
				try
				{
					using(System.IO.FileStream fs = File.OpenRead(filename))
					{

						System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(SettingsCollection));
						SettingsCollection settings = (SettingsCollection) serializer.Deserialize(fs);
						serializer = null;
						return settings;
					}
				}
				catch(Exception ex)
				{
					Globals.PublishError(ex);

					string msg = "There was an error accessing the settings file. " + 
						Environment.NewLine + 
						"Although the file exists, it could not be opened.  This may be a " + 
						Environment.NewLine + 
						"problem with the file access permissions.  Please make sure that you " + 
						Environment.NewLine + 
						"have proper access permissions on the file '" + filename + "'r\n" + 
						Environment.NewLine + 
						"Error: " + ex.Message;
					System.Windows.Forms.MessageBox.Show(msg, "Error reading settings file");

					// On a read or parse failure the caller gets an empty collection, so it keeps
					// running with default settings.
					return new SettingsCollection();
				}

			}
			finally
			{
				DebugOutput("Closing settings file");
				GC.Collect();
			}
		}

		/// <summary>
		/// Has an empty body, so the progress messages above produce no output.
		/// </summary>
		private static void DebugOutput(String text)
		{
		}

		#endregion

		private ArrayList items;
	}

	public class Setting
	{
		#region member variables

		// xml properties
		private string key;
		private Object value;

		/// <summary>
		/// Child settings; GetKey walks these levels.
		/// </summary>
		private SettingsCollection subKeys;

		#endregion

		/// <summary>
		/// The parameterless constructor leaves subKeys null until SubKeys is assigned.
		/// </summary>
		public Setting()
		{
		}

		public Setting(String key, Object value)
		{
			this.key = key;
			this.value = value;
			subKeys = new SettingsCollection();
		}

		public String Key
		{
			get
			{
				return key;
			}
			set
			{
				key = value;
			}
		}

		public Object Value
		{
			get
			{
				return this.value;
			}
			set
			{
				this.value = value;
			}
		}

		public SettingsCollection SubKeys
		{
			get
			{
				return subKeys;
			}
			set
			{
				subKeys = value;
			}
		}

		/// <summary>
		/// gets a setting from a list of sub-level keys 
		/// </summary>
		private Setting GetKey(String[] keys)
		{
			Setting setting = this;
			// Each path element moves one level down; if any element has no match, the whole
			// lookup returns null.
			for (int i = 0; i < keys.Length; i++)
			{
				bool foundKey = false;
				foreach(Setting s in setting.SubKeys)
				{
					// Matching ignores case, as in SettingsCollection.GetSetting.
					if(s.key.ToLower() == keys[i].ToLower())
					{
						foundKey = true;
						setting = s;
						break;
					}
				}
				if(!foundKey)
				{
					return null;
				}
			}
			return setting;
		}

		/// <summary>
		/// Gets a setting from a hierarchical key list
		/// </summary>
		public Setting GetKey(String key)
		{
			// An empty path element, as in "Main//Left", becomes an empty key that must itself
			// match a subkey.
			String[] keys = key.Split('/');
			return GetKey(keys);
		}
	}
}
