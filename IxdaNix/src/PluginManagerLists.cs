using System;
using System.IO;
using System.Reflection;
using System.Collections;
using IxdaNix.PluginInterface;

namespace IxdaNix
{
	namespace PluginManagerLists
	{
		//container class for an individual plugin
		public class Plugin : IComparable
		{
			//link to the parent collection
			private PluginList collection;

			// GUID in string form
			private string id;
			
			// Name of the plugin
			private string name;

			// Description of the plugin
			private string description;

			// Assembly 
			private string assemblyFile;

			// Assembly type name
			private string typeName;

			// Setting to indicate whether the plugin is loaded at startup
			private bool startup;

			//
			// Setting to indicate the load order.
			//
			private int order;

			// 
			// The loaded plugin instance.
			//
			private IIxdaNixPlugin instance = null;

			// make the default constructor invisible to outside objects
			private Plugin()
			{
			}

			//
			// Constructor, used for creating plugins directly from an object 
			// that implements the interface, such as the IxdaNix main plugin.
			//
			internal Plugin(IIxdaNixPlugin plugin)
			{
				// Wraps a live plugin object. startup is true, and order -1 makes PluginList.Add
				// assign the next position.
				this.id = plugin.ID;
				this.description = plugin.Description;
				this.name = plugin.Name;
				this.assemblyFile = plugin.GetType().Assembly.Location;
				this.typeName = plugin.GetType().FullName;
				this.startup = true;
				order = -1;

				// replace the application path with the shortcut, so it can be cleaned up and moved
				assemblyFile = assemblyFile.Replace("[ApplicationPath]\\", Globals.InstallPath);
			}//end constructor Plugin

			//
			// Constructor used to build any plugin object directly from the 
			// XML file, including any sub-plugins already contained within 
			// the XML that may not have been subsequently discovered.
			//
			internal Plugin(Properties properties) 
			{
				// Missing keys yield empty strings, LoadAtStartup false and LoadOrder 0.
				this.id = properties.GetProperty("ID", "");
				this.name = properties.GetProperty("Name", "");
				this.description = properties.GetProperty("Description", "");
				this.assemblyFile = properties.GetProperty("Assembly", "");
				this.typeName = properties.GetProperty("TypeName", "");
				this.startup = properties.GetProperty("LoadAtStartup", false);
				this.order = properties.GetProperty("LoadOrder", 0);

				// replace the application path with the shortcut, so it can be cleaned up and moved
				assemblyFile = assemblyFile.Replace("[ApplicationPath]\\", Globals.InstallPath);
			}

			//the contained plugin instance object
			internal IIxdaNixPlugin Instance
			{
				set
				{
					instance = value;
				}
				get
				{
					return instance;
				}
			}

			//our collection when we are not floating in the world..
			internal PluginList Collection
			{
				set
				{
					collection = value;
				}
				get
				{
					return collection;
				}
			}


			//
			// GUID of the plug-in.
			//
			public string ID 
			{
				get 
				{
					// While connected, ID, Name, Description, AssemblyFile and TypeName come from
					// the live instance. Otherwise they come from the stored fields.
					if (instance == null)
						return id;
					else
						return instance.ID;
				}
			}//end property ID

			//
			// Name of the plug-in.
			//
			public string Name 
			{
				get 
				{
					if (instance == null)
						return name;
					else
						return instance.Name;
				}
			}//end property Name
			//
			// Description of the plug-in
			//
			public string Description 
			{
				get 
				{
					if (instance == null)
						return description;
					else
						return instance.Description;
				}
			}//end property Description
			//
			// Assembly file name and path
			//
			public string AssemblyFile 
			{
				get 
				{
					if (instance == null)
						return assemblyFile;
					else
						return instance.GetType().Assembly.Location;
				}
			}//end property Assembly
			//
			// Assembly type
			//
			public string TypeName 
			{
				get 
				{
					if (instance == null)
						return typeName;
					else
						return instance.GetType().FullName;
				}
			}//end property TypeName

			//
			// Setting to indicate the whether this plug-in should 
			// be loaded during addin initializations, typically when
			// Visual Studio .NET is started.
			//
			public bool LoadAtStartup 
			{
				get 
				{
					return this.startup;
				}
				set 
				{  
					this.startup = value;
				}
			}

			//
			// Setting to indicate the loading order of this plugin
			//
			public int LoadOrder 
			{
				get 
				{
					// The system plugin always reports 0 and ignores assignments. It sorts ahead
					// of any plugin with a positive order, and ties with others at 0 are broken by
					// name.
					if (IsSystemPlugin)
						return 0;
					else
						return this.order;
				}
				set 
				{  
					if (!IsSystemPlugin)
						this.order = value;
				}
			}
	
