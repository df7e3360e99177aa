/*
 * Extends BaseDataSet with three groups of helpers: small sparkline bar charts, column-name and
 * SQL-fragment helpers, and typed accessors on the current record. The sparkline path runs in one
 * order: GetSparklineWindowStart fixes the first day, QuerySparklineValues sums expense quantities
 * or task hours into day buckets, BuildSparklineTooltip lists one entry per bucket, and
 * GetSparklineColumnImage draws the bars. The column helpers convert between "[Table].[Column]",
 * plain names and "TableDOTColumn" aliases so callers can find values in query results. The record
 * helpers read and write through GetValue and SetValue, using sDbTable as the table name. Custom
 * columns and comma-separated attachment lists are stored through those same calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Linq;

namespace cysafen
{
	public partial class BaseDataSet : DataSet
	{
        /// <summary>
        /// Draws one bar per value, left to right, onto a transparent bitmap; the last bar uses a
        /// separate brush so the newest bucket stands out. The tooltip text travels with the image
        /// in its Tag. A null or empty array yields a blank image of the requested size.
        /// </summary>
        public System.Drawing.Image GetSparklineColumnImage(double[] Values, double dScaleMax, string sTooltip, int nWidth = 100, int nHeight = 20)
        {
            System.Drawing.Color SparklineBarColor = System.Drawing.Color.FromArgb(86, 138, 190);
            System.Drawing.Color SparklineTodayColor = System.Drawing.Color.FromArgb(217, 108, MAX_NEXTDEADLINE_OVERDUE);
            var image = new System.Drawing.Bitmap(nWidth, nHeight);
            int n = (Values == null) ? 0 : Values.Length;
            using (var g = System.Drawing.Graphics.FromImage(image))
            using (var barBrush = new System.Drawing.SolidBrush(SparklineBarColor))
            using (var todayBrush = new System.Drawing.SolidBrush(SparklineTodayColor))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                g.Clear(System.Drawing.Color.Transparent);
                if (n > 0)
                {
                    double max = dScaleMax;
                    // A non-positive dScaleMax means auto-scale: the largest value becomes full
                    // height. If every value is zero or negative, max stays non-positive and every
                    // bar is drawn 1 pixel high.
                    if (max <= 0) max = Values.Max();
                    int nGap = (n <= 12) ? 2 : 1;
                    // The width left after the gaps is split evenly, and integer division drops
                    // the remainder. Example: 100 px and 7 values with a 2 px gap gives (100 - 12)
                    // / 7 = 12 px bars placed every 14 px. The 1 px floor keeps very many values
                    // visible, even if they then run past the right edge.
                    int nBarWidth = Math.Max(1, (nWidth - (n - 1) * nGap) / n);
                    for (int i = 0; i < n; i++)
                    {
                        int nBarHeight = 1;
                        if (Values[i] > 0 && max > 0)
                        {
                            // Values above max are clipped to full height. Example: value 4, max
                            // 8, height 20 gives 4 / 8 * 20 = 10 px. Zero and negative values keep
                            // the 1 px stub, so an empty bucket still shows as a baseline.
                            nBarHeight = Math.Max(1, (int)Math.Round(Math.Min(Values[i], max) / max * nHeight));
                        }
                        // Bars are bottom-aligned: the y coordinate is the image height minus the
                        // bar height.
                        System.Drawing.Rectangle barRect = new System.Drawing.Rectangle(i * (nBarWidth + nGap), nHeight - nBarHeight, nBarWidth, nBarHeight);
                        g.FillRectangle((i == n - 1) ? todayBrush : barBrush, barRect);
                    }
                }
                g.Flush();
            }
            image.Tag = new SparklineTooltipTag(sTooltip);
            return image;
        }

        /// <summary>
        /// Builds a comma-separated list of "date value+suffix" entries, one per bucket. Each date
        /// is the first day of its bucket, WindowStart plus i * nDaysPerBucket. Example: two 7-day
        /// buckets from 1 March give entries dated 1 March and 8 March. A null array gives an empty
        /// string.
        /// </summary>
        public static string BuildSparklineTooltip(double[] Values, DateTime WindowStart, int nDaysPerBucket, string sUnitSuffix)
        {
            if (Values == null) return "";
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < Values.Length; i++)
            {
                if (i > 0) sb.Append(", ");
                sb.Append(WindowStart.AddDays(i * nDaysPerBucket).ToShortDateString());
                sb.Append(' ');
                // Zero is written as a bare "0" so it does not depend on the number format. The
                // "h" suffix switches to the hours display format; any other suffix uses up to
                // four decimals.
                if (Values[i] == 0) sb.Append("0");
                else if (sUnitSuffix == "h") sb.Append(Globals.DoubleToStringByFormat(Values[i], sHoursDisplayFormat));
                else sb.Append(Values[i].ToString("0.####"));
                sb.Append(sUnitSuffix);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the first day of a window that ends with today, in the user's time zone, and
        /// covers nBuckets * nDaysPerBucket whole days. Example: 7 buckets of 1 day start 6 days
        /// ago; 4 buckets of 7 days start 27 days ago.
        /// </summary>
        public DateTime GetSparklineWindowStart(int nBuckets, int nDaysPerBucket)
        {
            DateTime todayStart = ConvertDateWithUserTimeZone(DateTime.Now, false).Date;
            return todayStart.AddDays(-(nBuckets * nDaysPerBucket - 1));
        }

        /// <summary>
        /// Returns one total per bucket for the window from GetSparklineWindowStart through today.
        /// Expenses sum Qty by StartDate; tasks sum Duration by StartTime and convert it to hours.
        /// Buckets with no rows stay 0. The filter GUIDs come from the display options, then from
        /// this record's own GUID, depending on its set type.
        /// </summary>
        public double[] QuerySparklineValues(BaseDisplayOptions DisplayOptions, bool bExpenses, int nBuckets, int nDaysPerBucket)
        {
            double[] Values = new double[nBuckets];
            DateTime todayStart = ConvertDateWithUserTimeZone(DateTime.Now, false).Date;
            DateTime start = GetSparklineWindowStart(nBuckets, nDaysPerBucket);
            string sUserGuid = "";
            string sProjectGuid = "";
            string sSubprojectGuid = "";
            string sTaskGuid = "";
            string sCategoryGuid = "";
            string sClientGuid = "";
            string sInventoryGuid = "";
            if (DisplayOptions != null)
            {
                sUserGuid = DisplayOptions.GetFilterValue("Users");
                sProjectGuid = DisplayOptions.GetFilterValue("Projects");
                sSubprojectGuid = DisplayOptions.GetFilterValue("Subprojects");
                sTaskGuid = DisplayOptions.GetFilterValue("Project tasks");
                sCategoryGuid = DisplayOptions.GetFilterValue("Categories");
                sClientGuid = DisplayOptions.GetFilterValue("Clients");
                sInventoryGuid = DisplayOptions.GetFilterValue("Inventory");
            }
            // The concrete set type decides which filter is pinned to this record, so a project's
            // sparkline shows only that project even if the display options name another one.
            if (this is UserSet) sUserGuid = GetGUID();
            if (this is ProjectSet) sProjectGuid = GetGUID();
            if (this is ProjectTaskSet) sTaskGuid = GetGUID();
            if (this is SubprojectSet) sSubprojectGuid = GetGUID();
            if (this is CategorySet) sCategoryGuid = GetGUID();
            if (this is ClientSet) sClientGuid = GetGUID();
            if (this is InventorySet) sInventoryGuid = GetGUID();
            // Only a UserSet keeps a user GUID from the steps above. Every other set takes the
            // user from GetFilteredUserId, and if that gives nothing, from the logged-in user, so
            // a user filter is always present.
            if (!(this is UserSet)) sUserGuid = "";
            if (string.IsNullOrEmpty(sUserGuid) && DisplayOptions != null) sUserGuid = DisplayOptions.GetFilteredUserId(GlobalVars.UserLogin);
            if (string.IsNullOrEmpty(sUserGuid)) sUserGuid = GlobalVars.UserLogin.sUserId;
            // The query range is one day wider before the window and two days after today. Each
            // row's date is converted to the user's time zone and checked against the exact window
            // below, so rows whose stored date falls just outside the window but converts into it
            // are still fetched.
            DateTime earliest = start.AddDays(-1);
            DateTime latest = todayStart.AddDays(2);
            DataTable table;
            string sDateColumn;
            string sValueColumn;
            if (bExpenses)
            {
                ExpenseSet expenses = new ExpenseSet(GlobalVars);
                string sWhere = expenses.BuildQueryByValuesWhereClause(earliest, latest, sUserGuid, sProjectGuid, sSubprojectGuid, sTaskGuid, sCategoryGuid, sClientGuid, "", sInventoryGuid);
                // Only the date and value columns are selected, and the set's adapter is pointed
                // at this command before Fill. The WHERE text comes from
                // BuildQueryByValuesWhereClause on the same set type.
                expenses.SelectCommand = new OleDbCommand("SELECT StartDate, Qty FROM Expenses WHERE " + sWhere, expenses.Connection);
                expenses.DataAdapter.SelectCommand = expenses.SelectCommand;
                expenses.Fill();
                table = expenses.Tables[expenses.sDbTable];
                sDateColumn = "StartDate";
                sValueColumn = "Qty";
            }
            else
            {
                TaskSet tasks = new TaskSet(GlobalVars);
                string sWhere = tasks.BuildQueryByValuesWhereClause(earliest, latest, sUserGuid, sProjectGuid, sSubprojectGuid, sTaskGuid, sCategoryGuid, sClientGuid, "");
                tasks.SelectCommand = new OleDbCommand("SELECT StartTime, Duration FROM Tasks WHERE " + sWhere, tasks.Connection);
                tasks.DataAdapter.SelectCommand = tasks.SelectCommand;
                tasks.Fill();
                table = tasks.Tables[tasks.sDbTable];
                sDateColumn = "StartTime";
                sValueColumn = "Duration";
            }
            if (table == null) return Values;
            foreach (DataRow row in table.Rows)
            {
                if (row[sDateColumn] == DBNull.Value) continue;
                DateTime dt = ConvertDateWithUserTimeZone(Convert.ToDateTime(row[sDateColumn]), false).Date;
                // This exact check uses the converted calendar day. Rows that the wider query
                // range let in, but that fall outside start..today after conversion, are dropped
                // here.
                if (dt < start || dt > todayStart) continue;
                double v = Globals.StringToDouble(row[sValueColumn]);
                // Task durations are divided by 3600, so the stored seconds become hours. This
                // matches the "h" suffix and the 8-hours-per-day scale used by
                // BuildSparklineColumnImage.
                if (!bExpenses) v /= 3600.0;
                // The bucket index is the number of whole days since start divided by the bucket
                // length. Example: 7-day buckets and a row 10 days after start gives index 1. The
                // range check guards against any index that falls outside the array.
                int idx = (int)((dt - start).TotalDays / nDaysPerBucket);
                if (idx >= 0 && idx < nBuckets) Values[idx] += v;
            }
            return Values;
        }

        /// <summary>
        /// Runs the sparkline steps for the current record: query the values, compute the same
        /// window start, build the tooltip, and draw. Tasks are scaled so 8 hours per bucket day is
        /// full height; for example, 7-day buckets reach full height at 56 h. Expenses use a scale
        /// of 0, so they auto-scale to their own largest bucket.
        /// </summary>
        public System.Drawing.Image BuildSparklineColumnImage(BaseDisplayOptions DisplayOptions, bool bExpenses, int nBuckets, int nDaysPerBucket)
        {
            double[] Values = QuerySparklineValues(DisplayOptions, bExpenses, nBuckets, nDaysPerBucket);
            DateTime start = GetSparklineWindowStart(nBuckets, nDaysPerBucket);
            string sTooltip = BuildSparklineTooltip(Values, start, nDaysPerBucket, bExpenses ? "" : "h");
            double dScaleMax = bExpenses ? 0 : 8.0 * nDaysPerBucket;
            return GetSparklineColumnImage(Values, dScaleMax, sTooltip);
        }

		/// <summary>
		/// Applies only when bEnsureUniqueName is set and the column being written is the name
		/// column; brackets and letter case are ignored in that comparison. A non-empty name is
		/// replaced by QueryUniqueName's result for this record's GUID and table. An empty or
		/// non-string value returns the text "Empty name" with bProceedWithUpdate false, so callers
		/// must check the flag before storing the returned object. Any other column passes through
		/// unchanged.
		/// </summary>
		public object EnsureUniqueName(string sDbColumn, object obj, out bool bProceedWithUpdate)
		{
			bProceedWithUpdate = true;
			if (bEnsureUniqueName)
			{
				string sDbCol = Globals.StripParentheses(sDbColumn);
				string sDbNameCol = Globals.StripParentheses(sDbNameColumn);
				if (String.Compare(sDbCol, sDbNameCol, true) == 0)
				{
					string sName = obj as string;
					if (string.IsNullOrEmpty(sName)) 
					{
						bProceedWithUpdate = false;
						return "Empty name";
					}

					sName = QueryUniqueName(sName, GetGUID(), sDbTable);
					obj = sName;
				}
			}
			return obj;
		}

		/// <summary>
		/// Unquotes column names wrapped in single quotes, for example "'Start Date'" becomes
		/// "Start Date". A name that is a single quote, or that is quoted on one side only, is left
		/// as is. A null table is ignored.
		/// </summary>
		public static void StripColumnNameApostrophes(DataTable table)
		{
			if (table == null) return;

			foreach (DataColumn col in table.Columns)
			{
				if (!string.IsNullOrEmpty(col.ColumnName))
				{
					// Replace only if the column name starts and ends with '
					if (col.ColumnName.Length >= 2 &&
						col.ColumnName[0] == '\'' &&
						col.ColumnName[col.ColumnName.Length - 1] == '\'')
					{
						col.ColumnName = col.ColumnName.Substring(1, col.ColumnName.Length - 2);
					}
				}
			}
		}

		// sDbColumn may have a bracketed table name and/or column. If not, default to current sDbTable
        public static void SplitTableAndColumn(string sFullColumn, ref string sTable, ref string sColumn)
        {
            if (sFullColumn == null) return;
            string sCol = sFullColumn;
            BaseDataSet.StripParentheses(ref sCol);
            sColumn = sCol;
            int inx = sCol.IndexOf(".");
            if (inx >= 0)
            {
                sTable = sCol.Substring(0, inx);
                sColumn = sCol.Substring(inx+1, sCol.Length-inx-1);
                BaseDataSet.StripParentheses(ref sTable);
                BaseDataSet.StripParentheses(ref sColumn);
            }
        }

        /// <summary>
        /// With no table part in the input, this returns the sentinel "[NOTABLE]", brackets
        /// included, rather than an empty string.
        /// </summary>
        public static string TableOnlyFromFullColumn(string sFullColumn)
        {
            string sTable = "[" + "NOTABLE" + "]";
            string sColumn = "[" + "NOCOLUMN" + "]";
            SplitTableAndColumn(sFullColumn, ref sTable, ref sColumn);
            return sTable;
        }

        /// <summary>
        /// Returns the bare column name without brackets, for example "Name" for "[Tasks].[Name]".
        /// A null input returns the sentinel "[NOCOLUMN]".
        /// </summary>
        public static string ColumnOnlyFromFullColumn(string sFullColumn)
        {
            string sTable = "[" + "NOTABLE" + "]";
            string sColumn = "[" + "NOCOLUMN" + "]";
            SplitTableAndColumn(sFullColumn, ref sTable, ref sColumn);
            return sColumn;
        }

        /// <summary>
        /// Example: "Tasks.Name" becomes "[Tasks].[Name]". An input without a table part keeps the
        /// sentinel, which gives "[[NOTABLE]].[Name]".
        /// </summary>
        public static string BracketedFromFullColumn(string sFullColumn)
        {
            string sTable = "[" + "NOTABLE" + "]";
            string sColumn = "[" + "NOCOLUMN" + "]";
            SplitTableAndColumn(sFullColumn, ref sTable, ref sColumn);
            return "[" + sTable + "].[" + sColumn + "]";
        }

        /// <summary>
        /// Unlike the static helpers, this one defaults the table to this set's sDbTable. So "Name"
        /// on a Tasks set gives "[Tasks].[Name]", and a column already naming its own table keeps
        /// that table.
        /// </summary>
        public string BracketedFromDbColumn(string sDbColumn)
        {
            string sTable = sDbTable;
            string sColumn = sDbColumn;
            SplitTableAndColumn(sDbColumn, ref sTable, ref sColumn);
            return "[" + sTable + "].[" + sColumn + "]";
        }

        public string GetUnbracketedFullNameColumn()
        {
            // Joins the table and the name column with a dot and removes every bracket. Example:
            // "[Tasks]" and "[Name]" give "Tasks.Name".
            return Globals.StripBrackets(this.sDbTable + "." + this.sDbNameColumn).Replace("[", "").Replace("]", "");
        }

		/// <summary>
		/// Produces the alias that query results use for a full column, so "[Tasks].[Start Time]"
		/// becomes "TasksDOTStart_Time".
		/// </summary>
		public static string SelectAsFromFullColumn(string sFullColumn)
		{
            string sTable = "[" + "NOTABLE" + "]";
            string sColumn = "[" + "NOCOLUMN" + "]";
            SplitTableAndColumn(sFullColumn, ref sTable, ref sColumn);
            return SelectAsFromTableColumn(sTable, sColumn);
		}
		/// <summary>
		/// The literal "DOT" and the underscores keep the alias a single plain identifier with no
		/// dots or spaces.
		/// </summary>
		public static string SelectAsFromTableColumn(string sTable, string sColumn)
		{
			return (sTable + "DOT" + sColumn).Replace(" ", "_");
		}

        /// <summary>
        /// An exact match that ignores case returns true straight away. Otherwise both inputs are
        /// split and their table and column parts compared in lower case, so "Tasks.Name" matches
        /// "[tasks].[NAME]". Without a table part, the two inputs get different sentinels, so
        /// "Name" and "[Name]" compare as different.
        /// </summary>
        public static bool SameDbColumn(string sDbColumn1, string sDbColumn2)
        {
            if (String.Compare(sDbColumn1, sDbColumn2, true) == 0) return true;
            string sTable1 = "[" + "NOTABLE1" + "]";
            string sTable2 = "[" + "NOTABLE2" + "]";
            string sColumn1 = "[" + "NOCOLUMN1" + "]";
            string sColumn2 = "[" + "NOCOLUMN2" + "]";
            SplitTableAndColumn(sDbColumn1, ref sTable1, ref sColumn1);
            SplitTableAndColumn(sDbColumn2, ref sTable2, ref sColumn2);
            sTable1 = sTable1.ToLower();
            sTable2 = sTable2.ToLower();
            sColumn1 = sColumn1.ToLower();
            sColumn2 = sColumn2.ToLower();
            return sTable1 == sTable2 && sColumn1 == sColumn2;
        }

        /// <summary>
        /// Tries four spellings of the column in turn, and the first one the row indexer accepts
        /// wins; that value may be DBNull. A missing row or an empty column name returns null. If
        /// no spelling resolves, the result is a "[NO-ROW-DATA: ...]" string rather than null, so
        /// callers that display it show the marker.
        /// </summary>
        public static object GetSafeDataRowValueByColumn(DataRow Row, string sFullColumn)
		{
            if (Row == null) return null;
            if (string.IsNullOrEmpty(sFullColumn)) return null;

            // Sometimes the source column has a table and brackets, but DataRow doesn't always need brackets or a table
            // If we can't resolve the column, return null
            string sRawName = ColumnOnlyFromFullColumn(sFullColumn);
            if (string.IsNullOrEmpty(sRawName)) return null;

            string sTable = "[" + "NOTABLE" + "]";
            string sColumn = "[" + "NOCOLUMN" + "]";
            SplitTableAndColumn(sFullColumn, ref sTable, ref sColumn);
            string sTableCol = "[" + sTable + "]" + "." + "[" + sColumn + "]";
            string sSelectAsTableCol = SelectAsFromFullColumn(sFullColumn);

            List<string> names = new List<string>
            {
                sSelectAsTableCol,  // first names tried
                sFullColumn,        // second names tried
                sTableCol,          // third names tried
                sRawName            // final names tried
            };

            foreach (string sName in names)
			{
				try
				{
					// The DataRow indexer throws for an unknown column name. The catch turns that
					// into moving on to the next spelling in the list.
					return Row[sName];
				}
				catch (Exception e)
				{
                    string sMessage = e.Message;
                }
            }

            return "[NO-ROW-DATA: " + sFullColumn + "]";
		}

		/// <summary>
		/// Maps a full column to the name actually present in a DataTable. It tries the SELECT
		/// alias first, then the bare column name, then the input exactly as given. If none exist,
		/// or if the table is null and the lookup throws, it returns "[NO-DATA-TABLE-COLUMN]". An
		/// empty input returns "".
		/// </summary>
		public static string GetActualDataTableColumn(string sFullColumn, DataTable DataTable)
		{
			try
			{
                if (string.IsNullOrEmpty(sFullColumn)) return "";

                // Although a full column name is passed, the column in the DataTable is SELECT'd AS selectAsName
                string sSelectAsName = SelectAsFromFullColumn(sFullColumn);
                if (DataTable.Columns.IndexOf(sSelectAsName) >= 0) return sSelectAsName;

                // Try column alone, with surrounding []'s and any "Table." removed
                string sRawName = ColumnOnlyFromFullColumn(sFullColumn);
                if (DataTable.Columns.IndexOf(sRawName) >= 0) return sRawName;

                // Try passed name as-is
                if (DataTable.Columns.IndexOf(sFullColumn) >= 0) return sFullColumn;

                return "[NO-DATA-TABLE-COLUMN]";
            }
            catch (Exception e)
            {
                string sMessage = e.Message;
                return "[NO-DATA-TABLE-COLUMN]";
            }
		}

		/// <summary>
		/// Returns the SELECT expression with an alias. sGroupBySql receives the same expression
		/// without the alias, for the GROUP BY clause, and sAsColumn receives the bare column name.
		/// nGroupEach: 0 uses the column as is, 1 groups by day, 2 by week, 3 and 4 by month, 5 by
		/// quarter, 6 by year, and any other value by month.
		/// </summary>
		public string GetGroupByColumnSql(string sFullColumn, out string sGroupBySql, out string sAsColumn, int nGroupEach)
		{
            string sTable = "[" + "NOTABLE" + "]";
            string sColumn = "[" + "NOCOLUMN" + "]";
            SplitTableAndColumn(sFullColumn, ref sTable, ref sColumn);
            StripParentheses(ref sColumn);
            sAsColumn = sColumn;

			string sText;
			if (!GlobalVars.bMsAccess)
			{
				// https://learn.microsoft.com/en-us/sql/t-sql/functions/dateadd-transact-sql?view=sql-server-ver16
				//
				// select DATEADD(QUARTER, DATEDIFF(QUARTER, 0, '2014-02-19 09:12:21'),0) as QUARTER
				// select DATEADD(WEEK, DATEDIFF(WEEK, 0, '2014-02-19 09:12:21'),0) as WEEK
				// select DATEADD(YEAR, DATEDIFF(YEAR, 0, '2014-02-19 09:12:21'),0) as YEAR
				// select DATEADD(DAY, DATEDIFF(DAY, 0, '2014-02-19 09:12:21'),0) as DAY
				switch (nGroupEach)
				{
					case 0: sText = sFullColumn; break;
					// SQL Server truncates a date by counting whole units from date 0 and adding
					// them back, which gives the start of the unit as a datetime. Example: case 3
					// on [Tasks].[StartTime] gives "DATEADD(MONTH, DATEDIFF(MONTH, 0,
					// [Tasks].[StartTime]),0) AS [StartTime]".
					case 1: sText = "DATEADD(DAY, DATEDIFF(DAY, 0, " + sFullColumn + "),0)"; break;
					case 2: sText = "DATEADD(WEEK, DATEDIFF(WEEK, 0, " + sFullColumn + "),0)"; break;
					case 3: sText = "DATEADD(MONTH, DATEDIFF(MONTH, 0, " + sFullColumn + "),0)"; break;
					case 4: sText = "DATEADD(MONTH, DATEDIFF(MONTH, 0, " + sFullColumn + "),0)"; break;
					case 5: sText = "DATEADD(QUARTER, DATEDIFF(QUARTER, 0, " + sFullColumn + "),0)"; break;
					case 6: sText = "DATEADD(YEAR, DATEDIFF(YEAR, 0, " + sFullColumn + "),0)"; break;
					default: sText = "DATEADD(MONTH, DATEDIFF(MONTH, 0, " + sFullColumn + "),0)"; break;
				}
				sGroupBySql = sText;
				sText += " AS [" + sColumn + "]";
			}
			else
			{
				// https://stackoverflow.com/questions/1309485/sql-group-by-month-and-year-in-access
				//
				// SELECT FORMAT( Col1, "yyyy")
				// SELECT FORMAT( Col1, "mm")
				// SELECT FORMAT( Col1, "d")
				// SELECT FORMAT( Col1, "mmm")
				// SELECT FORMAT( Col1, "mmm yyyy")
				// SELECT FORMAT( Col1, "mmmm")
				// SELECT FORMAT( Col1, "q")
				// SELECT FORMAT( Col1, "ww")

				switch (nGroupEach)
				{
					case 0: sText = sFullColumn; break;
					// Access groups by formatted text instead of a truncated date. The "ww" and
					// "q" forms give only the week or quarter number, with no year.
					case 1: sText = "FORMAT(" + sFullColumn + ", \"d mmm yyyy\")"; break;
					case 2: sText = "FORMAT(" + sFullColumn + ", \"ww\")"; break;
					case 3: sText = "FORMAT(" + sFullColumn + ", \"mmm yyyy\")"; break;
					case 4: sText = "FORMAT(" + sFullColumn + ", \"mmm yyyy\")"; break;
					case 5: sText = "FORMAT(" + sFullColumn + ", \"q\")"; break;
					case 6: sText = "FORMAT(" + sFullColumn + ", \"yyyy\")"; break;
					default: sText = "FORMAT(" + sFullColumn + ", \"mmm yyyy\")"; break;
				}
				sGroupBySql = sText;
				sText += " AS [" + sColumn + "]";
			}

			return sText;
		}

		/// <summary>
		/// Example: "[Tasks].[Duration]" gives "SUM([Tasks].[Duration]) AS [Duration]". sSumSql
		/// receives the SUM expression without the alias. The input is used in the SQL exactly as
		/// passed, and only the alias is derived.
		/// </summary>
		public static string GetSumColumnSql(string sFullColumn, out string sSumSql, out string sAsColumn)
		{
            string sTable = "[" + "NOTABLE" + "]";
            string sColumn = "[" + "NOCOLUMN" + "]";
            SplitTableAndColumn(sFullColumn, ref sTable, ref sColumn);
            StripParentheses(ref sColumn);
            sAsColumn = sColumn;

			// SUM(Tasks.Duration) AS Duration; 

			string sText = "SUM(" + sFullColumn + ")";
			sSumSql = sText;
			sText += " AS [" + sColumn + "]";

			return sText;
		}

		/// <summary>
		/// Same result as BracketedFromFullColumn. An input without a table part still gives the
		/// "[NOTABLE]" sentinel inside the brackets.
		/// </summary>
		public static string AddParenthesesToTableAndColumn(string sFullColumn)
		{
            string sTable = "[" + "NOTABLE" + "]";
            string sColumn = "[" + "NOCOLUMN" + "]";
            SplitTableAndColumn(sFullColumn, ref sTable, ref sColumn);

            // Tasks.Name -> [Tasks].[Name]
            return "[" + sTable + "].[" + sColumn + "]";
		}

		/// <summary>
		/// Removes every square bracket, including ones inside the name, not only the outer pair.
		/// </summary>
		public static void StripParentheses(ref string sName)
		{
			if (sName == null) return;

			// [Tasks.Name] -> Tasks.Name
			sName = sName.Replace("[", "");
			sName = sName.Replace("]", "");
		}

		/// <summary>
		/// Reads the column before and after calling SetId, so the change made by SetId can be
		/// compared.
		/// </summary>
		public void SetIdUpdate(object obj, string sDbTable, string sDbColumn)
		{
			string sBeforeValue = GetValue(sDbColumn);

			SetId(obj, sDbTable, sDbColumn);

			string sAfterValue = GetValue(sDbColumn);
			int val = String.Compare(sBeforeValue, sAfterValue, true);
		}

		// Given an ID can be sent as a string or a TreeListItem, set if the record exists
		public void SetId(object obj, string sDbTable, string sDbColumn)
		{
			if (obj == null) return;

			string sBeforeValue = GetValue(sDbColumn);

			string sId = sBeforeValue;
			if (obj is TreeListItem)
			{
				TreeListItem Item = (TreeListItem)obj;
				sId = Item.Value.ToString();
			}
			else if (obj is string)
			{
				sId = (string)obj;
			}

			// Nothing is written unless GetRecordSet finds the id in the given table, so an
			// unknown id leaves the column untouched.
			BaseDataSet Set = this.GetRecordSet(sId, sDbTable, false);
			if (Set == null) return;

			this.SetValue(sDbColumn, sId);
		}

		/// <summary>
		/// Searches this set's table for the first row whose GUID matches sId exactly, case
		/// included, and returns the column as text. A missing table, an empty table or no match
		/// returns "".
		/// </summary>
		public string GetValue(string sId, string sDbColumn)
		{
			if (sDbTable == null || sDbTable.Length == 0) return "";
			DataTable table = Tables[sDbTable];
			if (table == null) return "";
			if (table.Rows.Count == 0) return "";

			foreach (DataRow Row in table.Rows)
			{
				if (String.Compare(Row["GUID"].ToString(), sId, false) == 0)
				{
					return Row[sDbColumn].ToString();
				}
			}
			return "";
		}
		public bool GetValueAsBool(string sDbColumn)
		{
			return Globals.StringToBool(GetValue(sDbColumn));
		}
		public double GetValueAsDouble(string sDbColumn)
		{
			return Globals.StringToDouble(GetValue(sDbColumn));
		}
		public DateTime GetValueAsDateTime(string sDbColumn)
		{
			return Globals.StringToDateTime(GetValue(sDbColumn));
		}
		public int GetValueAsInt(string sDbColumn)
		{
			return (int)Globals.StringToLong(GetValue(sDbColumn));
		}
		public long GetValueAsLong(string sDbColumn)
		{
			return Globals.StringToLong(GetValue(sDbColumn));
		}

		/// <summary>
		/// With 2 places, the "C" format uses the current culture's default currency digits; any
		/// other count is passed explicitly, for example 3 gives "C3".
		/// </summary>
		public string GetDoubleValueAsCurrency(string sDbColumn, int nDecimalPlaces = 2)
		{
			if (nDecimalPlaces == 2)
			{
                return GetDoubleValue(sDbColumn).ToString("C");
			}
			else
			{
                return GetDoubleValue(sDbColumn).ToString("C" + nDecimalPlaces.ToString());
			}
		}

		public string GetDoubleValueAsText(string sDbColumn)
		{
			return GetValue(sDbColumn);
		}
		public double GetDoubleValue(string sDbColumn)
		{
			return Globals.StringToDouble(GetDoubleValueAsText(sDbColumn));
		}

		// Given a double can be sent as a string or a TreeListItem, set if the record exists
		public void SetDoubleValue(object obj, string sDbColumn)
		{
			if (obj == null) return;

			string sValue = GetDoubleValueAsText(sDbColumn);

			if (obj is TreeListItem)
			{
				TreeListItem Item = (TreeListItem)obj;
				sValue = Item.Value.ToString();
			}
			else if (obj is string)
			{
				sValue = (string)obj;
			}
			else if (obj is double)
			{
                sValue = obj.ToString();
            }

			double dValue = Globals.StringToDouble(sValue);

			string sDoubleValue = dValue.ToString();
			SetValue(sDbColumn, sDoubleValue);
		}

		public string GetGUID()
		{
			return GetValue("GUID");
		}

		/// <summary>
		/// Keeps GUIDs in first-seen row order, and a GUID that appears on more than one row is
		/// listed once.
		/// </summary>
		public ArrayList GetAllGuids()
		{
			ArrayList Guids = new ArrayList();
			DataTable table = Tables[sDbTable];
			if (table == null) return Guids;

			foreach (DataRow Row in table.Rows)
			{
                if (HasColumn("Name"))
                {
                    string sName = Row["Name"].ToString();
                }
                string sGuid = Row["GUID"].ToString();
                // get rid of duplicates
                if (Guids.IndexOf(sGuid) < 0) Guids.Add(sGuid);
            }
			return Guids;
		}

		/// <summary>
		/// Same walk as GetAllGuids but returns a typed list.
		/// </summary>
		public List<String> GetAllRecordIds()
		{
			List<String> Guids = new List<String>();
			DataTable table = Tables[sDbTable];
			if (table == null) return Guids;

			foreach (DataRow Row in table.Rows)
			{
                if (HasColumn("Name"))
                {
                    string sName = Row["Name"].ToString();
                }
                string sGuid = Row["GUID"].ToString();
                // get rid of duplicates
                if (Guids.IndexOf(sGuid) < 0) Guids.Add(sGuid);
           }
			return Guids;
		}
		/// <summary>
		/// Joins the ids with commas and no spaces. An absent table gives "".
		/// </summary>
		public string GetAllRecordIdsAsString()
		{
			return String.Join(",", GetAllRecordIds());
		}

		/// <summary>
		/// Brackets are removed from the name column before the lookup. CR and LF are each replaced
		/// by a space, so CRLF becomes two spaces. The result is cut to at most 100 characters.
		/// </summary>
		public virtual string GetName()
		{
			if (string.IsNullOrEmpty(this.sDbNameColumn)) return "";
			string sName = this.sDbNameColumn.Replace("[", "");
			sName = sName.Replace("]", "");
			string sRecordType = GetValue(sName);

            // Replace CRLF with space so as not to effect combo
            sRecordType = sRecordType.Replace("\r", " ");
            sRecordType = sRecordType.Replace("\n", " ");
            sRecordType = sRecordType.Substring(0, Math.Min(100, sRecordType.Length));

            return sRecordType;
		}

		public virtual void SetName(string sNewName)
		{
			SetValue(this.sDbNameColumn, sNewName);
		}

		/// <summary>
		/// Base default of 0. Subclasses override GetValue and GetValueFmt together; "F2" means two
		/// fixed decimals.
		/// </summary>
		public virtual double GetValue()
		{
			return 0;
		}

		public virtual string GetValueFmt()
		{
			return "F2";
		}

		public virtual double GetValue(DataRow Row)
		{
			return 0;
		}

		/// <summary>
		/// Record types without notes throw here, so callers need a type that overrides this
		/// method.
		/// </summary>
		public virtual void SetNotes(Object obj)
		{
			throw new System.Exception("Notes cannot be set on this record type: " + this.GetType().ToString());
		}

		public virtual string GetNotes()
		{
			return "";
		}

		/// <summary>
		/// Records whose table has no Summary column are never summaries.
		/// </summary>
		public virtual bool IsSummary()
		{
			if (!this.HasColumn("Summary")) return false;
			return Globals.StringToBool(GetValue("Summary"));
		}
		public virtual bool IsActive()
		{
			return true;
		}

		/// <summary>
		/// The date is added only for years after 1970. This skips the default DateTime (year 1)
		/// returned by the base GetStartDate.
		/// </summary>
		public virtual string GetErrorDetailAsString()
		{
			string sErrorDetail = "GUID: " + GetGUID();
			string sRecordName = GetName();
			if (!string.IsNullOrEmpty(sRecordName)) sErrorDetail += ", Name: " + sRecordName;
			double dValue = GetValue();
			sErrorDetail += ", Value: " + dValue.ToString();
			DateTime dt = GetStartDate();
			if (dt.Year > 1970) sErrorDetail += ", Date: " + dt.ToShortDateString() + " " + dt.ToLongTimeString();
			string sUsername = GetUserName();
			string sQbName = GetQbEmployeeName();
			sErrorDetail += ", Username: " + sUsername + ", Qb Employee: " + sQbName;
			return sErrorDetail;
		}

		/// <summary>
		/// False when sDbTable is unset or its table is absent from this DataSet.
		/// </summary>
		public bool HasColumn(string sColumn)
		{
			if (sDbTable == null || sDbTable.Length == 0) return false;
			DataTable table = Tables[sDbTable];
			if (table == null) return false;

			return table.Columns.IndexOf(sColumn) >= 0;
		}

		public static bool HasColumn(DataTable table, string sColumn)
		{
			if (table == null) return false;
			return table.Columns.IndexOf(sColumn) >= 0;
		}

		public DataColumn GetDataColumn(string sColumn)
		{
			if (!HasColumn(sColumn)) return null;
			if (sDbTable == null || sDbTable.Length == 0) return null;

			DataTable table = Tables[sDbTable];
			if (table == null) return null;
			return table.Columns[sColumn];
		}

		/// <summary>
		/// Falls back to string when the column does not exist, so callers always receive a type.
		/// </summary>
		public System.Type GetColumnDataType(string sColumn)
		{
			DataColumn col = GetDataColumn(sColumn);
			if (col == null) return typeof(string);
			return col.DataType;
		}

		public virtual string GetObjectColorAsString()
		{
			if (this.HasColumn("Color")) return GetValue("Color");
			return "";
		}
		public string GetObjectColorAsStringBase()
		{
			if (this.HasColumn("Color")) return GetValue("Color");
			return "";
		}
        /// <summary>
        /// An empty value and the stored text "0" both mean no color and give "". Otherwise the hex
        /// text comes from the virtual GetObjectColor, so overrides affect it.
        /// </summary>
        public string GetObjectHtmlColorStringBase()
        {
            if (this.HasColumn("Color"))
            {
                string sCol = GetValue("Color");
                if (string.IsNullOrEmpty(sCol)) return "";
                if (sCol == "0") return "";
                return Globals.ColorToHexString(this.GetObjectColor());
            }
            return "";
        }
        public virtual Color GetObjectColor()
		{
			if (this.HasColumn("Color")) return Globals.StringToColor(GetValue("Color"), Color.Black);
			return Color.Black;
		}

		// virtual object GetObjectColor() has a default black color, which is sometimes undesirable
		public virtual object GetObjectColorOrNull()
		{
			if (this.HasColumn("Color") && !string.IsNullOrEmpty(GetValue("Color"))) return GetObjectColor();
			return null;
		}

		/// <summary>
		/// Strings are parsed as HTML colors, such as "#FF0000", before storing. Objects that are
		/// neither strings nor Colors are ignored, as are records without a Color column.
		/// </summary>
		public virtual void SetObjectColor(object obj)
		{
			if (!this.HasColumn("Color")) return;

			if (obj is String) obj = ColorTranslator.FromHtml((string)obj);
			if (obj is Color)
			{
				Color col = (Color)obj;
				string sColor = Globals.ColorToString(col);
				SetValue("Color", sColor);
				return;
			}
		}
	
		/// <summary>
		/// Stamps the current time in the user's time zone as short date plus long time, both
		/// formatted in the current culture.
		/// </summary>
		public void SetModified()
		{
			DateTime Date = ConvertDateWithUserTimeZone(DateTime.Now, false);
			string sDate = Date.ToShortDateString() + " " + Date.ToLongTimeString();
            SetValue("Modified", sDate);
        }

		// Should the UI restart after this type of record is created
		public virtual bool RestartRequiredOnCreation()
		{
			return false;
		}
		// Should the UI (re)load upon changes to this type of data
		public virtual bool RestartRequiredOnRecentChange()
		{
			return false;
		}

		// Override if the TreeList needs updating when this type of record changes
		public virtual bool FilterTreeUpdateRequiredOnRecentChange()
		{
			bool bReturn = bFolderChanged;
			bFolderChanged = false;
			return bReturn;
		}

		/// <summary>
		/// Fills the REPL_COL_EQ_QUEST, REPL_COL_NAME and REPL_QUEST_LIST placeholders in the
		/// command text with this set's custom columns of the given view type, and adds one
		/// VarWChar(255) parameter per column. OleDb '?' parameters are positional, so each
		/// parameter's place in the list must match its '?' in the text. If the Columns table is
		/// absent, the placeholders are removed so the SQL stays valid.
		/// </summary>
		public void AddCustomColumns(OleDbCommand Command, ColumnSet.VIEW_TYPE AddViewType, bool bInsertAtEnd)
		{
			ColumnSet Columns = GetGlobalColumnSet(false);
			if (Columns == null || Columns.Tables == null || Columns.Tables.Count == 0)
			{
				return;
			}
			DataTable table = Columns.Tables["Columns"];

            if (table == null)
            {
                // Remove the columns listed in Update command string
                string strCommandText = Command.CommandText;
                strCommandText = strCommandText.Replace("REPL_COL_EQ_QUEST", "");
                strCommandText = strCommandText.Replace("REPL_COL_NAME", "");
                strCommandText = strCommandText.Replace("REPL_QUEST_LIST", "");
                Command.CommandText = strCommandText;
                return;
            }

            string strUpdateColEqQuestList = "";
			string strFullColNameList = "";
            string strQuestList = "";

            foreach (DataRow Row in table.Rows)
			{
				string sColumnId = Row["GUID"].ToString();
				string sColumnName = Row["Name"].ToString();
				string sColumnViewType = Row["ViewType"].ToString();
				string sColumnFieldName = Row["FieldName"].ToString();

                if (Globals.StringToLong(sColumnViewType) == (int)AddViewType)
				{
					OleDbParameter param = new OleDbParameter(sColumnFieldName, OleDbType.VarWChar, 255, sColumnFieldName);
					// For INSERT, new parameters are appended. For UPDATE, each one goes just
					// before the last parameter, the one bound to the WHERE clause, so they stay
					// in the order of their SET entries.
					if (bInsertAtEnd)
					{
						// Works for params for... INSERT INTO ...
						Command.Parameters.Add(param);						
					}
					else
					{
						// Works for params for... UPDATE ... SET ... WHERE ...
						Command.Parameters.Insert(Command.Parameters.Count - 1, param);
					}

                    // Where the string to build is: UPDATE Tasks SET ..., Tasks.UserDefinedText1 = ?, Tasks.UserDefinedText21 = ?, ... WHERE
                    strUpdateColEqQuestList = strUpdateColEqQuestList + ", [" + sDbTable + "].[" + sColumnFieldName + "] = ?";

                    // Where the string to build is: INSERT INTO Tasks (..., Tasks.UserDefinedText1, Tasks.UserDefinedText2, ...) VALUES (...)
                    strFullColNameList = strFullColNameList + ", [" + sDbTable + "].[" + sColumnFieldName + "]";
                    strQuestList += ", ?";
				}
			}

			string strCommand = Command.CommandText;
			// All three placeholders are replaced on every call; a command contains only the ones
			// that fit its statement type.
			strCommand = strCommand.Replace("REPL_COL_EQ_QUEST", strUpdateColEqQuestList);
			strCommand = strCommand.Replace("REPL_COL_NAME", strFullColNameList); // As full table.column
            strCommand = strCommand.Replace("REPL_QUEST_LIST", strQuestList);
            Command.CommandText = strCommand;
        }

		/// <summary>
		/// Custom columns are matched by display name, not field name. For each column of this
		/// record's type, the source field with the same name under the source's type is found, and
		/// its value is copied only when both tables have their field.
		/// </summary>
		public void CopyCustomColumnsFromRecordset(BaseDataSet SrcRecordset)
		{
			if (SrcRecordset == null)
            {
                return;
			}
			ColumnSet Columns = GetGlobalColumnSet(false);
			if (Columns == null || Columns.Tables == null || Columns.Tables.Count == 0)
            {
                return;
			}
			foreach (DataRow Row in Columns.Tables["Columns"].Rows)
			{
				string sName = Row["GUID"].ToString();
				string sColumnName = Row["Name"].ToString();
				string sColumnViewType = Row["ViewType"].ToString();
				string sColumnFieldName = Row["FieldName"].ToString();
				if (Globals.StringToLong(sColumnViewType) == (int)nCustomColumnType)
				{
					string sSrcDbColumn = Columns.GetDbColumnFromName(sColumnName, SrcRecordset.nCustomColumnType);
					if (!string.IsNullOrEmpty(sSrcDbColumn))
                    {
                        bool bSrcCustomField = SrcRecordset.HasColumn(sSrcDbColumn);
						bool bCustomField = this.HasColumn(sColumnFieldName);
						if (bSrcCustomField && bCustomField)
						{
							string sValue = SrcRecordset.GetValue(sSrcDbColumn);
							SetValue(sColumnFieldName, sValue);
						}
					}
				}
			}
		}
		public virtual string GetUserName()
		{
			return "Unknown username";
		}
		public virtual string GetQbEmployeeName()
		{
			return "Unknown Qb name";
		}
		public virtual DateTime GetStartDate()
		{
			return new DateTime();
		}
		public virtual DateTime GetFinishDate()
		{
			return new DateTime();
		}
		public virtual void SetStartDateNoUpdate(System.DateTime StartDate)
		{
            // Do nothing
        }
		public virtual void SetEndDateNoUpdate(System.DateTime EndDate)
		{
            // Do nothing
        }
		public virtual void SetDateRange(System.DateTime StartDate, DateTime EndDate)
		{
            // Do nothing
        }
		public virtual DateTime GetEarliestStartDate()
		{
			return new DateTime();
		}

		/// <summary>
		/// Attachments are kept as one comma-separated string in COL_ATTACHMENTS. Each entry is
		/// either an attachment record id or a file path.
		/// </summary>
		public virtual string GetAttachments()
		{
			if (this.HasColumn(COL_ATTACHMENTS)) return GetValue(COL_ATTACHMENTS);
			return "";
		}
		/// <summary>
		/// Empty entries are dropped, so "a,,b" gives [a, b] and an empty column gives an empty
		/// list.
		/// </summary>
		public virtual List<string> GetAttachmentsAsList()
		{
			List<string> List = new List<string>();
			string sText = GetAttachments();
			string[] attachments = sText.Split(',');
			foreach (string att in attachments)
			{
				if (!string.IsNullOrEmpty(att)) List.Add(att);
			}
			return List;
		}

		/// <summary>
		/// Accepts a string, which is trimmed, an AttachmentsProperty, or a List&lt;string&gt;,
		/// which is joined with commas. Any other object type is ignored, as is a record without
		/// the column.
		/// </summary>
		public void SetAttachments(object obj)
		{
			if (!this.HasColumn(COL_ATTACHMENTS))
			{
				return;
			}
			string sText = obj as string;
			if (sText != null)
			{
				sText = sText.Trim();
				SetValue(COL_ATTACHMENTS, sText);
				return;
			}
			AttachmentsProperty AttachmentsProp = obj as AttachmentsProperty;
			if (AttachmentsProp != null)
			{
				sText = AttachmentsProp.GetValue();
				if (sText != null)
				{
					sText = sText.Trim();
				}
				SetValue(COL_ATTACHMENTS, sText);
				return;
			}
			List<string> List = obj as List<string>;
			if (List != null)
			{
				sText = String.Join(",", List);
				SetValue(COL_ATTACHMENTS, sText);
				return;
			}
		}

		/// <summary>
		/// Adds an attachment only if the exact string is not already listed, then rewrites the
		/// whole list.
		/// </summary>
		public void AddAttachment(string sAttachment)
		{
			if (!this.HasColumn(COL_ATTACHMENTS))
			{
				return;
			}
			List<string> List = GetAttachmentsAsList();
			int i = List.IndexOf(sAttachment);
			if (i >= 0)
			{
				return;// Already exists
			}
			List.Add(sAttachment);
			this.SetAttachments(List);
		}

		/// <summary>
		/// Removes only the first exact match; an entry that is not listed leaves the record
		/// unchanged.
		/// </summary>
		public void RemoveAttachment(string sAttachment)
		{
			if (!this.HasColumn(COL_ATTACHMENTS))
			{
				return;
			}
			List<string> List = GetAttachmentsAsList();
			int i = List.IndexOf(sAttachment);
			if (i < 0)
			{
				return;// Not found
			}
			List.RemoveAt(i);
			this.SetAttachments(List);
		}

		/// <summary>
		/// Returns names in list order, joined by commas.
		/// </summary>
		public string GetAttachmentNames()
		{
			// Converts the list of hard or soft attachments (GUIDs...) into the actual attachment names
			string sNames = "";
			List<string> List = GetAttachmentsAsList();
			foreach (string sAttachment in List)
			{
				string sName = GetAttachmentName(sAttachment);
				if (!string.IsNullOrEmpty(sNames)) sNames += ",";
				sNames += sName;
			}
			return sNames;
		}

		/// <summary>
		/// An entry with no '\', '/' or ':' is treated as an id and looked up. Its name is used
		/// only when exactly one record matches. Paths, and ids that match zero or several records,
		/// are returned unchanged.
		/// </summary>
		public string GetAttachmentName(string sAttachment)
		{
			string sAttachmentName = sAttachment;
			AttachmentSet Set = new AttachmentSet(GlobalVars);
			int nRecords = 0;
			if (!sAttachment.Contains('\\') && !sAttachment.Contains('/') && !sAttachment.Contains(':'))
			{
				// Contains no path info, so it is a GUID to look up in the AttachmentSet
				nRecords = Set.QueryById(sAttachment);
			}
			// Otherwise it contains path info, so this is a hard link file name -- which is already a suitable name
			if (nRecords == 1)
			{
				sAttachmentName = Set.GetName();
			}
			return sAttachmentName;
		}

		/// <summary>
		/// Same lookup as GetAttachmentNames, but returns one name per entry in a new list.
		/// </summary>
		public virtual List<string> GetAttachmentNamesAsList()
		{
            // Converts the list of hard or soft attachments (GUIDs...) into the actual attachment names
            // Make a new list that is a copy of the original GUID list, then replace each element
            List<string> List = new List<string>(GetAttachmentsAsList());
            for (int i = 0; i < List.Count; i++)
            {
                string sAttachment = List[i];
                string sName = GetAttachmentName(sAttachment);
                List[i] = sName;
            }
            return List;
        }
	}
}
