/*
 * Holds a grid view's column definitions and drives the filling of its recordset through the
 * owner's callbacks. Columns are registered with AddColumn and AddCustomColumn into AllColumns,
 * and grouping entries with AddGroup into ColmGroups. FillRecordset wires the owner into the
 * recordset, runs the owner's column-building callbacks, then fills. Every lookup matches
 * sDbColumn case-insensitively and returns the first match or null. ViewGridColumn carries each
 * column's display, SQL, totals and grouping settings.
 */
using System;
using System.Collections;
using System.Data;

namespace cysafen
{
    public class ViewGrid
    {
        /// <summary>
        /// Must be set before FillRecordset, which calls it without a null check and copies it onto
        /// the recordset.
        /// </summary>
        public IViewGrid Owner;

        public ViewGridRecordset ViewGridRecordset = new ViewGridRecordset();

        /// <summary>
        /// Grouping entries live only here, so FindColumn never returns them; use
        /// FindGroupByDbColumn instead.
        /// </summary>
        public ArrayList ColmGroups = new ArrayList();
        public ArrayList AllColumns = new ArrayList();
        public string sViewName = "";

        /// <summary>
        /// The order matters: the recordset gets its owner and totals flag before any column
        /// callback runs. Columns are created before the default and visible lists are built, and
        /// Fill runs last so it sees the finished layout.
        /// </summary>
        public void FillRecordset()
        {
            ViewGridRecordset.Owner = Owner;
            ViewGridRecordset.bTotalsAtTop = Owner.GetTotalsAtTop();
            Owner.CreateAllColumns();

            Owner.CreateDefaultColumnList();
            //Now check for customised column layout
            Owner.AddVisibleColumns();

            ViewGridRecordset.Fill();
        }

        /// <summary>
        /// Searches a caller-supplied list. Because ignoreCase is true, "Amount" matches "AMOUNT".
        /// When names repeat, the earliest entry wins.
        /// </summary>
        ViewGridColumn FindColumnByDbColumn(String sDbColumn, ArrayList Columns)
        {
            int nCount = Columns.Count;
            for (int i = 0; i < nCount; i++)
            {
                ViewGridColumn Colm = (ViewGridColumn)Columns[i];
                if (string.Compare(Colm.sDbColumn, sDbColumn, true) == 0)
                {
                    return Colm;
                }
            }
            return null;
        }

        /// <summary>
        /// Appends without a duplicate check. A later column with the same sDbColumn can never be
        /// returned by the Find methods, since they stop at the first match.
        /// </summary>
        public ViewGridColumn AddColumn(string sDbColumn, String sHeader, string sColmFmt, int iPerc, ViewGridColumn.ColumnType Type,
                             int Align, String sIcon, ViewGridColumn.GRID_TOTAL Total, string sDbSql, bool bHierarchyCol)
        {
            ViewGridColumn Colm = new ViewGridColumn();
            Colm.sDbColumn = sDbColumn;
            Colm.sHeader = sHeader;
            Colm.sColmFmt = sColmFmt;
            Colm.iPercWidth = iPerc;
            Colm.ColmType = Type;
            Colm.HAlign = Align;
            Colm.sColmIcon = sIcon;
            Colm.nTotal = Total;
            Colm.sDbSql = sDbSql;
            Colm.bHierarchyCol = bHierarchyCol;
            AllColumns.Add(Colm);
            return Colm;
        }

        /// <summary>
        /// Fills the remaining settings with fixed defaults: width 10, no format, icon or SQL, no
        /// total, and not a hierarchy column. It then sets the from/to range on the returned
        /// column.
        /// </summary>
        public ViewGridColumn AddColumn(string sDbColumn, String sHeader, string sColumnFrom, string sColumnTo)
        {
            ViewGridColumn Colm = AddColumn(sDbColumn, sHeader, "", 10, ViewGridColumn.ColumnType.NotSet,
                                          0, "", ViewGridColumn.GRID_TOTAL.GT_NONE, "", false);
            Colm.sColumnFrom = sColumnFrom;
            Colm.sColumnTo = sColumnTo;
            return Colm;
        }

        /// <summary>
        /// The row must have "FieldName" and "Name" columns, or the DataRow indexer throws. A
        /// DBNull value becomes an empty string through ToString. Custom columns get width 20,
        /// cannot be sorted, and are flagged bCustom.
        /// </summary>
        public ViewGridColumn AddCustomColumn(DataRow Row)
        {
            ViewGridColumn Colm = new ViewGridColumn();
            Colm.sDbColumn = Row["FieldName"].ToString();
            Colm.sHeader   = Row["Name"].ToString();
            Colm.sColmFmt = "";
            Colm.iPercWidth = 20;
            Colm.ColmType = ViewGridColumn.ColumnType.NotSet;
            Colm.HAlign = 0;
            Colm.sColmIcon = "";
            Colm.nTotal = ViewGridColumn.GRID_TOTAL.GT_NONE;
            Colm.sDbSql = "";
            Colm.bHierarchyCol = false;
            Colm.bCanSortBy = false;
            Colm.bCustom = true;
            AllColumns.Add(Colm);
            return Colm;
        }

