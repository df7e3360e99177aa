/*
 * Connects one web session to QuickBooks Online through Intuit's OAuth2 and data-service
 * libraries, then moves records between the local data sets and the connected company in both
 * directions. GetQuickBooksRedirectUrl stores an OAuth2Client and a state string in the session.
 * ProcessRedirectQueryString checks that state on the callback, exchanges the code for tokens and
 * saves them through QuickBooksSet, so later requests can reload them with
 * CheckLoadQuickBooksStoredCredentials and renew them with TryRefreshToken. Customer import and
 * time/expense export run one record per call: a Query...Count method stores a total and a zero
 * cursor in the session, each Import/ExportNext call advances the cursor, and an End... method
 * resets it. Filters come from GetPropertyObjectValue, and export creates any missing customers,
 * employees, vendors, items and accounts before it adds time activities, purchases or invoices.
 */
using Google.Apis.Sheets.v4.Data;
using Google.Apis.Sheets.v4;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using Google.Apis.Drive.v3;
using Intuit.Ipp.Core;
using Intuit.Ipp.Data;
using Intuit.Ipp.OAuth2PlatformClient;
using Intuit.Ipp.QueryFilter;
using Intuit.Ipp.DataService;
using Intuit.Ipp.Security;
using Intuit.Ipp.LinqExtender;
using Newtonsoft.Json;
using FenmeNex_Web.Controllers;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Mvc;
using System.Threading.Tasks;
using Microsoft.VisualBasic;
using System.Collections.Specialized;
using System.Security.Claims;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using static System.Net.Mime.MediaTypeNames;
using System.Collections.Generic;
using cysafen;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Data;
using Globals = cysafen.Globals;

namespace FenmeNex_Web.Models
{
    /// <summary>
    /// Keeps no connection state in its own fields: realm, tokens, flags, company text and errors
    /// all live in HomeController.Session, so a new instance per request sees the same connection.
    /// HomeController must be assigned before any property or method that touches the session is
    /// used.
    /// </summary>
    public class ModelQuickBooks
    {

        /// <summary>
        /// CreateOAuth2Client uses the sandbox pair when GetIsSandboxFromUrl is true and the
        /// production pair otherwise. The client id and secret must belong to the same pair, or the
        /// token exchange and refresh calls will be rejected.
        /// </summary>
        private string sandboxclientid = "YOUR_SANDBOX_CLIENT_ID";
        private string sandboxclientsecret = "YOUR_SANDBOX_CLIENT_SECRET";
        private string productionclientid = "YOUR_PRODUCTION_CLIENT_ID";
        private string productionclientsecret = "YOUR_PRODUCTION_CLIENT_SECRET";

        /// <summary>
        /// Supplies the session, the request, the user, the base URL and the sandbox query-string
        /// flag; almost every member dereferences it without a null check.
        /// </summary>
        public HomeController HomeController;

        /// <summary>
        /// Overwritten with the current base URL by each method that builds an OAuth2Client, and
        /// passed to that client as its redirect address, so it tracks the host of the current
        /// request.
        /// </summary>
        private string ThisUrl = "";
        /// <summary>
        /// Prefix for the session keys and cookie names that GetContentPropertyValue reads, e.g.
        /// "QBEXPORTTIME" gives keys such as "QBEXPORTTIME-Billed_Property".
        /// BuildExportRecordsWhereClause sets it. Until then it is empty, so reads use keys such as
        /// "-Active_Property".
        /// </summary>
        public string PropertyContentType = "";

