using System;
using System.IO;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel;
using IxdaNix;
using IxdaNix.PluginInterface;

namespace IxdaNix.CodeLibrary
{
	/// <summary>
	/// Plugin that adds the Code Library toolbar button and tool window, and checks that the
	/// library database is at the version this code expects before opening it.
	/// </summary>
	public class CodeLibraryPlugin : IIxdaNixPlugin
	{
		/// <summary>
		/// Identifies the Code Library tool window when it is created; it is separate from the
		/// plugin ID held in guid.
		/// </summary>
		const string toolGuid = "56A861BC-2AE2-48c7-B11B-8903CDC8A87F";
		private const string CODELIBRARY_DESCRIPTION = "Allows developers to create and use a library of commonly used " +
			"source code templates.  Templates may be stored in any of several common code languages, may be categorized, and " +
			"can be documented for others.  When this plugin is combined with the SharpInsert plugin, the developer may assign " +
			"a 'Keyword' to any given template, and the template can be automatically inserted into the current source code " +
			"by entering that keyword followed by the CTRL-Enter key combination.";

		private Toolbar toolbar;
		private string guid = "4449CB91-0154-4fe8-B21D-AC47E7C50183";
		private CodeLibrary library;
		private IxdaNix.IDE.Toolwindow window = null;
		private CodeLibraryViewerControl viewer = null;
		private PropertyPageBase propertyPage = null;
		private Properties windowProps = null;

		public CodeLibraryPlugin()
		{
			//  This constructor is empty
		}

		#region IIxdaNixPlugin Members

		/// <summary>
		/// Returns a string that uniquely identifies the plugin.
		/// </summary>
		public string ID
		{
			get {return guid;}
		}

		/// <summary>
		/// This should contain a unique (or comparable) name of the library that all users 
		/// will recognize.
		/// </summary>
		public string Name
		{
			get {return "IxdaNix Source Code Library";}
		}

		/// <summary>
		/// This should contain a short description of the plugin that describes the functions performed by the plugin.
		/// </summary>
		public string Description 
		{
			get {return CODELIBRARY_DESCRIPTION;}
		}

		/// <summary>
		/// Called when the Add-in is connected to Visual Studio.NET, handles adding the plugin's
		///  toolbar and bars to the application.
		/// </summary>
		public void OnConnect()
		{
			this.toolbar = new Toolbar("IxdaNix");
			ToolbarButton button = (ToolbarButton)this.toolbar.Controls.Add(ControlType.Button, "CodeLibrary");
			button.Caption = "Code Library";
			button.Tooltip = "Personal code library";
			button.Picture = 590;
			button.Click += new EventHandler(this.Button_Click);

			this.propertyPage = new DefaultPlugins.CodeLibrary.CodeLibraryConnection();
			Globals.PropertyPageManager.RegisterPropertyPage(this.propertyPage);
		}
		/// <summary>
		/// Called when the Add-in is disconnected from Visual Studio.NET, handles 
		///  disposing of any objects and deleting the instance of the plugin
		///  that was connected.
		/// </summary>
		public void OnDisconnect(DisconnectMode disconnectMode)
		{
			// Saving the window geometry has its own try, so a failure there does not skip
			// unregistering the property page or disposing the toolbar and window.
			try 
			{
				try 
				{
					// Geometry is saved only for a window that is still open, because
					// Window_Closing clears the field. Otherwise the values already stored are
					// kept.
					if ((this.windowProps != null) && (this.window != null))
					{
						this.windowProps.SetProperty("Left", this.window.Left);
						this.windowProps.SetProperty("Top", this.window.Top);
						this.windowProps.SetProperty("Width", this.window.Width);
						this.windowProps.SetProperty("Height", this.window.Height);
					}
				} 
				catch {}

				Globals.PropertyPageManager.UnRegisterPropertyPage(this.propertyPage);
				if (this.toolbar != null) 
				{
					this.toolbar.Dispose();
					this.toolbar = null;
				}
				if (this.window != null) 
				{
					// The viewer is disposed before the window that hosts it. Button_Click always
					// sets both fields together.
					this.viewer.Dispose();
					this.window.Dispose();
					this.window = null;
					this.viewer = null;
				}
			}
			catch (Exception ex) {Globals.PublishError(ex);}
		}
		#endregion
		#region Event Handling
		private void Button_Click(object sender, EventArgs e)
		{
			try 
			{
				// Only one tool window exists at a time, so a second click brings the open one
				// forward instead of building another.
				if (this.window != null) 
				{
					this.window.Activate();
					return;
				}
				// The version check and the connection string check run before anything is
				// created. A declined or failed upgrade, or an empty connection string, leaves no
				// window open.
				if (!CheckLibraryVersion()) {return;}
				string connectionString = CodeLibrary.GetConnectionString();
				if (connectionString == "") {return;}

				this.library = new CodeLibrary();

				this.viewer = new CodeLibraryViewerControl();
				this.window = new IxdaNix.IDE.Toolwindow(new Guid(toolGuid), "Code Library", this.viewer);
				this.window.WindowClosing += new IxdaNix.IDE.WindowClosingEventHandler(this.Window_Closing);
				this.window.Activate();
				// Stored geometry is optional. Any failure reading it leaves the window at its
				// created size, and the library still loads.
				try 
				{
					this.windowProps = (Properties)Globals.Properties.GetProperty("CodeLibraryWindow", new Properties());
					int showLeft = this.windowProps.GetProperty("Left", 50);
					int showTop = this.windowProps.GetProperty("Top", 50);
					int showWidth = this.windowProps.GetProperty("Width", 700);
					int showHeight = this.windowProps.GetProperty("Height", 500);
					// Defaults of 50, 50 and 700x500 apply when nothing is stored. A zero or
					// negative stored size falls back to the same values.
					this.window.Left = showWidth > 0 ? showLeft : 50;
					this.window.Top = showWidth > 0 ? showTop : 50;
					this.window.Width = showWidth > 0 ? showWidth : 700;
					this.window.Height = showHeight > 0 ? showHeight : 500;
				}
				catch {}
				this.viewer.LoadLibrary(this.library);
			} 
			catch (Exception ex) {Globals.PublishError(ex);}
		}

