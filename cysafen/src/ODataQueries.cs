/*
 * Builds read-only SELECT statements over a time-tracking database and runs any SQL text through
 * OLE DB into a DataTable. Each Sql* method returns a fixed string. The string renames source
 * columns to stable output aliases and turns foreign-key GUIDs into readable names through LEFT
 * OUTER JOINs. The joins use the nested-parentheses form that Access SQL needs for more than one
 * join, and SQL Server also accepts it. Only SqlTimeEntries changes its text per engine. The class
 * holds no fields, so calls share no state, and each ExecuteQuery call opens and closes its own
 * connection.
 */
using System.Data;
using System.Data.OleDb;

namespace cysafen
{
    /// <summary>
    /// Central library of all OData SQL queries and a helper to execute them.
    /// </summary>
    public static class ODataQueries
    {
        /// <summary>
        /// Executes any SQL statement against the database given by the connection string.
        /// Returns a DataTable with the full result set.
        /// </summary>
        public static DataTable ExecuteQuery(
            string sSql,
            string sConnString,
            int commandTimeout = 120)
        {
            // Created before the connection opens so that Fill has a target. If the query returns
            // no rows, the table still gets the result's columns but has zero rows, so callers
            // receive an empty table, never null.
            DataTable result = new DataTable();
            // Declared outside the try so that the opened connection is still in scope for the
            // using block below. C#'s definite-assignment rule is met because the catch always
            // throws.
            OleDbConnection conn;
            // Only the open step is guarded, so only connection failures become
            // ODataConnectException. Errors raised later while the SQL runs, such as an unknown
            // column, reach the caller as the original exception.
            try
            {
                // The connection string goes to OLE DB unchanged. Its provider decides whether the
                // target is Access or SQL Server, and that must agree with the bMsAccess choice
                // used when building the time-entry SQL.
                conn = new OleDbConnection(sConnString);
                // Opened here explicitly instead of being left to Fill. That way a connection
                // failure surfaces inside the try and can be told apart from a failure of the
                // query itself.
                conn.Open();
            }
            catch (OleDbException ex)
            {
                // Only the provider's message text is carried over. The OleDbException's error
                // collection and inner details are not passed on, so callers will not find
                // provider error codes on the new exception.
                throw new ODataConnectException(ex.Message);
            }
            // Disposing the connection at the end of this block closes it whether Fill succeeds or
            // throws, so a successful open never leaves a connection behind.
            using (conn)
            {
                // The adapter builds its SelectCommand from sSql on the connection that is already
                // open. Because the connection was open before Fill, Fill leaves it open and the
                // surrounding using closes it.
                using (var adapter = new OleDbDataAdapter(sSql, conn))
                {
                    // The timeout is counted in seconds and applies only to this command. The
                    // default of 120 allows two minutes. Under ADO.NET a value of 0 means no
                    // limit, and a negative value throws ArgumentException.
                    adapter.SelectCommand.CommandTimeout = commandTimeout;
                    // Loads every row of the result into memory in one pass with no paging, so
                    // large sources such as the time entries are read whole.
                    adapter.Fill(result);
                }
            }
            // Returned after the connection has been disposed. The DataTable is disconnected and
            // holds the fetched rows itself.
            return result;
        }

