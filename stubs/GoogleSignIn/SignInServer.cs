// Stand-in for Google's OAuth 2.0 sign-in service, which st's GoogleOAuthHandler talks to: the consent
// page (GET {base}/auth) approves at once, redirecting the browser to the redirect_uri with a code and
// the request's state; the token endpoint (POST {base}/token) exchanges a code, or a refresh token, for
// an access token (and a refresh token), as JSON. A request with login_hint=deny is refused
// (error=access_denied), as when the user declines. st uses it when FENMENEX_GOOGLE_SIGNIN_URL holds
// its base address (GoogleSignInInitializer).
// Usage: mono GoogleSignIn.exe [port]   (default 54320); base address http://127.0.0.1:<port>/
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace GoogleSignIn
{
	public static class SignInServer
	{
		public static int Main(string[] args)
		{
			int nPort = args.Length > 0 ? int.Parse(args[0]) : 54320;
			HttpListener Listener = new HttpListener();
			Listener.Prefixes.Add("http://127.0.0.1:" + nPort + "/");
			Listener.Start();
			Console.WriteLine("Google sign-in stand-in on http://127.0.0.1:" + nPort + "/");
			while (true)
			{
				HttpListenerContext Ctx = Listener.GetContext();
				try { Answer(Ctx); }
				catch (Exception ex) { Console.Error.WriteLine(ex.Message); }
				finally { Ctx.Response.Close(); }
			}
		}

		static void Answer(HttpListenerContext Ctx)
		{
			string sPath = Ctx.Request.Url.AbsolutePath.TrimEnd('/');
			if (sPath.EndsWith("/auth") && Ctx.Request.HttpMethod == "GET")
			{
				NameValueCollection Q = Ctx.Request.QueryString;
				string sRedirect = Q["redirect_uri"];
				if (string.IsNullOrEmpty(sRedirect) || string.IsNullOrEmpty(Q["client_id"]))
				{
					Reply(Ctx, 400, "text/plain", "invalid_request: client_id and redirect_uri are required");
					return;
				}
				string sResult = Q["login_hint"] == "deny" ? "error=access_denied" : "code=" + Guid.NewGuid().ToString("N");
				Ctx.Response.Redirect(sRedirect + (sRedirect.Contains("?") ? "&" : "?") + sResult + "&state=" + HttpUtility.UrlEncode(Q["state"] ?? ""));
				return;
			}
			if (sPath.EndsWith("/token") && Ctx.Request.HttpMethod == "POST")
			{
				NameValueCollection F;
				using (StreamReader Reader = new StreamReader(Ctx.Request.InputStream))
					F = HttpUtility.ParseQueryString(Reader.ReadToEnd());
				string sGrant = F["grant_type"];
				if ((sGrant == "authorization_code" && !string.IsNullOrEmpty(F["code"])) || (sGrant == "refresh_token" && !string.IsNullOrEmpty(F["refresh_token"])))
				{
					string sRefresh = sGrant == "refresh_token" ? F["refresh_token"] : "stand-in-refresh-" + Guid.NewGuid().ToString("N");
					Reply(Ctx, 200, "application/json", "{\"access_token\":\"stand-in-access-" + Guid.NewGuid().ToString("N") + "\",\"expires_in\":3599,\"token_type\":\"Bearer\",\"refresh_token\":\"" + sRefresh + "\"}");
					return;
				}
				Reply(Ctx, 400, "application/json", "{\"error\":\"invalid_grant\"}");
				return;
			}
			Reply(Ctx, 404, "text/plain", "not found");
		}

		static void Reply(HttpListenerContext Ctx, int nStatus, string sType, string sBody)
		{
			byte[] Bytes = Encoding.UTF8.GetBytes(sBody);
			Ctx.Response.StatusCode = nStatus;
			Ctx.Response.ContentType = sType;
			Ctx.Response.OutputStream.Write(Bytes, 0, Bytes.Length);
		}
	}
}
