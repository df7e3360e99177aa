/*
 * Connects the application to QuickBooks Desktop through the QBFC interop, to export time logs and
 * expenses and to query customers for import. Filter choices reach a property grid through the
 * nested descriptor and persist in the registry. They then become either a local SQL query or a
 * QuickBooks customer query. One shared QBSessionManager and IMsgSetRequest live from
 * TryStartSession to TryEndQbSession while the modal form runs, and each CheckAdd helper appends
 * to, runs and clears that request. Exports go one row per call at nCurrentRecord: referenced list
 * entries are checked first, then the transaction is added and the record marked billed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using Microsoft.Win32;
using cysafen;
using Interop.QBFC16;
using System.ComponentModel.Design;
using System.Windows.Forms.VisualStyles;
using System.Runtime.InteropServices;

namespace st
{
    /// <summary>
    /// Holds the state of one import or export flow: the selected type, the queried recordset, the
    /// row cursor, and the shared QuickBooks session. Because the session fields are shared, its
    /// methods must run one at a time on the same thread.
    /// </summary>
    public class QuickBooksFC
    {
        /// <summary>
        /// Property grid descriptor that never touches a dataset: the base gets a null BaseDataSet,
        /// and every get, set, dropdown and type lookup goes to the owning QuickBooksFC. sDbColumn
        /// serves as the property key, for example "StartDate_Property".
        /// </summary>
        public class QuickBooksFCPropertyDescriptor : RecordsetPropertyDescriptor
        {
            /// <summary>
            /// Owner that receives every read and write; SetValue, GetDropdownListChoices and
            /// PropertyType treat a null owner as "no value", while GetValue calls the owner
            /// directly.
            /// </summary>
            QuickBooksFC QuickBooksFC;

            /// <summary>
            /// Each constructor passes a null dataset to the base and keeps the owner, so values
            /// come from the owner's registry-backed properties, not from table rows.
            /// </summary>
            public QuickBooksFCPropertyDescriptor(QuickBooksFC QB, string DbColumn, MemberDescriptor descr)
                : base((BaseDataSet)null, DbColumn, descr)
            {
                this.QuickBooksFC = QB;
            }

            /// <summary>
            /// This overload, with a display name, key and attribute list, is the one used by every
            /// descriptor list in this class.
            /// </summary>
            public QuickBooksFCPropertyDescriptor(QuickBooksFC QB, string name, string DbColumn, Attribute[] attrs)
                : base((BaseDataSet)null, name, DbColumn, attrs)
            {
                this.QuickBooksFC = QB;
            }

            public QuickBooksFCPropertyDescriptor(QuickBooksFC QB, string name, string DbColumn, MemberDescriptor descr, Attribute[] attrs)
                : base((BaseDataSet)null, name, DbColumn, descr, attrs)
            {
                this.QuickBooksFC = QB;
            }

            public override object GetValue(object component)
            {
                // A descriptor without a key has nothing to read, so the grid shows an empty cell.
                if (string.IsNullOrEmpty(this.sDbColumn)) return null;

                // The owner converts the stored registry text to a typed object, such as a
                // TreeListItem, bool or DateTime, depending on the key.
                object obj = QuickBooksFC.GetPropertyObjectValue(this.sDbColumn);
                if (obj == null || obj is System.DBNull)
                {
                    // Only keys that the owner's switch does not know come back null; for them, a
                    // declared PropertyTypeAttribute lets the Globals helper build a default
                    // object of that type by its type name, so the grid still has a typed value.
                    PropertyTypeAttribute attr = this.Attributes.OfType<PropertyTypeAttribute>().FirstOrDefault();
                    if (attr != null) obj = cysafen.Globals.CreateObjectFromTypeWithGlobalVars(attr.PropertyType.ToString(), Program.GlobalVars);
                }

                return obj;
            }

            public override void SetValue(object component, object value)
            {
                // Writes are dropped when there is no owner or key; otherwise the value is stored
                // at once, so each edit in the grid is persisted without a separate save step.
                if (this.QuickBooksFC == null) return;
                if (string.IsNullOrEmpty(this.sDbColumn)) return;

                QuickBooksFC.SetPropertyObjectValue(this.sDbColumn, value);
            }

            /// <summary>
            /// Dropdown lists for users, clients and the preview come from the owner; other keys
            /// fall through to a generic dataset lookup there.
            /// </summary>
            public override System.ComponentModel.TypeConverter.StandardValuesCollection GetDropdownListChoices(bool bAddAllOption, bool bAddNoneOption)
            {
                if (this.QuickBooksFC != null && !string.IsNullOrEmpty(this.sDbColumn))
                {
                    return QuickBooksFC.GetPropertyComboBoxListChoices(this.sDbColumn, bAddAllOption, bAddNoneOption);
                }
                // An empty collection, rather than null, keeps type converters that enumerate the
                // choices from failing.
                return new System.ComponentModel.TypeConverter.StandardValuesCollection(new List<string> { });
            }

            /// <summary>
            /// The type is derived from the live value rather than fixed. For example,
            /// "Active_Property" yields a bool, so typeof(bool) is returned, and
            /// "QueryResults_Property" yields a string.
            /// </summary>
            public override System.Type PropertyType
            {
                get
                {
                    // Without an owner or key there is no value to inspect, so string is the
                    // neutral answer.
                    if (this.QuickBooksFC == null) return typeof(string);
                    if (string.IsNullOrEmpty(this.sDbColumn)) return typeof(string);

                    // This reads the registry on every call, so a value changed elsewhere also
                    // changes the reported type.
                    object obj = QuickBooksFC.GetPropertyObjectValue(this.sDbColumn);
                    if (obj == null || obj is System.DBNull)
                    {
                        // When the value is missing, the declared attribute decides the type, and
                        // string is the fallback.
                        PropertyTypeAttribute attr = this.Attributes.OfType<PropertyTypeAttribute>().FirstOrDefault();
                        return attr != null ? attr.PropertyType : typeof(string);
                    }
                    return obj.GetType();
                }
            }
        }

        /// <summary>
        /// Recordset of rows to export; QueryRecordsetForExport fills it, and later calls reuse the
        /// same instance instead of creating a new one.
        /// </summary>
        public BaseDataSet ExportRecordset;
        /// <summary>
        /// Forms are created fresh for each run and shown modally; NewTabCallbackFunction closes
        /// the export form through this reference.
        /// </summary>
        public FormQuickBooksImportRecords FormQuickBooksImportRecords = null;
        public FormQuickBooksExportRecords FormQuickBooksExportRecords = null;
        /// <summary>
        /// Zero-based index into the export table's rows; -1 means no row has been taken yet, so
        /// PrepareNextExportRecord must run before each export call.
        /// </summary>
        public int nCurrentRecord = -1;
        /// <summary>
        /// Progress text for the current record. For a time log it is the short start date, the
        /// duration with two decimals, the employee and the project, separated by commas.
        /// </summary>
        public string sCurrentName = "";
        /// <summary>
        /// A non-null ImportType or ExportType selects the flow. IsImport, GetQueryResults and the
        /// label methods test these fields, and GetPropertyDescriptors tests ExportType first.
        /// </summary>
        public Type ImportType = null;
        public Type ExportType = null;
        /// <summary>
        /// Counts reported by the query step; the export loop stops when nCurrentRecord reaches
        /// nExportRecords or the table's row count, whichever comes first.
        /// </summary>
        public int nExportRecords = 0;
        public int nImportRecords = 0;
        /// <summary>
        /// Last SQL text sent by QueryRecordsetForExport, kept after the query runs.
        /// </summary>
        public string sExportSql = "";

        // We can share the session across queries and exports. As of 2022, the Session Manager appears to be
        // singleton (2022 notes). Attempts to open multiple sessions will return something like 'company already open'.
        QBSessionManager SessionManager = null;
        /// <summary>
        /// Shared request that each helper appends one query or add to, sends with DoRequests, and
        /// then clears, so it must be empty before the next helper starts.
        /// </summary>
        IMsgSetRequest MsgSetRequest = null;
        /// <summary>
        /// Flags record which teardown steps are still owed, so TryEndQbSession calls EndSession
        /// and CloseConnection only for steps that succeeded.
        /// </summary>
        bool bQbSessionBegun = false;
        bool bQbConnectionOpen = false;

        // Customer Property
        public List<string> ImportCustomerNames = new List<string>();


        // ----------------------

        // Can be called as a menu item
        public bool IsQuickBooksAvailable(out string sError, out int HResult, out double dQbFcVersion)
        {
            // Out values are set up front so every early return leaves them defined.
            sError = "";
            HResult = 0;
            dQbFcVersion = 0.0;

            // These locals shadow the class fields, so this probe opens and closes its own manager
            // and never disturbs the shared session that TryStartSession may already hold.
            bool bSessionBegun = false;
            bool bConnectionOpen = false;
            QBSessionManager SessionManager = null;


            try
            {
                // A QuickBooks error occurs if not running when establishing a new session, so force QuickBooks to launch.
                try
                {
                    // The interop creates the session manager COM class by its CLSID; if it is not registered,
                    // this throws, and the caller matches that message text to show the
                    // class-not-registered dialog.
		            SessionManager = new QBSessionManager();
                }
                catch(Exception e)
                {
                    // Returning here, before either flag is set, keeps the outer catch from
                    // calling EndSession or CloseConnection on a manager that was never created.
                    // The message keeps the exception text that the class-not-registered check
                    // searches for.
                    sError = "QuickBooks is not available\r\n\r\n" +
                        "QBSessionManager ctor failed!\r\n\r\n" +
                        e.Message + "\r\n\r\n" +
                        e.StackTrace;
                    return false;
                }

                // ctLocalQBDLaunchUI lets the interop start a local QuickBooks instance if none is
                // running. The first argument is an empty application ID, and the second is the
                // application's display name.
                SessionManager.OpenConnection2("", "FenmeNex", ENConnectionType.ctLocalQBDLaunchUI);
                // Each flag is set only after its call succeeds, so the catch block undoes exactly
                // the steps that completed.
                bConnectionOpen = true;
                SessionManager.BeginSession("", ENOpenMode.omDontCare);
                bSessionBegun = true;

                // The version is the highest qbXML version the host reports; zero makes the probe
                // fail below even when the connection worked.
                dQbFcVersion = QBFCLatestVersion(SessionManager);

                // roeStop makes QuickBooks stop processing the message set at the first failing
                // request.
                IMsgSetRequest MsgSetRequest = GetLatestMsgSetRequest(SessionManager);
                MsgSetRequest.Attributes.OnError = ENRqOnError.roeStop;
                ICustomerQuery CustomerQuery = MsgSetRequest.AppendCustomerQueryRq();
                // Limiting the result to 4 customers keeps the test round trip small; it proves
                // only that a query can be sent and answered.
                CustomerQuery.ORCustomerListQuery.CustomerListFilter.MaxReturned.SetValue(4);
                IMsgSetResponse MsgSetResponse = SessionManager.DoRequests(MsgSetRequest);
                // Detail is cast with "as", so a failed query gives null and the loop below is
                // skipped instead of throwing.
                ICustomerRetList CustomerRetList = MsgSetResponse.ResponseList.GetAt(0).Detail as ICustomerRetList;

                if (CustomerRetList != null && CustomerRetList.Count > 0)
                {
                    for (int i = 0; i < CustomerRetList.Count; i++)
                    {
                        CustomerRetList.GetAt(i);
                    }
                }

                // The flags are cleared before CloseConnection, so if CloseConnection throws, the
                // catch does not try to end or close again.
                SessionManager.EndSession();
                bSessionBegun = false;
                bConnectionOpen = false;
                SessionManager.CloseConnection();
            }
            catch (Exception e)
            {
                // Always close QB if there was an exception after making the connection
                if(bSessionBegun == true)
                {
                    // Teardown follows the reverse order of setup: the session ends before the
                    // connection closes.
                    SessionManager.EndSession();
                }
                if(bConnectionOpen == true)
                {
                    SessionManager.CloseConnection();
                }

                // Return error
                HResult = e.HResult;
                // X8 prints the 32-bit value in two's complement, so an HResult of -1 appears as
                // 0xFFFFFFFF.
                string sHR = string.Format("0x{0:X8}", e.HResult);
                sError = "QuickBooks is not available\r\n\r\n" +
                    e.Message + "\r\n" +
                    "HResult: " + sHR + "\r\n\r\n" +
                    e.StackTrace;
                return false;
            }

            // A successful round trip with no parseable version still counts as unavailable,
            // because GetLatestMsgSetRequest needs a version to pick a request format.
            if(dQbFcVersion <= 0.0)
            {
                sError = "Unable to get QuickBooks QBFC Version";
                return false;
            }

            return true;    // Successful
        }

        /// <summary>
        /// Builds the shared manager and request used by the query and export helpers. On any
        /// exception it tears down again and returns false, leaving HasQbSession false.
        /// </summary>
        public bool TryStartSession()
        {
            // Try to establish a session and msgset request
            // Return true if we have all needed data for upcoming queries
            // Return false if it seems we cannot query or export

            try
            {
                // Do our best to get back to zero
                TryEndQbSession();

                // Create session manager and msgset
                SessionManager = new Interop.QBFC16.QBSessionManager();
                // The connection uses the same connection type and application name as the probe
                // in IsQuickBooksAvailable.
                SessionManager.OpenConnection2("", "FenmeNex", ENConnectionType.ctLocalQBDLaunchUI);
                bQbConnectionOpen = true;
                SessionManager.BeginSession("", ENOpenMode.omDontCare);
                bQbSessionBegun = true;
                // GetLatestMsgSetRequest sends a host query first, so this line makes a round trip
                // before the shared request exists.
                MsgSetRequest = GetLatestMsgSetRequest(SessionManager);
                MsgSetRequest.Attributes.OnError = ENRqOnError.roeStop;
                return true;
            }
            catch (Exception e)
            {
                // Cleanup resets all four session fields, so callers can rely on HasQbSession
                // instead of this return value.
                TryEndQbSession();
                string emsg = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Tears down the shared session and can be called repeatedly; each call with nothing open
        /// changes nothing except resetting the fields.
        /// </summary>
        public void TryEndQbSession()
        {
            try
            {
                // EndSession must come before CloseConnection, matching the reverse of the order
                // in TryStartSession.
                if (SessionManager != null && bQbSessionBegun)
                {
                    SessionManager.EndSession();
                    bQbSessionBegun = false;
                }
                if (SessionManager != null && bQbConnectionOpen)
                {
                    SessionManager.CloseConnection();
                    bQbConnectionOpen = false;
                }
            }
            catch (Exception e)
            {
                string emsg = e.Message;
            }
            finally
            {
                // The finally block drops the manager and request and clears both flags even when
                // EndSession or CloseConnection throws, so the next TryStartSession always starts
                // from a new manager.
                SessionManager = null;
                MsgSetRequest = null;
                bQbSessionBegun = false;
                bQbConnectionOpen = false;
            }
        }

        /// <summary>
        /// All four conditions must hold; a manager whose session failed to begin, or a missing
        /// request, counts as no session.
        /// </summary>
        public bool HasQbSession()
        {
            return (SessionManager != null && MsgSetRequest != null && bQbSessionBegun && bQbConnectionOpen) ? true : false;
        }

        /// <summary>
        /// Each entry point sets the type first, because ExportRecordsToQuickBooks and the
        /// descriptor and label methods read it to choose recordsets and property lists.
        /// </summary>
        public void ExportTimelogsToQuickBooks()
        {
            Cursor.Current = Cursors.WaitCursor;
            ExportType = typeof(TaskSet);
            ExportRecordsToQuickBooks();
        }

        public void ExportExpensesToQuickBooks()
        {
            Cursor.Current = Cursors.WaitCursor;
            ExportType = typeof(ExpenseSet);
            ExportRecordsToQuickBooks();
        }

        /// <summary>
        /// Only ImportType is set here, so IsImport becomes true and the customer query descriptors
        /// are chosen.
        /// </summary>
        public void ImportCustomersAndJobsFromQuickBooks()
        {
            Cursor.Current = Cursors.WaitCursor;
            ImportType = typeof(ClientSet);
            ImportRecordsFromQuickBooks();
        }

        // ----------------------

        // Logic within this section manages the two-step QB import/export process.
        // Step 1 is querying for records which happens via the UI before the picture.
        // Step 2 is showing the second by second progress of records imported or exported.
        
        // The UI used for the query is created in each class. In this section, we are
        // opening a session for both queries and imports. We also establish whether an
        // import (step 1) or export (step 2) is happening.


        public void ExportRecordsToQuickBooks()
        {
            // The shared session is opened first and stays open while the modal form runs. The
            // finally block closes it after the dialog returns, and also after an early return or
            // an exception.
            try
            {
                // If the session cannot start, HasQbSession stays false, and the export helpers
                // that use the shared request will then fail inside their own try blocks.
                TryStartSession();
                // The availability probe opens its own short-lived connection beside the shared
                // one and shows its own error dialog before this method returns.
                if (!HandleIsQuickBooksAvailable()) return;

                // This runs the local SQL query from the stored filters, fills ExportRecordset,
                // and sets nExportRecords, which GetQueryResults reports.
                ExportRecordset = QueryRecordsetForExport(out nExportRecords);


                // The form gets this instance, so it shares the session, the recordset and the row
                // cursor.
                FormQuickBooksExportRecords = new FormQuickBooksExportRecords(this);
                FormQuickBooksExportRecords.ShowDialog();
            }
            catch(Exception e)
            {
                // Exceptions are swallowed here; the finally block still ends the session.
                string emsg = e.Message;
            }
            finally
            {
                // Running teardown on every path means a later TryStartSession does not meet a
                // session left open.
                TryEndQbSession();
            }
        }


        // ----------------------


        public void ImportRecordsFromQuickBooks()
        {
            try
            {
                // Same session pattern as the export flow: start, probe, run the modal form, then
                // end the session in finally.
                TryStartSession();
                if (!HandleIsQuickBooksAvailable()) return;

                string s = "";
                int i = 0;
                // Fills nImportRecords and ImportCustomerNames from a QuickBooks customer query,
                // using the shared session opened just above; the preview dropdown and the record
                // count read these fields.
                QueryQbCustomerCount(out nImportRecords, out ImportCustomerNames, out s, out i); // result not used yet here

                // The import form is shown after the query, so the preview it displays reflects
                // the count just taken.
                FormQuickBooksImportRecords = new FormQuickBooksImportRecords(this);
                FormQuickBooksImportRecords.ShowDialog();
            }
            catch (Exception e)
            {
                string emsg = e.Message;
            }
            finally
            {
                TryEndQbSession();
            }
        }

        // ----------------------

        public bool IsImport()
        {
            // The type fields act as the flow markers; nothing else records whether an import or
            // an export is running.
            return ImportType != null;
        }

        public bool IsExport()
        {
            return ExportType != null;
        }

        /// <summary>
        /// Builds the record count text for the query results property. The import count wins if
        /// both types are set.
        /// </summary>
        public string GetQueryResults()
        {
            if (IsImport())
            {
                // The suffix rule gives "1 record" but "0 records" and "5 records".
                string s = nImportRecords.ToString() + " record";
                if (nImportRecords != 1) s += "s";
                return s;
            }
            else if (IsExport())
            {
                string s = nExportRecords.ToString() + " record";
                if (nExportRecords != 1) s+= "s";
                return s;
            }
            return "";
        }

        // ----------------------
        //
        // Individual record export to QB:
        //
        // - in effect, we take the needed record from FenmeNex, then create it in QB
        // - All defaults to plural are treated as a singular exception. For example, for each timelog,
        //   we take the item from FenmeNex, look up the QbCustomer, then check for existence of that
        //   customer in QB. We do this before generating the FenmeNex timelog transaction.
        //

        // ----------------------

        public bool ExportNextRecordToQuickBooks(out string sError, out int HResult)
        {
            // On entry: a QuickBooks session was started by the caller of here, and the caller will stop the session.
            // All QuickBooks FC exceptions are handled here

            sError = "";
            HResult = 0;

            // Switch on the type of recordset
            TaskSet TaskSet = ExportRecordset as TaskSet;
            // The row's type is taken from the runtime type of ExportRecordset, not from
            // ExportType, so the recordset decides which exporter runs.
            if (TaskSet != null)
            {
                return ExportNextTimelogToQuickBooks(TaskSet, out sError, out HResult);
            }

            // An expense recordset is tried only after the time log test fails.
            ExpenseSet ExpenseSet = ExportRecordset as ExpenseSet;
            if (ExpenseSet != null)
            {
                return ExportNextExpenseToQuickBooks(ExpenseSet, out sError, out HResult);
            }

            // Reached only when the recordset is neither a TaskSet nor an ExpenseSet, including
            // when ExportRecordset is null.
            sError = "Record type cannot be exported: " + ExportType.ToString();
            return false;
        }

        /// <summary>
        /// Exports the row at nCurrentRecord as one time tracking transaction. It returns true on
        /// success or an intentional skip, and false with sError otherwise; "Export complete"
        /// signals the end of the rows, not a failure.
        /// </summary>
        public bool ExportNextTimelogToQuickBooks(TaskSet TaskSet, out string sError, out int HResult)
        {
            // On entry: a QuickBooks session was started by the caller of here, and the caller will stop the session.
            // All QuickBooks FC exceptions are handled here

            sError = "";
            HResult = 0;
            bool bHasQbError = false;

            try
            {
                // Each check guards the next one, so the table lookup by sDbTable never runs on a
                // missing table collection.
                if (TaskSet == null ||
                    TaskSet.Tables == null ||
                    TaskSet.Tables.Count == 0 ||
                    TaskSet.Tables[TaskSet.sDbTable] == null)
                {
                    sError = "Time log recordset is empty";
                    return false;
                }

                DataTable dt = TaskSet.Tables[TaskSet.sDbTable];
                // Both limits apply: with nExportRecords 5 and 7 rows, index 5 stops the export
                // even though rows remain; with 3 rows, index 3 stops it as well.
                if (nCurrentRecord >= nExportRecords || nCurrentRecord >= dt.Rows.Count)
                {
                    sError = "Export complete";
                    return false;
                }

                // Get the time log record, selecting from Standard for this export
                DataRow dr = dt.Rows[nCurrentRecord];
                // A null row is reported as a handled error rather than left to throw on the GUID
                // lookup.
                if (dr == null)
                {
                    sError = "No row to export";
                    return false;
                }
                // Only the GUID is taken from the query row; the record is reloaded on its own so
                // the billed flag can be saved on it.
                string sGuid = dr["GUID"].ToString();
                // A null result means the GUID no longer resolves to a time log, so that row is
                // reported instead of exported.
                TaskSet TLS = TaskSet.GetTimelogSet(sGuid, false);
                if (TLS == null)
                {
                    sError = "No time log record to export";
                    return false;
                }

                // All values come from the reloaded record; some are read here but only the ones
                // used below reach QuickBooks.
                string sNotes = TLS.GetNotes();
                string sClient = TLS.GetClientName();
                string sProject = TLS.GetProjectName();
                string sCategory = TLS.GetCategoryName();
                string sEmployee = TLS.GetQbEmployeeName();
                string sClass = TLS.GetQbClassName();
                string sPayrollItem = TLS.GetQbPayrollItem();
                double dClientRate = TLS.GetClientRate();
                bool bBillable = TLS.IsBillable();
                double dDuration = TLS.GetDuration();
                DateTime dtStart = TLS.GetStartDate();
                DateTime dtEnd = TLS.GetEndDate();
                double dServiceRate = TLS.GetCategoryClientRate();
                bool bIncludeQb = TLS.IncludeQbEmployee();

                int nHours = 0;
                int nMinutes = 0;
                int nSeconds = 0;
                // Work time is split into hours, minutes and seconds because the Duration field
                // takes those parts separately.
                TLS.GetActualWorkAsHoursMinutesSeconds(out nHours, out nMinutes, out nSeconds);

                // Placeholder names keep QuickBooks references from being empty. An empty project
                // becomes "No customer", which CheckAddQuickBooksCustomer then finds or creates
                // like any other name.
                if (string.IsNullOrEmpty(sEmployee)) { sEmployee = "No employee"; }
                if (string.IsNullOrEmpty(sProject)) { sProject = "No customer"; }
                if (string.IsNullOrEmpty(sCategory)) { sCategory = "Hours"; }

                // A record excluded from QuickBooks returns success without any request and
                // without being marked billed, so the loop simply moves on.
                if (!bIncludeQb) return true;   // Successfully do bypass

                // For example, a 1.5 hour entry shows its duration as "1.50".
                sCurrentName = dtStart.ToShortDateString() + ", " +
                    dDuration.ToString("F2") + ", " +
                    sEmployee + ", " +
                    sProject;

                // The employee is checked first, because employees are never added automatically
                // and a failure here stops the record before any list entries are created.
                if (!CheckAddQuickBooksEmployee(sEmployee, out sError, out HResult))
                {
                    bHasQbError = true;
                    return false; // exit immediately on error
                }

                // Customer, service item and class are added when missing. Each helper clears the
                // shared request on its normal path, so the time tracking add below is sent alone.
                if (!CheckAddQuickBooksCustomer(sProject, out sError, out HResult))
                {
                    bHasQbError = true;
                    return false; // exit immediately on error
                }

                // The category's client rate becomes the price of a newly created service item; an
                // existing item keeps its own price.
                if (!CheckAddQuickBooksServiceItem(sCategory, dServiceRate, out sError, out HResult))
                {
                    bHasQbError = true;
                    return false; // exit immediately on error
                }

                // An empty class or payroll item makes these helpers return true without a query.
                if (!CheckAddQuickBooksClass(sClass, out sError, out HResult))
                {
                    bHasQbError = true;
                    return false; // exit immediately on error
                }

                // Unlike the other list helpers, a missing payroll item is a hard error, because
                // wage items are not created here.
                if (!CheckAddQuickBooksPayrollItemWage(sPayrollItem, out sError, out HResult))
                {
                    bHasQbError = true;
                    return false; // exit immediately on error
                }

                // The add request goes onto the shared request, which the helpers above have just
                // cleared.
                ITimeTrackingAdd TimeTrackingAdd = MsgSetRequest.AppendTimeTrackingAddRq();
                if (TimeTrackingAdd != null)
                {
                    TimeTrackingAdd.Notes.SetValue(sNotes);
                    TimeTrackingAdd.EntityRef.FullName.SetValue(sEmployee);
                    // Each part is cast to short; this is the form the interop's Duration setter
                    // takes.
                    TimeTrackingAdd.Duration.SetValue((short)nHours, (short)nMinutes, (short)nSeconds, false);
                    TimeTrackingAdd.TxnDate.SetValue(dtStart);
                    TimeTrackingAdd.CustomerRef.FullName.SetValue(sProject);
                    TimeTrackingAdd.ItemServiceRef.FullName.SetValue(sCategory);
                    TimeTrackingAdd.BillableStatus.SetValue(bBillable ? ENBillableStatus.bsBillable : ENBillableStatus.bsNotBillable);

                    // Optional references are set only when present, matching the helpers that
                    // skipped empty names.
                    if(!string.IsNullOrEmpty(sPayrollItem)) TimeTrackingAdd.PayrollItemWageRef.FullName.SetValue(sPayrollItem);
                    if (!string.IsNullOrEmpty(sClass)) TimeTrackingAdd.ClassRef.FullName.SetValue(sClass);
                }

                // HasResponseError inspects only the first response, which is this add, since the
                // request holds a single entry.
                IMsgSetResponse MsgSetResponse = SessionManager.DoRequests(MsgSetRequest);
                // The context label here names the time log export; the record details appended
                // below identify which row failed.
                bHasQbError = HasResponseError(MsgSetResponse, "ExportTimelogsToQuickBooks", ref sError);
                if (bHasQbError)
                {
                    // These lines give the user enough detail to find the failing record in
                    // QuickBooks or locally.
                    sError += "Employee: " + sEmployee + "\r\n";
                    sError += "Start: " + dtStart.ToString() + "\r\n";
                    sError += "Duration: " + dDuration.ToString() + "\r\n";
                    sError += "Project: " + sProject + "\r\n";
                    sError += "Category: " + sCategory + "\r\n";
                    sError += "Billable: " + bBillable.ToString() + "\r\n";
                    sError += "Class: " + sClass + "\r\n";
                    sError += "Payroll Item: " + sPayrollItem + "\r\n";
                }
                // Typical response omget is  <Response statusCode="3140" statusMessage="QuickBooks error message: Main.Name is not unique" statusSeverity="Warn" />
                // Typical response omget is  <Response statusCode="3025" statusMessage="Element TimeTrackingAddRq has more than one child of type BillableStatus" statusSeverity="Error" />

                MsgSetRequest.ClearRequests();

                // Tell the record that its work has been exported to QuickBooks
                if (!bHasQbError)
                {
                    // The local record is marked billed and saved only after QuickBooks accepted
                    // the add, so a failed row keeps its unbilled state.
                    TLS.SetBilledUpdate(true);
                    TLS.Update();
                }
            }
            catch (Exception e)
            {
                // Return error
                HResult = e.HResult;
                // The same hex form is used as in IsQuickBooksAvailable, so HandleErrors can match
                // the HResult or the message text.
                string sHR = string.Format("0x{0:X8}", e.HResult);
                sError = "ExportTimelogsToQuickBooks Exception Error\r\n\r\n" +
                    e.Message + "\r\n" +
                    "HResult: " + sHR + "\r\n\r\n" +
                    e.StackTrace;
                return false;
            }

            // All handled errors exit early. Exit success, if we didn't already specifically call out
            // save data successfully
            if (bHasQbError) return false;
            return true;
        }


        // ----------------------

        public bool ExportNextExpenseToQuickBooks(ExpenseSet ExpenseSet, out string sError, out int HResult)
        {
            // On entry: a QuickBooks session was started by the caller of here, and the caller will stop the session.
            // All QuickBooks FC exceptions are handled here

            sError = "";
            HResult = 0;
            bool bHasQbError = false;

            try
            {
                // Same guards and end condition as the time log exporter, applied to the expense
                // table.
                if (ExpenseSet == null ||
                    ExpenseSet.Tables == null ||
                    ExpenseSet.Tables.Count == 0 ||
                    ExpenseSet.Tables[ExpenseSet.sDbTable] == null)
                {
                    sError = "Expense recordset is empty";
                    return false;
                }

                DataTable dt = ExpenseSet.Tables[ExpenseSet.sDbTable];
                // With nExportRecords 4 and index 4, the result is "Export complete" and false,
                // which the caller treats as the end of the loop.
                if (nCurrentRecord >= nExportRecords || nCurrentRecord >= dt.Rows.Count)
                {
                    sError = "Export complete";
                    return false;
                }

                // Get the specific record, not from shown grid
                DataRow dr = dt.Rows[nCurrentRecord];
                if (dr == null)
                {
                    sError = "No row to export";
                    return false;
                }
                // The GUID reloads a single expense record, which later receives the billed flag.
                string sGuid = dr["GUID"].ToString();
                ExpenseSet ES = ExpenseSet.GetExpenseSet(sGuid, false);
                if (ES == null)
                {
                    sError = "No expense record to export";
                    return false;
                }

                // These values fill the check header and its single expense line.
                string sDescription = ES.GetDescription();
                string sClient = ES.GetClientName();
                string sProject = ES.GetProjectName();
                string sCategory = ES.GetCategoryName();
                string sEmployee = ES.GetQbEmployeeName();
                string sClass = ES.GetQbClassName();
                string sAccount = ES.GetAccountName();
                string sBank = ES.GetBankName();
                string sPayee = ES.GetPayee();
                double dAmount = ES.GetAmount();
                // Two decimals are passed as text through SetAsString; for example, 12.5 becomes
                // "12.50".
                string sAmount = dAmount.ToString("F2");
                bool bBillable = ES.IsBillable();
                DateTime dtPurchased = ES.GetStartDate();
                bool bIncludeQb = ES.IncludeQbEmployee();

                // The same placeholders as for time logs are applied, although only the project
                // name reaches the check below.
                if (string.IsNullOrEmpty(sEmployee)) { sEmployee = "No employee"; }
                if (string.IsNullOrEmpty(sProject)) { sProject = "No customer"; }
                if (string.IsNullOrEmpty(sCategory)) { sCategory = "Hours"; }

                // Expenses excluded from QuickBooks count as success and stay unbilled.
                if (!bIncludeQb) return true;   // Successfully do bypass

                // The amount uses the current culture's currency format for the progress label
                // only.
                sCurrentName = dtPurchased.ToShortDateString() + ", " +
                    dAmount.ToString("C") + ", " +
                    sEmployee + ", " +
                    sProject;

                // The expense uses its own fresh request instead of the shared one and runs no
                // CheckAdd helper. A missing customer, account, bank or payee therefore shows up
                // only as a response error from QuickBooks.
                IMsgSetRequest MsgSetRequestExpense = GetLatestMsgSetRequest(SessionManager);
                MsgSetRequestExpense.Attributes.OnError = ENRqOnError.roeStop;

                // Check
                ICheckAdd CheckAdd = MsgSetRequestExpense.AppendCheckAddRq();
                // The check is written against the bank account, and the payee is set only when
                // one is given.
                if (CheckAdd != null)
                {
                    CheckAdd.TxnDate.SetValue(dtPurchased);
                    if (!string.IsNullOrEmpty(sPayee)) CheckAdd.PayeeEntityRef.FullName.SetValue(sPayee);
                    // The bank name is the account the check is drawn on; the expense line below
                    // carries the expense account.
                    CheckAdd.AccountRef.FullName.SetValue(sBank);
                    CheckAdd.Memo.SetValue(sDescription);
                    // The check is flagged to be printed, so it appears in QuickBooks' queue of
                    // checks to print.
                    CheckAdd.IsToBePrinted.SetValue(true);

                    // Exactly one expense line is added, carrying the whole amount, the customer
                    // and the billable status.
                    IExpenseLineAdd ExpenseLineAdd = CheckAdd.ExpenseLineAddList.Append();
                    if (ExpenseLineAdd != null)
                    {
                        ExpenseLineAdd.Amount.SetAsString(sAmount);
                        ExpenseLineAdd.AccountRef.FullName.SetValue(sAccount);
                        ExpenseLineAdd.CustomerRef.FullName.SetValue(sProject);
                        ExpenseLineAdd.Memo.SetValue(sDescription);
                        ExpenseLineAdd.BillableStatus.SetValue(bBillable ? ENBillableStatus.bsBillable : ENBillableStatus.bsNotBillable);

                        if (!string.IsNullOrEmpty(sClass)) ExpenseLineAdd.ClassRef.FullName.SetValue(sClass);
                    }
                }

                // Only the first response is inspected, which is this single check add.
                IMsgSetResponse MsgSetResponseExpense = SessionManager.DoRequests(MsgSetRequestExpense);
                bHasQbError = HasResponseError(MsgSetResponseExpense, "ExportNextExpenseToQuickBooks", ref sError);
                if (bHasQbError)
                {
                    sError += "Employee: " + sEmployee + "\r\n";
                    sError += "Start: " + dtPurchased.ToString() + "\r\n";
                    sError += "Amount: " + dAmount.ToString() + "\r\n";
                    sError += "Project: " + sProject + "\r\n";
                    sError += "Category: " + sCategory + "\r\n";
                    sError += "Billable: " + bBillable.ToString() + "\r\n";
                    sError += "Account: " + sAccount + "\r\n";
                    sError += "Bank: " + sBank + "\r\n";
                    sError += "Class: " + sClass + "\r\n";
                    sError += "Payee: " + sPayee + "\r\n";
                }
                // Typical response omget is  <Response statusCode="3140" statusMessage="QuickBooks error message: Main.Name is not unique" statusSeverity="Warn" />
                // Typical response omget is  <Response statusCode="3025" statusMessage="Element TimeTrackingAddRq has more than one child of type BillableStatus" statusSeverity="Error" />

                MsgSetRequestExpense.ClearRequests();

                // Tell the record that its work has been exported to QuickBooks
                if (!bHasQbError)
                {
                    // The local expense is marked billed only after the check was accepted, so a
                    // failed expense stays unbilled.
                    ES.SetBilledUpdate(true);
                    ES.Update();
                }
            }
            catch (Exception e)
            {
                // Return error
                HResult = e.HResult;
                string sHR = string.Format("0x{0:X8}", e.HResult);
                // The exception text names the time log exporter, but HResult and the stack trace
                // identify the actual failure.
                sError = "ExportTimelogsToQuickBooks Exception Error\r\n\r\n" +
                    e.Message + "\r\n" +
                    "HResult: " + sHR + "\r\n\r\n" +
                    e.StackTrace;
                return false;
            }

            // All handled errors exit early. Exit success, if we didn't already specifically call out
            // save data successfully
            if (bHasQbError) return false;
            return true;
        }

        // ----------------------

        public bool CheckAddQuickBooksCustomer(string sCustomer, out string sError, out int HResult)
        {
            sError = "";
            HResult = 0;

            bool bHasQbError = false;
            bool bHasCustomer = false;

            // An empty name needs no customer, so success is returned without touching the
            // session.
            if (string.IsNullOrEmpty(sCustomer)) return true;

            try
            {
                // Unlike the other helpers, this lookup matches the exact full name through
                // FullNameList rather than a "contains" filter.
                ICustomerQuery CustomerQuery = MsgSetRequest.AppendCustomerQueryRq();
                CustomerQuery.ORCustomerListQuery.FullNameList.Add(sCustomer);

                IMsgSetResponse MsgSetResponse = SessionManager.DoRequests(MsgSetRequest);
                // The lookup error text is kept only until a match is found; a match clears it.
                bHasQbError = HasResponseError(MsgSetResponse, "CheckAddQuickBooksCustomer 1", ref sError);
                if (bHasQbError) sError += "Customer: " + sCustomer + "\r\n";

                if (MsgSetResponse != null && MsgSetResponse.ResponseList != null && MsgSetResponse.ResponseList.Count > 0 && MsgSetResponse.ResponseList.GetAt(0) != null)
                {
                    ICustomerRetList CustomerRetList = MsgSetResponse.ResponseList.GetAt(0).Detail as ICustomerRetList;
                    // Any non-empty result list counts as found; the first entry is read, but only
                    // the fact of a match is used.
                    if (CustomerRetList != null && CustomerRetList.Count > 0)
                    {
                        // In practice, count appears to be 1 if we found one, and zero if we did not.
                        ICustomerRet CustomerRet = CustomerRetList.GetAt(0);

                        // We found a matching customer. It does not matter which one because all we need
                        // is a name to export each record.
                        sError = "";
                        bHasCustomer = true;
                    }
                }

                // When no match exists, bHasQbError and sError are replaced by the add's result,
                // so a lookup with a non-zero status does not by itself fail the method.
                if (!bHasCustomer)
                {
                    sError = "";
                    // The lookup is cleared first, so the add request is sent alone.
                    MsgSetRequest.ClearRequests();
                    ICustomerAdd CustomerAdd = MsgSetRequest.AppendCustomerAddRq();
                    // The new customer gets only a name, which is all the time tracking and check
                    // references use.
                    CustomerAdd.Name.SetValue(sCustomer);
                    MsgSetResponse = SessionManager.DoRequests(MsgSetRequest);
                    bHasQbError = HasResponseError(MsgSetResponse, "CheckAddQuickBooksCustomer 2", ref sError);
                }

                // Clearing on exit hands the next helper an empty shared request.
                MsgSetRequest.ClearRequests();
            }
            catch (Exception e)
            {
                // Return error
                HResult = e.HResult;
                string sHR = string.Format("0x{0:X8}", e.HResult);
                sError = "CheckAddQuickBooksCustomer Exception Error\r\n\r\n" +
                    e.Message + "\r\nHResult: " + sHR + "\r\nCustomer: " + sCustomer + "\r\n\r\n" +
                    e.StackTrace;
                return false;
            }

            // All handled errors exit early. Exit success, if we didn't already specifically call out
            // save data successfully
            if (bHasQbError) return false;
            return true;
        }

        // ----------------------

        public bool CheckAddQuickBooksServiceItem(string sServiceItem, double dPrice, out string sError, out int HResult)
        {
            sError = "";
            HResult = 0;

            bool bHasQbError = false;
            bool bHasServiceItem = false;

            // Empty categories need no item and return success without a query.
            if (string.IsNullOrEmpty(sServiceItem)) return true;

            try
            {
                IItemServiceQuery ItemServiceQuery = MsgSetRequest.AppendItemServiceQueryRq();
                // The match is "contains", so a category named "Hours" is also satisfied by an
                // existing item such as "Overtime Hours", and no new item is added.
                ItemServiceQuery.ORListQueryWithOwnerIDAndClass.ListWithClassFilter.ORNameFilter.NameFilter.MatchCriterion.SetValue(ENMatchCriterion.mcContains);
                ItemServiceQuery.ORListQueryWithOwnerIDAndClass.ListWithClassFilter.ORNameFilter.NameFilter.Name.SetValue(sServiceItem);

                IMsgSetResponse MsgSetResponse = SessionManager.DoRequests(MsgSetRequest);
                bHasQbError = HasResponseError(MsgSetResponse, "CheckAddQuickBooksServiceItem 1", ref sError);
                if (bHasQbError) sError += "Service Item: " + sServiceItem + "\r\n";

                if (MsgSetResponse != null && MsgSetResponse.ResponseList != null && MsgSetResponse.ResponseList.Count > 0 && MsgSetResponse.ResponseList.GetAt(0) != null)
                {
                    IItemServiceRetList ItemServiceRetList = MsgSetResponse.ResponseList.GetAt(0).Detail as IItemServiceRetList;
                    if (ItemServiceRetList != null && ItemServiceRetList.Count > 0)
                    {
                        // In practice, count appears to be 1 if we found one, and zero if we did not.
                        IItemServiceRet ItemServiceRet = ItemServiceRetList.GetAt(0);

                        // We found a service item
                        sError = "";
                        bHasServiceItem = true;
                    }
                }

                // A new service item needs an income account, so that account is ensured first.
                if (!bHasServiceItem)
                {
                    sError = "";
                    MsgSetRequest.ClearRequests();
                    // The account name is fixed, and the new item posts its sales there.
                    string sAccount = "Service Income";
                    if (CheckAddQuickBooksAccount(sAccount, out sError, out HResult))
                    {
                        MsgSetRequest.ClearRequests();
                        // The account helper leaves the request cleared, and clearing it again
                        // here makes the add run alone even if that helper exited early.
                        IItemServiceAdd ItemServiceAdd = MsgSetRequest.AppendItemServiceAddRq();
                        ItemServiceAdd.Name.SetValue(sServiceItem);
                        ItemServiceAdd.ORSalesPurchase.SalesOrPurchase.AccountRef.FullName.SetValue(sAccount);
                        // The price is the category rate passed in by the time log exporter.
                        ItemServiceAdd.ORSalesPurchase.SalesOrPurchase.ORPrice.Price.SetValue(dPrice);
                        ItemServiceAdd.ORSalesPurchase.SalesOrPurchase.Desc.SetValue("FenmeNex category");
                        ItemServiceAdd.IsActive.SetValue(true);

                        MsgSetResponse = SessionManager.DoRequests(MsgSetRequest);
                        bHasQbError = HasResponseError(MsgSetResponse, "CheckAddQuickBooksServiceItem 2", ref sError);
                    }
                }

                // The shared request is left empty for the next helper.
                MsgSetRequest.ClearRequests();
            }
            catch (Exception e)
            {
                // Return error
                HResult = e.HResult;
                string sHR = string.Format("0x{0:X8}", e.HResult);
                sError = "CheckAddQuickBooksServiceItem Exception Error\r\n\r\n" +
                    e.Message + "\r\n" +
                    "HResult: " + sHR + "\r\n" +
                    "Service item: " + sServiceItem + "\r\n\r\n" +
                    e.StackTrace;
                return false;
            }

            // All handled errors exit early. Exit success, if we didn't already specifically call out
            // save data successfully
            if (bHasQbError) return false;
            return true;
        }

        // ----------------------

        public bool CheckAddQuickBooksEmployee(string sEmployee, out string sError, out int HResult)
        {
            sError = "";
            HResult = 0;

            bool bHasQbError = false;
            bool bHasEmployee = false;

            // An empty employee returns success, but the time log exporter never passes one
            // because it substitutes "No employee".
            if (string.IsNullOrEmpty(sEmployee)) return true;

            try
            {
                // The "contains" match lets a stored name such as "Lee" match any employee whose
                // name includes "Lee".
                IEmployeeQuery EmployeeQuery = MsgSetRequest.AppendEmployeeQueryRq();
                EmployeeQuery.ORListQuery.ListFilter.ORNameFilter.NameFilter.MatchCriterion.SetValue(ENMatchCriterion.mcContains);
                EmployeeQuery.ORListQuery.ListFilter.ORNameFilter.NameFilter.Name.SetValue(sEmployee);

                IMsgSetResponse MsgSetResponse = SessionManager.DoRequests(MsgSetRequest);
                bHasQbError = HasResponseError(MsgSetResponse, "CheckAddQuickBooksEmployee 1", ref sError);
                if (bHasQbError) sError += "Employee: " + sEmployee + "\r\n";

                if (MsgSetResponse != null && MsgSetResponse.ResponseList != null && MsgSetResponse.ResponseList.Count > 0 && MsgSetResponse.ResponseList.GetAt(0) != null)
                {
                    IEmployeeRetList EmployeeRetList = MsgSetResponse.ResponseList.GetAt(0).Detail as IEmployeeRetList;
                    if (EmployeeRetList != null && EmployeeRetList.Count > 0)
                    {
                        // In practice, count appears to be 1 if we found one, and zero if we did not.
                        IEmployeeRet EmployeeRet = EmployeeRetList.GetAt(0);

                        // We found a matching employee. It does not matter which one because all we need
                        // is a name to export each record.
                        sError = "";
                        bHasEmployee = true;
                    }
                }

                // Employees are never added here; when none matches, sError carries instructions
                // for adding the employee manually or changing the user's settings.
                if (!bHasEmployee)
                {
                    sError = "You must manually create this employee in QuickBooks to proceed.\r\n\r\n" +
                        sEmployee + "\r\n\r\n" +
                        sEmployee + " created at least one FenmeNex record, which cannot be exported because that employee is not in QuickBooks. " +
                        "A QuickBooks admin must create this employee to proceed.\r\n\r\n" +
                        "Also, you can enter alternate QuickBooks employee names into FenmeNex. " +
                        "You can also choose whether to send time to QuickBooks for each user in FenmeNex. See User records in FenmeNex for these options.";
                }

                // The shared request is cleared on the normal path in every CheckAdd helper.
                MsgSetRequest.ClearRequests();
            }
            catch (Exception e)
            {
                // Return error
                HResult = e.HResult;
                string sHR = string.Format("0x{0:X8}", e.HResult);
                sError = "CheckAddQuickBooksEmployee Exception Error\r\n\r\n" +
                    e.Message + "\r\nHResult: " + sHR + "\r\nEmployee: " + sEmployee + "\r\n\r\n" +
                    e.StackTrace;
                return false;
            }

            // All handled errors exit early. Exit success, if we didn't already specifically call out
            // save data successfully
            if (bHasQbError) return false;
            return true;
        }

        // ----------------------

        public bool CheckAddQuickBooksClass(string sClass, out string sError, out int HResult)
        {
            sError = "";
            HResult = 0;

            bool bHasQbError = false;
            bool bHasClass = false;

            // An empty class is optional on time tracking, so success is returned without a query.
            if (string.IsNullOrEmpty(sClass)) return true;

            try
            {
                // Classes are matched by "contains", like employees and service items.
                IClassQuery ClassQuery = MsgSetRequest.AppendClassQueryRq();
                ClassQuery.ORListQuery.ListFilter.ORNameFilter.NameFilter.MatchCriterion.SetValue(ENMatchCriterion.mcContains);
                ClassQuery.ORListQuery.ListFilter.ORNameFilter.NameFilter.Name.SetValue(sClass);

                IMsgSetResponse MsgSetResponse = SessionManager.DoRequests(MsgSetRequest);
                bHasQbError = HasResponseError(MsgSetResponse, "CheckAddQuickBooksClass 1", ref sError);
                if (bHasQbError) sError += "Class: " + sClass + "\r\n";

                if (MsgSetResponse != null && MsgSetResponse.ResponseList != null && MsgSetResponse.ResponseList.Count > 0 && MsgSetResponse.ResponseList.GetAt(0) != null)
                {
                    IClassRetList ClassRetList = MsgSetResponse.ResponseList.GetAt(0).Detail as IClassRetList;
                    if (ClassRetList != null && ClassRetList.Count > 0)
                    {
                        // In practice, count appears to be 1 if we found one, and zero if we did not.
                        IClassRet ClassRet = ClassRetList.GetAt(0);

                        // We found a matching class. It does not matter which one because all we need
                        // is a name to export each record.
                        sError = "";
                        bHasClass = true;
                    }
                }

                // Missing classes are created with only a name; the add result replaces the lookup
                // result.
                if (!bHasClass)
                {
                    sError = "";
                    MsgSetRequest.ClearRequests();
                    IClassAdd ClassAdd = MsgSetRequest.AppendClassAddRq();
                    ClassAdd.Name.SetValue(sClass);
                    MsgSetResponse = SessionManager.DoRequests(MsgSetRequest);
                    bHasQbError = HasResponseError(MsgSetResponse, "CheckAddQuickBooksClass 2", ref sError);
                }

                MsgSetRequest.ClearRequests();
            }
            catch (Exception e)
            {
                // Return error
                HResult = e.HResult;
                string sHR = string.Format("0x{0:X8}", e.HResult);
                sError = "CheckAddQuickBooksClass Exception Error\r\n\r\n" +
                    e.Message + "\r\nHResult: " + sHR + "\r\nClass: " + sClass + "\r\n\r\n" +
                    e.StackTrace;
                return false;
            }

            // All handled errors exit early. Exit success, if we didn't already specifically call out
            // save data successfully
            if (bHasQbError) return false;
            return true;
        }

        // ----------------------

        public bool CheckAddQuickBooksPayrollItemWage(string sPayrollItem, out string sError, out int HResult)
        {
            sError = "";
            HResult = 0;

            bool bHasQbError = false;
            bool bHasWageItem = false;

            // An empty payroll item is optional, so success is returned without a query.
            if (string.IsNullOrEmpty(sPayrollItem)) return true;

            try
            {
                // Wage items are matched by "contains" on the name.
                IPayrollItemWageQuery PayrollItemWageQuery = MsgSetRequest.AppendPayrollItemWageQueryRq();
                PayrollItemWageQuery.ORListQuery.ListFilter.ORNameFilter.NameFilter.MatchCriterion.SetValue(ENMatchCriterion.mcContains);
                PayrollItemWageQuery.ORListQuery.ListFilter.ORNameFilter.NameFilter.Name.SetValue(sPayrollItem);

                IMsgSetResponse MsgSetResponse = SessionManager.DoRequests(MsgSetRequest);
                bHasQbError = HasResponseError(MsgSetResponse, "CheckAddQuickBooksPayrollItem 1", ref sError);
                if (bHasQbError) sError += "Payroll Item: " + sPayrollItem + "\r\n";

                if (MsgSetResponse != null && MsgSetResponse.ResponseList != null && MsgSetResponse.ResponseList.Count > 0 && MsgSetResponse.ResponseList.GetAt(0) != null)
                {
                    IPayrollItemWageRetList PayrollItemWageRetList = MsgSetResponse.ResponseList.GetAt(0).Detail as IPayrollItemWageRetList;
                    if (PayrollItemWageRetList != null && PayrollItemWageRetList.Count > 0)
                    {
                        // In practice, count appears to be 1 if we found one, and zero if we did not.
                        IPayrollItemWageRet PayrollItemWageRet = PayrollItemWageRetList.GetAt(0);

                        // We found a matching wage item. It does not matter which one because all we need
                        // is a name to export each record.
                        sError = "";
                        bHasWageItem = true;
                    }
                }

                // There is no add request for wage items; a missing one sets the error flag, so
                // the time log exporter stops before sending its transaction.
                if (!bHasWageItem)
                {
                    sError = "You must manually add the payroll item before exporting.\r\n\r\n" +
                        sPayrollItem + "\r\n\r\n" +
                        "This payroll item is associated with a time log in FenmeNex. If you wish to use payroll items, you must ensure they exist in QuickBooks before exporting from FenmeNex.";
                    // Setting the flag here makes the method return false after the request is
                    // cleared.
                    bHasQbError = true;
                }

                MsgSetRequest.ClearRequests();
            }
            catch (Exception e)
            {
                // Return error
                HResult = e.HResult;
                string sHR = string.Format("0x{0:X8}", e.HResult);
                sError = "CheckAddQuickBooksPayrollItemWage Exception Error\r\n\r\n" +
                    e.Message + "\r\n" +
                    "HResult: " + sHR + "\r\n" +
                    "Payroll item: " + sPayrollItem + "\r\n\r\n" +
                    e.StackTrace;
                return false;
            }

            // All handled errors exit early. Exit success, if we didn't already specifically call out
            // save data successfully
            if (bHasQbError) return false;
            return true;
        }

        // ----------------------

        public bool CheckAddQuickBooksAccount(string sAccount, out string sError, out int HResult)
        {
            sError = "";
            HResult = 0;

            bool bHasQbError = false;
            bool bHasAccount = false;

            // Empty account names return success; the only caller shown passes a fixed name.
            if (string.IsNullOrEmpty(sAccount)) return true;

            try
            {
                // Accounts are matched by "contains", so an account name that includes "Service
                // Income" also counts as found.
                IAccountQuery AccountQuery = MsgSetRequest.AppendAccountQueryRq();
                AccountQuery.ORAccountListQuery.AccountListFilter.ORNameFilter.NameFilter.MatchCriterion.SetValue(ENMatchCriterion.mcContains);
                AccountQuery.ORAccountListQuery.AccountListFilter.ORNameFilter.NameFilter.Name.SetValue(sAccount);

                IMsgSetResponse MsgSetResponse = SessionManager.DoRequests(MsgSetRequest);
                bHasQbError = HasResponseError(MsgSetResponse, "CheckAddQuickBooksAccount 1", ref sError);
                if (bHasQbError) sError += "Account: " + sAccount + "\r\n";

                if (MsgSetResponse != null && MsgSetResponse.ResponseList != null && MsgSetResponse.ResponseList.Count > 0 && MsgSetResponse.ResponseList.GetAt(0) != null)
                {
                    IAccountRetList AccountRetList = MsgSetResponse.ResponseList.GetAt(0).Detail as IAccountRetList;
                    if (AccountRetList != null && AccountRetList.Count > 0)
                    {
                        // In practice, count appears to be 1 if we found one, and zero if we did not.
                        IAccountRet AccountRet = AccountRetList.GetAt(0);

                        // We found a matching account. It does not matter which one because all we need
                        // is a name to export each record.
                        sError = "";
                        bHasAccount = true;
                    }
                }

                // As in the other creating helpers, a missing account is added with only a name,
                // and the add's result decides success.
                if (!bHasAccount)
                {
                    sError = "";
                    MsgSetRequest.ClearRequests();
                    IAccountAdd AccountAdd = MsgSetRequest.AppendAccountAddRq();
                    AccountAdd.Name.SetValue(sAccount);
                    MsgSetResponse = SessionManager.DoRequests(MsgSetRequest);
                    bHasQbError = HasResponseError(MsgSetResponse, "CheckAddQuickBooksAccount 2", ref sError);
                }

                MsgSetRequest.ClearRequests();
            }
            catch (Exception e)
            {
                // Return error
                HResult = e.HResult;
                string sHR = string.Format("0x{0:X8}", e.HResult);
                sError = "CheckAddQuickBooksAccount Exception Error\r\n\r\n" +
                    e.Message + "\r\nHResult: " + sHR + "\r\nAccount: " + sAccount + "\r\n\r\n" +
                    e.StackTrace;
                return false;
            }

            // All handled errors exit early. Exit success, if we didn't already specifically call out
            // save data successfully
            if (bHasQbError) return false;
            return true;
        }


        // ----------------------

        public bool HasResponseError(IMsgSetResponse MsgSetResponse, string sContext, ref string sError)
        {
            // Only the first response in the set is checked, which matches how every caller sends
            // exactly one request at a time.
            if (MsgSetResponse != null &&
                MsgSetResponse.ResponseList != null &&
                MsgSetResponse.ResponseList.Count > 0 &&
                MsgSetResponse.ResponseList.GetAt(0) != null)
            {
                // Zero is OK. Less than zero is warning. >= 1000 is error
                IResponse Response = MsgSetResponse.ResponseList.GetAt(0);
                // Any non-zero status counts as an error, so warnings with negative codes also
                // return true and stop the caller.
                if (Response.StatusCode != 0)
                {
                    try
                    {
                        sError += sContext += ":\r\n\r\n";
                        sError += "Status code: " + Response.StatusCode.ToString() + "\r\n";
                        sError += "Message: " + Response.StatusMessage + "\r\n";
                        sError += "Severity: " + Response.StatusSeverity + "\r\n";
                    }
                    catch(Exception e)
                    {
                        // For reasons I do not understand, this may throw an exception because
                        // the status message is empty when run from here.
                        if (Response.StatusCode == 3310)
                        {
                            // This fallback text is used only when reading the status fields
                            // throws for status code 3310; other codes keep whatever lines were
                            // already appended.
                            sError += "Message: Failed to save the Time Tracking transaction.\r\n\r\n"
                                + "The employee provided in the TimeTrackingAdd request has the checkbox “Use time data to create paychecks” set to the unknown state. "
                                + "A QuickBooks admin must check this checkbox either on or off. Choose Edit Employee, Payroll Info for this option.\r\n";
                            sError += "Severity: Error\r\n";
                        }

                        string emsg = e.Message;
                    }
                    // True is returned even when formatting the details failed, because the
                    // non-zero status code alone decides the outcome.
                    return true;
                }
            }
            return false; // no error
        }

        // ----------------------

        public string BuildExportRecordsWhereClause()
        {
            // Get a recordset of the right type. This does not instantiate a QB connection.
            BaseDataSet BaseDataSet = ExportRecordset;
            // The recordset is needed only for its BuildWhereClause; creating one here does not
            // open a QuickBooks connection.
            if (BaseDataSet == null) BaseDataSet = CreateRecordsetForExport();
            if (BaseDataSet == null) return "";

            // Popup properties override the general default characteristics of the recordset
            BaseDisplayOptions BaseDisplayOptions = new BaseDisplayOptions(Program.GlobalVars);

            // User. NOTE: This is the FenmeNex user. There is also a separate QuickBooks User.
            string sUser = "";
            // The stored user comes back as a TreeListItem whose Value is the ID, or an empty
            // string for "All users", so an empty filter value means no user restriction.
            TreeListItem tliUser = GetPropertyObjectValue("User_Property") as TreeListItem;
            if (tliUser != null && tliUser.Value != null) sUser = tliUser.Value.ToString();
            BaseDisplayOptions.SetFilterValue("Users", sUser);

            // Customer. NOTE: This is the FenmeNex customer/client.
            string sClient = "";
            TreeListItem tliClient = GetPropertyObjectValue("Client_Property") as TreeListItem;
            if (tliClient != null && tliClient.Value != null) sClient = tliClient.Value.ToString();
            BaseDisplayOptions.SetFilterValue("Clients", sClient);

            // Date range
            DateTime dtStart = (DateTime)GetPropertyObjectValue("StartDate_Property");
            DateTime dtEnd = (DateTime)GetPropertyObjectValue("EndDate_Property");
            // Stored dates before 1970 count as unset. Start then becomes 30 days before today and
            // end becomes tomorrow, so today's records are included.
            if (dtStart.Year < 1970)
            {
                dtStart = DateTime.Now.Date.AddDays(-30.0);
            }
            if (dtEnd.Year < 1970)
            {
                dtEnd = DateTime.Now.Date.AddDays(1.0);
            }
            // A reversed range is reduced to one day: with a start on day 10 and an end on day 5,
            // the end moves to day 11.
            if (dtEnd < dtStart)
            {
                dtEnd = dtStart.Date.AddDays(1.0);
            }
            // The range is passed as two short date strings joined by " ~ " under the "Date range"
            // filter.
            string sDates = dtStart.Date.ToShortDateString() + " ~ " + dtEnd.Date.ToShortDateString();
            BaseDisplayOptions.SetFilterValue("Date range", sDates);

            // Billable flag
            bool bBilled = cysafen.Globals.StringToBool(GetPropertyObjectValue("Billed_Property"));
            // The stored billed flag selects between the two billable filter labels; the default
            // false gives "Billable, unbilled".
            BaseDisplayOptions.SetFilterValue("Billing", bBilled ? "Billable, billed" : "Billable, unbilled");

            // Build the where clause
            return BaseDataSet.BuildWhereClause(BaseDisplayOptions);
        }

        /// <summary>
        /// Builds a text filter for customers from the stored import choices.
        /// </summary>
        public string BuildImportCustomersWhereClause()
        {
            string sQuery = "";
            bool bActive = cysafen.Globals.StringToBool(GetPropertyObjectValue("Active_Property"));
            // The active clause is always present, so the later " AND " checks always find a
            // non-empty query.
            sQuery += "active = " + (bActive ? "true" : "false");
            DateTime dtCreated = cysafen.Globals.StringToDateTime(GetPropertyObjectValue("CreatedAfter_Property"));
            // A default DateTime has year 1, so an unset date skips this clause.
            if (dtCreated.Year > 1970)
            {
                if (!string.IsNullOrEmpty(sQuery)) sQuery += " AND ";
                // Month and day are zero padded, so March 5 becomes "-03-05" after the year.
                sQuery += "MetaData.CreateTime > '" + dtCreated.Year.ToString() + "-" + dtCreated.Month.ToString("D2") + "-" + dtCreated.Day.ToString("D2") + "'";
            }
            DateTime dtUpdated = cysafen.Globals.StringToDateTime(GetPropertyObjectValue("UpdatedAfter_Property"));
            if (dtUpdated.Year > 1970)
            {
                if (!string.IsNullOrEmpty(sQuery)) sQuery += " AND ";
                sQuery += "MetaData.LastUpdatedTime > '" + dtUpdated.Year.ToString() + "-" + dtUpdated.Month.ToString("D2") + "-" + dtUpdated.Day.ToString("D2") + "'";
            }
            return sQuery;
        }

        /// <summary>
        /// Runs a customer query on the shared session and returns the count together with the
        /// distinct full names. It needs an open session, so TryStartSession must come first.
        /// </summary>
        public bool QueryQbCustomerCount(out int nCustomers, out List<string> Names, out string sError, out int HResult)
        {
            nCustomers = 0;
            Names = new List<string>();
            HResult = 0;

            sError = "";

            // Without the shared session, nothing is sent and false comes back with a message.
            if (!HasQbSession())
            {
                sError = "QB session could not be established";
                return false;
            }

            try
            {
                // The query is appended to the shared request that TryStartSession created.
                ICustomerQuery CustomerQuery = MsgSetRequest.AppendCustomerQueryRq();
                bool Active = cysafen.Globals.StringToBool(GetPropertyObjectValue("Active_Property"));
                DateTime dtCreatedAfter = cysafen.Globals.StringToDateTime(GetPropertyObjectValue("CreatedAfter_Property"));
                DateTime dtUpdatedAfter = cysafen.Globals.StringToDateTime(GetPropertyObjectValue("UpdatedAfter_Property"));
                // The stored active flag picks active-only or inactive-only customers, never both.
                CustomerQuery.ORCustomerListQuery.CustomerListFilter.ActiveStatus.SetValue(Active ? ENActiveStatus.asActiveOnly : ENActiveStatus.asInactiveOnly);
                // Dates whose year is 1970 or earlier, including the default DateTime, add no
                // modified-date filter.
                if (dtCreatedAfter.Year > 1970)
                {
                    CustomerQuery.ORCustomerListQuery.CustomerListFilter.FromModifiedDate.SetValue(dtCreatedAfter, false);
                }
                if (dtUpdatedAfter.Year > 1970)
                {
                    CustomerQuery.ORCustomerListQuery.CustomerListFilter.FromModifiedDate.SetValue(dtUpdatedAfter, false);
                }

                // HasResponseError inspects only the first response; the loop below walks all
                // responses but keeps only customer query results.
                IMsgSetResponse MsgSetResponse = SessionManager.DoRequests(MsgSetRequest);
                bool bHasError = HasResponseError(MsgSetResponse, "QueryCustomerCount 1", ref sError);

                // Results are read only when no error was reported, so a failed query returns zero
                // customers.
                if (MsgSetResponse != null && !bHasError)
                {
                    // This is an array of one object, a query, so the Response count is 1.
                    IResponseList RespList = MsgSetResponse.ResponseList;
                    if (RespList != null)
                    {
                        for (int i = 0; i < RespList.Count; i++)
                        {
                            IResponse Response = RespList.GetAt(i);
                            // Non-negative status codes with a detail object are read; the type
                            // check makes the cast below safe.
                            if (Response.StatusCode >= 0 && Response.Detail != null)
                            {
                                if (Response.Type.GetValue() == ENResponseType.rtCustomerQueryRs)
                                {
                                    // Get the query result
                                    ICustomerRetList CustomerRetList = (ICustomerRetList)Response.Detail;
                                    if (CustomerRetList != null)
                                    {
                                        // The count is the raw list size, while Names holds
                                        // distinct full names, so Names.Count can be smaller than
                                        // nCustomers.
                                        nCustomers = CustomerRetList.Count;

                                        // Load some customers. We cannot avoid this, for a query, and can only
                                        // hope that we are not loading lots of data. This is only retrieved up
                                        // to the UI where we only display about 10. It should be a list type that
                                        // does not include all the extra customer details in QuickBooks.
                                        for (int j = 0; j < CustomerRetList.Count; j++)
                                        {
                                            ICustomerRet CustomerRet = CustomerRetList.GetAt(j);
                                            if(CustomerRet != null)
                                            {
                                                string sCustomer = CustomerRet.FullName.GetValue();
                                                // IndexOf is a linear search, so each name added
                                                // costs a scan of the list so far.
                                                if(Names.IndexOf(sCustomer) < 0)
                                                {
                                                    Names.Add(sCustomer);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Fail if any exception occurred. Result must be checked for success.
                if (bHasError) return false;
                return true;
            }
            catch (Exception e)
            {
                // Return error
                HResult = e.HResult;
                string sHR = string.Format("0x{0:X8}", e.HResult);
                sError = "QueryCustomerCount Exception Error\r\n\r\n" +
                    e.Message + "\r\n" +
                    "HResult: " + sHR + "\r\n\r\n" +
                    e.StackTrace;
                return false;
            }
        }

        // ----------------------
        //
        // Query for records to export: UI starts this, and this class retains the result.
        // UI display refers to us for property list, query button counts, and export refers to us further.
        //

        public BaseDataSet CreateRecordsetForExport()
        {
            // Without an export type there is no recordset to build, and callers receive null.
            if (ExportType == null) return null;
            return cysafen.Globals.CreateObjectFromTypeWithGlobalVars(ExportType.ToString(), Program.GlobalVars) as BaseDataSet;
        }

        /// <summary>
        /// Builds or reuses ExportRecordset, runs the SQL from the stored filters, and reports the
        /// row count.
        /// </summary>
        public BaseDataSet QueryRecordsetForExport(out int nRecords)
        {
            nRecords = 0;

            // Don't recreate in case application already has one set. It's also created in the
            // query flow in the UI to show preview, which is another execution path. :-(
            if (ExportRecordset == null) ExportRecordset = CreateRecordsetForExport();
            if (ExportRecordset == null) return null;

            // Build the query from the user's filter choices in the UI
            string sJoins = ExportRecordset.BuildFromClause("", null);
            string sWhere = BuildExportRecordsWhereClause();
            // The SQL has the shape SELECT * followed by the from clause, then WHERE and the built
            // condition, each on its own line.
            sExportSql = "SELECT *\r\n    " + sJoins + "\r\n    WHERE\r\n    " + sWhere;
            ExportRecordset.QuerySql(sExportSql);

            // Return the number of records including the UI
            nRecords = ExportRecordset.GetNumRecords();
            return ExportRecordset;
        }

        // ----------------------

        public MenuCmdItem CreateNewWindowMenuItem()
        {
            // Null signals that there is nothing to show; NewTabCallbackFunction turns that into a
            // message box.
            if (ExportRecordset == null || ExportRecordset.GetNumRecords() == 0) return null;

            MenuCmdItem MenuCmdItem = new MenuCmdItem("New Window: Time logs, last 30 days", "", null, null, null, null);

            // This is what we use to get a new tab on the grid
            NewWindowInfo info = new NewWindowInfo();

            RecordsetGridDisplayOptions GridDisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            // The filter label carries the count, for example "Specific records (12)" for twelve
            // rows.
            GridDisplayOptions.SetSpecialPurposeFilter("Specific records (" + this.ExportRecordset.GetNumRecords().ToString() + ")");

            // A new upper-case GUID makes each opened tab's key unique, so repeated clicks open
            // separate tabs.
            string sGuidTab = Guid.NewGuid().ToString().ToUpper();
            info.Recordset = new TaskSet(Program.GlobalVars);
            info.DisplayOptionsOptions = GridDisplayOptions;
            info.sTitle = "Time logs";
            info.ContentType = BaseDataSet.CONTENTTYPE.GRIDWINDOW;
            info.sContentDescription = BaseDataSet.CONTENTTYPE.SPECIFICRECORDSGRID.ToString() + "-" + sGuidTab;

            MenuCmdItem.NewWindowInfo = info;
            MenuCmdItem.TargetRecordset = this.ExportRecordset;
            MenuCmdItem.SenderRecordset = this.ExportRecordset;

            // Creates a grid recordset grid, at this special recordset filter
            string sKey = BaseDataSet.CONTENTTYPE.SPECIFICRECORDSGRID.ToString() + "-" + sGuidTab;
            // The grid opens right here as a side effect; the returned menu item describes the
            // same window.
            Form1.MainForm.AddNewGridViewToDock(this.ExportRecordset, GridDisplayOptions, "QuickBooks Export", sKey);

            return MenuCmdItem;
        }

        /// <summary>
        /// Supplies the preview dropdown: export rows for an export, or up to 20 customer names for
        /// an import.
        /// </summary>
        public TypeConverter.StandardValuesCollection GetPreviewGetListChoices()
        {
            // Export takes precedence when both types are set and a recordset exists.
            if(ExportType != null && ExportRecordset != null)
            {
                return ExportRecordset.GetPropertyComboBoxListChoices("", false, false);
            }
            if(ImportType != null)
            {
                // Use embedded svc to instantiate an icon
                List<TreeListItem> TreeListItems = new List<TreeListItem>();
                // At most 20 names are listed; with 25 names the list holds 20 items plus one
                // "More..." entry, 21 in all.
                int nCount = Math.Min(ImportCustomerNames.Count, 20);
                for(int i = 0; i < nCount; i++)
                {
                    string s = ImportCustomerNames[i];
                    TreeListItem TreeListItem = new TreeListItem(s, s, Images.GetImageStatic(Images.RECORD_CLIENT_ENABLED));
                    TreeListItems.Add(TreeListItem);
                }
                // "More..." has an empty value, so choosing it carries no customer.
                if (nCount < ImportCustomerNames.Count)
                {
                    TreeListItems.Add(new TreeListItem("More...", ""));
                }
                return new TypeConverter.StandardValuesCollection(TreeListItems);
            }
            return null;
        }

        /// <summary>
        /// Resets the cursor to -1, so the first PrepareNextImportRecord call moves it to row 0.
        /// </summary>
        public void PrepareToImport()
        {
            this.nCurrentRecord = -1;
            this.sCurrentName = "Starting import";
        }

        public void PrepareNextImportRecord()
        {
            this.nCurrentRecord++;
        }

        /// <summary>
        /// Must run before an export loop; PrepareNextExportRecord then advances to row 0 before
        /// the first ExportNextRecordToQuickBooks call.
        /// </summary>
        public void PrepareToExport()
        {
            this.nCurrentRecord = -1;
            this.sCurrentName = "Starting export";
        }

        /// <summary>
        /// Advancing before each export means the cursor always names the row being exported, which
        /// the bounds checks test.
        /// </summary>
        public void PrepareNextExportRecord()
        {
            this.nCurrentRecord++;
        }

        // This is used to stop the loop, which ends the session.
        public bool IsImportComplete()
        {
            return true;
        }

        /// <summary>
        /// Reports completion from the table state alone; nExportRecords is checked only inside the
        /// per-record exporters.
        /// </summary>
        public bool IsExportComplete()
        {
            // A missing recordset or table means there is nothing left to export.
            if (ExportRecordset == null ||
                ExportRecordset.Tables == null ||
                ExportRecordset.Tables.Count == 0 ||
                ExportRecordset.Tables[ExportRecordset.sDbTable] == null)
            {
                return true;
            }

            DataTable dt = ExportRecordset.Tables[ExportRecordset.sDbTable];
            // A table with no columns or no rows is also finished.
            if (dt == null || dt.Columns == null || dt.Columns.Count == 0 || dt.Rows == null || dt.Rows.Count == 0)
            {
                return true;
            }

            // With 3 rows, cursor value 3 is past the last index 2, so the export is done.
            if (nCurrentRecord >= dt.Rows.Count)
            {
                return true;
            }

            return false;
        }

        // ----------------------

        public object GetPropertyObjectValue(string sProperty)
        {
            // Every key reads its registry text first, then converts it in the switch; keys not
            // listed return null.
            string sValue = GetRegistryPropertyValue(sProperty);
            switch (sProperty)
            {
                case "User_Property":
                    // The registry holds the user ID; the display name is looked up on each read,
                    // and empty or "All users" becomes the all-users item with an empty value.
                    if (!string.IsNullOrEmpty(sValue) && sValue != "All users")
                    {
                        return new TreeListItem(new UserSet(Program.GlobalVars).GetUserName(sValue), sValue);
                    }
                    return new TreeListItem("All users", "");


                // Clients follow the same pattern: a stored ID gives a named item, and anything
                // else gives the all-clients item.
                case "Client_Property":
                    if (!string.IsNullOrEmpty(sValue) && sValue != "All clients")
                    {
                        return new TreeListItem(new ClientSet(Program.GlobalVars).GetClientName(sValue), sValue);
                    }
                    return new TreeListItem("All clients", "");

                // Active defaults to true when nothing is stored, so the customer query asks for
                // active customers.
                case "Active_Property":
                    if (!string.IsNullOrEmpty(sValue))
                    {
                        return cysafen.Globals.StringToBool(sValue);
                    }
                    return true;

                // Default dates are 30 days ago through today, which BuildExportRecordsWhereClause
                // casts straight to DateTime.
                case "StartDate_Property":
                    if (!string.IsNullOrEmpty(sValue))
                    {
                        return cysafen.Globals.StringToDateTime(sValue);
                    }
                    return DateTime.Now.Date.AddDays(-30.0);

                case "EndDate_Property":
                    if (!string.IsNullOrEmpty(sValue))
                    {
                        return cysafen.Globals.StringToDateTime(sValue);
                    }
                    return DateTime.Now.Date;

                case "Billed_Property":
                    if (!string.IsNullOrEmpty(sValue))
                    {
                        return cysafen.Globals.StringToBool(sValue);
                    }
                    return false;

                // The default DateTime has year 1, which every "after 1970" check treats as unset.
                case "CreatedAfter_Property":
                    if (!string.IsNullOrEmpty(sValue))
                    {
                        return cysafen.Globals.StringToDateTime(sValue);
                    }
                    return new DateTime();

                case "UpdatedAfter_Property":
                    if (!string.IsNullOrEmpty(sValue))
                    {
                        return cysafen.Globals.StringToDateTime(sValue);
                    }
                    return new DateTime();

                // These keys are computed rather than stored: the count text, a preview item
                // carrying that text, and the new-tab action.
                case "QueryResults_Property":
                    return GetQueryResults();

                case "QueryPreview_Property":
                    return new TreeListItem(GetQueryResults(), "");

                case "QueryNewTab_Property":
                    // The callback gets this instance and the current export recordset, and
                    // clicking it runs NewTabCallbackFunction.
                    return new CallbackProperty("Show records in a new tab", new CallbackPropertyDelegate(NewTabCallbackFunction), this, ExportRecordset);
            }
            return null;
        }

        public void SetPropertyObjectValue(string sProperty, object obj)
        {
            // Every grid edit is written straight to the registry, so choices persist between runs
            // and between time and expense exports, which share these keys.
            SetRegistryPropertyValue(sProperty, obj);
        }

        /// <summary>
        /// Opens the export rows in a new grid tab and then cancels the export dialog, so
        /// ShowDialog returns and the session is ended in ExportRecordsToQuickBooks.
        /// </summary>
        public void NewTabCallbackFunction(object sender, object callbackparams)
        {
            // Creating the menu item also opens the grid, so no further step is needed for the
            // tab.
            MenuCmdItem mci = CreateNewWindowMenuItem();
            if (mci == null)
            {
                MessageBox.Show("There are no records to display!", "QuickBooks Export");
                return;
            }
            // The form may not exist when the callback runs outside an export, hence the null
            // check.
            if (FormQuickBooksExportRecords != null)
            {
                FormQuickBooksExportRecords.DialogResult = DialogResult.Cancel;
                FormQuickBooksExportRecords.Close();
            }
        }

        /// <summary>
        /// Builds the dropdown choices for a property key.
        /// </summary>
        public TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sProperty, bool bAddAllOption, bool bAddNoneOption)
        {
            switch (sProperty)
            {
                // The global user and client sets are reloaded on each open, and the all option is
                // always requested, matching the "All users" and "All clients" values that
                // GetPropertyObjectValue recognizes.
                case "User_Property":
                    Program.GlobalVars.GlobalUserSet = new BaseDataSet(Program.GlobalVars).GetGlobalUserSet(true);
                    return Program.GlobalVars.GlobalUserSet.GetPropertyComboBoxListChoices("", true, false);

                case "Client_Property":
                    Program.GlobalVars.GlobalClientSet = new BaseDataSet(Program.GlobalVars).GetGlobalClientSet(true);
                    return Program.GlobalVars.GlobalClientSet.GetPropertyComboBoxListChoices("", true, false);

                case "QueryPreview_Property":
                    return GetPreviewGetListChoices();
            }
            // Other keys go to a generic dataset lookup, which receives the caller's all and none
            // flags.
            return new BaseDataSet(Program.GlobalVars).GetPropertyComboBoxListChoices(sProperty, bAddAllOption, bAddNoneOption);
        }

        /// <summary>
        /// ExportType is tested before ImportType, so an instance with both set shows export
        /// properties; with neither set, the grid gets an empty list.
        /// </summary>
        public List<QuickBooksFCPropertyDescriptor> GetPropertyDescriptors()
        {
            if(ExportType == typeof(TaskSet))
            {
                return GetExportTimePropertyDescriptors();
            }
            if (ExportType == typeof(ExpenseSet))
            {
                return GetExportExpensesPropertyDescriptors();
            }
            if (ImportType == typeof(ClientSet))
            {
                return GetCustomerQueryPropertyDescriptors();
            }
            return new List<QuickBooksFCPropertyDescriptor>();
        }

        /// <summary>
        /// The customer import grid offers active status, two date filters, and a preview of the
        /// customer names found.
        /// </summary>
        public List<QuickBooksFCPropertyDescriptor> GetCustomerQueryPropertyDescriptors()
        {
            // Each list also appears in QuickBooksFC_Forms
            List<QuickBooksFCPropertyDescriptor> props = new List<QuickBooksFCPropertyDescriptor>();


            // Fields to query for this export
            string sCategory = "Query for";
            int nProp = 1;
            int nPropMax = 15;

            // Active is shown as a yes/no choice over a bool value whose stored default is true.
            props.Add(new QuickBooksFCPropertyDescriptor(this, "Active", "Active_Property", new Attribute[] {
                new CategorySorterAttribute(sCategory, 1, (ushort)nPropMax),
                new DescriptionAttribute("Is the customer active"),
                new BrowsableAttribute(true),
                new PropertyOrderAttribute(nProp++),
                new ColumnValueTypeAttribute(typeof(bool)),
                new TypeConverterAttribute(typeof(YesNoConverter))
            }));

            props.Add(new QuickBooksFCPropertyDescriptor(this, "Created after", "CreatedAfter_Property", new Attribute[] {
                new CategorySorterAttribute(sCategory, 1, (ushort)nPropMax),
                new DescriptionAttribute("When the customer was entered"),
                new PropertyOrderAttribute(nProp),
                new PropertyTypeAttribute(typeof(DateTime)),
                new ColumnValueTypeAttribute(typeof(DateTime)),
                new BrowsableAttribute(true)
            }));

            props.Add(new QuickBooksFCPropertyDescriptor(this, "Updated after", "UpdatedAfter_Property", new Attribute[] {
                new CategorySorterAttribute(sCategory, 1, (ushort)nPropMax),
                new DescriptionAttribute("When the customer was entered"),
                new PropertyOrderAttribute(nProp++),
                new PropertyTypeAttribute(typeof(DateTime)),
                new ColumnValueTypeAttribute(typeof(DateTime)),
                new BrowsableAttribute(true)
            }));

            // Query results
            sCategory = "Query results";
            nProp = 2;
            nPropMax = 15;

            // The preview's value is a TreeListItem holding the record count text, and its
            // dropdown lists names from GetPreviewGetListChoices.
            props.Add(new QuickBooksFCPropertyDescriptor(this, "Preview", "QueryPreview_Property", new Attribute[] {
                new CategorySorterAttribute(sCategory, 2, (ushort)nPropMax),
                new DescriptionAttribute("Records to be exported"),
                new PropertyOrderAttribute(nProp++),
                new BrowsableAttribute(true)
            }));

            // For events, no need to disable buttons. We use the callbackparams to attach
            // event back to here for disabling.

            return props;
        }

        /// <summary>
        /// The time export grid offers user, client, date range and billed filters, plus the
        /// preview and new-tab actions.
        /// </summary>
        public List<QuickBooksFCPropertyDescriptor> GetExportTimePropertyDescriptors()
        {
            // Each list also appears in QuickBooksFC_Forms
            List<QuickBooksFCPropertyDescriptor> props = new List<QuickBooksFCPropertyDescriptor>();

            // Fields to query for this export
            string sCategory = "Query for";
            int nProp = 1;
            int nPropMax = 15;

            // Employee here maps to the application's user, stored by ID, not to a QuickBooks
            // employee name.
            props.Add(new QuickBooksFCPropertyDescriptor(this, "Employee", "User_Property", new Attribute[] {
                new CategorySorterAttribute(sCategory, 1, (ushort)nPropMax),
                new DescriptionAttribute("The person that created this entry"),
                new PropertyOrderAttribute(nProp++),
                new TypeConverterAttribute(typeof(DropdownTypeConverter)),
                new BrowsableAttribute(true)
            }));

            props.Add(new QuickBooksFCPropertyDescriptor(this, "Client", "Client_Property", new Attribute[] {
                new CategorySorterAttribute(sCategory, 1, (ushort)nPropMax),
                new DescriptionAttribute("The client this entry was created for"),
                new PropertyOrderAttribute(nProp++),
                new TypeConverterAttribute(typeof(DropdownTypeConverter)),
                new BrowsableAttribute(true)
            }));

            // PropertyTypeAttribute lets the descriptor report DateTime even when no value can be
            // read.
            props.Add(new QuickBooksFCPropertyDescriptor(this, "Start date", "StartDate_Property", new Attribute[] {
                new CategorySorterAttribute(sCategory, 1, (ushort)nPropMax),
                new DescriptionAttribute("When the record was created"),
                new PropertyOrderAttribute(nProp++),
                new PropertyTypeAttribute(typeof(DateTime)),
                new ColumnValueTypeAttribute(typeof(DateTime)),
                new BrowsableAttribute(true)
            }));

            props.Add(new QuickBooksFCPropertyDescriptor(this, "End date", "EndDate_Property", new Attribute[] {
                new CategorySorterAttribute(sCategory, 1, (ushort)nPropMax),
                new DescriptionAttribute("When the record was created"),
                new PropertyOrderAttribute(nProp++),
                new PropertyTypeAttribute(typeof(DateTime)),
                new ColumnValueTypeAttribute(typeof(DateTime)),
                new BrowsableAttribute(true)
            }));

            // The billed flag selects the billable filter used by BuildExportRecordsWhereClause.
            props.Add(new QuickBooksFCPropertyDescriptor(this, "Billed", "Billed_Property", new Attribute[] {
                new CategorySorterAttribute(sCategory, 1, (ushort)nPropMax),
                new DescriptionAttribute("Has this record been billed"),
                new PropertyOrderAttribute(nProp++),
                new ColumnValueTypeAttribute(typeof(bool)),
                new TypeConverterAttribute(typeof(YesNoConverter)),
                new BrowsableAttribute(true)
            }));

            // Query results
            sCategory = "Query results";
            nProp = 2;
            nPropMax = 15;

            // Only the time export preview sets a width attribute; the expense list omits it.
            props.Add(new QuickBooksFCPropertyDescriptor(this, "Preview", "QueryPreview_Property", new Attribute[] {
                new CategorySorterAttribute(sCategory, 2, (ushort)nPropMax),
                new DescriptionAttribute("Records to be exported"),
                new PropertyOrderAttribute(nProp++),
                new PropertyWidthAttribute(500),
                new BrowsableAttribute(true)
            }));

            // Edit records is backed by the computed new-tab key, not by a stored value.
            props.Add(new QuickBooksFCPropertyDescriptor(this, "Edit records", "QueryNewTab_Property", new Attribute[] {
                new CategorySorterAttribute(sCategory, 2, (ushort)nPropMax),
                new DescriptionAttribute("Open a new tab to show records to be exported"),
                new PropertyOrderAttribute(nProp++),
                new BrowsableAttribute(true)
            }));

            // For events, no need to disable buttons. We use the callbackparams to attach
            // event back to here for disabling.

            return props;
        }

        /// <summary>
        /// The expense list uses the same keys as the time list, so filter choices made for one
        /// export carry over to the other.
        /// </summary>
        public List<QuickBooksFCPropertyDescriptor> GetExportExpensesPropertyDescriptors()
        {
            // Each list also appears in QuickBooksFC_Forms
            List<QuickBooksFCPropertyDescriptor> props = new List<QuickBooksFCPropertyDescriptor>();


            // Fields to query for this export
            string sCategory = "Query for";
            int nProp = 1;
            int nPropMax = 15;

            // The user and client dropdowns behave exactly as in the time log list.
            props.Add(new QuickBooksFCPropertyDescriptor(this, "Employee", "User_Property", new Attribute[] {
                new CategorySorterAttribute(sCategory, 1, (ushort)nPropMax),
                new DescriptionAttribute("The person that created this entry"),
                new PropertyOrderAttribute(nProp++),
                new TypeConverterAttribute(typeof(DropdownTypeConverter)),
                new BrowsableAttribute(true)
            }));

            props.Add(new QuickBooksFCPropertyDescriptor(this, "Client", "Client_Property", new Attribute[] {
                new CategorySorterAttribute(sCategory, 1, (ushort)nPropMax),
                new DescriptionAttribute("The client this entry was created for"),
                new PropertyOrderAttribute(nProp++),
                new TypeConverterAttribute(typeof(DropdownTypeConverter)),
                new BrowsableAttribute(true)
            }));

            props.Add(new QuickBooksFCPropertyDescriptor(this, "Start date", "StartDate_Property", new Attribute[] {
                new CategorySorterAttribute(sCategory, 1, (ushort)nPropMax),
                new DescriptionAttribute("When the record was created"),
                new PropertyOrderAttribute(nProp++),
                new PropertyTypeAttribute(typeof(DateTime)),
                new ColumnValueTypeAttribute(typeof(DateTime)),
                new BrowsableAttribute(true)
            }));

            props.Add(new QuickBooksFCPropertyDescriptor(this, "End date", "EndDate_Property", new Attribute[] {
                new CategorySorterAttribute(sCategory, 1, (ushort)nPropMax),
                new DescriptionAttribute("When the record was created"),
                new PropertyOrderAttribute(nProp++),
                new PropertyTypeAttribute(typeof(DateTime)),
                new ColumnValueTypeAttribute(typeof(DateTime)),
                new BrowsableAttribute(true)
            }));

            props.Add(new QuickBooksFCPropertyDescriptor(this, "Billed", "Billed_Property", new Attribute[] {
                new CategorySorterAttribute(sCategory, 1, (ushort)nPropMax),
                new DescriptionAttribute("Has this record been billed"),
                new PropertyOrderAttribute(nProp++),
                new ColumnValueTypeAttribute(typeof(bool)),
                new TypeConverterAttribute(typeof(YesNoConverter)),
                new BrowsableAttribute(true)
            }));

            // Query results
            sCategory = "Query results";
            nProp = 2;
            nPropMax = 15;

            props.Add(new QuickBooksFCPropertyDescriptor(this, "Preview", "QueryPreview_Property", new Attribute[] {
                new CategorySorterAttribute(sCategory, 2, (ushort)nPropMax),
                new DescriptionAttribute("Records to be exported"),
                new PropertyOrderAttribute(nProp++),
                new BrowsableAttribute(true)
            }));

            props.Add(new QuickBooksFCPropertyDescriptor(this, "Edit records", "QueryNewTab_Property", new Attribute[] {
                new CategorySorterAttribute(sCategory, 2, (ushort)nPropMax),
                new DescriptionAttribute("Open a new tab to show records to be exported"),
                new PropertyOrderAttribute(nProp++),
                new BrowsableAttribute(true)
            }));

            // For events, no need to disable buttons. We use the callbackparams to attach
            // event back to here for disabling.

            return props;
        }

        /// <summary>
        /// When no recordset was queried yet, a temporary one built from ExportType decides the
        /// label.
        /// </summary>
        public string GetExportObjectTypeLabel()
        {
            BaseDataSet BaseDataSet = this.ExportRecordset;
            if (BaseDataSet == null) BaseDataSet = CreateRecordsetForExport();

            if (BaseDataSet is TaskSet) return "QuickBooks Employee Time";
            if (BaseDataSet is ExpenseSet) return "QuickBooks Employee Expenses";
            return "Export To QuickBooks";
        }

        public string GetExportObjectDescriptionLabel()
        {
            BaseDataSet BaseDataSet = this.ExportRecordset;
            if (BaseDataSet == null) BaseDataSet = CreateRecordsetForExport();

            if (BaseDataSet is TaskSet) return "Export time logs by choices";
            if (BaseDataSet is ExpenseSet) return "Export expenses by choices";
            return "Export To QuickBooks";
        }

        /// <summary>
        /// Import labels depend only on ImportType, since no import recordset exists.
        /// </summary>
        public string GetImportObjectTypeLabel()
        {
            if (ImportType == typeof(ClientSet)) return "QuickBooks Customers";
            return "Import from QuickBooks";
        }

        public string GetImportObjectDescriptionLabel()
        {
            if (ImportType == typeof(ClientSet)) return "Import customers by choices";
            return "Import from QuickBooks";
        }

        /// <summary>
        /// All stored choices live under one fixed registry path, one value per property key.
        /// </summary>
        private string GetRegistryPropertyValue(string sProperty)
        {
            return Globals.GetRegKey(@"FenmeNex\QuickBooks", sProperty);
        }

        /// <summary>
        /// Stores the value as text under the property key.
        /// </summary>
        private void SetRegistryPropertyValue(string sProperty, object obj)
        {
            string sValue = "";
            // For a TreeListItem only the Value, the ID, is stored, so GetPropertyObjectValue can
            // rebuild the item with a freshly looked-up name.
            if (obj is TreeListItem)
            {
                if (((TreeListItem)obj).Value != null)
                {
                    sValue = ((TreeListItem)obj).Value.ToString();
                }
            }
            else
            {
                // Other values are stored through ToString, and null becomes an empty string,
                // which reads back as the key's default.
                sValue = obj != null ? obj.ToString() : "";
            }
            Globals.SetRegKey(@"FenmeNex\QuickBooks", sProperty, sValue);
        }

        /// <summary>
        /// Returns the highest qbXML version the host supports, or 0.0 when the list is empty.
        /// </summary>
        private double QBFCLatestVersion(QBSessionManager SessionManager)
        {
            // The host query is built at request version 1.0, the lowest format used anywhere in
            // this class.
            IMsgSetRequest MsgSetRequest = SessionManager.CreateMsgSetRequest("US", 1, 0);
            MsgSetRequest.AppendHostQueryRq();
            IMsgSetResponse MsgSetResponse = SessionManager.DoRequests(MsgSetRequest);
            IBSTRList BSTRList = (MsgSetResponse.ResponseList.GetAt(0).Detail as IHostRet).SupportedQBXMLVersionList;

            int i;
            double dMax = (double)0.0;
            double dVer;
            // Each version string is converted to a double and the largest kept; for the list
            // "1.0", "2.0", "13.0" the result is 13.0.
            for (i = 0; i <= (BSTRList.Count - 1); i++)
            {
                dVer = System.Convert.ToDouble(BSTRList.GetAt(i));
                if (dVer > dMax) { dMax = dVer; }
            }
            return dMax;
        }

        /// <summary>
        /// Each call runs a host query round trip before creating the request.
        /// </summary>
        public IMsgSetRequest GetLatestMsgSetRequest(QBSessionManager sessionManager)
        {
            double dQbFcVersion = QBFCLatestVersion(sessionManager);
            short nMajor = 0;
            short nMinor = 0;     // minor version defaults to zero

            // Any version of 6.0 or higher maps to request version 6.0; for example, 13.0 gives
            // 6.0, 2.5 gives 2.0, and 1.1 gives 1.1.
            if (dQbFcVersion >= (double)6.0) { nMajor = 6; nMinor = 0; }
            else if (dQbFcVersion >= (double)5.0) { nMajor = 5; nMinor = 0; }
            else if (dQbFcVersion >= (double)4.0) { nMajor = 4; nMinor = 0; }
            else if (dQbFcVersion >= (double)3.0) { nMajor = 3; nMinor = 0; }
            else if (dQbFcVersion >= (double)2.0) { nMajor = 2; nMinor = 0; }
            else if (dQbFcVersion >= (double)1.1) { nMajor = 1; nMinor = 1; }
            else
            {
                // Below 1.1 the request falls back to 1.0 and shows an advisory message box.
                nMajor = 1; nMinor = 0;
                MessageBox.Show("It seems that you are running QuickBooks 2002 Release 1. "
                              + "We strongly recommend that you use QuickBooks' online update feature to obtain the latest fixes and enhancements");
            }

            // The request uses the "US" country code, the same as the host query.
            return sessionManager.CreateMsgSetRequest("US", nMajor, nMinor);
        }

        /// <summary>
        /// Runs the availability probe and shows any failure to the user; callers need only the
        /// returned bool.
        /// </summary>
        public bool HandleIsQuickBooksAvailable()
        {
            string sQbError = "";
            int HResult = 0;
            double dQbFcVersion = (double)0.0;
            bool bQuickBooksAvailable = IsQuickBooksAvailable(out sQbError, out HResult, out dQbFcVersion);
            if (bQuickBooksAvailable) return true;
            HandleErrors(sQbError, HResult);
            return false;
        }

        /// <summary>
        /// The checks run in order and the first match shows its dialog; anything unmatched falls
        /// through to a plain message box with the full error text.
        /// </summary>
        public void HandleErrors(string sError, int HResult)
        {
            if (CheckHandleClassNotRegErrorMessage(sError, HResult)) return;
            if (CheckHandleCouldNotStartQuickBooksMessage(sError, HResult)) return;
            MessageBox.Show(sError, "QuickBooks Error");
        }

        /// <summary>
        /// The error text is searched case-insensitively for the symbolic name or the message of
        /// the class-not-registered failure.
        /// </summary>
        public bool CheckHandleClassNotRegErrorMessage(string sError, int HResult)
        {
            if (string.IsNullOrEmpty(sError)) return false;
            bool bFound1 = sError.IndexOf("REGDB_E_CLASSNOTREG", StringComparison.OrdinalIgnoreCase) >= 0 ? true : false;
            bool bFound2 = sError.IndexOf("Class not registered", StringComparison.OrdinalIgnoreCase) >= 0 ? true : false;
            if (!bFound1 && !bFound2) return false;

            new FormQuickBooksHandleClassNotReg() { sError = sError }.ShowDialog();
            return true;
        }

        /// <summary>
        /// Either the specific HResult value or the message text triggers the could-not-start
        /// dialog.
        /// </summary>
        public bool CheckHandleCouldNotStartQuickBooksMessage(string sError, int HResult)
        {
            if (string.IsNullOrEmpty(sError)) return false;
            bool bFound1 = HResult == -2147220472;
            bool bFound2 = sError.IndexOf("Could not start QuickBooks", StringComparison.OrdinalIgnoreCase) >= 0 ? true : false;
            if (!bFound1 && !bFound2) return false;

            new FormQuickBooksHandleCouldNotStart() { sError = sError }.ShowDialog();
            return true;
        }
    }
}
