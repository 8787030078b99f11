// Stand-in for the Office command bars Visual Studio shows (Microsoft.Office.Core.CommandBars,
// CommandBar, CommandBarControls, CommandBarButton / ComboBox / Popup): a command bar is a ToolStrip in
// the host's main window (or in a small floating form), its controls are tool strip items; a click on a
// button raises Click, a change of a combo by the user raises Change. Collections count from 1. Own code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace EnvDTE.Host
{
	public class HostCommandBars : CommandBars
	{
		HostDTE dte;
		List<HostCommandBar> list = new List<HostCommandBar>();

		internal HostCommandBars(HostDTE dte)
		{
			this.dte = dte;
		}

		public List<HostCommandBar> List { get { return list; } }

		/// <summary>A bar by name or 1-based index; an unknown one throws.</summary>
		public CommandBar this[object Index]
		{
			get
			{
				if(Index is int)
					return list[(int)Index - 1];
				foreach(HostCommandBar bar in list)
					if(string.Equals(bar.Name, Index as string, StringComparison.OrdinalIgnoreCase))
						return bar;
				throw new ArgumentException("There is no command bar " + Index, "Index");
			}
		}

		/// <summary>A new bar docked at the position given (top when missing).</summary>
		public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
		{
			MsoBarPosition position = Position is MsoBarPosition || Position is int ? (MsoBarPosition)Position : MsoBarPosition.msoBarTop;
			HostCommandBar bar = new HostCommandBar(dte, Name is string ? (string)Name : "Custom " + (list.Count + 1), position);
			list.Add(bar);
			return bar;
		}
	}

	public class HostCommandBar : CommandBar
	{
		HostDTE dte;
		ToolStrip strip;
		MsoBarPosition position;
		Form floatForm;
		bool visible = true;
		HostCommandBarControls controls;

		internal HostCommandBar(HostDTE dte, string name, MsoBarPosition position)
		{
			this.dte = dte;
			Name = name;
			strip = new ToolStrip();
			strip.Name = name;
			strip.Text = name;
			controls = new HostCommandBarControls(strip.Items, false);
			Position = position;
		}

		public string Name { get; private set; }
		public ToolStrip Strip { get { return strip; } }
		public bool BuiltIn { get { return false; } }
		public CommandBarControls Controls { get { return controls; } }
		public HostCommandBarControls HostControls { get { return controls; } }

		public bool Enabled
		{
			get { return strip.Enabled; }
			set { strip.Enabled = value; }
		}

		/// <summary>Whether the bar is shown (as set; the strip itself shows only while its window does).</summary>
		public bool Visible
		{
			get { return visible; }
			set
			{
				visible = value;
				strip.Visible = value;
				if(floatForm != null)
					floatForm.Visible = value;
			}
		}

		/// <summary>The docking side: a bar area of the main window, or a floating form.</summary>
		public MsoBarPosition Position
		{
			get { return position; }
			set
			{
				int row = RowIndex;
				if(Dock != null)
					Dock.Remove(strip);
				position = value;
				if(value == MsoBarPosition.msoBarFloating)
				{
					if(floatForm == null)
					{
						floatForm = new Form();
						floatForm.Text = Name;
						floatForm.FormBorderStyle = FormBorderStyle.FixedToolWindow;
						floatForm.ShowInTaskbar = false;
						floatForm.StartPosition = FormStartPosition.Manual;
						floatForm.Owner = dte.MainWindow;
						floatForm.ClientSize = new Size(200, 28);
						floatForm.FormClosing += delegate(object sender, FormClosingEventArgs e)
						{
							if(e.CloseReason == CloseReason.UserClosing)
							{
								e.Cancel = true;
								Visible = false;
							}
						};
					}
					strip.Dock = DockStyle.Fill;
					floatForm.Controls.Add(strip);
					floatForm.Visible = visible && dte.MainWindow.Visible;
				}
				else
				{
					if(floatForm != null)
					{
						floatForm.Controls.Remove(strip);
						floatForm.Hide();
					}
					strip.Dock = DockStyle.None;
					dte.MainWindow.PanelFor(value).Place(strip, row, left);
				}
			}
		}

		HostBarDock Dock { get { return position == MsoBarPosition.msoBarFloating ? null : dte.MainWindow.PanelFor(position); } }
		int left;

		/// <summary>The bar's place along its row as if the row did not wrap (a floating bar: its form's screen position); bars in a row go in this order.</summary>
		public int Left
		{
			get { return Dock == null ? floatForm.Left : Dock.PlaceOf(strip); }
			set
			{
				left = value;
				if(Dock == null)
					floatForm.Left = value;
				else
					Dock.Place(strip, RowIndex, value);
			}
		}

		/// <summary>A floating bar's screen position; a docked bar's top follows from its row.</summary>
		public int Top
		{
			get { return Dock == null ? floatForm.Top : (Dock.Vertical ? strip.Left : strip.Top); }
			set
			{
				if(Dock == null)
					floatForm.Top = value;
			}
		}

		/// <summary>The row of its bar area the bar is in; a row past the last makes a new last row.</summary>
		public int RowIndex
		{
			get { return Dock == null ? 0 : Math.Max(0, Dock.RowOf(strip)); }
			set
			{
				if(Dock != null)
					Dock.Place(strip, value, left);
			}
		}
	}

	/// <summary>
	/// A bar area of the main window (top, bottom, left or right): rows of command bars, each row a
	/// flow of tool strips ordered by the place asked for, that wraps where the window is too small for
	/// it (in Visual Studio bars that don't fit go to a new row).
	/// </summary>
	public class HostBarDock : Panel
	{
		List<FlowLayoutPanel> rows = new List<FlowLayoutPanel>();
		Dictionary<ToolStrip, int> places = new Dictionary<ToolStrip, int>();

		public HostBarDock(DockStyle dock)
		{
			Dock = dock;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			Vertical = dock == DockStyle.Left || dock == DockStyle.Right;
		}

		public bool Vertical { get; private set; }
		public int RowCount { get { return rows.Count; } }

		public int RowOf(ToolStrip strip)
		{
			return rows.FindIndex(r => r.Controls.Contains(strip));
		}

		/// <summary>Where a strip lies along its row as if the row did not wrap: the length of the shown strips before it.</summary>
		public int PlaceOf(ToolStrip strip)
		{
			int place = 0;
			foreach(Control each in rows[RowOf(strip)].Controls)
			{
				if(each == strip)
					break;
				if(each.Visible)
					place += Vertical ? each.Height : each.Width;
			}
			return place;
		}

		/// <summary>Puts a strip into a row (a new last row when past the last), ordered by its place.</summary>
		public void Place(ToolStrip strip, int row, int place)
		{
			Remove(strip);
			if(row >= rows.Count)
			{
				FlowLayoutPanel added = new FlowLayoutPanel();
				added.AutoSize = true;
				added.AutoSizeMode = AutoSizeMode.GrowAndShrink;
				added.WrapContents = true;
				added.Margin = Padding.Empty;
				added.FlowDirection = Vertical ? FlowDirection.TopDown : FlowDirection.LeftToRight;
				added.Dock = Vertical ? DockStyle.Left : DockStyle.Top;
				rows.Add(added);
				Controls.Add(added);
				added.BringToFront();
				row = rows.Count - 1;
			}
			places[strip] = place;
			FlowLayoutPanel target = rows[Math.Max(row, 0)];
			strip.LayoutStyle = Vertical ? ToolStripLayoutStyle.VerticalStackWithOverflow : ToolStripLayoutStyle.HorizontalStackWithOverflow;
			target.Controls.Add(strip);
			ToolStrip[] ordered = target.Controls.OfType<ToolStrip>().OrderBy(s => places.ContainsKey(s) ? places[s] : 0).ToArray();
			for(int index = 0; index < ordered.Length; index++)
				target.Controls.SetChildIndex(ordered[index], index);
		}

		/// <summary>Takes a strip out of its row; an emptied row goes.</summary>
		public void Remove(ToolStrip strip)
		{
			int row = RowOf(strip);
			if(row < 0)
				return;
			rows[row].Controls.Remove(strip);
			if(rows[row].Controls.Count == 0)
			{
				Controls.Remove(rows[row]);
				rows.RemoveAt(row);
			}
		}
	}

	public class HostCommandBarControls : CommandBarControls
	{
		ToolStripItemCollection items;
		bool inMenu;
		List<HostCommandBarControl> list = new List<HostCommandBarControl>();

		internal HostCommandBarControls(ToolStripItemCollection items, bool inMenu)
		{
			this.items = items;
			this.inMenu = inMenu;
		}

		public List<HostCommandBarControl> List { get { return list; } }

		/// <summary>
		/// Adds a button (the default), an edit or combo box, a drop-down list or a popup; Before is the
		/// 1-based position to insert at (the end when missing).
		/// </summary>
		public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
		{
			MsoControlType type = Type is MsoControlType || Type is int ? (MsoControlType)Type : MsoControlType.msoControlButton;
			HostCommandBarControl control;
			switch(type)
			{
				case MsoControlType.msoControlEdit:
				case MsoControlType.msoControlComboBox:
				case MsoControlType.msoControlDropdown:
					control = new HostCommandBarComboBox(this, type);
					break;
				case MsoControlType.msoControlPopup:
					control = new HostCommandBarPopup(this, inMenu);
					break;
				default:
					control = new HostCommandBarButton(this, inMenu);
					break;
			}
			int position = Before is int ? Math.Max(0, Math.Min((int)Before - 1, list.Count)) : list.Count;
			int itemIndex = position < list.Count ? items.IndexOf(list[position].FirstItem) : items.Count;
			list.Insert(position, control);
			foreach(ToolStripItem item in control.Items)
				items.Insert(itemIndex++, item);
			return control;
		}

		internal void Insert(HostCommandBarControl control, ToolStripItem item, ToolStripItem before)
		{
			items.Insert(items.IndexOf(before), item);
		}

		internal void Remove(ToolStripItem item)
		{
			items.Remove(item);
		}
	}

	/// <summary>A control of a command bar: its tool strip item, and a separator before it when it begins a group.</summary>
	public abstract class HostCommandBarControl : CommandBarControl
	{
		protected HostCommandBarControls owner;
		protected ToolStripItem item;
		ToolStripSeparator separator;
		string caption = "";
		bool visible = true;

		protected HostCommandBarControl(HostCommandBarControls owner)
		{
			this.owner = owner;
		}

		public ToolStripItem Item { get { return item; } }

		/// <summary>The tool strip items that make up the control, in order.</summary>
		internal virtual IEnumerable<ToolStripItem> Items
		{
			get
			{
				if(separator != null)
					yield return separator;
				yield return item;
			}
		}

		internal ToolStripItem FirstItem
		{
			get
			{
				foreach(ToolStripItem first in Items)
					return first;
				return item;
			}
		}

		public bool BeginGroup
		{
			get { return separator != null; }
			set
			{
				if(value && separator == null)
				{
					separator = new ToolStripSeparator();
					separator.Available = visible;
					owner.Insert(this, separator, FirstItemAfterSeparator);
				}
				else if(!value && separator != null)
				{
					owner.Remove(separator);
					separator = null;
				}
			}
		}

		protected virtual ToolStripItem FirstItemAfterSeparator { get { return item; } }

		public virtual string Caption
		{
			get { return caption; }
			set
			{
				caption = value ?? "";
				UpdateItem();
			}
		}

		public bool Enabled
		{
			get { return item.Enabled; }
			set { item.Enabled = value; }
		}

		public string TooltipText
		{
			get { return item.ToolTipText; }
			set { item.ToolTipText = value; }
		}

		/// <summary>Whether the control is shown (as set; the item itself shows only while its bar does).</summary>
		public virtual bool Visible
		{
			get { return visible; }
			set
			{
				visible = value;
				item.Available = value;
				if(separator != null)
					separator.Available = value;
			}
		}

		public virtual void SetFocus()
		{
			item.Select();
		}

		protected virtual void UpdateItem()
		{
			item.Text = caption;
		}
	}

	public class HostCommandBarButton : HostCommandBarControl, CommandBarButton
	{
		MsoButtonStyle style = MsoButtonStyle.msoButtonAutomatic;
		stdole.IPictureDisp picture;
		int faceId;

		internal HostCommandBarButton(HostCommandBarControls owner, bool inMenu) : base(owner)
		{
			item = inMenu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton();
			item.Click += delegate { PerformClick(); };
			UpdateItem();
		}

		public event _CommandBarButtonEvents_ClickEventHandler Click;

		/// <summary>Raises Click as a click on the button does; true when a handler cancelled the default action.</summary>
		public bool PerformClick()
		{
			object[] args = new object[] { this, false };
			HostEvents.Fire(Click, args);
			return (bool)args[1];
		}

		/// <summary>The number of a built-in Office face: there is no art for those here, so none is shown.</summary>
		public int FaceId
		{
			get { return faceId; }
			set { faceId = value; }
		}

		public stdole.IPictureDisp Picture
		{
			get { return picture; }
			set
			{
				picture = value;
				item.Image = HostPicture.ToImage(value);
				UpdateItem();
			}
		}

		public string ShortcutText
		{
			get { return item is ToolStripMenuItem ? ((ToolStripMenuItem)item).ShortcutKeyDisplayString ?? "" : shortcutText; }
			set
			{
				shortcutText = value;
				if(item is ToolStripMenuItem)
					((ToolStripMenuItem)item).ShortcutKeyDisplayString = value;
			}
		}
		string shortcutText = "";

		public MsoButtonStyle Style
		{
			get { return style; }
			set
			{
				style = value;
				UpdateItem();
			}
		}

		/// <summary>Caption, picture and style on the item: automatic shows the picture when there is one, else the caption.</summary>
		protected override void UpdateItem()
		{
			base.UpdateItem();
			ToolStripItemDisplayStyle display;
			switch(style)
			{
				case MsoButtonStyle.msoButtonIcon:
					display = ToolStripItemDisplayStyle.Image;
					break;
				case MsoButtonStyle.msoButtonCaption:
					display = ToolStripItemDisplayStyle.Text;
					break;
				case MsoButtonStyle.msoButtonIconAndCaption:
					display = ToolStripItemDisplayStyle.ImageAndText;
					break;
				default:
					display = item.Image != null ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.Text;
					break;
			}
			if(item is ToolStripMenuItem)
				display = ToolStripItemDisplayStyle.ImageAndText;
			item.DisplayStyle = display;
		}
	}

	public class HostCommandBarComboBox : HostCommandBarControl, CommandBarComboBox
	{
		ToolStripComboBox combo;
		ToolStripLabel label;
		MsoComboStyle style = MsoComboStyle.msoComboNormal;
		bool changing;

		internal HostCommandBarComboBox(HostCommandBarControls owner, MsoControlType type) : base(owner)
		{
			combo = new ToolStripComboBox();
			combo.DropDownStyle = type == MsoControlType.msoControlDropdown ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;
			combo.SelectedIndexChanged += delegate { if(!changing) RaiseChange(); };
			combo.KeyDown += delegate(object sender, KeyEventArgs e)
			{
				if(e.KeyCode == Keys.Enter && !changing)
				{
					e.Handled = true;
					RaiseChange();
				}
			};
			item = combo;
			label = new ToolStripLabel();
			label.Available = false;
		}

		internal override IEnumerable<ToolStripItem> Items
		{
			get
			{
				foreach(ToolStripItem each in base.Items)
				{
					if(each == combo)
						yield return label;
					yield return each;
				}
			}
		}

		protected override ToolStripItem FirstItemAfterSeparator { get { return label; } }

		public event _CommandBarComboBoxEvents_ChangeEventHandler Change;

		public void RaiseChange()
		{
			HostEvents.Fire(Change, this);
		}

		public ToolStripComboBox Combo { get { return combo; } }

		public int DropDownLines
		{
			get { return combo.MaxDropDownItems; }
			set { if(value > 0) combo.MaxDropDownItems = value; }
		}

		public int DropDownWidth
		{
			get { return combo.DropDownWidth; }
			set
			{
				if(value > 0)
				{
					combo.DropDownWidth = value;
					combo.Width = value;
				}
			}
		}

		public int ListCount { get { return combo.Items.Count; } }

		/// <summary>The 1-based index of the chosen entry, 0 when none; setting it does not raise Change.</summary>
		public int ListIndex
		{
			get { return combo.SelectedIndex + 1; }
			set { Quietly(delegate { combo.SelectedIndex = value - 1; }); }
		}

		/// <summary>With the label style the caption is shown before the box.</summary>
		public MsoComboStyle Style
		{
			get { return style; }
			set
			{
				style = value;
				UpdateItem();
			}
		}

		public string Text
		{
			get { return combo.Text; }
			set { Quietly(delegate { combo.Text = value; }); }
		}

		/// <summary>Adds an entry at the 1-based index (at the end when missing or past it).</summary>
		public void AddItem(string Text, object Index)
		{
			int index = Index is int ? Math.Max(0, Math.Min((int)Index - 1, combo.Items.Count)) : combo.Items.Count;
			Quietly(delegate { combo.Items.Insert(index, Text); });
		}

		public void Clear()
		{
			Quietly(delegate
			{
				combo.Items.Clear();
				combo.Text = "";
			});
		}

		public void RemoveItem(int Index)
		{
			Quietly(delegate { combo.Items.RemoveAt(Index - 1); });
		}

		public override bool Visible
		{
			get { return base.Visible; }
			set
			{
				base.Visible = value;
				// Mono leaves the box of a hidden tool strip combo on the strip
				combo.Control.Visible = value;
				label.Available = value && style == MsoComboStyle.msoComboLabel;
			}
		}

		public override void SetFocus()
		{
			combo.Focus();
		}

		protected override void UpdateItem()
		{
			label.Text = Caption;
			label.Available = Visible && style == MsoComboStyle.msoComboLabel;
		}

		void Quietly(Action change)
		{
			changing = true;
			try
			{
				change();
			}
			finally
			{
				changing = false;
			}
		}
	}

	public class HostCommandBarPopup : HostCommandBarControl, CommandBarPopup
	{
		HostCommandBarControls controls;

		internal HostCommandBarPopup(HostCommandBarControls owner, bool inMenu) : base(owner)
		{
			ToolStripDropDownItem dropDown = inMenu ? (ToolStripDropDownItem)new ToolStripMenuItem() : new ToolStripDropDownButton();
			item = dropDown;
			controls = new HostCommandBarControls(dropDown.DropDownItems, true);
		}

		public CommandBarControls Controls { get { return controls; } }
		public HostCommandBarControls HostControls { get { return controls; } }
	}
}
