/*
 * Forwards error reporting, the install path and application settings calls to IxdaNix.Globals.
 */
using System;
using System.Windows.Forms;

namespace Discovery
{
	public class Globals
	{
		public static void PublishError(Exception err)
		{
			IxdaNix.Globals.PublishError(err);
		}

		public static void PublishError(Exception err, string caption)
		{
			// Reports the error first, then blocks on a message box showing its message under the
			// given caption.
			PublishError(err);

			System.Windows.Forms.MessageBox.Show(
				err.Message, caption);
		}


		public static string InstallPath
		{
			get { return IxdaNix.Globals.InstallPath; }
		}

		public static void ReadApplicationSettings()
		{
			IxdaNix.Globals.ReadApplicationSettings();
		}

		public static void WriteApplicationSettings()
		{
			IxdaNix.Globals.WriteApplicationSettings();
		}
	}
}