        // ------------------------------------------------------------------
        // TimeEntries
        // Columns: TimeLogID, StartTime, Created, Modified, Date, EndTime,
        //   TimeLogDurationHours, Billable, Billed, TimeLogCostClient,
        //   TimeLogCostSalary, TimeLogClientRate, TimeLogSalaryRate,
        //   TimeLogQty, UserName, TimeLogUserFullName, Description,
        //   ProjectName, ClientName, TaskName, SubsystemName, CategoryName,
        //   SubprojectID, ProjectID, UserID, ClientID, TaskID, CategoryID,
        //   Approved, Location, UserText1, UserText2, UserText3
        //
        // Date = CAST(StartTime AS date) — SQL Server; MS Access uses StartTime as is.
        // Pass bMsAccess = true to generate Access-compatible SQL.
        // ------------------------------------------------------------------
        public static string SqlTimeEntries(bool bMsAccess = false)
        {
            // On SQL Server, CAST(... AS date) drops the time of day, so Date holds only the
            // calendar day. The Access branch passes StartTime through with its time part intact,
            // so grouping by Date on Access can split one day into several values. Both strings
            // end with a comma because the concatenation below inserts them mid-list without
            // adding one.
            string sDateCol = bMsAccess
                ? "Tasks.StartTime                                                     AS Date,"
                : "CAST(Tasks.StartTime AS date)                                       AS Date,";

            // One row per Tasks record. Dividing Duration by 3600.0 turns seconds into hours: 5400
            // gives 1.5, and 1000 gives 0.27777..., which ROUND to 4 places makes 0.2778. The .0
            // forces non-integer division, since on SQL Server 5400/3600 would yield 1. Five
            // opening parentheses bracket the first five of six joins, as Access requires. LEFT
            // OUTER keeps entries whose project, client, task, subproject, category or user is
            // empty or unmatched; the name columns are then NULL while the raw ID columns still
            // show the stored key.
            return "SELECT\n" +
                "    Tasks.GUID                                                        AS TimeLogID,\n" +
                "    Tasks.StartTime                                                   AS StartTime,\n" +
                "    Tasks.Created                                                     AS Created,\n" +
                "    Tasks.Modified                                                    AS Modified,\n" +
                "    " + sDateCol + "\n" +
                "    Tasks.EndTime                                                     AS EndTime,\n" +
                "    ROUND(Tasks.Duration / 3600.0, 4)                                 AS TimeLogDurationHours,\n" +
                "    Tasks.Billable                                                    AS Billable,\n" +
                "    Tasks.Billed                                                      AS Billed,\n" +
                "    Tasks.CostClient                                                  AS TimeLogCostClient,\n" +
                "    Tasks.CostSalary                                                  AS TimeLogCostSalary,\n" +
                "    Tasks.ClientRate                                                  AS TimeLogClientRate,\n" +
                "    Tasks.SalaryRate                                                  AS TimeLogSalaryRate,\n" +
                "    Tasks.Qty                                                         AS TimeLogQty,\n" +
                "    Users.[User]                                                      AS UserName,\n" +
                "    Users.Fullname                                                    AS TimeLogUserFullName,\n" +
                "    Tasks.[Desc]                                                      AS Description,\n" +
                "    Projects.Name                                                     AS ProjectName,\n" +
                "    Clients.[Company name]                                            AS ClientName,\n" +
                "    ProjectTasks.Name                                                 AS TaskName,\n" +
                "    Subsystems.Name                                                   AS SubsystemName,\n" +
                "    Categories.Name                                                   AS CategoryName,\n" +
                "    Tasks.SubsystemID                                                 AS SubprojectID,\n" +
                "    Tasks.ProjectID                                                   AS ProjectID,\n" +
                "    Tasks.UserID                                                      AS UserID,\n" +
                "    Tasks.ClientID                                                    AS ClientID,\n" +
                "    Tasks.ProjectTaskID                                               AS TaskID,\n" +
                "    Tasks.CategoryID                                                  AS CategoryID,\n" +
                "    Tasks.Approved                                                    AS Approved,\n" +
                "    Tasks.Location                                                    AS Location,\n" +
                "    Tasks.UserText1                                                   AS UserText1,\n" +
                "    Tasks.UserText2                                                   AS UserText2,\n" +
                "    Tasks.UserText3                                                   AS UserText3\n" +
                "FROM ((((( Tasks\n" +
                "    LEFT OUTER JOIN Projects     ON Tasks.ProjectID     = Projects.GUID)\n" +
                "    LEFT OUTER JOIN Clients      ON Tasks.ClientID      = Clients.GUID)\n" +
                "    LEFT OUTER JOIN ProjectTasks ON Tasks.ProjectTaskID = ProjectTasks.GUID)\n" +
                "    LEFT OUTER JOIN Subsystems   ON Tasks.SubsystemID   = Subsystems.GUID)\n" +
                "    LEFT OUTER JOIN Categories   ON Tasks.CategoryID    = Categories.GUID)\n" +
                "    LEFT OUTER JOIN Users        ON Tasks.UserID        = Users.GUID";
        }

        // ------------------------------------------------------------------
        // Projects
        // Columns: ProjectID, ProjectName, Created, Modified, Description,
        //   Status, Priority, Active, ProjectProjectCode, BillingType,
        //   ProjectClientRate, ProjectSalaryRate, ProjectQty, ProjectQtyBuilt,
        //   StartDate, FinishDate, ProjectLaunchDate, DeliveryDate,
        //   ProjectQuotedDuration, ProjectQuotedCost, PO, UserText1-3,
        //   ProjectFolder, ClientID, ClientName, ProjectProjectTypeName,
        //   ManagerUserName, ManagerFullName, ProjectAssemblyLineName
        // ------------------------------------------------------------------
        public static string SqlProjects()
        {
            // One row per project, with three joins and two brackets. The manager is resolved from
            // Users through ManagerID, so ManagerUserName and ManagerFullName are NULL when no
            // user matches. ProjectAssemblyLineName is a constant NULL, so the column name exists
            // in the result without reading any source column; its data type is left to the
            // provider. The source BillingRate surfaces as ProjectClientRate, matching the
            // Client/Salary rate naming the other queries use.
            return "SELECT\n" +
                "    Projects.GUID                                                     AS ProjectID,\n" +
                "    Projects.Name                                                     AS ProjectName,\n" +
                "    Projects.Created                                                  AS Created,\n" +
                "    Projects.Modified                                                 AS Modified,\n" +
                "    Projects.Description                                              AS Description,\n" +
                "    Projects.Status                                                   AS Status,\n" +
                "    Projects.Priority                                                 AS Priority,\n" +
                "    Projects.Active                                                   AS Active,\n" +
                "    Projects.ProjectCode                                              AS ProjectProjectCode,\n" +
                "    Projects.BillingType                                              AS BillingType,\n" +
                "    Projects.BillingRate                                              AS ProjectClientRate,\n" +
                "    Projects.SalaryRate                                               AS ProjectSalaryRate,\n" +
                "    Projects.Qty                                                      AS ProjectQty,\n" +
                "    Projects.QtyBuilt                                                 AS ProjectQtyBuilt,\n" +
                "    Projects.StartDate                                                AS StartDate,\n" +
                "    Projects.FinishDate                                               AS FinishDate,\n" +
                "    Projects.LaunchDate                                               AS ProjectLaunchDate,\n" +
                "    Projects.DeliveryDate                                             AS DeliveryDate,\n" +
                "    Projects.QuotedDuration                                           AS ProjectQuotedDuration,\n" +
                "    Projects.QuotedCost                                               AS ProjectQuotedCost,\n" +
                "    Projects.PO                                                       AS PO,\n" +
                "    Projects.UserText1                                                AS UserText1,\n" +
                "    Projects.UserText2                                                AS UserText2,\n" +
                "    Projects.UserText3                                                AS UserText3,\n" +
                "    Projects.Folder                                                   AS ProjectFolder,\n" +
                "    Projects.ClientID                                                 AS ClientID,\n" +
                "    Clients.[Company name]                                            AS ClientName,\n" +
                "    ProjectTypes.Name                                                 AS ProjectProjectTypeName,\n" +
                "    Users.[User]                                                      AS ManagerUserName,\n" +
                "    Users.Fullname                                                    AS ManagerFullName,\n" +
                "    NULL                                                              AS ProjectAssemblyLineName\n" +
                "FROM (( Projects\n" +
                "    LEFT OUTER JOIN Clients       ON Projects.ClientID       = Clients.GUID)\n" +
                "    LEFT OUTER JOIN ProjectTypes  ON Projects.ProjectTypeID  = ProjectTypes.GUID)\n" +
                "    LEFT OUTER JOIN Users         ON Projects.ManagerID      = Users.GUID";
        }

