/*
 * Lists each plugin from the plugin manager that is not a system plugin, in a check-box list where
 * a check means the plugin should be running, with a load-at-startup box and a description for the
 * selected plugin. Load fills the list and only then sets initializeComplete, and each selection
 * change copies that plugin's data into the lower controls. Startup choices wait in the startup
 * table and running choices wait in the check boxes. Nothing reaches the plugins until OK_Click
 * applies both and saves the list, so Cancel drops them.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using IxdaNix.PluginInterface;
using System.Drawing;


namespace IxdaNix.DefaultPlugins
{
	internal class PluginManagerDialog : System.Windows.Forms.Form
	{
    private System.Windows.Forms.ListView lvwPlugins;
    private System.Windows.Forms.ColumnHeader chAvailable;
    private System.Windows.Forms.CheckBox LoadOnStartup;
    private System.Windows.Forms.Label lblDescription;
    private System.Windows.Forms.TextBox Description;
    private System.Windows.Forms.Button OK;
    private System.Windows.Forms.Button Cancel;
    private System.Windows.Forms.ColumnHeader chAssembly;
  
		private System.ComponentModel.Container components = null;

    /// <summary>
    /// Stays false while Load fills the list, so ItemCheck does nothing then; each item's check is
    /// set before its Tag, so the handler's cast would otherwise find no plugin.
    /// </summary>
    private bool initializeComplete = false;
    // Load-on-startup choices made in the dialog, by plugin; applied only by OK.
    private System.Collections.Hashtable startup = new System.Collections.Hashtable();

		public PluginManagerDialog()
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
      this.lvwPlugins = new System.Windows.Forms.ListView();
      this.chAvailable = new System.Windows.Forms.ColumnHeader();
      this.LoadOnStartup = new System.Windows.Forms.CheckBox();
      this.lblDescription = new System.Windows.Forms.Label();
      this.Description = new System.Windows.Forms.TextBox();
      this.OK = new System.Windows.Forms.Button();
      this.Cancel = new System.Windows.Forms.Button();
      this.chAssembly = new System.Windows.Forms.ColumnHeader();
      this.SuspendLayout();
      // 
      // lvwPlugins
      // 
      this.lvwPlugins.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      this.lvwPlugins.CheckBoxes = true;
      this.lvwPlugins.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                 this.chAvailable,
                                                                                 this.chAssembly});
      this.lvwPlugins.FullRowSelect = true;
      this.lvwPlugins.GridLines = true;
      this.lvwPlugins.HideSelection = false;
      this.lvwPlugins.Location = new System.Drawing.Point(6, 8);
      this.lvwPlugins.MultiSelect = false;
      this.lvwPlugins.Name = "lvwPlugins";
      this.lvwPlugins.Size = new System.Drawing.Size(610, 286);
      this.lvwPlugins.Sorting = System.Windows.Forms.SortOrder.Ascending;
      this.lvwPlugins.TabIndex = 0;
      this.lvwPlugins.View = System.Windows.Forms.View.Details;
      this.lvwPlugins.SelectedIndexChanged += new System.EventHandler(this.lvwPlugins_SelectedIndexChanged);
      this.lvwPlugins.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.lvwPlugins_ItemCheck);
      // 
      // chAvailable
      // 
      this.chAvailable.Text = "Plugin Name";
      this.chAvailable.Width = 320;
      // 
      // LoadOnStartup
      // 
      this.LoadOnStartup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      this.LoadOnStartup.Enabled = false;
      this.LoadOnStartup.Location = new System.Drawing.Point(8, 298);
      this.LoadOnStartup.Name = "LoadOnStartup";
      this.LoadOnStartup.Size = new System.Drawing.Size(610, 18);
      this.LoadOnStartup.TabIndex = 2;
      this.LoadOnStartup.Text = "Load when IxdaNix &starts up";
      this.LoadOnStartup.CheckedChanged += new System.EventHandler(this.LoadOnStartup_CheckedChanged);
      // 
      // lblDescription
      // 
      this.lblDescription.AutoSize = true;
      this.lblDescription.Location = new System.Drawing.Point(6, 328);
      this.lblDescription.Name = "lblDescription";
      this.lblDescription.Size = new System.Drawing.Size(61, 13);
      this.lblDescription.TabIndex = 3;
      this.lblDescription.Text = "Description";
      // 
      // Description
      // 
      this.Description.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      this.Description.Enabled = false;
      this.Description.Location = new System.Drawing.Point(6, 342);
      this.Description.Multiline = true;
      this.Description.Name = "Description";
      this.Description.ReadOnly = true;
      this.Description.Size = new System.Drawing.Size(612, 88);
      this.Description.TabIndex = 4;
      this.Description.Text = "";
      // 
      // OK
      // 
      this.OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.OK.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.OK.Location = new System.Drawing.Point(462, 442);
      this.OK.Name = "OK";
      this.OK.TabIndex = 5;
      this.OK.Text = "&OK";
      this.OK.Click += new System.EventHandler(this.OK_Click);
      // 
      // Cancel
      // 
      this.Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.Cancel.Location = new System.Drawing.Point(544, 442);
      this.Cancel.Name = "Cancel";
      this.Cancel.TabIndex = 6;
      this.Cancel.Text = "&Cancel";
      // 
      // chAssembly
      // 
      this.chAssembly.Text = "Assembly";
      this.chAssembly.Width = 360;
      // 
      // PluginManagerDialog
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.Text = "IxdaNix Plugin Preferences";
      this.ClientSize = new System.Drawing.Size(624, 470);
      this.ControlBox = false;
      this.Controls.Add(this.Cancel);
      this.Controls.Add(this.OK);
      this.Controls.Add(this.Description);
      this.Controls.Add(this.lblDescription);
      this.Controls.Add(this.LoadOnStartup);
      this.Controls.Add(this.lvwPlugins);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "PluginManagerDialog";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Load += new System.EventHandler(this.PluginManagerDialog_Load);
      this.ResumeLayout(false);

    }
		#endregion

	  /// <summary>
	  /// Shows the dialog modally and returns once it closes; OK applies its changes inside
	  /// OK_Click before the dialog closes, because that button also carries DialogResult.OK.
	  /// </summary>
	  public static void ManagePlugins() {
	    PluginManagerDialog dlg = new PluginManagerDialog();
	    dlg.ShowDialog();
      dlg = null;
	  }

	  /// <summary>
	  /// The first check shows whether the plugin is running now, which means it has an Instance,
	  /// and not its startup flag.
	  /// </summary>
	  private void AddPluginToList(PluginManagerLists.Plugin plugin) {
	    if (plugin.IsSystemPlugin) return;
	    ListViewItem item = lvwPlugins.Items.Add(plugin.Name);
      item.Checked = (plugin.Instance != null);
      item.Tag = plugin;
      item.SubItems.Add(plugin.AssemblyFile);
      if (lvwPlugins.Items.Count == 1) item.Selected = true;
	  }

    private void PluginManagerDialog_Load(object sender, System.EventArgs e)
    {
      //Get our list of plugins and fill in the display
      PluginManagerLists.PluginList pluginList = PluginManager.GetInstance().Plugins;
      foreach (PluginManagerLists.Plugin plugin in pluginList) {
        AddPluginToList(plugin);
      }

      if (lvwPlugins.Items.Count > 0) {
        // Sorting is ascending, so the top item may not be the first one added; with MultiSelect
        // off, selecting it replaces that earlier selection and fills the lower controls.
        lvwPlugins.TopItem.Selected = true;
      }

      // Dont' allow changes to be saved until the dialog's initialization is complete
      initializeComplete = true;
    } // PluginManagerDialog_Load

    private void lvwPlugins_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      try {
        // Switching items can raise this while nothing is selected, and returning then leaves the
        // lower controls showing the last plugin.
        if (lvwPlugins.SelectedItems.Count == 0) return;
        ListViewItem item = lvwPlugins.SelectedItems[0];
        if (!(item.Tag is PluginManagerLists.Plugin)) return;
        PluginManagerLists.Plugin plugin = (PluginManagerLists.Plugin)item.Tag;

        // Setting Checked raises LoadOnStartup_CheckedChanged, which keeps this same value as the
        // plugin's choice.
        LoadOnStartup.Checked = startup.Contains(plugin) ? (bool)startup[plugin] : plugin.LoadAtStartup;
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

    /// <summary>
    /// For a system plugin, setting Checked back to true raises this handler once more, and it
    /// returns at the same branch with no further change.
    /// </summary>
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
      startup[plugin] = LoadOnStartup.Checked;
    } //LoadOnStartup_CheckedChanged

    /// <summary>
    /// Each plugin is handled on its own, and a failing Connect or Disconnect is swallowed so the
    /// rest still run. For example, a checked item with no Instance is connected, an unchecked
    /// non-system item with an Instance is disconnected, and the others are left as they are.
    /// </summary>
    private void OK_Click(object sender, System.EventArgs e)
    {
      try {
        PluginManagerLists.Plugin plugin;
        foreach (ListViewItem item in lvwPlugins.Items) {
          if (item.Tag is PluginManagerLists.Plugin) {
            plugin = (PluginManagerLists.Plugin)item.Tag;
            // Plugins with no entry in startup keep their LoadAtStartup as it was.
            if (startup.Contains(plugin)) plugin.LoadAtStartup = (bool)startup[plugin];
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
        PluginManager.GetInstance().SavePluginList ();
      } catch (Exception ex) {
        Globals.PublishError (ex);
      }
    } //OK_Click

    /// <summary>
    /// Clicking a check box also selects its item, so the lower controls follow it; a system
    /// plugin's new state is forced to checked.
    /// </summary>
    private void lvwPlugins_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
    {
      if (!initializeComplete) return;
      ListViewItem item = lvwPlugins.Items[e.Index];
      PluginManagerLists.Plugin plugin = (PluginManagerLists.Plugin)item.Tag;
      if (plugin.IsSystemPlugin) {
        e.NewValue = CheckState.Checked;
      }
      item.Selected=true;
    } // ItemCheck

  } // class
} // namespace
