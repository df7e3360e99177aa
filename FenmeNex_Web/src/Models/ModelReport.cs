/*
 * Loads, renders, edits and stores report definitions for web views. A report is found by
 * pathname, which can be a file path or a record GUID: the session cache is checked first, then
 * the file or record. Build turns the loaded report into preview and design tab HTML. The other
 * methods look up and change single display objects or styles, move and resize objects, list
 * available report files as a menu tree, and save, rename, delete, import and export reports. Most
 * public methods call LoadReport first so that RptReport matches the pathname they were given, and
 * edits are pushed back with SaveRptReportToSession so later requests see them. Errors come back
 * through out strings; most methods catch exceptions and return false with the message plus the
 * stack trace.
 */
using SessionData = cysafen.SessionData;
using Intuit.Ipp.QueryFilter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;

using rpt = rptdata;
using st = cysafen;
using bc = bcdata;
using System.Data;
using System.Drawing;

using Image = System.Drawing.Image;
using Pen = System.Drawing.Pen;
using Size = System.Drawing.Size;
using System.Security.AccessControl;
using System.Security.Policy;

namespace FenmeNex_Web.Models
{
    /// <summary>
    /// Instance fields carry state between calls on the same instance. The report object outlives
    /// an instance only through the session cache, which is read by pathname.
    /// </summary>
    public class ModelReport
    {
        /// <summary>
        /// Report identifier used by Build, Export and the property editor methods; it may be a
        /// file path or a record GUID. It must be set before those calls, because they pass it
        /// straight to LoadReport.
        /// </summary>
        public string sPathname;

        /// <summary>
        /// LoadReport replaces this on every load. It becomes the cached session instance, a
        /// freshly loaded one, or null when loading fails.
        /// </summary>
        public rpt.RptReport RptReport;
        /// <summary>
        /// Filled at the end of Build from DisplayOptions. Build skips this step if the field has
        /// been set to null.
        /// </summary>
        public st.FilterStatus FilterStatus;
        /// <summary>
        /// Rebuilt by Build from FilterJsonString and by GetRptDisplayObject from the session's
        /// last filter. Otherwise it keeps whatever the constructor or an earlier call left, and it
        /// is passed to both BuildDisplay and BuildDesign.
        /// </summary>
        public st.ReportDisplayOptions DisplayOptions;

        /// <summary>
        /// SQL written back by BuildDisplay through its ref parameter on the last preview build. It
        /// is also overwritten by every display-object lookup.
        /// </summary>
        public string sResultsSql;
        /// <summary>
        /// SQL written back by BuildDesign on the last design build or design-side lookup.
        /// </summary>
        public string sDesignResultsSql;

        /// <summary>
        /// Filter chosen by the caller. Build parses it into DisplayOptions and stores it in
        /// session under the pathname. GetRptDisplayObject falls back to that stored copy only when
        /// this field is empty.
        /// </summary>
        public string FilterJsonString;
        public string SettingsJsonString;

        /// <summary>
        /// Output of Build. When a tab fails, it holds the error text with CRLF turned into &lt;br
        /// /&gt; instead of report markup.
        /// </summary>
        public string sPreviewTabHtml = "";
        public string sDesignTabHtml = "";

        /// <summary>
        /// Constructor
        /// </summary>
        public ModelReport()
        {
            // All three objects take the session's global variables, so constructing the model
            // reads session state. The SQL strings start empty because they are passed by ref into
            // the build calls.
            st.GlobalVars stGlobalVars = SessionData.GetStGlobalVarsFromSession();
            this.RptReport = new rpt.RptReport(stGlobalVars);
            this.FilterStatus = new st.FilterStatus(stGlobalVars);
            this.DisplayOptions = new st.ReportDisplayOptions(stGlobalVars);
            this.sResultsSql = "";
            this.sDesignResultsSql = "";
        }

        /// <summary>
        /// Update the report from the given pathname
        /// </summary>
        public bool Build(out string sError)
        {
            st.GlobalVars stGlobalVars = SessionData.GetStGlobalVarsFromSession();
            sError = "";
            // Both tab strings are cleared first, so a failed load leaves them empty rather than
            // showing markup from an earlier report.
            this.sPreviewTabHtml = "";
            this.sDesignTabHtml = "";
            try
            {
                // load from file, SessionData or record //
                bool bRet = LoadReport(this.sPathname, out sError);
                // A load failure returns at once with LoadReport's message. No HTML is produced
                // and FilterStatus keeps its previous contents.
                if (bRet == false) { return false; }

                // Build preview tab html //
                bool bPreviewTabSuccess = false;

                // Fresh options are made on each build, so settings from an earlier call on this
                // instance do not carry over. Page numbers are turned off for the HTML tabs.
                this.DisplayOptions = new st.ReportDisplayOptions(stGlobalVars);
                this.DisplayOptions.sRptPathname = this.sPathname;
                this.DisplayOptions.bIncludePageNumbers = false;
                // The parsed filter is shared by the preview build, the design build and the
                // FilterStatus fill below.
                this.DisplayOptions.BuildFilterFromJsonString(this.FilterJsonString);

                // save filter in session //
                SessionData.SaveLastReportFilterString(this.sPathname, this.FilterJsonString);

                // BuildDisplay returns nested lists of display objects and writes the SQL it used
                // into sResultsSql.
                List<List<rpt.DisplayObject>> PreviewDisplayList = this.RptReport.BuildDisplay(this.DisplayOptions, ref this.sResultsSql, ref sError);
                // Emptiness is judged by the first inner list only: if that list is null or empty,
                // the preview counts as failed even when later lists hold objects. The error from
                // BuildDisplay is prefixed and placed in the tab HTML.
                if ((PreviewDisplayList == null) || (PreviewDisplayList.Count == 0) ||
                    (PreviewDisplayList[0] == null) || (PreviewDisplayList[0].Count == 0))
                {
                    sError = "Cannot build report display objects: " + sError;
                    this.sPreviewTabHtml = sError.Replace("\r\n", "<br />");
                }
                else
                {
                    List<string> PreviewPageHtmlList = null;
                    // The per-page HTML list is not kept; only the combined markup written into
                    // sPreviewTabHtml survives.
                    bPreviewTabSuccess = this.RptReport.DisplayObjectsToHtml(PreviewDisplayList, ref PreviewPageHtmlList, ref this.sPreviewTabHtml, ref sError);
                }

                // Build design tab html //
                bool bDesignTabSuccess = false;

                // Runs whether or not the preview succeeded, so one tab can show an error while
                // the other renders. The design SQL goes to its own field.
                List<List<rpt.DisplayObject>> DesignDisplayList = this.RptReport.BuildDesign(this.DisplayOptions, ref this.sDesignResultsSql, ref sError);
                if ((DesignDisplayList == null) || (DesignDisplayList.Count == 0) ||
                    (DesignDisplayList[0] == null) || (DesignDisplayList[0].Count == 0))
                {
                    sError = "Cannot build report design objects: " + sError;
                    this.sDesignTabHtml = sError.Replace("\r\n", "<br />");
                }
                else
                {
                    List<string> DesignPageHtmlList = null;
                    bDesignTabSuccess = this.RptReport.DisplayObjectsToHtml(DesignDisplayList, ref DesignPageHtmlList, ref this.sDesignTabHtml, ref sError);
                }

                // fill filter status //
                if (this.FilterStatus != null)
                {
                    // Runs after both builds, using the options parsed near the top of Build.
                    this.FilterStatus.FillStatus(DisplayOptions);
                }

                // Returns true after any successful load, even if one or both tabs failed. Such
                // failures show only in the tab HTML and in sError.
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including one from loading, becomes message plus stack trace and
                // Build returns false. The tab HTML may then be partly filled.
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
            }
            return false;
        }

