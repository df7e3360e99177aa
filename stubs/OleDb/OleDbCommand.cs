// Stand-in for System.Data.OleDb.OleDbCommand (System.Data.dll). The SQL Server (or Access) text
// is rewritten for SQLite by SqlServerToSqlite, each '?' is bound by position to the parameter
// of the same index, and SQLite failures are raised as OleDbException. Three statements are
// answered here: CREATE DATABASE [x] (makes the catalogue file in the server folder),
// DB_ID('x') (1 when that file exists, else NULL) and sp_RENAME 'T.Old', 'New', 'COLUMN'.
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public sealed class OleDbCommand : DbCommand, ICloneable
	{
		private string _CommandText = "";
		private readonly OleDbParameterCollection _Parameters = new OleDbParameterCollection();

		public OleDbCommand() { }
		public OleDbCommand(string cmdText) { CommandText = cmdText; }
		public OleDbCommand(string cmdText, OleDbConnection connection) { CommandText = cmdText; Connection = connection; }

		public override string CommandText { get { return _CommandText; } set { _CommandText = value ?? ""; } }
		public override int CommandTimeout { get; set; } = 30;
		/// <summary>
		/// CommandType is stored and copied by Clone but not read when executing, so
		/// StoredProcedure and TableDirect run as plain text here, unlike System.Data.OleDb, which
		/// acts on them.
		/// </summary>
		public override CommandType CommandType { get; set; } = CommandType.Text;
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; } = UpdateRowSource.None;
		public new OleDbConnection Connection { get; set; }
		public new OleDbParameterCollection Parameters => _Parameters;

		protected override DbConnection DbConnection { get { return Connection; } set { Connection = (OleDbConnection)value; } }
		protected override DbParameterCollection DbParameterCollection => _Parameters;
		/// <summary>
		/// This stub drops the transaction: the getter always gives null and the setter ignores its
		/// value, unlike the real OleDbCommand, which keeps the transaction it is given.
		/// </summary>
		protected override DbTransaction DbTransaction { get { return null; } set { } }

		public override void Cancel() { }
		public override void Prepare() { }
		public new OleDbParameter CreateParameter() => new OleDbParameter();
		protected override DbParameter CreateDbParameter() => new OleDbParameter();
		public object Clone()
		{
			var C = new OleDbCommand(_CommandText, Connection) { CommandTimeout = CommandTimeout, CommandType = CommandType };
			// Each parameter is copied with only its name, value and source column, so settings
			// such as type, direction and size are lost, unlike the real Clone, which copies them
			// whole.
			foreach (OleDbParameter P in _Parameters) C.Parameters.Add(new OleDbParameter(P.ParameterName, P.Value) { SourceColumn = P.SourceColumn });
			return C;
		}

		public override int ExecuteNonQuery()
		{
			using (var Cmd = Prepare(out int nDone))
			{
				if (Cmd == null) return nDone;
				try { return Cmd.ExecuteNonQuery(); }
				catch (SqliteException E) { throw Wrap(E); }
			}
		}

		public override object ExecuteScalar()
		{
			using (var R = ExecuteReader())
			{
				if (!R.Read() || R.FieldCount == 0) return null;
				return R.GetValue(0);
			}
		}

		public new OleDbDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);

		public new OleDbDataReader ExecuteReader(CommandBehavior behavior)
		{
			var Cmd = Prepare(out int nDone);
			if (Cmd == null)
			{
				Cmd = Connection.Inner.CreateCommand();
				Cmd.CommandText = "SELECT 1 WHERE 0";
			}
			try
			{
				var R = Cmd.ExecuteReader();
				// Of the behavior flags only CloseConnection is honoured in this stub; the real
				// command also acts on flags such as SchemaOnly and SingleRow.
				return new OleDbDataReader(R, Cmd, (behavior & CommandBehavior.CloseConnection) != 0 ? Connection : null);
			}
			catch (SqliteException E) { Cmd.Dispose(); throw Wrap(E); }
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader(behavior);

		internal static OleDbException Wrap(SqliteException E)
		{
			// SQLITE_BUSY / SQLITE_LOCKED carry SQL Server's deadlock number, so the callers' retry
			// on 1205 applies.
			int nNative = (int)E.ErrorCode;
			if (E.ErrorCode == SQLiteErrorCode.Busy || E.ErrorCode == SQLiteErrorCode.Locked) nNative = 1205;
			return new OleDbException(E.Message, nNative, E);
		}

		private static readonly Regex RxCreateDb = new Regex(@"^\s*CREATE\s+DATABASE\s+\[?([^\]]+?)\]?\s*;?\s*$", RegexOptions.IgnoreCase);
		private static readonly Regex RxDbId = new Regex(@"DB_ID\s*\(\s*'((?:[^']|'')*)'\s*\)", RegexOptions.IgnoreCase);
		private static readonly Regex RxRename = new Regex(@"^\s*(?:EXEC\s+)?sp_RENAME\s+'((?:[^']|'')*)\.((?:[^']|'')*)'\s*,\s*'((?:[^']|'')*)'\s*,\s*'COLUMN'\s*;?\s*$", RegexOptions.IgnoreCase);

		// Builds the SQLite command, or answers the statement itself (null, nDone = rows).
		private SqliteCommand Prepare(out int nDone)
		{
			nDone = 0;
			if (Connection == null) throw new InvalidOperationException("ExecuteReader: Connection property has not been initialized.");
			if (Connection.Inner == null) throw new InvalidOperationException("ExecuteReader requires an open and available Connection. The connection's current state is closed.");
			string sSql = _CommandText;
			Match M = RxCreateDb.Match(sSql);
			if (M.Success)
			{
				if (Connection.ServerFolder.Length == 0) throw new OleDbException("CREATE DATABASE needs a connection to a server.", 0, null);
				string sFile = OleDbConnection.GetCatalogFile(Connection.ServerFolder, M.Groups[1].Value.Replace("]]", "]"));
				if (File.Exists(sFile)) throw new OleDbException("Database '" + M.Groups[1].Value + "' already exists.", 1801, null);
				Directory.CreateDirectory(Connection.ServerFolder);
				using (var C = new SqliteConnection("Data Source=" + sFile + ";Version=3;"))
				{
					C.Open();
					using (var Cmd = C.CreateCommand()) { Cmd.CommandText = "PRAGMA user_version = 1"; Cmd.ExecuteNonQuery(); }
				}
				return null;
			}
			M = RxRename.Match(sSql);
			if (M.Success)
				sSql = "ALTER TABLE [" + M.Groups[1].Value.Replace("''", "'") + "] RENAME COLUMN [" + M.Groups[2].Value.Replace("''", "'") + "] TO [" + M.Groups[3].Value.Replace("''", "'") + "]";
			if (sSql.IndexOf("DB_ID", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				string sFolder = Connection.ServerFolder;
				sSql = RxDbId.Replace(sSql, m => sFolder.Length > 0 && File.Exists(OleDbConnection.GetCatalogFile(sFolder, m.Groups[1].Value.Replace("''", "'"))) ? "1" : "NULL");
			}
			int nMarkers;
			string sLite;
			try { sLite = SqlServerToSqlite.Translate(sSql, out nMarkers); }
			catch (Exception E) { throw new OleDbException("Syntax error in SQL statement: " + E.Message, 102, E); }
			var Lite = Connection.Inner.CreateCommand();
			Lite.CommandText = sLite;
			Lite.CommandTimeout = CommandTimeout;
			for (int i = 0; i < nMarkers; i++)
			{
				object v = i < _Parameters.Count ? _Parameters[i].ToSqliteValue() : DBNull.Value;
				Lite.Parameters.Add(new SqliteParameter("@p" + (i + 1), v));
			}
			return Lite;
		}
	}
}
