using System;

namespace IxdaNix.IDE
{
	/// <summary>
	/// An interface to the debugger.
	/// </summary>
	public partial class Debugger
	{
		/// <summary>
		/// Process-wide singleton. GetInstance returns null while the environment has no debugger.
		/// </summary>
		private static Debugger		instance;
		private EnvDTE.Debugger		debugger;
		private EnvDTE.DebuggerEvents events;


		#region Constructors
		private Debugger()
		{
		}

		private Debugger(EnvDTE.Debugger debugger)
		{
			this.debugger = debugger;
			events = Globals.Application.Events.DebuggerEvents;
			events.OnContextChanged += new EnvDTE._dispDebuggerEvents_OnContextChangedEventHandler(Debugger_OnContextChanged);
			events.OnEnterBreakMode += new EnvDTE._dispDebuggerEvents_OnEnterBreakModeEventHandler(Debugger_OnEnterBreakMode);
			events.OnEnterDesignMode += new EnvDTE._dispDebuggerEvents_OnEnterDesignModeEventHandler(Debugger_OnEnterDesignMode);
			events.OnEnterRunMode += new EnvDTE._dispDebuggerEvents_OnEnterRunModeEventHandler(Debugger_OnEnterRunMode);
			events.OnExceptionNotHandled += new EnvDTE._dispDebuggerEvents_OnExceptionNotHandledEventHandler(Debugger_OnExceptionNotHandled);
			events.OnExceptionThrown += new EnvDTE._dispDebuggerEvents_OnExceptionThrownEventHandler(Debugger_OnExceptionThrown);
		}

		
		public static Debugger GetInstance()
		{
			if (instance == null && Globals.Application.Debugger != null)
			{
				instance = new Debugger(Globals.Application.Debugger);
			}

			return instance;
		}
		#endregion
		
		#region Dispose and Destructor
		internal bool IsDisposed
		{
			get
			{
				return (debugger == null);
			}
		}
		/// <summary>
		/// Static, so it clears the shared instance and not only this object. The finalizer calls
		/// it only while this object is the shared instance, so a collected orphaned instance
		/// leaves the shared one alone.
		/// </summary>
		internal static void Dispose()
		{
			if (instance != null)
			{
				instance.debugger = null;
				instance.events = null;
				instance = null;
			}
		}


		~Debugger()
		{
			if (instance == this)
			{
				Dispose();
			}
		}
		#endregion

		#region Properties

		/// <summary>
		/// The underlying DTE object.
		/// </summary>
		public  object Object
		{
			get
			{
				return debugger;
			}
		}


		/// <summary>
		/// Returns the current mode.
		/// </summary>
		public DebuggerMode CurrentMode
		{
			get
			{
				return (DebuggerMode)debugger.CurrentMode;
			}
		}


		/// <summary>
		/// Sets or retrieves whether the debugger is in hexadecimal display mode.
		/// </summary>
		public bool HexDisplayMode
		{
			get
			{
				return debugger.HexDisplayMode;
			}
			set
			{
				debugger.HexDisplayMode = value;
			}
		}


		/// <summary>
		/// Sets or retrieves whether the debugger is in hexadecimal input mode.
		/// </summary>
		public bool HexInputMode
		{
			get
			{
				return debugger.HexInputMode;
			}
			set
			{
				debugger.HexInputMode = value;
			}
		}


		/// <summary>
		/// Returns the reason for the last break.
		/// </summary>
		public DebugEventReason LastBreakReason
		{
			get
			{
				return (DebugEventReason)debugger.LastBreakReason;
			}
		}