        // ------------------------------------------------------------------
        // ProjectTasks
        // Columns: TaskID, TaskName, Created, Modified, Description, Status,
        //   Priority, PercentComplete, Completed, Billable, StartDate,
        //   FinishDate, TaskDueDate, CompletedDate, TaskDurationHours,
        //   ActualHours, RemainingHours, TaskCostClient, TaskCostSalary,
        //   TaskCostClientActual, TaskCostClientRemain, TaskCostSalaryActual,
        //   TaskCostSalaryRemain, TaskClientRate, TaskSalaryRate,
        //   TaskQuotedCost, TaskQty, TaskQtyBuilt, UserText1-3,
        //   ProjectID, ProjectName, ClientID, ClientName, SubprojectID,
        //   SubsystemName, CategoryID, CategoryName,
        //   TaskProjectTypeName, TaskAssemblyLineName
        // ------------------------------------------------------------------
        public static string SqlProjectTasks()
        {
            // The last join matches ProjectTypes on Projects.ProjectTypeID, a column of the joined
            // Projects row and not of ProjectTasks. It therefore depends on the Projects join
            // before it, and a task with no matching project gets a NULL TaskProjectTypeName.
            // Three second counts become hours the same way as in time entries: ActualWork 7200
            // gives 2.0, and RemainingDuration 900 gives 0.25. ClientID and CategoryID come from
            // the task row itself, not from its project.
            return "SELECT\n" +
                "    ProjectTasks.GUID                                                 AS TaskID,\n" +
                "    ProjectTasks.Name                                                 AS TaskName,\n" +
                "    ProjectTasks.Created                                              AS Created,\n" +
                "    ProjectTasks.Modified                                             AS Modified,\n" +
                "    ProjectTasks.Description                                          AS Description,\n" +
                "    ProjectTasks.Status                                               AS Status,\n" +
                "    ProjectTasks.Priority                                             AS Priority,\n" +
                "    ProjectTasks.PercentComplete                                      AS PercentComplete,\n" +
                "    ProjectTasks.Completed                                            AS Completed,\n" +
                "    ProjectTasks.Billable                                             AS Billable,\n" +
                "    ProjectTasks.StartDate                                            AS StartDate,\n" +
                "    ProjectTasks.FinishDate                                           AS FinishDate,\n" +
                "    ProjectTasks.DueDate                                              AS TaskDueDate,\n" +
                "    ProjectTasks.CompletedDate                                        AS CompletedDate,\n" +
                "    ROUND(ProjectTasks.Duration / 3600.0, 4)                          AS TaskDurationHours,\n" +
                "    ROUND(ProjectTasks.ActualWork / 3600.0, 4)                        AS ActualHours,\n" +
                "    ROUND(ProjectTasks.RemainingDuration / 3600.0, 4)                 AS RemainingHours,\n" +
                "    ProjectTasks.CostClient                                           AS TaskCostClient,\n" +
                "    ProjectTasks.CostSalary                                           AS TaskCostSalary,\n" +
                "    ProjectTasks.CostClientActual                                     AS TaskCostClientActual,\n" +
                "    ProjectTasks.CostClientRemain                                     AS TaskCostClientRemain,\n" +
                "    ProjectTasks.CostSalaryActual                                     AS TaskCostSalaryActual,\n" +
                "    ProjectTasks.CostSalaryRemain                                     AS TaskCostSalaryRemain,\n" +
                "    ProjectTasks.ClientRate                                           AS TaskClientRate,\n" +
                "    ProjectTasks.SalaryRate                                           AS TaskSalaryRate,\n" +
                "    ProjectTasks.QuotedCost                                           AS TaskQuotedCost,\n" +
                "    ProjectTasks.Qty                                                  AS TaskQty,\n" +
                "    ProjectTasks.QtyBuilt                                             AS TaskQtyBuilt,\n" +
                "    ProjectTasks.UserText1                                            AS UserText1,\n" +
                "    ProjectTasks.UserText2                                            AS UserText2,\n" +
                "    ProjectTasks.UserText3                                            AS UserText3,\n" +
                "    ProjectTasks.ProjectID                                            AS ProjectID,\n" +
                "    Projects.Name                                                     AS ProjectName,\n" +
                "    ProjectTasks.ClientID                                             AS ClientID,\n" +
                "    Clients.[Company name]                                            AS ClientName,\n" +
                "    ProjectTasks.SubsystemID                                          AS SubprojectID,\n" +
                "    Subsystems.Name                                                   AS SubsystemName,\n" +
                "    ProjectTasks.CategoryID                                           AS CategoryID,\n" +
                "    Categories.Name                                                   AS CategoryName,\n" +
                "    ProjectTypes.Name                                                 AS TaskProjectTypeName,\n" +
                "    NULL                                                              AS TaskAssemblyLineName\n" +
                "FROM (((( ProjectTasks\n" +
                "    LEFT OUTER JOIN Projects      ON ProjectTasks.ProjectID    = Projects.GUID)\n" +
                "    LEFT OUTER JOIN Subsystems    ON ProjectTasks.SubsystemID  = Subsystems.GUID)\n" +
                "    LEFT OUTER JOIN Clients       ON ProjectTasks.ClientID     = Clients.GUID)\n" +
                "    LEFT OUTER JOIN Categories    ON ProjectTasks.CategoryID   = Categories.GUID)\n" +
                "    LEFT OUTER JOIN ProjectTypes  ON Projects.ProjectTypeID    = ProjectTypes.GUID";
        }

