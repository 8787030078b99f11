/*
 * Wraps a host CommandBarComboBox as either an editable combo or a pick-only dropdown, and
 * converts the host's one-based list positions to zero-based ones. Each member except ShortcutKey
 * treats a null control as disposed and throws ObjectDisposedException. The host's Change event is
 * forwarded as this class's Change event. A shortcut key registered with the ShortcutKeyHandler
 * singleton moves focus to the control.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Core;
using IxdaNix;
using IxdaNix.UserInput;

namespace IxdaNix
{
	/// <summary>
	/// Summary description for ToolbarCombo.
	/// </summary>
	public class ToolbarCombo : ToolbarControl
	{
		/// <summary>
		/// Fixed at construction; it decides whether Text is usable and whether the first added
		/// item is auto-selected.
		/// </summary>
		private ListStyle style;
		/// <summary>
		/// Kept here so the setter can unregister the previous key before registering a new one.
		/// </summary>
		private KeyDefinition shortcut;

		private ToolbarCombo()		
		{
		}

		/// <summary>
		/// The cast throws if the host control is not a combo box; control and id are base-class
		/// fields.
		/// </summary>
		internal ToolbarCombo(CommandBarControl control, ListStyle style, string id)
		{
			this.control = (CommandBarComboBox) control;
			this.style = style;
			this.id = id;
			((CommandBarComboBox) control).Change += Control_Change;
		}
		
		public event EventHandler Change;
		
		/// <summary>
		/// Subscriber exceptions are published through Globals.PublishError, not passed back to the
		/// host.
		/// </summary>
		private void Control_Change(CommandBarComboBox control)
		{
			try
			{
				if (Change != null)
				{
					Change(this, EventArgs.Empty);
				}
			}
			catch (Exception ex)
			{
				Globals.PublishError(ex);
			}
		}

		/// <summary>
		/// Registered only by the ShortcutKey setter.
		/// </summary>
		private void ShortcutKeyPressed(KeyDefinition key)
		{
			SetFocus();
		}

		/// <summary>
		/// The host list is one-based; e.g. host index 3 reads as 2, and a host value of 0 reads as
		/// -1.
		/// </summary>
		public int ListIndex
		{
			get
			{
				if (control == null) throw new ObjectDisposedException("Toolbar");
				CommandBarComboBox combo = (CommandBarComboBox)control;
				return combo.ListIndex - 1;
			}
			set
			{
				if (control == null) throw new ObjectDisposedException("Toolbar");
				CommandBarComboBox combo = (CommandBarComboBox)control;
				combo.ListIndex = value + 1;
			}
		}
		public int ListCount
		{
			get
			{
				if (control == null) throw new ObjectDisposedException("Toolbar");
				CommandBarComboBox combo = (CommandBarComboBox)control;
				return combo.ListCount;
			}
		}
		public int DropDownLines
		{
			get
			{
				if (control == null) throw new ObjectDisposedException("Toolbar");
				CommandBarComboBox combo = (CommandBarComboBox)control;
				return combo.DropDownLines;
			}
			set
			{
				if (control == null) throw new ObjectDisposedException("Toolbar");
				CommandBarComboBox combo = (CommandBarComboBox)control;
				combo.DropDownLines = value;
			}
		}
		public int DropDownWidth
		{
			get
			{
				if (control == null) throw new ObjectDisposedException("Toolbar");
				CommandBarComboBox combo = (CommandBarComboBox)control;
				return combo.DropDownWidth;
			}
			set
			{
				if (control == null) throw new ObjectDisposedException("Toolbar");
				CommandBarComboBox combo = (CommandBarComboBox)control;
				combo.DropDownWidth = value;
			}
		}
		public KeyDefinition ShortcutKey
		{
			get
			{
				return shortcut;
			}
			set
			{
				// Keys.None marks an empty shortcut, which is never registered, so there is
				// nothing to remove; removal matches by field equality.
				if (shortcut != null && shortcut.KeyCode != Keys.None)
				{
					ShortcutKeyHandler.GetInstance().Remove(shortcut);
				}
				shortcut = value;
				if (value != null && value.KeyCode != Keys.None)
				{
					ShortcutKeyHandler.GetInstance().Add(value, new ShortcutKeyEventHandler(ShortcutKeyPressed));
				}
			}
		}
		public string Text
		{
			get
			{
				if (control == null) throw new ObjectDisposedException("Toolbar");
				CommandBarComboBox combo = (CommandBarComboBox)control;
				// Only the editable ComboBox style exposes text; DropDown throws
				// NotSupportedException both ways.
				if (style==ListStyle.ComboBox)
					return combo.Text;
				else
					throw new NotSupportedException();
			}
			set
			{
				if (control == null) throw new ObjectDisposedException("Toolbar");
				CommandBarComboBox combo = (CommandBarComboBox)control;
				if (style==ListStyle.ComboBox)
					combo.Text = value;
				else
					throw new NotSupportedException();
			}
		}
		public void AddItem(string Text, int Index)
		{
			if (control == null) throw new ObjectDisposedException("Toolbar");
			// Converts to the host's one-based position, e.g. AddItem(text, 0) inserts at host
			// position 1.
			Index++;
			CommandBarComboBox combo = (CommandBarComboBox)control;
			combo.AddItem(Text, Index);
			if (style == ListStyle.DropDown && ListCount==1)
			{
				// Dropdowns can only show a blank value while the list is empty - so select the first item
				ListIndex=0;
			}
		}
		public void AddItem(string Text)
		{
			// Passing ListCount appends, e.g. with 2 items the host position becomes 3.
			AddItem(Text, ListCount);
		}
		public void RemoveItem(int Index)
		{
			if (control == null) throw new ObjectDisposedException("Toolbar");
			CommandBarComboBox combo = (CommandBarComboBox)control;
			// An empty list throws InvalidOperationException; otherwise the zero-based index is
			// shifted to the host's one-based index.
			if (ListCount>0)
				combo.RemoveItem(Index + 1);
			else
				throw new InvalidOperationException();
		}
		public void Clear()
		{
			if (control == null) throw new ObjectDisposedException("Toolbar");
			CommandBarComboBox combo = (CommandBarComboBox)control;
			combo.Clear();
		}

		public bool ShowLabel
		{
			get
			{
				if (control == null) throw new ObjectDisposedException("Toolbar");
				CommandBarComboBox combo = (CommandBarComboBox)control;
				return (combo.Style == MsoComboStyle.msoComboLabel);
			}
			set
			{
				if (control == null) throw new ObjectDisposedException("Toolbar");
				CommandBarComboBox combo = (CommandBarComboBox)control;
				// The host's label style stands for true and its normal style for false.
				if (value) combo.Style = MsoComboStyle.msoComboLabel;
				else combo.Style = MsoComboStyle.msoComboNormal;
			}
		}
		public ListStyle Style
		{
			get
			{
				if (control == null) throw new ObjectDisposedException("Toolbar");
				return style;
			}
		}

	}
}
