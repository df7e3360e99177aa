// Stand-in for Intuit.Ipp.OAuth2PlatformClient (QuickBooks Online sign-in: OAuth2Client, TokenResponse,
// OidcScopes): the members FenmeNex_Web calls. The sign-in is answered on this machine: the authorization
// URL leads straight back to the redirect URI with a one-time code, the state and the local realm id
// ($QBO_STANDIN_REALM, default 1234567890); the code is exchanged for tokens this process issued.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Intuit.Ipp.OAuth2PlatformClient
{
	public enum OidcScopes { Accounting, Payment, OpenId, Profile, Email, Phone, Address }

	public class TokenResponse
	{
		public bool IsError { get; set; }
		public string Error { get; set; }
		public string ErrorDescription { get; set; }
		public System.Net.HttpStatusCode HttpStatusCode { get; set; } = System.Net.HttpStatusCode.OK;
		public string AccessToken { get; set; }
		public string RefreshToken { get; set; }
		public long AccessTokenExpiresIn { get; set; }
		public long RefreshTokenExpiresIn { get; set; }
	}
	public class TokenRevocationResponse { public bool IsError { get; set; } public string Error { get; set; } }

	public class OAuth2Client
	{
		static readonly ConcurrentDictionary<string, bool> Codes = new ConcurrentDictionary<string, bool>();
		static readonly ConcurrentDictionary<string, bool> RefreshTokens = new ConcurrentDictionary<string, bool>();
		public string ClientID { get; private set; }
		public string ClientSecret { get; private set; }
		public string RedirectURI { get; private set; }
		public string ApplicationEnvironment { get; private set; }

		public OAuth2Client(string clientID, string clientSecret, string redirectURI, string environment)
		{
			ClientID = clientID; ClientSecret = clientSecret; RedirectURI = redirectURI; ApplicationEnvironment = environment;
		}

		public string GetAuthorizationURL(List<OidcScopes> scopes) { return GetAuthorizationURL(scopes, Guid.NewGuid().ToString("N")); }
		public string GetAuthorizationURL(List<OidcScopes> scopes, string state)
		{
			string code = Guid.NewGuid().ToString("N");
			Codes[code] = true;
			string realm = Environment.GetEnvironmentVariable("QBO_STANDIN_REALM");
			if (string.IsNullOrEmpty(realm)) realm = "1234567890";
			return RedirectURI + (RedirectURI.Contains("?") ? "&" : "?") + "code=" + code + "&state=" + Uri.EscapeDataString(state ?? "") + "&realmId=" + realm;
		}

		public Task<TokenResponse> GetBearerTokenAsync(string code)
		{
			// A code works once and never expires here, and the client id and secret are not
			// checked, whereas the Intuit token endpoint rejects an expired code and requires the
			// app's credentials.
			if (string.IsNullOrEmpty(code) || !Codes.TryRemove(code, out bool _))
				return Task.FromResult(new TokenResponse { IsError = true, Error = "invalid_grant", ErrorDescription = "unknown or used code", HttpStatusCode = System.Net.HttpStatusCode.BadRequest });
			return Task.FromResult(Issue());
		}

		public Task<TokenResponse> RefreshTokenAsync(string refreshToken)
		{
			if (string.IsNullOrEmpty(refreshToken) || !RefreshTokens.TryRemove(refreshToken, out bool _))
				return Task.FromResult(new TokenResponse { IsError = true, Error = "invalid_grant", ErrorDescription = "unknown refresh token", HttpStatusCode = System.Net.HttpStatusCode.BadRequest });
			return Task.FromResult(Issue());
		}

		public Task<TokenRevocationResponse> RevokeTokenAsync(string token)
		{
			if (!string.IsNullOrEmpty(token)) RefreshTokens.TryRemove(token, out bool _);
			return Task.FromResult(new TokenRevocationResponse());
		}

		static TokenResponse Issue()
		{
			// These expiry times are only reported and nothing here enforces them, so a refresh
			// token stays usable until it is refreshed or revoked, however long it waits.
			var t = new TokenResponse { AccessToken = Guid.NewGuid().ToString("N"), RefreshToken = Guid.NewGuid().ToString("N"), AccessTokenExpiresIn = 3600, RefreshTokenExpiresIn = 8726400 };
			RefreshTokens[t.RefreshToken] = true;
			return t;
		}
	}
}
