/*
 * Builds the application's menu tree of home icons for the logged-in user and answers questions
 * about which icons belong on the home page. Each instance creates a fixed set of HomeIcon fields.
 * BuildHomeIconLists sorts them into top-level MenuCmdItem groups in MenuCmdList, choosing the
 * admin or employee group from the login's admin flag. It then strips icons the user lacks rights
 * for and, when the login has the Globals.UF_PMO feature, a further fixed set. The lookup,
 * grouping and counting methods read only MenuCmdList, so they reflect the last build and give
 * empty or null results before the first one. Static helpers turn an ICONTYPE into a display
 * label.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace cysafen
{
    /// <summary>
    /// One instance holds one user's menu. The icon objects are instance fields, so changes a build
    /// makes to them (text, tooltip, bVisible) stay inside that instance.
    /// </summary>
    public class HomeIconLists
    {
        /// <summary>
        /// Set by the constructor. BuildHomeIconLists reads UserLogin and sAppName from it and
        /// hands it to UserSet, so it must be set before any build.
        /// </summary>
        public GlobalVars GlobalVars;

        /// <summary>
        /// Top-level groups, each holding icon items in Items. It starts empty, so FindByUniqueId
        /// returns null and GetHomePageIconsByType returns an empty dictionary until the first
        /// build. Each build assigns a new list rather than clearing this one, so a reference taken
        /// before a rebuild still points to the old tree.
        /// </summary>
        public List<MenuCmdItem> MenuCmdList = new List<MenuCmdItem>();
        /// <summary>
        /// Each icon is created once per instance and reused by every build. A build can overwrite
        /// IconFenmeNex's text and tooltip and set bVisible to false on removed icons. Nothing in
        /// this class restores either change, so a second build on the same instance starts from
        /// the already changed icons.
        /// </summary>
        public HomeIcon IconFenmeNex = new HomeIcon("FenmeNex", Images.INTERNET, "FenmeNex Website", "ShowFenmeNexWebsite", "WEBPAGEST", true, true, ICONTYPE.HELP);
        public HomeIcon IconTutorials = new HomeIcon("Tutorials", Images.VIDEO, "Help with features and capabilities", "ShowFenmeNexVideoWebpage", "WEBPAGETUTORIALS", true, true, ICONTYPE.HELP);
        public HomeIcon IconYouTube = new HomeIcon("YouTube", Images.VIDEO, "YouTube video support", "ShowYouTubeWebpage", "WEBPAGEYOUTUBE", true, true, ICONTYPE.HELP);
        public HomeIcon IconSupport = new HomeIcon("Support", Images.SUPPORT, "Help with FenmeNex", "ShowFenmeNexContactWebpage", "WEBPAGESUPPORT", true, true, ICONTYPE.HELP);
        public HomeIcon IconLicenses = new HomeIcon("User Licenses", Images.RECORD_LICENSES_ENABLED, "Licenses to use FenmeNex", "ShowUserLicensesGridView", "LICENSESGRID", true, true, ICONTYPE.HELP);
        public HomeIcon IconReports = new HomeIcon("Reports", Images.REPORT, "Show a report", "ShowReportView", "REPORTS", true, true, ICONTYPE.MISC);
        public HomeIcon IconScan = new HomeIcon("Scan Barcodes", Images.BARCODE, "Start and stop timers with barcodes", "ShowBarcodeView", "SCANBARCODES", true, true, ICONTYPE.BARCODES);
        /// <summary>
        /// This icon passes the same unique id as IconScan, and IconScan sits earlier in the
        /// General group. A lookup by that id therefore returns IconScan whenever IconScan is still
        /// listed.
        /// </summary>
        public HomeIcon IconTapToStart = new HomeIcon("Tap To Start", Images.TAPTOSTART, "Start and stop timers by touch", "ShowTapToStartView", "SCANBARCODES", true, true, ICONTYPE.BARCODES);
        public HomeIcon IconProjects = new HomeIcon("Projects", Images.RECORD_PROJECT_ENABLED, "Work orders, jobs, projects to log time and expenses to", "ShowProjectsGridView", "PROJECTSGRID", true, true, ICONTYPE.PROJMGMT);
        public HomeIcon IconUsers = new HomeIcon("Users", Images.RECORD_USER_ENABLED, "Employees and workgroups to log time and expenses", "ShowUsersGridView", "USERSGRID", true, true, ICONTYPE.PROJMGMT);
        public HomeIcon IconClients = new HomeIcon("Clients", Images.RECORD_CLIENT_ENABLED, "Your customers for which you perform work", "ShowClientsGridView", "CLIENTSGRID", true, true, ICONTYPE.CUSTOMERS);
        public HomeIcon IconCategories = new HomeIcon("Categories", Images.RECORD_CATEGORY_ENABLED, "The kinds of work you perform on jobs", "ShowCategoryGridView", "CATEGORIESGRID", true, true, ICONTYPE.CUSTOMERS);
        public HomeIcon IconProjectTasks = new HomeIcon("Project Tasks", Images.RECORD_PROJECTTASK_ENABLED, "Individual activities performed on jobs", "ShowProjectTaskGridView", "PROJECTTASKSGRID", true, true, ICONTYPE.PROJMGMT);
        public HomeIcon IconTasksCalendar = new HomeIcon("Task Calendar", Images.CALENDAR_ENABLED, "Scheduled view of individual activities", "ShowProjectTaskCalendarView", "PROJTASKCALENDAR", true, true, ICONTYPE.CALENDARS);
        public HomeIcon IconInventoryGrid = new HomeIcon("Inventory", Images.RECORD_INVENTORY_ENABLED, "Materials and Bill of Materials used on jobs", "ShowInventoryGridView", "INVENTORYGRID", true, true, ICONTYPE.PROJMGMT);
        public HomeIcon IconInvoices = new HomeIcon("Invoices", Images.RECORD_INVOICE_ENABLED, "Bill clients for time and expenses", "ShowInvoiceGridView", "INVOICEGRID", true, true, ICONTYPE.CUSTOMERS);
        public HomeIcon IconToolControl = new HomeIcon("Tool Control", Images.RECORD_TOOLCONTROL_ENABLED, "Check tools in and out", "ShowToolControlGridView", "TOOLCONTROLGRID", true, true, ICONTYPE.MISC);
        public HomeIcon IconTimesheet = new HomeIcon("Timesheet", Images.TIMESHEET, "Employee hours in a weekly view", "ShowTimesheetView", "TIMESHEETGRID", true, true, ICONTYPE.TIMETRK);
        public HomeIcon IconTimelogsGrid = new HomeIcon("Time Logs", Images.RECORD_TIMELOG_ENABLED, "Employee hours in a grid view", "ShowTimelogGridView", "TIMELOGSGRID", true, true, ICONTYPE.TIMETRK);
        public HomeIcon IconTimelogsCalendar = new HomeIcon("Time Log Calendar", Images.CALENDAR_ENABLED, "Employee hours in a calendar", "ShowTimelogCalendarView", "TIMELOGSCALENDAR", true, true, ICONTYPE.CALENDARS);
        public HomeIcon IconTimelogsChart = new HomeIcon("Time Log Chart", Images.CHARTBARS, "Employee hours charted over time", "ShowTimelogChartView", "TIMELOGSCHART", true, true, ICONTYPE.CHARTS);
        public HomeIcon IconExpensesGrid = new HomeIcon("Expenses", Images.RECORD_EXPENSE_ENABLED, "Expenses incured on jobs you performed", "ShowExpenseGridView", "EXPENSESGRID", true, true, ICONTYPE.TIMETRK);
        public HomeIcon IconExpensesCalendar = new HomeIcon("Expense Calendar", Images.CALENDAR_ENABLED, "Expenses in a calendar view", "ShowExpenseCalendarView", "EXPENSESCALENDAR", true, true, ICONTYPE.CALENDARS);
        public HomeIcon IconExpensesChart = new HomeIcon("Expense Chart", Images.CHARTBARS, "Expenses charted over time", "ShowExpenseChartView", "EXPENSESCHART", true, true, ICONTYPE.CHARTS);
        public HomeIcon IconTimeOffGrid = new HomeIcon("Time Off", Images.RECORD_TIMEOFF_ENABLED, "Vacation, PTO, and time off", "ShowTimeOffGridView", "TIMEOFFGRID", true, true, ICONTYPE.TIMETRK);
        public HomeIcon IconTimeOffCalendar = new HomeIcon("Time Off Calendar", Images.CALENDAR_ENABLED, "Time off in calendar view", "ShowTimeOffCalendarView", "TIMEOFFCALENDAR", true, true, ICONTYPE.CALENDARS);
        public HomeIcon IconTimeOffChart = new HomeIcon("Time Off Chart", Images.CHARTBARS, "Time off in chart", "ShowTimeOffChartView", "TIMEOFFCHART", true, true, ICONTYPE.CHARTS);
        public HomeIcon IconWipGrid = new HomeIcon("Work In Progress", Images.WIPJOBS, "Jobs in production now", "ShowWipJobGridView", "WIPGRID", true, true, ICONTYPE.WIP);
        public HomeIcon IconWipEmployeeGrid = new HomeIcon("Employee Status", Images.WIPEMPLOYEES, "Activities employeess are work on now", "ShowWipEmployeeGridView", "WIPEMPLOYEEGRID", true, true, ICONTYPE.WIP);
        public HomeIcon IconWipEmplOnJobsGrid = new HomeIcon("Employees On Jobs", Images.WIPEMPLOYEES, "Which employees are performing work on jobs now", "ShowWipEmployeesOnJobsGridView", "WIPEMPLONJOBSGRID", false, true, ICONTYPE.WIP);
        public HomeIcon IconWipTopJobsGrid = new HomeIcon("Top Jobs", Images.WIPJOBS, "The top jobs at this time", "ShowWipTopJobsGridView", "WIPTOPJOBSGRID", false, true, ICONTYPE.WIP);
        public HomeIcon IconWipAssyLinesGrid = new HomeIcon("Assy Lines", Images.WIPJOBS, "Jobs on assembly lines at this time", "ShowWipAssyLineGridView", "WIPASSYLINESGRID", false, true, ICONTYPE.WIP);
        public HomeIcon IconRaBarChart = new HomeIcon("Resource Allocation", Images.CHARTBARS, "Jobs and tasks assigned to employees in the future", "ShowResourceAllocationBarView", "RACHART", true, true, ICONTYPE.RESALLOC);
        public HomeIcon IconRaEmplAvailChart = new HomeIcon("Availability", Images.CHARTBARS, "Time employees are available to work on new jobs in the future", "ShowEmployeeAvailabilityBarView", "RAEMPLCHART", true, true, ICONTYPE.RESALLOC);
        public HomeIcon IconRaResReqChart = new HomeIcon("Requirements", Images.CHARTBARS, "Number of resource necessary for upcoming jobs", "ShowResourceRequirementsBarView", "RARESREQCHART", false, true, ICONTYPE.RESALLOC);

        public HomeIcon IconRaTaskGrid = new HomeIcon("Task Grid", Images.GRID, "Tasks assigned to upcoming jobs", "ShowResourceAllocationTaskGridView", "RATASKGRID", false, true, ICONTYPE.RESALLOC);
        public HomeIcon IconRaResGrid = new HomeIcon("Resource Grid", Images.GRID, "Employees and tasks for upcoming jobs", "ShowResourceAllocationUserGridView", "RARESGRID", false, true, ICONTYPE.RESALLOC);
        public HomeIcon IconRaResReqGrid = new HomeIcon("Requirements Grid", Images.GRID, "Number of resources necessary in list format", "ShowResourceAllocationRequirementsGridView", "RARESREQGRID", false, true, ICONTYPE.RESALLOC);
        public HomeIcon IconRaAlertsGrid = new HomeIcon("Alerts", Images.ALERT, "Employees exceeding daily schedules in upcoming jobs", "ShowResourceAllocationAlertsGridView", "RAALERTSGRID", false, true, ICONTYPE.RESALLOC);
        public HomeIcon IconProjectRevenue = new HomeIcon("Project Revenue", Images.PROJECTREVENUE, "Projected revenue from projects and jobs", "ShowProjectRevenueChartView", "PROJECTREVENUECHARTVIEW", true, true, ICONTYPE.CHARTS);
        public HomeIcon IconBillingRates = new HomeIcon("Billing Rates", Images.RECORD_BILLINGUSER_ENABLED, "Billing clients for time and materials", "ShowBillingRatesGridView", "BILLINGRATESGRIDVIEW", true, true, ICONTYPE.CUSTOMERS);
        public HomeIcon IconHolidays = new HomeIcon("Holidays", Images.RECORD_HOLIDAY_ENABLED, "Federal and company holidays", "ShowHolidayGridView", "HOLIDAYSGRIDVIEW", true, true, ICONTYPE.MISC);
        public HomeIcon IconScripts = new HomeIcon("Scripts", Images.RECORD_SCRIPT_ENABLED, "Custom scripts to perform additional actions when scanned or clicked", "ShowScriptGridView", "SCRIPTSGRIDVIEW", true, true, ICONTYPE.INTEGRATE);
        public HomeIcon IconExpenseTemplates = new HomeIcon("Expense Templates", Images.RECORD_EXPENSE_ENABLED, "Expense templates for tracking material usage", "ShowExpenseTemplateGridView", "EXPENSETEMPLATEGRIDVIEW", true, true, ICONTYPE.MISC);
        public HomeIcon IconProjectAssistant = new HomeIcon("Project Assistant", Images.PROJECTADD, "Create a new project, work order, or job to log hours to", "ShowProjectAssistant", "PROJECTASSISTANT", true, true, ICONTYPE.PROJMGMT);
        public HomeIcon IconMsProjectIntegration = new HomeIcon("MS Project", Images.MSPROJECT, "Integrate with MS Project", "ShowMsProjectIntegration", "MSPROJECTINTEGRATION", true, true, ICONTYPE.INTEGRATE);
        public HomeIcon IconQbIntegration = new HomeIcon("QuickBooks", Images.QUICKBOOKS, "Integrate with QuickBooks", "ShowQbIntegration", "QBINTEGRATION", true, true, ICONTYPE.INTEGRATE);

        public HomeIconLists(GlobalVars gv)
        {
            GlobalVars = gv;
        }

        /// <summary>
        /// MISC has no case and falls through to the default, so MISC and any value outside the
        /// enum both read "More".
        /// </summary>
        public static string GetIconTypeLabel(ICONTYPE nIconType)
        {
            switch (nIconType)
            {
                case ICONTYPE.PROJMGMT: 
                    return "Project Management";
                case ICONTYPE.TIMETRK: 
                    return "Time Tracking";
                case ICONTYPE.BARCODES:
                    return "Barcodes";
                case ICONTYPE.CUSTOMERS: 
                    return "Customers";
                case ICONTYPE.CALENDARS: 
                    return "Calendars";
                case ICONTYPE.CHARTS: 
                    return "Charts";
                case ICONTYPE.WIP: 
                    return "Work In Progress";
                case ICONTYPE.RESALLOC: 
                    return "Resource Allocation";
                case ICONTYPE.INTEGRATE: 
                    return "Integrations";
                case ICONTYPE.HELP: 
                    return "Help & Support";
                default:
                    return "More";
            }
        }
        /// <summary>
        /// Short counterpart of GetIconTypeLabel. MISC and unknown values still give "More", and
        /// Barcodes, Calendars, Charts and Integrations match the long labels.
        /// </summary>
        public static string GetIconTypeSingleWordLabel(ICONTYPE nIconType)
        {
            switch (nIconType)
            {
                case ICONTYPE.PROJMGMT:
                    return "Projects";
                case ICONTYPE.TIMETRK:
                    return "Time";
                case ICONTYPE.BARCODES:
                    return "Barcodes";
                case ICONTYPE.CUSTOMERS:
                    return "Clients";
                case ICONTYPE.CALENDARS:
                    return "Calendars";
                case ICONTYPE.CHARTS:
                    return "Charts";
                case ICONTYPE.WIP:
                    return "WIP";
                case ICONTYPE.RESALLOC:
                    return "Resources";
                case ICONTYPE.INTEGRATE:
                    return "Integrations";
                case ICONTYPE.HELP:
                    return "Help";
                default:
                    return "More";
            }
        }

        /// <summary>
        /// Declaration order fixes the underlying values from PROJMGMT = 0 to HELP = 10.
        /// GetHomePageIconsByType sorts its sections by these values, so reordering the members
        /// reorders the home-page sections.
        /// </summary>
        public enum ICONTYPE
        {
            PROJMGMT, TIMETRK, BARCODES, CUSTOMERS, CALENDARS, CHARTS, WIP, RESALLOC
            , INTEGRATE, MISC, HELP
        };
        public enum LAYOUTMODE
        {
            GRID, CARDS, LIST, PLANETARY
        };

        public const int START_HERE_ESTABLISHED_PROJECTS = 2;
        public const int START_HERE_ESTABLISHED_TIMELOGS = 10;
        public const int START_HERE_EMPLOYEE_TIMELOGS = 5;
        public const int START_HERE_EMPLOYEE_ACCOUNT_DAYS = 30;
        public const int START_HERE_CHECKLIST_USERS = 2;

        public void BuildHomeIconLists()
        {
            // A missing login counts as admin for choosing groups and for the admin flag passed to
            // items. Otherwise the login's bAdmin decides.
            bool bShowAdminMenuCmdItem = GlobalVars.UserLogin != null ? GlobalVars.UserLogin.bAdmin : true;

            // Starts each build from an empty list, so groups from an earlier build never linger.
            MenuCmdList = new List<MenuCmdItem>();

            MenuCmdItem General = new MenuCmdItem("General", null);
            // Admin and Emp share the caption "Admin" and get opposite flags. Exactly one of them
            // is added to MenuCmdList below; Emp holds only the two task icons for non-admins.
            MenuCmdItem Admin = new MenuCmdItem("Admin", null, null, bShowAdminMenuCmdItem);
            MenuCmdItem Emp = new MenuCmdItem("Admin", null, null, !bShowAdminMenuCmdItem);
            MenuCmdItem TimeExpens = new MenuCmdItem("Time and expenses", null);
            MenuCmdItem Dashboards = new MenuCmdItem("Dashboards", null);
            // This group is added to MenuCmdList only for admins.
            MenuCmdItem MoreAdmin = new MenuCmdItem("More Admin", null, null, bShowAdminMenuCmdItem);

            // Renames the website icon when an application name is set. For example, sAppName
            // "App" gives the text "App" and the tooltip "App Website". The menu item is built
            // after this so it picks up the new text.
            if (!string.IsNullOrEmpty(GlobalVars.sAppName))
            {
                IconFenmeNex.sText = GlobalVars.sAppName;
                IconFenmeNex.sToolTip = GlobalVars.sAppName + " Website";
            }
            General.Items.Add(new MenuCmdItem(IconFenmeNex.sText, IconFenmeNex.sImage, IconFenmeNex));
            General.Items.Add(new MenuCmdItem(IconTutorials.sText, IconTutorials.sImage, IconTutorials));
            General.Items.Add(new MenuCmdItem(IconYouTube.sText, IconYouTube.sImage, IconYouTube));
            General.Items.Add(new MenuCmdItem(IconSupport.sText, IconSupport.sImage, IconSupport));
            // This is the only item in General that carries the admin flag.
            General.Items.Add(new MenuCmdItem(IconLicenses.sText, IconLicenses.sImage, IconLicenses, bShowAdminMenuCmdItem));
            General.Items.Add(new MenuCmdItem(IconReports.sText, IconReports.sImage, IconReports));
            General.Items.Add(new MenuCmdItem(IconScan.sText, IconScan.sImage, IconScan));
            General.Items.Add(new MenuCmdItem(IconTapToStart.sText, IconTapToStart.sImage, IconTapToStart));

            Admin.Items.Add(new MenuCmdItem(IconProjectAssistant.sText, IconProjectAssistant.sImage, IconProjectAssistant));
            Admin.Items.Add(new MenuCmdItem(IconProjects.sText, IconProjects.sImage, IconProjects));
            Admin.Items.Add(new MenuCmdItem(IconUsers.sText, IconUsers.sImage, IconUsers));
            Admin.Items.Add(new MenuCmdItem(IconClients.sText, IconClients.sImage, IconClients));
            Admin.Items.Add(new MenuCmdItem(IconCategories.sText, IconCategories.sImage, IconCategories));
            Admin.Items.Add(new MenuCmdItem(IconProjectTasks.sText, IconProjectTasks.sImage, IconProjectTasks));
            Admin.Items.Add(new MenuCmdItem(IconTasksCalendar.sText, IconTasksCalendar.sImage, IconTasksCalendar));
            Admin.Items.Add(new MenuCmdItem(IconInventoryGrid.sText, IconInventoryGrid.sImage, IconInventoryGrid));
            Admin.Items.Add(new MenuCmdItem(IconInvoices.sText, IconInvoices.sImage, IconInvoices));
            Admin.Items.Add(new MenuCmdItem(IconToolControl.sText, IconToolControl.sImage, IconToolControl));

            // These are the same HomeIcon objects that appear in Admin. Only one of the two groups
            // reaches MenuCmdList, so the removal passes below touch only the copy that is
            // actually listed.
            Emp.Items.Add(new MenuCmdItem(IconProjectTasks.sText, IconProjectTasks.sImage, IconProjectTasks));
            Emp.Items.Add(new MenuCmdItem(IconTasksCalendar.sText, IconTasksCalendar.sImage, IconTasksCalendar));

            TimeExpens.Items.Add(new MenuCmdItem(IconTimesheet));
            TimeExpens.Items.Add(new MenuCmdItem(IconTimelogsGrid));
            TimeExpens.Items.Add(new MenuCmdItem(IconTimelogsCalendar));
            TimeExpens.Items.Add(new MenuCmdItem(IconTimelogsChart));
            TimeExpens.Items.Add(new MenuCmdItem(IconExpensesGrid));
            TimeExpens.Items.Add(new MenuCmdItem(IconExpensesCalendar));
            TimeExpens.Items.Add(new MenuCmdItem(IconExpensesChart));
            TimeExpens.Items.Add(new MenuCmdItem(IconTimeOffGrid));
            TimeExpens.Items.Add(new MenuCmdItem(IconTimeOffCalendar));
            TimeExpens.Items.Add(new MenuCmdItem(IconTimeOffChart));

            // The Dashboards group is always added, but every item in it carries the admin flag,
            // so non-admins receive these items with that flag false.
            Dashboards.Items.Add(new MenuCmdItem(IconWipGrid, bShowAdminMenuCmdItem));
            Dashboards.Items.Add(new MenuCmdItem(IconWipEmployeeGrid, bShowAdminMenuCmdItem));
            Dashboards.Items.Add(new MenuCmdItem(IconWipEmplOnJobsGrid, bShowAdminMenuCmdItem));
            Dashboards.Items.Add(new MenuCmdItem(IconWipTopJobsGrid, bShowAdminMenuCmdItem));
            Dashboards.Items.Add(new MenuCmdItem(IconWipAssyLinesGrid, bShowAdminMenuCmdItem));
            Dashboards.Items.Add(new MenuCmdItem(IconRaBarChart, bShowAdminMenuCmdItem));
            Dashboards.Items.Add(new MenuCmdItem(IconRaEmplAvailChart, bShowAdminMenuCmdItem));
            Dashboards.Items.Add(new MenuCmdItem(IconRaResReqChart, bShowAdminMenuCmdItem));
            Dashboards.Items.Add(new MenuCmdItem(IconRaTaskGrid, bShowAdminMenuCmdItem));
            Dashboards.Items.Add(new MenuCmdItem(IconRaResGrid, bShowAdminMenuCmdItem));
            Dashboards.Items.Add(new MenuCmdItem(IconRaResReqGrid, bShowAdminMenuCmdItem));
            Dashboards.Items.Add(new MenuCmdItem(IconRaAlertsGrid, bShowAdminMenuCmdItem));
            Dashboards.Items.Add(new MenuCmdItem(IconProjectRevenue, bShowAdminMenuCmdItem));

            MoreAdmin.Items.Add(new MenuCmdItem(IconBillingRates));
            MoreAdmin.Items.Add(new MenuCmdItem(IconHolidays));
            MoreAdmin.Items.Add(new MenuCmdItem(IconScripts));
            MoreAdmin.Items.Add(new MenuCmdItem(IconMsProjectIntegration));
            MoreAdmin.Items.Add(new MenuCmdItem(IconQbIntegration));
            MoreAdmin.Items.Add(new MenuCmdItem(IconExpenseTemplates));

            // Final group order is General, then Admin or Emp, then Time and expenses, then
            // Dashboards, then More Admin for admins only. FindByUniqueId and
            // GetHomePageIconsByType walk the groups in this order.
            MenuCmdList.Add(General);
            if (bShowAdminMenuCmdItem)
            {
                MenuCmdList.Add(Admin);
            }
            else
            {
                MenuCmdList.Add(Emp);
            }
            MenuCmdList.Add(TimeExpens);
            MenuCmdList.Add(Dashboards);
            if (bShowAdminMenuCmdItem)
            {
                MenuCmdList.Add(MoreAdmin);
            }

            // Pruning by rights runs after the groups are assembled, so it sees only groups in
            // MenuCmdList. An icon whose right is missing is dropped from every listed group that
            // holds it. Each call only removes items, so the calls can run in any order.
            RemoveHomeIconByUserRight(MenuCmdList, IconUsers, UserSet.UR_ADMIN_USERS);
            RemoveHomeIconByUserRight(MenuCmdList, IconWipGrid, UserSet.UR_ADMIN_USERS);
            RemoveHomeIconByUserRight(MenuCmdList, IconWipEmployeeGrid, UserSet.UR_ADMIN_USERS);
            RemoveHomeIconByUserRight(MenuCmdList, IconProjectAssistant, UserSet.UR_ADMIN_OBJECTS);
            RemoveHomeIconByUserRight(MenuCmdList, IconProjects, UserSet.UR_ADMIN_OBJECTS);
            RemoveHomeIconByUserRight(MenuCmdList, IconClients, UserSet.UR_ADMIN_OBJECTS);
            RemoveHomeIconByUserRight(MenuCmdList, IconCategories, UserSet.UR_ADMIN_OBJECTS);
            RemoveHomeIconByUserRight(MenuCmdList, IconInvoices, UserSet.UR_ADMIN_OBJECTS);
            RemoveHomeIconByUserRight(MenuCmdList, IconProjectRevenue, UserSet.UR_ADMIN_OBJECTS);
            RemoveHomeIconByUserRight(MenuCmdList, IconRaBarChart, UserSet.UR_ADMIN_OBJECTS);
            RemoveHomeIconByUserRight(MenuCmdList, IconRaEmplAvailChart, UserSet.UR_ADMIN_OBJECTS);
            RemoveHomeIconByUserRight(MenuCmdList, IconToolControl, UserSet.UR_ADMIN_OBJECTS);
            RemoveHomeIconByUserRight(MenuCmdList, IconHolidays, UserSet.UR_ADMIN_OBJECTS);
            RemoveHomeIconByUserRight(MenuCmdList, IconScripts, UserSet.UR_ADMIN_OBJECTS);
            RemoveHomeIconByUserRight(MenuCmdList, IconBillingRates, UserSet.UR_ADMIN_USERS);
            RemoveHomeIconByUserRight(MenuCmdList, IconLicenses, UserSet.UR_ADMIN_USERS);
            RemoveHomeIconByUserRight(MenuCmdList, IconMsProjectIntegration, UserSet.UR_ADMIN_OBJECTS);
            RemoveHomeIconByUserRight(MenuCmdList, IconQbIntegration, UserSet.UR_ADMIN_OBJECTS);
            // QuickBooks is checked against two rights, and either missing right removes it. It
            // stays only when the login has both UR_ADMIN_OBJECTS and UR_ADMIN_USERS.
            RemoveHomeIconByUserRight(MenuCmdList, IconQbIntegration, UserSet.UR_ADMIN_USERS);
            RemoveHomeIconByUserRight(MenuCmdList, IconExpenseTemplates, UserSet.UR_ADMIN_OBJECTS);
            RemoveHomeIconByUserRight(MenuCmdList, IconTimesheet, UserSet.UR_VIEW_TS);
            RemoveHomeIconByUserRight(MenuCmdList, IconTimelogsGrid, UserSet.UR_VIEW_TL);
            RemoveHomeIconByUserRight(MenuCmdList, IconTimelogsCalendar, UserSet.UR_VIEW_TL);
            RemoveHomeIconByUserRight(MenuCmdList, IconTimelogsChart, UserSet.UR_VIEW_TL);
            RemoveHomeIconByUserRight(MenuCmdList, IconExpensesGrid, UserSet.UR_VIEW_EX);
            // For a non-admin, these two icons are Emp's only items. Without UR_VIEW_PT the Emp
            // group stays in the list but with no items.
            RemoveHomeIconByUserRight(MenuCmdList, IconProjectTasks, UserSet.UR_VIEW_PT);
            RemoveHomeIconByUserRight(MenuCmdList, IconTasksCalendar, UserSet.UR_VIEW_PT);
            RemoveHomeIconByUserRight(MenuCmdList, IconExpensesCalendar, UserSet.UR_VIEW_EX);
            RemoveHomeIconByUserRight(MenuCmdList, IconExpensesChart, UserSet.UR_VIEW_EX);
            RemoveHomeIconByUserRight(MenuCmdList, IconTimeOffGrid, UserSet.UR_VIEW_TO);
            RemoveHomeIconByUserRight(MenuCmdList, IconTimeOffCalendar, UserSet.UR_VIEW_TO);
            RemoveHomeIconByUserRight(MenuCmdList, IconTimeOffChart, UserSet.UR_VIEW_TO);
            RemoveHomeIconByUserRight(MenuCmdList, IconReports, UserSet.UR_VIEW_RPT);
            RemoveHomeIconByUserRight(MenuCmdList, IconInventoryGrid, UserSet.UR_VIEW_IN);

            // With Globals.UF_PMO, a fixed set of icons is dropped whatever the login's rights.
            // Icons already removed by the rights pass are simply not found again, and their
            // bVisible is already false.
            UserSet LoginUserSet = new UserSet(GlobalVars);
            if (LoginUserSet.LoggedInUserHasFeature(Globals.UF_PMO))
            {
                RemoveHomeIcon(IconScan);
                RemoveHomeIcon(IconTapToStart);
                RemoveHomeIcon(IconInventoryGrid);
                RemoveHomeIcon(IconInvoices);
                RemoveHomeIcon(IconToolControl);
                RemoveHomeIcon(IconWipGrid);
                RemoveHomeIcon(IconWipEmployeeGrid);
                RemoveHomeIcon(IconWipEmplOnJobsGrid);
                RemoveHomeIcon(IconWipTopJobsGrid);
                RemoveHomeIcon(IconWipAssyLinesGrid);
                RemoveHomeIcon(IconHolidays);
                RemoveHomeIcon(IconQbIntegration);
                RemoveHomeIcon(IconBillingRates);
                RemoveHomeIcon(IconExpenseTemplates);
            }
        }
        /// <summary>
        /// Walks the groups in list order, testing each group's own Value and then its direct
        /// children, and returns the first case-insensitive match. Removed icons are no longer in
        /// the tree, so they are never found. For example, for a login without UR_VIEW_TS,
        /// "timesheetgrid" returns null, and "scanbarcodes" returns IconScan unless the UF_PMO pass
        /// removed both barcode icons.
        /// </summary>
        public HomeIcon FindByUniqueId(string sUniqueId)
        {
            foreach (MenuCmdItem Item in MenuCmdList) {
                HomeIcon I = Item.Value as HomeIcon;
                if (I != null) {
                    if (string.Compare(sUniqueId, I.sUniqueId, true) == 0) return I;
                }
                I = FindByUniqueId(Item, sUniqueId);
                if (I != null) return I;
            }

            return null;
        }
        /// <summary>
        /// Searches only the direct children of Item, not Item itself and not grandchildren.
        /// Children whose Value is not a HomeIcon are skipped, and a null Item returns null.
        /// </summary>
        public HomeIcon FindByUniqueId(MenuCmdItem Item, string sUniqueId)
        {
            if (Item == null) return null;

            foreach (MenuCmdItem SubItem in Item.Items) {
                HomeIcon I = SubItem.Value as HomeIcon;
                if (I == null) continue;
                if (string.Compare(sUniqueId, I.sUniqueId, true) == 0) return I;
            }
            return null;
        }
        /// <summary>
        /// The parameter shadows the MenuCmdList field, and the build passes the field. bRemove is
        /// computed once per call; when the login has the right, the loops still run but change
        /// nothing. Walking both levels backwards keeps the indices of items not yet visited valid
        /// after each Remove.
        /// </summary>
        private void RemoveHomeIconByUserRight(List<MenuCmdItem> MenuCmdList, HomeIcon Icon, int iRight)
        {
            // With no list there is nothing to remove, and the icon's bVisible is left alone.
            if (MenuCmdList == null) return;

            bool bRemove = !GlobalVars.UserLogin.HasRight(iRight);

            for (int iMenuCmdItem = MenuCmdList.Count - 1; iMenuCmdItem >= 0; iMenuCmdItem--) {
                MenuCmdItem CmdItem = MenuCmdList[iMenuCmdItem];
                if (CmdItem == null) continue;
                for (int iSubCmdItem = CmdItem.Items.Count - 1; iSubCmdItem >= 0; iSubCmdItem--) {
                    MenuCmdItem SubCmdItem = CmdItem.Items[iSubCmdItem];
                    if (SubCmdItem == null) continue;
                    // bVisible is cleared only when a matching item is actually removed. An icon
                    // sitting only in a group outside MenuCmdList keeps its bVisible.
                    if (SubCmdItem.Value == Icon && bRemove) {
                        CmdItem.Items.Remove(SubCmdItem);
                        Icon.bVisible = false;
                    }
                }
            }
        }
        /// <summary>
        /// Same backward walk as RemoveHomeIconByUserRight but unconditional, and it always works
        /// on the MenuCmdList field.
        /// </summary>
        private void RemoveHomeIcon(HomeIcon Icon)
        {
            for (int iMenuCmdItem = MenuCmdList.Count - 1; iMenuCmdItem >= 0; iMenuCmdItem--) {
                MenuCmdItem CmdItem = MenuCmdList[iMenuCmdItem];
                if (CmdItem == null) continue;
                for (int iSubCmdItem = CmdItem.Items.Count - 1; iSubCmdItem >= 0; iSubCmdItem--) {
                    MenuCmdItem SubCmdItem = CmdItem.Items[iSubCmdItem];
                    if (SubCmdItem == null) continue;
                    if (SubCmdItem.Value == Icon) {
                        CmdItem.Items.Remove(SubCmdItem);
                        Icon.bVisible = false;
                    }
                }
            }
        }
        /// <summary>
        /// An icon is kept only if its group and its item are Visible, its Value is a HomeIcon, and
        /// the icon has bHomepage and bVisible set. Keys sort by ICONTYPE value, and each list
        /// keeps menu walk order. For example, help icons from the first group, General, still come
        /// last because HELP = 10, and Reports (MISC = 9) comes just before them.
        /// </summary>
        public SortedDictionary<ICONTYPE, List<HomeIcon>> GetHomePageIconsByType()
        {
            SortedDictionary<ICONTYPE, List<HomeIcon>> Result = new SortedDictionary<ICONTYPE, List<HomeIcon>>();

            foreach (MenuCmdItem Item in MenuCmdList) {
                if (!Item.Visible) continue;
                foreach (MenuCmdItem SubItem in Item.Items) {
                    if (!SubItem.Visible) continue;
                    HomeIcon Icon = SubItem.Value as HomeIcon;
                    if (Icon == null) continue;
                    if (!Icon.bHomepage) continue;
                    if (!Icon.bVisible) continue;
                    // A list is created only when the first qualifying icon of a type appears.
                    // Types with no qualifying icons are therefore missing as keys rather than
                    // present with empty lists.
                    if (!Result.ContainsKey(Icon.nIconType)) Result[Icon.nIconType] = new List<HomeIcon>();
                    Result[Icon.nIconType].Add(Icon);
                }
            }

            return Result;
        }
        /// <summary>
        /// Rebuilds the whole grouped dictionary on each call and compares by reference, so only
        /// the exact icon object from this instance matches. A null icon returns false without
        /// building anything.
        /// </summary>
        public bool IsHomePageIcon(HomeIcon Icon)
        {
            if (Icon == null) return false;
            foreach (var KVP in GetHomePageIconsByType()) {
                foreach (HomeIcon I in KVP.Value) {
                    if (I == Icon) return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Both outputs follow the sorted key order of GetHomePageIconsByType, not the order of
        /// PrimaryTypes, and types without home-page icons go into neither list. For example, with
        /// PrimaryTypes {CHARTS, PROJMGMT} and keys PROJMGMT, TIMETRK, CHARTS, HELP, the result is
        /// Primary = [PROJMGMT, CHARTS] and Rest = [TIMETRK, HELP].
        /// </summary>
        public void SplitTypesByPrimary(HomeIconLists.ICONTYPE[] PrimaryTypes, out List<ICONTYPE> Primary, out List<ICONTYPE> Rest)
        {
            Primary = new List<ICONTYPE>();
            Rest = new List<ICONTYPE>();

            // A null PrimaryTypes becomes an empty list, so every present type goes to Rest.
            List<ICONTYPE> PtList = new List<ICONTYPE>(PrimaryTypes ?? new ICONTYPE[] { });
            foreach (HomeIconLists.ICONTYPE Type in GetHomePageIconsByType().Keys) {
                if (PtList.Contains(Type)) {
                    Primary.Add(Type);
                } else {
                    Rest.Add(Type);
                }
            }
        }
        /// <summary>
        /// Counts only the direct children of one group that are Visible, hold a HomeIcon and have
        /// bHomepage set. Unlike GetHomePageIconsByType, it does not check the icon's bVisible or
        /// the group's own Visible flag.
        /// </summary>
        public int GetVisibleHomePageIconCount(MenuCmdItem TopMenuCmdItem)
        {
            int Count = 0;

            foreach (MenuCmdItem Item in TopMenuCmdItem.Items) {
                if (!Item.Visible) continue;
                HomeIcon Icon = Item.Value as HomeIcon;
                if (Icon == null) continue;
                if (!Icon.bHomepage) continue;
                Count++;
            }

            return Count;
        }
    } // end of HomeIconLists class
}
