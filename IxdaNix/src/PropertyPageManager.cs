/*
 * Keeps a registry of property pages keyed by section and heading, and gives each page its own
 * settings node inside the "PropertyPageManager" entry of the global properties. Pages register
 * themselves, the admin dialog reads them back as sorted sections and sorted pages, and the
 * settings file is written only when that dialog closes with OK. The single instance is created
 * lazily and loads its properties in the constructor, before any page can ask for them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace IxdaNix
{
	/// <summary>
	/// Owns a collection of PropertyPageBase derived classes
	/// </summary>
	public class PropertyPageManager
	{
		private static PropertyPageManager instance;

		private Hashtable propertyPages;
		private IProperties properties;

		public static PropertyPageManager GetInstance()
		{
			if(instance == null)
			{
				instance = new PropertyPageManager();
			}

			return instance;
		}

		private PropertyPageManager()
		{
			propertyPages = new Hashtable();
			LoadProperties();
		}

		private void LoadProperties()
		{
			properties = (IProperties) Globals.Properties.GetProperty("PropertyPageManager", new IxdaNix.Properties());
		}

		private void SaveProperties()
		{
			Globals.WriteApplicationSettings();
		}

		internal void Clear()
		{
			propertyPages.Clear();
		}

		public void RegisterPropertyPage(PropertyPageBase PropertyPage)
		{
			// The key "Section / Heading" must be unique: Hashtable.Add throws ArgumentException
			// if a page with the same section and heading is already registered.
			string key = PropertyPage.Section + " / " + PropertyPage.Heading;
			
			propertyPages.Add(key, PropertyPage);
		}

		public void UnRegisterPropertyPage(PropertyPageBase PropertyPage)
		{
			string key = PropertyPage.Section + " / " + PropertyPage.Heading;

			propertyPages.Remove(key);
		}

		public IProperties GetPageProperties(PropertyPageBase page)
		{
			// Two-level lookup, section first and then heading, with an empty Properties passed as
			// the fallback at each level.
			Properties SectionProperties = (Properties)properties.GetProperty(page.Section, new Properties());
			return (Properties)SectionProperties.GetProperty(page.Heading, new Properties());
		}

		internal ArrayList GetSections()
		{
			ArrayList names = new ArrayList();
			PropertyPageBase page;
			foreach(string key in propertyPages.Keys)
			{
				page = (PropertyPageBase)propertyPages[key];
				if(!names.Contains(page.Section))
				{
					names.Add(page.Section);
				}
			}
			names.Sort();
			return names;
		}

		internal System.Collections.ArrayList GetSectionPages(string Section)
		{
			ArrayList names = new ArrayList();
			PropertyPageBase page;
			foreach(string key in propertyPages.Keys)
			{
				page = (PropertyPageBase)propertyPages[key];
				// Example: with "Editor / Fonts", "Editor / Colors" and "General / Paths"
				// registered, "Editor" yields the Colors page and then Fonts, each fetched by
				// rebuilding its key from the sorted heading.
				if(page.Section == Section && !names.Contains(page.Heading))
				{
					names.Add(page.Heading);
				}
			}
			names.Sort();
			ArrayList pages = new ArrayList();
			foreach(string name in names)
			{
				string pagekey = Section + " / " + name;
				page = (PropertyPageBase)propertyPages[pagekey];
				pages.Add(page);
			}
			return pages;
		}

		internal void ShowAdminUI()
		{
			try
			{
				PropertyPageUI ui = new PropertyPageUI();
				
				DialogResult result = ui.ShowDialog();
				ui.Dispose();
				// Any exception from the dialog is published, not thrown to the caller.
				if(result == DialogResult.OK)
				{
					SaveProperties();
				}
			}
			catch(Exception ex)
			{
				Globals.PublishError(ex);
			}
		}
	}
}
