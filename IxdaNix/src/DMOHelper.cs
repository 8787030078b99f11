/*
 * Wraps SQL-DMO for connecting to a server, listing registered servers and databases, backing up
 * and restoring databases, and reading backup headers and file lists into DataSets. The sqlServer
 * field holds the current connection: Connect sets it, while Disconnect, Stop and a failed Connect
 * or Start clear it, and the database, backup, restore and header members throw
 * InvalidOperationException while it is null. Backup and restore attach a private sink to the
 * SQL-DMO object's connection point for the length of the call; the sink forwards progress
 * callbacks to the On* methods, which raise this class's events and swallow any exception a
 * subscriber throws. Callers connect first, run operations, then Disconnect or Dispose.
 */
using System;
using System.Data;
using System.Collections;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.Data.SqlClient;
using SQLDMO;
using IxdaNix;

class DMOHelper : IDisposable
{
	const string ERR_NOTCONNECTED = "Not connected to a SQL Server instance";

	/// <summary>
	/// Application object, used only to enumerate server groups and registered servers.
	/// </summary>
	private SQLDMO.ApplicationClass sqlApp;
	/// <summary>
	/// Current server connection, or null when not connected.
	/// </summary>
	private SQLDMO.SQLServer2Class sqlServer;
	
	#region Ctor/Dtor

	public DMOHelper()
	{
		//Create SQLDMO application object
		sqlApp = new SQLDMO.ApplicationClass();
		sqlServer = null;
	}

	/// <summary>
	/// Disconnects if connected and ignores any error from that, then drops both references so the
	/// finalizer's sqlApp check skips a second pass.
	/// </summary>
	public void Dispose()
	{
		try
		{
			//Shutdown connection
			if(sqlServer != null)Disconnect();
		}
		catch(Exception)
		{}
		finally
		{
			sqlApp = null;
			sqlServer = null;
		}
	}
	~DMOHelper()
	{
		if(sqlApp != null)Dispose();
	}
	#endregion

	#region Events
	public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
	public class ProgressEventArgs : EventArgs
	{
		public readonly string Message;
		public readonly int PercentComplete;
		private ProgressEventArgs()	{}
		internal ProgressEventArgs(string message, int percent)
		{
			Message = message;
			PercentComplete = percent;
		}
	}
	public event ProgressEventHandler ProcessBegin;
	public event ProgressEventHandler Complete;
	public event ProgressEventHandler PercentComplete;
	public event ProgressEventHandler NextMedia;

	public event ProgressEventHandler ProcessEnd;
	public event ProgressEventHandler ProcessError;

	/// <summary>
	/// Each raiser catches everything a subscriber throws so that a failing handler cannot
	/// interrupt a backup or restore.
	/// </summary>
	internal void OnBegin()
	{
		try
		{
			if(ProcessBegin != null)ProcessBegin(this, new ProgressEventArgs("The process has been started",0));
		}
		catch{}
	}
	internal void OnEnd()
	{
		try
		{
			if(ProcessEnd != null)ProcessEnd(this, new ProgressEventArgs("The process has ended",0));
		}
		catch{}
	}
	internal void OnComplete(string message)
	{
		try
		{
			// Completion always reports 100 percent regardless of the message.
			if(Complete != null)Complete(this, new ProgressEventArgs(message,100));
		}
		catch{}
	}
	internal void OnPercentComplete(string message, int percent)
	{
		try
		{
			if(PercentComplete != null)PercentComplete(this, new ProgressEventArgs(message,percent));
		}
		catch{}
	}
	internal void OnNextMedia(string message)
	{
		try
		{
			if(NextMedia != null)NextMedia(this, new ProgressEventArgs(message,0));
		}
		catch{}
	}
	#endregion

