using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;

namespace cysafen
{
    /// <summary>
    /// The catalogue of customer databases of a multi-tenant installation, used by the scheduler
    /// (one worker per active customer database) and by the web app (a customer id picks the
    /// database). The catalogue is itself a database, named by the File DSN
    /// "FenmeNex Customers.dsn" (same [ODBC] keys as "FenmeNex SQL.dsn") beside the exe, in the
    /// home folder, the shared documents, the FenmeNex documents folder or AppData\FenmeNex. Its
    /// table StCustomers has one row a customer:
    ///   CREATE TABLE StCustomers ([CustomerID] nvarchar(50), [DatabaseName] nvarchar(255), [Active] bit)
    /// Every customer database is on the catalogue's server, reached with its credentials. A
    /// customer's licence is the Licenses table of its own database, checked by LicenseSet.
    /// </summary>
    public class StCustomersDatabase
    {
        public static string sCustomerDbFileDsnFilename = "FenmeNex Customers.dsn";

        public GlobalVars GlobalVars;

        /// <summary>
        /// The catalogue's connection; CheckConnection loads it from the File DSN.
        /// </summary>
        public DatabaseConnection DatabaseConnection;

        public StCustomersDatabase(GlobalVars gv)
        {
            GlobalVars = gv;
            DatabaseConnection = new DatabaseConnection();
            DatabaseConnection.GlobalVars = gv;
            if (gv != null)
                DatabaseConnection.UserLogin = gv.UserLogin;
        }

        /// <summary>
        /// The first catalogue File DSN found, or "" when there is none. Unlike
        /// DatabaseConnection.SearchForFileDsn this leaves the remembered DSN of the program alone.
        /// </summary>
        public string GetCustomerDbFileDsnPathname()
        {
            string[] Folders = new string[]
            {
                AppDomain.CurrentDomain.BaseDirectory,
                Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                Globals.GetUserDocumentsStDirectory(true),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FenmeNex"),
            };
            foreach (string sFolder in Folders)
            {
                if (string.IsNullOrEmpty(sFolder))
                    continue;
                string sPathname = Path.Combine(sFolder, sCustomerDbFileDsnFilename);
                if (File.Exists(sPathname))
                    return sPathname;
            }
            return "";
        }

        /// <summary>
        /// Loads the catalogue's File DSN and opens the catalogue once. sResults says why not.
        /// </summary>
        public bool CheckConnection(out string sResults)
        {
            string sPathname = GetCustomerDbFileDsnPathname();
            if (string.IsNullOrEmpty(sPathname))
            {
                sResults = "Customer database File DSN not found: " + sCustomerDbFileDsnFilename;
                return false;
            }

            DatabaseConnection.sFileDsnPathname = sPathname;
            if (!DatabaseConnection.LoadFileDsnConnectionValues(out sResults))
                return false;

            return DatabaseConnection.CheckConnection(out sResults);
        }

