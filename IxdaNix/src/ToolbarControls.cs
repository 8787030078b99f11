using System;
using System.Collections;
using Microsoft.Office.Core;
using System.Reflection;

namespace IxdaNix
{
	/// <summary>
	/// Summary description for ToolbarControls.
	/// </summary>
	public class ToolbarControls
	{
		/// <summary>
		/// The list owns its items: every removal path disposes the control before dropping it.
		/// </summary>
		private ArrayList items;
		private CommandBarControls parentControls;

		private ToolbarControls()		
		{
		}

		internal ToolbarControls(CommandBarControls parentControls)
		{
			items = new ArrayList();
			this.parentControls = parentControls;
		}

		/// <summary>
		/// The finalizer disposes any items still held, going through the same per-item path as
		/// Remove.
		/// </summary>
		~ToolbarControls()
		{
			Clear();
		}

		// ICollection implementation
		public int Count
		{
			get
			{
				return items.Count;
			}
		}
		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}
		public object SyncRoot
		{
			get
			{
				return items.SyncRoot;
			}
		}
		public void CopyTo(Array array, int index)
		{
			items.CopyTo(array, index);
		}

		// IEnumerable implementation
		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		// IList implementation
		public bool IsReadOnly
		{
			get
			{
				return items.IsReadOnly;
			}
		}
		public ToolbarControl this[int index]
		{
			get
			{
				return (ToolbarControl)items[index];
			}
		}
		/// <summary>
		/// IDs are compared case-insensitively and the first match wins, so "Run" and "run" name
		/// the same control.
		/// </summary>
		private ToolbarControl FindItem(string id)
		{
			string checkKey = id.ToLower();
			// Return the first entry with a matching id
			foreach (ToolbarControl control in items)
			{
				if (control.ID.ToLower() == checkKey)
				{
					return control;
				}
			}

			return null;
		}
		/// <summary>
		/// An unknown id throws IndexOutOfRangeException instead of returning null; test with
		/// Contains(id) first.
		/// </summary>
		public ToolbarControl this[string id]
		{
			get
			{
				ToolbarControl control = FindItem(id);
				if (control == null) throw new IndexOutOfRangeException();
				return control;
			}
		}

		// Custom List implementation
		internal void Clear()
		{
			// The private constructor leaves items null, and the finalizer still calls Clear on
			// such an object.
			if (items != null)
			{
				// We can't call the strongly typed Clear method, because
				// we need to explicitly dispose of each item
				while (items.Count>0)
				{
					RemoveAt(0);
				}
			}
		}

		// Adds an existing control to the list; for internal use only.

		internal void Add(ToolbarControl control)
		{
			// Duplicate ids are refused case-insensitively with ArgumentException.
			if (Contains(control.ID))
			{
				throw new ArgumentException("The list already contains a control with the id '" + control.ID + "'");
			}
			items.Add(control);
		}

		// Creates a new toolbar control of the given type and adds it to the list.

		public ToolbarControl Add(ControlType type, string id)
		{
			// Missing.Value fills the optional COM arguments of CommandBarControls.Add.
			Object val = Missing.Value;
			// Both switches must list the same ControlType values. A type missing from the second
			// switch leaves item null.
			MsoControlType ctype = MsoControlType.msoControlButton;
			switch (type)
			{
				case ControlType.Button:
					ctype = MsoControlType.msoControlButton;
					break;
				case ControlType.ComboBox:
					ctype = MsoControlType.msoControlComboBox;
					break;
				case ControlType.Dropdown:
					ctype = MsoControlType.msoControlDropdown;
					break;
				case ControlType.Popup:
					ctype = MsoControlType.msoControlPopup;
					break;
			}
			// A duplicate id is refused before the host control is made, so none is left behind.
			if (Contains(id))
			{
				throw new ArgumentException("The list already contains a control with the id '" + id + "'");
			}
			CommandBarControl control = parentControls.Add(ctype, val, val, val, val);
			ToolbarControl item = null;
			switch (type)
			{
				case ControlType.Button:
					item = new ToolbarButton(control, id);
					break;
				case ControlType.ComboBox:
					item = new ToolbarCombo(control, ListStyle.ComboBox, id);
					break;
				case ControlType.Dropdown:
					item = new ToolbarCombo(control, ListStyle.DropDown, id);
					break;
				case ControlType.Popup:
					item = new ToolbarPopup(control, id);
					break;
			}
			Add(item);
			
			return item;
		}
		
		/// <summary>
		/// Removes only the first case-insensitive match; an unknown id does nothing.
		/// </summary>
		public void Remove(string id)
		{
			string checkKey = id.ToLower();
			// Search and delete the first matching entry
			for (int i = 0; i < items.Count; i++)
			{
				if (this[i].ID.ToLower() == checkKey)
				{
					RemoveAt(i);
					return;
				}
			}
		}
		public void Remove(ToolbarControl control)
		{
			Remove(control.ID);
		}
		/// <summary>
		/// Dispose runs before removal. If either step throws, the error is published and the call
		/// returns normally.
		/// </summary>
		internal void RemoveAt(int index)
		{
			try
			{
				ToolbarControl item = (ToolbarControl)items[index];
				item.Dispose();
				items.RemoveAt(index);
			}
			catch (Exception ex)
			{
				Globals.PublishError(ex);
			}
		}

		public bool Contains(ToolbarControl control)
		{
			return items.Contains(control);
		}

		public bool Contains(string id)
		{
			return (FindItem(id) != null);
		}

		/// <summary>
		/// Copies references, not controls, so both lists then share instances. The target refuses
		/// ids it already holds.
		/// </summary>
		internal void CopyTo(ToolbarControls list)
		{
			foreach (ToolbarControl control in items)
			{
				list.Add(control);
			}
		}
	}
}
