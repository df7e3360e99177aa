using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using cysafen;

namespace rptdata
{
    public class RptRecordset
    {
        // the owner report
        [IgnoreDataMember] public RptReport Report = null;

        // our query results
        public BaseDataSet Recordset = null;

        // the SQL query string that we build and use to fill this query
        public string sSql;

        public string sWhere;
        public string sFrom;
        public string sSelect;
        public string sOrderBy;
        public string sGroupBy;
        public string sAutoFilterWhere = "";
        public string sAutoFilterText = "";
        public string sAddToWhere = "";

        // our select-clause column names organized by table and column
        private List<string> SelectClauseColumns = new List<string>();

        // our order-by-clause column names organized by table and column
        private List<string> OrderByClauseColumns = new List<string>();

        // our internal lists used to build and query:
        private List<string> Columns = new List<string>();
        private List<string> Sorts = new List<string>();
        private List<string> SortOrders = new List<string>();
        private List<string> DatabaseTables = new List<string>();

        // the main from-clause table. it's very important to remember this!
        public string sMainFromTable = "[NOTABLE]";

        private List<string> GroupByColumns = new List<string>();
        private List<RptReport.FOREACH> GroupByEach = new List<RptReport.FOREACH>();
        private List<string> SumColumns = new List<string>();

        public RptRecordset()
        {
        }

        public void Query()
        {
            // ok, our recordset and its info are set, ask the db to load it
            Recordset = new BaseDataSet(Report.GlobalVars);
            Recordset.GlobalVars = Report.GlobalVars;
            BuildSQLString();                       // build our query string
            CollectDatabaseTables();                // collecting the list of db tables will be useful for later functions
            Recordset.QuerySql(sSql);               // query the db
        }

        public void BuildSQLString()
        {
            // get column names first so we can extract table names later
            BuildColumnList();

            // build the select clause
            BuildSelectString();

            // build the from string, which includes the main table and any joins
            BuildFromString();

            // start with the default where for this report type (usually blank)
            BuildDefaultWhere();

            // build the where clause from the default fields edited by the user
            BuildWhereString();

            // build the order by clause 
            BuildOrderByString();

            // build the group by clause
            BuildGroupByString();

            if (!string.IsNullOrEmpty(sWhere)) sWhere = "\r\n" + sWhere;
            if (!string.IsNullOrEmpty(sOrderBy)) sOrderBy = "\r\n" + sOrderBy;
            if (!string.IsNullOrEmpty(sGroupBy)) sGroupBy = "\r\n" + sGroupBy;
            sSql = sSelect + "\r\n" + sFrom + sWhere + sGroupBy + sOrderBy + "\r\n";
        }

        // Databases do not like to retain any sort order not containing a column in the group-by clause.
        // For example, this will throw errors nearly all databases: select * from x group by a order by z
        // As a result, we must 1) make sure that exactly the same thing in our group-by clauses gets into
        // our select clause and 2) apply that same select clause to the order by clause.
        // this functions gathers the columns so the subsequent functions can use them.

        // Build a list of the needed columns for our recordset
        public void BuildColumnList()
        {
            // get our section columns
            Columns = new List<string>();
            Sorts = new List<string>();
            SortOrders = new List<string>();

            int ItemCount = Report.Sections.Count;

            for (int iSection = 0; iSection < ItemCount; iSection++)
            {
                RptSection rptSection = Report.Sections[iSection];

                int iRptItemCount = rptSection.Items.Count;

                for (int iRptItemIndex = 0; iRptItemIndex < iRptItemCount; iRptItemIndex++)
                {
                    RptObject rptItem = rptSection.Items[iRptItemIndex];

                    if (rptItem is RptField)
                    {
                        RptField rptField = (RptField) rptItem;
                        string sFullColumn = rptField.sFullColumn;

                        // if this column isn't already in the list, add it
                        if (Columns.IndexOf(sFullColumn) < 0 && !string.IsNullOrEmpty(sFullColumn))
                            Columns.Add(sFullColumn);
                    }
                }
            }

            // check whether we need to add any computed columns from final scripts
            CheckAddScriptFieldsToRecordset();

            // get group header columns for grouping/sorting
            for (int iSectionIndex = 0; iSectionIndex < ItemCount; iSectionIndex++)
            {
                RptSection rptSection = Report.Sections[iSectionIndex];

                if (rptSection.nType == RptSection.RPT_SECTION_TYPE.SCT_HDR_GROUP)
                {
                    string sFullColumn = rptSection.sFullColumn;
                    string sOrderBy = rptSection.sOrderBy;

                    if (string.IsNullOrEmpty(sFullColumn) && string.IsNullOrEmpty(sOrderBy)) continue;

                    if (Columns.IndexOf(sFullColumn) < 0) Columns.Add(sFullColumn);
                    bool bSortAscending = rptSection.bSortAscending;

                    if (string.IsNullOrEmpty(sOrderBy))
                    {
                        if (Sorts.IndexOf(sFullColumn) < 0) AddSort(sFullColumn, bSortAscending ? "ASC" : "DESC");
                    }
                    else
                    {
                        Sorts.Add(sOrderBy);
                        SortOrders.Add(bSortAscending ? "ASC" : "DESC");
                    }
                }
            }

            // Get our sort columns

            int iSortCount = Report.Sorts.Count;

            for (int iSortIndex = 0; iSortIndex < iSortCount; iSortIndex++)
            {
                string sSortColumn = Report.Sorts[iSortIndex];
                if (Sorts.IndexOf(sSortColumn) < 0) AddSort(sSortColumn, Report.SortOrders[iSortIndex]);
            }

            // get columns in tags in our section subreport SQL
            ExtractColumnsFromSectionSQLTags();

            // get columns in tags in our subreport items SQL
            ExtractColumnsFromSubreportSQLTags();
        }

