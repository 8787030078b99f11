using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.InteropServices;
using IxdaNix;
using IxdaNix.DOM;
using IxdaNix.IDE;
using IxdaNix.PluginInterface;
using Process = System.Diagnostics.Process;

namespace ScreenCapture {
	public class ScreenCapturePlugin : IIxdaNixPlugin {	
		// Members
		private const string CT_DESKTOP = "Entire Screen";
		private const string CT_ACTIVE = "Active Window";
		private const string CT_SELECT = "Select the window object with mouse";
		private const string TOOLWINDOW_GUID = "{4A3840E0-0C5D-43f8-B03C-025B32BE72B4}";

		private Toolbar toolbar;
		private ToolbarButton cmdRun;
		private ToolbarButton cmdShowCaptures;
		private ToolbarCombo captureType;
		private Toolwindow toolwindow;
		
		private Captures captures;
		private HotKeyForm hotkey; // Key hooker
		
		// Properties
		public string Description { get { return @"Screen capture utility.  This plugin can capture snapshots of the entire screen, the active window, a window object selected with the mouse, or the program that is currently running from the VS.NET IDE.  This plugin supports the CTRL-SHIFT-C hotkey, allowing it to capture screenshots with the press of a key combination, even when the VS.NET IDE is notthe active window."; } }
		public string ID { get { return "IxdaNix.Plugins.ScreenCapture"; } }
		public string Name { get { return "IxdaNix Screen Capture"; } }

		// Methods
		public ScreenCapturePlugin() {
			// Empty.
		}
		
		public void OnConnect() {
			// Setup TOOLBAR controls.
			this.toolbar = new Toolbar("IxdaNix.Plugins.ScreenCapture");
			this.cmdRun = (ToolbarButton)this.toolbar.Controls.Add(ControlType.Button, "ScreenCapture");
			this.cmdRun.Caption = "Capture";
			this.cmdRun.Tooltip = "Create screen capture (CTRL-SHIFT-C)";
			this.cmdRun.ButtonStyle = ButtonStyle.IconAndCaptionBelow;
			this.cmdRun.Picture = 280;
			this.cmdRun.Click += new EventHandler(cmdRun_Click);
			
			this.captureType = (ToolbarCombo)this.toolbar.Controls.Add(ControlType.ComboBox, "captureType");
			this.captureType.Caption = "Capture Type";
			this.captureType.ShowLabel = false;
			this.captureType.Tooltip = "Select the screen capture method";
			this.captureType.BeginGroup = false;
			this.captureType.DropDownWidth = 200;
			this.LoadCaptureTypes();
			
			this.cmdShowCaptures = (ToolbarButton)this.toolbar.Controls.Add(ControlType.Button, "ShowCaptures");
			this.cmdShowCaptures.Caption = "Show Captures";
			this.cmdShowCaptures.Tooltip = "Show Captured Images";
			this.cmdShowCaptures.Picture = 178;
			this.cmdShowCaptures.Click += new EventHandler(cmdShowCaptures_Click);
			
			this.captures = new Captures();
			this.toolwindow = new Toolwindow(new Guid(TOOLWINDOW_GUID), "Screen Captures", this.captures);

			// Setup HOTKEY
			this.hotkey = new HotKeyForm();			
			this.hotkey.HotKeyPressed += new HotKeyForm.HotKeyPressedEventHandler(this.hotkey_HotKeyPressed);

			// Some events in the solution
			Solution.GetInstance().Opened += new EventHandler(ScreenCapturePlugin_Opened);
			Solution.GetInstance().BeforeClosing += new EventHandler(ScreenCapturePlugin_BeforeClosing);
			Solution.GetInstance().ProjectAdded += new ProjectAddedEventHandler(ScreenCapturePlugin_ProjectAdded);
			Solution.GetInstance().ProjectRemoved += new ProjectRemovedEventHandler(ScreenCapturePlugin_ProjectRemoved);
			Solution.GetInstance().ProjectRenamed += new ProjectRenamedEventHandler(ScreenCapturePlugin_ProjectRenamed);
		}

		
		public void OnDisconnect(DisconnectMode disconnectMode) {
			if (this.toolbar != null) {
				this.toolbar.Dispose();
				this.toolbar = null;
			}
			// The solution's events must no longer reach the disposed combo.
			Solution.GetInstance().Opened -= new EventHandler(ScreenCapturePlugin_Opened);
			Solution.GetInstance().BeforeClosing -= new EventHandler(ScreenCapturePlugin_BeforeClosing);
			Solution.GetInstance().ProjectAdded -= new ProjectAddedEventHandler(ScreenCapturePlugin_ProjectAdded);
			Solution.GetInstance().ProjectRemoved -= new ProjectRemovedEventHandler(ScreenCapturePlugin_ProjectRemoved);
			Solution.GetInstance().ProjectRenamed -= new ProjectRenamedEventHandler(ScreenCapturePlugin_ProjectRenamed);
			try {
				this.hotkey.Close();
				this.hotkey = null;
			}
			catch (Exception) {
				// Ignore exceptions here, since there might not even be a HOT KEY form.
			}
		}
		