        // ------------------------------------------------------------------
        // Subprojects
        // Columns: SubprojectID, Name, Created, Modified, ExtendedName,
        //   Description, Status, Priority, Active, Level, Order,
        //   SubprojectProjectCode, StartDate, FinishDate, SubprojectLaunchDate,
        //   SubprojectQuotedDuration, SubprojectQuotedCost, SubprojectClientRate,
        //   SubprojectSalaryRate, SubprojectQty, SubprojectQtyBuilt,
        //   UserText1-3, ProjectID, ProjectName, ParentID
        // ------------------------------------------------------------------
        public static string SqlSubprojects()
        {
            // A single join, so no brackets are needed. ProjectID is read from Projects.GUID, not
            // from Subsystems.ProjectUID. A subproject whose ProjectUID matches no project
            // therefore reports a NULL ProjectID even though the key is stored. [Order] is
            // bracketed both as source and alias because ORDER is a reserved word. ParentID is the
            // raw ParentUID, so the subproject tree has to be assembled from these IDs by whoever
            // reads the table.
            return "SELECT\n" +
                "    Subsystems.GUID                                                   AS SubprojectID,\n" +
                "    Subsystems.Name                                                   AS Name,\n" +
                "    Subsystems.Created                                               AS Created,\n" +
                "    Subsystems.Modified                                              AS Modified,\n" +
                "    Subsystems.ExtendedName                                           AS ExtendedName,\n" +
                "    Subsystems.Description                                            AS Description,\n" +
                "    Subsystems.Status                                                 AS Status,\n" +
                "    Subsystems.Priority                                               AS Priority,\n" +
                "    Subsystems.Active                                                 AS Active,\n" +
                "    Subsystems.Level                                                  AS Level,\n" +
                "    Subsystems.[Order]                                                AS [Order],\n" +
                "    Subsystems.ProjectCode                                            AS SubprojectProjectCode,\n" +
                "    Subsystems.StartDate                                              AS StartDate,\n" +
                "    Subsystems.FinishDate                                             AS FinishDate,\n" +
                "    Subsystems.LaunchDate                                             AS SubprojectLaunchDate,\n" +
                "    Subsystems.QuotedDuration                                         AS SubprojectQuotedDuration,\n" +
                "    Subsystems.QuotedCost                                             AS SubprojectQuotedCost,\n" +
                "    Subsystems.BillingRate                                            AS SubprojectClientRate,\n" +
                "    Subsystems.SalaryRate                                             AS SubprojectSalaryRate,\n" +
                "    Subsystems.Qty                                                    AS SubprojectQty,\n" +
                "    Subsystems.QtyBuilt                                               AS SubprojectQtyBuilt,\n" +
                "    Subsystems.UserText1                                              AS UserText1,\n" +
                "    Subsystems.UserText2                                              AS UserText2,\n" +
                "    Subsystems.UserText3                                              AS UserText3,\n" +
                "    Projects.GUID                                                     AS ProjectID,\n" +
                "    Projects.Name                                                     AS ProjectName,\n" +
                "    Subsystems.ParentUID                                              AS ParentID\n" +
                "FROM Subsystems\n" +
                "    LEFT OUTER JOIN Projects ON Subsystems.ProjectUID = Projects.GUID";
        }

