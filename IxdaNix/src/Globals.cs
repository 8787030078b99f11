/*
 * Globals is a static hub for the add-in. It holds the DTE application and add-in instance that
 * Initialize stores once, and a PropertyService of settings read from IxdaNix.xml under
 * InstallPath. It also creates an output pane and a shared SQL connection on demand.
 * ActiveConnection calls OpenDatabaseConnection, which reads ActiveConnectionString; that property
 * tests the stored string with TestConnectionString and may prompt the user through message boxes
 * and ConnectionManager. Shutdown reverses Initialize: it unloads plugins, writes the settings
 * back, then disposes the IDE wrappers and the DOM solution.
 */
using System;
using EnvDTE;
using System.Data;
using SqlObjects;
using System.Windows.Forms;
using Microsoft.Win32;
using IxdaNix.IDE;
using System.Diagnostics;
using System.IO;
using IxdaNix.DOM;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Extensibility;
using System.Security;
using System.Security.Cryptography;
using System.Data.SqlClient;

namespace IxdaNix
{
	public class Globals
	{
		public static void ExecuteDTECommand(string CommandName, string CommandArgs)
		{
			application.ExecuteCommand(CommandName, CommandArgs);
		}
		
		public static void PublishError(Exception err)
		{
			ExceptionManager.Publish(err);
		}
		
		public static void PublishError(Exception err, string MessageBoxTitle)
		{
			PublishError(err);
			
			System.Windows.Forms.MessageBox.Show(err.Message, MessageBoxTitle);
		}
		
		/// <summary>
		/// Runs before any Globals member is first used, so Properties holds the file's settings
		/// even before Initialize. Read errors are published rather than thrown.
		/// </summary>
		static Globals()
		{
			ReadApplicationSettings();
		}
		
		private Globals()
		{
		}

		internal static void Initialize(_DTE application, AddIn instance)
		{
			// Repeated calls do nothing until Shutdown clears the flag.
			if(isInitialized == false)
			{
				isInitialized = true;
			
				Globals.application = application;				
				Globals.addInInstance = instance;
				
				// The returned instance is discarded; the call is made only for its effect.
				IxdaNix.DOM.Solution.GetInstance();
				ReadApplicationSettings();
				// Shutdown stops the keyboard hook; shortcut keys registered before work again.
				UserInput.LocalKeyboardHook.GetInstance();
			}
		}
		
		internal static void Shutdown(IxdaNix.PluginInterface.DisconnectMode mode)
		{
			try
			{
				if(isInitialized)
				{
					// The flag is cleared first, so a second Shutdown skips the teardown and a
					// later Initialize can run again.
					isInitialized = false;
					
					// Each step has its own empty catch so one failure does not stop the rest.
					// Settings are written only after plugins unload.
					try{ PluginManager.GetInstance().UnloadAll(mode); }catch{}
					try{ PluginManager.Dispose(); }catch{}
					try{ WriteApplicationSettings(); }catch{}
					try{ PropertyPageManager.GetInstance().Clear(); }catch{}				
					try{ UserInput.LocalKeyboardHook.Dispose(); }catch{}
					try{ Toolbar.DisposeAll(); }catch{}
					try{ IxdaNix.IDE.Toolwindow.DisposeAll(); }catch{}
					try{ IxdaNix.IDE.Debugger.Dispose(); }catch{}
					try{ DOM.Solution.Dispose(); }catch{}
				}
			}
			catch(Exception err)
			{
				PublishError(err);
			}
		}

		public static void ReadApplicationSettings()
		{
			try
			{
				// A new service replaces the old one before the read, so a failed read leaves the
				// new, unfilled service in place.
				properties = new PropertyService();			
				
				properties.ReadFromFile(InstallPath + "IxdaNix.xml");
			}
			catch(Exception err)
			{
				PublishError(err);
			}
		}

		public static void WriteApplicationSettings()
		{
			try
			{
				properties.WriteToFile(InstallPath + "IxdaNix.xml");
			}
			catch(Exception err)
			{
				PublishError(err);
			}
		}

