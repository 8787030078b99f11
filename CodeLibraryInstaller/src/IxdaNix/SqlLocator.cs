using System;
using System.Collections;

namespace IxdaNix
{
	/// <summary>
	/// Lists the SQL Servers the connection dialog offers, from SQL-DMO's registered servers.
	/// </summary>
	public class SqlLocator
	{
		/// <summary>
		/// Every registered server.
		/// </summary>
		public static string[] GetServers()
		{
			using (DMOHelper sql = new DMOHelper())
			{
				Array servers = sql.RegisteredServers;
				string[] names = new string[servers.Length];
				servers.CopyTo(names, 0);
				return names;
			}
		}

		/// <summary>
		/// The registered servers of this computer: "(local)", ".", "localhost" or the machine
		/// name, with or without an instance name after a backslash.
		/// </summary>
		public static string[] GetLocalServers()
		{
			ArrayList local = new ArrayList();
			foreach (string server in GetServers())
			{
				string host = server.Split('\\')[0];
				if (host == "(local)" || host == "." || string.Compare(host, "localhost", true) == 0 || string.Compare(host, Environment.MachineName, true) == 0)
					local.Add(server);
			}
			return (string[]) local.ToArray(typeof(string));
		}
	}
}
