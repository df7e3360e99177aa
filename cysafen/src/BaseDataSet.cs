/*
 * Loads one database table, named by sDbTable, into this DataSet through an OleDb adapter whose
 * connection comes from GlobalVars, and reads and writes values on the first row of that table.
 * Fill runs the adapter's SelectCommand and retries on SQL Server deadlocks before post-processing
 * the loaded table. The value setters normalise qualified or bracketed column names and convert
 * incoming values according to the cell or column type. The property accessors resolve "_Property"
 * names in a fixed order: built-in properties, script sets, custom columns, then the raw column.
 * The comma-separated Attachments column is rendered as a thumbnail strip with an overflow tile,
 * hit-tested against that strip, or emitted as HTML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Policy;

namespace cysafen
{
    #region Includes Base SERVER

    public partial class BaseDataSet : DataSet
    {
        /// <summary>
        /// Excluded from data-contract serialization, so a deserialized instance has no GlobalVars
        /// until one is assigned.
        /// </summary>
        [IgnoreDataMember]
        public GlobalVars GlobalVars;

        /// <summary>
        /// Created without commands in the constructor; a SelectCommand must be assigned before
        /// Fill, because Fill sets its CommandTimeout unconditionally.
        /// </summary>
        public OleDbDataAdapter DataAdapter;
        /// <summary>
        /// Built from GlobalVars.sSQLConnect in the constructor and not opened there; commands
        /// created by this class, such as the one in QueryRemoveAttachment, are bound to it.
        /// </summary>
        public OleDbConnection Connection;
        public OleDbCommand SelectCommand;
        public OleDbCommand UpdateCommand;
        public OleDbCommand InsertCommand;
        public OleDbCommand DeleteCommand;

        /// <summary>
        /// Reset to null by the parameterless Fill, so a reload discards any previously captured
        /// column changes.
        /// </summary>
        public List<string> ChangedColumns;

        public bool bEnsureUniqueName;
        public bool bReadOnly;
        public bool bDeleting;

        public BaseDisplayOptions PerformOperationsDisplayOptions;

        public int nUIActionPropertiesRequiresRight;

        public BackgroundWorker worker;
        public bool bShowProgress;
        public int nRowsLoaded;

        public const string PROP_FILTER_ADVANCED
            = "Advanced";

        public const string FOLDERLISTPREFIX = "FOLD:";
        /// <summary>
        /// Marks script-set property names: "SCPT~Budget_Property" is resolved by
        /// GetPropertyObjectValue to the script set "Budget".
        /// </summary>
        public const string SCRIPTLISTPREFIX = "SCPT~";

        public const string NEWFOLDERNAME    = "New folder";
        public const string NOFOLDERNAME     = "No folder";
        public const string NEWSUBFOLDERNAME = "New Subfolder";

        public const string USEGROUPDEFAULT = "[Use Group Default]";
        public const string NEVER = "[Never]";
        public const string NO_PROJECT_TASK_ID = "NO-PROJECT-TASK-ID";

        public bool bFolderChanged;

        public string sReportError     = "";

        public static Action<GlobalVars, string, string, bool> OnRecordSaved;
        public static Action<GlobalVars, string, string> OnRecordDeleted;

        public const string DROPKIND_PROP = "prop:";
        public const string DROPKIND_PROJECT = "project";
        public const string DROPKIND_SUBPROJECT = "subproject";
        public const string DROPKIND_CLIENT = "client";
        public const string DROPKIND_BEFORE = "before:";

        public const int FROZENROW_MAXHEIGHT_DEFAULT = 400;

        public const string NO_GUID = "NO-GUID-";

        /// <summary>
        /// Together with the width below, bounds the strip returned for
        /// "AttachmentsPreview_Property" to 64 by 133 pixels.
        /// </summary>
        public const int ATTACHMENTS_PREVIEW_MAXHEIGHT = 64;
        public const int ATTACHMENTS_PREVIEW_MAXWIDTH = 133;

        public bool bCaptureChangedColumnsOnUpdate = true;

        /// <summary>
        /// Rejects a missing GlobalVars or UserLogin with a plain Exception, so every constructed
        /// instance has a logged-in user context to work with.
        /// </summary>
        public BaseDataSet(GlobalVars gv)
        {
            if (gv == null)
                throw new Exception("BaseDataSet ctor GlobalVars is null");
            if (gv.UserLogin == null)
                throw new Exception("BaseDataSet ctor GlobalVars.UserLogin is null");



            GlobalVars = gv;
            Connection = new OleDbConnection(GlobalVars.sSQLConnect);
            DataAdapter = new System.Data.OleDb.OleDbDataAdapter();
        }

        /// <summary>
        /// The base throws NotImplementedException naming the runtime type, so any derived type
        /// whose callers need this must override it.
        /// </summary>
        protected virtual BaseDataSet CreateInstance()
        {
            throw new NotImplementedException(
                String.Format(
                    "CreateInstance is not implemented for '{0}'.",
                    GetType().Name));
        }

        /// <summary>
        /// Captured once, in local time, when the instance is constructed.
        /// </summary>
        public DateTime CreatedAtDateTime { get; } = DateTime.Now;

        /// <summary>
        /// Combines the table name with the short local creation time, for telling instances apart
        /// in diagnostics.
        /// </summary>
        public string GetDiagnosticCreatedAtString()
        {
            return sDbTable + " " + CreatedAtDateTime.ToShortTimeString();
        }

        /// <summary>
        /// When true, Fill drops every table so the adapter rebuilds the schema; when false, an
        /// existing table is kept and only its rows are cleared before loading.
        /// </summary>
        public bool bCreateNewTableOnFill = true;
        public string sLastSql = "";

        /// <summary>
        /// Clears captured column changes, loads into this instance, then runs the AfterFill hook,
        /// so AfterFill always sees the freshly loaded and converted rows.
        /// </summary>
        public void Fill()
        {
            ChangedColumns = null;
            this.Fill(this);
            AfterFill();
        }

        public void Fill(DataSet dataset)
        {
            // Only a null or empty table name skips loading; the non-empty default name does not.
            if (sDbTable == null || sDbTable.Length == 0) return;

            // Clearing happens on this DataSet's Tables, not on the dataset argument.
            if (bCreateNewTableOnFill)
                this.Tables.Clear();

            DataTable dt = null;
            if (this.Tables != null)
                dt = Tables[sDbTable];

            // Reached only when tables were not dropped; clearing the rows keeps the adapter from
            // appending to stale data.
            if (dt != null) dt.Rows.Clear();

            // Three hundred seconds; a NullReferenceException results here if no SelectCommand was
            // assigned.
            DataAdapter.SelectCommand.CommandTimeout = 300;

            // Retry on SQL Server deadlock (1205). Clear partial state
            // between attempts so a retried DataAdapter.Fill doesn't
            // duplicate rows.
            int nDeadlockAttempt = 0;
            // At most five attempts: the filter allows a retry while the counter is 0 to 3, and
            // the fifth deadlock propagates to the caller.
            while (true)
            {
                try
                {
                    DataAdapter.Fill(dataset, sDbTable);
                    break;
                }
                catch (Exception ex) when (nDeadlockAttempt < 4 && IsDeadlockException(ex))
                {
                    // Rows from the failed attempt are removed from this instance's table before
                    // the next try.
                    DataTable dtRetry = Tables[sDbTable];
                    if (dtRetry != null) dtRetry.Rows.Clear();
                    // Linear back-off of 50, 100, 150 and 200 ms across the four retries.
                    System.Threading.Thread.Sleep(50 * (nDeadlockAttempt + 1));
                }
                // Only reached after a caught deadlock, since a successful fill breaks out first.
                nDeadlockAttempt++;
            }

            // Looked up again because the adapter may have created a new table after Tables.Clear,
            // which would leave the earlier reference stale.
            dt = Tables[sDbTable];
            if (dt == null) return;
            StripColumnNameApostrophes(dt);
            // Conversion runs after every load, so callers always see dates adjusted for the
            // user's time zone.
            ConvertDatesWithUserTimeZone(false);
        }

        // Walk every exception in the chain and return true if any error
        // in it carries SQL Server's deadlock native error number (1205).
        // Also falls back to a message-substring match.
        private static bool IsDeadlockException(Exception e)
        {
            for (Exception cur = e; cur != null; cur = cur.InnerException)
            {
                if (cur is OleDbException ole)
                {
                    // Errors holds OleDbError instances; any one of them carrying 1205 marks the
                    // whole chain as a deadlock.
                    foreach (object err in ole.Errors)
                    {
                        if (((OleDbError)err).NativeError == 1205) return true;
                    }
                }
                if (cur is SqlException se && se.Number == 1205) return true;
                // The substring fallback also treats any message mentioning "deadlock", in any
                // case, as retriable.
                if (!string.IsNullOrEmpty(cur.Message)
                    && cur.Message.IndexOf(
                        "deadlock",
                        StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first row's value as text, or "" when the column or table name is empty, the
        /// table is absent or it has no rows.
        /// </summary>
        public string GetValue(string sDbColumn)
        {
            if (string.IsNullOrEmpty(sDbColumn)) return "";
            if (string.IsNullOrEmpty(sDbTable)) return "";

            if (this.Tables == null) return "";
            if (Tables.Count == 0) return "";

            DataTable dt = Tables[sDbTable];
            if (dt == null) return "";
            if (dt.Rows.Count == 0) return "";

            // Strips the table qualifier and brackets: with sDbTable "Tasks", both
            // "[Tasks].[Name]" and "Tasks.Name" become "Name".
            sDbColumn = sDbColumn.Replace(sDbTable + ".", "");
            sDbColumn = sDbColumn.Replace("[" + sDbTable + "].", "");
            sDbColumn = sDbColumn.Replace("[", "");
            sDbColumn = sDbColumn.Replace("]", "");

            // A DBNull cell yields "" through ToString; a column name that is not in the table
            // throws from the DataRow indexer.
            return dt.Rows[0][sDbColumn].ToString();
        }

        /// <summary>
        /// Writes obj into the first row after a fixed chain of conversions; it does nothing when
        /// there is no table or no row.
        /// </summary>
        public void SetObjectValue(string sDbColumn, object obj)
        {
            if (sDbTable == null || sDbTable.Length == 0) return;

            DataTable dt = Tables[sDbTable];
            if (dt == null) return;
            if (dt.Rows.Count == 0) return;

            // Checked before the qualifier is stripped, so both "Active" and "Tasks.Active" are
            // turned into a one/zero string.
            if (sDbColumn == "Active"
                || sDbColumn.EndsWith(".Active"))
            {
                obj = Globals.ObjectToOneZeroString(obj);
            }

            sDbColumn = ColumnOnlyFromFullColumn(sDbColumn);
            sDbColumn = Globals.StripBrackets(sDbColumn);

            DataRow dr = dt.Rows[0];

            //insert null into record for old fashioned databases
            if (GlobalVars.bMsAccess && obj is string && String.IsNullOrEmpty(obj as string))
            {
                dr[sDbColumn] = DBNull.Value;
                return;
            }
            
            if (obj is DateTime)
            {
                // Dates before 1970 are stored as null rather than as the date.
                if (((DateTime)obj).Year < 1970)
                {
                    obj = DBNull.Value;
                }
            }

            bool bValid;
            // EnsureUniqueName may replace the value; when it reports the value invalid, the row
            // is left unchanged.
            obj = EnsureUniqueName(sDbColumn, obj, out bValid);
            if(bValid == false)
            {
                return;
            }

            // The type test looks at the cell's current value, not at the column's DataType, so a
            // cell holding DBNull gets none of the numeric, date or bool conversions below.
            bool bIsNumber =
                dr[sDbColumn] is double ||
                dr[sDbColumn] is decimal ||
                dr[sDbColumn] is int ||
                dr[sDbColumn] is long ||
                dr[sDbColumn] is short;
            // An empty string aimed at a numeric cell becomes "0", which the next step turns into
            // the number 0.
            if(bIsNumber && obj is string && String.IsNullOrEmpty(obj as string))
            {
                obj = "0";
            }

            // Any string going into a numeric cell is parsed with Globals.StringToDouble before
            // assignment.
            if (bIsNumber && obj is string)
            {
                obj = Globals.StringToDouble(obj as string);
            }

            if (dr[sDbColumn] is DateTime && obj is string && String.IsNullOrEmpty(obj as string))
            {
                obj = DBNull.Value;
            }

            // A cell already holding a bool gets the value passed through
            // Globals.ObjectToBooleanString before assignment.
            if (dr[sDbColumn] is bool)
            {
                obj = Globals.ObjectToBooleanString(obj);
            }

            dr[sDbColumn] = obj;
        }

        /// <summary>
        /// Returns the raw cell object, which can be DBNull, or the string "" when there is no
        /// table or no row.
        /// </summary>
        public object GetObjectValue(string sDbColumn)
        {
            if (sDbTable == null || sDbTable.Length == 0) return "";

            DataTable dt = Tables[sDbTable];
            if (dt == null) return "";
            if (dt.Rows.Count == 0) return "";

            sDbColumn = ColumnOnlyFromFullColumn(sDbColumn);
            sDbColumn = Globals.StripBrackets(sDbColumn);

            return dt.Rows[0][sDbColumn];
        }

        /// <summary>
        /// Builds fresh default display options on each call, so per-view options from a caller are
        /// not applied.
        /// </summary>
        public virtual object GetPropertyObjectValue(string sDbColumn)
        {
            var DisplayOptions = new BaseDisplayOptions(GlobalVars);
            return GetPropertyObjectValue(DisplayOptions, sDbColumn);
        }

        public virtual void SetPropertyObjectValue(string sDbColumn, object obj)
        {
            var DisplayOptions = new BaseDisplayOptions(GlobalVars);
            SetPropertyObjectValue(DisplayOptions, sDbColumn, obj);
        }

        /// <summary>
        /// Turns the property value into display text: doubles use sHoursDisplayFormat, a
        /// TreeListItem gives its Text, null gives "" and other values use ToString.
        /// </summary>
        public virtual string GetPropertyObjectValueAsString(string sDbColumn)
        {
            if (string.IsNullOrEmpty(sDbColumn))
                return "";

            sDbColumn = sDbColumn.Trim();
            object obj = GetPropertyObjectValue(sDbColumn);
            if (obj == null) return "";
            if (obj is double)
            {
                return Globals.DoubleToStringByFormat((double)obj, sHoursDisplayFormat);
            }
            else if (obj is string)
            {
                return obj as string;
            }
            else if (obj is TreeListItem)
            {
                return ((TreeListItem)obj).Text;
            }

            return obj.ToString();
        }

        /// <summary>
        /// Same conversions as the overload above, but with the caller's display options passed
        /// through to the property lookup.
        /// </summary>
        public virtual string GetPropertyObjectValueAsString(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            if (string.IsNullOrEmpty(sDbColumn))
                return "";

            sDbColumn = sDbColumn.Trim();
            object obj = GetPropertyObjectValue(DisplayOptions, sDbColumn);
            if (obj == null) return "";
            if (obj is double)
            {
                return Globals.DoubleToStringByFormat((double)obj, sHoursDisplayFormat);
            }
            else if (obj is string)
            {
                return obj as string;
            }
            else if (obj is TreeListItem)
            {
                return ((TreeListItem)obj).Text;
            }

            return obj.ToString();
        }

        // Default: no per-record custom template file.
        public virtual string GetCustomTemplateFileType()
        {
            return null;
        }

        /// <summary>
        /// Resolution order: fixed built-in names, script-set names, a "_UserGuid_Property" suffix
        /// strip, a custom-column lookup, and finally the raw column.
        /// </summary>
        public virtual object GetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn)
        {
            switch (sDbColumn)
            {
                case "Attachments_Property":
                    return new AttachmentsProperty(this);
                case "CustomTemplates_Property":
                    return new CustomTemplatesProperty(this);
                case "AttachmentsPreview_Property":
                    // The preview is the attachments strip bounded to 64 by 133 pixels, built from
                    // the record's Attachments column.
                    return GetAttachmentsImageStrip(
                        GetValue(COL_ATTACHMENTS),
                        ATTACHMENTS_PREVIEW_MAXHEIGHT,
                        ATTACHMENTS_PREVIEW_MAXWIDTH);
                case "Folder_Property":
                    return new FolderProperty(this);
                case "Assign_Property":
                    return new ObjectUserAssignProperty(this);
                case "Color_Property":
                    return GetObjectColor();
                case "TotalHours_Property":
                    return QueryTotalHoursAsText(DisplayOptions);
                case "TotalExp_Property":
                    return QueryTotalExpensesAsText(DisplayOptions);
                default:
                    break;
            }

            if (sDbColumn.StartsWith(SCRIPTLISTPREFIX))
            {
                string ScriptSetName;

                ScriptSetName = sDbColumn.Replace(SCRIPTLISTPREFIX, "");
                ScriptSetName = ScriptSetName.Replace("_Property", "");

                // The script set is looked up through a separate new instance; a set that no
                // longer exists yields "".
                ScriptSet ss = (new BaseDataSet(GlobalVars)).GetScriptSet(ScriptSetName, false);
                if(ss==null)
                    return ""; // Script deleted — skip

                return GetScriptValue(ScriptSetName, DisplayOptions);
            }

            // "Owner_UserGuid_Property" becomes "Owner" before the custom-column lookup.
            if (sDbColumn.EndsWith("_UserGuid_Property"))
            {
                sDbColumn = sDbColumn.Replace("_UserGuid_Property", "");
            }

            // Called first because the next line reads GlobalVars.GlobalColumnSet.
            GetGlobalColumnSet(false);
            // The lookup is scoped to this record type's nCustomColumnType; a match lets the
            // column set compute the value.
            ColumnSet cs = GlobalVars.GlobalColumnSet.LookupColumnByFieldName(nCustomColumnType, sDbColumn, false);
            if (cs != null)
            {
                return cs.GetRecordsetPropertyObjectValue(this, DisplayOptions, sDbColumn);
            }

            // Names that are neither built in nor custom columns are read straight from the table.
            return GetObjectValue(sDbColumn);
        }

        /// <summary>
        /// Writes a property value; the preview and custom-template properties ignore writes, and
        /// the other built-in names go to their own setters.
        /// </summary>
        public virtual void SetPropertyObjectValue(BaseDisplayOptions DisplayOptions, string sDbColumn, object obj)
        {
            switch (sDbColumn)
            {
                case "Attachments_Property":
                    SetAttachments(obj);
                    return;
                case "AttachmentsPreview_Property":
                case "CustomTemplates_Property":
                    return;
                case "Folder_Property":
                    SetFolder(obj);
                    return;
                case "Assign_Property":
                    SetAssignmentByUsernames(obj);
                    return;
                case "Color_Property":
                    SetObjectColor(obj);
                    return;
            }

            if (sDbColumn.EndsWith("_UserGuid_Property"))
            {
                sDbColumn = sDbColumn.Replace("_UserGuid_Property", "");
            }

            // A TreeListItem from a picker is stored by its Value, not by its display text.
            var ti = obj as TreeListItem;
            if(ti != null)
            {
                obj = ti.Value;
            }

            // Remaining "_Property" names are mapped to a table column by GetDbColumnFromProperty;
            // no script-set or custom-column path exists on this write side.
            if(sDbColumn.Contains("_Property"))
                sDbColumn = GetDbColumnFromProperty(sDbColumn);

            SetObjectValue(sDbColumn, obj);
        }

        /// <summary>
        /// Produces the value as a grid would show it, driven by the descriptor's attributes; a
        /// null descriptor gives null.
        /// </summary>
        public virtual object GetPropertyObjectFormattedValue(
            RecordsetPropertyDescriptor Property)
        {
            if (Property == null)
                return null;            

            var value = GetPropertyObjectValue(Property.sDbColumn);

            // The converter is matched by substring of its type name against the full names of
            // FormattedDoubleConverter and YesNoConverter.
            var t = Property.Attributes.OfType<TypeConverterAttribute>()
                .FirstOrDefault();
            if(t != null)
            {
                var sConvertresTypeName = t.ConverterTypeName;
                var sConvertresTypeName_DoubleMemoryConverter = typeof(FormattedDoubleConverter).ToString();
                var sConvertresTypeName_Boolean = typeof(YesNoConverter).ToString();

                if (sConvertresTypeName.Contains(sConvertresTypeName_DoubleMemoryConverter))
                {
                    // The value is parsed as a double and formatted with sHoursDisplayFormat.
                    value = Globals.DoubleToStringByFormat(Globals.StringToDouble(value), sHoursDisplayFormat);
                }

                if (sConvertresTypeName.Contains(sConvertresTypeName_Boolean))
                {
                    // Booleans are shown as the literal strings "Yes" or "No".
                    value = Globals.StringToBool(value) ? "Yes" : "No";
                }
            }

            // Applied after the converter handling, so an explicit format string decides the final
            // text when present.
            var formatAttribute = Property.Attributes.OfType<FormattedDoubleFormatString>()
                .FirstOrDefault();
            if(formatAttribute != null)
            {
                value = Globals.StringToDouble(value).ToString(formatAttribute.FormatString);
            }

            return value;
        }

        /// <summary>
        /// The base treats every property as editable.
        /// </summary>
        public virtual bool GetPropertyReadOnly(string sDbColumn)
        {
            return false;
        }

        /// <summary>
        /// Formats the number as text and stores it through the string overload.
        /// </summary>
        public void SetValue(string sDbColumn, double dValue)
        {
            // Values within one millionth of zero are written as exact zero.
            if(Math.Abs(dValue) < 0.000001)
            {
                dValue = 0.0;
            }

            // The "n" format uses group separators and two decimals in the current culture; for
            // example 1234.5 becomes "1,234.50" in an English culture.
            string sValue = dValue.ToString("n");
            SetValue(sDbColumn, sValue);

        }

        public void SetValue(string sDbColumn, long lValue)
        {
            string sValue = lValue.ToString();
            this.SetValue(sDbColumn, sValue);
        }

        /// <summary>
        /// Stored as "1" or "0"; the string overload then rewrites these as "true" or "false" for
        /// boolean columns.
        /// </summary>
        public void SetValue(string sDbColumn, bool bValue)
        {
            string sValue = bValue ? "1" : "0";
            this.SetValue(sDbColumn, sValue);
        }
        /// <summary>
        /// Writes text into the first row using the same column-name normalisation as GetValue; an
        /// empty result is stored as DBNull.
        /// </summary>
        public void SetValue(string sDbColumn, string sValue)
        {
            if (string.IsNullOrEmpty(sDbColumn)) return;

            if (string.IsNullOrEmpty(sDbTable)) return;
            DataTable dt = Tables[sDbTable];
            if (dt == null) return;
            if (dt.Rows.Count == 0) return;

            sDbColumn = sDbColumn.Replace(sDbTable + ".", "");
            sDbColumn = sDbColumn.Replace("[" + sDbTable + "].", "");
            sDbColumn = sDbColumn.Replace("[", "");
            sDbColumn = sDbColumn.Replace("]", "");

            bool bValid;
            // If EnsureUniqueName returns a non-string, the as-cast gives null, which is then
            // stored as DBNull.
            sValue = EnsureUniqueName(sDbColumn, sValue, out bValid) as string;
            if(bValid == false)
            {
                return;
            }

            DataRow dr = dt.Rows[0];

            // On the Access backend, store DBNull for empty values.
            if (GlobalVars.bMsAccess && String.IsNullOrEmpty(sValue))
            {
                dr[sDbColumn] = DBNull.Value;
                return;
            }

            // The column's DataType is also consulted, so a boolean column whose cell is DBNull
            // still gets the "true"/"false" conversion.
            Type t = null;
            if(dt.Columns[sDbColumn] != null)
                t = dt.Columns[sDbColumn].DataType;

            if (dr[sDbColumn] is bool || dr[sDbColumn] is Boolean
                || t == typeof(bool) || t == typeof(Boolean))
            {
                sValue = Globals.StringToBool(sValue) ? "true" : "false";
            }

            if (!string.IsNullOrEmpty(sValue))
            {
                dr[sDbColumn] = sValue;
                return;
            }

            dr[sDbColumn] = DBNull.Value;
        }

        /// <summary>
        /// Updates the first row whose GUID matches sFindId, ignoring case; a null value stores
        /// DBNull while "" is stored as an empty string, and the column name is used unnormalised.
        /// </summary>
        public void SetValue(string sFindId, string sDbColumn, string sValue)
        {
            if (sDbTable == null || sDbTable.Length == 0) return;
            DataTable dt = Tables[sDbTable];
            if (dt == null) return;
            if (dt.Rows.Count == 0) return;

            foreach (DataRow dr in dt.Rows)
            {
                if (string.Compare(dr["GUID"].ToString(), sFindId, true) == 0)
                {
                    if (sValue != null)
                    {
                        dr[sDbColumn] = sValue;
                    }
                    else
                    {
                        dr[sDbColumn] = DBNull.Value;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the logged-in user's id; the fallback runs only if UserLogin was cleared after
        /// construction, since the constructor rejects a null one.
        /// </summary>
        public string GetUserLoginId()
        {
            UserSet us = new UserSet(GlobalVars);
            if (GlobalVars.UserLogin != null)
                return GlobalVars.UserLogin.sUserId;

            return us.GetThisUserId();
        }

        public UserSet GetLoggedInUserSet()
        {
            return GetUserSet(GlobalVars.UserLogin.sUserId, false);
        }

        /// <summary>
        /// Resolves the owning project by runtime type: a project returns its own GUID, the listed
        /// child types ask their own GetProjectId, and any other type returns "".
        /// </summary>
        public string GetProjectIdBase()
        {
            if (this is ProjectSet)
                return GetGUID();
            if (this is SubprojectSet)
                return ((SubprojectSet)this).GetProjectId();
            if (this is ProjectTaskSet)
                return ((ProjectTaskSet)this).GetProjectId();
            if (this is TaskSet)
                return ((TaskSet)this).GetProjectId();
            if (this is ExpenseSet)
                return ((ExpenseSet)this).GetProjectId();

            return "";
        }

        public int GetOutlineLevel()
        {
            return Globals.StringToLong(GetValue(COL_LEVEL));
        }

        /// <summary>
        /// A width of zero disables the width limit, so every attachment with an image is placed in
        /// the strip.
        /// </summary>
        public Bitmap GetAttachmentsImage(string sAttachments, int nMaxHeight)
        {
            return GetAttachmentsImageStrip(sAttachments, nMaxHeight, 0);
        }

        public Bitmap GetAttachmentsImageStrip(string sAttachments, int nMaxHeight, int nMaxWidth)
        {
            List<int> StripIndexes, StripWidths;
            return BuildAttachmentsImageStrip(sAttachments, nMaxHeight, nMaxWidth, out StripIndexes, out StripWidths);
        }

        // Returns the attachment under horizontal position nX of the strip;
        // a click past the thumbnails opens the first hidden attachment.
        public string GetAttachmentsStripHit(string sAttachments, int nMaxHeight, int nMaxWidth, int nX)
        {
            List<int> StripIndexes, StripWidths;
            // The strip is rebuilt with the same arguments so its geometry matches what was drawn;
            // the bitmap is only needed for its layout and is disposed.
            using (Bitmap bmpStrip = BuildAttachmentsImageStrip(sAttachments, nMaxHeight, nMaxWidth, out StripIndexes, out StripWidths))
            {
                if (bmpStrip == null || nX < 0 || StripIndexes.Count == 0)
                    return null;

                string[] Attachments = sAttachments.Split(',');
                int nRight = 0;
                // Widths accumulate left to right: with widths 40 and 50, nX 45 passes 40 but is
                // below 90, so the second shown attachment is returned.
                for (int i = 0; i < StripIndexes.Count; i++)
                {
                    nRight += StripWidths[i];
                    if (nX < nRight)
                        return Attachments[StripIndexes[i]];
                }

                // Past the last thumbnail, the first non-empty entry after the last shown index is
                // returned; indexes refer to positions in the same comma split.
                for (int i = StripIndexes[StripIndexes.Count - 1] + 1; i < Attachments.Length; i++)
                {
                    if (!string.IsNullOrEmpty(Attachments[i]))
                        return Attachments[i];
                }

                return null;
            }
        }

        /// <summary>
        /// Builds the strip and reports which attachment indexes were drawn and their widths; both
        /// lists stay empty whenever null is returned.
        /// </summary>
        private Bitmap BuildAttachmentsImageStrip(string sAttachments, int nMaxHeight, int nMaxWidth,
            out List<int> StripIndexes, out List<int> StripWidths)
        {
            StripIndexes = new List<int>();
            StripWidths = new List<int>();
            if (string.IsNullOrEmpty(sAttachments))
                return null;

            string[] Attachments = sAttachments.Split(',');
            List<Bitmap> Thumbnails = new List<Bitmap>();
            List<int> ThumbnailIndexes = new List<int>();
            Bitmap OverflowTile = null;
            try
            {
                int nTotalWidth = 0;
                int nOverflowCount = 0;
                for (int i = 0; i < Attachments.Length; i++)
                {
                    // Each thumbnail is already scaled to nMaxHeight; entries with no image are
                    // skipped without counting as overflow.
                    Bitmap bmpThumb = GetAttachmentsImage(sAttachments, i, nMaxHeight);
                    if (bmpThumb == null)
                        continue;

                    // The first thumbnail is always accepted even if too wide; once a later one
                    // would exceed nMaxWidth, that entry and all later non-empty entries are
                    // counted as overflow.
                    if (nMaxWidth > 0 && Thumbnails.Count > 0 && nTotalWidth + bmpThumb.Width > nMaxWidth)
                    {
                        bmpThumb.Dispose();
                        for (int j = i; j < Attachments.Length; j++)
                        {
                            if (!string.IsNullOrEmpty(Attachments[j]))
                                nOverflowCount++;
                        }
                        break;
                    }

                    Thumbnails.Add(bmpThumb);
                    ThumbnailIndexes.Add(i);
                    nTotalWidth += bmpThumb.Width;
                }

                if (Thumbnails.Count == 0)
                    return null;

                // With nMaxWidth 133 and two 50-pixel thumbnails kept, a 40-pixel tile gives 140,
                // so the second thumbnail is dropped, the count rises by one and the tile is
                // rebuilt.
                if (nOverflowCount > 0)
                {
                    // The tile is rebuilt after each drop because its count, and possibly its
                    // width, changes.
                    OverflowTile = ImageProcessor.BuildOverflowCountTile(nOverflowCount, MaxAttachmentsThumbnailHeight(Thumbnails));
                    // Drop thumbnails from the end until the overflow tile fits
                    while (OverflowTile != null && Thumbnails.Count > 1 && nTotalWidth + OverflowTile.Width > nMaxWidth)
                    {
                        Bitmap bmpLast = Thumbnails[Thumbnails.Count - 1];
                        Thumbnails.RemoveAt(Thumbnails.Count - 1);
                        ThumbnailIndexes.RemoveAt(ThumbnailIndexes.Count - 1);
                        nTotalWidth -= bmpLast.Width;
                        bmpLast.Dispose();
                        nOverflowCount++;
                        OverflowTile.Dispose();
                        OverflowTile = ImageProcessor.BuildOverflowCountTile(nOverflowCount, MaxAttachmentsThumbnailHeight(Thumbnails));
                    }
                }

                // A lone thumbnail wider than the space left is scaled proportionally: with 133
                // minus a 33-pixel tile, 100 is available, so 200 by 64 becomes 100 by 32.
                if (nMaxWidth > 0 && Thumbnails.Count == 1)
                {
                    int nAvailable = nMaxWidth - (OverflowTile != null ? OverflowTile.Width : 0);
                    Bitmap bmpOnly = Thumbnails[0];
                    if (nAvailable > 0 && bmpOnly.Width > nAvailable)
                    {
                        Bitmap bmpResized = ImageProcessor.ResizeImageBySize(bmpOnly, nAvailable,
                            (int)((double)bmpOnly.Height * nAvailable / bmpOnly.Width));
                        Thumbnails[0] = bmpResized;
                        nTotalWidth = bmpResized.Width;
                        bmpOnly.Dispose();
                    }
                }

                StripIndexes.AddRange(ThumbnailIndexes);
                foreach (Bitmap bmp in Thumbnails)
                {
                    StripWidths.Add(bmp.Width);
                }

                // A single thumbnail with no tile is returned as is; removing it from the list
                // keeps the finally block from disposing it.
                if (Thumbnails.Count == 1 && OverflowTile == null)
                {
                    Bitmap bmpSingle = Thumbnails[0];
                    Thumbnails.Clear();
                    return bmpSingle;
                }

                int nWidth = nTotalWidth + (OverflowTile != null ? OverflowTile.Width : 0);
                // The strip is as tall as the tallest thumbnail or the tile, whichever is greater.
                int nHeight = Math.Max(MaxAttachmentsThumbnailHeight(Thumbnails), OverflowTile != null ? OverflowTile.Height : 1);
                Bitmap bmpStrip = new Bitmap(nWidth, nHeight);
                using (Graphics g = Graphics.FromImage(bmpStrip))
                {
                    int x = 0;
                    foreach (Bitmap bmp in Thumbnails)
                    {
                        g.DrawImage(bmp, new Rectangle(x, 0, bmp.Width, bmp.Height));
                        x += bmp.Width;
                    }
                    if (OverflowTile != null)
                    {
                        g.DrawImage(OverflowTile, new Rectangle(x, 0, OverflowTile.Width, OverflowTile.Height));
                    }
                }
                return bmpStrip;
            }
            finally
            {
                // Every intermediate bitmap is disposed, including those already drawn into the
                // strip; the caller owns only the returned bitmap.
                foreach (Bitmap bmp in Thumbnails)
                {
                    bmp.Dispose();
                }
                if (OverflowTile != null)
                    OverflowTile.Dispose();
            }
        }

        /// <summary>
        /// Starts at 1 so an empty list still yields a valid bitmap height.
        /// </summary>
        private static int MaxAttachmentsThumbnailHeight(List<Bitmap> Thumbnails)
        {
            int nMax = 1;
            foreach (Bitmap bmp in Thumbnails)
            {
                nMax = Math.Max(nMax, bmp.Height);
            }
            return nMax;
        }

        public Bitmap GetAttachmentsImage(int nMaxHeight)
        {
            string sAttachments = GetValue(COL_ATTACHMENTS);
            return GetAttachmentsImage(sAttachments, nMaxHeight);
        }

        /// <summary>
        /// Source order: a stored preview; for a stored attachment without one, a copy of the
        /// document icon; for an unstored one, a preview of the file itself.
        /// </summary>
        public Bitmap GetAttachmentsImage(string sAttachments, int idxImage, int nMaxHeight)
        {
            if (string.IsNullOrEmpty(sAttachments))
                return null;

            string[] Attachments = sAttachments.Split(',');
            if (idxImage < 0 || idxImage >= Attachments.Length)
                return null;

            string sAttachment = Attachments[idxImage];
            bool bStored;
            Image img = new AttachmentSet(GlobalVars).GetAttachmentPreviewImage(sAttachment, nMaxHeight, out bStored);
            if (img == null && bStored)
                img = ImageProcessor.CopyOfSharedImage(Images.GetImageByPreferredSizeStatic(Images.DOCUMENT_ENABLED, 256));
            if (img == null && !bStored)
                img = ImageProcessor.GetFilePreviewImage(sAttachment);
            if (img == null)
                return null;

            // An image that already fits and is a Bitmap is returned without copying, before the
            // finally block, so it is not disposed.
            if (img.Height <= nMaxHeight && img is Bitmap)
                return (Bitmap)img;

            try
            {
                if (img.Height <= nMaxHeight)
                    return new Bitmap(img);

                // For example, a 300 by 128 image with nMaxHeight 64 scales by 0.5 to 150 by 64;
                // the source image is disposed in the finally block.
                double dScale = (double)nMaxHeight / img.Height;
                return ImageProcessor.ResizeImageBySize(img, (int)(img.Width * dScale), nMaxHeight);
            }
            finally
            {
                img.Dispose();
            }
        }

        public string GetAttachmentsObjectHtml(int nMaxHeight)
        {
            string sAttachments = GetValue(COL_ATTACHMENTS);
            return GetAttachmentsObjectHtml(sAttachments, nMaxHeight);
        }

        /// <summary>
        /// Concatenates each attachment's HTML inside a CSS grid whose columns auto-fit at a
        /// minimum of 25 pixels.
        /// </summary>
        public string GetAttachmentsObjectHtml(string sAttachments, int nMaxHeight)
        {
            if (string.IsNullOrEmpty(sAttachments))
                return null;

            string[] Attachments = sAttachments.Split(',');
            if (Attachments == null || Attachments.Length == 0)
                return null;

            string sHtml = "";
            for (int i = 0; i < Attachments.Length; i++)
            {
                string sItemHtml = GetAttachmentsObjectHtml(sAttachments, i, nMaxHeight);
                if (!string.IsNullOrEmpty(sItemHtml))
                    sHtml += sItemHtml;
            }

            sHtml = "<div style=\"width: 100%; height: 100%; min-height: 100px; display: grid; grid-template-columns: repeat( auto-fit, minmax(25px, 1fr) ); justify-content: space-evenly; \">" + sHtml + "</div>";
            return sHtml;
        }

        public string GetAttachmentsObjectHtml(string sAttachments, int idxImage, int nMaxHeight)
        {
            if (string.IsNullOrEmpty(sAttachments))
                return null;

            string[] Attachments = sAttachments.Split(',');
            if (Attachments == null || Attachments.Length == 0 || idxImage >= Attachments.Length)
                return null;

            string sAttachment = Attachments[idxImage];
            // Falls back to a file preview image, and then to the missing-document icon, so a
            // valid index yields markup even when nothing is stored.
            string sHtml = new AttachmentSet(GlobalVars).GetAttachmentObjectHtml(sAttachment, nMaxHeight);
            if (string.IsNullOrEmpty(sHtml))
            {
                using (Image img = ImageProcessor.GetFilePreviewImage(sAttachment))
                {
                    if (img != null)
                        sHtml = Images.ImageToObjectHtml(img, nMaxHeight);
                }
            }

            if (string.IsNullOrEmpty(sHtml))
            {
                sHtml = Images.ImageToObjectHtml(Images.GetImageByPreferredSizeStatic(Images.DOCUMENT_MISSING, 256), nMaxHeight);
            }

            return sHtml;
        }

        /// <summary>
        /// Finds every record whose Attachments text contains sAttachment, then removes it from
        /// each through its own record set and saves that record.
        /// </summary>
        public void QueryRemoveAttachment(string sAttachment)
        {
            if (string.IsNullOrEmpty(sAttachment))
                return;

            string sWhere = "Attachments LIKE ?";
            // This replaces the instance's SelectCommand and refills it, so its previously loaded
            // rows are lost.
            SelectCommand = new OleDbCommand("SELECT * FROM " + sDbTable + " WHERE " + sWhere, Connection);
            // OleDb binds parameters by position to the "?" marker, so the parameter name here has
            // no effect on matching.
            SelectCommand.Parameters.AddWithValue("@Attachments", "%" + sAttachment + "%");
            DataAdapter.SelectCommand = SelectCommand;
            Fill();

            DataTable dt = Tables[sDbTable];
            if (dt == null)
                return;

            foreach (DataRow dr in dt.Rows)
            {
                string sGuid = dr["GUID"].ToString();
                BaseDataSet ds = GetRecordSet(sGuid, sDbTable, true);
                if (ds != null)
                {
                    ds.RemoveAttachment(sAttachment);
                    ds.Update();
                }
            }
        }

        /// <summary>
        /// Draws a 100 by 15 progress bar where each percent is one pixel of fill; for example, 45
        /// gives a 45-pixel bar.
        /// </summary>
        public Image GetPercentStatusColumnImage(int nPercentComplete, bool bCompleted)
        {
            Bitmap bmp = new Bitmap(100, 15);
            Rectangle rcBounds = new Rectangle(0, 0, bmp.Width, bmp.Height);

            nPercentComplete = Math.Max(nPercentComplete, 0);
            nPercentComplete = Math.Min(nPercentComplete, 100);

            Rectangle rcFill = rcBounds;
            if (nPercentComplete > 0)
                rcFill.Width = rcFill.Width * nPercentComplete / 100;
            else
                rcFill.Width = 0;

            Color clrBorder = Color.Green;
            Color clrFill = Color.Green;
            // Unfinished work at 100 percent or more turns red with a dark red border, and from 90
            // percent turns yellow; completed work stays green.
            if (nPercentComplete >= 100 && !bCompleted)
            {
                clrFill = Color.Red;
                clrBorder = Color.DarkRed;
            }
            else if (nPercentComplete >= 90 && !bCompleted)
            {
                clrFill = Color.Yellow;
            }

            Graphics g = Graphics.FromImage(bmp);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
            g.Clear(Color.Transparent);

            Globals.FillRoundedRectangle(g, new SolidBrush(Color.White), rcBounds, 6f);
            // Fill shape: none at 3 percent or less, a half-rounded bar from 4 to 96, and a fully
            // rounded bar from 97 upward.
            if (nPercentComplete > 3 && nPercentComplete < 97)
                Globals.FillHalfRoundedRectangle(g, new SolidBrush(clrFill), rcFill, 6f);
            else if (nPercentComplete > 3)
                Globals.FillRoundedRectangle(g, new SolidBrush(clrFill), rcFill, 6f);

            Globals.DrawRoundedRectangle(g, new Pen(clrBorder, 1f), rcBounds, 6f);
            g.Flush();
            return bmp;
        }

        /// <summary>
        /// Fill and every value accessor look up Tables[sDbTable].
        /// </summary>
        public string sDbTable = "NOTABLESPECIFIED";

        public string sDbNameColumn = "[NONAMESPECIFIED]";
        public string sDbStartColumn = "[NONAMESPECIFIED]";
        public string sDbEndColumn = "[NONAMESPECIFIED]";

        public string sParentGuidColumn = "[NOCOLUMNSPECIFIED]";

        /// <summary>
        /// Scopes the custom-column lookup in GetPropertyObjectValue to this record type.
        /// </summary>
        public ColumnSet.VIEW_TYPE nCustomColumnType = ColumnSet.VIEW_TYPE.NONE;
        public string sValueLabel = "Value";
        public string sValueFormat = "F2";

        public string sGuidPrefix = "";

        public string sImageName = "";

        public string sDisplayName = "";
        public string sDisplayNamePlural = "";
        public string sDisplayDesc = "";

        //These are for commbo boxes
        public string sAllItems = "All";
        public string sNoItems = "None";

        public string sDbOrderBy = "";
        public string sHistoryHint = "";

        public bool bOrderByAscending = true;

        public bool bUIActionPropertiesRequiresAdmin = true;

        #region MINIWIP
        private const int MAX_MINIWIP_JOBS = 40;
        private const int MAX_CLOCKEDINOUT_USERS = 60;
        private const int MAX_NEXTDEADLINE_UPCOMING = 40;
        private const int MAX_NEXTDEADLINE_OVERDUE = 20;
        private const int NEXTDEADLINE_HORIZON_HOURS = 48;
        private const int NEXTDEADLINE_OVERDUE_LOOKBACK_DAYS = 14;
        private const int MAX_LOWSTOCK_ITEMS = 60;
        private const int MAX_MILESTONERUNWAY_UPCOMING = 40;
        private const int MAX_MILESTONERUNWAY_MISSED = 10;
        private const int MILESTONERUNWAY_HORIZON_DAYS = 90;
        private const int MILESTONERUNWAY_MISSED_LOOKBACK_DAYS = 30;
        private const int MAX_MINIAPAGING_IDS = 500;

        /// <summary>
        /// Holds the comma-separated attachment list read by the preview, hit-test and HTML
        /// methods.
        /// </summary>
        public const string COL_ATTACHMENTS = "Attachments";
        #endregion

        public List<Type> InterestedTypes = new List<Type>();
    }

    #endregion
}
