// Stand-in for System.Data.OleDb.OleDbConnection (System.Data.dll), handing on to SQLite through
// Mono.Data.Sqlite. The OLE DB connection string picks the SQLite file:
//  - Provider=SQLOLEDB;Data Source=SERVER;Initial Catalog=DB  ->  $FENMENEX_DB_DIR/SERVER/DB.sqlite
//    ($FENMENEX_DB_DIR defaults to ~/.fenmenex). Without a catalogue the connection is the
//    server's "master": an empty in-memory database that knows the server folder (DB_ID,
//    CREATE DATABASE).
//  - Data Source=<path>.accdb / .mdb (Access)  ->  that file when it is an SQLite file (or empty),
//    else <path>.accdb.sqlite beside it.
//  - Data Source=<path>.sqlite / .db  ->  that file.
// The file and its folder are made on Open when missing.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public sealed class OleDbConnection : DbConnection, ICloneable
	{
		private string _ConnectionString = "";
		internal SqliteConnection Inner;
		internal string ServerFolder = "";   // folder of the server's catalogues (SQL Server form)
		internal string FilePath = "";       // SQLite file, or ":memory:" for the server itself

		static OleDbConnection()
		{
			SqlServerFunctions.Register();
		}

		public OleDbConnection() { }
		public OleDbConnection(string connectionString) { ConnectionString = connectionString; }

		public override string ConnectionString
		{
			get { return _ConnectionString; }
			set { _ConnectionString = value ?? ""; }
		}

		public string Provider => GetKey(_ConnectionString, "Provider");
		public override string Database => GetKey(_ConnectionString, "Initial Catalog", "Database");
		public override string DataSource => GetKey(_ConnectionString, "Data Source", "Server", "DBQ");
		public override string ServerVersion => "SQLite " + SqliteConnection.SQLiteVersion;
		public override ConnectionState State => Inner == null ? ConnectionState.Closed : ConnectionState.Open;

		public override void Open()
		{
			if (Inner != null) throw new InvalidOperationException("The connection was not closed. The connection's current state is open.");
			string sServerFolder;
			string sPath = MapToSqliteFile(_ConnectionString, out sServerFolder);
			try
			{
				if (sPath != ":memory:")
				{
					string sDir = Path.GetDirectoryName(Path.GetFullPath(sPath));
					if (!string.IsNullOrEmpty(sDir)) Directory.CreateDirectory(sDir);
				}
				var C = new SqliteConnection("Data Source=" + sPath + ";Version=3;");
				C.Open();
				using (var Cmd = C.CreateCommand())
				{
					Cmd.CommandText = "PRAGMA busy_timeout = 30000";
					Cmd.ExecuteNonQuery();
				}
				Inner = C;
				ServerFolder = sServerFolder;
				FilePath = sPath;
			}
			catch (SqliteException E)
			{
				throw new OleDbException(E.Message, (int)E.ErrorCode, E);
			}
			catch (IOException E)
			{
				throw new OleDbException(E.Message, 0, E);
			}
			catch (UnauthorizedAccessException E)
			{
				throw new OleDbException(E.Message, 0, E);
			}
		}

		public override void Close()
		{
			if (Inner == null) return;
			var C = Inner;
			Inner = null;
			C.Close();
			C.Dispose();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) Close();
			base.Dispose(disposing);
		}

		public new OleDbCommand CreateCommand() => new OleDbCommand("", this);
		protected override DbCommand CreateDbCommand() => CreateCommand();
		/// <summary>
		/// The isolation level argument is ignored in this stub, unlike System.Data.OleDb, which
		/// asks the provider for it. On a closed connection Inner is null, so this throws
		/// NullReferenceException, where System.Data.OleDb throws InvalidOperationException.
		/// </summary>
		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => Inner.BeginTransaction();
		/// <summary>
		/// This stub always throws here, unlike System.Data.OleDb, which switches the open
		/// connection to the named catalog.
		/// </summary>
		public override void ChangeDatabase(string databaseName) { throw new NotSupportedException("ChangeDatabase"); }
		public object Clone() => new OleDbConnection(_ConnectionString);

		// Columns: one row a column of restrictions[2] (TABLE_NAME, COLUMN_NAME, ORDINAL_POSITION,
		// DATA_TYPE as declared). Tables: one row a table (TABLE_NAME, TABLE_TYPE = "TABLE").
		// A table that does not exist gives no rows.
		public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
		{
			if (Inner == null) throw new InvalidOperationException("The connection is closed.");
			string sTable = restrictions != null && restrictions.Length > 2 ? restrictions[2] as string : null;
			if (schema == OleDbSchemaGuid.Tables) return GetTables(sTable);
			// Every schema Guid other than Tables and Columns throws NotSupportedException in this
			// stub, whereas System.Data.OleDb hands any schema to the provider.
			if (schema != OleDbSchemaGuid.Columns) throw new NotSupportedException("Schema " + schema);
			var T = new DataTable("Columns");
			T.Columns.Add("TABLE_CATALOG"); T.Columns.Add("TABLE_SCHEMA"); T.Columns.Add("TABLE_NAME");
			T.Columns.Add("COLUMN_NAME"); T.Columns.Add("ORDINAL_POSITION", typeof(long)); T.Columns.Add("DATA_TYPE");
			var Tables = new List<string>();
			if (!string.IsNullOrEmpty(sTable)) Tables.Add(sTable);
			else foreach (DataRow R in GetTables(null).Rows) Tables.Add((string)R["TABLE_NAME"]);
			foreach (string t in Tables)
			{
				using (var Cmd = Inner.CreateCommand())
				{
					Cmd.CommandText = "PRAGMA table_info([" + t.Replace("]", "]]") + "])";
					using (var R = Cmd.ExecuteReader())
						while (R.Read())
							T.Rows.Add(null, "dbo", t, R.GetString(1), R.GetInt64(0) + 1, R.IsDBNull(2) ? "" : R.GetString(2));
				}
			}
			return T;
		}

		public override DataTable GetSchema(string collectionName)
		{
			if (string.Equals(collectionName, "Tables", StringComparison.OrdinalIgnoreCase)) return GetTables(null);
			if (string.Equals(collectionName, "Columns", StringComparison.OrdinalIgnoreCase)) return GetOleDbSchemaTable(OleDbSchemaGuid.Columns, null);
			throw new NotSupportedException("GetSchema " + collectionName);
		}

		private DataTable GetTables(string sOnly)
		{
			if (Inner == null) throw new InvalidOperationException("The connection is closed.");
			var T = new DataTable("Tables");
			T.Columns.Add("TABLE_CATALOG"); T.Columns.Add("TABLE_SCHEMA"); T.Columns.Add("TABLE_NAME"); T.Columns.Add("TABLE_TYPE");
			using (var Cmd = Inner.CreateCommand())
			{
				Cmd.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%' ORDER BY name";
				using (var R = Cmd.ExecuteReader())
					while (R.Read())
					{
						string s = R.GetString(0);
						if (sOnly == null || string.Equals(s, sOnly, StringComparison.OrdinalIgnoreCase))
							T.Rows.Add(null, "dbo", s, "TABLE");
					}
			}
			return T;
		}

		// ---- connection string to SQLite file ----

		internal static string GetKey(string sConnect, params string[] Keys)
		{
			foreach (string sPart in (sConnect ?? "").Split(';'))
			{
				int n = sPart.IndexOf('=');
				if (n <= 0) continue;
				string k = sPart.Substring(0, n).Trim();
				foreach (string sKey in Keys)
					if (string.Equals(k, sKey, StringComparison.OrdinalIgnoreCase)) return sPart.Substring(n + 1).Trim().Trim('"');
			}
			return "";
		}

		// The folder that holds a server's catalogues: $FENMENEX_DB_DIR/<server>.
		public static string GetServerFolder(string sServer)
		{
			string sRoot = Environment.GetEnvironmentVariable("FENMENEX_DB_DIR");
			if (string.IsNullOrEmpty(sRoot))
			{
				string sHome = Environment.GetEnvironmentVariable("HOME");
				if (string.IsNullOrEmpty(sHome)) sHome = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
				sRoot = Path.Combine(sHome, ".fenmenex");
			}
			return Path.Combine(sRoot, SafeName(sServer));
		}

		internal static string SafeName(string s)
		{
			var Sb = new StringBuilder();
			foreach (char c in (s ?? "").Trim())
				Sb.Append(Array.IndexOf(Path.GetInvalidFileNameChars(), c) >= 0 || c == '\\' || c == '/' || c == ':' ? '_' : c);
			return Sb.Length == 0 ? "_" : Sb.ToString();
		}

		public static string MapToSqliteFile(string sConnect, out string sServerFolder)
		{
			sServerFolder = "";
			string sProvider = GetKey(sConnect, "Provider");
			string sSource = GetKey(sConnect, "Data Source", "Server", "DBQ");
			string sCatalog = GetKey(sConnect, "Initial Catalog", "Database");
			string sExt = Path.GetExtension(sSource).ToLowerInvariant();
			if (sSource.Length == 0 && sCatalog.Length == 0) throw new InvalidOperationException("The ConnectionString property has not been initialized.");
			if (sExt == ".sqlite" || sExt == ".db" || sExt == ".sqlite3") return sSource;
			if (sExt == ".accdb" || sExt == ".mdb" || sProvider.IndexOf("Jet", StringComparison.OrdinalIgnoreCase) >= 0 || sProvider.IndexOf("ACE", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				sSource = sSource.Replace('\\', Path.DirectorySeparatorChar);
				return IsSqliteOrEmpty(sSource) ? sSource : sSource + ".sqlite";
			}
			sServerFolder = GetServerFolder(sSource);
			if (sCatalog.Length == 0) return ":memory:";
			return GetCatalogFile(sServerFolder, sCatalog);
		}

		internal static string GetCatalogFile(string sServerFolder, string sCatalog)
		{
			return Path.Combine(sServerFolder, SafeName(sCatalog) + ".sqlite");
		}

		private static bool IsSqliteOrEmpty(string sPath)
		{
			if (!File.Exists(sPath)) return false;
			using (var F = File.OpenRead(sPath))
			{
				if (F.Length == 0) return true;
				var Head = new byte[15];
				return F.Read(Head, 0, 15) == 15 && Encoding.ASCII.GetString(Head) == "SQLite format 3";
			}
		}
	}
}
