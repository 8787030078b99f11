extern alias Installer;

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;
using Library = IxdaNix.CodeLibrary.CodeLibrary;

namespace IxdaNix.Tests
{
	/// <summary>
	/// The CodeLibrary installer (005, J23) run as a user runs it: CodeLibraryInstaller.exe started from the
	/// CodeLibrary folder of an install folder of its own, its dialogs answered with keys from the X server,
	/// the SQL Server stand-in's data under a root of its own (IXDANIX_SQL_ROOT). Not run in-process: the
	/// installer puts its log and finds ..\IxdaNix.xml by Application.StartupPath, the test host's folder here.
	/// </summary>
	[Collection("IDE")]
	public class InstallerTests : IDisposable
	{
		private const string Prompt = "IxdaNix CodeLibrary";
		private const string Connection = "Specify the CodeLibrary Database";
		private const string Cancelled = "CodeLibrary installation cancelled";
		private const string Settings = "<?xml version=\"1.0\"?><PropertyFile Version=\"1.0.0\"><Properties>"
			+ "<Property Key=\"IxdaNix.General.ShowSplash\" IsComplex=\"False\"><Value>False</Value></Property></Properties></PropertyFile>";

		private readonly string install = Path.Combine(Path.GetTempPath(), "installer-" + Guid.NewGuid().ToString("N"));
		private readonly string folder, root, settings;
		private readonly string oldRoot = Environment.GetEnvironmentVariable("IXDANIX_SQL_ROOT");
		private Process installer;
		// the installer runs on a display of its own, so keys meant for it never reach the test's windows
		private readonly string display = ":" + new Random().Next(400, 999);
		private readonly Process screen;

		public InstallerTests()
		{
			screen = Process.Start(new ProcessStartInfo("Xvfb", display + " -screen 0 1280x1024x24 -nolisten tcp") { UseShellExecute = false });
			Thread.Sleep(1000);
			folder = Path.Combine(install, "CodeLibrary");
			root = Path.Combine(install, "sql");
			settings = Path.Combine(install, "IxdaNix.xml");
			Directory.CreateDirectory(folder);
			string exe = typeof(Installer::IxdaNix.Launcher).Assembly.Location;
			File.Copy(exe, Path.Combine(folder, Path.GetFileName(exe)));
			File.WriteAllText(settings, Settings);
			Environment.SetEnvironmentVariable("IXDANIX_SQL_ROOT", root);
		}

		public void Dispose()
		{
			if (installer != null && !installer.HasExited)
				installer.Kill();
			screen.Kill();
			screen.WaitForExit();
			Environment.SetEnvironmentVariable("IXDANIX_SQL_ROOT", oldRoot);
			Directory.Delete(install, true);
		}

		#region Helpers
		/// <summary>Starts the installer in its folder; the assemblies it uses come from the test's folder.</summary>
		private void Start()
		{
			ProcessStartInfo start = new ProcessStartInfo("mono", "CodeLibraryInstaller.exe") { UseShellExecute = false, WorkingDirectory = folder };
			start.EnvironmentVariables["IXDANIX_SQL_ROOT"] = root;
			start.EnvironmentVariables["DISPLAY"] = display;
			start.EnvironmentVariables["MONO_IOMAP"] = "all";
			start.EnvironmentVariables["MONO_PATH"] = AppDomain.CurrentDomain.BaseDirectory;
			installer = Process.Start(start);
		}

		/// <summary>Waits for the installer's window of that title, gives it the focus and presses the keys.</summary>
		private void Keys(string title, string keys)
		{
			Xdotool("search --sync --onlyvisible --name \"^" + title + "$\" windowfocus --sync");
			Thread.Sleep(500);
			Xdotool("key --delay 100 " + keys);
		}

		private void Xdotool(string arguments)
		{
			ProcessStartInfo start = new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false };
			start.EnvironmentVariables["DISPLAY"] = display;
			Process xdotool = Process.Start(start);
			if (!xdotool.WaitForExit(30000))
			{
				xdotool.Kill();
				throw new TimeoutException("xdotool " + arguments);
			}
		}

		private void Ended()
		{
			Assert.True(installer.WaitForExit(30000), "the installer did not end");
		}