        /// <summary>
        /// Session-backed QuickBooks company id. This and the two token properties return null when
        /// the key was never set, and callers test them with IsNullOrEmpty, so null and "" both
        /// count as missing.
        /// </summary>
        public string RealmId
        {
            get { return HomeController.Session["QBRealmId"] as string; }
            set { HomeController.Session["QBRealmId"] = value; }
        }
        public string AccessToken
        {
            get { return HomeController.Session["QBAccessToken"] as string; }
            set { HomeController.Session["QBAccessToken"] = value; }
        }
        public string RefreshToken
        {
            get { return HomeController.Session["QBRefreshToken"] as string; }
            set { HomeController.Session["QBRefreshToken"] = value; }
        }
        /// <summary>
        /// A missing session value reads as false. ApiCallGetQbCompanyInfo clears the flag before
        /// each call and sets it again only after a successful company query, and Disconnect clears
        /// it. QueryCustomerCount and QueryExportRecordCount refuse to run while it is false.
        /// </summary>
        public bool IsConnected
        {
            get { if(HomeController.Session["QBIsConnected"] == null) return false; return (bool)HomeController.Session["QBIsConnected"]; }
            set { HomeController.Session["QBIsConnected"] = value; }
        }
        /// <summary>
        /// Once stored as true, GetIsSandboxFromUrl returns true for the rest of the session,
        /// whatever the host or query string says.
        /// </summary>
        public bool IsSandbox
        {
            get { if (HomeController.Session["QBIsSandbox"] == null) return false; return (bool)HomeController.Session["QBIsSandbox"]; }
            set { HomeController.Session["QBIsSandbox"] = value; }
        }
        /// <summary>
        /// Reading this property can load credentials from the store into the session, through
        /// CheckLoadQuickBooksStoredCredentials, before the three values are tested. All three must
        /// be non-empty for it to return true.
        /// </summary>
        public bool HasQuickBooksStoredCredentials
        {
            get
            {
                CheckLoadQuickBooksStoredCredentials();
                

                if (string.IsNullOrEmpty(RealmId))
                    return false;
                if (string.IsNullOrEmpty(AccessToken))
                    return false;
                if (string.IsNullOrEmpty(RefreshToken))
                    return false;
                return true;
            }
        }
        public string CompanyInfo
        {
            get { return HomeController.Session["QBCompanyInfo"] as string; }
            set { HomeController.Session["QBCompanyInfo"] = value; }
        }
        /// <summary>
        /// True whenever the stored error text is non-empty; a whitespace-only value still counts
        /// as an error.
        /// </summary>
        public bool HasQbError
        {
            get 
            {
                string sError = HomeController.Session["QBError"] as string;
                if (string.IsNullOrEmpty(sError))
                    return false;
                return true; 
            }
        }
        /// <summary>
        /// Most catch blocks append to this text rather than replace it, so messages pile up across
        /// calls. It is reset only in ProcessRedirectQueryString, before a token exchange, and in
        /// EnsureQuickBooksConnectionIsValid, after a refresh.
        /// </summary>
        public string QbLastError
        {
            get { return HomeController.Session["QBError"] as string; }
            set { HomeController.Session["QBError"] = value; }
        }
        /// <summary>
        /// Returns true even when no stored credentials could be loaded; callers learn the real
        /// state from HasQuickBooksStoredCredentials or the token properties.
        /// </summary>
        public bool Build()
        {
            CheckLoadQuickBooksStoredCredentials();
            return true;
        }
        /// <summary>
        /// ORs three signals: a base URL containing "localhost" (case-insensitive), the sandbox
        /// flag from the query string, and the IsSandbox value stored in the session. For example,
        /// a production host with no flag and a false session value gives false, and any one true
        /// signal gives true. It does not write the session; SetIsSandboxFromUrl does.
        /// </summary>
        public bool GetIsSandboxFromUrl()
        {
            ThisUrl = this.HomeController.GetThisBaseUrl();
            bool bIsSandbox = ThisUrl.ToLower().Contains("localhost");
            bool bSandboxMode = this.HomeController.GetQbSandboxModeFromQueryString();
            if(bSandboxMode == true)
            {
                bIsSandbox = true;
            }
            if(this.IsSandbox == true)
            {
                bIsSandbox = true;
            }
            return bIsSandbox;
        }
        /// <summary>
        /// Persists the computed mode, and because GetIsSandboxFromUrl ORs in the stored value, a
        /// true result stays true for the rest of the session.
        /// </summary>
        public void SetIsSandboxFromUrl()
        {
            bool bIsSandbox = GetIsSandboxFromUrl();
            this.IsSandbox = bIsSandbox;
        }
        /// <summary>
        /// Builds a new client on each call. The same environment choice must be used for
        /// authorisation, code exchange, refresh and revocation, so each of those paths goes
        /// through this method or through the client saved in the session.
        /// </summary>
        public OAuth2Client CreateOAuth2Client()
        {
            ThisUrl = this.HomeController.GetThisBaseUrl();
            bool bIsSandbox = this.GetIsSandboxFromUrl();
            OAuth2Client oauthClient = null;
            if (bIsSandbox == true)
            {
                oauthClient = new OAuth2Client(sandboxclientid, sandboxclientsecret, ThisUrl, "sandbox");
            }
            else
            {
                oauthClient = new OAuth2Client(productionclientid, productionclientsecret, ThisUrl, "production");
            }
            return oauthClient;
        }
        /// <summary>
        /// Builds the Intuit authorisation URL and, as a side effect, stores the client and the
        /// issued state in the session for the callback. The state carries the caller's query
        /// string: the saved "QueryString" session value, or "cid=" plus the session CustomerId
        /// when none was saved. For example, CustomerId "42" gives the query string "cid=42", which
        /// is encoded and prefixed with "QUERYSTRING-". sError is always returned empty.
        /// </summary>
        public string GetQuickBooksRedirectUrl(out string sError)
        {
            sError = "";
            string sLog = "";

            ThisUrl = this.HomeController.GetThisBaseUrl();

            string sState = "";
            string sQueryString = this.HomeController.Session["QueryString"] as string;
            if (string.IsNullOrEmpty(sQueryString) == true)
            {
                sLog += "No QueryString. Building one from session CustomerId";
                string sCustomerId = SessionData.GetStringValueFromSession("CustomerId");
                if (string.IsNullOrEmpty(sCustomerId) == false)
                {
                    sQueryString = "cid=" + sCustomerId;
                }
                else
                {
                    sLog += "No CustomerId to build querystring from";
                }
            }
            if (string.IsNullOrEmpty(sQueryString) == false)
            {
                // The query string is encoded so that it can travel inside the OAuth state
                // parameter and come back on the redirect.
                string sBase64Url = Globals.ConvertUrlStringToBase64(sQueryString);

                //State has to be different, otherwise tryrefreshtokens fails from different query strings sending the same state output
                sState = "QUERYSTRING-" + sBase64Url;
                sLog += " BUILDING STATE: QueryString: " + sQueryString + " State" + sState;
            }
            else
            {
                sLog += "Still no QueryString!";
            }

            if (string.IsNullOrWhiteSpace(sState) == true)
            {
                sLog += " No State string to embed into redirect Url!";
            }

            string redirecturl = "";
            // Only the Accounting scope is requested, which covers the company, customer,
            // employee, vendor, item, account and transaction calls made later in this class.
            var segments = new List<OidcScopes>();
            segments.Add(OidcScopes.Accounting);

            OAuth2Client oauthClient = this.CreateOAuth2Client();

            // Without a state the URL carries none, and ProcessRedirectQueryString will then
            // reject the callback, because it requires a non-empty state that equals the issued
            // one.
            if (string.IsNullOrEmpty(sState) == true)
            {
                redirecturl = oauthClient.GetAuthorizationURL(segments);
            }
            else
            {
                redirecturl = oauthClient.GetAuthorizationURL(segments, sState);
            }

            // GetAuthTokensAsync reads this same client back to exchange the code, and
            // ProcessRedirectQueryString compares the callback state with the stored value. Both
            // keys must therefore be written before the user is sent to Intuit.
            this.HomeController.Session["OAuth2Client"] = oauthClient;
            this.HomeController.Session["QBOAuthState"] = sState;

            return redirecturl;
        }
        /// <summary>
        /// Handles the Intuit callback. It accepts only when code, state and realmId are all
        /// present and the state matches the issued one exactly (ordinal comparison). It then
        /// exchanges the code, saves the tokens and probes the company. It returns false for a null
        /// collection, a mismatch, missing tokens after the exchange, or an exception, and true
        /// once tokens are saved, even if the company probe fails.
        /// </summary>
        public async Task<bool> ProcessRedirectQueryString(NameValueCollection QueryString)
        {
            if (QueryString == null)
                return false;

            try
            {
                string sCode = QueryString["code"];
                string sError = QueryString["error"];
                string sState = QueryString["state"];           // string set in our redirect, should contain cid and mode
                string sRealmId = QueryString["realmId"];
                string sIssuedState = this.HomeController.Session["QBOAuthState"] as string;

                if (!string.IsNullOrEmpty(sCode) && !string.IsNullOrEmpty(sState) && !string.IsNullOrEmpty(sRealmId)
                    && string.Equals(sState, sIssuedState, StringComparison.Ordinal))
                {
                    // The issued state is cleared before the exchange, so replaying the same
                    // callback fails the equality check above.
                    this.HomeController.Session["QBOAuthState"] = null;
                    this.QbLastError = "";

                    // The exchange stores realm and tokens in the session instead of returning
                    // them, so success is judged by reading AccessToken and RefreshToken
                    // afterwards.
                    await this.GetAuthTokensAsync(sCode, sRealmId);

                    if (string.IsNullOrEmpty(this.AccessToken) == true || string.IsNullOrEmpty(this.RefreshToken) == true)
                    {
                        return false;
                    }

                    // This local named Globals holds the session GlobalVars and hides the
                    // cysafen.Globals alias inside this block.
                    GlobalVars Globals = SessionData.GetStGlobalVarsFromSession();

                    // Saving here is what lets CheckLoadQuickBooksStoredCredentials restore the
                    // connection in later sessions without another authorisation.
                    QuickBooksSet.SaveOAuthCredentials(Globals, this.RealmId, this.AccessToken, this.RefreshToken);


                    Exception OutException;
                    // Called for its side effects: it fills CompanyInfo and sets IsConnected. The
                    // callback still returns true when this probe fails.
                    bool bOkay = ApiCallGetQbCompanyInfo(out OutException);


                    return true;
                }
            }
            catch(Exception ex)
            {
                // The full exception text, and the inner exception when there is one, are appended
                // so that HasQbError and QbLastError can show why the callback failed.
                this.QbLastError = this.QbLastError + "ProcessRedirectQueryString: " + ex.ToString() + System.Environment.NewLine ;

                if(ex.InnerException != null)
                {
                    this.QbLastError = this.QbLastError + ex.InnerException.ToString() + System.Environment.NewLine;
                }
            }

            return false;
        }
        /// <summary>
        /// Stores the realm, swaps the code for tokens through the session's OAuth2Client and
        /// writes them to the session. It also signs the user in with a cookie identity that
        /// carries the realm, the tokens and their expiry times. It returns early, with an error
        /// appended, when the session holds no client, which happens if GetQuickBooksRedirectUrl
        /// did not run in this session.
        /// </summary>
        private async Task GetAuthTokensAsync(string code, string realmId)
        {
            try
            {
                if (string.IsNullOrEmpty(realmId) == false)
                {
                    this.RealmId = realmId;
                }

                //Exchange code for refresh token after the Temp Auth token has been generated
                OAuth2Client client = this.HomeController.Session["OAuth2Client"] as OAuth2Client;
                if (client == null)
                {
                    this.QbLastError = this.QbLastError + "No OAuth2Client session variable" + System.Environment.NewLine;
                    return;
                }

                // The "TempState" scheme is signed out before the cookie identity is signed in
                // below, so the two sign-in states are not active at the same time.
                var authenticationManager = HomeController.Request.GetOwinContext().Authentication;
                authenticationManager.SignOut("TempState");

                TokenResponse tokenResponse = await client.GetBearerTokenAsync(code);


                List<Claim> claims = new List<Claim>();

                if (string.IsNullOrEmpty(this.RealmId) == false)
                {
                    claims.Add(new Claim("realmId", this.RealmId));
                }

                if (string.IsNullOrWhiteSpace(tokenResponse.AccessToken) == false)
                {
                    this.AccessToken = tokenResponse.AccessToken;
                    claims.Add(new Claim("access_token", tokenResponse.AccessToken));
                    // Expiry is the local time now plus the seconds in the response; for example,
                    // an AccessTokenExpiresIn of 3600 stores a time one hour ahead, written with
                    // the current culture's DateTime format.
                    claims.Add(new Claim("access_token_expires_at", DateTime.Now.AddSeconds(tokenResponse.AccessTokenExpiresIn).ToString()));
                }
                // A blank refresh token in the response leaves any RefreshToken already in the
                // session untouched; the same holds for the access token above.
                if (string.IsNullOrWhiteSpace(tokenResponse.RefreshToken) == false)
                {
                    this.RefreshToken = tokenResponse.RefreshToken;
                    claims.Add(new Claim("refresh_token", tokenResponse.RefreshToken));
                    claims.Add(new Claim("refresh_token_expires_at", DateTime.Now.AddSeconds(tokenResponse.RefreshTokenExpiresIn).ToString()));
                }


                ClaimsIdentity id = new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationType);
                authenticationManager.SignIn(id);


                // When the exchange gave no access token, a refresh is tried with whatever refresh
                // token the session already holds, for example one loaded from the store earlier.
                if (string.IsNullOrEmpty(this.AccessToken) == true)
                {
                    //Expected if they navigate away before doing a query
                    await TryRefreshToken();
                }

                if (string.IsNullOrEmpty(this.AccessToken) == true)
                {
                    // The message reports the code, the HTTP status as name and number, the Intuit
                    // error fields and the realm, but shows the refresh token only as "set" or
                    // "none".
                    this.QbLastError = this.QbLastError + "GetAuthTokensAsync: No Access Token, Code: " + code + ", HttpStatusCode: " + tokenResponse.HttpStatusCode.ToString() + "(" + ((int)tokenResponse.HttpStatusCode).ToString() + "), tokenResponse.Error: " + tokenResponse.Error + ", ErrorDescription: " +  tokenResponse.ErrorDescription +  ", RealmId: " + this.RealmId + ", RefreshToken: " + (string.IsNullOrEmpty(this.RefreshToken) ? "none" : "set");
                }
            }
            catch(Exception ex)
            {
                this.QbLastError = this.QbLastError + "GetAuthTokensAsync: " + ex.ToString() + System.Environment.NewLine;

                if (ex.InnerException != null)
                {
                    this.QbLastError = this.QbLastError + ex.InnerException.ToString() + System.Environment.NewLine;
                }
            }
        }
        /// <summary>
        /// Fills RealmId, AccessToken and RefreshToken from the store unless all three are already
        /// in the session, in which case it returns true at once. The copy is all or nothing: if
        /// any stored value is empty or the load fails, nothing is written and it returns false.
        /// Exceptions are swallowed and also give false.
        /// </summary>
        public bool CheckLoadQuickBooksStoredCredentials()
        {
            try
            {
                //No point in doing it again
                if (string.IsNullOrEmpty(this.RealmId) == false &&
                    string.IsNullOrEmpty(this.AccessToken) == false &&
                    string.IsNullOrEmpty(this.RefreshToken) == false)
                    return true;

                string sRealmId = "";
                string sAccessToken = "";
                string sRefreshToken = "";

                GlobalVars Globals = SessionData.GetStGlobalVarsFromSession();

                bool bOkay = QuickBooksSet.LoadOAuthCredentials(Globals, out sRealmId, out sAccessToken, out sRefreshToken);
                if (bOkay == false)
                    return false;

                if (string.IsNullOrEmpty(sRealmId) == true)
                    return false;
                if(string.IsNullOrEmpty(sAccessToken) == true)
                    return false;
                if(string.IsNullOrEmpty(sRefreshToken) == true)
                    return false;
                
                
                this.RealmId = sRealmId;
                this.AccessToken = sAccessToken;
                this.RefreshToken = sRefreshToken;
                return true;
            }
            catch(Exception ex)
            {
                string s = ex.Message;
            }
            return false;
        }
        /// <summary>
        /// Trusts any access token already in the session without testing it. Otherwise it loads
        /// and validates the stored connection, then tries a refresh if the token is still empty.
        /// It returns whether an access token exists at the end, not whether it was accepted by the
        /// service.
        /// </summary>
        public async Task<bool> EnsureHasAccessToken()
        {
            if(string.IsNullOrEmpty(this.AccessToken) == false)
                return true;

            await EnsureQuickBooksConnectionIsValid();

            if (string.IsNullOrEmpty(this.AccessToken) == true)
            {
                await TryRefreshToken();
            }

            if (string.IsNullOrEmpty(this.AccessToken))
                return false;

            return true;
        }
        /// <summary>
        /// Loads stored credentials and proves them with a live company query. On failure it
        /// refreshes once, clears QbLastError and retries, returning the retry's result. The guard
        /// above ensures realm and token are present, and with those set ApiCallGetQbCompanyInfo
        /// reports failure only through an exception, so every failed probe takes the refresh path.
        /// </summary>
        public async Task<bool> EnsureQuickBooksConnectionIsValid()
        {
            try
            {
                this.CheckLoadQuickBooksStoredCredentials();

                if (string.IsNullOrEmpty(this.RealmId) == true || string.IsNullOrEmpty(this.AccessToken) == true || string.IsNullOrEmpty(this.RefreshToken) == true)
                {
                    return false;
                }


                #region Check our existing Access Token is still valid

                Exception OutEx;
                bool bGetCompanySuccess = ApiCallGetQbCompanyInfo(out OutEx);
                if (bGetCompanySuccess == false && OutEx != null)
                {
                    //Expect an error here if we havent refreshed it in an hour or over 100, tryrefreshtoken should take care of it

                    await this.TryRefreshToken();
                    // Clearing here drops the errors logged by the first failed probe, so only the
                    // retry's messages remain visible.
                    this.QbLastError = "";

                    bGetCompanySuccess = ApiCallGetQbCompanyInfo(out OutEx);
                    return bGetCompanySuccess;
                }
                #endregion
            }
            catch(Exception ex)
            {
                this.QbLastError = this.QbLastError + "EnsureQuickBooksConnectionIsValid: " + ex.ToString() + System.Environment.NewLine;

                if (ex.InnerException != null)
                {
                    this.QbLastError = this.QbLastError + ex.InnerException.ToString() + System.Environment.NewLine;
                }

                return false;
            }
            return true;
        }
        /// <summary>
        /// Exchanges the session refresh token for a new token pair through a freshly built
        /// OAuth2Client. It returns false when there is no refresh token, or when the response is
        /// null or lacks either token; in those cases the session is left unchanged. The realm is
        /// not touched.
        /// </summary>
        public async Task<bool> TryRefreshToken()
        {
            if(string.IsNullOrEmpty(this.RefreshToken) == true)
            {
                return false;
            }

            //Refresh the access token
            try
            {
                ThisUrl = this.HomeController.GetThisBaseUrl();

                OAuth2Client oauthClient = this.CreateOAuth2Client();
                var refreshedTokens = await oauthClient.RefreshTokenAsync(this.RefreshToken);


                if (refreshedTokens == null)
                    return false;
                if (string.IsNullOrEmpty(refreshedTokens.AccessToken))
                    return false;
                if (string.IsNullOrEmpty(refreshedTokens.RefreshToken))
                    return false;

                this.AccessToken = refreshedTokens.AccessToken;
                // Both tokens are replaced together and then saved, so the stored copy always
                // matches the pair the session is using.
                this.RefreshToken = refreshedTokens.RefreshToken;

                GlobalVars Globals = SessionData.GetStGlobalVarsFromSession();

                QuickBooksSet.SaveOAuthCredentials(Globals, this.RealmId, this.AccessToken, this.RefreshToken);
            }
            catch (Exception ex)
            {
                string s = ex.Message;
            }
            return true;
        }
        /// <summary>
        /// Probes the connection by reading the company's CompanyInfo record. CompanyInfo and
        /// IsConnected are reset first, so any failure leaves them empty and false. On success the
        /// text has the form "Name, Line1, City, Country PostalCode". Failures are appended to
        /// QbLastError, and only thrown exceptions are returned through OutException; a missing
        /// realm or token returns false with a null exception.
        /// </summary>
        public bool ApiCallGetQbCompanyInfo(out Exception OutException)
        {
            OutException = null;
            this.CompanyInfo = "";
            this.IsConnected = false;

            try
            {
                if (string.IsNullOrEmpty(this.RealmId) == true)
                {
                    this.QbLastError = this.QbLastError + "ApiCallGetQbCompanyInfo: No RealmId" + System.Environment.NewLine;
                    return false;
                }
                if (string.IsNullOrEmpty(this.AccessToken) == true)
                {
                    this.QbLastError = this.QbLastError + "ApiCallGetQbCompanyInfo: No AccessToken" + System.Environment.NewLine;
                    return false;
                }

                string accessToken = this.AccessToken;

                bool bIsSandbox = this.GetIsSandboxFromUrl();

                ClaimsPrincipal principal = this.HomeController.User as ClaimsPrincipal;

                //Create Oauth2 request validator from Intuit.Ipp.Security
                OAuth2RequestValidator oauthValidator = new OAuth2RequestValidator(accessToken);

                //Create a ServiceContext with Auth tokens and realmId
                ServiceContext serviceContext = new ServiceContext(this.RealmId, IntuitServicesType.QBO, oauthValidator);
                // The same minor version and the same sandbox host switch are repeated wherever a
                // ServiceContext is built in this class; keep them in step. Production uses the
                // library's default base URL.
                serviceContext.IppConfiguration.MinorVersion.Qbo = "75";
                if (bIsSandbox == true)
                {
                    serviceContext.IppConfiguration.BaseUrl.Qbo = "https://sandbox-quickbooks.api.intuit.com/";
                }
                QueryService<Intuit.Ipp.Data.CompanyInfo> service = new QueryService<Intuit.Ipp.Data.CompanyInfo>(serviceContext);

                // Only the first CompanyInfo row is read; a company file exposes one such record.
                var companyInfo = service.ExecuteIdsQuery("SELECT * FROM CompanyInfo").FirstOrDefault();
                 
                this.CompanyInfo = companyInfo.CompanyName + ", " + companyInfo.CompanyAddr.Line1 + ", " + companyInfo.CompanyAddr.City + ", " + companyInfo.CompanyAddr.Country + " " + companyInfo.CompanyAddr.PostalCode;
                this.IsConnected = true;
                return true;
            }
            catch (Exception ex)
            {
                OutException = ex;

                this.IsConnected = false;
                this.QbLastError = this.QbLastError + "ApiCallGetQbCompanyInfo: " + ex.ToString() + System.Environment.NewLine;

                if (ex.InnerException != null)
                {
                    this.QbLastError = this.QbLastError + ex.InnerException.ToString() + System.Environment.NewLine;
                }
            }

            return false;
        }
        /// <summary>
        /// Revokes the tokens with Intuit, deletes the stored credentials and clears every
        /// session-backed connection value. It returns true whatever RevokeTokens reports, so the
        /// local connection is always dropped.
        /// </summary>
        public async Task<bool> Disconnect()
        {
            await this.RevokeTokens();

            GlobalVars Globals = SessionData.GetStGlobalVarsFromSession();

            QuickBooksSet.DeleteOAuthCredentials(Globals);

            this.RealmId = null;
            this.AccessToken = null;
            this.RefreshToken = null;
            this.CompanyInfo = null;
            this.IsConnected = false;

            return true;
        }
        /// <summary>
        /// Returns true at once when there is no refresh token to revoke. Otherwise it revokes the
        /// access token and then the refresh token with the environment chosen by
        /// CreateOAuth2Client. The responses are not inspected: only an exception makes it return
        /// false, with the error appended to QbLastError.
        /// </summary>
        public async Task<bool> RevokeTokens()
        {
            if (string.IsNullOrEmpty(this.RefreshToken) == true)
            {
                return true;
            }

            try
            {
                ThisUrl = this.HomeController.GetThisBaseUrl();

                OAuth2Client OAuth2Client = this.CreateOAuth2Client();
                var revokeAcessTokenResponse = await OAuth2Client.RevokeTokenAsync(this.AccessToken);
                var revokeRefreshTokenResponse = await OAuth2Client.RevokeTokenAsync(this.RefreshToken);

                return true;
            }
            catch (Exception ex)
            {
                this.QbLastError = this.QbLastError + "RevokeTokens: " + ex.ToString() + System.Environment.NewLine;

                if (ex.InnerException != null)
                {
                    this.QbLastError = this.QbLastError + ex.InnerException.ToString() + System.Environment.NewLine;
                }
            }
            return false;
        }
        /// <summary>
        /// Clears the eight per-type filter keys from the session so that GetPropertyObjectValue
        /// falls back to its defaults. Cookies written by SetContentPropertyValue are left alone,
        /// and GetContentPropertyValue falls back to them, so a cookie value can still come back
        /// after this reset.
        /// </summary>
        public void ResetQueryVars(string ObjectDataType)
        {
            HttpContext.Current.Session[ObjectDataType + "-Active_Property"] = null;
            HttpContext.Current.Session[ObjectDataType + "-CreatedAfter_Property"] = null;
            HttpContext.Current.Session[ObjectDataType + "-UpdatedAfter_Property"] = null;
            HttpContext.Current.Session[ObjectDataType + "-User_Property"] = null;
            HttpContext.Current.Session[ObjectDataType + "-Client_Property"] = null;
            HttpContext.Current.Session[ObjectDataType + "-StartDate_Property"] = null;
            HttpContext.Current.Session[ObjectDataType + "-EndDate_Property"] = null;
            HttpContext.Current.Session[ObjectDataType + "-Billed_Property"] = null;
        }
        /// <summary>
        /// Stores a filter value under "ContentType-PropertyId" in the session and in a one-year
        /// cookie named with an "ST-" prefix, so the choice survives a new session. Only NewValue,
        /// PropertyId and ContentType are read.
        /// </summary>
        public void SetContentPropertyValue(string NewValue, string PropertyName, string PropertyId, string ContentType, string TableName, string RecordId, string FilterJsonString)
        {
            string sId = ContentType + "-" + PropertyId;
            HttpContext.Current.Session[sId] = NewValue;

            string sCookieName = "ST-" + sId;
            var cookie = new System.Web.HttpCookie(sCookieName);

            // The cookie is removed from both the response and the request collections before
            // SetCookie, so a value set earlier in the same request does not shadow the new one.
            HttpContext.Current.Response.Cookies.Remove(sCookieName);
            HttpContext.Current.Request.Cookies.Remove(sCookieName);

            cookie.Value = NewValue;
            cookie.Expires = DateTime.Now.AddYears(1);

            HttpContext.Current.Response.SetCookie(cookie);
        }
        /// <summary>
        /// Looks up the value for the current PropertyContentType: the session first, then the
        /// "ST-" cookie, and null when neither exists. The key prefix comes from the
        /// PropertyContentType field, not from a parameter, so it must be set before this is
        /// called.
        /// </summary>
        public string GetContentPropertyValue(string PropertyId)
        {
            string sId = PropertyContentType + "-" + PropertyId;
            if (HttpContext.Current.Session[sId] != null)
            {
                //When resetting a property to child, the user code should set this to null first 
                return HttpContext.Current.Session[sId] as string;
            }

            #region Try to pull it from a cookie

            string sCookieName = "ST-" + sId;
            var cookie = HttpContext.Current.Request.Cookies[sCookieName];
            if (cookie == null)
                return null;

            return cookie.Value;

            #endregion
        }
        /// <summary>
        /// Turns the stored string for a filter key into a typed value, or into a default when
        /// nothing is stored. User and client give a TreeListItem, with "All users" or "All
        /// clients" and an empty value by default. Active defaults to true and Billed to false.
        /// StartDate defaults to midnight thirty days before today, and EndDate to today's
        /// midnight. CreatedAfter and UpdatedAfter default to DateTime.MinValue, which the where
        /// builders treat as unset. Unknown keys give null.
        /// </summary>
        public object GetPropertyObjectValue(string sDbColumn)
        {
            GlobalVars Globals = SessionData.GetStGlobalVarsFromSession();
            string sValue = GetContentPropertyValue(sDbColumn);

