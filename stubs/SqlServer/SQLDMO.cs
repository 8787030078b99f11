// Stand-in for SQL-DMO (namespace SQLDMO), SQL Server's administration objects, with the members the
// project's DMOHelper calls, over the servers and SQLite databases of DataRoot.cs.
//
// A server is connected by name (no authentication); its databases are the "<name>.db" files in its
// folder. A backup is a copy of a database's file; a restore copies a backup (a SQLite file) into the
// server's folder as "<Database>.db" (RelocateFiles is kept but not needed: a database is one file). Backup
// and Restore raise progress through the sinks advised on their connection points, as DMOHelper does.
// Collections count from 1.
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using SqlObjects;

namespace SQLDMO
{
	#region Application and registered servers
	public class ApplicationClass
	{
		/// <summary>
		/// One group, whose registered servers are the servers of the data root.
		/// </summary>
		public ServerGroups ServerGroups
		{
			get { return new ServerGroups(); }
		}
	}

	public class ServerGroups
	{
		private ServerGroup[] groups = { new ServerGroup("SQL Server Group") };
		public int Count { get { return groups.Length; } }
		public ServerGroup Item(int index) { return groups[index - 1]; }
	}

	public class ServerGroup
	{
		private string name;
		internal ServerGroup(string name) { this.name = name; }
		public string Name { get { return name; } }
		public RegisteredServers RegisteredServers { get { return new RegisteredServers(DataRoot.Servers()); } }
	}

	public class RegisteredServers
	{
		private string[] names;
		internal RegisteredServers(string[] names) { this.names = names; }
		public int Count { get { return names.Length; } }
		public RegisteredServer Item(int index) { return new RegisteredServer(names[index - 1]); }
	}

	public class RegisteredServer
	{
		private string name;
		internal RegisteredServer(string name) { this.name = name; }
		public string Name { get { return name; } }
	}
	#endregion

	#region Server
	public class SQLServer2Class
	{
		private string folder;
		private bool loginSecure;

		public bool LoginSecure
		{
			get { return loginSecure; }
			set { loginSecure = value; }
		}

		public void Connect(object ServerName, object Login, object Password)
		{
			folder = DataRoot.ServerFolder(ServerName as string);
		}

		public void DisConnect()
		{
			folder = null;
		}

		/// <summary>
		/// Starting a server makes its folder; with StartMode it connects as well. No server name
		/// means the local server.
		/// </summary>
		public void Start(bool StartMode, object Server, object Login, object Password)
		{
			string name = DataRoot.ServerFolder(Server as string);
			if(StartMode) folder = name;
		}

		public void Stop()
		{
			folder = null;
		}

		public Databases Databases
		{
			get { return new Databases(Folder); }
		}

		internal string Folder
		{
			get
			{
				if(folder == null) throw new InvalidOperationException("[SQL-DMO]The object is not connected to a server.");
				return folder;
			}
		}
	}

	public class Databases : IEnumerable
	{
		private string folder;
		internal Databases(string folder) { this.folder = folder; }

		public int Count { get { return DataRoot.Databases(folder).Length; } }

		public _Database Item(string name, string owner)
		{
			string file = DataRoot.DatabaseFile(folder, name);
			if(!File.Exists(file)) throw new Exception("[SQL-DMO]Database '" + name + "' not found in the collection.");
			return new DatabaseClass(file);
		}

		/// <summary>
		/// Creates the database's file, named by the database's Name.
		/// </summary>
		public void Add(_Database database)
		{
			string file = DataRoot.DatabaseFile(folder, database.Name);
			DataRoot.CreateDatabase(file);
			((DatabaseClass)database).file = file;
		}

		public IEnumerator GetEnumerator()
		{
			ArrayList list = new ArrayList();
			foreach(string name in DataRoot.Databases(folder))
				list.Add(new DatabaseClass(DataRoot.DatabaseFile(folder, name)));
			return list.GetEnumerator();
		}
	}
	#endregion