        private void AddSort(string sColumn, string sOrder)
        {
            if (string.IsNullOrEmpty(sColumn)) return;        // ignore it if blank

            // make sure this column is part of our report
            if (Columns.IndexOf(sColumn) < 0) return;

            // add the column
            Sorts.Add(sColumn);
            SortOrders.Add(sOrder);
        }

        // add the script fields to our recordset so we can build a query

        private void CheckAddScriptFieldsToRecordset()
        {
            // refresh our list of variables
            Report.RefreshVariableList();

            // ok, for each variable, make sure it's in our columns (usually will be), and 
            // add it as a column to pull from the database.
            int ItemCount = Report.FieldNames.Count;

            for (int iItemIndex = 0; iItemIndex < ItemCount; iItemIndex++)
            {
                string sColumn = Report.FieldNames[iItemIndex];
                if (Columns.IndexOf(sColumn) < 0) Columns.Add(sColumn);
            }
        }

        private void ExtractColumnsFromSectionSQLTags()
        {
            int ItemCount = Report.Sections.Count;

            for (int iItemIndex = 0; iItemIndex < ItemCount; iItemIndex++)
            {
                RptSection rptSection = Report.Sections[iItemIndex];
                string sSubSQL = rptSection.sSubreportSQL;

                if (string.IsNullOrEmpty(sSubSQL)) continue;

                ExtractColumnsFromSQLTags(sSubSQL);
            }
        }

        private void ExtractColumnsFromSubreportSQLTags()
        {
            int ItemCount = Report.Items.Count;

            for (int iItemIndex = 0; iItemIndex < ItemCount; iItemIndex++)
            {
                RptObject rptItem = Report.Items[iItemIndex];

                if (rptItem is RptSubreport)
                {
                    RptSubreport rptSubreport = (RptSubreport) rptItem;
                    string sSubSQL = rptSubreport.sSubreportSQL;

                    if (string.IsNullOrEmpty(sSubSQL)) continue;

                    ExtractColumnsFromSQLTags(sSubSQL);
                }
            }
        }

        private void ExtractColumnsFromSQLTags(string sSubSQL)
        {
            int iCheck = sSubSQL.IndexOf("##", 0);

            while (iCheck >= 0)
            {
                int iCheck2 = sSubSQL.IndexOf("##", iCheck + 2);
                if (iCheck2 >= 0)
                {
                    string sColumn = sSubSQL.Substring(iCheck + 2, iCheck2 - iCheck - 2);
                    if (Columns.IndexOf(sColumn) < 0) Columns.Add(sColumn);
                }
                else
                    break;

                iCheck = sSubSQL.IndexOf("##", iCheck2 + 2);
            }
        }