        /// <summary>
        /// Edit methods call this after changing a display object or style so that a later
        /// GetRptReportFromSession can return the changed report instead of rereading the file or
        /// record. A null report is not stored.
        /// </summary>
        public void SaveRptReportToSession()
        {
            if (this.RptReport != null)
            { 
                SessionData.SaveRptReportToSession(this.RptReport);
            }
        }

        public rpt.RptReport GetRptReportFromSession(string sPathname)
        {
            // An empty pathname short-circuits to null, so LoadReport falls through to
            // LoadFromFileOrRecord with that empty value.
            if (String.IsNullOrEmpty(sPathname)) { return null; }
            return SessionData.GetRptReportFromSession(sPathname);
        }

        /// <summary>
        /// Get the backing RptReport object
        /// </summary>
        public bool LoadReport(string sPathname, out string sError)
        {
            // The session cache takes priority over disk and database. Once a report is cached,
            // changes made to its file or record elsewhere are not seen until the session entry is
            // removed.
            st.GlobalVars stGlobalVars = SessionData.GetStGlobalVarsFromSession();
            sError = "";

            this.RptReport = GetRptReportFromSession(sPathname);
            if (this.RptReport != null) { return true; }

            // A new report object is created only on a cache miss.
            this.RptReport = new rpt.RptReport(stGlobalVars);

            // load from file or record //
            bool bRet = this.RptReport.LoadFromFileOrRecord(sPathname, ref sError);
            if (bRet == false)
            {
                // On failure RptReport is set to null, so no report from an earlier pathname stays
                // attached. The message replaces any detail LoadFromFileOrRecord wrote; for
                // example, an empty pathname gives "Report file cannot be loaded: [Pathname is
                // empty]".
                this.RptReport = null;
                string sTemp = sPathname;
                if (String.IsNullOrEmpty(sTemp)) { sTemp = "[Pathname is empty]"; }
                sError = "Report file cannot be loaded: " + sTemp;
                return false;
            }

            // Caching right after a successful load lets later calls for the same pathname skip
            // the file or record read.
            SaveRptReportToSession();

            return true;
        }


        /// <summary>
        /// Get MenuCmdItems based on the current report menus
        /// </summary>
        public List<st.MenuCmdItem> GetMenuItems(string sPathname, string RecordId)
        {
            // Starts as an empty list, so a failed load returns an empty list rather than null.
            List<st.MenuCmdItem> MenuCmdItems = new List<st.MenuCmdItem>();

            // if record //
            rpt.DisplayObject ReportDisplayObject = null;
            // RecordId selects an object from the preview or design output. When it is empty or
            // matches nothing, the report-level menu is used instead.
            ReportDisplayObject = this.GetRptDisplayObject(sPathname, RecordId);
            if (ReportDisplayObject != null)
            {
                MenuCmdItems = ReportDisplayObject.GetMenuCmdItems();
            }
            // else if report header //
            else
            {
                string sError = "";
                // GetRptDisplayObject has already loaded the report unless pathname or RecordId
                // was empty. In the loaded case this call is served from the session cache.
                bool bReportLoaded = this.LoadReport(sPathname, out sError);
                if (bReportLoaded == false) { return MenuCmdItems; }

                MenuCmdItems = this.RptReport.GetMenuCmdItems();
            }

            return MenuCmdItems;
        }

