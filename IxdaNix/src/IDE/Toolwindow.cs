/*
 * Finds or creates an IDE tool window keyed by a GUID and places a WinForms control inside its
 * ToolwindowControlHost. Each constructed instance is registered in a static list. Close releases
 * the control and unregisters the window, and DisposeAll disposes every registered window and then
 * drops the list.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using IxdaNix.DOM;

namespace IxdaNix.IDE
{
	/// <summary>
	/// Summary description for Toolwindow.
	/// </summary>
	public class Toolwindow : Window
	{
		private static ArrayList instances;

		private Control			hostedControl;
		private Guid			guid;
		private ToolwindowControlHost host;

		internal static void AddInstance(Toolwindow window)
		{
			if (instances == null)
			{
				instances = new ArrayList();
			}

			instances.Add(window);
		}

		internal static void RemoveInstance(Toolwindow window)
		{
			try
			{
				if (instances == null)
				{
					// Caught below, so removing before any AddInstance quietly does nothing.
					throw new InvalidOperationException();
				}

				for (int index = 0; index < instances.Count; index++)
				{
					Toolwindow instance = (Toolwindow)instances[index];

					// Instances match by GUID text, so the first one registered under that GUID is
					// removed.
					if (instance.GUID.ToString() == window.GUID.ToString())
					{
						instances.RemoveAt(index);
						return;
					}
				}
			}
			catch {}
		}

		internal static void DisposeAll()
		{
			if (instances == null)
			{
				return;
			}

			for (int index = 0; index < instances.Count; index++)
			{
				try
				{
					((Toolwindow)instances[index]).Dispose();
				}
				catch {}
			}
			instances = null;
		}

		private Toolwindow()
		{
		}

		public Toolwindow(Guid GUID, string Caption, Control ControlToHost)
		{
			object objCLSIDManager = null;
			string guid = GUID.ToString();
			EnvDTE.Window window = null;
			int tryCount = 0;

			// Guid.ToString() gives no braces by default, so the text is wrapped in them before
			// lookup and creation.
			if (!guid.StartsWith("{"))
			{
				guid = "{" + guid + "}";
			}

			// Item is tried first, and CreateToolWindow runs when it throws. Only
			// NotImplementedException counts as a try, and the loop gives up after two of them.
			while ((window == null) && (tryCount < 2))
			{
				try
				{
					window = Globals.Application.Windows.Item(guid);
				}
				catch
				{
					try
					{
						window = Globals.Application.Windows.CreateToolWindow(Globals.AddInInstance, "IxdaNix.ToolwindowControlHost", Caption, guid, ref objCLSIDManager);
					}
					catch (NotImplementedException)
					{
						tryCount++;
					}
				}
			}
			host = (ToolwindowControlHost)window.Object;

			if (ControlToHost != null)
			{
				host.HostControl(ControlToHost);
				ControlToHost.Dock = DockStyle.Fill;
				ControlToHost.Visible = true;
			}
			// The window starts hidden.
			window.Visible = false;

			InitializeWindow(window);

			hostedControl = ControlToHost;
			this.guid = GUID;
			// Registration comes last, so a constructor that throws earlier adds nothing to the
			// list.
			AddInstance(this);
		}


		public Guid GUID
		{
			get
			{
				return guid;
			}
		}


		public Control HostedControl
		{
			get
			{
				return hostedControl;
			}
		}


		public override void Close(SaveMode Mode)
		{
			try
			{
				if (host != null)
				{
					host.ReleaseControl();
				}
			}
			finally
			{
				RemoveInstance(this);
				hostedControl = null;
				base.Close (Mode);
			}
		}
	}
}