            switch (sDbColumn)
            {
                case "User_Property":
                    {
                        if (string.IsNullOrEmpty(sValue) == false)
                        {
                            // The stored value is the user id; the name is looked up for display,
                            // and the id stays as the item value that
                            // BuildExportRecordsWhereClause filters on.
                            string sUserName = new UserSet(Globals).GetUserName(sValue);
                            return new TreeListItem(sUserName, sValue);
                        }
                        return new TreeListItem("All users", "");
                    }

                case "Client_Property":
                    {
                        if (string.IsNullOrEmpty(sValue) == false)       //Okay so with PropertyGrids, PROPERTIES with no comboboxfilter have their comboboxlists loaded, so we are not in a new CRUD clause!
                        {
                            string sClientName = new ClientSet(Globals).GetClientName(sValue);
                            return new TreeListItem(sClientName, sValue);
                        }
                        return new TreeListItem("All clients", "");
                    }
                case "Active_Property":
                    if (string.IsNullOrEmpty(sValue) == false)    //Happens when parent becomes child again
                    {
                        return cysafen.Globals.StringToBool(sValue);
                    }
                    return true;

                case "StartDate_Property":
                    {
                        if (string.IsNullOrEmpty(sValue) == false)      //Happens when parent becomes child again
                        {
                            return cysafen.Globals.StringToDateTime(sValue);
                        }
                        // Taking .Date before subtracting keeps the default on a midnight
                        // boundary, so the range covers whole days.
                        DateTime dt = DateTime.Now;
                        dt = dt.Date;
                        return dt.AddDays(-30);
                    }
                case "EndDate_Property":
                    {
                        if (string.IsNullOrEmpty(sValue) == false)      //Happens when parent becomes child again
                        {
                            return cysafen.Globals.StringToDateTime(sValue);
                        }
                        DateTime dt = DateTime.Now;
                        return dt.Date;
                    }
                case "Billed_Property":
                    if (string.IsNullOrEmpty(sValue) == false)    //Happens when parent becomes child again
                    {
                        return cysafen.Globals.StringToBool(sValue);
                    }
                    return false;


                case "CreatedAfter_Property":
                    {
                        if (string.IsNullOrEmpty(sValue) == false)    //Happens when parent becomes child again
                        {
                            return cysafen.Globals.StringToDateTime(sValue);
                        }

                        // DateTime.MinValue has year 1, which fails the year > 1970 test in
                        // BuildImportCustomersWhereClause, so no date condition is added.
                        return new DateTime();
                    }

                case "UpdatedAfter_Property":
                    {
                        if (string.IsNullOrEmpty(sValue) == false)    //Happens when parent becomes child again
                        {
                            return cysafen.Globals.StringToDateTime(sValue);
                        }

                        return new DateTime();
                    }
            }

