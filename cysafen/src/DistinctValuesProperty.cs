/*
 * Keeps a recordset, a combined table-and-column string and a current value shown by ToString.
 * GetValues splits the string and queries that column's distinct values on a new BaseDataSet that
 * shares the recordset's GlobalVars.
 */
using System.Collections.Generic;

namespace cysafen
{
	public class DistinctValuesProperty
	{
		public BaseDataSet RecordSet;
		public string sDbTableAndColumn = "";
		public string sValue = "";

		public DistinctValuesProperty(BaseDataSet Set, string dbtableandcolumn, string value)
		{
			RecordSet = Set;
			sDbTableAndColumn = dbtableandcolumn;
			sValue = value;
		}


		public List<string> GetValues()
		{
			// A missing recordset or an empty column spec yields a new empty list, and no query
			// runs.
			if(RecordSet==null)
			{
				return new List<string>();
			}
			if(string.IsNullOrEmpty(sDbTableAndColumn))
			{
				return new List<string>();
			}

			string sTable = "";
			string sCol = "";
			BaseDataSet.SplitTableAndColumn(sDbTableAndColumn, ref sTable, ref sCol);

			BaseDataSet data = new BaseDataSet(RecordSet.GlobalVars);
			data.sDbTable = sTable;
			return data.QueryDistinctValues(sTable, sCol);
		}

		public override string ToString()
		{
			return sValue;
		}
	}
}