        // ------------------------------------------------------------------
        // Users
        // Columns: UserID, UserName, Created, Modified, Name, Email, Active,
        //   Admin, Contractor, Exempt, Workgroup, Department, EmployeeNum,
        //   ResourceType, HireDate, UserClientRate, UserSalaryRate,
        //   UserMileageRate, Skills, UserRole, ManagerID, UserText1-3,
        //   UserRoleName, ParentName
        // ------------------------------------------------------------------
        public static string SqlUsers()
        {
            // Users is joined to itself, and the alias ParentUsers tells the two copies apart. The
            // second copy turns ParentUID into the parent's login name; it uses [User], not
            // Fullname, and is NULL when no user matches. ManagerID is passed through as a raw key
            // and is not resolved. [User] is bracketed because USER is a reserved word. HourlyRate
            // surfaces as UserSalaryRate and BillingRate as UserClientRate.
            return "SELECT\n" +
                "    Users.GUID                                                        AS UserID,\n" +
                "    Users.[User]                                                      AS UserName,\n" +
                "    Users.Created                                                     AS Created,\n" +
                "    Users.Modified                                                    AS Modified,\n" +
                "    Users.Fullname                                                    AS Name,\n" +
                "    Users.Email                                                       AS Email,\n" +
                "    Users.Active                                                      AS Active,\n" +
                "    Users.Admin                                                       AS Admin,\n" +
                "    Users.Contractor                                                  AS Contractor,\n" +
                "    Users.Exempt                                                      AS Exempt,\n" +
                "    Users.Workgroup                                                   AS Workgroup,\n" +
                "    Users.Department                                                  AS Department,\n" +
                "    Users.EmployeeNum                                                 AS EmployeeNum,\n" +
                "    Users.ResourceType                                                AS ResourceType,\n" +
                "    Users.HireDate                                                    AS HireDate,\n" +
                "    Users.BillingRate                                                 AS UserClientRate,\n" +
                "    Users.HourlyRate                                                  AS UserSalaryRate,\n" +
                "    Users.MileageRate                                                 AS UserMileageRate,\n" +
                "    Users.Skills                                                      AS Skills,\n" +
                "    Users.UserRole                                                    AS UserRole,\n" +
                "    Users.ManagerID                                                   AS ManagerID,\n" +
                "    Users.UserText1                                                   AS UserText1,\n" +
                "    Users.UserText2                                                   AS UserText2,\n" +
                "    Users.UserText3                                                   AS UserText3,\n" +
                "    Roles.Name                                                        AS UserRoleName,\n" +
                "    ParentUsers.[User]                                                AS ParentName\n" +
                "FROM (Users\n" +
                "    LEFT OUTER JOIN Roles       ON Users.RoleID    = Roles.GUID)\n" +
                "    LEFT OUTER JOIN Users AS ParentUsers ON Users.ParentUID = ParentUsers.GUID";
        }

        // ------------------------------------------------------------------
        // Clients
        // Columns: ClientID, CompanyName, Created, Modified, Description,
        //   Status, Priority, Active, ClientTerms, Web, ClientInvoiceNote,
        //   ThisCompany, ClientTaxRate, TaxID,
        //   Main contact fields, Billing contact fields, CurrencyID, ClientFolder
        // ------------------------------------------------------------------
        public static string SqlClients()
        {
            // No joins, one row per client. Most source columns contain spaces and must be
            // bracketed. The aliases drop the spaces so that every output name is a plain
            // identifier. CurrencyID is returned as a raw key with no lookup.
            return "SELECT\n" +
                "    Clients.GUID                                                      AS ClientID,\n" +
                "    Clients.[Company name]                                            AS CompanyName,\n" +
                "    Clients.Created                                                   AS Created,\n" +
                "    Clients.Modified                                                  AS Modified,\n" +
                "    Clients.Description                                               AS Description,\n" +
                "    Clients.Status                                                    AS Status,\n" +
                "    Clients.Priority                                                  AS Priority,\n" +
                "    Clients.Active                                                    AS Active,\n" +
                "    Clients.Terms                                                     AS ClientTerms,\n" +
                "    Clients.Web                                                       AS Web,\n" +
                "    Clients.[Invoice Note]                                            AS ClientInvoiceNote,\n" +
                "    Clients.[This company]                                            AS ThisCompany,\n" +
                "    Clients.[Tax rate]                                                AS ClientTaxRate,\n" +
                "    Clients.[Tax ID]                                                  AS TaxID,\n" +
                "    Clients.[Main contact]                                            AS MainContact,\n" +
                "    Clients.[Main contact phone]                                      AS MainContactPhone,\n" +
                "    Clients.[Main contact mobile]                                     AS MainContactMobile,\n" +
                "    Clients.[Main contact fax]                                        AS MainContactFax,\n" +
                "    Clients.[Main contact email]                                      AS MainContactEmail,\n" +
                "    Clients.[Main Address1]                                           AS MainAddress1,\n" +
                "    Clients.[Main Address2]                                           AS MainAddress2,\n" +
                "    Clients.[Main City]                                               AS MainCity,\n" +
                "    Clients.[Main State]                                              AS MainState,\n" +
                "    Clients.[Main Zip]                                                AS MainZip,\n" +
                "    Clients.[Main Country]                                            AS MainCountry,\n" +
                "    Clients.[Billing contact]                                         AS BillingContact,\n" +
                "    Clients.[Billing contact phone]                                   AS BillingContactPhone,\n" +
                "    Clients.[Billing contact mobile]                                  AS BillingContactMobile,\n" +
                "    Clients.[Billing contact fax]                                     AS BillingContactFax,\n" +
                "    Clients.[Billing contact email]                                   AS BillingContactEmail,\n" +
                "    Clients.[Billing Address1]                                        AS BillingAddress1,\n" +
                "    Clients.[Billing Address2]                                        AS BillingAddress2,\n" +
                "    Clients.[Billing City]                                            AS BillingCity,\n" +
                "    Clients.[Billing State]                                           AS BillingState,\n" +
                "    Clients.[Billing Zip]                                             AS BillingZip,\n" +
                "    Clients.[Billing Country]                                         AS BillingCountry,\n" +
                "    Clients.CurrencyID                                                AS CurrencyID,\n" +
                "    Clients.Folder                                                    AS ClientFolder\n" +
                "FROM Clients";
        }

