// Stand-in for System.Data.OleDb.OleDbParameter and OleDbParameterCollection (System.Data.dll).
// Parameters bind by position to the '?' markers, as with OLE DB; the names are ignored.
// ToSqliteValue turns the value into what the SQLite file stores: dates as
// "yyyy-MM-dd HH:mm:ss[.fff]" text, booleans as 1/0, decimals as doubles; a text value longer
// than a set Size is cut to Size characters, as OLE DB sends it.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;

namespace System.Data.OleDb
{
	public sealed class OleDbParameter : DbParameter
	{
		private OleDbType _OleDbType = OleDbType.VarWChar;
		private bool bTypeSet;
		private string _ParameterName = "";
		private string _SourceColumn = "";

		public OleDbParameter() { }
		public OleDbParameter(string name, object value) { ParameterName = name; Value = value; }
		public OleDbParameter(string name, OleDbType dataType) { ParameterName = name; OleDbType = dataType; }
		public OleDbParameter(string name, OleDbType dataType, int size) : this(name, dataType) { Size = size; }
		public OleDbParameter(string name, OleDbType dataType, int size, string srcColumn) : this(name, dataType, size) { SourceColumn = srcColumn; }

		public OleDbType OleDbType
		{
			get { return _OleDbType; }
			set { _OleDbType = value; bTypeSet = true; }
		}

		public override DbType DbType
		{
			get
			{
				// Until OleDbType or DbType is set, this reports String whatever Value holds,
				// whereas System.Data.OleDb infers the type from Value.
				switch (_OleDbType)
				{
					case OleDbType.Integer: return DbType.Int32;
					case OleDbType.SmallInt: return DbType.Int16;
					case OleDbType.BigInt: return DbType.Int64;
					case OleDbType.Boolean: return DbType.Boolean;
					case OleDbType.Currency: return DbType.Currency;
					case OleDbType.Decimal: case OleDbType.Numeric: return DbType.Decimal;
					case OleDbType.Double: return DbType.Double;
					case OleDbType.Single: return DbType.Single;
					case OleDbType.Date: case OleDbType.DBDate: case OleDbType.DBTimeStamp: return DbType.DateTime;
					case OleDbType.Binary: case OleDbType.VarBinary: case OleDbType.LongVarBinary: return DbType.Binary;
					case OleDbType.Guid: return DbType.Guid;
					default: return DbType.String;
				}
			}
			set
			{
				switch (value)
				{
					case DbType.Int32: OleDbType = OleDbType.Integer; break;
					case DbType.Int64: OleDbType = OleDbType.BigInt; break;
					case DbType.Boolean: OleDbType = OleDbType.Boolean; break;
					case DbType.Currency: OleDbType = OleDbType.Currency; break;
					case DbType.Decimal: OleDbType = OleDbType.Decimal; break;
					case DbType.Double: OleDbType = OleDbType.Double; break;
					case DbType.DateTime: case DbType.Date: OleDbType = OleDbType.DBTimeStamp; break;
					case DbType.Binary: OleDbType = OleDbType.VarBinary; break;
					// Any DbType without a case here, such as Int16, Single, Guid or AnsiString,
					// becomes VarWChar. System.Data.OleDb maps each of these to its own OleDbType.
					// So Int16 set here reads back as String.
					default: OleDbType = OleDbType.VarWChar; break;
				}
			}
		}

		public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
		public override bool IsNullable { get; set; }
		public override string ParameterName { get { return _ParameterName; } set { _ParameterName = value ?? ""; } }
		public override int Size { get; set; }
		public override string SourceColumn { get { return _SourceColumn; } set { _SourceColumn = value ?? ""; } }
		public override bool SourceColumnNullMapping { get; set; }
		public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
		public override object Value { get; set; }
		public new byte Precision { get; set; }
		public new byte Scale { get; set; }
		public override void ResetDbType() { _OleDbType = OleDbType.VarWChar; bTypeSet = false; }
		public override string ToString() => ParameterName;

		internal static string FormatDate(DateTime d)
		{
			return d.ToString("yyyy-MM-dd HH:mm:ss.FFF", CultureInfo.InvariantCulture);
		}