	#region Connection Helpers
	/// <summary>
	/// Only the server, login and password keys are read; Integrated Security and database keys are
	/// ignored. With no login key the username stays empty, which the overload below treats as a
	/// secure login. An empty string returns without changing the current connection.
	/// </summary>
	internal void Connect(string ConnectionString)
	{
		if(ConnectionString == "")return;

		//Parse connection string
		string server = "", username = "", password = "";
		string[] arrTemp = ConnectionString.Split(new char[]{';'});
		foreach(string arg in arrTemp)
		{
			// Split name:value pair
			int pos = arg.IndexOf('=');
			if(pos != -1)
			{
				string name = arg.Substring(0,pos).Trim().ToLower(), val = arg.Substring(pos+1);

				if(name == "server" || name == "data source")server = val;
				else if(name == "uid" || name == "user id")username = val;
				else if(name == "password" || name == "pwd")password = val;
			}
		}
        
		//Pass connection args to SQLServer object
        Connect(server,username,password);
	}
    /// <summary>
    /// A null or empty username selects a secure (Windows) login and ignores the password. On
    /// failure sqlServer is reset to null before the exception is rethrown, so a failed attempt
    /// leaves the helper disconnected.
    /// </summary>
    public void Connect(string server, string username, string password)
    {
        try
        {
            //Create new SQLDMO server object and make the connection
            sqlServer = new SQLServer2Class();
            if (username == null || username == "")
            {
                sqlServer.LoginSecure = true;
                sqlServer.Connect(server, null, null);
            }
            else
            {
                sqlServer.Connect(server, username, password);
            }
        }
        catch (System.Exception e)
        {
            sqlServer = null;
            throw e;
        }
    }

	/// <summary>
	/// Throws when not connected, but the finally block still clears sqlServer on every path.
	/// </summary>
	public void Disconnect()
	{
		try
		{
			//Terminate sql connection
			if(sqlServer == null)throw new InvalidOperationException(ERR_NOTCONNECTED);
			sqlServer.DisConnect();
		}
		finally
		{
			sqlServer = null;
		}
	}

	public bool Start(string server)
	{
		try
		{
			//Start SQLServer service		
			object oMissing = Missing.Value;
			sqlServer = new SQLServer2Class();
			// Starts the named server and connects to it with a secure login, as Connect does
			// without a login; Missing.Value stands in for the optional login and password.
			sqlServer.LoginSecure = true;
			sqlServer.Start(true, server, oMissing, oMissing);
			return true;
		}
		catch(System.Exception e)
		{
			sqlServer = null;
            Globals.PublishError(e);
            return false;
        }
	}

	/// <summary>
	/// Like Disconnect, clears the connection even when the stop call throws.
	/// </summary>
	public void Stop()
	{
		try
		{
			//Stop SQLServer service
			if(sqlServer == null)throw new InvalidOperationException(ERR_NOTCONNECTED);
			sqlServer.Stop();
		}
		finally
		{
			sqlServer = null;
		}
	}
	#endregion

	#region SQLDMO Helpers

	/// <summary>
	/// Looks the database up by name with owner "dbo"; any failure, including a name that does not
	/// exist, yields null.
	/// </summary>
	public _Database Database(string name)
	{
		//Verify connection
		if(sqlServer == null)throw new InvalidOperationException(ERR_NOTCONNECTED);

		try
		{
			//Return the requested database
			return sqlServer.Databases.Item(name,"dbo");
		}
		catch
		{
			return null;
		}
	}
	/// <summary>
	/// Returns the new database object after adding it to the server, or null if the add fails.
	/// </summary>
	public DatabaseClass CreateDatabase(string name)
	{
		//Verify connection
		if(sqlServer == null)throw new InvalidOperationException(ERR_NOTCONNECTED);

		try
		{
			//Add a new DATABASE to the server and return it
			DatabaseClass newDatabase = new DatabaseClass();
			newDatabase.Name = name;
			sqlServer.Databases.Add(newDatabase);
			return newDatabase;
		}
		catch
		{
			return null;
		}
	}

