using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using IxdaNix.PluginInterface;
using IxdaNix.PluginManagerLists;

namespace IxdaNix
{
	// Container for the PluginManager, used to handle all management of plugin loading
	// unloading, discovery, commands, etc
	class PluginManager
	{
		// Singleton instance
		private static PluginManager activeInstance;

		//
		// Storage mechanism for the list of plug-ins.
		//
		private PluginList settings;

		//
		// Returns an instance of the plug-in manager. Uses a singleton 
		//  pattern to keeep only one instance of the class loaded in memory.
		//
		internal static PluginManager GetInstance()
		{
			// The first call constructs the manager, which runs Discovery.exe, waits for it and
			// loads plugins. That call blocks until all of this is done.
			if(activeInstance == null)
			{
				activeInstance = new PluginManager();
			}
			return activeInstance;
		}//end method GetInstance

		//clears the active instance pointer
		internal static void Dispose()
		{
			// Only the static reference is dropped and plugins are not disconnected here. A later
			// GetInstance builds a new manager and loads everything again; the dropped manager's
			// finalizer must not unload that new manager's toolbars.
			if(activeInstance != null)
				GC.SuppressFinalize(activeInstance);
			activeInstance = null;
		}//end method Dispose

		//
		// This method is used to load all registered and discoved plug-ins into
		// the IDE and initialize them. This also causes the menu to be built.
		//
		private PluginManager()
		{
			//show the output window
			Globals.OutputWindow.Activate();
			Globals.OutputWindow.WriteLine("IxdaNix loaded at " + DateTime.Now.ToLongTimeString());
			
			// Load the plugins.
			LoadPlugins();
		}

		//unload all plugins when the manager is released
		~PluginManager()
		{
			// Runs only when the collector finalizes this instance, and disconnects every
			// connected plugin with IDEShutdown.
			UnloadAll(DisconnectMode.IDEShutdown);
		}//end method ~PluginManager

		//
		//Load all plug-ins for the add-in.
		//
		private void LoadPlugins()
		{
			// The order matters. LoadPluginList re-reads the application settings after
			// Discovery.exe has exited, so whatever that process stored is picked up. Verification
			// runs before connecting, and saving comes last so that removals are persisted.
			try 
			{
				//discover all plugins in the DLL folder
				DiscoverPlugins();

				//load the previously loaded plugins from the XML file
				LoadPluginList();

				//verify that all the loaded plugin entries are in the current
				//plugin entry list (loaded from the previous discovery process).  
				//scrub any that are not.
				VerifyPluginList();

				// Connect each plug-in.
				foreach(Plugin plugin in this.settings)
					if(plugin.LoadAtStartup) 
					{
						// Connect publishes its own errors. Swallowing here keeps one failing
						// plugin from stopping the rest.
						try
						{
							//load the plugin
							plugin.Connect();
						}
						catch (Exception) {}
					}
    
				//save the plugin list
				SavePluginList();
			}
			catch (Exception ex)
				{ Globals.PublishError(ex); }
		}

		//
		//Verifies the list of current plug-ins by checking against
		//linked assemblies.  In case of error, or removal from 
		//assembly, it will remove the plug-in so other plug-ins
		//won't be affected.
		// 
		private void VerifyPluginList()
		{
			// The index advances only when the entry stays. ReadSettings has already sorted the
			// list, so the re-sort inside RemoveAt keeps the order, and i then points at the next
			// entry.
			for( int i = 0; i < this.settings.Count; )
			{
				Plugin plugin = settings[i];
				// Plugins not loaded at startup are kept without being checked.
				if (plugin.LoadAtStartup)
				{
					Globals.OutputWindow.WriteLine("Verifying plugin : " + plugin.Name);

					// Try creating an instance of the plugin object.
					// If it fails to load, remove it from the list..
					IIxdaNixPlugin curPlugin = null;
					try
					{
						// This instance is only a probe and is discarded. Connect creates its own
						// instance later. CreateInstance throws on every failure, so curPlugin
						// stays null only through the catch.
						curPlugin = PluginManagerLists.Plugin.CreateInstance(plugin.AssemblyFile, plugin.TypeName);
					}
					catch
					{
						Globals.OutputWindow.WriteLine("    Plugin " + plugin.Name + " failed to load and was removed from the list");
					}

					if (curPlugin == null)
					{
						//
						//the plugin could not be created, remove it
						//
						settings.RemoveAt(i);
					}
					else
					{
						//move on to the next plugin
						i++;
					}
				}//end if plugin.LoadAtStartup
				else
				{
					i++;
				}
			}//end for
		}

		//
		//Creates the instance of the plugin object and creates the 
		//necessary toolbar command buttons for any implemented 
		//DefinedCommand objects.
		//
		private IIxdaNixPlugin CreatePluginInstance(Type pluginType) 
		{
			try 
			{
				//
				//call the constructor of the plug-in object
				//
				return (IIxdaNixPlugin)pluginType.Assembly.CreateInstance(pluginType.FullName);
			}
			catch(MissingMethodException) 
			{
				//
				//unable to find a accessable default constructor for the plugin
				//
				Globals.PublishError(new Exception("Inaccessable default constructor: " + pluginType.FullName));
			}catch(Exception e)
			{
				Globals.PublishError(new Exception("Could not instantiate '" +
					pluginType.FullName + "' found in assembly " + pluginType.Assembly.Location + " :  " + e.Message));
			}

			//the plugin could not be created
			return null;
		}

