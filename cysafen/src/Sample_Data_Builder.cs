using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace cysafen { // Build sample data all over the database so people can see it filled in

public class SampleDataBuilder {

const int LOOKBACK_WEEKS = 5; // Time logs run from this many weeks before the current week through today
const double MAX_HOURS_PER_DAY = 8; // A person's logs never run past eight hours on one day
const double MAX_HOURS_PER_LOG = 4; // A single log never runs longer than half a workday so busy days are made of several short logs instead of one long one

private GlobalVars GlobalVars = null;
private SampleDataResult Result = new SampleDataResult();
private string sUserId = "";
private int nUserRotation = 0; // Which of the people is handed the next task that has hours to log; advances once per such task so the work is spread out
private bool bSolo = false; // True when the caller asked for the sample data to be logged against the person who installed it instead of the sample people
private DateTime Today = DateTime.MinValue;
private DateTime NowLocal = DateTime.MinValue; // Right now in the app user's time zone, not the server's
private int nInstallDayLogs = 0; // Logs that come out on today itself so the current-week views have work to show; only the first two of these are made
private DateTime WindowStart = DateTime.MinValue; // The Monday that starts the window the logs are spread over
private List<SampleUser> Users = new List<SampleUser>(); // The people the hours are spread over; the person who installed is always one of them
private int nSubprojectSeq = 0;
private int nTaskSeq = 0;
private int nLogSeq = 0;
private int nExpenseSeq = 0;
private int nBomSeq = 0;
private int nInvoiceSeq = 0;
private Dictionary<string, string> CategoryIds = new Dictionary<string, string>();
private Dictionary<string, string> ClientIds = new Dictionary<string, string>();
private Dictionary<string, string> ExpenseTypeIds = new Dictionary<string, string>();
private Dictionary<string, string> ProjectIds = new Dictionary<string, string>();
private Dictionary<string, string> ProjectClientIds = new Dictionary<string, string>();
private Dictionary<string, string> TaskIds = new Dictionary<string, string>(); // Spec key -> task id, so ordering links can reference a task defined earlier
private Dictionary<string, string> InventoryIds = new Dictionary<string, string>();
private Dictionary<string, double> HoursByUserDay = new Dictionary<string, double>(); // Hours a user already has logged on a given day, so logs for different tasks stacked on top of each other never push that user's working time past eight hours
private List<string> TimeOffReasonIds = new List<string>();

public SampleDataBuilder( GlobalVars gv ) { GlobalVars = gv; }

//==========================================================================================================

// The hours one person already logged on one day during this install
private double HoursLogged( SampleUser User, DateTime Day )
  {
  double dHours = 0;

  // The key holds the date only, so every log on one calendar day adds to the same total whatever
  // its time.
  HoursByUserDay.TryGetValue( User.Id + "|" + Day.ToString("yyyy-MM-dd"), out dHours );

  return dHours;
  }

//==========================================================================================================

private void AddHoursLogged( SampleUser User, DateTime Day, double dHours )
  {
  HoursByUserDay[ User.Id + "|" + Day.ToString("yyyy-MM-dd") ] = HoursLogged(User, Day) + dHours;
  }

//==========================================================================================================

// The people the hours are spread over. The person who installed is always among them so they still see their own time; the rest are the other active plain users in the system. A solo run or a database with just one person leaves everything logged against the person who installed.
private void LoadSampleUsers()
  {
  Users.Clear();

  Users.Add( new SampleUser {Id = sUserId, Name = GlobalVars.UserLogin.sUsername} );

  if ( bSolo ) return;

  UserSet Set = new UserSet( GlobalVars );

  if ( Set.QueryActiveNonWorkgroupUsers() <= 0 ) return;

  DataTable dt = Set.Tables["Users"];

  if ( dt == null ) return;

  foreach ( DataRow myRow in dt.Rows )
    {
    string sId = myRow["GUID"].ToString();

    // Compared ignoring case, so the installer is never added a second time.
    if ( String.Compare(sId, sUserId, true) == 0 ) continue;
    if ( Globals.StringToLong(myRow["ResourceType"]) != 0 ) continue; // Plain users only

    Users.Add( new SampleUser {Id = sId, Name = myRow["User"].ToString()} );
    }
  }

//==========================================================================================================

private bool Has( string sScenario ) { return Result.Scenarios.Contains(sScenario); } // Whether this install is putting in this scenario

//==========================================================================================================

public SampleDataResult Install( List<string> RequestedScenarios )
  {
  try
    {
    string sError = "";

    if ( !CanInstall(out sError) )
      {
      Result.sError = sError;
      return Result;
      }

    // SOLO is read below from the raw request, matched case-insensitively and ignoring surrounding
    // spaces.
    Result.Scenarios = SampleData.NormalizeScenarios( RequestedScenarios );

    if ( Result.Scenarios.Count == 0 ) Result.Scenarios = SampleData.NormalizeScenarios( SampleData.ALL_SCENARIOS ); // Nothing asked for, every scenario

    // SOLO is not a scenario: it just asks the hours to be logged against the person who installed.
    bSolo = false;

    foreach ( string sRequested in RequestedScenarios )
      if ( !String.IsNullOrWhiteSpace(sRequested) && sRequested.Trim().ToUpperInvariant() == "SOLO" )
        bSolo = true;

    sUserId = GlobalVars.UserLogin.sUserId;

    LoadSampleUsers();

    NowLocal = new BaseDataSet( GlobalVars ).ConvertDateWithUserTimeZone( DateTime.Now, false ); // In the app user's time zone
    Today = NowLocal.Date;

    // Example: Wednesday gives (3 - 1 + 7) % 7 = 2. Sunday gives (0 - 1 + 7) % 7 = 6, so Sunday
    // belongs to the week that began six days earlier.
    int nSinceMonday = ((int)Today.DayOfWeek - (int)DayOfWeek.Monday + 7) % 7; // How many days ago this week's Monday was

    // Example: with today Wednesday the 15th, this week's Monday is the 13th and WindowStart is 35
    // days before it. It is always a Monday, and the window holds five whole weeks plus this week
    // up to today.
    WindowStart = Today.AddDays( -nSinceMonday - (LOOKBACK_WEEKS * 7) ); // The window starts a whole number of weeks before this week

    List<string> Mark = new List<string>( Result.Scenarios ); // What this install is putting in, recorded so the wiper knows what to clear

    if ( bSolo ) Mark.Add( "SOLO" );

    // Written before any sample record, so the mark already exists if a later step throws.
    SampleDataSet.CreateState( GlobalVars, Mark );
    // Categories and clients are always created, because every project looks up both by key.
    CreateCategories();
    CreateClients();

    if ( Has("EXPENSES") ) CreateExpenseTypes();

    if ( Has("TIME") ) CreateProject( BuildWebsiteSpec() );
    if ( Has("GANTT") ) CreateProject( BuildKitchenSpec() ); // Its own critical path and subproject hierarchy, so the Gantt column has something to show

    if ( Has("INVENTORY") ) CreateInventory();
    // Runs after projects and inventory because it looks up their ids. Expenses for a project or
    // item that was not installed are skipped.
    if ( Has("EXPENSES") ) CreateExpenses();
    // Reasons come first, because each request picks its reason by index into TimeOffReasonIds.
    if ( Has("TIMEOFF") ) { CreateTimeOffReasons(); CreateTimeOff(); }
    // Runs after the time logs and expenses, so the records in each invoice's date range already
    // exist.
    if ( Has("INVOICES") ) CreateInvoices();

    if ( Has("TIME") || Has("GANTT") ) CreateProjectManagementDockLayout();
    if ( Has("TIME") || Has("INVENTORY") ) CreateBarcodingDockLayout();

    CreateFocusedDockLayouts();

    // Last, once every record is written.
    RefreshCaches();

    Result.bSuccess = true;
    }
  catch ( Exception e )
    {
    Result.bSuccess = false;
    Result.sError = e.Message;

    try { int n = 0; string sMsg = ""; new SampleDataWiper(GlobalVars).Wipe("DETACH", out n, out sMsg); } // Don't leave a half installed sample behind, but don't let a cleanup problem hide the real one either
    catch ( Exception ) {}
    }

  return Result;
  }

//==========================================================================================================
// Checks that all must be fulfilled before any record is written.

private bool CanInstall( out string sError )
  {
  sError = "";

  if ( GlobalVars == null || GlobalVars.UserLogin == null ) { sError = "Log in first."; return false; }
  if ( !GlobalVars.UserLogin.bAdmin || !GlobalVars.UserLogin.HasRight(UserSet.UR_ADMIN_OBJECTS) ) { sError = "Only an administrator can add sample data."; return false; }

  BaseDataSet Base = new BaseDataSet( GlobalVars );
  string sExists = "";

  // ReadState below is only reached once the SampleData table is known to exist.
  if ( !Base.CheckDatabaseTableExists("SampleData", out sExists) )
    { sError = "This database has not been upgraded for sample data yet. Restart the application so the database check can run, then try again."; return false; }

  if ( SampleDataSet.ReadState(GlobalVars).bExists ) { sError = "Sample data is already installed. Remove it or reset it first."; return false; }

  SampleDataWiper Wiper = new SampleDataWiper( GlobalVars );

  if ( Wiper.Inspect().nSampleRows > 0 ) { sError = "Leftover sample records were found. Use Remove sample data first."; return false; }

  return true;
  }

//==========================================================================================================
// Categories

private void CreateCategories()
  {
  for ( int i = 0; i < CATEGORIES.Length; i++ )
    {
    string sId = SampleData.Id("CAT", i + 1);

    CategorySet Set = new CategorySet(GlobalVars);
    Set.CreateRecord();
    Set.SetValue( "GUID", sId );
    Set.SetValue( "Name", CATEGORIES[i][0] + " (Sample)" );
    Set.SetValue( "Desc", CATEGORIES[i][1] );
    Set.SetValue( "Folder", "Sample Data" );
    Set.Update();

    // Keyed by the plain name, so a task's Category must match a CATEGORIES name exactly or
    // CreateProject throws KeyNotFoundException.
    CategoryIds[CATEGORIES[i][0]] = sId;
    Result.nCategories++;
    }
  }

//==========================================================================================================
// Clients

private void CreateClients()
  {
  int i = 0;

  foreach ( SpClient C in BuildClients() )
    {
    string sId = SampleData.Id("CLI", ++i);

    ClientSet Set = new ClientSet(GlobalVars);
    Set.CreateRecord();
    Set.SetValue( "GUID", sId );
    Set.SetValue( "Company name", C.Name + " (Sample)" );
    Set.SetValue( "Description", C.Description );
    Set.SetValue( "Main contact", C.Contact );
    Set.SetValue( "Main contact email", C.Email );
    Set.SetValue( "Main contact phone", C.Phone );
    Set.SetValue( "Main Address1", C.Address1 );
    Set.SetValue( "Main City", C.City );
    Set.SetValue( "Main State", C.State );
    Set.SetValue( "Main Zip", C.Zip );
    Set.SetValue( "Terms", "30" );
    Set.SetValue( "Web", "https://example.com" );
    Set.SetValue( "Folder", "Sample Data" );
    Set.Update();

    ClientIds[C.Key] = sId;
    Result.nClients++;
    }
  }

//==========================================================================================================
// Expense types

private void CreateExpenseTypes()
  {
  for ( int i = 0; i < EXPENSE_TYPES.Length; i++ )
    {
    string sId = SampleData.Id("EXT", i + 1);

    ExpenseTypeSet Set = new ExpenseTypeSet(GlobalVars);
    Set.CreateRecord();
    Set.SetValue( "GUID", sId );
    Set.SetValue( "Name", EXPENSE_TYPES[i] + " (Sample)" );
    Set.Update();

    ExpenseTypeIds[EXPENSE_TYPES[i]] = sId;
    Result.nExpenseTypes++;
    }
  }

//==========================================================================================================
// One project with its subprojects, tasks, ordering links, assignments and time logs spread over the past weeks.

private void CreateProject( SpProject P )
  {
  // Throws KeyNotFoundException if the spec names a client BuildClients does not make.
  string sClientId = ClientIds[P.ClientKey];
  string sProjectId = SampleData.Id("PRJ", P.Index);

  ProjectSet Project = new ProjectSet(GlobalVars);
  Project.CreateRecord();
  Project.SetValue( "GUID", sProjectId );
  Project.SetValue( "Name", P.Name + " (Sample)" );
  Project.SetValue( "Description", P.Description );
  Project.SetValue( "ClientID", sClientId );
  Project.SetValue( "BillingType", 2L );
  Project.SetValue( "BillingRate", P.ClientRate );
  Project.SetValue( "SalaryRate", P.SalaryRate );
  Project.SetValue( "Folder", "Sample Data" );
  Project.Update();

  ProjectIds[P.Key] = sProjectId;
  ProjectClientIds[P.Key] = sClientId;
  Result.nProjects++;

  // Refreshed between writing the project and its subprojects, so the new project is in the cached
  // list before anything refers to it.
  new BaseDataSet(GlobalVars).GetGlobalProjectSet( true );

  // Subprojects first, parents before the ones nested inside them
  Dictionary<string, string> SubprojectIds = new Dictionary<string, string>();

  foreach ( SpSubproject SP in P.Subprojects )
    {
    string sSpId = SampleData.Id("SUB", ++nSubprojectSeq);
    // A ParentKey must name a subproject listed earlier in the same project, or the lookup throws
    // KeyNotFoundException.
    string sParentId = (SP.ParentKey == null) ? "" : SubprojectIds[SP.ParentKey];

    CreateSubproject( sSpId, SP.Name, sProjectId, sParentId );
    SubprojectIds[SP.Key] = sSpId;
    }

  new BaseDataSet(GlobalVars).GetGlobalSubprojectSet( true );

  // Tasks, in the order they are listed
  List<CreatedTask> Created = new List<CreatedTask>();

  int nProjectTaskOrder = 0;

  foreach ( SpSubproject SP in P.Subprojects )
    foreach ( SpTask T in SP.Tasks )
      {
      // Only tasks with hours advance the rotation, and milestones always go to Users[0], the
      // person who installed. Example with three people: interviews go to the first, the sitemap
      // to the second, wireframes to the third and visual design back to the first. The counter
      // carries on into the next project. Users is never empty, because LoadSampleUsers always
      // adds the installer.
      CreatedTask CT = new CreatedTask { Task = T, sId = SampleData.Id("TSK", ++nTaskSeq), sSubprojectId = SubprojectIds[SP.Key], sCategoryId = CategoryIds[T.Category], User = (T.Hours > 0) ? Users[nUserRotation++ % Users.Count] : Users[0] };

      // Only tasks with no predecessors get a start here. Example: StartDayOffset 14 from a Monday
      // WindowStart is the Monday two weeks in, at 08:00. An offset that lands on a weekend moves
      // on to the Monday.
      if ( T.After.Count == 0 ) CT.Start = NextWeekday(WindowStart.AddDays(P.StartDayOffset)).AddHours(8); // Scheduled from the start of its project; anything after another task waits for the date the link gives it

      CreateProjectTask( CT, sProjectId, sClientId, ++nProjectTaskOrder );
      // TaskIds is shared by both projects and its indexer overwrites, so task keys must be unique
      // across every spec. The WEB_ and KIT_ prefixes keep them apart.
      TaskIds[T.Key] = CT.sId;
      Created.Add( CT );
      }

  // Links between tasks are added after all the tasks they point at exist
  foreach ( CreatedTask CT in Created )
    foreach ( string sAfter in CT.Task.After )
      {
      // The optional ":TYPE+lag" gives the link its SS, SF or FF type; a plain key keeps the finish to start link.
      string sPreviousKey = "", sLinkType = "FS";
      double dLagDays = 0.0;

      ParseAfter( sAfter, out sPreviousKey, out sLinkType, out dLagDays );

      ProjectTaskSet Previous = new ProjectTaskSet(GlobalVars);
      Previous.QueryById( TaskIds[sPreviousKey] );

      ProjectTaskSet Dependent = new ProjectTaskSet(GlobalVars);
      Dependent.QueryById( CT.sId );

      Previous.LinkToSuccessor( Dependent );

      // A plain finish to start link with no lag needs only LinkToSuccessor. Both rows are read
      // again first, so the type and lag are applied to the rows as the link left them.
      if ( sLinkType != "FS" || dLagDays != 0.0 )
        {
        Previous = new ProjectTaskSet(GlobalVars);
        Previous.QueryById( TaskIds[sPreviousKey] );

        Dependent = new ProjectTaskSet(GlobalVars);
        Dependent.QueryById( CT.sId );

        Previous.SetSuccessorLinkType( Dependent, sLinkType, dLagDays );
        }
      }

  // Each starting task's date is set only after every link exists, so the dates flow through the links
  foreach ( CreatedTask CT in Created )
    if ( CT.Start.HasValue )
      {
      ProjectTaskSet Task = new ProjectTaskSet(GlobalVars);
      Task.QueryById( CT.sId );
      Task.SetStartDateUpdate( CT.Start.Value );
      }

  // Time logs and progress second, once every date is in place
  foreach ( CreatedTask CT in Created )
    {
    ProjectTaskSet Task = new ProjectTaskSet(GlobalVars);
    Task.QueryById( CT.sId );

    // The share of the task's working days that have already gone by: an untouched plan reads 0%, a task past its finish reads 100%
    CT.nPct = ProgressByCalendar( Task.GetStartDate(), Task.GetFinishDate() );

    if ( P.bLogTime )
      {
      DateTime LastDay;

      double dLogged = CreateTimeLogsForTask( CT, sProjectId, sClientId, out LastDay );

      FinishTask( CT, dLogged, LastDay );
      }
    else
      {
      SetProgressWithoutLogs( CT );
      }
    }

  AssignDueDates( P, Created );

  // Runs after the due dates, when every date and progress value is written. The critical path is
  // invalidated after that.
  new ProjectSet(GlobalVars).QueryUpdateProjectStartFinish( sProjectId ); // Recalculates the project start and finish now that everything is in place

  GlobalVars.InvalidateCriticalPath( sProjectId );
  }

// A link is a plain task key for finish to start, or names its type and lag after a colon, e.g. "A:SS+1".
private static void ParseAfter( string sAfter, out string sKey, out string sLinkType, out double dLagDays )
  {
  sKey = sAfter; sLinkType = "FS"; dLagDays = 0.0;

  // Example: "KIT_PLUMB:SS+1" gives key KIT_PLUMB, type SS and lag 1. "KIT_DRY:FS+2" keeps FS but,
  // with its lag of 2, still takes the second step in CreateProject.
  int nComma = sAfter.IndexOf(':');

  if ( nComma < 0 ) return;

  sKey = sAfter.Substring(0, nComma);

  string sType = sAfter.Substring(nComma + 1);

  // The type is always the two characters right after the colon. Fewer than two makes Substring
  // throw.
  sLinkType = sType.Substring(0, 2);

  // Parsed with the invariant culture, so "+1" or "0.5" reads the same whatever the machine's
  // locale.
  if ( sType.Length > 2 ) dLagDays = double.Parse( sType.Substring(2), CultureInfo.InvariantCulture );
  }

//==========================================================================================================
// Due dates are assigned after the time logging and progress above, so nothing that rewrites the tasks afterwards clears them.

private void AssignDueDates( SpProject P, List<CreatedTask> Created )
  {
  int nDueDate = 0;

  foreach ( CreatedTask CT in Created )
    {
    // DueDates pairs are days from today and an hour. They go to the first tasks, in spec order,
    // that have hours and are not complete. Example: {1,17} is tomorrow at 17:00 and {-1,17} is
    // yesterday at 17:00, which shows as past due.
    if ( nDueDate >= P.DueDates.Length ) return;
    if ( CT.Task.Hours <= 0 ) continue; // Milestones do not get due dates
    if ( CT.nPct >= 100 ) continue; // A task already complete never shows as past due

    ProjectTaskSet Task = new ProjectTaskSet(GlobalVars);
    Task.QueryById( CT.sId );
    Task.SetDueDateNoUpdate( Today.AddDays(P.DueDates[nDueDate][0]).AddHours(P.DueDates[nDueDate][1]) );
    Task.Update();

    nDueDate++;
    }
  }

//==========================================================================================================

private void CreateSubproject( string sId, string sName, string sProjectId, string sParentId )
  {
  SubprojectSet Set = new SubprojectSet(GlobalVars);
  Set.CreateRecord();
  Set.SetValue( "GUID", sId );
  Set.SetValue( "Name", sName );
  Set.SetValue( "ProjectUID", sProjectId );
  // This reads the shared counter already advanced for this subproject's id. The order therefore
  // follows spec order and keeps rising across projects. ReorderSubprojects runs right after it,
  // and the parent is attached last.
  Set.SetValue( "Order", (long)nSubprojectSeq );
  Set.SetValue( "Level", 0L );
  Set.Update();

  Set.ReorderSubprojects( sProjectId );

  if ( !String.IsNullOrEmpty(sParentId) ) Set.SetParentId( sParentId );

  Result.nSubprojects++;
  }

//==========================================================================================================

private void CreateProjectTask( CreatedTask CT, string sProjectId, string sClientId, int nOrder )
  {
  ProjectTaskSet Set = new ProjectTaskSet(GlobalVars);
  Set.CreateRecord();
  Set.SetValue( "GUID", CT.sId );
  Set.SetValue( "Name", CT.Task.Name );
  Set.SetValue( "ProjectID", sProjectId );
  Set.SetValue( "ClientID", sClientId );
  Set.SetValue( "SubsystemID", CT.sSubprojectId );
  Set.SetValue( "CategoryID", CT.sCategoryId );
  Set.SetValue( "Billable", "1" );
  Set.SetValue( "Order", (long)nOrder );
  Set.SetValue( "Predecessors", "" ); // Links are added by LinkToSuccessor after every task exists
  Set.SetValue( "Successors", "" );
  Set.SetDurationNoUpdate( CT.Task.Hours ); // Milestones get 0
  // DateTime.MinValue stands for "no date". Throughout this class any date before 1970 is read
  // that way.
  Set.SetStartDateNoUpdate( CT.Start.HasValue ? CT.Start.Value : DateTime.MinValue );
  Set.SetFinishDateNoUpdate( DateTime.MinValue );
  Set.SetAssignmentByIds( CT.User.Id ); // Who this task is given to
  // Tasks without a start are left for the links to date them when the starting tasks' dates are
  // set later.
  if ( CT.Start.HasValue ) { Set.CalcStartDate(); Set.CalcFinishDate(); }
  Set.UpdateCostValues();
  Set.Update();

  Result.nProjectTasks++;
  }

//==========================================================================================================
// Hours logged on the task's assigned user, spread over the working days between when the task started and yesterday. Each log is at most four hours and fills whatever of eight hours a day that person has not logged yet, with an hour's break after the first four. The install day gets its own short log afterwards.

private double CreateTimeLogsForTask( CreatedTask CT, string sProjectId, string sClientId, out DateTime LastDay )
  {
  // Stays WindowStart when nothing is logged. FinishTask returns before using it in that case.
  LastDay = WindowStart;

  // The planned hours times the calendar share worked out in CreateProject, e.g. 24 h at 50% is 12
  // h.
  double dHoursToLog = (CT.Task.Hours * CT.nPct) / 100.0;

  ProjectTaskSet Task = new ProjectTaskSet(GlobalVars);
  Task.QueryById( CT.sId );

  // Logging begins on the date the task ended up with after the links moved it.
  DateTime Day = Task.GetStartDate().Date;

  if ( Day.Year < 1970 ) Day = WindowStart;

  double dLogged = 0;

  int nGuard = 0; // In case something ever makes the loop not end any other way

  // The loop ends once the task's share is logged, once it reaches today, or after 400 passes. A
  // pass either writes a log and stays on the same day, or moves on one day. A day is only left
  // once this person has no room on it or is not a weekday, so one day can take several logs.
  while ( dHoursToLog - dLogged > 0.01 && Day < Today && nGuard++ < 400 )
    {
    if ( IsWeekday(Day) )
      {
      double dAlreadyToday = HoursLogged( CT.User, Day );

      double dRoom = MAX_HOURS_PER_DAY - dAlreadyToday;

      if ( dRoom > 0.01 ) // This person still has room on this day
        {
        // Example: a task of 80 h at 40% owes 32 h. That comes out as eight 4 h logs, two per
        // weekday, over four free weekdays.
        double dHours = Math.Min( Math.Min(dRoom, MAX_HOURS_PER_LOG), dHoursToLog - dLogged );
        // Example: nothing logged yet gives 4 h at 09:00. That leaves 4 h of room, so the next log
        // runs 4 h from 14:00 (9 + 4 + 1). A later task for the same person on a day that already
        // holds 2 h starts at 11:00.
        DateTime Start = Day.AddHours( 9 + dAlreadyToday + (dAlreadyToday >= 4 ? 1 : 0) ); // Right after what is already logged, with a lunch hour once the morning is full

        CreateTimeLog( CT, sProjectId, sClientId, Start, dHours );
        AddHoursLogged( CT.User, Day, dHours );

        dLogged += dHours;
        LastDay = Day;
        continue;
        }
      }

    Day = Day.AddDays(1);
    }

  dLogged += CreateInstallDayLog( CT, Task, sProjectId, sClientId, dLogged );

  return dLogged;
  }

//==========================================================================================================
// A task still being worked on gets part of the install day logged, up to two hours and never past a quarter of an hour before now, so the current week shows work. Only the first two such tasks get one.

private double CreateInstallDayLog( CreatedTask CT, ProjectTaskSet Task, string sProjectId, string sClientId, double dAlreadyLogged )
  {
  // nInstallDayLogs is shared by every project, so only the first two qualifying tasks in creation
  // order get a log for today.
  if ( nInstallDayLogs >= 2 || !IsWeekday(Today) || CT.Task.Hours <= 0 || CT.nPct >= 100 ) return 0;

  DateTime Start = Task.GetStartDate();
  DateTime Finish = Task.GetFinishDate();

  // && binds tighter than ||, so a task with no finish date is still counted as running today.
  if ( Start.Year < 1970 || Start.Date > Today || Finish.Year >= 1970 && Finish.Date < Today ) return 0; // Not running today

  double dAlreadyToday = HoursLogged(CT.User, Today);

  DateTime Begin = Today.AddHours(8 + dAlreadyToday); // Right after whatever this person already has logged today

  // Example: at 10:20 with nothing logged today, Begin is 08:00 and dSoFar is 2.08, so 2 h is
  // logged. At 08:40 it is 0.42, which becomes 0.25. Before 08:15 it is negative and nothing is
  // logged.
  double dSoFar = (NowLocal.AddMinutes(-15) - Begin).TotalHours; // So the log never runs into the future

  // The last term keeps the total logged on the task at or under its planned hours.
  double dHours = Math.Min( Math.Min(2, MAX_HOURS_PER_DAY - dAlreadyToday), Math.Min(dSoFar, CT.Task.Hours - dAlreadyLogged) );

  dHours = Math.Floor(dHours * 4) / 4; // Whole quarter hours

  if ( dHours < 0.25 ) return 0;

  CreateTimeLog( CT, sProjectId, sClientId, Begin, dHours );
  AddHoursLogged( CT.User, Today, dHours );

  nInstallDayLogs++;

  return dHours;
  }

//==========================================================================================================

private void CreateTimeLog( CreatedTask CT, string sProjectId, string sClientId, DateTime Start, double dHours )
  {
  // Rounded to whole seconds, e.g. 2.25 h is 8100 s, and Duration is stored in seconds.
  int nSeconds = (int)Math.Round( dHours * 3600.0 );
  DateTime End = Start.AddSeconds(nSeconds);

  TaskSet Set = new TaskSet(GlobalVars);
  Set.CreateRecord();
  Set.SetValue( "GUID", SampleData.Id("LOG", ++nLogSeq) );
  Set.SetValue( "Username", CT.User.Name );
  Set.SetValue( "UserID", CT.User.Id );
  Set.SetValue( "StartTime", SampleData.FormatDateTime(Start) );
  Set.SetValue( "EndTime", SampleData.FormatDateTime(End) );
  Set.SetValue( "Duration", (long)nSeconds );
  Set.SetValue( "Desc", CT.Task.Name );
  Set.SetValue( "ProjectTaskID", CT.sId );
  Set.SetValue( "ProjectID", sProjectId );
  Set.SetValue( "ClientID", sClientId );
  Set.SetValue( "SubsystemID", CT.sSubprojectId );
  Set.SetValue( "CategoryID", CT.sCategoryId );
  Set.SetValue( "Billable", "true" );
  Set.SetValue( "QBExported", "1" ); // Left clean so an installed copy never asks to export sample work
  Set.SetValue( "EntryType", "1" );
  Set.SetValue( "StopType", "1" );
  Set.UpdateCostValues();
  Set.sHistoryHint = "Sample data";
  Set.UpdateWithoutThreads();

  Result.nTimeLogs++;
  }

//==========================================================================================================
// Rolls the task's actual work up from its logs; when that does not go through, the progress is written from the hours logged here.

private void FinishTask( CreatedTask CT, double dLogged, DateTime LastDay )
  {
  // Milestones and tasks that had not started by yesterday stop here.
  if ( dLogged <= 0 ) return; // Never started, nothing to finish

  // The task counts as complete only if its calendar share is 100% and the full planned hours were
  // logged, within 0.01 h.
  bool bCompleted = CT.nPct >= 100 && dLogged >= CT.Task.Hours - 0.01;

  if ( new ProjectTaskSet(GlobalVars).CheckUpdateActualWorkFromTimeLogsWithRetries( CT.sId, 1 ) )
    {
    if ( bCompleted )
      {
      ProjectTaskSet Task = new ProjectTaskSet(GlobalVars);
      Task.QueryById( CT.sId );
      Task.SetValue( "Completed", "1" );
      Task.SetValue( "CompletedDate", SampleData.FormatDateTime(LastDay.AddHours(17)) ); // End of the last day worked
      Task.Update();
      }
    }
  else
    {
    // Example: 32 h logged on an 80 h task gives 40%. Milestones never reach this division,
    // because they log nothing and return above.
    int nHourlyPct = Math.Max( 0, Math.Min(100, (int)Math.Round(100.0 * dLogged / CT.Task.Hours)) );

    WriteProgress( CT, dLogged, nHourlyPct, bCompleted, LastDay );
    }
  }

//==========================================================================================================
// The share of a task's working days from its start through yesterday, as a percent

private int ProgressByCalendar( DateTime Start, DateTime Finish )
  {
  if ( Start.Year < 1970 ) return 0;

  DateTime First = Start.Date;
  // A missing finish, or one before the start, counts the task as a single day.
  DateTime Last = (Finish.Year < 1970 || Finish.Date < First) ? First : Finish.Date;
  DateTime Yesterday = Today.AddDays(-1);

  // A task starting today or later has had no working days go by yet.
  if ( Yesterday < First ) return 0;

  // Example: a task running Monday to Friday, with today Thursday, has 3 of 5 weekdays done
  // (through Wednesday), which is 60%. The Max of 1 keeps a span with no weekdays from dividing by
  // zero.
  int nTotal = Math.Max( 1, CountWeekdays(First, Last) );
  int nDone = CountWeekdays( First, Yesterday < Last ? Yesterday : Last );

  return Math.Max( 0, Math.Min(100, (int)Math.Round(100.0 * nDone / nTotal)) );
  }

private static int CountWeekdays( DateTime From, DateTime To )
  {
  // Both ends are included. A From after To gives 0.
  int nDays = 0;

  for ( DateTime Day = From.Date; Day <= To.Date; Day = Day.AddDays(1) )
    if ( IsWeekday(Day) ) nDays++;

  return nDays;
  }

//==========================================================================================================
// A project without time logs still shows the progress its schedule says it has reached

private void SetProgressWithoutLogs( CreatedTask CT )
  {
  if ( CT.nPct <= 0 ) return;

  // The hours done are the planned share, e.g. 16 h at 50% gives 8 h. With no day worked,
  // WriteProgress falls back to the task's own finish.
  WriteProgress( CT, CT.Task.Hours * CT.nPct / 100.0, CT.nPct, CT.nPct >= 100, DateTime.MinValue );
  }

//==========================================================================================================
// Writes a task's derived progress values (actual work, remaining work and percent complete), setting Completed too when asked.

private void WriteProgress( CreatedTask CT, double dHoursDone, int nPct, bool bCompleted, DateTime CompletedDay )
  {
  ProjectTaskSet Task = new ProjectTaskSet(GlobalVars);
  Task.QueryById( CT.sId );
  Task.SetActualWorkNoUpdate( dHoursDone );
  Task.SetRemainingFromDurationAndActualNoUpdate(); // Keeps remaining consistent with the duration and actual just written
  Task.SetPercentCompleteNoUpdate( nPct );

  if ( bCompleted )
    {
    DateTime when = CompletedDay.Year >= 1970 ? CompletedDay : Task.GetFinishDate(); // The last day worked, or the task's own finish when there is none

    Task.SetValue( "Completed", "1" );
    // With no usable date either way, the completion is stamped yesterday at 17:00.
    Task.SetValue( "CompletedDate", SampleData.FormatDateTime((when.Year < 1970 ? Today.AddDays(-1) : when.Date).AddHours(17)) );
    }

  Task.UpdateCostValues();
  Task.Update();
  }

//==========================================================================================================
// Inventory: a small catalog of purchased parts (stock at, under and over their reorder points), two cabinet assemblies and a set built from them

private void CreateInventory()
  {
  int i = 0;

  foreach ( SpItem I in BuildItems() )
    {
    string sId = SampleData.Id("ITM", ++i);

    InventorySet Set = new InventorySet(GlobalVars);
    Set.CreateRecord();
    Set.SetValue( "GUID", sId );
    Set.SetValue( "Name", I.Name + " (Sample)" );
    Set.SetValue( "Description", I.Description );
    Set.SetValue( "Code", I.Code );
    Set.SetValue( "SKU", I.Code );
    Set.SetValue( "QtyInStock", I.QtyInStock );
    Set.SetValue( "QtyWhenToReorder", I.QtyWhenToReorder );
    Set.SetValue( "QtyToReorder", I.QtyToReorder );
    Set.SetValue( "UnitsType", I.Units );
    Set.SetValue( "CostUnit", I.CostUnit );
    Set.SetValue( "CostClient", I.CostClient );
    Set.SetValue( "Labor", I.Labor );
    Set.SetValue( "Vendor", I.Vendor );
    Set.SetValue( "Location", I.Location );
    Set.SetValue( "LeadTimeDays", (long)I.LeadTimeDays );
    Set.SetValue( "BuyOrBuild", (long)(I.bAssembly ? 1 : 0) );
    Set.SetValue( "Folder", "Sample Data" );
    Set.Update();

    InventoryIds[I.Key] = sId;
    Result.nInventoryItems++;
    }

  // Bill of materials lines, once every item they point at exists
  HashSet<string> BomParents = new HashSet<string>();

  foreach ( object[] L in BOM_LINES )
    {
    string sParent = (string)L[0], sPart = (string)L[1];
    // The casts unbox, so each quantity in BOM_LINES must be written as an int literal. A double
    // there would throw InvalidCastException.
    int nQty = (int)L[2];

    InventoryBomItemSet Set = new InventoryBomItemSet(GlobalVars);
    Set.CreateRecord();
    Set.SetValue( "GUID", SampleData.Id("BOM", ++nBomSeq) );
    Set.SetValue( "InventoryID", InventoryIds[sParent] );
    Set.SetValue( "InvItemID", InventoryIds[sPart] );
    Set.SetValue( "Qty", (long)nQty );
    Set.SetValue( "Order", (long)nBomSeq );
    Set.Update();

    BomParents.Add( sParent );
    Result.nBomItems++;
    }

  // Each parent is reordered once, after all of its lines exist.
  foreach ( string sParent in BomParents )
    {
    InventorySet Set = new InventorySet(GlobalVars);
    Set.QueryById( InventoryIds[sParent] );
    Set.ReorderInventoryItems();
    }
  }

//==========================================================================================================
// Expenses for the sample projects, dated inside the window and never on or after today

private void CreateExpenses()
  {
  foreach ( SpExpense E in BuildExpenses() )
    {
    if ( !ProjectIds.ContainsKey(E.ProjectKey) ) continue;
    if ( E.InventoryKey != null && !InventoryIds.ContainsKey(E.InventoryKey) ) continue;

    // Example: offset 16 from a Monday is Wednesday of the third week. Offset 27 is a Sunday,
    // which moves to Monday, offset 28.
    DateTime When = NextWeekday(WindowStart.AddDays(E.DayOffset));

    // Offset 28 still lands a week before this week's Monday. Only offsets of 34 or more can reach
    // today.
    if ( When >= Today ) When = PreviousWeekday(Today.AddDays(-1)); // A date before this install
    string sWhen = SampleData.FormatDateTime(When.AddHours(12));

    ExpenseSet Set = new ExpenseSet(GlobalVars);
    Set.CreateRecord();
    Set.SetValue( "GUID", SampleData.Id("EXP", ++nExpenseSeq) );
    Set.SetValue( "UserUID", sUserId );
    Set.SetValue( "ClientUID", ProjectClientIds[E.ProjectKey] );
    Set.SetValue( "ProjectUID", ProjectIds[E.ProjectKey] );
    Set.SetValue( "TypeID", ExpenseTypeIds[E.TypeKey] );
    if ( E.InventoryKey != null ) Set.SetValue( "InventoryID", InventoryIds[E.InventoryKey] );
    Set.SetValue( "Qty", E.Qty.ToString() );
    Set.SetValue( "Price", E.Price.ToString() );
    // Example: 24 hinges at 3.50 give 84.
    Set.SetValue( "Amount", (E.Qty * E.Price).ToString() );
    Set.SetValue( "Tax", "0" );
    Set.SetValue( "Payee", E.Payee );
    Set.SetValue( "Description", E.Description );
    Set.SetValue( "Billable", "1" );
    Set.SetValue( "Billed", "0" );
    Set.SetValue( "QBExported", "1" );
    Set.SetValue( "StartDate", sWhen );
    Set.SetValue( "EndDate", sWhen );
    Set.sHistoryHint = "Sample data";
    Set.Update();

    Result.nExpenses++;
    }
  }

//==========================================================================================================
// Invoices: two for the website project and one for the kitchen, each with a date range that matches the time logs and expenses already written.

private void CreateInvoices()
  {
  // Website project: one invoice already paid and one sent
  if ( ProjectIds.ContainsKey("WEB") )
    {
    // Day 14 is the website project's StartDayOffset, so the first range opens with its first
    // task. It runs through Sunday of that second week, is sent on Monday, day 28, and is paid
    // that Friday, day 32.
    CreateInvoice( "WEB", WindowStart.AddDays(14), WindowStart.AddDays(27), WindowStart.AddDays(28), 30, true, WindowStart.AddDays(32) );
    // The second range picks up where the first ended and runs through yesterday. It is sent today
    // and left unbilled and unpaid.
    CreateInvoice( "WEB", WindowStart.AddDays(28), Today.AddDays(-1), Today, 30, false, null );
    }

  if ( ProjectIds.ContainsKey("KIT") )
    CreateInvoice( "KIT", WindowStart.AddDays(21), WindowStart.AddDays(28), WindowStart.AddDays(29), 5, true, null );
  }

//==========================================================================================================
private void CreateInvoice( string sProjectKey, DateTime RangeStart, DateTime RangeEnd, DateTime DateSent, int nTermsDays, bool bMarkBilled, DateTime? DatePaid )
  {
  string sId = SampleData.Id("IVC", ++nInvoiceSeq);
  // Numbers run SAMPLE-1001, 1002 and 1003 in creation order.
  string sNumber = "SAMPLE-" + (1000 + nInvoiceSeq);

  InvoiceSet Set = new InvoiceSet(GlobalVars);
  Set.CreateRecord();
  Set.SetValue( "GUID", sId );
  Set.SetValue( "InvoiceNum", sNumber );
  Set.SetValue( "InvoiceFile", sNumber + ".rtf" );
  Set.SetClientIdUpdate( ProjectClientIds[sProjectKey] );
  Set.SetProjectIdUpdate( ProjectIds[sProjectKey] );
  Set.SetStartDateUpdate( RangeStart );
  Set.SetEndDateUpdate( RangeEnd );
  Set.SetValue( "DateSent", SampleData.FormatDateTime(DateSent.AddHours(9)) );
  Set.SetValue( "Terms", nTermsDays.ToString() );
  // Example: sent on day 28 with 30 days terms, it is due 30 days later.
  Set.SetValue( "DueDate", DateSent.AddDays(nTermsDays).ToShortDateString() );
  Set.Update();

  Result.nInvoices++;

  if ( bMarkBilled )
    {
    Set.QueryInvoiceDocumentRecords();
    Set.MarkContributingRecordsAsBilled();
    }

  if ( DatePaid.HasValue )
    {
    Set.SetAmountPaidUpdate( Set.GetAmount() ); // Paid in full
    Set.SetDatePaidUpdate( DatePaid.Value );
    Set.SetValue( "PaidInFull", "1" );
    Set.Update();
    }
  }

//==========================================================================================================
// Time off: the reasons, and requests with a spread of dates and statuses spread over the sample people.

private void CreateTimeOffReasons()
  {
  for ( int i = 0; i < TIMEOFF_REASONS.Length; i++ )
    {
    string sId = SampleData.Id("TOR", i + 1);

    TimeOffReasonSet Set = new TimeOffReasonSet(GlobalVars);
    Set.CreateRecord();
    Set.SetValue( "GUID", sId );
    Set.SetValue( "Name", TIMEOFF_REASONS[i][0] + " (Sample)" );
    Set.SetValue( "Description", TIMEOFF_REASONS[i][1] );
    Set.Update();

    TimeOffReasonIds.Add( sId );
    Result.nTimeOffReasons++;
    }
  }

private void CreateTimeOff()
  {
  for ( int i = 0; i < TIMEOFF_REQUESTS.Length; i++ )
    {
    object[] T = TIMEOFF_REQUESTS[i];

    // Unboxing casts: the first five values of each TIMEOFF_REQUESTS row must be int literals. The
    // reason index points into TIMEOFF_REASONS by position.
    int nStartOffset = (int)T[0], nDays = (int)T[1], nReason = (int)T[2], nLeave = (int)T[3], nStatus = (int)T[4];

    // With only the installer in Users, every request is theirs.
    SampleUser Person = Users[i % Users.Count]; // Each request under a different one of the people

    // The offsets are 7 to 56 days ahead, so every request falls in the future.
    DateTime Begin = NextWeekday(Today.AddDays(nStartOffset));
    DateTime End = Begin;

    // Counts weekdays only. Example: 5 days starting Monday end Friday, with the return the next
    // Monday.
    for ( int nDay = 1; nDay < nDays; nDay++ ) End = NextWeekday(End.AddDays(1));

    DateTime Back = NextWeekday(End.AddDays(1));

    // In seconds at eight hours a day, e.g. 5 days give 144000.
    int nHours = nDays * 8 * 3600;

    TimeOffSet Set = new TimeOffSet(GlobalVars);
    Set.CreateRecord();
    Set.SetValue( "GUID", SampleData.Id("TOF", i + 1) );
    Set.SetValue( "UserID", Person.Id );
    Set.SetValue( "ReasonID", TimeOffReasonIds[nReason] );
    Set.SetValue( "Description", (string)T[5] );
    Set.SetBeginDateNoUpdate( Begin.AddHours(8) );
    Set.SetEndDateNoUpdate( End.AddHours(17) );
    Set.SetReturnDateNoUpdate( Back.AddHours(8) );
    Set.SetValue( "HoursOff", (long)nHours );
    Set.SetValue( "DaysOff", (long)(nDays * 3600) );
    Set.SetValue( "Leave", (long)nLeave );
    Set.SetValue( "HoursPaid", (long)(nLeave == 1 ? nHours : 0) ); // 1 = paid
    Set.SetValue( "HoursUnpaid", (long)(nLeave == 2 ? nHours : 0) ); // 2 = unpaid
    Set.SetValue( "Status", (long)nStatus );
    if ( nStatus == 3 ) Set.SetValue( "ApprovedBy", GlobalVars.UserLogin.sUsername ); // 3 = approved
    if ( nStatus == 4 ) Set.SetValue( "DisapprovedBy", GlobalVars.UserLogin.sUsername ); // 4 = disapproved
    Set.sHistoryHint = "Sample data";
    Set.Update();

    Result.nTimeOff++;
    }
  }

//==========================================================================================================
// Dock layouts: each one is JSON written by hand describing which screens open as tabs and how.

private void CreateProjectManagementDockLayout()
  {
  string sRunwayRow = "{\"Milestone-runway-row\":\"1\"}";

  List<string> Tabs = new List<string>();
  Tabs.Add( DockLayoutTab("PROJTASKGRID", "Project Tasks", sRunwayRow) );
  Tabs.Add( DockLayoutTab("PROJECTSGRID", "Projects", "") );
  Tabs.Add( DockLayoutTab("RA_RESALLOCBAR", "Resource Allocation", "") );
  Tabs.Add( DockLayoutTab("PROJTASKCALENDAR", "Project Task Calendar", "") );
  Tabs.Add( DockLayoutTab("WIP_GROUP_PROJ", "Work In Progress", "") );
  Tabs.Add( DockLayoutTab("RA_AVAILBAR", "Availability", "") );

  SaveDockLayout( 1, "Sample - Project Management", "Project Tasks (with the Milestone Runway row), Projects, Resource Allocation, Project Task Calendar, Work In Progress and Availability.", Tabs );
  }

private void CreateBarcodingDockLayout()
  {
  List<string> Tabs = new List<string>();
  Tabs.Add( DockLayoutTab("BARCODESCAN", "Scan Barcodes", "") );
  Tabs.Add( DockLayoutTab("TIMELOGGRID", "Time logs", "") );
  Tabs.Add( DockLayoutTab("INVENTORYGRID", "Inventory", "{\"Low-stock-row\":\"1\"}") ); // Shows the stock the sample data sets at and under its reorder points
  Tabs.Add( DockLayoutTab("PROJECTSGRID", "Projects", "") );

  SaveDockLayout( 2, "Sample - Barcoding", "Scan Barcodes, Time logs, Inventory (with the Low Stock row) and Projects.", Tabs );
  }

// Single-tab layouts, each opening one view with only the rows it is meant to show.

private void CreateFocusedDockLayouts()
  {
  if ( Has("TIME") || Has("GANTT") )
    {
    const string ASPECT_LAYOUT = "ProjectTasks.Name,StartDate_Property,Gantt_Property,Duration_Property,ActualWork_Property";

    // Raw JSON object, inserted unescaped as the tab's ColumnWidths.
    const string ASPECT_WIDTHS = "{\"Gantt_Property\":\"552\"}";

    SaveSingleTabDockLayout( 3, "Sample - Gantt", "Project Tasks with the Gantt column and the Mini Gantt map.", "PROJTASKGRID", "Project Tasks", "{\"Gantt-mini-map\":\"1\"}", ASPECT_LAYOUT, ASPECT_WIDTHS );
    SaveSingleTabDockLayout( 4, "Sample - Upcoming Tasks", "Project Tasks with the Mini next deadline and Mini milestone runway rows.", "PROJTASKGRID", "Project Tasks", "{\"Next-deadline-row\":\"1\",\"Milestone-runway-row\":\"1\"}" );
    }

  if ( Has("TIME") )
    SaveSingleTabDockLayout( 5, "Sample - Time Logs WIP", "Time logs with the Mini WIP row.", "TIMELOGGRID", "Time logs", "{\"Mini-WIP-row\":\"1\"}" );

  if ( Has("INVENTORY") )
    SaveSingleTabDockLayout( 6, "Sample - Inventory Low Stock", "Inventory with the Mini low stock row.", "INVENTORYGRID", "Inventory", "{\"Low-stock-row\":\"1\"}" );

  if ( Has("INVOICES") )
    SaveSingleTabDockLayout( 7, "Sample - Invoices AP Aging", "Invoices with the Mini AP aging row.", "INVOICEGRID", "Invoices", "{\"Mini-ap-aging-row\":\"1\"}" );
  }

private void SaveSingleTabDockLayout( int nIndex, string sName, string sDescription, string sContentType, string sHeader, string sSettingsJson, string sColumnLayout="", string sColumnWidthsJson="{}" )
  {
  List<string> Tabs = new List<string>();

  Tabs.Add( DockLayoutTab(sContentType, sHeader, sSettingsJson, sColumnLayout, sColumnWidthsJson) );

  SaveDockLayout( nIndex, sName, sDescription, Tabs );
  }

private void SaveDockLayout( int nIndex, string sName, string sDescription, List<string> Tabs )
  {
  Tabs.Insert( 0, DockLayoutTab("HOMEALLVIEWS", "Home (All Views)", "") ); // Home comes first, the first of the layout's own tabs is selected

  // SelectedTabIndex 1 points past the Home tab inserted at index 0. The caller's list is changed
  // in place.
  string sLayoutJson = "{\"Tabs\":[" + String.Join(",", Tabs) + "],\"SelectedTabIndex\":1}";

  DockLayoutsSet Set = new DockLayoutsSet(GlobalVars);
  Set.CreateRecord();
  // Ids come from the fixed index, so each index from 1 to 7 is used by one layout only.
  Set.SetValue( "GUID", SampleData.Id("LAY", nIndex) );
  Set.SetName( sName );
  Set.SetDescription( sDescription );
  Set.SetUserID( sUserId );
  Set.SetLayoutType( 0 );
  Set.SetValue( "Folder", "Sample Data" );
  Set.SetLayoutJsonString( sLayoutJson );
  Set.Update();

  Result.nDockLayouts++;
  }

// One tab inside a dock layout, already serialized.

private static string DockLayoutTab( string sContentType, string sHeader, string sSettingsJson, string sColumnLayout="", string sColumnWidthsJson="{}" )
  {
  // Header, settings and column layout are escaped because they are embedded as JSON strings.
  // Content type and column widths go in as they are, so sColumnWidthsJson must already be a JSON
  // object, e.g. the default "{}".
  return "{\"STCONTENTTYPE\":\"" + sContentType + "\",\"header\":\"" + JsonEsc(sHeader) + "\",\"ValueString\":\"\",\"FilterJsonString\":\"\",\"SettingsJsonString\":\"" + JsonEsc(sSettingsJson) + "\",\"ColumnLayoutString\":\"" + JsonEsc(sColumnLayout) + "\",\"ColumnWidths\":" + sColumnWidthsJson + "}";
  }

// Minimal JSON string escaping for the quotes and backslashes these layouts could contain

private static string JsonEsc( string s ) { return (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\""); }

//==========================================================================================================
// Forgets what was cached before the sample records were written, so lists show what is in now.

private void RefreshCaches()
  {
  BaseDataSet Base = new BaseDataSet(GlobalVars);
  Base.GetGlobalClientSet( true );
  Base.GetGlobalProjectSet( true );
  Base.GetGlobalSubprojectSet( true );
  Base.GetGlobalCategorySet( true );

  // Only the lists for scenarios that were installed are refreshed.
  if ( Has("INVENTORY") ) Base.GetGlobalInventorySet( true );
  if ( Has("EXPENSES") ) Base.GetGlobalExpenseTypeSet( true );
  if ( Has("TIMEOFF") ) Base.GetGlobalTimeOffReasonSet( true );
  }

//==========================================================================================================
// Date helpers

private static bool IsWeekday( DateTime Day ) { return Day.DayOfWeek != DayOfWeek.Saturday && Day.DayOfWeek != DayOfWeek.Sunday; }

private static DateTime NextWeekday( DateTime Day )
  {
  while ( !IsWeekday(Day) ) Day = Day.AddDays(1);

  return Day;
  }

private static DateTime PreviousWeekday( DateTime Day )
  {
  while ( !IsWeekday(Day) ) Day = Day.AddDays(-1);

  return Day;
  }

//==========================================================================================================
// Clients

private static List<SpClient> BuildClients()
  {
  // Brightline has no project, so it shows a client with nothing under it.
  return new List<SpClient>
    {
    new SpClient( "NORTHWIND", "Northwind Design Co.", "Maria Lopez", "maria.lopez@example.com", "555-0101", "100 Example Way", "Springfield", "IL", "62701", "Fictional design studio. Sample client." ),
    new SpClient( "HARBOR", "Harbor Street Bakery", "James Okafor", "james.okafor@example.com", "555-0102", "42 Harbor Street", "Springfield", "IL", "62702", "Fictional neighborhood bakery. Sample client." ),
    new SpClient( "BRIGHTLINE", "Brightline Dental", "Priya Raman", "priya.raman@example.com", "555-0103", "7 Sample Court", "Springfield", "IL", "62703", "Fictional dental office with no projects yet. Sample client." )
    };
  }

//==========================================================================================================
// The website project: a simple chain of tasks with time logged against it

private static SpProject BuildWebsiteSpec()
  {
  // The website chain starts on day 14 and logs time. Design approval follows visual design
  // alongside the front-end build.
  return new SpProject
    {
    Key="WEB", Index=1, Name="Website Redesign", ClientKey="NORTHWIND", Description="Fictional website redesign. Sample project.", ClientRate=95.0, SalaryRate=55.0, StartDayOffset=14, bLogTime=true,
    Subprojects =
      {
      new SpSubproject( "W_DISC", "Discovery", null,
        new SpTask( "WEB_INT", "Stakeholder interviews", 8.0, "Project Management" ),
        new SpTask( "WEB_MAP", "Sitemap and content audit", 12.0, "Design", "WEB_INT" ) ),
      new SpSubproject( "W_BUILD", "Build", null,
        new SpTask( "WEB_WIRE", "Wireframes", 16.0, "Design", "WEB_MAP" ),
        new SpTask( "WEB_VIS", "Visual design", 24.0, "Design", "WEB_WIRE" ),
        new SpTask( "WEB_FRONT", "Front-end build", 80.0, "Development", "WEB_VIS" ),
        new SpTask( "WEB_CMS", "CMS setup and content entry", 40.0, "Development", "WEB_FRONT" ),
        new SpTask( "WEB_APPROVE", "Design approval", 0.0, "Project Management", "WEB_VIS" ) ),
      new SpSubproject( "W_LAUNCH", "Launch", null,
        new SpTask( "WEB_QA", "QA testing", 24.0, "Development", "WEB_CMS" ),
        new SpTask( "WEB_LIVE", "Go live", 4.0, "Project Management", "WEB_QA" ),
        new SpTask( "WEB_LAUNCH", "Launch", 0.0, "Project Management", "WEB_LIVE" ) )
      },
    DueDates = new int[][] { new[] {1,17} }
    };
  }

// The kitchen project: a critical path with start to start and lagged links and nested subprojects

private static SpProject BuildKitchenSpec()
  {
  // The kitchen starts on day 21 and logs no time. Construction holds no tasks and is listed
  // before the two subprojects nested in it. Electrical starts a day after plumbing starts,
  // inspection waits on both, and cabinets wait two days after drywall and also on the order.
  return new SpProject
    {
    Key="KIT", Index=2, Name="Bakery Kitchen Remodel", ClientKey="HARBOR", Description="Fictional kitchen remodel with a critical path. Sample project.", ClientRate=85.0, SalaryRate=50.0, StartDayOffset=21, bLogTime=false,
    Subprojects =
      {
      new SpSubproject( "K_PLAN", "Planning", null,
        new SpTask( "KIT_MEASURE", "Measure and design layout", 16.0, "Design" ),
        new SpTask( "KIT_PERMIT", "Pull permits", 8.0, "Project Management", "KIT_MEASURE" ),
        new SpTask( "KIT_ORDER", "Order cabinets and appliances", 8.0, "Project Management", "KIT_MEASURE" ) ),
      new SpSubproject( "K_CON", "Construction", null ),
      new SpSubproject( "K_ROUGH", "Demo and rough-in", "K_CON",
        new SpTask( "KIT_DEMO", "Demolition", 24.0, "Installation", "KIT_PERMIT" ),
        new SpTask( "KIT_PLUMB", "Plumbing rough-in", 16.0, "Installation", "KIT_DEMO" ),
        new SpTask( "KIT_ELEC", "Electrical rough-in", 16.0, "Installation", "KIT_PLUMB:SS+1" ),
        new SpTask( "KIT_INSPECT", "Rough-in inspection", 4.0, "Project Management", "KIT_PLUMB", "KIT_ELEC" ) ),
      new SpSubproject( "K_FINISH", "Finish", "K_CON",
        new SpTask( "KIT_DRY", "Drywall and paint", 32.0, "Installation", "KIT_INSPECT" ),
        new SpTask( "KIT_CAB", "Install cabinets", 40.0, "Installation", "KIT_DRY:FS+2", "KIT_ORDER" ),
        new SpTask( "KIT_SIGNOFF", "Cabinet install sign-off", 0.0, "Project Management", "KIT_CAB" ),
        new SpTask( "KIT_COUNTER", "Countertops", 16.0, "Installation", "KIT_CAB" ),
        new SpTask( "KIT_APPL", "Install appliances", 8.0, "Installation", "KIT_COUNTER" ),
        new SpTask( "KIT_FINAL", "Final walkthrough", 4.0, "Project Management", "KIT_APPL" ),
        new SpTask( "KIT_REOPEN", "Grand reopening", 0.0, "Project Management", "KIT_FINAL" ) ),
      },
    DueDates = new int[][] { new[] {-1,17}, new[] {1,12} }
    };
  }

//==========================================================================================================
// Expenses for the two projects, some of them drawing on inventory items

private static List<SpExpense> BuildExpenses() { return new List<SpExpense>
  {
  new SpExpense( "WEB", 16, "Travel", "Downtown Parking", "Parking, client workshop", 1, 18.5, null ),
  new SpExpense( "WEB", 19, "Software", "Sample Stock Photos", "Stock photography license", 1, 49.00, null ),
  new SpExpense( "WEB", 22, "Software", "Sample Domain Registrar", "Domain and SSL renewal", 1, 36.00, null ),
  new SpExpense( "KIT", 24, "Materials", "Sample Hardware Supply", "Cabinet hardware samples", 1, 126.30, null ),
  new SpExpense( "KIT", 26, "Materials", "Sample Waste Services", "Dumpster rental", 1, 385.00, null ),
  new SpExpense( "KIT", 28, "Travel", "Sample Freight Co.", "Delivery fee, appliances", 1, 95.00, null ),
  new SpExpense( "KIT", 27, "Materials", "Sample Hardware Supply", "Soft-close hinge, used on site", 24, 3.50, "HINGE" ),
  new SpExpense( "KIT", 27, "Materials", "Sample Hardware Supply", "Drawer slide, used on site", 12, 11.90, "SLIDE" ),
  new SpExpense( "KIT", 28, "Materials", "Sample Hardware Supply", "Edge banding, used on site", 2, 17.50, "BAND" ),
  };
  }

//==========================================================================================================
// Inventory items: purchased parts first, then the assemblies built from them

private static List<SpItem> BuildItems() { return new List<SpItem>
  {
  MakeItem( "HINGE", "Soft-close hinge", "SMP-HNG", "ea", 240, 100, 200, 1.85, 3.50, 0, false, 7 ),
  MakeItem( "SLIDE", "Drawer slide 18 in", "SMP-SLD", "pair", 96, 40, 80, 6.40, 11.90, 0, false, 7 ),
  MakeItem( "DOOR", "Shaker door blank", "SMP-DOR", "ea", 38, 20, 30, 14.25, 26.00, 0, false, 10 ),
  MakeItem( "PLY", "Birch plywood sheet 3/4 in", "SMP-PLY", "sheet", 22, 10, 20, 58.00, 94.00, 0, false, 5 ),
  MakeItem( "BAND", "Edge banding roll 50 ft", "SMP-EDG", "roll", 4, 8, 12, 9.75, 17.50, 0, false, 5 ), // Under its reorder point
  MakeItem( "SCREW", "Cabinet screw box (100)", "SMP-SCR", "box", 55, 20, 40, 4.10, 7.25, 0, false, 3 ),
  MakeItem( "BASECAB", "Base cabinet 24 in", "SMP-BAS", "ea", 6, 4, 6, 0, 285.00, 45.00, true, 5 ),
  MakeItem( "WALLCAB", "Wall cabinet 30 in", "SMP-WAL", "ea", 3, 4, 6, 0, 210.00, 35.00, true, 5 ), // Under its reorder point
  MakeItem( "SET", "Small kitchen cabinet set", "SMP-SET", "set", 2, 1, 1, 0, 1860.00, 160.00, true, 14 )
  }; }

//--------------------------------------------------------------------------------------------------------

private static SpItem MakeItem( string sKey, string sName, string sCode, string sUnits, double dQty, double dReorderAt, double dReorderQty, double dCostUnit, double dCostClient, double dLabor, bool bAssembly, int nLeadDays )
  { return new SpItem { Key=sKey, Name=sName, Code=sCode, Units=sUnits, QtyInStock=dQty, QtyWhenToReorder=dReorderAt, QtyToReorder=dReorderQty, CostUnit=dCostUnit, CostClient=dCostClient, Labor=dLabor, bAssembly=bAssembly, LeadTimeDays=nLeadDays, Vendor="Sample Hardware Supply", Location=bAssembly ? "Shop floor" : "Aisle 2", Description="Fictional inventory item. Sample data." }; }

//==========================================================================================================
// Fixed data

// Parent, part, quantity
private static readonly object[][] BOM_LINES = new object[][]
  {
  new object[] { "BASECAB", "PLY", 2 },
  new object[] { "BASECAB", "DOOR", 1 },
  new object[] { "BASECAB", "HINGE", 2 },
  new object[] { "BASECAB", "SLIDE", 1 },
  new object[] { "BASECAB", "BAND", 1 },
  new object[] { "BASECAB", "SCREW", 1 },
  new object[] { "WALLCAB", "PLY", 1 },
  new object[] { "WALLCAB", "DOOR", 1 },
  new object[] { "WALLCAB", "HINGE", 2 },
  new object[] { "WALLCAB", "BAND", 1 },
  new object[] { "WALLCAB", "SCREW", 1 },
  new object[] { "SET", "BASECAB", 4 },
  new object[] { "SET", "WALLCAB", 3 }
  };

/// <summary>
/// Task specs refer to these by the first value, and the "(Sample)" suffix is only added to the
/// stored name.
/// </summary>
private static readonly string[][] CATEGORIES = new string[][]
  {
  new string[] { "Design", "Layout, wireframes and visual design" },
  new string[] { "Development", "Build and implementation work" },
  new string[] { "Project Management", "Planning, meetings and coordination" },
  new string[] { "Installation", "On-site installation work" }
  };

/// <summary>
/// Expense specs use these names as their TypeKey.
/// </summary>
private static readonly string[] EXPENSE_TYPES = new string[] { "Materials", "Travel", "Software" };

/// <summary>
/// Time off requests pick one of these by position, 0 to 3.
/// </summary>
private static readonly string[][] TIMEOFF_REASONS = new string[][]
  {
  new string[] { "Vacation", "Planned time away from work" },
  new string[] { "Personal day", "A day for personal business" },
  new string[] { "Medical appointment", "Doctor, dentist or other appointment" },
  new string[] { "Jury duty", "Court-required service" }
  };

// Days from today, number of days, reason index, leave, status, description
private static readonly object[][] TIMEOFF_REQUESTS = new object[][]
  {
  new object[] { 7, 5, 0, 1, 1, "Family trip to the coast" },
  new object[] { 14, 1, 2, 1, 3, "Dental appointment" },
  new object[] { 21, 3, 1, 2, 2, "Moving to a new apartment" },
  new object[] { 28, 2, 3, 1, 3, "Jury duty summons" },
  new object[] { 35, 10, 0, 1, 1, "Wedding and honeymoon" },
  new object[] { 42, 1, 1, 1, 4, "Concert out of town" },
  new object[] { 49, 4, 0, 1, 3, "Long weekend at the lake" },
  new object[] { 56, 1, 2, 1, 1, "Annual physical" }
  };

//==========================================================================================================
// Spec types

private class SpTask
  {
  public string Key;
  public string Name;
  public string Category;
  public double Hours;
  /// <summary>
  /// Each entry is a task key, optionally followed by ":TYPE+lag" as ParseAfter reads it.
  /// </summary>
  public List<string> After = new List<string>();

  public SpTask( string sKey, string sName, double dHours, string sCategory, params string[] sAfter )
    {
    Key = sKey;
    Name = sName;
    Hours = dHours;
    Category = sCategory;

    // A params array can still be passed as an explicit null, which leaves After empty.
    if ( sAfter != null ) After.AddRange( sAfter );
    }
  }

private class SpSubproject
  {
  public string Key;
  public string Name;
  public string ParentKey;
  public List<SpTask> Tasks = new List<SpTask>();

  public SpSubproject( string sKey, string sName, string sParentKey, params SpTask[] Tasks_ )
    {
    Key = sKey;
    Name = sName;
    ParentKey = sParentKey;

    if ( Tasks_ != null ) Tasks.AddRange( Tasks_ );
    }
  }

private class SpProject
  {
  public string Key;
  public string Name;
  public string Description;
  public string ClientKey;
  public int Index;
  public int StartDayOffset;
  public double ClientRate;
  public double SalaryRate;
  public bool bLogTime;
  /// <summary>
  /// Empty by default, which gives no due dates.
  /// </summary>
  public int[][] DueDates = new int[0][];
  public List<SpSubproject> Subprojects = new List<SpSubproject>();
  }

private class SpClient
  {
  public string Key;
  public string Name;
  public string Contact;
  public string Email;
  public string Phone;
  public string Address1;
  public string City;
  public string State;
  public string Zip;
  public string Description;

  public SpClient( string sKey, string sName, string sContact, string sEmail, string sPhone, string sAddress1, string sCity, string sState, string sZip, string sDescription )
    {
    Key = sKey;
    Name = sName;
    Contact = sContact;
    Email = sEmail;
    Phone = sPhone;
    Address1 = sAddress1;
    City = sCity;
    State = sState;
    Zip = sZip;
    Description = sDescription;
    }
  }

private class SpExpense
  {
  public string ProjectKey;
  public string TypeKey;
  public string Payee;
  public string Description;
  public string InventoryKey;
  public int DayOffset;
  public double Qty;
  public double Price;

  public SpExpense( string sProjectKey, int nDayOffset, string sTypeKey, string sPayee, string sDescription, double dQty, double dPrice, string sInventoryKey )
    {
    ProjectKey = sProjectKey;
    DayOffset = nDayOffset;
    TypeKey = sTypeKey;
    Payee = sPayee;
    Description = sDescription;
    Qty = dQty;
    Price = dPrice;
    InventoryKey = sInventoryKey;
    }
  }

private class SpItem
  {
  public string Key;
  public string Name;
  public string Code;
  public string Units;
  public string Vendor;
  public string Location;
  public string Description;
  public double QtyInStock;
  public double QtyWhenToReorder;
  public double QtyToReorder;
  public double CostUnit;
  public double CostClient;
  public double Labor;
  public bool bAssembly;
  public int LeadTimeDays;
  }

private class SampleUser
  {
  public string Id;
  public string Name;
  }

private class CreatedTask
  {
  public SpTask Task;
  public string sId;
  public string sSubprojectId;
  public string sCategoryId;
  public SampleUser User;
  /// <summary>
  /// Null for tasks that wait on a link, which get their dates from the links instead.
  /// </summary>
  public DateTime? Start;
  /// <summary>
  /// The calendar share from ProgressByCalendar, 0 to 100.
  /// </summary>
  public int nPct;
  }

}
} // close namespace