		private void Window_Closing(object sender, EventArgs e)
		{
			// Clearing the field makes the next button click build a new window instead of
			// activating a closed one.
			this.window = null;
		}

		#endregion
		#region Database
		#region Database Maintenance
		/// <summary>
		/// Retrieves the embedded SQL resource for updating the library.
		/// </summary>
		private static string GetUpdateScript()
		{
			try 
			{
				Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
				// The resource name is the default namespace plus the folder path. Renaming either
				// breaks the lookup, and the method then returns "".
				System.IO.Stream file = thisExe.GetManifestResourceStream("IxdaNix.DefaultPlugins.CodeLibrary.UpdateLibrary.sql");
				if (file == null) 
					throw new Exception("Could not find embedded resource UpdateLibrary.sql");
				using (StreamReader sr = new StreamReader(file))
					return sr.ReadToEnd();
			}
			catch (Exception ex) {Globals.PublishError(ex); return "";}
		}

		/// <summary>
		/// Executes the update script that is embedded into this program upon a given
		///  database to bring it up to the current revision.
		/// </summary>
		private static bool PerformUpdate(string connectionString)
		{
			try 
			{
				string updateScript = GetUpdateScript();
				// An empty script means the resource was missing or unreadable. The error has
				// already been published, so this reports failure without touching the database.
				if (updateScript == "") return false;
				SqlObjects.SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, updateScript);
				return true;
			}
			catch (Exception ex) 
			{
				Globals.PublishError(ex);
				MessageBox.Show("There was an error performing the database update: " + ex.Message, "CodeLibrary Database Update");
				return false;
			}
		}
		#endregion
		/// <summary>
		/// Checks if the database version is the one that is designed for this version of the
		///  plugin code and if it is not it allows the user to automatically upgrade the database.
		/// </summary>
		internal static bool CheckLibraryVersion()
		{
			// version stays "" when the query fails or the Version table is empty. Either case
			// counts as out of date and offers the upgrade.
			string version = "";
			string connectionString = "";
			try 
			{
				connectionString = CodeLibrary.GetConnectionString();
				if (connectionString == "") return false;
				object ver = SqlObjects.SqlHelper.ExecuteScalar(connectionString, CommandType.Text, "SELECT TOP 1 VersionID FROM Version");
				if (ver != null) version = ((Guid)ver).ToString();
			}
			catch (Exception ex) {Globals.PublishError(ex);}
			// The comparison ignores case because Guid.ToString returns lowercase while the
			// constant is mixed case. Any other value, including "", prompts the user.
			if (version.ToLower() != "EBF4944C-4815-4a26-BE50-843E4C2175EC".ToLower())
			{
				DialogResult rslt = MessageBox.Show("Your version of the CodeLibrary database is older than the recommended "
					+ "version and may not work correctly.\r\n" 
					+ "IxdaNix can update your database without affecting the data you have stored.\r\n\r\n" 
					+ "Would you like IxdaNix to update your CodeLibrary database?", "CodeLibrary database out of date", MessageBoxButtons.YesNo);
				if (rslt != DialogResult.Yes) return false;
				return PerformUpdate(connectionString);
			}
			return true;
		}
		#endregion
	}
}
