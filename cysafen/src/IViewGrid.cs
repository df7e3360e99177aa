/*
 * Contract through which a grid view supplies its database table, where clause, columns, sort and
 * group setup, totals and per-row text, objects and styles, and receives cell updates,
 * double-clicks and deletions. Rows are passed as DataRow objects and column or group lists as
 * untyped ArrayList, so implementers must cast the entries themselves.
 */
using System.Collections;
using System.Data;

namespace cysafen
{
	public interface IViewGrid
	{
		string GetDbTable();
		/// <summary>
		/// The where clause is passed by ref, so an implementer can extend or replace the caller's
		/// string.
		/// </summary>
		void BuildWhereString(ref string sWhere);
		void OnAddSpecialColumns();
		void OnAddToHiddenColumnArray(ArrayList HiddenColumns);
		void OnSetColumnIndexes();
		void OnTotalGroupRow(DataRowCollection Rows, DataRow GroupRow, int iStartRow, int iGroupLevel);
		bool HasPreGroupColumnText();
		bool HasSpecialColumnText();
		void SetRowLevel(DataRow Row);
		void SetPreGroupRowColumnText(DataRow Row);
		void SetRowObjects(DataRow Row);
		void SetRowColumnObject(DataRow Row);
		void SetRowColumnText(DataRow Row);
		void AfterSetRowColumnObjects(DataRowCollection Rows);
		void OnSetRowStyles(DataRow Row, bool bGroup, int iLevel);
		void OnUpdateCell(string sGuid, string sDbColumn, string sValue, ViewGridColumn.ColumnType ColmType);
		void OnDblClick(int iRow, DataRow Row, string sGuid, bool bGroup, int iLevel);
		void OnDeleteRecord(string sGuid);
		void CreateAllColumns();
		void AddVisibleColumns();
		void CreateDefaultColumnList();
		void SetupDefaultColumns(ArrayList Columns);
		void SetupViewableGroups(ArrayList Groups);
		void SetupDefaultSortColumn(ArrayList Columns);
		bool CanSortColumn(int iColumn);
		void InsertRemoveDataColumns(ArrayList Columns);
		string GetColumnHeaderText(ViewGridColumn Column);
		/// <summary>
		/// Passed by ref, so the implementer may substitute a different attributes object as well
		/// as change the existing one.
		/// </summary>
		void AddGridViewAttributes(int iRow, DataRow Row, string sGuid, ref DataGridViewAttributes DataGridViewAttributes);
		bool GetTotalsAtTop();
		/// <summary>
		/// Fills the two lists in parallel: names in one and GUIDs in the other.
		/// </summary>
		void GetGroupLevels(DataRow Row, ref ArrayList Names, ref ArrayList Guids);
	}
}