        public rpt.DisplayObject GetRptDisplayObject(string sPathname, string sGuid)
        {
            // Both keys are required; a missing one returns null before anything is loaded.
            if (String.IsNullOrEmpty(sPathname)) { return null; }
            if (String.IsNullOrEmpty(sGuid)) { return null; }

            st.GlobalVars stGlobalVars = SessionData.GetStGlobalVarsFromSession();

            string sError = "";

            // ensure this.Report is loaded from pathname //
            bool bRet = this.LoadReport(sPathname, out sError);
            // This load also sets this.RptReport, which callers such as SetContentPropertyValue
            // and PerformMenuItem use afterwards.
            if (bRet == false) { return null; }

            // if filter not provided by view (for example - View based table rows via ReportContent),
            // get filter from model - which caches it automatically //
            string sLastReportFilterString = SessionData.GetLastReportFilterString(sPathname);
            // The stored filter is applied only when this instance has no filter string of its
            // own. A request that set FilterJsonString keeps whatever DisplayOptions this instance
            // already holds. If neither filter exists, the options stay as the constructor or an
            // earlier call left them.
            if ((String.IsNullOrEmpty(sLastReportFilterString) == false) && (String.IsNullOrEmpty(this.FilterJsonString)))
            {
                this.DisplayOptions = new st.ReportDisplayOptions(stGlobalVars);
                this.DisplayOptions.sRptPathname = sPathname;
                this.DisplayOptions.bIncludePageNumbers = false;
                this.DisplayOptions.BuildFilterFromJsonString(sLastReportFilterString);
            }

            // try preview tab //
            List<List<rpt.DisplayObject>> ReportDisplayObjectDefs = this.RptReport.BuildDisplay(this.DisplayOptions, ref this.sResultsSql, ref sError);
            rpt.DisplayObject ReportDisplayObject = rpt.RptReport.FindDisplayObjectByGuid(ReportDisplayObjectDefs, sGuid);
            if (ReportDisplayObject != null) { return ReportDisplayObject; }

            // try design tab //
            List<List<rpt.DisplayObject>> ReportDesignDisplayObjectDefs = this.RptReport.BuildDesign(this.DisplayOptions, ref this.sDesignResultsSql, ref sError);
            rpt.DisplayObject ReportDesignDisplayObject = rpt.RptReport.FindDisplayObjectByGuid(ReportDesignDisplayObjectDefs, sGuid);
            if (ReportDesignDisplayObject != null) { return ReportDesignDisplayObject; }

            return null;
        }

        public rpt.RptStyle GetRptStyle(string sPathname, string sGuid)
        {
            if (String.IsNullOrEmpty(sPathname)) { return null; }
            if (String.IsNullOrEmpty(sGuid)) { return null; }

            string sError = "";

            // ensure this.Report is loaded from pathname //
            bool bRet = this.LoadReport(sPathname, out sError);
            if (bRet == false) { return null; }

            // Styles are read straight from the report without building display objects, so no
            // filter is involved.
            return this.RptReport.GetStyleById(sGuid);
        }
        public bool GetContentPropertyValue(string ContentType, string PropertyName, string PropertyId, string sPathname, string RecordId,
                                            out string sValue)
        {
            sValue = "";
            // The pathname is percent-decoded before use; for example, "My%20Report" becomes "My
            // Report".
            sPathname = Uri.UnescapeDataString(sPathname);

            rpt.DisplayObject ReportDisplayObject = this.GetRptDisplayObject(sPathname, RecordId);
            if (ReportDisplayObject != null)
            {
                object ValueObject = ReportDisplayObject.GetPropertyObjectValue(PropertyName);
                if (ValueObject != null)
                {
                    sValue = ValueObject.ToString();
                }
                // True means the object was found, even when the property value is null and sValue
                // stays empty. False means no object matched RecordId.
                return true;
            }
            return false;
        }

        public bool SetContentPropertyValue(string ContentType, string NewValue, string PropertyName, string PropertyId, string sPathname, string RecordId)
        {
            sPathname = Uri.UnescapeDataString(sPathname);

            // Display objects are tried first. A style is considered only when no display object
            // matches, and only if ContentType equals the full type name of RptStyle, compared
            // case-insensitively.
            rpt.DisplayObject ReportDisplayObject = this.GetRptDisplayObject(sPathname, RecordId);
            if (ReportDisplayObject != null)
            { 
                ReportDisplayObject.SetPropertyObjectValue(PropertyName, NewValue);
                // The change is saved back to session right away, so the next LoadReport for this
                // pathname returns the edited report.
                this.SaveRptReportToSession();
                return true;
            }
            else if (ContentType.ToLower() == (typeof(rpt.RptStyle).ToString().ToLower()))
            {
                rpt.RptStyle ReportRptStyle = this.RptReport.GetStyleById(RecordId);
                if (ReportRptStyle != null)
                { 
                    ReportRptStyle.SetPropertyObjectValue(PropertyName, NewValue);
                    // Style edits are saved to session the same way as display-object edits.
                    this.SaveRptReportToSession();
                    return true;
                }
            }
            return false;
        }

        public bool UploadImageDisplayObject(string sPathname, string RecordId, byte[] FileContents, string sFilename, out string sError)
        {
            sError = "";
            try
            {
                // Decoded the same way as in the property getter and setter.
                sPathname = Uri.UnescapeDataString(sPathname);

                // get report display object //
                rpt.DisplayObject ReportDisplayObject = this.GetRptDisplayObject(sPathname, RecordId);
                if (ReportDisplayObject == null) 
                { 
                    // The message names the missing RecordId, e.g. "Report DisplayObject not
                    // found: " followed by the id.
                    sError = "Report DisplayObject not found: " + RecordId;
                    return false; 
                }

                // The display object handles the upload; its result and message are returned
                // unchanged.
                return ReportDisplayObject.UploadImage(FileContents, sFilename, out sError);
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
                return false;
            }
        }

        public bool DeleteImageDisplayObject(string sPathname, string RecordId, out string sError)
        {
            sError = "";
            try
            {
                // get report display object //
                rpt.DisplayObject ReportDisplayObject = this.GetRptDisplayObject(sPathname, RecordId);
                if (ReportDisplayObject == null)
                {
                    sError = "Report DisplayObject not found: " + RecordId;
                    return false;
                }

                // The outcome and message come straight from DeleteImage.
                return ReportDisplayObject.DeleteImage(out sError);
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
                return false;
            }
        }


