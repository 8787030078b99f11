// Stand-in for Visual Studio's windows (EnvDTE.Window, Windows, LinkedWindows): tool windows, document
// windows and linked window frames shown in the host's main window (docked, as tab pages) or floating
// (as forms of their own). A tool window creates its control from the ProgId it is given: the type
// with that [ProgId] or that full name, looked up in the loaded assemblies. Own code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace EnvDTE.Host
{
	public class HostWindows : Windows
	{
		HostDTE dte;
		List<HostWindow> list = new List<HostWindow>();

		internal HostWindows(HostDTE dte)
		{
			this.dte = dte;
		}

		public List<HostWindow> List { get { return list; } }
		public int Count { get { return list.Count; } }
		public DTE Parent { get { return dte; } }

		public IEnumerator GetEnumerator()
		{
			return list.ToArray().GetEnumerator();
		}

		/// <summary>A window by 1-based index, by kind GUID (ObjectKind) or by caption; unknown ones throw.</summary>
		public Window Item(object index)
		{
			if(index is int)
				return list[(int)index - 1];
			string key = index as string;
			if(key != null)
			{
				string guid = NormalizeGuid(key);
				foreach(HostWindow window in list)
					if(window.ObjectKind == guid)
						return window;
				foreach(HostWindow window in list)
					if(window.Caption == key)
						return window;
			}
			throw new ArgumentException("There is no window " + index, "index");
		}

		/// <summary>
		/// Creates a tool window hosting a new instance of the control type the ProgId names; the control
		/// comes back in DocObj and as the window's Object. The window starts hidden and floating.
		/// </summary>
		public Window CreateToolWindow(AddIn AddInInst, string ProgID, string Caption, string GuidPosition, ref object DocObj)
		{
			string guid = NormalizeGuid(GuidPosition);
			if(list.Any(w => w.ObjectKind == guid))
				throw new ArgumentException("A tool window " + GuidPosition + " exists already", "GuidPosition");
			Type type = FindType(ProgID);
			if(type == null)
				throw new ArgumentException("No control type has the ProgId " + ProgID, "ProgID");
			Control control = (Control)Activator.CreateInstance(type);
			HostWindow window = new HostWindow(dte, Caption, HostWindow.ToolKind, guid, control, control, true);
			DocObj = control;
			return window;
		}

		/// <summary>A frame that shows two (later more) tool windows together: tabbed, one above the other or side by side.</summary>
		public Window CreateLinkedWindowFrame(Window Window1, Window Window2, vsLinkedWindowType Link)
		{
			HostLinkedWindowFrame frame = new HostLinkedWindowFrame(dte, Link);
			frame.LinkedWindows.Add(Window1);
			frame.LinkedWindows.Add(Window2);
			return frame;
		}

		internal static string NormalizeGuid(string text)
		{
			Guid guid;
			if(Guid.TryParse(text, out guid))
				return "{" + guid.ToString().ToUpperInvariant() + "}";
			return text;
		}

		/// <summary>The type with the [ProgId] given, else with that full name, in the loaded assemblies.</summary>
		internal static Type FindType(string progId)
		{
			Type byName = null;
			foreach(System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch(System.Reflection.ReflectionTypeLoadException exception)
				{
					types = exception.Types.Where(t => t != null).ToArray();
				}
				catch(Exception)
				{
					continue;
				}
				foreach(Type type in types)
				{
					ProgIdAttribute attribute = (ProgIdAttribute)Attribute.GetCustomAttribute(type, typeof(ProgIdAttribute), false);
					if(attribute != null && attribute.Value == progId)
						return type;
					if(byName == null && type.FullName == progId)
						byName = type;
				}
			}
			return byName;
		}
	}

	/// <summary>
	/// A window: its content control is shown docked (a tab page of the main window: documents above,
	/// tool windows below) or floating (a form of its own, owned by the main window), or inside a linked
	/// window frame. Members of a closed window throw a COMException, as the IDE's do.
	/// </summary>
	public class HostWindow : Window
	{
		public const string ToolKind = "Tool";
		public const string DocumentKind = "Document";

		protected HostDTE dte;
		string caption;
		string kind;
		string objectKind;
		Control content;
		object obj;
		bool floating;
		bool visible;
		bool closed;
		bool linkable = true;
		bool autoHides;
		vsWindowState windowState = vsWindowState.vsWindowStateNormal;
		Rectangle floatBounds;
		Form form;
		TabPage page;
		Control attached;
		internal HostLinkedWindowFrame frame;

		public HostWindow(HostDTE dte, string caption, string kind, string objectKind, Control content, object obj, bool floating)
		{
			this.dte = dte;
			this.caption = caption;
			this.kind = kind;
			this.objectKind = objectKind;
			this.content = content;
			this.obj = obj;
			this.floating = floating;
			content.Dock = DockStyle.Fill;
			content.Enter += delegate { dte.SetActiveWindow(this); };
			Rectangle main = dte.MainWindow.Bounds;
			floatBounds = new Rectangle(main.Left + 60 + 20 * (((HostWindows)dte.Windows).Count % 8), main.Top + 80 + 20 * (((HostWindows)dte.Windows).Count % 8), 320, 280);
			((HostWindows)dte.Windows).List.Add(this);
			Place();
		}

		public Control Content { get { return content; } }
		internal bool OwnVisible { get { return visible; } }
		public bool IsClosed { get { return closed; } }
		public virtual HostDocument HostDocument { get { return null; } }

		/// <summary>The tab control a docked window of this kind goes to.</summary>
		TabControl DockTabs
		{
			get { return kind == DocumentKind ? dte.MainWindow.DocumentTabs : dte.MainWindow.ToolTabs; }
		}

		/// <summary>Puts the content into the container its state calls for and shows that as Visible says.</summary>
		internal void Place()
		{
			if(frame != null)
			{
				HideOwn();
				frame.Relayout();
				return;
			}
			if(floating)
			{
				if(form == null)
				{
					form = new Form();
					form.Text = caption;
					form.FormBorderStyle = FormBorderStyle.SizableToolWindow;
					form.ShowInTaskbar = false;
					form.StartPosition = FormStartPosition.Manual;
					form.Bounds = floatBounds;
					form.Owner = dte.MainWindow;
					form.Activated += delegate { dte.SetActiveWindow(this); };
					form.FormClosing += delegate(object sender, FormClosingEventArgs e)
					{
						// The close box hides a tool window, as in the IDE; closing it is Close().
						if(e.CloseReason == CloseReason.UserClosing && !closed)
						{
							e.Cancel = true;
							Visible = false;
							// Mono's Form.Close (the close box) marks the form closed all the same, and
							// Form.ActiveForm passes over a closed form: the mark goes once Close returns.
							form.BeginInvoke((MethodInvoker)delegate { typeof(Form).GetField("closed", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(form, false); });
						}
					};
				}
				if(page != null && page.Parent != null)
					((TabControl)page.Parent).TabPages.Remove(page);
				content.Parent = form;
				form.Visible = visible;
			}
			else
			{
				if(page == null)
				{
					page = new TabPage(caption);
					page.Tag = this;
				}
				if(form != null)
				{
					floatBounds = form.Bounds;
					form.Hide();
				}
				content.Parent = page;
				ShowPage(visible);
			}
		}

		void HideOwn()
		{
			if(form != null)
				form.Hide();
			if(page != null && page.Parent != null)
				((TabControl)page.Parent).TabPages.Remove(page);
		}

		void ShowPage(bool show)
		{
			TabControl tabs = DockTabs;
			if(show && page.Parent == null)
				tabs.TabPages.Add(page);
			else if(!show && page.Parent != null)
				tabs.TabPages.Remove(page);
		}

		/// <summary>
		/// A call from another thread (a wrapper's finalizer) goes to the UI thread, as COM hands it
		/// to Visual Studio's; true when it was handed on. Once the main window has closed, the
		/// message loop has ended and the windows are gone: a call then fails as a call into an IDE
		/// that has shut down does (run on the calling thread, a hide would wait for ever for the
		/// window system's answer that only the ended loop reads).
		/// </summary>
		protected bool Marshalled(MethodInvoker call)
		{
			if(dte.MainWindow.IsDisposed)
				throw new COMException("The object invoked has disconnected from its clients.", unchecked((int)0x80010108));
			if(!dte.MainWindow.IsHandleCreated || !dte.MainWindow.InvokeRequired)
				return false;
			dte.MainWindow.BeginInvoke(call);
			return true;
		}

		protected void Check()
		{
			if(closed)
				throw new COMException("The window has been closed.");
		}

		/// <summary>The control the window shows on screen: its frame's, its form or its tab page.</summary>
		Control Container
		{
			get
			{
				if(frame != null)
					return frame.Container;
				return floating ? (Control)form : page;
			}
		}

		public bool AutoHides
		{
			get { Check(); return autoHides; }
			set { Check(); autoHides = value; }
		}

		public string Caption
		{
			get { Check(); return caption; }
			set
			{
				Check();
				caption = value;
				if(form != null)
					form.Text = value;
				if(page != null)
					page.Text = value;
				if(frame != null)
					frame.Relayout();
			}
		}

		public Windows Collection { get { Check(); return dte.Windows; } }
		public virtual Document Document { get { Check(); return HostDocument; } }

		public int Height
		{
			get { Check(); return Container.Height; }
			set { Check(); floatBounds.Height = value; if(floating && frame == null) form.Height = value; }
		}

		public int Width
		{
			get { Check(); return Container.Width; }
			set { Check(); floatBounds.Width = value; if(floating && frame == null) form.Width = value; }
		}

		public int Left
		{
			get { Check(); return Container.PointToScreen(Point.Empty).X; }
			set { Check(); floatBounds.X = value; if(floating && frame == null) form.Left = value; }
		}

		public int Top
		{
			get { Check(); return Container.PointToScreen(Point.Empty).Y; }
			set { Check(); floatBounds.Y = value; if(floating && frame == null) form.Top = value; }
		}

		public int HWnd
		{
			get { Check(); return Container.Handle.ToInt32(); }
		}

		public bool IsFloating
		{
			get { Check(); return frame != null ? frame.IsFloating : floating; }
			set
			{
				Check();
				if(frame != null)
				{
					frame.IsFloating = value;
					return;
				}
				floating = value;
				Place();
			}
		}

		public string Kind { get { Check(); return kind; } }
		public string ObjectKind { get { Check(); return objectKind; } }
		public object Object { get { Check(); return obj; } }

		public bool Linkable
		{
			get { Check(); return linkable; }
			set { Check(); linkable = value; }
		}

		public Window LinkedWindowFrame { get { Check(); return frame; } }
		public virtual LinkedWindows LinkedWindows { get { Check(); return null; } }

		public Project Project
		{
			get { Check(); return HostDocument != null && HostDocument.ProjectItem != null ? HostDocument.ProjectItem.ContainingProject : null; }
		}

		public ProjectItem ProjectItem
		{
			get { Check(); return HostDocument != null ? HostDocument.ProjectItem : null; }
		}

		public object Selection
		{
			get { Check(); return HostDocument != null ? HostDocument.Selection : null; }
		}

		public bool Visible
		{
			get { Check(); return frame != null ? frame.Visible : visible; }
			set
			{
				if(Marshalled(delegate { if(!closed) Visible = value; }))
					return;
				Check();
				visible = value;
				if(frame != null)
				{
					if(value)
					{
						frame.Visible = true;
						frame.Select(this);
					}
					return;
				}
				if(floating)
					form.Visible = value;
				else
					ShowPage(value);
			}
		}

		public vsWindowState WindowState
		{
			get { Check(); return floating && form != null ? (vsWindowState)form.WindowState : windowState; }
			set
			{
				Check();
				windowState = value;
				if(floating && form != null)
					form.WindowState = (FormWindowState)value;
			}
		}

		/// <summary>Shows the window and gives it the focus; it becomes the active window.</summary>
		public void Activate()
		{
			Check();
			Visible = true;
			if(frame != null)
				frame.Activate();
			else if(floating)
				form.Activate();
			else
				DockTabs.SelectedTab = page;
			dte.SetActiveWindow(this);
		}

		/// <summary>Puts the control with that window handle into this window.</summary>
		public void Attach(int lWindowHandle)
		{
			Check();
			Control control = Control.FromHandle(new IntPtr(lWindowHandle));
			if(control == null)
				throw new ArgumentException("No control has the window handle " + lWindowHandle);
			Detach();
			attached = control;
			control.Dock = DockStyle.Fill;
			content.Controls.Add(control);
			control.BringToFront();
		}

		public void Detach()
		{
			Check();
			if(attached != null)
			{
				content.Controls.Remove(attached);
				attached = null;
			}
		}

		public void SetFocus()
		{
			Activate();
			content.Focus();
		}

		/// <summary>Shows a picture (a HostPicture, or an OLE picture where Windows Forms converts it) on the window's tab.</summary>
		public void SetTabPicture(object Picture)
		{
			Check();
			Image image = HostPicture.ToImage(Picture);
			if(page == null || image == null)
				return;
			TabControl tabs = DockTabs;
			if(tabs.ImageList == null)
				tabs.ImageList = new ImageList();
			string key = GetHashCode().ToString();
			tabs.ImageList.Images.RemoveByKey(key);
			tabs.ImageList.Images.Add(key, image);
			page.ImageKey = key;
		}

		/// <summary>
		/// Closes the window: its document asks to be saved as the option says; DocumentClosing and
		/// WindowClosing are raised; then the window leaves the Windows collection.
		/// </summary>
		public virtual void Close(vsSaveChanges SaveChanges = vsSaveChanges.vsSaveChangesNo)
		{
			if(Marshalled(delegate { if(!closed) Close(SaveChanges); }))
				return;
			Check();
			if(HostDocument != null && !HostDocument.Saved)
			{
				if(SaveChanges == vsSaveChanges.vsSaveChangesPrompt)
				{
					DialogResult answer = MessageBox.Show(dte.MainWindow, "Save changes to " + HostDocument.Name + "?", caption, MessageBoxButtons.YesNoCancel);
					if(answer == DialogResult.Cancel)
						return;
					SaveChanges = answer == DialogResult.Yes ? vsSaveChanges.vsSaveChangesYes : vsSaveChanges.vsSaveChangesNo;
				}
				if(SaveChanges == vsSaveChanges.vsSaveChangesYes)
					HostDocument.Save();
			}
			if(HostDocument != null)
				dte.HostEvents.RaiseDocumentClosing(HostDocument);
			dte.HostEvents.RaiseWindowClosing(this);
			if(frame != null)
				frame.LinkedWindows.Remove(this);
			ReleaseMembers();
			HideOwn();
			if(form != null)
				form.Dispose();
			closed = true;
			((HostWindows)dte.Windows).List.Remove(this);
			dte.WindowClosed(this);
		}

		protected virtual void ReleaseMembers()
		{
		}

		internal void Unlink()
		{
			frame = null;
			floating = true;
			Place();
		}

		public override string ToString()
		{
			return caption;
		}

		/// <summary>A text view for a document or pane: multi-line, monospaced, not wrapping.</summary>
		public static TextBox CreateTextView(bool readOnly)
		{
			TextBox text = new TextBox();
			text.Multiline = true;
			text.ReadOnly = readOnly;
			text.WordWrap = false;
			text.AcceptsTab = true;
			text.ScrollBars = ScrollBars.Both;
			text.Font = new Font(FontFamily.GenericMonospace, 9f);
			text.HideSelection = false;
			return text;
		}
	}

	/// <summary>A linked window frame: its member windows' contents shown together in one window.</summary>
	public class HostLinkedWindowFrame : HostWindow
	{
		HostLinkedWindows members;
		vsLinkedWindowType type;

		internal HostLinkedWindowFrame(HostDTE dte, vsLinkedWindowType type)
			: base(dte, "", ToolKind, HostWindows.NormalizeGuid(Guid.NewGuid().ToString()), new Panel(), null, true)
		{
			this.type = type;
			members = new HostLinkedWindows(this);
		}

		public HostLinkedWindows Members { get { return members; } }
		public override LinkedWindows LinkedWindows { get { Check(); return members; } }
		public vsLinkedWindowType Type { get { return type; } }

		internal new Control Container { get { return Content.Parent; } }

		/// <summary>Rebuilds the frame's content: a tab per member, or the members in a column or a row.</summary>
		internal void Relayout()
		{
			Control panel = Content;
			foreach(Control control in panel.Controls.Cast<Control>().ToArray())
				panel.Controls.Remove(control);
			Control layout;
			if(type == vsLinkedWindowType.vsLinkedWindowTypeTabbed)
			{
				TabControl tabs = new TabControl();
				foreach(HostWindow member in members.List)
				{
					TabPage page = new TabPage(member.Caption);
					page.Tag = member;
					member.Content.Parent = page;
					tabs.TabPages.Add(page);
				}
				layout = tabs;
			}
			else
			{
				bool column = type == vsLinkedWindowType.vsLinkedWindowTypeVertical;
				TableLayoutPanel table = new TableLayoutPanel();
				table.RowCount = column ? Math.Max(members.List.Count, 1) : 1;
				table.ColumnCount = column ? 1 : Math.Max(members.List.Count, 1);
				for(int index = 0; index < members.List.Count; index++)
				{
					if(column)
						table.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / members.List.Count));
					else
						table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / members.List.Count));
					table.Controls.Add(members.List[index].Content, column ? 0 : index, column ? index : 0);
				}
				layout = table;
			}
			layout.Dock = DockStyle.Fill;
			panel.Controls.Add(layout);
			Caption = string.Join(" / ", members.List.Select(m => m.Caption).ToArray());
		}

		/// <summary>Brings a member's tab to the front.</summary>
		internal void Select(HostWindow member)
		{
			TabControl tabs = Content.Controls.Count > 0 ? Content.Controls[0] as TabControl : null;
			if(tabs != null)
				foreach(TabPage page in tabs.TabPages)
					if(page.Tag == member)
						tabs.SelectedTab = page;
		}

		protected override void ReleaseMembers()
		{
			foreach(HostWindow member in members.List.ToArray())
				members.Remove(member);
		}
	}

	public class HostLinkedWindows : LinkedWindows
	{
		HostLinkedWindowFrame frame;
		List<HostWindow> list = new List<HostWindow>();

		internal HostLinkedWindows(HostLinkedWindowFrame frame)
		{
			this.frame = frame;
		}

		public List<HostWindow> List { get { return list; } }
		public Window Parent { get { return frame; } }

		public IEnumerator GetEnumerator()
		{
			return list.ToArray().GetEnumerator();
		}

		/// <summary>Moves a linkable window into the frame.</summary>
		public void Add(Window Window)
		{
			HostWindow window = (HostWindow)Window;
			if(!window.Linkable)
				throw new InvalidOperationException("The window " + window.Caption + " is not linkable");
			if(window.frame != null)
				window.frame.Members.Remove(window);
			list.Add(window);
			window.frame = frame;
			window.Place();
			if(window.OwnVisible)
				frame.Visible = true;
		}

		/// <summary>Takes a window out of the frame; it floats on its own again.</summary>
		public void Remove(Window Window)
		{
			HostWindow window = (HostWindow)Window;
			if(!list.Remove(window))
				return;
			window.Unlink();
			frame.Relayout();
		}
	}
}
