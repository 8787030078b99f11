using System;
using System.Windows.Forms;

namespace IxdaNix.UserInput {
	/// <summary>
	/// Whether a key definition is for the key going down or coming up
	/// </summary>
	public enum KeyState {
		KeyDown,
		KeyUp
	}

	public delegate void ShortcutKeyEventHandler(KeyDefinition key);

	public delegate void KeyboardEventHandler(KeyDefinition key, ref bool discardKey);

	/// <summary>
	/// Watches the key presses of the host's UI thread, through a message filter on its message
	/// loop, and hands each one to KeyboardEvent as a KeyDefinition.  A key that a handler takes
	/// (discardKey set) never reaches the window.
	/// </summary>
	public class LocalKeyboardHook : IMessageFilter {
		private const int WM_KEYDOWN = 0x100;
		private const int WM_KEYUP = 0x101;
		private const int WM_SYSKEYDOWN = 0x104;
		private const int WM_SYSKEYUP = 0x105;

		private static LocalKeyboardHook instance;
		private bool filtering = false;

		public event KeyboardEventHandler KeyboardEvent;

		private LocalKeyboardHook() {}

		/// <summary>
		/// The instance keeps its subscribers across Dispose; the next GetInstance watches the keys again.
		/// </summary>
		public static LocalKeyboardHook GetInstance() {
			if (instance == null) {
				instance = new LocalKeyboardHook();
			}
			if (!instance.filtering) {
				Application.AddMessageFilter(instance);
				instance.filtering = true;
			}
			return instance;
		}

		public static void Dispose() {
			if (instance != null && instance.filtering) {
				Application.RemoveMessageFilter(instance);
				instance.filtering = false;
			}
		}

		public bool PreFilterMessage(ref Message m) {
			if (m.Msg != WM_KEYDOWN && m.Msg != WM_KEYUP && m.Msg != WM_SYSKEYDOWN && m.Msg != WM_SYSKEYUP)
				return false;
			if (KeyboardEvent == null)
				return false;

			Keys modifiers = Control.ModifierKeys;
			KeyState state = (m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN) ? KeyState.KeyDown : KeyState.KeyUp;
			KeyDefinition key = new KeyDefinition((Keys)((int)m.WParam.ToInt64() & (int)Keys.KeyCode), state,
				(modifiers & Keys.Alt) != 0, (modifiers & Keys.Control) != 0, (modifiers & Keys.Shift) != 0);

			bool discardKey = false;
			KeyboardEvent(key, ref discardKey);
			return discardKey;
		}
	}
}
