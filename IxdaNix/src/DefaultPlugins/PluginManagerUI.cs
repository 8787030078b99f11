using System;
using System.Windows.Forms;
using System.ComponentModel;
using IxdaNix.PluginInterface;
using System.Drawing;


namespace IxdaNix.DefaultPlugins
{
	/// <summary>
	/// Property page form of the plugin list. The list is filled on the first LoadSettings, and
	/// check states are applied in SaveSettings.
	/// </summary>
	internal class PluginManagerUI : PropertyPageBase
	{
    public override string ID {
      // Fixed page identity, returned unchanged on every call.
      get {return "70bdd4fd-d4ef-4ad1-9f58-92d82dbdd817";}
    }

    public override string Section {
      get {return "Administer Plugins";}
    }

    public override string Heading {
      get {return "Preferences";}
    }
    private System.Windows.Forms.ColumnHeader chAvailable;
    private System.Windows.Forms.TextBox Description;
    private System.Windows.Forms.Label lblDescription;
    private System.Windows.Forms.CheckBox LoadOnStartup;
    private System.Windows.Forms.ColumnHeader chAssembly;
    private System.Windows.Forms.ListView lvwPlugins;
    private System.Windows.Forms.Label lblCaption;
	private System.ComponentModel.Container components = null;
    /// <summary>
    /// Also gates ItemCheck, so checks are ignored until the list has been filled.
    /// </summary>
    private bool initializeComplete = false;

