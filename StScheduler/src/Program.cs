/*
 * Runs a console scheduler host that finds one working database setup and starts one background
 * JobScheduler thread per database it should serve. Main prints a banner, resets the log file, and
 * first tries the multi-tenant customer database. Only if that fails does it fall back to a single
 * on-premise connection, found from a DSN file or from registry settings. StartAllSchedulerThreads
 * then gives each thread its own GlobalVars and DatabaseConnection copy, so threads share only the
 * static lists and log helpers. Main then blocks forever, and the log file keeps the newest lines
 * first.
 */
using cysafen;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;

namespace StScheduler
{
    public class Program
    {
        #region public data
        /// <summary>
        /// Diagnostic text returned by the connection checks; it is printed only when neither
        /// database connects, and stays empty if that check never ran.
        /// </summary>
        public static string sStCustomersDatabaseConnectionResults = "";
        public static string sSingleDatabaseConnectionResults = "";

        /// <summary>
        /// At most one of these two flags becomes true, because the single database is tried only
        /// after the multi-tenant check has failed.
        /// </summary>
        public static bool bStCustomersDatabase = false;
        public static bool bSingleDatabase = false;

        /// <summary>
        /// Parallel lists: each successful start adds a JobScheduler and its Thread together, so
        /// the same index refers to one pair; nothing removes entries when a thread ends.
        /// </summary>
        public static List<Thread> SchedulerThreads = new List<Thread>();
        public static List<JobScheduler> SchedulerTasks = new List<JobScheduler>();

        public static DatabaseConnection SingleDatabaseConnection;
        /// <summary>
        /// The static instance is replaced inside TryConnectToSingleSqlDatabase, so after fallback
        /// it is not the object created in Main.
        /// </summary>
        public static GlobalVars GlobalVars;
        public static StCustomersDatabase StCustomerDatabase;
        #endregion


