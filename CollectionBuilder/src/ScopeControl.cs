/*
 * Shows two radio buttons for choosing public or internal accessibility, and exposes the choice
 * through Scope as a CodeDom MemberAttributes value. The setter checks the button that matches the
 * value, and the getter maps the checked button back.
 */
using System;
using System.CodeDom;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace CollectionBuilder
{

	public class ScopeControl : System.Windows.Forms.UserControl
	{

		public ScopeControl()
		{
			InitializeComponent();
		}

		//UserControl overrides dispose to clean up the component list.
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}


#region " Windows Form Designer generated code "
		private System.Windows.Forms.RadioButton rdoPublic;
		private System.Windows.Forms.RadioButton rdoInternal;
		private System.ComponentModel.Container components = null;

		private void InitializeComponent()
		{
			this.rdoPublic = new System.Windows.Forms.RadioButton();
			this.rdoInternal = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			//rdoPublic
			this.rdoPublic.Anchor = ((System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Top | (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.rdoPublic.Checked = true;
			this.rdoPublic.Location = new System.Drawing.Point(4, 4);
			this.rdoPublic.Name = "rdoPublic";
			this.rdoPublic.Size = new System.Drawing.Size(232, 24);
			this.rdoPublic.TabIndex = 0;
			this.rdoPublic.TabStop = true;
			this.rdoPublic.Text = "Public Accessibilty";
			//rdoInternal
			this.rdoInternal.Anchor = ((System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Top | (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.rdoInternal.Location = new System.Drawing.Point(4, 28);
			this.rdoInternal.Name = "rdoInternal";
			this.rdoInternal.Size = new System.Drawing.Size(232, 24);
			this.rdoInternal.TabIndex = 1;
			this.rdoInternal.Text = "Internal-Only accessibility";
			//ScopeControl
			this.Controls.Add(this.rdoInternal);
			this.Controls.Add(this.rdoPublic);
			this.Name = "ScopeControl";
			this.Size = new System.Drawing.Size(240, 52);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Public is the default because rdoPublic starts checked in InitializeComponent.
		/// </summary>
		[DefaultValue(MemberAttributes.Public)]
		public MemberAttributes Scope
		{
			get
			{
				if (rdoPublic.Checked)
				{
					return MemberAttributes.Public;
				}
				else if (rdoInternal.Checked)
				{
					// Assembly is CodeDom's flag for internal (assembly-only) visibility.
					return MemberAttributes.Assembly;
				}
				else
				{
					throw new Exception("Unrecognized member scope");
				}
			}
			set
			{
				// Both buttons are cleared first, so a value that isn't recognized leaves neither
				// checked when the exception is thrown, and the getter then throws too.
				rdoPublic.Checked = false;
				rdoInternal.Checked = false;

				if (value == MemberAttributes.Public)
				{
					rdoPublic.Checked = true;
				}
				else if (value == MemberAttributes.Assembly)
				{
					rdoInternal.Checked = true;
				}
				else
				{
					throw new Exception("Unrecognized member scope");
				}


			}
		}
	}
}