        public List<st.MenuCmdItem> EnumerateReportFiles()
        {
            st.GlobalVars stGlobalVars = SessionData.GetStGlobalVarsFromSession();

            List<st.MenuCmdItem> ReportFileMenuCmds = new List<st.MenuCmdItem>();

            // Folder-based reports are listed only for a logged-in user who has the report-view
            // right. Custom reports from the database are added whatever that right, subject to
            // their own admin flag.
            bool bCanViewReports = (stGlobalVars.UserLogin != null) && (stGlobalVars.UserLogin.HasRight(st.UserSet.UR_VIEW_RPT));
            if (bCanViewReports)
            {
                // Three roots are scanned in this order, so their folders appear public first,
                // then user, then those beside the executable. A folder name present in more than
                // one root gives separate entries.
                this.AddReportDirectories(ReportFileMenuCmds, st.Globals.GetPublicDocumentsReportsDirectory(), false);
                this.AddReportDirectories(ReportFileMenuCmds, st.Globals.GetUserDocumentsReportsDirectory(), false);
                this.AddReportDirectories(ReportFileMenuCmds, st.Globals.GetExeReportsDirectory(), false);
            }

            // Shared by both custom-report passes, so records and disk files end up under one
            // "Custom reports" button. Whichever pass adds the first item creates it.
            st.MenuCmdItem CustomReportsFileCmdItem = null;
            this.AddRecordBasedCustomReportsToRibbon(ReportFileMenuCmds, ref CustomReportsFileCmdItem);
            this.AddFileBasedCustomReportsToRibbon(ReportFileMenuCmds, ref CustomReportsFileCmdItem);

            return ReportFileMenuCmds;
        }

        private void AddReportDirectories(List<st.MenuCmdItem> ReportFileMenuCmds, string sPathname, bool bCustom)
        {
            // A missing root is skipped silently. Only its immediate subfolders become menu
            // buttons; .rpx files placed directly in a root are not listed.
            if (!Directory.Exists(sPathname)) { return; }

            string[] sDirectories = Directory.GetDirectories(sPathname);
            foreach (string sDir in sDirectories)
            {
                this.AddDirectoryReports(ReportFileMenuCmds, sDir, bCustom);
            }
        }

        private void AddDirectoryReports(List<st.MenuCmdItem> ReportFileMenuCmds, string sPathname, bool bCustom)
        {
            //  add directory reports //
            string sDirName = new DirectoryInfo(sPathname).Name;
            // Folders named subreports or project status, in any letter case, are hidden together
            // with their files.
            if (sDirName.ToLower() == "subreports") { return; }
            if (sDirName.ToLower() == "project status") { return; }

            // The folder button is added before its files are scanned, so a folder with no .rpx
            // files still shows as an entry with no children.
            st.MenuCmdItem ReportFileMenuCmdItem = this.CreateReportPanelButton(ReportFileMenuCmds, sDirName, bCustom);
            ReportFileMenuCmdItem.Pathname = sPathname;
            this.AddReportFiles(ReportFileMenuCmdItem, sPathname, bCustom);
        }

        private void AddReportFiles(st.MenuCmdItem ParentFile, string sPathname, bool bCustom)
        {
            // Only the top level of the folder is searched; folders nested inside a report folder
            // are not listed.
            string[] sReportFilepaths = Directory.GetFiles(sPathname, "*.rpx", SearchOption.TopDirectoryOnly);
            foreach (string sFilepath in sReportFilepaths)
            {
                // add to sub report file commands //
                string sFilename = Path.GetFileNameWithoutExtension(sFilepath);
                st.MenuCmdItem ReportFilesMenuCmdItem = new st.MenuCmdItem(sFilename, "");
                ReportFilesMenuCmdItem.Text = sFilename;
                ReportFilesMenuCmdItem.Pathname = sFilepath;
                // Files reached with bCustom set get the custom-report icon; the others get the
                // plain report icon.
                ReportFilesMenuCmdItem.ImageName = (bCustom) ? st.Images.CUSTOMREPORT : st.Images.REPORT;
                ReportFilesMenuCmdItem.Image = st.Images.GetImageStatic(ReportFilesMenuCmdItem.ImageName);

                // Opening the item passes the full file path along in its open info.
                ReportFilesMenuCmdItem.OpenReportInfo = new st.OpenReportInfo(sFilepath);

                // The child list is created on the first file, so a folder without reports keeps
                // Items as null.
                if (ParentFile.Items == null) { ParentFile.Items = new List<st.MenuCmdItem>(); }
                ParentFile.Items.Add(ReportFilesMenuCmdItem);
            }
        }

        /// <summary>
        /// Creates a top-level button with a network-folder icon for custom entries or a
        /// closed-folder icon otherwise. It appends the button to the list passed in and returns it
        /// so the caller can attach children.
        /// </summary>
        private st.MenuCmdItem CreateReportPanelButton(List<st.MenuCmdItem> ReportFileMenuCmds, string sName, bool bCustom)
        {
            st.MenuCmdItem ReportFileMenuCmdItem = new st.MenuCmdItem(sName, "");
            ReportFileMenuCmdItem.Text = sName;

            ReportFileMenuCmdItem.ImageName = (bCustom) ? st.Images.FOLDER_NETWORK : st.Images.FOLDER_CLOSED;
            ReportFileMenuCmdItem.Image = st.Images.GetImageStatic(ReportFileMenuCmdItem.ImageName);

            ReportFileMenuCmds.Add(ReportFileMenuCmdItem);
            return ReportFileMenuCmdItem;
        }

