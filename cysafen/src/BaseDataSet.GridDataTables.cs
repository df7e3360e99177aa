//--------------------------------------------------------------------------------------------------------------------
// This is the base class from which all classes dealing with a single dataset or a type of dataset descend
//--------------------------------------------------------------------------------------------------------------------

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Linq;

using System.Security;
using System.Security.Cryptography;




namespace cysafen
{
    public partial class BaseDataSet : DataSet
    {
        //------------------------------------------------------------------------
        //  SetCalculatedRowPropertyValues
        //------------------------------------------------------------------------
        public virtual void SetCalculatedRowPropertyValues(DataRow Row, RecordsetGridDisplayOptions DisplayOptions)
        {
            BaseDataSet  oRecordSet = GetRecordSetFromDataRow(Row);
            if (oRecordSet == null) { return; }

            List<GridColumn> Columns = DisplayOptions.Columns.DisplayGridColumns.ToList();
            if (Columns == null || Columns.Count == 0) { return; }

            foreach (GridColumn oColumn in Columns)
            {
                if (oColumn.sDbColumn.IndexOf("_Property") > 0)
                {
                    oColumn.m_iColumnIdx = Row.Table.Columns.IndexOf(oColumn.sDbColumn);
                    if  (oColumn.m_iColumnIdx < 0)
                    {
                        oColumn.m_iColumnIdx = Row.Table.Columns.IndexOf(oColumn.sHeader);
                    }

                    if (oColumn.m_iColumnIdx >= 0)
                    {
                        object oValue = oRecordSet.GetPropertyObjectValue(DisplayOptions, oColumn.sDbColumn);
                        Row[oColumn.m_iColumnIdx] = oValue;
                        if (!string.IsNullOrEmpty(oColumn.sColmFmt))
                        {
                            if (oColumn.sColmFmt == "YESNO")
                            {
                                bool bValue = Globals.StringToBool(oValue);
                                string sOut = bValue ? "Yes" : "No";
                                if (Row[oColumn.m_iColumnIdx] is System.Boolean ||
                                    Row[oColumn.m_iColumnIdx] is System.Boolean)
                                {
                                    sOut = bValue ? "true" : "false";
                                }
                                Row[oColumn.m_iColumnIdx] = sOut;
                            }
                            else
                            {
                                double dValue  = Globals.StringToDouble(oValue);
                                string sFormat = dValue.ToString(oColumn.sColmFmt);
                                if (oColumn.sColmFmt == "F2")
                                {
                                    sFormat = Globals.DoubleToStringByFormat(dValue, sHoursDisplayFormat);
                                }
                                Row[oColumn.m_iColumnIdx] = sFormat;
                            }
                        }
                        else if (oValue != null && oValue is DateTime)
                        {
                            DateTime dtValue = (DateTime)oValue;
                            if (dtValue.Year < 1970)
                            {
                                Row[oColumn.m_iColumnIdx] = DBNull.Value;
                            }
                            else if (dtValue.Hour == 0 && dtValue.Minute == 0 && dtValue.Second == 0)
                            {
                                Row[oColumn.m_iColumnIdx] = dtValue.ToShortDateString();
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Oops, column: " + oColumn.sDbColumn + " has no index in DataTable columns");
                    }
                }
            }
        }

        //------------------------------------------------------------------------
        //  CreateGroupRecordsetPlaceholder
        //  A special function in UnitSet to create "empty" recordset in the case where the UserTasks
        //  are grouped by some OrgObject not associated with the tasks. If there are no tasks associated
        //  with the OrgObject then we need to generate a UnitSet placeholder using the last levelid and levelname.
        //  This function should really only be used in this one case which is why its not a virtual function.
        //  Function returns the new recordset placeholder from the base class.
        //------------------------------------------------------------------------
        public virtual BaseDataSet CreateGroupRecordsetPlaceholder(string sName, string sGuid, string sLevelImageName, int nLevel)
        {
            // in the base class, return null, this will never be used
            return null;
        }

        //------------------------------------------------------------------------
        //  GetGroupLevelInfo
        //  In UnitSet.cs
        //  If not in Grouping Mode, Names, Guids,  and ImageNames arrays should not be allocated
        //  In the simplest case, one returns Hierarchy, GuidHierarchy strings, StatusImageName, and level
        //        initialize Bay, etc. arrays to NULL (NOT EMPTY)
        //  In the general case define a table containing hierarchy, grouping levels, etc.
        //  In the first level case: Bay->Controller, Controller->Level or Bay->Level
        //------------------------------------------------------------------------
        public virtual void GetGroupLevelInfo(DataRow Row, GridColumns Columns,
                                    out ArrayList Names, out ArrayList Guids, out ArrayList LevelImageNames,
                                    out ArrayList GroupRecordSets,
                                    out int nLevel)
        {
            nLevel = 0;
            Names = new ArrayList();
            Guids = new ArrayList();
            LevelImageNames = new ArrayList();
            GroupRecordSets = new ArrayList();
        }

        //------------------------------------------------------------------------
        //  GetHiddenGroupColumns
        //      (I) bGroupRecords - the sort tree display option
        //      (I) bTotalsAtTop:  Totals or Summary rows at top or Bottom of tasks
        //  In UnitSet.cs
        //  Default implementation returns columns to hide for most general, all-purpose case.
        //  There are 2 modes: bTotalsAtTop and !bTotalsAtTop.
        //  There are 2 5level/3level displays:
        //      Row 1: Legal | Controller | Bay
        //      Row 2: Level | Cartridge | Position 
        //      Row 3: FACS  | SerialNo | ECNo
        //
        //                       5level/Cart
        //      3level=true      GuidHierarchyHead                           "Legal | Controller | Bay | Level | Cartridge | Position | FACS  | SerialNo | ECNo"
        //      3level=false     GuidHierarchy                               "Legal | Controller | Bay | Level | FACS | SerialNo | ECNo"
        //      Column 1         HierarchyHead       Hierarchy               "Hierarchy | Position | SerialNo"
        //      Column 2         ModelNo             other stuff             "ModelNo | *|
        //      Column 3         SlotNumber  ?       ECDate                  "SlotNumber|?ECDate |
        //  First Level Grouping
        //  Group Key           Legal               Controller
        //  Group/Node          Controller          Bay
        //  Node                Bay                 Level/Cartridge
        //  Second Level        Level/Cartridge     Position
        //  Node                Position            FACS
        //  Node                FACS                SerialNo
        //  Node                ??                  ECNo
        //
        //  bTotalsAtTop == true
        //  5level/Cart:        "GuidHierarchyHead, HierarchyHead, Level|ModelNo, Position|SlotNumber, FACS|?ECDate, SerialNo, ECNo          10"
        //  3level:             "GuidHierarchyHead, HierarchyHead, Level|ModelNo,                                      FACS,        SerialNo, ECNo  8"
        //
        //  bTotalsAtTop == false
        //  5level/Cart:        "GuidHierarchy, "                                  HierarchyHead, "Hierarchy",         "Position|ModelNo", "FACS|SerialNo|SlotNumber         3"
        //  3level:             "GuidHierarchy, Level/Position,                    HierarchyHead, "Hierarchy",                             "FACS|SerialNo",    "ECNo         7"
        //------------------------------------------------------------------------
        public virtual void GetHiddenGroupColumns(out ArrayList HiddenColumns, bool bGroupRecords, bool bTotalsAtTop)
        {
            HiddenColumns = new ArrayList();
        }

        //------------------------------------------------------------------------
        //  GetDataGridViewAttributes
        //  Virtual function that Returns datagridview attribute values from the current data set
        //      (I) bGroupRecords - the sort tree display option
        //      (I) bTotalsAtTop:  Totals or Summary rows at top or Bottom of tasks
        //------------------------------------------------------------------------
        public virtual DataGridViewAttributes GetDataGridViewAttributes(bool bGroupRecords, bool bTotalsAtTop)
        {
            DataGridViewAttributes Atts = new DataGridViewAttributes()
            {
                HiddenColumns =
                {
                    COL_GUID,
                    COL_HIERARCHY,
                    COL_COLUMN,
                    COL_GROUP,
                    COL_DROPTARGET,
                    COL_LEVEL,
                    COL_LEVELNAME,
                    COL_LEVELGUID,
                    COL_HIDDEN,
                    COL_RECORDSET, 
                    COL_DBTABLE,
                    COL_IMAGENAME,
                    COL_FROZENROW,
                    COL_SPLITTERROW,
                    COL_ROWBKCOLOR,
                    COL_SUMMARY,
                    COL_COLMBKCLRS,
                    COL_ROWHEIGHTMULT,
                    COL_ROWFONTSTYLE,
                    COL_ROWTEXTCOLOR,
                    COL_MINIWIP,
                    COL_ROWRESIZABLE,
                    COL_ROWMINHEIGHT,
                    COL_ROWMAXHEIGHT,
                    COL_CLOCKEDIN,
                    COL_NOTCLOCKEDIN,
                    COL_FROZENROWTYPE,
                    COL_RESALLOC,
                    COL_RESALLOCMSG,
                    COL_NEXTDEADLINE,
                    COL_LOWSTOCK,
                    COL_MILESTONERUNWAY,
                    COL_MINIAPAGING
                }
            };
            return Atts;
        }

        //------------------------------------------------------------------------
        //  GetGroupRowHeightMultiplier
        //------------------------------------------------------------------------
        public virtual double GetGroupRowHeightMultiplier()
        {
            return 2.0;
        }

        //------------------------------------------------------------------------
        //  GetRecordSetsFromDataTable
        //  Return a list of all reocrdsets in the specified data table
        //------------------------------------------------------------------------
        public List<BaseDataSet> GetRecordSetsFromDataTable(DataTable Table)
        {
            List<BaseDataSet>  aRecordSets = new List<BaseDataSet>();
            if (Table   == null || 
                Table.Rows == null || 
                Table.Rows.Count == 0)
            {
                return aRecordSets;
            }
            foreach (DataRow Row in Table.Rows)
            {
                BaseDataSet oRecordSet = GetRecordSetFromDataRow(Row);
                if (oRecordSet != null && aRecordSets.IndexOf(oRecordSet) < 0)
                {
                    aRecordSets.Add(oRecordSet);
                }
            }

            return aRecordSets;
        }

        //------------------------------------------------------------------------
        //  GetRecordSetsFromDataRows
        //  Return a list of all reocrdsets in the specified list of datarows
        //------------------------------------------------------------------------
        public List<BaseDataSet> GetRecordSetsFromDataRows(List<DataRow> Rows)
        {
            List<BaseDataSet> aRecordSets = new List<BaseDataSet>();
            if (Rows    == null ||
                Rows.Count == 0)
            {
                return aRecordSets;
            }
            foreach (DataRow Row in Rows)
            {
                BaseDataSet oRecordSet = GetRecordSetFromDataRow(Row);
                if (oRecordSet != null && aRecordSets.IndexOf(oRecordSet) < 0)
                {
                    aRecordSets.Add(oRecordSet);
                }
            }

            return aRecordSets;
        }

        //------------------------------------------------------------------------
        //  GetRecordSetFromDataRow
        //  Determine the RecordSet from the passed DataRow
        //  Could either be stored as attribute, or if not, use File, Directory and Name GlobalVars
        //------------------------------------------------------------------------
        public BaseDataSet GetRecordSetFromDataRow(DataRow Row)
        {
            if (Row == null)
            {
                return null;
            }

            if (Row.Table == null)
            {
                return null;
            }

            BaseDataSet o_RecordSet = null;
            DataTable   oDataTable  = Row.Table;
            if (oDataTable.Columns[COL_RECORDSET] != null)
            {
                if (Row[COL_RECORDSET] is BaseDataSet)
                {
                    o_RecordSet = (BaseDataSet)Row[COL_RECORDSET];
                }
            }
            if (o_RecordSet != null)
            {
                return o_RecordSet;
            }
            else if (oDataTable.Columns["GUID"] != null && oDataTable.Columns[COL_DBTABLE] != null)
            {
                string sGuid    = Row["GUID"].ToString();
                string sDbTable = Row[COL_DBTABLE].ToString();
                o_RecordSet = GetRecordSet(sGuid, sDbTable);
                if (o_RecordSet != null)
                {
                    if (oDataTable.Columns[COL_RECORDSET] != null)
                    {
                        Row[COL_RECORDSET] = o_RecordSet;
                    }
                    return o_RecordSet;
                }
            }

            return null;
        }

        //------------------------------------------------------------------------
        //  GetOutlineLevelFromDataRow
        //  Returns row level, alternative you can use DataTable for modifyable
        //  Tables created by BuildGridDataTable that always have the "Level"
        //  property as teh last column
        //------------------------------------------------------------------------
        public int GetOutlineLevelFromDataRow(DataRow Row)
        {
            return Globals.StringToLong(Row[COL_LEVEL]);
        }

        //------------------------------------------------------------------------
        //  BuildGridDataTable
        //  Primary interface for filling a datagridview control with data
        //------------------------------------------------------------------------
        public virtual DataTable BuildGridDataTable(RecordsetGridDisplayOptions DisplayOptions, out string sSql)
        {
            sSql = "";

            TimesheetGridDisplayOptions oTimesheetDisplayOptions = DisplayOptions as TimesheetGridDisplayOptions;
            if (oTimesheetDisplayOptions != null)
            {
                return BuildTimesheetDataTable(oTimesheetDisplayOptions, out sSql);
            }

            if (DisplayOptions == null)
            {
                DisplayOptions = new RecordsetGridDisplayOptions(GlobalVars);
            }
            if (DisplayOptions.Columns == null || DisplayOptions.Columns.DisplayGridColumns == null || DisplayOptions.Columns.DisplayGridColumns.Count == 0)
            {
                DisplayOptions.Columns = InitializeGridColumns(DisplayOptions);
            }

            sSql = BuildGridSql(DisplayOptions);
            QuerySql(sSql);
            sLastSql = sSql;

            AddSpecialGroupColumns();
            SetGridColumnExtendedProperties(DisplayOptions);
            SetDataTableColumnTypes(DisplayOptions);

            // sorting is done before grouping is added
            SortGridDataTableRows();            
            PrepareGridDataTable(DisplayOptions);
            if (Tables == null || Tables.Count == 0)
            {
                return new DataTable();
            }

            DataTable GridDataTable = Tables[0];
            if (GetDataTableRecordset(GridDataTable) == null)           // should never happen since we've already added it
            {
                GridDataTable.ExtendedProperties.Add("Recordset", this);            // all tables in gridconstants have the extendedproperty "Recordset"
            }

            // some derived classes use grid control's ColumnIndex in object properties to locate properties so its most efficient to keep the original ordinal but there are exceptions
            // example Files and Bookmark which use the GC_NAME as an object property and in that case its only identified by COlMN NAME not ColumnIndex
            MoveNameColumnToFirstOrdinal(GridDataTable);

            return GridDataTable;
        }

        //------------------------------------------------------------------------
        //  MoveNameColumnToFirstOrdinal
        //  some derived classes use grid control's ColumnIndex to locate properties so its most efficient to keep the original 
        //  ordinal but there are exceptions, example Files and Bookmark which use the GC_NAME as an object property and 
        //  in that case its only identified by COLUMN NAME not ColumnIndex.
        //  This function assumed the Name column is not the first ordinal which is why this function explicitly
        //  moves it to the first ordinal where its always expected by the UI and VB functions since historically, the
        //  Name column was always the first ordinal.
        //  If you create a grid with modified gridcontants and which does NOT have COL_NAME in the
        //  Grid Columns, make sure to override this function to return immediately!!
        //  Why? BC in some views COL_NAME was not the first ordinal and the client got upset without finding the COL_NAME
        //  column being the first ordinal.
        //------------------------------------------------------------------------
        public virtual void MoveNameColumnToFirstOrdinal(DataTable DataTable)
        {
            if (DataTable == null || DataTable.Columns.Count == 0)
            {
                return;
            }
            for (int i = 0; i < DataTable.Columns.Count; i++)
            {
                DataColumn DataColumn = DataTable.Columns[i];
                GridColumn GridColumn  = GetDataTableGridColumn(DataColumn);
                if (GridColumn != null && GridColumn.sHeader == COL_NAME)
                {
                    if (DataColumn.Ordinal != 0)
                    {
                        DataColumn.SetOrdinal(0);
                    }
                    return;
                }
            }
        }

        //------------------------------------------------------------------------
        //  PrepareGridDataTable
        //  Finish preparing tasks for display that are apply to all levels and not just the base class
        //  Called by BuildGridDataTable
        //------------------------------------------------------------------------
        public virtual void PrepareGridDataTable(RecordsetGridDisplayOptions DisplayOptions)
        {
            SetSpecialRowObjects(DisplayOptions);
            if (DisplayOptions.bGroupRecords)
            {
                InsertSummaryRows(DisplayOptions);
            }
            CheckInsertTotalsRows(DisplayOptions);

            InsertGanttMiniMapRow(DisplayOptions);
            InsertMiniWipRow(DisplayOptions);
            InsertClockedInOutRow(DisplayOptions);
            InsertNextDeadlineRow(DisplayOptions);
            InsertLowStockRow(DisplayOptions);
            InsertMilestoneRunwayRow(DisplayOptions);
            InsertMiniApAgingRow(DisplayOptions);

            if (DisplayOptions.bGroupRecords || DisplayOptions.bTotalsAtTop || DisplayOptions.bTotalsAtBot)
            {
                TotalGroupSummaries(DisplayOptions);            // uses TotalType column from GridColumns
            }
            FillDisplayOptionRows(DisplayOptions);              // dataset expansion to fill linked grid column values such as when a resource dataset is expanded for mitigation technicians
            SetNullImageCellsToInvisibleImage();
        }

        //------------------------------------------------------------------------
        //  BuildTimesheetDataTable
        //  Primary interface for filling a datagridview control with data
        //------------------------------------------------------------------------
        public virtual DataTable BuildTimesheetDataTable(TimesheetGridDisplayOptions DisplayOptions, out string sSql)
        {
            sSql = "";

            if (DisplayOptions == null)
            {
                DisplayOptions = new TimesheetGridDisplayOptions(GlobalVars);
            }
            DisplayOptions.SetupTimesheetDates();

            DataTable TimesheetDataTable = new DataTable();
            TimesheetDataTable.TableName = "Timesheet";
            sDbTable = TimesheetDataTable.TableName;
            Tables.Clear();
            Tables.Add(TimesheetDataTable);

            GlobalVars.AllProjectTasksTable = null;

            BaseDataSet DateRangeTimesheetRecordset = QueryTimesheet(DisplayOptions, out sSql);
            if (GetDataTableRecordset(TimesheetDataTable) == null)
            {
                TimesheetDataTable.ExtendedProperties.Add("Recordset", DateRangeTimesheetRecordset);            // all tables in gridconstants have the extendedproperty "Recordset"
            }

            if (GlobalVars.AllProjectTasksTable == null)
            {
                ProjectTaskSet oProjectTaskSet = new ProjectTaskSet(GlobalVars) { bReadOnly = true };
                oProjectTaskSet.QueryTimesheetTasks(DisplayOptions, DateRangeTimesheetRecordset);
                GlobalVars.AllProjectTasksTable = oProjectTaskSet.Tables["ProjectTasks"];
            }

            ArrayList PeriodColumnNames = new ArrayList();
            AddTimesheetColumns(DisplayOptions, ref TimesheetDataTable, out PeriodColumnNames);     // DisplayOptions.Columns.DisplayGridColumns is intialized here
            AddTimesheetRows(DisplayOptions, DateRangeTimesheetRecordset, ref TimesheetDataTable, PeriodColumnNames);

            CheckInsertTotalsRows(DisplayOptions);
            InsertMiniWipRow(DisplayOptions);
            InsertClockedInOutRow(DisplayOptions);
            TotalGroupSummaries(DisplayOptions);
            FillDisplayOptionRows(DisplayOptions);

            return TimesheetDataTable;
        }

        //---------------------------------------------------------------
        //  BuildCalendarDataTable
        //  Fetch a calendar datatable that includes reminders such as follow-ups, etc.
        //  Can be Month, Week, Day views, always distinct from a table fetched by the grid display with 1 row per day
        //---------------------------------------------------------------
        public virtual DataTable BuildCalendarDataTable(RecordsetDisplayOptions DisplayOptions, out string sSql)
        {
            if (DisplayOptions == null)
            {
                DisplayOptions = new RecordsetDisplayOptions(GlobalVars);
            }

            sSql = BuildCalendarSql(DisplayOptions);
            QuerySql(sSql);
            if (Tables == null || Tables.Count == 0)
            {
                return new DataTable();
            }
            DataTable CalendarDataTable = Tables[0];

            CheckAddCalendarColumns(CalendarDataTable);
            UpdateCalendarRowValues(CalendarDataTable);     // virtual, in specialied calendar classes such as FollowUps, since these can be simple scalar value querries a simple "SET value = PROC" would be more efficient! take care in GROUP BY

            if (GetDataTableRecordset(CalendarDataTable) == null)           // should never happen since we've already added it
            {
                CalendarDataTable.ExtendedProperties.Add("Recordset", this);            // all tables in gridconstants have the extendedproperty "Recordset"
            }

            return CalendarDataTable;
        }

        //------------------------------------------------------------------------
        //  CheckAddCalendarColumns
        //------------------------------------------------------------------------
        public void CheckAddCalendarColumns(DataTable DataTable)
        {
            if (DataTable.Columns["GUID"] == null)
            {
                DataTable.Columns.Add("GUID");
            }
            if (DataTable.Columns[COL_CALN_ITEMNAME] == null)
            {
                DataTable.Columns.Add(COL_CALN_ITEMNAME);
            }
            if (DataTable.Columns[COL_CALN_ITEMSTART] == null)
            {
                DataTable.Columns.Add(COL_CALN_ITEMSTART);
            }
            if (DataTable.Columns[COL_CALN_ITEMEND] == null)
            {
                DataTable.Columns.Add(COL_CALN_ITEMEND);
            }
            if (DataTable.Columns[COL_CALN_ITEMHOURS] == null)
            {
                DataTable.Columns.Add(COL_CALN_ITEMHOURS);
            }
            if (DataTable.Columns[COL_CALN_ITEMEMPL] == null)
            {
                DataTable.Columns.Add(COL_CALN_ITEMEMPL);
            }
            if (DataTable.Columns[COL_CALN_ITEMIMAGE] == null)
            {
                DataTable.Columns.Add(COL_CALN_ITEMIMAGE);
            }
            if (DataTable.Columns[COL_CALN_ITEMCOLOR] == null)
            {
                DataTable.Columns.Add(COL_CALN_ITEMCOLOR);
            }
            if (DataTable.Columns[COL_CALN_ITEMEXTRA] == null)
            {
                DataTable.Columns.Add(COL_CALN_ITEMEXTRA);
            }
            if (DataTable.Columns[COL_CALN_ITEMTOOLTIP] == null)
            {
                DataTable.Columns.Add(COL_CALN_ITEMTOOLTIP);
            }
            if (DataTable.Columns[COL_DBTABLE] == null)
            {
                DataTable.Columns.Add(COL_DBTABLE);
            }
            if (DataTable.Columns[COL_RECORDSET] == null)
            {
                DataTable.Columns.Add(COL_RECORDSET, typeof(BaseDataSet));
            }
            if (DataTable.Columns[COL_CALN_ITEMDETAIL] == null)
            {
                DataTable.Columns.Add(COL_CALN_ITEMDETAIL);
            }
            if (DataTable.Columns[COL_CALN_ITEMGROUP] == null)
            {
                DataTable.Columns.Add(COL_CALN_ITEMGROUP);
            }
        }

        //------------------------------------------------------------------------
        //  UpdateCalendarRowValues [virtual]
        //  This function may be overriden to modify calender rows, e.g., update some columns
        //------------------------------------------------------------------------
        public virtual void UpdateCalendarRowValues(DataTable DataTable)
        {
        }

        //------------------------------------------------------------------------
        //  AddTimesheetColumns
        //------------------------------------------------------------------------
        public virtual void AddTimesheetColumns(TimesheetGridDisplayOptions DisplayOptions, ref DataTable DataTable, out ArrayList PeriodColumnNames)
        {
            List<GridColumn> aHiddenColumns = DisplayOptions.Columns.DisplayGridColumns.ToList();
            DisplayOptions.Columns.DisplayGridColumns.Clear();

            AddSpecialGroupColumns(DataTable);

            // first columns
            GridColumn oColmGridColumn = new GridColumn(GlobalVars)
            {
                sHeader             = COL_NAME,
                sDbColumn           = COL_NAME
            };
            DisplayOptions.Columns.DisplayGridColumns.Add(oColmGridColumn);
            DataTable.Columns[COL_NAME].ExtendedProperties.Add("GridColumn", oColmGridColumn);

            ProjectTaskSet  oProjectTaskSet = new ProjectTaskSet(GlobalVars);
            List<RecordsetPropertyDescriptor>   aRecordsetPropertyDescriptors = oProjectTaskSet.GetPropertyDescriptors();
            List<GridColumn>                    aGridColumns = oProjectTaskSet.GetAllGridColumns(DisplayOptions);
            oProjectTaskSet.CreateRecord();             // id's fleshed out
            foreach (GridColumn HiddenColumn in aHiddenColumns)
            {
                if (HiddenColumn != null && HiddenColumn.sHeader != COL_NAME)           // only here for this one time
                {
                    string sTable  = "";
                    string sColumn = "";
                    SplitTableAndColumn(HiddenColumn.sDbColumn, ref sTable, ref sColumn);

                    // copy because of the incodn we did above with extended propery GridColumn and then setting the DataTable column extended property to one of these
                    if (GridColumns.FindGridColumnByDbName(aGridColumns, HiddenColumn.sDbColumn) == null &&     // when BuildTimesheetDataQuery issues full value list e.g., Tasks.Name, Tasks.Hours )
                        RecordsetPropertyDescriptor.FindPropertyByDbColumn(aRecordsetPropertyDescriptors, HiddenColumn.sDbColumn) == null &&   // when BuildTimesheetDataQuery issues query args, e.g. Tasks.DbTable,Tasks.State_Property, OrgObjects.TimelogDescript_Property
                        RecordsetPropertyDescriptor.FindPropertyByDbColumn(aRecordsetPropertyDescriptors, sColumn) == null)    // same as above but without changing last value to Table.Column
                    {
                        continue;
                    }

                    HiddenColumn.bReadOnly = true;                              // if put in the datatable per above, the GridColumn must be set as read only
                    Type DataColumnSystemType = HiddenColumn.GetDataColumnSystemType();
                    DataColumn DataColumn = DataTable.Columns.Add(HiddenColumn.sHeader, DataColumnSystemType);
                    DisplayOptions.Columns.DisplayGridColumns.Add(HiddenColumn);
                    {
                        DataColumn.ExtendedProperties.Add("GridColumn", HiddenColumn);  // do this after the columns are added or we wont have the m_iColumnIdx set
                    }
                }
            }

            PeriodColumnNames = new ArrayList();
            AddTimesheetPeriodColumns(DisplayOptions, ref DataTable, out PeriodColumnNames);
            if (DisplayOptions.bTotalsAtRight)
            {
                string sExpression = "";
                foreach (string sPeriodColumnName in PeriodColumnNames)
                {
                    if (!string.IsNullOrEmpty(sExpression))
                    {
                        sExpression += " + ";
                    }
                    sExpression += "ISNULL(CONVERT([" + sPeriodColumnName + "], 'System.Decimal'), 0.0)";
                }
            
                DataColumn DataColumn = DataTable.Columns.Add("Totals", typeof(decimal));
                DataColumn.DefaultValue = DBNull.Value;
                DataColumn.Expression = sExpression;

                GridColumn oTotalsGridColumn = new GridColumn(GlobalVars)
                {
                    sColmFmt = "F2",
                    HAlign = (int)PreferenceStyles.GRALIGN.ALIGN_RIGHT,
                    HAlignHeader = (int)PreferenceStyles.GRALIGN.ALIGN_RIGHT,
                    bFrozen = true
                };
                DataColumn.ExtendedProperties.Add("GridColumn", oTotalsGridColumn);
                DisplayOptions.Columns.DisplayGridColumns.Add(oTotalsGridColumn);
            }
        }

        //------------------------------------------------------------------------
        //  AddTimesheetPeriodColumns
        //------------------------------------------------------------------------
        void AddTimesheetPeriodColumns(TimesheetGridDisplayOptions DisplayOptions, ref DataTable DataTable, out ArrayList PeriodColumnNames)
        {
            int nColumns = 0;
            PeriodColumnNames = new ArrayList();
            DateTime TimesheetDate = DisplayOptions.TimesheetStartDate;

            do
            {
                string PeriodColumnName;
                PeriodColumnName = PeriodColumnName = TimesheetDate.ToShortDateString();

                switch (DisplayOptions.DisplayPeriods)
                {
                    case RecordsetDisplayOptions.Periods.Day:
                        PeriodColumnName = Globals.GetShortDayOfWeekName(TimesheetDate) + "\r\n" + TimesheetDate.ToShortDateString();
                        break;
                    case RecordsetDisplayOptions.Periods.Month:
                        PeriodColumnName = TimesheetDate.Month.ToString() + " " + TimesheetDate.Year.ToString();
                        break;
                }

                DateTime ColumnStartDate = TimesheetDate;
                PeriodColumnName = PeriodColumnName.Replace("\r\n", "TAG-CRLF");         // datatable not happy with newlines
                PeriodColumnName = PeriodColumnName.Replace("/", "TAG-SLASH");          // same...
                DataColumn DataColumn = DataTable.Columns.Add(PeriodColumnName, typeof(RecordSetListValue));
                DataColumn.DefaultValue = DBNull.Value;

                GridColumn oColmGridColumn = new GridColumn(GlobalVars)
                {
                    sHeader         = PeriodColumnName,
                    TotalType       = GridColumn.GRID_TOTAL.GT_SUM,
                    bZeroValuesDbNull = true,
                    sColmFmt        = "F2",
                    HAlign          = (int)PreferenceStyles.GRALIGN.ALIGN_RIGHT,
                    HAlignHeader    = (int)PreferenceStyles.GRALIGN.ALIGN_CENTER,
                    m_iColumnIdx    = DataTable.Columns.IndexOf(DataColumn),
                    nSetColWidthAsGroupId = 1       // must be id greater than 0, else we are switching to a little-used MinumumWidth scheme that forces PreferenceStyles.TIMESHEET_DATE_WIDTH
                };
                DataColumn.ExtendedProperties.Add("GridColumn", oColmGridColumn);

                // extended properties for all columns that will be:
                // 1) easily unique,
                // 2) not use database indeces,
                // 3) will not change the grid constants and,
                // 4) will not pollute the settings file with any extraneous datagrid column properties

                DataColumn.ExtendedProperties.Add("ColumnStartDate", ColumnStartDate);
                PeriodColumnNames.Add(PeriodColumnName);
                DisplayOptions.Columns.DisplayGridColumns.Add(oColmGridColumn);

                switch (DisplayOptions.DisplayPeriods)
                {
                    case BaseDisplayOptions.Periods.Day:
                        TimesheetDate = TimesheetDate.AddDays(1.0);
                        break;
                    case BaseDisplayOptions.Periods.Week:
                        TimesheetDate = TimesheetDate.AddDays(7.0);
                        break;
                    case BaseDisplayOptions.Periods.Month:
                        TimesheetDate = Globals.GetNextMonth(TimesheetDate);
                        break;
                    default:
                        TimesheetDate = TimesheetDate.AddDays(1);
                        break;
                }
                
                DateTime ColumnEndDate = TimesheetDate;
                DataColumn.ExtendedProperties.Add("ColumnEndDate", ColumnEndDate);
                oColmGridColumn.sDbColumn = ColumnStartDate.ToShortDateString() + "~" + ColumnEndDate.ToShortDateString();

                if (TimesheetDate >= DisplayOptions.TimesheetEndDate)
                {
                    break;
                }

                ++nColumns;
            } while (nColumns <= 60);               // 60 day limit

            DisplayOptions.sAutoFilter = "";
            string sField       = "";
            string sFilterName  = "";
            DisplayOptions.GetFilteredUser(GlobalVars.UserLogin, true, out sField, out sFilterName);
            DisplayOptions.sAutoFilter += sFilterName + ", ";
            DisplayOptions.sAutoFilter += DisplayOptions.TimesheetStartDate.ToShortDateString() + " - " + DisplayOptions.TimesheetEndDate.AddDays(-1.0).ToShortDateString();
        }

        //------------------------------------------------------------------------
        //  AddTimesheetRows
        //------------------------------------------------------------------------
        public virtual void AddTimesheetRows(TimesheetGridDisplayOptions DisplayOptions, BaseDataSet TimesheetRecordset, ref DataTable TimesheetDataTable, ArrayList PeriodColumnNames)
        {
            bool bProjectPermission = true;
            bool bProjectTaskPermission = true;

            string       sUserId        = DisplayOptions.GetFilteredUserId(GlobalVars.UserLogin);
            UserSet      oFilteredUser  = GetUserSet(sUserId);
            if (oFilteredUser == null && GlobalVars.UserLogin != null)
            {
                oFilteredUser = GetUserSet(GlobalVars.UserLogin.sUserId);
            }
            if (oFilteredUser != null)
            {
                bProjectPermission = oFilteredUser.HasRight(UserSet.UR_PR_NONE);
                bProjectTaskPermission = oFilteredUser.HasRight(UserSet.UR_PT_NONE);
            }
            List<string> TimesheetProjectIds = new List<string>();
            if (TimesheetRecordset != null)
            {
                TimesheetProjectIds = TimesheetRecordset.GetAllProjectIds();
            }

            // show no projects only if the user has permissions to, or if the filter has at least one project id filter is blank or 
            // if the the filtered project is the "No Project", else:
            // show no projects filtered project ids or no projects if doesn't have permission...
            string       sFilterUserProjects = DisplayOptions.GetFilterValue("Projects");
            string       sFilterUserFavorites = DisplayOptions.GetFilterValue("Favorites-Projects");
            bool         bProjectTasksOnly = !string.IsNullOrEmpty(sFilterUserProjects) || !string.IsNullOrEmpty(sFilterUserFavorites);
            {
                DataTable   ProjectDataTable = null;
                ProjectSet  oProjectSet     = new ProjectSet(GlobalVars);
                if (bProjectTaskPermission)
                {
                    oProjectSet.QueryTimesheetProjects(DisplayOptions, TimesheetRecordset);     // filled all projects in current selected filterset period 
                }
                else
                {
                    List<string> sAllProjectIdsWithProjectTasks = GetAllProjectIds(GlobalVars.AllProjectTasksTable);
                    oProjectSet.QueryTimesheetProjects(DisplayOptions, sAllProjectIdsWithProjectTasks, TimesheetRecordset);     // filled only project in current selected filterset period that have project tasks
                }
                ProjectDataTable = oProjectSet.Tables[oProjectSet.sDbTable];
                if (ProjectDataTable == null || ProjectDataTable.Rows == null)
                {
                    return;
                }

                bool bHasNoAssocProjects = TimesheetHasNonProjectHours(TimesheetDataTable);
                if ((!bProjectTasksOnly && bProjectPermission) || bHasNoAssocProjects)     // add fake project row for timesheets with no associated project (which may have timesheet activities)
                {
                    DataRow NoProjectRow = ProjectDataTable.NewRow();
                    NoProjectRow["GUID"] = NO_GUID + NextNoGuidId++;
                    NoProjectRow["Name"] = "No Project";
                    ProjectDataTable.Rows.Add(NoProjectRow);
                }

                List<string>    aNotAvailableProjectIds = new List<string>();
                if (GlobalVars.UserLogin != null)
                {
                    OrgObjectSet    oOrgObjectSet = new OrgObjectSet(GlobalVars);
                    aNotAvailableProjectIds = oOrgObjectSet.QueryProjectsNotVisibleToUser(sUserId);
                }
                if (aNotAvailableProjectIds != null && aNotAvailableProjectIds.Count > 0)
                {
                    // projects that already have timesheet entries stay available
                    aNotAvailableProjectIds = aNotAvailableProjectIds.Except(TimesheetProjectIds).ToList();
                }

                // Sort projects by client when grouping is enabled - otherwise keep natural order from results
                int  nParentLevel = 0;
                if (DisplayOptions.GroupBy == (int)GroupByMode.ClientProjectSubproject)
                {
                    Dictionary<string, List<DataRow>> ProjectRowsByClient = new Dictionary<string, List<DataRow>>(StringComparer.OrdinalIgnoreCase);
                    List<string> ClientOrder = new List<string>();

                    foreach (DataRow ProjectRow in ProjectDataTable.Rows)
                    {
                        ProjectSet oRowProjectSet = GetProjectSet(ProjectRow["GUID"].ToString());
                        string sClientKey = oRowProjectSet?.GetClientId() ?? "";
                        if (!ProjectRowsByClient.TryGetValue(sClientKey, out List<DataRow> ClientProjectRows))
                        {
                            ClientProjectRows = new List<DataRow>();
                            ProjectRowsByClient[sClientKey] = ClientProjectRows;
                            ClientOrder.Add(sClientKey);
                        }
                        ClientProjectRows.Add(ProjectRow);
                    }

                    ClientSet ClientTypePrototype = new ClientSet(GlobalVars);

                    foreach (string sClientId in ClientOrder
                        .OrderBy(id => GetGroupSortName(GetClientSet(id), id, "No Client", "[Unknown client] "), StringComparer.OrdinalIgnoreCase)
                        .ThenBy(id => id, StringComparer.OrdinalIgnoreCase))
                    {
                        ClientSet TimesheetClientSet = GetClientSet(sClientId);
                        AddTimesheetClientRow(TimesheetClientSet, ClientTypePrototype, sClientId, nParentLevel, ref TimesheetDataTable);

                        foreach (DataRow ProjectRow in ProjectRowsByClient[sClientId])
                        {
                            AddTimesheetProjectRow(DisplayOptions, TimesheetRecordset, ProjectRow, aNotAvailableProjectIds, nParentLevel + 1,
                                ref TimesheetDataTable, PeriodColumnNames);
                        }
                    }
                }
                else
                {
                    foreach (DataRow ProjectRow in ProjectDataTable.Rows)
                    {
                        AddTimesheetProjectRow(DisplayOptions, TimesheetRecordset, ProjectRow, aNotAvailableProjectIds, nParentLevel,
                            ref TimesheetDataTable, PeriodColumnNames);
                    }
                }
            }

            AddTimeOffTimesheetRows(DisplayOptions, TimesheetRecordset, ref TimesheetDataTable, PeriodColumnNames);
        }

        //------------------------------------------------------------------------
        //  AddTimesheetClientRow
        //------------------------------------------------------------------------
        void AddTimesheetClientRow(ClientSet TimesheetClientSet, ClientSet ClientTypePrototype, string sClientId, int nLevel, ref DataTable TimesheetDataTable)
        {
            ClientSet  oClient = TimesheetClientSet ?? ClientTypePrototype;
            string     sName = "No Client";
            string     sColor = "";

            if (TimesheetClientSet != null)
            {
                sName = TimesheetClientSet.GetName();
                sColor = TimesheetClientSet.GetObjectColorAsString();
            }
            else if (!string.IsNullOrEmpty(sClientId))
            {
                sName = "[Unknown client] " + sClientId;
            }

            DataRow oClientRow = TimesheetDataTable.NewRow();
            oClientRow["GUID"]           = sClientId ?? "";
            oClientRow["Name"]           = sName;
            oClientRow["Summary"]        = "1";
            oClientRow[COL_GROUP]        = true;
            oClientRow[COL_LEVEL]        = nLevel.ToString();
            oClientRow[COL_ROWHEIGHTMULT] = BaseDataSet.ROWHEIGHTMULT;
            oClientRow[COL_ROWBKCOLOR]   = sColor;
            oClientRow[COL_DBTABLE]      = "Clients";
            oClientRow[COL_IMAGENAME]    = oClient.GetImageName();
            TimesheetDataTable.Rows.Add(oClientRow);
        }

        //------------------------------------------------------------------------
        //  AddTimesheetProjectRow
        //------------------------------------------------------------------------
        void AddTimesheetProjectRow(TimesheetGridDisplayOptions DisplayOptions, BaseDataSet TimesheetRecordset, DataRow ProjectRow, List<string> NotAvailableProjectIds, int nLevel,
            ref DataTable TimesheetDataTable, ArrayList PeriodColumnNames)
        {
            string   sGuid  = ProjectRow["GUID"].ToString();
            string   sName  = ProjectRow["Name"].ToString();
            string   sUserId = DisplayOptions.GetFilteredUserId(GlobalVars.UserLogin);
            string   sColor = ProjectRow["Color"].ToString();
            ProjectSet  oProjectSet = GetProjectSet(sGuid);
            if (oProjectSet == null)
            {
                oProjectSet = new ProjectSet(GlobalVars);
            }
                    
            // create new row for every project with ptidx's now
            if (NotAvailableProjectIds.IndexOf(sGuid) >= 0)     // check if the user is allowed to see this project, if not say so
            {
                // check if this user has tasks - even public projects can generates "ghost timesheet entries"
                TaskSet oTaskSet = new TaskSet(GlobalVars);
                double dTotalHours = oTaskSet.QueryTotalByDbColumn("Tasks.Duration", DisplayOptions.TimesheetStartDate, DisplayOptions.TimesheetEndDate, sUserId, sGuid);
                if (dTotalHours == 0.0)
                {
                    return;
                }
            }

            DataRow Row = TimesheetDataTable.NewRow();
            Row["GUID"]      = sGuid;
            Row["Name"]      = sName;
            Row["Summary"]   = "1";
            Row[COL_GROUP]   = true;
            Row[COL_LEVEL]   = nLevel.ToString();
            Row[COL_ROWHEIGHTMULT] = BaseDataSet.ROWHEIGHTMULT;
            Row[COL_ROWBKCOLOR] = sColor;
            Row[COL_DBTABLE] = "Projects";
            Row[COL_IMAGENAME] = oProjectSet.GetImageName();
            TimesheetDataTable.Rows.Add(Row);

            int nRowsAdded = 0;
            if (DisplayOptions.bIncludeTimelogs)
            {
                int nNonProjectRowsAdded = 0;
                AddTimesheetNonProjectTaskRows(DisplayOptions, TimesheetRecordset, Row, ProjectRow, nLevel + 1, ref TimesheetDataTable, PeriodColumnNames, out nNonProjectRowsAdded);

                int nProjectRowsAdded = 0;
                AddTimesheetProjectTaskRows(DisplayOptions, TimesheetRecordset, Row, ProjectRow, nLevel + 1, ref TimesheetDataTable, PeriodColumnNames, out nProjectRowsAdded);
                nRowsAdded += nNonProjectRowsAdded;
                nRowsAdded += nProjectRowsAdded;
            }
        }

        //------------------------------------------------------------------------
        //  AddTimesheetNonProjectTaskRows
        //------------------------------------------------------------------------
        void AddTimesheetNonProjectTaskRows(TimesheetGridDisplayOptions DisplayOptions, BaseDataSet TimesheetRecordset, DataRow TimesheetProjectRow, DataRow ProjectRow, int nLevel, ref DataTable TimesheetDataTable, ArrayList PeriodColumnNames, out int nRowsAdded)
        {
            nRowsAdded = 0;
            string sProjectId = ProjectRow["GUID"].ToString();
            bool bNoProject = ProjectRow["Name"].ToString() == "No Project";
            if (sProjectId.Contains(NO_GUID))
            {
                bNoProject = true;
            }

            BaseDataSet TimesheetDataTableRecordset = GetDataTableRecordset(TimesheetDataTable);
            if (TimesheetDataTableRecordset == null)
            {
                return;
            }
           
            DataTable TimesheetTable = TimesheetDataTableRecordset.Tables[TimesheetDataTableRecordset.sDbTable];           // timesheetset.sDbTable may not be the tablename so don't use it in this case...
            if (TimesheetTable == null)
            {
                return;
            }

            if (!bNoProject)
            {
                ProjectSet oProjectSet = GetProjectSet(sProjectId);
                if (oProjectSet == null)
                {
                    return;
                }
                if (!oProjectSet.QueryHasProjectTasks())
                {
                    // update the totals row for this project
                    CalcProjectTaskTimesheetRowValues(DisplayOptions, ref TimesheetDataTable, "", sProjectId, "", "NULL", "", TimesheetProjectRow);
                    return;
                }
            }

            string        sWhere  = "ProjectId ='" + sProjectId.Replace("'", "''") + "'";
            if (string.IsNullOrEmpty(sProjectId) || bNoProject)
            {
                sWhere = "(ProjectId IS NULL OR ProjectId = '')";
            }
            string        sFilter = sWhere + " AND (ProjectTaskId IS NULL OR ProjectTaskId = '')";
           DataRow[]      FilteredRows = TimesheetTable.Select(sFilter);
            if ((FilteredRows != null && FilteredRows.Length > 0) || bNoProject)
            {
                DataRow ProjectTaskRow = TimesheetDataTable.NewRow();

                // add an extra backing store 

                ProjectTaskRow["GUID"] = sProjectId + "~NO-PROJECT-TASK-ID";
                ProjectTaskRow["Name"] = "No project task assigned";
                ProjectTaskRow["Summary"] = "0";
                ProjectTaskRow[COL_LEVEL] = nLevel.ToString();
                ProjectTaskRow[COL_IMAGENAME] = Images.RECORD_TIMELOG_ENABLED;
                ProjectTaskRow[COL_DBTABLE] = "Projects";
                TimesheetDataTable.Rows.Add(ProjectTaskRow);
                ++nRowsAdded;

                // update the totals row for this project
                CalcProjectTaskTimesheetRowValues(DisplayOptions, ref TimesheetDataTable, "", sProjectId, "", "NULL", "", ProjectTaskRow);
            }
        }
    }
}