			//
			// Setting to indicate if this is the internal IxdaNix plugin object
			//
			public bool IsSystemPlugin
			{
				get 
				{
					// Both the executing assembly's path and the fixed ID must match.
					if ((AssemblyFile == Assembly.GetExecutingAssembly().Location) && 
						(ID == "D0277BE0-3B4F-4f03-A980-ED8A7B79FCD0"))
						return true;
					else
						return false;
				}
			}

			//
			//Used for serializing the plugin to the provided XML Properties object
			//
			internal void WriteProperties(Properties properties)
			{
				// OldPath
				//  [install folder]\IxdaNix.Plugins.dll
				//
				// NewPath
				//  [ApplicationPath]\IxdaNix.Plugins.dll
				string asspath = assemblyFile.Replace(Globals.InstallPath, "[ApplicationPath]\\");

				//write each member to the passed Properties object
				properties.SetProperty("ID", id);
				properties.SetProperty("Name", name);
				properties.SetProperty("Description", description);
				// Paths under InstallPath are stored in relative form and expanded again on read.
				// For example, with InstallPath "C:\Tools\", "C:\Tools\A.dll" is saved as
				// "[ApplicationPath]\A.dll". Stored fields are written rather than instance
				// values, which Connect copies into the fields.
				properties.SetProperty("Assembly", asspath);
				properties.SetProperty("TypeName", typeName);
				properties.SetProperty("LoadAtStartup", startup);
				properties.SetProperty("LoadOrder", order);
			}//end method WriteProperties

			//
			//Compares two plugin objects for sorting
			//
			public int CompareTo(Object compare) 
			{
				//make sure the passed object is the same
				//base type.
				if (!(compare is Plugin))
					return 0;

				//determine if the items correspond
				Plugin comp = (Plugin)compare;
				// Sorts by LoadOrder, then by Name. For example, (2,"B"), (1,"Z"), (1,"A") sort as
				// A, Z, B. A non-Plugin argument compares as equal.
				if (this.LoadOrder != comp.LoadOrder)
					return this.LoadOrder.CompareTo(comp.LoadOrder);
				else
					return this.Name.CompareTo(comp.Name);
			}//end method CompareTo

			//
			//Creates an instance of the plugin type from the assembly file
			//
			internal static IIxdaNixPlugin CreateInstance(string assemblyFile, string typeName)
			{
				//load the assembly
				Assembly assembly = Assembly.LoadFrom(assemblyFile);
				if (assembly == null)
					throw new Exception("Unknown error loading assembly " + assemblyFile);

				//get a reference to the type element
				Type t = assembly.GetType(typeName, false, true);

				//if the type element is null, throw exception
				if(t == null) 
				{
					throw new Exception("The type '" + typeName + "' is not defined in assembly '" + assemblyFile + "'");
				}

				//
				//Instantiate an instance of the object
				//
				object obj = assembly.CreateInstance(typeName, true);
				if(obj == null) 
				{
					//
					// Unable to instantiate type
					//
					throw new Exception("The type '" + typeName + "' could not be instantiated");
				}

				//make sure the loaded type supports the IIxdaNixPlugin interface
				if(!(obj is IIxdaNixPlugin)) 
				{
					//
					// Type does not support the appropriate interface
					//
					throw new Exception("The type '" + typeName + "' does not support the IIxdaNixPlugin interface");
				}

				//pass back to the calling function
				return (IIxdaNixPlugin)obj;
			}//end method CreateInstance

			//
			//connect a plugin to IxdaNix
			//
			public void Connect()
			{
				// Calling Connect again while connected does nothing.
				if (this.instance != null)
					return;

				//load the plugin
				try 
				{
					IIxdaNixPlugin plugin = PluginManagerLists.Plugin.CreateInstance(this.assemblyFile, this.typeName);

					//connect the plugin
					try 
					{
						plugin.OnConnect();
					}
					catch (Exception eOnConnect)
					{
						Globals.PublishError(eOnConnect, "Error connecting plugin '" + this.Name + "'");
						// When OnConnect fails, the object is disconnected with Error and dropped,
						// so instance stays null and Connect can be retried. If OnDisconnect also
						// throws, the outer catch publishes that error.
						plugin.OnDisconnect(DisconnectMode.Error);
						return;
					}

					//store the plugin
					this.instance = plugin;
				}
				catch (Exception ex)
				{
					Globals.PublishError(ex, "Error loading plugin " + this.TypeName);
					return;
				}

				//update the plugin properties with the latest data
				id = this.instance.ID;
				name = this.instance.Name;
				description = this.instance.Description;
				this.assemblyFile = this.instance.GetType().Assembly.Location;
				this.typeName = this.instance.GetType().FullName;
			}