        // Build the select statement
        public void BuildSelectString()
        {
            sSelect = "SELECT ";
            bool bCommaNeeded = false;

            SelectClauseColumns = new List<string>();

            int ItemCount = Columns.Count;

            for (int iItemIndex = 0; iItemIndex < ItemCount; iItemIndex++)
            {
                string sColumns = Columns[iItemIndex];
                if (string.IsNullOrEmpty(sColumns)) continue;

                string sTableOnly = "[NOTABLE]";
                string sColumnOnly = "[NOCOLUMN]";

                // we need a local recordset to build the group-by column sql
                BaseDataSet ds = new BaseDataSet(Report.GlobalVars);
                BaseDataSet.SplitTableAndColumn(sColumns, ref sTableOnly, ref sColumnOnly);
                string sNotation = sTableOnly + "." + sColumnOnly;

                if (bCommaNeeded) sSelect += ",";
                sSelect += "\r\n    ";

                // Check for a group by each operator that changes how we query this column
                if (IsGroupByColumn(sNotation))
                {
                    string sAlias = "";
                    string sQuerySql = "";
                    ds.GetGroupByColumnSql(sNotation, ref sQuerySql, ref sAlias, (int) GetGroupByEach(sNotation));
                    sSelect += sQuerySql + " AS [" + sAlias + "]";
                    SelectClauseColumns.Add(sQuerySql);
                }
                else if (IsSumColumn(sNotation))
                {
                    string sAlias = "";
                    string sQuerySql = "";
                    BaseDataSet.GetSumColumnSql(sNotation, ref sAlias, ref sQuerySql);
                    sSelect += sQuerySql + " AS [" + sAlias + "]";
                    SelectClauseColumns.Add(sQuerySql);
                }
                else
                {
                    sSelect += "[" + sTableOnly + "].[" + sColumnOnly + "] AS '" +
                               BaseDataSet.SelectAsFromTableColumn(sTableOnly, sColumnOnly) + "'";
                    SelectClauseColumns.Add("[" + sTableOnly + "].[" + sColumnOnly + "]");
                }

                bCommaNeeded = true;
            }

            // Get any sort columns, add column to the select statement
            int iSortCount = Sorts.Count;

            for (int iSortIndex = 0; iSortIndex < iSortCount; iSortIndex++)
            {
                string sKey = Sorts[iSortIndex];

                // check whether this controls a section group
                RptSection rptSection = Report.FindSectionByCustomOrderBy(sKey);

                bool bCustomOrderBySection = rptSection != null;

                if (bCustomOrderBySection)
                    // custom sort for this group
                    sKey = rptSection.sFullColumn;

                int iDot = sKey.IndexOf(".");
                if (iDot < 0) continue;

                string sTableOnly = "";
                string sColumnOnly = "";

                BaseDataSet.SplitTableAndColumn(sKey, ref sTableOnly, ref sColumnOnly);
                BaseDataSet.StripParentheses(ref sTableOnly);
                BaseDataSet.StripParentheses(ref sColumnOnly);

                string sColumnOnly2 = "[" + sTableOnly + "].[" + sColumnOnly + "]";

                // ok, if our sort column isn't part of the select statement, add it
                if (SelectClauseColumns.IndexOf(sColumnOnly2) < 0)
                {
                    if (bCommaNeeded) sSelect += ",";
                    sSelect += "\r\n    [" + sTableOnly + "].[" + sColumnOnly + "]";
                    SelectClauseColumns.Add(sColumnOnly2);
                    bCommaNeeded = true;
                }
            }

            if (!bCommaNeeded)
            {
                // there are no sections. Manually create a statement that gets everything.

                sSelect = "SELECT *";

                // for joins we should generate a select statement that also joins in those tables - we need to check for that

                int iRptJoinCount = Report.Joins.Count;
                for (int iRptJoinIndex = 0; iRptJoinIndex < iRptJoinCount; iRptJoinIndex++)
                {
                    RptJoin rptJoin = Report.Joins[iRptJoinIndex];

                    string sTableOnlyFrom = "[NOTABLE]", sColumnOnlyFrom = "[NOCOLUMN]";
                    string sTableOnlyTo = "[NOTABLE]", sColumnOnlyTo = "[NOCOLUMN]";

                    string sColumnFrom = rptJoin.sColumnFrom;
                    string sColumnTo = rptJoin.sColumnTo;

                    BaseDataSet.SplitTableAndColumn(sColumnFrom, ref sTableOnlyFrom, ref sColumnOnlyFrom);
                    BaseDataSet.SplitTableAndColumn(sColumnTo, ref sTableOnlyTo, ref sColumnOnlyTo);

                    string sBaseColumnNameFrom = sTableOnlyFrom + "." + sColumnOnlyFrom;
                    string sBaseColumnNameTo = sTableOnlyTo + "." + sColumnOnlyTo;

                    // we're going to select everything, and also select every column of each joined table
                    // if OUR TABLE TO is Person, change it to Person.*

                    sSelect += ", ";
                    sSelect += sTableOnlyTo += ".*";
                }
            }
        }

