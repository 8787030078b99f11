/*
 * Wraps one Office command bar control and exposes its caption, tooltip, grouping, enabled and
 * visible state, plus an id and a tag kept on the wrapper itself. Subclasses fill in control and
 * id in their own constructors, since the base constructor sets nothing. Once Dispose hides the
 * control and clears the reference, each property throws ObjectDisposedException instead of
 * reaching Office.
 */
#region Using directives

using System;
using Microsoft.Office.Core;
using IxdaNix.IDE;
#endregion

namespace IxdaNix
{
	/// <summary>
	/// Owns an object that inherits from ToolbarControl.  Exposes properties common to every type of ToolbarControl.
	/// </summary>
	public class ToolbarControl : IDisposable
	{
		// the encapsulated office command bar widget
		protected internal Microsoft.Office.Core.CommandBarControl control;
		/// <summary>
		/// Set by subclasses from the id passed at construction; it is not read from the Office
		/// control.
		/// </summary>
		protected internal string id;

		/// <summary>
		/// Belongs to the caller; it is never passed to Office.
		/// </summary>
		protected internal object tag;

		public object Control
		{
			get
			{
				// A null control means Dispose has run or a subclass never assigned one.
				if(control == null)
					throw new System.ObjectDisposedException(this.ToString());
				
				return control;
			}
		}
		public string Caption
		{
			get
			{
				if(control == null)
					throw new System.ObjectDisposedException(this.ToString());
				
				return control.Caption;
			}
			set
			{
				if(control == null)
					throw new System.ObjectDisposedException(this.ToString());
				
				control.Caption = value;
			}
		}
		public string Tooltip
		{
			get
			{
				if(control == null)
					throw new System.ObjectDisposedException(this.ToString());

				return control.TooltipText;
			}
			set
			{
				if(control == null)
					throw new System.ObjectDisposedException(this.ToString());

				control.TooltipText = value;
			}
		}
		public bool BeginGroup
		{
			get
			{
				if(control == null)
					throw new System.ObjectDisposedException(this.ToString());

				return control.BeginGroup;
			}
			set
			{
				if(control == null)
					throw new System.ObjectDisposedException(this.ToString());

				control.BeginGroup = value;
			}
		}
		public string ID
		{
			get
			{
				if(control == null)
					throw new System.ObjectDisposedException(this.ToString());
				
				return id;
			}
		}
		public bool Enabled
		{
			get
			{
				if(control == null)
					throw new System.ObjectDisposedException(this.ToString());
				
				return control.Enabled;
			}
			set
			{
				if(control == null)
					throw new System.ObjectDisposedException(this.ToString());
				
				control.Enabled = value;
			}
		}
		public bool Visible
		{
			get
			{
				if(control == null)
					throw new System.ObjectDisposedException(this.ToString());
				
				return control.Visible;
			}
			set
			{
				if(control == null)
					throw new System.ObjectDisposedException(this.ToString());

				control.Visible = value;
			}
		}
		public object Tag
		{
			get
			{
				if(control == null)
					throw new System.ObjectDisposedException(this.ToString());

				return tag;
			}
			set
			{
				if(control == null)
					throw new System.ObjectDisposedException(this.ToString());
				
				tag = value;
			}
		}
	
		// constructor
		/// <summary>
		/// Disabled default constructor
		/// </summary>
		protected internal ToolbarControl(){}			
		
		/// <summary>
		/// Virtual, so a subclass that owns child controls can clear them before this base step
		/// runs.
		/// </summary>
		public virtual void Dispose()
		{
			
			if(control != null)
			{
				try
				{
					// Hiding can fail if Office has already released the control; the error is
					// ignored so the reference is still cleared.
					this.Visible = false;
				}
				catch{}
				// Clearing the reference makes a second Dispose do nothing and turns each later
				// property access into ObjectDisposedException.
				control = null;
			}
		}

		
		public void SetFocus()
		{
			control.SetFocus();
		}
	}
}
