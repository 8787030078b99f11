/*
 * Wraps an Office CommandBarButton and turns both mouse clicks and a registered keyboard shortcut
 * into one Click event. It adds setters for the picture and display style, mapping this library's
 * ButtonStyle values to Office's MsoButtonStyle. It also keeps the registration in
 * ShortcutKeyHandler in step with the ShortcutKey property.
 */
#region Using directives

using System;
using System.Collections.Generic;
using Microsoft.Office.Core;
using EnvDTE;
using System.Drawing;
using stdole;
using IxdaNix.IDE;
using IxdaNix.UserInput;

#endregion

namespace IxdaNix
{
	/// <summary>
	/// Specifies the display style for a toolbar button
	/// </summary>
	public enum ButtonStyle
	{
		/// <summary>
		/// These values match the MsoButtonStyle constants they map to, though the property below
		/// converts by switch rather than by cast.
		/// </summary>
		Automatic = 0,
		Caption = 2,
		Icon = 1,
		IconAndCaption = 3,
		IconAndCaptionBelow = 11
	}

	/// <summary>
	/// A toolbar button instance
	/// </summary>
	public class ToolbarButton : ToolbarControl
	{
		#region Construction and Init

		private ToolbarButton() : base(){}

		internal ToolbarButton(Microsoft.Office.Core.CommandBarControl control, string id) : base()
		{
			// The cast throws InvalidCastException if the control is not a button; the Click
			// subscription routes Office clicks to NotifyClick.
			this.control = (Microsoft.Office.Core.CommandBarButton) control;
			this.id = id;
			((Microsoft.Office.Core.CommandBarButton) control).Click += Control_Click;
		}

		#endregion

		#region Properties
		
		// these are only valid for commandbarbutton

		public string ShortcutText
		{
			get
			{
				// Display text only; ShortcutKey is what actually registers a key.
				return ((CommandBarButton) control).ShortcutText;
			}
			set
			{
				((CommandBarButton) control).ShortcutText = value;
			}
		}
		

		public KeyDefinition ShortcutKey
		{
			get
			{
				return this.shortcut;
			}
			set
			{
				// The old key is removed before the new one is added, so a button never holds two
				// registrations; setting null or Keys.None only clears the old one.
				if (this.shortcut != null && this.shortcut.KeyCode != System.Windows.Forms.Keys.None)
				{
					ShortcutKeyHandler.GetInstance().Remove(this.shortcut);
				}
				this.shortcut = value;
				if (value != null && value.KeyCode != System.Windows.Forms.Keys.None)
				{
					ShortcutKeyHandler.GetInstance().Add(value, new IxdaNix.UserInput.ShortcutKeyEventHandler(this.ShortcutKeyPressed));
				}
			}
		}
		

		public object Picture
		{
			// cannot return picture property of toolbar
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				if (control == null) throw new ObjectDisposedException("ToolbarButton");

				CommandBarButton button = (CommandBarButton) control;
				// An integer is taken as a built-in Office face id, and an Image is converted to
				// the COM picture type Office needs; any other value is ignored.
				if (value is Int32)
				{
					button.FaceId = (int) value;
				}
				else if (value is Image)
				{

					button.Picture = (IPictureDisp) IPictureDispConverter.ImageToIPictureDisp((Image)value);
				}
			}
		}
		
		public ButtonStyle ButtonStyle
		{
			get
			{
				if (control == null) throw new ObjectDisposedException("ToolbarButton");

				CommandBarButton button = (CommandBarButton) control;

				// An Office style outside the five mapped cases is reported as Automatic.
				ButtonStyle style = IxdaNix.ButtonStyle.Automatic;
				MsoButtonStyle msoStyle = button.Style;
				switch(msoStyle)
				{
					case MsoButtonStyle.msoButtonAutomatic:
						style = IxdaNix.ButtonStyle.Automatic;
						break;
					case MsoButtonStyle.msoButtonCaption:
						style = IxdaNix.ButtonStyle.Caption;
						break;
					case MsoButtonStyle.msoButtonIcon:
						style = IxdaNix.ButtonStyle.Icon;
						break;
					case MsoButtonStyle.msoButtonIconAndCaption:
						style = IxdaNix.ButtonStyle.IconAndCaption;
						break;
					case MsoButtonStyle.msoButtonIconAndCaptionBelow:
						style = IxdaNix.ButtonStyle.IconAndCaptionBelow;
						break;
				}
				return style;
			}
			set
			{
				if (control == null) throw new ObjectDisposedException("ToolbarButton");
				
				CommandBarButton button = (CommandBarButton) control;

				// A value outside the five defined members leaves the button's style unchanged.
				switch(value)
				{
					case IxdaNix.ButtonStyle.Automatic:
						button.Style = MsoButtonStyle.msoButtonAutomatic;
						break;
					case IxdaNix.ButtonStyle.Caption:
						button.Style = MsoButtonStyle.msoButtonCaption;
						break;
					case IxdaNix.ButtonStyle.Icon:
						button.Style = MsoButtonStyle.msoButtonIcon;
						break;
					case IxdaNix.ButtonStyle.IconAndCaption:
						button.Style = MsoButtonStyle.msoButtonIconAndCaption;
						break;
					case IxdaNix.ButtonStyle.IconAndCaptionBelow:
						button.Style = MsoButtonStyle.msoButtonIconAndCaptionBelow;
						break;
				}
			}
		}
		#endregion
		
		#region Click Event

		/// <summary>
		/// Fired when button is clicked.
		/// </summary>
		public event System.EventHandler Click;

		/// <summary>
		/// Notifies client of Click
		/// </summary>
		private void NotifyClick()
		{
			try
			{
				// Subscriber exceptions are published here, so they do not propagate back into
				// Office or the shortcut handler.
				if(Click != null)
				{
					Click(this, System.EventArgs.Empty);
				}
			}
			catch(Exception ex)
			{
				Globals.PublishError(ex);
			}
		}

		private void Control_Click(Microsoft.Office.Core.CommandBarButton control, ref bool dummy)
		{
			// The ref flag from Office is left unchanged.
			NotifyClick();
		}

		private void ShortcutKeyPressed(KeyDefinition key)
		{
			NotifyClick();
		}

		#endregion

		private KeyDefinition shortcut;
	}
}
