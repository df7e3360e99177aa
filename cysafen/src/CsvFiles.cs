/*
 * Turns CSV text into a DataTable, taking column names from the first line and one row from each
 * later line split by Globals.SplitFields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace cysafen
{
    public class CsvFiles
    {
        public static DataTable ToDataTable(string sData)
        {
            if (String.IsNullOrEmpty(sData))
                return null;
            // CRLF is replaced before lone CR; the reverse order would turn each CRLF into two
            // line breaks.
            sData = sData.Replace("\r\n", "\n");
            sData = sData.Replace("\r", "\n");
            string[] Lines = sData.Split(new char[] { '\n' });
            // A header plus at least one more line is required, else null is returned.
            if (Lines == null || Lines.Length < 2)
                return null;
            List<string> RemainingLines = new List<string>(Lines);
            string[] FieldNames = Globals.SplitFields(RemainingLines[0], ',');
            if (FieldNames == null || FieldNames.Length == 0)
                return null;
            DataTable Table = new DataTable();
            foreach (string FieldName in FieldNames)
            {
                // Duplicate header names make Columns.Add throw.
                Table.Columns.Add(FieldName);
            }
            for (int i = 1; i < RemainingLines.Count; ++i)
            {
                string[] Fields = Globals.SplitFields(RemainingLines[i], ',');
                if (Fields == null || Fields.Length == 0)
                    continue;
                DataRow Row = Table.NewRow();
                for (int j = 0; j < Fields.Length; ++j)
                {
                    string Field = Fields[j];
                    // Extra fields are dropped and missing ones stay DBNull: with header "A,B",
                    // the line "1,2,3" gives A=1 and B=2.
                    if (j < Table.Columns.Count)
                        Row[Table.Columns[j]] = Field;
                }
                Table.Rows.Add(Row);
            }
            return Table;
        }
    }
}