        /// <summary>
        /// Only the key, range and group settings are filled; display fields keep their defaults.
        /// The new column is stored in ColmGroups, not AllColumns.
        /// </summary>
        public ViewGridColumn AddGroup(string sDbColumn, String sDbGuidColumn, string sDbSqlOrderBy, string sDbHierarchy,
                                    string sColumnFrom, string sColumnTo, IViewGridGroup Group)
        {
            ViewGridColumn Colm = new ViewGridColumn();
            Colm.sDbColumn = sDbColumn;
            Colm.sDbGuidColumn = sDbGuidColumn;
            Colm.sDbSqlOrderBy = sDbSqlOrderBy;
            Colm.sDbHierarchy = sDbHierarchy;
            Colm.sColumnFrom = sColumnFrom;
            Colm.sColumnTo = sColumnTo;
            Colm.GroupOwner = Group;
            ColmGroups.Add(Colm);
            return Colm;
        }

        /// <summary>
        /// Gives the same result as FindColumnByDbColumn(string), because swapping the Compare
        /// arguments does not change an equality test.
        /// </summary>
        public ViewGridColumn FindColumn(String sDbColumn)
        {
            int nCount = AllColumns.Count;
            for (int i = 0; i < nCount; i++)
            {
                ViewGridColumn Colm = (ViewGridColumn)AllColumns[i];
                if (string.Compare(sDbColumn, Colm.sDbColumn, true) == 0)
                {
                    return Colm;
                }
            }
            return null;
        }


        public ViewGridColumn FindColumnByDbColumn(String sDbColumn)
        {
            int nCount = AllColumns.Count;
            for (int i = 0; i < nCount; i++)
            {
                ViewGridColumn Colm = (ViewGridColumn)AllColumns[i];
                if (String.Compare(Colm.sDbColumn, sDbColumn, true) == 0)
                {
                    return Colm;
                }
            }
            return null;
        }

        public ViewGridColumn FindGroupByDbColumn(String sDbColumn)
        {
            int nCount = ColmGroups.Count;
            for (int i = 0; i < nCount; i++)
            {
                ViewGridColumn Colm = (ViewGridColumn)ColmGroups[i];
                if (String.Compare(Colm.sDbColumn, sDbColumn, true) == 0)
                {
                    return Colm;
                }
            }
            return null;
        }

        /// <summary>
        /// Names not found are skipped silently. Calling this twice with the same name adds the
        /// same instance to Columns twice.
        /// </summary>
        public void AddColumnByDbColumn(String sDbColumn, ArrayList Columns)
        {
            ViewGridColumn Colm = FindColumnByDbColumn(sDbColumn);
            if (Colm != null)
            {
                Columns.Add(Colm);
            }
        }
    }

    public class ViewGridColumn
    {
        public enum ColumnType { NotSet = 0, CheckBox, HyperLink, FilesLink, ForumLink };

        public enum GRID_TOTAL
        {
            GT_NONE = 0,
            GT_SUM,
            GT_MIN,
            GT_MAX
        };

        /// <summary>
        /// Numeric formats total by sum, so CURRENCY gives GT_SUM. DATE_TIME gives GT_MIN, and any
        /// other format type gives GT_NONE.
        /// </summary>
        static public ViewGridColumn.GRID_TOTAL GridTotalFromColumnFmtType(ColumnSet.FMT_TYPE FmtType)
        {
            switch (FmtType)
            {
                case ColumnSet.FMT_TYPE.DECIMAL:
                    return ViewGridColumn.GRID_TOTAL.GT_SUM;

                case ColumnSet.FMT_TYPE.INTEGER:
                    return ViewGridColumn.GRID_TOTAL.GT_SUM;

                case ColumnSet.FMT_TYPE.CURRENCY:
                    return ViewGridColumn.GRID_TOTAL.GT_SUM;

                case ColumnSet.FMT_TYPE.DATE_TIME:
                    return ViewGridColumn.GRID_TOTAL.GT_MIN;

                default:
                    return ViewGridColumn.GRID_TOTAL.GT_NONE;
            }
        }

        public String sHeader = "";
        public String sDbColumn = "";
        public String sDbGuidColumn = "";
        public String sDbSql = "";
        public String sDbSqlOrderBy = "";
        public String sDbHierarchy = "";
        public bool bHierarchyCol;
        public string sColmFmt = "";
        public int iPercWidth;
        public int iPercUse;
        public ColumnType ColmType;
        public String sColmIcon = "";
        public bool bCheckbox;
        public int HAlign;
        public String sSort = "";
        /// <summary>
        /// Defaults to true; in this file only AddCustomColumn clears it.
        /// </summary>
        public bool bCanSortBy = true;
        public GRID_TOTAL nTotal;
        public bool bQuery = true;
        public bool bEnabled = true;
        public bool bWrap;
        public bool bGroupAtParent;
        public bool bCustom;
        public bool bBuildHdrText;

        // NB : Grouping Data
        public string sColumnFrom = "";
        public string sColumnTo = "";
        /// <summary>
        /// Both indexes start at -1, which no zero-based index can equal; nothing in this file
        /// assigns them.
        /// </summary>
        public int m_iColumnIdx = -1;
        public int m_iGuidIdx = -1;

        public IViewGridGroup GroupOwner;
        public IViewGrid GridOwner;
    }
}
