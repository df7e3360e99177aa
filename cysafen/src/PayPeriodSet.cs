/*
 * Stores pay periods (a start date, an end date, approval and export details) in the PayPeriods
 * table, and works out which period contains a given day. The constructor fixes the table and the
 * OleDb commands that BaseDataSet uses to load and save rows. QueryByDates is the core lookup: it
 * swaps in a filtered SELECT, fills the set and counts the rows. The static This/Last/Next
 * helpers, the start-of-period checks and the drop-down and menu builders all run that lookup on a
 * fresh PayPeriodSet, so the caller's own SELECT is left alone. The rest of the file maps stored
 * columns to grid columns, editable properties and record menu entries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.ComponentModel;

using cysafen;

namespace cysafen
{
    public class PayPeriodSet : BaseDataSet
    {
        public PayPeriodSet(GlobalVars gv)
            : base(gv)
        {
            // Table and column names used by the base class; the record's display name column is
            // StartDate, which is why GetName and the grid header call the start date the name.
            sDbTable = "PayPeriods";
            sDbNameColumn = "[StartDate]";
            sImageName = Images.RECORD_PAYPERIOD_ENABLED;
            sDisplayName = "Pay period";
            sDisplayDesc = "Date range for paying employees";

            // SELECT
            this.SelectCommand = new OleDbCommand("SELECT * FROM PayPeriods ORDER BY StartDate DESC", this.Connection);
            // Timeout is in seconds; the select is sorted newest start first, which the grid sort
            // set in InitializeGridColumns repeats.
            this.SelectCommand.CommandTimeout = 30;
            this.DataAdapter.SelectCommand = this.SelectCommand;
            // UPDATE
            this.UpdateCommand = new OleDbCommand("UPDATE PayPeriods SET Created = ?, Modified = ?, Description = ?, StartDate = ?, EndDate = ?, Approved = ?, ApprovedID = ?, ApprovedDate = ?, ApprovedHistory = ?, Exported = ?, ExportedID = ?, ExportedDate = ?, ExportedNotes = ? WHERE (GUID = ?)", this.Connection);
            // OleDb binds '?' markers by position, not by name, so each Parameters.Add here must
            // stay in the same order as the SET list, with GUID last for the WHERE clause. Each
            // parameter takes its value from the DataRow column named in its last argument.
            this.UpdateCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            this.UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            this.UpdateCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
            this.UpdateCommand.Parameters.Add(new OleDbParameter("StartDate", OleDbType.DBTimeStamp, 8, "StartDate"));
            this.UpdateCommand.Parameters.Add(new OleDbParameter("EndDate", OleDbType.DBTimeStamp, 8, "EndDate"));
            this.UpdateCommand.Parameters.Add(new OleDbParameter("Approved", OleDbType.Integer, 4, "Approved"));
            this.UpdateCommand.Parameters.Add(new OleDbParameter("ApprovedID", OleDbType.VarWChar, 255, "ApprovedID"));
            this.UpdateCommand.Parameters.Add(new OleDbParameter("ApprovedDate", OleDbType.DBTimeStamp, 8, "ApprovedDate"));
            // The two long text columns (ApprovedHistory, ExportedNotes) get a far larger size
            // than the 255-character fields.
            this.UpdateCommand.Parameters.Add(new OleDbParameter("ApprovedHistory", OleDbType.VarWChar, 1073741823, "ApprovedHistory"));
            this.UpdateCommand.Parameters.Add(new OleDbParameter("Exported", OleDbType.Integer, 4, "Exported"));
            this.UpdateCommand.Parameters.Add(new OleDbParameter("ExportedID", OleDbType.VarWChar, 255, "ExportedID"));
            this.UpdateCommand.Parameters.Add(new OleDbParameter("ExportedDate", OleDbType.DBTimeStamp, 8, "ExportedDate"));
            this.UpdateCommand.Parameters.Add(new OleDbParameter("ExportedNotes", OleDbType.VarWChar, 1073741823, "ExportedNotes"));
            this.UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            // INSERT
            this.InsertCommand = new OleDbCommand("INSERT INTO PayPeriods ([GUID], [Created], [Modified], [Description], [StartDate], [EndDate], [Approved], [ApprovedID], [ApprovedDate], [ApprovedHistory], [Exported], [ExportedID], [ExportedDate], [ExportedNotes]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", this.Connection);
            // For the insert, GUID comes first, matching its place in the column list; reordering
            // either the list or these calls would put values in the wrong columns.
            this.InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            this.InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            this.InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            this.InsertCommand.Parameters.Add(new OleDbParameter("Description", OleDbType.VarWChar, 255, "Description"));
            this.InsertCommand.Parameters.Add(new OleDbParameter("StartDate", OleDbType.DBTimeStamp, 8, "StartDate"));
            this.InsertCommand.Parameters.Add(new OleDbParameter("EndDate", OleDbType.DBTimeStamp, 8, "EndDate"));
            this.InsertCommand.Parameters.Add(new OleDbParameter("Approved", OleDbType.Integer, 4, "Approved"));
            this.InsertCommand.Parameters.Add(new OleDbParameter("ApprovedID", OleDbType.VarWChar, 255, "ApprovedID"));
            this.InsertCommand.Parameters.Add(new OleDbParameter("ApprovedDate", OleDbType.DBTimeStamp, 8, "ApprovedDate"));
            this.InsertCommand.Parameters.Add(new OleDbParameter("ApprovedHistory", OleDbType.VarWChar, 1073741823, "ApprovedHistory"));
            this.InsertCommand.Parameters.Add(new OleDbParameter("Exported", OleDbType.Integer, 4, "Exported"));
            this.InsertCommand.Parameters.Add(new OleDbParameter("ExportedID", OleDbType.VarWChar, 255, "ExportedID"));
            this.InsertCommand.Parameters.Add(new OleDbParameter("ExportedDate", OleDbType.DBTimeStamp, 8, "ExportedDate"));
            this.InsertCommand.Parameters.Add(new OleDbParameter("ExportedNotes", OleDbType.VarWChar, 1073741823, "ExportedNotes"));
            // DELETE
            this.DeleteCommand = new OleDbCommand("DELETE FROM PayPeriods WHERE ([GUID] = ?)", this.Connection);
            // Rows are deleted by GUID alone, so GUID must be unique for each pay period.
            this.DeleteCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));

            // Hands all four commands to the adapter, so the base class's Fill and Update use
            // them.
            this.DataAdapter.SelectCommand = this.SelectCommand;
            this.DataAdapter.UpdateCommand = this.UpdateCommand;
            this.DataAdapter.InsertCommand = this.InsertCommand;
            this.DataAdapter.DeleteCommand = this.DeleteCommand;
        }

        /// <summary>
        /// Lets the base class make a new, empty PayPeriodSet that shares this one's GlobalVars.
        /// </summary>
        protected override BaseDataSet CreateInstance()
        {
            return new PayPeriodSet(GlobalVars);
        }

        /// <summary>
        /// Finds every stored period that touches the range StartDate..EndDate and returns how many
        /// were loaded. A period matches if it holds the start day, holds the end day, or lies
        /// wholly inside the range. Example: asked for the 10th to the 20th, a period running the
        /// 1st to the 14th matches the first test, and one running the 12th to the 15th matches the
        /// third. This replaces this instance's SelectCommand, so later fills of the same object
        /// keep the filter; the helpers below therefore always query a new PayPeriodSet.
        /// </summary>
        public int QueryByDates(DateTime StartDate, DateTime EndDate)
        {
            // Check overlap and enclosure
            string sWhere = "";
            sWhere = sWhere + "(StartDate <= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true);
            sWhere = sWhere + " AND ";
            sWhere = sWhere +       " EndDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true) + ")";
            sWhere += " OR ";
            sWhere = sWhere + "(StartDate <= " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true);
            sWhere = sWhere + " AND ";
            sWhere = sWhere +       " EndDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true) + ")";
            sWhere += " OR ";
            sWhere = sWhere + "(StartDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true);
            sWhere = sWhere + " AND ";
            sWhere = sWhere +       " EndDate <= " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true) + ")";
            // Dates go into the SQL as text built by Globals.BuildSQLQueryDateString, not as
            // parameters. The result keeps the newest-start-first order.
            SelectCommand = new OleDbCommand("SELECT * FROM PayPeriods WHERE " + sWhere + " ORDER BY StartDate DESC", Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            // Get num rows
            int nRows = 0;
            DataTable dt = Tables["PayPeriods"];
            // If Fill created no PayPeriods table, the count stays 0.
            if (dt != null)
            {
                nRows = dt.Rows.Count;
            }

            return nRows;
        }

        /// <summary>
        /// Returns the stored period that touches Start..End, loaded again by its GUID through
        /// GetPayPeriodSet, or null when none matches. The search runs on a separate set, so this
        /// object's own rows and SELECT stay the same.
        /// </summary>
        public cysafen.PayPeriodSet QueryPayPeriodByDates(DateTime Start, DateTime End)
        {
            cysafen.PayPeriodSet ppset = new cysafen.PayPeriodSet(GlobalVars);
            if (ppset.QueryByDates(Start, End) == 0)
            {
                return null;
            }
            DataTable dt = ppset.Tables[ppset.sDbTable];
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return null;
            }

            // The GUID is read from the set just filled, whose rows are sorted latest start first.
            string sGuid = ppset.GetValue("GUID");
            return GetPayPeriodSet(sGuid, false);
        }

        /// <summary>
        /// Gives the bounds of the period that contains the current moment. When there is none,
        /// both outputs stay at the default DateTime (year 1), which callers test with Year &lt;
        /// 1970.
        /// </summary>
        public static void QueryThisPayPeriodDates(GlobalVars GlobalVars, out DateTime Start, out DateTime End)
        {
            Start = new DateTime();
            End = new DateTime();

            cysafen.PayPeriodSet qps = new cysafen.PayPeriodSet(GlobalVars);
            cysafen.PayPeriodSet ppset = qps.QueryPayPeriodByDates(DateTime.Now, DateTime.Now);
            if (ppset == null)
            {
                return;
            }
            Start = ppset.GetStartDate();
            End = ppset.GetEndDate();
            // End becomes midnight after the last day, so it can serve as an exclusive upper
            // bound. Example: an EndDate of the 14th gives the 15th at 00:00, which covers the
            // whole 14th.
            End = End.Date.AddDays(1);
        }

        /// <summary>
        /// Finds the current period, then the period that holds the day before it starts. If either
        /// lookup finds nothing, both outputs stay at the default DateTime.
        /// </summary>
        public static void QueryLastPayPeriodDates(GlobalVars GlobalVars, out DateTime Start, out DateTime End)
        {
            Start = new DateTime();
            End = new DateTime();

            cysafen.PayPeriodSet qps = new cysafen.PayPeriodSet(GlobalVars);
            cysafen.PayPeriodSet ppThis = qps.QueryPayPeriodByDates(DateTime.Now, DateTime.Now);
            if (ppThis == null)
            {
                return;
            }

            DateTime ThisStart = ppThis.GetStartDate();
            DateTime ThisEnd = ppThis.GetEndDate();

            // qps can be used again because QueryPayPeriodByDates does its search on a new set
            // each time.
            cysafen.PayPeriodSet ppLast = qps.QueryPayPeriodByDates(ThisStart.AddDays(-1), ThisStart.AddDays(-1));
            if (ppLast == null)
            {
                return;
            }

            DateTime LastStart = ppLast.GetStartDate();
            DateTime LastEnd = ppLast.GetEndDate();

            Start = LastStart;
            End = LastEnd;
            // As with the current period, End is moved to midnight after the last day.
            End = End.Date.AddDays(1);
        }

        /// <summary>
        /// Mirror of QueryLastPayPeriodDates: after the current period, finds the one holding the
        /// day after it ends. Both outputs stay at the default DateTime if there is no current or
        /// no next period.
        /// </summary>
        public static void QueryNextPayPeriodDates(GlobalVars GlobalVars, out DateTime Start, out DateTime End)
        {
            Start = new DateTime();
            End = new DateTime();

            cysafen.PayPeriodSet qps = new cysafen.PayPeriodSet(GlobalVars);
            cysafen.PayPeriodSet ppThis = qps.QueryPayPeriodByDates(DateTime.Now, DateTime.Now);
            if (ppThis == null)
            {
                return;
            }

            DateTime ThisStart = ppThis.GetStartDate();
            DateTime ThisEnd = ppThis.GetEndDate();

            // The day after the current end must fall in the next stored period; a gap between
            // periods gives no result.
            cysafen.PayPeriodSet ppNext = qps.QueryPayPeriodByDates(ThisEnd.AddDays(1), ThisEnd.AddDays(1));
            if (ppNext == null)
            {
                return;
            }

            DateTime NextStart = ppNext.GetStartDate();
            DateTime NextEnd = ppNext.GetEndDate();

            Start = NextStart;
            End = NextEnd;
            End = End.Date.AddDays(1);
        }

        /// <summary>
        /// True when CheckTime falls on the same calendar day as the start of the current period;
        /// times of day are ignored.
        /// </summary>
        public static bool QueryIsStartOfThisPayPeriod(GlobalVars GlobalVars, DateTime CheckTime, bool bUseThisWeekIfNoPayPeriod)
        {
            DateTime Start;
            DateTime End;
            QueryThisPayPeriodDates(GlobalVars, out Start, out End);
            // The single '&' evaluates both sides, which is harmless here. When no period was
            // found and the flag is set, the start of the current week (from the user's WeekStart
            // setting) is used in its place.
            if (Start.Year < 1970 & bUseThisWeekIfNoPayPeriod)
            {
                Start = Globals.ThisWeek(GlobalVars.UserLogin.WeekStart);
            }
            // Still no usable start, so there is nothing to compare against.
            if (Start.Year < 1970)
            {
                // No pay period
                return false;
            }
            return Start.Date == CheckTime.Date;
        }

        /// <summary>
        /// Like QueryIsStartOfThisPayPeriod, but looks up the period that contains CheckTime
        /// itself. It is true only when CheckTime is that period's first day.
        /// </summary>
        public static bool QueryIsStartOfAnyPayPeriod(GlobalVars GlobalVars, DateTime CheckTime, bool bUseThisWeekIfNoPayPeriod)
        {
            DateTime Start = new DateTime();
            DateTime End = new DateTime();

            cysafen.PayPeriodSet qps = new cysafen.PayPeriodSet(GlobalVars);
            cysafen.PayPeriodSet pp = qps.QueryPayPeriodByDates(CheckTime, CheckTime);
            if (pp != null)
            {
                Start = pp.GetStartDate();
                End = pp.GetEndDate();
            }
            if (Start.Year < 1970 & bUseThisWeekIfNoPayPeriod)
            {
                // The fallback is the start of the current week, worked out from now and not from
                // CheckTime. So with the flag set, any CheckTime that has no period is compared
                // with this week's start.
                Start = Globals.ThisWeek(GlobalVars.UserLogin.WeekStart);
            }
            if (Start.Year < 1970)
            {
                // No pay period
                return false;
            }
            return Start.Date == CheckTime.Date;
        }

        /// <summary>
        /// Counts periods touching the window from nDaysPrior days ago to 14 days ahead. For
        /// example, with 190 it covers roughly the last six months plus the next two weeks.
        /// </summary>
        public int GetNumRecentPayPeriods(int nDaysPrior)
        {
            cysafen.PayPeriodSet qps = new cysafen.PayPeriodSet(GlobalVars);
            return qps.QueryByDates(DateTime.Now.AddDays(-nDaysPrior), DateTime.Now.AddDays(14));
        }

        /// <summary>
        /// Adds a 'Pay periods' group to a drop-down tree only when at least one period falls in
        /// the 190-day window. The group holds the fixed entries This, Last and Next pay period at
        /// indent level 1, followed by each recent period at indent level 2.
        /// </summary>
        public void CheckAddPayPeriodsToDropDownList(TreeListItem Parent, ref List<TreeListItem> Items)
        {
            const int MAX_PAY_PERIOD_DAYS_AGO = 190;

            cysafen.PayPeriodSet qps = new cysafen.PayPeriodSet(GlobalVars);
            if (qps.GetNumRecentPayPeriods(MAX_PAY_PERIOD_DAYS_AGO) <= 0)
            {
                return;
            }

            // Items is appended to in place. Each child's Parent is set to the header, and the
            // header's Parent is set to the caller's Parent.
            TreeListItem tlhdr = new TreeListItem("Pay periods", "", Images.GetImageStatic(Images.CALENDAR_ENABLED), 1);
            tlhdr.Parent = Parent;
            Items.Add(tlhdr);

            TreeListItem tlprev0 = new TreeListItem("This pay period", "This pay period", Images.GetImageStatic(Images.RECORD_PAYPERIOD_ENABLED), 1);
            tlprev0.Parent = tlhdr;
            Items.Add(tlprev0);

            TreeListItem tlprev1 = new TreeListItem("Last pay period", "Last pay period", Images.GetImageStatic(Images.RECORD_PAYPERIOD_ENABLED), 1);
            tlprev1.Parent = tlhdr;
            Items.Add(tlprev1);

            TreeListItem tlprev2 = new TreeListItem("Next pay period", "Next pay period", Images.GetImageStatic(Images.RECORD_PAYPERIOD_ENABLED), 1);
            tlprev2.Parent = tlhdr;
            Items.Add(tlprev2);

            // Recent periods are added after the three fixed entries, under the same header.
            qps.AddRecentPayPeriodsToDropDownList(tlhdr, ref Items, MAX_PAY_PERIOD_DAYS_AGO, 2);
        }

        /// <summary>
        /// Menu version of CheckAddPayPeriodsToDropDownList. It adds a 'Pay periods' header only
        /// when recent periods exist, and puts one entry per recent period into that header's own
        /// Items list.
        /// </summary>
        public void CheckAddPayPeriodsToMenuCmdItems(ref List<MenuCmdItem> Items)
        {
            const int MAX_PAY_PERIOD_DAYS_AGO = 190;

            cysafen.PayPeriodSet qps = new cysafen.PayPeriodSet(GlobalVars);
            if (qps.GetNumRecentPayPeriods(MAX_PAY_PERIOD_DAYS_AGO) <= 0)
            {
                return;
            }

            MenuCmdItem mhdr = new MenuCmdItem("Pay periods", Images.CALENDAR_ENABLED, null, null);
            Items.Add(mhdr);

            qps.AddRecentPayPeriodsToMenuCmdItems(ref mhdr.Items, MAX_PAY_PERIOD_DAYS_AGO);
        }

        /// <summary>
        /// Adds one tree item for each period that touches the window from nDaysPrior days ago to
        /// 14 days ahead, newest start first. Nothing is added when no period matches.
        /// </summary>
        public void AddRecentPayPeriodsToDropDownList(TreeListItem Parent, ref List<TreeListItem> Items, int nDaysPrior, int nIndentLevel)
        {
            cysafen.PayPeriodSet qps = new cysafen.PayPeriodSet(GlobalVars);
            qps.QueryByDates(DateTime.Now.AddDays(-nDaysPrior), DateTime.Now.AddDays(14));
            DataTable dt = qps.Tables[qps.sDbTable];
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return;
            }

            foreach (DataRow dr in dt.Rows)
            {
                string sDateStart = dr["StartDate"].ToString();
                string sDateEnd = dr["EndDate"].ToString();
                // Rows whose stored start or end does not parse as a date are skipped instead of
                // being shown with a default date.
                if (!Globals.IsValidDate(sDateStart) || !Globals.IsValidDate(sDateEnd))
                {
                    continue;
                }
                DateTime StartDate = Globals.StringToDateTime(sDateStart);
                DateTime EndDate = Globals.StringToDateTime(sDateEnd);
                // Add
                string sDates = StartDate.ToShortDateString() + " ~ " + EndDate.ToShortDateString();
                TreeListItem tlPayPeriod = new TreeListItem(sDates, sDates, Images.GetImageStatic(Images.RECORD_PAYPERIOD_ENABLED), nIndentLevel);
                tlPayPeriod.Parent = Parent;
                Items.Add(tlPayPeriod);
            }
        }

        /// <summary>
        /// Builds one menu entry for each period touching the window from nDaysPrior days ago to 14
        /// days ahead. Choosing an entry asks for the OnFilterByDateRange action, with the 'start ~
        /// end' label text as its only parameter.
        /// </summary>
        public void AddRecentPayPeriodsToMenuCmdItems(ref List<MenuCmdItem> Items, int nDaysPrior)
        {
            cysafen.PayPeriodSet qps = new cysafen.PayPeriodSet(GlobalVars);
            qps.QueryByDates(DateTime.Now.AddDays(-nDaysPrior), DateTime.Now.AddDays(14));
            DataTable dt = qps.Tables[qps.sDbTable];
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return;
            }

            foreach (DataRow dr in dt.Rows)
            {
                string sDateStart = dr["StartDate"].ToString();
                string sDateEnd = dr["EndDate"].ToString();
                // Rows with a start or end that does not parse as a date are left out of the menu.
                if (!Globals.IsValidDate(sDateStart) || !Globals.IsValidDate(sDateEnd))
                {
                    continue;
                }
                DateTime StartDate = Globals.StringToDateTime(sDateStart);
                DateTime EndDate = Globals.StringToDateTime(sDateEnd);
                // Add
                string sDates = StartDate.ToShortDateString() + " ~ " + EndDate.ToShortDateString();
                MenuCmdItem mi = new MenuCmdItem(sDates, Images.CALENDAR_ENABLED, null, null);
                mi.PerformMenuAction = "OnFilterByDateRange";
                mi.PerformMenuActionParameters = new object[] { sDates };
                Items.Add(mi);
            }
        }

        /// <summary>
        /// Sets the start date without saving. The values read before and after the change are
        /// compared, but nothing further is done when they differ.
        /// </summary>
        public void SetStartDate(DateTime Date)
        {
            DateTime OldStartDate = GetStartDate();
            SetStartDateNoUpdate(Date);
            DateTime NewStartDate = GetStartDate();
            if (OldStartDate != NewStartDate)
            {
                // Date has changed
            }
        }
        /// <summary>
        /// Sets the end date without saving.
        /// </summary>
        public void SetEndDate(DateTime Date)
        {
            DateTime OldStartDate = GetStartDate();
            SetEndDateNoUpdate(Date);
            DateTime NewStartDate = GetStartDate();
            if (OldStartDate != NewStartDate)
            {
                // Date has changed
            }
        }
        /// <summary>
        /// Only the date part is stored, as short-date text in the current culture. A year before
        /// 1970 (for example the default DateTime) clears the column to null.
        /// </summary>
        public override void SetStartDateNoUpdate(DateTime Time)
        {
            if (Time.Year < 1970)
            {
                SetValue("StartDate", (string)null);
                return;
            }

            string StartTime = Time.ToShortDateString();
            SetValue("StartDate", StartTime);
        }
        /// <summary>
        /// Same rule as the start date: the time is dropped, and a year before 1970 clears EndDate
        /// to null.
        /// </summary>
        public override void SetEndDateNoUpdate(DateTime Time)
        {
            if (Time.Year < 1970)
            {
                SetValue("EndDate", (string)null);
                return;
            }

            string EndTime = Time.ToShortDateString();
            SetValue("EndDate", EndTime);
        }
        public override DateTime GetStartDate()
        {
            return GetValueAsDateTime("StartDate");
        }
        public DateTime GetEndDate()
        {
            return GetValueAsDateTime("EndDate");
        }
        /// <summary>
        /// Returns null instead of a year-1 DateTime when no start date is stored, so a property
        /// grid shows an empty value.
        /// </summary>
        public object GetStartDateAsObject()
        {
            DateTime StartTime = GetStartDate();
            if (StartTime.Year < 1970)
            {
                return null;
            }
            return StartTime;
        }
        /// <summary>
        /// Returns null when no usable end date is stored.
        /// </summary>
        public object GetEndDateAsObject()
        {
            DateTime EndTime = GetEndDate();
            if (EndTime.Year < 1970)
            {
                return null;
            }
            return EndTime;
        }
        /// <summary>
        /// Accepts a DateTime or a date string from the property grid. Any other type, null
        /// included, is ignored without error.
        /// </summary>
        public void SetStartDateUpdate(object obj)
        {
            if (obj is DateTime)
            {
                DateTime StartTime = (DateTime)obj;
                SetStartDate(StartTime);
                return;
            }
            if (obj is string)
            {
                DateTime StartTime = Globals.StringToDateTime((string)obj);
                SetStartDate(StartTime);
                return;
            }
        }
        /// <summary>
        /// End-date counterpart of SetStartDateUpdate, with the same accepted types.
        /// </summary>
        public void SetEndDateUpdate(object obj)
        {
            if (obj is DateTime)
            {
                DateTime EndTime = (DateTime)obj;
                SetEndDate(EndTime);
                return;
            }
            if (obj is string)
            {
                DateTime EndTime = Globals.StringToDateTime((string)obj);
                SetEndDate(EndTime);
                return;
            }
        }

        /// <summary>
        /// Writes the approval flag, the current user's id and the current date and time, then
        /// calls Update at once, so the change is saved right away. The user id and time are
        /// written even when approval is being cleared.
        /// </summary>
        public void SetApproved(bool bApproved)
        {
            SetValue("Approved", bApproved);
            SetValue("ApprovedID", GlobalVars.UserLogin.sUserId);
            SetValue("ApprovedDate", DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
            Update();

            // TimeOff Hook
            if (bApproved && TimeOffPolicySet.bDeferTimeOffAccruals)
            {
                TimeOffPolicySet.DeferTimeOffEndDate = GetEndDate();
                // The deferral end is this period's last day at 08:00. Example: an EndDate of the
                // 14th gives the 14th at 08:00:00.
                TimeOffPolicySet.DeferTimeOffEndDate = new DateTime(TimeOffPolicySet.DeferTimeOffEndDate.Year, TimeOffPolicySet.DeferTimeOffEndDate.Month, TimeOffPolicySet.DeferTimeOffEndDate.Day, 8, 0, 0, 0);
                TimeOffPolicySet.bDeferAccrueNow = true;
                string sError;
                cysafen.TimeOffPolicySet toSet = new cysafen.TimeOffPolicySet(GlobalVars);
                toSet.RunInThreadTimeOffAccruals(out sError);
            }
        }

        /// <summary>
        /// Builds text such as 'Approved: &lt;date&gt; &lt;time&gt; by &lt;name&gt;', or 'Approved:
        /// Never'. If the flag is set but the date is missing or early, it reads 'Never', with ' by
        /// &lt;name&gt;' still added when the approver is found.
        /// </summary>
        public string GetApprovedStatus()
        {
            string sStatus = "";
            bool bApproved = GetValueAsBool("Approved");
            DateTime ApprovedDate = GetValueAsDateTime("ApprovedDate");
            string sApprovedID = GetValue("ApprovedID");
            // The approver's name is looked up through GetUserSet. If no user matches, the name is
            // left out.
            cysafen.UserSet uset = GetUserSet(sApprovedID, false);
            string sApprovedBy = "";
            if (uset != null)
            {
                sApprovedBy = uset.GetName();
            }

            if (bApproved && ApprovedDate.Year > 1970)
            {
                sStatus = ApprovedDate.ToShortDateString() + " " + ApprovedDate.ToShortTimeString();
            }
            else
            {
                sStatus = "Never";
            }
            if (bApproved && !string.IsNullOrEmpty(sApprovedBy))
            {
                sStatus = sStatus + " by " + sApprovedBy;
            }

            return "Approved: " + sStatus;
        }

        /// <summary>
        /// Returns the approver's name only when the period is marked approved and the user can be
        /// found; otherwise it returns an empty string.
        /// </summary>
        public string GetApprovedByAsString()
        {
            if (!GetValueAsBool("Approved"))
            {
                return "";
            }

            string sApprovedID = GetValue("ApprovedID");
            cysafen.UserSet uset = GetUserSet(sApprovedID, false);
            if (uset == null)
            {
                return "";
            }

            return uset.GetName();
        }

        /// <summary>
        /// Builds the grid filter on PayPeriods.StartDate from the 'Date range' option, then adds
        /// any 'Created' range. sAutoFilter is cleared first and is set again only when default
        /// dates are supplied.
        /// </summary>
        public override string BuildWhereClause(BaseDisplayOptions DisplayOptions)
        {
            string sWhere = "";

            // Handle Auto Filter
            DisplayOptions.sAutoFilter = "";

            // A) Date range
            DateTime Start;
            DateTime End;
            DisplayOptions.GetWhereClauseDates(DisplayOptions.GetFilterValue("Date range"), "PayPeriods.StartDate", out Start, out End);
            // With no range chosen and bSupplyDefaultDatesWhenNone set, the filter covers four
            // months either side of now. Example: if now is the middle of June, the filter runs
            // from mid-February up to, but not including, mid-October. The range text is also put
            // into sAutoFilter.
            if (Start.Year < 1970 && End.Year < 1970)
            {
                if (DisplayOptions.bSupplyDefaultDatesWhenNone)
                {
                    DateTime StartDate = DateTime.Now.AddMonths(-4);
                    DateTime EndDate = DateTime.Now.AddMonths(4);

                    if (!string.IsNullOrEmpty(sWhere))
                    {
                        sWhere += " AND\r\n    ";
                    }
                    sWhere = sWhere + "PayPeriods.StartDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, StartDate, true);
                    sWhere = sWhere + " AND ";
                    sWhere = sWhere + "PayPeriods.StartDate <  " + Globals.BuildSQLQueryDateString(GlobalVars, EndDate, true);

                    DisplayOptions.sAutoFilter = DisplayOptions.sAutoFilter + StartDate.ToShortDateString() + " - " + EndDate.ToShortDateString();
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(sWhere))
                {
                    sWhere += " AND\r\n    ";
                }
                // Each bound is added only when it is set. The start test uses >= and the end test
                // uses <, so End is exclusive. ' AND ' is placed between them only when both are
                // present.
                if (Start.Year > 1970)
                {
                    sWhere = sWhere + "PayPeriods.StartDate >= " + Globals.BuildSQLQueryDateString(GlobalVars, Start, true);
                }
                if (Start.Year > 1970 && End.Year > 1970)
                {
                    sWhere = sWhere + " AND ";
                }
                if (End.Year > 1970)
                {
                    sWhere = sWhere + "PayPeriods.StartDate <  " + Globals.BuildSQLQueryDateString(GlobalVars, End, true);
                }
            }
            // B) Create Date range
            DisplayOptions.AddDateRangeWhereClause(DisplayOptions.GetFilterValue("Created"), "PayPeriods.Created", ref sWhere);

            return sWhere;
        }

        /// <summary>
        /// The record's name is its start date as short-date text, or 'No Dates' when none is
        /// stored.
        /// </summary>
        public override string GetName()
        {
            DateTime Date = GetValueAsDateTime("StartDate");
            if (Date.Year > 1970)
            {
                return Date.ToShortDateString();
            }
            return "No Dates";
        }

        /// <summary>
        /// Gives 'start - end' only when both dates are set; a single missing date gives 'No
        /// Dates'.
        /// </summary>
        public string GetDatesAsString()
        {
            DateTime Date1 = GetValueAsDateTime("StartDate");
            DateTime Date2 = GetValueAsDateTime("EndDate");
            if (Date1.Year > 1970 && Date2.Year > 1970)
            {
                return Date1.ToShortDateString() + " - " + Date2.ToShortDateString();
            }
            return "No Dates";
        }

        /// <summary>
        /// Returns an empty list when no record is loaded. Otherwise it returns a 'Pay period'
        /// group with Properties and Delete, followed by a separator and the base class's entries
        /// if there are any.
        /// </summary>
        public override List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            List<MenuCmdItem> Items = new List<MenuCmdItem>();

            if (!HasRecord())
            {
                return Items;
            }

            bool bSelected = SelectedRecordset != null ? SelectedRecordset.sDbTable.ToLower() == sDbTable.ToLower() : false;

            MenuCmdItem mhdr = new MenuCmdItem("Pay period: " + GetDatesAsString(), Images.RECORD_PAYPERIOD_ENABLED, null, null);
            mhdr.Items.Add(new MenuCmdItem("Properties", Images.PROPERTIES_ENABLED, SelectedRecordset, this));
            // Delete carries a yes/no confirmation that shows the period's dates. Actually
            // deleting the record is left to the base class's menu handling.
            mhdr.Items.Add(new MenuCmdItem("Delete", Images.DELETE, SelectedRecordset, this, Prompt.SimpleYesNoConfirmation("Delete Pay Period", string.Format("Are you sure you want to delete the pay period?\r\n    {0}\r\n\r\nThis cannot be undone.\r\n\r\nDo you wish to proceed?", GetDatesAsString()))));
            Items.Add(mhdr);

            List<MenuCmdItem> BaseItems = base.GetSingleRecordMenuCmdItems(SelectedRecordset, AppContext);
            if (BaseItems != null && BaseItems.Count > 0)
            {
                Items.Add(new MenuCmdItem("-", ""));
                Items.AddRange(BaseItems);
            }
            return Items;
        }

        /// <summary>
        /// Pay periods add no menu entries of their own when no record is selected.
        /// </summary>
        public override List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            List<MenuCmdItem> Items = new List<MenuCmdItem>();

			return Items;
        }

        /// <summary>
        /// All handling is done by the base implementation. Because it fills both out parameters,
        /// its values replace the ones set here.
        /// </summary>
        public override void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            PostProcessMenuCmdItem = null;

            sNewRecordId = GetGUID();

            string sRecordIdForNew = GetGUID();

            base.PerformMenuItem(sMenuText, MenuCmdItem, AppContext, out sNewRecordId, out PostProcessMenuCmdItem);
        }

        /// <summary>
        /// Sorts the grid by StartDate, newest first, matching the SELECT order set in the
        /// constructor.
        /// </summary>
        public override GridColumns InitializeGridColumns(RecordsetGridDisplayOptions Options)
        {
            GridColumns gcj = base.InitializeGridColumns(Options);

            // Override defaults
            gcj.sSortDbColumn = "PayPeriods.StartDate";
            gcj.bSortAscending = false;

            return gcj;
        }

        /// <summary>
        /// Grid columns are built from the property descriptors. The StartDate column is headed
        /// 'Name', since a period is named by its start date.
        /// </summary>
        public override List<GridColumn> GetAllGridColumns(BaseDisplayOptions DisplayOptions)
        {
            List<GridColumn> Columns = CreateGridColumnsFromPropertyDescriptors();
            GridColumn gcj = FindGridColumnByDbName(Columns, "PayPeriods.StartDate");
            if (gcj != null)
            {
                gcj.sHeader = "Name";
            }

            return Columns;
        }

        public override List<GridColumn> GetDefaultGridColumns(BaseDisplayOptions DisplayOptions, List<GridColumn> AllGridColumns)
        {
            List<GridColumn> Columns = base.GetDefaultGridColumns(DisplayOptions, AllGridColumns);

            // The default columns are the base ones plus start date, end date and description,
            // added in that order.
            FindAndAddGridColumnByDbColumn(AllGridColumns, Columns, "PayPeriods.StartDate");
            FindAndAddGridColumnByDbColumn(AllGridColumns, Columns, "PayPeriods.EndDate");
            FindAndAddGridColumnByDbColumn(AllGridColumns, Columns, "Description");

            return Columns;
        }

        /// <summary>
        /// Turns the virtual property keys used in GetPropertyDescriptors into real database
        /// columns for sorting and filtering. Unknown keys are passed to the base class.
        /// </summary>
        public override string GetDbColumnFromProperty(string sProperty)
        {
            switch (sProperty)
            {
                case "Start_Property":
                    return "PayPeriods.StartDate";
                case "End_Property":
                    return "PayPeriods.EndDate";
                case "Approved_Property":
                    return "PayPeriods.Approved";
                case "ApprovedDate_Property":
                    return "PayPeriods.ApprovedDate";
                case "ApprovedBy_Property":
                    return "PayPeriods.ApprovedID";
            }
            return base.GetDbColumnFromProperty(sProperty);
        }

        /// <summary>
        /// Despite its name, sDbColumn receives the property keys here. Dates come back as null
        /// when unset, and approval fields come from their helpers.
        /// </summary>
        public override object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            switch (sDbColumn)
            {
                case "Start_Property":
                    return GetStartDateAsObject();
                case "End_Property":
                    return GetEndDateAsObject();
                case "Approved_Property":
                    return GetValueAsBool("Approved");
                case "ApprovedDate_Property":
                    return GetValueAsDateTime("ApprovedDate");
                case "ApprovedBy_Property":
                    return GetApprovedByAsString();
            }
            return base.GetPropertyObjectValue(DisplayOptions, sDbColumn);
        }

        /// <summary>
        /// Edits from the property grid. Setting Approved goes through SetApproved, which saves the
        /// record at once and may start time-off accruals. Edits to approved date and approved by
        /// are dropped, since both are read-only and set only by SetApproved.
        /// </summary>
        public override void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            switch (sDbColumn)
            {
                case "Start_Property":
                    SetStartDateUpdate(obj);
                    return;
                case "End_Property":
                    SetEndDateUpdate(obj);
                    return;
                case "Approved_Property":
                    SetApproved(Globals.StringToBool(obj));
                    return;
                case "ApprovedDate_Property":
                    return;
                case "ApprovedBy_Property":
                    return;
            }
            base.SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
        }

        public override List<RecordsetPropertyDescriptor> GetPropertyDescriptors()
        {
            // Adds the editable fields to the base descriptors in three categories: Description (1
            // of 3), Dates (2 of 3) and Status (3 of 3). PropertyOrder sets their order within
            // each category.
            List<RecordsetPropertyDescriptor> descriptors = base.GetPropertyDescriptors();

            descriptors.Add(new RecordsetPropertyDescriptor(this, "Description", "Description",
                new Attribute[]
                {
                    new CategorySorterAttribute("Description", 1, 3),
                    new DescriptionAttribute("Notes about this time period"),
                    new BrowsableAttribute(true),
                    new PropertyOrderAttribute(1)
                }));

            descriptors.Add(new RecordsetPropertyDescriptor(this, "Start date", "Start_Property",
                new Attribute[]
                {
                    new CategorySorterAttribute("Dates", 2, 3),
                    new DescriptionAttribute("First day of this pay period"),
                    new PropertyTypeAttribute(typeof(DateTime)),
                    new ColumnValueTypeAttribute(typeof(DateTime)),
                    new BrowsableAttribute(true),
                    new PropertyOrderAttribute(1)
                }));
            descriptors.Add(new RecordsetPropertyDescriptor(this, "End date", "End_Property",
                new Attribute[]
                {
                    new CategorySorterAttribute("Dates", 2, 3),
                    new DescriptionAttribute("Last day of this pay period"),
                    new PropertyTypeAttribute(typeof(DateTime)),
                    new ColumnValueTypeAttribute(typeof(DateTime)),
                    new BrowsableAttribute(true),
                    new PropertyOrderAttribute(2)
                }));

            // Shown as Yes/No through YesNoConverter; the value changed here reaches SetApproved.
            descriptors.Add(new RecordsetPropertyDescriptor(this, "Approved", "Approved_Property",
                new Attribute[]
                {
                    new CategorySorterAttribute("Status", 3, 3),
                    new DescriptionAttribute("Has this pay period been approved"),
                    new BrowsableAttribute(true),
                    new PropertyOrderAttribute(1),
                    new ColumnValueTypeAttribute(typeof(bool)),
                    new TypeConverterAttribute(typeof(YesNoConverter))
                }));
            // The approved date and approved by fields are marked read-only, which matches
            // SetPropertyObjectValue ignoring writes to them.
            descriptors.Add(new RecordsetPropertyDescriptor(this, "Approved date", "ApprovedDate_Property",
                new Attribute[]
                {
                    new CategorySorterAttribute("Status", 3, 3),
                    new DescriptionAttribute("When this pay period was approved"),
                    new ReadOnlyAttribute(true),
                    new PropertyTypeAttribute(typeof(DateTime)),
                    new ColumnValueTypeAttribute(typeof(DateTime)),
                    new BrowsableAttribute(true),
                    new PropertyOrderAttribute(2)
                }));
            descriptors.Add(new RecordsetPropertyDescriptor(this, "Approved by", "ApprovedBy_Property",
                new Attribute[]
                {
                    new CategorySorterAttribute("Status", 3, 3),
                    new DescriptionAttribute("Who approved this pay period"),
                    new ReadOnlyAttribute(true),
                    new BrowsableAttribute(true),
                    new PropertyOrderAttribute(3)
                }));
            return descriptors;
        }
    }
}