	#region Database and files
	public interface _Database
	{
		string Name { get; set; }
		FileGroups FileGroups { get; }
	}

	public interface Database : _Database
	{
	}

	public class DatabaseClass : Database
	{
		private string name;
		internal string file;

		public DatabaseClass() {}
		internal DatabaseClass(string file)
		{
			this.file = file;
			name = Path.GetFileNameWithoutExtension(file);
		}

		public string Name
		{
			get { return name; }
			set
			{
				if(file != null) throw new InvalidOperationException("[SQL-DMO]The name of an existing database cannot be changed.");
				name = value;
			}
		}

		/// <summary>
		/// A database has one file group, PRIMARY, holding its one file.
		/// </summary>
		public FileGroups FileGroups
		{
			get
			{
				if(file == null) throw new InvalidOperationException("[SQL-DMO]The database has not been added to a server.");
				return new FileGroups(file);
			}
		}
	}

	public class FileGroups
	{
		private string file;
		internal FileGroups(string file) { this.file = file; }
		public int Count { get { return 1; } }
		public FileGroup Item(int index)
		{
			if(index != 1) throw new ArgumentOutOfRangeException("index");
			return new FileGroup(file);
		}
	}

	public class FileGroup
	{
		private string file;
		internal FileGroup(string file) { this.file = file; }
		public string Name { get { return "PRIMARY"; } }
		public DBFiles DBFiles { get { return new DBFiles(file); } }
	}

	public class DBFiles
	{
		private string file;
		internal DBFiles(string file) { this.file = file; }
		public int Count { get { return 1; } }
		public DBFile Item(int index)
		{
			if(index != 1) throw new ArgumentOutOfRangeException("index");
			return new DBFile(file);
		}
	}

	public class DBFile
	{
		private string file;
		internal DBFile(string file) { this.file = file; }
		public string PhysicalName { get { return file; } }
	}
	#endregion

	#region Backup and restore
	[Guid("10021F09-E260-11CF-AE68-00AA004A34D5")]
	public interface BackupSink
	{
		void PercentComplete(string Message, int Percent);
		void NextMedia(string Message);
		void Complete(string Message);
	}

	[Guid("10023206-E260-11CF-AE68-00AA004A34D5")]
	public interface RestoreSink
	{
		void PercentComplete(string Message, int Percent);
		void NextMedia(string Message);
		void Complete(string Message);
	}

	public interface Backup
	{
		string Devices { get; set; }
		string Files { get; set; }
		string Database { get; set; }
		bool Initialize { get; set; }
		void SQLBackup(SQLServer2Class ServerObject);
	}

	public interface Restore
	{
		string Devices { get; set; }
		string Files { get; set; }
		string Database { get; set; }
		string RelocateFiles { get; set; }
		bool ReplaceDatabase { get; set; }
		void SQLRestore(SQLServer2Class ServerObject);
		QueryResults ReadBackupHeader(SQLServer2Class ServerObject);
		QueryResults ReadFileList(SQLServer2Class ServerObject);
		QueryResults ReadMediaHeader(SQLServer2Class ServerObject);
	}

	public class BackupClass : Backup, UCOMIConnectionPointContainer
	{
		private string devices = "", files = "", database = "";
		private bool initialize;
		private ConnectionPoint point;

		public BackupClass() { point = new ConnectionPoint(this, typeof(BackupSink).GUID); }

		public string Devices { get { return devices; } set { devices = value; } }
		public string Files { get { return files; } set { files = value; } }
		public string Database { get { return database; } set { database = value; } }
		/// <summary>
		/// A backup file holds one backup, so it is always written anew.
		/// </summary>
		public bool Initialize { get { return initialize; } set { initialize = value; } }

