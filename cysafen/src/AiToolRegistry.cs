/*
 * Builds the catalogue of queryable entities that the AI tools are given. Each AiEntity pairs a
 * SQL FROM clause with named fields, and each field carries its SQL expression, type, allowed
 * aggregates and required rights; an optional row-scope callback turns the current user's context
 * into a WHERE fragment. All() builds the whole list from new objects on each call, then attaches
 * related-entity summaries, multi value fields and the ProjectTasks views, and marks person
 * fields. VisibleTo runs All(), stamps alias keywords from AliasMap onto fields with matching
 * names and drops the entities the caller lacks the right for. VisibleFields then filters one
 * entity's fields by rights, by cost exclusion and by the resource exclusion flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using OpenAI;
using OpenAI.Chat;

namespace cysafen
{
    /// <summary>
    /// The queryable model of the application for the AI program: one entity per table, with the
    /// columns, the SQL expressions behind them and the related entities joined the same way the
    /// application joins them.
    /// </summary>
    public static class AiToolRegistry
    {
        /// <summary>
        /// Shorthand for a plain field. sAgg lists the allowed aggregates, comma separated, and
        /// empty means none. In the calls below, a bare false after the aggregates lands in
        /// bGroupable, so F("Hours", ..., "sum,avg,min,max", false) stays filterable but is not
        /// groupable. nRight is stored as RequiresRight, and VisibleFields checks it per field on
        /// top of the entity's own right.
        /// </summary>
        private static AiField F(string sName, string sDesc, string sType, string sExpr, string sAgg = "",
                                bool bGroupable = true, bool bFilterable = true, int nRight = 0)
        {
            return new AiField { Name = sName, Description = sDesc, Type = sType, Expression = sExpr,
                                 Aggregates = sAgg, Groupable = bGroupable, Filterable = bFilterable,
                                 RequiresRight = nRight };
        }

        /// <summary>
        /// Example: Ntext("Tasks.[Desc]") yields CAST(Tasks.[Desc] AS nvarchar(max)). Every field
        /// built with it below is marked not groupable.
        /// </summary>
        private static string Ntext(string sColumn) { return "CAST(" + sColumn + " AS nvarchar(max))"; }

        /// <summary>
        /// Boolean field helper: the raw column is kept in Column and Expression normalises it.
        /// NULL &gt; 0 is unknown in SQL, so a NULL column falls to ELSE and reads as 0. A negative
        /// value also reads as 0, and any positive value such as 1 or 255 reads as 1.
        /// </summary>
        private static AiField B(string sName, string sDesc, string sColumn)
        {
            // Boolean fields compare as numbers in conditions; SQL Server has no bool type.
            return new AiField { Name = sName, Description = sDesc, Type = "bool",
                Expression = "CASE WHEN " + sColumn + " > 0 THEN 1 ELSE 0 END", Column = sColumn };
        }

        // Project/subproject visibility: superusers get no clause; other users get the rows with
        // no project or with a project that passes mechanism A over the ancestors.
        static string ScopeProjectDependent(GlobalVars gv, AiToolContext ctx, System.Collections.Generic.List<object> P)
        {
            // Superusers get an empty string, and And() then drops it, so their query carries no
            // project clause.
            if (gv.UserLogin.bSuperuser) return "";
            // Every entity that calls this helper joins Projects in its From, so Projects.GUID
            // resolves. A LEFT JOIN that finds no project yields NULL there, and the IS NULL
            // branch keeps such rows, so a time entry with no project stays in whatever the
            // ancestor list holds. The OR is parenthesised so it can sit inside a larger AND
            // without changing precedence.
            return "(Projects.GUID IS NULL OR " + AiToolRowScope.MechanismA("Projects.GUID", ctx.Ancestors, P) + ")";
        }
        /// <summary>
        /// Combines optional SQL conditions into one, skipping any that are null or empty so that a
        /// missing scope leaves no dangling AND.
        /// </summary>
        static string And(params string[] Parts)
        {
            var A = Parts.Where(p => !string.IsNullOrEmpty(p)).ToArray();
            // Example: And("", "X") gives "(X)", And("X", "Y") gives "(X AND Y)", and And("", "")
            // gives "", so the caller adds no condition at all.
            return A.Length == 0 ? "" : "(" + string.Join(" AND ", A) + ")";
        }

        // Time logs live in the Tasks table (GUID is the time entry id).
        public static List<AiEntity> All()
        {
            // Entities are added in a fixed order. The ent lookups further down only work once the
            // named entity is already in L.
            var L = new List<AiEntity>();

            // TimeLogs reads the Tasks table and needs UR_VIEW_TL. Its scope ANDs the project
            // clause with MechanismB on Tasks.UserID. For a superuser the project part is empty,
            // so only the user part remains.
            var tl = new AiEntity
            {
                Name = "TimeLogs",
                Description = "Time entries: hours a user worked on a project, subproject or task, with start and end times.",
                From = "Tasks " +
                       "LEFT JOIN Projects ON Tasks.ProjectID = Projects.GUID " +
                       "LEFT JOIN Subsystems ON Tasks.SubsystemID = Subsystems.GUID " +
                       "LEFT JOIN ProjectTasks ON Tasks.ProjectTaskID = ProjectTasks.GUID " +
                       "LEFT JOIN Users ON Tasks.UserID = Users.GUID " +
                       "LEFT JOIN Clients ON Tasks.ClientID = Clients.GUID " +
                       "LEFT JOIN Categories ON Tasks.CategoryID = Categories.GUID",
                RequiresRight = UserSet.UR_VIEW_TL,
                RowScope = (g, ctx, P) => And(ScopeProjectDependent(g, ctx, P),
                                              AiToolRowScope.MechanismB("Tasks.UserID", ctx.AllowedUserIds, P, false))
            };
            // The hour fields divide a seconds column by 3600.0E0. The float literal keeps SQL
            // Server from integer division, so a Duration of 5400 gives 1.5 rather than 1.
            // OnWeekday relies on SQL Server's day 0 falling on a Monday, so DATEDIFF(day, 0,
            // StartTime) % 7 gives 0 to 4 for Monday to Friday whatever the DATEFIRST setting.
            // Margin treats a missing cost as 0, so CostClient 100 with no salary cost gives 100.
            // DaysLate counts whole days between the two values cast to date: work on one day that
            // is entered two days later gives 2.
            tl.Fields.AddRange(new[]
            {
                F("Id", "Time log id", "guid", "Tasks.GUID", bGroupable: false),
                F("StartTime", "When the work started (user's time zone); group_by Week(StartTime) with sum:Hours for the pace", "datetime", "Tasks.StartTime", "min,max"),
                F("EndTime", "When the work ended (user's time zone)", "datetime", "Tasks.EndTime", "min,max"),
                F("Hours", "Hours worked", "number", "Tasks.Duration / 3600.0E0", "sum,avg,min,max", false),
                B("Billable", "Whether the time is billable", "Tasks.Billable"),
                B("Billed", "Whether the time has been billed", "Tasks.Billed"),
                B("Approved", "Whether a manager has approved the time", "Tasks.Approved"),
                F("Description", "Free-text description of the work", "text", Ntext("Tasks.[Desc]"), bGroupable: false),
                F("ProjectId", "Project id", "guid", "Tasks.ProjectID", bGroupable: true),
                F("ProjectName", "Project name", "text", "Projects.Name", bGroupable: true),
                F("SubprojectName", "Subproject name", "text", "Subsystems.Name", bGroupable: true),
                F("TaskId", "Project task id (group by it: many tasks share a name)", "guid", "Tasks.ProjectTaskID", bGroupable: true),
                F("TaskName", "Project task name", "text", "ProjectTasks.Name", bGroupable: true),
                F("UserId", "User id", "guid", "Tasks.UserID", bGroupable: true),
                F("UserName", "User name (the login name; the app keeps it unique per person): use it to name, rank or split by person", "text", "Users.[User]", bGroupable: true),
                F("ClientName", "Client name", "text", "Clients.[Company name]", bGroupable: true),
                F("CategoryName", "Category name", "text", "Categories.Name", bGroupable: true),
                new AiField { Name = "OnWeekday", Description = "Started Monday to Friday", Type = "bool", Expression = "CASE WHEN DATEDIFF(day, 0, Tasks.StartTime) % 7 < 5 THEN 1 ELSE 0 END", Aliases = "weekday,weekend,working day" },
                F("DaysLate", "Days from the work date to the day it was entered (0 = same day)", "number", "DATEDIFF(day, CAST(Tasks.StartTime AS date), CAST(Tasks.Created AS date))", "avg,min,max", false),
                F("CostClient", "Cost billed to the client", "number", "Tasks.CostClient", "sum,avg,min,max", false, nRight: UserSet.UR_COSTS_CLIENT),
                F("CostSalary", "Salary cost", "number", "Tasks.CostSalary", "sum,avg,min,max", false, nRight: UserSet.UR_COSTS_SALARY),
                new AiField
                {
                    Name = "Margin",
                    Description = "Client cost minus salary cost",
                    Type = "number",
                    Expression = "(COALESCE(Tasks.CostClient, 0) - COALESCE(Tasks.CostSalary, 0))",
                    Aggregates = "sum,avg,min,max",
                    Groupable = false,
                    RequiresRight = UserSet.UR_COSTS_CLIENT,
                    AlsoRequires = new[] { UserSet.UR_COSTS_SALARY },
                    Aliases = "profit,profitability,best,earnings"
                }
            });
            // An empty array: no TimeLogs field is listed as a name field.
            tl.NameFields = new string[] { };
            L.Add(tl);

            // Here the rows are the projects themselves, so the scope applies MechanismA to the
            // project's own GUID. It leaves out the IS NULL branch that ScopeProjectDependent adds
            // for rows that only point at a project. Superusers again get an empty clause. A Users
            // multi value field is appended to pr.Fields after the list is built.
            var pr = new AiEntity
            {
                Name = "Projects",
                Description = "Projects the company works on.",
                From = "Projects LEFT JOIN Clients ON Projects.ClientID = Clients.GUID " +
                       "LEFT JOIN ProjectTypes ON Projects.ProjectTypeID = ProjectTypes.GUID",
                NameFields = new[] { "Name", "ProjectCode" },
                RowScope = (g, ctx, P) => g.UserLogin.bSuperuser ? "" : AiToolRowScope.MechanismA("Projects.GUID", ctx.Ancestors, P)
            };
            // StartDate and FinishDate are cast to date, so min, max and comparisons work on whole
            // days. Created keeps its time of day.
            pr.Fields.AddRange(new AiField[]
            {
                F("Id", "Project id", "guid", "Projects.GUID", bGroupable: false),
                F("Name", "Project name", "text", "Projects.Name", bGroupable: true),
                F("ProjectCode", "Project code", "text", "Projects.ProjectCode", bGroupable: true),
                F("Description", "Project description", "text", Ntext("Projects.Description"), bGroupable: false),
                B("Active", "Whether the project is active", "Projects.Active"),
                F("Status", "Project status", "text", "Projects.Status", bGroupable: true),
                F("Priority", "Project priority", "text", "Projects.Priority", bGroupable: true),
                F("StartDate", "Planned start", "date", "CAST(Projects.StartDate AS date)", "min,max"),
                F("FinishDate", "Planned finish; there is no forecast field. To judge early or late: today plus remaining hours (ProjectTasks) divided by average hours logged per week (TimeLogs), compared with this date", "date", "CAST(Projects.FinishDate AS date)", "min,max"),
                F("ClientName", "Client name", "text", "Clients.[Company name]", bGroupable: true),
                F("ClientId", "Client id", "guid", "Projects.ClientID", bGroupable: true),
                F("PortfolioName", "Portfolio (project type) name; empty when none", "text", "ProjectTypes.Name", bGroupable: true),
                F("Created", "Record created", "datetime", "Projects.Created", "min,max")
            });
            L.Add(pr);

            // ProjectTasks needs UR_VIEW_PT. Its scope ANDs the project clause with MechanismC
            // over ctx.TaskScope, and And drops whichever part comes back empty. After the list is
            // built, this entity also gets related TimeLogs, two multi value fields and three
            // views.
            var pt = new AiEntity
            {
                Name = "ProjectTasks",
                Description = "Planned tasks within projects, with schedule, progress and planned/actual hours.",
                From = "ProjectTasks " +
                       "LEFT JOIN Projects ON ProjectTasks.ProjectID = Projects.GUID " +
                       "LEFT JOIN Subsystems ON ProjectTasks.SubsystemID = Subsystems.GUID " +
                       "LEFT JOIN Clients ON ProjectTasks.ClientID = Clients.GUID",
                RequiresRight = UserSet.UR_VIEW_PT,
                NameFields = new[] { "Name" },
                ContextField = "ProjectName",
                RowScope = (g, ctx, P) => And(ScopeProjectDependent(g, ctx, P),
                                              AiToolRowScope.MechanismC(ctx.TaskScope, P))
            };
            // The hour fields convert seconds the same way as TimeLogs, so a RemainingDuration of
            // 7200 gives 2.0. Unlike the Projects dates, the task dates stay datetime and keep
            // their time of day. PercentComplete allows avg, min and max but not sum.
            pt.Fields.AddRange(new AiField[]
            {
                F("Id", "Task id", "guid", "ProjectTasks.GUID", bGroupable: false),
                F("Name", "Task name", "text", "ProjectTasks.Name", bGroupable: true),
                F("ProjectName", "Project name", "text", "Projects.Name", bGroupable: true),
                F("ProjectId", "Project id", "guid", "ProjectTasks.ProjectID", bGroupable: true),
                F("SubprojectName", "Subproject name", "text", "Subsystems.Name", bGroupable: true),
                F("Status", "Task status", "text", "ProjectTasks.Status", bGroupable: true),
                F("Priority", "Task priority", "text", "ProjectTasks.Priority", bGroupable: true),
                F("PercentComplete", "Percent complete; no upper limit (100 is complete, larger values are valid)", "number", "ProjectTasks.PercentComplete", "avg,min,max"),
                F("StartDate", "Scheduled start", "datetime", "ProjectTasks.StartDate", "min,max"),
                F("FinishDate", "Scheduled finish", "datetime", "ProjectTasks.FinishDate", "min,max"),
                F("DueDate", "Due date", "datetime", "ProjectTasks.DueDate", "min,max"),
                F("PlannedHours", "Planned duration in hours", "number", "ProjectTasks.Duration / 3600.0E0", "sum,avg,min,max", false),
                F("ActualHours", "Actual hours worked", "number", "ProjectTasks.ActualWork / 3600.0E0", "sum,avg,min,max", false),
                F("RemainingHours", "Remaining hours; sum with PlannedHours and ActualHours in ONE query call (filter ProjectName) to see a project's total", "number", "ProjectTasks.RemainingDuration / 3600.0E0", "sum,avg,min,max", false),
                F("ClientName", "Client name", "text", "Clients.[Company name]", bGroupable: true),
                F("CostClient", "Client cost", "number", "ProjectTasks.CostClient", "sum,avg,min,max", false, nRight: UserSet.UR_COSTS_CLIENT)
            });
            L.Add(pt);

            // Users sets no entity right, and its lambda has no superuser shortcut: the clause
            // comes straight from MechanismB on Users.GUID. The same object is fetched again below
            // as ts so related entities can be attached to it.
            var us = new AiEntity
            {
                Name = "Users",
                Description = "People and workgroups.",
                From = "Users",
                NameFields = new[] { "Name" },
                RowScope = (g, ctx, P) => AiToolRowScope.MechanismB("Users.GUID", ctx.AllowedUserIds, P, false)
            };
            us.Fields.AddRange(new[]
            {
                F("Id", "User id", "guid", "Users.GUID", bGroupable: false),
                F("Name", "Login name", "text", "Users.[User]", bGroupable: true),
                B("Active", "Whether the user is active", "Users.Active"),
                B("IsWorkgroup", "True for a workgroup rather than a person", "Users.Workgroup"),
                F("Created", "Record created", "datetime", "Users.Created", "min,max")
            });
            L.Add(us);

            // Clients, like the other entities whose RowScope is null, gets no row clause from
            // this file.
            var cl = new AiEntity
            {
                Name = "Clients",
                Description = "Client companies.",
                From = "Clients",
                NameFields = new[] { "Name" },
                RowScope = null /* table carries no project or user scoping */
            };
            cl.Fields.AddRange(new[]
            {
                F("Id", "Client id", "guid", "Clients.GUID", bGroupable: false),
                F("Name", "Client company name", "text", "Clients.[Company name]", bGroupable: true),
                B("Active", "Whether the client is active", "Clients.Active"),
                F("Status", "Client status", "text", "Clients.Status", bGroupable: true),
                F("Created", "Record created", "datetime", "Clients.Created", "min,max")
            });
            L.Add(cl);

            // Subprojects are Subsystems rows (the app's own term is kept in the names).
            var ss = new AiEntity
            {
                Name = "Subprojects",
                Description = "Phases or subdivisions of a project.",
                From = "Subsystems LEFT JOIN Projects ON Subsystems.ProjectUID = Projects.GUID",
                NameFields = new[] { "Name" },
                ContextField = "ProjectName",
                RowScope = (g, ctx, P) => ScopeProjectDependent(g, ctx, P)
            };
            // Subprojects read the Subsystems table and reach Projects through ProjectUID, so
            // ScopeProjectDependent applies. A subproject whose project row is missing passes
            // through the IS NULL branch.
            ss.Fields.AddRange(new[]
            {
                F("Id", "Subproject id", "guid", "Subsystems.GUID", bGroupable: false),
                F("Name", "Subproject name", "text", "Subsystems.Name", bGroupable: true),
                F("ProjectName", "Project name", "text", "Projects.Name", bGroupable: true),
                F("ProjectId", "Project id", "guid", "Subsystems.ProjectUID", bGroupable: true),
                B("Active", "Whether the subproject is active", "Subsystems.Active"),
                F("Status", "Subproject status", "text", "Subsystems.Status", bGroupable: true),
                F("StartDate", "Planned start", "date", "CAST(Subsystems.StartDate AS date)", "min,max"),
                F("FinishDate", "Planned finish", "date", "CAST(Subsystems.FinishDate AS date)", "min,max")
            });
            L.Add(ss);

            // Categories set no RequiresRight and no row scope. Their Description is the plain
            // Categories.[Desc] column without the nvarchar(max) cast, and it is marked groupable.
            var cat = new AiEntity
            {
                Name = "Categories",
                Description = "Categories that time and expenses are logged under.",
                From = "Categories",
                NameFields = new[] { "Name" },
                RowScope = null
            };
            cat.Fields.AddRange(new[]
            {
                F("Id", "Category id", "guid", "Categories.GUID", bGroupable: false),
                F("Name", "Category name", "text", "Categories.Name", bGroupable: true),
                F("Description", "Category description", "text", "Categories.[Desc]", bGroupable: true),
                B("Active", "Whether the category is active", "Categories.Active")
            });
            L.Add(cat);

            // Expenses need UR_VIEW_EX and are scoped like TimeLogs: the project clause over the
            // joined Projects row, ANDed with MechanismB on the expense's user column,
            // Expenses.UserUID.
            var exp = new AiEntity
            {
                Name = "Expenses",
                Description = "Expense records: money spent on a project by a user.",
                From = "Expenses " +
                       "LEFT JOIN Projects ON Expenses.ProjectUID = Projects.GUID " +
                       "LEFT JOIN Users ON Expenses.UserUID = Users.GUID " +
                       "LEFT JOIN Clients ON Expenses.ClientUID = Clients.GUID " +
                       "LEFT JOIN Categories ON Expenses.CategoryID = Categories.GUID " +
                       "LEFT JOIN ExpenseTypes ON Expenses.TypeID = ExpenseTypes.GUID " +
                       "LEFT JOIN Accounts ON Expenses.AccountID = Accounts.GUID",
                RequiresRight = UserSet.UR_VIEW_EX,
                RowScope = (g, ctx, P) => And(ScopeProjectDependent(g, ctx, P),
                                              AiToolRowScope.MechanismB("Expenses.UserUID", ctx.AllowedUserIds, P, false))
            };
            // AccountName reads Accounts.ExtendedName, the same column the ExpenseAccounts entity
            // exposes. Category, type and account come through LEFT JOINs, so their names are NULL
            // when the expense has none.
            exp.Fields.AddRange(new[]
            {
                F("Id", "Expense id", "guid", "Expenses.GUID", bGroupable: false),
                F("StartDate", "Expense date", "datetime", "Expenses.StartDate", "min,max"),
                F("Amount", "Amount spent", "number", "Expenses.Amount", "sum,avg,min,max", false),
                F("Payee", "Who was paid", "text", "Expenses.Payee", bGroupable: true),
                F("Description", "Expense description", "text", Ntext("Expenses.Description"), bGroupable: false),
                B("Billable", "Whether the expense is billable", "Expenses.Billable"),
                B("Billed", "Whether the expense has been billed", "Expenses.Billed"),
                B("Approved", "Whether a manager has approved the expense", "Expenses.Approved"),
                F("ProjectId", "Project id", "guid", "Expenses.ProjectUID", bGroupable: true),
                F("UserId", "User id", "guid", "Expenses.UserUID", bGroupable: true),
                F("ProjectName", "Project name", "text", "Projects.Name", bGroupable: true),
                F("UserName", "User name", "text", "Users.[User]", bGroupable: true),
                F("ClientName", "Client name", "text", "Clients.[Company name]", bGroupable: true),
                F("CategoryName", "Expense category name (empty when the expense has no category)", "text", "Categories.Name", bGroupable: true),
                F("TypeName", "Expense type name (empty when none)", "text", "ExpenseTypes.Name", bGroupable: true),
                F("AccountName", "Account name including its parents, such as Travel:Cab fees (empty when none)", "text", "Accounts.ExtendedName", bGroupable: true)
            });
            L.Add(exp);

            // Invoices need UR_VIEW_BL and use only the project clause, with no per-user part. An
            // invoice with no project passes through the IS NULL branch.
            var inv = new AiEntity
            {
                Name = "Invoices",
                Description = "Invoices sent to clients, with amounts and payment status.",
                From = "Invoices " +
                       "LEFT JOIN Projects ON Invoices.ProjectUID = Projects.GUID " +
                       "LEFT JOIN Clients ON Invoices.ClientUID = Clients.GUID",
                RequiresRight = UserSet.UR_VIEW_BL,
                NameFields = new[] { "InvoiceNum" },
                ContextField = "ClientName",
                RowScope = (g, ctx, P) => ScopeProjectDependent(g, ctx, P)
            };
            // The money fields read stored columns as they are and allow sum, so they can be
            // totalled per client or project. PaidInFull goes through B, so a NULL flag reads as
            // 0.
            inv.Fields.AddRange(new[]
            {
                F("Id", "Invoice id", "guid", "Invoices.GUID", bGroupable: false),
                F("InvoiceNum", "Invoice number", "text", "Invoices.InvoiceNum", bGroupable: true),
                F("DateSent", "Date the invoice was sent", "datetime", "Invoices.DateSent", "min,max"),
                F("DueDate", "Payment due date", "date", "CAST(Invoices.DueDate AS date)", "min,max"),
                F("SubTotal", "Amount before tax", "number", "Invoices.SubTotal", "sum,avg,min,max", false),
                F("TaxAmount", "Tax", "number", "Invoices.TaxAmount", "sum,avg,min,max", false),
                F("Amount", "Invoice total", "number", "Invoices.Amount", "sum,avg,min,max", false),
                F("AmountPaid", "Amount paid so far", "number", "Invoices.AmountPaid", "sum,avg,min,max", false),
                F("BalanceDue", "Amount still owed", "number", "Invoices.BalanceDue", "sum,avg,min,max", false),
                B("PaidInFull", "Whether the invoice is paid in full", "Invoices.PaidInFull"),
                F("ProjectId", "Project id", "guid", "Invoices.ProjectUID", bGroupable: true),
                F("ClientId", "Client id", "guid", "Invoices.ClientUID", bGroupable: true),
                F("ProjectName", "Project name", "text", "Projects.Name", bGroupable: true),
                F("ClientName", "Client name", "text", "Clients.[Company name]", bGroupable: true)
            });
            L.Add(inv);

            // BillingRates needs UR_ADMIN_USERS. A rate may be tied to a user, a project or a
            // category, so all three are LEFT JOINs. A category-only rate has no project, so it
            // passes the project clause through IS NULL, and MechanismB is then given a NULL
            // UserID.
            var br = new AiEntity
            {
                Name = "BillingRates",
                Description = "Hourly client and salary rates for a user, category or project, with the dates they apply.",
                From = "BillingRates " +
                       "LEFT JOIN Users ON BillingRates.UserID = Users.GUID " +
                       "LEFT JOIN Projects ON BillingRates.ProjectID = Projects.GUID " +
                       "LEFT JOIN Categories ON BillingRates.CategoryID = Categories.GUID",
                RequiresRight = UserSet.UR_ADMIN_USERS,
                RowScope = (g, ctx, P) => And(ScopeProjectDependent(g, ctx, P),
                                              AiToolRowScope.MechanismB("BillingRates.UserID", ctx.AllowedUserIds, P, false))
            };
            // ClientRate and SalaryRate each need their own cost right. Both allow avg, min and
            // max but no sum.
            br.Fields.AddRange(new[]
            {
                F("Id", "Billing rate id", "guid", "BillingRates.GUID", bGroupable: false),
                F("UserName", "User the rate is for (empty for a category or project rate)", "text", "Users.[User]", bGroupable: true),
                F("ProjectName", "Project the rate is for", "text", "Projects.Name", bGroupable: true),
                F("CategoryName", "Category the rate is for", "text", "Categories.Name", bGroupable: true),
                F("StartDate", "First day the rate applies", "date", "CAST(BillingRates.StartDate AS date)", "min,max"),
                F("EndDate", "Last day the rate applies", "date", "CAST(BillingRates.EndDate AS date)", "min,max"),
                F("ClientRate", "Hourly rate charged to the client", "number", "BillingRates.ClientRate", "avg,min,max", false, nRight: UserSet.UR_COSTS_CLIENT),
                F("SalaryRate", "Hourly salary rate", "number", "BillingRates.SalaryRate", "avg,min,max", false, nRight: UserSet.UR_COSTS_SALARY)
            });
            L.Add(br);

            // TimeOff needs UR_VIEW_TO and joins no project. It is scoped only through MechanismB
            // on TimeOff.UserID.
            var to = new AiEntity
            {
                Name = "TimeOff",
                Description = "Time-off requests: who is away, for what reason, between which dates, how many hours, and whether it was approved.",
                From = "TimeOff " +
                       "LEFT JOIN Users ON TimeOff.UserID = Users.GUID " +
                       "LEFT JOIN TimeOffReasons ON TimeOff.ReasonID = TimeOffReasons.GUID",
                RequiresRight = UserSet.UR_VIEW_TO,
                RowScope = (g, ctx, P) => AiToolRowScope.MechanismB("TimeOff.UserID", ctx.AllowedUserIds, P, false)
            };
            // Status turns the stored code into a label inside SQL. The code 3 becomes 'Approved',
            // and any other value, NULL included, becomes 'Unknown', so grouping by Status gives
            // readable labels. Hours, HoursPaid and HoursUnpaid convert seconds, so a HoursOff of
            // 28800 gives 8.0.
            to.Fields.AddRange(new[]
            {
                F("Id", "Time-off request id", "guid", "TimeOff.GUID", bGroupable: false),
                F("UserName", "User who is off", "text", "Users.[User]", bGroupable: true),
                F("UserId", "User id", "guid", "TimeOff.UserID", bGroupable: true),
                F("ReasonName", "Reason, such as vacation or sick (empty when none)", "text", "TimeOffReasons.Name", bGroupable: true),
                F("Status", "Submitted, In progress, Approved or Not approved", "text", "CASE TimeOff.Status WHEN 1 THEN 'Submitted' WHEN 2 THEN 'In progress' WHEN 3 THEN 'Approved' WHEN 4 THEN 'Not approved' ELSE 'Unknown' END", bGroupable: true),
                F("BeginDate", "First moment off (user's time zone)", "datetime", "TimeOff.BeginDate", "min,max"),
                F("EndDate", "Last moment off (user's time zone)", "datetime", "TimeOff.EndDate", "min,max"),
                F("Hours", "Hours off", "number", "TimeOff.HoursOff / 3600.0E0", "sum,avg,min,max", false),
                F("HoursPaid", "Hours off that are paid", "number", "TimeOff.HoursPaid / 3600.0E0", "sum,avg,min,max", false),
                F("HoursUnpaid", "Hours off that are unpaid", "number", "TimeOff.HoursUnpaid / 3600.0E0", "sum,avg,min,max", false),
                F("Days", "Days off", "number", "TimeOff.DaysOff / 3600.0", "sum,avg,min,max", false),
                F("Created", "Record created", "datetime", "TimeOff.Created", "min,max")
            });
            L.Add(to);

            // Timesheets need UR_VIEW_TS and are scoped through MechanismB on the owner column,
            // Timesheets.OwnerID, which is also the column UserId exposes.
            var t = new AiEntity
            {
                Name = "Timesheets",
                Description = "Timesheets: one per user per period, with whether it was submitted, approved, rejected or locked.",
                From = "Timesheets LEFT JOIN Users ON Timesheets.OwnerID = Users.GUID",
                RequiresRight = UserSet.UR_VIEW_TS,
                RowScope = (g, ctx, P) => AiToolRowScope.MechanismB("Timesheets.OwnerID", ctx.AllowedUserIds, P, false)
            };
            // The four states are separate B flags, so one sheet can read Submitted 1 and Approved
            // 0 at the same time. SheetDate and EndDate are cast to date, while SubmitDate and
            // ApproveDate keep their time.
            t.Fields.AddRange(new[]
            {
                F("Id", "Timesheet id", "guid", "Timesheets.GUID", bGroupable: false),
                F("UserName", "User the timesheet belongs to", "text", "Users.[User]", bGroupable: true),
                F("UserId", "User id", "guid", "Timesheets.OwnerID", bGroupable: true),
                F("SheetDate", "First day of the period", "date", "CAST(Timesheets.SheetDate AS date)", "min,max"),
                F("EndDate", "Last day of the period (empty when the period has no set end)", "date", "CAST(Timesheets.EndDate AS date)", "min,max"),
                B("Submitted", "Whether the user submitted the timesheet", "Timesheets.Submitted"),
                B("Approved", "Whether a manager approved the timesheet", "Timesheets.Approved"),
                B("Rejected", "Whether a manager rejected the timesheet", "Timesheets.Rejected"),
                B("Locked", "Whether the timesheet is locked against changes", "Timesheets.Locked"),
                F("SubmitDate", "When it was submitted", "datetime", "Timesheets.SubmitDate", "min,max"),
                F("ApproveDate", "When it was approved", "datetime", "Timesheets.ApproveDate", "min,max")
            });
            L.Add(t);

            // Inventory needs UR_VIEW_IN and has no row scope. It lists three name fields, Name,
            // SKU and Code, and each is a text field of this entity.
            var inv2 = new AiEntity
            {
                Name = "Inventory",
                Description = "Stock items: quantity on hand, reorder levels, vendor, location and cost.",
                From = "Inventory",
                RequiresRight = UserSet.UR_VIEW_IN,
                NameFields = new[] { "Name", "SKU", "Code" },
                RowScope = null
            };
            // NeedsReorder is 1 only when three things hold: the item is active or has no Active
            // value, its reorder level is above 0, and its stock is at or below that level, with
            // NULL stock read as 0. Example: level 10 with QtyInStock NULL gives 0 <= 10, so 1.
            // Level 0 always gives 0, whatever the stock. CostUnit and CostClient both need
            // UR_COSTS_CLIENT, so IsCostField counts both as cost fields.
            inv2.Fields.AddRange(new[]
            {
                F("Id", "Inventory item id", "guid", "Inventory.GUID", bGroupable: false),
                F("Name", "Item name", "text", "Inventory.Name", bGroupable: true),
                F("Code", "Item code", "text", "Inventory.Code", bGroupable: true),
                F("SKU", "Stock keeping unit", "text", "Inventory.SKU", bGroupable: true),
                F("Description", "Item description", "text", Ntext("Inventory.Description"), bGroupable: false),
                B("Active", "Whether the item is active", "Inventory.Active"),
                F("Status", "Item status", "text", "Inventory.Status", bGroupable: true),
                F("QtyInStock", "Amount on hand (empty counts as 0)", "number", "COALESCE(Inventory.QtyInStock, 0)", "sum,avg,min,max", false),
                F("QtyWhenToReorder", "Reorder level", "number", "Inventory.QtyWhenToReorder", "sum,avg,min,max", false),
                F("QtyToReorder", "Amount to order when reordering", "number", "Inventory.QtyToReorder", "sum,avg,min,max", false),
                F("UnitsType", "Unit of measure, free text such as pcs or lbs", "text", "Inventory.UnitsType", bGroupable: true),
                new AiField { Name = "NeedsReorder", Description = "True for an active item at or below its reorder level (the app's low-stock rule)", Type = "bool", Expression = "CASE WHEN (Inventory.Active IS NULL OR Inventory.Active <> 0) AND Inventory.QtyWhenToReorder > 0 AND COALESCE(Inventory.QtyInStock, 0) <= Inventory.QtyWhenToReorder THEN 1 ELSE 0 END", Aliases = "reorder,low stock,running low,restock,out of stock" },
                F("Vendor", "Vendor name", "text", "Inventory.Vendor", bGroupable: true),
                F("Manufacturer", "Manufacturer name", "text", "Inventory.Manufacturer", bGroupable: true),
                F("Location", "Storage location", "text", "Inventory.Location", bGroupable: true),
                F("Condition", "Item condition", "text", "Inventory.Condition", bGroupable: true),
                F("Folder", "Folder the item is filed in", "text", "Inventory.Folder", bGroupable: true),
                F("LeadTimeDays", "Days to receive a reorder", "number", "Inventory.LeadTimeDays", "avg,min,max", false),
                F("CostUnit", "Cost of one unit", "number", "Inventory.CostUnit", "sum,avg,min,max", false, nRight: UserSet.UR_COSTS_CLIENT),
                F("CostClient", "Price charged to the client per unit", "number", "Inventory.CostClient", "sum,avg,min,max", false, nRight: UserSet.UR_COSTS_CLIENT)
            });
            L.Add(inv2);

            // Materials reuse UR_VIEW_PT, the project task right, and use only the project clause.
            // The ProjectTasks join supplies nothing but TaskName.
            var mat = new AiEntity
            {
                Name = "Materials",
                Description = "Materials planned for a project or task: quantity, used, remaining and cost.",
                From = "Materials " +
                       "LEFT JOIN Projects ON Materials.ProjectID = Projects.GUID " +
                       "LEFT JOIN ProjectTasks ON Materials.ProjectTaskID = ProjectTasks.GUID",
                RequiresRight = UserSet.UR_VIEW_PT,
                NameFields = new[] { "Name" },
                ContextField = "ProjectName",
                RowScope = (g, ctx, P) => ScopeProjectDependent(g, ctx, P)
            };
            // QtyPlanned reads the Quantity column. CostEach and TotalCost need UR_COSTS_CLIENT;
            // CostEach allows no sum, while TotalCost does.
            mat.Fields.AddRange(new[]
            {
                F("Id", "Material id", "guid", "Materials.GUID", bGroupable: false),
                F("Name", "Material name", "text", "Materials.Name", bGroupable: true),
                F("ProjectName", "Project name", "text", "Projects.Name", bGroupable: true),
                F("TaskName", "Project task name", "text", "ProjectTasks.Name", bGroupable: true),
                F("QtyPlanned", "Amount planned", "number", "Materials.Quantity", "sum,avg,min,max", false),
                F("Used", "Amount used", "number", "Materials.Used", "sum,avg,min,max", false),
                F("Remaining", "Amount remaining", "number", "Materials.Remaining", "sum,avg,min,max", false),
                F("CostEach", "Cost of one unit", "number", "Materials.CostEach", "avg,min,max", false, nRight: UserSet.UR_COSTS_CLIENT),
                F("TotalCost", "Total cost", "number", "Materials.TotalCost", "sum,avg,min,max", false, nRight: UserSet.UR_COSTS_CLIENT)
            });
            L.Add(mat);

            // WorkOrders need UR_VIEW_WO and use only the project clause.
            var wo = new AiEntity
            {
                Name = "WorkOrders",
                Description = "Work orders: what to build, for which project and client, schedule, status and estimated versus actual cost.",
                From = "WorkOrders " +
                       "LEFT JOIN Projects ON WorkOrders.ProjectID = Projects.GUID " +
                       "LEFT JOIN Clients ON WorkOrders.ClientID = Clients.GUID",
                RequiresRight = UserSet.UR_VIEW_WO,
                NameFields = new[] { "Name" },
                ContextField = "ProjectName",
                RowScope = (g, ctx, P) => ScopeProjectDependent(g, ctx, P)
            };
            // All six estimated and actual cost fields need UR_COSTS_SALARY rather than the client
            // right, so a user who holds only the client cost right does not see them. Every date
            // here is cast to date, so it compares by whole days.
            wo.Fields.AddRange(new[]
            {
                F("Id", "Work order id", "guid", "WorkOrders.GUID", bGroupable: false),
                F("Name", "Work order name", "text", "WorkOrders.Name", bGroupable: true),
                F("ProjectName", "Project name", "text", "Projects.Name", bGroupable: true),
                F("ClientName", "Client name", "text", "Clients.[Company name]", bGroupable: true),
                F("Status", "Work order status", "text", "WorkOrders.Status", bGroupable: true),
                F("Priority", "Work order priority", "text", "WorkOrders.Priority", bGroupable: true),
                F("PO", "Purchase order number", "text", "WorkOrders.PO", bGroupable: true),
                B("Completed", "Whether the work order is complete", "WorkOrders.Completed"),
                F("QtyToBuild", "Number to build", "number", "WorkOrders.QtyToBuild", "sum,avg,min,max", false),
                F("QtyBuilt", "Number built so far", "number", "WorkOrders.QtyBuilt", "sum,avg,min,max", false),
                F("StartDate", "Planned start", "date", "CAST(WorkOrders.StartDate AS date)", "min,max"),
                F("EndDate", "Planned finish", "date", "CAST(WorkOrders.EndDate AS date)", "min,max"),
                F("StartDateActual", "Actual start", "date", "CAST(WorkOrders.StartDateActual AS date)", "min,max"),
                F("EndDateActual", "Actual finish", "date", "CAST(WorkOrders.EndDateActual AS date)", "min,max"),
                F("CompletedDate", "Day it was completed", "date", "CAST(WorkOrders.CompletedDate AS date)", "min,max"),
                F("CostMatEst", "Estimated material cost", "number", "WorkOrders.CostMatEst", "sum,avg,min,max", false, nRight: UserSet.UR_COSTS_SALARY),
                F("CostLabEst", "Estimated labor cost", "number", "WorkOrders.CostLabEst", "sum,avg,min,max", false, nRight: UserSet.UR_COSTS_SALARY),
                F("CostMscEst", "Estimated miscellaneous cost", "number", "WorkOrders.CostMscEst", "sum,avg,min,max", false, nRight: UserSet.UR_COSTS_SALARY),
                F("CostMatAct", "Actual material cost", "number", "WorkOrders.CostMatAct", "sum,avg,min,max", false, nRight: UserSet.UR_COSTS_SALARY),
                F("CostLabAct", "Actual labor cost", "number", "WorkOrders.CostLabAct", "sum,avg,min,max", false, nRight: UserSet.UR_COSTS_SALARY),
                F("CostMscAct", "Actual miscellaneous cost", "number", "WorkOrders.CostMscAct", "sum,avg,min,max", false, nRight: UserSet.UR_COSTS_SALARY)
            });
            L.Add(wo);

            // Milestones share UR_VIEW_PT with tasks and materials, and they are scoped by the
            // project clause through the joined Projects row.
            var mi = new AiEntity
            {
                Name = "Milestones",
                Description = "Project milestones: date, whether completed, accepted and countersigned, and the invoice share they release.",
                From = "Milestones " +
                       "LEFT JOIN Projects ON Milestones.ProjectID = Projects.GUID " +
                       "LEFT JOIN Subsystems ON Milestones.SubsystemID = Subsystems.GUID " +
                       "LEFT JOIN Clients ON Milestones.ClientID = Clients.GUID",
                RequiresRight = UserSet.UR_VIEW_PT,
                NameFields = new[] { "Name" },
                ContextField = "ProjectName",
                RowScope = (g, ctx, P) => ScopeProjectDependent(g, ctx, P)
            };
            // InvoicePerc and InvoiceAmt need UR_VIEW_BL, the same right as the Invoices entity.
            // That is not a cost right, so IsCostField returns false for them and ExcludeCosts
            // leaves them in.
            mi.Fields.AddRange(new[]
            {
                F("Id", "Milestone id", "guid", "Milestones.GUID", bGroupable: false),
                F("Name", "Milestone name", "text", "Milestones.Name", bGroupable: true),
                F("ProjectId", "Project id", "guid", "Milestones.ProjectID", bGroupable: true),
                F("ProjectName", "Project name", "text", "Projects.Name", bGroupable: true),
                F("SubprojectName", "Subproject name", "text", "Subsystems.Name", bGroupable: true),
                F("ClientName", "Client name", "text", "Clients.[Company name]", bGroupable: true),
                F("MilestoneDate", "Milestone date", "date", "CAST(Milestones.MilestoneDate AS date)", "min,max"),
                F("StartDate", "Start date", "date", "CAST(Milestones.StartDate AS date)", "min,max"),
                F("EndDate", "End date", "date", "CAST(Milestones.EndDate AS date)", "min,max"),
                B("Completed", "Whether the milestone is complete", "Milestones.Completed"),
                B("Accepted", "Whether the client accepted it", "Milestones.Accepted"),
                B("Countersigned", "Whether it was countersigned", "Milestones.Countersigned"),
                F("AcceptedDate", "Day it was accepted", "date", "CAST(Milestones.AcceptedDate AS date)", "min,max"),
                F("InvoicePerc", "Percent of the project invoiced at this milestone", "number", "Milestones.InvoicePerc", "sum,avg,min,max", false, nRight: UserSet.UR_VIEW_BL),
                F("InvoiceAmt", "Amount invoiced at this milestone", "number", "Milestones.InvoiceAmt", "sum,avg,min,max", false, nRight: UserSet.UR_VIEW_BL)
            });
            L.Add(mi);

            // Portfolios read ProjectTypes, the table Projects joins for PortfolioName. This
            // entity sets no RequiresRight and no row scope.
            var pt2 = new AiEntity
            {
                Name = "Portfolios",
                Description = "Portfolios (project types) that projects are grouped under.",
                From = "ProjectTypes",
                NameFields = new[] { "Name" },
                RowScope = null
            };
            pt2.Fields.AddRange(new[]
            {
                F("Id", "Portfolio id", "guid", "ProjectTypes.GUID", bGroupable: false),
                F("Name", "Portfolio name", "text", "ProjectTypes.Name", bGroupable: true)
            });
            L.Add(pt2);

            // Overtime needs UR_ADMIN_USERS, like BillingRates and PayPeriods, and has no row
            // scope.
            var ov = new AiEntity
            {
                Name = "Overtime",
                Description = "Overtime rules: the hours after which time counts as overtime and the pay and billing multipliers.",
                From = "Overtime",
                RequiresRight = UserSet.UR_ADMIN_USERS,
                NameFields = new[] { "Name" },
                RowScope = null
            };
            // WeeklyHrs and DailyHrs are read as stored, with no division by 3600. The two
            // multipliers each need their own cost right, so each is a cost field.
            ov.Fields.AddRange(new[]
            {
                F("Id", "Overtime rule id", "guid", "Overtime.GUID", bGroupable: false),
                F("Name", "Rule name", "text", "Overtime.Name", bGroupable: true),
                F("Description", "Rule description", "text", Ntext("Overtime.Description"), bGroupable: false),
                F("WeeklyHrs", "Weekly hours before the rule applies", "number", "Overtime.WeeklyHrs", "avg,min,max", false),
                F("DailyHrs", "Daily hours before the rule applies", "number", "Overtime.DailyHrs", "avg,min,max", false),
                F("RemSalaryMult", "Salary multiplier for the remaining hours", "number", "Overtime.RemSalaryMult", "avg,min,max", false, nRight: UserSet.UR_COSTS_SALARY),
                F("RemClientMult", "Client billing multiplier for the remaining hours", "number", "Overtime.RemClientMult", "avg,min,max", false, nRight: UserSet.UR_COSTS_CLIENT)
            });
            L.Add(ov);

            // PayPeriods use Description as their only name field, although the field's own text
            // says it is often empty. The right is UR_ADMIN_USERS, and there is no row scope.
            var pp = new AiEntity
            {
                Name = "PayPeriods",
                Description = "Payroll periods: start and end dates and whether each was approved and exported.",
                From = "PayPeriods",
                RequiresRight = UserSet.UR_ADMIN_USERS,
                NameFields = new[] { "Description" },
                RowScope = null
            };
            pp.Fields.AddRange(new[]
            {
                F("Id", "Pay period id", "guid", "PayPeriods.GUID", bGroupable: false),
                F("Description", "Period label (often empty)", "text", "PayPeriods.Description", bGroupable: true),
                F("StartDate", "First day", "date", "CAST(PayPeriods.StartDate AS date)", "min,max"),
                F("EndDate", "Last day", "date", "CAST(PayPeriods.EndDate AS date)", "min,max"),
                B("Approved", "Whether the period was approved", "PayPeriods.Approved"),
                F("ApprovedDate", "When it was approved", "datetime", "PayPeriods.ApprovedDate", "min,max"),
                B("Exported", "Whether the period was exported to payroll", "PayPeriods.Exported"),
                F("ExportedDate", "When it was exported", "datetime", "PayPeriods.ExportedDate", "min,max")
            });
            L.Add(pp);

            // Roles set no RequiresRight and no row scope. Only the two rate fields are gated,
            // each by its cost right.
            var rl = new AiEntity
            {
                Name = "Roles",
                Description = "Job roles with their standard client and salary rates.",
                From = "Roles",
                NameFields = new[] { "Name" },
                RowScope = null
            };
            rl.Fields.AddRange(new[]
            {
                F("Id", "Role id", "guid", "Roles.GUID", bGroupable: false),
                F("Name", "Role name", "text", "Roles.Name", bGroupable: true),
                F("ClientRate", "Hourly rate charged to the client", "number", "Roles.ClientRate", "avg,min,max", false, nRight: UserSet.UR_COSTS_CLIENT),
                F("SalaryRate", "Hourly salary rate", "number", "Roles.SalaryRate", "avg,min,max", false, nRight: UserSet.UR_COSTS_SALARY)
            });
            L.Add(rl);

            // Vehicles, ExpenseTypes, ExpenseAccounts and ExpenseTrips all reuse UR_VIEW_EX, so
            // VisibleTo keeps or drops them together with Expenses.
            var ve = new AiEntity
            {
                Name = "Vehicles",
                Description = "Vehicles that mileage expenses are logged against.",
                From = "Vehicles",
                RequiresRight = UserSet.UR_VIEW_EX,
                NameFields = new[] { "Name" },
                RowScope = null
            };
            ve.Fields.AddRange(new[]
            {
                F("Id", "Vehicle id", "guid", "Vehicles.GUID", bGroupable: false),
                F("Name", "Vehicle name", "text", "Vehicles.Name", bGroupable: true),
                B("Active", "Whether the vehicle is active", "Vehicles.Active")
            });
            L.Add(ve);

            // This clause is a fixed string with no parameters and no superuser shortcut. Every
            // caller, superusers included, sees only the rows whose Deleted column is NULL.
            var et = new AiEntity
            {
                Name = "ExpenseTypes",
                Description = "Types an expense can have, such as Postage or Train.",
                From = "ExpenseTypes",
                RequiresRight = UserSet.UR_VIEW_EX,
                NameFields = new[] { "Name" },
                RowScope = (g, ctx, P) => "ExpenseTypes.Deleted IS NULL"
            };
            et.Fields.AddRange(new[]
            {
                F("Id", "Expense type id", "guid", "ExpenseTypes.GUID", bGroupable: false),
                F("Name", "Expense type name", "text", "ExpenseTypes.Name", bGroupable: true),
                F("Description", "Expense type description", "text", "ExpenseTypes.Description", bGroupable: false)
            });
            L.Add(et);

            // ExpenseAccounts reads the Accounts table, the same table Expenses joins for
            // AccountName.
            var ea = new AiEntity
            {
                Name = "ExpenseAccounts",
                Description = "Accounts that expenses are charged to or paid from.",
                From = "Accounts",
                RequiresRight = UserSet.UR_VIEW_EX,
                NameFields = new[] { "Name" },
                RowScope = null
            };
            ea.Fields.AddRange(new[]
            {
                F("Id", "Account id", "guid", "Accounts.GUID", bGroupable: false),
                F("Name", "Account name", "text", "Accounts.Name", bGroupable: true),
                F("ExtendedName", "Account name including its parents, such as Travel:Cab fees", "text", "Accounts.ExtendedName", bGroupable: true),
                B("Active", "Whether the account is active", "Accounts.Active")
            });
            L.Add(ea);

            // The trip scope ANDs the fixed Deleted IS NULL test with MechanismB on the trip's
            // user. And wraps both parts and drops the second if MechanismB returns an empty
            // string.
            var tr = new AiEntity
            {
                Name = "ExpenseTrips",
                Description = "Business trips that expenses are grouped under.",
                From = "ExpenseTrips LEFT JOIN Users ON ExpenseTrips.UserID = Users.GUID",
                RequiresRight = UserSet.UR_VIEW_EX,
                NameFields = new[] { "Name" },
                RowScope = (g, ctx, P) => And(
                    "ExpenseTrips.Deleted IS NULL",
                    AiToolRowScope.MechanismB("ExpenseTrips.UserID", ctx.AllowedUserIds, P, false))
            };
            tr.Fields.AddRange(new[]
            {
                F("Id", "Trip id", "guid", "ExpenseTrips.GUID", bGroupable: false),
                F("Name", "Trip name", "text", "ExpenseTrips.Name", bGroupable: true),
                F("UserName", "User who took the trip", "text", "Users.[User]", bGroupable: true),
                F("StartDate", "Trip start", "datetime", "ExpenseTrips.StartDate", "min,max"),
                F("EndDate", "Trip end", "datetime", "ExpenseTrips.EndDate", "min,max"),
                B("Active", "Whether the trip is active", "ExpenseTrips.Active")
            });
            L.Add(tr);

            // Related entities, joined the way the application joins them.
            Func<string, AiEntity> ent = n => L.First(e => e.Name == n);

            // Each related entry names another entity and the field in it that holds this
            // project's id, then lists summaries such as count. Each sum:<field> names a field of
            // that entity whose Aggregates include sum, for example sum:BalanceDue on Invoices.
            // ent uses First, so asking it for a name that is not in L throws
            // InvalidOperationException.
            ent("Projects").Related.AddRange(new[]
            {
                new AiRelated("ProjectTasks", "ProjectId", "count", "sum:PlannedHours", "sum:ActualHours", "sum:RemainingHours"),
                new AiRelated("TimeLogs", "ProjectId", "count", "sum:Hours", "sum:CostClient"),
                new AiRelated("Expenses", "ProjectId", "count", "sum:Amount"),
                new AiRelated("Invoices", "ProjectId", "count", "sum:Amount", "sum:BalanceDue"),
                new AiRelated("Subprojects", "ProjectId", "count"),
                new AiRelated("Milestones", "ProjectId", "count")
            });

            // A project's users and groups: a multi value field, named in fields like every
            // other multi value field, and hidden where resources are excluded.
            pr.Fields.Add(new AiField
            {
                Name = "Users",
                Type = "text",
                Expression = "Projects.GUID",
                Filterable = false,
                Groupable = false,
                Computed = true,
                ResourceField = true,
                Description = "Users and groups the project is assigned to (names, comma separated; " +
                              "\"All users\" when it is assigned to nobody, which means everyone can see it; " +
                              "assignees you may not see are counted). Name it in fields to read it; not part of " +
                              "\"*\"."
            });

            // ts is the same Users object built above as us. Each related entity below is keyed on
            // its own UserId field, and every one of them defines that field.
            var ts = ent("Users");
            ts.Related.AddRange(new[]
            {
                new AiRelated("TimeLogs", "UserId", "count", "sum:Hours"),
                new AiRelated("Expenses", "UserId", "count", "sum:Amount"),
                new AiRelated("TimeOff", "UserId", "count", "sum:Hours"),
                new AiRelated("Timesheets", "UserId", "count")
            });

            // Clients relate to Projects and to Invoices through each entity's ClientId field.
            ent("Clients").Related.AddRange(new[]
            {
                new AiRelated("Projects", "ClientId", "count"),
                new AiRelated("Invoices", "ClientId", "count", "sum:Amount", "sum:BalanceDue")
            });

            // TimeLogs are tied to a task by TaskId rather than TaskName, because tasks can share
            // a name, as the TaskId description notes.
            ent("ProjectTasks").Related.Add(
                new AiRelated("TimeLogs", "TaskId", "count", "sum:Hours"));
            // The task's assigned users (names) and its successor links: multi value fields
            // named in fields like every other one.
            ent("ProjectTasks").Fields.AddRange(new[]
            {
                new AiField { Name = "Users", Type = "text", Expression = Ntext("ProjectTasks.Usernames"), Filterable = false, Groupable = false, Computed = true,
                    Description = "Users and groups assigned to the task (names, comma separated; the task's Users property). Name it in fields to read it; not part of \"*\"." },
                new AiField { Name = "Successors", Type = "text", Expression = Ntext("ProjectTasks.Successors"), Filterable = false, Groupable = false, Computed = true,
                    Description = "The tasks that follow, each as \"<task id> <link type><lag> <task name>\" (FS finish to start); only tasks the user may see. Name it in fields to read it; not part of \"*\"." }
            });

            // The plan view: one project's tasks arranged for a read. Needs a ProjectId filter;
            // other filters on its fields narrow the rows.
            ent("ProjectTasks").Views.Add(new AiView("plan",
                "One project's plan: the project, then its tasks in start order with subproject, " +
                "progress, dates, hours, who is assigned and what follows each. Needs exactly one " +
                "filter ProjectId = <id>; other filters narrow the tasks.",
                (ctx, A) => AiToolSet.RunPlanView(ctx, A)));

            // The diagnosis view: where one project is held up, findings only. The ideas view
            // ranks ways to finish sooner or with fewer people.
            ent("ProjectTasks").Views.Add(new AiView("diagnosis",
                "Where one project is held up: the critical path by planned hours, near-critical " +
                "tasks, the biggest drivers, links that carry waiting time, tasks behind an " +
                "overloaded person, who has free capacity and who holds the open tasks. Findings " +
                "only, no advice. Needs exactly one filter ProjectId = <id> and no other filter. " +
                "For ideas on finishing a project sooner or with fewer people, read this view " +
                "first, then test a change, call the `ideas` view, or test one change with the " +
                "`ResourceLoadWhatIf` entity.",
                (ctx, A) => AiToolSet.RunDiagnosisView(ctx, A)));

            // Like plan and diagnosis, this view is only a name, a description for the AI and a
            // delegate. The work is done in AiToolSet.RunIdeasView, which is given ctx and A.
            ent("ProjectTasks").Views.Add(new AiView("ideas",
                "Ranked ways to finish one or more projects (up to 5) sooner, scored by the " +
                "planned-hours model: lag days on the critical path (with exact propose_changes " +
                "operations), advisory what-ifs, and people ideas: reassign an overloaded task, " +
                "advisory extra capacity, release a person (with exact operations). Optional " +
                "filter GoalHours = <hours> or GoalPercent = <percent to cut> chains lag trims " +
                "toward it (greedy; no date goals). Needs one or more filters ProjectId = <id> " +
                "(up to 5, exactly one with a goal); several projects share one view of each " +
                "person's load and are ranked within a project, never across. Savings are elapsed " +
                "hours (a lag day is 24); people ideas count person-weeks over capacity and people " +
                "released, never hours; nothing is changed.",
                (ctx, A) => AiToolSet.RunIdeasView(ctx, A)));

            // Fields that show a user's login name are marked as person fields.
            foreach (var e in L)
                foreach (var f in e.Fields)
                    if (f.Expression == "Users.[User]") f.Person = true;

            // The person marking just above matches the exact expression string Users.[User]. It
            // marks the UserName fields of TimeLogs, Expenses, BillingRates, TimeOff, Timesheets
            // and ExpenseTrips, plus the Name field of Users. The returned list carries only the
            // inline Aliases; WithAliases adds the rest when the list is reached through
            // VisibleTo.
            return L;
        }

        // Applies the alias keywords to every field whose name is in the alias table.
        static List<AiEntity> WithAliases(List<AiEntity> L) {
            // Walks every field of every entity. The same field name in different entities gets
            // the same keywords, so both the TimeLogs and the TimeOff Hours fields receive
            // duration,effort,time spent,work.
            foreach (var e in L) {
                foreach (var fl in e.Fields) {
                    string sA;
                    // The lookup is case-insensitive because of AliasMap's comparer, and a match
                    // replaces any Aliases already on the field. Inline Aliases such as those on
                    // Margin, OnWeekday and NeedsReorder survive only because those names are not
                    // keys.
                    if (AliasMap.TryGetValue(fl.Name, out sA)) fl.Aliases = sA;
                }
            }
            return L;
        }

        // The catalogue a caller is entitled to see: entities the user lacks the right for are
        // dropped entirely.
        public static List<AiEntity> VisibleTo(AiToolContext ctx)
        {
            // All() builds a new list on each call, so stamping aliases here changes nothing that
            // other callers share. Only the entity right is checked here; field rights are left to
            // VisibleFields.
            return WithAliases(All()).Where(e => ctx.HasRight(e.RequiresRight)).ToList();
        }

        // A field is a cost field when it, or any right it additionally needs, is a client or
        // salary cost right.
        public static bool IsCostField(AiField f)
        {
            // Example: Margin has RequiresRight UR_COSTS_CLIENT and AlsoRequires UR_COSTS_SALARY,
            // so it counts as a cost field through either test. InvoicePerc needs only UR_VIEW_BL,
            // so it does not.
            return f.RequiresRight == UserSet.UR_COSTS_CLIENT || f.RequiresRight == UserSet.UR_COSTS_SALARY ||
                   f.AlsoRequires.Any(r => r == UserSet.UR_COSTS_CLIENT || r == UserSet.UR_COSTS_SALARY);
        }

        /// <summary>
        /// Returns the fields one caller may read from an entity that VisibleTo has already
        /// admitted.
        /// </summary>
        public static List<AiField> VisibleFields(AiToolContext ctx, AiEntity e)
        {
            // The resource exclusion flag is read once and then applied to every field; it removes
            // the fields marked ResourceField, such as the Projects Users list.
            bool bNoResources = AiModelSet.HasExclusionFlag(ctx.ExclusionFlags, AiModelSet.EF_RESOURCES);
            // A field is kept only if all five tests pass: it is not Sensitive, it is not a
            // resource field while resources are excluded, it is not a cost field while costs are
            // excluded, its own right is held, and every right in AlsoRequires is held. Example: a
            // user who holds UR_COSTS_CLIENT but not UR_COSTS_SALARY keeps TimeLogs CostClient but
            // loses CostSalary and Margin.
            return e.Fields.Where(f =>
                !f.Sensitive &&
                !(f.ResourceField && bNoResources) &&
                !(ctx.ExcludeCosts && IsCostField(f)) &&
                ctx.HasRight(f.RequiresRight) &&
                f.AlsoRequires.All(r => ctx.HasRight(r))).ToList();
        }

        // Alias keywords by field name.
        static readonly System.Collections.Generic.Dictionary<string, string> AliasMap =
            new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
        {
            { "Approved", "approval,approve,reject,rejected,declined" },
            { "Billable", "chargeable" },
            { "Billed", "invoiced" },
            { "Completed", "done,finished,complete" },
            { "Accepted", "signed off" },
            { "Exported", "sent to payroll" },
            { "QtyInStock", "stock,on hand,in stock" },
            { "Used", "consumed" },
            { "Submitted", "turned in,handed in,sent in" },
            { "Rejected", "declined,sent back" },
            { "Locked", "closed" },
            { "DaysLate", "late,delay,delayed,overdue entry,forgot,forgets,backdated" },
            { "ReasonName", "reason,vacation,sick,leave" },
            { "Days", "day count" },
            { "Status", "state,stage" },
            { "Priority", "urgency,importance" },
            { "Hours", "duration,effort,time spent,work" },
            { "StartTime", "started,when,date,day" },
            { "EndTime", "ended,finished" },
            { "PercentComplete", "progress,completion" },
            { "ActualHours", "actual work,effort" },
            { "PlannedHours", "estimate,planned work" },
            { "RemainingHours", "left" },
            { "CostClient", "price,charge,revenue,billing" },
            { "CostSalary", "pay,wage,labor cost" },
            { "BalanceDue", "owed,outstanding,unpaid" },
            { "PaidInFull", "paid" },
            { "Amount", "total,spent" },
            { "DueDate", "deadline,overdue" }
        };
    }
}