        // Custom Reports From Database Records
        private void AddRecordBasedCustomReportsToRibbon(List<st.MenuCmdItem> ReportFileMenuCmds, ref st.MenuCmdItem CustomReportsFileCmdItem)
        {
            st.GlobalVars stGlobalVars = SessionData.GetStGlobalVarsFromSession();

            st.ReportSet ReportSet = new st.ReportSet(stGlobalVars);
            // A zero result ends the pass without adding anything. Otherwise the rows are read
            // from the table named by sDbTable.
            int iResult = ReportSet.QueryRecordBasedReports();
            if (iResult == 0) { return; }

            DataTable dtReports = ReportSet.Tables[ReportSet.sDbTable];
            if (dtReports == null || dtReports.Rows == null || dtReports.Rows.Count == 0) { return; }

            //  add rpt custom reports //
            foreach (DataRow dr in dtReports.Rows)
            {
                string sGUID = dr["GUID"].ToString();
                string sFilepath = dr["ReportPath"].ToString();
                string sTitle = dr["ReportTitle"].ToString();
                long lReportType = st.Globals.StringToLong(dr["RptType"]);
                bool bAdmin = st.Globals.StringToBool(dr["Admin"]);

                // An empty title falls back to the text "Report".
                if (String.IsNullOrEmpty(sTitle)) { sTitle = "Report"; }

                // Rows flagged Admin are shown only to admin users; other users skip them
                // silently.
                if ((bAdmin == false) || (stGlobalVars.UserLogin.bAdmin))
                {
                    //  Custom reports //
                    if (CustomReportsFileCmdItem == null)
                    {
                        CustomReportsFileCmdItem = this.CreateReportPanelButton(ReportFileMenuCmds, "Custom reports", true);
                        CustomReportsFileCmdItem.Items = new List<st.MenuCmdItem>();
                    }
                    // Record-based items store the record GUID, not a file path, in both Pathname
                    // and the open info, so opening one hands a GUID to the loading code.
                    st.MenuCmdItem ReportFilesMenuCmdItem = new st.MenuCmdItem(sTitle, "");
                    ReportFilesMenuCmdItem.Text = sTitle;

                    // store filename for directory_reports //
                    ReportFilesMenuCmdItem.Pathname = sGUID;

                    // set other props //
                    ReportFilesMenuCmdItem.ImageName = st.Images.CUSTOMREPORT;
                    ReportFilesMenuCmdItem.Image = st.Images.GetImageStatic(ReportFilesMenuCmdItem.ImageName);

                    ReportFilesMenuCmdItem.OpenReportInfo = new st.OpenReportInfo(sGUID);

                    // Items are appended in the row order returned by the query.
                    CustomReportsFileCmdItem.Items.Add(ReportFilesMenuCmdItem);
                }
            }

            return;
        }

        // Custom Reports From Disk files
        private void AddFileBasedCustomReportsToRibbon(List<st.MenuCmdItem> ReportFileMenuCmds, 
                                                       ref st.MenuCmdItem CustomReportsFileCmdItem)
        {
            st.GlobalVars stGlobalVars = SessionData.GetStGlobalVarsFromSession();

            st.ReportSet ReportSet = new st.ReportSet(stGlobalVars);
            int iResult = ReportSet.QueryFileBasedReports();
            if (iResult == 0) { return; }

            // add disk report top item //
            string sDiskTitle = "Reports on Disk";
            // The "Reports on Disk" node is built up front but attached only when the first
            // existing file row is reached, so it never appears without at least one file.
            st.MenuCmdItem DiskReportsFileCmdItem = new st.MenuCmdItem(sDiskTitle, st.Images.HARD_DRIVE);
            bool bAddedDiskReports = false;

            // add file report items //
            DataTable dtReports = ReportSet.Tables[ReportSet.sDbTable];
            // An empty table ends the pass before the disk node is attached.
            if (dtReports == null || dtReports.Rows == null || dtReports.Rows.Count == 0) { return; }

            foreach (DataRow dr in dtReports.Rows)
            {
                string sGUID = dr["GUID"].ToString();
                string sFilepath = dr["ReportPath"].ToString();
                long lReportType = st.Globals.StringToLong(dr["RptType"]);
                bool bFolder = st.Globals.StringToBool(dr["Folder"]);
                bool bAdmin = st.Globals.StringToBool(dr["Admin"]);

                // Same admin rule as for record-based reports.
                bool bUserHasAccess = ((bAdmin == false) || (stGlobalVars.UserLogin.bAdmin));
                if (bUserHasAccess) // make sure user has access //
                {
                    // Folder rows add a whole folder button at the top level, marked custom,
                    // rather than under "Custom reports". Rows whose folder or file no longer
                    // exists are skipped.
                    if (bFolder) // directory //
                    {
                        if (Directory.Exists(sFilepath))
                        {
                            this.AddDirectoryReports(ReportFileMenuCmds, sFilepath, true);
                        }
                    }
                    else if(File.Exists(sFilepath)) // file //
                    {
                        // add to sub report file commands //
                        if (CustomReportsFileCmdItem == null)
                        {
                            // If the record pass added nothing, the "Custom reports" button is
                            // created here instead.
                            CustomReportsFileCmdItem = this.CreateReportPanelButton(ReportFileMenuCmds, "Custom reports", true);
                            CustomReportsFileCmdItem.Items = new List<st.MenuCmdItem>();
                        }
                        // add disk report top item
                        if (bAddedDiskReports == false)
                        {
                            bAddedDiskReports = true;
                            // The disk node is nested inside "Custom reports" after any
                            // record-based items added by the earlier pass.
                            CustomReportsFileCmdItem.Items.Add(DiskReportsFileCmdItem);
                        }

                        // add file //
                        string sFilename = Path.GetFileNameWithoutExtension(sFilepath);
                        st.MenuCmdItem ReportFilesMenuCmdItem = new st.MenuCmdItem(sFilename, "");
                        ReportFilesMenuCmdItem.Text = sFilename;
                        ReportFilesMenuCmdItem.Pathname = sFilepath;
                        ReportFilesMenuCmdItem.ImageName = st.Images.CUSTOMREPORT;
                        ReportFilesMenuCmdItem.Image = st.Images.GetImageStatic(ReportFilesMenuCmdItem.ImageName);

                        ReportFilesMenuCmdItem.OpenReportInfo = new st.OpenReportInfo(sFilepath);

                        // Files go under the disk node, not directly under "Custom reports".
                        DiskReportsFileCmdItem.Items.Add(ReportFilesMenuCmdItem);
                    }
                }
            }

            return;
        }