		public void SQLBackup(SQLServer2Class ServerObject)
		{
			string source = DataRoot.DatabaseFile(ServerObject.Folder, database);
			if(!File.Exists(source)) throw new Exception("[SQL-DMO]Database '" + database + "' does not exist.");
			string target = BackupFiles.Path(files);

			BackupFiles.Copy(source, target, delegate(int percent)
			{
				foreach(BackupSink sink in point.Sinks) sink.PercentComplete(percent + " percent backed up.", percent);
			});
			foreach(BackupSink sink in point.Sinks) sink.Complete("Database '" + database + "' backed up to '" + target + "'.");
		}

		public void EnumConnectionPoints(out UCOMIEnumConnectionPoints ppEnum) { throw new NotSupportedException(); }
		public void FindConnectionPoint(ref Guid riid, out UCOMIConnectionPoint ppCP) { ppCP = point.Find(riid); }
	}

	public class RestoreClass : Restore, UCOMIConnectionPointContainer
	{
		private string devices = "", files = "", database = "", relocateFiles = "";
		private bool replaceDatabase;
		private ConnectionPoint point;

		public RestoreClass() { point = new ConnectionPoint(this, typeof(RestoreSink).GUID); }

		public string Devices { get { return devices; } set { devices = value; } }
		public string Files { get { return files; } set { files = value; } }
		public string Database { get { return database; } set { database = value; } }
		public string RelocateFiles { get { return relocateFiles; } set { relocateFiles = value; } }
		public bool ReplaceDatabase { get { return replaceDatabase; } set { replaceDatabase = value; } }

		/// <summary>
		/// An existing database is overwritten only with ReplaceDatabase.
		/// </summary>
		public void SQLRestore(SQLServer2Class ServerObject)
		{
			string source = BackupFiles.Check(files);
			string target = DataRoot.DatabaseFile(ServerObject.Folder, database);
			if(File.Exists(target) && !replaceDatabase)
				throw new Exception("[SQL-DMO]Database '" + database + "' already exists; restore it with ReplaceDatabase to overwrite it.");

			BackupFiles.Copy(source, target, delegate(int percent)
			{
				foreach(RestoreSink sink in point.Sinks) sink.PercentComplete(percent + " percent restored.", percent);
			});
			foreach(RestoreSink sink in point.Sinks) sink.Complete("Database '" + database + "' restored from '" + source + "'.");
		}

		public QueryResults ReadBackupHeader(SQLServer2Class ServerObject)
		{
			FileInfo info = new FileInfo(BackupFiles.Check(files));
			return new QueryResults(new string[] {"DatabaseName", "BackupSize", "BackupFinishDate"},
				new string[] {Path.GetFileNameWithoutExtension(info.Name), info.Length.ToString(), info.LastWriteTime.ToString("s")});
		}

		/// <summary>
		/// The data file (D) is the backup's SQLite file; the log file (L) its journal.
		/// </summary>
		public QueryResults ReadFileList(SQLServer2Class ServerObject)
		{
			FileInfo info = new FileInfo(BackupFiles.Check(files));
			string name = Path.GetFileNameWithoutExtension(info.Name);
			return new QueryResults(new string[] {"LogicalName", "PhysicalName", "Type", "FileGroupName", "Size"},
				new string[] {name, info.FullName, "D", "PRIMARY", info.Length.ToString()},
				new string[] {name + "_log", info.FullName + "-journal", "L", "", "0"});
		}

		public QueryResults ReadMediaHeader(SQLServer2Class ServerObject)
		{
			FileInfo info = new FileInfo(BackupFiles.Check(files));
			return new QueryResults(new string[] {"MediaName", "FamilyCount"}, new string[] {info.Name, "1"});
		}

		public void EnumConnectionPoints(out UCOMIEnumConnectionPoints ppEnum) { throw new NotSupportedException(); }
		public void FindConnectionPoint(ref Guid riid, out UCOMIConnectionPoint ppCP) { ppCP = point.Find(riid); }
	}

	/// <summary>
	/// The files of a backup device: one path, which DMOHelper wraps in brackets when it holds a space.
	/// </summary>
	internal static class BackupFiles
	{
		internal static string Path(string files)
		{
			files = files.Trim();
			if(files.StartsWith("[") && files.EndsWith("]")) files = files.Substring(1, files.Length - 2);
			return files;
		}

