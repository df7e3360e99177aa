/*
 * Reads and writes the OrgObjects table, whose rows pair an object ID with an organization ID and
 * an assignment percentage. The constructor binds positional OleDb insert, update and delete
 * commands to the data adapter. Each query method swaps in a new select command and calls Fill, so
 * the latest query decides what later Fill and Update calls work on. SetObjectAssignments chains
 * these steps: it snapshots the current percentages, deletes the object's rows through a second
 * instance, inserts one row per new ID, then restores the saved percentages for IDs that still
 * have a row. The visibility queries join OrgObjects to another table and drop objects with a row
 * naming the user's ID list.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.OleDb;

namespace cysafen
{
    public class OrgObjectSet : BaseDataSet
    {
        public OrgObjectSet(GlobalVars gv)
            : base(gv)
        {
            sDbTable = "OrgObjects";
            // The default select orders by ObjectID, but every query method below replaces it, so
            // it is only used until the first of them runs.
            SelectCommand = new OleDbCommand("SELECT * FROM OrgObjects ORDER BY ObjectID", Connection);
            SelectCommand.CommandTimeout = 30;

            // Update command
            UpdateCommand = new OleDbCommand("UPDATE OrgObjects SET GUID = ?, Created = ?, Modified = ?, OrganizationID = ?, AssignPerc = ? WHERE (ObjectID = ?)", Connection);
            // OleDb binds ? placeholders by position, so each Parameters.Add order must match the
            // order of ? in the SQL text. The names only tie each parameter to the source column
            // read from the row being saved.
            UpdateCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            UpdateCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            UpdateCommand.Parameters.Add(new OleDbParameter("OrganizationID", OleDbType.VarWChar, 255, "OrganizationID"));
            UpdateCommand.Parameters.Add(new OleDbParameter("AssignPerc", OleDbType.Double, 8, "AssignPerc"));
            UpdateCommand.Parameters.Add(new OleDbParameter("ObjectID", OleDbType.VarWChar, 255, "ObjectID"));

            // Insert command
            InsertCommand = new OleDbCommand("INSERT INTO OrgObjects ([GUID], [Created], [Modified], [ObjectID], [OrganizationID], [AssignPerc]) VALUES (?, ?, ?, ?, ?, ?)", Connection);
            InsertCommand.Parameters.Add(new OleDbParameter("GUID", OleDbType.VarWChar, 255, "GUID"));
            InsertCommand.Parameters.Add(new OleDbParameter("Created", OleDbType.DBTimeStamp, 8, "Created"));
            InsertCommand.Parameters.Add(new OleDbParameter("Modified", OleDbType.DBTimeStamp, 8, "Modified"));
            InsertCommand.Parameters.Add(new OleDbParameter("ObjectID", OleDbType.VarWChar, 255, "ObjectID"));
            InsertCommand.Parameters.Add(new OleDbParameter("OrganizationID", OleDbType.VarWChar, 255, "OrganizationID"));
            InsertCommand.Parameters.Add(new OleDbParameter("AssignPerc", OleDbType.Double, 8, "AssignPerc"));

            // Delete command
            DeleteCommand = new OleDbCommand("DELETE FROM OrgObjects WHERE ([ObjectID] = ? AND (OrganizationID = ? OR OrganizationID IS NULL))", Connection);
            // A row matches by object ID plus its organization ID, or by object ID alone when the
            // stored organization ID is NULL, so rows without an organization are still deleted.
            DeleteCommand.Parameters.Add(new OleDbParameter("ObjectID", OleDbType.VarWChar, 255, "ObjectID"));
            DeleteCommand.Parameters.Add(new OleDbParameter("OrganizationID", OleDbType.VarWChar, 255, "OrganizationID"));

            DataAdapter.SelectCommand = SelectCommand;
            DataAdapter.UpdateCommand = UpdateCommand;
            DataAdapter.InsertCommand = InsertCommand;
            DataAdapter.DeleteCommand = DeleteCommand;
        }

        protected override BaseDataSet CreateInstance()
        {
            return new OrgObjectSet(GlobalVars);
        }

        /// <summary>
        /// Loads every row whose ObjectID matches sGuid. LIKE with no wildcard in the value acts as
        /// equality, and a null sGuid is sent as "", which matches only empty IDs.
        /// </summary>
        public void Query(string sGuid)
        {
            string sTmpCriteria = "";
            sTmpCriteria = sTmpCriteria + "ObjectID LIKE ?";
            SelectCommand = new OleDbCommand("SELECT * FROM OrgObjects WHERE " + sTmpCriteria, Connection);
            SelectCommand.Parameters.AddWithValue("ObjectID", sGuid ?? "");
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
        }

        /// <summary>
        /// Filters on both object and organization and returns the number of rows Fill loaded, or 0
        /// when no OrgObjects table exists. UpdateObjectIDsAndAssignPercs treats a nonzero count as
        /// the pair being present.
        /// </summary>
        public int QueryByUserID(string sObjectGuid, string sUserID)
        {
            string sTmpCriteria = "";

            sTmpCriteria = sTmpCriteria + "ObjectID LIKE ?";

            sTmpCriteria += " AND ";

            sTmpCriteria = sTmpCriteria + "OrganizationID LIKE ?";

            SelectCommand = new OleDbCommand("SELECT * FROM OrgObjects WHERE " + sTmpCriteria, Connection);
            SelectCommand.Parameters.AddWithValue("ObjectID", sObjectGuid ?? "");
            SelectCommand.Parameters.AddWithValue("OrganizationID", sUserID ?? "");
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            var objTable = Tables["OrgObjects"];

            if (objTable == null || objTable.Rows == null)
            {
                return 0;
            }
            return objTable.Rows.Count;
        }

        /// <summary>
        /// Collects the distinct non-empty organization IDs for sObjectId in row order. If the
        /// top-level group from QueryTopLevelGroup is among them, the list is cleared. An empty
        /// result therefore means either nothing is assigned or the top-level group is, and
        /// GetObjectAssignments shows its default text for both.
        /// </summary>
        public void QueryObjectAssignments(string sObjectId, out List<string> GroupAndUserIds)
        {
            GroupAndUserIds = new List<string>();
            if (String.IsNullOrEmpty(sObjectId))
            {
                return;
            }

            string sTmpCriteria = "";

            sTmpCriteria = sTmpCriteria + "[ObjectID] LIKE ?";

            SelectCommand = new OleDbCommand("SELECT * FROM OrgObjects WHERE " + sTmpCriteria, Connection);
            SelectCommand.Parameters.AddWithValue("ObjectID", sObjectId);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            var objTable = Tables["OrgObjects"];
            if (objTable == null)
            {
                return;
            }

            if (objTable.Rows.Count == 0)
            {
                return;
            }

            foreach (System.Data.DataRow oDataRow in objTable.Rows)
            {
                string sUserId = oDataRow["OrganizationID"].ToString();
                if (!String.IsNullOrEmpty(sUserId))
                {
                    // IndexOf compares strings ordinally, so IDs that differ only in case are kept
                    // as separate entries.
                    if (GroupAndUserIds.IndexOf(sUserId) < 0)
                    {
                        GroupAndUserIds.Add(sUserId);
                    }
                }
            }

            UserSet oUserSet = new UserSet(GlobalVars);
            string sTopLevelGroupID = oUserSet.QueryTopLevelGroup();

            if (GroupAndUserIds != null && GroupAndUserIds.IndexOf(sTopLevelGroupID) >= 0)
            {
                GroupAndUserIds.Clear();
                return;
            }
        }

        /// <summary>
        /// Starts from QueryObjectAssignments and returns with both lists empty when nothing is
        /// assigned or the list was cleared for the top-level group. Otherwise the distinct IDs and
        /// UserIds go to the global user set's GetClanUsers. UserIds stays empty when that set is
        /// missing.
        /// </summary>
        public void QueryObjectAssignmentsNonGroupUsers(string sObjectId, out List<string> UserIds, out List<string> GroupAndUserIds)
        {
            UserIds = new List<string>();
            GroupAndUserIds = new List<string>();
            QueryObjectAssignments(sObjectId, out GroupAndUserIds);
            if (GroupAndUserIds == null || GroupAndUserIds.Count == 0)
            {
                return;
            }
            UserSet oUserSet = new UserSet(GlobalVars);
            string sTopLevelGroupID = oUserSet.QueryTopLevelGroup();
            if (GroupAndUserIds != null && GroupAndUserIds.IndexOf(sTopLevelGroupID) >= 0)
            {
                return;
            }
            UserSet gUsers = GetGlobalUserSet(false);
            if (gUsers == null)
            {
                return;
            }
            gUsers.GetClanUsers(GroupAndUserIds, UserIds, false, false);
        }

        /// <summary>
        /// Appends to both lists without clearing them, one entry per matching row at the same
        /// index, so UserIDs[i] and AssignPercs[i] describe one row. Values are stored through
        /// ToString, so a DBNull becomes "" and a double 25 becomes "25".
        /// </summary>
        public void GetObjectIDsAndAssignPercs(string sObjectGuid, ref System.Collections.ArrayList UserIDs, ref System.Collections.ArrayList AssignPercs)
        {
            string sTmpCriteria = "";

            sTmpCriteria = sTmpCriteria + "[ObjectID] LIKE ?";

            SelectCommand = new OleDbCommand("SELECT * FROM OrgObjects WHERE " + sTmpCriteria, Connection);
            SelectCommand.Parameters.AddWithValue("ObjectID", sObjectGuid ?? "");
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            var objTable = Tables["OrgObjects"];
            if (objTable == null)
            {
                return;
            }

            if (objTable.Rows.Count == 0)
            {
                return;
            }

            foreach (System.Data.DataRow oDataRow in objTable.Rows)
            {
                string sOrganizationID = oDataRow["OrganizationID"].ToString();
                string sAssignPerc = oDataRow["AssignPerc"].ToString();

                UserIDs.Add(sOrganizationID);
                AssignPercs.Add(sAssignPerc);
            }
        }

        /// <summary>
        /// Writes AssignPercs[i] back for UserIDs[i] only when QueryByUserID finds that object and
        /// organization row, so IDs no longer assigned are skipped rather than re-created.
        /// AssignPercs must be at least as long as UserIDs, and both must hold strings, as
        /// GetObjectIDsAndAssignPercs produces.
        /// </summary>
        public void UpdateObjectIDsAndAssignPercs(string sObjectGuid, System.Collections.ArrayList UserIDs, System.Collections.ArrayList AssignPercs)
        {
            for (int i = 0; i < UserIDs.Count; i++)
            {
                string sOrganizationID = (string)UserIDs[i];
                string sAssignPerc = (string)AssignPercs[i];
                // For example "0.005" becomes "0", and "0.01" itself is also zeroed because the
                // test is <=.
                if (Globals.StringToDouble(sAssignPerc) <= 0.01) { sAssignPerc = "0"; } // Set very small assignPerc to zero (divide by zero)

                // This replaces the set's select command and refills its table on every pass of
                // the loop.
                int nCount = QueryByUserID(sObjectGuid, sOrganizationID);
                if (nCount != 0)
                {
                    string sTmpUpdateCriteria = "";

                    sTmpUpdateCriteria = sTmpUpdateCriteria + "ObjectID LIKE ?";

                    sTmpUpdateCriteria += " AND ";

                    sTmpUpdateCriteria = sTmpUpdateCriteria + "OrganizationID LIKE ?";

                    OleDbCommand oUpdateCmd = new OleDbCommand("UPDATE OrgObjects SET AssignPerc = ? WHERE " + sTmpUpdateCriteria, Connection);
                    oUpdateCmd.Parameters.AddWithValue("AssignPerc", sAssignPerc ?? "");
                    oUpdateCmd.Parameters.AddWithValue("ObjectID", sObjectGuid ?? "");
                    oUpdateCmd.Parameters.AddWithValue("OrganizationID", sOrganizationID ?? "");
                    // The command uses this set's Connection, which is opened just for this one
                    // statement and closed right after it.
                    oUpdateCmd.Connection.Open();
                    oUpdateCmd.ExecuteNonQuery();
                    Connection.Close();
                }
            }
        }

        /// <summary>
        /// Joins the display names of the assigned IDs with ", ", so two IDs named N1 and N2 give
        /// "N1, N2". The default text is returned when the global user set is missing or no IDs
        /// came back, including when the list was cleared for the top-level group.
        /// </summary>
        public string GetObjectAssignments(string sObjectGuid, string sDefaultReturnValue = "All users")
        {
            List<string> UserIDs;
            QueryObjectAssignments(sObjectGuid, out UserIDs);
            UserSet gUsers = GetGlobalUserSet(false);
            if (gUsers == null)
            {
                return sDefaultReturnValue;
            }

            string sNames = "";
            for (int i = 0, count = UserIDs.Count; i < count; i++)
            {
                var sUserId = UserIDs[i];
                var sUserName = gUsers.FindUserNameByGuid(sUserId);
                if (sNames.Length != 0)
                {
                    sNames += ", ";
                }
                sNames += sUserName;
            }
            if (sNames.Length == 0)
            {
                sNames = sDefaultReturnValue;
            }
            return sNames;
        }

        /// <summary>
        /// Loads the object's rows through Query and marks each one Deleted. Update then sends the
        /// delete command per row, with bDeleting set while it runs.
        /// </summary>
        public void DeleteAllObjectRecords(string sObjectId)
        {
            Query(sObjectId);

            bDeleting = true;
            var objTable = Tables["OrgObjects"];
            if (objTable == null)
            {
                return;
            }

            foreach (System.Data.DataRow oDataRow in objTable.Rows)
            {
                // On freshly filled rows, Delete only marks the row state and leaves the row in
                // Rows, which lets the foreach keep enumerating.
                oDataRow.Delete();
            }
            Update();
            bDeleting = false;
        }

        /// <summary>
        /// Refills using whichever select command was set last. Rows.Clear then drops the loaded
        /// rows from the local table without marking them deleted, so Update leaves their database
        /// rows alone and inserts only the new row. AssignPerc starts at "0", and
        /// SetObjectAssignments later restores earlier percentages.
        /// </summary>
        public void AddNewRecord(string sGuid, string sOrgGuid)
        {
            Fill();
            System.Data.DataTable oTable = Tables["OrgObjects"];

            oTable.Rows.Clear();

            System.Data.DataRow r = oTable.NewRow();
            DateTime dt;
            dt = DateTime.Now;
            string sTime = dt.ToShortDateString() + " " + dt.ToLongTimeString();

            // fill in the required fields
            r["ObjectID"] = sGuid;
            r["OrganizationID"] = sOrgGuid;
            r["AssignPerc"] = "0";
            oTable.Rows.Add(r);
            Update();
        }

        /// <summary>
        /// Replaces all assignments of an object while keeping percentages for IDs that stay. For
        /// example, old rows A:50 and B:50 with new IDs A and C end as A:50 and C:0. B is gone, and
        /// the restore skips it because QueryByUserID finds no row.
        /// </summary>
        public void SetObjectAssignments(string sObjectId, System.Collections.ArrayList AssignIds)
        {
            System.Collections.ArrayList UserIDs = new System.Collections.ArrayList();
            System.Collections.ArrayList AssignPercs = new System.Collections.ArrayList();
            // The snapshot is taken before deletion so the old percentages survive the rebuild.
            GetObjectIDsAndAssignPercs(sObjectId, ref UserIDs, ref AssignPercs);

            // Deletion runs on a second instance, so the rows marked Deleted live in that
            // instance's table and not in this one, where AddNewRecord then inserts.
            OrgObjectSet gParticipantsSet = new OrgObjectSet(GlobalVars);
            gParticipantsSet.DeleteAllObjectRecords(sObjectId);
            for (int i = 0; i < AssignIds.Count; i++)
            {
                // Entries must be strings or null, because the cast throws for any other type.
                // Null and empty IDs are skipped.
                string sGuid = (string)AssignIds[i];
                if (!String.IsNullOrEmpty(sGuid))
                {
                    AddNewRecord(sObjectId, sGuid);
                }
            }
            UpdateObjectIDsAndAssignPercs(sObjectId, UserIDs, AssignPercs);
        }

        // ======================== project visibility access calls =================
        // Returns a list of GUIDs of projects that are outside of user's reporting chain.
        // In other words code tests each project assignment: 
        //     is the project assigned to the user or any of user's down line reports?
        // Set will not contain user's own projects and projects assigned to any of the 
        // user's downline reports. Set is used on the admin reports page, to disable 
        // project pulldown boxes for projects that should not be visible to user.
        public List<string> QueryProjectsNotVisibleToUser(string sUserId)
        {
            // A fresh instance runs the query, so this set's select command and table stay as they
            // were.
            OrgObjectSet gSet = new OrgObjectSet(GlobalVars);
            return gSet.QueryNotVisibleToUser("Projects", sUserId);
        }

        // Same as QueryProjectsNotVisibleToUser but for the NAME pulldown
        public List<string> QueryUsersNotVisibleToUser(string sUserId)
        {
            OrgObjectSet gSet = new OrgObjectSet(GlobalVars);
            return gSet.QueryNotVisibleToUser("Users", sUserId);
        }

        /// <summary>
        /// Returns IDs of objects joined to sDbTable that have no row naming sUserId or any ID from
        /// GetParentIds, and no row with an empty organization ID. An empty list comes back for an
        /// empty user ID, a missing global user set, or no joined rows.
        /// </summary>
        public List<string> QueryNotVisibleToUser(string sDbTable, string sUserId)
        {
            var Guids = new List<string>();
            if (String.IsNullOrEmpty(sUserId))
            {
                return Guids;
            }

            UserSet gUsers = GetGlobalUserSet(false);
            if (gUsers == null)
            {
                return Guids;
            }

            // Get and include all of user's down line users
            var ParentIds = new List<string>();
            gUsers.GetParentIds(sUserId, ref ParentIds); // N.B. - cannot use .AddRange because GetParentIds has an in-out type ParentIDs.
            // The user's own ID is added, so objects assigned directly to the user also count as
            // visible.
            ParentIds.Add(sUserId);

            // The WHERE repeats the join condition, so OrgObjects rows with no matching
            // sDbTable.GUID are dropped and only matched rows remain.
            string sTmpCriteria = "ObjectID = " + sDbTable + ".GUID";
            string sLeftJoin = "LEFT OUTER JOIN " + sDbTable + " ON OrgObjects.ObjectID = " + sDbTable + ".GUID";

            // Query all orgobject records joined with face tables
            SelectCommand = new OleDbCommand("SELECT * FROM OrgObjects \r\n" + sLeftJoin + "\r\n WHERE " + sTmpCriteria, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            var objTable = Tables["OrgObjects"];
            if (objTable == null)
            {
                return Guids;
            }

            if (objTable.Rows.Count == 0)
            {
                return Guids;
            }

            // First add each oproj guid to list Guids
            foreach (System.Data.DataRow oDataRow in objTable.Rows)
            {
                // Every distinct object ID is collected first. Removal has to follow this full
                // pass, or a later row of an already removed object would add it back.
                string sObjectId = oDataRow["ObjectID"].ToString();
                string sOrganizationId = oDataRow["OrganizationID"].ToString();
                if (Guids.IndexOf(sObjectId) < 0)
                {
                    Guids.Add(sObjectId);
                }
            }

            // Next remove each oproj and all associated oprojs assigned to user's down lins users
            // and any oprojs with no user assignment
            foreach (System.Data.DataRow oDataRow in objTable.Rows)
            {
                string sObjectId = oDataRow["ObjectID"].ToString();
                string sOrganizationId = oDataRow["OrganizationID"].ToString();

                // For example, project P with rows (P, X) and (P, user) is removed because one row
                // matches, while a project whose rows all name IDs outside ParentIds stays. Remove
                // deletes the only copy, since the first pass stored each ID once.
                bool bAssignedToUser = ParentIds.IndexOf(sOrganizationId) >= 0; // Yikes! This may not be a good way to test for equality with regards to case
                bool bEmptyorgId = String.IsNullOrEmpty(sOrganizationId);
                if (bAssignedToUser || bEmptyorgId)
                {
                    Guids.Remove(sObjectId);
                }
            }

            return Guids;
        }
    }
}
