using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ScreenCapture {
	/// <summary>
	/// Finds the windows to capture and copies their image from the screen. user32 gives the
	/// handles and the bounds; where there is no user32 (Mono), the windows are this program's own
	/// forms and the desktop is the primary screen.
	/// </summary>
	public class Capture {
		struct RECT {
			public int left, top, right, bottom;
		}
		[DllImport("user32.dll", EntryPoint="GetDesktopWindow")]
		private static extern IntPtr User32GetDesktopWindow();
		[DllImport("user32.dll", EntryPoint="GetForegroundWindow")]
		private static extern IntPtr User32GetForegroundWindow();
		[DllImport("user32.dll")]
		private static extern int SetForegroundWindow(IntPtr hwnd);
		[DllImport("user32.dll")]
		private static extern int GetWindowRect(IntPtr hwnd, ref RECT rc);

		// Without user32 the desktop has no handle; this one stands for it.
		private static readonly IntPtr desktop = new IntPtr(-1);
		private static readonly bool hasUser32 = HasUser32();

		private Capture() {}

		private static bool HasUser32() {
			try {
				User32GetDesktopWindow();
				return true;
			}
			catch (DllNotFoundException) {
				return false;
			}
			catch (EntryPointNotFoundException) {
				return false;
			}
		}

		public static IntPtr GetDesktopWindow() {
			if (hasUser32) {
				return User32GetDesktopWindow();
			}
			return desktop;
		}

		/// <summary>
		/// Zero when no window is active (without user32: no form of this program is).
		/// </summary>
		public static IntPtr GetForegroundWindow() {
			if (hasUser32) {
				return User32GetForegroundWindow();
			}
			Form active = Form.ActiveForm;
			return active == null ? IntPtr.Zero : active.Handle;
		}

		public static void ActivateWindow(IntPtr hwnd) {
			if (hasUser32) {
				SetForegroundWindow(hwnd);
				return;
			}
			Form form = Control.FromHandle(hwnd) as Form;
			if (form != null) {
				form.Activate();
				// painted now, before the screen is copied
				form.Refresh();
			}
		}

		/// <summary>
		/// The window's image as it is on the screen, the size of the window.
		/// </summary>
		public static Image CaptureWindow(IntPtr hwnd) {
			Rectangle bounds = GetBounds(hwnd);
			Bitmap image = new Bitmap(bounds.Width, bounds.Height);
			using (Graphics g = Graphics.FromImage(image)) {
				g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
			}
			return image;
		}

		/// <summary>
		/// The window's bounds in screen coordinates.
		/// </summary>
		private static Rectangle GetBounds(IntPtr hwnd) {
			if (hasUser32) {
				RECT rc = new RECT();
				if (GetWindowRect(hwnd, ref rc) == 0) {
					throw new ArgumentException("There is no window " + hwnd + ".", "hwnd");
				}
				return Rectangle.FromLTRB(rc.left, rc.top, rc.right, rc.bottom);
			}
			if (hwnd == desktop) {
				return Screen.PrimaryScreen.Bounds;
			}
			Control window = Control.FromHandle(hwnd);
			if (window == null) {
				throw new ArgumentException("There is no window " + hwnd + " in this program.", "hwnd");
			}
			// clipped to the screen, as Windows clips the copy: a maximized window's frame reaches past it
			return Rectangle.Intersect(window.Parent == null ? window.Bounds : window.Parent.RectangleToScreen(window.Bounds), SystemInformation.VirtualScreen);
		}
	}
}
