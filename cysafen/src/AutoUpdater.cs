/*
 * Checks a web server for a newer release, records what it finds in the registry, and downloads
 * the named installer into the user's installer folder. Callers start a check with
 * CheckForUpdatesNow or CheckForUpdatesOnPeriodicSchedule. Both reload settings from the Updates
 * registry key and, unless Enabled is 2, run a BackgroundWorker. Its DoWork downloads the update
 * text, parses its tagged lines, fetches the installer and writes every field back to the
 * registry. The public fields are the state shared between those steps, so each step reads what
 * the one before it left. NewUpdateIsAvailable later reads the saved result back.
 */
using System;
using System.Linq;
using System.IO;
using System.Net;
using System.ComponentModel;

namespace cysafen
{
    public class AutoUpdater
    {        
        /// <summary>
        /// Read from the registry value Enabled; throughout the class a value of 2 stops scheduled
        /// and immediate checks and makes NewUpdateIsAvailable report false.
        /// </summary>
        public int nCheckUpdates                        = 1;

        /// <summary>
        /// Local date and time text of the last attempt, stamped when a download starts whether or
        /// not it succeeds, and parsed back by GetLastCheck.
        /// </summary>
        public string sLastUpdateCheck                  = "";
        public string sLatestUpdateVersion              = "";

        /// <summary>
        /// True only when the downloaded text held a non-empty value for all four tags.
        /// </summary>
        public bool bValidUpdateFile                    = false;

        /// <summary>
        /// Numeric forms used only for the newer-than comparison; both are reset to 0 at the start
        /// of every parse.
        /// </summary>
        public double dLatestUpdateVersion              = 0;
        public double dExeVersion                       = 0;

        public int iLatestMajorUpdateVersion            = 0;

        public bool bHasUpdate                          = false;

        public string sUpdateName                       = "";
        public string sUpdateEnhancements               = "";

        /// <summary>
        /// Months added to the last check to get the next scheduled one; GetNextScheduledCheck
        /// treats values of 0 or less as 1.
        /// </summary>
        public int nCheckUpdateMonths                   = 1;

        /// <summary>
        /// Message and stack trace of the last failed update-text download, empty after a
        /// successful one.
        /// </summary>
        public string sDownloadError                    = "";

        public string sUpdateFilename                   = "";
        /// <summary>
        /// Raw text returned by the server; ParseUpdateFileContentsByTag searches this field
        /// directly.
        /// </summary>
        public string sUpdateFileContents               = "";

        public string sUpdateInstallerFile              = "";
        /// <summary>
        /// Full local path of the downloaded installer, cleared to empty whenever the download is
        /// refused or fails.
        /// </summary>
        public string sLocalInstallerPathname           = "";

        public bool bLocalInstallerDownloaded           = false;

        public bool bHasUpdateFileContents              = false;
        public bool bHasLatestUpdateVersion             = false;
        public bool bHasUpdateName                      = false;
        public bool bHasUpdateEnhancements              = false;
        public bool bHasUpdateInstallerFile             = false;

        /// <summary>
        /// Created once by SetupBackgroundWorker; its DoWork runs the whole check off the calling
        /// thread.
        /// </summary>
        public BackgroundWorker CheckUpdatesBackgroundWorker;

        /// <summary>
        /// Labels searched for in the server text; matching ignores case, and each value runs to
        /// the end of its line.
        /// </summary>
        public const string TAG_LATEST_VERSION          = "Latest version:";
        public const string TAG_UPDATENAME              = "Update name:";
        public const string TAG_ENHANCEMENTS            = "Enhancements:";
        public const string TAG_INSTALLER               = "Installer:";

