/*
 * Opens the application's views as tabs and tool windows in dockPanel, and saves and restores the
 * main window's state. Each grid opener builds a new FormRecordsetGridView, pairs it with a
 * recordset and display options made from Program.GlobalVars, tags it with a content-type name,
 * titles it and shows it in the document area, so calling an opener twice opens two tabs. The
 * filter, properties, settings, notes and report-design tool windows are kept in fields. The Show
 * methods reuse a tool window while it is still attached to dockPanel, build a new one otherwise,
 * and pin it open through OpenDockContent. Settings and Notes are split into the Properties pane,
 * so Properties is created before them. On closing, window geometry, dock layout and home-view
 * icons are saved, keyed by the instance string that CheckMultipleInstances sets.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static System.Windows.Forms.Ribbon;
using cal;
using System.Net.Sockets;
using cysafen;
using wipdata;
using radata;
using rptdata;
using System.IO;
using System.Data.Odbc;
using System.Drawing.Drawing2D;
using System.Windows.Forms.Design;
using System.Data.Common;
using System.Net.Mail;
using WeifenLuo.WinFormsUI.Docking;
using System.Xml.Linq;



namespace st
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Template shared by every grid opener below: a fresh FormRecordsetGridView owned by this
        /// form, a recordset for the data, default RecordsetGridDisplayOptions, a content tag, a
        /// title, and Document|Float dock areas. The tab can move between the document area and a
        /// floating window but can never go into a side dock.
        /// </summary>
        private void AddInvoiceGridViewToDock()
        {
            // Nothing checks for an invoice tab that is already open, so each call adds another
            // one.
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new InvoiceSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            // The tag is the enum member's name as text, here the string "INVOICEGRID", not its
            // numeric value.
            f.sContentDescription = BaseDataSet.CONTENTTYPE.INVOICEGRID.ToString();
            // Text is the window caption and TabText the tab label; this opener and each one below
            // give both the same string.
            f.Text = "Invoices";
            f.TabText = "Invoices";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            // dockPanel hosts every window opened in this file; DockState.Document places the form
            // as a tab in its document area.
            f.Show(dockPanel, DockState.Document);
        }

        /// <summary>
        /// Repeats the invoice template exactly. Adding a new grid type means copying one of these
        /// openers and changing only the recordset class, the CONTENTTYPE member and the two
        /// titles.
        /// </summary>
        private void AddCustomColumnsGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new ColumnSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.CUSTOMCOLUMNSGRID.ToString();
            f.Text = "Custom fields";
            f.TabText = "Custom fields";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        private void AddToolControlGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new ToolControlSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.TOOLCONTROLGRID.ToString();
            f.Text = "Tool Control";
            f.TabText = "Tool Control";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        private void AddBillingRatesGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new BillingRateSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.BILLINGRATESGRID.ToString();
            f.Text = "Billing Rates";
            f.TabText = "Billing Rates";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        private void AddUserLicensesGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new LicenseSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.LICENSESGRID.ToString();
            f.Text = "User Licenses";
            f.TabText = "User Licenses";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        /// <summary>
        /// As with every grid here, the display options are the generic
        /// RecordsetGridDisplayOptions; nothing specific to this view is set.
        /// </summary>
        private void AddHolidaysGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new MeetingSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.HOLIDAYSGRID.ToString();
            f.Text = "Holidays";
            f.TabText = "Holidays";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        private void AddEmployeeScheduleGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new ScheduleSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.EMPLSCHEDULESGRID.ToString();
            f.Text = "Employee schedules";
            f.TabText = "Employee schedules";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        private void AddScriptsGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new ScriptSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.SCRIPTGRID.ToString();
            f.Text = "Scripts";
            f.TabText = "Scripts";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        private void AddAiGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new AiProviderSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.AIGRID.ToString();
            f.Text = "AI Providers";
            f.TabText = "AI Providers";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        private void AddRolesGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new RoleSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.ROLEGRID.ToString();
            f.Text = "Roles";
            f.TabText = "Roles";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        private void AddProjectControlGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new ProjectControlSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.PROJECTCONTROLGRID.ToString();
            f.Text = "Project Control";
            f.TabText = "Project Control";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        private void AddAttachmentsGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new AttachmentSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.ATTACHMENTSGRID.ToString();
            f.Text = "Attachments";
            f.TabText = "Attachments";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        /// <summary>
        /// Returns the shown form so the caller can keep working with the view. The group is
        /// written twice: as an int into the display options and as the enum into the view's
        /// WipData, and both must name the same group.
        /// </summary>
        private FormWipGridView AddWipGridViewToDock(WipData.WIP_GROUP nGroup)
        {
            FormWipGridView f = new FormWipGridView(this);
            // The view's constructor may already supply display options, and new ones are made
            // only when it did not. The cast that follows requires whatever options exist to be
            // WipGridDisplayOptions, or it throws InvalidCastException.
            if (f.DisplayOptions == null)
            {
                f.DisplayOptions = new WipGridDisplayOptions(Program.GlobalVars);
            }
            ((WipGridDisplayOptions)f.DisplayOptions).nWipGroup = (int)nGroup;
            f.WipData.nGroup = nGroup;
            // GetGroupName turns the group into the caption used for both title and tab, so each
            // group's tab carries its own name.
            string sGroup = WipData.GetGroupName(nGroup);

            // Unlike the grid openers, the content tag is this fixed phrase rather than a
            // CONTENTTYPE name, and it is the same for every group; only the title tells the
            // groups apart.
            f.sContentDescription = "Work In Progress";
            f.Text = sGroup;
            f.TabText = sGroup;
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);

            return f;
        }

        /// <summary>
        /// Unlike the WIP opener, this always gives the view new ResourceAllocationDisplayOptions.
        /// It records the view type as an int in the options and as the enum in RaData, and both
        /// must agree. The shown form is returned to the caller.
        /// </summary>
        private FormResourceAllocationView AddResourceAllocationViewToDock(RaData.VIEWTYPE nViewType)
        {
            FormResourceAllocationView f = new FormResourceAllocationView(this);
            f.DisplayOptions = new ResourceAllocationDisplayOptions(Program.GlobalVars);
            ((ResourceAllocationDisplayOptions)f.DisplayOptions).nViewType = (int)nViewType;
            f.RaData.nViewType = nViewType;

            // The caption comes from the view type alone, so two views of the same type get
            // identical tab labels.
            string sViewName = RaData.GetViewName(nViewType);

            f.sContentDescription = BaseDataSet.CONTENTTYPE.RAVIEW.ToString();
            f.Text = sViewName;
            f.TabText = sViewName;
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);

            return f;
        }

        /// <summary>
        /// The barcode scan view gets only BaseDisplayOptions; unlike the grids, no recordset is
        /// assigned to it.
        /// </summary>
        private void AddBarcodeScanViewToDock()
        {
            FormBarcodeScanView f = new FormBarcodeScanView(this);
            f.DisplayOptions = new BaseDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.BARCODESCAN.ToString();
            f.Text = "Scan Barcodes";
            f.TabText = "Scan Barcodes";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        /// <summary>
        /// Public so that other code can open a report. The path is only stored in
        /// ReportDisplayOptions and is not checked here for existence or format.
        /// </summary>
        public void AddReportViewToDock(string sRptPathname)
        {
            FormReportView f = new FormReportView(this);
            ReportDisplayOptions r = new ReportDisplayOptions(Program.GlobalVars);
            r.sRptPathname = sRptPathname;
            f.DisplayOptions = r;


            f.sContentDescription = BaseDataSet.CONTENTTYPE.REPORTVIEW.ToString();
            // Every report tab is titled "Report" whatever the file, so several open reports share
            // the same label.
            f.Text = "Report";
            f.TabText = "Report";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        /// <summary>
        /// The custom, scheduled report, import, export and script openers that follow differ only
        /// in recordset, tag and title.
        /// </summary>
        private void AddCustomReportsGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new ReportSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.CUSTOMREPORTSGRID.ToString();
            f.Text = "Custom Reports";
            f.TabText = "Custom Reports";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        private void AddScheduledReportsGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new ScheduledReportSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.SCHEDULEDREPORTSGRID.ToString();
            f.Text = "Scheduled Reports";
            f.TabText = "Scheduled Reports";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        private void AddScheduledImportsGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new ScheduledImportSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.SCHEDULEDIMPORTSGRID.ToString();
            f.Text = "Scheduled Imports";
            f.TabText = "Scheduled Imports";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        private void AddScheduledExportsGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new ScheduledExportSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.SCHEDULEDEXPORTSGRID.ToString();
            f.Text = "Scheduled Exports";
            f.TabText = "Scheduled Exports";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        private void AddScheduledScriptsGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new ScheduledScriptSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.SCHEDULEDSCRIPTSGRID.ToString();
            f.Text = "Scheduled Scripts";
            f.TabText = "Scheduled Scripts";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        /// <summary>
        /// The required scans, barcode macros and barcode rules grids use the recordset template;
        /// they are separate from the barcode scan view above, which has no recordset.
        /// </summary>
        private void AddRequiredScansGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new BarcodeReqSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.BARCODEREQGRID.ToString();
            f.Text = "Required Scans";
            f.TabText = "Required Scans";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        private void AddBarcodeMacrosGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new BarcodeMacroSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.BARCODEMACROSGRID.ToString();
            f.Text = "Barcode Macros";
            f.TabText = "Barcode Macros";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        private void AddBarcodeRulesGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new BarcodeRuleSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.BARCODERULESGRID.ToString();
            f.Text = "Barcode Rules";
            f.TabText = "Barcode Rules";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        /// <summary>
        /// The email grids each get their own recordset and tag, so accounts, outbox and sent items
        /// open as separate tabs.
        /// </summary>
        private void AddEmailAccountsGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new EmailAccountsSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.EMAILACCOUNTSGRID.ToString();
            f.Text = "Email Accounts";
            f.TabText = "Email Accounts";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        private void AddEmailOutboxGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new EmailOutboxSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.EMAILOUTBOXGRID.ToString();
            f.Text = "Outbox";
            f.TabText = "Outbox";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        private void AddEmailSentGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new EmailSentSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.EMAILSENTGRID.ToString();
            f.Text = "Sent Items";
            f.TabText = "Sent Items";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        private void AddOvertimeGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new OvertimeSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.OVERTIMEGRID.ToString();
            f.Text = "Overtime rules";
            f.TabText = "Overtime rules";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        private void AddPayPeriodsGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new PayPeriodSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.PAYPERIODSGRID.ToString();
            f.Text = "Pay periods";
            f.TabText = "Pay periods";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        private void AddAssemblyLinesGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new AssemblyLineSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.ASSYLINEGRID.ToString();
            f.Text = "Assembly lines";
            f.TabText = "Assembly lines";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        private void AddRoundingGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new RoundingSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.ROUNDINGGRID.ToString();
            f.Text = "Rounding";
            f.TabText = "Rounding";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        private void AddPortfolioGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new PortfolioSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.PORTFOLIOGRID.ToString();
            f.Text = "Project portfolios";
            f.TabText = "Project portfolios";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        private void AddApproveTimesheetsGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new TimesheetSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.APPROVETIMESHEETS.ToString();
            f.Text = "Approve timesheets";
            f.TabText = "Approve timesheets";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        private void AddLockDateRangesGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new TimesheetLockDatesSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.LOCKDATERANGESGRID.ToString();
            f.Text = "Lock Dates";
            f.TabText = "Lock Dates";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        private void AddMilestoneGridViewToDock()
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = new MilestoneSet(Program.GlobalVars);
            f.DisplayOptions = new RecordsetGridDisplayOptions(Program.GlobalVars);


            f.sContentDescription = BaseDataSet.CONTENTTYPE.MILESTONEGRID.ToString();
            f.Text = "Billing milestones";
            f.TabText = "Billing milestones";
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        /// <summary>
        /// Public entry point for callers that have already built their own recordset and options.
        /// The caller also supplies the content tag as a plain string, so nothing here ties it to a
        /// CONTENTTYPE name.
        /// </summary>
        public void AddNewGridViewToDock(BaseDataSet Recordset, BaseDisplayOptions DisplayOptions, string sTitle, string sContent)
        {
            FormRecordsetGridView f = new FormRecordsetGridView(this);
            f.Recordset = Recordset;
            f.DisplayOptions = DisplayOptions;

            f.sContentDescription = sContent;
            f.Text = sTitle;
            f.TabText = sTitle;
            f.DockAreas = DockAreas.Document | DockAreas.Float;
            f.Show(dockPanel, DockState.Document);
        }

        /// <summary>
        /// Replaces whatever filter window the field held. The filter starts collapsed on the left
        /// auto-hide strip and may float or dock left or right, but never in the document area.
        /// </summary>
        private void AddViewFilterToDock()
        {
            FormViewFilter = new FormViewFilter(this);
            // TabText is copied from the caption the constructor set, so the tab and the caption
            // match.
            FormViewFilter.TabText = FormViewFilter.Text;
            FormViewFilter.DockAreas = DockAreas.Float | DockAreas.DockLeft
                | DockAreas.DockRight;
            FormViewFilter.Show(dockPanel, DockState.DockLeftAutoHide);
        }

        /// <summary>
        /// Properties starts pinned open on the right rather than auto-hidden.
        /// </summary>
        private void AddViewPropertiesToDock()
        {
            FormViewProperties = new FormViewProperties(this);
            FormViewProperties.TabText = "Properties";
            FormViewProperties.DockAreas = DockAreas.Float | DockAreas.DockLeft
                | DockAreas.DockRight;
            FormViewProperties.Show(dockPanel, DockState.DockRight);
        }

        /// <summary>
        /// Settings is split into the Properties pane, so Properties must exist first;
        /// OpenDockContent pins it open before the split is made.
        /// </summary>
        private void AddViewSettingsToDock()
        {
            if(FormViewProperties == null)
            {
                AddViewPropertiesToDock();
            }
            OpenDockContent(FormViewProperties);
            FormViewSettings = new FormViewSettings(this);
            FormViewSettings.TabText = "Settings";
            FormViewSettings.DockAreas = DockAreas.Float | DockAreas.DockLeft
                | DockAreas.DockRight;
            // Shows Settings in the lower 30% of the Properties pane (the 0.3 proportion),
            // stacking the two windows in one side group.
            FormViewSettings.Show(FormViewProperties.Pane, DockAlignment.Bottom, 0.3);
            // Both windows are then set to the right auto-hide strip, Properties before Settings,
            // so each ends collapsed as a tab there until it is opened.
            FormViewProperties.Show(dockPanel, DockState.DockRightAutoHide);
            FormViewSettings.Show(dockPanel, DockState.DockRightAutoHide);

        }

        /// <summary>
        /// Built like Settings, below Properties with the same 0.3 split; unlike Settings, Notes
        /// may also dock at the bottom.
        /// </summary>
        private void AddViewNotesToDock()
        {
            if (FormViewProperties == null)
            {
                AddViewPropertiesToDock();
            }
            OpenDockContent(FormViewProperties);
            FormViewNotes = new FormViewNotes(this);
            FormViewNotes.TabText = "Notes";
            FormViewNotes.DockAreas = DockAreas.Float | DockAreas.DockLeft
                | DockAreas.DockRight | DockAreas.DockBottom;
            FormViewNotes.Show(FormViewProperties.Pane, DockAlignment.Bottom, 0.3);
            FormViewProperties.Show(dockPanel, DockState.DockRightAutoHide);
            FormViewNotes.Show(dockPanel, DockState.DockRightAutoHide);

        }

        /// <summary>
        /// A window whose DockPanel is null has been detached (CloseAllDockViews does this), so it
        /// is replaced by a new one rather than reused. Either way, OpenDockContent pins it and
        /// shows it.
        /// </summary>
        public void ShowProperties()
        {
            if (FormViewProperties != null && FormViewProperties.DockPanel != null)
            {
                OpenDockContent(this.FormViewProperties);
            }
            else
            {
                AddViewPropertiesToDock();
                OpenDockContent(this.FormViewProperties);
            }
            // The window is passed to MainForm.ShowGlowingRectangleOnTimer only after it is
            // visible.
            MainForm.ShowGlowingRectangleOnTimer(this.FormViewProperties);
        }

        /// <summary>
        /// Follows the same reuse-or-rebuild rule as ShowProperties. A rebuilt filter starts
        /// auto-hidden, and OpenDockContent turns DockLeftAutoHide into DockLeft so it stays open.
        /// </summary>
        public void ShowFilterView()
        {
            if (FormViewFilter != null && FormViewFilter.DockPanel != null)
            {
                OpenDockContent(this.FormViewFilter);
            }
            else
            {
                AddViewFilterToDock();
                OpenDockContent(this.FormViewFilter);
            }
            MainForm.ShowGlowingRectangleOnTimer(this.FormViewFilter);
        }

        /// <summary>
        /// Follows the same reuse-or-rebuild rule; building Settings may also create Properties.
        /// </summary>
        public void ShowSettings()
        {
            if (FormViewSettings != null && FormViewSettings.DockPanel != null)
            {
                OpenDockContent(this.FormViewSettings);
            }
            else
            {
                AddViewSettingsToDock();
                OpenDockContent(this.FormViewSettings);
            }
            if(this.FormViewSettings != null)
            {
                // Settings is refreshed with ActiveDockContent each time it is shown, so it
                // reflects whichever view is active at that moment.
                this.FormViewSettings.RefreshDockContent(ActiveDockContent);
            }

            MainForm.ShowGlowingRectangleOnTimer(this.FormViewSettings);
        }

        /// <summary>
        /// Works like ShowSettings, but for the Notes window.
        /// </summary>
        public void ShowNotes()
        {
            if (FormViewNotes != null && FormViewNotes.DockPanel != null)
            {
                OpenDockContent(this.FormViewNotes);
            }
            else
            {
                AddViewNotesToDock();
                OpenDockContent(this.FormViewNotes);
            }
            if (this.FormViewNotes != null)
            {
                // Refreshing with the active content ties the notes shown to the current view.
                this.FormViewNotes.RefreshDockContent(this.ActiveDockContent);
            }
            MainForm.ShowGlowingRectangleOnTimer(this.FormViewNotes);
        }

        /// <summary>
        /// The report design tools dock only left or right; they cannot float or go into the
        /// document area.
        /// </summary>
        private void AddReportDesignToolsToDock()
        {
            FormReportDesignTools = new FormReportDesignTools(this);
            FormReportDesignTools.TabText = "Reporting";
            FormReportDesignTools.DockAreas = DockAreas.DockLeft | DockAreas.DockRight;
            FormReportDesignTools.Show(dockPanel, DockState.DockRight);
        }

        public void ShowReportDesignTools()
        {
            // Only an administrator can open these tools. With no login, or with a non-admin
            // login, the call returns without showing anything.
            if (Program.GlobalVars.UserLogin == null || !Program.GlobalVars.UserLogin.bAdmin) return;

            if (FormReportDesignTools != null && FormReportDesignTools.DockPanel != null)
            {
                OpenDockContent(this.FormReportDesignTools);
            }
            else
            {
                AddReportDesignToolsToDock();
                OpenDockContent(this.FormReportDesignTools);
            }
            MainForm.ShowGlowingRectangleOnTimer(this.FormReportDesignTools);
        }

        /// <summary>
        /// Does nothing when the field is null, so it can be called whether or not the tools are
        /// open.
        /// </summary>
        public void CloseReportDesignTools()
        {
            // The field is cleared first: detaching the pane raises the panel's events, which
            // clear it too or come back here.
            FormReportDesignTools Tools = FormReportDesignTools;
            if(Tools != null)
            {
                FormReportDesignTools = null;
                // A window not attached to any panel skips the detach and close steps and is only
                // disposed.
                if (Tools.DockPanel != null)
                {
                    // Detaching and then closing is the same sequence CloseAllDockViews uses to
                    // remove documents.
                    Tools.DockHandler.DockPanel = null;
                    Tools.DockHandler.Close();
                }
                // Dispose runs in both cases, so this instance is never shown again;
                // ShowReportDesignTools builds a new one next time.
                Tools.Dispose();
            }
        }

        /// <summary>
        /// File.Delete raises no error when the file is absent, but it fails if the folder is
        /// missing or the file is in use.
        /// </summary>
        private void DeleteDockContentLayoutFile()
        {
            File.Delete(GetDockContentsLayoutFilePath());
        }

        /// <summary>
        /// SuspendLayout and ResumeLayout bracket the whole teardown, so the panel lays itself out
        /// once at the end instead of after each removal.
        /// </summary>
        private void CloseAllDockViews()
        {
            dockPanel.SuspendLayout();
            // The four tool windows are only detached, not closed or disposed, and their fields
            // stay set. The Show methods then see a null DockPanel and build fresh instances.
            if (this.FormViewFilter != null)
            {
                this.FormViewFilter.DockPanel = null;
            }
            if (FormViewProperties != null)
            {
                FormViewProperties.DockPanel = null;
            }
            if (FormViewSettings != null)
            {
                FormViewSettings.DockPanel = null;
            }
            if (FormViewNotes != null)
            {
                FormViewNotes.DockPanel = null;
            }

            // DocumentsToArray returns a separate array, so closing documents inside the loop does
            // not change the sequence being walked.
            foreach (IDockContent document in dockPanel.DocumentsToArray())
            {
                // IMPORTANT: dispose all panes.
                document.DockHandler.DockPanel = null;
                document.DockHandler.Close();
            }
            // FloatWindows is copied with ToList for the same reason before each float window is
            // disposed.
            foreach (FloatWindow window in dockPanel.FloatWindows.ToList()) window.Dispose();

            dockPanel.ResumeLayout();
        }

        /// <summary>
        /// Pins an auto-hidden window to the matching docked state so it stays open; for example,
        /// DockRightAutoHide becomes DockRight. Other states, including Document and Float, are
        /// left as they are, and a null window is ignored.
        /// </summary>
        private void OpenDockContent(DockContent Window)
        {
            if (Window == null)
                return;

            if (Window.DockState == DockState.DockLeftAutoHide)
                Window.DockState = DockState.DockLeft;
            if (Window.DockState == DockState.DockRightAutoHide)
                Window.DockState = DockState.DockRight;
            if (Window.DockState == DockState.DockBottomAutoHide)
                Window.DockState = DockState.DockBottom;
            if (Window.DockState == DockState.DockTopAutoHide)
                Window.DockState = DockState.DockTop;

            // Displays the window in the state set above.
            Window.Show();
        }

        /// <summary>
        /// Saves position and size for this instance first, then the dock layout, then the home
        /// view's custom icons when a home view exists.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            Globals.SaveFormSizeAndLocationToReg(this, sAppInstance, true, "", "", "");
            SaveDockContentToFile();
            if (FormHomeView != null)
            {
                FormHomeView.SaveCustomIconsToReg();
            }
            
        }

        /// <summary>
        /// Counts running processes with the same executable name, which includes this one, and
        /// uses the count to choose per-instance registry settings. With three copies running,
        /// sAppInstance is "Instance3". Because the name comes from a count, a copy started after
        /// another has exited can get the same name as one still running.
        /// </summary>
        public void CheckMultipleInstances()
        {
            // These defaults remain if the lookup returns null: one instance and an empty suffix,
            // so the registry path ends at "Dialogs\".
            nAppInstances = 1;
            sAppInstance = "";

            Process[] arr = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location));
            if (arr == null) return;
            nAppInstances = arr.Length;
            // Math.Max keeps the count at 1 or more even if no matching process is found, so the
            // suffix is at least "Instance1".
            nAppInstances = Math.Max(nAppInstances, 1);
            sAppInstance = "Instance" + nAppInstances.ToString();
        }

        /// <summary>
        /// Writes position and size as two numbers separated by a space, e.g. "120 80" and "1024
        /// 768". This is the format LoadSizeAndLocationFromReg splits on ' '; the maximized flag is
        /// stored as "1" or "0".
        /// </summary>
        private void SaveSizeAndLocationToReg()
        {
            bool bMaximized = (this.WindowState == FormWindowState.Maximized);

            Globals.SetRegKey(
                @"FenmeNex\Dialogs\" + sAppInstance,
                "TL Stand-alone Dlg Location",
                Location.X.ToString() + " " + Location.Y.ToString()
                );

            Globals.SetRegKey(
                @"FenmeNex\Dialogs\" + sAppInstance,
                "TL Stand-alone Dlg Size",
                Size.Width.ToString() + " " + Size.Height.ToString()
                );


            Globals.SetRegKey(
                @"FenmeNex\Dialogs\" + sAppInstance,
                "TL Stand-alone Dlg Maximized",
                bMaximized ? "1" : "0"
                );
        }

        private void LoadSizeAndLocationFromReg()
        {
            // Check whether the original window was maximized.
            bool bMaximized = Globals.StringToBool(Globals.GetRegKey(
                @"FenmeNex\Dialogs\" + sAppInstance,
                "TL Stand-alone Dlg Maximized"));

            // When the flag is set, the window is maximized and the stored location and size are
            // never applied.
            if (bMaximized)
            {
                this.WindowState = FormWindowState.Maximized;
                return;
            }

            string sLocation = Globals.GetRegKey(
                @"FenmeNex\Dialogs\" + sAppInstance,
                "TL Stand-alone Dlg Location");

            // An absent or empty value leaves the location the form already has.
            if (sLocation != null && sLocation.Length > 0)
            {
                string[] sArray = sLocation.Split(' ');
                if (sArray != null && sArray.Length > 0)
                {
                    Location = new Point(
                        Convert.ToInt32(sArray[0]),
                        Convert.ToInt32(sArray[1])
                        );
                }
            }

            string sSize = Globals.GetRegKey(
                @"FenmeNex\Dialogs\" + sAppInstance,
                "TL Stand-alone Dlg Size");

            if (sSize != null && sSize.Length > 0)
            {
                string[] sArray = sSize.Split(' ');
                if (sArray != null && sArray.Length > 0)
                {
                    Size d = new Size(
                        Convert.ToInt32(sArray[0]),
                        Convert.ToInt32(sArray[1])
                        );

                    // Stored sizes are raised to at least 400 by 250; for example, "300 900"
                    // becomes 400 by 900.
                    d.Width = Math.Max(d.Width, 400);
                    d.Height = Math.Max(d.Height, 250);

                    Size = d;
                }
            }

            // The troubleshooting messages report the raw stored location string and the size
            // after clamping.
            Program.CheckDisplayTroubleshootingMsg("Main form location: " + sLocation);
            Program.CheckDisplayTroubleshootingMsg("Main form size: " + Size.ToString());
            Program.CheckDisplayTroubleshootingMsg("Main form on screen : " + (Globals.IsOnScreen(this) ? "Yes" : "No"));

            // When Globals.IsOnScreen reports false for the restored bounds, the form is centered
            // on screen instead.
            if (!Globals.IsOnScreen(this)) this.CenterToScreen();
        }

        private void UserLoginButton_Click(object sender, EventArgs e)
        {
            OpenUserLoginForm();
        }

        /// <summary>
        /// Closes the splash form before the modal login dialog. It then loads saved login values
        /// and passes Program.GlobalVars.UserLogin to the dialog.
        /// </summary>
        private void OpenUserLoginForm()
        {
            Program.FormSplash.Close();

            LoadUserLoginFromReg();

            FormLogin F = new FormLogin();
            F.UserLogin = Program.GlobalVars.UserLogin;
            F.sAppInstance = sAppInstance;
            // The dialog's return value is not used; IsUserLoginValid alone decides what happens
            // next.
            F.ShowDialog();

            // Only a valid login is saved to the registry and shown by name. Otherwise nothing is
            // saved and the displayed name is not updated.
            if (IsUserLoginValid())
            {
                SaveUserLoginToReg();
                UpdateLoginName();
            }
        }
    }
}
