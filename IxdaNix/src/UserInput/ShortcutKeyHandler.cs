/*
 * Keeps a lazily created single instance holding a list of key and handler pairs, subscribed to
 * the LocalKeyboardHook keyboard event from construction. For each key event it runs handlers
 * whose key matches on all five KeyDefinition fields, and stops after the first one that succeeds.
 * Dispose nulls the list, after which Add, Remove and key events do nothing.
 */
using System;
using System.Collections;

namespace IxdaNix.UserInput {

	/// <summary>
	/// Summary description for ShortcutKeyHandler.
	/// </summary>
	public class ShortcutKeyHandler {
		private static ShortcutKeyHandler instance;
		private ArrayList shortcuts;

		private ShortcutKeyHandler() {
			shortcuts = new ArrayList();
 			LocalKeyboardHook.GetInstance().KeyboardEvent += new KeyboardEventHandler(KeyEventHandler);
		}

		public static ShortcutKeyHandler GetInstance() {
			if (instance == null) {
				instance = new ShortcutKeyHandler();
			}
			return instance;
		}

		internal bool IsDisposed {
			get {
				return (shortcuts == null);
			}
		}

		internal void Dispose() {
			if (!IsDisposed) {
				shortcuts = null;
			}
		}

		~ShortcutKeyHandler() {
			Dispose();
		}

		public void Add(KeyDefinition key, ShortcutKeyEventHandler handler) {
			if (!IsDisposed) {
 				ShortcutKeyInfo info = new ShortcutKeyHandler.ShortcutKeyInfo(key, handler);
 				shortcuts.Add(info);
			}
		}

		/// <summary>
		/// Removes only the first registration whose fields equal the key.
		/// </summary>
		public void Remove(KeyDefinition key) {
			if (!IsDisposed) {
				for (int i=0; i<shortcuts.Count; i++) {
					if (((ShortcutKeyInfo)shortcuts[i]).key.Equals(key)) {
						shortcuts.RemoveAt(i);
						break;
					}
				}
			}
		}
 
		/// <summary>
		/// A throwing handler is skipped and the next match is tried; discardKey is set only after
		/// a handler returns normally.
		/// </summary>
		private void KeyEventHandler(KeyDefinition key, ref bool discardKey) {
 			if (IsDisposed) return;
 
 			for (int i=0; i<shortcuts.Count; i++) {
				ShortcutKeyInfo info = (ShortcutKeyInfo)shortcuts[i];
				if (info.key.Equals(key)) {
					try {
						info.handler(key);
						discardKey = true;
						break;
					}
					catch {
						continue;
					}
				}
			}
		}

		private struct ShortcutKeyInfo {
			internal KeyDefinition key;
			internal ShortcutKeyEventHandler handler;

			internal ShortcutKeyInfo(KeyDefinition key, ShortcutKeyEventHandler handler) {
				this.key = key;
				this.handler = handler;
			}
		}
 
	}
}
