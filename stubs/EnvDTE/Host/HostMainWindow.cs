// Stand-in for Visual Studio's main window: the menu (File, Edit with Undo / Redo, View, Debug with Start /
// Break All / Stop Debugging, a break at a breakpoint with the locals of a file, and the steps), the bar areas the command bars dock in, the solution view, the document tabs, the
// tool window tabs (Output, Command Window, Task List, docked tool windows) and the status bar. Own code.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EnvDTE.Host
{
	public class HostMainWindow : Form
	{
		HostDTE dte;
		HostBarDock topBars = new HostBarDock(DockStyle.Top);
		HostBarDock bottomBars = new HostBarDock(DockStyle.Bottom);
		HostBarDock leftBars = new HostBarDock(DockStyle.Left);
		HostBarDock rightBars = new HostBarDock(DockStyle.Right);
		TreeView solutionView;
		TabControl documentTabs;
		TabControl toolTabs;
		ToolStripStatusLabel statusLabel;
		ToolStripProgressBar statusProgress;
		ToolStripMenuItem debugStart;
		ToolStripMenuItem debugBreak;
		ToolStripMenuItem debugStop;
		ToolStripMenuItem[] debugSteps;

		internal HostMainWindow(HostDTE dte)
		{
			this.dte = dte;
			Text = "DevEnv";
			Size = new Size(1024, 740);
			StartPosition = FormStartPosition.Manual;
			Location = new Point(20, 20);

			MenuStrip menu = new MenuStrip();
			ToolStripMenuItem file = new ToolStripMenuItem("&File");
			file.DropDownItems.Add(new ToolStripMenuItem("&Open Solution or Project...", null, delegate { OpenSolution(); }));
			file.DropDownItems.Add(new ToolStripMenuItem("&Close Solution", null, delegate { CloseSolution(); }));
			file.DropDownItems.Add(new ToolStripMenuItem("Save &All", null, delegate { dte.SaveAll(); }, Keys.Control | Keys.Shift | Keys.S));
			file.DropDownItems.Add(new ToolStripSeparator());
			file.DropDownItems.Add(new ToolStripMenuItem("E&xit", null, delegate { Close(); }));
			ToolStripMenuItem view = new ToolStripMenuItem("&View");
			view.DropDownItems.Add(new ToolStripMenuItem("&Output", null, delegate { dte.ExecuteCommand("View.Output"); }));
			view.DropDownItems.Add(new ToolStripMenuItem("&Command Window", null, delegate { dte.ExecuteCommand("View.CommandWindow"); }));
			view.DropDownItems.Add(new ToolStripMenuItem("&Task List", null, delegate { dte.ExecuteCommand("View.TaskList"); }));
			ToolStripMenuItem debug = new ToolStripMenuItem("&Debug");
			debugStart = new ToolStripMenuItem("&Start", null, delegate { dte.ExecuteCommand("Debug.Start"); }, Keys.F5);
			debugBreak = new ToolStripMenuItem("&Break All", null, delegate { dte.ExecuteCommand("Debug.BreakAll"); }, Keys.Control | Keys.Alt | Keys.Pause);
			debugStop = new ToolStripMenuItem("Stop &Debugging", null, delegate { dte.ExecuteCommand("Debug.StopDebugging"); }, Keys.Shift | Keys.F5);
			ToolStripMenuItem debugBreakpoint = new ToolStripMenuItem("Break at Break&point", null, delegate { dte.ExecuteCommand("Debug.BreakAtBreakpoint"); }, Keys.F9);
			ToolStripMenuItem debugLocals = new ToolStripMenuItem("Break at Breakpoint with &Locals from File...", null, delegate { BreakWithLocalsFile(); });
			debugSteps = new ToolStripMenuItem[]
			{
				new ToolStripMenuItem("Step &Into", null, delegate { dte.ExecuteCommand("Debug.StepInto"); }, Keys.F11),
				new ToolStripMenuItem("Step &Over", null, delegate { dte.ExecuteCommand("Debug.StepOver"); }, Keys.F10),
				new ToolStripMenuItem("Step O&ut", null, delegate { dte.ExecuteCommand("Debug.StepOut"); }, Keys.Shift | Keys.F11)
			};
			debug.DropDownItems.AddRange(new ToolStripItem[] { debugStart, debugBreak, debugStop, new ToolStripSeparator(), debugBreakpoint, debugLocals, new ToolStripSeparator() });
			debug.DropDownItems.AddRange(debugSteps);
			ToolStripMenuItem edit = new ToolStripMenuItem("&Edit");
			edit.DropDownItems.Add(new ToolStripMenuItem("&Undo", null, delegate { if(dte.ActiveDocument != null) dte.ActiveDocument.Undo(); }, Keys.Control | Keys.Z));
			edit.DropDownItems.Add(new ToolStripMenuItem("&Redo", null, delegate { if(dte.ActiveDocument != null) dte.ActiveDocument.Redo(); }, Keys.Control | Keys.Y));
			menu.Items.AddRange(new ToolStripItem[] { file, edit, view, debug });
			DebuggerModeChanged(dbgDebugMode.dbgDesignMode);

			SplitContainer outer = new SplitContainer();
			outer.Dock = DockStyle.Fill;
			outer.FixedPanel = FixedPanel.Panel1;
			solutionView = new TreeView();
			solutionView.Dock = DockStyle.Fill;
			solutionView.HideSelection = false;
			solutionView.NodeMouseDoubleClick += delegate(object sender, TreeNodeMouseClickEventArgs e)
			{
				HostProjectItem item = e.Node.Tag as HostProjectItem;
				if(item != null && !item.IsFolder)
					item.Open();
			};
			outer.Panel1.Controls.Add(solutionView);

			SplitContainer inner = new SplitContainer();
			inner.Dock = DockStyle.Fill;
			inner.Orientation = Orientation.Horizontal;
			inner.FixedPanel = FixedPanel.Panel2;
			documentTabs = new TabControl();
			documentTabs.Dock = DockStyle.Fill;
			documentTabs.SelectedIndexChanged += TabSelected;
			toolTabs = new TabControl();
			toolTabs.Dock = DockStyle.Fill;
			toolTabs.SelectedIndexChanged += TabSelected;
			inner.Panel1.Controls.Add(documentTabs);
			inner.Panel2.Controls.Add(toolTabs);
			outer.Panel2.Controls.Add(inner);

			StatusStrip status = new StatusStrip();
			statusLabel = new ToolStripStatusLabel("Ready");
			statusLabel.Spring = true;
			statusLabel.TextAlign = ContentAlignment.MiddleLeft;
			statusProgress = new ToolStripProgressBar();
			statusProgress.Visible = false;
			status.Items.Add(statusLabel);
			status.Items.Add(statusProgress);

			Controls.Add(outer);
			Controls.Add(leftBars);
			Controls.Add(rightBars);
			Controls.Add(bottomBars);
			Controls.Add(topBars);
			Controls.Add(status);
			Controls.Add(menu);
			MainMenuStrip = menu;
			Load += delegate
			{
				outer.SplitterDistance = 220;
				inner.SplitterDistance = Math.Max(100, inner.Height - 220);
			};
			// fluxbox moves a topmost dialog's whole transient group into the layer above, so after an add-in's
			// topmost dialog (About) the main window would stay above every later dialog; Visual Studio's window
			// never takes that layer, so it is asked to leave it when a dialog's close enables it again (TopMost
			// tells the window manager only of a change, hence on and off)
			EnabledChanged += delegate
			{
				if(Enabled)
				{
					TopMost = true;
					TopMost = false;
				}
			};
		}

		public TabControl DocumentTabs { get { return documentTabs; } }
		public TabControl ToolTabs { get { return toolTabs; } }
		public TreeView SolutionView { get { return solutionView; } }
		public ToolStripStatusLabel StatusLabel { get { return statusLabel; } }
		public ToolStripProgressBar StatusProgress { get { return statusProgress; } }
		public ToolStripMenuItem DebugStart { get { return debugStart; } }
		public ToolStripMenuItem DebugBreak { get { return debugBreak; } }
		public ToolStripMenuItem DebugStop { get { return debugStop; } }

		/// <summary>The bar area of a docking side: left, right, bottom, else top.</summary>
		public HostBarDock PanelFor(Microsoft.Office.Core.MsoBarPosition position)
		{
			switch(position)
			{
				case Microsoft.Office.Core.MsoBarPosition.msoBarLeft: return leftBars;
				case Microsoft.Office.Core.MsoBarPosition.msoBarRight: return rightBars;
				case Microsoft.Office.Core.MsoBarPosition.msoBarBottom: return bottomBars;
			}
			// Every other position, msoBarFloating included, gives the top area here. A floating
			// bar is docked at the top, unlike Office command bars, which float in a window of
			// their own.
			return topBars;
		}

		void TabSelected(object sender, EventArgs e)
		{
			TabPage page = ((TabControl)sender).SelectedTab;
			if(page != null && page.Tag is HostWindow)
				dte.SetActiveWindow((HostWindow)page.Tag);
		}

		void OpenSolution()
		{
			using(OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Filter = "Solutions and projects|*.sln;*.csproj;*.vbproj|All files|*.*";
				if(dialog.ShowDialog(this) == DialogResult.OK)
				{
					CloseSolution();
					if(!dte.Solution.IsOpen)
						dte.Solution.Open(dialog.FileName);
				}
			}
		}

		/// <summary>
		/// Closes the solution as the IDE's Close Solution and exit do: when documents or projects have
		/// unsaved changes it asks first whether to save them (Cancel leaves the solution open).
		/// </summary>
		public void CloseSolution()
		{
			HostSolution solution = (HostSolution)dte.Solution;
			System.Collections.Generic.List<string> changed = new System.Collections.Generic.List<string>();
			foreach(HostWindow window in ((HostWindows)dte.Windows).List)
				if(window.HostDocument != null && window.HostDocument.ProjectItem != null && !window.HostDocument.Saved)
					changed.Add(window.HostDocument.Name);
			foreach(HostProject project in solution.ProjectList)
				if(project.IsDirty)
					changed.Add(project.Name);
			bool save = false;
			if(changed.Count > 0)
			{
				DialogResult answer = MessageBox.Show(this, "Save changes to the following items?\r\n\r\n" + string.Join("\r\n", changed), Text, MessageBoxButtons.YesNoCancel);
				if(answer == DialogResult.Cancel)
					return;
				save = answer == DialogResult.Yes;
			}
			solution.Close(save);
		}

		internal void DebuggerModeChanged(dbgDebugMode mode)
		{
			debugStart.Enabled = mode != dbgDebugMode.dbgRunMode;
			debugStart.Text = mode == dbgDebugMode.dbgBreakMode ? "&Continue" : "&Start";
			debugBreak.Enabled = mode == dbgDebugMode.dbgRunMode;
			debugStop.Enabled = mode != dbgDebugMode.dbgDesignMode;
			if(debugSteps != null)
				foreach(ToolStripMenuItem step in debugSteps)
					step.Enabled = mode != dbgDebugMode.dbgRunMode;
		}

		/// <summary>Asks for a locals file (in the startup project's folder) and breaks at a breakpoint with it.</summary>
		void BreakWithLocalsFile()
		{
			using(OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Filter = "Locals files (*.xml)|*.xml|All files|*.*";
				HostProject project = ((HostSolution)dte.Solution).StartupProjectItem;
				if(project != null)
					dialog.InitialDirectory = project.Folder;
				if(dialog.ShowDialog(this) == DialogResult.OK)
					dte.ExecuteCommand("Debug.BreakAtBreakpoint", dialog.FileName);
			}
		}

		/// <summary>Rebuilds the solution view and the title after the solution or its items changed.</summary>
		internal void SolutionChanged()
		{
			HostSolution solution = (HostSolution)dte.Solution;
			Text = solution.IsOpen ? System.IO.Path.GetFileNameWithoutExtension(solution.FullName) + " - DevEnv" : "DevEnv";
			solutionView.BeginUpdate();
			solutionView.Nodes.Clear();
			if(solution.IsOpen)
			{
				TreeNode root = solutionView.Nodes.Add("Solution '" + System.IO.Path.GetFileNameWithoutExtension(solution.FullName) + "'");
				foreach(HostProject project in solution.ProjectList)
				{
					TreeNode node = root.Nodes.Add(project.Name);
					node.Tag = project;
					AddItems(node, (HostProjectItems)project.ProjectItems);
					node.Expand();
				}
				root.Expand();
			}
			solutionView.EndUpdate();
		}

		void AddItems(TreeNode parent, HostProjectItems items)
		{
			foreach(HostProjectItem item in items.List)
			{
				TreeNode node = parent.Nodes.Add(item.Name);
				node.Tag = item;
				AddItems(node, (HostProjectItems)item.ProjectItems);
			}
		}

		internal void ExpandItem(HostProjectItem item)
		{
			TreeNode node = Find(solutionView.Nodes, item);
			if(node != null)
			{
				node.Expand();
				node.EnsureVisible();
			}
		}

		static TreeNode Find(TreeNodeCollection nodes, object tag)
		{
			foreach(TreeNode node in nodes)
			{
				if(node.Tag == tag)
					return node;
				TreeNode found = Find(node.Nodes, tag);
				if(found != null)
					return found;
			}
			return null;
		}
	}
}
