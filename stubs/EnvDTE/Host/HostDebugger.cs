// Stand-in for Visual Studio's debugger (EnvDTE.Debugger): design, run and break mode, changed by Go,
// Break, Stop, the steps and DetachAll (the host's Debug menu calls them) with the DebuggerEvents raised.
// Go from design mode starts the startup project's program (the newest <AssemblyName>.exe under its
// bin folder, run by mono on Unix) as the debugged process; where there is none the session runs without
// a process. Break mode stops the process (SIGSTOP on Unix) and takes the program state of the break -
// the locals, and an exception if one is thrown there - from a locals file (HostLocals); Go continues
// it, Stop ends it, and its own end is the end of the session. Expressions are evaluated over the locals
// (HostEvaluator). Own code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace EnvDTE.Host
{
	public class HostDebugger : Debugger
	{
		HostDTE dte;
		dbgDebugMode mode = dbgDebugMode.dbgDesignMode;
		dbgEventReason lastBreakReason = dbgEventReason.dbgEventReasonNone;
		HostProcesses processes = new HostProcesses();
		HostStackFrame frame;
		HostThread thread = new HostThread(1);
		HostEvaluator evaluator;

		internal HostDebugger(HostDTE dte)
		{
			this.dte = dte;
			evaluator = new HostEvaluator(dte);
		}

		public dbgDebugMode CurrentMode { get { return mode; } }
		public dbgEventReason LastBreakReason { get { return lastBreakReason; } }
		public bool HexDisplayMode { get; set; }
		public bool HexInputMode { get; set; }

		/// <summary>
		/// The locals file the next break reads (see HostLocals); when none is set, the file
		/// &lt;project name&gt;.locals.xml beside the startup project, if there is one.
		/// </summary>
		public string LocalsFile { get; set; }

		/// <summary>The program state the breaks show: the locals by name; a test or a host may set them directly.</summary>
		public List<HostLocal> Locals { get { return evaluator.Locals; } }

		/// <summary>Sets (or adds) a local of the program state.</summary>
		public void SetLocal(string name, object value, Type type = null)
		{
			evaluator.Locals.RemoveAll(l => l.Name == name);
			evaluator.Locals.Add(new HostLocal(name, value, type ?? (value != null ? value.GetType() : typeof(object))));
		}

		/// <summary>Evaluates expressions and runs the calls they make (the project's code compiled in memory).</summary>
		public HostEvaluator Evaluator { get { return evaluator; } }

		/// <summary>The stack frame of the break (its Locals), none outside break mode.</summary>
		public virtual StackFrame CurrentStackFrame { get { return mode == dbgDebugMode.dbgBreakMode ? frame : null; } }

		/// <summary>The process being debugged, when the startup project has a program to run.</summary>
		public virtual Processes DebuggedProcesses { get { return processes; } }

		HostDebuggerEvents Events { get { return dte.HostEvents.HostDebuggerEvents; } }

		void SetMode(dbgDebugMode value)
		{
			mode = value;
			dte.MainWindow.DebuggerModeChanged(value);
		}

		string DefaultLocalsFile
		{
			get
			{
				HostProject project = ((HostSolution)dte.Solution).StartupProjectItem;
				return project != null ? Path.Combine(project.Folder, project.Name + ".locals.xml") : null;
			}
		}

		#region Running and breaking
		/// <summary>Design mode starts the program (run mode, launch); break mode continues it (run mode, go).</summary>
		public void Go(bool WaitForBreakOrEnd = true)
		{
			if(mode == dbgDebugMode.dbgRunMode)
				return;
			dbgEventReason reason = mode == dbgDebugMode.dbgDesignMode ? dbgEventReason.dbgEventReasonLaunchProgram : dbgEventReason.dbgEventReasonGo;
			Run(reason);
		}

		void Run(dbgEventReason reason)
		{
			if(mode == dbgDebugMode.dbgDesignMode)
				Launch();
			else
				processes.Resume();
			frame = null;
			SetMode(dbgDebugMode.dbgRunMode);
			Events.RaiseEnterRunMode(reason);
		}

		/// <summary>Run mode breaks (user break) with the program state of the locals file.</summary>
		public void Break(bool WaitForBreakMode = true)
		{
			if(mode != dbgDebugMode.dbgRunMode)
				return;
			BreakWith(dbgEventReason.dbgEventReasonUserBreak, LocalsFile ?? DefaultLocalsFile);
		}

		/// <summary>
		/// The program stops at a breakpoint (started first from design mode) with the program state of
		/// a locals file: the one given (it becomes LocalsFile), else LocalsFile or the default one.
		/// </summary>
		public void BreakAtBreakpoint(string localsFile = null)
		{
			if(localsFile != null)
				LocalsFile = Path.GetFullPath(localsFile);
			if(mode == dbgDebugMode.dbgDesignMode)
				Go(false);
			else if(mode == dbgDebugMode.dbgBreakMode)
				Run(dbgEventReason.dbgEventReasonGo);
			if(mode == dbgDebugMode.dbgRunMode)
				BreakWith(dbgEventReason.dbgEventReasonBreakpoint, LocalsFile ?? DefaultLocalsFile);
		}

		/// <summary>Reads the locals file (when there is one) and breaks; an exception it names is thrown first.</summary>
		void BreakWith(dbgEventReason reason, string localsFile)
		{
			HostLocals state = localsFile != null && File.Exists(localsFile) ? HostLocals.Load(localsFile, evaluator) : null;
			if(state != null)
			{
				evaluator.Locals.Clear();
				evaluator.Locals.AddRange(state.Locals);
			}
			if(state != null && state.Exception != null)
			{
				Exception exception = state.Exception;
				SetLocal("$exception", exception);
				string type = "Common Language Runtime Exceptions";
				int code = unchecked((int)0xE0434F4D);
				dbgExceptionAction action = state.Unhandled
					? Events.RaiseExceptionNotHandled(type, exception.GetType().FullName, code, exception.Message)
					: Events.RaiseExceptionThrown(type, exception.GetType().FullName, code, exception.Message);
				if(action == dbgExceptionAction.dbgExceptionActionContinue || action == dbgExceptionAction.dbgExceptionActionIgnore)
					return;
				reason = state.Unhandled ? dbgEventReason.dbgEventReasonExceptionNotHandled : dbgEventReason.dbgEventReasonExceptionThrown;
			}
			EnterBreakMode(reason);
		}

		/// <summary>Enters break mode for a reason and carries out the action the OnEnterBreakMode handlers choose.</summary>
		public void EnterBreakMode(dbgEventReason reason)
		{
			lastBreakReason = reason;
			processes.Suspend();
			frame = new HostStackFrame(evaluator);
			SetMode(dbgDebugMode.dbgBreakMode);
			Events.RaiseContextChanged(processes.Count > 0 ? processes.List[0] : null, processes.Count > 0 ? processes.List[0].Program : null, thread, frame);
			switch(Events.RaiseEnterBreakMode(reason))
			{
				case dbgExecutionAction.dbgExecutionActionGo:
					Go(false);
					break;
				case dbgExecutionAction.dbgExecutionActionStopDebugging:
					Stop(false);
					break;
				case dbgExecutionAction.dbgExecutionActionStepInto:
				case dbgExecutionAction.dbgExecutionActionStepOut:
				case dbgExecutionAction.dbgExecutionActionStepOver:
				case dbgExecutionAction.dbgExecutionActionRunToCursor:
					Step();
					break;
			}
		}

		/// <summary>Run or break mode ends (design mode, stop debugging); the process is ended.</summary>
		public void Stop(bool WaitForDesignMode = true)
		{
			if(mode == dbgDebugMode.dbgDesignMode)
				return;
			processes.End(true);
			EndSession(dbgEventReason.dbgEventReasonStopDebugging);
		}

		/// <summary>The debugger lets go of the process, which runs on; design mode.</summary>
		public void DetachAll()
		{
			if(mode == dbgDebugMode.dbgDesignMode)
				return;
			processes.End(false);
			EndSession(dbgEventReason.dbgEventReasonDetachProgram);
		}

		void EndSession(dbgEventReason reason)
		{
			frame = null;
			SetMode(dbgDebugMode.dbgDesignMode);
			Events.RaiseEnterDesignMode(reason);
		}

		/// <summary>A step: the program runs (from design mode it starts) and breaks again (reason step) with the state of the locals file.</summary>
		void Step()
		{
			if(mode == dbgDebugMode.dbgRunMode)
				throw new COMException("The program is running; break first.");
			Run(mode == dbgDebugMode.dbgDesignMode ? dbgEventReason.dbgEventReasonLaunchProgram : dbgEventReason.dbgEventReasonStep);
			BreakWith(dbgEventReason.dbgEventReasonStep, LocalsFile ?? DefaultLocalsFile);
		}

		public virtual void StepInto(bool WaitForBreakOrEnd = true) { Step(); }
		public virtual void StepOut(bool WaitForBreakOrEnd = true) { Step(); }
		public virtual void StepOver(bool WaitForBreakOrEnd = true) { Step(); }
		public virtual void RunToCursor(bool WaitForBreakOrEnd = true) { Step(); }

		/// <summary>In break mode the next statement moves: the context changed.</summary>
		public virtual void SetNextStatement()
		{
			if(mode != dbgDebugMode.dbgBreakMode)
				throw new COMException("The next statement can only be set in break mode.");
			Events.RaiseContextChanged(processes.Count > 0 ? processes.List[0] : null, processes.Count > 0 ? processes.List[0].Program : null, thread, frame);
		}

		/// <summary>Starts the startup project's program, when it has been built.</summary>
		void Launch()
		{
			processes.End(true);
			HostProject project = ((HostSolution)dte.Solution).StartupProjectItem;
			string program = project != null ? ProgramOf(project) : null;
			if(program == null)
				return;
			try
			{
				bool unix = Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX;
				ProcessStartInfo start = new ProcessStartInfo(unix ? "mono" : program, unix ? "\"" + program + "\"" : "");
				start.UseShellExecute = false;
				start.WorkingDirectory = Path.GetDirectoryName(program);
				System.Diagnostics.Process started = System.Diagnostics.Process.Start(start);
				HostProcess process = new HostProcess(started, program);
				started.EnableRaisingEvents = true;
				started.Exited += delegate
				{
					dte.OnUi(delegate
					{
						if(processes.List.Contains(process) && !process.Ending && mode != dbgDebugMode.dbgDesignMode)
						{
							processes.List.Remove(process);
							EndSession(dbgEventReason.dbgEventReasonEndProgram);
						}
					});
				};
				processes.List.Add(process);
			}
			catch(Exception exception)
			{
				Trace.WriteLine("The debugger could not start " + program + ": " + exception.Message);
			}
		}

		/// <summary>The newest &lt;AssemblyName&gt;.exe under the project's bin folder of an executable project.</summary>
		static string ProgramOf(HostProject project)
		{
			string type = Convert.ToString(((HostProperties)project.Properties).Item("OutputType").Value);
			if(!type.Equals("Exe", StringComparison.OrdinalIgnoreCase) && !type.Equals("WinExe", StringComparison.OrdinalIgnoreCase))
				return null;
			string bin = Path.Combine(project.Folder, "bin");
			if(!Directory.Exists(bin))
				return null;
			string name = Convert.ToString(((HostProperties)project.Properties).Item("AssemblyName").Value) + ".exe";
			return Directory.GetFiles(bin, "*.exe", SearchOption.AllDirectories)
				.Where(f => string.Equals(Path.GetFileName(f), name, StringComparison.OrdinalIgnoreCase))
				.OrderByDescending(f => File.GetLastWriteTimeUtc(f)).FirstOrDefault();
		}
		#endregion

		#region Expressions
		/// <summary>
		/// Evaluates an expression over the break's locals; outside break mode, or when it fails, the
		/// expression is not valid and its Value says why.
		/// </summary>
		public virtual Expression GetExpression(string ExpressionText, bool UseAutoExpandRules = false, int Timeout = -1)
		{
			if(mode != dbgDebugMode.dbgBreakMode)
				return HostExpression.Failed(evaluator, ExpressionText, "Expressions can only be evaluated in break mode.");
			return evaluator.Expression(ExpressionText);
		}

		/// <summary>Runs a statement (an assignment or a call) in break mode; as an expression its value goes to the command window.</summary>
		public virtual void ExecuteStatement(string Statement, int Timeout = -1, bool TreatAsExpression = false)
		{
			if(mode != dbgDebugMode.dbgBreakMode)
				throw new COMException("Statements can only be executed in break mode.");
			HostExpression result = evaluator.Expression(Statement.Trim().TrimEnd(';'));
			if(TreatAsExpression)
				dte.CommandWindow.OutputString(result.Value + "\r\n");
			else if(!result.IsValidValue)
				throw new COMException(result.Value);
		}
		#endregion
	}

	public class HostProcesses : Processes, IEnumerable
	{
		List<HostProcess> list = new List<HostProcess>();

		public List<HostProcess> List { get { return list; } }
		public int Count { get { return list.Count; } }

		public Process Item(object index)
		{
			int number = Convert.ToInt32(index);
			if(number < 1 || number > list.Count)
				throw new ArgumentException("There is no debugged process " + index, "index");
			return list[number - 1];
		}

		public IEnumerator GetEnumerator()
		{
			return list.ToArray().GetEnumerator();
		}

		internal void Suspend()
		{
			foreach(HostProcess process in list)
				process.Signal("STOP");
		}

		internal void Resume()
		{
			foreach(HostProcess process in list)
				process.Signal("CONT");
		}

		/// <summary>Ends (or lets go of) the processes.</summary>
		internal void End(bool kill)
		{
			foreach(HostProcess process in list.ToArray())
			{
				process.Ending = true;
				process.Signal("CONT");
				if(kill && !process.Process.HasExited)
				{
					try
					{
						process.Process.Kill();
					}
					catch(Exception exception)
					{
						Trace.WriteLine("The debugged process could not be ended: " + exception.Message);
					}
				}
			}
			list.Clear();
		}
	}

	/// <summary>A debugged process: the program started from the startup project's output.</summary>
	public class HostProcess : Process
	{
		internal HostProcess(System.Diagnostics.Process process, string path)
		{
			Process = process;
			Name = path;
			Program = new HostProgram(System.IO.Path.GetFileName(path));
		}

		public System.Diagnostics.Process Process { get; private set; }
		public int ProcessID { get { return Process.Id; } }
		public string Name { get; private set; }
		public HostProgram Program { get; private set; }
		internal bool Ending { get; set; }

		/// <summary>Stops (STOP) or continues (CONT) the process, where the system has signals.</summary>
		internal void Signal(string signal)
		{
			if(Environment.OSVersion.Platform != PlatformID.Unix && Environment.OSVersion.Platform != PlatformID.MacOSX)
				return;
			try
			{
				if(Process.HasExited)
					return;
				using(System.Diagnostics.Process kill = System.Diagnostics.Process.Start(new ProcessStartInfo("kill", "-" + signal + " " + Process.Id) { UseShellExecute = false }))
					kill.WaitForExit();
			}
			catch(Exception exception)
			{
				Trace.WriteLine("kill -" + signal + " failed: " + exception.Message);
			}
		}
	}

	public class HostProgram : Program
	{
		internal HostProgram(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	public class HostThread : Thread
	{
		internal HostThread(int id)
		{
			ID = id;
		}

		public int ID { get; private set; }
	}

	/// <summary>The stack frame of a break: the locals of the program state.</summary>
	public class HostStackFrame : StackFrame
	{
		HostEvaluator evaluator;

		internal HostStackFrame(HostEvaluator evaluator)
		{
			this.evaluator = evaluator;
		}

		public string FunctionName { get { return "Main"; } }

		/// <summary>An expression per local, in the order the locals were given.</summary>
		public Expressions Locals
		{
			get { return new HostExpressions(evaluator.Locals.Select(l => evaluator.LocalExpression(l))); }
		}
	}
}