	public void BackupDatabase(string DatabaseName, string BackupFile)
	{
		//Verify connection
		if(sqlServer == null)throw new InvalidOperationException(ERR_NOTCONNECTED);

		//Remove target
		if(System.IO.File.Exists(BackupFile))System.IO.File.Delete(BackupFile);

		//Configure backup info
		Backup backup = new BackupClass();
        // The existence check and delete above use the raw path; brackets are added only for
        // SQL-DMO.
        if (BackupFile.IndexOf(' ') != -1) BackupFile = "[" + BackupFile + "]";	//Seems .Files on Backup can't handle file paths that contain spaces
		// Devices takes the Files value as it stands before BackupFile is assigned on the next
		// line.
		backup.Devices = backup.Files;
		backup.Files = BackupFile;
		backup.Database = DatabaseName;
        // Initialize makes the backup overwrite existing backup sets on the file rather than
        // append.
        backup.Initialize = true;
		
		//Backup database
		using(new BackupSink(this,backup))
		{
			// The sink's lifetime wraps this try, so on failure subscribers see ProcessError and
			// then ProcessEnd from the sink's Dispose, after ProcessBegin from its constructor.
			try
			{
				backup.SQLBackup(sqlServer);
            }
			catch(Exception e)
			{
				try
				{
					if(ProcessError != null)ProcessError(this,new ProgressEventArgs(e.Message,0));
				}
				catch{}
				throw e;
			}
		}
	}

	/// <summary>
	/// Takes the physical name of the first file of master's first filegroup and keeps everything
	/// up to and including the last directory separator, so "D:\sql\master.mdf" gives "D:\sql\". A
	/// name without a separator is returned whole.
	/// </summary>
	public string DefaultDataPath()
	{
		//Verify connection
		if(sqlServer == null)throw new InvalidOperationException(ERR_NOTCONNECTED);

		//Wrap database and find filegroup attached to database
		SQLDMO._Database database = Database("master");
		if(database == null)throw new Exception("Could not determine the default database file path");

		//Get primary filegroup path
		string file = database.FileGroups.Item(1).DBFiles.Item(1).PhysicalName;
		int pos = file.LastIndexOf(Path.DirectorySeparatorChar);
		if(pos != -1)file = file.Substring(0,pos+1);
		return file;
	}
	public System.Data.DataSet QueryResultsToDataSet(QueryResults results)
	{
		object oMissing = Missing.Value;
		char colSep = (char)1;
		char rowSep = (char)2;
		string qResults = results.GetRangeString(oMissing, oMissing, oMissing, oMissing, colSep.ToString(), rowSep.ToString(), oMissing);

		DataSet	ds = new DataSet();
		DataTable dt = ds.Tables.Add("Results");

		// Split individual rows, the first two being column names and column separators.
		// Note that the last "row" will be blank, so its ignored.
		string[] strRow = qResults.Split(colSep);

        // Create columns
        string[] columnNames = strRow[0].Split(rowSep);
        for (int j = 0; j < columnNames.Length; j++)
        {
            dt.Columns.Add(columnNames[j].Trim(), typeof(String));
        }

		for (int i = 2; i < strRow.Length; i++)
		{
			DataRow dr = dt.NewRow();

			// Split fields
			string[] fields = strRow[i].Split(rowSep);
			// Fields fill columns by position; a row with fewer fields leaves the remaining
			// columns DBNull, and a row with more fields than columns throws from the indexer.
			for(int j=0; j<fields.Length; j++)
			{
				dr[j]=fields[j].Trim();
			}

			dr.EndEdit();
            dt.Rows.Add(dr);
		}

		return ds;
	}
	public DataSet ReadBackupHeader(string BackupFile)
	{
		//Verify connection
		if(sqlServer == null)throw new InvalidOperationException(ERR_NOTCONNECTED);

		//Configure backup info
		Restore restore = new RestoreClass();
		restore.Devices = restore.Files;
		restore.Files = BackupFile;
		
		//Read backup file header and return as dataset
		QueryResults results = restore.ReadBackupHeader(sqlServer);
		return QueryResultsToDataSet(results);
	}

    public DataSet ReadBackupFileList(string BackupFile)
    {
        //Verify connection
        if (sqlServer == null) throw new InvalidOperationException(ERR_NOTCONNECTED);

        //Configure backup info
        Restore restore = new RestoreClass();
        restore.Devices = restore.Files;
        restore.Files = BackupFile;

        //Read backup file list and return as dataset
        QueryResults results = restore.ReadFileList(sqlServer);
        return QueryResultsToDataSet(results);
    }

    public DataSet ReadBackupMediaHeader(string BackupFile)
    {
        //Verify connection
        if (sqlServer == null) throw new InvalidOperationException(ERR_NOTCONNECTED);

        //Configure backup info
        Restore restore = new RestoreClass();
        restore.Devices = restore.Files;
        restore.Files = BackupFile;

        //Read backup media header and return as dataset
        QueryResults results = restore.ReadMediaHeader(sqlServer);
        return QueryResultsToDataSet(results);
    }