        public void SetupBackgroundWorker()
        {
            // Keeps repeated calls from creating a second worker or attaching the handlers twice.
            if (CheckUpdatesBackgroundWorker != null) return;

            CheckUpdatesBackgroundWorker = new BackgroundWorker();
            CheckUpdatesBackgroundWorker.WorkerReportsProgress = true;
            CheckUpdatesBackgroundWorker.WorkerSupportsCancellation = true;
            CheckUpdatesBackgroundWorker.DoWork += new DoWorkEventHandler(CheckUpdatesBackgroundWorker_DoWork);
            CheckUpdatesBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(CheckUpdatesBackgroundWorker_ProgressChanged);
            CheckUpdatesBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CheckUpdatesBackgroundWorker_RunWorkerCompleted);
        }       
        /// <summary>
        /// Runs a check at once, ignoring the schedule. RunWorkerAsync throws
        /// InvalidOperationException while the worker is still busy, so a second check must not be
        /// started before the first one finishes.
        /// </summary>
        public void CheckForUpdatesNow()
        {
            SetupBackgroundWorker();

            //need to load this info because config form won't be visible when operating in background
            LoadUpdateInfoFromReg();

            // The settings just loaded may turn checking off, and then nothing is downloaded.
            if (nCheckUpdates == 2) return;

            CheckUpdatesBackgroundWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Runs a check only once the next scheduled time has arrived.
        /// </summary>
        public void CheckForUpdatesOnPeriodicSchedule()
        {
            //Loading everything on purpose
            nCheckUpdates = Globals.StringToLong(Globals.GetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "Enabled"));                       
            sLastUpdateCheck = Globals.GetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "LastCheck");
            
            DateTime dt = GetNextScheduledCheck();

            if (nCheckUpdates == 2) return;
            // GetNextScheduledCheck returns a year-1 default for no schedule. With no recorded
            // last check it returns the current time, which is not later than DateTime.Now a
            // moment afterwards, so a first check runs at once.
            if (dt.Year < 1970) return;
            if (dt > DateTime.Now) return;

