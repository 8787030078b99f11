// Stand-in for Visual Studio's output window and its panes (EnvDTE.OutputWindow, OutputWindowPane),
// the command window (EnvDTE.CommandWindow) and the task list (EnvDTE.TaskList): each is a tool window
// docked in the host's main window. Panes keep their text and show the chosen one; the command window
// runs the host's named commands; the task list lists its items. Own code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace EnvDTE.Host
{
	public class HostOutputWindow : OutputWindow
	{
		HostDTE dte;
		HostWindow window;
		HostOutputWindowPanes panes;
		HostOutputWindowPane activePane;
		ComboBox paneList;
		TextBox text;

		internal HostOutputWindow(HostDTE dte)
		{
			this.dte = dte;
			panes = new HostOutputWindowPanes(this);
			Panel view = new Panel();
			text = HostWindow.CreateTextView(true);
			text.Dock = DockStyle.Fill;
			paneList = new ComboBox();
			paneList.DropDownStyle = ComboBoxStyle.DropDownList;
			paneList.Dock = DockStyle.Top;
			paneList.SelectedIndexChanged += delegate
			{
				if(paneList.SelectedIndex >= 0)
					panes.List[paneList.SelectedIndex].Activate();
			};
			view.Controls.Add(text);
			view.Controls.Add(paneList);
			window = new HostWindow(dte, "Output", HostWindow.ToolKind, Constants.vsWindowKindOutput, view, this, false);
			window.Visible = true;
		}

		public HostWindow Window { get { return window; } }
		public HostOutputWindowPanes Panes { get { return panes; } }
		public OutputWindowPane ActivePane { get { return activePane; } }
		public OutputWindowPanes OutputWindowPanes { get { return panes; } }
		public Window Parent { get { return window; } }

		/// <summary>Shows a pane's text in the view.</summary>
		internal void Show(HostOutputWindowPane pane)
		{
			if(dte.MainWindow.IsHandleCreated && dte.MainWindow.InvokeRequired)
			{
				dte.OnUi(delegate { Show(pane); });
				return;
			}
			activePane = pane;
			int index = panes.List.IndexOf(pane);
			if(paneList.SelectedIndex != index)
				paneList.SelectedIndex = index;
			text.Text = pane.Text;
			text.SelectionStart = text.TextLength;
			text.ScrollToCaret();
		}

		internal void Added(HostOutputWindowPane pane)
		{
			paneList.Items.Add(pane.Name);
			if(activePane == null)
				pane.Activate();
		}

		internal void Appended(HostOutputWindowPane pane, string added)
		{
			dte.OnUi(delegate
			{
				if(pane == activePane)
					text.AppendText(added);
			});
		}

		internal DTE DTE { get { return dte; } }
	}

	public class HostOutputWindowPanes : OutputWindowPanes
	{
		HostOutputWindow parent;
		List<HostOutputWindowPane> list = new List<HostOutputWindowPane>();

		internal HostOutputWindowPanes(HostOutputWindow parent)
		{
			this.parent = parent;
		}

		public List<HostOutputWindowPane> List { get { return list; } }
		public int Count { get { return list.Count; } }
		public OutputWindow Parent { get { return parent; } }

		/// <summary>The pane of that name: the one there is, or a new one.</summary>
		public OutputWindowPane Add(string Name)
		{
			// Asking for a name already in use gives back that pane, unlike Visual Studio, whose
			// Add makes a further pane of the same name on every call.
			foreach(HostOutputWindowPane existing in list)
				if(existing.Name == Name)
					return existing;
			HostOutputWindowPane pane = new HostOutputWindowPane(parent, this, Name);
			list.Add(pane);
			parent.Added(pane);
			return pane;
		}

		/// <summary>A pane by 1-based index or by name.</summary>
		public OutputWindowPane Item(object index)
		{
			if(index is int)
				return list[(int)index - 1];
			foreach(HostOutputWindowPane pane in list)
				if(pane.Name == (string)index)
					return pane;
			throw new ArgumentException("There is no output pane " + index, "index");
		}

		public IEnumerator GetEnumerator()
		{
			return list.ToArray().GetEnumerator();
		}
	}

	public class HostOutputWindowPane : OutputWindowPane
	{
		HostOutputWindow window;
		HostOutputWindowPanes collection;
		StringBuilder text = new StringBuilder();

		internal HostOutputWindowPane(HostOutputWindow window, HostOutputWindowPanes collection, string name)
		{
			this.window = window;
			this.collection = collection;
			Name = name;
			Guid = "{" + System.Guid.NewGuid().ToString().ToUpperInvariant() + "}";
		}

		/// <summary>All the text written to the pane since it was last cleared.</summary>
		public string Text { get { lock(text) return text.ToString(); } }

		public OutputWindowPanes Collection { get { return collection; } }
		public string Guid { get; private set; }
		public string Name { get; private set; }

		HostPaneDocument document;
		bool writing;

		/// <summary>
		/// The pane's text as a text document (its Parent activates the pane): it follows what is written
		/// to the pane, and an edit made through it becomes the pane's text.
		/// </summary>
		public virtual TextDocument TextDocument
		{
			get
			{
				if(document == null)
				{
					document = new HostPaneDocument((HostDTE)window.DTE, Name, Text, () => window.Window, delegate { window.Window.Activate(); Activate(); });
					document.TextDocument.Changed += delegate
					{
						if(writing)
							return;
						lock(text)
						{
							text.Length = 0;
							text.Append(document.TextDocument.Text.Replace("\n", document.TextDocument.NewLine));
						}
						if(window.ActivePane == this)
							window.Show(this);
					};
				}
				return document.TextDocument;
			}
		}

		/// <summary>Writes to the pane's text document what was written to the pane.</summary>
		void Follow(Action<HostTextDocument> write)
		{
			if(document != null)
				((HostDTE)window.DTE).OnUi(delegate
				{
					writing = true;
					try
					{
						write(document.TextDocument);
					}
					finally
					{
						writing = false;
					}
				});
		}

		public void Activate()
		{
			window.Show(this);
		}

		public void Clear()
		{
			lock(text)
				text.Length = 0;
			if(window.ActivePane == this)
				window.Show(this);
			Follow(d => d.SetText("", false));
		}

		/// <summary>Makes a task of every line of the form "file(line): message" or "file(line,column): message".</summary>
		public void ForceItemsToTaskList()
		{
			// This parses the pane's text line by line into tasks, whereas Visual Studio's
			// ForceItemsToTaskList sends on the task items written with OutputTaskItemString that
			// have not yet reached the task list.
			Regex line = new Regex(@"^\s*(?<file>[^(\r\n]+)\((?<line>\d+)(,\d+)?\)\s*:\s*(?<message>.*?)\s*$", RegexOptions.Multiline);
			TaskItems items = ((HostDTE)window.DTE).TaskList.TaskItems;
			foreach(Match match in line.Matches(Text))
				items.Add(Name, "", match.Groups["message"].Value, vsTaskPriority.vsTaskPriorityMedium, null, false, match.Groups["file"].Value.Trim(), int.Parse(match.Groups["line"].Value), true, true);
		}

		public void OutputString(string Text)
		{
			lock(text)
				text.Append(Text);
			window.Appended(this, Text);
			Follow(d => d.Append(Text));
		}
	}

	public class HostCommandWindow : CommandWindow
	{
		HostDTE dte;
		HostWindow window;
		TextBox output;
		TextBox input;

		internal HostCommandWindow(HostDTE dte)
		{
			this.dte = dte;
			Panel view = new Panel();
			output = HostWindow.CreateTextView(true);
			output.Dock = DockStyle.Fill;
			input = new TextBox();
			input.Dock = DockStyle.Bottom;
			input.KeyDown += delegate(object sender, KeyEventArgs e)
			{
				if(e.KeyCode == Keys.Enter)
				{
					string command = input.Text;
					input.Text = "";
					SendInput(command, true);
					e.Handled = true;
					e.SuppressKeyPress = true;
				}
			};
			view.Controls.Add(output);
			view.Controls.Add(input);
			window = new HostWindow(dte, "Command Window", HostWindow.ToolKind, Constants.vsWindowKindCommandWindow, view, this, false);
			window.Visible = true;
		}

		public HostWindow Window { get { return window; } }
		public Window Parent { get { return window; } }

		/// <summary>The window's text.</summary>
		public string Text { get { return output.Text; } }

		HostPaneDocument document;
		bool writing;

		/// <summary>
		/// The window's text as a text document (its Parent activates the window): it follows what is
		/// written, and an edit made through it becomes the window's text.
		/// </summary>
		public virtual TextDocument TextDocument
		{
			get
			{
				if(document == null)
				{
					document = new HostPaneDocument(dte, "Command Window", output.Text, () => window, delegate { window.Activate(); });
					document.TextDocument.Changed += delegate
					{
						if(!writing)
							output.Text = document.TextDocument.Text.Replace("\n", "\r\n");
					};
				}
				return document.TextDocument;
			}
		}

		void Follow(Action<HostTextDocument> write)
		{
			if(document == null)
				return;
			writing = true;
			try
			{
				write(document.TextDocument);
			}
			finally
			{
				writing = false;
			}
		}

		public void Clear()
		{
			output.Text = "";
			Follow(d => d.SetText("", false));
		}

		public void OutputString(string Text)
		{
			output.AppendText(Text);
			Follow(d => d.Append(Text));
		}

		/// <summary>
		/// Types a command into the window; executed, its name and arguments go to the host's named
		/// commands, and an unknown one is reported as the IDE does.
		/// </summary>
		public void SendInput(string Command, bool Execute)
		{
			if(!Execute)
			{
				input.Text += Command;
				return;
			}
			string line = (input.Text + Command).Trim();
			input.Text = "";
			OutputString(">" + line + "\r\n");
			if(line == "")
				return;
			int space = line.IndexOf(' ');
			string name = space < 0 ? line : line.Substring(0, space);
			string args = space < 0 ? "" : line.Substring(space + 1);
			try
			{
				dte.ExecuteCommand(name, args);
			}
			catch(Exception exception)
			{
				OutputString(exception.Message + "\r\n");
			}
		}
	}

	public class HostTaskList : TaskList
	{
		HostWindow window;
		HostTaskItems items;
		ListView view;

		internal HostTaskList(HostDTE dte)
		{
			view = new ListView();
			view.View = View.Details;
			view.FullRowSelect = true;
			view.Columns.Add("!", 30);
			view.Columns.Add("Description", 360);
			view.Columns.Add("File", 200);
			view.Columns.Add("Line", 50);
			view.Columns.Add("Category", 100);
			view.KeyDown += delegate(object sender, KeyEventArgs e)
			{
				if(e.KeyCode == Keys.Delete)
					foreach(ListViewItem row in view.SelectedItems)
						if(((HostTaskItem)row.Tag).CanUserDelete)
							((HostTaskItem)row.Tag).Delete();
			};
			items = new HostTaskItems(this);
			window = new HostWindow(dte, "Task List", HostWindow.ToolKind, Constants.vsWindowKindTaskList, view, this, false);
			window.Visible = true;
		}

		public HostWindow Window { get { return window; } }
		public TaskItems TaskItems { get { return items; } }
		public HostTaskItems HostTaskItems { get { return items; } }

		internal void Refresh()
		{
			view.BeginUpdate();
			view.Items.Clear();
			view.CheckBoxes = items.List.Exists(i => i.Checkable);
			foreach(HostTaskItem item in items.List)
			{
				ListViewItem row = new ListViewItem(new string[] { item.Priority.ToString().Substring("vsTaskPriority".Length, 1), item.Description, item.FileName, item.Line > 0 ? item.Line.ToString() : "", item.Category });
				row.Tag = item;
				view.Items.Add(row);
			}
			view.EndUpdate();
		}
	}

	public class HostTaskItems : TaskItems
	{
		HostTaskList list;
		List<HostTaskItem> items = new List<HostTaskItem>();

		internal HostTaskItems(HostTaskList list)
		{
			this.list = list;
		}

		public List<HostTaskItem> List { get { return items; } }
		public int Count { get { return items.Count; } }

		public TaskItem Add(string Category, string SubCategory, string Description, vsTaskPriority Priority = vsTaskPriority.vsTaskPriorityMedium, object Icon = null, bool Checkable = false, string File = "", int Line = -1, bool CanUserDelete = true, bool FlushItem = true)
		{
			// The Icon argument is ignored here, while Visual Studio shows it as the task's icon.
			HostTaskItem item = new HostTaskItem(this);
			item.Category = Category;
			item.SubCategory = SubCategory;
			item.Description = Description;
			item.Priority = Priority;
			item.Checkable = Checkable;
			item.FileName = File;
			item.Line = Line;
			item.CanUserDelete = CanUserDelete;
			items.Add(item);
			if(FlushItem)
				list.Refresh();
			return item;
		}

		internal void Remove(HostTaskItem item)
		{
			items.Remove(item);
			list.Refresh();
		}
	}

	public class HostTaskItem : TaskItem
	{
		HostTaskItems collection;

		internal HostTaskItem(HostTaskItems collection)
		{
			this.collection = collection;
		}

		public string Category { get; set; }
		public string SubCategory { get; set; }
		public string Description { get; set; }
		public vsTaskPriority Priority { get; set; }
		public bool Checkable { get; set; }
		public string FileName { get; set; }
		public int Line { get; set; }
		public bool CanUserDelete { get; set; }

		public void Delete()
		{
			collection.Remove(this);
		}
	}
}
