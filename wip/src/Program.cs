using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using cysafen;
using st;
using Globals = cysafen.Globals;
using Microsoft.Win32;

namespace wip
{
    static class Program
    {
        public static GlobalVars GlobalVars = new GlobalVars();

        public static DatabaseConnection DatabaseConnection = new DatabaseConnection();

        public static string sFilename = "pt.txt";
        public static string sPathname = "";


        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // UserLogin must exist before FillUserLogin runs, because that method returns without
            // doing anything while it is null.
            GlobalVars.UserLogin = new UserLogin(GlobalVars);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Form1 theMainForm = new Form1();

            theMainForm.CheckMultipleInstances();

            // Runs before any connection attempt, so a second copy for the same user exits before
            // it can open the database dialog.
            CheckPreventMultipleInstances();

            CheckDisplayTroubleshootingMsg("Program Startup.\n\n"
                + "More troubleshooting messages to come...\n\n"
                + "(Continue holding the special keys down!)");

            CheckDisplayTroubleshootingMsg("Program version: " + wip.Version.sVer);

            if (args != null && args.Length > 0)
            {
                string sText;

                sText = (args.Length).ToString() + " startup args\r\n\r\n";

                foreach (string arg in args)
                    sText = sText + arg + "\r\n";

                CheckDisplayTroubleshootingMsg(sText);
            }
            else
            {
                CheckDisplayTroubleshootingMsg("No startup args");
            }

            // Check connection string in args
            if (!CheckDatabaseConnectionString(args))
            {
                // A connection string from the command line wins. Registry settings are tried only
                // when none is given or none of them connects.
                LoadAndCheckConnection();
            }

            // Update properties until a successful connection
            if (!CanConnectToSt())
            {
                // Last chance to fix the settings by hand. If the connection still fails after the
                // dialog, Main returns and the main form never opens.
                DatabaseForm d = new DatabaseForm() { DatabaseConnection = DatabaseConnection };
                d.ShowDialog();

                if (!CanConnectToSt())
                    return;
            }

            // Make a copy of Connection to store in global vars
            GlobalVars.sSQLConnect = DatabaseConnection.sSQLConnect;

            // Copied only after a connection has been proven, so GlobalVars never holds a string
            // that failed the check.
            GlobalVars.bMsAccess = DatabaseConnection.IsMsAccess();

            CheckDisplayTroubleshootingMsg("Fill UserLogin");
            // Needs the working connection, because the first admin user is read from the
            // database.
            FillUserLogin();


            // Get main form running
            CheckDisplayTroubleshootingMsg("Open the main window");

            // When copies are launched, this process only acts as a launcher. It returns before
            // the process info is saved and before the main form runs.
            if (CheckRunMultipleInstances(args))
            {
                return;
            }

            // Saved just before Application.Run, so the registry describes the process that
            // actually shows the window.
            SaveProcessInfoToReg();

            Application.Run(theMainForm);
        }


        public static bool LoadAndCheckConnection()
        {
            CheckDisplayTroubleshootingMsg("Load from DatabaseConnection");
            // Replaces the object, so a connection string that came from the arguments is dropped
            // here.
            DatabaseConnection = new DatabaseConnection();
            
            // Open current stored connection, or find an existing one
            DatabaseConnection.LoadSettingsFromReg();

            CheckDisplayTroubleshootingMsg("Check database connection");
            CheckDatabaseConnection();

            // Connect failed, load settings again.
            if (!DatabaseConnection.bConnectionSuccess)
                DatabaseConnection.LoadSettingsFromReg();

            // A failed check reloads the registry settings before the caller opens the database
            // dialog.
            return DatabaseConnection.bConnectionSuccess;
        }