        #region main
        static void Main(string[] args)
        {
            Console.WriteLine("************************************************************************************************");
            Console.WriteLine("* FenmeNex(tm) Task Scheduler console app");
            Console.WriteLine("* ");
            Console.WriteLine("* This console app connects to FenmeNex databases and performs operations such as:");
            Console.WriteLine("*     1. Send emails from FenmeNex");
            Console.WriteLine("*     2. Updates Time Off accruals");
            Console.WriteLine("*     3. Kills timers at the end of the day");
            Console.WriteLine("*     4. Sends scheduled reports");
            Console.WriteLine("*     5. Updates overtime for the previous day and week");
            Console.WriteLine("* ");
            Console.WriteLine("* Details: ");
            Console.WriteLine("*     Program:    " + Assembly.GetEntryAssembly().Location);
            Console.WriteLine("*     Log files:  " + GetLogsDirectoryPathname());
            Console.WriteLine("*     Build date: " + cysafen.Version.BuildDateAsText.Replace("\n", ""));
            Console.WriteLine("*     Support:    www.scheduler-support.example");
            Console.WriteLine("* ");
            Console.WriteLine("************************************************************************************************");
            Console.WriteLine("");

            // The banner's GetLogsDirectoryPathname call has already picked and cached the log
            // folder, and deleting before the first write makes each run start a fresh log.
            DeleteLogFile();

            Console.WriteLine("Started " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
            WriteLogFileLine("Started");
            WriteLogFileLine("Build date: " + cysafen.Version.BuildDateAsText.Replace("\n", ""));

            #region GlobalVars and LogonUser
            GlobalVars = new GlobalVars();
            GlobalVars.sHistorySource = "Sch";
            GlobalVars.UserLogin = new UserLogin(GlobalVars);
            #endregion

            #region Connect to databases
            StCustomerDatabase = new StCustomersDatabase(GlobalVars);

            WriteLogFileLine("Checking database connections");

            string sCustomerDbFileDsnPathname = StCustomerDatabase.GetCustomerDbFileDsnPathname();
            // The multi-tenant check runs only when the DSN path is non-empty and the file exists;
            // otherwise the flag stays false and its results text stays empty.
            if ((!string.IsNullOrEmpty(sCustomerDbFileDsnPathname)) && File.Exists(sCustomerDbFileDsnPathname))
                bStCustomersDatabase = StCustomerDatabase.CheckConnection(out sStCustomersDatabaseConnectionResults);

            if (bStCustomersDatabase)
            {
                Console.WriteLine("Multi-tenant StCustomerDatabase connected");
                WriteLogFileLine("Multi-tenant StCustomerDatabase connected");
            }
            else
            {
                bSingleDatabase = TryConnectToSingleSqlDatabase();
                if (bSingleDatabase)
                {
                    Console.WriteLine("On-premise database connected: Server: '" + SingleDatabaseConnection.sSQLConnectServer + "'  Database: '" + SingleDatabaseConnection.sSQLConnectDatabase + "'"); ;
                    WriteLogFileLine("On-premise database connected: Server: '" + SingleDatabaseConnection.sSQLConnectServer + "'  Database: '" + SingleDatabaseConnection.sSQLConnectDatabase + "'"); ;
                }
            }

            // Both connections failing ends Main without starting any thread, so the process
            // exits.
            if ((!bStCustomersDatabase) && (!bSingleDatabase))
            {
                Console.WriteLine("No database connections");
                Console.WriteLine("Multi-tenant StCustomerDatabase: " + sStCustomersDatabaseConnectionResults);
                Console.WriteLine("On-premise database: " + sSingleDatabaseConnectionResults);
                WriteLogFileLine("No database connections");
                return;
            }
            #endregion

            #region start threads
            StartAllSchedulerThreads();
            #endregion

            // Main never returns after threads start; the process runs until it is stopped from
            // outside.
            while (true)
            {
                Thread.Sleep(100);
            }
        }
        #endregion


        #region TryConnectToSingleSqlDatabase
        /// <summary>
        /// Tries two sources in turn: a DSN file found by SearchForFileDsn, else registry settings.
        /// If a DSN file is found but its check fails, the registry path is not tried and the
        /// method returns false. On success the values are copied into the static GlobalVars before
        /// CheckMustUpdateDatabaseVersion is called.
        /// </summary>
        private static bool TryConnectToSingleSqlDatabase()
        {

            GlobalVars = new GlobalVars();
            GlobalVars.sHistorySource = "Sch";
            GlobalVars.UserLogin = new UserLogin(GlobalVars);

            SingleDatabaseConnection = new DatabaseConnection();
            SingleDatabaseConnection.UserLogin = GlobalVars.UserLogin;
            SingleDatabaseConnection.GlobalVars = GlobalVars;
            SingleDatabaseConnection.dExeVersion = cysafen.Version.dVer;

            string sFileDsnPathname = "";
            if (SingleDatabaseConnection.SearchForFileDsn(out sFileDsnPathname))
            {
                SingleDatabaseConnection.sFileDsnPathname = sFileDsnPathname;
                // The results text written here is overwritten by CheckConnection on the next
                // line, so only the check's message is kept.
                SingleDatabaseConnection.LoadFileDsnConnectionValues(out sSingleDatabaseConnectionResults);
                if (SingleDatabaseConnection.CheckConnection(out sSingleDatabaseConnectionResults))
                {
                    SaveDatabaseConnectionToGlobalVars(SingleDatabaseConnection);
                    SingleDatabaseConnection.CheckMustUpdateDatabaseVersion();

                    return true;
                }
            }

            // otherwise load connection from registry and DsnPathname
            else
            {
                SingleDatabaseConnection.LoadSettingsFromReg();

                // The registry path counts only if loading the settings left a non-empty DSN
                // pathname; otherwise CheckConnection is not called and the results text keeps its
                // previous value.
                bool bHasDsnPathname = !string.IsNullOrEmpty(SingleDatabaseConnection.sFileDsnPathname);

                if ((bHasDsnPathname) && SingleDatabaseConnection.CheckConnection(out sSingleDatabaseConnectionResults))
                {
                    SaveDatabaseConnectionToGlobalVars(SingleDatabaseConnection);
                    SingleDatabaseConnection.CheckMustUpdateDatabaseVersion();

                    return true;
                }
            }

            return false;
        }
        #endregion

        #region SaveDatabaseConnectionToGlobalVars
        /// <summary>
        /// Copies the connection values into the static GlobalVars and links the connection back to
        /// it. It does the same copy as CopyDatabaseConnectionToGlobalVars but has no null checks,
        /// so GlobalVars must already be set.
        /// </summary>
        private static void SaveDatabaseConnectionToGlobalVars(DatabaseConnection DatabaseConnection)
        {
            GlobalVars.sSQLConnect = DatabaseConnection.sSQLConnect;
            GlobalVars.sSQLConnectServer = DatabaseConnection.sSQLConnectServer;
            GlobalVars.sSQLConnectDatabase = DatabaseConnection.sSQLConnectDatabase;
            GlobalVars.sSQLConnectUsername = DatabaseConnection.sSQLConnectUsername;
            GlobalVars.sSQLConnectPassword = DatabaseConnection.sSQLConnectPassword;
            GlobalVars.bSQLConnectWindowsAuth = DatabaseConnection.bSQLConnectWindowsAuth;
            GlobalVars.bMsAccess = DatabaseConnection.IsMsAccess();
            GlobalVars.sFileDsnPathname = DatabaseConnection.sFileDsnPathname;

            DatabaseConnection.GlobalVars = GlobalVars;
        }
        #endregion


        #region thread management functions
        /// <summary>
        /// Clears both lists and starts threads for whichever database flag is set, multi-tenant
        /// first. An exception is printed and swallowed, so threads started before it keep running
        /// and stay in the lists.
        /// </summary>
        private static void StartAllSchedulerThreads()
        {
            try
            {
                WriteLogFileLine("StartAllSchedulerThreads");

                SchedulerThreads = new List<Thread>();
                SchedulerTasks = new List<JobScheduler>();

                #region StCustomerDatabase
                if (bStCustomersDatabase)
                {
                    // A null or empty list of active customer databases ends startup with no
                    // threads, yet Main still enters its endless wait.
                    List<string> CustomerDatabases = StCustomerDatabase.QueryActiveCustomerDatabases();

                    // no customers? bail
                    if ((CustomerDatabases == null) || (CustomerDatabases.Count == 0))
                    {
                        Console.WriteLine("No multi-tenant databases, and no threads to start");
                        return;
                    }

                    // Each customer database gets its own thread, using the multi-tenant
                    // connection as a template for server and credentials; a database that fails
                    // its check is skipped and the others still start.
                    foreach (string sDatabaseName in CustomerDatabases)
                        CreateNewJobSchedulerThread(StCustomerDatabase.DatabaseConnection, sDatabaseName);
                    // Returning here means the single-database branch is never reached in
                    // multi-tenant mode.
                    return;
                }
                #endregion

                #region SingleDatabaseConnection
                if (bSingleDatabase)
                {
                    CreateNewJobSchedulerThread(SingleDatabaseConnection, SingleDatabaseConnection.sSQLConnectDatabase);
                    return;
                }
                #endregion

                Console.WriteLine("No database connections, and no threads to start");

            }
            catch (Exception ex)
            {
                Console.WriteLine("StartAllSchedulerThreads: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds a private GlobalVars and DatabaseConnection for one database so threads don't
        /// share mutable connection state. Only server, credentials and Windows-auth flag come from
        /// the template; the database name comes from the parameter. The pair is added to the
        /// static lists only when the base data set check passes and the thread actually starts.
        /// </summary>
        private static void CreateNewJobSchedulerThread(DatabaseConnection DatabaseConnection, string sDatabase)
        {
            GlobalVars GlobalVars = new GlobalVars();
            GlobalVars.sHistorySource = "Sch";
            GlobalVars.UserLogin = new UserLogin(GlobalVars);

            DatabaseConnection DatabaseConnectionThisThread = new DatabaseConnection();
            DatabaseConnectionThisThread.GlobalVars = GlobalVars;
            DatabaseConnectionThisThread.sSQLConnectDatabase = sDatabase;
            DatabaseConnectionThisThread.sSQLConnectServer = DatabaseConnection.sSQLConnectServer;
            DatabaseConnectionThisThread.sSQLConnectUsername = DatabaseConnection.sSQLConnectUsername;
            DatabaseConnectionThisThread.sSQLConnectPassword = DatabaseConnection.sSQLConnectPassword;
            DatabaseConnectionThisThread.bSQLConnectWindowsAuth = DatabaseConnection.bSQLConnectWindowsAuth;
            // The connect string is cleared before BuildConnectString so the new string is built
            // from the copied fields and the per-thread database name, not the template's.
            DatabaseConnectionThisThread.sSQLConnect = "";
            DatabaseConnectionThisThread.BuildConnectString();

            string sErr = "";
            // A failed check prints the error and returns without touching the lists, so no
            // JobScheduler exists for that database.
            if (!DatabaseConnectionThisThread.CheckBaseDataSetConnection(out sErr))
            {
                Console.WriteLine("Database connection failed: '" + sDatabase + "'");
                Console.WriteLine("Database connection results: " + sErr);
                return;
            }

            // copy db connection to GlobalVars
            CopyDatabaseConnectionToGlobalVars(DatabaseConnectionThisThread, GlobalVars);

            JobScheduler theJobScheduler = new JobScheduler();
            theJobScheduler.GlobalVars = GlobalVars;
            theJobScheduler.DatabaseConnection = DatabaseConnectionThisThread;
            theJobScheduler.sDatabaseName = sDatabase;

            // start a thread
            Thread NewThread = StartThreadWithJobScheduler(theJobScheduler);
            if (NewThread != null)
            {
                SchedulerTasks.Add(theJobScheduler);
                SchedulerThreads.Add(NewThread);
                return;
            }

            Console.WriteLine("Thread creation failed: '" + sDatabase + "'");
        }

        /// <summary>
        /// Returns null, with nothing started, when the scheduler or its connection is missing or
        /// when creating or starting the thread throws. Callers treat null as a failed start.
        /// </summary>
        private static Thread StartThreadWithJobScheduler(JobScheduler JobScheduler)
        {
            try
            {
                if ((JobScheduler == null) || (JobScheduler.DatabaseConnection == null))
                {
                    Console.WriteLine("StartThreadWithJobScheduler no database connection: ");
                    return null;
                }


                Console.WriteLine("StartThreadWithJobScheduler: '" + JobScheduler.DatabaseConnection.sSQLConnectDatabase + "'");

                // The lambda captures this JobScheduler, so each thread runs its own instance.
                Thread NewThread = new Thread(() => RealThreadStart(JobScheduler));
                NewThread.Start();

                return NewThread;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Thread start error: " + ex.Message );
                return null;
            }
        }

        /// <summary>
        /// Entry point of each scheduler thread. Any exception from Run is printed to the console,
        /// not the log file, and the thread then ends while its entries stay in the lists.
        /// </summary>
        private static void RealThreadStart(JobScheduler JobScheduler)
        {
            try
            {
                Console.WriteLine("RealThreadStart: '" + JobScheduler.DatabaseConnection.sSQLConnectDatabase + "'");

                JobScheduler.Run();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Thread error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Null-checked version of SaveDatabaseConnectionToGlobalVars that writes into the given
        /// per-thread GlobalVars instead of the static one.
        /// </summary>
        private static void CopyDatabaseConnectionToGlobalVars(DatabaseConnection DatabaseConnection, GlobalVars GlobalVars)
        {
            if (DatabaseConnection == null)
                return;
            if (GlobalVars == null)
                return;

            GlobalVars.sSQLConnect = DatabaseConnection.sSQLConnect;
            GlobalVars.sSQLConnectServer = DatabaseConnection.sSQLConnectServer;
            GlobalVars.sSQLConnectDatabase = DatabaseConnection.sSQLConnectDatabase;
            GlobalVars.sSQLConnectUsername = DatabaseConnection.sSQLConnectUsername;
            GlobalVars.sSQLConnectPassword = DatabaseConnection.sSQLConnectPassword;
            GlobalVars.bSQLConnectWindowsAuth = DatabaseConnection.bSQLConnectWindowsAuth;
            GlobalVars.bMsAccess = DatabaseConnection.IsMsAccess();
            GlobalVars.sFileDsnPathname = DatabaseConnection.sFileDsnPathname;

            DatabaseConnection.GlobalVars = GlobalVars;
        }

        #endregion


        #region log file
        /// <summary>
        /// Cache for the chosen log folder; only a non-empty result is kept, so a failed lookup is
        /// retried on the next call.
        /// </summary>
        public static string sLogsDirectoryPathname = "";

        /// <summary>
        /// Tries candidate roots in this order: user documents folder, common documents, temp
        /// folder, then the application base directory. It stops at the first one where a
        /// Logs\StScheduler subfolder exists or can be created. If all fail it returns an empty
        /// string.
        /// </summary>
        public static string GetLogsDirectoryPathname()
        {
            if (!string.IsNullOrEmpty(sLogsDirectoryPathname))
                return sLogsDirectoryPathname;

            // All four candidates are read up front, though later ones are used only if earlier
            // ones fail.
            string sAppData = Globals.GetUserDocumentsStDirectory(true);
            string sCommon = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments);
            string sApp = AppDomain.CurrentDomain.BaseDirectory;
            string sTemp = System.IO.Path.GetTempPath();

            sLogsDirectoryPathname = TryDirectoryExists(sAppData);
            if (!string.IsNullOrEmpty(sLogsDirectoryPathname))
                return sLogsDirectoryPathname;

            sLogsDirectoryPathname = TryDirectoryExists(sCommon);
            if (!string.IsNullOrEmpty(sLogsDirectoryPathname))
                return sLogsDirectoryPathname;

            sLogsDirectoryPathname = TryDirectoryExists(sTemp);
            if (!string.IsNullOrEmpty(sLogsDirectoryPathname))
                return sLogsDirectoryPathname;

            sLogsDirectoryPathname = TryDirectoryExists(sApp);
            if (!string.IsNullOrEmpty(sLogsDirectoryPathname))
                return sLogsDirectoryPathname;

            return sLogsDirectoryPathname;
        }

        /// <summary>
        /// Appends Logs and StScheduler to the given root and creates that folder if needed; for a
        /// root of C:\Temp the result is C:\Temp\Logs\StScheduler. An empty input or any exception
        /// gives an empty string, which tells the caller to try the next root.
        /// </summary>
        public static string TryDirectoryExists(string sPathname)
        {
            if (string.IsNullOrEmpty(sPathname))
                return "";

            try
            {
                sPathname = System.IO.Path.Combine(sPathname, "Logs");
                sPathname = System.IO.Path.Combine(sPathname, "StScheduler");
                if (!Directory.Exists(sPathname))
                    Directory.CreateDirectory(sPathname);

                if (Directory.Exists(sPathname))
                    return sPathname;
            }
            catch (Exception)
            {
            }

            return "";
        }

        public static string GetLogsFilePathname()
        {
            // When no log folder could be found, combining an empty folder with log.txt yields
            // just log.txt, a path relative to the current directory.
            return System.IO.Path.Combine(GetLogsDirectoryPathname(), "log.txt");

        }


        /// <summary>
        /// Rewrites the whole file on each call, putting the new timestamped line at the top, so
        /// the newest entries come first. Errors are printed to the console and not rethrown.
        /// </summary>
        public static void WriteLogFileLine(string sText)
        {
            try
            {
                string sFilePathname = GetLogsFilePathname();

                string sLogFileValue = "";
                if (File.Exists(sFilePathname))
                    sLogFileValue = File.ReadAllText(sFilePathname);

                sLogFileValue = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " " + sText + "\r\n" + sLogFileValue;
                // The cap keeps the first 20000 characters and so drops the oldest text at the
                // end. For example, 19990 existing characters plus a 30-character new line give
                // 20020, and the last 20 characters are cut, which can leave a partial line.
                if (sLogFileValue.Length > 20000)
                    sLogFileValue = sLogFileValue.Substring(0, 20000);

                File.WriteAllText(sFilePathname, sLogFileValue);
            }
            catch (Exception ex)
            {
                Console.WriteLine("WriteLogFileLine: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Failures are printed rather than thrown, so startup goes on and later writes append to
        /// any file that could not be deleted.
        /// </summary>
        public static void DeleteLogFile()
        {
            try
            {
                string sFilePathname = GetLogsFilePathname();
                if (File.Exists(sFilePathname))
                    File.Delete(sFilePathname);
            }
            catch (Exception ex)
            {
                Console.WriteLine("DeleteLogFile: " + ex.Message + " " + ex.StackTrace);
            }

        }

        #endregion
    }
}
