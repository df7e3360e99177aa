/*
 * Holds the shared column names, special row identifiers and content-type table for grid
 * recordsets, and the static helpers that turn grid data into text for HTML views.
 * GetRecordInfoFromContentType maps each CONTENTTYPE to a recordset Type and a view kind, and
 * GetContentTypeFromRecordset runs that mapping backwards by scanning every enum value. Other
 * helpers escape database column names into tagged text and back, and build HTML option lists from
 * TreeListItem collections. The DataTable converters walk columns from last to first, replacing
 * bitmap and Gantt columns with string columns and adding JSON columns beside list-value columns.
 * The attachments editor table is built from the current record's GUID and attachment list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.DirectoryServices;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Data;
using StandardValuesCollection = System.ComponentModel.TypeConverter.StandardValuesCollection;

namespace cysafen
    {
    ////////////////////////////////////////////////////////////////////////////////////
    ////////////////////////////////////////////////////////////////////////////////////
    ////////////////////////////////////////////////////////////////////////////////////
    ////////////////////////////////////////////////////////////////////////////////////
    public partial class BaseDataSet : System.Data.DataSet
        {
        /// <summary>
        /// Names of the extra DataTable columns used by the grid code. The values are fixed strings
        /// that show up in DataTables, so renaming a value changes the column name that code
        /// searching by name must match.
        /// </summary>
        public static string COL_GUID = "GUID";
        public static string COL_NAME = "Name";
        public static string COL_HIERARCHY = "VG_HIERARCHY";
        public static string COL_COLUMN = "VG_COLUMN";
        public static string COL_GROUP = "VG_GROUP";
        public static string COL_DROPTARGET = "VG_DROPTARGET";
        public static string COL_LEVEL = "VG_LEVEL";
        public static string COL_LEVELNAME = "VG_LEVELNAME";
        public static string COL_LEVELGUID = "VG_LEVELGUID";
        public static string COL_HIDDEN = "VG_HIDDEN";
        public static string COL_RECORDSET = "COL_RECORDSET"; // this column contains the recordset name, if this column expect it is in an hierarchical grid
        public static string COL_OBJECT = "COL_OBJECT";
        public static string COL_IMAGENAME = "COL_IMAGENAME";
        public static string COL_DBTABLE = "COL_DBTABLE";
        /// <summary>
        /// Unlike most of its neighbours, this value has no COL_ or VG_ prefix, so a text search
        /// for the column must use "Color".
        /// </summary>
        public static string COL_ROWBKCOLOR = "Color";
        public static string COL_SUMMARY = "Summary";
        public static string COL_FROZENROW = "COL_FROZENROW";
        public static string COL_RESALLOC = "COL_RESALLOC";
        public static string COL_RESALLOCMSG = "COL_RESALLOCMSG";
        public static string COL_MINIWIP = "COL_MINIWIP";
        public static string COL_CLOCKEDIN = "COL_CLOCKEDIN";
        public static string COL_NOTCLOCKEDIN = "COL_NOTCLOCKEDIN";
        public static string COL_NEXTDEADLINE = "COL_NEXTDEADLINE";
        public static string COL_LOWSTOCK = "COL_LOWSTOCK";
        public static string COL_MILESTONERUNWAY = "COL_MILESTONERUNWAY";
        public static string COL_MINIAPAGING = "COL_MINIAPAGING";
        public static string COL_FROZENROWTYPE = "COL_FROZENROWTYPE";
        public static string COL_ROWRESIZABLE = "COL_ROWRESIZABLE";
        public static string COL_ROWMINHEIGHT = "COL_ROWMINHEIGHT";
        public static string COL_ROWMAXHEIGHT = "COL_ROWMAXHEIGHT";
        public static string COL_SPLITTERROW = "COL_SPLITTERROW";
        /// <summary>
        /// A static, non-readonly string; any code may reassign it, and every BaseDataSet reads the
        /// same shared value.
        /// </summary>
        public static string COL_ROWHEIGHTMULT = "COL_ROWHEIGHTMULT";// this column is used by row style when there are linebreaks in the data, we need to adjust the row height
        public static string COL_ROWFONTSTYLE = "COL_TEXTSTYLE";    // column added by 'Text Style Rule' dialog
        public static string COL_ROWTEXTCOLOR = "COL_TEXTCOLOR";    // column added by 'Text Style Rule' dialog
        public static string COL_COLMBKCLRS = "COL_COLMBKCLRS";   // column added by 'Text Style Rule' dialog
        /// <summary>
        /// Two row-height multipliers. The Gantt minimap one is 4.0 against the general 1.5.
        /// </summary>
        public static double ROWHEIGHTMULT = 1.5;
        public static double ROWHEIGHTMULT_GANTTMINIMAP = 4.0;

        /// <summary>
        /// Fixed strings used as GUID values for special rows. Most come as _TOP/_BOT pairs; the
        /// single-row kinds have one constant each.
        /// </summary>
        public static string ROW_GUID_TOTALS_TOP = "TOTALS_TOP_ROW";
        public static string ROW_GUID_TOTALS_BOT = "TOTALS_BOT_ROW";
        public static string ROW_GUID_GANTT_MINIMAP = "GANTT_MINIMAP_ROW";
        public static string ROW_GUID_MINIWIP = "MINIWIP_ROW";
        public static string ROW_GUID_CLOCKEDINOUT = "CLOCKEDINOUT_ROW";
        public static string ROW_GUID_MINIRESALLOC = "MINIRESALLOC_ROW";
        public static string ROW_GUID_NEXTDEADLINE = "NEXTDEADLINE_ROW";
        public static string ROW_GUID_LOWSTOCK = "LOWSTOCK_ROW";
        public static string ROW_GUID_MILESTONERUNWAY = "MILESTONERUNWAY_ROW";
        public static string ROW_GUID_MINIAPAGING = "MINIAPAGING_ROW";
        public static string ROW_GUID_SCHEDULED_TOP = "SCHEDULED_TOP_ROW";
        public static string ROW_GUID_SCHEDULED_BOT = "SCHEDULED_BOT_ROW";
        public static string ROW_GUID_EXSCHEDULE_TOP = "EXSCHEDULE_TOP_ROW";
        public static string ROW_GUID_EXSCHEDULE_BOT = "EXSCHEDULE_BOT_ROW";
        public static string ROW_GUID_OVERTIME_TOP = "OVERTIME_TOP_ROW";
        public static string ROW_GUID_OVERTIME_BOT = "OVERTIME_BOT_ROW";


        // Calendar columns
        public static string COL_CALN_ITEMNAME = "COL_CALN_ITEMNAME";
        public static string COL_CALN_ITEMSTART = "COL_CALN_ITEMSTART";
        public static string COL_CALN_ITEMEND = "COL_CALN_ITEMEND";
        public static string COL_CALN_ITEMHOURS = "COL_CALN_ITEMHOURS";
        public static string COL_CALN_ITEMCOLOR = "COL_CALN_ITEMCOLOR";
        public static string COL_CALN_ITEMIMAGE = "COL_CALN_ITEMIMAGE";
        public static string COL_CALN_ITEMEMPL = "COL_CALN_ITEMEMPL";
        public static string COL_CALN_ITEMEXTRA = "COL_CALN_ITEMEXTRA";
        public static string COL_CALN_ITEMTOOLTIP = "COL_CALN_ITEMTOOLTIP";
        public static string COL_CALN_ITEMDETAIL = "COL_CALN_ITEMDETAIL";
        public static string COL_CALN_ITEMGROUP = "COL_CALN_ITEMGROUP";

        // Property sheet info columns
        public static string COL_PROPERTYNAME = "COL_PROPERTYNAME";
        public static string COL_PROPERTYID = "COL_PROPERTYID";
        public static string COL_ROWOBJECTTYPE = "COL_ROWOBJECTTYPE";   // Row Object type -- PYO_

        // New columns for RecordSetListValue
        public static string COL_RECORDSET_LIST_VALUE_JSON = "COL_RSLV_JSON";

        public static string PASTE_FMT_RECORDSETCSV = "cysafen.BaseDataSet";  // used for Clipboard get and set data. to hold the container of records 

        public static string SUBSCRIPTIONRECORD = "SUBSCRIPTIONRECORD";

        /// <summary>
        /// Static counters and lists, so they are shared by every BaseDataSet instance rather than
        /// kept per recordset.
        /// </summary>
        public static int nTotalQueries = 0;
        public static int nTotalRecords = 0;
        public static List<string> QueriedTables = new List<string>();
        public static List<int> QueriedRecords = new List<int>();

        // When records are added (saved to new) with no GUID, we will increment this number and use it as the ID before the save (only in memory)
        public static int NextNoGuidId = 1;

        /// <summary>
        /// GetContentTypeFromRecordset scans these values in ascending numeric order and stops at
        /// the first match. Where several values map to one recordset type, the lowest number is
        /// the one found.
        /// </summary>
        public enum CONTENTTYPE
            {
            //Do not change the numbering of this enumeration because the values are saved on the user's customization record
            HOME = 0,  // AppObject is HomeDashPanel
            HOMEALLVIEWS = 1,  // AppObject is HomeDashPanel
            GRIDWINDOW = 2,  // AppObject is GridWindow
            PROJTASKGRID = 3,
            TIMELOGGRID = 4,
            TIMESHEET = 5,
            TIMELOGCALENDAR = 6,
            TIMELOGCHART = 7,
            PROJTASKCALENDAR = 8,
            EXPENSEGRID = 9,
            EXPENSECALENDAR = 10,
            EXPENSECHART = 11,
            EXPENSETEMPLATEGRID = 12,
            PROJECTSGRID = 13,
            CLIENTSGRID = 14,
            USERSGRID = 15,
            CATEGORIESGRID = 16,
            INVENTORYGRID = 17,
            RAVIEW = 18,
            BARCODESCAN = 19,
            REPORTVIEW = 20,
            TIMEOFFGRID = 21,
            TIMEOFFCALENDAR = 22,
            TIMEOFFCHART = 23,
            INVOICEGRID = 24,
            TIMEOFFREASONGRID = 25,
            TIMEOFFPOLICYGRID = 26,
            BILLINGRATESGRID = 27,
            LICENSESGRID = 28,
            EMAILACCOUNTSGRID = 29,
            EMAILOUTBOXGRID = 30,
            EMAILSENTGRID = 31,
            BARCODEREQGRID = 32,
            BARCODEMACROSGRID = 33,
            CUSTOMREPORTSGRID = 34,
            SCHEDULEDREPORTSGRID = 35,
            TOOLCONTROLGRID = 36,
            OVERTIMEGRID = 37,
            CUSTOMCOLUMNSGRID = 38,
            HOLIDAYSGRID = 39,
            PROJECTREVENUECHART = 40,
            SCRIPTGRID = 41,
            EXPENSEACCNTGRID = 42,
            EXPENSETYPEGRID = 43,
            EXPENSETRIPGRID = 44,
            SUBPROJECTSGRID = 45,
            PAYPERIODSGRID = 46,
            APPROVETIMESHEETS = 47,
            LOCKDATERANGESGRID = 48,
            ROUNDINGGRID = 49,
            MILESTONEGRID = 50,
            PORTFOLIOGRID = 51,
            EMPLSCHEDULESGRID = 52,
            ASSYLINEGRID = 53,
            ROLEGRID = 54,
            PROJECTCONTROLGRID = 55,
            SPECIFICRECORDSGRID = 56,
            BARCODERULESGRID = 57,
            ATTACHMENTSGRID = 58,
            SCHEDULEDIMPORTSGRID = 59,
            SCHEDULEDEXPORTSGRID = 60,
            QUICKBOOKS = 61,
            SCHEDULEDSCRIPTSGRID = 62,
            AIGRID = 63,
            AICHAT = 64,
            AIMODELS = 65,
            FTPCONNECTIONSGRID = 66,
            DOCKLAYOUTSGRID = 67,
            FILELIBGRID = 68,
            APICONNECTIONSGRID = 69,
            IMAGE_JPG = 70,  // content type of an uploaded report image
            //***** WARNING: Don't forget to update GetRecordInfoFromContentType if and when this enumeration changes
            }

        /// <summary>
        /// Returns the recordset Type for a content type and sets at most one of the four view
        /// flags. A null result does not mean no flag was set: RAVIEW sets bGrid and REPORTVIEW
        /// sets bReport, yet both return null. Several values share one Type; for example
        /// TIMELOGGRID, TIMESHEET, TIMELOGCALENDAR and TIMELOGCHART all return TaskSet with
        /// different flags.
        /// </summary>
        public static Type GetRecordInfoFromContentType(CONTENTTYPE ContentType, out bool bGrid, out bool bChart, out bool bCalendar, out bool bReport)
            {
            // Every out flag is cleared first because each case sets only its own flag. The cases
            // that only return null must still leave all four assigned.
            bGrid = false;
            bChart = false;
            bCalendar = false;
            bReport = false;

            switch (ContentType)
                {
                case CONTENTTYPE.HOME:
                    return null;
                case CONTENTTYPE.HOMEALLVIEWS:
                    return null;
                case CONTENTTYPE.GRIDWINDOW:
                    return null;
                case CONTENTTYPE.PROJTASKGRID:
                    bGrid = true;
                    return typeof(ProjectTaskSet);
                case CONTENTTYPE.TIMELOGGRID:
                    bGrid = true;
                    return typeof(TaskSet);
                case CONTENTTYPE.TIMESHEET:
                    bGrid = true;
                    return typeof(TaskSet);
                case CONTENTTYPE.TIMELOGCALENDAR:
                    bCalendar = true;
                    return typeof(TaskSet);
                case CONTENTTYPE.TIMELOGCHART:
                    bChart = true;
                    return typeof(TaskSet);
                case CONTENTTYPE.PROJTASKCALENDAR:
                    bCalendar = true;
                    return typeof(ProjectTaskSet);
                case CONTENTTYPE.EXPENSEGRID:
                    bGrid = true;
                    return typeof(ExpenseSet);
                case CONTENTTYPE.EXPENSECALENDAR:
                    bCalendar = true;
                    return typeof(ExpenseSet);
                case CONTENTTYPE.EXPENSECHART:
                    bChart = true;
                    return typeof(ExpenseSet);
                case CONTENTTYPE.EXPENSETEMPLATEGRID:
                    bGrid = true;
                    return typeof(ExpenseTemplateSet);
                case CONTENTTYPE.PROJECTSGRID:
                    bGrid = true;
                    return typeof(ProjectSet);
                case CONTENTTYPE.CLIENTSGRID:
                    bGrid = true;
                    return typeof(ClientSet);
                case CONTENTTYPE.USERSGRID:
                    bGrid = true;
                    return typeof(UserSet);
                case CONTENTTYPE.CATEGORIESGRID:
                    bGrid = true;
                    return typeof(CategorySet);
                case CONTENTTYPE.INVENTORYGRID:
                    bGrid = true;
                    return typeof(InventorySet);
                // A grid view with no recordset type, so callers cannot take bGrid == true to mean
                // the returned Type is non-null.
                case CONTENTTYPE.RAVIEW:
                    bGrid = true;
                    return null;
                case CONTENTTYPE.REPORTVIEW:
                    bReport = true;
                    return null;
                case CONTENTTYPE.TIMEOFFGRID:
                    bGrid = true;
                    return typeof(TimeOffSet);
                case CONTENTTYPE.TIMEOFFCALENDAR:
                    bCalendar = true;
                    return typeof(TimeOffSet);
                case CONTENTTYPE.TIMEOFFCHART:
                    bChart = true;
                    return typeof(TimeOffSet);
                case CONTENTTYPE.INVOICEGRID:
                    bGrid = true;
                    return typeof(InvoiceSet);
                case CONTENTTYPE.TIMEOFFREASONGRID:
                    bGrid = true;
                    return typeof(TimeOffReasonSet);
                case CONTENTTYPE.TIMEOFFPOLICYGRID:
                    bGrid = true;
                    return typeof(TimeOffPolicySet);
                case CONTENTTYPE.BILLINGRATESGRID:
                    bGrid = true;
                    return typeof(BillingRateSet);
                case CONTENTTYPE.LICENSESGRID:
                    bGrid = true;
                    return typeof(LicenseSet);
                case CONTENTTYPE.EMAILACCOUNTSGRID:
                    bGrid = true;
                    return typeof(EmailAccountsSet);
                case CONTENTTYPE.EMAILOUTBOXGRID:
                    bGrid = true;
                    return typeof(EmailOutboxSet);
                case CONTENTTYPE.EMAILSENTGRID:
                    bGrid = true;
                    return typeof(EmailSentSet);
                case CONTENTTYPE.BARCODEREQGRID:
                    bGrid = true;
                    return typeof(BarcodeReqSet);
                case CONTENTTYPE.BARCODEMACROSGRID:
                    bGrid = true;
                    return typeof(BarcodeMacroSet);
                case CONTENTTYPE.BARCODERULESGRID:
                    bGrid = true;
                    return typeof(BarcodeRuleSet);
                case CONTENTTYPE.CUSTOMREPORTSGRID:
                    bGrid = true;
                    return typeof(ReportSet);
                case CONTENTTYPE.SCHEDULEDREPORTSGRID:
                    bGrid = true;
                    return typeof(ScheduledReportSet);
                case CONTENTTYPE.SCHEDULEDIMPORTSGRID:
                    bGrid = true;
                    return typeof(ScheduledImportSet);
                case CONTENTTYPE.SCHEDULEDEXPORTSGRID:
                    bGrid = true;
                    return typeof(ScheduledExportSet);
                case CONTENTTYPE.SCHEDULEDSCRIPTSGRID:
                    bGrid = true;
                    return typeof(ScheduledScriptSet);
                case CONTENTTYPE.FTPCONNECTIONSGRID:
                    bGrid = true;
                    return typeof(FtpConnectionsSet);
                case CONTENTTYPE.DOCKLAYOUTSGRID:
                    bGrid = true;
                    return typeof(DockLayoutsSet);
                case CONTENTTYPE.TOOLCONTROLGRID:
                    bGrid = true;
                    return typeof(ToolControlSet);
                case CONTENTTYPE.OVERTIMEGRID:
                    bGrid = true;
                    return typeof(OvertimeSet);
                case CONTENTTYPE.CUSTOMCOLUMNSGRID:
                    bGrid = true;
                    return typeof(ColumnSet);
                // HOLIDAYSGRID is the only value that maps to MeetingSet, so the reverse lookup of
                // a MeetingSet gives HOLIDAYSGRID.
                case CONTENTTYPE.HOLIDAYSGRID:
                    bGrid = true;
                    return typeof(MeetingSet);
                // ProjectSet is also returned for PROJECTSGRID (13). The reverse lookup of a
                // ProjectSet therefore yields PROJECTSGRID, never this chart value (40).
                case CONTENTTYPE.PROJECTREVENUECHART:
                    bChart = true;
                    return typeof(ProjectSet);
                case CONTENTTYPE.SCRIPTGRID:
                    bGrid = true;
                    return typeof(ScriptSet);
                case CONTENTTYPE.AIGRID:
                    bGrid = true;
                    return typeof(AiProviderSet);
                case CONTENTTYPE.AIMODELS:
                    bGrid = true;
                    return typeof(AiModelSet);
                case CONTENTTYPE.EXPENSEACCNTGRID:
                    bGrid = true;
                    return typeof(ExpenseAccountSet);
                case CONTENTTYPE.EXPENSETYPEGRID:
                    bGrid = true;
                    return typeof(ExpenseTypeSet);
                case CONTENTTYPE.EXPENSETRIPGRID:
                    bGrid = true;
                    return typeof(ExpenseTripSet);
                case CONTENTTYPE.SUBPROJECTSGRID:
                    bGrid = true;
                    return typeof(SubprojectSet);
                case CONTENTTYPE.PAYPERIODSGRID:
                    bGrid = true;
                    return typeof(PayPeriodSet);
                case CONTENTTYPE.APPROVETIMESHEETS:
                    bGrid = true;
                    return typeof(TimesheetSet);
                case CONTENTTYPE.LOCKDATERANGESGRID:
                    bGrid = true;
                    return typeof(TimesheetLockDatesSet);
                case CONTENTTYPE.ROUNDINGGRID:
                    bGrid = true;
                    return typeof(RoundingSet);
                case CONTENTTYPE.MILESTONEGRID:
                    bGrid = true;
                    return typeof(MilestoneSet);
                case CONTENTTYPE.PORTFOLIOGRID:
                    bGrid = true;
                    return typeof(PortfolioSet);
                case CONTENTTYPE.EMPLSCHEDULESGRID:
                    bGrid = true;
                    return typeof(ScheduleSet);
                case CONTENTTYPE.ASSYLINEGRID:
                    bGrid = true;
                    return typeof(AssemblyLineSet);
                case CONTENTTYPE.ROLEGRID:
                    bGrid = true;
                    return typeof(RoleSet);
                case CONTENTTYPE.PROJECTCONTROLGRID:
                    bGrid = true;
                    return typeof(ProjectControlSet);
                case CONTENTTYPE.ATTACHMENTSGRID:
                    bGrid = true;
                    return typeof(AttachmentSet);
                case CONTENTTYPE.FILELIBGRID:
                    bGrid = true;
                    return typeof(FileLibrarySet);
                case CONTENTTYPE.APICONNECTIONSGRID:
                    bGrid = true;
                    return typeof(ApiConnectionsSet);
                case CONTENTTYPE.BARCODESCAN:
                    return null;
                case CONTENTTYPE.QUICKBOOKS:
                    return null;
                // SPECIFICRECORDSGRID, AICHAT and IMAGE_JPG have no case of their own and end
                // here, with every flag false and a null Type.
                default:
                    return null;
                }
            }


        /// <summary>
        /// The Type comparison is exact, so a recordset whose runtime type derives from a mapped
        /// type does not match. Example: a TaskSet is checked against PROJTASKGRID (3,
        /// ProjectTaskSet) first, matches TIMELOGGRID (4), and returns it with bFound true.
        /// </summary>
        public static CONTENTTYPE GetContentTypeFromRecordset(BaseDataSet Recordset, out bool bFound)
            {
            //Reverses the method above. Some places in the code don't have the content type, only a recordset.
            //Returns the CONTENTTYPE enum, and sets bFOund to true if found
            bFound = false;
            // A null recordset gives the same HOMEALLVIEWS result as an unmatched one. Only bFound
            // tells the two outcomes apart from a real match.
            if (Recordset == null)
                return CONTENTTYPE.HOMEALLVIEWS;
            Type CurrentType = Recordset.GetType();

            // Enum.GetValues returns the values sorted by number, which makes the first-match
            // order above deterministic.
            CONTENTTYPE[] CONTENTTYPES = (CONTENTTYPE[])Enum.GetValues(typeof(CONTENTTYPE));
            foreach (CONTENTTYPE CurrContentType in CONTENTTYPES)
                {
                bool bGrid, bChart, bCalendar, bReport;
                Type RecordSetType = cysafen.BaseDataSet.GetRecordInfoFromContentType(CurrContentType, out bGrid, out bChart, out bCalendar, out bReport);
                // Content types whose mapping returns null can never match, because GetType() on a
                // live object is never null.
                if (CurrentType == RecordSetType)
                    {
                    bFound = true;
                    return CurrContentType;
                    }
                }
            return CONTENTTYPE.HOMEALLVIEWS;
            }

        /// <summary>
        /// Builds a complete recordset through CreateRecordSetFromTable only to read its runtime
        /// type. Returns null when no recordset is created for the table name.
        /// </summary>
        public Type GetRecordInfoFromTable(string sTable)
            {
            BaseDataSet ds = CreateRecordSetFromTable(sTable);
            if (ds != null)
                return ds.GetType();
            return null;
            }

        /// <summary>
        /// Default for recordsets without a summary panel: the outputs are filled with neutral
        /// values and the method reports false. A subclass can override it to return true with a
        /// title and summary.
        /// </summary>
        public virtual bool GetSummaryPanelInfo(out bool bTopOfView, out string sTitle, out string sSummary)
            {
            bTopOfView = true;
            sTitle = "";
            sSummary = "";
            return false;
            }

        /// <summary>
        /// Builds the attachments editor table for the current record: one row per attachment, then
        /// a final "Attach new file" row. Each action cell holds a function call and an image name
        /// joined by "~". For table T, record G and attachment a.pdf, the Action cell reads
        /// TAG-FUNCTION:OnDeleteRecordsetAttachment("T", "G", "a.pdf")~TAG-IMAGE: followed by
        /// Images.DELETE.
        /// </summary>
        public DataTable BuildAttachmentsEditorDataTable()
            {
            string sRecordGUID = GetGUID();
            DataTable dt = new System.Data.DataTable();

            // Columns.Add with only a name creates string columns, so every cell here holds text.
            dt.Columns.Add(COL_ATTACHMENTS);
            dt.Columns.Add("Action");
            dt.Columns.Add("View");
            dt.Columns.Add("Download");

            List<string> aAttachments = GetAttachmentsAsList();
            foreach (string sAttachment in aAttachments)
                {
                // The full stored attachment string is passed to each function; only the display
                // cell is cut down to the name.
                string sDelete = "TAG-FUNCTION:OnDeleteRecordsetAttachment(\"" + sDbTable + "\", \"" + sRecordGUID + "\", \"" + sAttachment + "\")~TAG-IMAGE:" + Images.DELETE;
                string sView = "TAG-FUNCTION:OnViewRecordsetAttachment(\"" + sDbTable + "\", \"" + sRecordGUID + "\", \"" + sAttachment + "\")~TAG-IMAGE:" + Images.COMPUTER;
                string sDownload = "TAG-FUNCTION:OnDownloadRecordsetAttachment(\"" + sDbTable + "\", \"" + sRecordGUID + "\", \"" + sAttachment + "\")~TAG-IMAGE:" + Images.DOWNLOAD;
                DataRow row = dt.NewRow();
                row[COL_ATTACHMENTS] = GetAttachmentName(sAttachment); // just display attachment name
                row["Action"] = sDelete;
                row["View"] = sView;
                row["Download"] = sDownload;
                dt.Rows.Add(row);
                }

            // The add row is appended even when there are no attachments, so the table always has
            // at least one row. Its View and Download cells stay DBNull.
            DataRow addRow = dt.NewRow();
            addRow[COL_ATTACHMENTS] = "Attach new file";
            addRow["Action"] = "TAG-FUNCTION:OnAddRecordsetFileAttachment(\"" + sDbTable + "\", \"" + sRecordGUID + "\")~TAG-IMAGE:" + Images.ADD;
            dt.Rows.Add(addRow);

            return dt;
            }


        public static string sHoursDisplayFormat = "";

        /// <summary>
        /// A new dictionary is built on each call. Keys are the text shown to the user and values
        /// are the format codes stored.
        /// </summary>
        public static Dictionary<string, string> GetHoursDisplayDictionary()
            {
            return new Dictionary<string, string>
            {
            { "Hours as decimal number (Ex: 7.25)", "hh.mm" },
            { "Hours and minutes (Ex: 7:15)", "hh:mm" }
            };
            }

        /// <summary>
        /// Wraps each dictionary pair as a TreeListItem with the display text as Text and the
        /// format code as Value. GetHtmlSelectOptions can then render the result, matching the
        /// current format against Value.
        /// </summary>
        public static StandardValuesCollection GetHoursDisplayChoices()
            {
            Dictionary<string, string> Choices = GetHoursDisplayDictionary();
            ArrayList al = new ArrayList();
            foreach (string sText in Choices.Keys)
                {
                string sOutput = Choices[sText];
                al.Add(new TreeListItem(sText, sOutput));
                }
            return new System.ComponentModel.TypeConverter.StandardValuesCollection(al);
            }

        /// <summary>
        /// Replaces seven characters that cannot stand in a plain identifier with TAG- tokens.
        /// Example: "[Proj Name]" becomes "TAG-LEFTBRACKETProjTAG-SPACENameTAG-RIGHTBRACKET". Null
        /// or empty input returns "".
        /// </summary>
        public static string ConvertDbColumnToTaggedText(string sDbColumn)
            {
            if (string.IsNullOrEmpty(sDbColumn))
                return "";
            sDbColumn = sDbColumn.Replace("[", "TAG-LEFTBRACKET");
            sDbColumn = sDbColumn.Replace("]", "TAG-RIGHTBRACKET");
            sDbColumn = sDbColumn.Replace("/", "TAG-SLASH");
            sDbColumn = sDbColumn.Replace(" ", "TAG-SPACE");
            sDbColumn = sDbColumn.Replace("%", "TAG-PERC");
            sDbColumn = sDbColumn.Replace("~", "TAG-TILDE");
            sDbColumn = sDbColumn.Replace(".", "TAG-DOT");

            return sDbColumn;
            }

        /// <summary>
        /// Undoes ConvertDbColumnToTaggedText. No token contains another, so the order of the
        /// replacements does not matter. A name that already held token text, such as a literal
        /// "TAG-DOT", still comes back as ".", so the round trip only restores names without such
        /// text.
        /// </summary>
        public static string ConvertTaggedTextToDbColumn(string sDbColumn)
            {
            if (string.IsNullOrEmpty(sDbColumn))
                return "";
            sDbColumn = sDbColumn.Replace("TAG-LEFTBRACKET", "[");
            sDbColumn = sDbColumn.Replace("TAG-RIGHTBRACKET", "]");
            sDbColumn = sDbColumn.Replace("TAG-SLASH", "/");
            sDbColumn = sDbColumn.Replace("TAG-SPACE", " ");
            sDbColumn = sDbColumn.Replace("TAG-PERC", "%");
            sDbColumn = sDbColumn.Replace("TAG-TILDE", "~");
            sDbColumn = sDbColumn.Replace("TAG-DOT", ".");

            return sDbColumn;
            }

        /// <summary>
        /// Emits one &lt;option&gt; per TreeListItem in the collection, in collection order, and
        /// skips entries of any other type. An item is marked selected when its Value.ToString()
        /// equals a non-empty current value. Each IndentLevel adds four &amp;nbsp;, so level 2
        /// yields eight before the text.
        /// </summary>
        static public string GetHtmlSelectOptions(StandardValuesCollection Choices, string sCurrentValue)
            {
            string sHTML = "";
            foreach (object obj in Choices)
                {
                TreeListItem tli = obj as TreeListItem;
                if (tli != null)
                    {
                    string sSelected = (!string.IsNullOrEmpty(sCurrentValue) && ((tli.Value != null) && (sCurrentValue == tli.Value.ToString()))) ? "selected" : "";
                    string sIndent = "";
                    for (int i = 0; i < tli.IndentLevel; i++)
                        {
                        sIndent += "&nbsp;&nbsp;&nbsp;&nbsp;";
                        }
                    sHTML += "\r\n";
                    sHTML += "        <option value =\"" + tli.Value?.ToString() + "\"" + sSelected + ">" + sIndent + tli.Text + "</option>";
                    }
                }
            return sHTML;
            }

        /// <summary>
        /// Recursive tree renderer that starts at the top level (a null parent, so items whose
        /// Parent is null). An item with children becomes an &lt;optgroup&gt; whose label is its
        /// indented text, and its children are rendered inside it. Only leaf items become
        /// selectable &lt;option&gt;s. Each level rescans the whole collection to find its
        /// children.
        /// </summary>
        static public string GetHtmlSelectOptionsByParent(StandardValuesCollection Choices, TreeListItem ParentTreeListItem = null, string sCurrentValue = "")
            {
            string sHTML = "";

            string sParentText = ParentTreeListItem != null ? ParentTreeListItem.Text : "";
            bool bHasChildren = ((ParentTreeListItem != null) && (ParentTreeListItem.ChildItems != null) && (ParentTreeListItem.ChildItems.Count > 0));
            // The optgroup wrapper is emitted only for a parent that has children, so the
            // top-level call with a null parent adds no wrapper.
            if (bHasChildren)
                {
                string sIndent = "";
                for (int i = 0; i < ParentTreeListItem.IndentLevel; i++)
                    {
                    sIndent += "&nbsp;&nbsp;&nbsp;&nbsp;";
                    }
                sHTML += "\r\n";
                sHTML += "        <optgroup label=\"" + sIndent + sParentText + "\">";
                }

            foreach (object obj in Choices)
                {
                TreeListItem tli = obj as TreeListItem;
                if ((tli != null) && (tli.Parent == ParentTreeListItem))
                    {
                    if ((tli.ChildItems != null) && (tli.ChildItems.Count > 0))
                        {
                        // The child call opens and closes its own optgroup for tli, so nothing is
                        // added around it here.
                        string sChild = GetHtmlSelectOptionsByParent(Choices, tli, sCurrentValue);
                        sHTML += sChild;
                        }
                    else
                        {
                        string sSelected = (!string.IsNullOrEmpty(sCurrentValue) && ((tli.Value != null) && (sCurrentValue == tli.Value.ToString()))) ? "selected" : "";
                        string sIndent = "";
                        for (int i = 0; i < tli.IndentLevel; i++)
                            {
                            sIndent += "&nbsp;&nbsp;&nbsp;&nbsp;";
                            }
                        sHTML += "\r\n";
                        sHTML += "        <option value =\"" + tli.Value?.ToString() + "\"" + sSelected + ">" + sIndent + tli.Text + "</option>";
                        }
                    }
                }

            if (bHasChildren)
                {
                sHTML += "\r\n";
                sHTML += "        </optgroup>";
                }
            return sHTML;
            }

        /// <summary>
        /// Walks the columns from last to first. Inserting at i + 1 and removing at i then only
        /// disturbs columns already handled. For each Bitmap column, a string column takes the
        /// original's place and name, with the same extended properties plus a Base64UrlImage
        /// marker. Each bitmap cell is replaced by Images.GetBase64UrlString of it, and rows with
        /// no bitmap stay DBNull.
        /// </summary>
        public static void ConvertBitmapColumnsToBase64UrlImages(DataTable DataTable)
            {
            // We know the DataTable contains bitmaps at this point
            for (int i = DataTable.Columns.Count - 1; i >= 0; i--)
                {
                DataColumn DataColumn = DataTable.Columns[i];
                if (DataColumn.DataType == typeof(Bitmap))
                    {
                    string sBitmapColumnName = DataColumn.ColumnName;
                    GridColumn gridColumn = GetDataTableGridColumn(DataColumn);
                    // Holds one slot per row, so tooltips can be written back by row index after
                    // the loop.
                    string[] aTooltips = new string[DataTable.Rows.Count];
                    // Becomes true when at least one bitmap carries a SparklineTooltipTag. Only
                    // then is a tooltip column added.
                    bool bSpawn = false;
                    // Add the new base64UrlImage column
                    DataColumn Base64UrlImageColumn = DataTable.Columns.Add("Base64UrlImage" + i.ToString(), System.Type.GetType("System.String"));
                    // Placing the new column right after the original means the new column drops
                    // into index i once the original is removed. Cells in that column are reached
                    // as row[i + 1] until then.
                    Base64UrlImageColumn.SetOrdinal(i + 1);
                    // Copy all the extended properties
                    foreach (string sKey in DataColumn.ExtendedProperties.Keys)
                        Base64UrlImageColumn.ExtendedProperties[sKey] = DataColumn.ExtendedProperties[sKey];
                    // mark this column as a Base64EncodedImage
                    Base64UrlImageColumn.ExtendedProperties.Add("Base64UrlImage", true);

                    // Transform each bitmap in to a base64UrlImage
                    int nRow = -1;
                    foreach (DataRow row in DataTable.Rows)
                        {
                        nRow++;
                        if (row[i] is Bitmap bitmap)
                            {
                            SparklineTooltipTag sparklineTooltipTag = bitmap.Tag as SparklineTooltipTag;
                            if (sparklineTooltipTag != null)// could be other stuff added as hover tag, such as schedule line for Gantt View
                                {
                                aTooltips[nRow] = sparklineTooltipTag.sText;
                                bSpawn = true;
                                }

                            string Base64Url = Images.GetBase64UrlString(bitmap);
                            row[i + 1] = Base64Url;
                            }
                        }

                    // Finally remove the original bitmap column and give the url column the original name
                    DataTable.Columns.Remove(DataColumn);
                    // The temporary "Base64UrlImage" + i name is dropped here; the original column
                    // must be removed first to free its name.
                    Base64UrlImageColumn.ColumnName = sBitmapColumnName;

                    if (bSpawn && (gridColumn != null))
                        {
                        // The tooltip column is appended at the end and named from the grid
                        // column's tagged database name. Example: database column "Total Hours"
                        // gives "TotalTAG-SPACEHours__tip". It lies past index i, so the backward
                        // loop never visits it.
                        DataColumn newDataColumn = DataTable.Columns.Add(ConvertDbColumnToTaggedText(gridColumn.sDbColumn) + "__tip", System.Type.GetType("System.String"));
                        for (int nTipRow = 0; nTipRow < aTooltips.Length; nTipRow++)
                            {
                            // Rows whose bitmap had no tooltip tag get DBNull, because a DataRow
                            // cell cannot be set to a plain null.
                            DataTable.Rows[nTipRow][newDataColumn] = aTooltips[nTipRow] ?? (object)DBNull.Value;
                            }
                        }
                    }
                }
            }

        /// <summary>
        /// For each RecordSetListValue column, appends a string column holding GetJsonValues() of
        /// each cell and keeps the original column. The name is the COL_RSLV_JSON prefix plus "_"
        /// plus the grid column's tagged database name, or the data column name when there is no
        /// grid column. Example: database column "Tags" gives "COL_RSLV_JSON_Tags". New columns are
        /// added past index i, so the backward loop does not revisit them.
        /// </summary>
        public static void ConvertRecordSetListValueColumnsToJson(DataTable DataTable)
            {
            for (int i = DataTable.Columns.Count - 1; i >= 0; i--)
                {
                DataColumn DataColumn = DataTable.Columns[i];
                if (DataColumn.DataType == typeof(RecordSetListValue))
                    {
                    string sOriginalColumName = DataColumn.ColumnName;
                    string sNewColName = COL_RECORDSET_LIST_VALUE_JSON + "_" + sOriginalColumName;
                    GridColumn gridColumn = GetDataTableGridColumn(DataColumn);
                    if (gridColumn != null)
                        {
                        sNewColName = COL_RECORDSET_LIST_VALUE_JSON + "_" + BaseDataSet.ConvertDbColumnToTaggedText(gridColumn.sDbColumn);
                        }

                    // Add the new RecordSetListValue column
                    DataColumn JsonListValueDataColumn = DataTable.Columns.Add(sNewColName, System.Type.GetType("System.String"));

                    // Unmarshal the RecordSetListValue object to a JSON values
                    foreach (DataRow row in DataTable.Rows)
                        {
                        // Cells that hold no RecordSetListValue, such as DBNull, leave the JSON
                        // cell DBNull.
                        if (row[DataColumn] is RecordSetListValue recordsetListValue)
                            {
                            string sValues = recordsetListValue.GetJsonValues();
                            row[JsonListValueDataColumn] = sValues;
                            }
                        }
                    }
                }
            }

        /// <summary>
        /// Replaces any column named exactly "Gantt" (ordinal, case-sensitive compare) with a
        /// string column in the same position. The new column takes the original's extended
        /// properties, an added GanttJsonValues marker and the original name. It uses the same
        /// insert-at-i+1, remove, rename steps as the bitmap converter.
        /// </summary>
        public static void ConvertGanttColumnToJsonValues(DataTable DataTable)
            {
            for (int i = DataTable.Columns.Count - 1; i >= 0; i--)
                {
                DataColumn DataColumn = DataTable.Columns[i];
                if (DataColumn.ColumnName == "Gantt")
                    {
                    string sBitmapColumnName = DataColumn.ColumnName;
                    // Add the new JSON values column
                    DataColumn JsonValuesColumn = DataTable.Columns.Add("JsonValues" + i.ToString(), System.Type.GetType("System.String"));
                    JsonValuesColumn.SetOrdinal(i + 1);
                    // Copy all the extended properties
                    foreach (string sKey in DataColumn.ExtendedProperties.Keys)
                        JsonValuesColumn.ExtendedProperties[sKey] = DataColumn.ExtendedProperties[sKey];
                    // mark this column as Gantt JSON values
                    JsonValuesColumn.ExtendedProperties.Add("GanttJsonValues", true);

                    // Convert each column to a Json structure
                    foreach (DataRow row in DataTable.Rows)
                        {
                        row[i + 1] = "Some Json values here";
                        }

                    // Finally remove the original column and give the JSON column the original name
                    DataTable.Columns.Remove(DataColumn);
                    JsonValuesColumn.ColumnName = sBitmapColumnName;
                    }
                }
            }

        /// <summary>
        /// The readonly keyword only stops the field being reassigned; the list itself can still
        /// have items added or removed. The entries are upper case, and List&lt;string&gt;.Contains
        /// compares with case-sensitive equality.
        /// </summary>
        public static readonly List<string> ReservedBarcodeKeywords = new List<string>
            {
            // Job/timer control
            "STOP",
            "CLEAR",
            "CANCEL",
            "CANCELTIMER",
            "COMPLETED",
            "COMPLETED100%",
            "RESTARTLASTJOB",
            "ADDTIMER",
            "ENDTIMER",
            "ENDTIMERPROMPT",

            // Inventory Management
            "INV-ADD",
            "INV-SUB",
            "INV-SCRAP",
            "INV-BUILD",
            "INV-CONSTRUCT",
            "INV-CHECK",
            "INV-BUILD-STOP",
            "INV-CHECK-STOP",
            "INV-QTY",
            "INV-ADD-LOC",
            "INV-SUB-LOC",
            "INV-SET-LOC",
            "INV-MOV-LOC",
            "INV-DEL-LOC",

            // Job Status & Search
            "JOBS-TODAY",
            "JOBS-THISWEEK",
            "JOBSTATUS",

            // Project Splitting
            "SPLITPROJ",
            "CLEARAUTOSPLIT",
            "DISPLAYPROJITEMS",
            "DISPLAYTASKITEMS",
            "PREVIEWPROJITEMS",
            "PREVIEWTASKITEMS",

            // Bulk Timer Operations
            "STOPALLTIMERS",
            "STOPSELECTEDTIMERS",
            "STOPPROJECTTIMERS",
            "ADDTIMERSPLIT",
            "VIEWSPLITTIMER"
            };

        }

    /// <summary>
    /// Tag object attached to a sparkline Bitmap. ConvertBitmapColumnsToBase64UrlImages recognises
    /// it by type and copies sText into the tooltip column; any other Tag object is ignored there.
    /// </summary>
    public class SparklineTooltipTag
        {
        public string sText;
        public SparklineTooltipTag(string sText)
            {
            this.sText = sText;
            }
        }
    }
