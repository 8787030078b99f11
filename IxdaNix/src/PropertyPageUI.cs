/*
 * A preferences dialog that, on load, restores its size and last-selected page from the
 * "PropertyPageUI" settings and asks the PropertyPageManager for sections and their pages. It
 * builds a two-level tree from them: section folders, with page leaves whose Tag holds the page
 * control. It then loads every page's settings. Selecting a node shows its page in the right
 * panel, and selecting a section moves to that section's first page. OK saves every page's
 * settings, Cancel reloads them so unsaved edits are dropped, and closing writes size and
 * selection back.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Extensibility;
using EnvDTE;

namespace IxdaNix
{
	/// <summary>
	/// Summary description for PropertyPage.
	/// </summary>
	internal class PropertyPageUI : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel pnlTree;
		private System.Windows.Forms.Panel pnlButtons;
		private System.Windows.Forms.TreeView tvwSections;
		private System.Windows.Forms.Button Cancel;
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Panel pnlProperties;
		private System.Windows.Forms.ImageList imlTree;
		private System.ComponentModel.IContainer components;
		
		private PropertyPageManager manager;
		private System.Windows.Forms.TreeNode selectedNode;
		/// <summary>
		/// Every page from every section, in tree order; LoadPropertiesAll and SavePropertiesAll
		/// walk this list.
		/// </summary>
		private System.Collections.ArrayList propertyPages;
		/// <summary>
		/// Key of the form "Section / Heading": for example, section "General" with heading
		/// "Editor" gives "General / Editor". It is matched while the tree is built and stored
		/// again on close.
		/// </summary>
		private string lastSelectedPage;
		/// <summary>
		/// Stays false while the tree is being filled, so AfterSelect events raised during loading
		/// leave lastSelectedPage unchanged.
		/// </summary>
		private bool initComplete = false;
		
		public PropertyPageUI()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		#region Dispose and InitializeComponent method
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				// The shown page belongs to its plugin and is shown again next time, so it is taken
				// out before the form disposes its controls.
				this.pnlProperties.Controls.Clear();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PropertyPageUI));
			this.pnlTree = new System.Windows.Forms.Panel();
			this.tvwSections = new System.Windows.Forms.TreeView();
			this.imlTree = new System.Windows.Forms.ImageList(this.components);
			this.pnlButtons = new System.Windows.Forms.Panel();
			this.OK = new System.Windows.Forms.Button();
			this.Cancel = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.pnlProperties = new System.Windows.Forms.Panel();
			this.pnlTree.SuspendLayout();
			this.pnlButtons.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlTree
			// 
			this.pnlTree.Controls.Add(this.tvwSections);
			this.pnlTree.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlTree.DockPadding.All = 5;
			this.pnlTree.Name = "pnlTree";
			this.pnlTree.Size = new System.Drawing.Size(186, 484);
			this.pnlTree.TabIndex = 0;
			// 
			// tvwSections
			// 
			this.tvwSections.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvwSections.ImageList = this.imlTree;
			this.tvwSections.Location = new System.Drawing.Point(5, 5);
			this.tvwSections.Name = "tvwSections";
			this.tvwSections.ShowLines = false;
			this.tvwSections.ShowPlusMinus = false;
			this.tvwSections.ShowRootLines = false;
			this.tvwSections.Size = new System.Drawing.Size(176, 474);
			this.tvwSections.TabIndex = 0;
			this.tvwSections.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.tvwSections_AfterExpand);
			this.tvwSections.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.tvwSections_AfterCollapse);
			this.tvwSections.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvwSections_AfterSelect);
			// 
			// imlTree
			// 
			this.imlTree.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imlTree.ImageSize = new System.Drawing.Size(16, 16);
			this.imlTree.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlTree.ImageStream")));
			this.imlTree.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// pnlButtons
			// 
			this.pnlButtons.Controls.Add(this.OK);
			this.pnlButtons.Controls.Add(this.Cancel);
			this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlButtons.Location = new System.Drawing.Point(186, 444);
			this.pnlButtons.Name = "pnlButtons";
			this.pnlButtons.Size = new System.Drawing.Size(432, 40);
			this.pnlButtons.TabIndex = 2;
			// 
			// OK
			// 
			this.OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.OK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OK.Location = new System.Drawing.Point(276, 8);
			this.OK.Name = "OK";
			this.OK.Size = new System.Drawing.Size(72, 26);
			this.OK.TabIndex = 2;
			this.OK.Text = "&OK";
			this.OK.Click += new System.EventHandler(this.OK_Click);
			// 
			// Cancel
			// 
			this.Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Cancel.Location = new System.Drawing.Point(354, 8);
			this.Cancel.Name = "Cancel";
			this.Cancel.Size = new System.Drawing.Size(72, 26);
			this.Cancel.TabIndex = 1;
			this.Cancel.Text = "&Cancel";
			this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.groupBox1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(186, 436);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(432, 8);
			this.panel1.TabIndex = 4;
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Location = new System.Drawing.Point(4, -2);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(424, 8);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			// 
			// pnlProperties
			// 
			this.pnlProperties.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlProperties.Location = new System.Drawing.Point(186, 0);
			this.pnlProperties.Name = "pnlProperties";
			this.pnlProperties.Size = new System.Drawing.Size(432, 436);
			this.pnlProperties.TabIndex = 5;
			// 
			// PropertyPageUI
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.Text = "IxdaNix Preferences";
			this.ClientSize = new System.Drawing.Size(618, 484);
			this.ControlBox = false;
			this.Controls.Add(this.pnlProperties);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.pnlButtons);
			this.Controls.Add(this.pnlTree);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MinimumSize = new System.Drawing.Size(500, 300);
			this.Name = "PropertyPageUI";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.PropertyPageUI_Closing);
			this.Load += new System.EventHandler(this.PropertyPageUI_Load);
			this.pnlTree.ResumeLayout(false);
			this.pnlButtons.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		#endregion
		#region Add and remove property handling routines
		
		#region Load Settings
		private void LoadPropertiesAll()
		{
			foreach( PropertyPageBase page in propertyPages )
			{
				LoadProperties( page );
			}
		}

		private void LoadProperties( PropertyPageBase page )
		{
			// Each page gets its own property set from the global manager; SaveProperties writes
			// into the same set.
			page.LoadSettings( Globals.PropertyPageManager.GetPageProperties( page ) );
		}
		#endregion
		#region Saving Settings
		private void SavePropertiesAll()
		{
			foreach( PropertyPageBase page in propertyPages )
			{
				SaveProperties( page );
			}
		}

		private void SaveProperties( PropertyPageBase page )
		{
			page.SaveSettings( Globals.PropertyPageManager.GetPageProperties( page ) );
		}
		#endregion

		#endregion

		/// <summary>
		/// Only one page is shown at a time: the panel is emptied before the new page is added.
		/// </summary>
		private void HostControl( PropertyPageBase Page )
		{
			Page.Dock = DockStyle.Fill;
			this.pnlProperties.Controls.Clear();
			this.pnlProperties.Controls.Add( Page );
		}

		private void PropertyPageUI_Load(object sender, System.EventArgs e)
		{
			try
			{
				// The stored settings, or a fresh empty Properties when none exist; Width and
				// Height then fall back to the form's current size.
				IProperties settings = (IProperties)Globals.Properties.GetProperty( "PropertyPageUI", new Properties() );
				this.Width = settings.GetProperty( "Width", this.Width );
				this.Height = settings.GetProperty( "Height", this.Height );
				this.lastSelectedPage = settings.GetProperty( "LastSelected", "" );
				// Centred after resizing, so the restored size is used for placement.
				this.CenterToScreen();

				propertyPages = new ArrayList();
				manager = PropertyPageManager.GetInstance();

				ArrayList sections = manager.GetSections();
				foreach( string section in sections )
				{
					TreeNode parentNode;
					parentNode = tvwSections.Nodes.Add( section );
					parentNode.ImageIndex = (int)icons.FolderClosed;
					parentNode.SelectedImageIndex = (int)icons.FolderClosed;

					foreach( PropertyPageBase page in manager.GetSectionPages( section ) )
					{
						propertyPages.Add( page );

						TreeNode childNode;
						childNode = parentNode.Nodes.Add( page.Heading );
						childNode.ImageIndex = (int)icons.PageIcon;
						childNode.SelectedImageIndex = (int)icons.PageIcon;
						childNode.Tag = page;
						string selected = page.Section + " / " + page.Heading;
						// Restores the page that was selected when the dialog was last closed,
						// expanding its section so it is visible.
						if( selected == lastSelectedPage )
						{
							parentNode.Expand();
							tvwSections.SelectedNode = childNode;
							childNode.EnsureVisible();
						}
					}
				}
				initComplete = true;
				LoadPropertiesAll();
				// When nothing matched, for example an empty "LastSelected", the first section is
				// selected; AfterSelect then moves to its first page.
				if( tvwSections.SelectedNode == null )
				{
					this.tvwSections.SelectedNode = this.tvwSections.Nodes[0];
				}
			}
			catch( Exception ex )
			{
				Globals.PublishError( ex );
			}
		}

		private void tvwSections_AfterExpand(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			e.Node.ImageIndex = (int)icons.FolderOpen;
			e.Node.SelectedImageIndex = (int)icons.FolderOpen;
			// A null Tag marks a section node, so expanding a section also selects its first page.
			if( e.Node.Tag == null && e.Node.Nodes.Count > 0 )
				this.tvwSections.SelectedNode = e.Node.Nodes[0];

		}

		private void tvwSections_AfterCollapse(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			e.Node.ImageIndex = (int)icons.FolderClosed;
			e.Node.SelectedImageIndex = (int)icons.FolderClosed;
		}

		private void tvwSections_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			TreeNode newNode = null;

			// A page node is used directly, because HostControl needs the page as a Control to
			// place it in the panel.
			if( e.Node.Tag is PropertyPageBase && e.Node.Tag is Control )
				newNode = e.Node;
			// A section node is redirected to its first child page.
			if( e.Node.Tag == null && e.Node.Nodes[0].Tag is PropertyPageBase )
				newNode = e.Node.Nodes[0];

			if( e.Node.IsExpanded == false && e.Node.Nodes.Count > 0 )
			{
				e.Node.Expand();
			}

			// The previously shown page goes back to the normal icon, unless the same node is
			// being selected again.
			if( selectedNode != null && selectedNode != newNode )
			{
				selectedNode.ImageIndex = (int)icons.PageIcon;
				selectedNode.SelectedImageIndex = (int)icons.PageIcon;
			}

			selectedNode = newNode;

			selectedNode.ImageIndex = (int)icons.SelectedPageIcon;
			selectedNode.SelectedImageIndex = (int)icons.SelectedPageIcon;
			this.HostControl( (PropertyPageBase)selectedNode.Tag );
			if( this.initComplete == true )
			{
				PropertyPageBase page = (PropertyPageBase)newNode.Tag;
				lastSelectedPage = page.Section + " / " + page.Heading;
			}
		}

		private void Cancel_Click(object sender, System.EventArgs e)
		{
			// Reloading the stored settings overwrites any edits made in the pages, so nothing is
			// saved.
			this.LoadPropertiesAll();
			this.Close();
		}

		private void OK_Click(object sender, System.EventArgs e)
		{
			this.SavePropertiesAll();
			this.Close();
		}

		private void PropertyPageUI_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Uses the same settings key as the Load handler, so the size and the last page come
			// back next time.
			IProperties settings = (IProperties)Globals.Properties.GetProperty( "PropertyPageUI", new Properties() );
			settings.SetProperty( "Width", this.Width );
			settings.SetProperty( "Height", this.Height );
			settings.SetProperty( "LastSelected", lastSelectedPage );
		}
	}
}
