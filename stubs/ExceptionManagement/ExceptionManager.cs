// Stand-in for Microsoft.ApplicationBlocks.ExceptionManagement (the Exception Management
// Application Block), which can't be had here.  Publish writes the exception to a log file:
// the file named by the IXDANIX_ERROR_LOG environment variable, else IxdaNix.errors.log in the
// folder of this assembly.
using System;
using System.IO;

namespace Microsoft.ApplicationBlocks.ExceptionManagement
{
	public sealed class ExceptionManager
	{
		private static readonly object sync = new object();

		private ExceptionManager(){}

		public static void Publish(Exception exception)
		{
			string log = Environment.GetEnvironmentVariable("IXDANIX_ERROR_LOG");
			if(log == null || log == "")
				log = Path.Combine(Path.GetDirectoryName(typeof(ExceptionManager).Assembly.Location), "IxdaNix.errors.log");

			lock(sync)
			{
				File.AppendAllText(log, DateTime.Now.ToString("s") + " " + exception + Environment.NewLine);
			}
		}
	}
}