        // ------------------------------------------------------------------
        // Expenses
        // Columns: ExpenseID, ExpenseDate, Created, Modified, ExpenseAmount,
        //   Price, ExpenseQty, Tax, ExpenseMileageRate, Distance,
        //   OdometerBegin, OdometerEnd, Billable, Billed, Reimbursable,
        //   Reimbursed, CompanyPaid, Approved, PO, Payee, CheckNum,
        //   Description, Location, UserText1-3, UserName, ExpenseUserFullName,
        //   ProjectName, ClientName, SubsystemName, CategoryName,
        //   ExpenseProjectTypeName, InventoryName, InventoryCode,
        //   ProjectID, ClientID, UserID, SubprojectID, CategoryID
        // ------------------------------------------------------------------
        public static string SqlExpenses()
        {
            // Seven joins under six brackets. The foreign keys mix UID and ID names (ProjectUID,
            // ClientUID, UserUID beside SubsystemID, CategoryID, InventoryID), and the aliases
            // normalise them to ...ID. The inventory key itself is not output, only its name and
            // code. The project type comes through the joined project, so it is NULL when the
            // project is missing. StartDate passes through as ExpenseDate with no CAST, unlike the
            // Date column of time entries.
            return "SELECT\n" +
                "    Expenses.GUID                                                     AS ExpenseID,\n" +
                "    Expenses.StartDate                                                AS ExpenseDate,\n" +
                "    Expenses.Created                                                  AS Created,\n" +
                "    Expenses.Modified                                                 AS Modified,\n" +
                "    Expenses.Amount                                                   AS ExpenseAmount,\n" +
                "    Expenses.Price                                                    AS Price,\n" +
                "    Expenses.Qty                                                      AS ExpenseQty,\n" +
                "    Expenses.Tax                                                      AS Tax,\n" +
                "    Expenses.MileageRate                                              AS ExpenseMileageRate,\n" +
                "    Expenses.Distance                                                 AS Distance,\n" +
                "    Expenses.OdometerBegin                                            AS OdometerBegin,\n" +
                "    Expenses.OdometerEnd                                              AS OdometerEnd,\n" +
                "    Expenses.Billable                                                 AS Billable,\n" +
                "    Expenses.Billed                                                   AS Billed,\n" +
                "    Expenses.Reimbursable                                             AS Reimbursable,\n" +
                "    Expenses.Reimbursed                                               AS Reimbursed,\n" +
                "    Expenses.CompanyPaid                                              AS CompanyPaid,\n" +
                "    Expenses.Approved                                                 AS Approved,\n" +
                "    Expenses.PO                                                       AS PO,\n" +
                "    Expenses.Payee                                                    AS Payee,\n" +
                "    Expenses.CheckNum                                                 AS CheckNum,\n" +
                "    Expenses.Description                                              AS Description,\n" +
                "    Expenses.Location                                                 AS Location,\n" +
                "    Expenses.UserText1                                                AS UserText1,\n" +
                "    Expenses.UserText2                                                AS UserText2,\n" +
                "    Expenses.UserText3                                                AS UserText3,\n" +
                "    Users.[User]                                                      AS UserName,\n" +
                "    Users.Fullname                                                    AS ExpenseUserFullName,\n" +
                "    Projects.Name                                                     AS ProjectName,\n" +
                "    Clients.[Company name]                                            AS ClientName,\n" +
                "    Subsystems.Name                                                   AS SubsystemName,\n" +
                "    Categories.Name                                                   AS CategoryName,\n" +
                "    ProjectTypes.Name                                                 AS ExpenseProjectTypeName,\n" +
                "    Inventory.Name                                                    AS InventoryName,\n" +
                "    Inventory.Code                                                    AS InventoryCode,\n" +
                "    Expenses.ProjectUID                                               AS ProjectID,\n" +
                "    Expenses.ClientUID                                                AS ClientID,\n" +
                "    Expenses.UserUID                                                  AS UserID,\n" +
                "    Expenses.SubsystemID                                              AS SubprojectID,\n" +
                "    Expenses.CategoryID                                               AS CategoryID\n" +
                "FROM (((((( Expenses\n" +
                "    LEFT OUTER JOIN Projects     ON Expenses.ProjectUID   = Projects.GUID)\n" +
                "    LEFT OUTER JOIN Subsystems   ON Expenses.SubsystemID  = Subsystems.GUID)\n" +
                "    LEFT OUTER JOIN Clients      ON Expenses.ClientUID    = Clients.GUID)\n" +
                "    LEFT OUTER JOIN Categories   ON Expenses.CategoryID   = Categories.GUID)\n" +
                "    LEFT OUTER JOIN Users        ON Expenses.UserUID      = Users.GUID)\n" +
                "    LEFT OUTER JOIN ProjectTypes ON Projects.ProjectTypeID = ProjectTypes.GUID)\n" +
                "    LEFT OUTER JOIN Inventory    ON Expenses.InventoryID  = Inventory.GUID";
        }

