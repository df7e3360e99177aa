/*
 * Opens a fresh OLE DB connection per call from gv.sSQLConnect and binds the supplied values as
 * parameters in order. It then either runs a write or maps each result row through a
 * caller-supplied delegate. The static helpers turn nullable column values into strings, ints or
 * dates.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;

namespace cysafen
{
    /// <summary>
    /// Direct parameterized reads and writes over OLE DB.
    /// </summary>
    internal static class McpDb
    {
        /// <summary>Run a write statement and return the rows affected.</summary>
        public static int NonQuery(GlobalVars gv, string sSql, params object[] Values)
        {
            // The connection is disposed when the block exits, including on exceptions, so no
            // connection is shared between calls.
            using (OleDbConnection CN = new OleDbConnection(gv.sSQLConnect))
            {
                CN.Open();
                using (OleDbCommand Cmd = new OleDbCommand(sSql, CN))
                {
                    Cmd.CommandTimeout = 30;
                    // OLE DB binds parameters by position, not by name, so Values must follow the
                    // order of the ? markers in sSql; the p0, p1 names are labels only.
                    for (int i = 0; i < Values.Length; i++)
                        Cmd.Parameters.AddWithValue("p" + i, Values[i] ?? DBNull.Value);
                    return Cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Run a query and map each row.</summary>
        public static List<T> Read<T>(GlobalVars gv, string sSql,
            Func<OleDbDataReader, T> Map, params object[] Values)
        {
            List<T> Rows = new List<T>();
            using (OleDbConnection CN = new OleDbConnection(gv.sSQLConnect))
            {
                CN.Open();
                using (OleDbCommand Cmd = new OleDbCommand(sSql, CN))
                {
                    Cmd.CommandTimeout = 30;
                    for (int i = 0; i < Values.Length; i++)
                        Cmd.Parameters.AddWithValue("p" + i, Values[i] ?? DBNull.Value);
                    using (OleDbDataReader Rdr = Cmd.ExecuteReader())
                    {
                        // Map runs while the reader is still open, so it must read the columns it
                        // needs before returning rather than keep the reader.
                        while (Rdr.Read())
                            Rows.Add(Map(Rdr));
                    }
                }
            }
            return Rows;
        }

        // Null-safe column extraction.
        public static string Text(object o)
        {
            return (o == null || o == DBNull.Value) ? "" : Convert.ToString(o);
        }

        public static int Int(object o, int nDefault)
        {
            if (o == null || o == DBNull.Value) return nDefault;
            // A value Convert cannot handle, such as non-numeric text, returns nDefault instead of
            // throwing.
            try { return Convert.ToInt32(o); } catch (Exception) { return nDefault; }
        }

        public static DateTime? Date(object o)
        {
            // Returns null both for a missing column value and for any value Convert cannot turn
            // into a date.
            if (o == null || o == DBNull.Value) return null;
            try { return Convert.ToDateTime(o); } catch (Exception) { return null; }
        }
    }
}
