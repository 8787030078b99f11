using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using IxdaNix.UserInput;

namespace ScreenCapture {
	/// <summary>
	/// A hidden window that holds the CTRL-SHIFT-C global hot key and raises HotKeyPressed when it
	/// is pressed. Where the system gives no global hot key (no user32 under Mono, or the key is
	/// taken), the key is registered with the host window's shortcut keys instead, so it captures
	/// while the IDE has the focus.
	/// </summary>
	public class HotKeyForm : System.Windows.Forms.Form {
		private const int WM_HOTKEY = 0x0312;
		private const int MOD_CONTROL = 0x0002;
		private const int MOD_SHIFT = 0x0004;
		private const int HOTKEY_ID = 1;

		[DllImport("user32.dll")]
		private static extern int RegisterHotKey(IntPtr hwnd, int id, int modifiers, int vk);
		[DllImport("user32.dll")]
		private static extern int UnregisterHotKey(IntPtr hwnd, int id);

		public delegate void HotKeyPressedEventHandler(object sender, HotKeyPressedEventArgs e);

		public class HotKeyPressedEventArgs : EventArgs {
		}

		public event HotKeyPressedEventHandler HotKeyPressed;

		private bool registered;
		private KeyDefinition shortcut;

		public HotKeyForm() {
			try {
				this.registered = RegisterHotKey(this.Handle, HOTKEY_ID, MOD_CONTROL | MOD_SHIFT, (int)Keys.C) != 0;
			}
			catch (DllNotFoundException) {
			}
			catch (EntryPointNotFoundException) {
			}
			if (!this.registered) {
				this.shortcut = new KeyDefinition(Keys.C, false, true, true);
				ShortcutKeyHandler.GetInstance().Add(this.shortcut, new ShortcutKeyEventHandler(this.ShortcutKeyPressed));
			}
		}

		/// <summary>
		/// Gives the key back and closes the window.
		/// </summary>
		public new void Close() {
			if (this.registered) {
				UnregisterHotKey(this.Handle, HOTKEY_ID);
				this.registered = false;
			}
			if (this.shortcut != null) {
				ShortcutKeyHandler.GetInstance().Remove(this.shortcut);
				this.shortcut = null;
			}
			base.Close();
			this.Dispose();
		}

		protected override void WndProc(ref Message m) {
			if (m.Msg == WM_HOTKEY && m.WParam.ToInt32() == HOTKEY_ID) {
				this.OnHotKeyPressed();
			}
			base.WndProc(ref m);
		}

		private void ShortcutKeyPressed(KeyDefinition key) {
			this.OnHotKeyPressed();
		}

		private void OnHotKeyPressed() {
			if (this.HotKeyPressed != null) {
				this.HotKeyPressed(this, new HotKeyPressedEventArgs());
			}
		}
	}
}
