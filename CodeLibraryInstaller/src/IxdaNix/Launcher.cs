/*
 * Entry point that asks through Prompt whether to continue, extracts the embedded CodeLibrary.db
 * resource to the temp folder, and then installs it. InstallDatabase shows the connection dialog
 * limited to local servers, connects through DMOHelper, restores the database from the extracted
 * file, and saves the connection string under CodeLibraryConnection. The static constructor loads
 * the property file before Main runs.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace IxdaNix
{
	/// <summary>
	/// Restores the CodeLibrary database on a SQL Server and saves its connection settings.
	/// </summary>
	public class Launcher
	{
		public static PropertyService Properties;

		private static string propertyFile;
		private static string connectionString;
						
		static Launcher()
		{
			// Resolves to the folder one level above the install directory.
			propertyFile = Globals.InstallPath + @"..\IxdaNix.xml";
			
			Properties = new PropertyService();
			Properties.ReadFromFile(propertyFile);			
		}

		private static void InstallDatabase(string filename)
		{
			try
			{
				// verify the file exists before continuing
				if (!File.Exists(filename))
					return;

				EditConnection dlgEditConnection = new EditConnection();
				dlgEditConnection.LocalOnly = true;
				// Resets to SQL authentication, so the switch to Windows authentication that
				// follows fires the radio handlers that clear the database list.
				dlgEditConnection.ParseConnection("");
				dlgEditConnection.UseWindowsAuthentication = true;
				dlgEditConnection.Caption = "Specify the CodeLibrary Database";
				dlgEditConnection.AllowDbEdit = true;
				// Must follow AllowDbEdit and the authentication switch: a DropDownList box
				// ignores text that matches no item, and the handlers would clear it.
				dlgEditConnection.cboDatabase.Text = "CodeLibrary";

				DialogResult dr = dlgEditConnection.ShowDialog();	

				// handle the user clicking Cancel
				if (dr == DialogResult.Cancel)
				{
					Prompt.ShowCancel();
					return;
				}

				// they clicked OK
				connectionString = dlgEditConnection.ConnectionString;
				// Masks the password by replacing the exact "Password=<value>;" segment before
				// logging.
				Globals.LogToFile("Connection string: " + connectionString.Replace("Password=" + dlgEditConnection.Password + ";", "Password=*****;"));

				// open a connection
				DMOHelper sql = new DMOHelper();
				if (dlgEditConnection.UseWindowsAuthentication)
					sql.Connect(dlgEditConnection.Server, null, null);
				else
					sql.Connect(dlgEditConnection.Server, dlgEditConnection.UserID, dlgEditConnection.Password);

				Progress.DisplayProgress(sql);

				// perform install
				Globals.LogToFile("Install : Beginning database restore process");
				sql.RestoreDatabase(dlgEditConnection.Database, filename);

				// save settings
				Globals.LogToFile("Install : Saving CodeLibrary settings to IxdaNix settings file");
				// Runs only after a successful restore. Errors while saving are logged and not
				// shown.
				WriteSettingsFile();
			}
			catch(Exception ex)
			{
				// Any failure in the dialog, the connection or the restore ends here; it is logged
				// and shown, and nothing is rethrown.
				string message = "The following error occurred while attempting to install the database : \r\n\r\n" + ex.Message;
				message += "\r\n\r\nYou may attempt to install the CodeLibrary database at another time by re-running this program, located in the CodeLibrary folder in your IxdaNix installation folder.";
				Globals.PublishError(ex);
				MessageBox.Show(message, "Failed to install the CodeLibrary database");
			}			
		}

		private static void WriteSettingsFile()
		{
			try
			{
				Properties.SetProperty("CodeLibraryConnection", connectionString);
				Properties.WriteToFile(propertyFile);
			}
			catch(Exception e)
			{
				Globals.PublishError(e);
			}
		}

		[MTAThread]
		public static void Main()
		{
			string setupFile = Path.GetTempPath() + "CodeLibrary.db";
			
			try
			{
				Prompt dlgPrompt = new Prompt();
				DialogResult dr = dlgPrompt.ShowDialog();
				if (dr == DialogResult.No)
					return ;

				// Extract the file
				try
				{
					if (File.Exists(setupFile))
						File.Delete(setupFile);
					Globals.WriteFileResource("CodeLibrary.db", setupFile);
				}
				catch (Exception e2)
				{
					MessageBox.Show("There was an error writing the database file to disk: " + e2.Message, "Cannot restore database");
					return;
				}
			}
			catch
			{
				// Any failure from the prompt dialog ends the program silently.
				return;
			}

			InstallDatabase(setupFile);
		}
	}
}
