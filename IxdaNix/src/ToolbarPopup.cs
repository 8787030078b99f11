using System;
using Microsoft.Office.Core;

namespace IxdaNix
{
	/// <summary>
	/// Owns a toolbar popup control, and maintains a ToolbarControls collection inside the popup.
	/// </summary>
	public class ToolbarPopup : ToolbarControl
	{
		#region Init and Construction

		private ToolbarPopup() : base(){}

		internal ToolbarPopup(Microsoft.Office.Core.CommandBarControl control, string id) : base()
		{		
			// The cast throws unless the control given is a popup.
			this.control = (Microsoft.Office.Core.CommandBarPopup) control;
			this.id = id;
			Microsoft.Office.Core.CommandBarPopup popup = ((Microsoft.Office.Core.CommandBarPopup) (this.control));
			controls = new ToolbarControls(popup.Controls);
		}

		/// <summary>
		/// Overrides the base method, so disposing through a ToolbarControl reference also clears the
		/// child controls.
		/// </summary>
		public override void Dispose()
		{
			if (control != null)
			{
				controls.Clear();
				controls = null;
				base.Dispose();
			}
		}
	
		~ToolbarPopup()
		{
			this.Dispose();
		}

		
		#endregion 

		#region Properties
		public ToolbarControls Controls
		{
			get
			{
				// The message names ToolbarButton, although this type is ToolbarPopup.
				if (control == null) throw new ObjectDisposedException("ToolbarButton");
				return controls;
			}
		}
		
		#endregion

		#region Member Variables
		ToolbarControls controls;
		#endregion
	}
}