        // Build our from string and our to tables
        public void BuildFromString()
        {
            sFrom = "FROM ";
            sMainFromTable = "[NOTABLE]";

            int ItemCount = Report.Joins.Count;

            if (ItemCount > 0)
            {
                for (int iItemIndex = 0; iItemIndex < ItemCount; iItemIndex++)
                {
                    RptJoin rptJoin = Report.Joins[iItemIndex];

                    string sTableOnlyFrom = "[NOTABLE]";
                    string sColumnOnlyFrom = "[NOCOLUMN]";
                    string sTableOnlyTo = "[NOTABLE]";
                    string sColumnOnlyTo = "[NOCOLUMN]";

                    string sColumnFrom = rptJoin.sColumnFrom;
                    string sColumnTo = rptJoin.sColumnTo;

                    BaseDataSet.SplitTableAndColumn(sColumnFrom, ref sTableOnlyFrom, ref sColumnOnlyFrom);
                    BaseDataSet.SplitTableAndColumn(sColumnTo, ref sTableOnlyTo, ref sColumnOnlyTo);

                    string sBaseColumnNameFrom = sTableOnlyFrom + "." + sColumnOnlyFrom;
                    string sBaseColumnNameTo = sTableOnlyTo + "." + sColumnOnlyTo;

                    if (iItemIndex == 0)
                    {
                        sFrom += "\r\n    ";
                        for (int iFromIndex = 1; iFromIndex < ItemCount; iFromIndex++) sFrom += "(";
                        sFrom += " [" + sTableOnlyFrom + "]";
                        sMainFromTable = sTableOnlyFrom;
                    }

                    sFrom += "\r\n    LEFT OUTER JOIN [" + sTableOnlyTo + "] ON";
                    sFrom += "\r\n        ([" + sTableOnlyFrom + "].[" + sColumnOnlyFrom + "] = [" + sTableOnlyTo + "].[" +
                             sColumnOnlyTo + "])";

                    if (iItemIndex < ItemCount - 1) sFrom += " )";
                }
            }
            else
            {
                if (Columns != null && Columns.Count > 0)
                {
                    // for just one table, add that table, even though there are no joins

                    string sColumns = Columns[0];
                    string sTableOnly = "[NOTABLE]";
                    string sColumnOnly = "[NOCOLUMN]";

                    BaseDataSet.SplitTableAndColumn(sColumns, ref sTableOnly, ref sColumnOnly);
                    BaseDataSet.StripParentheses(ref sTableOnly);
                    BaseDataSet.StripParentheses(ref sColumnOnly);

                    sFrom += "\r\n    [" + sTableOnly + "]";
                    sMainFromTable = sTableOnly;
                }
            }
        }

        // Build our where clause in this order:

        // The where built from the report display options, or else the auto-filter for the main table

        // User filter

        // User database where

        // addto where (always set last)

        public void BuildWhereString()
        {
            sWhere = BuildRecordsetWhereClauseFromTable(Report.ReportDisplayOptions);

            if (!string.IsNullOrEmpty(sWhere))
            {
                // combine with the user filter
                if (!string.IsNullOrEmpty(Report.sUserFilter)) 
                    sWhere = "(" + sWhere + ") AND \r\n    ";

                sWhere += Report.sUserFilter;
                
                if ((!string.IsNullOrEmpty(sWhere)) && (!string.IsNullOrEmpty(Report.sUserDatabaseWhereSQL))) sWhere = "(" + sWhere + ") AND \r\n    ";
                sWhere += Report.sUserDatabaseWhereSQL;

                // the current user id replaces the CURRENTUSERID tag
                string sCurrentUserId = "NOCURRENTUSERID";
                if ((Report.GlobalVars.UserLogin != null) && !string.IsNullOrEmpty(Report.GlobalVars.UserLogin.sUserId)) sCurrentUserId = Report.GlobalVars.UserLogin.sUserId;

                // this where can be added by child reports, and can not be edited by the user
                if (!string.IsNullOrEmpty(sAddToWhere))
                {
                    if (!string.IsNullOrEmpty(sWhere)) sWhere = "(" + sWhere + ") AND \r\n    ";
                    sWhere = sWhere + "(" + sAddToWhere + ")";
                }

                sWhere = sWhere.Replace("CURRENTUSERID", sCurrentUserId);
                sWhere = "WHERE\r\n    " + sWhere;
            }
            else
            {
                // no where from the display options, so we look for an autofilter.

                // the autofilter is set in BuildDefaultWhere, which is called right after we build our from clause

                if (!string.IsNullOrEmpty(sAutoFilterWhere))
                {
                    // there is an auto-filter and there are no user filters  
                    if (string.IsNullOrEmpty(Report.sUserFilter)) sWhere = sAutoFilterWhere;
                    Report.ReportDisplayOptions.sAutoFilter = sAutoFilterText;
                }

                // if we have an autofilterwhere, add "and" to add to signify we need to add the user where

                if (!string.IsNullOrEmpty(sWhere) && !string.IsNullOrEmpty(Report.sUserFilter)) sWhere = "(" + sWhere + ") AND \r\n    ";
                sWhere += Report.sUserFilter;


                if ((!string.IsNullOrEmpty(sWhere)) && (!string.IsNullOrEmpty(Report.sUserDatabaseWhereSQL))) sWhere = "(" + sWhere + ") AND \r\n    ";
                sWhere += Report.sUserDatabaseWhereSQL;

                // this where can be added by child reports, and can not be edited by the user
                if (!string.IsNullOrEmpty(sAddToWhere))
                {
                    if (!string.IsNullOrEmpty(sWhere)) sWhere = "(" + sWhere + ") AND \r\n    ";
                    sWhere = sWhere + "(" + sAddToWhere + ")";
                }

                sWhere = sWhere.Replace("CURRENTUSERID", Report.GlobalVars.UserLogin.sUserId);

                if (!string.IsNullOrEmpty(sWhere)) sWhere = "WHERE\r\n    " + sWhere;
            }
        }

