// Stand-in for System.Data.OleDb.OleDbType (System.Data.dll), the members the project names.
// The values are the OLE DB DBTYPE numbers. The SQLite stand-in uses them to convert a
// parameter's value before it binds it (see OleDbParameter.ToSqliteValue).
namespace System.Data.OleDb
{
	public enum OleDbType
	{
		Empty = 0,
		SmallInt = 2,
		Integer = 3,
		Single = 4,
		Double = 5,
		Currency = 6,
		Date = 7,
		BSTR = 8,
		Boolean = 11,
		Variant = 12,
		Decimal = 14,
		TinyInt = 16,
		BigInt = 20,
		Guid = 72,
		Binary = 128,
		Char = 129,
		WChar = 130,
		Numeric = 131,
		DBDate = 133,
		DBTimeStamp = 135,
		VarChar = 200,
		LongVarChar = 201,
		VarWChar = 202,
		LongVarWChar = 203,
		VarBinary = 204,
		LongVarBinary = 205,
	}
}
