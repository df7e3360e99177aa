using System;
using System.Data.OleDb;

namespace cysafen
{
    /// <summary>
    /// The OleDbType a DataColumn's .NET type is written with (DatabaseReplicator's copied rows).
    /// Any type not listed is written as text.
    /// </summary>
    public static class OleDbTypeMap
    {
        public static OleDbType GetType(Type DataType)
        {
            if (DataType == typeof(string)) return OleDbType.VarWChar;
            if (DataType == typeof(int) || DataType == typeof(short) || DataType == typeof(byte)) return OleDbType.Integer;
            if (DataType == typeof(long)) return OleDbType.BigInt;
            if (DataType == typeof(DateTime)) return OleDbType.DBTimeStamp;
            if (DataType == typeof(decimal)) return OleDbType.Currency;
            if (DataType == typeof(double)) return OleDbType.Double;
            if (DataType == typeof(float)) return OleDbType.Single;
            if (DataType == typeof(bool)) return OleDbType.Boolean;
            if (DataType == typeof(byte[])) return OleDbType.LongVarBinary;
            if (DataType == typeof(Guid)) return OleDbType.Guid;
            return OleDbType.VarWChar;
        }
    }
}
