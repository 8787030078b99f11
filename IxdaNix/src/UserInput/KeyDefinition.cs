using System.Windows.Forms;

namespace IxdaNix.UserInput {
	/// <summary>
	/// All relevant data about a key press
	/// </summary>
	public class KeyDefinition  {
		/// <summary>
		/// The defaults are no key, KeyDown and no modifiers. ToolbarCombo treats Keys.None as
		/// having no shortcut.
		/// </summary>
		public Keys KeyCode = Keys.None;
		public KeyState KeyState = KeyState.KeyDown;
		public bool IsAltDown = false;
		public bool IsCtrlDown = false;
		public bool IsShiftDown = false;

		private KeyDefinition() {}
		public KeyDefinition(Keys keyCode) {
			this.KeyCode = keyCode;
		}
		public KeyDefinition(Keys keyCode, bool isAltDown, bool isControlDown, bool isShiftDown) {
			this.KeyCode = keyCode;
			this.IsAltDown = isAltDown;
			this.IsCtrlDown = isControlDown;
			this.IsShiftDown = isShiftDown;
		}
		public KeyDefinition(Keys keyCode, KeyState keyState, bool isAltDown, bool isControlDown, bool isShiftDown) {
			this.KeyCode = keyCode;
			this.KeyState = keyState;
			this.IsAltDown = isAltDown;
			this.IsCtrlDown = isControlDown;
			this.IsShiftDown = isShiftDown;
		}

		/// <summary>
		/// Compares all five fields; ShortcutKeyHandler matches registrations with this. other must
		/// not be null.
		/// </summary>
		public bool Equals(KeyDefinition other) {
			return (this.KeyState == other.KeyState
				&& this.KeyCode == other.KeyCode
				&& this.IsAltDown == other.IsAltDown
				&& this.IsCtrlDown == other.IsCtrlDown 
				&& this.IsShiftDown == other.IsShiftDown);
		}

	}
}
