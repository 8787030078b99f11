/*
 * Builds the plugin list by walking the install folder tree. It loads every .dll and adds an
 * instance of each exported class that implements IIxdaNixPlugin and is not already listed.
 * LoadPluginList must run first because it creates the list, and SavePluginList writes it back.
 */
using System;

using IxdaNix.PluginInterface;
using IxdaNix.PluginManagerLists;

namespace Discovery
{
	public class DiscoveryEngine
	{
		/// <summary>
		/// Null until LoadPluginList creates it.
		/// </summary>
		private PluginList settings;

		private IIxdaNixPlugin CreatePluginInstance(Type Plugin)
		{
			try
			{
				// Yields null if the type cannot be found by name; MissingMethodException signals
				// no accessible parameterless constructor.
				return (IIxdaNixPlugin)Plugin.Assembly.CreateInstance(Plugin.FullName);
			}
			catch (MissingMethodException)
			{
				Globals.PublishError(
					new Exception("Inaccessable default constructor: " + Plugin.FullName));
			}
			catch (Exception ex)
			{
				Globals.PublishError(
					new Exception("Could not instantiate '" + Plugin.FullName + "':  " + ex.Message));
			}

			return null;
		}

		private void DiscoverAssemblyPlugins(string assemblyFile)
		{
			try
			{
				string iface = typeof(IIxdaNixPlugin).FullName;

				System.Reflection.Assembly assembly = null;
				try
				{
					assembly = System.Reflection.Assembly.LoadFrom(assemblyFile);
				}
				catch
				{
					// Files that fail to load as assemblies, such as native DLLs, are skipped
					// without any report.
					return;
				}

				Type[] exports = assembly.GetExportedTypes();
				foreach (Type Plugin in exports)
				{
					if (Plugin.IsClass)
					{
						// Matches the interface by full name, ignoring case, rather than by Type
						// identity.
						Type uses_IxdaNix = Plugin.GetInterface(iface, true);
						if (uses_IxdaNix == null)
							continue;

						// Skips type names already in the list, so duplicate copies of an assembly
						// add nothing.
						if (settings.ContainsType(Plugin.FullName))
							continue;

						IIxdaNixPlugin rec = CreatePluginInstance(Plugin);
						if (rec == null)
							continue;

						settings.Add(rec);
					}
				}
			}
			catch (Exception err)
			{
				// Unlike the other handlers, this one also shows a message box.
				Globals.PublishError(err, "Error during plugin discovery process");
			}
		}

		private void DiscoverFolderAssemblies(string path)
		{
			try
			{
				string[] files = System.IO.Directory.GetFiles(path, "*.dll");
				System.Array.ForEach(files, delegate(string v) { DiscoverAssemblyPlugins(v); });

				string[] folders = System.IO.Directory.GetDirectories(path, "*.*");
				// Recurses into each subfolder; a failure inside one folder is reported there and
				// does not stop the rest.
				System.Array.ForEach(folders, delegate(string v) { DiscoverFolderAssemblies(v); });
			}
			catch (Exception err)
			{
				Globals.PublishError(err);
			}
		}

		internal void DiscoverPlugins()
		{
			try
			{
				DiscoverFolderAssemblies(Globals.InstallPath);
				settings.RemoveInvalid();
				settings.Sort();
			}
			catch (Exception err)
			{
				Globals.PublishError(err);
			}
		}



		internal void LoadPluginList()
		{
			try
			{
				Globals.ReadApplicationSettings();
				settings = new PluginList();
				settings.ReadSettings();
			}
			catch (Exception err)
			{
				Globals.PublishError(err);
			}
		}

		internal void SavePluginList()
		{
			try
			{
				settings.WriteSettings();
				Globals.WriteApplicationSettings();
			}
			catch (Exception err)
			{
				Globals.PublishError(err);
			}
		}
	}
}