        // ------------------------------------------------------------------
        // Inventory
        // Columns: InventoryID, Name, Created, Modified, Description, Code,
        //   Status, Active, QtyInStock, QtyWhenToReorder, QtyToReorder,
        //   UnitsType, CostUnit, CostClient, LeadTimeDays, BuyOrBuild,
        //   Labor, Weight, Size, Condition, SKU, VendorSKU, MfgSKU,
        //   ModelNum, SerialNum, Vendor, Manufacturer, Location, Weblink,
        //   Notes, UserText1-3, InventoryFolder
        // ------------------------------------------------------------------
        public static string SqlInventory()
        {
            // No joins, one row per inventory item. The source columns Text1 to Text3 are renamed
            // UserText1 to UserText3 so that every query exposes the same three free-text names.
            // Folder becomes InventoryFolder.
            return "SELECT\n" +
                "    Inventory.GUID                                                    AS InventoryID,\n" +
                "    Inventory.Name                                                    AS Name,\n" +
                "    Inventory.Created                                                 AS Created,\n" +
                "    Inventory.Modified                                               AS Modified,\n" +
                "    Inventory.Description                                             AS Description,\n" +
                "    Inventory.Code                                                    AS Code,\n" +
                "    Inventory.Status                                                  AS Status,\n" +
                "    Inventory.Active                                                  AS Active,\n" +
                "    Inventory.QtyInStock                                              AS QtyInStock,\n" +
                "    Inventory.QtyWhenToReorder                                        AS QtyWhenToReorder,\n" +
                "    Inventory.QtyToReorder                                            AS QtyToReorder,\n" +
                "    Inventory.UnitsType                                               AS UnitsType,\n" +
                "    Inventory.CostUnit                                                AS CostUnit,\n" +
                "    Inventory.CostClient                                              AS CostClient,\n" +
                "    Inventory.LeadTimeDays                                            AS LeadTimeDays,\n" +
                "    Inventory.BuyOrBuild                                              AS BuyOrBuild,\n" +
                "    Inventory.Labor                                                   AS Labor,\n" +
                "    Inventory.Weight                                                  AS Weight,\n" +
                "    Inventory.Size                                                    AS Size,\n" +
                "    Inventory.Condition                                               AS Condition,\n" +
                "    Inventory.SKU                                                     AS SKU,\n" +
                "    Inventory.VendorSKU                                               AS VendorSKU,\n" +
                "    Inventory.MfgSKU                                                  AS MfgSKU,\n" +
                "    Inventory.ModelNum                                                AS ModelNum,\n" +
                "    Inventory.SerialNum                                               AS SerialNum,\n" +
                "    Inventory.Vendor                                                  AS Vendor,\n" +
                "    Inventory.Manufacturer                                            AS Manufacturer,\n" +
                "    Inventory.Location                                                AS Location,\n" +
                "    Inventory.Weblink                                                 AS Weblink,\n" +
                "    Inventory.Notes                                                   AS Notes,\n" +
                "    Inventory.Text1                                                   AS UserText1,\n" +
                "    Inventory.Text2                                                   AS UserText2,\n" +
                "    Inventory.Text3                                                   AS UserText3,\n" +
                "    Inventory.Folder                                                  AS InventoryFolder\n" +
                "FROM Inventory";
        }

        // ------------------------------------------------------------------
        // Categories
        // Columns: CategoryID, Name, Created, Modified, Description, Active,
        //   CategoryClientRate, CategorySalaryRate, ProjectID, SubprojectID,
        //   UserID, CategoryFolder
        // ------------------------------------------------------------------
        public static string SqlCategories()
        {
            // [Desc] is bracketed because DESC is a reserved sort keyword. Rate becomes
            // CategoryClientRate and HourlyRate becomes CategorySalaryRate. ProjectID,
            // SubprojectID and UserID are raw keys that are not resolved to names here.
            return "SELECT\n" +
                "    Categories.GUID                                                   AS CategoryID,\n" +
                "    Categories.Name                                                   AS Name,\n" +
                "    Categories.Created                                                AS Created,\n" +
                "    Categories.Modified                                               AS Modified,\n" +
                "    Categories.[Desc]                                                 AS Description,\n" +
                "    Categories.Active                                                 AS Active,\n" +
                "    Categories.Rate                                                   AS CategoryClientRate,\n" +
                "    Categories.HourlyRate                                             AS CategorySalaryRate,\n" +
                "    Categories.ProjectID                                              AS ProjectID,\n" +
                "    Categories.SubsystemID                                            AS SubprojectID,\n" +
                "    Categories.UserID                                                 AS UserID,\n" +
                "    Categories.Folder                                                 AS CategoryFolder\n" +
                "FROM Categories";
        }

