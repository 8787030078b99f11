/*
 * Wraps an Office CommandBar named by a string id, reusing an existing bar of that name or
 * creating one, and wraps its controls in a ToolbarControls collection. Every live wrapper is kept
 * in a static list, so DisposeAll can save each layout and then tear all bars down, and the
 * Visible setter can tell when several wrappers share one bar. The layout (position, row, left,
 * top and visibility) is kept under Toolbars/<id> in the global properties. RestoreLayout applies
 * it at construction and SaveLayout stores it on disposal. Built-in bars are never saved or
 * restored.
 */
#region Using directives

using System;
using System.Collections.Generic;
using IxdaNix.IDE;
using Microsoft.Office.Core;
using EnvDTE;
using System.Reflection;
using System.Collections;
using System.Windows.Forms;
using System.Drawing.Imaging;

#endregion

namespace IxdaNix
{
	/// <summary>
	/// Owns a toolbar object wrapping a CommandBar.  Maintains the collection of toolbar controls.
	/// </summary>
	public class Toolbar : IDisposable
	{

		#region Construction and Init

		private Toolbar(){}

		public Toolbar(string id)
		{
			try 
			{
                
				
				// try to get the control out first
				try
				{
					// The indexer throws when no bar has this name, and only then is a new bar
					// added at the top; the final true is the Temporary argument of
					// CommandBars.Add.
					toolbar = Globals.Application.CommandBars[id];
				}
				catch(Exception)
				{
					// create the control
					toolbar = Globals.Application.CommandBars.Add(id, MsoBarPosition.msoBarTop, System.Reflection.Missing.Value, true);
				}

				this.id = id;
				// Set before this wrapper joins the instance list, so it is not yet counted by
				// ReferenceCount.
				Visible = true;
				controls = new ToolbarControls(toolbar.Controls);
				Toolbar.AddInstance(this);
				// Runs last, so any saved position and visibility override the defaults set above.
				RestoreLayout();
			}
			catch(Exception ex)
			{
				Globals.PublishError(ex);
				// Failures are published and then rethrown, so the caller never receives a
				// half-built toolbar.
				throw ex;
			}
		}

		/// <summary>
		/// Disposes this instance by destroying references and releasing memory
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Disposes without saving the layout when the caller has saved it already.
		/// </summary>
		private void Dispose(bool saveLayout)
		{
			try
			{
				if(controls != null)
				{
					// DisposeAll passes false because it has saved every layout before hiding any
					// bar.
					if(saveLayout)
						SaveLayout();
					this.Visible = false;
					// Removing the wrapper from the list is what lets the loop in DisposeAll end.
					Toolbar.RemoveInstance(this);
					controls.Clear();
				}
			}
			catch{}
			finally
			{
				// Cleared even when a step above throws, so later calls to Enabled, Visible or Tag
				// raise ObjectDisposedException, and a second Dispose does nothing.
				toolbar = null;
				controls = null;		
			}
		}

		~Toolbar()
		{
			// Runs the saving form of Dispose.
			this.Dispose();
		}




		#endregion

		
		#region Instance Maintenance

		private static void AddInstance(Toolbar instance)
		{
			if (instances == null)
			{
				instances = new ArrayList();
			}
			instances.Add(instance);
		}
	
		private static void RemoveInstance(Toolbar instance)
		{
			if (instances != null)
			{
				instances.Remove(instance);
			}
		}
	
		/// <summary>
		/// Dispose all toolbars
		/// </summary>
		internal static void DisposeAll()
		{
			if (instances != null)
			{
				// Every layout is saved before any bar is hidden: a hidden bar moves the bars
				// after it in its row.
				foreach (Toolbar toolbar in instances)
				{
					toolbar.SaveLayout();
				}
				// Takes the first element each time, because each Dispose(false) removes its own
				// wrapper from the list.
				while (instances.Count > 0)
				{
					Toolbar toolbar = (Toolbar) instances[0];
					toolbar.Dispose(false);
					
				}
				instances = null;
			}
		}
	
		/// <summary>
		/// The count includes this wrapper; if the instance list is null, the exception is
		/// swallowed and 0 is returned.
		/// </summary>
		private int ReferenceCount
		{
			get
			{
				int count = 0;
				try
				{
					foreach (Toolbar t in instances)
					{
						if (t.ID == this.ID)
						{
							count ++;
						}
					}
				}
				catch{}
				return count;
			}
		}

		#endregion


		#region Properties

		public ToolbarControls Controls
		{
			get
			{
				return controls;
			}
		}
		
		public ToolbarPosition Position
		{
			get
			{
				return (ToolbarPosition) toolbar.Position;
			}
			set
			{
				toolbar.Position = (MsoBarPosition) value;
			}
		}