		/// <summary>
		/// A list of local variables.
		/// </summary>
		public Expressions Locals
		{
			// Returns null when there is no current stack frame (for example, outside break mode),
			// when the frame has no locals, or when the read throws.
			get
			{
				try
				{
					if (debugger.CurrentStackFrame == null)
					{
						return null;
					}

					EnvDTE.Expressions exprs = debugger.CurrentStackFrame.Locals;
					if (exprs != null)
					{
						return new Expressions(exprs);
					}

					return null;
				}
				catch {}
				return null;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Interrupts execution of a running program.
		/// </summary>
		/// <param name="WaitForBreakMode">
		/// If <b>true</b>, wait until the debugger is in a breakmode before returning.
		/// </param>
		public void Break (bool WaitForBreakMode)
		{
			debugger.Break(WaitForBreakMode);
		}


		/// <summary>
		/// Detaches the debugger from <B>all</B> running processes.
		/// </summary>
		public void DetachAll()
		{
			debugger.DetachAll();
		}

		/// <summary>
		/// Executes a statement in the context of the current stackframe.
		/// </summary>
		/// <remarks>
		/// It is not possible to create new variables.
		/// </remarks>
		/// <param name="Statement">The statement to execute.</param>
		/// <param name="Timeout">Time, in milliseconds before this method returns.</param>
		/// <param name="TreatAsExpression">
		/// If <b>true</b>, the statement is treated as an expression and returns a result which can be retrieved using <see cref="GetExpression">GetExpression</see>.
		/// </param>
		public void ExecuteStatement (string Statement, int Timeout, bool TreatAsExpression)
		{
			debugger.ExecuteStatement(Statement, Timeout, TreatAsExpression);
		}


		/// <summary>
		/// Evaluates an expression in the context of the current stackframe.
		/// </summary>
		/// <param name="ExpressionText">The expression to evaluate.</param>
		/// <param name="UseAutoExpandRules">
		/// If <b>true</b>, variables otherwise not displayed in the local's window because of local autoexpansion rules are shown.
		/// </param>
		/// <param name="Timeout">Time, in milliseconds before this method returns.</param>
		/// <returns>An <see cref="Expression">Expression</see> object containing the result.</returns>
		public Expression GetExpression(string ExpressionText, bool UseAutoExpandRules, int Timeout)
		{
			EnvDTE.Expression expression = debugger.GetExpression(ExpressionText, UseAutoExpandRules, Timeout);

			if (expression != null)
			{
				return new Expression(expression);
			}

			return null;
		}


		/// <summary>
		/// Transition from break mode to run mode. This maps to the debugger's Start and Go operations: If the debugger is in design mode, executing this method starts the program. Debugger.EnterRunMode fires. If the debugger is in break mode, executing this method instructs the debugger to continue executing the program. All open files are saved. Debugger.EnterRunMode fires.
		/// </summary>
		/// <param name="WaitForBreakOrEnd">
		/// If <b>true</b>, execution is stopped and <see cref="EnterBreakMode">Debugger.EnterBreakMode</see> is fired.
		/// </param>
		public void Go(bool WaitForBreakOrEnd)
		{
			debugger.Go(WaitForBreakOrEnd);
		}

		/// <summary>
		/// Transition from break mode to run mode, resuming execution of the program with an execution point set to the cursor's location.
		/// <p>If the debugger is in design mode, execution begins at the IDE cursor. However, execution does not break at the IDE cursor unless a breakpoint is set there.</p>
		/// <p>If the debugger is in break mode, execution resumes at the execution point set to the IDE cursor.</p>.
		/// </summary>
		/// <param name="WaitForBreakOrEnd">
		/// If <b>true</b>, execution is stopped and <see cref="EnterBreakMode">Debugger.EnterBreakMode</see> is fired.
		/// </param>
		public void RunToCursor(bool WaitForBreakOrEnd)
		{
			debugger.RunToCursor(WaitForBreakOrEnd);
		}

		/// <summary>
		/// Moves the execution point to the current position of the IDE cursor in the current file.
		/// </summary>
		public void SetNextStatement()
		{
			debugger.SetNextStatement();
		}

		/// <summary>
		/// Steps into function calls. Debugger.EnterRunMode fires. Execution remains in break mode.
		/// </summary>
		/// <param name="WaitForBreakOrEnd">
		/// If <b>true</b>, execution is stopped and <see cref="Debugger.EnterBreakMode">Debugger.EnterBreakMode</see> is fired. 
		/// </param>
		public void StepInto(bool WaitForBreakOrEnd)
		{
			debugger.StepInto(WaitForBreakOrEnd);
		}

		/// <summary>
		/// Executes the remaining lines in a function. If the debugger is in break mode at a breakpoint or stepping step or stop command, as fired by <see cref="EnterBreakMode">Debugger.EnterBreakMode</see> with Reason = dbgExecutionReason, then Debugger.EnterRunMode fires and execution of all lines of code in the current function begins. Execution breaks again when a breakpoint is hit or when the end of the function is reached, at which point Debugger.EnterBreakMode fires.
		/// </summary>
		/// <param name="WaitForBreakOrEnd">
		/// If <b>true</b>, execution is stopped and <see cref="Debugger.EnterBreakMode">Debugger.EnterBreakMode</see> is fired. 
		/// </param>
		public void StepOut(bool WaitForBreakOrEnd)
		{
			debugger.StepOut(WaitForBreakOrEnd);
		}

		/// <summary>
		/// Steps over function calls, executing them as a single line. If the debugger is in break mode at a breakpoint or stepping step or stop command, as fired by <see cref="EnterBreakMode">Debugger.EnterBreakMode</see> with Reason = dbgExecutionReason, then Debugger.EnterRunMode fires and execution of one line of code begins. Execution breaks again at the next line of code, where Debugger.EnterBreakMode fires.
		/// </summary>
		/// <param name="WaitForBreakOrEnd">
		/// If <b>true</b>, execution is stopped and <see cref="Debugger.EnterBreakMode">Debugger.EnterBreakMode</see> is fired. 
		/// </param>
		public void StepOver(bool WaitForBreakOrEnd)
		{
			debugger.StepOver(WaitForBreakOrEnd);
		}

		/// <summary>
		/// Transition from break mode or run mode to design mode. Debugger.EnterDesignMode fires.
		/// </summary>
		/// <param name="WaitForDesignMode">
		/// If <b>true</b>, this method will not return until the debugger is back in design mode.
		/// </param>
		public void Stop(bool WaitForDesignMode)
		{
			debugger.Stop(WaitForDesignMode);
		}
		#endregion

		#region Events

		#region ContextChanged
		/// <summary>
		/// Passed to <see cref="ContextChanged">ContextChanged</see> event handlers. Denotes the new context of the debugger.
		/// </summary>
		public class ContextChangedEventArgs : EventArgs
		{
			private EnvDTE.Process			process;
			private EnvDTE.Program			program;
			private EnvDTE.Thread			thread;
			private EnvDTE.StackFrame		stackFrame;

			private ContextChangedEventArgs()
			{
			}


			internal ContextChangedEventArgs(EnvDTE.Process process, EnvDTE.Program program, EnvDTE.Thread thread, EnvDTE.StackFrame stackFrame)
			{
				this.process = process;
				this.program = program;
				this.thread =thread;
				this.stackFrame = stackFrame;
			}


			/// <summary>
			/// The new process.
			/// </summary>
			public EnvDTE.Process Process
			{
				get
				{
					return process;
				}
			}


			/// <summary>
			/// The new program.
			/// </summary>
			public EnvDTE.Program Program
			{
				get
				{
					return program;
				}
			}


			/// <summary>
			/// The new thread.
			/// </summary>
			public EnvDTE.Thread Thread
			{
				get
				{
					return thread;
				}
			}

			/// <summary>
			/// The new stackframe.
			/// </summary>
			public EnvDTE.StackFrame StackFrame
			{
				get
				{
					return stackFrame;
				}
			}
		}
		public delegate void ContextChangedEventHandler(ContextChangedEventArgs args);
		public event ContextChangedEventHandler ContextChanged;

		/// <summary>
		/// Handler exceptions are caught and published so they never propagate back into the
		/// debugger event source.
		/// </summary>
		private void Debugger_OnContextChanged(EnvDTE.Process NewProcess, EnvDTE.Program NewProgram, EnvDTE.Thread NewThread, EnvDTE.StackFrame NewStackFrame)
		{
			try
			{
				if (ContextChanged == null)
				{
					return;
				}

				ContextChangedEventArgs args = new ContextChangedEventArgs(NewProcess, NewProgram, NewThread, NewStackFrame);
				ContextChanged(args);
			}
			catch (Exception e)
			{
				Globals.PublishError(e);
			}
		}
		#endregion


		#region EnterBreakMode
		/// <summary>
		/// Passed to <see cref="EnterBreakMode">EnterBreakMode</see> event handlers.
		/// </summary>
		public class DebugModeChangedEventArgs : EventArgs
		{
			private DebugEventReason	reason;
			private ExecutionAction		action;

			private DebugModeChangedEventArgs()
			{
			}

			internal DebugModeChangedEventArgs(DebugEventReason reason, ExecutionAction action)
			{
				this.reason = reason;
				this.action = action;
			}

			/// <summary>
			/// The reason for the mode change.
			/// </summary>
			public DebugEventReason Reason
			{
				get
				{
					return reason;
				}
			}


			/// <summary>
			/// Specifies what action the debugger should take after the break is entered.
			/// </summary>
			public ExecutionAction Action
			{
				get
				{
					return action;
				}
				// The setter checks the current action, not the new value. Args built with Invalid
				// (design and run mode events) therefore reject any change.
				set
				{
					if (action == ExecutionAction.Invalid)
					{
						throw new InvalidOperationException();
					}
					action = value;
				}
			}
		}
		public delegate void EnterBreakModeEventHandler(DebugModeChangedEventArgs args);
		public event EnterBreakModeEventHandler EnterBreakMode;

		/// <summary>
		/// The ref parameter writes the handler's chosen action back to the debugger. The cast
		/// assumes the two enums share numeric values.
		/// </summary>
		private void Debugger_OnEnterBreakMode (EnvDTE.dbgEventReason Reason, ref EnvDTE.dbgExecutionAction ExecutionAction)
		{
			try
			{
				if (EnterBreakMode == null)
				{
					return;
				}

				DebugModeChangedEventArgs args = new DebugModeChangedEventArgs((DebugEventReason)Reason, (IxdaNix.IDE.ExecutionAction)ExecutionAction);
				EnterBreakMode(args);
				ExecutionAction = (EnvDTE.dbgExecutionAction)args.Action;
			}
			catch (Exception e)
			{
				Globals.PublishError(e);
			}
		}
		#endregion

		#region EnterDesignMode
		public delegate void EnterDesignModeEventHandler(DebugModeChangedEventArgs args);
		public event EnterDesignModeEventHandler EnterDesignMode;

		private void Debugger_OnEnterDesignMode(EnvDTE.dbgEventReason Reason)
		{
			try
			{
				if (EnterDesignMode == null)
				{
					return;
				}

				// Invalid marks Action as meaningless here, and it also locks the Action setter.
				DebugModeChangedEventArgs args = new DebugModeChangedEventArgs((DebugEventReason)Reason, ExecutionAction.Invalid);
				EnterDesignMode(args);
			}
			catch (Exception e)
			{
				Globals.PublishError(e);
			}
		}
		#endregion


		#region EnterRunMode
		public delegate void EnterRunModeEventHandler(DebugModeChangedEventArgs args);
		public event EnterRunModeEventHandler EnterRunMode;

		private void Debugger_OnEnterRunMode(EnvDTE.dbgEventReason Reason)
		{
			try
			{
				if (EnterRunMode == null)
				{
					return;
				}

				DebugModeChangedEventArgs args = new DebugModeChangedEventArgs((DebugEventReason)Reason, ExecutionAction.Invalid);
				EnterRunMode(args);
			}
			catch (Exception e)
			{
				Globals.PublishError(e);
			}
		}
		#endregion


		#region ExceptionThrown and ExceptionNotHandled
		public class DebugExceptionEventArgs : EventArgs
		{
			private ExceptionAction		action;
			private string				exceptionType;
			private string				name;
			private string				description;
			private int					code;

			private DebugExceptionEventArgs()
			{
			}


			internal DebugExceptionEventArgs(string exceptionType, string name, int code, string description, ExceptionAction action)
			{
				this.exceptionType = exceptionType;
				this.name = name;
				this.code = code;
				this.description = description;
				this.action = action;
			}


		
			public ExceptionAction Action
			{
				get
				{
					return action;
				}
				set
				{
					action = value;
				}
			}


			public string ExceptionType
			{
				get
				{
					return exceptionType;
				}
			}

			public string Name
			{
				get
				{
					return name;
				}
			}

			public string Description
			{
				get
				{
					return description;
				}
			}

			public int Code
			{
				get
				{
					return code;
				}
			}
		}

		public delegate void DebugExceptionEventHandler(DebugExceptionEventArgs args);
		public event DebugExceptionEventHandler ExceptionNotHandled;

		/// <summary>
		/// Whatever Action the handlers leave is written back through the ref parameter. If a
		/// handler throws, the original action is kept.
		/// </summary>
		private void Debugger_OnExceptionNotHandled (string ExceptionType, string Name, int Code, string Description, ref EnvDTE.dbgExceptionAction ExceptionAction)
		{
			try
			{
				if (ExceptionNotHandled == null)
				{
					return;
				}

				DebugExceptionEventArgs args = new DebugExceptionEventArgs(ExceptionType, Name, Code, Description, (IxdaNix.IDE.ExceptionAction)ExceptionAction);
				ExceptionNotHandled(args);
				ExceptionAction = (EnvDTE.dbgExceptionAction)args.Action;
			}
			catch (Exception e)
			{
				Globals.PublishError(e);
			}
		}

		public event DebugExceptionEventHandler ExceptionThrown;

		/// <summary>
		/// Same write-back rule as ExceptionNotHandled.
		/// </summary>
		private void Debugger_OnExceptionThrown(string ExceptionType, string Name, int Code, string Description, ref EnvDTE.dbgExceptionAction ExceptionAction)
		{
			try
			{
				if (ExceptionThrown == null)
				{
					return;
				}

				DebugExceptionEventArgs args = new DebugExceptionEventArgs(ExceptionType, Name, Code, Description, (IxdaNix.IDE.ExceptionAction)ExceptionAction);
				ExceptionThrown(args);
				ExceptionAction = (EnvDTE.dbgExceptionAction)args.Action;
			}
			catch (Exception e)
			{
				Globals.PublishError(e);
			}
		}
		#endregion
		#endregion
	}
}
