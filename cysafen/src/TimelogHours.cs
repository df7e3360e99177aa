/*
 * Computes daily hour totals for one project task, optionally for one user, through the base data
 * set's connection and adapter. QueryHours picks one of two query texts, turns their quoted
 * placeholders into positional parameters, binds the values and fills the data set. The public
 * fields keep which task and user the totals belong to.
 */
using System;
using System.Data.OleDb;

namespace cysafen
{
    internal class TimelogHours : BaseDataSet
    {
        /// <summary>
        /// Sums duration per day and divides by 3600.0 to give hours, so entries of 3600 and 5400
        /// on one day give 2.5. Casting starttime to float and flooring it drops the time of day,
        /// and that value groups and orders the rows.
        /// </summary>
        public string sQueryHoursWithUser = "select SUM(CAST(duration AS BIGINT))/3600.0 as TotalHours, cast(floor(cast(starttime as float)) as datetime) as HoursDate " +
                                            "FROM Tasks " +
                                            "WHERE UserID = '@USER_ID' AND ProjectTaskID = '@PROJECT_TASK_ID' " +
                                            "GROUP BY cast(floor(cast(starttime as float)) as datetime) " +
                                            "ORDER BY cast(floor(cast(starttime as float)) as datetime)";

        public string sQueryHoursNoUser = "select SUM(CAST(duration AS BIGINT))/3600.0 as TotalHours, cast(floor(cast(starttime as float)) as datetime) as HoursDate " +
                                          "FROM Tasks " +
                                          "WHERE ProjectTaskID = '@PROJECT_TASK_ID' " +
                                          "GROUP BY cast(floor(cast(starttime as float)) as datetime) " +
                                          "ORDER BY cast(floor(cast(starttime as float)) as datetime)";

        public string   sProjectTaskId = "";
        public string   sUserName      = "";
        public string   sUserId        = "";

        public TimelogHours(GlobalVars gv) : base(gv)
        {
            sDbTable = "TimelogHours";
        }

        protected override BaseDataSet CreateInstance()
        {
            return new TimelogHours(GlobalVars);
        }

        public bool QueryHours(string sUsId,string sTaskId,out string sError)
        {
            sError = "";

            sProjectTaskId = sTaskId;
            sUserId        = sUsId;
            // An empty task id returns false with sError empty, before any database work, though
            // the fields already hold the new ids.
            if (sProjectTaskId==null || sProjectTaskId.Length == 0)
                return false;

            string sQuery = "";
            bool bWithUser = sUserId != null && sUserId.Length>0;

            if (bWithUser)
                sQuery = sQueryHoursWithUser;
            else
                sQuery = sQueryHoursNoUser;

            // OleDb binds by position, so the quoted placeholders become bare question marks and
            // the values must be added in query order: user first, then task.
            sQuery = sQuery.Replace("'@USER_ID'", "?");
            sQuery = sQuery.Replace("'@PROJECT_TASK_ID'", "?");

            try
            {
                SelectCommand = new OleDbCommand(sQuery, Connection);
                if (bWithUser)
                    SelectCommand.Parameters.AddWithValue("@USER_ID", sUserId);
                SelectCommand.Parameters.AddWithValue("@PROJECT_TASK_ID", sProjectTaskId);
                DataAdapter.SelectCommand = SelectCommand;

                Fill();

                return true;
            }
            catch (System.Exception ex)
            {
                // Any failure while building or filling is reported only through sError and a
                // false result.
                sError = ex.Message;
                return false;
            }
        }
    }
}