    /// <summary>
    /// Returns the LogicalName of the first file-list row whose Type equals the given code; no
    /// matching row throws IndexOutOfRangeException.
    /// </summary>
    private string GetLogicalFileName(DataSet files, string type)
    {
        DataRow[] r = files.Tables[0].Select("Type='" + type + "'");
        return r[0]["LogicalName"].ToString();
    }

    public void RestoreDatabase(string DatabaseName, string BackupFile, string DataFile, string LogFile)
	{
        // Brackets are added before the file list is read, so both ReadBackupFileList and the
        // restore receive the bracketed path.
        if (BackupFile.IndexOf(' ') != -1) BackupFile = "[" + BackupFile + "]";	//Seems .Files on Backup can't handle file paths that contain spaces

        //Verify connection
        if (sqlServer == null) throw new InvalidOperationException(ERR_NOTCONNECTED);

        //Infer logical file names from physical backup file
        DataSet files = ReadBackupFileList(BackupFile);
        // D and L select the data and log rows of the backup's file list.
        string LogicalDataFile = GetLogicalFileName(files, "D");
        string LogicalLogFile = GetLogicalFileName(files, "L");

        //Configure restore info
        string relocate = "[" + LogicalDataFile + "],[" + DataFile + "]," +
                          "[" + LogicalLogFile + "],[" + LogFile + "]";
        Restore restore = new RestoreClass();
        restore.Devices = restore.Files;
        restore.Files = BackupFile;
        // Each logical file from the backup is moved to the given physical path, for example
        // "[SalesData],[D:\sql\Sales_Data.mdf],[SalesLog],[D:\sql\Sales_Log.ldf]".
        restore.RelocateFiles = relocate;
        restore.Database = DatabaseName;
        // ReplaceDatabase lets the restore overwrite an existing database with the same name.
        restore.ReplaceDatabase = true;

        //Restore database
        using (new RestoreSink(this, restore))
        {
            // As in BackupDatabase, a failure raises ProcessError and is rethrown, and the sink's
            // Dispose then raises ProcessEnd.
            try
            {
                restore.SQLRestore(sqlServer);
            }
            catch (Exception e)
            {
                try
                {
                    if (ProcessError != null) ProcessError(this, new ProgressEventArgs(e.Message, 0));
                }
                catch { }
                throw e;
            }
        }
	}
	public void RestoreDatabase(string DatabaseName, string BackupFile)
	{
		//Verify connection
		if(sqlServer == null)throw new InvalidOperationException(ERR_NOTCONNECTED);

		//Determine file locations
		string path = DefaultDataPath();
		// Places both files in master's data directory, so database Sales and path "D:\sql\" give
		// "D:\sql\Sales_Data.mdf" and "D:\sql\Sales_Log.ldf".
		string DataFile = path + DatabaseName + "_Data.mdf";
		string LogFile = path + DatabaseName + "_Log.ldf";

		//Restore database
		RestoreDatabase(DatabaseName, BackupFile, DataFile, LogFile);
	}
	#endregion

	#region Properties

	public Array RegisteredServers
	{
		get
		{
			//Create server array from SQLDMO server
			try
			{
				ArrayList servers = new ArrayList();
				// SQL-DMO collections are 1-based, hence the loops run from 1 to Count inclusive.
				// With no groups the result is an empty array; only an exception produces the
				// "(local)" fallback.
				for(int i=1; i<=this.sqlApp.ServerGroups.Count; i++)
					for(int j=1; j <= sqlApp.ServerGroups.Item(i).RegisteredServers.Count; j++) 
						servers.Add(sqlApp.ServerGroups.Item(i).RegisteredServers.Item(j).Name);
				return servers.ToArray();
            }
            catch (Exception)
            {
                //Localhost connection
                string[] hosts = { "(local)" };
                return hosts;
            }
		}
	}
		
	public Array Databases
	{
		get
		{
			//Verify connection
			if(sqlServer == null)throw new InvalidOperationException(ERR_NOTCONNECTED);

			//Enumerate server databases
			try
			{
                ArrayList databases = new ArrayList();
                // Any error during enumeration returns an empty array instead of a partial list.
                foreach (SQLDMO.Database database in this.sqlServer.Databases)
                {
                    databases.Add(database.Name);
                }
                return databases.ToArray();
			}
			catch(Exception)
			{
				return new string[0];
			}
		}
	}
	#endregion

