/*
 * Prepares each web session for the app by finding the tenant id in the query string, in a Base64
 * query string carried by the state parameter, or in a cookie. When that id changes it resets the
 * session's GlobalVars, and it opens a database connection that it caches in the session. Index
 * drives a first visit: it decodes the state parameter, hands the request to ModelQuickBooks,
 * writes the tenant cookie, then sets up the session vars and connection.
 * CheckReestablishDatabaseConnectionAndSession rebuilds the same state, plus the user login and
 * layout flag from cookies, when the session has lapsed. Connection failures are caught and left
 * as text in the ConnectionResults session value.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using cysafen;
using FenmeNex_Web.Models;
using System.Net.Http;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace FenmeNex_Web.Controllers
{
    public partial class HomeController : Controller
    {
        /// <summary>
        /// Built per controller instance from whatever GlobalVars the session holds when the
        /// controller is created.
        /// </summary>
        public DatabaseUpgrader DatabaseUpgrader;
        public bcdata.BcData BcData;

        public int nApplicationWindowWidth;
        public int nApplicationWindowHeight;
        public int nFullAppMinWidth;

        /// <summary>
        /// Marks a state value that carries a whole query string in Base64;
        /// CheckQueryStringEmbeddedInStateParameter strips it before decoding.
        /// </summary>
        public const string EMBEDDEDQUERYSTRINGPREFIX = "QUERYSTRING-";


        /// <summary>
        /// Static, so shared by every request and session in the application domain; stays MinValue
        /// until assigned.
        /// </summary>
        public static DateTime LastQuickBooksConnect = System.DateTime.MinValue;
        public static DateTime LastQuickBooksDisconnect = System.DateTime.MinValue;

        public string sVirtualDirectory = "";
        /// <summary>
        /// Defaults to true, the same result GetFullSizeAppFromCookie gives when no cookie exists;
        /// ReconstructFullSizeAppFromCookie overwrites it.
        /// </summary>
        public bool bFullSizeApp = true;


        //*****Constructors and General Options*****

        public HomeController()
        {
            //these atConstruct are when the controller is created which seems to happen merely when webpage is being produced

            GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();

            DatabaseUpgrader = new DatabaseUpgrader(GlobalVars);
        }

        /// <summary>
        /// Runs before each action of this controller, copying branding values from the session's
        /// GlobalVars into ViewBag so every view can render them.
        /// </summary>
        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            GlobalVars stGlobalVars = SessionData.GetStGlobalVarsFromSession();
            ViewBag.AppName = stGlobalVars.sAppName;
            ViewBag.VarinfoLogoImageDataUri = stGlobalVars.sVarinfoLogoImageDataUri;
            // When sVarinfoLogoImage32DataUri is null or empty, the view gets the main logo data
            // URI instead.
            ViewBag.VarinfoLogoImage32DataUri = !string.IsNullOrEmpty(stGlobalVars.sVarinfoLogoImage32DataUri) ? stGlobalVars.sVarinfoLogoImage32DataUri : stGlobalVars.sVarinfoLogoImageDataUri;
            ViewBag.BrandCssVars = stGlobalVars.sVarinfoBrandCssVars;
            ViewBag.BrandUrls = stGlobalVars.sVarinfoBrandUrls;
            ViewBag.CompanyName = stGlobalVars.sCompanyName;
            base.OnActionExecuting(filterContext);
        }

        /// <summary>
        /// The order matters: the state parameter must be decoded into the session before
        /// SaveQueryStringCustomerIdToCookie and the session setup read EmbeddedQueryString.
        /// </summary>
        public async Task<ActionResult> Index()
        {
            // The same value is saved again inside SetupCustomerAndDatabaseConnectionSessionVars.
            SessionData.SaveIntValueToSession("IsSessionAlive", 1001);
            CheckQueryStringEmbeddedInStateParameter();

            //Save the query string in the session for use when the LogIn page is shown
            //Used for OpenId authentication
            if (!string.IsNullOrEmpty(Request.Url.Query))
            {
                Session["QueryString"] = Request.Url.Query;
            }

            ModelQuickBooks ModelQuickBooks = new ModelQuickBooks();
            // ModelQuickBooks gets this controller so it can call back into the request helpers
            // below.
            ModelQuickBooks.HomeController = this;

            ModelQuickBooks.SetIsSandboxFromUrl();

            // The result decides both whether the connect time is recorded and whether this
            // request's path is stored below.
            bool bRedirecting = await ModelQuickBooks.ProcessRedirectQueryString(Request.QueryString);
            // Runs on each Index hit, so the ST-CustomerId cookie is rewritten every time, even
            // with an empty value when no cid is found.
            SaveQueryStringCustomerIdToCookie();
            
            SetupCustomerAndDatabaseConnectionSessionVars();
            // Read after setup, because CheckCustomerIdChange may have put a new GlobalVars object
            // into the session.
            GlobalVars stGlobalVars = SessionData.GetStGlobalVarsFromSession();
            QueryVarInfoAndSetAppName(stGlobalVars);

            // Set again because OnActionExecuting ran before setup and may have seen GlobalVars
            // from before a tenant change.
            ViewBag.AppName = stGlobalVars.sAppName;
            ViewBag.Title = stGlobalVars.sAppName + "®";

            ViewBag.BrandCssVars = stGlobalVars.sVarinfoBrandCssVars;
            ViewBag.BrandUrls = stGlobalVars.sVarinfoBrandUrls;
            ViewBag.CompanyName = stGlobalVars.sCompanyName;

            if (bRedirecting)
            {
                SetQBConnectTime();
            }

            if (!bRedirecting)
            {
                // Only non-redirect visits store their address, so a redirect leaves the address
                // from an earlier visit in place.
                Session["Request.Url.PathAndQuery"] = Request.Url.PathAndQuery;
            }

            return View();
        }


        /// <summary>
        /// Stores the decoded query string as EmbeddedQueryString for
        /// GetValueFromEmbeddedQueryString. A missing state value, or one without the prefix,
        /// leaves any earlier stored value untouched.
        /// </summary>
        public void CheckQueryStringEmbeddedInStateParameter()
        {
            string sQsEmbeddedInStateParam = Request.QueryString["state"];
            if (string.IsNullOrEmpty(sQsEmbeddedInStateParam))
            {
                return;
            }

            if (sQsEmbeddedInStateParam.StartsWith(EMBEDDEDQUERYSTRINGPREFIX))
            {
                // Replace removes every occurrence of the prefix, not only the leading one.
                string sBase64 = sQsEmbeddedInStateParam.Replace(EMBEDDEDQUERYSTRINGPREFIX, "");
                string sQueryString = Globals.ConvertBase64ToUrlString(sBase64);

                Session["EmbeddedQueryString"] = sQueryString;
            }
        }

        public string GetThisBaseUrl()
        {
            var request = Request;

            return request.Url.GetLeftPart(UriPartial.Authority) + VirtualPathUtility.ToAbsolute("~/");
        }

        public ActionResult About()
        {
            ViewBag.Message = "No description page.";

            return View();
        }

        public ActionResult Contact()
        {
            ViewBag.Message = "No contact page.";

            return View();
        }


        /// <summary>
        /// Called from Index and from session restoration; it must run CheckCustomerIdChange before
        /// the connection check, because a tenant change drops the cached connection so a new one
        /// is built.
        /// </summary>
        public void SetupCustomerAndDatabaseConnectionSessionVars()
        {
            SessionData.SaveIntValueToSession("IsSessionAlive", 1001);

            GlobalVars stGlobalVars = SessionData.GetStGlobalVarsFromSession();
            
            //if the cookie value and the session var's since created don't match, then the user is logging out and back in again
            CheckCustomerIdChange();

            string sCustomerId = GetCustomerIdFromQueryStringOrCookie();
            stGlobalVars.sCustomerId = sCustomerId;
            SessionData.SaveStringValueToSession("CustomerId", sCustomerId);

            // Any non-empty id selects the multi-tenant path; null or empty selects the
            // single-tenant path.
            SessionData.SaveBooleanValueToSession("IsMultiTenant", !string.IsNullOrEmpty(sCustomerId));

            //When we establish the connection, we need to get CustomerId from the cookie so we can find the file or reg settings.
            CheckEstablishDatabaseConnection();
        }


        /// <summary>
        /// Returns at once when the session already holds a connection, so the work below runs once
        /// per session or after the cached connection is cleared. With a customer id, license and
        /// connection details come from the customers server database; without one, a credentials
        /// file is tried, then registry settings. A connection is saved to the session only after
        /// it passes CheckConnection.
        /// </summary>
        public void CheckEstablishDatabaseConnection()
        {
            try
            {
                DatabaseConnection DatabaseConnection = SessionData.GetDatabaseConnectionFromSession();
                if (DatabaseConnection != null)
                {
                    return;
                }

                GlobalVars stGlobalVars = SessionData.GetStGlobalVarsFromSession();

            
                string sCustomerId = GetCustomerIdFromQueryStringOrCookie();
                if (!string.IsNullOrEmpty(sCustomerId))
                {
                    //Then we're going to use the Customer database and everything
                    StCustomersDatabase StCustomersDatabase = new StCustomersDatabase(stGlobalVars);
                    string sResults = "";
                    // sResults is only kept when the customers database cannot be reached.
                    bool bSuccess = StCustomersDatabase.CheckConnection(out sResults);
                    if (bSuccess)
                    {
                        //Update the licensing vars for this user
                        string sError = "";
                        CustomerLicenseVars stCustomerLicenseVars = new CustomerLicenseVars();
                        // A failed license lookup does not stop the connection attempt; the
                        // session just keeps its previous license vars.
                        bSuccess = StCustomersDatabase.CheckCustomerLicenseFromServerDatabase(sCustomerId, ref stCustomerLicenseVars, ref sError);
                        if (bSuccess)
                        {
                            stGlobalVars.CustomerLicenseVars = stCustomerLicenseVars;
                            SessionData.SaveStGlobalVarsToSession(stGlobalVars);
                        }

                        string sConnectionError = "";
                        // The out parameter replaces the null local; the && makes CheckConnection
                        // run only after the lookup succeeded.
                        bSuccess = StCustomersDatabase.CheckCustomerDatabaseFromServerDatabase(sCustomerId, out DatabaseConnection, out sConnectionError);
                        if (bSuccess && DatabaseConnection.CheckConnection(out sConnectionError))
                        {
                            DatabaseConnection.CheckMustUpdateDatabaseVersion();
                            DatabaseConnection.GlobalVars = stGlobalVars;
                            DatabaseConnection.UserLogin = stGlobalVars.UserLogin;
                            DatabaseConnection.GlobalVars = stGlobalVars;
                            DatabaseConnection.dExeVersion = cysafen.Version.dVer;

                            // CopyDatabaseConnectionToGlobalVars reads GlobalVars from the session
                            // again, then the connection is cached for later calls.
                            CopyDatabaseConnectionToGlobalVars(DatabaseConnection);
                            SessionData.SaveDatabaseConnectionToSession(DatabaseConnection);
                            // If the lookup or check fails, the method ends with no cached
                            // connection, so the next call tries again from the start.
                            return;
                        }
                    }
                    else
                    {
                        SessionData.SaveStringValueToSession("ConnectionResults", sResults);
                    }
                }
                else
                {
                    // Single-tenant path: a fresh connection object, filled from a credentials
                    // file or the registry.
                    DatabaseConnection = new DatabaseConnection();
                    DatabaseConnection.UserLogin = stGlobalVars.UserLogin;
                    DatabaseConnection.GlobalVars = stGlobalVars;
                    DatabaseConnection.dExeVersion = cysafen.Version.dVer;

                    // ConnectionResults is rewritten at each stage so that, on failure, it names
                    // the last stage reached.
                    SessionData.SaveStringValueToSession("ConnectionResults", "Trying non-multi-tenant File DSN");

                    string sFileDsnPathname = "";
                    // Reports whether a credentials file was found and returns its path.
                    bool bCredsFileExists = DatabaseConnection.SearchForFileDsn(out sFileDsnPathname);
                    if (bCredsFileExists)
                    {
                        SessionData.SaveStringValueToSession("ConnectionResults", "Trying File DSN: " + sFileDsnPathname);

                        string sConnectResults = "";
                        DatabaseConnection.sFileDsnPathname = sFileDsnPathname;
                        bool bSuccess = DatabaseConnection.LoadFileDsnConnectionValues(out sConnectResults);
                        if (bSuccess)
                        {
                            bSuccess = DatabaseConnection.CheckConnection(out sConnectResults);
                            if (bSuccess)
                            {
                                CopyDatabaseConnectionToGlobalVars(DatabaseConnection);
                                DatabaseConnection.CheckMustUpdateDatabaseVersion();

                                SessionData.SaveDatabaseConnectionToSession(DatabaseConnection);

                                // Null clears the progress message once the connection works.
                                SessionData.SaveStringValueToSession("ConnectionResults", null);
                            }
                            else
                            {
                                sConnectResults = sConnectResults + " \r\n\r\nCredentials file loaded: " + sFileDsnPathname;
                                SessionData.SaveStringValueToSession("ConnectionResults", sConnectResults);
                            }
                        }
                        else
                        {
                            sConnectResults = sConnectResults + " \r\n\r\nCannot load credentials file: " + sFileDsnPathname;
                            SessionData.SaveStringValueToSession("ConnectionResults", sConnectResults);
                        }
                    }
                    else
                    {
                        string sFileDsnMissingError = "Credentials file not found";
                        SessionData.SaveStringValueToSession("ConnectionResults", sFileDsnMissingError);

                        // Registry fallback; only a non-empty sFileDsnPathname from the registry
                        // leads to a connection attempt.
                        DatabaseConnection.LoadSettingsFromReg();

                        bool bHasDataSource = !string.IsNullOrEmpty(DatabaseConnection.sDataSource);
                        bool bHasFileDsnPathname = !string.IsNullOrEmpty(DatabaseConnection.sFileDsnPathname);
                        bool bFileDsnPahnameFileExists = bHasFileDsnPathname && System.IO.File.Exists(DatabaseConnection.sFileDsnPathname);

                        if (bHasFileDsnPathname)
                        {
                            string sConnectionResults = "";
                            bool bSuccess = DatabaseConnection.CheckConnection(out sConnectionResults);
                            if (bSuccess)
                            {
                                CopyDatabaseConnectionToGlobalVars(DatabaseConnection);
                                DatabaseConnection.CheckMustUpdateDatabaseVersion();

                                SessionData.SaveDatabaseConnectionToSession(DatabaseConnection);

                                SessionData.SaveStringValueToSession("ConnectionResults", null);
                            }
                            else
                            {
                                sConnectionResults = sConnectionResults + sFileDsnMissingError + " \r\n\r\nCredentials file loaded from registry: " + sFileDsnPathname;
                                SessionData.SaveStringValueToSession("ConnectionResults", sConnectionResults);
                            }
                        }
                        else
                        {
                            // Reached when the registry gave no credentials path, so nothing is
                            // tried and no connection is cached.
                            SessionData.SaveStringValueToSession("ConnectionResults", "bHasFileDsnPathname=false: No registry settings: " + DatabaseConnection.sFileDsnPathname);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The stack trace is passed through ReplaceDirectoriesWithCodebase before it is
                // stored for display.
                string sErrMsg = ex.Message + "\r\n" + ReplaceDirectoriesWithCodebase(ex.StackTrace);

                // Any exception clears the cached connection, so the next call starts over rather
                // than reusing a half-built one.
                SessionData.SaveDatabaseConnectionToSession(null);
                SessionData.SaveStringValueToSession("ConnectionResults", sErrMsg);
            }
        }
        
        
        /// <summary>
        /// When the session is no longer alive, this sets RestoringSession so
        /// GetCustomerIdFromQueryStringOrCookie falls back to the ST-CustomerId cookie, then
        /// rebuilds tenant, connection, login and layout. If the result still lacks a user id or a
        /// connection string, the session is marked dead again.
        /// </summary>
        public void CheckReestablishDatabaseConnectionAndSession()
        {
            try
            {
                bool bSessionAlive = SessionData.IsSessionAlive();

                if (bSessionAlive == false)
                {
                    SessionData.SaveIntValueToSession("RestoringSession", 1);
                    // Clearing the cached connection keeps CheckEstablishDatabaseConnection from
                    // returning early with an old one.
                    SessionData.SaveDatabaseConnectionToSession(null);

                    SetupCustomerAndDatabaseConnectionSessionVars();

                    // Runs after the connection setup, which has already copied the connection
                    // settings into GlobalVars.
                    CheckReconstructUserLoginFromCookies();
                    ReconstructFullSizeAppFromCookie();

                    GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();
                    if (
                        GlobalVars == null
                        || GlobalVars.UserLogin == null
                        || string.IsNullOrEmpty(GlobalVars.UserLogin.sUserId)
                        || string.IsNullOrEmpty(GlobalVars.sSQLConnect)
                        )
                    {
                        SessionData.KillSessionAlive();
                    }
                }
            }
            catch (System.Exception ex)
            {
                string sResults = ex.Message;

                //just be sure to killit
                SessionData.KillSessionAlive();
            }
            finally
            {
                // Reset in finally so the cookie fallback for the customer id ends even when
                // restoration throws.
                if (SessionData.IsRestoringSession())
                {
                    SessionData.SaveIntValueToSession("RestoringSession", 0);
                }
            }
        }

        
        /// <summary>
        /// Fills in UserLogin only when it has no user id yet. The user name comes from the
        /// decrypted ST-otoken cookie, and an ST-LoginUsername session value overrides it. The name
        /// is mapped to an id, the user record is loaded and copied into UserLogin, the thread
        /// locale is set, and GlobalVars is saved back. Each empty result along the way stops the
        /// method early.
        /// </summary>
        protected void CheckReconstructUserLoginFromCookies()
        {
            GlobalVars GlobalVars = SessionData.GetStGlobalVarsFromSession();
            if (GlobalVars == null)
            {
                return;
            }


            if (GlobalVars.UserLogin == null)
            {
                GlobalVars.UserLogin = new UserLogin(GlobalVars);
            }

            if (!string.IsNullOrEmpty(GlobalVars.UserLogin.sUserId))
            {
                return;
            }


            string sUserId = "";
            HttpCookie cookie2 = HttpContext.Request.Cookies["ST-otoken"];
            if (cookie2 != null && !string.IsNullOrEmpty(cookie2.Value))
            {
                // The cookie holds the user name encrypted; Globals.Decrypt turns it back into the
                // name passed to QueryByName.
                sUserId = Globals.Decrypt(cookie2.Value, "TOKEN_KEY_PLACEHOLDER");
            }



            if (Session["ST-LoginUsername"] != null)
            {
                sUserId = Session["ST-LoginUsername"] as string;
            }

            if (string.IsNullOrEmpty(sUserId))
            {
                return;
            }

            // An empty result means no user matches that name.
            string strID = new UserSet(GlobalVars).QueryByName(sUserId);
            if (string.IsNullOrEmpty(strID))
            {
                return;
            }

            UserSet UserSet = new BaseDataSet(GlobalVars).GetUserSet(strID, true);
            if (UserSet == null)
            {
                return;
            }

            UserSet.FillUserLoginFromUserSet(UserSet, ref GlobalVars.UserLogin);
            GlobalVars.UserLogin.CheckSetCurrentThreadLocale();

            SessionData.SaveStGlobalVarsToSession(GlobalVars);
        }


        /// <summary>
        /// A missing cookie counts as false.
        /// </summary>
        public bool GetShowTapToStartFromCookie()
        {
            HttpCookie cookie = HttpContext.Request.Cookies["ST-ShowTapToStart"];
            if (cookie == null)
            {
                return false;
            }

            return Globals.StringToBool(cookie.Value);
        }

        

        /// <summary>
        /// Reads the flag written by SetupCustomerAndDatabaseConnectionSessionVars.
        /// </summary>
        private bool IsMultiTenant()
        {
            //UGH! There's got to be a better way to store this global boolean
            return SessionData.GetBooleanValueFromSession("IsMultiTenant");
        }

        /// <summary>
        /// The comparison ignores case, so ABC and abc count as the same tenant, but string.Compare
        /// treats null and an empty string as different. On a change, a fresh GlobalVars with the
        /// web flag, an empty login and the new id replaces the session's, and the cached
        /// connection is dropped so it is rebuilt for the new tenant.
        /// </summary>
        private void CheckCustomerIdChange()
        {
            string sCustomerId = GetCustomerIdFromQueryStringOrCookie();
            string sSessionCustomerId = SessionData.GetStringValueFromSession("CustomerId");

            if (string.Compare(sCustomerId, sSessionCustomerId, true) != 0)
            {
                GlobalVars stGlobalVars = new GlobalVars();
                stGlobalVars.bWebInterface = true;
                stGlobalVars.UserLogin = new UserLogin(stGlobalVars);   // as the session's own (SessionData): the connection's checks need a login

                stGlobalVars.sCustomerId = sCustomerId;

                SessionData.SaveStGlobalVarsToSession(stGlobalVars);
                SessionData.SaveDatabaseConnectionToSession(null);
            }
        }

        /// <summary>
        /// The id comes from cid in the URL, else from the embedded query string, where a missing
        /// key can leave the value null.
        /// </summary>
        public void SaveQueryStringCustomerIdToCookie()
        {
            string sCustomerId = Request.QueryString["cid"];

            if (string.IsNullOrEmpty(sCustomerId))
            {
                sCustomerId = "";
            }
            
            if (string.IsNullOrEmpty(sCustomerId))
            {
                sCustomerId = GetCustomerIdFromEmbeddedQueryString();
            }

            HttpCookie cookie = new HttpCookie("ST-CustomerId");

            // Removed from both collections so the old value is not kept alongside the new one.
            HttpContext.Response.Cookies.Remove("ST-CustomerId");
            HttpContext.Request.Cookies.Remove("ST-CustomerId");

            // Kept for 365 days and sent only over HTTPS.
            cookie.Expires = System.DateTime.Now.AddDays(365);
            cookie.Value = sCustomerId;
            cookie.Secure = true;
            HttpContext.Response.SetCookie(cookie);
        }

        /// <summary>
        /// Returns null when the cookie is absent; here it is read only while a session is being
        /// restored.
        /// </summary>
        public string GetQueryStringCustomerIdFromCookie()
        {
            HttpCookie cookie = HttpContext.Request.Cookies["ST-CustomerId"];
            if (cookie == null)
            {
                return null;
            }

            return cookie.Value;
        }


        /// <summary>
        /// A missing cookie means the full-size layout, matching the bFullSizeApp default.
        /// </summary>
        public bool GetFullSizeAppFromCookie()
        {
            HttpCookie cookie = HttpContext.Request.Cookies["ST-FullSizeApp"];
            if (cookie == null)
            {
                return true;
            }

            return Globals.StringToBool(cookie.Value);
        }


        /// <summary>
        /// Precedence: cid in the URL, then cid in the embedded query string, then the cookie only
        /// while restoring a session; otherwise null. So a normal visit without cid takes the
        /// single-tenant path even if the cookie holds an id.
        /// </summary>
        public string GetCustomerIdFromQueryStringOrCookie()
        {
            string sCustomerId = Request.QueryString["cid"];
            if (!string.IsNullOrEmpty(sCustomerId))
            {
                return sCustomerId;
            }

            sCustomerId = GetCustomerIdFromEmbeddedQueryString();
            if (!string.IsNullOrEmpty(sCustomerId))
            {
                return sCustomerId;
            }

            bool bRestoringSession = SessionData.IsRestoringSession();
            if (bRestoringSession)
            {
                return GetQueryStringCustomerIdFromCookie();
            }

            return null;
        }


        public string GetCustomerIdFromEmbeddedQueryString()
        {
            return GetValueFromEmbeddedQueryString("cid");
        }


        /// <summary>
        /// Returns an empty string when nothing is embedded or nothing parses, but null when the
        /// key is absent; for example, cid=7&amp;x=1 gives 7 for cid and null for qbsandbox.
        /// Callers test with IsNullOrEmpty, which treats both the same.
        /// </summary>
        public string GetValueFromEmbeddedQueryString(string sKey)
        {
            string sQueryString = Session["EmbeddedQueryString"] as string;
            if (string.IsNullOrEmpty(sQueryString))
            {
                return "";
            }

            NameValueCollection nvc = System.Web.HttpUtility.ParseQueryString(sQueryString);

            if (nvc == null || nvc.Count == 0)
            {
                return "";
            }

            return nvc[sKey];
        }

        /// <summary>
        /// A true URL value wins at once; a false or missing one lets the embedded query string
        /// decide.
        /// </summary>
        public bool GetQbSandboxModeFromQueryString()
        {
            string sQbSandboxMode = Request.QueryString["qbsandbox"];
            bool bSandboxMode = Globals.StringToBool(sQbSandboxMode);
            if (bSandboxMode)
            {
                return true;
            }

            string sQbSandboxModeFromQs = GetValueFromEmbeddedQueryString("qbsandbox");
            bSandboxMode = Globals.StringToBool(sQbSandboxModeFromQs);

            return bSandboxMode;
        }



        /// <summary>
        /// A session value wins whenever it exists; only then is the cookie read, and it defaults
        /// to true.
        /// </summary>
        public bool GetFullSizeAppFromSessionOrCookie()
        {
            object o = Session["ST-FullSizeApp"];
            if (o != null)
            {
                return SessionData.GetFullSizeAppFromSession();
            }

            return GetFullSizeAppFromCookie();
        }

        public void ReconstructFullSizeAppFromCookie()
        {
            // Saving the result back means later calls read the session and stop consulting the
            // cookie.
            bFullSizeApp = GetFullSizeAppFromSessionOrCookie();
            SessionData.SaveFullSizeAppToSession(bFullSizeApp);
        }


        /// <summary>
        /// Reads GlobalVars fresh from the session, so it updates whatever object
        /// CheckCustomerIdChange left there. It then points the connection at that same object
        /// before saving it.
        /// </summary>
        private void CopyDatabaseConnectionToGlobalVars(DatabaseConnection DatabaseConnection)
        {
            GlobalVars stGlobalVars = SessionData.GetStGlobalVarsFromSession();

            stGlobalVars.sSQLConnect = DatabaseConnection.sSQLConnect;
            stGlobalVars.sSQLConnectServer = DatabaseConnection.sSQLConnectServer;
            stGlobalVars.sSQLConnectDatabase = DatabaseConnection.sSQLConnectDatabase;
            stGlobalVars.sSQLConnectUsername = DatabaseConnection.sSQLConnectUsername;
            stGlobalVars.sSQLConnectPassword = DatabaseConnection.sSQLConnectPassword;
            stGlobalVars.bSQLConnectWindowsAuth = DatabaseConnection.bSQLConnectWindowsAuth;
            stGlobalVars.bMsAccess = DatabaseConnection.IsMsAccess();

            stGlobalVars.sFileDsnPathname = DatabaseConnection.sFileDsnPathname;

            DatabaseConnection.GlobalVars = stGlobalVars;

            SessionData.SaveStGlobalVarsToSession(stGlobalVars);
        }


        /// <summary>
        /// Takes the cached connection or a new one, reloads file credentials and tests them. The
        /// settings are copied into GlobalVars even when the test fails, and on failure the
        /// connection's error fields are appended to sResults.
        /// </summary>
        private bool CheckDatabaseConnection(out string sResults)
        {
            GlobalVars stGlobalVars = SessionData.GetStGlobalVarsFromSession();

            DatabaseConnection DatabaseConnection = SessionData.GetDatabaseConnectionFromSession();
            if (DatabaseConnection == null)
            {
                DatabaseConnection = new DatabaseConnection();
            }
            DatabaseConnection.GlobalVars = stGlobalVars;

            bool bFoundCrdentials = DatabaseConnection.LoadFileDsnConnectionValues(out sResults);
            if (bFoundCrdentials == false)
            {
                // When the credentials cannot be loaded, sResults keeps the load message and
                // GlobalVars is left unchanged.
                return false;
            }

            sResults = "";
            bool bConnected = DatabaseConnection.CheckConnection(out sResults);

            CopyDatabaseConnectionToGlobalVars(DatabaseConnection);

            if (!bConnected)
            {
                sResults = sResults + "\r\n\r\n" + DatabaseConnection.sConnectionError + "\r\n\r\n" + DatabaseConnection.sAdditionalConnectionErrorMsg;
            }

            DatabaseConnection.CheckMustUpdateDatabaseVersion();

            // The result comes from the connection's bConnectionSuccess field, not from the local
            // bConnected.
            return DatabaseConnection.bConnectionSuccess;
        }

    }
}