            CheckForUpdatesNow();
        }
        /// <summary>
        /// Loads every saved field, including the results of the last parse, so a check run without
        /// the configuration form still starts from stored values. The value names match those
        /// written by SaveUpdateInfoToReg.
        /// </summary>
        private void LoadUpdateInfoFromReg()
        {
            //Loading everything on purpose
            nCheckUpdates = Globals.StringToLong(Globals.GetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "Enabled"));
            sLastUpdateCheck = Globals.GetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "LastCheck");
            sLatestUpdateVersion = Globals.GetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "LatestVersion");
            sUpdateName = Globals.GetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "UpdateName");
            sUpdateEnhancements = Globals.GetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "Enhancements");
            nCheckUpdateMonths = Globals.StringToLong(Globals.GetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "CheckMonths"));
            bHasUpdate = Globals.StringToBool(Globals.GetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "Updates"));
            sUpdateFileContents = Globals.GetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "Contents");
            sUpdateInstallerFile = Globals.GetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "Installer");
            sLocalInstallerPathname = Globals.GetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "LocalInstallPathname");
            bLocalInstallerDownloaded = Globals.StringToBool(Globals.GetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "LocalInstallDownloaded"));

            // Not stored itself; derived from whether saved contents exist.
            bHasUpdateFileContents = !string.IsNullOrEmpty(sUpdateFileContents);
        }
        /// <summary>
        /// Writes the shared fields back under the same value names, with booleans as "1" or "0".
        /// Fields that a failed download or parse did not overwrite, such as the version, name and
        /// installer text, are written with whatever values they still hold.
        /// </summary>
        private void SaveUpdateInfoToReg()
        {
            Globals.SetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "Enabled", nCheckUpdates.ToString());
            Globals.SetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "LastCheck", sLastUpdateCheck);
            Globals.SetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "LatestVersion", sLatestUpdateVersion);
            Globals.SetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "UpdateName", sUpdateName);
            Globals.SetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "Enhancements", sUpdateEnhancements);
            Globals.SetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "CheckMonths", nCheckUpdateMonths.ToString());
            Globals.SetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "Updates", bHasUpdate ? "1" : "0");
            Globals.SetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "Contents", sUpdateFileContents);
            Globals.SetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "Installer", sUpdateInstallerFile);
            Globals.SetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "LocalInstallPathname", sLocalInstallerPathname);
            Globals.SetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "LocalInstallDownloaded", bLocalInstallerDownloaded ? "1" : "0");
        }

        /// <summary>
        /// Returns the parsed last-check time, or a default DateTime in year 1 when the stored text
        /// is missing or not a valid date; callers test Year &lt; 1970 to detect that case.
        /// </summary>
        public DateTime GetLastCheck()
        {
            //Loading everything on purpose
            nCheckUpdates = Globals.StringToLong(Globals.GetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "Enabled"));
            sLastUpdateCheck = Globals.GetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "LastCheck");

            if (Globals.IsValidDate(sLastUpdateCheck))
            {
                DateTime dt = Globals.StringToDateTime(sLastUpdateCheck);
                return dt;
            }
            return new DateTime();
        }
        public DateTime GetNextScheduledCheck()
        {
            //Loading everything on purpose
            nCheckUpdates = Globals.StringToLong(Globals.GetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "Enabled"));
            sLastUpdateCheck = Globals.GetRegKey("SOFTWARE\\Renvotix\\FenmeNex\\Updates", "LastCheck");
            
            // When checking is off, the year-1 default makes callers treat it as no scheduled
            // check.
            if (nCheckUpdates == 2) return new DateTime();

            DateTime dt = GetLastCheck();
            // No valid last check means a check is due now.
            if (dt.Year < 1970) return DateTime.Now;

            // nCheckUpdateMonths is not reread here, so it holds whatever was last loaded or set,
            // 1 by default. For example, a last check 20 days ago with 1 month gives a time about
            // 10 days ahead, and a stored 0 is raised to 1 before adding.
            if (nCheckUpdateMonths <= 0) nCheckUpdateMonths = 1;
            dt = dt.AddMonths(nCheckUpdateMonths);
            return dt;
        }
        /// <summary>
        /// Reports the saved result of the last parse without contacting the server; when checking
        /// is off it returns false.
        /// </summary>
        public bool NewUpdateIsAvailable()
        {
            LoadUpdateInfoFromReg();

            if (nCheckUpdates == 2) return false;
            return bHasUpdate;
        }

        /// <summary>
        /// Order matters here. The parse reads the downloaded text, the installer download needs
        /// the valid-file flag and installer name that the parse sets, and the registry write saves
        /// all of it last. Both download steps catch their own exceptions, so a failed request does
        /// not stop the later steps.
        /// </summary>
        private void CheckUpdatesBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            DownloadUpdatesFileFromServer();
            ParseUpdateFileContents();
            DownloadInstallerFileFromServer();
            SaveUpdateInfoToReg();
        }
        /// <summary>
        /// Both handlers are empty, so progress and completion are not reported back to the caller.
        /// </summary>
        private void CheckUpdatesBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }
        private void CheckUpdatesBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Clears all previous results first, so a failed download leaves empty contents, which
        /// ParseUpdateFileContents treats as no update. The last-check time is set before the
        /// request, so a failed attempt also counts toward the schedule once saved.
        /// </summary>
        public void DownloadUpdatesFileFromServer()
        {
            bValidUpdateFile = false;
            bHasUpdateFileContents = false;
            sUpdateFileContents = "";
            sDownloadError = "";
            sLastUpdateCheck = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();

            try
            {
                sUpdateFilename = "https://www.product-updates.example";            
                sUpdateFilename += "/productupdates/checkupdatesversion";
                // The server file name includes the running major version, so each major release
                // reads its own update file.
                sUpdateFilename += Version.MajorVersion.ToString();
                sUpdateFilename += ".html";

                using (var client = new WebClient())
                {
                    sUpdateFileContents = client.DownloadString(sUpdateFilename);
                    bHasUpdateFileContents = !string.IsNullOrEmpty(sUpdateFileContents);
                }
            }
            catch (Exception ex)
            {
                // Any network or HTTP failure ends here, and the contents stay empty.
                sDownloadError = ex.Message + "\r\n\r\n" + ex.StackTrace;
            }
        }
        /// <summary>
        /// All flags are reset first, so empty contents leave bHasUpdate false; the four string
        /// fields are overwritten only when contents exist.
        /// </summary>
        public void ParseUpdateFileContents()
        {
            //note: we save everything to the registry because the config form may not be visible when we run in background            
            
            bHasUpdate = false;
            bValidUpdateFile = false;
            bHasUpdateFileContents = !string.IsNullOrEmpty(sUpdateFileContents);
            bHasLatestUpdateVersion = false;
            bHasUpdateName = false;
            bHasUpdateEnhancements = false;
            bHasUpdateInstallerFile = false;

            dLatestUpdateVersion = 0;
            dExeVersion = 0;

            if (!bHasUpdateFileContents) return;

            //sample file contents from server:
            //Latest version: 8.05
            //Update name: Pay Events
            //Enhancements: Added Pay Events; this Includes the Ability to track 403f Plan Contributions
            //Installer: stinstall.20200506.1753.exe

            //parse each individual value
            sLatestUpdateVersion = ParseUpdateFileContentsByTag(TAG_LATEST_VERSION);
            sUpdateName = ParseUpdateFileContentsByTag(TAG_UPDATENAME);
            sUpdateEnhancements = ParseUpdateFileContentsByTag(TAG_ENHANCEMENTS);
            sUpdateInstallerFile = ParseUpdateFileContentsByTag(TAG_INSTALLER);

            //validate each value
            bHasLatestUpdateVersion = !string.IsNullOrEmpty(sLatestUpdateVersion);
            bHasUpdateName = !string.IsNullOrEmpty(sUpdateName);
            bHasUpdateEnhancements = !string.IsNullOrEmpty(sUpdateEnhancements);
            bHasUpdateInstallerFile = !string.IsNullOrEmpty(sUpdateInstallerFile);

            //validate the file (success if we find each tag)
            bValidUpdateFile = bHasLatestUpdateVersion && bHasUpdateName && bHasUpdateEnhancements && bHasUpdateInstallerFile;
            
            // An update is offered only when all four tags were found and the server version is
            // numerically greater than the running one.
            if (bValidUpdateFile)
            {
                //sample values:
                //sLatestUpdateVersion: "8.05"
                //sUpdateName: "Pay Events"
                //sUpdateEnhancements: "Added Pay Events; this Includes the Ability to track 403f Plan Contributions"
                //sUpdateInstallerFile: "stinstall.20200506.1753.exe"
                                
                dLatestUpdateVersion = Globals.StringToDouble(sLatestUpdateVersion);
                dExeVersion = Version.dVer; //example values: ExeVersion = "8.04"

                // Versions are compared as doubles, so "8.10" becomes 8.1 and still beats 8.09,
                // while "8.1" and "8.10" count as equal.
                bool b = (dLatestUpdateVersion > dExeVersion);

                //sample: 8.05 > 8.04 -OR- 9.00 > 8.04
                bHasUpdate = b;
            }
        }
        /// <summary>
        /// Finds the first case-insensitive match of the tag and returns the text after it, up to
        /// the next carriage return or line feed or the end of the contents, trimmed. Example:
        /// contents "Latest version: 8.05\r\nUpdate name: X" with the 15-character tag "Latest
        /// version:" give i1 = 15 and i2 = 20 at the \r. Substring(15, 5) trimmed is then "8.05". A
        /// missing tag or any exception returns an empty string.
        /// </summary>
        private string ParseUpdateFileContentsByTag(string sTag)
        {
            //example inputs and outputs:
            // sTag: "Latest version:"
            // sCon: "Latest version: 8.04 Update name: Pay Events Enhancements: Added Pay Events; this Includes the Ability to track 403f Plan Contributions Installer: stinstall.20200506.1753.exe"
            // Output: "8.04"
            //-------
            // sTag: "Update name:"
            // sCon: "Update name: Pay Events Enhancements: Added Pay Events; this Includes the Ability to track 403f Plan Contributions Installer: stinstall.20200506.1753.exe"
            // Output: "Pay Events"
            //-------
            // sTag: "Enhancements:"
            // sCon: "Enhancements: Improvement latest update functionality Installer: stinstall.21350510.1242.exe"
            // Output: "Improvement latest update functionality"

            try
            {
                //note: I could use .EndsWith in each section, but I need a consistent stop pattern
                //Go ahead and look for a carriage return or line feed character
                
                int i1 = sUpdateFileContents.ToLower().IndexOf(sTag.ToLower());
                
                if (i1 >= 0)
                {   
                    i1 += sTag.Length;
                    int i2 = sUpdateFileContents.IndexOfAny("\r\n".ToCharArray(), i1);
                    // A last line with no line break runs to the end of the text.
                    if (i2 < 0) i2 = sUpdateFileContents.Length;
                    string s = sUpdateFileContents.Substring(i1, i2 - i1).Trim();
                    return s;
                }
            }
            catch(Exception e)
            {
                string s = e.Message + "\r\n\r\n" + e.StackTrace;
        
            }
            return "";
        }
        
        /// <summary>
        /// Joins the installer folder with the file name taken from the server text;
        /// DownloadInstallerFileFromServer checks the result with IsPathInsideFolder before using
        /// it.
        /// </summary>
        private void BuildLocalInstallerPathname()
        {
            //C:\Users\Utility\Documents\ST2022 FenmeNex\Installer
            sLocalInstallerPathname = Globals.GetUserDocumentsStInstallerDirectory();

            //C:\Users\Utility\Documents\ST2022 FenmeNex\Installer\stinstall.V1.0.8.2022.05.27.12.48.exe
            sLocalInstallerPathname = Path.Combine(sLocalInstallerPathname, sUpdateInstallerFile);
        }
        /// <summary>
        /// Resolves both paths to full form and tests for a prefix, ignoring case. The added
        /// trailing separator stops the folder C:\X\Installer from matching C:\X\Installer2\a.exe.
        /// A name such as ..\a.exe resolves outside the folder and fails. An empty folder stands
        /// for the current directory.
        /// </summary>
        private static bool IsPathInsideFolder(string sFolder, string sPathname)
        {
            string sBase = Path.GetFullPath(string.IsNullOrEmpty(sFolder) ? "." : sFolder);
            if (!sBase.EndsWith(Path.DirectorySeparatorChar.ToString())) sBase += Path.DirectorySeparatorChar;
            string sFull = Path.GetFullPath(sPathname);
            return sFull.StartsWith(sBase, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Removes any earlier copy so that File.Exists after the download reflects only this
        /// download.
        /// </summary>
        private void DeleteLocalInstallerFile()
        {
            //first, delete the local installer file so we get a clean version of what we think we have
            if (File.Exists(sLocalInstallerPathname))
            {
                File.Delete(sLocalInstallerPathname);
            }
        }
        /// <summary>
        /// Runs only after a valid parse. Any refusal or failure leaves bLocalInstallerDownloaded
        /// false and the path empty, and those values are what get saved.
        /// </summary>
        private void DownloadInstallerFileFromServer()
        {
            bLocalInstallerDownloaded = false;
            if (!bValidUpdateFile) return;
            if (!bHasUpdateFileContents) return;
            if (string.IsNullOrEmpty(sUpdateInstallerFile)) return;

            try
            {
                BuildLocalInstallerPathname();
                // A name that resolves outside the installer folder is refused before anything is
                // deleted or written.
                if (!IsPathInsideFolder(Globals.GetUserDocumentsStInstallerDirectory(), sLocalInstallerPathname))
                {
                    sLocalInstallerPathname = "";
                    return;
                }
                DeleteLocalInstallerFile();                

                string sURL = "https://www.product-updates.example";                
                sURL += "/download/";
                // The installer name from the server text is appended to the download path
                // unchanged.
                sURL += sUpdateInstallerFile;
                
                using (var client = new WebClient())
                {
                    //save to C:\Users\Utility\Documents\ST2022 FenmeNex\Installer\stinstall.V1.0.8.2022.05.27.12.48.exe
                    client.DownloadFile(sURL, sLocalInstallerPathname);
                }

                // Success is judged by the file existing after DownloadFile returns.
                bLocalInstallerDownloaded = File.Exists(sLocalInstallerPathname);
                if (!bLocalInstallerDownloaded) sLocalInstallerPathname = "";
            }
            catch(Exception e)
            {
                string s = e.Message + "\r\n\r\n" + e.StackTrace;
                sLocalInstallerPathname = "";
            }
        }
    }
}