			//
			//Disconnects the plugin
			//
			public void Disconnect( DisconnectMode Mode )
			{
				//
				//make sure the plugin is valid
				//
				if (this.instance == null)
					return;

				// The finally clears instance even when OnDisconnect throws, so a plugin is never
				// disconnected twice.
				try 
				{
					//
					// Try to unhook event handlers
					//
					try 
					{
						//disconnect
						this.instance.OnDisconnect(Mode);
					}
					catch (Exception e) 
					{
						Globals.PublishError(new Exception("Error disconnecting plugin '" + this.TypeName + "'", e));
					}
				}
				finally 
				{
					//indicate no valid plugin
					this.instance = null;
				}
			}//end method Disconnect
		}//end class Plugin

		//
		// Collection of plugin objects
		//
		public class PluginList : ICollection 
		{
			//private list of items
			private ArrayList items = new ArrayList();
			
			//
			// Returns the number of Plugins in the collection
			//
			public int Count 
			{
				get 
				{
					return this.items.Count;
				}
			}
			
			//
			// Returns whether the object is sycronized
			//
			public bool IsSynchronized 
			{
				get 
				{
					return false;
				}
			}

			//
			// Wrapper method to access array copy
			//
			public void CopyTo(Array array, int index) 
			{
				this.items.CopyTo(array, index);
			}
	
			//
			// Returns the syncronization root array from the items collection
			//
			public Object SyncRoot 
			{
				get 
				{
					return this.items.SyncRoot;
				}
			}

			//
			// Returns the enumerated values from the items collection
			//
			public IEnumerator GetEnumerator() 
			{
				return this.items.GetEnumerator();
			}

			//
			// Returns whether the object is read-only from the items collection
			//
			internal bool IsReadOnly 
			{
				get 
				{
					return this.items.IsReadOnly;
				}
			}
			
			//
			// Default property returning the plugin at the specified index of 
			// the collection.
			//
			internal Plugin this[int index] 
			{
				get 
				{
					return (Plugin)this.items[index];
				}
			}

			//
			// Private method to find the specified plugin object by 
			// the provided GUID
			//
			private Plugin FindItem(string id) 
			{
				//search all items in the list
				foreach(Plugin item in items) 
				{
					//found the item, return it
					if(item.ID == id)
						return item;
				}

				//not found
				return null;
			}

			//
			// Returns a plugin object based on the scripted type name
			//
			public Plugin FindByType(string typeName) 
			{
				//force to lower case for comparison
				typeName = typeName.ToLower();

				//search all items in the list
				foreach(Plugin item in items) 
				{
					//found the item, return it
					if(item.TypeName.ToLower() == typeName)
						return item;
				}

				//not found
				return null;
			}

			//
			// Returns an individual plugin item from the PluginList
			// collection, based on it's GUID identification.
			//
			internal Plugin this[string id] 
			{
				get 
				{
					// Throws IndexOutOfRangeException when no plugin has the ID, so use
					// Contains(id) to test first.
					Plugin Item = FindItem(id);
					if(Item != null) 
					{
						return Item;
					}

					//throw exception if item not found
					throw new IndexOutOfRangeException();
				}
			}
			
			//
			// Method to add item to PluginList.
			//
			public void Add(Plugin item) 
			{
				//ignore pointless values..
				if (item.LoadOrder == -1)
					item.LoadOrder = this.items.Count;

				//set the collection parameter
				item.Collection = this;

				//add the item
				this.items.Add(item);
			}//end method Add

			//
			// Method to add a plug-in directly from an initialized object
			// that implements the IIxdaNixPlugin interface. This method
			// should only be invoked at add-in initialization for the built-in
			// IxdaNix plugin.
			//
			public void Add(IIxdaNixPlugin plugin) 
			{
				// The wrapped plugin has LoadOrder -1, so Add assigns the current count. With 4
				// items already present it gets 4.
				Add(new Plugin(plugin));
			}//end method Add

			//
			// Method to clear all items from the plugin collection
			//
			internal void Clear() 
			{
				items.Clear();
			}//end method Clear

			//
			// Method to remove a plugin from the PluginList
			//
			internal void Remove(string id) 
			{
				for(int i = 0; i < items.Count; i ++) 
				{
					if(this[i].ID == id) 
					{
						// Only the first plugin with the ID is removed.
						RemoveAt(i);
						return;
					}
				}
			}//end method Remove

