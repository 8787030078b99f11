#region Using directives

using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

#endregion

namespace IxdaNix
{
	/// <summary>
	/// Provides information on the hook details
	/// </summary>
	internal class HookEventArgs : EventArgs 
	{
		#region Member Variables

		/// <summary>
		/// Constructor
		/// </summary>
		private HookEventArgs(){}
	
		/// <summary>
		/// Constructor
		/// </summary>
		internal HookEventArgs(int code, int wParam, IntPtr lParam)
		{
			// The hook code is cast straight to CBTHookAction, so its values must match the raw
			// codes passed to the hook.
			this.action = (CBTHookAction)code;
			this.wParam = wParam;
			this.lParam = lParam;

			Globals.OutputWindow.WriteLine("CBT Hook: Action=[" + action.ToString() + "]    wParam=" + wParam);
		}

		internal readonly CBTHookAction action;
		internal readonly int wParam;
		internal readonly IntPtr lParam;

		#endregion
	}
    

	/// <summary>
	/// A low level API wrapper for various hook notifications
	/// </summary>
	internal class CBTHook
	{
		#region Member Variables

		internal delegate void CBTHookInvokedHandler(object sender, HookEventArgs e);
	
		#endregion

		#region Construction and Initialization

		/// <summary>
		/// Constructor
		/// </summary>
		private CBTHook() {}
	
		/// <summary>
		///  Hook type constants
		/// </summary>
		private enum HookType : int{
               JOURNALRECORD    = 0,
               JOURNALPLAYBACK  = 1,
               KEYBOARD         = 2,
			   GETMESSAGE       = 3,
               CALLWNDPROC      = 4,
               CBT              = 5,
               SYSMSGFILTER     = 6,
               MOUSE            = 7,
               HARDWARE         = 8,
               DEBUG            = 9,
			   SHELL			= 10,
			   FOREGROUNDIDLE	= 11,
			   CALLWNDPROCRET	= 12,
			   KEYBOARD_LL      = 13,
			   MOUSE_LL			= 14
     };

		
		/// <summary>
		/// Retrieves the CBTHook instance, attaching the hook the first time.
		/// </summary>
		public static CBTHook GetInstance()
		{
			// The first call installs the hook on the calling thread, so every later event comes
			// only from that thread's windows.
			if(instance == null)
			{
				instance = new CBTHook();
				instance.Attach();
			}
			return instance;
		}

		/// <summary>
		/// Determines whether the object has been disposed
		/// </summary>
		internal bool IsDisposed
		{
			get
			{
				return instance == null;
			}
		}

		/// <summary>
		/// Detaches the hook and disposes all resources.
		/// </summary>
		internal static void Dispose()
		{
			if (instance != null)
			{
				instance.Detach();
				instance = null;
			}
		}
	
		/// <summary>
		/// Destructor
		/// </summary>
		~CBTHook()
		{
			// Dispose clears the static instance, so running from the finalizer also detaches for
			// any later GetInstance.
			Dispose();
		}

		#endregion

		#region Attaching and Detaching
		/// <summary>
		///  Attach the hook
		/// </summary>
		private void Attach()
		{
			try 
			{
				
				threadID = System.AppDomain.GetCurrentThreadId();
				// The delegate is kept in a field so it stays alive while native code holds the
				// hook; if it were collected, later callbacks would hit freed memory.
				hookCallback = new HookProc(HookHandler);
				// A null module handle together with a thread ID installs a hook local to this
				// thread.
				hookHandle = SetWindowsHookEx(hookType, hookCallback, System.IntPtr.Zero, threadID);

			}
			catch(System.Exception ex)
			{
				Globals.PublishError(ex);
			}
		}
		
		/// <summary>
		/// Detach the hook
		/// </summary>
		private void Detach()
		{
			if(IsAttached)
			{
				UnhookWindowsHookEx(hookHandle);
				hookHandle = System.IntPtr.Zero;
				hookCallback = null;
			}
		}

		/// <summary>
		/// Determines whether the hook has been attached
		/// </summary>
		private bool IsAttached
		{
			get
			{
				// Attachment is judged by the kept delegate, not by the handle, so a failed
				// SetWindowsHookEx still counts as attached.
				return !(hookCallback == null);
			}
		}


		#endregion

		#region Event Notification

		internal event CBTHookInvokedHandler CBTHookInvoked;

	

		#endregion

		#region Event Handling

		private int HookHandler(int code, int wParam, IntPtr lParam)
		{
			// check for dupes
			
			bool ignore = (code < 0);
			if(!ignore)
			{
				// Repeated notifications with the same code and wParam, such as one window
				// activated twice in a row, are dropped; only the last pair is remembered.
				if(code  == lastAction && wParam == lastParam)
				{
					ignore = true;
				}
				else
				{
					lastAction = code;
					lastParam = wParam;
				}
			}


		
			if(!ignore)
			{
				// notify attached event handler of our event				
				if(CBTHookInvoked != null)
				{
					try
					{
						// filter messages
						bool fireEvent = true;

						// Only move/size, min/max, create, destroy and activate reach subscribers.
						switch((CBTHookAction) code)
						{
							case CBTHookAction.HCBT_MOVESIZE:
							case CBTHookAction.HCBT_MINMAX:
							case CBTHookAction.HCBT_CREATEWND:
							case CBTHookAction.HCBT_DESTROYWND:
							case CBTHookAction.HCBT_ACTIVATE:
								fireEvent = true;
								break;
							default:
								fireEvent = false;
								break;
						}
						if(fireEvent)
						{
							HookEventArgs e = new HookEventArgs(code, wParam, lParam);
							CBTHookInvoked(this, e);
						}
					}
					catch(System.Exception ex)
					{
						// A subscriber's failure is reported; it must not reach the native caller.
						Globals.PublishError(ex);
					}
				}
			}
		
			// Always passes on to the next hook, including for ignored and filtered codes.
			return CallNextHookEx(hookHandle, code, wParam, lParam);
		}

		#endregion



		#region Hook API Declarations
		private HookType hookType = HookType.CBT;
		private IntPtr hookHandle = IntPtr.Zero;
		private HookProc hookCallback = null;
		internal delegate int HookProc(
			int code,
			int wParam,
			IntPtr lParam
			);
		private int threadID = 0;
		private int lastAction = 0;
		private int lastParam = 0;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		   public struct KeyboardHookInfo
		   {
			   public int       vkCode;
			   public int       scanCode;
			   public int       flags;
			   public int       time;
			   public IntPtr  dwExtraInfo;
		   }


		/// <summary>
		/// API signatures from User32.dll
		/// </summary>
		[DllImport("user32.dll", EntryPoint="SetWindowsHookEx")]
		private static extern IntPtr SetWindowsHookEx(
			HookType code,
			HookProc func,
			IntPtr hInstance,
			int threadID
			);

		
		[DllImport("user32.dll")]
		private static extern int UnhookWindowsHookEx(IntPtr hhook);

		[DllImport("user32.dll")]
		private static extern int CallNextHookEx(
			IntPtr hhook,
			int code,
			int wParam,
			IntPtr lParam
			);
		#endregion

		private static CBTHook instance = null;
	}
    
}