	#region Internal SQLDBO Sinks
	/// <summary>
	/// Subscribes itself as a callback sink on the backup object for as long as it lives inside a
	/// using block. The constructor raises OnBegin once subscribed; Dispose raises OnEnd and
	/// unsubscribes with the cookie returned by Advise.
	/// </summary>
	private class BackupSink : SQLDMO.BackupSink, IDisposable
	{
		private DMOHelper owner;
		private UCOMIConnectionPointContainer container;
		private UCOMIConnectionPoint point;
		private int cookie;
		internal BackupSink(DMOHelper owner, Backup backup)
		{
			this.owner = owner;
			try
			{
				//Setup callbacks
				container = backup as UCOMIConnectionPointContainer;
				Guid BackupSinkGUID = new Guid("10021F09-E260-11CF-AE68-00AA004A34D5");
				container.FindConnectionPoint(ref BackupSinkGUID, out point);
				// The cookie identifies this subscription and is required by Unadvise in Dispose.
				point.Advise(this,out cookie);
				owner.OnBegin();
			}
			catch(Exception e)
			{
				// Clearing point before rethrowing makes a later Dispose, such as from the
				// finalizer, skip OnEnd and Unadvise.
				container = null;
				point = null;
				throw e;
			}
		}
		public void Dispose()
		{
			try
			{
                // Dispose clears point and owner in its finally block, so a second call, such as
                // from the finalizer, does nothing.
                if (point != null)
                {
                    owner.OnEnd();
                    point.Unadvise(cookie);
                }
            }
            catch (Exception e)
            {
                Globals.PublishError(e);
            }
            finally
            {
                owner = null;
                container = null;
                point = null;
            }
		}
		~BackupSink()
		{
			Dispose();
		}
		/// <summary>
		/// SQL-DMO calls these three methods during the backup; each forwards to the owner so that
		/// its events fire.
		/// </summary>
		public void Complete(string Message)
		{
			owner.OnComplete(Message);
		}
		public void PercentComplete(string Message, int Percent)
		{
			owner.OnPercentComplete(Message,Percent);
		}
		public void NextMedia(string Message)
		{
			owner.OnNextMedia(Message);
		}
	}
	/// <summary>
	/// Same pattern as BackupSink, attached to a Restore object instead.
	/// </summary>
	private class RestoreSink : SQLDMO.RestoreSink, IDisposable
	{
		private DMOHelper owner;
		private UCOMIConnectionPointContainer container;
		private UCOMIConnectionPoint point;
		private int cookie;
		internal RestoreSink(DMOHelper owner, Restore restore)
		{
			this.owner = owner;
			try
			{
				//Setup callbacks
				container = restore as UCOMIConnectionPointContainer;
                Guid RestoreSinkGUID = new Guid("10023206-E260-11CF-AE68-00AA004A34D5");
				container.FindConnectionPoint(ref RestoreSinkGUID, out point);
				point.Advise(this,out cookie);
				owner.OnBegin();
			}
			catch(Exception e)
			{
				container = null;
				point = null;
				throw e;
			}
		}
		public void Dispose()
		{
			try
			{
                // A null point means the constructor failed or Dispose already ran, so OnEnd and
                // Unadvise are skipped.
                if (point != null)
                {
                    owner.OnEnd();
                    point.Unadvise(cookie);
                }
            }
            catch (Exception e)
            {
                Globals.PublishError(e);
            }
            finally
            {
                owner = null;
                container = null;
                point = null;
            }
		}
		~RestoreSink()
		{
			Dispose();
		}
		/// <summary>
		/// Restore progress callbacks reach the owner's events through the same On* methods that
		/// backup uses.
		/// </summary>
		public void Complete(string Message)
		{
			owner.OnComplete(Message);
		}
		public void PercentComplete(string Message, int Percent)
		{
			owner.OnPercentComplete(Message,Percent);
		}
		public void NextMedia(string Message)
		{
			owner.OnNextMedia(Message);
		}
	}
	#endregion
}