			//
			// Method to remove a plugin from the PluginList, by type name
			//
			internal void RemoveType(string typeName) 
			{
				for(int i = 0; i < items.Count; i ++) 
				{
					if(this[i].TypeName.ToLower() == typeName.ToLower()) 
					{
						RemoveAt(i);
						return;
					}
				}
			}//end method RemoveType

			//
			// Method to remove a plugin from the PluginList
			//
			internal void Remove(Plugin item) 
			{
				Remove(item.ID);
			}//end method Remove

			//
			// Method to remove a plugin from the specified index
			//
			internal void RemoveAt(int index) 
			{
				//
				//Remove the item and re-sort
				//
				items.RemoveAt(index);
				// After removal the list is re-sorted and renumbered from 0, closing gaps. For
				// example, orders 0,1,3,7 become 0,1,2 after index 1 is removed. The system plugin
				// ignores the assignment and stays at 0.
				Sort();

				//
				//Loop through items and reset load order pointer
				//
				for(int i = 0; i < items.Count; i++) 
				{
					this[i].LoadOrder = i;
				}
			}//end method RemoveAt

			//
			// Method to determine whether the PluginList contains a 
			// specific item.
			//
			internal bool Contains(Plugin item) 
			{
				// Plugin does not override Equals, so this tests for the same object, not the same
				// ID.
				return this.items.Contains(item);
			}//end method Contains

			//
			// Method to test if a plugin with the provided type name is in the list
			//
			public bool ContainsType(string typeName) 
			{
				return (FindByType(typeName) != null) ? true : false;
			}

			//
			// Method to determine whether the PluginList contains a 
			// specific item.
			//
			internal bool Contains(string id) 
			{
				return (FindItem(id) != null) ? true : false;
			}//end method Contains

			//
			// Method to copy PluginList items to the provided
			// plugin list object
			//
			internal void CopyTo(PluginList list) 
			{
				//add each item to the target PluginList
				foreach(Plugin item in items) 
				{
					// The items are shared rather than copied. Add also points each item's
					// Collection at the target list.
					list.Add(item);
				}
			}//end method CopyTo

			//
			// Sorts collection by LoadOrder and then name.
			//
			public void Sort() 
			{
				items.Sort();
			}//end method Sort

			//
			// Removes any plugins that are in error from the plugins list
			//
			public void RemoveInvalid() 
			{
				for(int i = 0; i < items.Count; ) 
				{
					//
					// See if the assembly still physically exists
					//
					if(!File.Exists(this[i].AssemblyFile)) 
					{
						RemoveAt(i);
					}else{
						i++;
					}
				}
			}//end method RemoveInvalid

			//read the data from the application settings
			public void ReadSettings() 
			{
				//clear any existing items
				Clear();

				// A missing "PluginList" node gives a count of 0 and an empty list.
				Properties props = (Properties)Globals.Properties.GetProperty( "PluginList", new Properties() );
				int count = props.GetProperty( "Count", 0 );
				for(int i = 0; i < count; i ++) 
				{
					// A missing "PluginN" entry still produces a plugin, with empty fields and
					// LoadOrder 0.
					Properties pluginProp = (Properties)props.GetProperty("Plugin" + i, new Properties());
					Plugin plugin = new Plugin(pluginProp);
					Add(plugin);
				}

				//sort the collection
				Sort();
			}//end method ReadSettings
 
			//
			// Method to store plugin configuration in the application settings.
			//
			public void WriteSettings() 
			{
				//ensure items are sorted
				Sort();

				//the root plugin element
				Properties props = (Properties)Globals.Properties.GetProperty( "PluginList", new Properties() );
				// Clearing first removes stale "PluginN" keys when the list has shrunk. For
				// example, after going from 5 to 3, "Plugin3" and "Plugin4" are gone.
				props.Clear();
				// ReadSettings reads exactly Count entries, named Plugin0 to Plugin{Count-1}.
				props.SetProperty("Count", items.Count);
				
				for(int i = 0; i < items.Count; i ++) 
				{
					// Keys are numbered after the sort, so "Plugin0" is the first in load order.
					Plugin plugin = (Plugin)items[i];

					//create a Plugin node
					Properties pluginProp = new Properties();

					//save the plugin to the node
					plugin.WriteProperties(pluginProp);

					//save the node into the XML
					props.SetProperty("Plugin" + i, pluginProp);
				}
			}//end method WriteSettings
		}//end class PluginList
	}
}