            return null;
        }
        public void SetPropertyObjectValue(string sDbColumn, object obj)
        {
        }
        /// <summary>
        /// Supplies dropdown choices for the property grid. For users and clients it first reloads
        /// the global set and stores it in Globals, then asks it for choices with an "All" option,
        /// whatever bAddAllOption and bAddNoneOption are. Every other column is passed to
        /// BaseDataSet with the caller's flags.
        /// </summary>
        public System.ComponentModel.TypeConverter.StandardValuesCollection GetPropertyComboBoxListChoices(string sDbColumn, bool bAddAllOption, bool bAddNoneOption)
        {
            GlobalVars Globals = SessionData.GetStGlobalVarsFromSession();
            switch (sDbColumn)
            {
                case "User_Property":
                    {
                        Globals.GlobalUserSet = new BaseDataSet(Globals).GetGlobalUserSet(true);
                        return Globals.GlobalUserSet.GetPropertyComboBoxListChoices("", true, false);      //Class User_Property was returning a UserSet, which was not a string. Have to return a string here because base GetProp will return this StdV as list choice, and it needs to be a string
                    }

                case "Client_Property":
                    {
                        Globals.GlobalClientSet = new BaseDataSet(Globals).GetGlobalClientSet(true);
                        return Globals.GlobalClientSet.GetPropertyComboBoxListChoices("", true, false);      //Class User_Property was returning a UserSet, which was not a string. Have to return a string here because base GetProp will return this StdV as list choice, and it needs to be a string
                    }
            }
            return new BaseDataSet(Globals).GetPropertyComboBoxListChoices(sDbColumn, bAddAllOption, bAddNoneOption);
        }
        /// <summary>
        /// Describes the three customer-import filters shown in the property grid. Each second
        /// argument must match a case in GetPropertyObjectValue and a key in ResetQueryVars, or the
        /// grid shows null and resets miss it.
        /// </summary>
        public List<ModelQuickBooksPropertyDescriptor> GetCustomerQueryPropertyDescriptors()
        {
            List<ModelQuickBooksPropertyDescriptor> list = new List<ModelQuickBooksPropertyDescriptor>();

            //Query for
            list.Add(new ModelQuickBooksPropertyDescriptor(this, "Active", "Active_Property", new Attribute[] {
                    new CategorySorterAttribute ( "Query for", 1, 15)
                    ,new DescriptionAttribute("Is the customer active")
                    ,new BrowsableAttribute(true)
                    ,new PropertyOrderAttribute(1)
                    ,new ColumnValueTypeAttribute(typeof(Boolean))
                    ,new TypeConverterAttribute(typeof(YesNoConverter))
                }));
            
            list.Add(new ModelQuickBooksPropertyDescriptor(this, "Created after", "CreatedAfter_Property", new Attribute[] {
                    new CategorySorterAttribute ( "Query for", 1, 15)
                    ,new DescriptionAttribute("When the customer was entered")
                    ,new PropertyOrderAttribute(2)
                    ,new PropertyTypeAttribute (typeof(DateTime))
                    ,new ColumnValueTypeAttribute (typeof(DateTime))
                    ,new BrowsableAttribute(true)
                }));
             
            list.Add(new ModelQuickBooksPropertyDescriptor(this, "Updated after", "UpdatedAfter_Property", new Attribute[] {
                    new CategorySorterAttribute ( "Query for", 1, 15)
                    ,new DescriptionAttribute("When the customer was entered")
                    ,new PropertyOrderAttribute(2)
                    ,new PropertyTypeAttribute (typeof(DateTime))
                    ,new ColumnValueTypeAttribute (typeof(DateTime))
                    ,new BrowsableAttribute(true)
                }));
            return list;
        }
        /// <summary>
        /// Describes the five filters for exporting time entries. The keys are the ones
        /// BuildExportRecordsWhereClause reads, and the PropertyOrder values set their order in the
        /// grid.
        /// </summary>
        public List<ModelQuickBooksPropertyDescriptor> GetExportTimePropertyDescriptors()
        {
            List<ModelQuickBooksPropertyDescriptor> list = new List<ModelQuickBooksPropertyDescriptor>();

            //Query for
            list.Add(new ModelQuickBooksPropertyDescriptor(this, "Employee", "User_Property", new Attribute[] { 
                    new CategorySorterAttribute ( "Query for", 1, 15),
                    new DescriptionAttribute("The person that created this entry"),
                    new PropertyOrderAttribute(1),
                    new TypeConverterAttribute(typeof(DropdownTypeConverter)),
                    new BrowsableAttribute (true)
                }));

            list.Add(new ModelQuickBooksPropertyDescriptor(this, "Client", "Client_Property", new Attribute[] {
                    new CategorySorterAttribute ( "Query for", 1, 15),
                    new DescriptionAttribute("The client this entry was logged for"),
                    new PropertyOrderAttribute(2),
                    new TypeConverterAttribute(typeof(DropdownTypeConverter)),
                    new BrowsableAttribute (true)
                }));

            list.Add(new ModelQuickBooksPropertyDescriptor(this, "Start date", "StartDate_Property", new Attribute[] {
                    new CategorySorterAttribute ( "Query for", 1, 15),
                    new DescriptionAttribute("When the record was created"),
                    new PropertyOrderAttribute(3),
                    new PropertyTypeAttribute (typeof(DateTime)),
                    new ColumnValueTypeAttribute (typeof(DateTime)),
                    new BrowsableAttribute (true)
                }));

            list.Add(new ModelQuickBooksPropertyDescriptor(this, "End date", "EndDate_Property", new Attribute[] {
                    new CategorySorterAttribute ( "Query for", 1, 15),
                    new DescriptionAttribute("When the record was created"),
                    new PropertyOrderAttribute(4),
                    new PropertyTypeAttribute (typeof(DateTime)),
                    new ColumnValueTypeAttribute (typeof(DateTime)),
                    new BrowsableAttribute (true)
                }));

            list.Add(new ModelQuickBooksPropertyDescriptor(this, "Billed", "Billed_Property", new Attribute[] {
                    new CategorySorterAttribute ( "Query for", 1, 15)
                    ,new DescriptionAttribute("Has this record been billed")
                    ,new PropertyOrderAttribute(5)
                    ,new ColumnValueTypeAttribute(typeof(Boolean))
                    ,new TypeConverterAttribute(typeof(YesNoConverter))
                    ,new BrowsableAttribute(true)
                }));



            return list;
        }
        /// <summary>
        /// Describes the same five filters for expense export. The keys match the time export, so
        /// both exports share GetPropertyObjectValue, and each is kept apart from the other only by
        /// its PropertyContentType prefix.
        /// </summary>
        public List<ModelQuickBooksPropertyDescriptor> GetExportExpensesPropertyDescriptors()
        {
            List<ModelQuickBooksPropertyDescriptor> list = new List<ModelQuickBooksPropertyDescriptor>();

            //Query for
            list.Add(new ModelQuickBooksPropertyDescriptor(this, "Employee", "User_Property", new Attribute[] {
                    new CategorySorterAttribute ( "Query for", 1, 15),
                    new DescriptionAttribute("The person that created this entry"),
                    new PropertyOrderAttribute(1),
                    new TypeConverterAttribute(typeof(DropdownTypeConverter)),
                    new BrowsableAttribute (true)
                }));

            list.Add(new ModelQuickBooksPropertyDescriptor(this, "Client", "Client_Property", new Attribute[] {
                    new CategorySorterAttribute ( "Query for", 1, 15),
                    new DescriptionAttribute("The client this entry was logged for"),
                    new PropertyOrderAttribute(2),
                    new TypeConverterAttribute(typeof(DropdownTypeConverter)),
                    new BrowsableAttribute (true)
                }));

            list.Add(new ModelQuickBooksPropertyDescriptor(this, "Start date", "StartDate_Property", new Attribute[] {
                    new CategorySorterAttribute ( "Query for", 1, 15),
                    new DescriptionAttribute("When the record was created"),
                    new PropertyOrderAttribute(3),
                    new PropertyTypeAttribute (typeof(DateTime)),
                    new ColumnValueTypeAttribute (typeof(DateTime)),
                    new BrowsableAttribute (true)
                }));

            list.Add(new ModelQuickBooksPropertyDescriptor(this, "End date", "EndDate_Property", new Attribute[] {
                    new CategorySorterAttribute ( "Query for", 1, 15),
                    new DescriptionAttribute("When the record was created"),
                    new PropertyOrderAttribute(4),
                    new PropertyTypeAttribute (typeof(DateTime)),
                    new ColumnValueTypeAttribute (typeof(DateTime)),
                    new BrowsableAttribute (true)
                }));

            list.Add(new ModelQuickBooksPropertyDescriptor(this, "Billed", "Billed_Property", new Attribute[] {
                    new CategorySorterAttribute ( "Query for", 1, 15)
                    ,new DescriptionAttribute("Has this record been billed")
                    ,new PropertyOrderAttribute(5)
                    ,new ColumnValueTypeAttribute(typeof(Boolean))
                    ,new TypeConverterAttribute(typeof(YesNoConverter))
                    ,new BrowsableAttribute(true)
                }));



            return list;
        }
        /// <summary>
        /// Builds the QuickBooks query condition for customer import. The active test is always
        /// present, so the result is never empty. Each date is added only when its year is after
        /// 1970, written as 'yyyy-MM-dd' with zero-padded month and day. For example, an active
        /// filter of false with only an updated date set gives "active = false AND
        /// MetaData.LastUpdatedTime &gt; '...'". Values are read under the current
        /// PropertyContentType.
        /// </summary>
        public string BuildImportCustomersWhereClause()
        {
            string sWhere = "";

            #region Active

            bool bActive = Globals.StringToBool(this.GetPropertyObjectValue("Active_Property"));
            sWhere += "active = " + (bActive ? "true" : "false");

            #endregion

            #region Created

            DateTime CreatedAfterDate = Globals.StringToDateTime(this.GetPropertyObjectValue("CreatedAfter_Property"));
            if (CreatedAfterDate.Year > 1970)
            {
                if (string.IsNullOrEmpty(sWhere) == false)
                {
                    sWhere += " AND ";
                }
                sWhere += "MetaData.CreateTime > '" + CreatedAfterDate.Year.ToString() + "-" + CreatedAfterDate.Month.ToString("D2") + "-" + CreatedAfterDate.Day.ToString("D2") + "'";
            }

            #endregion
            #region Modified

            DateTime UpdatedAfterDate = Globals.StringToDateTime(this.GetPropertyObjectValue("UpdatedAfter_Property"));
            if (UpdatedAfterDate.Year > 1970)
            {
                if (string.IsNullOrEmpty(sWhere) == false)
                {
                    sWhere += " AND ";
                }
                sWhere += "MetaData.LastUpdatedTime > '" + UpdatedAfterDate.Year.ToString() + "-" + UpdatedAfterDate.Month.ToString("D2") + "-" + UpdatedAfterDate.Day.ToString("D2") + "'";
            }

            #endregion

            return sWhere;
        }
        /// <summary>
        /// Counts the customers that the import filter matches and prepares the import cursor. It
        /// needs IsConnected, and the where clause must be the one ImportNextCustomer uses, so that
        /// positions line up with the count. The count is the Count of the collection returned for
        /// the query. On success the total is stored and "QBCustomerThis" is reset to 0.
        /// </summary>
        public bool QueryCustomerCount(out int nCustomers, out string sResults)
        {
            nCustomers = 0;
            sResults = "";

            if (this.IsConnected == false)
            {
                sResults = "QuickBooks is not connected";
                return false;
            }

            try
            {
                bool bIsSandbox = this.GetIsSandboxFromUrl();

                string accessToken = this.AccessToken;
                ClaimsPrincipal principal = this.HomeController.User as ClaimsPrincipal;
                OAuth2RequestValidator oauthValidator = new OAuth2RequestValidator(accessToken);
                ServiceContext serviceContext = new ServiceContext(this.RealmId, IntuitServicesType.QBO, oauthValidator);
                serviceContext.IppConfiguration.MinorVersion.Qbo = "75";
                if (bIsSandbox == true)
                {
                    serviceContext.IppConfiguration.BaseUrl.Qbo = "https://sandbox-quickbooks.api.intuit.com/";
                }

                string sWhere = BuildImportCustomersWhereClause();
                if(string.IsNullOrEmpty(sWhere) == false)
                {
                    sWhere = " WHERE " + sWhere;
                }
                QueryService<Intuit.Ipp.Data.Customer> service = new QueryService<Intuit.Ipp.Data.Customer>(serviceContext);
                var customers = service.ExecuteIdsQuery("SELECT COUNT(*) FROM Customer" + sWhere);

                if(customers == null)
                {
                    sResults = "QBO query failed";
                    return false;
                }

                nCustomers = customers.Count;
                // Builds the progress text with a plural "s" only when the count is not one, e.g.
                // "1 customer" or "3 customers".
                sResults = nCustomers.ToString() + " customer" + (nCustomers != 1 ? "s" : "");

                SessionData.SaveIntValueToSession("QBCustomerCount", nCustomers);
                SessionData.SaveIntValueToSession("QBCustomerThis", 0);

                return true;
            }
            catch (Exception ex)
            {
                sResults = ex.Message + System.Environment.NewLine + ex.StackTrace;
            }

            return false;
        }
        /// <summary>
        /// Imports one customer per call. It advances the session cursor before the query and saves
        /// it, so a failed call still moves on to the next position. For example, with a total of
        /// 3, calls one to three fetch positions 1 to 3, and the fourth returns "Complete!", "3 of
        /// 3" and bComplete true.
        /// </summary>
        public bool ImportNextCustomer(out int nRecord, out int nTotalRecords, out bool bComplete, out string sRecordNum, out string sResults)
        {
            sResults = "";
            sRecordNum = "";
            nRecord = 1;
            bComplete = false;

            nTotalRecords = SessionData.GetIntValueFromSession("QBCustomerCount");
            int nThis = SessionData.GetIntValueFromSession("QBCustomerThis");
            nThis += 1;
            SessionData.SaveIntValueToSession("QBCustomerThis", nThis);
            nRecord = nThis;
            sRecordNum = nRecord.ToString() + " of " + nTotalRecords.ToString();

            if (nThis > nTotalRecords)
            {
                sResults = "Complete!";
                sRecordNum = nTotalRecords.ToString() + " of " + nTotalRecords.ToString();
                bComplete = true;
                return true;
            }

            try
            {
                bool bIsSandbox = this.GetIsSandboxFromUrl();

                string accessToken = this.AccessToken;
                ClaimsPrincipal principal = this.HomeController.User as ClaimsPrincipal;
                OAuth2RequestValidator oauthValidator = new OAuth2RequestValidator(accessToken);
                ServiceContext serviceContext = new ServiceContext(this.RealmId, IntuitServicesType.QBO, oauthValidator);
                serviceContext.IppConfiguration.MinorVersion.Qbo = "75";
                if (bIsSandbox == true)
                {
                    serviceContext.IppConfiguration.BaseUrl.Qbo = "https://sandbox-quickbooks.api.intuit.com/";
                }

                string sWhere = BuildImportCustomersWhereClause();
                if (string.IsNullOrEmpty(sWhere) == false)
                {
                    sWhere = " WHERE " + sWhere;
                }

                // QuickBooks query positions start at 1, which matches the cursor after its first
                // increment; MAXRESULTS 1 keeps each call to a single customer.
                string sPosition = " STARTPOSITION " + nRecord.ToString() + " MAXRESULTS 1";

                QueryService<Intuit.Ipp.Data.Customer> service = new QueryService<Intuit.Ipp.Data.Customer>(serviceContext);

                var customers = service.ExecuteIdsQuery("SELECT * FROM Customer" + sWhere + sPosition);
                if (customers == null || customers.Count == 0)
                {
                    sResults = "QBO query failed";
                    return false;
                }

                Intuit.Ipp.Data.Customer Customer = customers[0];
                if(Customer == null)
                {
                    sResults = "QBO query failed";
                    return false;
                }

                #region Create an ST client and project

                // The customer's name becomes the progress text unless saving it yields an error
                // message.
                string sResult = Customer.FullyQualifiedName;
                sResults = sResult;

                string sError = "";
                bool success = this.SaveStClientAndProjectFromQbCustomer(Customer, out sError);
                // A failure that carries no message, as SaveStClientAndProjectFromQbCustomer gives
                // for a customer without a fully qualified name, is not reported here, and the
                // import goes on to the next record.
                if(success == false)
                {
                    if(string.IsNullOrEmpty(sError) == false)
                    {
                        sResults = sError;
                        return false;
                    }
                }

                #endregion

                return true;
            }
            catch (Exception ex)
            {
                sResults = ex.Message + System.Environment.NewLine + ex.StackTrace;
            }
            return true;
        }
        /// <summary>
        /// Mirrors a QuickBooks customer as a local client and project. The text before the first
        /// colon names the client, and the whole name names the project. For example,
        /// "North:Roof:Phase2" gives client "North" and project "North:Roof:Phase2". A name without
        /// a colon is used for both, and only in that case are contact, address, phone, terms,
        /// email and tax id copied onto the client, even when the client already existed.
        /// </summary>
        public bool SaveStClientAndProjectFromQbCustomer(Intuit.Ipp.Data.Customer QbCustomer, out string sError)
        {
            sError = "";
            if (QbCustomer == null)
                return false;

            string sFullyQualifiedName = QbCustomer.FullyQualifiedName;
            if (string.IsNullOrEmpty(sFullyQualifiedName) == true)
                return false;

            GlobalVars Globals = SessionData.GetStGlobalVarsFromSession();

            try
            {
                string sClientId = "";
                string sProjectId = "";
                bool bCreatedClient = false;

                //Quick books makes clients even if they arent a sub-client of a client (they are themselves a client)
                int nColon = sFullyQualifiedName.IndexOf(':');      //No, do FIRST, using LastIndexOf puts any commented out section in the wrong client!
                if (nColon < 0)
                {
                    bCreatedClient = true;
                    ClientSet Client = new ClientSet(Globals);
                    sClientId = Client.EnsureRecordExistsByNameReturnId(sFullyQualifiedName);
                }
                else
                {
                    bCreatedClient = false;
                    string sClientName = sFullyQualifiedName.Substring(0, nColon);
                    if (string.IsNullOrEmpty(sClientName) == false)
                    {
                        // Only the client name is trimmed. The project keeps the exact fully
                        // qualified name, so its spacing must match what QuickBooks reports for
                        // later lookups.
                        sClientName = sClientName.Trim();
                        ClientSet Client = new ClientSet(Globals);
                        sClientId = Client.EnsureRecordExistsByNameReturnId(sClientName);
                    }
                }
                ProjectSet Project = new ProjectSet(Globals);
                sProjectId = Project.EnsureRecordExistsByNameReturnId(sFullyQualifiedName);         //Project has to take full name, client doesn't

                // Both records are reloaded by id, so that the checks and updates below act on the
                // stored rows returned by EnsureRecordExistsByNameReturnId.
                ClientSet ClientSet = new BaseDataSet(Globals).GetClientSet(sClientId, true);
                ProjectSet ProjectSet = new BaseDataSet(Globals).GetProjectSet(sProjectId, true);

                if (ClientSet == null)
                {
                    sError = "Client could not be created for '" + sFullyQualifiedName + "'";
                    return false;
                }
                
                if (ProjectSet == null)
                {
                    sError = "Project could not be created for '" + sFullyQualifiedName + "'";
                    return false;
                }

                // A record counts as new when its Created time falls within the last minute. One
                // just made by EnsureRecordExistsByNameReturnId passes, while an older match fails
                // and keeps its folder.
                bool bWasClientRecordCreated = ClientSet.GetValueAsDateTime("Created") > DateTime.Now.AddMinutes(-1);
                bool bWasProjectRecordCreated = ProjectSet.GetValueAsDateTime("Created") > DateTime.Now.AddMinutes(-1);

                #region Update existing ones as well, they might of actually created somewhere else in ST and been, broken out into other clients, we don't know!

                // Only records judged new are moved into the "QuickBooks" folder, so existing
                // clients and projects that users have filed elsewhere keep their folder.
                if (bWasClientRecordCreated == true)
                {
                    ClientSet.SetFolder("QuickBooks");
                    ClientSet.Update();
                }
                if (bWasProjectRecordCreated == true)
                {
                    ProjectSet.SetFolder("QuickBooks");           //Set the folder anyway
                    ProjectSet.Update();
                }
                
                #endregion
                
                if (bCreatedClient == true)
                {
                    #region Update customer details on a client

                    ClientSet.SetValue("Main contact", QbCustomer.ContactName);
                    ClientSet.SetValue("Billing contact", QbCustomer.AltContactName);

                    // Customer ship address maps to the client's Main address and bill address to
                    // its Billing address; a null address object leaves those client fields
                    // unchanged.
                    if (QbCustomer.ShipAddr != null)
                    {
                        ClientSet.SetValue("Main Address1", QbCustomer.ShipAddr.Line1);
                        ClientSet.SetValue("Main Address2", QbCustomer.ShipAddr.Line2);
                        ClientSet.SetValue("Main City", QbCustomer.ShipAddr.City);
                        ClientSet.SetValue("Main State", QbCustomer.ShipAddr.CountrySubDivisionCode);
                        ClientSet.SetValue("Main Zip", QbCustomer.ShipAddr.PostalCode);
                        ClientSet.SetValue("Main Country", QbCustomer.ShipAddr.Country);
                    }
                    if (QbCustomer.BillAddr != null)
                    {
                        ClientSet.SetValue("Billing Address1", QbCustomer.BillAddr.Line1);
                        ClientSet.SetValue("Billing Address2", QbCustomer.BillAddr.Line2);
                        ClientSet.SetValue("Billing City", QbCustomer.BillAddr.City);
                        ClientSet.SetValue("Billing State", QbCustomer.BillAddr.CountrySubDivisionCode);
                        ClientSet.SetValue("Billing Zip", QbCustomer.BillAddr.PostalCode);
                        ClientSet.SetValue("Billing Country", QbCustomer.BillAddr.Country);
                    }

                    if (QbCustomer.PrimaryPhone != null)
                    {
                        ClientSet.SetValue("Main contact phone", QbCustomer.PrimaryPhone.FreeFormNumber);
                    }
                    if (QbCustomer.AlternatePhone != null)
                    {
                        ClientSet.SetValue("Billing contact phone", QbCustomer.AlternatePhone.FreeFormNumber);
                    }

                    if (QbCustomer.SalesTermRef != null)
                    {
                        ClientSet.SetValue("Terms", QbCustomer.SalesTermRef.name);
                    }
                    if (QbCustomer.PrimaryEmailAddr != null)
                    {
                        ClientSet.SetValue("Main contact email", QbCustomer.PrimaryEmailAddr.Address);
                    }

                    if (QbCustomer.PrimaryTaxIdentifier != null)
                        ClientSet.SetValue("Tax ID", QbCustomer.PrimaryTaxIdentifier);

                    ClientSet.Update();

                    #endregion
                }
            }
            catch (Exception ex)
            {
                sError = ex.Message + System.Environment.NewLine + ex.StackTrace;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Resets only the cursor; the stored total stays until the next QueryCustomerCount
        /// overwrites it.
        /// </summary>
        public bool EndCustomerImport(out string sResults)
        {
            sResults = "";
            SessionData.SaveIntValueToSession("QBCustomerThis", 0);

            return true;
        }
        /// <summary>
        /// "QBEXPORTTIME" selects time entries, and any other value, including null, selects
        /// expenses. It never returns null.
        /// </summary>
        public BaseDataSet CreateExportRecordset(string ObjectDataType)
        {
            GlobalVars Globals = SessionData.GetStGlobalVarsFromSession();
            BaseDataSet Recordset = null;
            if (ObjectDataType == "QBEXPORTTIME")
            {
                Recordset = new TaskSet(Globals);
            }
            else
            {
                Recordset = new ExpenseSet(Globals);
            }
            return Recordset;
        }
        /// <summary>
        /// Builds the local SQL condition for an export. It sets PropertyContentType first, so
        /// every filter read below uses this export type's keys. It maps the user, client, date
        /// range and billed filters onto display-option filters and lets the recordset turn them
        /// into SQL. An empty user or client id is passed through as an empty filter value.
        /// </summary>
        public string BuildExportRecordsWhereClause(string ObjectDataType)
        {
            string sWhere = "";

            this.PropertyContentType = ObjectDataType;

            GlobalVars Globals = SessionData.GetStGlobalVarsFromSession();

            BaseDataSet Recordset = CreateExportRecordset(ObjectDataType);
            if (Recordset == null)
            {
                return "";
            }

            BaseDisplayOptions dispOpts = new BaseDisplayOptions(Globals);

            #region User

            string sUserId = "";
            TreeListItem userItem = GetPropertyObjectValue("User_Property") as TreeListItem;
            if (userItem != null && userItem.Value != null)
            {
                sUserId = userItem.Value.ToString();
            }
            dispOpts.SetFilterValue("Users", sUserId);

            #endregion
            #region Client

            string sClientId = "";
            TreeListItem clientItem = GetPropertyObjectValue("Client_Property") as TreeListItem;
            if (clientItem != null && clientItem.Value != null)
            {
                sClientId = clientItem.Value.ToString();
            }
            dispOpts.SetFilterValue("Clients", sClientId);

            #endregion
            
            #region Created range

            DateTime dtStart = (DateTime)this.GetPropertyObjectValue("StartDate_Property");
            DateTime dtEnd = (DateTime)this.GetPropertyObjectValue("EndDate_Property");
            // A date before 1970 is treated as unset and replaced: the start becomes thirty days
            // before today and the end becomes tomorrow's midnight.
            if (dtStart.Year < 1970)
            {
                DateTime dt = DateTime.Now;
                dt = dt.Date;
                dtStart = dt.AddDays(-30);
            }
            if (dtEnd.Year < 1970)
            {
                DateTime dt = DateTime.Now;
                dt = dt.Date;
                dtEnd = dt.AddDays(1);
            }

            // When the end is before the start, the end becomes the midnight after the start day.
            // For example, a start of today with an end of yesterday becomes today to tomorrow.
            if (dtEnd < dtStart)        //"same day" figures out as the reverse of this and was returning no records, it needs to include the rest of the day
            {
                DateTime dt = dtStart.Date;
                dtEnd = dt.AddDays(1);
            }

            // Dates are written as short date strings in the current culture, joined by " ~ ",
            // which is the form the "Date range" filter is given.
            string sCreatedDateRange = dtStart.Date.ToShortDateString() + " ~ " + dtEnd.Date.ToShortDateString();
            dispOpts.SetFilterValue("Date range", sCreatedDateRange);

            #endregion
            #region Billed

            bool bBilled = cysafen.Globals.StringToBool(this.GetPropertyObjectValue("Billed_Property"));
            // Billed true selects "Billable, billed" and false selects "Billable, unbilled", so
            // both choices only ever select billable records.
            dispOpts.SetFilterValue("Billing", bBilled ? "Billable, billed" : "Billable, unbilled");

            #endregion

            sWhere = Recordset.BuildWhereClause(dispOpts);

            return sWhere;
        }
        /// <summary>
        /// Prepares an export run. With FirstQuery true it first clears the session filters, so the
        /// defaults apply. It builds the where clause, loads every matching row and drops those
        /// that cannot yet go to QuickBooks. The remaining rows are counted and the filtered
        /// recordset is stored in the session with a cursor of 0 for ExportNextRecord. The out
        /// values describe the recordset for the caller. It needs IsConnected.
        /// </summary>
        public bool QueryExportRecordCount(string ObjectDataType, string FirstQuery, out int nRecords, out string sResults, out BaseDataSet.CONTENTTYPE nContentType, out string sDisplayName, out string sDbTable, out string sWhereString)
        {
            nRecords = 0;
            sResults = "";
            nContentType = BaseDataSet.CONTENTTYPE.HOMEALLVIEWS;
            sDbTable = "";
            sWhereString = "";
            sDisplayName = "";

            if (this.IsConnected == false)
            {
                sResults = "QuickBooks is not connected";
                return false;
            }

            try
            {
                #region Create the recordset

                BaseDataSet Recordset = CreateExportRecordset(ObjectDataType); 
                if (Recordset == null)
                {
                    sResults = "Recordset could not be created for type: " + ObjectDataType;
                    return false;
                }

                // Globals here is the cysafen alias, because this method declares no local of that
                // name; StringToBool accepts the string form of the flag.
                if (Globals.StringToBool(FirstQuery) == true)
                {
                    this.ResetQueryVars(ObjectDataType);
                }

                string sTempWhereClause = BuildExportRecordsWhereClause(ObjectDataType);

                string sReturnValue = Recordset.ExecuteSqlWithResult("SELECT COUNT(*) AS RETURN_VALUE FROM " + Recordset.sDbTable + " WHERE " + sTempWhereClause);

                string sFromClause = Recordset.BuildFromClause("", null);
                string sSqlQuery = "SELECT * " + sFromClause + " WHERE " + sTempWhereClause;


                // All matching rows are loaded before filtering, so the returned count reflects
                // only records that RemoveNonQbRecords keeps.
                Recordset.QuerySql(sSqlQuery);
                int nActualRows = Recordset.GetNumRecords();


                RemoveNonQbRecords(Recordset);
                
                bool bSimple = false;
                int nFoundRecords = Recordset.GetNumRecords();

                nRecords = nFoundRecords;
                sResults = nRecords.ToString() + " record" + (nRecords != 1 ? "s" : "");

                #region Content types and names

                nContentType = BaseDataSet.GetContentTypeFromRecordset(Recordset, out bSimple);
                sDisplayName = Recordset.sDisplayNamePlural;
                sDbTable = Recordset.sDbTable;
                sWhereString = sTempWhereClause;

                #endregion

                // The recordset object itself is kept in the session, so every ExportNextRecord
                // call walks the same filtered rows in the same order.
                SessionData.SaveObjectToSession("QBExportRecordset", Recordset);
                SessionData.SaveIntValueToSession("QBExportRecordCount", nRecords);
                SessionData.SaveIntValueToSession("QBExportRecordThis", 0);

                return true;

                #endregion
            }
            catch (Exception ex)
            {
                sResults = ex.Message + System.Environment.NewLine + ex.StackTrace;
            }

            return false;
        }
        /// <summary>
        /// Exports one stored record per call. It advances the session cursor before any work, so a
        /// failed record is not retried. It reports completion once the cursor passes either the
        /// stored count or the recordset's actual row count. A missing id or record returns false
        /// with no error text and bComplete false. An exception returns false with bComplete true,
        /// which ends the run.
        /// </summary>
        public bool ExportNextRecord(out int nRecord, out int nTotalRecords, out bool bComplete, out string sRecordNum, out string sResults, out string sError)
        {
            sResults = "";
            sError = "";
            sRecordNum = "";
            nRecord = 1;
            bComplete = false;

            nTotalRecords = SessionData.GetIntValueFromSession("QBExportRecordCount");

            int nThis = SessionData.GetIntValueFromSession("QBExportRecordThis");
            nThis += 1;
            SessionData.SaveIntValueToSession("QBExportRecordThis", nThis);

            nRecord = nThis;
            sRecordNum = nRecord.ToString() + " of " + nTotalRecords.ToString();

            if(nThis > nTotalRecords)
            {
                sResults = "Complete!";
                sRecordNum = nTotalRecords.ToString() + " of " + nTotalRecords.ToString();
                bComplete = true;
                return true;
            }

            BaseDataSet Recordset = SessionData.GetObjectFromSession("QBExportRecordset") as BaseDataSet;
            if (Recordset == null)
            {
                sResults = "No recordset to export1";
                return false;
            }

            if (nThis > Recordset.GetNumRecords())
            {
                sResults = "Complete!";
                sRecordNum = nTotalRecords.ToString() + " of " + nTotalRecords.ToString();
                bComplete = true;
                return true;
            }

            string sLastTestedField = "";
            try
            {
                GlobalVars Globals = SessionData.GetStGlobalVarsFromSession();

                // The cursor starts at 1 after its first increment, while record indexes start at
                // 0, hence nThis - 1.
                string sRecordId = Recordset.GetRecordIdByIndex(nThis - 1);;
                if (string.IsNullOrEmpty(sRecordId) == true)
                {
                    //Pass back an error here, return false. Dont do the inner try catch where no internet can end the export loop
                    return false;
                }

                BaseDataSet RecordSet = new BaseDataSet(Globals).GetRecordSetFromIdOnly(sRecordId, true);
                if (RecordSet == null)
                {
                    return false;
                }

                // Captured before the QuickBooks calls, so that the catch below can append the
                // record's error detail to any failure message.
                sLastTestedField = RecordSet.GetErrorDetailAsString();   

                if (RecordSet is TaskSet)
                {
                    CreateQbTimeActivityFromTaskset(RecordSet as TaskSet);
                }
                else if (RecordSet is ExpenseSet)
                {
                    CreateQbPurchaseFromExpenseSet(RecordSet as ExpenseSet);
                }

                return true;
            }
            catch (Exception ex)
            {
                // The HResult is shown as "0x" followed by eight upper-case hex digits, followed
                // by the inner exception message and the stack trace.
                string sHResult = String.Format("0x{0:X8}", ex.HResult);
                sError = ex.Message + "\r\nHResult: " + sHResult;

                if (string.IsNullOrEmpty(sLastTestedField) == false)
                {
                    sError = sError + System.Environment.NewLine + sLastTestedField + System.Environment.NewLine;
                }

                if (ex.InnerException != null && ex.InnerException.Message != null)
                {
                    sError = sError + System.Environment.NewLine + ex.InnerException.Message;
                }
                sError = sError + System.Environment.NewLine + ex.StackTrace;

                bComplete = true;
                return false;
            }
        }


        /// <summary>
        /// Sends one local time entry to QuickBooks as a TimeActivity and then marks the entry
        /// billed. It silently returns when any prerequisite is missing, or when the customer or
        /// the person cannot be found or created. In those cases the entry stays unbilled and
        /// ExportNextRecord still reports success. Missing customers and job levels, employees,
        /// vendors and the service item are created on demand.
        /// </summary>
        public void CreateQbTimeActivityFromTaskset(TaskSet TaskSet)
        {
            if (TaskSet == null)
                return;
            if(TaskSet.HasRecord() == false)
                return;  
            if(TaskSet.HasQbCustomer() == false)
                return;
            if(TaskSet.HasQbEmployee() == false)
                return;
            if (TaskSet.IncludeQbEmployee() == false)
                return;

            bool bIsSandbox = this.GetIsSandboxFromUrl();

            string accessToken = this.AccessToken;
            ClaimsPrincipal principal = this.HomeController.User as ClaimsPrincipal;
            OAuth2RequestValidator oauthValidator = new OAuth2RequestValidator(accessToken);
            ServiceContext serviceContext = new ServiceContext(this.RealmId, IntuitServicesType.QBO, oauthValidator);
            serviceContext.IppConfiguration.MinorVersion.Qbo = "75";
            if (bIsSandbox == true)
            {
                serviceContext.IppConfiguration.BaseUrl.Qbo = "https://sandbox-quickbooks.api.intuit.com/";
            }


            string sCustomerFullName = TaskSet.GetQbCustomerJobName();
            // Single quotes are escaped by the called method before the name goes into a query.

            Intuit.Ipp.Data.Customer Customer = CheckAddCustomerToQuickBooks(TaskSet, sCustomerFullName, serviceContext);
            if(Customer == null)
            {//Bad
                return;
            }

            string sEmployeeName = TaskSet.GetQbEmployeeName();

            Intuit.Ipp.Data.Employee Employee = null;
            Intuit.Ipp.Data.Vendor Vendor = null;
            string sEmployeeVendorName = "";
            string sEmployeeVendorId = "";
            Intuit.Ipp.Data.TimeActivityTypeEnum nNameOf = Intuit.Ipp.Data.TimeActivityTypeEnum.Employee;

            // Non-contractors are booked as employees. Contractors are booked as vendors, except
            // when QuickBooks already has an employee with that display name; then
            // CheckAddVendorToQuickBooks returns that employee and the time is booked as employee
            // time.
            bool bIsContractor = TaskSet.IsQbEmployeeContractor();
            if (bIsContractor == false)
            {
                Employee = CheckAddEmployeeToQuickBooks(sEmployeeName,serviceContext);
                if(Employee == null)
                {//Bad
                    return;
                }
                nNameOf = Intuit.Ipp.Data.TimeActivityTypeEnum.Employee;
                sEmployeeVendorName = Employee.DisplayName;
                sEmployeeVendorId = Employee.Id;
            }
            else
            {
                Intuit.Ipp.Data.Employee ExistingEmployee;
                Vendor = CheckAddVendorToQuickBooks(sEmployeeName, serviceContext, out ExistingEmployee);
                if (Vendor == null && ExistingEmployee == null)
                {//Bad
                    return;
                }

                if(Vendor != null)
                {
                    nNameOf = Intuit.Ipp.Data.TimeActivityTypeEnum.Vendor;
                    sEmployeeVendorName = Vendor.DisplayName;
                    sEmployeeVendorId = Vendor.Id;
                }
                else if (ExistingEmployee != null)
                {
                    nNameOf = Intuit.Ipp.Data.TimeActivityTypeEnum.Employee;
                    sEmployeeVendorName = ExistingEmployee.DisplayName;
                    sEmployeeVendorId = ExistingEmployee.Id;
                }
            }


            // The task's category becomes a service item, created at the category's client rate
            // when missing; a null item just means no ItemRef is set.
            Intuit.Ipp.Data.Item TimeActivityServiceItem = CheckAddServiceItemToQuickBooks(TaskSet.GetCategoryName(), TaskSet.GetCategoryClientRate(), serviceContext);

            Intuit.Ipp.Data.TimeActivity NewTimeActivity = new Intuit.Ipp.Data.TimeActivity();
            NewTimeActivity.Description = TaskSet.GetNotes();
            NewTimeActivity.BillableStatus = TaskSet.GetBillable() ? Intuit.Ipp.Data.BillableStatusEnum.Billable : Intuit.Ipp.Data.BillableStatusEnum.NotBillable;
            NewTimeActivity.BillableStatusSpecified = true;
            NewTimeActivity.StartTime = TaskSet.GetStartDate();
            NewTimeActivity.EndTime = TaskSet.GetEndDate();
            NewTimeActivity.TxnDate = TaskSet.GetStartDate();
            NewTimeActivity.StartTimeSpecified = true;
            NewTimeActivity.EndTimeSpecified = true;
            NewTimeActivity.TxnDateSpecified = true;
            // The hourly rate is the task's client rate converted to decimal; StartTime and
            // EndTime are sent rather than a duration, so the hours come from those two times.
            NewTimeActivity.HourlyRate = (decimal)TaskSet.GetClientRate();
            NewTimeActivity.HourlyRateSpecified = true;

            NewTimeActivity.NameOf = nNameOf;
            NewTimeActivity.NameOfSpecified = true;

            //Because we are using fully qualified name for job
            NewTimeActivity.CustomerRef = new Intuit.Ipp.Data.ReferenceType { name = sCustomerFullName, Value = Customer.Id };

            // AnyIntuitObject holds the employee or vendor reference; ItemElementName below says
            // which kind it is.
            NewTimeActivity.AnyIntuitObject = new Intuit.Ipp.Data.ReferenceType { name = sEmployeeVendorName, Value = sEmployeeVendorId };
            if(TimeActivityServiceItem != null)
            {
                NewTimeActivity.ItemRef = new Intuit.Ipp.Data.ReferenceType { name = TimeActivityServiceItem.Name, Value = TimeActivityServiceItem.Id };
            }

            // The element name is set to VendorRef only when the person was resolved as a vendor;
            // employee time keeps the property's default element name.
            if(bIsContractor == true)
            {
                if (nNameOf != Intuit.Ipp.Data.TimeActivityTypeEnum.Employee)
                {
                    NewTimeActivity.ItemElementName = Intuit.Ipp.Data.ItemChoiceType5.VendorRef;
                }
            }


            DataService dataService = new DataService(serviceContext);
            Intuit.Ipp.Data.TimeActivity Added = dataService.Add<Intuit.Ipp.Data.TimeActivity>(NewTimeActivity);


            // Marking billed comes after Add, so an exception from Add leaves the entry unbilled
            // and it can be exported again in a later run.
            TaskSet.SetBilledUpdate(true);
            TaskSet.Update();
        }

        /// <summary>
        /// Finds an employee by display name or creates one, then re-reads it. Single quotes are
        /// escaped for the query text. A new employee gets the first space-separated word as given
        /// name and the last as family name. For example, "first middle last" gives given "first"
        /// and family "last", and a single word is used for both. The result may still be null if
        /// the re-read does not find the new record.
        /// </summary>
        public Intuit.Ipp.Data.Employee CheckAddEmployeeToQuickBooks(string sEmployeeName, ServiceContext ServiceContext)
        {
            if (string.IsNullOrEmpty(sEmployeeName) == true)
                return null;

            string sEmployeeQueryName = sEmployeeName.Replace("'", "\\'");

            QueryService<Intuit.Ipp.Data.Employee> empQueryService = new QueryService<Intuit.Ipp.Data.Employee>(ServiceContext);
            Intuit.Ipp.Data.Employee Employee = (from m in empQueryService where m.DisplayName == sEmployeeQueryName select m).FirstOrDefault();
            if (Employee == null)
            { //Add Employee
                
                string sFirstName = sEmployeeName;
                string sLastName = sEmployeeName;

                string[] sNames = sEmployeeName.Split(' ');
                if (sNames != null && sNames.Length > 1)
                {
                    sFirstName = sNames[0];
                }
                if (sNames != null && sNames.Length > 1)
                {
                    sLastName = sNames[sNames.Length - 1];
                }

                Employee = new Intuit.Ipp.Data.Employee();
                Employee.DisplayName = sEmployeeName;
                Employee.GivenName = sFirstName;
                Employee.FamilyName = sLastName;

                DataService dataService = new DataService(ServiceContext);
                Intuit.Ipp.Data.Employee Added = dataService.Add<Intuit.Ipp.Data.Employee>(Employee);       //Eventually it gets "created" and then good to go
                Employee = (from m in empQueryService where m.DisplayName == sEmployeeQueryName select m).FirstOrDefault();
            }
            return Employee;
        }
        /// <summary>
        /// Resolves a contractor name to a QuickBooks vendor. An existing vendor is returned first.
        /// Failing that, an employee with the same display name is returned through
        /// ExistingEmployee with a null vendor, and only when neither exists is a new vendor
        /// created and re-read. If anything throws, it falls back to one more vendor lookup by
        /// name.
        /// </summary>
        public Intuit.Ipp.Data.Vendor CheckAddVendorToQuickBooks(string sVendorName, ServiceContext ServiceContext, out Intuit.Ipp.Data.Employee ExistingEmployee)
        {
            ExistingEmployee = null;
            try
            {
                if (string.IsNullOrEmpty(sVendorName) == true)
                    return null;

                string sVendorQueryName = sVendorName.Replace("'", "\\'");

                string sFirstName = sVendorName;
                string sLastName = sVendorName;

                string[] sNames = sVendorName.Split(' ');
                if (sNames != null && sNames.Length > 1)
                {
                    sFirstName = sNames[0];
                }
                if (sNames != null && sNames.Length > 1)
                {
                    sLastName = sNames[sNames.Length - 1];
                }

                QueryService<Intuit.Ipp.Data.Vendor> VendorQueryService = new QueryService<Intuit.Ipp.Data.Vendor>(ServiceContext);
                Intuit.Ipp.Data.Vendor Vendor = (from m in VendorQueryService where m.DisplayName == sVendorQueryName select m).FirstOrDefault();
                if (Vendor == null)
                {//Add Vendor
                    QueryService<Intuit.Ipp.Data.Employee> EmployeeQueryService = new QueryService<Intuit.Ipp.Data.Employee>(ServiceContext);
                    // Names are unique across vendors and employees here, so a contractor who
                    // already exists as an employee is handed back as that employee instead of
                    // being added as a duplicate vendor.
                    ExistingEmployee = (from m in EmployeeQueryService where m.DisplayName == sVendorQueryName select m).FirstOrDefault();
                    if (ExistingEmployee != null)
                    {
                        //They want to bill as a contractor but they are an employee, we have to bill as an employee
                        return null;
                    }
                }
                if (Vendor == null)
                {//Add Vendor
                    Vendor = new Intuit.Ipp.Data.Vendor();
                    Vendor.DisplayName = sVendorName;

                    DataService dataService = new DataService(ServiceContext);
                    Intuit.Ipp.Data.Vendor Added = dataService.Add<Intuit.Ipp.Data.Vendor>(Vendor);       //Eventually it gets "created" and then good to go
                    Vendor = (from m in VendorQueryService where m.DisplayName == sVendorQueryName select m).FirstOrDefault();
                }
                return Vendor;
            }
            catch(Exception ex)
            {
                string sEx = ex.Message;
                string sVendorQueryName = sVendorName.Replace("'", "\\'");
                QueryService<Intuit.Ipp.Data.Vendor> VendorQueryService = new QueryService<Intuit.Ipp.Data.Vendor>(ServiceContext);
                return (from m in VendorQueryService where m.DisplayName == sVendorQueryName select m).FirstOrDefault();
            }
        }
        /// <summary>
        /// Ensures every level of a colon-separated customer name exists, from the top down, and
        /// returns the deepest one. For "A:B:C", it checks "A", then "A:B" with parent "A", then
        /// "A:B:C" with parent "A:B". Each missing level is created with its segment as display
        /// name, the local client's email and main address, and, below the top, a parent reference
        /// and the Job flag. It throws if a level cannot be read back after Add.
        /// </summary>
        public Intuit.Ipp.Data.Customer CheckAddCustomerToQuickBooks(BaseDataSet Recordset, string sFullyQualifiedCustomerName, ServiceContext ServiceContext)
        {
            if (string.IsNullOrEmpty(sFullyQualifiedCustomerName) == true)
                return null;

            string[] nameParts = sFullyQualifiedCustomerName.Split(':');
            if(nameParts == null || nameParts.Length == 0)
            {
                return null;
            }

            Intuit.Ipp.Data.Customer Customer = null;
            for(int i=0; i<nameParts.Length; i++)
            {
                string sNR = nameParts[i];
                string sThisLevelFullyQualifiedCustomerName = sNR;
                string sParentPart = "";
                if (i > 0)
                {
                    sParentPart = nameParts[i - 1];
                }
                string sFullyQualifiedParentCustomerName = "";
                // Rebuilds the parent's full name from the earlier segments, so the query below
                // matches QuickBooks' FullyQualifiedName, which joins levels with ":".
                for (int j = 0; j < i; j++)
                {
                    if (string.IsNullOrEmpty(sFullyQualifiedParentCustomerName) == false)
                    {
                        sFullyQualifiedParentCustomerName += ":";
                    }
                    sFullyQualifiedParentCustomerName += nameParts[j];
                }
                if (string.IsNullOrEmpty(sFullyQualifiedParentCustomerName) == false)
                {
                    sThisLevelFullyQualifiedCustomerName = sFullyQualifiedParentCustomerName + ":" + sNR;
                }

                string sThisLevelQueryName = sThisLevelFullyQualifiedCustomerName.Replace("'", "\\'");
                string sParentQueryName = sFullyQualifiedParentCustomerName.Replace("'", "\\'");

                QueryService<Intuit.Ipp.Data.Customer> service = new QueryService<Intuit.Ipp.Data.Customer>(ServiceContext);
                Customer = (from m in service where m.FullyQualifiedName == sThisLevelQueryName select m).FirstOrDefault();
                if (Customer == null)
                {
                    Customer = new Intuit.Ipp.Data.Customer();

                    Customer.DisplayName = sNR;
                    Customer.FullyQualifiedName = sThisLevelFullyQualifiedCustomerName;

                    // The address source is the client behind the record: a ClientSet is used as
                    // is, and task, expense and invoice records look up their own client. Every
                    // level created in this call gets the same client details.
                    ClientSet clientSet = Recordset as ClientSet;
                    if (Recordset is TaskSet)
                    {
                        clientSet = ((TaskSet)Recordset).GetClientSet(((TaskSet)Recordset).GetClientId(), true);
                    }
                    else if (Recordset is ExpenseSet)
                    {
                        clientSet = ((ExpenseSet)Recordset).GetClientSet(((ExpenseSet)Recordset).GetClientId(), true);
                    }
                    else if (Recordset is InvoiceSet)
                    {
                        clientSet = ((InvoiceSet)Recordset).GetClientSet(((InvoiceSet)Recordset).GetClientId(), true);
                    }

                    if (clientSet != null)
                    {
                        Customer.PrimaryEmailAddr = new Intuit.Ipp.Data.EmailAddress()
                        {
                            Address = clientSet.GetValue("Main contact email"),
                        };

                        Customer.BillAddr = new Intuit.Ipp.Data.PhysicalAddress()
                        {
                            Line1 = clientSet.GetValue("Main Address1"),
                            Line2 = clientSet.GetValue("Main Address2"),
                            City = clientSet.GetValue("Main City"),
                            CountrySubDivisionCode = clientSet.GetValue("Main State"),
                            PostalCode = clientSet.GetValue("Main Zip"),
                            Country = clientSet.GetValue("Main Country"),
                            Note = clientSet.GetValue("Description")
                        };
                    }

                    // The parent has already been created or found by the previous pass through
                    // the loop, so this lookup normally succeeds; if it does not, the customer is
                    // still marked as a job but has no ParentRef.
                    if (string.IsNullOrEmpty(sParentPart) == false)
                    {
                        Intuit.Ipp.Data.Customer Parent = (from m in service where m.FullyQualifiedName == sParentQueryName select m).FirstOrDefault();
                        if (Parent != null)
                        {
                            Customer.ParentRef = new Intuit.Ipp.Data.ReferenceType { name = Parent.DisplayName, Value = Parent.Id };
                        }

                        Customer.Job = true;
                        Customer.JobSpecified = true;
                    }

                    DataService dataService = new DataService(ServiceContext);
                    dataService.Add<Intuit.Ipp.Data.Customer>(Customer);
                    Customer = (from m in service where m.FullyQualifiedName == sThisLevelQueryName select m).FirstOrDefault();
                    if (Customer == null)
                    {
                        throw new Exception("CheckAddCustomerToQuickBooks could not add customer: " + sThisLevelFullyQualifiedCustomerName);
                    }
                }
            }
            return Customer;
        }
        /// <summary>
        /// Finds a service item by name or creates one, priced at dBillingRate and linked to the
        /// "Services" income account, which is also created if missing. It returns null for an
        /// empty name or when the income account cannot be obtained, and otherwise returns the item
        /// found or re-read after Add.
        /// </summary>
        public Intuit.Ipp.Data.Item CheckAddServiceItemToQuickBooks(string sServiceItemName, Double dBillingRate, ServiceContext ServiceContext)
        {
            if (string.IsNullOrEmpty(sServiceItemName) == true)
                return null;

            sServiceItemName = sServiceItemName.Replace("'", "\\'");
            QueryService<Intuit.Ipp.Data.Item> service = new QueryService<Intuit.Ipp.Data.Item>(ServiceContext);
            Intuit.Ipp.Data.Item Item = (from m in service where m.Name == sServiceItemName select m).FirstOrDefault();
            if (Item == null)
            {//Add it
                Intuit.Ipp.Data.Account IncomeAccount = CheckAddIncomeAccountToQuickBooks("Services", ServiceContext);
                if (IncomeAccount == null)
                {
                    return null;
                }
                Item = new Intuit.Ipp.Data.Item();
                Item.Name = sServiceItemName;
                Item.Type = Intuit.Ipp.Data.ItemTypeEnum.Service;
                Item.TypeSpecified = true;
                Item.UnitPrice = (decimal)dBillingRate;
                Item.UnitPriceSpecified = true;
                Item.IncomeAccountRef = new Intuit.Ipp.Data.ReferenceType { name = IncomeAccount.Name, Value = IncomeAccount.Id };

                DataService dataService = new DataService(ServiceContext);
                dataService.Add<Intuit.Ipp.Data.Item>(Item);
                Item = (from m in service where m.Name == sServiceItemName select m).FirstOrDefault();
            }
            return Item;
        }
        /// <summary>
        /// Finds an account by name or creates it with type Income, then re-reads it. If the
        /// re-read does not find the new account, the result is null.
        /// </summary>
        public Intuit.Ipp.Data.Account CheckAddIncomeAccountToQuickBooks(string sIncomeAccountName, ServiceContext ServiceContext)
        {
            if(string.IsNullOrEmpty(sIncomeAccountName) == true)
                return null;

            sIncomeAccountName = sIncomeAccountName.Replace("'", "\\'");
            QueryService<Intuit.Ipp.Data.Account> service = new QueryService<Intuit.Ipp.Data.Account>(ServiceContext);
            Intuit.Ipp.Data.Account Account = (from m in service where m.Name == sIncomeAccountName select m).FirstOrDefault();
            if (Account == null)
            { //Add it
                Account = new Intuit.Ipp.Data.Account();
                Account.Name = sIncomeAccountName;
                Account.AccountType = Intuit.Ipp.Data.AccountTypeEnum.Income;
                Account.AccountTypeSpecified = true;

                DataService dataService = new DataService(ServiceContext);
                Intuit.Ipp.Data.Account Added = dataService.Add<Intuit.Ipp.Data.Account>(Account);
                Account = (from m in service where m.Name == sIncomeAccountName select m).FirstOrDefault();
            }
            return Account;
        }
        /// <summary>
        /// Finds an account by name or creates it with type Expense, then re-reads it. An existing
        /// account with that name is returned whatever its type.
        /// </summary>
        public Intuit.Ipp.Data.Account CheckAddExpenseAccountToQuickBooks(string sExpenseAccountName, ServiceContext ServiceContext)
        {
            if (string.IsNullOrEmpty(sExpenseAccountName) == true)
                return null;

            sExpenseAccountName = sExpenseAccountName.Replace("'", "\\'");
            QueryService<Intuit.Ipp.Data.Account> service = new QueryService<Intuit.Ipp.Data.Account>(ServiceContext);
            Intuit.Ipp.Data.Account Account = (from m in service where m.Name == sExpenseAccountName select m).FirstOrDefault();
            if (Account == null)
            { //Add it
                Account = new Intuit.Ipp.Data.Account();
                Account.Name = sExpenseAccountName;
                Account.AccountType = Intuit.Ipp.Data.AccountTypeEnum.Expense;           //Also Intuit.Ipp.Data.AccountTypeEnum.OtherExpense, Cost of Goods Sold
                Account.AccountTypeSpecified = true;

                DataService dataService = new DataService(ServiceContext);
                Intuit.Ipp.Data.Account Added = dataService.Add<Intuit.Ipp.Data.Account>(Account);
                Account = (from m in service where m.Name == sExpenseAccountName select m).FirstOrDefault();
            }
            return Account;
        }
        /// <summary>
        /// Finds or creates a Bank-type account by name and derives the purchase payment type from
        /// the account's actual type. An existing CreditCard account gives CreditCard; Bank, Cash
        /// and every other type give Check. PaymentType stays Check when the name is empty or no
        /// account is obtained.
        /// </summary>
        public Intuit.Ipp.Data.Account CheckAddBankAccountToQuickBooks(string sBankAccountName, ServiceContext ServiceContext, out Intuit.Ipp.Data.PaymentTypeEnum PaymentType)
        {
            PaymentType = Intuit.Ipp.Data.PaymentTypeEnum.Check;

            if (string.IsNullOrEmpty(sBankAccountName) == true)
                return null;

            sBankAccountName = sBankAccountName.Replace("'", "\\'");
            QueryService<Intuit.Ipp.Data.Account> service = new QueryService<Intuit.Ipp.Data.Account>(ServiceContext);
            Intuit.Ipp.Data.Account Account = (from m in service where m.Name == sBankAccountName select m).FirstOrDefault();
            if (Account == null)
            { //Add it
                Account = new Intuit.Ipp.Data.Account();
                Account.Name = sBankAccountName;
                Account.AccountType = Intuit.Ipp.Data.AccountTypeEnum.Bank;
                Account.AccountTypeSpecified = true;

                DataService dataService = new DataService(ServiceContext);
                Intuit.Ipp.Data.Account Added = dataService.Add<Intuit.Ipp.Data.Account>(Account);
                Account = (from m in service where m.Name == sBankAccountName select m).FirstOrDefault();
            }

            if (Account != null)
            {
                switch (Account.AccountType)
                {
                    case Intuit.Ipp.Data.AccountTypeEnum.Bank:
                        PaymentType = Intuit.Ipp.Data.PaymentTypeEnum.Check;
                        break;
                    case Intuit.Ipp.Data.AccountTypeEnum.CreditCard:
                        PaymentType = Intuit.Ipp.Data.PaymentTypeEnum.CreditCard;
                        break;
                    case Intuit.Ipp.Data.AccountTypeEnum.Cash:
                        PaymentType = Intuit.Ipp.Data.PaymentTypeEnum.Check;
                        break;
                    default:
                        PaymentType = Intuit.Ipp.Data.PaymentTypeEnum.Check;
                        break;
                }
            }
            return Account;
        }

        /// <summary>
        /// Removes, in place, the rows that cannot yet be exported. A time entry needs a QuickBooks
        /// employee that is included and a QuickBooks customer. An expense is dropped when its
        /// employee is set but not included, or when it has no account name; expenses with no
        /// employee stay, as company expenses. Rows whose id or record cannot be loaded are kept.
        /// </summary>
        public void RemoveNonQbRecords(BaseDataSet Recordset)
        {
            if (Recordset == null)
            {
                return;
            }
            if(Recordset.GetNumRecords() == 0)
            {
                return;
            }

            int nFoundRecordsBefore = Recordset.GetNumRecords();
            // Walking from the last index down means removing row i never shifts the indexes still
            // to be visited; with three rows, removing index 2 leaves 0 and 1 where they were.
            for (Int32 i = Recordset.GetNumRecords() - 1; i >= 0; i--)
            {
                string Id = Recordset.GetRecordIdByIndex(i);
                if(string.IsNullOrEmpty(Id) == false)
                {
                    BaseDataSet ThisRecordset = Recordset.GetRecordSetFromIdOnly(Id, true);
                    if (ThisRecordset != null)
                    {
                        TaskSet TaskSet = ThisRecordset as TaskSet;
                        if (TaskSet != null)
                        {
                            bool bHasQbEmployee = TaskSet.HasQbEmployee();
                            bool bIncludeQbEmployee = TaskSet.IncludeQbEmployee();
                            bool bHasQbCustomer = TaskSet.HasQbCustomer();
                            if (bIncludeQbEmployee == false || bHasQbEmployee == false || bHasQbCustomer == false)
                            {//Cant import to QB yet as we are missing some stuff
                                Recordset.RemoveRecordIdByIndex(i);
                                continue;
                            }
                        }

                        ExpenseSet ExpenseSet = ThisRecordset as ExpenseSet;
                        if(ExpenseSet != null)
                        {
                            bool bHasQbEmployee = ExpenseSet.HasQbEmployee();
                            bool bIncludeQbEmployee = ExpenseSet.IncludeQbEmployee();
                            string sAccountName = ExpenseSet.GetAccountName();
                            if (bHasQbEmployee == true && bIncludeQbEmployee == false)
                            {//Expenses by a contractor not yet supported in ST
                                Recordset.RemoveRecordIdByIndex(i);
                            }
                            else if (string.IsNullOrEmpty(sAccountName) == true)
                            {//Cant import to QB yet as we are missing some stuff
                                Recordset.RemoveRecordIdByIndex(i);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sends one local expense to QuickBooks as a Purchase with a single account-based line,
        /// then marks the expense billed. The expense account and the paying bank account are
        /// required, and the method returns silently when either cannot be obtained. A customer is
        /// linked only when one can be found or created. The transaction date falls back to now
        /// when the start date is before 1970.
        /// </summary>
        public void CreateQbPurchaseFromExpenseSet(ExpenseSet ExpenseSet)
        {
            if (ExpenseSet == null)
                return;
            if (ExpenseSet.HasRecord() == false)
                return;
            if (ExpenseSet.HasQbEmployee() == true)
            {
                //Default expenses that are not by an employee to quickbooks are from the company, so import them too, they are started with a null employee id
                //But if this one has not included this employee on purpose (Intuit says the company is paying for expenses by contractors) then dont bring it in
                if (ExpenseSet.IncludeQbEmployee() == false)
                    return;
            }

            bool bIsSandbox = this.GetIsSandboxFromUrl();

            string accessToken = this.AccessToken;
            ClaimsPrincipal principal = this.HomeController.User as ClaimsPrincipal;
            OAuth2RequestValidator oauthValidator = new OAuth2RequestValidator(accessToken);
            ServiceContext serviceContext = new ServiceContext(this.RealmId, IntuitServicesType.QBO, oauthValidator);
            serviceContext.IppConfiguration.MinorVersion.Qbo = "75";
            if (bIsSandbox == true)
            {
                serviceContext.IppConfiguration.BaseUrl.Qbo = "https://sandbox-quickbooks.api.intuit.com/";
            }


            // The client name is tried first and the QuickBooks customer:job name only when it is
            // empty; the chosen name also labels the EntityRef.
            string sCustomerFullName = ExpenseSet.GetClientName();
            if(string.IsNullOrEmpty(sCustomerFullName) == true)
            {
                sCustomerFullName = ExpenseSet.GetQbCustomerJobName();
            }

            Intuit.Ipp.Data.Customer Customer = CheckAddCustomerToQuickBooks(ExpenseSet, sCustomerFullName, serviceContext);

            string sAccountName = ExpenseSet.GetAccountName();

            Intuit.Ipp.Data.Account ExpenseAccount = CheckAddExpenseAccountToQuickBooks(sAccountName, serviceContext);
            if (ExpenseAccount == null)
            {//Bad
                return;
            }

            Intuit.Ipp.Data.PaymentTypeEnum nPaymentType = Intuit.Ipp.Data.PaymentTypeEnum.Check;         //Purchases are either going to be a cash, check or credit card
            string sBankName = ExpenseSet.GetBankName();
            // The payment type comes from the bank account's real type, so choosing an existing
            // credit card account yields a CreditCard purchase.
            Intuit.Ipp.Data.Account BankAccount = CheckAddBankAccountToQuickBooks(sBankName, serviceContext, out nPaymentType);
            if (BankAccount == null)
            {//Bad
                return;
            }

            DateTime dtCreated = ExpenseSet.GetStartDate();
            if(dtCreated.Year < 1970)
            {
                dtCreated = DateTime.Now;
            }

            Intuit.Ipp.Data.Purchase NewPurchase = new Intuit.Ipp.Data.Purchase();
            NewPurchase.Memo = ExpenseSet.GetDescription();
            NewPurchase.TotalAmt = (decimal)ExpenseSet.GetAmount();
            NewPurchase.TxnDate = dtCreated;
            NewPurchase.PaymentType = nPaymentType;
            NewPurchase.PaymentTypeSpecified = true;
            NewPurchase.PrintStatus = Intuit.Ipp.Data.PrintStatusEnum.NeedToPrint;
            NewPurchase.TotalAmtSpecified = true;
            NewPurchase.TxnDateSpecified = true;
            NewPurchase.PrintStatusSpecified = true;
            NewPurchase.AccountRef = new Intuit.Ipp.Data.ReferenceType { name = sBankName, Value = BankAccount.Id };
            if(Customer != null)
            {
                NewPurchase.EntityRef = new Intuit.Ipp.Data.ReferenceType { name = sCustomerFullName, Value = Customer.Id };
            }


            List<Intuit.Ipp.Data.Line> NewPurchaseLineList = new List<Intuit.Ipp.Data.Line>();

            Intuit.Ipp.Data.Line PurchaseLine = new Intuit.Ipp.Data.Line();

            PurchaseLine.Description = ExpenseSet.GetDescription();
            PurchaseLine.Amount = (decimal)ExpenseSet.GetAmount();
            PurchaseLine.AmountSpecified = true;
            PurchaseLine.DetailType = Intuit.Ipp.Data.LineDetailTypeEnum.AccountBasedExpenseLineDetail;
            PurchaseLine.DetailTypeSpecified = true;

            Intuit.Ipp.Data.AccountBasedExpenseLineDetail AccountBasedExpenseLineDetail = new Intuit.Ipp.Data.AccountBasedExpenseLineDetail();
            AccountBasedExpenseLineDetail.AccountRef = new Intuit.Ipp.Data.ReferenceType { name = sAccountName, Value = ExpenseAccount.Id };
            AccountBasedExpenseLineDetail.BillableStatus = ExpenseSet.IsBillable() ? Intuit.Ipp.Data.BillableStatusEnum.Billable : Intuit.Ipp.Data.BillableStatusEnum.NotBillable;
            // Tax comes from the record's "Tax" column and is sent on the line, while the line and
            // total amounts both use the full expense amount.
            AccountBasedExpenseLineDetail.TaxAmount = (decimal)ExpenseSet.GetValueAsDouble("Tax");
            AccountBasedExpenseLineDetail.TaxAmountSpecified = true;
            PurchaseLine.AnyIntuitObject = AccountBasedExpenseLineDetail;


            NewPurchaseLineList.Add(PurchaseLine);

            NewPurchase.Line = NewPurchaseLineList.ToArray();

            DataService dataService = new DataService(serviceContext);
            Intuit.Ipp.Data.Purchase Added = dataService.Add<Intuit.Ipp.Data.Purchase>(NewPurchase);

            // As with time entries, the record is marked billed only after Add returns, so an
            // exception leaves it available for another export.
            ExpenseSet.SetBilled(true);
            ExpenseSet.Update();
        }
        /// <summary>
        /// Clears the total, the cursor and the stored recordset, so that the next export has to
        /// start with QueryExportRecordCount.
        /// </summary>
        public bool EndExportRecords(out string sResults)
        {
            sResults = "";
            SessionData.SaveIntValueToSession("QBExportRecordCount", 0);
            SessionData.SaveIntValueToSession("QBExportRecordThis", 0);
            SessionData.SaveObjectToSession("QBExportRecordset", null);
            return true;
        }
        /// <summary>
        /// Exports one local invoice by id. It loads the invoice and fills its task and expense
        /// tables through QueryInvoiceDocumentRecords, which the line builders read. Exceptions
        /// come back in sResults with the invoice id, the inner message and the stack trace.
        /// </summary>
        public bool ExportInvoiceToQb(string InvoiceId, out string sResults)
        {
            sResults = "";

            try
            {

                GlobalVars Globals = SessionData.GetStGlobalVarsFromSession();

                InvoiceSet InvoiceSet = new BaseDataSet(Globals).GetInvoiceSet(InvoiceId, true);
                if (InvoiceSet == null)
                {
                    sResults = "Cannot load invoice record by id: " + InvoiceId;
                    return false;
                }
                InvoiceSet.QueryInvoiceDocumentRecords();

                return CreateQbInvoiceFromInvoiceSet(InvoiceSet, out sResults);
            }
            catch (Exception ex)
            {
                sResults = ex.Message;
                if (string.IsNullOrEmpty(InvoiceId) == false)
                {
                    sResults = sResults + System.Environment.NewLine + InvoiceId;
                }
                if (ex.InnerException != null && ex.InnerException.Message != null)
                {
                    sResults = sResults + System.Environment.NewLine + ex.InnerException.Message;
                }
                sResults = sResults + System.Environment.NewLine + ex.StackTrace;
            }
            return false;
        }
        /// <summary>
        /// Creates a QuickBooks invoice for the invoice's client, creating the customer levels if
        /// they are missing. It checks for an access token but not for IsConnected. Header fields
        /// come from the local invoice; lines are added for its time entries first, then for its
        /// expenses. It returns true only when Add returns an invoice, with a message naming the
        /// customer and transaction date.
        /// </summary>
        public bool CreateQbInvoiceFromInvoiceSet(InvoiceSet InvoiceSet, out string sResults)
        {
            sResults = "";

            if (InvoiceSet == null)
                return false;
            if (InvoiceSet.HasRecord() == false)
                return false;

            if (string.IsNullOrEmpty(this.AccessToken) == true)
            {
                sResults = "CreateQbInvoiceFromInvoiceSet: No AccessToken";
                return false;
            }

            bool bIsSandbox = this.GetIsSandboxFromUrl();

            string accessToken = this.AccessToken;
            ClaimsPrincipal principal = this.HomeController.User as ClaimsPrincipal;
            OAuth2RequestValidator oauthValidator = new OAuth2RequestValidator(accessToken);
            ServiceContext serviceContext = new ServiceContext(this.RealmId, IntuitServicesType.QBO, oauthValidator);
            serviceContext.IppConfiguration.MinorVersion.Qbo = "75";
            if (bIsSandbox == true)
            {
                serviceContext.IppConfiguration.BaseUrl.Qbo = "https://sandbox-quickbooks.api.intuit.com/";
            }


            string sCustomerFullName = InvoiceSet.GetClientName();
            Intuit.Ipp.Data.Customer Customer = CheckAddCustomerToQuickBooks(InvoiceSet, sCustomerFullName, serviceContext);
            if (Customer == null)
            {
                sResults = "Customer could not be created: " + sCustomerFullName;
                return false;
            }

            Intuit.Ipp.Data.Invoice NewInvoice = new Intuit.Ipp.Data.Invoice();

            NewInvoice.DueDate = InvoiceSet.GetDueDate();
            NewInvoice.TxnDate = InvoiceSet.GetStartDate();
            NewInvoice.TotalAmt = (decimal)InvoiceSet.GetAmount();
            NewInvoice.TotalAmtSpecified = true;
            NewInvoice.PrintStatus = Intuit.Ipp.Data.PrintStatusEnum.NeedToPrint;
            NewInvoice.TxnDateSpecified = true;
            NewInvoice.DueDateSpecified = true;
            NewInvoice.PrintStatusSpecified = true;
            NewInvoice.PONumber = InvoiceSet.GetPoNumber();
            NewInvoice.CustomerMemo = new Intuit.Ipp.Data.MemoRef { Value = InvoiceSet.GetInvoiceNote() };
            NewInvoice.CustomerRef = new Intuit.Ipp.Data.ReferenceType { name = sCustomerFullName, Value = Customer.Id };



            List<Intuit.Ipp.Data.Line> NewInvoiceLineList = new List<Intuit.Ipp.Data.Line>();

            AddInvoiceTimelogDetailLines(InvoiceSet, NewInvoiceLineList);
            AddInvoiceExpenseDetailLines(InvoiceSet, NewInvoiceLineList);

            NewInvoice.Line = NewInvoiceLineList.ToArray();


            DataService dataService = new DataService(serviceContext);
            Intuit.Ipp.Data.Invoice Added = dataService.Add<Intuit.Ipp.Data.Invoice>(NewInvoice);


            if(Added != null)
            {
                sResults = "QB Invoice successfully created for: " + sCustomerFullName + ", " + Added.TxnDate.ToShortDateString();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds one sales line per time entry linked to the invoice. The quantity is the duration,
        /// the unit price is the client rate, and the amount is their product; for example, a
        /// duration of 1.5 at a rate of 80 gives 120. Rows are matched by their "GUID" column, and
        /// entries that cannot be loaded are skipped without notice.
        /// </summary>
        public void AddInvoiceTimelogDetailLines(InvoiceSet InvoiceSet, List<Intuit.Ipp.Data.Line> InvoiceLineList)
        {
            if (InvoiceSet == null)
            {
                return;
            }
            if (InvoiceSet.QueryRecordsTaskSet == null)
            {
                return;
            }
            if (InvoiceSet.QueryRecordsTaskSet.Tables == null || InvoiceSet.QueryRecordsTaskSet.Tables.Count == 0)
            {
                return;
            }

            GlobalVars Globals = SessionData.GetStGlobalVarsFromSession();

            DataTable Table = InvoiceSet.QueryRecordsTaskSet.Tables[0];
            if (Table == null || Table.Rows == null || Table.Rows.Count == 0)
            {
                return;
            }

            foreach (DataRow Row in Table.Rows)
            {
                string TaskId = Row["GUID"].ToString();
                TaskSet TaskSet = new BaseDataSet(Globals).GetTimelogSet(TaskId, true);
                if (TaskSet != null)
                {
                    Intuit.Ipp.Data.Line NewInvoiceLine = new Intuit.Ipp.Data.Line();

                    NewInvoiceLine.Description = TaskSet.GetNotes();
                    NewInvoiceLine.Amount = (decimal)(TaskSet.GetDuration() * TaskSet.GetClientRate());
                    NewInvoiceLine.AmountSpecified = true;
                    NewInvoiceLine.DetailType = Intuit.Ipp.Data.LineDetailTypeEnum.SalesItemLineDetail;
                    NewInvoiceLine.DetailTypeSpecified = true;

                    Intuit.Ipp.Data.SalesItemLineDetail SalesItemLineDetail = new Intuit.Ipp.Data.SalesItemLineDetail();

                    SalesItemLineDetail.AnyIntuitObject = (decimal)TaskSet.GetClientRate();
                    SalesItemLineDetail.ItemElementName = Intuit.Ipp.Data.ItemChoiceType.UnitPrice;
                    SalesItemLineDetail.Qty = (decimal)(TaskSet.GetDuration());
                    SalesItemLineDetail.QtySpecified = true;
                    // Each line carries the "TAX" tax-code reference, and the entry's start date
                    // becomes the line's service date.
                    SalesItemLineDetail.TaxCodeRef = new Intuit.Ipp.Data.ReferenceType { Value = "TAX" };
                    SalesItemLineDetail.ServiceDate = TaskSet.GetStartDate();
                    SalesItemLineDetail.ServiceDateSpecified = true;

                    NewInvoiceLine.AnyIntuitObject = SalesItemLineDetail;

                    InvoiceLineList.Add(NewInvoiceLine);
                }
            }
        }

        /// <summary>
        /// Adds one sales line per expense linked to the invoice, with a quantity of 1 and a unit
        /// price equal to the expense amount, so each line's amount equals the expense amount. Rows
        /// are matched by "GUID", and expenses that cannot be loaded are skipped.
        /// </summary>
        public void AddInvoiceExpenseDetailLines(InvoiceSet InvoiceSet, List<Intuit.Ipp.Data.Line> InvoiceLineList)
        {
            if (InvoiceSet == null)
            {
                return;
            }
            if (InvoiceSet.QueryRecordsExpenseSet == null)
            {
                return;
            }
            if (InvoiceSet.QueryRecordsExpenseSet.Tables == null || InvoiceSet.QueryRecordsExpenseSet.Tables.Count == 0)
            {
                return;
            }

            GlobalVars Globals = SessionData.GetStGlobalVarsFromSession();

            DataTable Table = InvoiceSet.QueryRecordsExpenseSet.Tables[0];
            if (Table == null || Table.Rows == null || Table.Rows.Count == 0)
            {
                return;
            }

            foreach (DataRow Row in Table.Rows)
            {
                string ExpenseId = Row["GUID"].ToString();
                ExpenseSet ExpenseSet = new BaseDataSet(Globals).GetExpenseSet(ExpenseId, true);
                if (ExpenseSet != null)
                {
                    Intuit.Ipp.Data.Line NewInvoiceLine = new Intuit.Ipp.Data.Line();

                    NewInvoiceLine.Description = ExpenseSet.GetDescription();
                    NewInvoiceLine.Amount = (decimal)(ExpenseSet.GetAmount());
                    NewInvoiceLine.AmountSpecified = true;
                    NewInvoiceLine.DetailType = Intuit.Ipp.Data.LineDetailTypeEnum.SalesItemLineDetail;
                    NewInvoiceLine.DetailTypeSpecified = true;

                    Intuit.Ipp.Data.SalesItemLineDetail SalesItemLineDetail = new Intuit.Ipp.Data.SalesItemLineDetail();

                    SalesItemLineDetail.AnyIntuitObject = (decimal)(ExpenseSet.GetAmount());
                    SalesItemLineDetail.Qty = Decimal.One;
                    SalesItemLineDetail.ItemElementName = Intuit.Ipp.Data.ItemChoiceType.UnitPrice;
                    SalesItemLineDetail.QtySpecified = true;
                    SalesItemLineDetail.TaxCodeRef = new Intuit.Ipp.Data.ReferenceType { Value = "TAX" };
                    SalesItemLineDetail.ServiceDate = ExpenseSet.GetStartDate();
                    SalesItemLineDetail.ServiceDateSpecified = true;

                    NewInvoiceLine.AnyIntuitObject = SalesItemLineDetail;

                    InvoiceLineList.Add(NewInvoiceLine);
                }
            }
        }
    }
}
