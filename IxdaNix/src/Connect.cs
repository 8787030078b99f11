/*
 * Connects the add-in to the Visual Studio automation host. On connection it keeps the DTE and
 * add-in objects, passes them to Globals, gets the PluginManager instance and shows a splash
 * screen. On disconnection it turns the host's reason into the plugin interface's DisconnectMode
 * and hands it to Globals.Shutdown. Errors raised while connecting or disconnecting go to
 * Globals.PublishError and are not passed back to the host.
 */
using System;
using Extensibility;
using EnvDTE;
using IxdaNix.DOM;
using IxdaNix.IDE;
using System.Windows.Forms;
using SqlObjects;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using IxdaNix.UserInput;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace IxdaNix
{
	[GuidAttribute("8B6818E0-54E2-4BBD-AA54-A9062621389C"), ProgId("IxdaNix.Connect")]
	public class Connect : IDTExtensibility2, EnvDTE.IDTCommandTarget
	{
		private _DTE applicationObject;
		private AddIn addInInstance;
		
		public void OnAddInsUpdate(ref System.Array custom){}
		public void OnStartupComplete(ref System.Array custom){}
		
		public Connect(){}
		
		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
		{
			try
			{
				applicationObject = (_DTE)application;
				addInInstance = (AddIn)addInInst;
				
				// Globals gets the host objects before the plugin manager instance is requested.
				Globals.Initialize(applicationObject, addInInstance);
				PluginManager.GetInstance();
				
				Splash.ShowSplash();
			}
			catch(Exception err)
			{
				Globals.PublishError(err);
			}
		}
		
		public void OnDisconnection(ext_DisconnectMode disconnectMode, ref System.Array custom)
		{
			try
			{
				// Any host reason not matched below leaves the mode as Unknown.
				IxdaNix.PluginInterface.DisconnectMode mode = IxdaNix.PluginInterface.DisconnectMode.Unknown;
				switch(disconnectMode)
				{
					case ext_DisconnectMode.ext_dm_HostShutdown:
						mode = IxdaNix.PluginInterface.DisconnectMode.IDEShutdown; break;

				
					case ext_DisconnectMode.ext_dm_UserClosed:
					// Both a user close and a solution close reach plugins as UserClosed.
					case ext_DisconnectMode.ext_dm_SolutionClosed:
						mode = IxdaNix.PluginInterface.DisconnectMode.UserClosed; break;
                
					case ext_DisconnectMode.ext_dm_UISetupComplete:
						mode = IxdaNix.PluginInterface.DisconnectMode.Unknown; break;
				}
				Globals.Shutdown(mode);   
			}
			catch(Exception err)
			{
				Globals.PublishError(err);
			}
		}
		
		public void OnBeginShutdown(ref System.Array custom)
		{
			// Plugins are unloaded only if Globals reports that it is initialized.
			if(Globals.IsInitialized)
				PluginManager.GetInstance().UnloadAll(IxdaNix.PluginInterface.DisconnectMode.IDEShutdown);
		}
		
		public void Exec(string CmdName, EnvDTE.vsCommandExecOption ExecuteOption, ref object VariantIn, ref object VariantOut, ref bool handled)
		{ }
		public void QueryStatus(string CmdName, EnvDTE.vsCommandStatusTextWanted NeededText, ref EnvDTE.vsCommandStatus StatusOption, ref object CommandText)
		{ }
	}
}