		/// <summary>The value of a setting in the install folder's IxdaNix.xml, or null.</summary>
		private string Setting(string key)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(settings);
			XmlNode value = doc.SelectSingleNode("/PropertyFile/Properties/Property[@Key='" + key + "']/Value");
			return value == null ? null : value.InnerText;
		}
		#endregion

		[Fact]
		public void J23_The_library_is_restored_and_its_connection_saved_where_the_add_in_can_use_it()
		{
			Start();
			Keys(Prompt, "Return");
			// (local), Windows authentication and CodeLibrary are the dialog's first choices
			Keys(Connection, "alt+o");
			Ended();

			Assert.True(File.Exists(Path.Combine(root, "(local)", "CodeLibrary.db")));
			Assert.Equal("False", Setting("IxdaNix.General.ShowSplash"));
			Assert.True(Library.TestConnectionString(Setting(Library.CONNECTIONKEY), false));
		}

		[Fact]
		public void With_SQL_Server_authentication_the_saved_login_works_and_the_log_hides_the_password()
		{
			Start();
			Keys(Prompt, "Return");
			// choosing the authentication empties the database box, so the name is typed again
			Keys(Connection, "alt+s alt+l s a alt+p s 3 c r e t alt+d C o d e L i b r a r y alt+o");
			Ended();

			string saved = Setting(Library.CONNECTIONKEY);
			Assert.Contains("User ID=sa;", saved);
			Assert.True(Library.TestConnectionString(saved, false));
			string log = File.ReadAllText(Path.Combine(folder, "setup.log"));
			Assert.Contains("Password=*****;", log);
			Assert.DoesNotContain("s3cret", log);
		}

		[Fact]
		public void The_connection_dialog_keeps_the_server_and_database_of_the_connection_it_edits()
		{
			// a second server, listed after the local one
			Directory.CreateDirectory(Path.Combine(root, "Other"));
			Action<Installer::IxdaNix.EditConnection> ok = delegate(Installer::IxdaNix.EditConnection form)
			{
				// OK is on only while a server and a database are filled in
				Ide.Find<Button>(form, Ide.Find<Button>(form, "cmdOK").Enabled ? "cmdOK" : "cmdCancel").PerformClick();
			};
			Ide.Answer(ok);
			Assert.Equal("Persist Security Info=False;Data Source=Other;Integrated Security=SSPI;Initial Catalog=Lib;",
				Installer::IxdaNix.EditConnection.Edit("Data Source=Other;Initial Catalog=Lib;Integrated Security=SSPI"));
			// a SQL login, written with spaces after the semicolons
			Ide.Answer(ok);
			Assert.Equal("Persist Security Info=False;Data Source=Other;User ID=sa;Password=pw;Initial Catalog=Lib;",
				Installer::IxdaNix.EditConnection.Edit("Data Source=Other; Integrated Security=False; User ID=sa; Password=pw; Initial Catalog=Lib"));

			// no database typed or chosen
			using (Installer::IxdaNix.EditConnection form = new Installer::IxdaNix.EditConnection())
				Assert.Equal("", form.Database);
		}

		[Fact]
		public void No_at_the_prompt_ends_the_installer_and_changes_nothing()
		{
			Start();
			Keys(Prompt, "alt+n");
			Ended();

			Assert.Equal(Settings, File.ReadAllText(settings));
			Assert.False(Directory.Exists(root));
		}

		[Fact]
		public void Closing_the_prompt_goes_on_and_Cancel_in_the_connection_dialog_changes_nothing()
		{
			// closing a window is the window manager's part
			ProcessStartInfo manager = new ProcessStartInfo("sh", "-c \"exec fluxbox >/dev/null 2>&1\"") { UseShellExecute = false };
			manager.EnvironmentVariables["DISPLAY"] = display;
			Process wm = Process.Start(manager);
			try
			{
				Thread.Sleep(2000);
				Start();
				Keys(Prompt, "alt+F4");
				// Alt went down in the prompt, closed before Alt came up: Mono takes it as held until it sees it come up
				Keys(Connection, "Alt_L Escape");
				Keys(Cancelled, "Return");
				Ended();
			}
			finally
			{
				wm.Kill();
				wm.WaitForExit();
			}

			Assert.Equal(Settings, File.ReadAllText(settings));
			Assert.False(File.Exists(Path.Combine(root, "(local)", "CodeLibrary.db")));
		}
	}
}
