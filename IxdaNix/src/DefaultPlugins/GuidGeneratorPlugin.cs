/*
 * Adds a toolbar with one button when the plugin connects, and the button opens the GUID
 * generator; disconnecting disposes the toolbar, and ID returns a fixed string.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using IxdaNix.PluginInterface;


namespace IxdaNix.DefaultPlugins
{
	public class GuidGeneratorPlugin : IIxdaNixPlugin
	{
		String guid = "0DE9997A-EF8A-48f3-8385-A0831676A6F1";
    private Toolbar toolbar;

    public string ID
    {
      get {return guid;}
    }

    public string Name 
    {
      get {return "GUID Generator";} 
    }

    public string Description {
      get {return "Generates new GUID values";}
    }

    public void OnConnect() {
      toolbar = new Toolbar ("IxdaNix");
      ToolbarButton button = (ToolbarButton) toolbar.Controls.Add (ControlType.Button, "GenerateGUID");
      button.Caption = "Create GUID";
      button.Tooltip = "Create a new GUID value to insert in your code";
      button.Picture = 1549;
      button.Click += new EventHandler (GUID_Click);
    }

    public void OnDisconnect (DisconnectMode disconnectMode) {
      // The null check lets OnDisconnect run before OnConnect, or a second time, without error;
      // clearing the field turns any later call into a no-op.
      if (toolbar != null) {
        toolbar.Dispose();
        toolbar = null;
      }
    }

    private void GUID_Click(object sender, EventArgs e)
    {
      GUIDGenerator.ShowUI();
    }
	}
}
