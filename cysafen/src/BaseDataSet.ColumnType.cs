using System;
using System.Data;
using System.Data.OleDb;

namespace cysafen
{
	public partial class BaseDataSet
	{
		/// <summary>
		/// The SQL type of sTable.sColumn as the column editor lists it (such as "nvarchar(255)",
		/// "nvarchar(max)", "integer", "money"), and its size part ("255", "max" or "").
		/// </summary>
		public bool GetDatabaseColumnDataType(string sTable, string sColumn, out string sDataType, out string sSize)
		{
			sDataType = "";
			sSize = "";
			Connection.Open();
			try
			{
				DataTable Schema = Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, "dbo", sTable, sColumn });
				foreach (DataRow Row in Schema.Rows)
				{
					if (!string.Equals(Row["COLUMN_NAME"].ToString(), sColumn, StringComparison.OrdinalIgnoreCase)) continue;
					string sType = Row["DATA_TYPE"].ToString().Trim().ToLowerInvariant();
					int nOleDbType;
					if (int.TryParse(sType, out nOleDbType))
					{
						// A provider gives the OleDbType number, and character/binary sizes apart.
						long nLen = 0;
						if (Schema.Columns.Contains("CHARACTER_MAXIMUM_LENGTH") && Row["CHARACTER_MAXIMUM_LENGTH"] != DBNull.Value)
							nLen = Convert.ToInt64(Row["CHARACTER_MAXIMUM_LENGTH"]);
						string sLen = (nLen <= 0 || nLen >= 8000) ? "max" : nLen.ToString();
						switch ((OleDbType)nOleDbType)
						{
							case OleDbType.WChar: case OleDbType.VarWChar: case OleDbType.LongVarWChar:
							case OleDbType.Char: case OleDbType.VarChar: case OleDbType.LongVarChar:
								sType = "nvarchar(" + sLen + ")"; break;
							case OleDbType.Binary: case OleDbType.VarBinary: case OleDbType.LongVarBinary:
								sType = "varbinary(" + sLen + ")"; break;
							case OleDbType.Integer: sType = "integer"; break;
							case OleDbType.BigInt: sType = "bigint"; break;
							case OleDbType.Boolean: sType = "bit"; break;
							case OleDbType.Currency: sType = "money"; break;
							case OleDbType.Double: case OleDbType.Single: sType = "float"; break;
							case OleDbType.Decimal: case OleDbType.Numeric: sType = "decimal"; break;
							case OleDbType.DBTimeStamp: case OleDbType.Date: case OleDbType.DBDate: sType = "datetime"; break;
							default: sType = ((OleDbType)nOleDbType).ToString().ToLowerInvariant(); break;
						}
					}
					else if (sType == "int")
						sType = "integer";
					sDataType = sType;
					int nOpen = sType.IndexOf('(');
					if (nOpen > 0 && sType.EndsWith(")"))
						sSize = sType.Substring(nOpen + 1, sType.Length - nOpen - 2);
					return true;
				}
			}
			finally
			{
				if (Connection.State != ConnectionState.Closed) Connection.Close();
			}
			return false;
		}

		/// <summary>
		/// Changes the SQL type of sTable.sColumn at once (ALTER TABLE ... ALTER COLUMN). sSize
		/// gives back the size part of sNewType.
		/// </summary>
		public void SetDatabaseColumnDataType(string sTable, string sColumn, string sNewType, out string sSize)
		{
			sSize = "";
			int nOpen = sNewType.IndexOf('(');
			if (nOpen > 0 && sNewType.EndsWith(")"))
				sSize = sNewType.Substring(nOpen + 1, sNewType.Length - nOpen - 2);
			// Names and types cannot be parameters: brackets quote the names, and the type is one of GetColumnTypeComboBoxListChoices.
			Connection.Open();
			try
			{
				OleDbCommand Cmd = new OleDbCommand("ALTER TABLE [" + sTable.Replace("]", "]]") + "] ALTER COLUMN [" + sColumn.Replace("]", "]]") + "] " + sNewType, Connection);
				Cmd.ExecuteNonQuery();
			}
			finally
			{
				if (Connection.State != ConnectionState.Closed) Connection.Close();
			}
		}
	}
}