		public PluginManagerUI()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();	
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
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
      this.chAvailable = new System.Windows.Forms.ColumnHeader();
      this.Description = new System.Windows.Forms.TextBox();
      this.lblDescription = new System.Windows.Forms.Label();
      this.LoadOnStartup = new System.Windows.Forms.CheckBox();
      this.chAssembly = new System.Windows.Forms.ColumnHeader();
      this.lvwPlugins = new System.Windows.Forms.ListView();
      this.lblCaption = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // chAvailable
      // 
      this.chAvailable.Text = "Plugin Name";
      this.chAvailable.Width = 226;
      // 
      // Description
      // 
      this.Description.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      this.Description.Enabled = false;
      this.Description.Location = new System.Drawing.Point(6, 334);
      this.Description.Multiline = true;
      this.Description.Name = "Description";
      this.Description.ReadOnly = true;
      this.Description.Size = new System.Drawing.Size(584, 114);
      this.Description.TabIndex = 10;
      this.Description.Text = "";
      // 
      // lblDescription
      // 
      this.lblDescription.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.lblDescription.AutoSize = true;
      this.lblDescription.Location = new System.Drawing.Point(6, 316);
      this.lblDescription.Name = "lblDescription";
      this.lblDescription.Size = new System.Drawing.Size(61, 13);
      this.lblDescription.TabIndex = 9;
      this.lblDescription.Text = "Description";
      // 
      // LoadOnStartup
      // 
      this.LoadOnStartup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      this.LoadOnStartup.Enabled = false;
      this.LoadOnStartup.Location = new System.Drawing.Point(8, 278);
      this.LoadOnStartup.Name = "LoadOnStartup";
      this.LoadOnStartup.Size = new System.Drawing.Size(582, 24);
      this.LoadOnStartup.TabIndex = 8;
      this.LoadOnStartup.Text = "Load when IxdaNix &starts up";
      this.LoadOnStartup.CheckedChanged += new System.EventHandler(this.LoadOnStartup_CheckedChanged);
      // 
      // chAssembly
      // 
      this.chAssembly.Text = "Assembly";
      this.chAssembly.Width = 360;
      // 
      // lvwPlugins
      // 
      this.lvwPlugins.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      this.lvwPlugins.CheckBoxes = true;
      this.lvwPlugins.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                 this.chAvailable,
                                                                                 this.chAssembly});
      this.lvwPlugins.FullRowSelect = true;
      this.lvwPlugins.GridLines = true;
      this.lvwPlugins.HideSelection = false;
      this.lvwPlugins.Location = new System.Drawing.Point(6, 38);
      this.lvwPlugins.MultiSelect = false;
      this.lvwPlugins.Name = "lvwPlugins";
      this.lvwPlugins.Size = new System.Drawing.Size(586, 236);
      this.lvwPlugins.Sorting = System.Windows.Forms.SortOrder.Ascending;
      this.lvwPlugins.TabIndex = 7;
      this.lvwPlugins.View = System.Windows.Forms.View.Details;
      this.lvwPlugins.SelectedIndexChanged += new System.EventHandler(this.lvwPlugins_SelectedIndexChanged);
      this.lvwPlugins.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lvwPlugins_ItemCheck);
      // 
      // lblCaption
      // 
      this.lblCaption.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      this.lblCaption.Font = new System.Drawing.Font("Trebuchet MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.lblCaption.Location = new System.Drawing.Point(6, 6);
      this.lblCaption.Name = "lblCaption";
      this.lblCaption.Size = new System.Drawing.Size(588, 30);
      this.lblCaption.TabIndex = 11;
      this.lblCaption.Text = "Manage Plugins";
      // 
      // PluginManagerUI
      // 
      this.Controls.Add(this.lblCaption);
      this.Controls.Add(this.Description);
      this.Controls.Add(this.lblDescription);
      this.Controls.Add(this.LoadOnStartup);
      this.Controls.Add(this.lvwPlugins);
      this.Name = "PluginManagerUI";
      this.Size = new System.Drawing.Size(600, 456);
      this.ResumeLayout(false);

    }
		#endregion

    public override void LoadSettings(IProperties settings) {
      // initializeComplete stops later calls from adding the plugins a second time.
      // This portion is run only when the dialog is opened
      if (!initializeComplete) {
        PluginManagerLists.PluginList pluginList = PluginManager.GetInstance().Plugins;
        foreach (PluginManagerLists.Plugin plugin in pluginList) {
          AddPluginToList(plugin);
        }

        if (lvwPlugins.Items.Count > 0) {
          lvwPlugins.TopItem.Selected = true;
        }
        // Don't allow changes to be saved until the dialog's initialization is complete
        initializeComplete = true;
      }
    }

    /// <summary>
    /// Every item's check state is applied on each save, whether or not it changed. Failures for
    /// one plugin are swallowed so the others are still processed.
    /// </summary>
    public override void SaveSettings(IProperties settings) {
      try {
        // The Close button on the Plugin Manager just closes the window.  The changes
        // to the plugin are actually enabled with the OK button (and related changes are saved
        // then).
        PluginManagerLists.Plugin plugin;
        foreach (ListViewItem item in lvwPlugins.Items) {
          if (item.Tag is PluginManagerLists.Plugin) {
            plugin = (PluginManagerLists.Plugin)item.Tag;
            try {
              if (item.Checked) {
                // User wants to load this plugin (if its not already)
                if (plugin.Instance == null) plugin.Connect ();
              } else {
                // User does not want this plugin to run...
                if (!plugin.IsSystemPlugin) {
                  // System Plugins are required.  Other plugins can be disabled.
                  if (plugin.Instance != null) 
                    plugin.Disconnect (DisconnectMode.UserClosed);
                }
              }
            } catch {}
          } // IF there's a valid plugin
        } // FOREACH plugin in the list view
        // The list is saved once after the loop, including any LoadAtStartup flags changed on this
        // page.
        PluginManager.GetInstance().SavePluginList ();
      } catch (Exception ex) {
        Globals.PublishError (ex);
      }
    }



	  /// <summary>
	  /// System plugins are never listed. The Tag carries the plugin object that the event handlers
	  /// read back.
	  /// </summary>
	  private void AddPluginToList(PluginManagerLists.Plugin plugin) {
	    if (plugin.IsSystemPlugin) return;
	    ListViewItem item = lvwPlugins.Items.Add(plugin.Name);
        // This first true/false settings is just for display purposes.  nothing's being saved until the OK button is clicked
        item.Checked = (plugin.Instance != null);
        item.Tag = plugin;
        item.SubItems.Add(plugin.AssemblyFile);
        // The first item added is selected. Because of ascending sorting, LoadSettings may then
        // select a different top item.
        if (lvwPlugins.Items.Count == 1) item.Selected = true;
	  }

    private void lvwPlugins_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      try {
        if (lvwPlugins.SelectedItems.Count == 0) return;
        ListViewItem item = lvwPlugins.SelectedItems[0];
        if (!(item.Tag is PluginManagerLists.Plugin)) return;
        PluginManagerLists.Plugin plugin = (PluginManagerLists.Plugin)item.Tag;

        // Setting Checked raises LoadOnStartup_CheckedChanged, which writes this same value back
        // to the plugin.
        LoadOnStartup.Checked = plugin.LoadAtStartup;
        Description.Text = plugin.Description;
        LoadOnStartup.Enabled = true;
        Description.Enabled = true;
        
        if (plugin.IsSystemPlugin) {
          // System Plugins always need to be on (and can't be disabled).
          item.Checked = true;
        }
      } catch (Exception ex) {
        Globals.PublishError (ex);
      } // TRY
    }

    private void LoadOnStartup_CheckedChanged(object sender, System.EventArgs e)
    {
      if (lvwPlugins.SelectedItems.Count == 0) return;
      ListViewItem item = lvwPlugins.SelectedItems[0];
      if (!(item.Tag is PluginManagerLists.Plugin)) return;
      PluginManagerLists.Plugin plugin = (PluginManagerLists.Plugin)item.Tag;

      // This flag gets saved when the user selects the OK button
      if (plugin.IsSystemPlugin) {
        LoadOnStartup.Checked = true;
        return; // Ignore the setting (this plugin will always load )
      }
      plugin.LoadAtStartup = LoadOnStartup.Checked;
    } //LoadOnStartup_CheckedChanged

    /// <summary>
    /// ItemCheck fires before the check changes, so forcing NewValue keeps system plugins checked.
    /// Selecting the row shows its details.
    /// </summary>
    private void lvwPlugins_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
    {
      if (!initializeComplete) return;
      ListViewItem item = lvwPlugins.Items[e.Index];
      // Every listed item gets its Tag in AddPluginToList, so the cast expects a plugin.
      PluginManagerLists.Plugin plugin = (PluginManagerLists.Plugin)item.Tag;
      if (plugin.IsSystemPlugin) {
        e.NewValue = CheckState.Checked;
      }
      item.Selected=true;
    } // ItemCheck
	} //class
} //namespace