		//
		//Performs a search of the specified assembly looking for the type 
		//that is the plugin
		//
		private void DiscoverAssemblyPlugins(string assemblyFile)
		{
			try 
			{
				//
				// Get the type that the plugin must implement 
				// from the system. This is the IIxdaNixPlugin
				// interface plus the .NET namespace and file name
				//
				string PluginTypeName = typeof(IIxdaNixPlugin).FullName;
				Assembly assy = null;

				//
				//load the assembly for reading
				//
				try 
				{
					// A file that cannot be loaded as an assembly is skipped without an error.
					assy = Assembly.LoadFrom(assemblyFile);
				}catch{return;}

				//
				//get an array of all the types contained withing the assembly
				//
				Type[] list = assy.GetExportedTypes();

				Type PluginType;
				IIxdaNixPlugin plugin;

				foreach(Type t in list)
				{
					// Search through the list of exported assemblies 
					// to discover the plugin type under the IDE
					if(t.IsClass)
					{
						// Check to see if this is a plugin type 
						PluginType = t.GetInterface(PluginTypeName, true);
        
						if(PluginType != null) 
						{
							// Duplicates are detected by type name, case-insensitively.
							if(!settings.ContainsType(t.FullName))
							{
								//create an instance of the plugin
								plugin = CreatePluginInstance(t);

								//
								// Add discovered plugin to list (if plugin not already in the list)
								//
								if(plugin != null)
								{
									// This goes through Add(IIxdaNixPlugin), so the entry is
									// marked LoadAtStartup and placed at the end of the load
									// order.
									settings.Add(plugin);
								}
							}
						}
					}
				}
			}
			catch(Exception e)
			{
				//
				// Exception thrown during plugin discovery
				//
				Globals.PublishError(e, "Error during plugin discovery process: " + e.Message);
			}
		}
		
		//
		//Searches the folder and its subfolders for plugin assemblies
		//
		private void DiscoverFolderAssemblies(string path)
		{
			Globals.OutputWindow.WriteLine("Discovering assemblies : " + path);
			
			//handle all DLLs in folder
			string[] DLLList = Directory.GetFiles(path,"*.dll");

			foreach(string file in DLLList)
				DiscoverAssemblyPlugins( file );

			//handle folders in folder
			string[] folderlist = Directory.GetDirectories(path, "*.*"); 

			foreach (string folder in folderlist)
				DiscoverFolderAssemblies(folder);
		}//end method DiscoverFolderAssemblies

		//
		//Discovers all the plugins by searching through installed directory for
		//DLL files.
		//
		private void DiscoverPlugins()
		{
			try 
			{
				// Search the associated folder for plugins
				Globals.OutputWindow.WriteLine("Searching for plugins in folder " + Globals.InstallPath);

				// Locate the discovery process
				string runprocess = Path.Combine(Globals.InstallPath, "Discovery.exe");

				// Verify the process exists
				if(!File.Exists(runprocess))
					throw new Exception("IxdaNix cannot launch the following application: " + runprocess);

				// Launch the synchronous discovery process
				Process p = new Process();

				// No events related to process monitoring
				p.EnableRaisingEvents = false;
				p.StartInfo.FileName = runprocess;
				p.Start();
    
				// Wait for it to finish
				p.WaitForExit();
			}
			catch(Exception ex)
			{
				//error
				MessageBox.Show("There was an error during the discovery process : " + ex.Message, 
					"Plugin Discovery");
			}
		}//end method DiscoverPlugins

		//load the list of plugins from the XML file
		private void LoadPluginList()
		{
			// A fresh list replaces any earlier one. The settings are re-read first so that the
			// list reflects what is currently stored.
			settings = new PluginList();
			Globals.ReadApplicationSettings();
			settings.ReadSettings();
		}//end method LoadPluginList

		//
		// Method to store plugin configuration in the application settings.
		//
		internal void SavePluginList()
		{
			// The list is written into the in-memory settings first, then the settings are
			// persisted. Reversing the two would save the old list.
			settings.WriteSettings();
			Globals.WriteApplicationSettings();
		}

		//
		// Method to release the plug-in manager and unhook all plug-ins.
		//
		internal void UnloadAll(DisconnectMode disconnectMode)
		{
			Toolbar.DisposeAll();

			foreach(Plugin plugin in this.settings) 
			{
				if(plugin.Instance != null)
				{
					// Errors are swallowed so that every remaining plugin still gets disconnected.
					try
					{
						//disconnect plugin
						plugin.Disconnect(disconnectMode);
					}catch{}
				}
			}
		}//end method UnloadAll

		// Gets the plug-ins available in the manager. This method is used 
		// for plug-ins which want to enumerate the plug-ins for 
		// interconnectivity purposes.
		//
		internal PluginList Plugins {
			get {
				return this.settings;
			}
		}//end property Plugins
	}//end class PluginManager
}