        public bool IsReportPathnameStockLocation(string sPathname, out string sPromptMessage)
        {
            sPromptMessage = "";

            string sUserInstalledReportsPath = "";
            // Only the yes or no answer is returned. When it is yes, a fixed prompt tells the user
            // a copy was saved to the database; SaveReport makes that copy.
            bool bIsStockReport = st.Globals.IsReportPathnameStockLocation(sPathname, out sUserInstalledReportsPath);
            if (bIsStockReport)
            {
                sPromptMessage = "Hey, it looks like you might be editing a stock report.\r\n\r\nA copy has been saved to your database. You can edit this new copy instead.\r\n\r\nSee \"Custom Reports\" in the Reports ribbon to access it again.";
            }
            return bIsStockReport;
        }

        /// <summary>
        /// Save report to backing sPathname
        ///  can handle new record (sPathname = empty) //
        /// </summary>
        public bool SaveReport(string sPathname, bool bSaveAs, string sNewTitle, out string sNewPathname, 
                               out string sPromptMessage, out string sError)
        {
            // The report is loaded through the session cache, so any edits held there are what get
            // saved.
            st.GlobalVars stGlobalVars = SessionData.GetStGlobalVarsFromSession();

            sNewPathname = "";
            sPromptMessage = "";
            sError = "";
            try
            {
                // load from file, SessionData or record //
                bool bRet = this.LoadReport(sPathname, out sError);
                if (bRet == false) { return false; }

                // set new title
                if (String.IsNullOrEmpty(sNewTitle) == false)
                {
                    // The title is changed only when a non-empty new title is given.
                    this.RptReport.SetTitle(sNewTitle);
                }

                // determine save loc filesystem or database //
                bool bFilesystem = File.Exists(sPathname);
                string sFolder = Path.GetDirectoryName(sPathname);
                if (Directory.Exists(sFolder)) { bFilesystem = true; }
                if (sPathname.Contains(".")) { bFilesystem = true; }
                if (sPathname.Contains("\\")) { bFilesystem = true; }
                if (sPathname.Contains("/")) { bFilesystem = true; }
                
                bool bIsStockReport = this.IsReportPathnameStockLocation(sPathname, out sPromptMessage);
                // Stock reports are never overwritten in place. Both they and Save As take the
                // branch that creates a new database record.
                if (bIsStockReport || bSaveAs)
                {
                    st.ReportSet ReportSet = new st.ReportSet(stGlobalVars);
                    // A new record is created and committed first to obtain a GUID. That GUID
                    // becomes the report's pathname and is returned in sNewPathname.
                    string sGuid = ReportSet.CreateRecord();
                    ReportSet.Update();
                    this.RptReport.sPathname = sGuid;
                    sNewPathname = sGuid;

                    bool bSaveToRec = this.RptReport.SaveToRecordset(sGuid, ref sError);
                    if (bSaveToRec == false) { return false; }

                    // get set from guid saved in RptReport //
                    ReportSet = new st.BaseDataSet(stGlobalVars).GetReportSet(sGuid, true);
                    if (ReportSet == null) { return false; }
                    ReportSet.SetTitle(this.RptReport.GetTitle());
                    ReportSet.SetReportPath(null);
                    ReportSet.Update();

                    // The report is stored in session under its new GUID before the old pathname's
                    // entry is removed.
                    this.SaveRptReportToSession();
                    SessionData.RemoveRptReportFromSession(sPathname);  // the copy saved is now this session's report: the one saved from loads as it was

                    // The database notice replaces the prompt only for a Save As of a file report
                    // that is not stock. A stock report keeps the prompt set by
                    // IsReportPathnameStockLocation.
                    if ((bIsStockReport == false) && (bFilesystem) && (bSaveAs))
                    {
                        sPromptMessage = "The report has been saved to the database";
                    }
                }
                else if (bFilesystem) // save as file //
                {
                    // A file that is not stock is overwritten in place at the same pathname.
                    bool bSaveToFile = this.RptReport.SaveToFile(sPathname, ref sError);
                    if (bSaveToFile == false) { return false; }
                    this.SaveRptReportToSession();
                }
                else // save as to sPathname (guid) // //
                {
                    // Any other pathname is taken as an existing record GUID. The report is saved
                    // back to that record and its stored title refreshed.
                    bool bSaveToRec = this.RptReport.SaveToRecordset(sPathname, ref sError);
                    if (bSaveToRec == false) { return false; }

                    // get set from guid saved in RptReport //
                    st.ReportSet ReportSet = new st.BaseDataSet(stGlobalVars).GetReportSet(sPathname, true);
                    if (ReportSet == null) { return false; }
                    ReportSet.SetTitle(this.RptReport.GetTitle());
                    ReportSet.SetReportPath(null);
                    ReportSet.Update();

                    this.SaveRptReportToSession();
                }

                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
            }

            return false;
        }

        public bool GetRenamePrompt(string sPathname, out string sPromptMessage, out string sOldName, out string sError)
        {
            sOldName = "";
            sError = "";
            // The prompt text is fixed; the method only loads the report to return its current
            // title as sOldName.
            sPromptMessage = "Enter a new title to proceed.";

            try
            {
                // load from file, SessionData or record //
                bool bRet = this.LoadReport(sPathname, out sError);
                if (bRet == false) { return false; }

                sOldName = this.RptReport.GetTitle();

                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
            }

            return false;
        }

        public bool RenameReport(string sPathname, string sNewTitle, out string sNewPathname, out string sPromptMessage,
                                 out string sError)
        {
            sPromptMessage = "";
            sNewPathname = "";
            sError = "";

            try
            {
                // load from file, SessionData or record //
                bool bRet = this.LoadReport(sPathname, out sError);
                if (bRet == false) { return false; }

                // set new report title //
                this.RptReport.SetTitle(sNewTitle);

                // save
                bool bSaveReport = this.SaveReport(sPathname, false, sNewTitle, out sNewPathname, out sPromptMessage, out sError);
                // SaveReport applies sNewTitle again and picks file, record or new-record saving.
                // For a stock report the new GUID comes back in sNewPathname and the stock prompt
                // in sPromptMessage.
                if (bSaveReport == false) { return false; }

                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
            }

            return false;
        }

