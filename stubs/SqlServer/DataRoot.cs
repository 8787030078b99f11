// Stand-in for SQL Server's storage, shared by the SqlObjects.SqlHelper and SQLDMO stand-ins.
//
// The data root is the folder named by the environment variable IXDANIX_SQL_ROOT, or ~/.ixdanix-sql when
// it is not set. Each server is a folder under the root, named after the server ("HOST\INSTANCE" becomes
// "HOST$INSTANCE"); "(local)", ".", "localhost", "127.0.0.1", "" and this machine's name all mean the local
// server "(local)". The local server (and any instance of it) always exists: its folder is made when it is
// first reached. Any other server exists only when its folder has been made under the root. Each database
// is a SQLite file "<name>.db" in its server's folder; every server has "master.db". Server and database
// names match without regard to case. There is no authentication.
using System;
using System.Collections;
using System.IO;
using Mono.Data.Sqlite;

namespace SqlObjects
{
	internal static class DataRoot
	{
		internal const string LocalServer = "(local)";
		internal const string Extension = ".db";

		#region Servers
		internal static string RootPath
		{
			get
			{
				string root = Environment.GetEnvironmentVariable("IXDANIX_SQL_ROOT");
				if(root == null || root == "")
					root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".ixdanix-sql");
				return root;
			}
		}

		private static string FolderName(string server)
		{
			if(server == null) server = "";
			string host = server.Trim(), instance = "";
			int pos = host.IndexOf('\\');
			if(pos != -1)
			{
				instance = host.Substring(pos);
				host = host.Substring(0, pos);
			}
			if(host == "" || host == "." || host == LocalServer || string.Compare(host, "localhost", true) == 0
				|| host == "127.0.0.1" || string.Compare(host, Environment.MachineName, true) == 0)
				host = LocalServer;
			return (host + instance).Replace('\\', '$');
		}

		/// <summary>
		/// The folder of a server, with its master database. A server other than the local one
		/// must already have its folder.
		/// </summary>
		internal static string ServerFolder(string server)
		{
			string name = FolderName(server);
			string folder = null;
			if(Directory.Exists(RootPath))
				foreach(string dir in Directory.GetDirectories(RootPath))
					if(string.Compare(Path.GetFileName(dir), name, true) == 0) folder = dir;

			if(folder == null)
			{
				if(!name.StartsWith(LocalServer))
					throw new Exception("SQL Server '" + server + "' does not exist or access denied.");
				folder = Path.Combine(RootPath, name);
				Directory.CreateDirectory(folder);
			}
			string master = Path.Combine(folder, "master" + Extension);
			if(!File.Exists(master)) CreateDatabase(master);
			return folder;
		}

		/// <summary>
		/// The local server first, then every other server folder under the root.
		/// </summary>
		internal static string[] Servers()
		{
			ArrayList servers = new ArrayList();
			servers.Add(LocalServer);
			if(Directory.Exists(RootPath))
				foreach(string dir in Directory.GetDirectories(RootPath))
				{
					string name = Path.GetFileName(dir);
					if(string.Compare(name, LocalServer, true) != 0) servers.Add(name.Replace('$', '\\'));
				}
			return (string[])servers.ToArray(typeof(string));
		}
		#endregion

		#region Databases
		/// <summary>
		/// The file of a database in a server folder: an existing file whose name matches without
		/// regard to case, else the path a new one gets.
		/// </summary>
		internal static string DatabaseFile(string folder, string database)
		{
			foreach(string file in Directory.GetFiles(folder, "*" + Extension))
				if(string.Compare(Path.GetFileNameWithoutExtension(file), database, true) == 0) return file;
			return Path.Combine(folder, database + Extension);
		}

		internal static string[] Databases(string folder)
		{
			string[] files = Directory.GetFiles(folder, "*" + Extension);
			for(int i = 0; i < files.Length; i++) files[i] = Path.GetFileNameWithoutExtension(files[i]);
			Array.Sort(files, StringComparer.OrdinalIgnoreCase);
			return files;
		}

		internal static SqliteConnection Open(string file)
		{
			SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
			builder.DataSource = file;
			builder.FailIfMissing = true;
			SqliteConnection connection = new SqliteConnection(builder.ToString());
			connection.Open();
			return connection;
		}

		/// <summary>
		/// A new database holds only SysObjects, the table of its objects, which lists itself.
		/// Procedures are rows of type 'P' whose body column holds their SQLite text.
		/// </summary>
		internal static void CreateDatabase(string file)
		{
			if(File.Exists(file)) throw new Exception("Database '" + Path.GetFileNameWithoutExtension(file) + "' already exists.");
			SqliteConnection.CreateFile(file);
			using(SqliteConnection connection = Open(file))
			using(SqliteCommand command = connection.CreateCommand())
			{
				command.CommandText = "CREATE TABLE SysObjects (id INTEGER PRIMARY KEY, name varchar(128) NOT NULL, type char(2) NOT NULL, body text NULL);"
					+ "INSERT INTO SysObjects (name, type) VALUES ('SysObjects', 'S');";
				command.ExecuteNonQuery();
			}
		}
		#endregion
	}
}