		// The value SQLite stores for this parameter, converted by the parameter's OleDbType
		// where the caller set one (a string bound to a DBTimeStamp parameter becomes a date).
		internal object ToSqliteValue()
		{
			object v = Value;
			if (v == null || v is DBNull) return DBNull.Value;
			if (v is DateTime) return FormatDate((DateTime)v);
			if (v is DateTimeOffset) return FormatDate(((DateTimeOffset)v).DateTime);
			string s = v as string;
			if (bTypeSet)
			{
				switch (_OleDbType)
				{
					case OleDbType.Date: case OleDbType.DBDate: case OleDbType.DBTimeStamp:
						if (s == null) break;
						if (s.Trim().Length == 0) return DBNull.Value;
						DateTime d;
						if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out d)
							|| DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
							return FormatDate(d);
						return s;
					case OleDbType.Integer: case OleDbType.SmallInt: case OleDbType.BigInt: case OleDbType.TinyInt:
						if (v is bool) return (bool)v ? 1L : 0L;
						if (s != null)
						{
							if (s.Trim().Length == 0) return DBNull.Value;
							long n;
							if (long.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out n)) return n;
							double dn;
							if (double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out dn)) return (long)Math.Round(dn);
							return s;
						}
						if (v is Enum || v is int || v is short || v is byte) return Convert.ToInt64(v);
						if (v is double || v is float || v is decimal) return (long)Math.Round(Convert.ToDouble(v));
						break;
					case OleDbType.Boolean:
						if (v is bool) return (bool)v ? 1L : 0L;
						if (s != null)
						{
							bool b;
							if (bool.TryParse(s.Trim(), out b)) return b ? 1L : 0L;
							return s.Trim() == "0" || s.Trim().Length == 0 ? 0L : 1L;
						}
						return Convert.ToInt64(v) != 0 ? 1L : 0L;
					case OleDbType.Currency: case OleDbType.Decimal: case OleDbType.Numeric: case OleDbType.Double: case OleDbType.Single:
						if (s != null)
						{
							if (s.Trim().Length == 0) return DBNull.Value;
							double dv;
							if (double.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out dv)
								|| double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out dv))
								return dv;
							return s;
						}
						if (v is bool) return (bool)v ? 1.0 : 0.0;
						return Convert.ToDouble(v, CultureInfo.InvariantCulture);
					case OleDbType.VarWChar: case OleDbType.WChar: case OleDbType.VarChar: case OleDbType.Char:
					case OleDbType.LongVarWChar: case OleDbType.LongVarChar: case OleDbType.BSTR:
						// as OLE DB, Size caps the characters sent (0 sends all)
						if (s != null) return Size > 0 && s.Length > Size ? s.Substring(0, Size) : s;
						if (v is byte[]) return v;
						return Convert.ToString(v, CultureInfo.InvariantCulture);
				}
			}
			if (v is bool) return (bool)v ? 1L : 0L;
			if (v is decimal) return (double)(decimal)v;
			if (v is Guid || v is char) return v.ToString();
			if (v is Enum) return Convert.ToInt64(v);
			return v;
		}
	}

	public sealed class OleDbParameterCollection : DbParameterCollection
	{
		private readonly List<OleDbParameter> Items = new List<OleDbParameter>();

		/// <summary>
		/// Nothing is checked here, so null or a parameter already held by another collection is
		/// accepted. System.Data.OleDb throws ArgumentNullException or ArgumentException in those
		/// cases.
		/// </summary>
		public OleDbParameter Add(OleDbParameter value) { Items.Add(value); return value; }
		public OleDbParameter Add(string name, OleDbType dataType) => Add(new OleDbParameter(name, dataType));
		public OleDbParameter Add(string name, OleDbType dataType, int size) => Add(new OleDbParameter(name, dataType, size));
		public OleDbParameter Add(string name, OleDbType dataType, int size, string sourceColumn) => Add(new OleDbParameter(name, dataType, size, sourceColumn));
		public OleDbParameter AddWithValue(string name, object value) => Add(new OleDbParameter(name, value));

		public new OleDbParameter this[int index] { get { return Items[index]; } set { Items[index] = value; } }
		/// <summary>
		/// For a name not in the collection, IndexOf gives -1, so the list throws
		/// ArgumentOutOfRangeException. System.Data.OleDb throws IndexOutOfRangeException.
		/// </summary>
		public new OleDbParameter this[string name] { get { return Items[IndexOf(name)]; } set { Items[IndexOf(name)] = value; } }

		public override int Add(object value) { Items.Add((OleDbParameter)value); return Items.Count - 1; }
		public override void AddRange(Array values) { foreach (object o in values) Add(o); }
		public override void Clear() => Items.Clear();
		public override bool Contains(object value) => Items.Contains(value as OleDbParameter);
		public override bool Contains(string value) => IndexOf(value) >= 0;
		public override void CopyTo(Array array, int index) => ((ICollection)Items).CopyTo(array, index);
		public override int Count => Items.Count;
		public override IEnumerator GetEnumerator() => Items.GetEnumerator();
		public override int IndexOf(object value) => Items.IndexOf(value as OleDbParameter);
		public override int IndexOf(string parameterName) => Items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
		public override void Insert(int index, object value) => Items.Insert(index, (OleDbParameter)value);
		public override void Remove(object value) => Items.Remove(value as OleDbParameter);
		public override void RemoveAt(int index) => Items.RemoveAt(index);
		public override void RemoveAt(string parameterName) => Items.RemoveAt(IndexOf(parameterName));
		public override object SyncRoot => this;
		protected override DbParameter GetParameter(int index) => Items[index];
		protected override DbParameter GetParameter(string parameterName) => Items[IndexOf(parameterName)];
		protected override void SetParameter(int index, DbParameter value) => Items[index] = (OleDbParameter)value;
		protected override void SetParameter(string parameterName, DbParameter value) => Items[IndexOf(parameterName)] = (OleDbParameter)value;
	}
}
