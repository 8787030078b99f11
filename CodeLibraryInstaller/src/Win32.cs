using System.Runtime.InteropServices;

/// <summary>
/// P/Invoke declaration for the user32 MessageBeep function.
/// </summary>
public class Win32
{   
   // .NET Framework system sounds
   [DllImport("User32.dll")]
   public static extern bool MessageBeep(uint soundtype);
}

public class Win32Beep
{
   public static void PlayMessageBeep()
   {
		// Exceptions from the native call are ignored so a beep failure never stops the caller.
		try{
			Win32.MessageBeep(0); // plays the default system sound
		}
		catch{}
	}
}