        /// <summary>
        /// The database names of the active customers, in name order; null when the catalogue
        /// cannot be read.
        /// </summary>
        public List<string> QueryActiveCustomerDatabases()
        {
            List<string> Databases = new List<string>();
            try
            {
                using (OleDbConnection Cn = new OleDbConnection(DatabaseConnection.sSQLConnect))
                using (OleDbCommand Cmd = new OleDbCommand("SELECT [DatabaseName] FROM StCustomers WHERE [Active] = 1 ORDER BY [DatabaseName]", Cn))
                {
                    Cn.Open();
                    using (OleDbDataReader Reader = Cmd.ExecuteReader())
                    {
                        while (Reader.Read())
                        {
                            string sName = Reader[0].ToString().Trim();
                            if ((sName.Length > 0) && !Databases.Contains(sName))
                                Databases.Add(sName);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return Databases;
        }

        /// <summary>
        /// Adds an active customer to the catalogue (a new provisioned database), making its
        /// StCustomers table when the catalogue has none. False with sError when it cannot be written.
        /// </summary>
        public bool AddCustomer(string sCustomerId, string sDatabaseName, out string sError)
        {
            sError = "";
            try
            {
                using (OleDbConnection Cn = new OleDbConnection(DatabaseConnection.sSQLConnect))
                {
                    Cn.Open();
                    if (Cn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, "StCustomers", "TABLE" }).Rows.Count == 0)
                        using (OleDbCommand Cmd = new OleDbCommand("CREATE TABLE StCustomers ([CustomerID] nvarchar(50), [DatabaseName] nvarchar(255), [Active] bit)", Cn))
                            Cmd.ExecuteNonQuery();
                    using (OleDbCommand Cmd = new OleDbCommand("INSERT INTO StCustomers ([CustomerID], [DatabaseName], [Active]) VALUES (?, ?, ?)", Cn))
                    {
                        Cmd.Parameters.AddWithValue("CustomerID", sCustomerId);
                        Cmd.Parameters.AddWithValue("DatabaseName", sDatabaseName);
                        Cmd.Parameters.AddWithValue("Active", true);
                        Cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                sError = "The customer database catalogue cannot be written: " + ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// The catalogue row of a customer: its database name and whether it is active. False
        /// with sError when the customer is not in the catalogue or it cannot be read.
        /// </summary>
        private bool QueryCustomer(string sCustomerId, out string sDatabaseName, out bool bActive, out string sError)
        {
            sDatabaseName = "";
            bActive = false;
            sError = "";
            if (string.IsNullOrEmpty(sCustomerId))
            {
                sError = "No customer id";
                return false;
            }
            try
            {
                using (OleDbConnection Cn = new OleDbConnection(DatabaseConnection.sSQLConnect))
                using (OleDbCommand Cmd = new OleDbCommand("SELECT [DatabaseName], [Active] FROM StCustomers WHERE [CustomerID] = ?", Cn))
                {
                    Cmd.Parameters.AddWithValue("CustomerID", sCustomerId.Trim());
                    Cn.Open();
                    using (OleDbDataReader Reader = Cmd.ExecuteReader())
                    {
                        if (!Reader.Read())
                        {
                            sError = "Customer not found: " + sCustomerId;
                            return false;
                        }
                        sDatabaseName = Reader[0].ToString().Trim();
                        bActive = Globals.StringToBool(Reader[1].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                sError = "The customer database catalogue cannot be read: " + ex.Message;
                return false;
            }
            if (sDatabaseName.Length == 0)
            {
                sError = "Customer has no database: " + sCustomerId;
                return false;
            }
            return true;
        }

        /// <summary>
        /// The connection of an active customer's database (on the catalogue's server, with its
        /// credentials), built but not yet checked.
        /// </summary>
        public bool CheckCustomerDatabaseFromServerDatabase(string sCustomerId, out DatabaseConnection CustomerConnection, out string sError)
        {
            CustomerConnection = null;
            string sDatabaseName;
            bool bActive;
            if (!QueryCustomer(sCustomerId, out sDatabaseName, out bActive, out sError))
                return false;
            if (!bActive)
            {
                sError = "Customer is not active: " + sCustomerId;
                return false;
            }

            CustomerConnection = new DatabaseConnection();
            CustomerConnection.GlobalVars = GlobalVars;
            CustomerConnection.UserLogin = DatabaseConnection.UserLogin;
            CustomerConnection.sSQLConnectServer = DatabaseConnection.sSQLConnectServer;
            CustomerConnection.sSQLConnectDatabase = sDatabaseName;
            CustomerConnection.sSQLConnectUsername = DatabaseConnection.sSQLConnectUsername;
            CustomerConnection.sSQLConnectPassword = DatabaseConnection.sSQLConnectPassword;
            CustomerConnection.bSQLConnectWindowsAuth = DatabaseConnection.bSQLConnectWindowsAuth;
            CustomerConnection.BuildConnectString();
            return true;
        }

        /// <summary>
        /// Fills the customer's licence state from the licences of its own database, through
        /// LicenseSet: verified only when a licence code verifies, valid only when it has not
        /// expired and covers the active users. True when a licence was verified.
        /// </summary>
        public bool CheckCustomerLicenseFromServerDatabase(string sCustomerId, ref CustomerLicenseVars CustomerLicenseVars, ref string sError)
        {
            if (CustomerLicenseVars == null)
                CustomerLicenseVars = new CustomerLicenseVars();
            CustomerLicenseVars.bLicenseVerified = false;
            CustomerLicenseVars.bLicenseValid = false;
            CustomerLicenseVars.bLicenseExpired = false;
            CustomerLicenseVars.LicenseExpires = DateTime.MinValue;
            CustomerLicenseVars.LicenseSource = BaseDataSet.LICENSESOURCE.UNKNOWN;

            DatabaseConnection CustomerConnection;
            string sConnectionError;
            if (!CheckCustomerDatabaseFromServerDatabase(sCustomerId, out CustomerConnection, out sConnectionError))
            {
                sError = sConnectionError;
                CustomerLicenseVars.sLicenseStatus = sConnectionError;
                return false;
            }

            try
            {
                GlobalVars CustomerGlobalVars = (GlobalVars != null) ? new GlobalVars(GlobalVars) : new GlobalVars();
                CustomerGlobalVars.sSQLConnect = CustomerConnection.sSQLConnect;
                CustomerGlobalVars.sSQLConnectServer = CustomerConnection.sSQLConnectServer;
                CustomerGlobalVars.sSQLConnectDatabase = CustomerConnection.sSQLConnectDatabase;
                CustomerGlobalVars.bMsAccess = false;
                if (CustomerGlobalVars.UserLogin == null)
                    CustomerGlobalVars.UserLogin = new UserLogin(CustomerGlobalVars);

                LicenseSet LicenseSet = new LicenseSet(CustomerGlobalVars);
                DateTime Expires = LicenseSet.GetExpires();
                if (Expires == DateTime.MinValue)
                {
                    sError = "The customer's licence could not be verified";
                    CustomerLicenseVars.sLicenseStatus = sError;
                    return false;
                }

                string sInfo = "";
                CustomerLicenseVars.bLicenseVerified = true;
                CustomerLicenseVars.LicenseExpires = Expires;
                CustomerLicenseVars.bLicenseExpired = (Expires < DateTime.Now);
                CustomerLicenseVars.bLicenseValid = (!CustomerLicenseVars.bLicenseExpired) && LicenseSet.CheckSufficientLicenses(ref sInfo);
                CustomerLicenseVars.sLicenseStatus = CustomerLicenseVars.bLicenseExpired ? "Licence expired: " + Expires.ToShortDateString() : sInfo;
                return true;
            }
            catch (Exception ex)
            {
                sError = "The customer's licence could not be checked: " + ex.Message;
                CustomerLicenseVars.sLicenseStatus = sError;
                return false;
            }
        }
    }
}
