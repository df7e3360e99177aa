/*
 * Runs a desktop OAuth sign-in with Google. StartOAuthFlow reads the stored desktop client
 * credentials, picks a local port, starts an HttpListener on a loopback redirect URI, queues
 * ListenForCallback on the thread pool and opens the consent page in the browser. The callback
 * thread answers the browser, checks the state value, exchanges the code for tokens and saves them
 * on the user captured at start. It then sets IsComplete and IsSuccess for the caller to read.
 * GetSheetsService and GetDriveService later rebuild a credential from those saved tokens with the
 * same client credentials and scopes.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Drive.v3;
using Google.Apis.Sheets.v4;
using cysafen;

namespace st {
    public class GoogleOAuthHandler {
        public GlobalVars GlobalVars;
        /// <summary>
        /// A new listener is created for each flow. It is stopped by Cancel or by the callback
        /// thread once that thread has handled one request or failed.
        /// </summary>
        private HttpListener _listener;
        /// <summary>
        /// This GUID is sent as the OAuth state parameter, and the callback must echo it back
        /// exactly or no code is exchanged.
        /// </summary>
        private string _sState;
        private string _sRedirectUri;
        private string _sClientId;
        private string _sClientSecret;
        /// <summary>
        /// Captured when the flow starts and used by the callback to choose the user record. It is
        /// empty when no user is logged in.
        /// </summary>
        private string _sCurrentUserId;

        /// <summary>
        /// Set only from the background callback thread, and stays false until that thread
        /// finishes, fails or sees the listener stopped.
        /// </summary>
        public bool IsComplete { get; private set; }
        public bool IsSuccess { get; private set; }
        public string ErrorMessage { get; private set; }
        public string RedirectUri {
            get {
                return _sRedirectUri;
            }
        }

        public GoogleOAuthHandler(GlobalVars gv) {
            GlobalVars = gv;
        }

        /// <summary>
        /// Returns true once the listener is running and the browser has been launched; the sign-in
        /// result arrives later through IsComplete, IsSuccess and ErrorMessage. Those three are
        /// reset first so that a reused handler does not report an earlier result.
        /// </summary>
        public bool StartOAuthFlow(out string sError) {
            sError = "";
            IsComplete = false;
            IsSuccess = false;
            ErrorMessage = "";

            GoogleIntegrationSet googleIntegration;
            googleIntegration = GoogleIntegrationSet.GetOrCreate(GlobalVars);
            if (!googleIntegration.LoadDesktopOAuthApp(out _sClientId, out _sClientSecret)) {
                sError = "Google OAuth2 credentials are not configured. Ask your administrator to enter the Desktop Client ID and Client Secret in the Google Integration settings.";
                return false;
            }

            int nPort;
            // Probes 54321 through 54330 and takes the first port that starts. If none starts,
            // 54321 is returned anyway, so any failure shows up when the listener starts below.
            nPort = FindAvailablePort(54321);
            // HttpListener prefixes must end with a slash, and this exact string is passed as
            // redirect_uri both in the authorization request and in the code exchange.
            _sRedirectUri = "http://127.0.0.1:" + nPort.ToString() + "/";
            _sState = Guid.NewGuid().ToString();
            _sCurrentUserId = GlobalVars.UserLogin != null ? GlobalVars.UserLogin.sUserId : "";

            var flow = BuildFlow();
            var authUrl = (Google.Apis.Auth.OAuth2.Requests.GoogleAuthorizationCodeRequestUrl)
                flow.CreateAuthorizationCodeRequest(_sRedirectUri);
            authUrl.State = _sState;
            // Offline access with forced consent asks Google to issue a refresh token, which the
            // stored-token service builders need to renew expired access tokens.
            authUrl.AccessType = "offline";
            authUrl.Prompt = "consent";

            string sUrl;
            sUrl = authUrl.Build().ToString();

            // The listener starts before the browser opens, so the redirect cannot arrive while
            // nothing is listening.
            try {
                _listener = new HttpListener();
                _listener.Prefixes.Add(_sRedirectUri);
                _listener.Start();
            } catch (Exception ex) {
                sError = "Could not start local listener on port " + nPort.ToString() + ": " + ex.Message;
                return false;
            }

            // Blocks a pool thread in GetContext until the redirect request arrives or the
            // listener is stopped.
            ThreadPool.QueueUserWorkItem(delegate (object o) {
                ListenForCallback();
            });

            try {
                Process.Start(sUrl);
            } catch (Exception ex) {
                sError = "Could not open browser: " + ex.Message;
                // Stopping the listener makes the queued callback thread leave GetContext instead
                // of waiting with no browser to answer it.
                Cancel();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stopping makes a blocked GetContext throw HttpListenerException, which ListenForCallback
        /// turns into IsComplete with IsSuccess false and an empty ErrorMessage. Errors from Stop
        /// itself are ignored.
        /// </summary>
        public void Cancel() {
            try {
                if (_listener != null)
                    _listener.Stop();
            } catch { }
        }

        /// <summary>
        /// Reads only the first request that reaches the redirect URI, and the finally block stops
        /// the listener however this ends.
        /// </summary>
        private void ListenForCallback() {
            try {
                HttpListenerContext ctx;
                string sCode, sState, sError, sHtml;
                byte[] buffer;
                GoogleAuthorizationCodeFlow flow;
                TokenResponse token;
                UserSet userSet;
                DateTime tokenExpiry;

                ctx = _listener.GetContext();
                sCode = ctx.Request.QueryString["code"];
                sState = ctx.Request.QueryString["state"];
                sError = ctx.Request.QueryString["error"];

                // The browser gets this page before any check, so the tab shows the message or
                // closes whether or not the sign-in worked.
                sHtml = "<html><body><p>You can close this window and return to FenmeNex.</p>" +
                        "<script>window.close();</script></body></html>";
                buffer = Encoding.UTF8.GetBytes(sHtml);
                ctx.Response.ContentLength64 = buffer.Length;
                ctx.Response.OutputStream.Write(buffer, 0, buffer.Length);
                ctx.Response.Close();

                // Google reports refused consent through the error parameter, for example
                // error=access_denied, and then sends no code.
                if (!string.IsNullOrEmpty(sError)) {
                    ErrorMessage = "Google sign-in was cancelled or denied: " + sError;
                    IsComplete = true;
                    return;
                }

                // A missing or different state means the request does not belong to the
                // authorization started here, so its code is not used.
                if (sState != _sState) {
                    ErrorMessage = "OAuth state mismatch. Please try again.";
                    IsComplete = true;
                    return;
                }

                flow = BuildFlow();
                // .Result blocks this pool thread, and a failed exchange arrives wrapped in an
                // AggregateException whose message lands in ErrorMessage.
                token = flow.ExchangeCodeForTokenAsync("user", sCode, _sRedirectUri, System.Threading.CancellationToken.None).Result;

                userSet = new UserSet(GlobalVars);
                userSet.QueryById(_sCurrentUserId);
                if (userSet.HasOneRecord()) {
                    // When Google omits expires_in, one hour is assumed; expires_in of 3599 gives
                    // an expiry 3599 seconds after the current UTC time.
                    tokenExpiry = DateTime.UtcNow.AddSeconds(token.ExpiresInSeconds ?? 3600);
                    userSet.SaveGoogleTokens(token.AccessToken, token.RefreshToken, tokenExpiry);
                }

                IsSuccess = true;
                IsComplete = true;
            } catch (HttpListenerException) {
                IsComplete = true;
            } catch (Exception ex) {
                ErrorMessage = ex.Message;
                IsComplete = true;
            } finally {
                try { _listener.Stop(); } catch { }
            }
        }

        /// <summary>
        /// Builds the flow from the credentials loaded in StartOAuthFlow and the Sheets and Drive
        /// file scopes, which the two static service builders repeat for stored tokens.
        /// </summary>
        private GoogleAuthorizationCodeFlow BuildFlow() {
            var flowInit = new StScheduler.GoogleSignInInitializer {
                ClientSecrets = new ClientSecrets {
                    ClientId = _sClientId,
                    ClientSecret = _sClientSecret
                },
                Scopes = new[] {
                    SheetsService.Scope.Spreadsheets,
                    DriveService.Scope.DriveFile
                }
            };
            return new GoogleAuthorizationCodeFlow(flowInit);
        }

        /// <summary>
        /// Returns null and fills sError on any failure, such as an unknown user, no stored tokens
        /// or missing client credentials, because each of these throws into the single catch.
        /// </summary>
        public static SheetsService GetSheetsService(GlobalVars gv, string sUserId, out string sError) {
            sError = "";
            try {
                UserSet userSet;
                string sAccessToken, sRefreshToken;
                DateTime tokenExpiry;

                userSet = new UserSet(gv);
                userSet.QueryById(sUserId);
                if (!userSet.HasOneRecord())
                    throw new Exception("User not found: " + sUserId);

                if (!userSet.LoadGoogleTokens(out sAccessToken, out sRefreshToken, out tokenExpiry))
                    throw new Exception("No Google account connected. Use the Google Account button on the Integration tab to sign in.");

                GoogleIntegrationSet googleIntegration;
                string sClientId, sClientSecret;
                googleIntegration = GoogleIntegrationSet.GetOrCreate(gv);
                if (!googleIntegration.LoadDesktopOAuthApp(out sClientId, out sClientSecret))
                    throw new Exception("Google OAuth2 app credentials are not configured.");

                var flowInit = new StScheduler.GoogleSignInInitializer {
                    ClientSecrets = new ClientSecrets { ClientId = sClientId, ClientSecret = sClientSecret },
                    Scopes = new[] { SheetsService.Scope.Spreadsheets, DriveService.Scope.DriveFile }
                };
                var flow = new GoogleAuthorizationCodeFlow(flowInit);

                // Wraps the stored tokens so that UserCredential can attach the access token and
                // use the refresh token through the flow when it needs a new one.
                var token = new TokenResponse {
                    AccessToken = sAccessToken,
                    RefreshToken = sRefreshToken,
                    ExpiresInSeconds = 3600
                };

                var credential = new UserCredential(flow, sUserId, token);

                return new SheetsService(new Google.Apis.Services.BaseClientService.Initializer {
                    HttpClientInitializer = credential,
                    ApplicationName = "FenmeNex"
                });
            } catch (Exception ex) {
                sError = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Follows the same user, token and client-credential checks as GetSheetsService but builds
        /// a DriveService; one sign-in grants both scopes.
        /// </summary>
        public static DriveService GetDriveService(GlobalVars gv, string sUserId, out string sError) {
            sError = "";
            try {
                UserSet userSet;
                string sAccessToken, sRefreshToken;
                DateTime tokenExpiry;

                userSet = new UserSet(gv);
                userSet.QueryById(sUserId);
                if (!userSet.HasOneRecord())
                    throw new Exception("User not found: " + sUserId);

                if (!userSet.LoadGoogleTokens(out sAccessToken, out sRefreshToken, out tokenExpiry))
                    throw new Exception("No Google account connected.");

                GoogleIntegrationSet googleIntegration;
                string sClientId, sClientSecret;
                googleIntegration = GoogleIntegrationSet.GetOrCreate(gv);
                if (!googleIntegration.LoadDesktopOAuthApp(out sClientId, out sClientSecret))
                    throw new Exception("Google OAuth2 app credentials are not configured.");

                var flowInit = new StScheduler.GoogleSignInInitializer {
                    ClientSecrets = new ClientSecrets { ClientId = sClientId, ClientSecret = sClientSecret },
                    Scopes = new[] { SheetsService.Scope.Spreadsheets, DriveService.Scope.DriveFile }
                };
                var flow = new GoogleAuthorizationCodeFlow(flowInit);

                var token = new TokenResponse {
                    AccessToken = sAccessToken,
                    RefreshToken = sRefreshToken,
                    ExpiresInSeconds = 3600
                };

                var credential = new UserCredential(flow, sUserId, token);

                return new DriveService(new Google.Apis.Services.BaseClientService.Initializer {
                    HttpClientInitializer = credential,
                    ApplicationName = "FenmeNex"
                });
            } catch (Exception ex) {
                sError = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Each probe starts and stops a throwaway listener, and any exception, from a busy port or
        /// anything else, moves on to the next port.
        /// </summary>
        private static int FindAvailablePort(int nStartPort) {
            int nPort;
            for (nPort = nStartPort; nPort < nStartPort + 10; nPort++) {
                try {
                    HttpListener test;
                    test = new HttpListener { Prefixes = { "http://127.0.0.1:" + nPort.ToString() + "/" } };
                    test.Start();
                    test.Stop();
                    return nPort;
                } catch {
                    continue;
                }
            }
            // Reached only after all ten probes fail.
            return nStartPort;
        }
    }
}