        /// <summary>
        /// Returns false without testing the connection when the DSN lookup fails. The error text
        /// is discarded either way.
        /// </summary>
        public static bool CheckDatabaseConnection()
        {
            string sErrorMsg = "";

            // True if DSN lookup has values
            if (!DatabaseConnection.LoadFileDsnConnectionValues(out sErrorMsg))
                return false;

            // Test opening connection
            DatabaseConnection.CheckConnection(out sErrorMsg);
            return DatabaseConnection.bConnectionSuccess;
        }


        /// <summary>
        /// Tests whatever sSQLConnect currently holds. The error message is discarded, and only
        /// bConnectionSuccess is reported.
        /// </summary>
        public static bool CanConnectToSt()
        {
            string sErrorMsg = "";

            DatabaseConnection.CheckConnection(out sErrorMsg);
            return DatabaseConnection.bConnectionSuccess;
        }


        public static void FillUserLogin()
        {
            // Check in case called too early
            if (GlobalVars == null)
                return;

            if (GlobalVars.UserLogin == null)
                return;

            UserSet users = new UserSet(GlobalVars);

            // Get first admin user
            users.QueryFirstAdminUserId();

            users.FillUserLoginFromUserSet(users, ref GlobalVars.UserLogin);
        }


        public static void CheckDisplayTroubleshootingMsg(string sMsg)
        {
            // Messages appear only while both Shift and Ctrl are held down. Otherwise every call
            // does nothing.
            if (Globals.ShiftKeyDown() && Globals.ControlKeyDown())
                MessageBox.Show(sMsg);
        }


