using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

using System.Linq;


using System.Windows.Forms;


namespace cysafen {
    /// <summary>
    /// Extension methods that report which columns changed by comparing each cell's Original
    /// version with its Current version.
    /// </summary>
    public static class DataRowExtensions
    {
        /// <summary>
        /// Logically determines whether a cell in a row has changed or not.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <returns>True if the row has no original version (new or detached row)
        /// False if the row has no current version (deleted row)
        /// True if both versions exist and the values differ
        /// False if both versions exist and the values are the same
        /// </returns>
        private static bool HasCellChanged(DataRow row, DataColumn col)
        {
            // New row, no original version
            if (!row.HasVersion(DataRowVersion.Original))
            {
                return true;
            }

            // A deleted row has no Current version, so every one of its columns counts as
            // unchanged; a detached or newly added row has no Original version, so every column
            // counts as changed.
            if (!row.HasVersion(DataRowVersion.Current))
            {
                return false;   // Row Deleted
            }

            object originalValue = row[col, DataRowVersion.Original];  //Compare
            object currentValue = row[col, DataRowVersion.Current];

            if (originalValue == DBNull.Value && currentValue == DBNull.Value)
            {
                return false;
            }

            // Equals also compares the boxed types, so an Int32 1 against an Int64 1 counts as
            // changed.
            if (originalValue == DBNull.Value || currentValue == DBNull.Value || !originalValue.Equals(currentValue))
            {
                return true;
            }

            return false;

        }


        public static IEnumerable<DataColumn> GetChangedColumns(this DataRow row)
        {
            return row.Table.Columns.Cast<DataColumn>().Where(col => HasCellChanged(row, col));
        }


        public static IEnumerable<string> GetChangedColumnNames(this DataRow row)
        {
            return row.Table.Columns.Cast<DataColumn>().Where(col => HasCellChanged(row, col)).Select(x => x.ColumnName);
        }


        public static IEnumerable<DataColumn> GetChangedColumns(this IEnumerable<DataRow> rows)
        {
            // Distinct lists a column once, even when it changed in several rows.
            return (from row in rows from DataColumn col in row.Table.Columns where HasCellChanged(row, col) select col).Distinct();
        }

        public static IEnumerable<DataColumn> GetChangedColumns(this DataTable table)
        {
            // GetChanges returns null when nothing changed. It also returns a copy, so the columns
            // returned belong to that copy; match them to this table by ColumnName, not by
            // reference.
            DataTable changes = table.GetChanges();
            if (changes == null)
                return Enumerable.Empty<DataColumn>();
            return changes.Rows.Cast<DataRow>().GetChangedColumns();
        }

    }
}
