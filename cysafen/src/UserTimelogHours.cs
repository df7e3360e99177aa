/*
 * Finds each distinct user who logged time on a project task and builds one TimelogHours per user
 * with that user's daily totals. QueryUserHours fills this data set with the user list, then walks
 * its rows, creating, labelling and querying a TimelogHours for each and collecting them in
 * TimelogHoursList.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections;


namespace cysafen
{
    internal class UserTimelogHours : BaseDataSet
    {
        /// <summary>
        /// The left outer join keeps task rows whose UserID matches no Users row, and such a row
        /// yields a null name and id.
        /// </summary>
        public string sQueryUniqueUsers = "SELECT DISTINCT [Users].[User] AS UserName, [Users].[GUID] AS UserId " +
                                          "FROM ( Tasks LEFT OUTER JOIN [Users] ON ([Tasks].[UserID] = [Users].[GUID])) " +
                                          "WHERE ProjectTaskID = '@PROJECT_TASK_ID'";

        private string sProjectTaskId = "";

        // This contains the time totals data mapped by user
        public ArrayList TimelogHoursList = new ArrayList();

        public UserTimelogHours(GlobalVars gv) : base(gv)
        {
            sDbTable = "UniqueUsers";
        }

        protected override BaseDataSet CreateInstance()
        {
            return new UserTimelogHours(GlobalVars);
        }

        public bool QueryUserHours(string sTaskId,out string sError)
        {
            sError                  = "";
            sProjectTaskId          = sTaskId;
            // Reset before the task id check, so even a false result leaves an empty list rather
            // than earlier results.
            TimelogHoursList        = new ArrayList();
            if (sProjectTaskId==null || sProjectTaskId.Length==0)
                return false;

            string sQuery = sQueryUniqueUsers;

            sQuery = sQuery.Replace("'@PROJECT_TASK_ID'", "?");

            try
            {
                // Execute the query that identifies the unique users for this project task.

                this.SelectCommand = new OleDbCommand(sQuery,Connection);
                SelectCommand.Parameters.AddWithValue("@PROJECT_TASK_ID", sProjectTaskId);
                DataAdapter.SelectCommand = SelectCommand;

                Fill();

                int nRows = 0;

                DataTable dt = Tables[sDbTable];
                if (dt != null)
                    nRows = dt.Rows.Count;

                for (int intIndex = 0; intIndex < nRows; intIndex ++)
                {
                    string sUserName = dt.Rows[intIndex]["UserName"].ToString();
                    // A null column converts to an empty string, and QueryHours then runs without
                    // a user filter, so that entry totals every user.
                    string sUserId   = dt.Rows[intIndex]["UserId"].ToString();

                    TimelogHours thoursDates = new TimelogHours(GlobalVars);
                    TimelogHoursList.Add(thoursDates);

                    thoursDates.sProjectTaskId = sProjectTaskId;
                    thoursDates.sUserName      = sUserName;
                    thoursDates.sUserId        = sUserId;

                    // The result is not checked and each call overwrites sError, so this method
                    // still returns true and sError keeps only the last call's message.
                    thoursDates.QueryHours(sUserId,sProjectTaskId,out sError);
                }

                return true;
            }
            catch (System.Exception ex)
            {
                sError = ex.Message;
                return false;
            }
        }
    }
}
