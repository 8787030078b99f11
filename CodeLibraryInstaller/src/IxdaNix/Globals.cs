using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;

namespace IxdaNix 
{
	/// <summary>
	/// Logging, error handling and resource helpers for the installer.
	/// </summary>
	public class Globals 
	{
		#region Constructor
		/// <summary>
		/// Runs before the first use of any Globals member, so the start line is always the first
		/// entry written in a run.
		/// </summary>
		static Globals()
		{
			LogToFile("Starting the CodeLibraryInstaller wizard");
		}

		#endregion
		#region File and logging routines
		
		/// <summary>
		/// Write failures are swallowed so a log problem cannot stop the install.
		/// </summary>
		private static void AppendText(string path, string contents)
		{
			try{
				{
					using (TextWriter w = File.AppendText(path))
						w.WriteLine(contents);
				}
			}			
			catch
			{
			}
		}

		/// <summary>
		/// Writes the message parameter to Setup.log in the installation directory
		/// with some formatting (e.g. date-time stamp)
		/// </summary>
		/// <param name="message"></param>
		internal static void LogToFile(string message)
		{
			// Padded to 20 characters so messages line up. Each entry is followed by a 40-dash
			// separator line.
			string timestamp =  DateTime.Today.ToShortDateString();
			timestamp += " " + DateTime.Now.ToShortTimeString();
			timestamp = timestamp.PadRight(20, ' ');

			AppendText(InstallPath + "setup.log",  timestamp + message);
			AppendText(InstallPath + "setup.log",  new String('-', 40));
		}
		#endregion

		#region error handling

		public  static void PublishError(Exception err)
		{
			LogToFile("Error: " + err.Message);
		}

		/// <summary>
		/// This overload shows a message box only and writes nothing to the log.
		/// </summary>
		public static void PublishError(Exception err, string caption)
		{
			MessageBox.Show(err.Message, caption);
		}	
		#endregion

		#region Install path property

		/// <summary>
		/// Installation path
		/// </summary>
		public static string InstallPath
		{
			get
			{
			// Ensures a trailing backslash so file names can be appended directly, e.g. "C:\App"
			// becomes "C:\App\".
			string filepath = Application.StartupPath ;

				if (! filepath.EndsWith(@"\"))
					filepath += @"\";

				return filepath;
			}

		}
		#endregion

		#region Resource read/write helpers
			/// <summary>
		/// Reads a string resource from the assembly manifest and returns it directly
		/// </summary>
		/// <param name="resourceName"></param>
		/// <returns></returns>
		internal static string ReadStringResource(string resourceName)
		{
			Assembly assembly = Assembly.GetExecutingAssembly();
			// Resource names are namespace-qualified: "CodeLibrary.db" is looked up as
			// "IxdaNix.CodeLibrary.db".
			using (StreamReader reader = new StreamReader(assembly.GetManifestResourceStream(typeof(Globals).Namespace + "." + resourceName)))
			{
				return reader.ReadToEnd();
			}		
		}

		/// <summary>
		/// Extracts a file from the assembly manifest and writes it to the specified file.
		/// The method attempts to overwrite the target.
		/// </summary>
		/// <param name="resourceName"></param>
		/// <param name="fileName"></param>
		internal static void WriteFileResource(string resourceName, string fileName)
		{
			try
			{
				// Deleted first because FileMode.CreateNew fails if the file exists.
				if (File.Exists(fileName))
					File.Delete(fileName);

				using (FileStream outStream = File.Open(fileName, FileMode.CreateNew,FileAccess.Write,FileShare.None))
				{
					Assembly assembly = Assembly.GetExecutingAssembly();
					Stream inStream = assembly.GetManifestResourceStream(typeof(Globals).Namespace + "." + resourceName);

					byte[] buffer= new byte[1024];

					int readCount;
					do
					{
						readCount = inStream.Read(buffer,0,buffer.Length);
						outStream.Write(buffer, 0, readCount);
					}
					
					while (readCount >= buffer.Length);

					inStream.Close();
				}
			}
			catch (Exception ex)
			{
				PublishError(ex);
				throw;
			}
		}
		#endregion
	}
}