		private void cmdRun_Click(object sender, EventArgs e) {
			this.CaptureSnapshot();
		}
		
		private void hotkey_HotKeyPressed(object sender,HotKeyForm.HotKeyPressedEventArgs e) {
			// fired when a Global Hotkey is pressed
			this.CaptureSnapshot();
		}
		
		/// <summary>
		/// Every failure shows its own message and returns zero, which callers treat as "no
		/// capture".
		/// </summary>
		private IntPtr GetApplicationWindow() {
			string filename = "your program";
			
			if (IxdaNix.Globals.ActiveProject == null) {
				// IxdaNix requires that there is an active project to determine the correct assembly name.
				MessageBox.Show("This plugin captures screenshots of your program running in debug mode.  Please load a project and run it before using this plugin.","IxdaNix Screen Capture");
				return IntPtr.Zero;
			}
			
			string sp = Solution.GetInstance().StartupProject;
			if (sp == "") {
				// Allow user to select a startup project
				Project ip = IxdaNix.DefaultPlugins.ProjectSelectDialog.SelectProject("Select the startup project");
				if (ip == null) {
					return IntPtr.Zero;
				}
				// Stores the chosen project as the startup project, so later captures do not ask
				// again.
				Solution.GetInstance().StartupProject = ip.Name;
			}
			// The startup project's assembly is the program we're interested in.
			filename = Path.GetFileName(Solution.GetInstance().Projects[Solution.GetInstance().StartupProject].AssemblyName);

			Debugger d = Debugger.GetInstance();
			if (d.CurrentMode != IxdaNix.IDE.DebuggerMode.Run) {
				// Only capture screen shots of the program when in run mode.
				MessageBox.Show("You are currently in " + d.CurrentMode.ToString().ToLower() + " mode.  Please enter run mode and use this plugin to capture snapshots of " + filename + ".","IxdaNix Screen Capture");
				return IntPtr.Zero;
			}			
			EnvDTE.Debugger edd = (EnvDTE.Debugger)(d.Object);
			EnvDTE.Processes pcs = edd.DebuggedProcesses;
			// EnvDTE collections are 1-based, so this is the first debugged process.
			EnvDTE.Process ps = pcs.Item(1);
			int processid = ps.ProcessID;
			Process p = Process.GetProcessById(processid);
			IntPtr hwnd = p.MainWindowHandle;
			if (hwnd == IntPtr.Zero) {
				MessageBox.Show(filename + " does not have a main window, or the main window handle could not be retrieved.","IxdaNix Screen Capture");
				return IntPtr.Zero;
			}
			// The window is brought to the front so that the capture shows it rather than whatever
			// covers it.
			Capture.ActivateWindow(hwnd);
			return hwnd;
			
		}
		
		private void CaptureSnapshot() {
			try {
				IntPtr hwnd = IntPtr.Zero;
				// Indices 1 to 3 follow the AddItem order in LoadCaptureTypes, so reordering those
				// calls changes which capture runs. Index 0 (the startup project entry) and any
				// other value fall to default.
				switch(captureType.ListIndex) {
					default:
						hwnd = this.GetApplicationWindow();
						break;
					case 1:
						hwnd = Capture.GetDesktopWindow();
						break;
					case 2:
						hwnd = Capture.GetForegroundWindow();
						break;
					case 3:
						// using a form as an overlay to allow the user to select a window with a mouse
						// this will start a process where the screen overlay form is shown,
						// when the user clicks a mouse a procedure is called to start looking for 
						// a window to capture.  After clicking on a window, the capture is taken
						// and the form is closed.
						StartSelectCapture.SelectWindow(new StartSelectCapture.WindowSelectedHandler(this.CaptureFromWindow));
						// return here so we don't end up processing the hwnd handle (which will be zero at this point anyway)
						return;
				}
				// if we got here then we need to capture the image
				if (hwnd != IntPtr.Zero) {
					this.CaptureFromWindow(hwnd);
				}
			}
			catch (Exception ex) {
				MessageBox.Show("There was an error capturing a snapshot: " + ex.Message, "IxdaNix Screen Capture");
			}
		}
		