        // build our order by

        public void BuildOrderByString()
        {
            sOrderBy = "";

            OrderByClauseColumns = new List<string>();

            if (Sorts.Count == 0 && GroupByColumns.Count == 0 && SumColumns.Count == 0) return;

            sOrderBy = "ORDER BY ";

            int ItemCount = Sorts.Count;

            for (int iItemIndex = 0; iItemIndex < ItemCount; iItemIndex++)
            {
                string sKey = Sorts[iItemIndex];
                string sOrder = SortOrders[iItemIndex];

                int iDot = sKey.IndexOf(".");

                if (iDot >= 0)
                {
                    string sTableOnly = "[NOTABLE]";
                    string sColumnOnly = "[NOCOLUMN]";

                    BaseDataSet.SplitTableAndColumn(sKey, ref sTableOnly, ref sColumnOnly);
                    BaseDataSet.StripParentheses(ref sTableOnly);
                    BaseDataSet.StripParentheses(ref sColumnOnly);

                    if (iItemIndex > 0) sOrderBy += ",";

                    // detect custom by-day operator, which requires different query syntax
                    RptSection rptSection = Report.FindSectionByColumn(sKey);
                    RptSection rptCustomOrderBySection = Report.FindSectionByCustomOrderBy(sKey);

                    bool bCustomGroupByDay = rptSection != null && rptSection.nGroupEach == RptReport.FOREACH.DAY;
                    bool bCustomOrderBy = rptSection == null && rptCustomOrderBySection != null;

                    if (Recordset.GlobalVars.bMsAccess) bCustomGroupByDay = false;

                    if (bCustomGroupByDay)
                    {
                        // Convert date to YYYY-MM-DD even though requesting column with a timestamp
                        sOrderBy += "\r\n    Convert(date, [" + sTableOnly + "].[" + sColumnOnly + "], 120)";
                        if (!string.IsNullOrEmpty(sOrder)) sOrderBy += " " + sOrder;
                        OrderByClauseColumns.Add("[" + sTableOnly + "].[" + sColumnOnly + "]");
                    }
                    else if (bCustomOrderBy)
                    {
                        // custom order by of a group section
                        sOrderBy += "\r\n    " + sKey;
                        OrderByClauseColumns.Add(sKey);
                        if (!string.IsNullOrEmpty(sOrder)) sOrderBy += " " + sOrder;
                    }
                    else
                    {
                        sOrderBy += "\r\n    [" + sTableOnly + "].[" + sColumnOnly + "]";
                        OrderByClauseColumns.Add("[" + sTableOnly + "].[" + sColumnOnly + "]");
                        if (!string.IsNullOrEmpty(sOrder)) sOrderBy += " " + sOrder;
                    }
                }
                else
                {
                    // fake table.column: allow user-controlled sorts by odd things like "1 Desc"
                    if (iItemIndex > 0) sOrderBy += ",";
                    sOrderBy += "\r\n    " + sKey;
                    OrderByClauseColumns.Add(sKey);
                    if (!string.IsNullOrEmpty(sOrder)) sOrderBy += " " + sOrder;
                }
            }

            // VERY important: all non-sum columns (i.e. the reason for the group by clause) must be in the order by clause.
            // let's add all of the non-sum select clause columns to the order-by clause


            if (GroupByColumns.Count > 0 || SumColumns.Count > 0)
            {
                bool bCommaNeeded = ItemCount > 0;

                foreach (string sColumn in SelectClauseColumns)
                {
                    if (OrderByClauseColumns.IndexOf(sColumn) >= 0)
                        // for each column already in the order-by, skip
                        continue;

                    if (sColumn.IndexOf("SUM") >= 0) // do not sort by sum
                        continue;

                    if (bCommaNeeded) sOrderBy += ",";
                    sOrderBy += "\r\n    ";
                    sOrderBy += sColumn;
                    bCommaNeeded = true;
                }
            }
        }

        // Build our group by clause, but only if we have group-by or sum columns.

        public void BuildGroupByString()
        {
            sGroupBy = "";

            // it's vital that the select statement was created before create our group by statement!

            if (SelectClauseColumns == null || SelectClauseColumns.Count == 0 || (GroupByColumns.Count == 0 && SumColumns.Count == 0)) return;

            sGroupBy = "GROUP BY ";
            bool bCommaNeeded = false;

            foreach (string sSelectColumn in SelectClauseColumns)
            {
                if (sSelectColumn.IndexOf("SUM") >= 0) continue;

                if (bCommaNeeded) sGroupBy += ",";
                sGroupBy += "\r\n    ";
                sGroupBy += sSelectColumn;
                bCommaNeeded = true;
            }
        }

