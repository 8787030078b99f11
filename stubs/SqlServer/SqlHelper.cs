// Stand-in for SqlObjects.SqlHelper, the data-access helper the project calls for SQL Server, backed by
// SQLite through Mono.Data.Sqlite (see DataRoot.cs for where servers and databases live).
//
// The connection string is parsed as SqlClient parses it: "Data Source"/"Server" names the server,
// "Initial Catalog"/"Database" the database (master when none is named). A stored procedure is a row of
// the database's SysObjects table, type 'P', whose body column holds its SQLite text; the body may hold
// several statements, takes its parameters by name (@Name), and its last SELECT gives the result set.
// The T-SQL "SELECT TOP n" and "CONVERT(type, x)" are rewritten for SQLite. Parameter values: null and
// DBNull go in as NULL, a Guid as its lowercase text ("xxxxxxxx-xxxx-..."), a byte[] as a blob. Results
// come back with the types of the columns' declared types (uniqueidentifier as Guid, image as byte[],
// int as Int32); an integer with no declared type (COUNT(*) and the like) comes back as Int32 when it fits.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlObjects
{
	public static class SqlHelper
	{
		#region Execute
		public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
		{
			using(SqliteConnection connection = Connect(connectionString))
			using(SqliteCommand command = PrepareCommand(connection, commandType, commandText, commandParameters))
			{
				return command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// The first column of the first row, or null when there is no row.
		/// </summary>
		public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
		{
			DataTable table = ExecuteTable(connectionString, commandType, commandText, commandParameters);
			if(table == null || table.Rows.Count == 0 || table.Columns.Count == 0) return null;
			return table.Rows[0][0];
		}

		/// <summary>
		/// The rows are read before the connection closes, so the reader needs no connection.
		/// </summary>
		public static IDataReader ExecuteReader(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
		{
			DataTable table = ExecuteTable(connectionString, commandType, commandText, commandParameters);
			if(table == null) table = new DataTable();
			return table.CreateDataReader();
		}
		#endregion

		#region Helpers
		private static SqliteConnection Connect(string connectionString)
		{
			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
			string database = (builder.InitialCatalog == "") ? "master" : builder.InitialCatalog;
			string file = DataRoot.DatabaseFile(DataRoot.ServerFolder(builder.DataSource), database);
			if(!System.IO.File.Exists(file))
				throw new Exception("Cannot open database \"" + database + "\" requested by the login. The login failed.");
			return DataRoot.Open(file);
		}

		private static SqliteCommand PrepareCommand(SqliteConnection connection, CommandType commandType, string commandText, SqlParameter[] commandParameters)
		{
			if(commandType == CommandType.StoredProcedure) commandText = ProcedureBody(connection, commandText);

			SqliteCommand command = connection.CreateCommand();
			command.CommandText = TSql.Rewrite(commandText);
			if(commandParameters != null)
				foreach(SqlParameter parameter in commandParameters)
				{
					if(parameter == null) continue;
					object value = parameter.Value;
					if(value == null) value = DBNull.Value;
					else if(value is Guid) value = value.ToString();
					command.Parameters.Add(new SqliteParameter(parameter.ParameterName, value));
				}
			return command;
		}

		private static string ProcedureBody(SqliteConnection connection, string name)
		{
			using(SqliteCommand command = connection.CreateCommand())
			{
				command.CommandText = "SELECT body FROM SysObjects WHERE name = @name COLLATE NOCASE AND type = 'P'";
				command.Parameters.Add(new SqliteParameter("@name", name));
				object body = command.ExecuteScalar();
				if(body == null || body == DBNull.Value)
					throw new Exception("Could not find stored procedure '" + name + "'.");
				return (string)body;
			}
		}

		/// <summary>
		/// Runs every statement and keeps the rows of the last one that returns columns; null when
		/// none does.
		/// </summary>
		private static DataTable ExecuteTable(string connectionString, CommandType commandType, string commandText, SqlParameter[] commandParameters)
		{
			DataTable table = null;
			using(SqliteConnection connection = Connect(connectionString))
			using(SqliteCommand command = PrepareCommand(connection, commandType, commandText, commandParameters))
			using(SqliteDataReader reader = command.ExecuteReader())
			{
				do
				{
					if(reader.FieldCount == 0) continue;

					table = new DataTable();
					string[] declared = new string[reader.FieldCount];
					for(int i = 0; i < reader.FieldCount; i++)
					{
						string name = reader.GetName(i);
						if(name == "" || table.Columns.Contains(name)) name = "Column" + (i + 1);
						table.Columns.Add(name, typeof(object));
						declared[i] = reader.GetDataTypeName(i);
					}
					while(reader.Read())
					{
						object[] values = new object[reader.FieldCount];
						for(int i = 0; i < reader.FieldCount; i++)
						{
							object value = reader.GetValue(i);
							if(value is long && string.Compare(declared[i], "bigint", true) != 0
								&& (long)value >= int.MinValue && (long)value <= int.MaxValue)
								value = (int)(long)value;
							values[i] = value;
						}
						table.Rows.Add(values);
					}
				} while(reader.NextResult());
			}
			return table;
		}
		#endregion
	}

	/// <summary>
	/// Rewrites the T-SQL the project's SQL uses into SQLite: "SELECT TOP n …" becomes "SELECT … LIMIT n"
	/// (at the end of its statement or subquery) and "CONVERT(type, x)" becomes "CAST(x AS …)" for
	/// character, integer, real and binary types and plain "(x)" for the others. Text in quotes,
	/// brackets and comments is left as it is.
	/// </summary>
	internal static class TSql
	{
		private static readonly Regex convert = new Regex(@"\bCONVERT\s*\(", RegexOptions.IgnoreCase);
		private static readonly Regex top = new Regex(@"\bSELECT(\s+DISTINCT)?\s+TOP\s*\(?\s*(\d+)\s*\)?\s", RegexOptions.IgnoreCase);

		internal static string Rewrite(string sql)
		{
			Match m;
			while((m = FirstInCode(convert, sql)) != null)
			{
				bool[] code = CodeMask(sql);
				int start = m.Index + m.Length, depth = 0, comma = -1, second = -1, close = -1;
				for(int i = start; i < sql.Length && close == -1; i++)
				{
					if(!code[i]) continue;
					if(sql[i] == '(') depth++;
					else if(sql[i] == ')') { if(depth == 0) close = i; else depth--; }
					else if(sql[i] == ',' && depth == 0) { if(comma == -1) comma = i; else if(second == -1) second = i; }
				}
				if(close == -1 || comma == -1) throw new Exception("Incorrect syntax near 'CONVERT'.");
				string type = sql.Substring(start, comma - start).Trim();
				string expr = sql.Substring(comma + 1, ((second == -1) ? close : second) - comma - 1).Trim();
				sql = sql.Substring(0, m.Index) + Cast(type, expr) + sql.Substring(close + 1);
			}
			while((m = FirstInCode(top, sql)) != null)
			{
				bool[] code = CodeMask(sql);
				int end = sql.Length, depth = 0;
				for(int i = m.Index + m.Length; i < sql.Length && end == sql.Length; i++)
				{
					if(!code[i]) continue;
					if(sql[i] == '(') depth++;
					else if(sql[i] == ')') { if(depth == 0) end = i; else depth--; }
					else if(sql[i] == ';' && depth == 0) end = i;
				}
				while(end > m.Index + m.Length && char.IsWhiteSpace(sql[end - 1])) end--;
				sql = sql.Substring(0, m.Index) + "SELECT" + m.Groups[1].Value + " " + sql.Substring(m.Index + m.Length, end - m.Index - m.Length)
					+ " LIMIT " + m.Groups[2].Value + sql.Substring(end);
			}
			return sql;
		}

		private static string Cast(string type, string expr)
		{
			string name = type.ToLower();
			int pos = name.IndexOf('(');
			if(pos != -1) name = name.Substring(0, pos);
			switch(name.Trim())
			{
				case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "sysname":
					return "CAST(" + expr + " AS TEXT)";
				case "int": case "integer": case "bigint": case "smallint": case "tinyint": case "bit":
					return "CAST(" + expr + " AS INTEGER)";
				case "float": case "real": case "decimal": case "numeric": case "money": case "smallmoney":
					return "CAST(" + expr + " AS REAL)";
				case "binary": case "varbinary": case "image":
					return "CAST(" + expr + " AS BLOB)";
				default:
					return "(" + expr + ")";
			}
		}

		private static Match FirstInCode(Regex regex, string sql)
		{
			bool[] code = CodeMask(sql);
			for(Match m = regex.Match(sql); m.Success; m = m.NextMatch())
				if(code[m.Index]) return m;
			return null;
		}

		/// <summary>
		/// True for each character that is outside quotes ('…', "…", […]) and comments.
		/// </summary>
		private static bool[] CodeMask(string sql)
		{
			bool[] code = new bool[sql.Length];
			int i = 0;
			while(i < sql.Length)
			{
				char c = sql[i];
				char next = (i + 1 < sql.Length) ? sql[i + 1] : '\0';
				int end;
				if(c == '\'' || c == '"' || c == '[')
				{
					char closing = (c == '[') ? ']' : c;
					end = sql.IndexOf(closing, i + 1);
					while(end != -1 && end + 1 < sql.Length && sql[end + 1] == closing) end = sql.IndexOf(closing, end + 2);
				}
				else if(c == '-' && next == '-') end = sql.IndexOf('\n', i);
				else if(c == '/' && next == '*')
				{
					end = sql.IndexOf("*/", i + 2);
					if(end != -1) end++;
				}
				else
				{
					code[i++] = true;
					continue;
				}
				i = (end == -1) ? sql.Length : end + 1;
			}
			return code;
		}
	}
}