        // ------------------------------------------------------------------
        // Invoices
        // Columns: InvoiceID, InvoiceNum, Created, Modified, DateSent,
        //   InvoiceDueDate, DatePaid, PaidInFull, SubTotal, InvoiceTaxRate,
        //   TaxAmount, InvoiceAmount, AmountPaid, BalanceDue, InvoiceTerms,
        //   PO, InvoiceInvoiceNote, Notes, Representative, StartRange,
        //   EndRange, ClientName, ProjectName, SubprojectName, TaskName,
        //   UserName, MilestoneName, MilestoneDate,
        //   ClientID, ProjectID, SubprojectID, TaskID
        // ------------------------------------------------------------------
        public static string SqlInvoices()
        {
            // Six joins under five brackets. The Users join supplies only UserName, and the user
            // key itself is not output, unlike the client, project, subproject and task keys. The
            // Milestones join supplies name and date without its key. BalanceDue is read as stored
            // and is not computed from InvoiceAmount minus AmountPaid.
            return "SELECT\n" +
                "    Invoices.GUID                                                     AS InvoiceID,\n" +
                "    Invoices.InvoiceNum                                               AS InvoiceNum,\n" +
                "    Invoices.Created                                                  AS Created,\n" +
                "    Invoices.Modified                                                 AS Modified,\n" +
                "    Invoices.DateSent                                                 AS DateSent,\n" +
                "    Invoices.DueDate                                                  AS InvoiceDueDate,\n" +
                "    Invoices.DatePaid                                                 AS DatePaid,\n" +
                "    Invoices.PaidInFull                                               AS PaidInFull,\n" +
                "    Invoices.SubTotal                                                 AS SubTotal,\n" +
                "    Invoices.TaxRate                                                  AS InvoiceTaxRate,\n" +
                "    Invoices.TaxAmount                                                AS TaxAmount,\n" +
                "    Invoices.Amount                                                   AS InvoiceAmount,\n" +
                "    Invoices.AmountPaid                                               AS AmountPaid,\n" +
                "    Invoices.BalanceDue                                               AS BalanceDue,\n" +
                "    Invoices.Terms                                                    AS InvoiceTerms,\n" +
                "    Invoices.PO                                                       AS PO,\n" +
                "    Invoices.InvoiceNote                                              AS InvoiceInvoiceNote,\n" +
                "    Invoices.Notes                                                    AS Notes,\n" +
                "    Invoices.Representative                                           AS Representative,\n" +
                "    Invoices.StartRange                                               AS StartRange,\n" +
                "    Invoices.EndRange                                                 AS EndRange,\n" +
                "    Clients.[Company name]                                            AS ClientName,\n" +
                "    Projects.Name                                                     AS ProjectName,\n" +
                "    Subsystems.Name                                                   AS SubprojectName,\n" +
                "    ProjectTasks.Name                                                 AS TaskName,\n" +
                "    Users.[User]                                                      AS UserName,\n" +
                "    Milestones.Name                                                   AS MilestoneName,\n" +
                "    Milestones.MilestoneDate                                          AS MilestoneDate,\n" +
                "    Invoices.ClientUID                                                AS ClientID,\n" +
                "    Invoices.ProjectUID                                               AS ProjectID,\n" +
                "    Invoices.SubsystemUID                                             AS SubprojectID,\n" +
                "    Invoices.TaskUID                                                  AS TaskID\n" +
                "FROM ((((( Invoices\n" +
                "    LEFT OUTER JOIN Clients      ON Invoices.ClientUID    = Clients.GUID)\n" +
                "    LEFT OUTER JOIN Projects     ON Invoices.ProjectUID   = Projects.GUID)\n" +
                "    LEFT OUTER JOIN Subsystems   ON Invoices.SubsystemUID = Subsystems.GUID)\n" +
                "    LEFT OUTER JOIN ProjectTasks ON Invoices.TaskUID      = ProjectTasks.GUID)\n" +
                "    LEFT OUTER JOIN Users        ON Invoices.UserUID      = Users.GUID)\n" +
                "    LEFT OUTER JOIN Milestones   ON Invoices.MilestoneUID = Milestones.GUID";
        }

        // ------------------------------------------------------------------
        // BillingRates
        // Columns: BillingRateID, RateType, Created, Modified,
        //   BillingRateClientRate, BillingRateSalaryRate, StartDate, EndDate,
        //   UserName, ProjectName, CategoryName, BillingRateRoleName,
        //   UserID, ProjectID, CategoryID, RoleID
        // ------------------------------------------------------------------
        public static string SqlBillingRates()
        {
            // Four joins under three brackets, and any of user, project, category or role may be
            // empty. Because each raw ID is output beside its resolved name, a reader can tell an
            // absent key (both NULL) from a key with no matching row (ID set, name NULL).
            return "SELECT\n" +
                "    BillingRates.GUID                                                 AS BillingRateID,\n" +
                "    BillingRates.RateType                                             AS RateType,\n" +
                "    BillingRates.Created                                              AS Created,\n" +
                "    BillingRates.Modified                                             AS Modified,\n" +
                "    BillingRates.ClientRate                                           AS BillingRateClientRate,\n" +
                "    BillingRates.SalaryRate                                           AS BillingRateSalaryRate,\n" +
                "    BillingRates.StartDate                                            AS StartDate,\n" +
                "    BillingRates.EndDate                                              AS EndDate,\n" +
                "    Users.[User]                                                      AS UserName,\n" +
                "    Projects.Name                                                     AS ProjectName,\n" +
                "    Categories.Name                                                   AS CategoryName,\n" +
                "    Roles.Name                                                        AS BillingRateRoleName,\n" +
                "    BillingRates.UserID                                               AS UserID,\n" +
                "    BillingRates.ProjectID                                            AS ProjectID,\n" +
                "    BillingRates.CategoryID                                           AS CategoryID,\n" +
                "    BillingRates.RoleID                                               AS RoleID\n" +
                "FROM ((( BillingRates\n" +
                "    LEFT OUTER JOIN Users      ON BillingRates.UserID     = Users.GUID)\n" +
                "    LEFT OUTER JOIN Projects   ON BillingRates.ProjectID  = Projects.GUID)\n" +
                "    LEFT OUTER JOIN Categories ON BillingRates.CategoryID = Categories.GUID)\n" +
                "    LEFT OUTER JOIN Roles      ON BillingRates.RoleID     = Roles.GUID";
        }
    }
}
