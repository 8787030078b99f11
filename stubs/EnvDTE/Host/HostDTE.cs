// Stand-in for Visual Studio's automation root (EnvDTE.DTE) and the add-in object: the working
// implementation a host program (stubs/DevEnv) or a test creates. It owns the main window, the
// solution, the windows, the command bars and the event sources. Own code.
//
//	HostDTE dte = new HostDTE();
//	dte.Solution.Open("/path/Project.csproj");	// or a .sln
//	dte.MainWindow.Show();
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace EnvDTE.Host
{
	public class HostDTE : DTE
	{
		HostEvents events;
		HostSolution solution;
		HostWindows windows;
		HostDebugger debugger;
		HostMainWindow mainWindow;
		HostCommandBars commandBars;
		HostOutputWindow outputWindow;
		HostCommandWindow commandWindow;
		HostTaskList taskList;
		HostStatusBar statusBar;
		HostItemOperations itemOperations;
		HostWindow activeWindow;
		Dictionary<string, Action<string>> commands = new Dictionary<string, Action<string>>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// The code model's parser (Roslyn) was built against older versions of System.Memory and the
		/// like than the ones beside it: a host without binding redirects (a test runner) gets those.
		/// </summary>
		static HostDTE()
		{
			string[] packaged = { "System.Memory", "System.Collections.Immutable", "System.Reflection.Metadata", "System.Runtime.CompilerServices.Unsafe", "System.Buffers", "System.Numerics.Vectors", "System.Threading.Tasks.Extensions", "System.Text.Encoding.CodePages" };
			AppDomain.CurrentDomain.AssemblyResolve += delegate(object sender, ResolveEventArgs args)
			{
				string name = new System.Reflection.AssemblyName(args.Name).Name;
				if(Array.IndexOf(packaged, name) < 0)
					return null;
				foreach(System.Reflection.Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
					if(loaded.GetName().Name == name)
						return loaded;
				string path = Path.Combine(Path.GetDirectoryName(typeof(HostDTE).Assembly.Location), name + ".dll");
				return File.Exists(path) ? System.Reflection.Assembly.LoadFrom(path) : null;
			};
		}

		public HostDTE()
		{
			events = new HostEvents(this);
			windows = new HostWindows(this);
			mainWindow = new HostMainWindow(this);
			solution = new HostSolution(this);
			debugger = new HostDebugger(this);
			commandBars = new HostCommandBars(this);
			outputWindow = new HostOutputWindow(this);
			commandWindow = new HostCommandWindow(this);
			taskList = new HostTaskList(this);
			statusBar = new HostStatusBar(this);
			itemOperations = new HostItemOperations(this);

			commands["Debug.Start"] = delegate(string args) { debugger.Go(false); };
			commands["Debug.BreakAll"] = delegate(string args) { debugger.Break(false); };
			commands["Debug.StopDebugging"] = delegate(string args) { debugger.Stop(false); };
			commands["Debug.BreakAtBreakpoint"] = delegate(string args) { debugger.BreakAtBreakpoint(args.Trim().Trim('"') == "" ? null : args.Trim().Trim('"')); };
			commands["Debug.StepInto"] = delegate(string args) { debugger.StepInto(false); };
			commands["Debug.StepOver"] = delegate(string args) { debugger.StepOver(false); };
			commands["Debug.StepOut"] = delegate(string args) { debugger.StepOut(false); };
			commands["Edit.Undo"] = delegate(string args) { if(ActiveDocument != null) ActiveDocument.Undo(); };
			commands["Edit.Redo"] = delegate(string args) { if(ActiveDocument != null) ActiveDocument.Redo(); };
			commands["View.Output"] = delegate(string args) { outputWindow.Window.Activate(); };
			commands["View.CommandWindow"] = delegate(string args) { commandWindow.Window.Activate(); };
			commands["View.TaskList"] = delegate(string args) { taskList.Window.Activate(); };
			commands["File.OpenFile"] = delegate(string args) { itemOperations.OpenFile(args.Trim().Trim('"')); };
			commands["File.SaveAll"] = delegate(string args) { SaveAll(); };
			commands["Window.CloseDocumentWindow"] = delegate(string args) { if(ActiveDocument != null) ActiveDocument.Close(vsSaveChanges.vsSaveChangesNo); };
			commands["File.Exit"] = delegate(string args) { mainWindow.Close(); };
		}

		/// <summary>The main window: command bars, documents, the output/command/task panes and the Debug menu.</summary>
		public HostMainWindow MainWindow { get { return mainWindow; } }

		/// <summary>Named commands for ExecuteCommand and the command window; a host may add its own.</summary>
		public IDictionary<string, Action<string>> Commands { get { return commands; } }

		public HostWindow ActiveWindow { get { return activeWindow; } }
		public HostEvents HostEvents { get { return events; } }
		public HostOutputWindow OutputWindow { get { return outputWindow; } }
		public HostCommandWindow CommandWindow { get { return commandWindow; } }
		public HostTaskList TaskList { get { return taskList; } }
		public HostDebugger HostDebugger { get { return debugger; } }

		public Document ActiveDocument
		{
			get
			{
				if(activeDocument != null && activeDocument.IsClosed)
					activeDocument = null;
				return activeDocument;
			}
		}
		HostDocument activeDocument;

		public object ActiveSolutionProjects
		{
			get
			{
				// The project of the active document, else the startup (first) project, as an array like the IDE's.
				ArrayList list = new ArrayList();
				if(activeDocument != null && !activeDocument.IsClosed && activeDocument.ProjectItem != null)
					list.Add(activeDocument.ProjectItem.ContainingProject);
				else if(solution.ProjectList.Count > 0)
					list.Add(solution.ProjectList[0]);
				return list.ToArray();
			}
		}

		public Microsoft.Office.Core.CommandBars CommandBars { get { return commandBars; } }
		public Debugger Debugger { get { return debugger; } }
		public Events Events { get { return events; } }
		public ItemOperations ItemOperations { get { return itemOperations; } }
		public Solution Solution { get { return solution; } }
		public StatusBar StatusBar { get { return statusBar; } }
		public Windows Windows { get { return windows; } }

		public void ExecuteCommand(string CommandName, string CommandArgs = "")
		{
			Action<string> command;
			if(!commands.TryGetValue(CommandName.Trim(), out command))
				throw new ArgumentException("Command \"" + CommandName + "\" is not valid.");
			command(CommandArgs ?? "");
		}

		/// <summary>Saves every open document that has changes, and every project file whose items changed.</summary>
		public void SaveAll()
		{
			foreach(HostWindow window in windows.List.ToArray())
				if(window.HostDocument != null && !window.HostDocument.Saved)
					window.HostDocument.Save();
			foreach(HostProject project in solution.ProjectList)
				if(project.IsDirty)
					project.Save();
		}

		/// <summary>Makes a window the active one and raises WindowActivated(got, lost).</summary>
		internal void SetActiveWindow(HostWindow window)
		{
			if(window == activeWindow || window.IsClosed)
				return;
			HostWindow lost = activeWindow;
			activeWindow = window;
			if(window.HostDocument != null)
				activeDocument = window.HostDocument;
			events.RaiseWindowActivated(window, lost != null && !lost.IsClosed ? lost : null);
		}

		/// <summary>
		/// Runs a change of the host's UI on its thread: a call from another thread is passed to it, as
		/// COM passes calls to the IDE's thread.
		/// </summary>
		internal void OnUi(Action change)
		{
			if(mainWindow.IsHandleCreated && mainWindow.InvokeRequired)
				mainWindow.BeginInvoke(change);
			else
				change();
		}

		internal void WindowClosed(HostWindow window)
		{
			if(activeWindow == window)
				activeWindow = null;
			if(activeDocument != null && activeDocument == window.HostDocument)
				activeDocument = null;
		}
	}

	/// <summary>The add-in as the host knows it: its ProgId and the connected object.</summary>
	public class HostAddIn : AddIn
	{
		public HostAddIn(string progId, string name)
		{
			ProgID = progId;
			Name = name;
		}

		public string ProgID { get; private set; }
		public string Name { get; private set; }
		public object Object { get; set; }
		public bool Connected { get; set; }
	}

	/// <summary>An OLE picture for a command bar button or a window tab, carrying its image.</summary>
	public class HostPicture : stdole.IPictureDisp
	{
		public HostPicture(Image image)
		{
			Image = image;
		}

		public Image Image { get; private set; }

		/// <summary>The image of a picture: a HostPicture's own, or a COM picture converted by Windows Forms.</summary>
		public static Image ToImage(object picture)
		{
			if(picture == null)
				return null;
			if(picture is HostPicture)
				return ((HostPicture)picture).Image;
			if(picture is Image)
				return (Image)picture;
			return PictureConverter.Convert(picture);
		}

		class PictureConverter : AxHost
		{
			PictureConverter() : base("00000000-0000-0000-0000-000000000000")
			{
			}

			internal static Image Convert(object picture)
			{
				return GetPictureFromIPicture(picture);
			}
		}
	}

	public class HostStatusBar : StatusBar
	{
		HostDTE dte;

		internal HostStatusBar(HostDTE dte)
		{
			this.dte = dte;
		}

		string text = "Ready";

		public string Text
		{
			get { return text; }
			set
			{
				text = value;
				dte.OnUi(delegate { dte.MainWindow.StatusLabel.Text = value; });
			}
		}

		public void Progress(bool InProgress, string Label = "", int AmountCompleted = 0, int Total = 0)
		{
			dte.OnUi(delegate
			{
				ToolStripProgressBar bar = dte.MainWindow.StatusProgress;
				bar.Visible = InProgress;
				if(InProgress)
				{
					bar.Maximum = Math.Max(Total, 1);
					bar.Value = Math.Max(0, Math.Min(AmountCompleted, bar.Maximum));
				}
			});
			Text = Label;
		}
	}

	public class HostItemOperations : ItemOperations
	{
		HostDTE dte;
		HostWindow browser;

		internal HostItemOperations(HostDTE dte)
		{
			this.dte = dte;
		}

		/// <summary>
		/// Shows a URL in the host's browser window (the page source of a file: URL, the address of any
		/// other); the same window is reused unless a new one is asked for.
		/// </summary>
		public Window Navigate(string URL, vsNavigateOptions Options = vsNavigateOptions.vsNavigateOptionsDefault)
		{
			if(browser == null || browser.IsClosed || Options == vsNavigateOptions.vsNavigateOptionsNewWindow)
			{
				TextBox view = HostWindow.CreateTextView(true);
				browser = new HostWindow(dte, "Web Browser", HostWindow.DocumentKind, "{E8B06F52-6D01-11D2-AA7D-00C04F990343}", view, view, false);
			}
			TextBox text = (TextBox)browser.Content;
			Uri uri;
			if(Uri.TryCreate(URL, UriKind.Absolute, out uri) && uri.IsFile && File.Exists(uri.LocalPath))
				text.Text = File.ReadAllText(uri.LocalPath).Replace("\r\n", "\n").Replace("\n", "\r\n");
			else
				text.Text = URL;
			browser.Caption = URL;
			browser.Activate();
			return browser;
		}

		/// <summary>Opens a file as a document: the project item's document when the file is in the solution.</summary>
		public HostDocument OpenFile(string path)
		{
			HostProjectItem item = (HostProjectItem)((HostSolution)dte.Solution).FindProjectItem(path);
			if(item != null)
				return (HostDocument)item.Open().Document;
			return HostDocument.Open(dte, Path.GetFullPath(path), null).HostDocument;
		}
	}
}
