// Stand-in for Visual Studio itself (devenv.exe), the add-in's host: it makes the main window and the
// DTE and AddIn stand-ins, loads IxdaNix.dll from its own folder, creates the class whose ProgId is
// IxdaNix.Connect and connects it (OnConnection at startup, OnStartupComplete), opens the solution or
// project named on the command line, runs the message loop, and at close calls OnBeginShutdown and
// OnDisconnection (host shutdown). At exit the output panes' text goes to standard output. Own code.
//
//	DevEnv.exe [--locals Locals.xml] [Solution.sln | Project.csproj]
//
// --locals names the file the debugger's breaks take the program state from (see HostExpressions.cs).
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EnvDTE.Host;
using Extensibility;

namespace DevEnv
{
	static class Program
	{
		const string AddInProgId = "IxdaNix.Connect";

		[STAThread]
		static int Main(string[] args)
		{
			Application.EnableVisualStyles();
			// as in Visual Studio, an exception that an add-in's window lets escape is shown, and the host goes on
			Application.ThreadException += delegate(object sender, System.Threading.ThreadExceptionEventArgs e)
			{
				MessageBox.Show(e.Exception.Message, "DevEnv", MessageBoxButtons.OK, MessageBoxIcon.Error);
			};
			HostDTE dte = new HostDTE();
			string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
			IDTExtensibility2 connect = null;
			HostAddIn addIn = new HostAddIn(AddInProgId, "IxdaNix");
			Array custom = new object[0];
			int next = 0;
			if(args.Length > 1 && args[0] == "--locals")
			{
				dte.HostDebugger.LocalsFile = Path.GetFullPath(args[1]);
				next = 2;
			}

			dte.MainWindow.Show();
			try
			{
				Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, "IxdaNix.dll"));
				connect = (IDTExtensibility2)Activator.CreateInstance(FindProgId(assembly, AddInProgId));
				addIn.Object = connect;
				connect.OnConnection(dte, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
				addIn.Connected = true;
				connect.OnStartupComplete(ref custom);
			}
			catch(Exception exception)
			{
				Console.Error.WriteLine("DevEnv: the add-in " + AddInProgId + " failed to connect: " + exception);
			}
			if(args.Length > next)
			{
				try
				{
					dte.Solution.Open(args[next]);
				}
				catch(Exception exception)
				{
					Console.Error.WriteLine("DevEnv: can't open " + args[next] + ": " + exception.Message);
				}
			}

			dte.MainWindow.FormClosing += delegate(object sender, FormClosingEventArgs e)
			{
				dte.MainWindow.CloseSolution();
				if(dte.Solution.IsOpen)
				{
					e.Cancel = true;
					return;
				}
				if(addIn.Connected)
					Call(delegate { connect.OnBeginShutdown(ref custom); });
			};
			dte.MainWindow.FormClosed += delegate
			{
				if(addIn.Connected)
					Call(delegate { connect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom); });
				addIn.Connected = false;
			};
			Application.Run(dte.MainWindow);

			foreach(HostOutputWindowPane pane in dte.OutputWindow.Panes.List)
				Console.Out.Write("--- Output: " + pane.Name + Environment.NewLine + pane.Text + Environment.NewLine);
			return 0;
		}

		static Type FindProgId(Assembly assembly, string progId)
		{
			foreach(Type type in assembly.GetTypes())
			{
				ProgIdAttribute attribute = (ProgIdAttribute)Attribute.GetCustomAttribute(type, typeof(ProgIdAttribute), false);
				if(attribute != null && attribute.Value == progId)
					return type;
			}
			throw new TypeLoadException("No class in " + assembly.GetName().Name + " has the ProgId " + progId);
		}

		static void Call(Action call)
		{
			try
			{
				call();
			}
			catch(Exception exception)
			{
				Console.Error.WriteLine("DevEnv: the add-in failed: " + exception);
			}
		}
	}
}
