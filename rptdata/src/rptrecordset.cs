/*
 * Builds one SQL SELECT statement from a report's layout and runs it into a BaseDataSet. Query
 * creates the recordset, then BuildSQLString runs the column, select, from, default-where, where,
 * order-by and group-by builders in a fixed order. Each later step reads lists or strings that the
 * earlier ones leave in fields: Columns and Sorts feed SELECT, the joins or Columns[0] give the
 * main table, the main table picks the default filter, and SelectClauseColumns feeds GROUP BY and
 * the extra ORDER BY terms. Grouping and summing columns are registered from outside through
 * AddGroupByColumn and AddSumColumn, and they persist until cleared. After a query, the collected
 * table list drives the tree-item builders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Runtime.Serialization;

using cysafen;


namespace rptdata
{
    /// <summary>
    /// The Recordset class builds the SQL string for querying database records
    /// and performs the queries
    /// </summary>
    public class RptRecordset
    {
        /// <summary>
        /// Excluded from data-contract serialization. It must be assigned before any build or query
        /// method runs, since all of them read sections, joins, sorts or global variables from it.
        /// </summary>
        [IgnoreDataMember]
        public RptReport Report;

        /// <summary>
        /// Replaced with a new instance on every Query. BuildOrderByString reads its GlobalVars, so
        /// it must be set before the SQL is built.
        /// </summary>
        public BaseDataSet Recordset;               //recordset for current report
        /// <summary>
        /// Holds the full statement: select and from, then an optional where, group by and order
        /// by, each starting on its own line.
        /// </summary>
        public string sSql;                         //current sql string
        public string sSelect;
        public string sFrom;
        public string sWhere;
        /// <summary>
        /// BuildDefaultWhere chooses this date filter from the main table. It is used only when the
        /// display options give no where clause and no user filter is set.
        /// </summary>
        public string sAutoFilterWhere = "";
        /// <summary>
        /// Display text for the default filter. It is copied into the report's display options when
        /// the default-filter path is taken.
        /// </summary>
        public string sAutoFilterText = "";
        /// <summary>
        /// ANDed onto whatever where clause is built, and always wrapped in its own parentheses.
        /// </summary>
        public string sAddToWhere = "";             //users can add clauses with a script
        public string sOrderBy;                     //sorts and field order
        public string sGroupBy;                     //group by clauses

        /// <summary>
        /// Holds each select term exactly as written into SELECT, either a bracketed
        /// [table].[column] or a group or sum expression. It is used to skip duplicate sort columns
        /// and to build GROUP BY and the extra ORDER BY terms.
        /// </summary>
        private List<string> SelectClauseColumns = new List<string>();      //keep track of columns including sum and group by clauses
        /// <summary>
        /// Filled by BuildOrderByString so that select terms already sorted on are not appended a
        /// second time.
        /// </summary>
        private List<string> OrderByClauseColumns = new List<string>();     //keep track of order by clauses

        /// <summary>
        /// sorting columns with each setting
        /// This is a flat list of standard columns and
        /// custom sort by clauses
        /// </summary>
        private List<string> Columns = new List<string>();

        /// <summary>
        /// columns or expressions used to sort the query
        /// and the matching sort orders
        /// </summary>
        private List<string> Sorts = new List<string>();
        /// <summary>
        /// Parallel to Sorts: entry i holds the ASC or DESC text for Sorts[i]. An empty entry
        /// leaves the database's default direction.
        /// </summary>
        private List<string> SortOrders = new List<string>();

        /// <summary>
        /// database tables that are used in the report columns
        /// </summary>
        private List<string> DatabaseTables = new List<string>();
        /// <summary>
        /// Set by BuildFromString. "[NOTABLE]" remains when there are no joins and no columns. The
        /// default filter and the date column name are both chosen from this value.
        /// </summary>
        public string sMainFromTable = "[NOTABLE]";

        /// <summary>
        /// collections for group by fields in queries
        /// </summary>
        private List<string> GroupByColumns = new List<string>();
        /// <summary>
        /// Parallel to GroupByColumns: entry i is the grouping period for GroupByColumns[i].
        /// </summary>
        private List<RptReport.FOREACH> GroupByEach = new List<RptReport.FOREACH>();

        /// <summary>
        /// collections for columns that should be summed
        /// </summary>
        private List<string> SumColumns = new List<string>();

        /// <summary>
        /// query the DB and fill the local recordset
        /// </summary>
        public void Query()
        {
            // A fresh recordset per query means no rows from a previous run are kept.
            Recordset = new BaseDataSet(Report.GlobalVars);
            Recordset.GlobalVars = Report.GlobalVars;
            // The SQL is built only after Recordset exists, because the order-by step checks its
            // GlobalVars for Access.
            BuildSQLString();
            // The table list is refreshed here so the tree builders reflect the report as it was
            // just queried.
            CollectDatabaseTables();

            Recordset.QuerySql(sSql);
        }

        /// <summary>
        /// build the query sql
        /// </summary>
        public void BuildSQLString()
        {
            // The order of these calls matters. BuildFromString needs Columns, because without
            // joins it reads Columns[0], and it must precede BuildDefaultWhere and
            // BuildWhereString, which read the main table it sets. BuildSelectString fills
            // SelectClauseColumns, which the order-by and group-by steps use.
            BuildColumnList();
            BuildSelectString();
            BuildFromString();
            BuildDefaultWhere();
            BuildWhereString();
            BuildOrderByString();
            BuildGroupByString();

            // A clause gets a leading line break only when it is present, so an empty clause adds
            // nothing to the statement.
            if (!string.IsNullOrEmpty(sWhere))
                sWhere = "\r\n" + sWhere;
            if (!string.IsNullOrEmpty(sOrderBy))
                sOrderBy = "\r\n" + sOrderBy;
            if (!string.IsNullOrEmpty(sGroupBy))
                sGroupBy = "\r\n" + sGroupBy;

            // GROUP BY is placed before ORDER BY as SQL requires. For example, select S, from F,
            // where W, no grouping and sort O give S, F, W and O on separate lines, followed by a
            // trailing line break.
            sSql = sSelect + "\r\n"
                + sFrom + sWhere + sGroupBy + sOrderBy + "\r\n";
        }

        /// <summary>
        /// build column list from report columns
        /// </summary>
        public void BuildColumnList()
        {
            // All three lists are rebuilt from scratch so that removed report items do not linger
            // between queries.
            Columns = new List<string>();
            Sorts = new List<string>();
            SortOrders = new List<string>();

            //columns from all sections
            int nSectionCount = Report.Sections.Count;
            // Collects distinct field columns in section order, then item order. This order
            // matters: with no joins, the first entry names the FROM table.
            for (int iSection = 0; iSection < nSectionCount; iSection++)
            {
                RptSection section = Report.Sections[iSection];
                int iCount = section.Items.Count;
                for (int iItem = 0; iItem < iCount; iItem++)
                {
                    RptObject item = section.Items[iItem];
                    if (item is RptField)
                    {
                        string sColumn = ((RptField)item).sFullColumn;
                        if (Columns.IndexOf(sColumn) < 0)
                        {
                            if (!string.IsNullOrEmpty(sColumn))
                                Columns.Add(sColumn);
                        }
                    }
                }
            }

            //check for any user defined fields referenced in BasicScript
            CheckAddScriptFieldsToRecordset();

            //add the grouping field for grouped sections
            //for SCT_HDR_GROUP sections
            for (int iSection = 0; iSection < nSectionCount; iSection++)
            {
                RptSection Section = Report.Sections[iSection];
                // Only group header sections add a grouping column and a sort. The sort uses the
                // section's custom order-by expression when it has one, and its column otherwise.
                if (Section.nType == RptSection.RPT_SECTION_TYPE.SCT_HDR_GROUP)
                {
                    string sColumn = Section.sFullColumn;
                    string sSortOrderBy = Section.sOrderBy;

                    if (!string.IsNullOrEmpty(sColumn) || !string.IsNullOrEmpty(sSortOrderBy))
                    {
                        // The column is selected even when only a custom order-by is set, so the
                        // grouping value is still present in the rows. Empty entries are skipped
                        // later, when SELECT is built.
                        if (Columns.IndexOf(sColumn) < 0)
                            Columns.Add(sColumn);

                        // When the section's bSortAscending is true the sort is ASC; when it is
                        // false the sort is DESC.
                        bool bSortDescending = Section.bSortAscending;
                        if (string.IsNullOrEmpty(sSortOrderBy))
                        {
                            // A plain column sort is skipped when that column already has a sort.
                            // AddSort also drops it unless the column is in Columns.
                            if (Sorts.IndexOf(sColumn) < 0)
                                AddSort(sColumn, bSortDescending ? "ASC" : "DESC");
                        }
                        else
                        {
                            // Custom order-by expressions are added as given, without the
                            // duplicate check or the Columns check.
                            Sorts.Add(sSortOrderBy);
                            SortOrders.Add(bSortDescending ? "ASC" : "DESC");
                        }
                    }
                }
            }

            //overall report sort
            int SortsCount = Report.Sorts.Count;
            // Report-wide sorts come after the grouping sorts, so grouping sorts lead the ORDER
            // BY. A report sort on a column that is not in Columns is dropped by AddSort.
            for (int iSort = 0; iSort < SortsCount; iSort++)
            {
                string sColumn = Report.Sorts[iSort];

                if (Sorts.IndexOf(sColumn) < 0)
                    AddSort(sColumn, Report.SortOrders[iSort]);
            }

            //columns referenced in section .sqlsubreport SQL
            ExtractColumnsFromSectionSQLTags();

            //columns referenced in .sqlsubreport items SQL
            ExtractColumnsFromSubreportSQLTags();
        }

        /// <summary>
        /// add a column sort, checks for blank and duplicates
        /// </summary>
        private void AddSort(string sColumn, string sOrder)
        {
            // Blank columns and columns absent from Columns are ignored, so sorts added here
            // always name a collected column.
            if (string.IsNullOrEmpty(sColumn))
                return;
            if (Columns.IndexOf(sColumn) < 0)
                return;

            Sorts.Add(sColumn);
            SortOrders.Add(sOrder);
        }

        /// <summary>
        /// if it sees script references with [object].[column]
        /// we need to add it to the recordset
        /// </summary>
        private void CheckAddScriptFieldsToRecordset()
        {
            // Refreshes the report's FieldNames first, then appends each name not already in
            // Columns, after the layout fields.
            Report.RefreshVariableList();
            int nFields = Report.FieldNames.Count;
            for (int iField = 0; iField < nFields; iField++)
            {
                string sField = Report.FieldNames[iField];
                if (Columns.IndexOf(sField) < 0)
                    Columns.Add(sField);
            }
        }

        /// <summary>
        /// look for ## brackets in the report sections and extract columns needed
        /// </summary>
        private void ExtractColumnsFromSectionSQLTags()
        {
            int nSections = Report.Sections.Count;
            for (int iSection = 0; iSection < nSections; iSection++)
            {
                // Section subreport SQL is scanned so that columns it references through ## tags
                // are selected in the main query.
                string sSubSQL = Report.Sections[iSection].sSubreportSQL;
                if (!string.IsNullOrEmpty(sSubSQL))
                {
                    ExtractColumnsFromSQLTags(sSubSQL);
                }
            }
        }

        /// <summary>
        /// look for ## brackets in the report items and extract columns needed
        /// </summary>
        private void ExtractColumnsFromSubreportSQLTags()
        {
            int iCount = Report.Items.Count;
            for (int iItem = 0; iItem < iCount; iItem++)
            {
                RptObject item = Report.Items[iItem];
                // Only subreport items carry their own SQL; all other items are skipped.
                if (item is RptSubreport)
                {
                    string sSubSQL = ((RptSubreport)item).sSubreportSQL;
                    if (!string.IsNullOrEmpty(sSubSQL))
                    {
                        ExtractColumnsFromSQLTags(sSubSQL);
                    }
                }
            }
        }

        /// <summary>
        /// look for ## brackets in the text and extract columns needed
        /// </summary>
        private void ExtractColumnsFromSQLTags(string sSubSQL)
        {
            // Scans for pairs of ## markers and adds the text between each pair as a column. For
            // example, "WHERE Id = ##Tasks.ProjectId##" adds Tasks.ProjectId. A trailing unpaired
            // ## ends the scan.
            int iTest = sSubSQL.IndexOf("##", 0);
            while (iTest >= 0)
            {
                int iEnd = sSubSQL.IndexOf("##", iTest + 2);
                if (iEnd < 0)
                    break;

                //extract column and append to list
                string sColumn = sSubSQL.Substring(iTest + 2, iEnd - iTest - 2);
                if (Columns.IndexOf(sColumn) < 0)
                    Columns.Add(sColumn);

                //continue with search
                iTest = sSubSQL.IndexOf("##", iEnd + 2);
            }
        }

        /// <summary>
        /// create the select clause
        /// </summary>
        public void BuildSelectString()
        {
            // Rebuilt from Columns and Sorts. bNeedComma tracks whether any term has been written
            // yet.
            sSelect = "SELECT ";
            bool bNeedComma = false;
            SelectClauseColumns = new List<string>();

            //field list
            int iColumns = Columns.Count;
            for (int iColumn = 0; iColumn < iColumns; iColumn++)
            {
                string sFullColumn = Columns[iColumn];
                if (!string.IsNullOrEmpty(sFullColumn))
                {
                    string sTable = "[NOTABLE]";
                    string sColumn = "[NOCOLUMN]";
                    // Dummy serves only to call the instance method GetGroupByColumnSql.
                    BaseDataSet Dummy = new BaseDataSet(Report.GlobalVars);
                    BaseDataSet.SplitTableAndColumn(sFullColumn, ref sTable, ref sColumn);
                    // The lookup key is table.column, so group and sum columns must be registered
                    // in that same form to be recognized.
                    string sSelectColumnKey = sTable + "." + sColumn;

                    if (bNeedComma)
                        sSelect += ",";
                    sSelect += "\r\n    ";

                    // Grouping is checked first, so a column registered both for grouping and for
                    // summing is only grouped.
                    if (IsGroupByColumn(sSelectColumnKey))
                    {
                        string sSelectColumn = "";
                        string sGroupByKey = "";
                        Dummy.GetGroupByColumnSql(
                            sSelectColumnKey,
                            out sSelectColumn,
                            out sGroupByKey,
                            (int)GetGroupByEach(sSelectColumnKey));

                        // The select expression itself, not its alias, is recorded so the GROUP BY
                        // step can repeat it.
                        sSelect += sSelectColumn + " AS [" + sGroupByKey + "]";
                        SelectClauseColumns.Add(sSelectColumn);
                    }
                    else if (IsSumColumn(sSelectColumnKey))
                    {
                        string sSelectColumn = "";
                        string sSumKey = "";
                        BaseDataSet.GetSumColumnSql(
                            sSelectColumnKey,
                            out sSelectColumn,
                            out sSumKey);

                        sSelect += sSelectColumn + " AS [" + sSumKey + "]";
                        // The recorded expression is later left out of GROUP BY and ORDER BY by
                        // any entry whose text contains SUM.
                        SelectClauseColumns.Add(sSelectColumn);
                    }
                    else
                    {
                        // Plain columns are bracketed and aliased, in single quotes, with the name
                        // that SelectAsFromTableColumn returns.
                        sSelect += "[" + sTable + "].[" + sColumn + "] AS '" + BaseDataSet.SelectAsFromTableColumn(sTable, sColumn) + "'";
                        SelectClauseColumns.Add("[" + sTable + "].[" + sColumn + "]");
                    }

                    bNeedComma = true;
                }
            }

            //additional select clause columns need for groupings and sorts
            int SortsCount = Sorts.Count;
            // Sort columns not already selected are appended without an alias, so the later ORDER
            // BY and GROUP BY terms refer to selected columns.
            for (int iSort = 0; iSort < SortsCount; iSort++)
            {
                string sSelectColumn = Sorts[iSort];
                // When a sort is a section's custom order-by expression, it is replaced here by
                // that section's column, so the column rather than the expression is selected.
                RptSection CustomSection = Report.FindSectionByCustomOrderBy(sSelectColumn);
                if (CustomSection != null)
                    sSelectColumn = CustomSection.sFullColumn;

                // Only terms containing a dot are treated as table.column. Other expressions are
                // not added to SELECT.
                if ((sSelectColumn.IndexOf(".") >= 0))
                {
                    string sTable = "";
                    string sColumn = "";
                    BaseDataSet.SplitTableAndColumn(sSelectColumn, ref sTable, ref sColumn);
                    BaseDataSet.StripParentheses(ref sTable);
                    BaseDataSet.StripParentheses(ref sColumn);
                    string sOrderByColumnKey = "[" + sTable + "].[" + sColumn + "]";

                    // The comparison uses the bracketed form, which matches how plain columns were
                    // recorded above.
                    if (SelectClauseColumns.IndexOf(sOrderByColumnKey) < 0)
                    {
                        if (bNeedComma)
                            sSelect += ",";

                        sSelect += "\r\n    [" + sTable + "].[" + sColumn + "]";
                        SelectClauseColumns.Add(sOrderByColumnKey);

                        bNeedComma = true;
                    }
                }
            }

            // With nothing selected, the query falls back to SELECT * and adds each join's target
            // table with .*. For example, joins from A to B and from B to C give "SELECT *, B.*,
            // C.*".
            if (!bNeedComma)
            {
                //we still don't have select fields from ordered columns
                sSelect = "SELECT *";

                int JoinCount = Report.Joins.Count;
                for (int iJoin = 0; iJoin < JoinCount; iJoin++)
                {
                    RptJoin join = Report.Joins[iJoin];

                    string sFromTable = "[NOTABLE]";
                    string sFromColumn = "[NOCOLUMN]";
                    string sToTable = "[NOTABLE]";
                    string sToColumn = "[NOCOLUMN]";

                    string sColumnFrom = join.sColumnFrom;
                    string sColumnTo = join.sColumnTo;
                    BaseDataSet.SplitTableAndColumn(sColumnFrom, ref sFromTable, ref sFromColumn);
                    BaseDataSet.SplitTableAndColumn(sColumnTo, ref sToTable, ref sToColumn);

                    //pick out column names now, include all columns in table
                    //by "*" and put in select list
                    sSelect += ", ";
                    sSelect += (sToTable + ".*");
                }
            }
        }

        /// <summary>
        /// create the from clause
        /// </summary>
        public void BuildFromString()
        {
            // The main table is reset too, so it reflects only the current joins or columns.
            sFrom = "FROM ";
            sMainFromTable = "[NOTABLE]";
            int JoinCount = Report.Joins.Count;

            //if we have joins, build the from clause
            if (JoinCount > 0)
            {
                for (int iJoin = 0; iJoin < JoinCount; iJoin++)
                {
                    RptJoin join = Report.Joins[iJoin];

                    string sFromTable = "[NOTABLE]";
                    string sFromColumn = "[NOCOLUMN]";
                    string sToTable = "[NOTABLE]";
                    string sToColumn = "[NOCOLUMN]";

                    string sColumnFrom = join.sColumnFrom;
                    string sColumnTo = join.sColumnTo;
                    BaseDataSet.SplitTableAndColumn(sColumnFrom, ref sFromTable, ref sFromColumn);
                    BaseDataSet.SplitTableAndColumn(sColumnTo, ref sToTable, ref sToColumn);

                    // The first join opens one parenthesis per remaining join and names the main
                    // table, and each join but the last closes one. With joins A-B, B-C and C-D
                    // this gives "(( [A] LEFT OUTER JOIN [B] ON (...) ) LEFT OUTER JOIN [C] ON
                    // (...) ) LEFT OUTER JOIN [D] ON (...)".
                    if (iJoin == 0)
                    {
                        sFrom += "\r\n    ";
                        for (int i = 1; i < JoinCount; i++)
                            sFrom += "(";
                        sFrom += " [" + sFromTable + "]";

                        //The first join table is taken as the main table
                        sMainFromTable = sFromTable;
                    }

                    // Every join is a LEFT OUTER JOIN on one column pair, so rows of the left side
                    // are kept even when they have no match.
                    sFrom += "\r\n    LEFT OUTER JOIN [" + sToTable + "] ON";
                    sFrom += "\r\n        ([" + sFromTable + "].[" + sFromColumn + "] = [" + sToTable + "].[" + sToColumn + "])";

                    if (iJoin < JoinCount - 1)
                    {
                        //last join does not get a close paren
                        sFrom += " )";
                    }
                }
            }
            else
            {
                //no joins, the from table is the first column we have
                if (Columns != null && Columns.Count > 0)
                {
                    // Without joins, the table of the first collected column is the only table
                    // written into FROM, with any parentheses stripped.
                    string sColumn = Columns[0];
                    string sTable = "[NOTABLE]";
                    string sNoTablesColumn = "[NOCOLUMN]";
                    BaseDataSet.SplitTableAndColumn(sColumn, ref sTable, ref sNoTablesColumn);
                    BaseDataSet.StripParentheses(ref sTable);
                    BaseDataSet.StripParentheses(ref sNoTablesColumn);

                    sFrom += "\r\n    [" + sTable + "]";
                    sMainFromTable = sTable;
                }
            }
        }

        /// <summary>
        /// create the where clause
        /// if we have a user filter
        /// add it to the statement
        /// </summary>
        public void BuildWhereString()
        {
            // The display options supply the primary filter. When they produce one, the default
            // date filter is not applied.
            sWhere = BuildRecordsetWhereClauseFromTable(Report.ReportDisplayOptions);
            if (!string.IsNullOrEmpty(sWhere))
            {
                // Each further part is ANDed by wrapping everything so far in parentheses; an
                // empty part appends nothing. For example, "A=1" with the user filter "B=2"
                // becomes "(A=1) AND B=2", with a line break before B=2.
                if (!string.IsNullOrEmpty(Report.sUserFilter))
                    sWhere = "(" + sWhere + ") AND \r\n    ";
                sWhere += Report.sUserFilter;

                if (!string.IsNullOrEmpty(sWhere) && !string.IsNullOrEmpty(Report.sUserDatabaseWhereSQL))
                    sWhere = "(" + sWhere + ") AND \r\n    ";
                sWhere += Report.sUserDatabaseWhereSQL;

                // Any CURRENTUSERID text in the combined clause becomes the login's user id, or
                // NOCURRENTUSERID when there is no login or no id.
                string sUserId = "NOCURRENTUSERID";
                if (Report.GlobalVars.UserLogin != null)
                    if (!string.IsNullOrEmpty(Report.GlobalVars.UserLogin.sUserId))
                        sUserId = Report.GlobalVars.UserLogin.sUserId;

                if (!string.IsNullOrEmpty(sAddToWhere))
                {
                    if (!string.IsNullOrEmpty(sWhere))
                        sWhere = "(" + sWhere + ") AND \r\n    ";
                    sWhere += "(" + sAddToWhere + ")";
                }

                // The replacement runs after sAddToWhere is appended, so script clauses can use
                // the placeholder too.
                sWhere = sWhere.Replace("CURRENTUSERID", sUserId);
                sWhere = "WHERE\r\n    " + sWhere;
            }
            else
            {
                //no table filter, this is the first time a report view has
                //been opened, so there are no filters currently set
                if (!string.IsNullOrEmpty(sAutoFilterWhere))
                {
                    //when generating the printable report we may still have
                    //saved filter clauses that we can't recreate here so we just
                    //go with whatever else we have on the report right now
                    if (string.IsNullOrEmpty(Report.sUserFilter))
                        sWhere = sAutoFilterWhere;

                    // The default filter's text is recorded in the display options even when a
                    // user filter keeps the default clause out of the query.
                    Report.ReportDisplayOptions.sAutoFilter = sAutoFilterText;
                }

                // Uses the same AND chaining as above, starting from either the default filter or
                // nothing.
                if (!string.IsNullOrEmpty(sWhere) && !string.IsNullOrEmpty(Report.sUserFilter))
                    sWhere = "(" + sWhere + ") AND \r\n    ";
                sWhere += Report.sUserFilter;

                if (!string.IsNullOrEmpty(sWhere) && !string.IsNullOrEmpty(Report.sUserDatabaseWhereSQL))
                    sWhere = "(" + sWhere + ") AND \r\n    ";
                sWhere += Report.sUserDatabaseWhereSQL;

                if (!string.IsNullOrEmpty(sAddToWhere))
                {
                    if (!string.IsNullOrEmpty(sWhere))
                        sWhere = "(" + sWhere + ") AND \r\n    ";
                    sWhere += "(" + sAddToWhere + ")";
                }

                // On this path the login is read without the fallback used above, so UserLogin
                // must be set.
                sWhere = sWhere.Replace("CURRENTUSERID", Report.GlobalVars.UserLogin.sUserId);

                //if we added autofilter or user where clause, add the where string
                if (!string.IsNullOrEmpty(sWhere))
                    sWhere = "WHERE\r\n    " + sWhere;
            }
        }

        /// <summary>
        /// create the "order by" clause
        /// </summary>
        public void BuildOrderByString()
        {
            // Rebuilt every time from Sorts and SelectClauseColumns. It stays empty only when
            // there are no sorts, no group columns and no sum columns.
            sOrderBy = "";
            OrderByClauseColumns = new List<string>();

            // With groups or sums but no sorts, ORDER BY is still produced, from the select terms
            // handled below.
            if (Sorts.Count == 0 && GroupByColumns.Count == 0 && SumColumns.Count == 0)
                return;

            sOrderBy = "ORDER BY ";

            int SortsCount = Sorts.Count;
            for (int iSort = 0; iSort < SortsCount; iSort++)
            {
                string sSortColumn = Sorts[iSort];
                string sSortOrder = SortOrders[iSort];

                // Dotted sorts are split into table and column, with parentheses stripped. Other
                // sorts are written exactly as given.
                if (sSortColumn.IndexOf(".") >= 0)
                {
                    string sTable = "[NOTABLE]";
                    string sColumn = "[NOCOLUMN]";
                    BaseDataSet.SplitTableAndColumn(sSortColumn, ref sTable, ref sColumn);
                    BaseDataSet.StripParentheses(ref sTable);
                    BaseDataSet.StripParentheses(ref sColumn);

                    if (iSort > 0)
                        sOrderBy += ",";

                    //if this is a date grouping, convert the column to a string here
                    //so it sorts even across year changes as we want it to
                    RptSection Section = Report.FindSectionByColumn(sSortColumn);
                    RptSection CustomSection = Report.FindSectionByCustomOrderBy(sSortColumn);
                    // A DAY grouping sorts on the column converted by Convert, and a sort that is
                    // a custom order-by with no matching column section writes the original
                    // expression. Both still record the bracketed column, so that column is not
                    // appended again below.
                    bool bGroupEach = (Section != null) && (Section.nGroupEach == RptReport.FOREACH.DAY);
                    bool bUsesCustomOrderBy = (Section == null) && (CustomSection != null);

                    //access doesn't do conversions
                    if (Recordset.GlobalVars.bMsAccess == true)
                        bGroupEach = false;

                    // For Access the conversion is skipped and the plain column is used.
                    if (bGroupEach)
                    {
                        // Converting to the date type drops the time of day, so all rows of one
                        // day share a sort value.
                        sOrderBy += "\r\n    Convert(date, [" + sTable + "].[" + sColumn + "], 120)";
                        if (!string.IsNullOrEmpty(sSortOrder))
                            sOrderBy += " " + sSortOrder;

                        OrderByClauseColumns.Add("[" + sTable + "].[" + sColumn + "]");
                    }
                    else
                    {
                        if (bUsesCustomOrderBy)
                            sOrderBy += "\r\n    " + sSortColumn;
                        else
                            sOrderBy += "\r\n    [" + sTable + "].[" + sColumn + "]";
                        OrderByClauseColumns.Add("[" + sTable + "].[" + sColumn + "]");

                        if (!string.IsNullOrEmpty(sSortOrder))
                            sOrderBy += " " + sSortOrder;
                    }
                }
                else
                {
                    if (iSort > 0)
                        sOrderBy += ",";

                    //expression write it out as passed in
                    sOrderBy += "\r\n    " + sSortColumn;
                    // Expressions are recorded as written, so only a select term with identical
                    // text counts as already sorted.
                    OrderByClauseColumns.Add(sSortColumn);

                    if (!string.IsNullOrEmpty(sSortOrder))
                        sOrderBy += " " + sSortOrder;
                }
            }

            //sql server is funny about group bys and order bys
            //all fields that are not aggrgates and not duplicated
            //have to go in the order by
            if (GroupByColumns.Count == 0 && SumColumns.Count == 0)
                return;
            // When grouping or summing, each select term not yet sorted on and not containing SUM
            // (a case-sensitive check) is appended. For example, select terms [T].[A], [T].[B] and
            // a sum expression, with a sort on [T].[A], add [T].[B]. With no sorts, the first
            // appended term gets no leading comma.
            bool bNeedComma = (SortsCount > 0);
            foreach (string sSelectColumn in SelectClauseColumns)
            {
                if (OrderByClauseColumns.IndexOf(sSelectColumn) < 0 && sSelectColumn.IndexOf("SUM") < 0)
                {
                    if (bNeedComma)
                        sOrderBy += ",";

                    sOrderBy += "\r\n    ";
                    sOrderBy += sSelectColumn;

                    bNeedComma = true;
                }
            }
        }

        /// <summary>
        /// create the "group by" clause
        /// </summary>
        public void BuildGroupByString()
        {
            // Written only when group or sum columns are registered and something was selected. It
            // lists each select term whose text lacks SUM, in select order, so grouped expressions
            // appear exactly as they do in SELECT.
            sGroupBy = "";

            if (GroupByColumns.Count == 0 && SumColumns.Count == 0)
                return;
            if (SelectClauseColumns == null || SelectClauseColumns.Count == 0)
                return;

            sGroupBy = "GROUP BY ";
            bool bNeedComma = false;
            foreach (string sSelectColumn in SelectClauseColumns)
            {
                if (sSelectColumn.IndexOf("SUM") < 0)
                {
                    if (bNeedComma)
                        sGroupBy += ",";

                    sGroupBy += "\r\n    ";
                    sGroupBy += sSelectColumn;

                    bNeedComma = true;
                }
            }
        }

        /// <summary>
        /// check report database table and apply a default filter to
        /// the query string if this is the first test of a report
        /// </summary>
        private void BuildDefaultWhere()
        {
            // Cleared on each call, so tables other than the four matched below get no default
            // filter. Table names are compared case-insensitively.
            sAutoFilterWhere = "";
            DayOfWeek dayStart = Report.GlobalVars.UserLogin.WeekStart;
            if (sMainFromTable.ToLower() == "tasks")
            {
                int nDaysBack = 30;
                // The tasks window runs from Globals.LastDays(30) to Globals.NextWeek for the
                // user's week start, both as SQL date strings. Expenses use the same window on
                // StartDate.
                sAutoFilterWhere = "Tasks.StartTime >= " + Globals.BuildSQLQueryDateString(Report.GlobalVars, Globals.LastDays(nDaysBack), true)
                    + " AND Tasks.StartTime < " + Globals.BuildSQLQueryDateString(Report.GlobalVars, Globals.NextWeek(dayStart), true);
                sAutoFilterText = "Start > " + Globals.LastDays(nDaysBack).ToShortDateString();

                // The display text is set only when none exists, so existing filter text is kept.
                if (String.IsNullOrEmpty(Report.sDisplayUserFilter))
                    Report.sDisplayUserFilter = "Default filter: Last " + nDaysBack.ToString() + " days";
            }
            if (sMainFromTable.ToLower() == "expenses")
            {
                int nDaysBack = 30;
                sAutoFilterWhere = "Expenses.StartDate >= " + Globals.BuildSQLQueryDateString(Report.GlobalVars, Globals.LastDays(nDaysBack), true)
                    + " AND Expenses.StartDate < " + Globals.BuildSQLQueryDateString(Report.GlobalVars, Globals.NextWeek(dayStart), true);
                sAutoFilterText = "Start > " + Globals.LastDays(nDaysBack).ToShortDateString();

                if (String.IsNullOrEmpty(Report.sDisplayUserFilter))
                    Report.sDisplayUserFilter = "Default filter: Last " + nDaysBack.ToString() + " days";
            }
            if (sMainFromTable.ToLower() == "projecttasks")
            {
                int nDaysForward = 90;
                // Project tasks look forward instead, from Globals.ThisMonth() to
                // Globals.NextDays(90).
                sAutoFilterWhere = "ProjectTasks.StartDate >= " + Globals.BuildSQLQueryDateString(Report.GlobalVars, Globals.ThisMonth(), true)
                    + " AND ProjectTasks.StartDate < " + Globals.BuildSQLQueryDateString(Report.GlobalVars, Globals.NextDays(nDaysForward), true);
                sAutoFilterText = "Start > " + Globals.ThisMonth().ToShortDateString();

                if (String.IsNullOrEmpty(Report.sDisplayUserFilter))
                    Report.sDisplayUserFilter = "Default filter: Next " + nDaysForward.ToString() + " days";
            }
            if (sMainFromTable.ToLower() == "timeoff")
            {
                int nDaysBack = 90;
                // Time off spans Globals.LastDays(90) to Globals.NextMonth().
                sAutoFilterWhere = "TimeOff.BeginDate >= " + Globals.BuildSQLQueryDateString(Report.GlobalVars, Globals.LastDays(nDaysBack), true)
                    + " AND TimeOff.BeginDate < " + Globals.BuildSQLQueryDateString(Report.GlobalVars, Globals.NextMonth(), true);
                sAutoFilterText = "Start > " + Globals.LastDays(nDaysBack).ToShortDateString();

                if (String.IsNullOrEmpty(Report.sDisplayUserFilter))
                    Report.sDisplayUserFilter = "Default filter: Last " + nDaysBack.ToString() + " days";
            }
        }

        /// <summary>
        /// Figure out how to name a date column on the main table
        /// that we are reporting
        /// </summary>
        public string GetWhereDateColumnName()
        {
            // Any other table falls back to its Created column. For example, Clients gives
            // Clients.Created, and timeoff also takes this fallback because it is not listed.
            string sDateName = sMainFromTable + ".Created";
            if (sMainFromTable.ToLower() == "tasks")
                sDateName = "Tasks.StartTime";
            else if (sMainFromTable.ToLower() == "expenses")
                sDateName = "Expenses.StartDate";
            else if (sMainFromTable.ToLower() == "projecttasks")
                sDateName = "ProjectTasks.StartDate";

            return sDateName;
        }

        /// <summary>
        /// Figure out the database we are reporting from and build a 
        /// where clause using the field names on it
        /// </summary>
        public string BuildRecordsetWhereClauseFromTable(BaseDisplayOptions DisplayOptions)
        {
            string sWhereClause = "";

            // A table-specific recordset is created only to turn the display options into SQL;
            // this local hides the Recordset field. When CreateRecordSetFromTable returns null,
            // the clause stays empty.
            BaseDataSet Recordset = new BaseDataSet(Report.GlobalVars).CreateRecordSetFromTable(sMainFromTable);
            if (Recordset != null)
            {
                sWhereClause = Recordset.BuildWhereClause(DisplayOptions);
                if (!string.IsNullOrEmpty(sWhereClause))
                {
                    // A non-empty clause also replaces the report's display filter text with a
                    // description of the active filter.
                    FilterStatus status = new FilterStatus(Report.GlobalVars);
                    status.FillStatus(DisplayOptions);
                    if (!string.IsNullOrEmpty(status.FilterDetails))
                        Report.sDisplayUserFilter = "Filtered by: " + status.FilterDetails;
                    else
                        Report.sDisplayUserFilter = "Filtered by: defaults";
                }
            }

            return sWhereClause;
        }

        /// <summary>
        /// collect all database tables referenced by section fields,
        /// section columns and joins
        /// </summary>
        public void CollectDatabaseTables()
        {
            // Gathers distinct table names from section fields, each section's own column and both
            // sides of every join. Names still equal to "[NOTABLE]" after splitting are skipped.
            // Columns added from script fields or ## tags are not read here.
            DatabaseTables = new List<string>();
            string sTable = "[NOTABLE]";
            string sColumn = "[NOCOLUMN]";
            //get tables from section items
            int nSectionCount = Report.Sections.Count;
            for (int iSection = 0; iSection < nSectionCount; iSection++)
            {
                RptSection section = Report.Sections[iSection];
                int iCount = section.Items.Count;
                for (int iItem = 0; iItem < iCount; iItem++)
                {
                    RptObject item = section.Items[iItem];
                    if (item is RptField)
                    {
                        string sFullColumn = ((RptField)item).sFullColumn;

                        sTable = "[NOTABLE]";
                        sColumn = "[NOCOLUMN]";
                        BaseDataSet.SplitTableAndColumn(sFullColumn, ref sTable, ref sColumn);
                        if (DatabaseTables.IndexOf(sTable) < 0 && sTable != "[NOTABLE]")
                            DatabaseTables.Add(sTable);
                    }
                }

                // Each section's own column is checked, including sections that are not group
                // headers.
                string sSortOrderBy = section.sFullColumn;
                sTable = "[NOTABLE]";
                sColumn = "[NOCOLUMN]";
                BaseDataSet.SplitTableAndColumn(sSortOrderBy, ref sTable, ref sColumn);
                if (DatabaseTables.IndexOf(sTable) < 0 && sTable != "[NOTABLE]")
                    DatabaseTables.Add(sTable);
            }

            //get tables from join collection
            int JoinCount = Report.Joins.Count;
            for (int iJoin = 0; iJoin < JoinCount; iJoin++)
            {
                RptJoin join = Report.Joins[iJoin];

                string sFromTable = "[NOTABLE]";
                string sFromColumn = "[NOCOLUMN]";
                string sToTable = "[NOTABLE]";
                string sToColumn = "[NOCOLUMN]";

                string sColumnFrom = join.sColumnFrom;
                string sColumnTo = join.sColumnTo;
                BaseDataSet.SplitTableAndColumn(sColumnFrom, ref sFromTable, ref sFromColumn);
                BaseDataSet.SplitTableAndColumn(sColumnTo, ref sToTable, ref sToColumn);
                if (DatabaseTables.IndexOf(sFromTable) < 0 && sFromTable != "[NOTABLE]")
                    DatabaseTables.Add(sFromTable);
                if (DatabaseTables.IndexOf(sToTable) < 0 && sToTable != "[NOTABLE]")
                    DatabaseTables.Add(sToTable);
            }
        }

        /// <summary>
        /// Both parallel lists are reset together so their indexes stay aligned.
        /// </summary>
        public void ClearGroupByColumns()
        {
            GroupByColumns = new List<string>();
            GroupByEach = new List<RptReport.FOREACH>();
        }

        public void ClearSumColumns()
        {
            SumColumns = new List<string>();
        }

        /// <summary>
        /// A column that is already registered keeps its first grouping period; later calls for it
        /// are ignored.
        /// </summary>
        public void AddGroupByColumn(string sFullColumn, RptReport.FOREACH nGroupEach)
        {
            if (GroupByColumns.IndexOf(sFullColumn) < 0)
            {
                GroupByColumns.Add(sFullColumn);
                GroupByEach.Add(nGroupEach);
            }
        }

        public void AddSumColumn(string sFullColumn)
        {
            // Duplicate registrations are ignored.
            if (SumColumns.IndexOf(sFullColumn) < 0)
                SumColumns.Add(sFullColumn);
        }

        public bool IsGroupByColumn(string sFullColumn)
        {
            return (GroupByColumns.IndexOf(sFullColumn) >= 0);
        }

        public bool IsSumColumn(string sFullColumn)
        {
            return (SumColumns.IndexOf(sFullColumn) >= 0);
        }

        public RptReport.FOREACH GetGroupByEach(string sFullColumn)
        {
            int nIndex = GroupByColumns.IndexOf(sFullColumn);
            // Columns not registered for grouping report MONTH.
            if (nIndex < 0)
                return RptReport.FOREACH.MONTH;

            return GroupByEach[nIndex];
        }

        /// <summary>
        /// build tree items for each database table with its columns as report fields
        /// </summary>
        public List<TreeListItem> BuildFieldListItems()
        {
            // Returns a flat list: each table's level-0 node followed by its level-1 column nodes,
            // with each child linked to its table through Parent. Column names come from one
            // database query per table. The list is empty until CollectDatabaseTables has run.
            List<TreeListItem> TreeColumns = new List<TreeListItem>();

            foreach (string sMainTable in DatabaseTables)
            {
                TreeListItem MainTreeItem = new TreeListItem(sMainTable, sMainTable, Images.GetImageStatic(Images.GRID), 0);
                TreeColumns.Add(MainTreeItem);

                List<TreeListItem> ChildItems = new List<TreeListItem>();
                BaseDataSet Recordset = new BaseDataSet(Report.GlobalVars);
                List<string> columns = Recordset.QueryColumnNamesByTable(sMainTable);
                foreach (string sColumn in columns)
                {
                    // Each child carries a new RptField bound to the report, with its full,
                    // table-only and column-only names set.
                    RptField Field = new RptField(Report.GlobalVars);
                    Field.Report = Report;
                    Field.sFullColumn = sMainTable + "." + sColumn;
                    Field.sTableOnly = sMainTable;
                    Field.sColumnOnly = sColumn;

                    TreeListItem ChildTreeItem = new TreeListItem(sColumn, Field, Images.GetImageStatic(Images.GRID), 1);
                    ChildTreeItem.Parent = MainTreeItem;
                    ChildItems.Add(ChildTreeItem);
                }
                TreeColumns.AddRange(ChildItems);
            }

            return TreeColumns;
        }

        /// <summary>
        /// build tree items for each database table with its columns as report sections
        /// </summary>
        public List<TreeListItem> BuildSectionListItems()
        {
            // Same shape and queries as BuildFieldListItems, but each child carries a new
            // RptSection instead of a field.
            List<TreeListItem> TreeColumns = new List<TreeListItem>();

            foreach (string sMainTable in DatabaseTables)
            {
                TreeListItem MainTreeItem = new TreeListItem(sMainTable, sMainTable, Images.GetImageStatic(Images.GRID), 0);
                TreeColumns.Add(MainTreeItem);

                List<TreeListItem> ChildItems = new List<TreeListItem>();
                BaseDataSet Recordset = new BaseDataSet(Report.GlobalVars);
                List<string> columns = Recordset.QueryColumnNamesByTable(sMainTable);
                foreach (string sColumn in columns)
                {
                    RptSection Section = new RptSection(Report.GlobalVars);
                    Section.Report = Report;
                    Section.sFullColumn = sMainTable + "." + sColumn;
                    Section.sTableOnly = sMainTable;
                    Section.sColumnOnly = sColumn;

                    TreeListItem ChildTreeItem = new TreeListItem(sColumn, Section, Images.GetImageStatic(Images.GRID), 1);
                    ChildTreeItem.Parent = MainTreeItem;
                    ChildItems.Add(ChildTreeItem);
                }
                TreeColumns.AddRange(ChildItems);
            }

            return TreeColumns;
        }

        /// <summary>
        /// build tree items for each database table with its full column names
        /// </summary>
        public List<TreeListItem> BuildDatabaseColumnListItems()
        {
            List<TreeListItem> TreeColumns = new List<TreeListItem>();

            foreach (string sMainTable in DatabaseTables)
            {
                TreeListItem MainTreeItem = new TreeListItem(sMainTable, sMainTable, Images.GetImageStatic(Images.GRID), 0);
                TreeColumns.Add(MainTreeItem);

                List<TreeListItem> ChildItems = new List<TreeListItem>();
                BaseDataSet Recordset = new BaseDataSet(Report.GlobalVars);
                List<string> columns = Recordset.QueryColumnNamesByTable(sMainTable);
                foreach (string sColumn in columns)
                {
                    string text = sMainTable + "." + sColumn;
                    TreeListItem ChildTreeItem = new TreeListItem(sColumn, text, Images.GetImageStatic(Images.GRID), 1);
                    ChildTreeItem.Parent = MainTreeItem;
                    // Unlike the other two builders, children are also added to the table node's
                    // ChildItems, and each child carries its table.column text.
                    MainTreeItem.ChildItems.Add(ChildTreeItem);
                    ChildItems.Add(ChildTreeItem);
                }
                TreeColumns.AddRange(ChildItems);
            }

            return TreeColumns;
        }

    }

}
