/*
 * Imports a row of text values into a recordset and maps between property names, database columns
 * and property descriptors. ImportDataRow gets a target record from QueryOrCreateImportRecord,
 * which finds one by the name column, copies one named in the duplicate column, or creates one. It
 * then runs each column through PrepareToImportValue before writing the value through the property
 * descriptors, and saves the record once at the end. PrepareToImportValue can create referenced
 * projects, clients, subprojects, tasks and groups, and it reads other columns of the same row to
 * find the owning project. The remaining members build descriptor lists, menu command lists and
 * menu actions that subclasses extend by overriding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static cysafen.Globals;

namespace cysafen
{
    public partial class BaseDataSet : DataSet                                                          // This is a base class for all recordset classes
    {
        #region Import Datarow
        /// <summary>
        /// Returns true only when every usable column was written and the record saved. On any
        /// exception it returns false with the message and stack trace in sError. NewRecord may
        /// already hold a found, copied or new record when that happens. ImportFieldNames must be
        /// at least as long as RowValues, because the loop indexes both arrays by the same
        /// position. A shorter header array throws and ends up in the catch.
        /// </summary>
        public virtual bool ImportDataRow(string[] ImportFieldNames, string[] RowValues, out BaseDataSet NewRecord, out bool bCreatedNewRecord, out string sError)
        {
            sError = "";

            NewRecord = null;
            bCreatedNewRecord = false;

            try
            {
                // A null result means the lookup, copy or creation failed, and sError already
                // explains why.
                NewRecord = QueryOrCreateImportRecord(ImportFieldNames, RowValues, out bCreatedNewRecord, out sError);
                if (NewRecord == null)
                {
                    return false;
                }

                // Set the field values
                var obsoleteFields = GetObsoleteImportFieldNames();
                // Each value pairs with the header at the same index. All values are set before
                // the single Update, so one bad column rejects the whole row and nothing is saved.
                for (int i = 0; i < RowValues.Length; i++)
                {
                    string sValue = RowValues[i];
                    string sFieldName = ImportFieldNames[i];

                    // The duplicate and existing-record columns only steer which record is chosen,
                    // so they are never written. Both compare without regard to case. Obsolete
                    // headers are trimmed before the lookup, and matching follows the comparer of
                    // the returned set.
                    if (string.Compare(sFieldName, ImportRecordset.FIELD_DUPLICATE, true) != 0 &&
                        string.Compare(sFieldName, ImportRecordset.FIELD_EXISTINGRECORD, true) != 0 &&
                        !obsoleteFields.Contains(sFieldName.Trim()))
                    {
                        // Runs before the value is set, so referenced records such as a project or
                        // client exist by the time the row is saved. For some columns it also sets
                        // extra columns on the new record.
                        NewRecord.PrepareToImportValue(ImportFieldNames, RowValues, i, sFieldName, sValue);

                        // Throws if the header matches neither a property name nor a database
                        // column. The catch below turns that into a failed row.
                        NewRecord.SetValueByPropertyNameOrDbColumn(sFieldName, sValue);
                    }
                }
                // The record is saved once, only after every column was prepared and set.
                NewRecord.Update();

                return true;
            }
            catch (Exception exc)
            {
                sError = exc.Message + "\r\n\r\n" + exc.StackTrace;
                return false;
            }
        }
        /// <summary>
        /// Picks the record to import into, in order of priority. A non-empty duplicate column
        /// wins, then a match on the name column, then a brand-new record. bCreatedNewRecord is
        /// true only for the last case. A copied record leaves it false.
        /// </summary>
        public virtual BaseDataSet QueryOrCreateImportRecord(string[] ImportFieldNames, string[] RowValues, out bool bCreatedNewRecord, out string sError)
        {
            // "Duplicate" in list indicates existing record by name field should be copied
            // Useful for cloning projects with tasks, or clients with projects and tasks
            bCreatedNewRecord = false;
            sError = "";

            // This lookup runs even when a duplicate column is present. Its result is replaced
            // only when the duplicate value is non-empty.
            var ExistingRecordImport = QueryForImportRecordsetByName(ImportFieldNames, RowValues);

            // The duplicate header is matched without regard to case. Its value names the existing
            // record to copy, not the record being imported.
            int idxDuplicate = Array.FindIndex(ImportFieldNames, t => t.Equals(ImportRecordset.FIELD_DUPLICATE, StringComparison.InvariantCultureIgnoreCase));
            if (idxDuplicate >= 0)
            {
                // Find a record by the name field to duplicate from if it exists
                string sDuplicateName = RowValues[idxDuplicate];
                if (!string.IsNullOrEmpty(sDuplicateName))
                {
                    // When the named source is missing, this returns null with sError set. The row
                    // then fails instead of quietly creating a new record.
                    ExistingRecordImport = QueryAndDuplicateImportRecordsetByName(ImportFieldNames, RowValues, sDuplicateName, out sError);

                    if (ExistingRecordImport == null)
                    {
                        return null;
                    }
                }
            }

            if (ExistingRecordImport == null)
            {
                // No existing record was found for duplication, or just by name field, create new one

                ExistingRecordImport = (BaseDataSet)CreateObjectFromTypeWithGlobalVars(GetType().ToString(), GlobalVars);
                if (ExistingRecordImport == null)
                {
                    sError = "Unable to create new recordset for type: " + GetType().ToString();
                    return null;
                }
                else
                {
                    // CreateRecord returns the new record's id. An empty id is treated as failure.
                    var sResult = ExistingRecordImport.CreateRecord();
                    if (string.IsNullOrEmpty(sResult))
                    {
                        sError = "Unable to create new record for type: " + GetType().ToString();
                        return null;
                    }

                    bCreatedNewRecord = true;
                }
            }
            return ExistingRecordImport;
        }
        /// <summary>
        /// Finds the existing record whose name matches the row's value in the name column. Returns
        /// null when there is no match, so the caller creates a new record. The name column is the
        /// grid column whose db name is sDbNameColumn. Its header is tried first among the import
        /// headers, then its alias, both without regard to case.
        /// </summary>
        public virtual BaseDataSet QueryForImportRecordsetByName(string[] ImportFieldNames, string[] RowValues)
        {
            // Ignore cases of the field name
            int idxExisting = Array.FindIndex(ImportFieldNames, t => t.Equals(ImportRecordset.FIELD_EXISTINGRECORD, StringComparison.InvariantCultureIgnoreCase));
            if (idxExisting >= 0)
            {
                // An existing-record column holding the disregard value, in any case, skips
                // matching by name and forces a new record.
                if (string.Compare(RowValues[idxExisting], ImportRecordset.VALUE_DISREGARD, true) == 0)
                {
                    return null;
                }
            }

            // ignore case
            BaseDisplayOptions TempOptions = new BaseDisplayOptions(GlobalVars);
            // The temporary display options exist only so that the full column list, summaries
            // included, can be searched for the name column.
            GridColumn Column = GridColumns.FindGridColumnByDbName(GetAllGridColumns(TempOptions), sDbNameColumn);                      // all columns are okay including summaries
            if (Column == null)
            {
                return null;
            }

            // Prepare names of header and alias names to both search columns
            var sNameColumnHeader = Column.sHeader;
            var sNameColumnAlias = Column.sAliasName;

            // The lookup runs on a new instance of the same runtime type. This instance is never
            // moved to another record, and the returned set is positioned on the match.
            BaseDataSet NewRecordset = (BaseDataSet)CreateObjectFromTypeWithGlobalVars(GetType().ToString(), GlobalVars);
            if (NewRecordset == null)
            {
                return null;
            }

            // ignore case
            int idxName = Array.FindIndex(ImportFieldNames, t => t.Equals(sNameColumnHeader, StringComparison.InvariantCultureIgnoreCase));
            if (idxName < 0)
            {
                // With no header match and no alias to fall back on, the row cannot be matched by
                // name.
                if (string.IsNullOrEmpty(sNameColumnAlias))
                {
                    return null; // error
                }

                // ignore case
                idxName = Array.FindIndex(ImportFieldNames, t => t.Equals(sNameColumnAlias, StringComparison.InvariantCultureIgnoreCase));
                if (idxName < 0)
                {
                    return null;     // error
                }
            }

            if (idxName < 0 || idxName >= RowValues.Length)
            {
                return null;
            }
            var sNameValue = RowValues[idxName];
            // An empty name never matches a record, so a new record is created for it.
            if (string.IsNullOrEmpty(sNameValue))
            {
                return null;
            }

            // The string overload below may be overridden to narrow the match using other row
            // values. A non-empty result is taken as success.
            var sResult = NewRecordset.QueryForImportRecordsetByName(sNameValue, ImportFieldNames, RowValues);
            if (!string.IsNullOrEmpty(sResult))
            {
                return NewRecordset;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Default name match, ignoring the row arrays. Subclasses override it when a name alone
        /// does not pick one record, for example when names repeat under different parents.
        /// </summary>
        public virtual string QueryForImportRecordsetByName(string sNameValue, string[] ImportFieldNames, string[] RowValues)
        {
            return QueryByName(sNameValue);
        }
        /// <summary>
        /// Loads the record named sDuplicateName into a new instance of this type and returns
        /// whatever Duplicate produces from it. Both failure paths return null and set sError.
        /// </summary>
        public virtual BaseDataSet QueryAndDuplicateImportRecordsetByName(string[] ImportFieldNames, string[] RowValues, string sDuplicateName, out string sError)
        {
            sError = "";

            BaseDataSet NewRecordset = (BaseDataSet)CreateObjectFromTypeWithGlobalVars(GetType().ToString(), GlobalVars);
            if (NewRecordset == null)
            {
                sError = "Unable to create new recordset for type: " + GetType().ToString();
                return null;
            }

            var sRecordId = NewRecordset.QueryByName(sDuplicateName);
            if (string.IsNullOrEmpty(sRecordId))
            {
                sError = "No record by this name exists: " + sDuplicateName;
                return null;
            }

            return NewRecordset.Duplicate();
        }
        /// <summary>
        /// Hook run after a row import. This base version does nothing and always reports success
        /// with an empty error.
        /// </summary>
        public virtual bool AfterImportDataRow(string[] ImportFieldNames, string[] RowValues, out string sError)
        {
            sError = "";
            return true;
        }
        /// <summary>
        /// Matches only the property name, not the database column, and writes through the
        /// descriptor's db column. An unknown name throws rather than being ignored.
        /// </summary>
        public virtual void SetValueByPropertyName(string sProperty, string sValue)                             // This method accepts the recordset property and the value as string
        {
            RecordsetPropertyDescriptor Descriptor = RecordsetPropertyDescriptor.FindPropertyByName(GetPropertyDescriptors(), sProperty);
            if (Descriptor != null)
            {
                SetPropertyObjectValue(Descriptor.sDbColumn, sValue);
                return;
            }
            throw new Exception("BaseDataSet.FindPropertyByName failed. No property exists by this name: " + sProperty);
        }
        /// <summary>
        /// Reads through the descriptor's db column and returns the raw object. An unknown property
        /// name throws.
        /// </summary>
        public virtual object GetValueByPropertyName(string sProperty)                                          // This method accepts the recordset property name and returns object with value
        {
            RecordsetPropertyDescriptor Descriptor = RecordsetPropertyDescriptor.FindPropertyByName(GetPropertyDescriptors(), sProperty);
            if (Descriptor != null)
            {
                return GetPropertyObjectValue(Descriptor.sDbColumn);
            }
            throw new Exception("BaseDataSet.FindPropertyByName failed. No property exists by this name: " + sProperty);
        }
        /// <summary>
        /// The reverse lookup, from db column to property name. It throws when no descriptor has
        /// that column.
        /// </summary>
        public virtual string GetPropertyNameFromDbColumn(string sDbColumn)
        {
            RecordsetPropertyDescriptor Descriptor = RecordsetPropertyDescriptor.FindPropertyByDbColumn(GetPropertyDescriptors(), sDbColumn);
            if (Descriptor != null)
            {
                return Descriptor.sProperty;
            }
            throw new Exception("BaseDataSet.SetFieldValue failed. No property exists by this name: " + sDbColumn);
        }

        /// <summary>
        /// Returns an empty string for an empty or unknown name, never throws. A dotted name such
        /// as "Client.Code" is resolved on the recordset for the table part and returned as a
        /// table-qualified column. If that nested lookup fails, the whole dotted name is looked up
        /// among this object's own descriptors.
        /// </summary>
        public virtual string GetDbColumnFromPropertyName(string sPropertyName)
        {
            // This method accepts the recordset property and returns database name

            if (string.IsNullOrEmpty(sPropertyName))
            {
                return "";
            }

            RecordsetPropertyDescriptor Descriptor;

            // Look for outside recordset property such as "Client.Code"
            if (sPropertyName.IndexOf('.') > 0)
            {
                string sTableName = "";
                string sColumn = "";
                SplitTableAndColumn(sPropertyName, ref sTableName, ref sColumn);
                if (!string.IsNullOrEmpty(sTableName) && !string.IsNullOrEmpty(sColumn))
                {
                    // The nested name is resolved recursively on that table's recordset, so paths
                    // with more than one dot resolve level by level.
                    BaseDataSet TempRecordset = new BaseDataSet(GlobalVars).CreateRecordSetFromTable(sTableName);
                    if (TempRecordset != null)
                    {
                        // Call nested property function to get nested property
                        string sNestedDbColumn = TempRecordset.GetDbColumnFromPropertyName(sColumn);        // Returns string like ClientUID
                        if (!string.IsNullOrEmpty(sNestedDbColumn))
                        {
                            // A nested result that is already qualified is returned as is. A bare
                            // column gets the table prefix, so "Code" under "Client" becomes
                            // "Client." plus the resolved column.
                            if (sNestedDbColumn.IndexOf('.') < 0)
                            {
                                sNestedDbColumn = sTableName + "." + sNestedDbColumn;
                            }
                            return sNestedDbColumn;                                                         // Return complete path
                        }
                    }
                }
            }

            Descriptor = RecordsetPropertyDescriptor.FindPropertyByName(GetPropertyDescriptors(), sPropertyName);
            if (Descriptor != null)
            {
                return Descriptor.sDbColumn;
            }
            return "";                                                                                              // Return if value does not exist
        }
        /// <summary>
        /// Resolves a comma list one trimmed name at a time. An unknown name gives an empty entry,
        /// and separators are only added once the result is non-empty. With A, B, C resolving to a,
        /// b, c, input "A,B,C" with only B unknown gives "a,,c", and with only A unknown gives
        /// "b,c".
        /// </summary>
        public virtual string GetDbColumnsFromPropertyNames(string sPropertyNames)
        {
            // This method accepts the recordset properties as a comma list and returns comma list of database columns

            if (string.IsNullOrEmpty(sPropertyNames))
            {
                return "";
            }

            string[] saPropertyNames = sPropertyNames.Split(new char[] { ',' });
            if (saPropertyNames == null || saPropertyNames.Length == 0)
            {
                return "";
            }

            string sResult = "";
            foreach (var sPropertyName in saPropertyNames)
            {
                var sProperty = sPropertyName.Trim();
                var sColumn = GetDbColumnFromPropertyName(sProperty);
                if (!string.IsNullOrEmpty(sResult))
                {
                    sResult += ",";
                }
                sResult += sColumn;
            }
            return sResult;
        }
        /// <summary>
        /// Import headers can be either a display property name or a raw db column, so the property
        /// name is tried first and the column second. Only when both miss does it throw.
        /// </summary>
        public virtual void SetValueByPropertyNameOrDbColumn(string sProperty, string sValue)                                           // This method accepts the recordset property and the value as string
        {
            var Properties = GetPropertyDescriptors();
            RecordsetPropertyDescriptor Descriptor = RecordsetPropertyDescriptor.FindPropertyByName(Properties, sProperty);
            if (Descriptor == null)
            {
                Descriptor = RecordsetPropertyDescriptor.FindPropertyByDbColumn(Properties, sProperty);
            }
            if (Descriptor != null)
            {
                SetPropertyObjectValue(Descriptor.sDbColumn, sValue);
                return;
            }
            throw new Exception("BaseDataSet.FindPropertyByName failed. No property exists by this name: " + sProperty);
        }
        /// <summary>
        /// Properties must not be null. Clone gives a new array, so the caller's array is left
        /// unchanged. Each entry is trimmed and resolved, and an unknown name becomes an empty
        /// string at the same position.
        /// </summary>
        public virtual string[] GetDbColumnsFromPropertyNames(string[] Properties)                              // This method accepts the recordset properties as a string list and returns string list databases as strings
        {
            string[] dbColumns = Properties.Clone() as string[];                                                // Clone the recordset property string list
            for (int i = 0; i < dbColumns.Length; i++)                                                          // Loop through and call GetDbColumnFromPropertyName
            {
                dbColumns[i] = GetDbColumnFromPropertyName(dbColumns[i].Trim());
            }
            return dbColumns;                                                                                   // Return the cloned string list
        }
        /// <summary>
        /// Runs side effects for one import column before its value is set. Empty field names and
        /// empty values are skipped. The field name is lower-cased before the switch, so only
        /// lower-case case labels can match. Exceptions from project lookups propagate and fail the
        /// whole row in ImportDataRow.
        /// </summary>
        public virtual void PrepareToImportValue(string[] ImportFieldNames, string[] RowValues, int idxValue, string sFieldName, string sValue)
        {
            // Create new objects if field does not exist and set ID on base
            if (string.IsNullOrEmpty(sFieldName))
            {
                return;
            }
            if (string.IsNullOrEmpty(sValue))
            {
                return;
            }
            switch (sFieldName.ToLower())
            {
                // Lookup columns make sure a record with the imported name exists, creating one if
                // needed. The value itself is still set later by the caller.
                case DROPKIND_PROJECT:
                    ProjectSet TempProject = new ProjectSet(GlobalVars);
                    TempProject.EnsureRecordExistsByName(sValue);
                    break;
                case DROPKIND_CLIENT:
                    ClientSet TempClient = new ClientSet(GlobalVars);
                    TempClient.EnsureRecordExistsByName(sValue);
                    break;
                case "category":
                    CategorySet TempCategory = new CategorySet(GlobalVars);
                    TempCategory.EnsureRecordExistsByName(sValue);
                    break;
                case "role":
                    RoleSet TempRole = new RoleSet(GlobalVars);
                    TempRole.EnsureRecordExistsByName(sValue);
                    break;
                
            

            // Applies only when this recordset is a UserSet. For other types it breaks out without
            // effect.
            case "parent group":
                    // The recordset must be a UserSet recordset for this to work
                    UserSet UserSet = this as UserSet;
                    if (UserSet != null)
                    {
                        // The group cache lives on GlobalVars and is created on first use. Later
                        // rows of the same import reuse the same dictionary.
                        if( GlobalVars.ImportGroupSegmentCache == null)
                        {
                            GlobalVars.ImportGroupSegmentCache = new Dictionary<string, string>();
                        }
                        string sIdOfGroup = UserSet.ResolveOrCreateParentGroupId( sValue, true, GlobalVars.ImportGroupSegmentCache );
                        // The parent id is set only when a group id came back. Otherwise the user
                        // keeps its current parent.
                        if(!string.IsNullOrEmpty(sIdOfGroup))
                        {
                            UserSet.SetParentId(sIdOfGroup);
                        }
                        return;
                    }
                    break;

                case "project task":
                    // This field creates a task by this name inside the given subproject
                    if (string.IsNullOrEmpty(sValue))
                    {
                        return; // optional
                    }
                    else
                    {
                        string sTempProject;

                        // Supply project name by get the "Project" value from the row values array
                        // The "Project" and "Subproject" fields are special import fields
                        var sProjectId = GetRowValueProjectId( ImportFieldNames, RowValues, out sTempProject,true);
                        if (!string.IsNullOrEmpty(sProjectId))
                        {
                            // Supply project id by looking for the "Subproject" special field name in the RowValues array
                            // Lookup by name the subproject in the project provided
                            var sSubprojectId = GetRowValueSubprojectId(ImportFieldNames, RowValues, sProjectId, out var sSubprojectName);
                            
                            ProjectTaskSet Tasks = new ProjectTaskSet(GlobalVars);
                            int nNumTasksFound = Tasks.QueryByName(sValue, sProjectId, sSubprojectId);
                            
                            // A task is created only when no task by this name exists under that
                            // project and subproject. If one or more exist, nothing is added.
                            if(nNumTasksFound == 0) // none found
                            {
                                ProjectTaskSet NewTask = new ProjectTaskSet(GlobalVars);
                                NewTask.CreateRecord();
                                NewTask.SetName(sValue);
                                NewTask.SetProjectId(sProjectId);
                                NewTask.SetSubprojectId(sSubprojectId);
                                NewTask.Update();
                            }
                        }
                        break;
                    }
                case DROPKIND_SUBPROJECT:
                case "subsystem":
                    // Subproject
                    // A subproject name potentially includes parents
                    if (string.IsNullOrEmpty(sValue))
                    {
                        return; // optional
                    }
                    else
                    {
                        // Find the project record by name just like the main recordset
                        string sTempProject;
                        // Like the task case, the project is required and a missing one throws. A
                        // subproject cannot be placed without its project.
                        var sProjectId = GetRowValueProjectId(ImportFieldNames, RowValues, out sTempProject, true);
                        if (!string.IsNullOrEmpty(sProjectId))
                        {
                            SubprojectSet TempSubproject = new SubprojectSet(GlobalVars);
                            // The first lookup uses the plain name at the root level, with an
                            // empty parent id. The second tries the value as a full path. Only
                            // when both fail is the path created segment by segment.
                            string sSubprojectId = TempSubproject.QueryByName(sValue, sProjectId, "");
                            if (string.IsNullOrEmpty(sSubprojectId))
                            {
                                // Allow for the path name to find the subproject
                                sSubprojectId = TempSubproject.QueryByExtendedName(sValue, sProjectId);
                            }
                            if (string.IsNullOrEmpty(sSubprojectId))
                            {
                                // Create the extended name
                                sSubprojectId = AddSubprojectsByExtendedName(sValue, sProjectId);
                            }
                            if (!string.IsNullOrEmpty(sSubprojectId))
                            {
                                // Links the imported record to the subproject found or created,
                                // under the db column SubsystemID.
                                SetValue("SubsystemID", sSubprojectId); // When creating a new task a subsystem might not exist.
							}
                            return;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Searches and creates subproject segments path if not found by the given subproject path. The path is defined as all segments separated by a ":"
        /// </summary>
        public string AddSubprojectsByExtendedName(string sColonSeparatedExtendedName, string sProjectId)
        {
            // Walks a colon-separated path such as "Design:UI:Icons" from the root, looking up
            // each segment under the previous one. When "Design" exists but "UI" does not, "UI" is
            // created under "Design" and "Icons" under the new "UI". Returns the id of the deepest
            // segment, or empty when there are no segments.
            if (string.IsNullOrEmpty(sColonSeparatedExtendedName))
            {
                return "";
            }
            string[] Segments = sColonSeparatedExtendedName.Split(':');
            if (Segments == null || Segments.Length == 0)
            {
                return "";
            }
            var sLastSubprojectId = "";

            for (var i = 0; i < Segments.Length; i++)
            {
                var sSegment = Segments[i].Trim();
                // Blank segments are skipped, so "A::B" and " A : B " both walk A then B. A path
                // of only colons returns an empty string.
                if (!string.IsNullOrEmpty(sSegment))
                {
                    var TempSet = new SubprojectSet(GlobalVars);
                    var sTempSubprojectId = TempSet.QueryByName(sSegment, sProjectId, sLastSubprojectId); // last subproject id is blank when searching the root
                    if (!string.IsNullOrEmpty(sTempSubprojectId))
                    {
                        // subproject exists
                        sLastSubprojectId = sTempSubprojectId;
                    }
                    else
                    {
                        // Create root
                        string sNewSubprojectId;
                        // A missing first segment becomes a new root subproject of the project.
                        // Deeper segments are created under the previous segment's id instead.
                        if (i == 0)
                        {
                            var nNumSubprojects = new SubprojectSet(GlobalVars).QueryByProject(sProjectId);
                            var TempNewSet = new SubprojectSet(GlobalVars);
                            sNewSubprojectId = TempNewSet.CreateRecord();
                            TempNewSet.SetValue("ProjectUID", sProjectId);
                            TempNewSet.SetValue("Name", sSegment);
                            TempNewSet.SetValue("ExtendedName", sSegment);
                            // New roots go after the existing ones. The order is what
                            // QueryByProject returns for the project plus one, so 3 gives order 4.
                            TempNewSet.SetValue("Order", (long)(nNumSubprojects + 1));
                            TempNewSet.Update();
                        }
                        else
                        {
                            var NewSet = new SubprojectSet(GlobalVars);
                            sNewSubprojectId = NewSet.CreateNewSubproject(sProjectId, sLastSubprojectId, sSegment);
                        }

                        sLastSubprojectId = sNewSubprojectId;
                    }
                }
            }
            // Reordering runs once for the project after the walk, whether or not anything was
            // created.
            new SubprojectSet(GlobalVars).ReorderSubprojects(sProjectId);
            return sLastSubprojectId;
        }
        /// <summary>
        /// Returns the id of the project named in the row's Project column, matched without regard
        /// to case. A missing project record is created first. The throw flag decides between
        /// throwing and returning an empty string when the column is absent, its value is empty, or
        /// the name does not resolve to exactly one project.
        /// </summary>
        public string GetRowValueProjectId(string[] ImportFieldNames, string[] RowValues, out string sProjectName, bool bThrowErrorIfProjectNotFound)
        {
            sProjectName = "";

            int idxNext = Array.FindIndex(ImportFieldNames, t => t.Equals(DROPKIND_PROJECT, StringComparison.InvariantCultureIgnoreCase));
            if (idxNext >= 0)
            {
                sProjectName = RowValues[idxNext];
                if (string.IsNullOrEmpty(sProjectName))
                {
                    if (bThrowErrorIfProjectNotFound)
                    {
                        throw new Exception("Project name is empty. You must include a project name. Records are looked up under this project.");
                    }
                    return "";
                }
                // Creating the project first means a new project name resolves in the lookup below
                // instead of failing the row.
                new ProjectSet(GlobalVars).EnsureRecordExistsByName(sProjectName);
                ProjectSet TempProjectSet = new ProjectSet(GlobalVars);
                var sProjectId = TempProjectSet.QueryByName(sProjectName);
                // The id is used only when exactly one project has this name. Several projects
                // with the same name count as a failed lookup.
                if (TempProjectSet.HasOneRecord())
                {
                    return sProjectId;
                }
                else if (bThrowErrorIfProjectNotFound)
                {
                    throw new Exception("Project lookup failed for: '" + sProjectName + "'. Records are looked up under this project.");
                }
            }
            else if (bThrowErrorIfProjectNotFound)
            {
                throw new Exception("You must include the \"Project\" column in the export file. Records are looked up under this project.");
            }
            return "";
        }
        /// <summary>
        /// Never creates anything and never throws. Returns an empty string when there is no
        /// project id, no column, an empty value or no match.
        /// </summary>
        public string GetRowValueSubprojectId(string[] ImportFieldNames, string[] RowValues, string sProjectId, out string sSubprojectName)
        {
            // No errors thrown
            // Returns blank if no such field or can't find
            sSubprojectName = "";

            if (string.IsNullOrEmpty(sProjectId))
            {
                return "";
            }

            // This header match is exact and case-sensitive, unlike the project column lookup
            // above.
            var idxSubproject = ImportFieldNames.ToList().IndexOf("Subproject");
            if (idxSubproject >= 0)
            {
                sSubprojectName = RowValues[idxSubproject];
                if (string.IsNullOrEmpty(sSubprojectName))
                {
                    return "";
                }
                else
                {
                    var SubprojectRecordset = new SubprojectSet(GlobalVars);
                    // Tries the value as a root-level name first, then as a full colon path. The
                    // record count decides success, not the returned id.
                    var sSubprojectId = SubprojectRecordset.QueryByName(sSubprojectName, sProjectId, "");
                    if (SubprojectRecordset.GetNumRecords() > 0)
                    {
                        return sSubprojectId;
                    }
                    sSubprojectId = SubprojectRecordset.QueryByExtendedName(sSubprojectName, sProjectId);
                    if (SubprojectRecordset.GetNumRecords() > 0)
                    {
                        return sSubprojectId;
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// Returns this recordset when QueryByName finds the name, which leaves this instance
        /// positioned on the found record. Otherwise it returns a new instance of the same runtime
        /// type holding a newly created and saved record with that name. On failure it sets
        /// sReportError and returns null.
        /// </summary>
        public virtual BaseDataSet EnsureRecordExistsByName(string sName)                                       // This method creates a new record if no record exists by this name
        {
            var sRecord = QueryByName(sName);
            if (!string.IsNullOrEmpty(sRecord))
            {
                return this;
            }

            BaseDataSet TempSet = (BaseDataSet)CreateObjectFromTypeWithGlobalVars(GetType().ToString(), GlobalVars);
            if (TempSet == null)
            {
                sReportError = "Unable to create new recordset for type: " + GetType().ToString();
                return null;
            }

            var sResult = TempSet.CreateRecord();
            if (string.IsNullOrEmpty(sResult))
            {
                sReportError = "Unable to create new record for type: " + GetType().ToString();
                return null;
            }

            TempSet.SetName(sName);
            TempSet.Update();
            return TempSet;
        }

        /// <summary>
        /// Create a record by this name if it does not exist, and return the new or existing ID.
        /// </summary>
        public virtual string EnsureRecordExistsByNameReturnId(string sName)
        {
            // The id comes from whichever recordset EnsureRecordExistsByName returned, the
            // existing match or the new record. Empty means creation failed.
            var TempSet = EnsureRecordExistsByName(sName);
            if (TempSet != null)
            {
                return TempSet.GetGUID();
            }
            return "";
        }
        #endregion

        #region Property Descriptors

        /// <summary>
        /// Builds a new list on every call, so callers may change it freely. The base list has the
        /// GUID, Created and Modified columns, hidden from browsing, in category "Base" with order
        /// 0. Subclasses add their own properties to it.
        /// </summary>
        public virtual List<RecordsetPropertyDescriptor> GetPropertyDescriptors()                               // Must override property to build 
        {
            var Properties = new List<RecordsetPropertyDescriptor>();

            Properties.Add(new RecordsetPropertyDescriptor(this, "GUID", "GUID",
                new System.Attribute[] {
                        new System.ComponentModel.CategoryAttribute("Base"),
                        new System.ComponentModel.DescriptionAttribute("ID"),
                        new System.ComponentModel.BrowsableAttribute(false),
                        new PropertyOrderAttribute(0)
                }));

            Properties.Add(new RecordsetPropertyDescriptor(this, "Created", "Created",
                new System.Attribute[] {
                        new System.ComponentModel.CategoryAttribute("Base"),
                        new System.ComponentModel.DescriptionAttribute("Creation date"),
                        new System.ComponentModel.BrowsableAttribute(false),
                        new PropertyOrderAttribute(0)
                }));

            Properties.Add(new RecordsetPropertyDescriptor(this, "Modified", "Modified",
                new System.Attribute[] {
                        new System.ComponentModel.CategoryAttribute("Base"),
                        new System.ComponentModel.DescriptionAttribute("Modification date"),
                        new System.ComponentModel.BrowsableAttribute(false),
                        new PropertyOrderAttribute(0)
                }));

            return Properties;
        }
        /// <summary>
        /// No related entities by default. Subclasses return the bindings they support.
        /// </summary>
        public virtual List<RelatedEntityBinding> GetRelatedEntityBindings()
        {
            return new List<RelatedEntityBinding>();
        }
        /// <summary>
        /// The base recordset offers no single-record commands, so the list is always empty here.
        /// </summary>
        public virtual List<MenuCmdItem> GetSingleRecordMenuCmdItems(BaseDataSet SelectedRecordset, AppContext AppContext)
        {
            var CmdItems = new List<MenuCmdItem>();
            HasRecord();
            return CmdItems;
        }
        /// <summary>
        /// No commands that work without a selected record by default. Subclasses add their own.
        /// </summary>
        public virtual List<MenuCmdItem> GetNonRecordMenuCmdItems(AppContext AppContext)
        {
            var CmdItems = new List<MenuCmdItem>();
            this.HasRecord();
            return CmdItems;
        }
        /// <summary>
        /// Only calendar display options get the week navigation commands. Null or any other
        /// display options give an empty list. Each item refers to this recordset and a method name
        /// held as a string.
        /// </summary>
        public virtual List<MenuCmdItem> GetGoTimePeriodsMenuCmdItems(BaseDisplayOptions DisplayOptions)
        {
            var CmdItems = new List<MenuCmdItem>();

            if (DisplayOptions == null)
            {
                return CmdItems;
            }
            if (!(DisplayOptions is RecordsetCalendarDisplayOptions))
            {
                return CmdItems;
            }

            CmdItems.Add(new MenuCmdItem("Forward one week", Images.CALENDAR_ENABLED, this, "GoNextOneWeek", null));
            CmdItems.Add(new MenuCmdItem("Back one week", Images.CALENDAR_ENABLED, this, "GoPrevOneWeek", null));
            CmdItems.Add(new MenuCmdItem("This week", Images.CALENDAR_ENABLED, this, "GoThisWeek", null));
            return CmdItems;
        }

        /// <summary>
        /// Headers in this set are skipped during import, matched without regard to case. The base
        /// set is empty.
        /// </summary>
        public virtual HashSet<string> GetObsoleteImportFieldNames()
        {
            return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A null or empty include list returns the full list. Otherwise a descriptor is kept when
        /// its db column or its property name is in the list, and the original order is kept.
        /// ArrayList.IndexOf compares with Equals, so string matches are case-sensitive.
        /// </summary>
        public virtual List<RecordsetPropertyDescriptor> GetPropertyDescriptors(ArrayList IncludePropertyNames)      // Pair of methods edit a subclassed property list by certain properties
        {
            // Gets properties from GetProperties and only includes those that appear in the IncludePropertyNames list
            // Checks both the property name and the column name if no match was found with the property name
            // Returns a new list of property descriptors that should include also the base 
            var Properties = GetPropertyDescriptors();
            if (IncludePropertyNames == null || IncludePropertyNames.Count == 0)
            {
                return Properties;
            }
            var Result = new List<RecordsetPropertyDescriptor>();
            foreach (var Property in Properties)
            {
                if (IncludePropertyNames.IndexOf(Property.sDbColumn) >= 0 ||
                    IncludePropertyNames.IndexOf(Property.sProperty) >= 0)
                {
                    Result.Add(Property);
                }
            }
            return Result;
        }
        /// <summary>
        /// Removes descriptors whose kind filter attribute matches any excluded kind. Descriptors
        /// without that attribute always stay. With no kinds to exclude, the same list instance is
        /// returned, not a copy.
        /// </summary>
        public virtual List<RecordsetPropertyDescriptor> ExcludePropertiesByKind(List<RecordsetPropertyDescriptor> List,
            ArrayList ExcludePropertyKinds)
        {
            if (ExcludePropertyKinds == null || ExcludePropertyKinds.Count == 0)
            {
                return List;
            }

            var Result = new List<RecordsetPropertyDescriptor>();

            foreach (var Property in List)
            {
                PropertyKindFilterListAttribute KindFilterList = Property.Attributes.OfType<PropertyKindFilterListAttribute>().FirstOrDefault();
                if (KindFilterList != null && KindFilterList.HasFilter(ExcludePropertyKinds))
                {
                    continue;
                }
                Result.Add(Property);
            }

            return Result;
        }

        /// <summary>
        /// Appends one descriptor for each custom column defined for the view type. Each goes into
        /// the category whose sorter name matches the column's section, or into a new category
        /// named after the section.
        /// </summary>
        public void AddCustomColumnPropertyDescriptors(List<RecordsetPropertyDescriptor> Properties, ColumnSet.VIEW_TYPE nViewType)
        {
            ColumnSet TempSet = new ColumnSet(GlobalVars);
            List<GridColumn> CustomColumns = TempSet.QueryGridColumnListByViewType(nViewType);

            var GlobalColumnSet = GetGlobalColumnSet(false);

            // Custom properties are ordered from 100 upward in query order, so the third custom
            // column gets order 102.
            int nOrder = 100;
            foreach (GridColumn CustomColumn in CustomColumns)
            {
                var sCategory = CategorySorterAttribute.FindCategorySorterName(Properties, CustomColumn.sSection);
                if (string.IsNullOrEmpty(sCategory))
                {
                    // Column section does not match any existing category name so create a new one
                    sCategory = CustomColumn.sSection;
                }
                
                var Attributes = new List<Attribute>();
                Attributes.Add(new System.ComponentModel.CategoryAttribute(sCategory));
                Attributes.Add(new System.ComponentModel.DescriptionAttribute(CustomColumn.sDescription));        // Description is comment
                Attributes.Add(new System.ComponentModel.BrowsableAttribute(true));
                Attributes.Add(new PropertyOrderAttribute(nOrder++));

                if (CustomColumn.TotalType != 0)
                {
                    Attributes.Add(new ColumnTotalTypeAttribute(CustomColumn.TotalType));
                }
                if (CustomColumn.HAlign != 0)
                {
                    Attributes.Add(new ColumnHorzAlignAttribute(CustomColumn.HAlign));
                }

                var ValueType = CustomColumn.ValueType;

                var bFloatValue = ValueType == typeof(decimal) || ValueType == typeof(double) || ValueType == typeof(Double) || ValueType == typeof(System.Single);
                var bIntegerValue = ValueType == typeof(System.Int32) || ValueType == typeof(int) || ValueType == typeof(System.Int64);

                // An explicit column format wins. Without one, floating types show two decimals
                // and integer types none. Other types get no format attribute.
                if (!string.IsNullOrEmpty(CustomColumn.sColmFmt))
                {
                    Attributes.Add(new FormattedDoubleFormatString(CustomColumn.sColmFmt));
                }
                else if (bFloatValue)
                {
                    Attributes.Add(new FormattedDoubleFormatString("F2"));
                }
                else if (bIntegerValue)
                {
                    Attributes.Add(new FormattedDoubleFormatString("F0"));
                }

                // The drop-down converter is attached only when the global column set defines this
                // column as a drop-down for the same view type.
                ColumnSet NameAssocColumn = GlobalVars.GlobalColumnSet.LookupColumnByFieldName(nViewType, CustomColumn.sDbColumn, false);
                if (NameAssocColumn != null && NameAssocColumn.IsDropDownType())
                {
                    Attributes.Add(new System.ComponentModel.TypeConverterAttribute(typeof(DropdownTypeConverter)));
                }

                if (string.IsNullOrEmpty(CustomColumn.sHeader))
                {
                    // An empty header is replaced on the GridColumn object itself, so the change
                    // is visible to anyone else holding that column.
                    CustomColumn.sHeader = "New Property";
                }
                var nPlusDbName = CustomColumn.sDbColumn;
                // Bare column names are qualified with this recordset's table, so "Rate" becomes
                // the table name, a dot and "Rate". Already dotted names are left alone.
                if (nPlusDbName.IndexOf(".") < 0)
                {
                    nPlusDbName = this.sDbTable + "." + nPlusDbName;
                }

                Properties.Add(new RecordsetPropertyDescriptor(this, CustomColumn.sHeader, nPlusDbName, Attributes.ToArray()));   // convert col type to attributes like drop down
            }
        }
        /// <summary>
        /// Allows every menu command by default. Subclasses return false with a reason to block
        /// one.
        /// </summary>
        public virtual bool CanPerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sError)
        {
            sError = "";
            return true;
        }
        /// <summary>
        /// Properties reaches the end and reports the target recordset's id, if a target is set.
        /// Delete removes this record and its dependents, and reports no new id. Any other text is
        /// handled only for admins, by the ExtraInfo text, and then returns without reporting an
        /// id.
        /// </summary>
        public virtual void PerformMenuItem(string sMenuText, MenuCmdItem MenuCmdItem, AppContext AppContext, out string sNewRecordId, out MenuCmdItem PostProcessMenuCmdItem)
        {
            sNewRecordId = "";
            PostProcessMenuCmdItem = null;

            // Admin status needs GlobalVars, a logged-in user and that user's admin flag. A
            // missing piece counts as not admin.
            bool bUserIsAdmin = GlobalVars != null && GlobalVars.UserLogin != null && GlobalVars.UserLogin.bAdmin;

            TaskSet StepTask = new TaskSet(GlobalVars);

            switch (sMenuText)
            {
                case "Properties":
                    // Do nothing - handled elsewhere
                    break;
                case "Delete":
                    DeleteRecordAndDependents();
                    return;


                default:
                    // Handle drill items for admin
                    if (bUserIsAdmin)
                    {
                        // The item's Value is passed as the first filter for user timers and as
                        // the second for project timers. Any result text is shown back through the
                        // item's OK prompt.
                        if (MenuCmdItem.ExtraInfo == "Stop all user timers")
                        {
                            StepTask.StopAllTimersByValues(MenuCmdItem.Value as string, "", "", out string sResult);
                            if (!string.IsNullOrEmpty(sResult))
                            {
                                MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Timers", sResult);
                            }
                        }
                        else if (MenuCmdItem.ExtraInfo == "Stop all project timers")
                        {
                            StepTask.StopAllTimersByValues("", MenuCmdItem.Value as string, "", out string sResult);
                            if (!string.IsNullOrEmpty(sResult))
                            {
                                MenuCmdItem.Prompt = Prompt.SimpleOKConfirmation("Timers", sResult);
                            }
                        }
                    }
                    return;
            }

            if (MenuCmdItem.TargetRecordset != null)
            {
                sNewRecordId = MenuCmdItem.TargetRecordset.GetGUID();
            }
        }

        #endregion
    }
}
