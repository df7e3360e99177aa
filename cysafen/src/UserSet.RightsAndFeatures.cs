/*
 * Resolves colon-separated workgroup paths to group ids, creating missing groups on request. It
 * also reads and edits per-user rights and email-notification flags, checks feature flags, and
 * runs a few user queries. Path resolution runs from ResolveOrCreateParentGroupId through
 * WalkGroupPath to FindGroupIdByNameUnderParent and CreateWorkgroup, sharing a caller-owned
 * dictionary that caches the top-level group id and each parent-plus-segment result. Rights live
 * as a string of '0'/'1' characters in the Rights column: HasRight reads it, requiring the right
 * at every ancestor, and SetRight edits it. The checklist methods turn these flags into
 * TreeListItem lists and write edited lists back. Features, unlike rights, count as held if any
 * ancestor or the user itself lists them.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Linq;

namespace cysafen
{
    public partial class UserSet : BaseDataSet
    {
        /// <summary>
        /// Scans the Users table of the global user set obtained with false and returns the GUID of
        /// the first row that is a workgroup under sParentId with name sName. Both comparisons
        /// ignore case. Returns "" when the table is missing or nothing matches.
        /// </summary>
        public string FindGroupIdByNameUnderParent(string sName, string sParentId)
        {
            DataTable Users = this.GetGlobalUserSet(false).Tables["Users"];

            // With no Users table there is nothing to match, so the result matches the not-found
            // case.
            if (Users == null)
            {
                return "";
            }

            foreach (DataRow User in Users.Rows)
            {
                if (string.Compare(User["ParentUID"].ToString(), sParentId, true) == 0
                        &&  Globals.StringToBool(User["Workgroup"].ToString())
                            && string.Compare(User["User"].ToString(), sName, true) == 0)
                {
                    return User["GUID"].ToString();
                }
            }
            return "";
        }
        
        /// <summary>
        /// Walks sPath one segment at a time from the top-level group, each step moving to the
        /// child group of that name. bFullyResolved becomes false when the root or any segment
        /// cannot be found or created. In that case the id of the deepest group reached so far is
        /// returned. GroupSegmentCache must be non-null; it is read and filled here and may be
        /// shared across calls.
        /// </summary>
        public string WalkGroupPath(string sPath, bool bForceCreate, Dictionary<string, string> GroupSegmentCache, out bool bFullyResolved)
        {
            bFullyResolved = true;
            string sCurrentParentId;
            // The top-level id is queried once per cache dictionary through a separate UserSet. An
            // empty result is cached too, so it is not queried again.
            if (!GroupSegmentCache.TryGetValue(TOP_LEVEL_CACHE_KEY, out sCurrentParentId))
            {
                sCurrentParentId = new UserSet(this.GlobalVars).QueryTopLevelGroup();
                GroupSegmentCache[TOP_LEVEL_CACHE_KEY] = sCurrentParentId;
            }

            // An empty path means the root itself; bFullyResolved stays true even if the root id
            // is empty.
            if (string.IsNullOrEmpty(sPath))
            {
                return sCurrentParentId;
            }

            // Parent root missing — cannot walk path.
            if (string.IsNullOrEmpty(sCurrentParentId))
            {
                bFullyResolved = false;
                return sCurrentParentId;
            }

            // Segments are trimmed and blank ones skipped, so " Sales : : East " walks Sales and
            // then East.
            string[] arrSegs = sPath.Split(new char[] { ':' });
            foreach (string sRawSeg in arrSegs)
            {
                string sSeg = sRawSeg.Trim();
                    
                if (string.IsNullOrEmpty(sSeg))
                {
                    continue;
                }

                // The key joins the current parent id and the lower-cased segment, e.g. parent P1
                // and segment "Sales" give "P1|sales". This matches the case-insensitive name
                // lookup, so "sales" and "SALES" share one entry.
                string cacheKey = sCurrentParentId + "|" + sSeg.ToLowerInvariant();
                string sNextParentId;
                if (GroupSegmentCache.TryGetValue(cacheKey, out sNextParentId))
                {
                    sCurrentParentId = sNextParentId;
                    continue;
                }

                // Only an existing workgroup under the current parent counts. A non-group user
                // with the same name is not returned.
                sNextParentId = FindGroupIdByNameUnderParent(sSeg, sCurrentParentId);
                    
                if (string.IsNullOrEmpty(sNextParentId) && bForceCreate)
                {
                    sNextParentId = CreateWorkgroup(sSeg, sCurrentParentId);
                }

                // Reached when the group is missing and bForceCreate is false, or when creation
                // failed. The current parent is still the last resolved group.
                if (string.IsNullOrEmpty(sNextParentId))
                {
                    // Segment missing and not created - stop walking.
                    bFullyResolved = false;
                    break;
                }

                // Only successful steps are cached, so a missing segment is looked up again on the
                // next call.
                GroupSegmentCache[cacheKey] = sNextParentId;
                sCurrentParentId = sNextParentId;
            }

            return sCurrentParentId;
        }

        /// <summary>
        /// Creates a workgroup record named sName under sParentId, saves it, and returns its GUID.
        /// Returns "" if no parent is given or CreateNewUser returns null.
        /// </summary>
        public string CreateWorkgroup(string sName, string sParentId)
        {
            if (string.IsNullOrEmpty(sParentId))
            {
                return "";
            }
           
            // A separate UserSet holds the new record, so this instance's loaded rows are left as
            // they are.
            UserSet WorkgroupSet = new UserSet(this.GlobalVars);
            BaseDataSet Workgroup = WorkgroupSet.CreateNewUser(sName, sParentId, true);
            
            if (Workgroup == null)
            {
                return "";
            }

            // The Workgroup flag is set to "1" before saving; FindGroupIdByNameUnderParent only
            // matches rows where it is true.
            Workgroup.SetValue("Workgroup", "1");
            Workgroup.Update();
            // Re-fetches the global user set with true after the save;
            // FindGroupIdByNameUnderParent scans that set for later name lookups.
            this.GetGlobalUserSet(true);
            return Workgroup.GetGUID();
        }
        
        /// <param name="sParentSpec">
        ///   Empty/null → top-level group root.<br/>
        ///   Single token (no ':') → looked up as an existing Workgroup name OR GUID; if not found,
        ///   it is only created when bForceCreateGroup is set.<br/>
        ///   Path with ':' → each non-empty segment is walked/created in order under the top-level root.
        /// </param>
        /// <param name="bForceCreateGroup">
        ///   True to create missing workgroups while walking the spec.
        /// </param>
        public string ResolveOrCreateParentGroupId(string sParentSpec, bool bForceCreateGroup, Dictionary<string, string> GroupSegmentCache)
        {
            string sTopGroupId;
            // Uses the same cache key as WalkGroupPath, so both methods share one top-level lookup
            // per dictionary.
            if (!GroupSegmentCache.TryGetValue(TOP_LEVEL_CACHE_KEY, out sTopGroupId))
            {
                UserSet TopGroupSet = new UserSet(this.GlobalVars);
                sTopGroupId = TopGroupSet.QueryTopLevelGroup();
                GroupSegmentCache[TOP_LEVEL_CACHE_KEY] = sTopGroupId;
            }

            if (string.IsNullOrEmpty(sParentSpec))
            {
                return sTopGroupId;
            }
        
            bool bFullyResolved;
            string sParentGroupId;
            
            // A spec without ':' is first tried as an existing record, by name or id. It is
            // accepted only if that record is a group.
            if (!sParentSpec.Contains(":"))
            {
                // look up an existing group first
                UserSet TryUserSet = new UserSet(this.GlobalVars);
                string sResolved = TryUserSet.QueryByNameOrId(sParentSpec);
                UserSet sParent = TryUserSet.GetUserSet(sResolved, false);
                
                if (sParent != null && sParent.IsGroup())
                {
                    return sResolved;
                }
                
                // Without force, an unknown single token, or one naming a non-group user, falls
                // back to the top-level group.
                if (!bForceCreateGroup)
                {
                    return sTopGroupId;
                }
            }
            
            // With force, a single token reaches here too and is walked as a one-segment path,
            // e.g. "Sales" is created under the top-level group if it is missing.
            sParentGroupId = WalkGroupPath(sParentSpec, bForceCreateGroup, GroupSegmentCache, out bFullyResolved);

            // Unlike WalkGroupPath, a partial walk is not returned. With "Dept:Team", where Team
            // is missing and cannot be created, the result is the top-level id, not Dept's id.
            if (!bFullyResolved)
            {
                return sTopGroupId;
            }

            return sParentGroupId;
        }

        /// <summary>
        /// Fills this instance with every row whose ParentUID equals sParentId and returns the row
        /// count, or 0. A null id is sent as "", so it matches rows with an empty ParentUID string.
        /// </summary>
        public int QueryByParentId(string sParentId)
        {
            string strQuery = "";
            
            strQuery += "ParentUID = ?";

            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + strQuery, Connection);
            // OleDb binds parameters by position to the '?' markers; the "@ParentUID" name only
            // labels the value.
            SelectCommand.Parameters.AddWithValue("@ParentUID", sParentId ?? "");
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
            
            DataTable dtResult = Tables[sDbTable];
            
            if (dtResult != null && dtResult.Rows.Count > 0)
            {
                return dtResult.Rows.Count;
            }
            
            return 0;
        }
        
        /// <summary>
        /// A new UserSet runs the query, so the child rows fill that instance instead of this one's
        /// tables.
        /// </summary>
        public bool QueryHasChildren(string sUserId)
        {
            UserSet tsUserSet = new UserSet(this.GlobalVars);
            return tsUserSet.QueryByParentId(sUserId) > 0;
        }

        /// <summary>
        /// Collects the distinct parent ids of all given users from the global user set. Each newly
        /// seen id is inserted at the front. For user1 with parents [A, B] and user2 with [B, C],
        /// the list grows [A], then [B, A], then [C, B, A].
        /// </summary>
        public List<string> QueryParentIds(List<string> UserIds)
        {
            List<string> arrResult = new List<string>();

            foreach (string sUserId in UserIds)
            {
                List<string> arrParentIds = new List<string>();

                this.GlobalVars.GlobalUserSet.GetParentIds(sUserId, ref arrParentIds);

                foreach (string sParentId in arrParentIds)
                {
                    // IndexOf gives an ordinal, case-sensitive duplicate check, so ids differing
                    // only in case are both kept.
                    if (arrResult.IndexOf(sParentId) < 0)
                    {
                        arrResult.Insert(0, sParentId);
                    }
                }
            }
            return arrResult;
        }

        /// <summary>
        /// Sums Tasks.Duration for this user's GUID over the StartTime..EndTime range via TaskSet.
        /// The remaining filter arguments are passed empty.
        /// </summary>
        public double QueryTotalHours(DateTime StartTime, DateTime EndTime)
        {
            TaskSet TS = new TaskSet(this.GlobalVars);
            return TS.QueryTotalByDbColumn("Tasks.Duration", StartTime, EndTime, GetGUID(), "", "", "", "", "", "");
        }
        
        public double QueryHoursToday()
        {
            return QueryTotalHours(Globals.GetToday(), Globals.GetTomorrow());
        }
        
        /// <summary>
        /// The week bounds depend on the logged-in user's WeekStart, not on the user this record
        /// holds.
        /// </summary>
        public double QueryHoursThisWeek()
        {
            DateTime StartTime;
            DateTime EndTime;
            
            Globals.GetThisWeek(this.GlobalVars.UserLogin.WeekStart, out StartTime, out EndTime);
            return QueryTotalHours(StartTime, EndTime);
        }
        
        public double QueryHoursLastWeek()
        {
            DateTime StartTime;
            DateTime EndTime;
            
            Globals.GetLastWeek(this.GlobalVars.UserLogin.WeekStart, out StartTime, out EndTime);
            return QueryTotalHours(StartTime, EndTime);
        }
        
        /// <summary>
        /// Fills this instance with users whose Skills text contains sSkill anywhere and returns
        /// the row count. A null or empty skill returns 0 without querying.
        /// </summary>
        public int QueryBySkill(string sSkill)
        {
            if (string.IsNullOrEmpty(sSkill))
            {
                return 0;
            }
        
            // The value is trimmed and each single quote doubled so it stays inside the quoted
            // LIKE literal, e.g. O'Neil becomes '%O''Neil%'.
            string sSafeSkill = sSkill.Trim().Replace("'", "''");
        
            string strQuery = "";
            strQuery += "Skills LIKE '%" + sSafeSkill + "%'";

            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + strQuery, Connection);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
        
            DataTable dtResult = Tables[sDbTable];
        
            if (dtResult != null && dtResult.Rows.Count > 0)
            {
                return dtResult.Rows.Count;
            }
        
            return 0;
        }
        
        /// <summary>
        /// Returns the first stored email, in table order, that is non-empty and differs from
        /// sEmailAddress, optionally limited to Admin = 1 rows. Returns "" when none is found. A
        /// null address is treated as "".
        /// </summary>
        public string QueryAnotherEmailAddress(string sEmailAddress, bool bAdminOnly)
        {
            if (sEmailAddress == null){
                sEmailAddress = "";
            }
        
            sEmailAddress=sEmailAddress.Trim();
            
            string strQuery = "";
            // The SQL filter drops empty values and the exact same address. The loop below
            // re-checks after trimming and ignoring case, so a stored value differing only by
            // spaces or letter case is also skipped.
            strQuery += "Email IS NOT NULL AND Email <> '' AND Email <> ?";

            if (bAdminOnly)
            {
                strQuery += " AND Admin = 1";
            }
        
            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + strQuery, Connection);
            SelectCommand.Parameters.AddWithValue("@Email", sEmailAddress);
            DataAdapter.SelectCommand = SelectCommand;
            Fill();
        
            DataTable dtResult = Tables[sDbTable];
        
            if (dtResult != null && dtResult.Rows.Count > 0)
            {
                foreach (DataRow User in dtResult.Rows)
                {
                    string sEmail = User["Email"].ToString();
                    if (!string.IsNullOrEmpty(sEmail))
                    {
                        sEmail = sEmail.Trim();
                        if (string.Compare(sEmail, sEmailAddress, true) != 0)
                        {
                            return sEmail;
                        }
                    }
                }
            }
        
            return "";
        }

        /// <summary>
        /// Prefers another administrator's address and falls back to any user's. Each attempt uses
        /// its own UserSet because each query fills the instance it runs on.
        /// </summary>
        public string QueryAnotherEmailAddress(string sEmailAddress)
        {
            UserSet uAdminOnly = new UserSet(this.GlobalVars);
            string sBest = uAdminOnly.QueryAnotherEmailAddress(sEmailAddress, true);
            if (!string.IsNullOrEmpty(sBest))
            {
                return sBest;
            }

            UserSet uAll = new UserSet(this.GlobalVars);
            sBest = uAll.QueryAnotherEmailAddress(sEmailAddress, false);
            if (!string.IsNullOrEmpty(sBest))
            {
                return sBest;
            }

            return "";
        }

        /// <summary>
        /// Only when sToEmail and sFromEmail are equal, ignoring case, is sFromEmail replaced by
        /// another stored address, giving true. In every other case it returns false and leaves
        /// sFromEmail unchanged.
        /// </summary>
        public static bool CheckQueryAnotherEmailAddress(GlobalVars GlobalVars, string sToEmail, ref string sFromEmail)
        {
            if (string.Compare(sToEmail, sFromEmail, true) == 0) // must be same address
            {
                UserSet User = new UserSet(GlobalVars);
                string sNextBestEmail = User.QueryAnotherEmailAddress(sToEmail);
                if (!string.IsNullOrEmpty(sNextBestEmail))
                {
                    sFromEmail = sNextBestEmail;
                    return true; // found another email
                }
            }
            return false; // no other email
        }

        /// <summary>
        /// A record is top-level only if it is a group and its ParentUID is empty; a user with no
        /// parent does not count.
        /// </summary>
        public bool IsTopLevelParent()
        {
            if (!IsGroup())
            {
                return false;
            }

            return (string.IsNullOrEmpty(GetValue("ParentUID")));
        }
        
        public bool IsTopLevelParent(string sGuid)
        {
            if (!IsGroup(sGuid))
            {
                return false;
            }

            return (string.IsNullOrEmpty(GetParentId(sGuid)));
        }

        /// <summary>
        /// Returns the GUID of the first row in this set's Users table that is a top-level group,
        /// or "" if none is.
        /// </summary>
        public string GetTopLevelParent()
        {
            foreach (DataRow User in Tables["Users"].Rows)
            {
                string sName = User["User"].ToString();
                string sGUID = User["GUID"].ToString();
                
                if (IsTopLevelParent(sGUID))
                {
                    return sGUID;
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the GUID of the first row, in table order, that is active, admin and not a
        /// workgroup, or "" if none is.
        /// </summary>
        public string GetFirstAdmin()
        {
            foreach (DataRow User in Tables["Users"].Rows)
            {
                string sName = User["User"].ToString();
                string sGUID = User["GUID"].ToString();
                
                bool bIsActive = Globals.StringToBool(User["Active"].ToString());
                bool bIsAdmin = Globals.StringToBool(User["Admin"].ToString());
                bool bIsWorkGroup = Globals.StringToBool(User["Workgroup"].ToString());

                if (bIsActive && bIsAdmin && !bIsWorkGroup)
                {
                    return sGUID;
                }
            }

            return "";
        }

        /// <summary>
        /// Checks this record's GUID through the global user set. If that set is null the right is
        /// granted.
        /// </summary>
        public bool HasRight(int iRight)
        {
            UserSet User = this.GetGlobalUserSet(false);
            
            if (User == null)
            {
                return true;
            }

            return User.HasRight(GetGUID(), iRight);
        }

        public bool HasRight(string sUserID, int iRight)
        {
            return HasRight(sUserID, iRight, true);
        }
        
        /// <summary>
        /// Decides a right for sUserId. An empty id grants everything. Groups get fixed answers for
        /// the assign and superuser rights. Rights restricted to project management fail when this
        /// record has the UF_PMO feature. Otherwise, with bCheckParentRights, every ancestor must
        /// hold the right before the user's own Rights string is read.
        /// </summary>
        public bool HasRight(string sUserId, int iRight, bool bCheckParentRights)
        {
            bool bResult;
            
            if (string.IsNullOrEmpty(sUserId))
            {
                return true;
            }
            
            // Superuser has no slot of its own. It is true when the UR_USR_ASSIGN character is '0'
            // and false when it is '1'.
            bool bIsSuperRight = (iRight == cysafen.UserSet.UR_SUPERUSER);

            // The SUPERUSER right is stored inverted in the UR_USR_ASSIGN slot.
            int nEffectiveRight = bIsSuperRight ? cysafen.UserSet.UR_USR_ASSIGN : iRight;

            if (nEffectiveRight == cysafen.UserSet.UR_USR_ASSIGN && IsGroupStatic(sUserId))
            {
                //Groups always may assign users
                return !bIsSuperRight;
            }

            // The UF_PMO feature is checked for this record's GUID and its parents, not for
            // sUserId.
            if (IsRightRestrictedByProjectManagementOnly(nEffectiveRight) && HasFeature(Globals.UF_PMO, true))
            {
                //Mask off certain rights not allowed when PMO is disabled
                return false;
            }
            
            bool bParentHasRight = false;

            // The superuser right skips the parent check and depends only on the user's own
            // string.
            if (bCheckParentRights && !bIsSuperRight)
            {
                string sParentId = GetParentId(sUserId);
                
                if (!string.IsNullOrEmpty(sParentId))
                {
                    // Recursion climbs one parent per call. Any ancestor lacking the right ends
                    // the check with false; if all have it, the user's own flag decides.
                    bParentHasRight = HasRight(sParentId, nEffectiveRight, bCheckParentRights);
                    
                    if (!bParentHasRight)
                    {
                        if (bIsSuperRight)
                        {
                            bParentHasRight = !bParentHasRight;
                        }
                        return bParentHasRight;
                    }
                }
            }

            // Right index -> position in rights string
            nEffectiveRight--;

            string sRights = GetValue(sUserId, "Rights");
            
            // A string too short for the right counts as granted for normal rights and as not
            // superuser. With Rights "101", right 2 reads index 1 '0' and gives false, while right
            // 5 is past the end and gives true.
            if (nEffectiveRight > sRights.Length - 1)
            {
                // user rights not setup for this right
                if (!bIsSuperRight)
                {
                    return true;
                }
                return false;
            }
        
            bResult = sRights[nEffectiveRight] == '1';
            
            if (bIsSuperRight)
            {
                bResult = !bResult;
            }
            return bResult;
        }
        
        /// <summary>
        /// Updates this record's Rights column in memory; nothing is saved until Update is called.
        /// </summary>
        public void SetRight(int iRight, bool bHasRight)
        {
            bool bIsSuperRight = (iRight == UR_SUPERUSER);
            bool bIsGroup = IsGroup();
            
            // Force workgroup right to false since groups do not contain user data
            if (bIsSuperRight && bIsGroup)
            {
                return;
            }
        
            string sRights = GetValue("Rights");
            SetRight(ref sRights, iRight, bHasRight);
            SetValue("Rights", sRights);
        }

        /// <summary>
        /// Writes one right into sRights, mapping superuser to the inverted UR_USR_ASSIGN slot just
        /// as HasRight reads it.
        /// </summary>
        public void SetRight(ref string sRights, int iRight, bool bHasRight)
        {
            if (iRight == UR_SUPERUSER)
            {
                // Super user is the inverse
                iRight = UR_USR_ASSIGN;
                bHasRight = !bHasRight;
            }
        
            // Right index -> position in rights string
            iRight = iRight - 1;
            
            // Past the end of the string a right already reads as granted, so granting needs no
            // change. Denying pads with '1' up to the index first.
            if (iRight > sRights.Length - 1)
            {
                if (bHasRight)
                {
                    return;
                }
        
                // With sRights "10", denying right 5 (index 4) pads to "10111"; the Remove and
                // Insert below then give "10110".
                for (int i = sRights.Length; i <= iRight; i++)
                {
                    sRights += "1";
                }
            }

            sRights = sRights.Remove(iRight, 1);
            sRights = sRights.Insert(iRight, (bHasRight ? "1" : "0"));
        }

        /// <summary>
        /// Builds the rights checklist for this record, in display order, each item checked from
        /// HasRight. Admin-only rights appear only for administrators and groups. Superuser is left
        /// out for groups, and the two admin-management rights are left out when the record is the
        /// logged-in user's own.
        /// </summary>
        public List<TreeListItem> GetRightsItemList()
        {
            bool bThisUserIsAdmin = IsAdmin();
            bool bThisUserIsGroup = IsGroup();
            string sUserId = GetGUID();
            bool bUserIsGlobalUser = false;
            
            if (this.GlobalVars != null && this.GlobalVars.UserLogin != null)
            {
                bUserIsGlobalUser = (sUserId == this.GlobalVars.UserLogin.sUserId);
            }
            
            List<TreeListItem> Items = new List<TreeListItem>();

            if (bThisUserIsAdmin || bThisUserIsGroup)
            {
                if (!bThisUserIsGroup)
                {
                    AddUserRightCheckListItem(Items, UR_NAME_SUPERUSER, UR_SUPERUSER, UR_DESC_SUPERUSER);
                }

                if (!bUserIsGlobalUser)
                {
                    AddUserRightCheckListItem(Items, UR_NAME_ADMIN_USERS, UR_ADMIN_USERS, UR_DESC_ADMIN_USERS);
                }
                
                if (!bUserIsGlobalUser)
                {
                    AddUserRightCheckListItem(Items, UR_NAME_ADMIN_OBJECTS, UR_ADMIN_OBJECTS, UR_DESC_ADMIN_OBJECTS);
                }
                
                AddUserRightCheckListItem(Items, UR_NAME_ADMIN_RPTS, UR_ADMIN_RPTS, UR_DESC_ADMIN_RPTS);
                AddUserRightCheckListItem(Items, UR_NAME_TS_APPR, UR_TS_APPR, UR_DESC_TS_APPR);
                AddUserRightCheckListItem(Items, UR_NAME_BYPASS_LOCKS, UR_BYPASS_LOCKS, UR_DESC_BYPASS_LOCKS);
                AddUserRightCheckListItem(Items, UR_NAME_IMPORTEXPORT, UR_IMPORTEXPORT, UR_DESC_IMPORTEXPORT);
            }
            
            // Every record, admin or not, gets the rights from here down.
            AddUserRightCheckListItem(Items, UR_NAME_VIEW_PT, UR_VIEW_PT, UR_DESC_VIEW_PT);
            AddUserRightCheckListItem(Items, UR_NAME_VIEW_TS, UR_VIEW_TS, UR_DESC_VIEW_TS);
            AddUserRightCheckListItem(Items, UR_NAME_VIEW_TL, UR_VIEW_TL, UR_DESC_VIEW_TL);
            AddUserRightCheckListItem(Items, UR_NAME_VIEW_EX, UR_VIEW_EX, UR_DESC_VIEW_EX);
            AddUserRightCheckListItem(Items, UR_NAME_VIEW_BL, UR_VIEW_BL, UR_DESC_VIEW_BL);
            AddUserRightCheckListItem(Items, UR_NAME_VIEW_TO, UR_VIEW_TO, UR_DESC_VIEW_TO);
            AddUserRightCheckListItem(Items, UR_NAME_VIEW_IN, UR_VIEW_IN, UR_DESC_VIEW_IN);
            AddUserRightCheckListItem(Items, UR_NAME_VIEW_RPT, UR_VIEW_RPT, UR_DESC_VIEW_RPT);
            AddUserRightCheckListItem(Items, UR_NAME_AI_ACCESS, UR_AI_ACCESS, UR_DESC_AI_ACCESS);
            
            AddUserRightCheckListItem(Items, UR_NAME_PR_NONE, UR_PR_NONE, UR_DESC_PR_NONE);
            AddUserRightCheckListItem(Items, UR_NAME_SP_NONE, UR_SP_NONE, UR_DESC_SP_NONE);
            AddUserRightCheckListItem(Items, UR_NAME_PT_NONE, UR_PT_NONE, UR_DESC_PT_NONE);
            AddUserRightCheckListItem(Items, UR_NAME_CL_NONE, UR_CL_NONE, UR_DESC_CL_NONE);
            AddUserRightCheckListItem(Items, UR_NAME_CT_NONE, UR_CT_NONE, UR_DESC_CT_NONE);
            
            AddUserRightCheckListItem(Items, UR_NAME_PT_NEW, UR_PT_NEW, UR_DESC_PT_NEW);
            AddUserRightCheckListItem(Items, UR_NAME_PT_EDIT, UR_PT_EDIT, UR_DESC_PT_EDIT);
            AddUserRightCheckListItem(Items, UR_NAME_PT_DEL, UR_PT_DEL, UR_DESC_PT_DEL);
            AddUserRightCheckListItem(Items, UR_NAME_PT_CMPT, UR_PT_CMPT, UR_DESC_PT_CMPT);
            
            AddUserRightCheckListItem(Items, UR_NAME_TL_EDIT, UR_TL_EDIT, UR_DESC_TL_EDIT);
            AddUserRightCheckListItem(Items, UR_NAME_TL_DATES, UR_TL_DATES, UR_DESC_TL_DATES);
            
            AddUserRightCheckListItem(Items, UR_NAME_AC_NONE, UR_AC_NONE, UR_DESC_AC_NONE);
            AddUserRightCheckListItem(Items, UR_NAME_COSTS_SALARY, UR_COSTS_SALARY, UR_DESC_COSTS_SALARY);
            AddUserRightCheckListItem(Items, UR_NAME_COSTS_CLIENT, UR_COSTS_CLIENT, UR_DESC_COSTS_CLIENT);
        
            AddUserRightCheckListItem(Items, UR_NAME_ENABLE_BILLABLE, UR_ENABLE_BILLABLE, UR_DESC_ENABLE_BILLABLE);
            AddUserRightCheckListItem(Items, UR_NAME_ENABLE_BILLED, UR_ENABLE_BILLED, UR_DESC_ENABLE_BILLED);

            AddUserRightCheckListItem(Items, UR_NAME_ENTER_PAST, UR_ENTER_PAST, UR_DESC_ENTER_PAST);
            AddUserRightCheckListItem(Items, UR_NAME_ENTER_FUTURE, UR_ENTER_FUTURE, UR_DESC_ENTER_FUTURE);
            AddUserRightCheckListItem(Items, UR_NAME_NOTES_NOT_REQ, UR_NOTES_NOT_REQ, UR_DESC_NOTES_NOT_REQ);
            
            AddUserRightCheckListItem(Items, UR_NAME_CHANGE_PASS, UR_CHANGE_PASS, UR_DESC_CHANGE_PASS);
            AddUserRightCheckListItem(Items, UR_NAME_CHANGE_PAYTYPE, UR_CHANGE_PAYTYPE, UR_DESC_CHANGE_PAYTYPE);
            AddUserRightCheckListItem(Items, UR_NAME_AUTO_LOGIN, UR_AUTO_LOGIN, UR_DESC_AUTO_LOGIN);
            AddUserRightCheckListItem(Items, UR_NAME_RMBR_PAGES, UR_RMBR_PAGES, UR_DESC_RMBR_PAGES);

            AddUserRightCheckListItem(Items, UR_NAME_NO_SESSTIMEOUT, UR_NO_SESSTIMEOUT, UR_DESC_NO_SESSTIMEOUT);
                
            return Items;
        }
        
        /// <summary>
        /// Builds the full list and counts items that are unchecked, i.e. rights the record lacks.
        /// </summary>
        public int CountUncheckedRights()
        {
            return GetRightsItemList().Count(Item => !Item.Checked);
        }
        
        public CheckListProperty GetRightsCheckList()
        {
            int nDenied = CountUncheckedRights();
            // Gives e.g. "1 Right removed" for one denied right and "3 Rights removed" or "0
            // Rights removed" otherwise.
            string sSummary = nDenied.ToString() + " Right" + (nDenied != 1 ? "s" : "") + " removed";
            List<TreeListItem> Items = GetRightsItemList();

            return new CheckListProperty("Select user rights below", sSummary, Items);
        }
        
        /// <summary>
        /// Applies an edited rights checklist and saves it. Accepted input is a CheckListProperty,
        /// a List of TreeListItem, or a string of comma-separated right values with any
        /// "CSV_VALUE:" text removed. Any other type, or an empty list, leaves the record unchanged
        /// and unsaved.
        /// </summary>
        public void SetRightsCheckList(object obj)
        {
            bool bIsCSV = false;
            
            if (obj is string)
            {
                obj = ((string)obj).Replace("CSV_VALUE:", "");
                bIsCSV = true;
            }
            
            List<TreeListItem> Items = null;
            
            if (obj is CheckListProperty)
            {
                Items = ((CheckListProperty)obj).Items;
            }
            else if (obj is List<TreeListItem>)
            {
                Items = obj as List<TreeListItem>;
            }
            else if (bIsCSV)
            {
                // For CSV input every listed right starts unchecked and only the named values get
                // checked; unmatched values are ignored.
                Items = GetRightsItemList();
                TreeListItem.UncheckAllItems(Items);
            
                foreach (string sRight in ((string)obj).Split(new char[] { ',' }))
                {
                    TreeListItem Item = TreeListItem.FindItemByValue(Items, sRight);
                
                    if (Item != null)
                    {
                        Item.Checked = true;
                    }
                }
            }
            
            if (Items == null || Items.Count == 0)
            {
                return;
            }
                
            // Only rights present in the list are written. Rights hidden from this record's list
            // keep their stored value.
            foreach (TreeListItem Item in Items)
            {
                int nRight = Item.IntValue;
                bool bChecked = Item.Checked;
                SetRight(nRight, bChecked);
            }
            
            // Saves the record, then re-fetches the global user set with true, which HasRight
            // reads.
            Update();
            this.GetGlobalUserSet(true);
        }

        /// <summary>
        /// Appends one right as a checked or unchecked item whose value is the right number. It
        /// applies the same UF_PMO filter as HasRight, so restricted rights are not listed at all.
        /// </summary>
        private void AddUserRightCheckListItem(List<TreeListItem> Items, string sName, int nRight, string sDesc = "")
        {
            if (IsRightRestrictedByProjectManagementOnly(nRight) && HasFeature(Globals.UF_PMO, true))
            {
                //PMO is disabled, so don't show rights restricted to project managment only
                return;
            }
            
            bool bHasRight = HasRight(nRight);
            TreeListItem Item = new TreeListItem(sName, nRight);
            Item.Checked = bHasRight;
            Item.Description = sDesc;
            Item.Image = Images.GetImageStatic(Images.RECORD_USER_ENABLED);
            Items.Add(Item);
        }

        /// <summary>
        /// Loads the logged-in user's record and checks the right on it. A null login or an unknown
        /// user id grants the right.
        /// </summary>
        public bool LoggedInUserHasRight(UserLogin login, int iRight)
        {
            if (login == null)
            {
                return true;
            }

            UserSet User = GetUserSet(login.sUserId, false);
            
            if (User == null)
            {
                return true;
            }
            return User.HasRight(iRight);
        }

        /// <summary>
        /// A null login counts as admin; otherwise the login's own admin flag decides.
        /// </summary>
        public bool LoggedInUserIsAdmin(UserLogin login)
        {
            if (login == null)
            {
                return true;
            }

            return login.bAdmin;
        }

        /// <summary>
        /// True only when a login exists, it is flagged admin, and that user holds
        /// UR_ADMIN_OBJECTS. Non-admins get false without the rights check.
        /// </summary>
        public virtual bool LoggedInUserHasAdminObjectsRight()
        {
            if (this.GlobalVars == null)
            {
                return false;
            }
        
            if (this.GlobalVars.UserLogin == null)
            {
                return false;
            }
        
            bool bHasRight = false;
        
            UserSet defaultUserSet = this.GetGlobalUserSet(false);
        
            if (this.GlobalVars.UserLogin.bAdmin)
            {
                bHasRight = defaultUserSet.LoggedInUserHasRight(this.GlobalVars.UserLogin, UR_ADMIN_OBJECTS);
            }
        
            return bHasRight;
        }

        /// <summary>
        /// Finds a right's display name by building the rights list for a temporary new record. The
        /// record is marked Admin so that, with IsAdmin checked in GetRightsItemList, the
        /// admin-only rights are included. Rights not in the list return their number as text, e.g.
        /// 7 gives "7".
        /// </summary>
        public string GetUserRightName(int nRight)
        {
            UserSet LocalUserSet = new UserSet(this.GlobalVars);
            LocalUserSet.CreateRecord();
            LocalUserSet.SetValue("Admin", "1");
            List<TreeListItem> CheckListItems = LocalUserSet.GetRightsItemList();

            foreach (TreeListItem Item in CheckListItems)
            {
                if (Item.Value is int && (int)Item.Value == nRight)
                {
                    return Item.Text;
                }
            }
            return nRight.ToString();
        }
        
        /// <summary>
        /// Rights listed here are hidden from the rights list and always denied by HasRight while
        /// the UF_PMO feature is present.
        /// </summary>
        public static bool IsRightRestrictedByProjectManagementOnly(int iRight)
        {
            return (iRight == UserSet.UR_VIEW_EX ||
                iRight == UserSet.UR_VIEW_BL ||
                iRight == UserSet.UR_VIEW_IN ||
                iRight == UserSet.UR_VIEW_TO ||
                iRight == UserSet.UR_VIEW_WO ||
                iRight == UserSet.UR_VIEW_RPT ||
                iRight == UserSet.UR_TS_APPR || //time sheet approval right is PMO only
                iRight == UserSet.UR_BYPASS_LOCKS || //locking bypass right is PMO only
                iRight == UserSet.UR_AC_NONE
                );
        }
        
        /// <summary>
        /// Lists every email notification type for this record, each checked from
        /// HasEmailNotification. Admin or group status does not change the list.
        /// </summary>
        public List<TreeListItem> GetEmailNotificationsItemList()
        {
            bool bThisUserIsAdmin = IsAdmin();
            bool bThisUserIsGroup = IsGroup();

            List<TreeListItem> Items = new List<TreeListItem>();

            AddEmailNotificationCheckListItem(Items, UE_NAME_NOT_SUBMITED, UE_NOT_SUBMITED, UE_DESC_NOT_SUBMITED);
            AddEmailNotificationCheckListItem(Items, UE_NAME_BELOW_40HOURS, UE_BELOW_40HOURS, UE_DESC_BELOW_40HOURS);
            AddEmailNotificationCheckListItem(Items, UE_NAME_BELOW_37HOURS, UE_BELOW_37HOURS, UE_DESC_BELOW_37HOURS);
            AddEmailNotificationCheckListItem(Items, UE_NAME_BELOW_35HOURS, UE_BELOW_35HOURS, UE_DESC_BELOW_35HOURS);
            AddEmailNotificationCheckListItem(Items, UE_NAME_BELOW_30HOURS, UE_BELOW_30HOURS, UE_DESC_BELOW_30HOURS);
            AddEmailNotificationCheckListItem(Items, UE_NAME_BELOW_25HOURS, UE_BELOW_25HOURS, UE_DESC_BELOW_25HOURS);
            AddEmailNotificationCheckListItem(Items, UE_NAME_BELOW_20HOURS, UE_BELOW_20HOURS, UE_DESC_BELOW_20HOURS);

            AddEmailNotificationCheckListItem(Items, UE_NAME_ABOVE_40HOURS, UE_ABOVE_40HOURS, UE_DESC_ABOVE_40HOURS);
            AddEmailNotificationCheckListItem(Items, UE_NAME_ABOVE_45HOURS, UE_ABOVE_45HOURS, UE_DESC_ABOVE_45HOURS);
            AddEmailNotificationCheckListItem(Items, UE_NAME_ABOVE_50HOURS, UE_ABOVE_50HOURS, UE_DESC_ABOVE_50HOURS);
            AddEmailNotificationCheckListItem(Items, UE_NAME_YESTERDAY_BELOW, UE_YESTERDAY_BELOW, UE_DESC_YESTERDAY_BELOW);
            
            AddEmailNotificationCheckListItem(Items, UE_NAME_SUBMIT_TIMESHEET, UE_SUBMIT_TIMESHEET, UE_DESC_SUBMIT_TIMESHEET);
            AddEmailNotificationCheckListItem(Items, UE_NAME_REJECT_TIMESHEET, UE_REJECT_TIMESHEET, UE_DESC_REJECT_TIMESHEET);
            AddEmailNotificationCheckListItem(Items, UE_NAME_ALLNOT_SUBMITED, UE_ALLNOT_SUBMITED, UE_DESC_ALLNOT_SUBMITED);

            
            AddEmailNotificationCheckListItem(Items, UE_NAME_TIME_OFF_REQ, UE_TIME_OFF_REQ, UE_DESC_TIME_OFF_REQ);
            AddEmailNotificationCheckListItem(Items, UE_NAME_TIME_OFF_MOD, UE_TIME_OFF_MOD, UE_DESC_TIME_OFF_MOD);
            
            AddEmailNotificationCheckListItem(Items, UE_NAME_TASKS_UPNEXTWEEK, UE_TASKS_UPNEXTWEEK, UE_DESC_TASKS_UPNEXTWEEK);
            AddEmailNotificationCheckListItem(Items, UE_NAME_TASKS_UPTOMORROW, UE_TASKS_UPTOMORROW, UE_DESC_TASKS_UPTOMORROW);
            AddEmailNotificationCheckListItem(Items, UE_NAME_TASKS_DUETHISWEEK, UE_TASKS_DUETHISWEEK, UE_DESC_TASKS_DUETHISWEEK);
            AddEmailNotificationCheckListItem(Items, UE_NAME_TASKS_DUELASTWEEK, UE_TASKS_DUELASTWEEK, UE_DESC_TASKS_DUELASTWEEK);
            AddEmailNotificationCheckListItem(Items, UE_NAME_TASKS_DUEYESTERDAY, UE_TASKS_DUEYESTERDAY, UE_DESC_TASKS_DUEYESTERDAY);
            AddEmailNotificationCheckListItem(Items, UE_NAME_TASK_PERC_WARN, UE_TASK_PERC_WARN, UE_DESC_TASK_PERC_WARN);
            AddEmailNotificationCheckListItem(Items, UE_NAME_TASK_COMPLETED, UE_TASK_COMPLETED, UE_DESC_TASK_COMPLETED);
            
            AddEmailNotificationCheckListItem(Items, UE_NAME_NO_TS_SUBMIT, UE_NO_TS_SUBMIT, UE_DESC_NO_TS_SUBMIT);
            AddEmailNotificationCheckListItem(Items, UE_NAME_NO_TO_REQUEST, UE_NO_TO_REQUEST, UE_DESC_NO_TO_REQUEST);
            AddEmailNotificationCheckListItem(Items, UE_NAME_ASSIGN_PROJECT, UE_ASSIGN_PROJECT, UE_DESC_ASSIGN_PROJECT);
            
            AddEmailNotificationCheckListItem(Items, UE_NAME_HOURS_EXCEED_90, UE_HOURS_EXCEED_90, UE_DESC_HOURS_EXCEED_90);
            AddEmailNotificationCheckListItem(Items, UE_NAME_HOURS_EXCEED_100, UE_HOURS_EXCEED_100, UE_DESC_HOURS_EXCEED_100);
            AddEmailNotificationCheckListItem(Items, UE_NAME_COST_EXCEED_90, UE_COST_EXCEED_90, UE_DESC_COST_EXCEED_90);
            AddEmailNotificationCheckListItem(Items, UE_NAME_COST_EXCEED_100, UE_COST_EXCEED_100, UE_DESC_COST_EXCEED_100);
            
            AddEmailNotificationCheckListItem(Items, UE_NAME_UPCOMING_MILE_30, UE_UPCOMING_MILE_30, UE_DESC_UPCOMING_MILE_30);
            AddEmailNotificationCheckListItem(Items, UE_NAME_UPCOMING_MILE_45, UE_UPCOMING_MILE_45, UE_DESC_UPCOMING_MILE_45);
            AddEmailNotificationCheckListItem(Items, UE_NAME_INV_REORDER, UE_INV_REORDER, UE_DESC_INV_REORDER);

            return Items;
        }
        
        /// <summary>
        /// The count is taken from the '1' characters stored in the Emails column, not from the
        /// checked items, e.g. "10110" gives "3 Notifications".
        /// </summary>
        public CheckListProperty GetEmailNotificationsCheckList()
        {
            int nCount = this.GetValue("Emails").Count(f => f=='1');
            string sSummary = nCount.ToString() + " Notification" + (nCount != 1 ? "s" : "");
            List<TreeListItem> Items = GetEmailNotificationsItemList();
            
            return new CheckListProperty("Select emails below", sSummary, Items);
        }
        
        /// <summary>
        /// Parses input exactly as SetRightsCheckList does and sets each listed notification flag.
        /// Unlike the rights version it does not call Update or reload the global set, so the
        /// changes stay in this record until it is saved elsewhere.
        /// </summary>
        public void SetEmailNotificationsCheckList(object obj)
        {
            bool bIsCSV = false;
            
            if (obj is string)
            {
                obj = ((string)obj).Replace("CSV_VALUE:", "");
                bIsCSV = true;
            }
            
            List<TreeListItem> Items = null;
            
            if (obj is CheckListProperty)
            {
                Items = ((CheckListProperty)obj).Items;
            }
            else if (obj is List<TreeListItem>)
            {
                Items = obj as List<TreeListItem>;
            }
            else if (bIsCSV)
            {
                Items = GetEmailNotificationsItemList(); //start with the unchecked branch
                TreeListItem.UncheckAllItems(Items);
            
                foreach (string sEmailTypeValue in ((string)obj).Split(new char[] { ',' }))
                {
                    TreeListItem Item = TreeListItem.FindItemByValue(Items, sEmailTypeValue);
                
                    if (Item != null)
                    {
                        Item.Checked = true;
                    }
                }
            }
            
            if (Items == null || Items.Count == 0)
            {
                return;
            }
                
            foreach (TreeListItem Item in Items)
            {
                int nEmailType = Item.IntValue;
                bool bChecked = Item.Checked;
                SetEmailNotification(nEmailType, bChecked);
            }
        }
        
        /// <summary>
        /// Appends one notification as an item whose value is its type number, checked when this
        /// record already has it.
        /// </summary>
        private void AddEmailNotificationCheckListItem(List<TreeListItem> Items, string sName, int nEmailNotification, string sDesc = "")
        {
            bool bHasEmailNotification = this.HasEmailNotification(nEmailNotification);
            TreeListItem Item = new TreeListItem(sName, nEmailNotification);
            Item.Checked = bHasEmailNotification;
            Item.Description = sDesc;
            Item.Image = Images.GetImageStatic(Images.EMAIL);
            Items.Add(Item);
        }
        
        /// <summary>
        /// Reloads the global user set with true, then asks it for the licenses required for this
        /// record's GUID.
        /// </summary>
        public int GetLicensesRequiredForGroup()
        {
            return (this.GetGlobalUserSet(true).GetLicensesRequiredForGroup(GetGUID()));
        }
        
        public int GetTotalLicensedUsers()
        {
            LicenseSet LS = new LicenseSet(this.GlobalVars);
            return (LS.GetLicensedUserCount());
        }
        
        public string GetEmail()
        {
            return GetValue("Email");
        }

        public string GetEmailFrom()
        {
            return GetValue("EmailFrom");
        }

        /// <summary>
        /// Runs the feature check on a freshly filled UserSet instead of this instance's loaded
        /// rows.
        /// </summary>
        public bool HasFeatureStatic(string sUserId, string sFeature, bool bCheckParent)
        {
            UserSet US = new UserSet(this.GlobalVars);
            US.Fill();
            return US.HasFeature(sUserId, sFeature, bCheckParent);
        }

        public bool HasFeature(string sFeature, bool bCheckParent = true)
        {
            return HasFeature(GetGUID(), sFeature, bCheckParent);
        }

        /// <summary>
        /// Returns true if sFeature appears in the Features text of sUserId or, with bCheckParent,
        /// of any ancestor; an empty id gives false. Ancestors are checked first, and one that has
        /// the feature ends the search.
        /// </summary>
        public bool HasFeature(string sUserId, string sFeature, bool bCheckParent = true)
        {
            string sUserName;
            string sParentId;
            string sFeatures;
            UserSet ParentUserSet;
            bool bResult;
            
            if (string.IsNullOrEmpty(sUserId))
            {
                return false;
            }
            
            sUserName = GetName();
            
            if (bCheckParent)
            {
                //First check features in parent group (if group is configured)
                sParentId = GetParentId(sUserId);
                
                if (!string.IsNullOrEmpty(sParentId))
                {
                    ParentUserSet = GetParentUserSet();
                    
                    if (ParentUserSet != null)
                    {
                        //Call HasFeature on parent
                        bResult = ParentUserSet.HasFeature(sParentId, sFeature, bCheckParent);
                        
                        if (bResult)
                        {
                            return bResult;
                        }
                    }
                }
            }
            
            sFeatures = GetValue(sUserId, "Features");
            
            if (string.IsNullOrEmpty(sFeatures))
            {
                return false;
            }
            
            // A case-insensitive substring test, so Features "PMO,XYZ" matches "pmo", and any
            // stored text containing the name counts.
            return (sFeatures.ToUpper().IndexOf(sFeature.ToUpper()) >= 0);
        }
        
        /// <summary>
        /// Returns false when there are no global variables or no login; otherwise it checks the
        /// feature for the current login.
        /// </summary>
        public bool LoggedInUserHasFeature(string sFeature)
        {
            if (this.GlobalVars == null)
            {
                return false;
            }
        
            if (this.GlobalVars.UserLogin == null)
            {
                return false;
            }
        
            return (LoggedInUserHasFeature(this.GlobalVars.UserLogin, sFeature));
        }
    }
}