        /// <summary>
        /// Delete report from backing sPathname
        /// Stock reports cannot be deleted //
        /// </summary>
        public bool DeleteReport(string sPathname, out bool bDeleted, out string sPromptMessage, out string sError)
        {
            bDeleted = false;
            sPromptMessage = "";
            // This placeholder is overwritten right away, because LoadReport resets sError.
            sError = "Delete not yet available";

            try
            {
                // load from file, SessionData or record //
                bool bRet = this.LoadReport(sPathname, out sError);
                if (bRet == false) { return false; }

                // determine determine filesystem or database //
                bool bFilesystem = File.Exists(sPathname);
                string sFolder = Path.GetDirectoryName(sPathname);
                if (Directory.Exists(sFolder)) { bFilesystem = true; }
                if (sPathname.Contains(".")) { bFilesystem = true; }
                if (sPathname.Contains("\\")) { bFilesystem = true; }
                if (sPathname.Contains("/")) { bFilesystem = true; }

                bool bIsStockReport = this.IsReportPathnameStockLocation(sPathname, out sPromptMessage);
                // A stock report returns true with bDeleted false: the call worked but nothing was
                // removed, and the prompt explains why. Callers must check bDeleted as well as the
                // return value.
                if (bIsStockReport)
                {
                    bDeleted = false;
                    sPromptMessage = "Hey, it looks like this might be a stock report.\r\n\r\nSorry, you can't delete those.";
                    return true;
                }
                else
                {
                    // The report object performs the removal; its result becomes bDeleted, and
                    // false is also returned when it fails.
                    bDeleted = this.RptReport.DeleteReport(out sError);
                    if (bDeleted == false) { return false; }

                    return true;
                }
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
            }

            return false;
        }

        public bool GetReportRpxFileData(string sPathname,  out string sReportRpxBase64String, out string sReportPathname, 
                                         out string sError)
        {
            sError = "";
            sReportRpxBase64String = "";
            // Default download name, kept if loading fails. On success it becomes the report title
            // plus .rpx; for example, the title Sales gives Sales.rpx.
            sReportPathname = "Report.rpx";
            try
            {
                // load from file, SessionData or record //
                bool bRet = this.LoadReport(sPathname, out sError);
                if (bRet == false) { return false; }

                // Serializes the loaded report, including edits held in the session copy, to a
                // Base64 string.
                sReportRpxBase64String = this.RptReport.SaveToBase64String(ref sError);
                sReportPathname = this.RptReport.GetTitle();
                sReportPathname = sReportPathname + ".rpx";
                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
            }

            return false;
        }

        public bool PerformMenuItem(st.MenuCmdItem MenuCmdItem, out string sNewObjectId, out st.MenuCmdItem PostProcessMenuCmdItem,
                                    out string sError)
        {
            sNewObjectId = "";
            PostProcessMenuCmdItem = null;
            sError = "";

            try
            {
                // load from file, SessionData or record //
                bool bRet = this.LoadReport(MenuCmdItem.TargetReportPath, out sError);
                if (bRet == false) { return false; }

                // The target object must exist in the preview or design output; otherwise false is
                // returned and the command is not run.
                rpt.DisplayObject ReportDisplayObject = this.GetRptDisplayObject(MenuCmdItem.TargetReportPath, MenuCmdItem.TargetReportObjectId);
                if (ReportDisplayObject == null) { return false; }

                // True is returned once the command has run. Its outcome is reported only through
                // sError, sNewObjectId and PostProcessMenuCmdItem.
                this.RptReport.PerformMenuItem(MenuCmdItem, out sNewObjectId, out PostProcessMenuCmdItem, out sError);
                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
            }

            return false;
        }

        /// <summary>
        /// Import report
        /// </summary>
        public bool ImportReport(byte[] FileContents, string sFilename, out string sError)
        {
            sError = "";
            try
            {
                // load file object as string //
                string sLayoutFileContents = Encoding.Default.GetString(FileContents);
                bool bRet = this.LoadReport(sLayoutFileContents, out sError);
                if (bRet == false) 
                {
                    return false; 
                }
                // check for loaded report //
                if (this.RptReport == null) { return false; }

                // filename
                string sName = Path.GetFileNameWithoutExtension(sFilename);

                // save to db - reportset, page, display objects - generates new guids //
                string sNewGuid = "";
                // The new record takes the upload's file name without extension, e.g. Sales.rpx
                // becomes Sales. The generated GUID is not returned to the caller.
                bool bRet2 = this.RptReport.SaveToNewRecordset(out sNewGuid, sName, out sError);
                if (bRet2 == false) 
                {
                    return false; 
                }
                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
            }

            return false;
        }
        /// <summary>
        /// Export report
        /// </summary>
        public bool Export(string ExportType, string ExportFileExt, string ContentTitle, out byte[] ExportData, out string sExportFilename, out string sExportResults, out string sExportError)
        {
            ExportData = null;
            sExportFilename = "";
            sExportResults = "";
            sExportError = "";

            try
            {
                st.GlobalVars stGlobalVars = SessionData.GetStGlobalVarsFromSession();

                // These defaults are overwritten by Build or by the report's Export along the way.
                ExportData = new byte[0];
                sExportError = "Export is not available for: " + ExportType + ", " + ExportFileExt;
                sExportResults = "";

                // build filename //
                sExportFilename = ContentTitle + " " + DateTime.Now.ToShortDateString();
                sExportFilename = Path.ChangeExtension(sExportFilename, ExportFileExt);

                // filter filename chars //
                bool bRet = false;
                // Every character invalid in file names or paths becomes a dash, so date
                // separators such as '/' cannot split the name into folders.
                string sInvalidChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
                foreach (char c in sInvalidChars)
                {
                    sExportFilename = sExportFilename.Replace(c.ToString(), "-");
                }

                // guid //
                string sGuid = System.Guid.NewGuid().ToString().ToUpper();
                string sTempFilename = sGuid;

                // get temp path for exports subfolder //
                string sTempExportsDirectory = st.Globals.GetDownloadsTempExportsDirectory();
                string sTempPath = Path.Combine(sTempExportsDirectory, sTempFilename);
                // append extension //
                sTempPath = Path.ChangeExtension(sTempPath, ExportFileExt);

                // reload and build again //
                bRet = this.Build(out sExportError);
                if (!bRet)
                {
                    return false;
                }

                // generate report to temp file //
                bRet = this.RptReport.Export(sTempPath, out sExportError);
                if (!bRet)
                {
                    return false;
                }
                if (!File.Exists(sTempPath))
                {
                    sExportError = "Temp export file doesn't exist: " + sTempPath;
                    return false;
                }

                // get file contents //
                ExportData = File.ReadAllBytes(sTempPath);
                if (ExportData == null)
                {
                    sExportError = "Exported file contains no data: " + sTempPath;
                    return false;
                }

                // delete temp //
                File.Delete(sTempPath);

                return bRet;
            }
            catch (Exception ex)
            {
                sExportError = ex.Message + "\r\n\r\n" + ex.StackTrace;
            }

            return false;
        }