		/// <summary>
		/// The path of a backup that exists and is a SQLite file.
		/// </summary>
		internal static string Check(string files)
		{
			string path = Path(files);
			byte[] header = new byte[16];
			int read = 0;
			if(File.Exists(path))
				using(FileStream stream = File.OpenRead(path)) read = stream.Read(header, 0, header.Length);
			if(read != header.Length || System.Text.Encoding.ASCII.GetString(header) != "SQLite format 3\0")
				throw new Exception("[SQL-DMO]'" + path + "' is not a database backup.");
			return path;
		}

		/// <summary>
		/// Copies a file, reporting each further tenth done.
		/// </summary>
		internal static void Copy(string source, string target, Action<int> percentComplete)
		{
			using(FileStream input = File.OpenRead(source))
			using(FileStream output = File.Create(target))
			{
				byte[] buffer = new byte[65536];
				long done = 0, length = input.Length;
				int read, reported = 0;
				while((read = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					output.Write(buffer, 0, read);
					done += read;
					int percent = (int)(done * 10 / length) * 10;
					if(percent > reported) percentComplete(reported = percent);
				}
				if(reported < 100) percentComplete(100);
			}
		}
	}

	/// <summary>
	/// The connection point of a Backup or Restore: the sinks advised on it, by cookie.
	/// </summary>
	internal class ConnectionPoint : UCOMIConnectionPoint
	{
		private UCOMIConnectionPointContainer container;
		private Guid iid;
		private Hashtable sinks = new Hashtable();
		private int lastCookie;

		internal ConnectionPoint(UCOMIConnectionPointContainer container, Guid iid)
		{
			this.container = container;
			this.iid = iid;
		}

		internal UCOMIConnectionPoint Find(Guid riid)
		{
			if(riid != iid) throw new COMException("No connection point for " + riid, unchecked((int)0x80040200));
			return this;
		}

		internal ICollection Sinks
		{
			get { return new ArrayList(sinks.Values); }
		}

		public void GetConnectionInterface(out Guid pIID) { pIID = iid; }
		public void GetConnectionPointContainer(out UCOMIConnectionPointContainer ppCPC) { ppCPC = container; }

		public void Advise(object pUnkSink, out int pdwCookie)
		{
			pdwCookie = ++lastCookie;
			sinks[pdwCookie] = pUnkSink;
		}

		public void Unadvise(int dwCookie)
		{
			sinks.Remove(dwCookie);
		}

		public void EnumConnections(out UCOMIEnumConnections ppEnum) { throw new NotSupportedException(); }
	}
	#endregion

	#region Query results
	/// <summary>
	/// A table of strings. GetRangeString writes the column names, a line of dashes, then the rows,
	/// rows parted by RowDelimiter and columns by ColDelimiter; the whole range is always given.
	/// </summary>
	public class QueryResults
	{
		private string[] columns;
		private string[][] rows;

		internal QueryResults(string[] columns, params string[][] rows)
		{
			this.columns = columns;
			this.rows = rows;
		}

		public string GetRangeString(object Top, object Left, object Bottom, object Right, object RowDelimiter, object ColDelimiter, object ColWidths)
		{
			string rowDelimiter = (RowDelimiter is string) ? (string)RowDelimiter : "\n";
			string colDelimiter = (ColDelimiter is string) ? (string)ColDelimiter : "\t";

			string[] dashes = new string[columns.Length];
			for(int i = 0; i < columns.Length; i++) dashes[i] = new string('-', columns[i].Length);

			string[] lines = new string[rows.Length + 2];
			lines[0] = string.Join(colDelimiter, columns);
			lines[1] = string.Join(colDelimiter, dashes);
			for(int i = 0; i < rows.Length; i++) lines[i + 2] = string.Join(colDelimiter, rows[i]);
			return string.Join(rowDelimiter, lines);
		}
	}
	#endregion
}