		public int Left
		{
			get
			{
				return toolbar.Left;
			}
			set
			{
				toolbar.Left = value;
			}
		}
		public int Top
		{
			get
			{
				return toolbar.Top;
			}
			set
			{
				toolbar.Top = value;
			}
		}
		public int RowIndex
		{
			get
			{
				return toolbar.RowIndex;
			}
			set
			{
				toolbar.RowIndex = value;
			}
		}

		#endregion
		
		#region Save and Restore Layout
		#region Instruct to Save and Restore layout

		internal void SaveLayout()
		{		
			try
			{
				if(toolbar.BuiltIn)
					return;
				
				IProperties toolbars = (Properties) Globals.Properties.GetProperty("Toolbars", new Properties());
				// Stored at Toolbars/<id>; the ID entry written below is what RestoreLayout checks
				// to tell that a layout was saved.
				IProperties props = (Properties) toolbars.GetProperty(this.id, new Properties());

				props.SetProperty("ID", this.id);
				props.SetProperty("Position", (int) Position);
				props.SetProperty("RowIndex", this.RowIndex);
				props.SetProperty("Left", this.Left);
				props.SetProperty("Top", this.Top);
				props.SetProperty("Visible", this.Visible);
			}
			catch(Exception ex)
			{
				Globals.PublishError(new Exception("Error saving toolbar layout : " + ex.Message, ex));
			}
		}

		internal void RestoreLayout()
		{
			try
			{
				if(toolbar.BuiltIn)
					return;

				IProperties toolbars = (Properties) Globals.Properties.GetProperty("Toolbars", new Properties());
				IProperties props = (Properties) toolbars.GetProperty(this.id, new Properties());

				string toolbarId = props.GetProperty("ID", "");
				
				// A bar that was never saved keeps the position and visibility it got at creation.
				if(toolbarId == "")
					return; // not a saved toolbar

				// The saved integer is cast to ToolbarPosition and then to MsoBarPosition, so the
				// two enums map by numeric value; the defaults are the top dock, row 3, and offset
				// 0,0.
				this.Position =	(ToolbarPosition) props.GetProperty("Position", (int) ToolbarPosition.Top);
				this.RowIndex = props.GetProperty("RowIndex", 3);
				this.Left = props.GetProperty("Left", 0);
				this.Top = props.GetProperty("Top", 0);
				// Sets the Office bar directly, bypassing this wrapper's Visible setter and its
				// shared-bar handling.
				toolbar.Visible = props.GetProperty("Visible", true);
			}
			catch(Exception ex)
			{
				Globals.PublishError(new Exception("Error reading toolbar layout : " + ex.Message, ex));
			}
		}
		#endregion

		#endregion

		#region IToolbar Members

		public object Control
		{
			get
			{
				return toolbar;
			}
		}

		public bool Enabled
		{
			get
			{
				if (toolbar == null) throw new ObjectDisposedException("Toolbar");
				return toolbar.Enabled;
			}
			set
			{
				if (toolbar == null) throw new ObjectDisposedException("Toolbar");
				toolbar.Enabled = value;
			}
		}

		public string ID
		{
			get
			{
				return id;
			}
		}

		public bool Visible
		{
			get
			{
				if (toolbar == null) throw new ObjectDisposedException("Toolbar");
				try
                {
                    // If the COM call fails, the getter reports the bar as hidden instead of
                    // throwing.
                    return toolbar.Visible;
                }
                catch
                {
                    return false;
                }
			}
			set
			{
				if (toolbar == null) throw new ObjectDisposedException("Toolbar");
                
                try
                {
				    // When more than one wrapper holds this id, only this wrapper's controls are
				    // shown or hidden, so the shared bar stays as it is for the others; any
				    // failure is ignored.
				    if (ReferenceCount > 1)
				    {
                        // show or hide them all
                        foreach(ToolbarControl c in this.Controls)
                        {
                            try
                            {
                                c.Visible = value;
                            }
                            catch{}
                        }
                    }
                    else
                        toolbar.Visible = value;
                }
                catch{}
			}
		}
        
        public object Tag
        {
            get
            {
                if (toolbar == null) throw new ObjectDisposedException("Toolbar");
                return tag;
            }
            set
            {
                if (toolbar == null) throw new ObjectDisposedException("Toolbar");
                tag = value;
            }
        }
		#endregion

		#region member variables
		private static ArrayList instances;
		private Microsoft.Office.Core.CommandBar toolbar;
		private ToolbarControls controls;
		private string id;

		private object tag;
		#endregion
	}
}