		internal static bool TestConnectionString(string connectionString)
		{
			try
			{
				// Only the empty string returns false silently. Every other failure below shows a
				// message box.
				if(connectionString =="")
					return false;

				IDataReader DR = null;
				try
				{
					// Reading one row proves the connection works. If no row comes back, an
					// exception is thrown, which the outer catch shows.
					DR = SqlHelper.ExecuteReader(connectionString, CommandType.Text, "SELECT TOP 1 id FROM SysObjects");
				
					if(DR.Read())
						return true;
					else
						throw new Exception("There was an unknown error retrieving data from the database.");
				}
				finally
				{
					// The reader is closed in finally, before the outer catch shows any message.
					if(DR != null) DR.Close();
				}
			}
			catch(Exception err)
			{
				MessageBox.Show(err.Message, "Error connecting to the database");
			}
			return false;
		}

		public static string ActiveConnectionString
		{
			get
			{
				string connectionString = "";
				// Each get re-tests the stored string against the database. A failing string is
				// cleared in memory only; it is written to the file just after a new one is
				// chosen.
				if(Globals.Properties.GetProperty("ConnectionString", "") != "")
				{
					connectionString = Globals.Properties.GetProperty("ConnectionString", "");
					if(TestConnectionString(connectionString))
						return connectionString;
					else
						Globals.Properties.SetProperty("ConnectionString", "");
				}

				string message = "The shared database connection information has not been set or is no longer valid.  Do you wish to set it now?";
				
				// Answering No returns "" without prompting again.
				if(MessageBox.Show(message, "Shared database connection info not defined", MessageBoxButtons.YesNo) == DialogResult.No)
					return "";
				
				ConnectionProfile profile;
				// Keeps prompting until a chosen profile passes the test; each failed test shows
				// its message box first. Cancelling, or a profile whose ToString is empty, returns
				// "".
				do
				{
					profile = ConnectionManager.SelectConnection();
					if(profile == null)
						return "";
					
					string test = profile.ToString();
					if(test == "")
						return "";
					else
						connectionString = test;
				}
				while(TestConnectionString(connectionString) == false);

				// Only a tested string is stored, and the file is written at once.
				Globals.Properties.SetProperty("ConnectionString", connectionString);
				WriteApplicationSettings();
				
				return connectionString;
			}
		}

		private static SqlConnection activeConnection = null;
		public static SqlConnection ActiveConnection
		{
			get
			{
				// A null result is not cached, so the next get tries again and may prompt the user
				// again.
				if(activeConnection == null)
					activeConnection = OpenDatabaseConnection();

				return activeConnection;
			}
		}

		internal static SqlConnection OpenDatabaseConnection()
		{
			SqlConnection conn = null;
			try
			{
				string connectionString = ActiveConnectionString;
				// An empty string means the user declined or cancelled, so null is returned
				// without publishing an error.
				if(connectionString == "")
					return null;

				conn = new SqlConnection(connectionString);
				conn.Open();
			}
			catch(Exception err)
			{
				// An open failure is published and null is returned.
				PublishError(err);
				conn = null;
			}

			return conn;
		}

		internal static _DTE Application
		{
			get { return application; }
		}
		
		public static _DTE IDE
		{
			get { return application; }
		}
		
		internal static AddIn AddInInstance
		{
			get { return addInInstance; }
		}
		
		internal static bool IsInitialized
		{
			get { return isInitialized; }
		}
		
		public static IxdaNix.IDE.OutputWindowPane OutputWindow
		{
			get
			{
				try
				{
					// Before Initialize the Empty pane is handed out. The first get after
					// Initialize replaces it with a real "IxdaNix" pane, and any failure falls
					// back to Empty.
					if(outputWindow == null || outputWindow == IxdaNix.IDE.OutputWindowPane.Empty)
					{
						if(IsInitialized == false)
							outputWindow = IxdaNix.IDE.OutputWindowPane.Empty;
						else
						{
							IxdaNix.IDE.OutputWindow win = IxdaNix.IDE.OutputWindow.GetInstance();
							outputWindow = win.OutputWindowPanes.Add("IxdaNix");
						}
					}
				}
				catch
				{
					outputWindow = IxdaNix.IDE.OutputWindowPane.Empty;					
				}
				
				return outputWindow;
			}
		}
		