        // build the default where string that we start with, which we'll add to. This is not returned so do it all in this function

        private void BuildDefaultWhere()
        {
            sAutoFilterWhere = ""; // init!

            DayOfWeek WeekStart = Report.GlobalVars.UserLogin.WeekStart;

            // if we're a time sheet know to default to the last 30 days:

            if (sMainFromTable.ToLower() == "tasks")
            {
                int iLastDays = 30;

                // NOTE: ensure that the sAutoFilterWhere and the GetWhereDateColumnName() are the same!!!
                sAutoFilterWhere = "Tasks.StartTime >= " +
                                   Globals.BuildSQLQueryDateString(Report.GlobalVars,
                                       Globals.LastDays(iLastDays), true) + " AND Tasks.StartTime < " +
                                   Globals.BuildSQLQueryDateString(Report.GlobalVars, Globals.NextWeek(WeekStart), true);
                sAutoFilterText = "Start > " + Globals.LastDays(iLastDays).ToShortDateString();

                if (string.IsNullOrEmpty(Report.sDisplayUserFilter))
                    Report.sDisplayUserFilter = "Default filter: Last " + iLastDays.ToString() + " days";
            }

            // if we're an expense report default to the last 30 days:

            if (sMainFromTable.ToLower() == "expenses")
            {
                int iLastDays = 30;

                // NOTE: ensure that the sAutoFilterWhere and the GetWhereDateColumnName() are the same!!!
                sAutoFilterWhere = "Expenses.StartDate >= " +
                                   Globals.BuildSQLQueryDateString(Report.GlobalVars,
                                       Globals.LastDays(iLastDays), true) + " AND Expenses.StartDate < " +
                                   Globals.BuildSQLQueryDateString(Report.GlobalVars, Globals.NextWeek(WeekStart), true);
                sAutoFilterText = "Start > " + Globals.LastDays(iLastDays).ToShortDateString();

                if (string.IsNullOrEmpty(Report.sDisplayUserFilter))
                    Report.sDisplayUserFilter = "Default filter: Last " + iLastDays.ToString() + " days";
            }


            // if we're project tasks we'll default from the start of this calendar month to the next 90 days:

            if (sMainFromTable.ToLower() == "projecttasks")
            {
                int iNextDays = 90;

                // NOTE: ensure that the sAutoFilterWhere and the GetWhereDateColumnName() are the same!!!
                sAutoFilterWhere = "ProjectTasks.StartDate >= " +
                                   Globals.BuildSQLQueryDateString(Report.GlobalVars,
                                       Globals.ThisMonth(), true) + " AND ProjectTasks.StartDate < " +
                                   Globals.BuildSQLQueryDateString(Report.GlobalVars,
                                       Globals.NextDays(iNextDays), true);
                sAutoFilterText = "Start > " + Globals.ThisMonth().ToShortDateString();

                if (string.IsNullOrEmpty(Report.sDisplayUserFilter))
                    Report.sDisplayUserFilter = "Default filter: Next " + iNextDays.ToString() + " days";
            }

            if (sMainFromTable.ToLower() == "timeoff")
            {
                int iLastDays = 90;

                sAutoFilterWhere = "TimeOff.BeginDate >= " +
                                   Globals.BuildSQLQueryDateString(Report.GlobalVars,
                                       Globals.LastDays(iLastDays), true) + " AND TimeOff.BeginDate < " +
                                   Globals.BuildSQLQueryDateString(Report.GlobalVars, Globals.NextMonth(), true);
                sAutoFilterText = "Start > " + Globals.LastDays(iLastDays).ToShortDateString();

                if (string.IsNullOrEmpty(Report.sDisplayUserFilter))
                    Report.sDisplayUserFilter = "Default filter: Last " + iLastDays.ToString() + " days";
            }
        }

        public string GetWhereDateColumnName()
        {
            // return the default date column to run date filters on
            // this should reflect the autofilter where we add in the function above - the table column we query against when we don't have an user defined where filter to use
            string sChartDateColumnName = sMainFromTable + ".Created";

            if (sMainFromTable.ToLower() == "tasks")
                sChartDateColumnName = "Tasks.StartTime";
            else if (sMainFromTable.ToLower() == "expenses")
                sChartDateColumnName = "Expenses.StartDate";
            else if (sMainFromTable.ToLower() == "projecttasks")
                sChartDateColumnName = "ProjectTasks.StartDate";

            return sChartDateColumnName;
        }

