using cysafen;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FenmeNex_Web.Controllers;

namespace FenmeNex_Web.Filters
{
    /// <summary>
    /// Per-call Zapier API-key auth.
    ///
    /// Every request carries a customer id and an api-key; the
    /// filter opens the database for that customer (or a file
    /// DSN when no customer id is given), validates the api-key
    /// against the customer's ZapierApiKey table, then hands a
    /// fresh GlobalVars with UserLogin scoped to the api-key's
    /// owning user to the controller via ZapierGlobalVars.
    /// </summary>
    public class ZapierApiKeyFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // The request must provide an API key; a customer id is optional and selects which
            // database is opened.
            var req = filterContext.HttpContext.Request;
            //
            // Headers first (preferred); fall back to query
            // string. Header values win when both shapes are
            // present.
            var sCidHeader = req.Headers["X-ST-Customer-Id"] ?? "";
            var sKeyHeader = req.Headers["X-ST-Api-Key"]     ?? "";
            //
            if (string.IsNullOrEmpty(sKeyHeader))
            {
                // Backwards-compat with the older Authorization:
                // Bearer header form.
                var sAuth = req.Headers["Authorization"] ?? "";
                if (sAuth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                {
                    // Skips the 7 characters of "Bearer " and trims, so "Bearer  abc " gives
                    // "abc".
                    sKeyHeader = sAuth.Substring(7).Trim();
                }
            }
            //
            // record the source of the api-key for the debug log
            var sKeySource = "header";
            //
            if (string.IsNullOrEmpty(sKeyHeader))
            {
                // The query string is read only when no header form gave a key; sKeySource then
                // records that it came from the query string.
                sKeyHeader = req.QueryString["apiKey"] ?? "";
                sKeySource = "querystring";
            }
            if (string.IsNullOrEmpty(sCidHeader))
            {
                sCidHeader = req.QueryString["customerId"] ?? "";
            }
            //
            if (string.IsNullOrEmpty(sKeyHeader))
            {
                // A missing key is rejected before any database work, for header, bearer and query
                // string alike.
                filterContext.Result = Reject("Missing X-ST-Api-Key header");
                return;
            }
            //
            // Build a request-scoped GlobalVars.
            var requestGv = new GlobalVars();
            requestGv.bWebInterface = true;
            requestGv.UserLogin = new UserLogin(requestGv);
            //
            DatabaseConnection conn;
            string sConnError;
            // The database must be opened before the key can be checked, because the keys are
            // stored in the customer's own database.
            if (!EstablishConnection(requestGv, sCidHeader, out conn, out sConnError))
            {
                filterContext.Result = Reject("Database connection failed: " + sConnError);
                return;
            }
            //
            CopyConnectionToGlobalVars(requestGv, conn);
            //
            // Now validate the api-key against the connected
            // DB's ZapierApiKey table.
            var keySet = new ZapierApiKeySet(requestGv);
            string sUserId, sAccessMode;
            int nTrace;
            if (!keySet.TryAuthenticateKey(sKeyHeader, out sUserId, out nTrace, out sAccessMode))
            {
                cysafen.ZapierDebugSet.Log(
                    requestGv,
                    "ZapierApiKeyFilter",
                    "Auth failed: " + sAccessMode + " keySource=" + sKeySource + " cid=" + sCidHeader,
                    "Warning",
                    "");
                // The caller receives the reason that TryAuthenticateKey returned in sAccessMode.
                filterContext.Result = Reject(sAccessMode);
                return;
            }
            //
            requestGv.nZapierTraceLevel = nTrace;
            //
            var sActionName = filterContext.RouteData.Values["action"] as string ?? "";
            cysafen.ZapierDebugSet.Log(
                requestGv,
                 "ZapierApiKeyFilter",
                 $"Auth OK: userId={sUserId} action={sActionName} keySource={sKeySource} cid=" + sCidHeader,
                 "Info",
                 "");
            //
            // Stash the userId on the UserLogin so the cysafen.*
            // calls inside the action see the caller's user.
            requestGv.UserLogin.sUserId = sUserId;
            //
            // Stash on the controller; the actions read from
            // ZapierGlobalVars.
            if (filterContext.Controller is ZapierController zc)
            {
                zc.ZapierGlobalVars = requestGv;
            }
            //
            base.OnActionExecuting(filterContext);
        }
        //
        private static bool EstablishConnection(GlobalVars GlobalVars, string sCid, out DatabaseConnection DatabaseConnection, out string sError)
        {
            // Out values start empty, so each failure path returns a defined result.
            DatabaseConnection = null;
            sError = "";
            //
            // Customer id given: route to that customer's DB via
            // the central customer registry.
            if (!string.IsNullOrEmpty(sCid))
            {
                StCustomersDatabase stCustomersDatabase = new StCustomersDatabase(GlobalVars);
                string sRegistryError;
                if (!stCustomersDatabase.CheckConnection(out sRegistryError))
                {
                    sError = "Cannot reach customer registry: " + sRegistryError;
                    return false;
                }
                //
                DatabaseConnection customerConnection;
                string sCustomerError;
                bool bFound = stCustomersDatabase.CheckCustomerDatabaseFromServerDatabase(sCid, out customerConnection, out sCustomerError);
                // Either a false result or a null connection counts as not found; the registry's
                // own message is used when it has one.
                if (!bFound || customerConnection == null)
                {
                    sError = string.IsNullOrEmpty(sCustomerError) ? "Customer not found: " + sCid : sCustomerError;
                    return false;
                }
                //
                customerConnection.CheckConnection(out sCustomerError);
                // Success is read from bConnectionSuccess, not from the return value of
                // CheckConnection.
                if (!customerConnection.bConnectionSuccess)
                {
                    sError = string.IsNullOrEmpty(sCustomerError) ? "Customer database connection failed" : sCustomerError;
                    return false;
                }
                //
                customerConnection.GlobalVars = GlobalVars;
                customerConnection.UserLogin = GlobalVars.UserLogin;
                DatabaseConnection = customerConnection;
                return true;
            }
            //
            // No customer id: fall back to a file DSN on this server.
            DatabaseConnection fileDsnConnection = new DatabaseConnection();
            fileDsnConnection.GlobalVars = GlobalVars;
            fileDsnConnection.UserLogin = GlobalVars.UserLogin;
            string sFileDsn;
            if (!fileDsnConnection.SearchForFileDsn(out sFileDsn))
            {
                sError = "No customer ID supplied and no file DSN found";
                return false;
            }
            fileDsnConnection.sFileDsnPathname = sFileDsn;
            string sErr;
            // Errors from loading the DSN values feed into CheckConnection through the same sErr,
            // and its result decides success.
            fileDsnConnection.LoadFileDsnConnectionValues(out sErr);
            fileDsnConnection.CheckConnection(out sErr);
            if (!fileDsnConnection.bConnectionSuccess)
            {
                sError = string.IsNullOrEmpty(sErr) ? "File DSN connection failed" : sErr;
                return false;
            }
            DatabaseConnection = fileDsnConnection;
            return true;
        }
        //
        private static void CopyConnectionToGlobalVars(GlobalVars GlobalVars, DatabaseConnection conn)
        {
            GlobalVars.sSQLConnect            = conn.sSQLConnect;
            GlobalVars.sSQLConnectServer      = conn.sSQLConnectServer;
            GlobalVars.sSQLConnectDatabase    = conn.sSQLConnectDatabase;
            GlobalVars.sSQLConnectUsername    = conn.sSQLConnectUsername;
            GlobalVars.sSQLConnectPassword    = conn.sSQLConnectPassword;
            GlobalVars.bSQLConnectWindowsAuth = conn.bSQLConnectWindowsAuth;
            // The Access flag comes from the connection type, not from a stored field.
            GlobalVars.bMsAccess              = conn.IsMsAccess();
            GlobalVars.sFileDsnPathname       = conn.sFileDsnPathname;
            // Points the connection back at the request's GlobalVars.
            conn.GlobalVars = GlobalVars;
        }
        //
        private static ZapierUnauthorizedResult Reject(string sMessage)
        {
            return new ZapierUnauthorizedResult(sMessage);
        }
    }
    //
    /// <summary>
    /// 401 response carrying a JSON body so client tools
    /// see a machine-readable reason.
    /// </summary>
    public class ZapierUnauthorizedResult : JsonResult
    {
        private readonly string _sMessage;
        public ZapierUnauthorizedResult(string sMessage)
        {
            _sMessage = sMessage;
            JsonRequestBehavior = JsonRequestBehavior.AllowGet;
        }
        public override void ExecuteResult(ControllerContext context)
        {
            // The 401 status is set on every execution, before the JSON body is written.
            context.HttpContext.Response.StatusCode = 401;
            // The body is built here, at execution time, from the message captured in the
            // constructor.
            Data = new { success = false, message = _sMessage };
            base.ExecuteResult(context);
        }
    }
}
