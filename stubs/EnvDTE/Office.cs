// Stand-in for the Office command bars (Microsoft.Office.Core) that Visual Studio hosts the add-in's
// toolbars in. Written from the IxdaNix callers; members are only those the project uses. The host's
// implementation shows a command bar as a ToolStrip. Collections count from 1.
using System;
using System.Collections;

namespace Microsoft.Office.Core
{
	public interface CommandBars
	{
		CommandBar this[object Index] { get; }
		CommandBar Add(object Name, object Position, object MenuBar, object Temporary);
	}

	public interface CommandBar
	{
		bool BuiltIn { get; }
		CommandBarControls Controls { get; }
		bool Enabled { get; set; }
		int Left { get; set; }
		MsoBarPosition Position { get; set; }
		int RowIndex { get; set; }
		int Top { get; set; }
		bool Visible { get; set; }
	}

	public interface CommandBarControls
	{
		CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary);
	}

	public interface CommandBarControl
	{
		bool BeginGroup { get; set; }
		string Caption { get; set; }
		bool Enabled { get; set; }
		string TooltipText { get; set; }
		bool Visible { get; set; }
		void SetFocus();
	}

	public interface CommandBarButton : CommandBarControl
	{
		int FaceId { get; set; }
		stdole.IPictureDisp Picture { get; set; }
		string ShortcutText { get; set; }
		MsoButtonStyle Style { get; set; }
		event _CommandBarButtonEvents_ClickEventHandler Click;
	}

	public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

	public interface CommandBarComboBox : CommandBarControl
	{
		int DropDownLines { get; set; }
		int DropDownWidth { get; set; }
		int ListCount { get; }
		int ListIndex { get; set; }
		MsoComboStyle Style { get; set; }
		string Text { get; set; }
		void AddItem(string Text, object Index);
		void Clear();
		void RemoveItem(int Index);
		event _CommandBarComboBoxEvents_ChangeEventHandler Change;
	}

	public delegate void _CommandBarComboBoxEvents_ChangeEventHandler(CommandBarComboBox Ctrl);

	public interface CommandBarPopup : CommandBarControl
	{
		CommandBarControls Controls { get; }
	}

	/// <summary>Where a bar docks (numbers as IxdaNix.ToolbarPosition).</summary>
	public enum MsoBarPosition
	{
		msoBarLeft = 0,
		msoBarTop = 1,
		msoBarRight = 2,
		msoBarBottom = 3,
		msoBarFloating = 4,
		msoBarPopup = 5,
		msoBarMenuBar = 6
	}

	public enum MsoControlType
	{
		msoControlButton = 1,
		msoControlEdit = 2,
		msoControlDropdown = 3,
		msoControlComboBox = 4,
		msoControlPopup = 10
	}

	/// <summary>Button faces (numbers as IxdaNix.ButtonStyle).</summary>
	public enum MsoButtonStyle
	{
		msoButtonAutomatic = 0,
		msoButtonIcon = 1,
		msoButtonCaption = 2,
		msoButtonIconAndCaption = 3,
		msoButtonIconAndCaptionBelow = 11
	}

	public enum MsoComboStyle
	{
		msoComboNormal = 0,
		msoComboLabel = 1
	}
}