		public static IxdaNix.DOM.Document ActiveDocument
		{
			get
			{
				try
				{
					if(application.ActiveDocument != null)
						return IxdaNix.DOM.Document.GetInstance(application.ActiveDocument);
				}
				catch{}
				return null;
			}
		}
		
		public static IxdaNix.DOM.TextSelection ActiveSelection
		{
			get
			{
				CodeFile file = IxdaNix.DOM.Solution.GetInstance().ActiveFile;
				if(file == null)
					return null;
				
				return file.Selection;
			}
		}

		public static IxdaNix.DOM.Project ActiveProject
		{
			get
			{
				try
				{
					// The first selected project wins. Otherwise the active document's containing
					// project is used, and any exception yields null.
					Array arrActiveProjects = (Array)application.ActiveSolutionProjects;
				
					if(arrActiveProjects.Length > 0)
						return IxdaNix.DOM.Project.GetInstance((EnvDTE.Project)arrActiveProjects.GetValue(0));
				
					IxdaNix.DOM.Document activeDocument = ActiveDocument;					
					if(activeDocument != null)
						return activeDocument.ProjectItem.ContainingProject;
				}
				catch
				{
				}
				return null;
			}
		}

		private static string FindAssemblyLocation(string ProgID)
		{
			try
			{
				// Looks up the ProgID's CLSID under HKEY_CLASSES_ROOT, then the CodeBase of its
				// InprocServer32 key. A missing key makes RegKey null, and the caught exception
				// gives string.Empty.
				RegistryKey RegKey = Registry.ClassesRoot.OpenSubKey(ProgID + "\\CLSID");
				string ClsID =  (string)RegKey.GetValue("");
				
				RegKey = Registry.ClassesRoot.OpenSubKey("CLSID\\" + ClsID + "\\InprocServer32");
				return (string)RegKey.GetValue("CodeBase");
			}
			catch(Exception)
			{}
			return string.Empty;
		}

		public static string InstallPath
		{
			get
			{
				// "" marks the path as not yet computed; after the first get the cached value is
				// returned.
				if(installPath == "")
				{
					string value = FindAssemblyLocation("IxdaNix.Connect");
					
					if(value != string.Empty)
					{
						if(value.ToLower().StartsWith("file:"))
							value = value.Substring(5);
						value = value.Trim(new char[]{'/', '\\'});
						installPath = Path.GetDirectoryName(value);
					}
					else
					{
						string location = typeof(Connect).Assembly.Location;
						int end = location.LastIndexOf(Path.DirectorySeparatorChar);

						// end + 1 keeps the trailing separator of the assembly's own folder.
						installPath = location.Substring(0, end + 1);
					}
					
					if(installPath.EndsWith(Path.DirectorySeparatorChar.ToString()) == false)
						installPath = installPath + Path.DirectorySeparatorChar.ToString();
				}

				return installPath;
			}
		}
		
		public static Properties Properties
		{
			get { return properties; }
		}
				
		public static PropertyPageManager PropertyPageManager
		{
			get
			{
				return IxdaNix.PropertyPageManager.GetInstance();
			}
		}

		private static _DTE application;
		private static AddIn addInInstance;
		private static bool isInitialized = false;
		private static PropertyService properties = new PropertyService();
		private static string installPath = "";
		private static string pluginFolder = "";
		private static IxdaNix.IDE.OutputWindowPane outputWindow = null;
		/// <summary>
		/// Separate from the "ConnectionString" property that ActiveConnectionString reads and
		/// writes.
		/// </summary>
		internal static string connectionString = "";
	}
}