        public bool MoveRecordPosition(string ContentType, string sPathname, string RecordId, 
                                       string AddXPosInches, string AddYPosInches, out string sError)
        {
            sError = "";
            try
            {
                // ensure this.Report is loaded from pathname //
                bool bRet = this.LoadReport(sPathname, out sError);
                if (bRet == false) { return false; }
                if (this.RptReport == null) { return false; }

                // True is returned once the move call finishes; the report object reports its own
                // failures only in sError. The offsets are passed on as strings in inches.
                this.RptReport.MoveRecordPosition(RecordId, AddXPosInches, AddYPosInches, ref sError);
                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
            }

            return false;
        }

        public bool ResizeRecordPosition(string ContentType, string sPathname, string RecordId,
                                         string AddXPosInches, string AddYPosInches, string AddWidthInches, string AddHeightInches,
                                         out string sError)
        {
            sError = "";
            try
            {
                // ensure this.Report is loaded from pathname //
                bool bRet = this.LoadReport(sPathname, out sError);
                if (bRet == false) { return false; }
                if (this.RptReport == null) { return false; }

                // Position and size offsets, all strings in inches, are applied in one call. As
                // with move, true is returned regardless, and problems appear only in sError.
                this.RptReport.ResizeRecordPosition(RecordId, AddXPosInches, AddYPosInches, AddWidthInches, AddHeightInches, ref sError);
                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
            }

            return false;
        }

        public bool InsertNewReportObject(string ContentType, string sPathname, string sRecordSystemType, string sRecordValue,
                                          string XPosInches, string YPosInches, out string sNewObjectId, out string sError)
        {
            sNewObjectId = "";
            sError = "";
            try
            {
                // ensure this.Report is loaded from pathname //
                bool bRet = this.LoadReport(sPathname, out sError);
                if (bRet == false) { return false; }
                if (this.RptReport == null) { return false; }

                // Unlike move and resize, this returns the report object's own result, and the new
                // object's id comes back in sNewObjectId.
                bool bInserted = this.RptReport.InsertNewReportObject(sRecordSystemType, sRecordValue, XPosInches, YPosInches,
                                                                      ref sNewObjectId, ref sError);
                return bInserted;
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
            }

            return false;
        }

        public bool PropertyEditorAddItem(string ContentType, string PropertyId, string Value, string DbTable, string RecordId, 
                                          string ObjectType, out string sNewObjectId, out string sError)
        {
            sNewObjectId = "";
            sError = "";
            try
            {
                // ensure this.Report is loaded from pathname //
                bool bRet = this.LoadReport(this.sPathname, out sError);
                // The report is loaded by this instance's sPathname rather than a parameter, so
                // sPathname must be set on the model first; an empty value fails the load.
                if (bRet == false) { return false; }
                if (this.RptReport == null) { return false; }

                // RecordId and ObjectType tell the report object where the new item goes. Its id
                // is returned in sNewObjectId.
                return this.RptReport.AddNewReportObject(PropertyId, Value, RecordId, ObjectType, ref sNewObjectId, ref sError);
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
            }

            return false;
        }

        public bool PropertyEditorDeleteItem(string ContentType, string PropertyId, string Value, string DbTable, string RecordId, string DeleteItemId,
                                             string ObjectType, out string sNewObjectId, out string sError)
        {
            sNewObjectId = "";
            sError = "";
            try
            {
                // ensure this.Report is loaded from pathname //
                bool bRet = this.LoadReport(this.sPathname, out sError);
                // Same loading rule as PropertyEditorAddItem: the instance's sPathname must
                // already be set.
                if (bRet == false) { return false; }
                if (this.RptReport == null) { return false; }

                // DeleteItemId names the item to remove; any id the report object produces comes
                // back in sNewObjectId.
                return this.RptReport.DeleteReportObject(PropertyId, Value, RecordId, DeleteItemId, ObjectType, ref sNewObjectId, ref sError);
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
            }

            return false;
        }

        public bool GetReportDesignToolsHtml(string Pathname, string ToolType, string OnClickFunction, string OnDragStartFunction,
                                             out string sHtml, out string sError)
        {
            sHtml = "";
            sError = "";
            try
            {
                // ensure this.Report is loaded from pathname //
                bool bRet = this.LoadReport(Pathname, out sError);
                if (bRet == false) { return false; }
                if (this.RptReport == null) { return false; }

                // The tool HTML comes from the report object, with the handler names passed
                // through. True is returned even if the report object writes an error into sError.
                this.RptReport.GetDesignToolsHtml(ToolType, OnClickFunction, OnDragStartFunction, ref sHtml, ref sError);
                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message + "\r\n\r\n" + ex.StackTrace;
            }

            return false;
        }

    }
}