        // Return a where or autofilter as a SQL statement fragment so that we can apply AutoFilter & filtering carryover to our queries
        public string BuildRecordsetWhereClauseFromTable(BaseDisplayOptions DisplayOptions)
        {
            string sWhere = "";

            BaseDataSet rs = new BaseDataSet(Report.GlobalVars).CreateRecordSetFromTable(sMainFromTable);

            if (rs != null)
            {
                sWhere = rs.BuildWhereClause(DisplayOptions);

                // we should also populate the user filter (stored in the report) because we use that to show the user what their filter is
                if (!string.IsNullOrEmpty(sWhere))
                {
                    FilterStatus filterStatus = new FilterStatus(Report.GlobalVars);
                    filterStatus.FillStatus(DisplayOptions);

                    if (!string.IsNullOrEmpty(filterStatus.FilterDetails))
                        Report.sDisplayUserFilter = "Filtered by: " + filterStatus.FilterDetails;
                    else
                        Report.sDisplayUserFilter = "Filtered by: defaults";
                }
            }

            return sWhere;
        }

        public void CollectDatabaseTables()
        {
            // collect the names of every database table that we are dealing with as a list.
            // start by collecting table names from all of our columns
            DatabaseTables = new List<string>();

            string sColumns = "";
            string sTableOnly = "[NOTABLE]";
            string sColumnOnly = "[NOCOLUMN]";

            int ItemCount = Report.Sections.Count;

            for (int iItemIndex = 0; iItemIndex < ItemCount; iItemIndex++)
            {
                RptSection rptSection = Report.Sections[iItemIndex];

                int iRptItemCount = rptSection.Items.Count;

                for (int iRptItemIndex = 0; iRptItemIndex < iRptItemCount; iRptItemIndex++)
                {
                    RptObject rptItem = rptSection.Items[iRptItemIndex];

                    if (rptItem is RptField)
                    {
                        RptField rptField = (RptField) rptItem;

                        sColumns = rptField.sFullColumn;
                        sTableOnly = "[NOTABLE]";
                        sColumnOnly = "[NOCOLUMN]";

                        BaseDataSet.SplitTableAndColumn(sColumns, ref sTableOnly, ref sColumnOnly);

                        if (DatabaseTables.IndexOf(sTableOnly) < 0 && sTableOnly != "[NOTABLE]")
                            DatabaseTables.Add(sTableOnly);
                    }
                }

                // get the group by column, too
                sColumns = rptSection.sFullColumn;
                sTableOnly = "[NOTABLE]";
                sColumnOnly = "[NOCOLUMN]";

                BaseDataSet.SplitTableAndColumn(sColumns, ref sTableOnly, ref sColumnOnly);

                if (DatabaseTables.IndexOf(sTableOnly) < 0 && sTableOnly != "[NOTABLE]")
                    DatabaseTables.Add(sTableOnly);
            }

            // ok, now we also need to make sure that we get all the columns from the joins

            int iRptJoinCount = Report.Joins.Count;
            for (int iRptJoinIndex = 0; iRptJoinIndex < iRptJoinCount; iRptJoinIndex++)
            {
                RptJoin rptJoin = Report.Joins[iRptJoinIndex];

                string sTableOnlyFrom = "[NOTABLE]", sColumnOnlyFrom = "[NOCOLUMN]";
                string sTableOnlyTo = "[NOTABLE]", sColumnOnlyTo = "[NOCOLUMN]";

                string sColumnFrom = rptJoin.sColumnFrom;
                string sColumnTo = rptJoin.sColumnTo;

                BaseDataSet.SplitTableAndColumn(sColumnFrom, ref sTableOnlyFrom, ref sColumnOnlyFrom);
                BaseDataSet.SplitTableAndColumn(sColumnTo, ref sTableOnlyTo, ref sColumnOnlyTo);

                string sBaseColumnNameFrom = sTableOnlyFrom + "." + sColumnOnlyFrom;
                string sBaseColumnNameTo = sTableOnlyTo + "." + sColumnOnlyTo;


                if (DatabaseTables.IndexOf(sTableOnlyFrom) < 0 && sTableOnlyFrom != "[NOTABLE]")
                    DatabaseTables.Add(sTableOnlyFrom);

                if (DatabaseTables.IndexOf(sTableOnlyTo) < 0 && sTableOnlyTo != "[NOTABLE]")
                    DatabaseTables.Add(sTableOnlyTo);
            }
        }

        // clear our group by columns
        public void ClearGroupByColumns()
        {
            GroupByColumns = new List<string>();
            GroupByEach = new List<RptReport.FOREACH>();
        }

        // clear our sum columns
        public void ClearSumColumns()
        {
            SumColumns = new List<string>();
        }

        // add to our group by columns
        public void AddGroupByColumn(string sFullColumn, RptReport.FOREACH nGroupEach)
        {
            if (GroupByColumns.IndexOf(sFullColumn) < 0)
            {
                GroupByColumns.Add(sFullColumn);
                GroupByEach.Add(nGroupEach);
            }
        }