		/// <summary>
		/// A zero handle is ignored, so every failed lookup ends here with nothing added.
		/// </summary>
		private void CaptureFromWindow(IntPtr hwnd) {
			// this is a seperate function because the select overlay form uses it 
			if (hwnd != IntPtr.Zero) {
				Image img = Capture.CaptureWindow(hwnd);
				captures.AddCapture(img);
				
				
				// activate the capture toolwindow
				if (!toolwindow.Visible) {
					toolwindow.Activate();
				}
			}
		}

		/// <summary>
		/// The catch keeps the startup-project entry with its generic label. The three fixed entries
		/// are always added after it.
		/// </summary>
		private void LoadCaptureTypes(bool SetStartupProjectName) {
			this.captureType.Clear();
			try {
				string startupproject = "Startup Project";
				if (SetStartupProjectName && IxdaNix.Globals.ActiveProject != null) {
					// determine the name of the assembly
					string s = Solution.GetInstance().StartupProject;
					if (s != "") {
						string filename = Solution.GetInstance().Projects[s].AssemblyName;
						startupproject = Path.GetFileName(filename);
					}
				}
				this.captureType.AddItem(startupproject);
			}
			catch (Exception) {
				// The entry stays, so the fixed entries keep their indices.
				this.captureType.AddItem("Startup Project");
			}
			this.captureType.AddItem(CT_DESKTOP);
			this.captureType.AddItem(CT_ACTIVE);
			this.captureType.AddItem(CT_SELECT);
		}
		
		private void LoadCaptureTypes() {
			this.LoadCaptureTypes(true);
		}

		private void ScreenCapturePlugin_Opened(object sender, EventArgs e) {
			this.LoadCaptureTypes();
		}

		
		private void ScreenCapturePlugin_BeforeClosing(object sender, EventArgs e) {
			// Passing false uses the generic label, because the startup project is about to go
			// away with the solution.
			this.LoadCaptureTypes(false);
		}

		
		private void ScreenCapturePlugin_ProjectAdded(Solution sender, Project project) {
			this.LoadCaptureTypes();
		}

		
		private void ScreenCapturePlugin_ProjectRemoved(Solution sender, Project project) {
			this.LoadCaptureTypes();
		}

		
		private void ScreenCapturePlugin_ProjectRenamed(Solution sender, Project project, string oldName) {
			this.LoadCaptureTypes();
		}
		
		private void cmdShowCaptures_Click(object sender, EventArgs e) {
			if (this.toolwindow != null) {
				this.toolwindow.Activate();
			}
		}		

	}
	
	#region START SELECT CAPTURE FORM
	
	public class StartSelectCapture : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label label1;
		
		private Boolean inSelectMode;
		private IntPtr selectedWindow = IntPtr.Zero;
		
		private WindowSelectedHandler selectHandler;
		
		public delegate void WindowSelectedHandler(IntPtr hwnd);
		
		struct POINT {
			public int x, y;
		}
		[DllImport("user32.dll")]
		private static extern int WindowFromPoint(int xPoint, int yPoint);
		[DllImport("user32.dll")]
		private static extern int GetCursorPos(ref POINT lpPoint);
		
		struct RECT {
			public int left, top, right, bottom;
		}
		[DllImport("user32.dll")]
		private static extern int GetWindowRect(IntPtr hwnd, ref RECT rc);
		[DllImport("user32.dll")]
		private static extern int GetClientRect(IntPtr hwnd, ref RECT rc);
		[DllImport("user32.dll")]
		private static extern int DrawFocusRect(IntPtr hdc, ref RECT rc);
		[DllImport("user32.dll")]
		private static extern int InflateRect(ref RECT rc, int x, int y);
		[DllImport("user32.dll")]
		private static extern int PtInRect(ref RECT rc, int ptx, int pty);

