// Stand-in for System.Data.OleDb.OleDbDataReader (System.Data.dll) over an SQLite reader. Each
// column comes back as the .NET type SQL Server's OLE DB provider gives for its declared type:
// int/integer -> Int32, bit -> Boolean, money/decimal/numeric -> Decimal, float/real -> Double,
// datetime/date -> DateTime, varbinary/image -> byte[], char/text -> String. A computed column
// (no declared type) takes the type of its first value, with integers as Int32.
using System.Collections;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public sealed class OleDbDataReader : DbDataReader
	{
		private readonly SqliteDataReader Inner;
		private readonly SqliteCommand Cmd;
		private readonly OleDbConnection CloseConnection;
		private Type[] Types;
		private bool bClosed;

		internal OleDbDataReader(SqliteDataReader inner, SqliteCommand cmd, OleDbConnection closeConnection)
		{
			Inner = inner;
			Cmd = cmd;
			CloseConnection = closeConnection;
		}

		internal static Type TypeOfDeclared(string sDecl)
		{
			string s = (sDecl ?? "").ToUpperInvariant();
			if (s.Length == 0) return null;
			if (s.Contains("BIGINT")) return typeof(long);
			if (s.Contains("INT") || s.Contains("COUNTER") || s == "LONG") return typeof(int);
			if (s.Contains("BIT") || s.Contains("BOOL") || s.Contains("YESNO")) return typeof(bool);
			if (s.Contains("MONEY") || s.Contains("CURRENCY") || s.Contains("DECIMAL") || s.Contains("NUMERIC")) return typeof(decimal);
			if (s.Contains("FLOAT") || s.Contains("REAL") || s.Contains("DOUBLE")) return typeof(double);
			if (s.Contains("DATE") || s.Contains("TIME")) return typeof(DateTime);
			if (s.Contains("BINARY") || s.Contains("BLOB") || s.Contains("IMAGE")) return typeof(byte[]);
			return typeof(string);
		}

		private Type ColumnType(int i)
		{
			if (Types == null) Types = new Type[Inner.FieldCount];
			if (Types[i] == null)
			{
				Type T;
				try
				{
					T = TypeOfDeclared(Inner.GetDataTypeName(i));
					if (T == null)
					{
						T = Inner.GetFieldType(i);
						if (T == typeof(long)) T = typeof(int);
					}
				}
				catch (Exception) { T = typeof(object); }
				Types[i] = T;
			}
			return Types[i];
		}

		public override object GetValue(int i)
		{
			object v;
			try { v = Inner.GetValue(i); }
			catch (FormatException) { v = RawText(i); }
			if (v == null || v is DBNull) return DBNull.Value;
			Type T = ColumnType(i);
			if (T == null || T == typeof(object) || v.GetType() == T) return v;
			try
			{
				if (T == typeof(int))
				{
					if (v is long && ((long)v > int.MaxValue || (long)v < int.MinValue)) return v;
					if (v is string) return int.Parse((string)v, CultureInfo.InvariantCulture);
					return Convert.ToInt32(v, CultureInfo.InvariantCulture);
				}
				if (T == typeof(bool))
				{
					if (v is string) { bool b; return bool.TryParse((string)v, out b) ? b : ((string)v).Trim() != "0"; }
					return Convert.ToInt64(v, CultureInfo.InvariantCulture) != 0;
				}
				if (T == typeof(DateTime))
				{
					if (v is string) return DateTime.Parse((string)v, CultureInfo.InvariantCulture);
					return v;
				}
				if (T == typeof(string))
				{
					if (v is DateTime) return OleDbParameter.FormatDate((DateTime)v);
					return Convert.ToString(v, CultureInfo.InvariantCulture);
				}
				if (T == typeof(byte[])) return v;
				return Convert.ChangeType(v, T, CultureInfo.InvariantCulture);
			}
			catch (FormatException) { return v is string ? DBNull.Value : v; }
			catch (InvalidCastException) { return v; }
			catch (OverflowException) { return v; }
		}

		// The text of a value that Mono.Data.Sqlite could not read as its declared type.
		private object RawText(int i)
		{
			try { return Inner.GetString(i); }
			catch (Exception) { return DBNull.Value; }
		}

		public override Type GetFieldType(int i) => ColumnType(i);
		/// <summary>
		/// This gives the .NET type name, such as "Int32", whereas System.Data.OleDb returns the
		/// OLE DB type name, such as "DBTYPE_I4".
		/// </summary>
		public override string GetDataTypeName(int i) => ColumnType(i).Name;
		public override int FieldCount => Inner.FieldCount;
		public override int VisibleFieldCount => Inner.FieldCount;
		public override string GetName(int i) => Inner.GetName(i);
		public override int GetOrdinal(string name)
		{
			for (int i = 0; i < Inner.FieldCount; i++)
				if (string.Equals(Inner.GetName(i), name, StringComparison.OrdinalIgnoreCase)) return i;
			throw new IndexOutOfRangeException(name);
		}
		public override bool Read() => Inner.Read();
		public override bool NextResult() { Types = null; return Inner.NextResult(); }
		public override bool HasRows => Inner.HasRows;
		public override bool IsClosed => bClosed;
		public override int RecordsAffected => Inner.RecordsAffected;
		public override int Depth => 0;
		public override object this[int i] => GetValue(i);
		public override object this[string name] => GetValue(GetOrdinal(name));
		public override bool IsDBNull(int i) => GetValue(i) is DBNull;
		public override int GetValues(object[] values)
		{
			int n = Math.Min(values.Length, FieldCount);
			for (int i = 0; i < n; i++) values[i] = GetValue(i);
			return n;
		}

		/// <summary>
		/// These typed getters convert the value with Convert, so reading an Int32 column with
		/// GetInt64, or a number with GetString, succeeds here. System.Data.OleDb throws
		/// InvalidCastException when the column's type differs.
		/// </summary>
		public override bool GetBoolean(int i) => Convert.ToBoolean(GetValue(i));
		public override byte GetByte(int i) => Convert.ToByte(GetValue(i));
		public override char GetChar(int i) => Convert.ToChar(GetValue(i));
		public override DateTime GetDateTime(int i) => Convert.ToDateTime(GetValue(i), CultureInfo.InvariantCulture);
		public override decimal GetDecimal(int i) => Convert.ToDecimal(GetValue(i), CultureInfo.InvariantCulture);
		public override double GetDouble(int i) => Convert.ToDouble(GetValue(i), CultureInfo.InvariantCulture);
		public override float GetFloat(int i) => Convert.ToSingle(GetValue(i), CultureInfo.InvariantCulture);
		public override Guid GetGuid(int i) { object v = GetValue(i); return v is Guid ? (Guid)v : new Guid(v.ToString()); }
		public override short GetInt16(int i) => Convert.ToInt16(GetValue(i), CultureInfo.InvariantCulture);
		public override int GetInt32(int i) => Convert.ToInt32(GetValue(i), CultureInfo.InvariantCulture);
		public override long GetInt64(int i) => Convert.ToInt64(GetValue(i), CultureInfo.InvariantCulture);
		public override string GetString(int i) { object v = GetValue(i); return v is DBNull ? throw new InvalidCastException("The value is NULL.") : Convert.ToString(v, CultureInfo.InvariantCulture); }

		public override long GetBytes(int i, long dataOffset, byte[] buffer, int bufferOffset, int length)
		{
			var Data = (byte[])GetValue(i);
			if (buffer == null) return Data.Length;
			int n = (int)Math.Max(0, Math.Min(length, Data.Length - dataOffset));
			Array.Copy(Data, dataOffset, buffer, bufferOffset, n);
			return n;
		}

		public override long GetChars(int i, long dataOffset, char[] buffer, int bufferOffset, int length)
		{
			string s = GetString(i);
			if (buffer == null) return s.Length;
			int n = (int)Math.Max(0, Math.Min(length, s.Length - dataOffset));
			s.CopyTo((int)dataOffset, buffer, bufferOffset, n);
			return n;
		}

		public override IEnumerator GetEnumerator() => new DbEnumerator(this);

		public override DataTable GetSchemaTable()
		{
			var T = new DataTable("SchemaTable");
			T.Columns.Add("ColumnName", typeof(string));
			T.Columns.Add("ColumnOrdinal", typeof(int));
			T.Columns.Add("ColumnSize", typeof(int));
			T.Columns.Add("DataType", typeof(Type));
			T.Columns.Add("AllowDBNull", typeof(bool));
			T.Columns.Add("IsKey", typeof(bool));
			for (int i = 0; i < FieldCount; i++)
				T.Rows.Add(GetName(i), i, -1, GetFieldType(i), true, false);
			return T;
		}

		public override void Close()
		{
			if (bClosed) return;
			bClosed = true;
			Inner.Close();
			Cmd.Dispose();
			if (CloseConnection != null) CloseConnection.Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) Close();
			base.Dispose(disposing);
		}
	}
}