        // add to our sum  columns
        public void AddSumColumn(string sFullColumn)
        {
            if (SumColumns.IndexOf(sFullColumn) < 0) SumColumns.Add(sFullColumn);
        }

        // return true if this column is part of our group by
        public bool IsGroupByColumn(string sFullColumn)
        {
            return GroupByColumns.IndexOf(sFullColumn) >= 0;
        }

        // return true if this column is part of our sum
        public bool IsSumColumn(string sFullColumn)
        {
            return SumColumns.IndexOf(sFullColumn) >= 0;
        }

        // return the value stored for our grouping. Only valid after IsGroupByColumn
        public RptReport.FOREACH GetGroupByEach(string sFullColumn)
        {
            int iIndex = GroupByColumns.IndexOf(sFullColumn);
            if (iIndex < 0) return RptReport.FOREACH.MONTH;

            return GroupByEach[iIndex];
        }

        #region Section and field Editor

        // build the database field lists as tree list items of report fields
        public List<TreeListItem> BuildFieldListItems()
        {
            List<TreeListItem> TreeListItems = new List<TreeListItem>();

            foreach (string sTable in DatabaseTables)
            {
                TreeListItem tliTable = new TreeListItem(sTable, sTable,
                    Images.GetImageStatic(Images.GRID), 0);

                TreeListItems.Add(tliTable);

                List<TreeListItem> TreeListColumns = new List<TreeListItem>();

                List<string> ColumnNames =
                    new BaseDataSet(Report.GlobalVars).QueryColumnNamesByTable(sTable);

                foreach (string sColumn in ColumnNames)
                {
                    RptField rptField = new RptField(Report.GlobalVars);
                    rptField.Report = Report;
                    rptField.sFullColumn = sTable + "." + sColumn;
                    rptField.sTableOnly = sTable;
                    rptField.sColumnOnly = sColumn;

                    TreeListItem tliColumn = new TreeListItem(sColumn, rptField, Images.GetImageStatic(Images.GRID), 1);
                    tliColumn.Parent = tliTable;

                    TreeListColumns.Add(tliColumn);
                }

                TreeListItems.AddRange(TreeListColumns);
            }

            return TreeListItems;
        }

        // build the database field lists as tree list items of report sections
        public List<TreeListItem> BuildSectionListItems()
        {
            List<TreeListItem> TreeListItems = new List<TreeListItem>();

            foreach (string sTable in DatabaseTables)
            {
                TreeListItem tliTable = new TreeListItem(sTable, sTable,
                    Images.GetImageStatic(Images.GRID), 0);

                TreeListItems.Add(tliTable);

                List<TreeListItem> TreeListColumns = new List<TreeListItem>();

                List<string> ColumnNames =
                    new BaseDataSet(Report.GlobalVars).QueryColumnNamesByTable(sTable);

                foreach (string sColumn in ColumnNames)
                {
                    RptSection rptSection = new RptSection(Report.GlobalVars);
                    rptSection.Report = Report;
                    rptSection.sFullColumn = sTable + "." + sColumn;
                    rptSection.sTableOnly = sTable;
                    rptSection.sColumnOnly = sColumn;

                    TreeListItem tliColumn = new TreeListItem(sColumn, rptSection, Images.GetImageStatic(Images.GRID),
                        1);
                    tliColumn.Parent = tliTable;

                    TreeListColumns.Add(tliColumn);
                }

                TreeListItems.AddRange(TreeListColumns);
            }

            return TreeListItems;
        }

        // build the database field lists as tree list items of full column names
        public List<TreeListItem> BuildDatabaseColumnListItems()
        {
            List<TreeListItem> TreeListItems = new List<TreeListItem>();

            foreach (string sTable in DatabaseTables)
            {
                TreeListItem tliTable = new TreeListItem(sTable, sTable,
                    Images.GetImageStatic(Images.GRID), 0);

                TreeListItems.Add(tliTable);

                List<TreeListItem> TreeListColumns = new List<TreeListItem>();

                List<string> ColumnNames =
                    new BaseDataSet(Report.GlobalVars).QueryColumnNamesByTable(sTable);

                foreach (string sColumn in ColumnNames)
                {
                    string sFullColumn = sTable + "." + sColumn;

                    TreeListItem tliColumn = new TreeListItem(sColumn, sFullColumn,
                        Images.GetImageStatic(Images.GRID), 1);
                    tliColumn.Parent = tliTable;

                    tliTable.ChildItems.Add(tliColumn);
                    TreeListColumns.Add(tliColumn);
                }

                TreeListItems.AddRange(TreeListColumns);
            }

            return TreeListItems;
        }

        #endregion
    }
}