		[DllImport("user32.dll")]
		private static extern IntPtr GetWindowDC(IntPtr hwnd);
		[DllImport("user32.dll")]
		private static extern IntPtr GetDC(IntPtr hwnd);
		[DllImport("user32.dll")]
		private static extern IntPtr ReleaseDC(IntPtr hwnd, IntPtr hdc);

		
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public StartSelectCapture()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(StartSelectCapture));
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(8, 8);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(33, 33);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseUp);
			this.pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseMove);
			this.pictureBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseDown);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(48, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(216, 128);
			this.label1.TabIndex = 1;
			this.label1.Text = "To start the SelectObject capture, click on the image to the left.  When clicked," +
				" this form will disappear.  You will then, while still holding the mouse button" +
				" down, drag the mouse over the window object you wish to capture.  Release the mo" +
				"use button while over the desired window to finish the capture process.";
			// 
			// StartSelectCapture
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.Text = "Start SelectObject Capture";
			this.ClientSize = new System.Drawing.Size(272, 136);
			this.ControlBox = false;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.pictureBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "StartSelectCapture";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The overlay is modeless and this returns at once. The capture happens later, when the
		/// handler is called from MouseUp.
		/// </summary>
		public static void SelectWindow(WindowSelectedHandler SelectHandler) {
			if (SelectHandler == null) {
				throw new ArgumentNullException("SelectHandler");
			}
			StartSelectCapture f = new StartSelectCapture();
			// Keeps the prompt above the IDE until the user presses the mouse, when Start drops
			// it.
			f.TopMost = true;
			f.selectHandler = SelectHandler;			
			f.Show();
		}
		
		private void Start() {
			this.TopMost = false;
			this.SendToBack();
			this.inSelectMode = true;
			// Mouse capture keeps MouseMove and MouseUp coming to the picture box while the cursor
			// is over other windows.
			this.pictureBox1.Capture = true;
			// move it off screen
			this.Location = new System.Drawing.Point(
				Screen.PrimaryScreen.WorkingArea.Width * -1,
				Screen.PrimaryScreen.WorkingArea.Height * -1);			
		}
		
		private void HiliteWindow(IntPtr hwnd ) {
			RECT rc = new RECT();

		    int br = GetWindowRect(hwnd, ref rc);
			if (br > 0) {
				IntPtr wdc = IntPtr.Zero;
				try {
					// A DC for the whole screen lets the screen coordinates from GetWindowRect be
					// drawn as they are.
					wdc = GetDC(IntPtr.Zero);
					// Each pass shrinks the rectangle by one pixel per side, giving a band three
					// pixels thick. Repeating the same three passes on the same window restores
					// the pixels.
					for (int fi = 0; fi < 3; fi++) {
						DrawFocusRect(wdc, ref rc);
						InflateRect(ref rc, -1, -1);
						// draw the focus rectangle 3 times (like 3 passes of the window border
					}
				} 
				finally {
					if (wdc != IntPtr.Zero)
						ReleaseDC(IntPtr.Zero, wdc);
				}
			} 
		}

		
		private void pictureBox1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
			this.Start();
		}

		private void pictureBox1_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			if (this.inSelectMode) {
				POINT p = new POINT();								
				try {
					GetCursorPos(ref p);				
				}
				catch (TypeLoadException) {
					// Mono has no user32: no window can be picked, and the mouse-up ends the
					// selection with none (an exception here would end the host program).
					return;
				}
				int ptr = WindowFromPoint(p.x, p.y);
				// Zero means no window lies under the cursor, and there is nothing to highlight.
				if (ptr <= 0) {
					// this shouldn't happen because a window should always be active?
					return;
				}
				// test the current window handle
				IntPtr h = new IntPtr(ptr);
				// DrawFocusRect draws by XOR, so highlighting the old window a second time erases
				// its rectangle before the new one is drawn. On the first move selectedWindow is
				// zero, GetWindowRect fails on it and nothing is drawn.
				if (h == this.selectedWindow) {
					// nothing changed, same window
					return;
				}
				else {
					// first clear the old one
					this.HiliteWindow(this.selectedWindow);
					// hilite the new one
					this.HiliteWindow(h);
					this.selectedWindow = h;
				}												
			}
		}

		private void pictureBox1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
			if (this.inSelectMode) {
				if (this.selectedWindow != IntPtr.Zero) {
					// refresh the form to do a quick hilight
					this.HiliteWindow(this.selectedWindow);
				}
				this.inSelectMode = false;
				// now call our delegate; a failed capture (e.g. the window vanished) is shown, and the overlay still closes
				try {
					this.selectHandler(this.selectedWindow);
				}
				catch (Exception ex) {
					MessageBox.Show("There was an error capturing a snapshot: " + ex.Message, "IxdaNix Screen Capture");
				}
			}
			// The overlay closes on every mouse-up, whether or not a selection was in progress.
			this.Close();
		}
	}
	#endregion
}
