/*
 * Holds the connection settings for one database, either SQL Server or a Microsoft Access file,
 * and turns them into an OLE DB connection string that is tested by opening and closing a
 * connection. Settings come from an ODBC file DSN: LoadSettingsFromReg finds the DSN path from the
 * registry or a folder search, LoadFileDsnConnectionValues copies its [ODBC] keys into the public
 * fields, and CheckConnection builds the string and sets bConnectionSuccess, which
 * CheckMustUpdateDatabaseVersion requires. The database type is never stored; it is inferred from
 * which fields are filled, and SQL Server is tested before Access everywhere. All state lives in
 * shared public fields that many methods overwrite, so the order of calls decides which values a
 * later build or write sees.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;

namespace cysafen
{
    /// <summary>
    /// Callers configure an instance by setting or loading its public fields and then calling the
    /// check methods; no method takes the settings as arguments.
    /// </summary>
    public class DatabaseConnection
    {
        /// <summary>
        /// Passed to BaseDataSet and VersionSet when a query is needed, and receives the
        /// server-level connect string in CheckCreateSqlDatabase.
        /// </summary>
        public GlobalVars GlobalVars;

        /// <summary>
        /// The final OLE DB connection string, rebuilt from scratch by each Build method and opened
        /// by CheckBaseDataSetConnection.
        /// </summary>
        public string sSQLConnect = "";

        public string sSQLConnectServer = "";

        public string sSQLConnectDatabase = "";

        public string sSQLConnectUsername = "";

        public string sSQLConnectPassword = "";

        /// <summary>
        /// Chooses between the integrated-security template and the user ID/password template, and
        /// decides whether a PWD key is written to a DSN.
        /// </summary>
        public bool bSQLConnectWindowsAuth = true;

        /// <summary>
        /// When non-empty this replaces the chosen template, but the @ placeholders are still
        /// substituted afterwards, so a custom string may use them.
        /// </summary>
        public string sSQLCustomConnect = "";

        /// <summary>
        /// Path of the Access database file; any non-empty value makes IsMsAccess true.
        /// </summary>
        public string sDBQ = "";

        public string sFileDsnPathname = "";

        public string sFileDsnShortPath = "";

        /// <summary>
        /// Holds the DSN file name without its extension, e.g. "Main SQL" for a DSN at
        /// "C:\Data\Main SQL.dsn"; LoadSettingsFromReg turns it back into "Main SQL.dsn" to look
        /// for the file.
        /// </summary>
        public string sDataSource = "";

        /// <summary>
        /// Last status text for display; CheckBaseDataSetConnection sets it to a generic failure
        /// first and only replaces it on success, so after an exception it keeps that generic text
        /// while the detail goes to sResults and sConnectionError.
        /// </summary>
        public string sConnectionResults = "";

        public string sConnectionError = "";

        public string sConnectionWarning = "";

        public string sAdditionalConnectionErrorMsg = "";

        /// <summary>
        /// Read from the DSN's CREDENTIALSTYPE key; the value "SQL" in any letter case forces
        /// IsSqlServer true even when server or database is empty.
        /// </summary>
        public string sCredentialsType = "";


        public bool bConnectionSuccess;

        /// <summary>
        /// True once a DSN file has been found or written; SaveSettingsToReg stores the path only
        /// while this is set.
        /// </summary>
        public bool bFileDsnCredentials;

        /// <summary>
        /// Selects the Jet 4.0 template instead of the ACE 12.0 one; CheckConnection flips it when
        /// an Access open fails, and the flipped value stays for later builds.
        /// </summary>
        public bool bUseMsAccessV4String;

        /// <summary>
        /// Templates with @ placeholders replaced by string substitution in the Build methods; the
        /// values are inserted as they are, with no quoting.
        /// </summary>
        public static string sSqlServerConnectWindowsAuth = "Provider=SQLOLEDB;Data Source=@SERVER;Initial Catalog=@DATABASE;Integrated Security=SSPI;";

        public static string sSqlServerConnectUsernameAuth = "Provider=SQLOLEDB;Data Source=@SERVER;Initial Catalog=@DATABASE;User ID=@UID;Pwd=@PASSWORD;";

        public static string sMsAccessConnectionString2016 = "Provider=Microsoft.ACE.OLEDB.12.0; Data Source=@PATHNAME; Persist Security Info=True;";

        public static string sMsAccessConnectionStringV4 = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=@PATHNAME; Persist Security Info=True;";

        /// <summary>
        /// dExeVersion is set by callers and compared with dDbVersion, which
        /// CheckMustUpdateDatabaseVersion fills from the database.
        /// </summary>
        public double dExeVersion;

        public double dDbVersion;


        public UserLogin UserLogin;


        /// <summary>
        /// Does nothing when neither type is detected, leaving sSQLConnect as it was;
        /// CheckBaseDataSetConnection then reports a failure or opens the old string.
        /// </summary>
        public void BuildConnectString()
        {
            if (IsSqlServer())
            {
                BuildSqlServerConnectString();
            }
            else if (IsMsAccess())
            {
                BuildMsAccessConnectString();
            }
        }

        /// <summary>
        /// A custom string takes priority over both templates. With Windows auth, server "SRV1" and
        /// database "Main", the result is "Provider=SQLOLEDB;Data Source=SRV1;Initial
        /// Catalog=Main;Integrated Security=SSPI;"; an empty database leaves "Initial Catalog=;",
        /// which the server-level methods below strip out.
        /// </summary>
        public void BuildSqlServerConnectString()
        {
            sSQLConnect = "";
            if (string.IsNullOrEmpty(sSQLConnect))
            {
                if (bSQLConnectWindowsAuth)
                {
                    sSQLConnect = sSqlServerConnectWindowsAuth;
                }
                else
                {
                    sSQLConnect = sSqlServerConnectUsernameAuth;
                }

                if (!string.IsNullOrEmpty(sSQLCustomConnect))
                {
                    sSQLConnect = sSQLCustomConnect;
                }
            }

            sSQLConnect = sSQLConnect.Replace("@SERVER", sSQLConnectServer);
            sSQLConnect = sSQLConnect.Replace("@DATABASE", sSQLConnectDatabase);
            sSQLConnect = sSQLConnect.Replace("@UID", sSQLConnectUsername);
            sSQLConnect = sSQLConnect.Replace("@PASSWORD", sSQLConnectPassword);
        }

        public void BuildMsAccessConnectString()
        {
            sSQLConnect = "";
            if (string.IsNullOrEmpty(sSQLConnect))
            {
                if (bUseMsAccessV4String == true)
                {
                    sSQLConnect = sMsAccessConnectionStringV4;
                }
                else
                {
                    sSQLConnect = sMsAccessConnectionString2016;
                }
            }

            if (!string.IsNullOrEmpty(sSQLCustomConnect))
            {
                sSQLConnect = sSQLCustomConnect;
            }

            sSQLConnect = sSQLConnect.Replace("@PATHNAME", sDBQ);
            sSQLConnect = sSQLConnect.Replace("@PASSWORD", sSQLConnectPassword);
        }

        /// <summary>
        /// Entry point for a connection test: rebuilds the string from the current fields, then
        /// dispatches by type. For Access, a failed first attempt is retried once with the other
        /// provider template, so a machine that has only one of the two providers still connects.
        /// With neither type detected it returns false with the initial message.
        /// </summary>
        public bool CheckConnection(out string sResults)
        {
            try
            {
                sResults = "CheckConnection: Connection failed!";
                bConnectionSuccess = false;
                BuildConnectString();

                if (IsSqlServer() == true)
                {
                    return CheckSqlServerConnection(out sResults);
                }
                else if (IsMsAccess() == true)
                {
                    // The retry result is returned directly; no third attempt is made, and
                    // bUseMsAccessV4String keeps the value used by the retry.
                    if (CheckMsAccessConnection(out sResults) == false)
                    {
                        // MS Access problem - try it with the other one
                        if (bUseMsAccessV4String == false)
                        {
                            bUseMsAccessV4String = true;
                            BuildConnectString();
                            return CheckMsAccessConnection(out sResults);
                        }
                        else
                        {
                            bUseMsAccessV4String = false;
                            BuildConnectString();
                            return CheckMsAccessConnection(out sResults);
                        }
                    }
                    return (true);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from building or dispatching are reported with the stack trace in
                // sResults; sConnectionResults is not updated here.
                sResults = ex.Message + "\r\n" + "\r\n" + ex.StackTrace;
            }

            return (false);
        }

        /// <summary>
        /// Only wraps CheckBaseDataSetConnection, which already catches open failures, so the catch
        /// here sees only unexpected errors.
        /// </summary>
        public bool CheckSqlServerConnection(out string sResults)
        {
            sResults = "CheckSqlServerConnection: Connection failed!";
            bConnectionSuccess = false;
            try
            {
                return CheckBaseDataSetConnection(out sResults);
            }
            catch (Exception ex)
            {
                sResults = ex.Message;
                sConnectionResults = sResults;
            }

            return false;
        }

        /// <summary>
        /// Checks that the file named by sDBQ exists before opening, so a missing file yields a
        /// readable message instead of a provider exception.
        /// </summary>
        public bool CheckMsAccessConnection(out string sResults)
        {
            sResults = "CheckMsAccessConnection: Connection failed!";
            bConnectionSuccess = false;
            try
            {
                if (File.Exists(sDBQ) == false)
                {
                    sResults = "MS Access database file does not exist: " + sDBQ;
                    sConnectionResults = sResults;
                    return (false);
                }

                return CheckBaseDataSetConnection(out sResults);
            }
            catch (Exception ex)
            {
                sResults = ex.Message;
                sConnectionResults = sResults;
            }

            return false;
        }

        /// <summary>
        /// Shared by both types: opens and closes an OleDbConnection on sSQLConnect and sets
        /// bConnectionSuccess only when Open succeeds. On failure, sResults carries the exception
        /// text plus the full connect string, and SetupAdditionalConnectionErrorMsg records the
        /// server, database, type and DSN path for display.
        /// </summary>
        public bool CheckBaseDataSetConnection(out string sResults)
        {
            sResults = "CheckBaseDataSetConnection: Connection failed!";
            bConnectionSuccess = false;
            sConnectionError = "";
            sConnectionResults = sResults;

            // Guards against calling before a Build method has produced a string, e.g. when
            // neither database type was detected.
            if (string.IsNullOrEmpty(sSQLConnect))
            {
                sResults = "Connection has not been set up";
                sConnectionResults = sResults;
                return (false);
            }

            try
            {
                var dbConn = new System.Data.OleDb.OleDbConnection(sSQLConnect);
                dbConn.Open();
                dbConn.Close();
                bConnectionSuccess = true;
                sResults = "Connected";
                sConnectionResults = sResults;
                return (true);
            }
            catch (Exception ex)
            {
                sConnectionError = ex.Message + "\r\n" + "\r\n" + ex.StackTrace;
                SetupAdditionalConnectionErrorMsg();
                sResults = "CheckBaseDataSetConnection: Exception: " + ex.Message + "\r\n" + "\r\n" + "SQL connect string:" + "\r\n" + sSQLConnect;
            }

            return false;
        }

        /// <summary>
        /// Called from the exception path of CheckBaseDataSetConnection; the "Credentials" line
        /// reports the DSN file path, not a user name.
        /// </summary>
        protected void SetupAdditionalConnectionErrorMsg()
        {
            sAdditionalConnectionErrorMsg = "";
            sAdditionalConnectionErrorMsg = sAdditionalConnectionErrorMsg + "Server: '" + sSQLConnectServer + "'" + "\r\n";
            sAdditionalConnectionErrorMsg = sAdditionalConnectionErrorMsg + "Database: '" + sSQLConnectDatabase + "'" + "\r\n";
            sAdditionalConnectionErrorMsg = sAdditionalConnectionErrorMsg + "Type: " + GetDatabaseTypeAsString() + "\r\n";
            sAdditionalConnectionErrorMsg = sAdditionalConnectionErrorMsg + "Credentials: " + sFileDsnPathname;
        }

        /// <summary>
        /// SQL Server needs both a server and a database name, or the legacy CREDENTIALSTYPE of
        /// "SQL". Because every dispatcher asks this first, a configuration with a server, a
        /// database and a DBQ path is treated as SQL Server.
        /// </summary>
        public bool IsSqlServer()
        {
            bool bResult = (!string.IsNullOrEmpty(sSQLConnectServer));
            bool bResult2 = (!string.IsNullOrEmpty(sSQLConnectDatabase));

            if ((bResult == true) && (bResult2 == true))
            {
                return true;
            }
            else if (sCredentialsType.ToUpper() == "SQL")
            {
                // Failover if older configurations
                return true;
            }

            return false;
        }

        public bool IsMsAccess()
        {
            bool bResult = (!string.IsNullOrEmpty(sDBQ));

            return (bResult);
        }

        /// <summary>
        /// Display label; GetDatabaseType returns the shorter "SQL" for the same case, so the two
        /// methods are not interchangeable.
        /// </summary>
        public string GetDatabaseTypeAsString()
        {
            if (IsSqlServer())
            {
                return "SQL Server";
            }
            if (IsMsAccess())
            {
                return "MS Access";
            }

            return "Unknown";
        }

        public string GetDatabaseName()
        {
            if (IsSqlServer())
            {
                return sSQLConnectDatabase;
            }
            if (IsMsAccess())
            {
                return Path.GetFileName(sDBQ);
            }

            return "Unknown";
        }

        /// <summary>
        /// The unknown case falls back to the Access image, so callers always receive an image from
        /// Images rather than a special value.
        /// </summary>
        public System.Drawing.Image GetDatabaseImage(int nPreferredPixels)
        {
            Image tempGetDatabaseImage = null;

            if (IsSqlServer())
            {
                tempGetDatabaseImage = Images.GetImageByPreferredSizeStatic(Images.SQLSERVER, nPreferredPixels);
                return tempGetDatabaseImage;
            }
            if (IsMsAccess())
            {
                tempGetDatabaseImage = Images.GetImageByPreferredSizeStatic(Images.MSACCESS, nPreferredPixels);
                return tempGetDatabaseImage;
            }
            tempGetDatabaseImage = Images.GetImageByPreferredSizeStatic(Images.MSACCESS, nPreferredPixels);

            return tempGetDatabaseImage;
        }

        public string GetDatabaseType()
        {
            if (IsSqlServer())
            {
                return "SQL";
            }
            if (IsMsAccess())
            {
                return "MS Access";
            }
            return "Unknown";
        }

        /// <summary>
        /// Searches in three passes, each stopping at the first hit: the fixed SQL DSN name in
        /// seven folders, then the fixed MDB DSN name in the same seven, then any DSN in those
        /// folders with the executable folder moved to sixth place. If all fail, it creates an
        /// Access database and DSN. Every hit goes through CheckSearchSetFileDsnPath, which also
        /// updates sFileDsnPathname, sDataSource and the registry.
        /// </summary>
        public bool SearchForFileDsn(out string sFullPathname)
        {
            sFullPathname = "";
            string sPersonalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string sCommonFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            string sStdDocumentsFolder = Globals.GetUserDocumentsStDirectory(true);
            string sExeFolder = AppDomain.CurrentDomain.BaseDirectory;

            // An unset OneDrive variable leaves both OneDrive paths empty, and
            // CheckSearchSetFileDsnPath rejects empty folders, so those probes are skipped.
            string sOneDriveFolder = Environment.GetEnvironmentVariable("OneDrive");
            string sOneDriveFolder2 = "";
            if (!string.IsNullOrEmpty(sOneDriveFolder))
            {
                sOneDriveFolder2 = Path.Combine(sOneDriveFolder, "FenmeNex");
            }

            string sAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FenmeNex");

            if (CheckSearchSetFileDsnPath(sExeFolder, "FenmeNex SQL.dsn", out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckSearchSetFileDsnPath(sPersonalFolder, "FenmeNex SQL.dsn", out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckSearchSetFileDsnPath(sCommonFolder, "FenmeNex SQL.dsn", out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckSearchSetFileDsnPath(sStdDocumentsFolder, "FenmeNex SQL.dsn", out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckSearchSetFileDsnPath(sOneDriveFolder, "FenmeNex SQL.dsn", out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckSearchSetFileDsnPath(sOneDriveFolder2, "FenmeNex SQL.dsn", out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckSearchSetFileDsnPath(sAppData, "FenmeNex SQL.dsn", out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckSearchSetFileDsnPath(sExeFolder, "FenmeNex MDB.dsn", out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckSearchSetFileDsnPath(sPersonalFolder, "FenmeNex MDB.dsn", out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckSearchSetFileDsnPath(sCommonFolder, "FenmeNex MDB.dsn", out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckSearchSetFileDsnPath(sStdDocumentsFolder, "FenmeNex MDB.dsn", out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckSearchSetFileDsnPath(sOneDriveFolder, "FenmeNex MDB.dsn", out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckSearchSetFileDsnPath(sOneDriveFolder2, "FenmeNex MDB.dsn", out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckSearchSetFileDsnPath(sAppData, "FenmeNex MDB.dsn", out sFullPathname) == true)
            {
                return true;
            }
            // Search again with any
            else if (CheckSearchSetFileDsnPath(sPersonalFolder, "", out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckSearchSetFileDsnPath(sCommonFolder, "", out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckSearchSetFileDsnPath(sStdDocumentsFolder, "", out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckSearchSetFileDsnPath(sOneDriveFolder, "", out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckSearchSetFileDsnPath(sOneDriveFolder2, "", out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckSearchSetFileDsnPath(sExeFolder, "", out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckSearchSetFileDsnPath(sAppData, "", out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckCreateMsAccessFileDsn(out sFullPathname) == true)
            {
                SaveSettingsToReg();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// An empty sFile means any DSN in the folder, taken from Globals.FindFirstOdbcFileDsn.
        /// sFullPathname is set to the candidate even when it does not exist, so callers that pass
        /// a field as the out argument see that field overwritten on a miss. On a hit, the path,
        /// data source name and credentials flag are set and saved to the registry.
        /// </summary>
        public bool CheckSearchSetFileDsnPath(string sPath, string sFile, out string sFullPathname)
        {
            sFullPathname = "";
            if (string.IsNullOrEmpty(sPath))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(sFile))
            {
                sFullPathname = Path.Combine(sPath, sFile);
            }
            else
            {
                sFullPathname = Globals.FindFirstOdbcFileDsn(sPath);
            }

            // File.Exists returns false for a null or empty path, so a folder without any DSN
            // simply counts as a miss.
            if (File.Exists(sFullPathname))
            {
                sFileDsnPathname = sFullPathname;
                sDataSource = Path.GetFileNameWithoutExtension(sFileDsnPathname);
                bFileDsnCredentials = true;
                SaveSettingsToReg();

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same seven folders and order as the first pass of the parameterless overload, but for
        /// one file name; an empty name falls back to the first DSN in each folder.
        /// </summary>
        public bool SearchForFileDsn(string sDataSourceFilename, out string sFullPathname)
        {
            sFullPathname = "";
            string sPersonalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string sCommonFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            string sStdDocumentsFolder = Globals.GetUserDocumentsStDirectory(true);
            string sExeFolder = AppDomain.CurrentDomain.BaseDirectory;

            string sOneDriveFolder = Environment.GetEnvironmentVariable("OneDrive");
            string sOneDriveFolder2 = "";
            if (!string.IsNullOrEmpty(sOneDriveFolder))
            {
                sOneDriveFolder2 = Path.Combine(sOneDriveFolder, "FenmeNex");
            }

            string sAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FenmeNex");

            if (CheckSearchSetFileDsnPath(sExeFolder, sDataSourceFilename, out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckSearchSetFileDsnPath(sPersonalFolder, sDataSourceFilename, out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckSearchSetFileDsnPath(sCommonFolder, sDataSourceFilename, out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckSearchSetFileDsnPath(sStdDocumentsFolder, sDataSourceFilename, out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckSearchSetFileDsnPath(sOneDriveFolder, sDataSourceFilename, out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckSearchSetFileDsnPath(sOneDriveFolder2, sDataSourceFilename, out sFullPathname) == true)
            {
                return true;
            }
            else if (CheckSearchSetFileDsnPath(sAppData, sDataSourceFilename, out sFullPathname) == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Ensures an Access database exists, trying in turn the existing user copy, a copy of the
        /// installed file, and the embedded resource. It then writes a DSN for it in the Personal
        /// folder under the fixed MDB DSN name. The new DSN path goes to sFileDsnPathname, not to
        /// the out argument, which stays empty.
        /// </summary>
        public bool CheckCreateMsAccessFileDsn(out string sFullPathname)
        {
            sFullPathname = "";
            string sDatabasePathname = "";

            if (MsAccessDatabaseExists(out sDatabasePathname) == false)
            {
                if (CreateMsAccessDatabaseFromInstalledFile(out sDatabasePathname) == false)
                {
                    if (CreateMsAccessDatabaseFromEmbeddedResource(out sDatabasePathname) == false)
                    {
                        return false;
                    }
                }
            }

            // Re-checks the path because the embedded-resource branch may change its extension to
            // match the resource.
            if (File.Exists(sDatabasePathname) == false)
            {
                return false;
            }

            string sMdbPathname = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "FenmeNex MDB.dsn");
            if (CreateNewMsAccessFileDsn(sMdbPathname, sDatabasePathname) == false)
            {
                return false;
            }

            bFileDsnCredentials = true;
            sFileDsnPathname = sMdbPathname;
            sDataSource = Path.GetFileNameWithoutExtension(sFileDsnPathname);

            return (true);
        }

        /// <summary>
        /// Only builds the path from the folder given by Globals.GetUserDocumentsStDirectory; it
        /// does not check that the file exists.
        /// </summary>
        public string GetMsAccessDatabasePathname()
        {
            string sDatabaseFolder = Globals.GetUserDocumentsStDirectory(true);
            string sDatabasePathname = Path.Combine(sDatabaseFolder, "FenmeNex.mdb");
            return sDatabasePathname;
        }

        /// <summary>
        /// Creates the "Database" subfolder as a side effect, so the later File.Exists check does
        /// not depend on the folder already being there.
        /// </summary>
        public string GetInstalledMsAccessDatabasePathname()
        {
            string sDatabaseFolder = Globals.GetPublicDocumentsStDirectory(true);
            string sDatabasePathname;
            sDatabaseFolder = Path.Combine(sDatabaseFolder, "Database");
            if (Directory.Exists(sDatabaseFolder) == false)
            {
                Directory.CreateDirectory(sDatabaseFolder);
            }

            sDatabasePathname = Path.Combine(sDatabaseFolder, "Install.mdb");
            return sDatabasePathname;
        }

        /// <summary>
        /// Looks for the user's database at the path from GetMsAccessDatabasePathname.
        /// </summary>
        public bool MsAccessDatabaseExists(out string sDatabasePathname)
        {
            sDatabasePathname = GetMsAccessDatabasePathname();
            if (File.Exists(sDatabasePathname))
            {
                return true;
            }

            sDatabasePathname = Path.ChangeExtension(sDatabasePathname, ".mdb");
            if (File.Exists(sDatabasePathname))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true at once when the user copy already exists, so an existing database is never
        /// replaced. File.Copy is called without overwrite, and any copy error is swallowed and
        /// reported as false.
        /// </summary>
        public bool CreateMsAccessDatabaseFromInstalledFile(out string sDatabasePathname)
        {
            sDatabasePathname = GetMsAccessDatabasePathname();
            if (File.Exists(sDatabasePathname))
            {
                return true;
            }

            try
            {
                string sInstalledPathname = GetInstalledMsAccessDatabasePathname();

                if (File.Exists(sInstalledPathname) == false)
                {
                    return false;
                }

                File.Copy(sInstalledPathname, sDatabasePathname);
                if (File.Exists(sDatabasePathname))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                string tempErrorHandler = ex.Message;
            }

            return false;
        }

        /// <summary>
        /// The resource is chosen from the target's extension, and the target path is then given
        /// the resource's extension, so the written file always matches the format of the bytes
        /// copied. GetManifestResourceStream returns null when no resource has that name, which
        /// yields false; File.Create overwrites any file at the final path.
        /// </summary>
        public bool CreateMsAccessDatabaseFromEmbeddedResource(out string sDatabasePathname)
        {
            sDatabasePathname = GetMsAccessDatabasePathname();
            if (File.Exists(sDatabasePathname))
            {
                return true;
            }

            string sDatabaseExtension = Path.GetExtension(sDatabasePathname);

            try
            {
                string sEmbeddedResourceName2013 = "cysafen.Resources.newmsaccessdb.accdb";
                string sEmbeddedResourceName97 = "cysafen.Resources.newmsaccessdb.mdb";
                string sEmbeddedResourceName = sEmbeddedResourceName97;
                if ((string.Compare(sDatabaseExtension, ".accdb") == 0) || (string.Compare(sDatabaseExtension, "accdb") == 0))
                {
                    sEmbeddedResourceName = sEmbeddedResourceName2013;
                }

                using (Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(sEmbeddedResourceName))
                {
                    if (stream == null)
                    {
                        return false;
                    }

                    sDatabaseExtension = Path.GetExtension(sEmbeddedResourceName);

                    sDatabasePathname = Path.ChangeExtension(sDatabasePathname, sDatabaseExtension);
                    using (var fileStream = File.Create(sDatabasePathname))
                    {
                        if (fileStream == null)
                        {
                            return false;
                        }
                        stream.CopyTo(fileStream);
                        fileStream.Close();

                        if (File.Exists(sDatabasePathname))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string tempErrorHandler = ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Switches this instance to Access mode by setting sDBQ and clearing the server, database,
        /// credentials and custom string, so WriteFileDsnValues takes the Access branch. It then
        /// reads DBQ back from the new file and fails if the key did not persist. These field
        /// changes stay in effect after the call.
        /// </summary>
        public bool CreateNewMsAccessFileDsn(string sFileDsnPathname, string sDatabasePathname)
        {
            try
            {

                sDBQ = sDatabasePathname;
                sSQLConnectServer = "";
                sSQLConnectDatabase = "";
                sSQLConnectUsername = "";
                sSQLConnectPassword = "";
                sSQLCustomConnect = "";
                bSQLConnectWindowsAuth = false;

                if (CreateNewFileDsn(sFileDsnPathname) == null)
                {
                    return false;
                }

                var iniFile = new IniFile(sFileDsnPathname);
                sDBQ = iniFile.Read("DBQ", "ODBC");

                if (string.IsNullOrEmpty(sDBQ))
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                string tempErrorHandler = ex.Message;
                return false;
            }
        }

        public IniFile CreateNewFileDsn()
        {
            return CreateNewFileDsn(sFileDsnPathname);
        }

        /// <summary>
        /// Deletes any existing file first so the DSN holds only the keys written now. Errors such
        /// as a missing directory or an empty path are caught and reported as null.
        /// </summary>
        public IniFile CreateNewFileDsn(string sFileDsnPathname)
        {
            try
            {
                File.Delete(sFileDsnPathname);
                var ffFileDsnIniFile = new IniFile(sFileDsnPathname);
                if (ffFileDsnIniFile == null)
                {
                    return null;
                }
                else
                {
                    WriteFileDsnValues(ffFileDsnIniFile);
                    bFileDsnCredentials = true;
                    return ffFileDsnIniFile;
                }
            }
            catch (Exception ex)
            {
                string tempErrorHandler = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Writes the [ODBC] keys that LoadFileDsnConnectionValues reads back. PWD is written only
        /// for username authentication, and SQLCONNECT is written for either type. With neither
        /// type detected, only SQLCONNECT can be written. MS2016PROVIDER is read on load but never
        /// written here.
        /// </summary>
        public void WriteFileDsnValues(IniFile FileDsnIni)
        {
            if (IsSqlServer())
            {
                FileDsnIni.Write("DRIVER", "SQL Server", "ODBC");
                FileDsnIni.Write("SERVER", sSQLConnectServer, "ODBC");
                FileDsnIni.Write("DATABASE", sSQLConnectDatabase, "ODBC");
                FileDsnIni.Write("Trusted_Connection", (bSQLConnectWindowsAuth == true) ? "Yes" : "No", "ODBC");
                FileDsnIni.Write("UID", sSQLConnectUsername, "ODBC");
                if (bSQLConnectWindowsAuth == false)
                {
                    FileDsnIni.Write("PWD", sSQLConnectPassword, "ODBC");
                }

                if (!string.IsNullOrEmpty(sCredentialsType))
                {
                    FileDsnIni.Write("CREDENTIALSTYPE", sCredentialsType, "ODBC");
                }
            }
            else if (IsMsAccess())
            {
                FileDsnIni.Write("DRIVER", "Microsoft Access Driver (*.mdb)", "ODBC");
                FileDsnIni.Write("DBQ", sDBQ, "ODBC");
            }

            if (!string.IsNullOrEmpty(sSQLCustomConnect))
            {
                FileDsnIni.Write("SQLCONNECT", sSQLCustomConnect, "ODBC");
            }
        }

        public bool UpdateMsAccessFileDsnDatabase()
        {
            return UpdateMsAccessFileDsnDatabase(sFileDsnPathname, sDBQ);
        }

        /// <summary>
        /// Changes only the DBQ key, keeping all other keys in the file.
        /// </summary>
        public bool UpdateMsAccessFileDsnDatabase(string sFileDsnPathname, string sDatabasePathname)
        {
            var fileDsnIni = new IniFile(sFileDsnPathname);
            if (fileDsnIni == null)
            {
                return false;
            }
            fileDsnIni.Write("DBQ", sDatabasePathname, "ODBC");
            return true;
        }

        /// <summary>
        /// Requires a prior successful connection test, because VersionSet queries the database.
        /// dDbVersion is reset to 0 first, so it reads 0 when the test has not passed. Example: exe
        /// 5.2 against db 5.1 returns true; equal versions return false.
        /// </summary>
        public bool CheckMustUpdateDatabaseVersion()
        {
            dDbVersion = 0.0d;
            if (bConnectionSuccess == false)
            {
                return false;
            }

            var versionSet = new VersionSet(this.GlobalVars);
            dDbVersion = versionSet.GetLatestVersion();
            return (dExeVersion > dDbVersion);
        }

        /// <summary>
        /// Restores the DSN location saved by SaveSettingsToReg and repairs it when it is stale. It
        /// first searches by the saved data source name, then runs a full search if still nothing
        /// usable, then tries the Personal folder by name, and finally derives sFileDsnShortPath.
        /// Any exception is swallowed, leaving the fields partly loaded.
        /// </summary>
        public void LoadSettingsFromReg()
        {
            try
            {
                bFileDsnCredentials = Globals.StringToBool(Globals.GetRegKey(@"SOFTWARE\Renvotix\FenmeNex\Database", "File DSN Credentials"));
                sFileDsnPathname = Globals.GetRegKey(@"SOFTWARE\Renvotix\FenmeNex\Database", "File DSN Path");
                sDataSource = Globals.GetRegKey(@"SOFTWARE\Renvotix\FenmeNex\Database", "DataSource");
                bool bHaveDataSource = (!string.IsNullOrEmpty(sDataSource));
                bool bHaveFileDsnPathname = (!string.IsNullOrEmpty(sFileDsnPathname));
                bool bFileDsnPathnameExists = ((bHaveFileDsnPathname == true) && (File.Exists(sFileDsnPathname) == true));
                // A search is needed only when both stored values are empty; a missing file is
                // handled separately through bFileDsnPathnameExists.
                bool bNeedToFindFileDsn = ((string.IsNullOrEmpty(sDataSource)) && (string.IsNullOrEmpty(sFileDsnPathname)));
                string sExistingFileDsn = Path.GetFileName(sFileDsnPathname);
                // For a data source "Main SQL" this gives "Main SQL.dsn", compared without regard
                // to letter case against the stored file name.
                string sExpectedFileDsn = Path.ChangeExtension(sDataSource, "dsn");
                bool bFileDsnMatchesDataSource = ((bHaveFileDsnPathname == true) && (string.Compare(sExistingFileDsn, sExpectedFileDsn, true) == 0));

                // Could be different slq server
                if (bHaveDataSource == true)
                {
                    if (bHaveFileDsnPathname == false || bFileDsnMatchesDataSource == false)
                    {
                        // The named search fills a local, so a failed search leaves the stored
                        // path (and bFileDsnPathnameExists) as they were.
                        string sFoundFileDsn;
                        if (SearchForFileDsn(sExpectedFileDsn, out sFoundFileDsn) == true)
                        {
                            sFileDsnPathname = sFoundFileDsn;
                            SaveSettingsToReg();
                            bNeedToFindFileDsn = false;
                            bFileDsnPathnameExists = true;
                        }
                    }
                }

                if ((bNeedToFindFileDsn == true) || (bFileDsnPathnameExists == false))
                {
                    // The field itself is the out argument, so each probe writes sFileDsnPathname
                    // directly; when nothing is found, the final probe has left it empty rather
                    // than holding the registry value.
                    if (SearchForFileDsn(out sFileDsnPathname) == true)
                    {
                        SaveSettingsToReg();
                    }
                }

                string sPersonalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (bFileDsnCredentials == false)
                {
                    // Last resort when no DSN was confirmed: append ".dsn" to the name when it has
                    // no extension (e.g. "Main" becomes "Main.dsn") and look in the Personal
                    // folder.
                    string sEffectiveDataSource = sDataSource;
                    if (!string.IsNullOrEmpty(sEffectiveDataSource))
                    {
                        if (Path.HasExtension(sEffectiveDataSource) == false)
                        {
                            sEffectiveDataSource = Path.ChangeExtension(sDataSource, ".dsn");
                        }

                        string sSearchFile = sPersonalFolder;
                        sSearchFile = Path.Combine(sSearchFile, sEffectiveDataSource);
                        if (File.Exists(sSearchFile))
                        {
                            sFileDsnPathname = sSearchFile;
                            bFileDsnCredentials = true;
                            SaveSettingsToReg();
                        }
                    }
                }

                // Defaults to the Personal folder and is replaced by the DSN's folder only when
                // the file exists.
                sFileDsnShortPath = sPersonalFolder;
                if (File.Exists(sFileDsnPathname))
                {
                    sFileDsnShortPath = Path.GetDirectoryName(sFileDsnPathname);
                }
            }
            catch (Exception ex)
            {
                string tempErrorHandler = ex.Message + "\r\n" + "\r\n" + ex.StackTrace;
            }
        }

        /// <summary>
        /// The local sDataSource shadows the field; the stored name is always derived from the DSN
        /// file name, not from the field. When the flag is off, the path is cleared but the
        /// previous DataSource value stays in the registry.
        /// </summary>
        public void SaveSettingsToReg()
        {
            try
            {

                string sDataSource;
                if (bFileDsnCredentials == true)
                {
                    sDataSource = Path.GetFileNameWithoutExtension(sFileDsnPathname);

                    Globals.SetRegKey(@"SOFTWARE\Renvotix\FenmeNex\Database", "File DSN Credentials", "1");
                    Globals.SetRegKey(@"SOFTWARE\Renvotix\FenmeNex\Database", "File DSN Path", sFileDsnPathname);
                    Globals.SetRegKey(@"SOFTWARE\Renvotix\FenmeNex\Database", "DataSource", sDataSource);
                }
                else
                {
                    Globals.SetRegKey(@"SOFTWARE\Renvotix\FenmeNex\Database", "File DSN Credentials", "0");
                    Globals.SetRegKey(@"SOFTWARE\Renvotix\FenmeNex\Database", "File DSN Path", "");
                }
            }
            catch (Exception ex)
            {
                string tempErrorHandler = ex.Message + "\r\n" + "\r\n" + ex.StackTrace;
            }
        }

        /// <summary>
        /// Copies every known [ODBC] key into the fields before deciding the type, so IsSqlServer
        /// and IsMsAccess see the values just loaded. It does not build the connection string;
        /// CheckConnection does that.
        /// </summary>
        public bool LoadFileDsnConnectionValues(out string sResults)
        {
            sResults = "Cannot load File DSN";
            try
            {

                if (File.Exists(sFileDsnPathname) == false)
                {
                    // The placeholder text is written into the field itself, so after this failure
                    // sFileDsnPathname no longer holds an empty value.
                    if (string.IsNullOrEmpty(sFileDsnPathname))
                    {
                        sFileDsnPathname = "[No file specified]";
                    }
                    sResults = "File DSN does not exist: " + sFileDsnPathname;
                    sConnectionResults = sResults;
                    bConnectionSuccess = false;
                    return false;
                }

                var iniFile = new IniFile(sFileDsnPathname);

                if (iniFile == null)
                {
                    sResults = "File DSN is not INI format: " + sFileDsnPathname;
                    sConnectionResults = sResults;
                    bConnectionSuccess = false;
                    return false;
                }
                sSQLConnectServer = iniFile.Read("SERVER", "ODBC");
                sSQLConnectDatabase = iniFile.Read("DATABASE", "ODBC");
                sSQLConnectUsername = iniFile.Read("UID", "ODBC");
                sSQLConnectPassword = iniFile.Read("PWD", "ODBC");
                sSQLCustomConnect = iniFile.Read("SQLCONNECT", "ODBC");
                bSQLConnectWindowsAuth = Globals.StringToBool(iniFile.Read("Trusted_Connection", "ODBC"));
                sCredentialsType = iniFile.Read("CREDENTIALSTYPE", "ODBC");

                sDBQ = iniFile.Read("DBQ", "ODBC");

                // MS2016PROVIDER is optional: when present, a true value selects the ACE template
                // and false selects Jet; when absent, the current choice is kept.
                string sMS2016 = iniFile.Read("MS2016PROVIDER", "ODBC");
                if (!string.IsNullOrEmpty(sMS2016))
                {
                    bUseMsAccessV4String = !Globals.StringToBool(sMS2016);
                }

                bool bSqlServer = IsSqlServer();
                bool bMsAccess = IsMsAccess();

                sResults = "Load File DSN Success";

                if ((bSqlServer == false) && (bMsAccess == false))
                {
                    sResults = "Cannot determine database type from File DSN";
                    sConnectionResults = sResults;
                    bConnectionSuccess = false;
                    return false;
                }

                return (bSqlServer || bMsAccess);
            }
            catch (Exception ex)
            {
                sResults = ex.Message + "\r\n" + "\r\n" + ex.StackTrace;
            }

            return false;
        }

        /// <summary>
        /// Tests only the server and credentials: it clears the database name, builds the SQL
        /// Server string and removes the empty "Initial Catalog=;" so the login's default database
        /// is used. The cleared sSQLConnectDatabase and the rebuilt sSQLConnect remain on the
        /// instance afterwards.
        /// </summary>
        public bool CheckConnectionWithoutDatabase(out string sError)
        {
            sError = "";
            try
            {

                sSQLConnectDatabase = "";
                BuildSqlServerConnectString();
                // The removal matches only the template's exact text; a custom connect string
                // without that text is used unchanged.
                sSQLConnect = sSQLConnect.Replace("Initial Catalog=;", "");
                var dbConn = new System.Data.OleDb.OleDbConnection(sSQLConnect);
                dbConn.Open();
                dbConn.Close();
                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Connects at server level, as CheckConnectionWithoutDatabase does, and asks DB_ID for the
        /// name. The name is placed in a string literal with quotes doubled, e.g. Bob's becomes
        /// 'Bob''s'. The scalar result goes through Globals.StringToLong, and any non-zero id
        /// counts as existing.
        /// </summary>
        public bool SqlDatabaseExists(string sDatabaseName, out string sError)
        {
            sError = "";

            if (string.IsNullOrEmpty(sDatabaseName))
            {
                return false;
            }
            else
            {
                try
                {
                    sSQLConnectDatabase = "";
                    BuildSqlServerConnectString();
                    sSQLConnect = sSQLConnect.Replace("Initial Catalog=;", "");
                    var dbConn = new System.Data.OleDb.OleDbConnection(sSQLConnect);
                    dbConn.Open();

                    // See if the database exists
                    string sSQL = "SELECT DB_ID('" + sDatabaseName.Replace("'", "''") + "') AS 'RETURN_VALUE'";
                    var baseDataSet = new BaseDataSet(GlobalVars);
                    baseDataSet.Connection = dbConn;
                    long nCheckDatabase = Globals.StringToLong(baseDataSet.ExecuteSqlWithResult(sSQL));

                    dbConn.Close();

                    return (nCheckDatabase != 0);
                }
                catch (Exception ex)
                {
                    sError = ex.Message;
                }

                return false;
            }
        }

        /// <summary>
        /// Creates the database only when SqlDatabaseExists says it is missing, then checks again
        /// rather than trusting the CREATE result. Brackets in the name are escaped by doubling,
        /// e.g. a]b becomes [a]]b]. When the re-check fails without an error text, the text
        /// returned by the CREATE statement becomes sError.
        /// </summary>
        public bool CheckCreateSqlDatabase(string sDatabaseName, out string sError)
        {
            sError = "";
            if (string.IsNullOrEmpty(sDatabaseName))
            {
                return false;
            }
            else if (SqlDatabaseExists(sDatabaseName, out sError) == true)
            {
                return true;
            }
            else
            {
                try
                {
                    sSQLConnectDatabase = "";
                    BuildSqlServerConnectString();
                    sSQLConnect = sSQLConnect.Replace("Initial Catalog=;", "");
                    var dbConn = new System.Data.OleDb.OleDbConnection(sSQLConnect);
                    dbConn.Open();

                    // create the database
                    string sSQL = "CREATE DATABASE [" + sDatabaseName.Replace("]", "]]") + "]";
                    var baseDataSet = new BaseDataSet(GlobalVars);
                    // GlobalVars receives the server-level string without a catalog, so code that
                    // reads it afterwards connects without a database selected.
                    this.GlobalVars.sSQLConnect = this.sSQLConnect;
                    baseDataSet.Connection = dbConn;
                    string sResult = baseDataSet.ExecuteSqlWithResult(sSQL);

                    dbConn.Close();

                    bool bResult = SqlDatabaseExists(sDatabaseName, out sError);

                    if ((bResult == false) && (string.IsNullOrEmpty(sError) == true))
                    {
                        sError = sResult;
                    }

                    return bResult;
                }
                catch (Exception ex)
                {
                    sError = ex.Message;
                }

                return false;
            }
        }

        /// <summary>
        /// Ensures a DSN file exists for the current SQL Server settings. With no path set, it
        /// probes the Personal folder for the fixed SQL DSN name; on a miss the probe still leaves
        /// that candidate path in sFileDsnPathname, so the create branch writes the DSN there. An
        /// existing file is updated in place, keeping any keys this class does not write, while a
        /// new file starts empty.
        /// </summary>
        public bool CheckCreateSqlFileDsn()
        {
            try
            {
                if (string.IsNullOrEmpty(sFileDsnPathname))
                {
                    string sPersonalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                    bool temp_CheckSearchSetFileDsnPath = CheckSearchSetFileDsnPath(sPersonalFolder, "FenmeNex SQL.dsn", out sFileDsnPathname);
                }

                if (File.Exists(sFileDsnPathname))
                {
                    var iniFile = new IniFile(sFileDsnPathname);
                    if (iniFile == null)
                    {
                        return false;
                    }

                    WriteFileDsnValues(iniFile);
                    return true;
                }
                else
                {
                    if (CreateNewFileDsn(sFileDsnPathname) == null)
                    {
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                string tempErrorHandler = ex.Message;
                return false;
            }
        }
    }
}