        // See if passed in a connection string from a calling program.
        // This method allows us to be a separate exe, while using its connection string.
        private static bool CheckDatabaseConnectionString(string[] args)
        {
            // The first connectionstring argument that actually connects is used. A failing one
            // still stays in sSQLConnect.
            for (int i = 0; i < args.Length; i++)
            {
                string sArg = args[i];

                // Pick out connectionstring arg
                if (sArg.IndexOf("connectionstring") >= 0)
                {
                    // Clean up connection string, in case didn't type in properly
                    sArg = sArg.Replace("connectionstring", "");
                    // Leading '-', '/' and ':' are removed, while any inside the value itself are kept.
                    // For example, "-connectionstring Data Source=x" becomes "Data Source=x".
                    sArg = sArg.TrimStart('-', '/', ':', ' ');
                    sArg = sArg.Trim();

                    // The match is case-sensitive, and an argument that is empty after cleanup is
                    // skipped.
                    if (!string.IsNullOrEmpty(sArg))
                    {
                        DatabaseConnection.sSQLConnect = sArg;
                        CheckDisplayTroubleshootingMsg("Startup argument connection string:\n\n" + DatabaseConnection.sSQLConnect);

                        if (CanConnectToSt())
                            return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Exits this copy when another copy of the same executable is already running under the
        /// same user. The registry setting must be true.
        /// </summary>
        public static void CheckPreventMultipleInstances()
        {
            CheckDisplayTroubleshootingMsg("Check prevent multiple instances");

            bool bTerminalServerSession = SystemInformation.TerminalServerSession;

            // If disabled, do not prevent multiple instances
            if (!Globals.StringToBool(Globals.GetRegKey("FenmeNex\\WIP-Standalone",
                "Prevent multiple instances")))
            {
                CheckDisplayTroubleshootingMsg("Check prevent multiple instances: Registry setting is False");
                return;
            }

            // Matches by the entry assembly's file name, so a renamed executable is not counted as
            // a copy.
            Process[] arrProcesses = Process.GetProcessesByName(
                Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location));

            if (arrProcesses == null)
                return;

            // Only one process is running, that's us, so continue
            if (arrProcesses.Length == 1)
                return;

            CheckDisplayTroubleshootingMsg("Check prevent multiple instances: Found multiple apps");

            Process proc_this = Process.GetCurrentProcess();

            if (proc_this == null)
                return;

            int nThisProcessId = proc_this.Id;

            if (nThisProcessId == 0)
                return;

            string sThisProcessUser = Globals.GetProcessUser(proc_this);

            CheckDisplayTroubleshootingMsg("Check prevent multiple instances: This process id: "
                + nThisProcessId.ToString());

            CheckDisplayTroubleshootingMsg("Check prevent multiple instances: This process user: "
                + sThisProcessUser);

            Process proc_prev = null;

            // Find previous process that belongs to the same user
            foreach (Process proc in arrProcesses)
            {
                if (proc.Id != nThisProcessId)
                {
                    // Same user?
                    string sProcessUser = Globals.GetProcessUser(proc);

                    // The user name comparison ignores case. Copies run by different users do not
                    // stop each other.
                    if (String.Compare(sThisProcessUser, sProcessUser, true) == 0)
                    {
                        proc_prev = proc;
                        break;
                    }
                }
            }

            if (proc_prev != null && proc_prev != proc_this)
            {
                CheckDisplayTroubleshootingMsg("Check prevent multiple instances: Bring previous process to front");

                Globals.BringProcessToFront(proc_prev);

                CheckDisplayTroubleshootingMsg("Check prevent multiple instances: End this process");

                // Ends this process after the other copy has been brought to the front.
                Globals.ExitApp("");
            }
        }


        /// <summary>
        /// Returns true only when copies were launched, which tells Main to stop. It does nothing
        /// while the single-instance setting is on.
        /// </summary>
        private static bool CheckRunMultipleInstances(string[] args)
        {
            // If single instance setting on, don't launch multiple instances
            if (Globals.StringToBool(Globals.GetRegKey("FenmeNex\\WIP-Standalone",
                "Prevent multiple instances")))
            {
                return false;
            }

            for (int i = 0; i < args.Length; i++)
            {
                // The argument is lowercased, so "/MultipleInstances:3" cleans to "3" and launches
                // three copies.
                string sArg = args[i].ToLower();

                // Pick out multipleinstances arg
                if (sArg.IndexOf("multipleinstances") >= 0)
                {
                    // Clean up argument, in case didn't type in properly
                    sArg = sArg.Replace("multipleinstances", "");
                    sArg = sArg.Replace("-", "");
                    sArg = sArg.Replace("/", "");
                    sArg = sArg.Replace(":", "");

                    int nInstances = Globals.StringToLong(sArg);

                    // A count of zero or less leaves the argument ignored.
                    if (nInstances > 0)
                    {
                        LaunchMultipleInstances(nInstances);
                        return true;
                    }
                }
            }

            return false;
        }


        private static void LaunchMultipleInstances(int nInstances)
        {
            string sPath = System.IO.Path.GetFullPath(
                System.Reflection.Assembly.GetEntryAssembly().Location);

            if (sPath == null || sPath.Length == 0)
            {
                MessageBox.Show("Could not locate pathname to program");
                return;
            }

            for (int i = 0; i < nInstances; i++)
            {
                System.Diagnostics.Process.Start(sPath);
                // The copies are started without arguments, so they never relaunch and they read
                // their connection from the registry. There is a one-second gap between starts.
                System.Threading.Thread.Sleep(1000);
            }
        }


        /// <summary>
        /// Uses the same registry key that holds the single-instance setting.
        /// </summary>
        private static void SaveProcessInfoToReg()
        {
            // Save pathname and directory
            string sPathname = Application.ExecutablePath;
            string sDir = AppDomain.CurrentDomain.BaseDirectory;

            // Save process ID and name
            Process thisProcess = Process.GetCurrentProcess();

            int nProcessId = thisProcess.Id;
            string sProcessName = thisProcess.ProcessName;

            Globals.SetRegKey("FenmeNex\\WIP-Standalone", 
                "Pathname", sPathname);

            Globals.SetRegKey("FenmeNex\\WIP-Standalone", 
                "Directory", sDir);

            Globals.SetRegKey("FenmeNex\\WIP-Standalone", 
                "Version", Version.sVer);

            Globals.SetRegKey("FenmeNex\\WIP-Standalone", 
                "Process Name", sProcessName);

            Globals.SetRegKey("FenmeNex\\WIP-Standalone", 
                "Process Id", nProcessId.ToString());

        }

        private static void DeleteResultsFile()
        {
            try
            {
                // File.Delete does not throw when the file is missing. Other failures are written
                // to the log instead of ending the program.
                System.IO.File.Delete(sPathname);
            }
            catch (Exception ex)
            {
                WriteLineText("Failed to delete log file:\n    " + ex.Message + "\n    " + sPathname);
            }
        }


        /// <summary>
        /// Builds My Documents\FenmeNex\import\log.txt, creating the folders as needed.
        /// </summary>
        public static void SetResultsPathname()
        {
            try
            {
                // Start with current user's "My Documents" folder
                sPathname = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                sPathname = System.IO.Path.Combine(sPathname, "FenmeNex");

                sPathname = Path.Combine(sPathname, "import");

                // Make sure the directory exists before writing to a file in it
                System.IO.Directory.CreateDirectory(sPathname);


                // Clean up filename first: Replace illegal characters with '-'
                string sCleanFilename = "log";
                sCleanFilename = sCleanFilename.ToLower();
                string sBadChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
                int i;
                for (i = 0; i < sBadChars.Length; i++)
                {
                    char c = sBadChars[i];
                    sCleanFilename = sCleanFilename.Replace(c.ToString(), "-");
                }

                // Collapse repeated '-'
                sCleanFilename = sCleanFilename.Replace("--", "-");
                sCleanFilename = sCleanFilename.Replace("--", "-");
 
                sCleanFilename = System.IO.Path.ChangeExtension(sCleanFilename, ".txt");
                sFilename = sCleanFilename;

                sPathname = System.IO.Path.Combine(sPathname, sFilename);

                // The old log is deleted, so each run starts a fresh file.
                DeleteResultsFile();
            }
            catch (Exception e)
            {
                WriteLineText("Problem with log file:\n    " + e.Message + "\n    " + sPathname);

                Console.WriteLine("Problem with path: " + sPathname);
                Console.WriteLine(e.Message);
                
                // Clear it so don't keep trying to write
                sPathname = "";
            }
        }

        /// <summary>
        /// Prefixes the local date and time and ends the line with CRLF.
        /// </summary>
        public static void WriteLineText(string sText)
        {
            WriteText(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " "
                + sText + "\r\n");
        }

        public static void WriteText(string sText)
        {
            // Create pathname to our results file, if needed
            if (sPathname == null || sPathname.Length == 0)
            {
                // The path is set lazily, on the first write of the run.
                SetResultsPathname();
            }

            // If no pathname, just write text to console (for troubleshooting)
            if (sPathname == null || sPathname.Length == 0)
            {
                Console.WriteLine("No results file pathname");
                return;
            }

            // Use this to open a file and write to it
            StreamWriter sw;

            // This actually writes to the console.  It works like this, store the current
            // "out" stream (Console's output), and then create a new stream to our file, and
            // keep swapping them back and forth, to write to either file or console.  We
            // always leave it set to write to console.  But that lets us use the same Console.Write()
            // method to write to our file.
            TextWriter OldWriter = Console.Out;

            try
            {
                // Opens the file in append mode. If it cannot be opened, the text is lost and only
                // the console gets a notice.
                sw = new StreamWriter(sPathname, true);
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot open " + sPathname + " for writing");
                Console.WriteLine(e.Message);
                return;
            }

            // Change output stream to go to our file...
            Console.SetOut(sw);

            // and this will really be writing to the results file...
            Console.Write(sText);

            // set it back to Console's output
            Console.SetOut(OldWriter);

            // Console.Out has already been restored, so closing the file writer leaves console
            // output working.
            sw.Close();
        }
    }
}
