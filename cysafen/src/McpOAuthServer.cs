/*
 * Runs a per-site OAuth authorization server for MCP clients. It publishes the discovery
 * documents, checks authorize requests, turns a consent decision into a stored grant with a
 * 60-second code, and swaps codes or refresh tokens for token pairs. It also handles revocation,
 * open client registration and an in-memory fixed-window rate limit. Grants, tokens and clients
 * live in McpOAuthStore, while rate windows live only in this process. The usual order is
 * ValidateAuthorize, then BuildGrantFlags and CreateGrantAndCode after consent, then HandleToken,
 * and later ResolveAccessToken to map a bearer token back to its grant. A proven replay of a used
 * code, or a refresh token reused after the replay window, withdraws the whole grant.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace cysafen
{
	// --------------------------------------------------------------
	// McpOAuthServer.cs - the OAuth 2.1 authorization server of the FenmeNex MCP endpoint.
	//
	// The issuer of site <cid> is <base>/<cid>/mcp-oauth and the resource indicator is
	// <base>/<cid>/mcp, so the tokens of one site are never accepted at another.
	//
	// Token prefixes:
	//     stmac_  authorization code        stmat_  access token
	//     stmrt_  refresh token
	// --------------------------------------------------------------

	public static class McpOAuthServer
	{
		// Hosts whose Client ID Metadata Documents are fetched.
		public const string DefaultClientHosts = "claude.ai,chatgpt.com";

		// Callback addresses of the known platforms, always accepted as redirect_uri.
		public const string ClaudeCallback = "https://claude.ai/api/mcp/auth_callback";
		public const string ClaudeComCallback = "https://claude.com/api/mcp/auth_callback";
		public const string ChatGptCallback = "https://chatgpt.com/connector_platform_oauth_redirect";

		// Longest accepted redirect_uri and client_id.
		public const int MaxRedirectLength = 500;
		// Most redirect_uris accepted in one registration.
		public const int MaxRedirectUris = 5;

		// Max body length in bytes of a registration request.
		public const int MaxRegisterBody = 10240;

		// A refresh token presented again within this window is treated as a parallel
		// client retry instead of a replay.
		public const int ReplayWindowSeconds = 10;

		// TTL of a pending authorization consent.
		public const int ConsentMinutes = 10;

		// Longest state parameter echoed back in the redirect.
		public const int MaxStateLength = 2048;

		// Age, in minutes, after which a registered client without a grant may be removed.
		public const int PendingKeepMinutes = 15;

		// Kinds of rate limit buckets.
		public const string KindRegister = "r";
		public const string KindMcpFailure = "m";
		public const string KindAddressFailure = "x";
		public const string KindRevoke = "v";

		// Extra https redirect addresses accepted exactly, comma separated.
		public static string RedirectAllowlist = "";
		/// <summary>
		/// Comma separated host list handed to McpClientMetadata.TryFetch when a client_id is a
		/// metadata document URL; it starts with the same hosts as DefaultClientHosts.
		/// </summary>
		public static string ClientHosts = "claude.ai,chatgpt.com";

		// Access token lifetime in minutes.
		public static int AccessTokenMinutes = 60;

		// Inactivity lifetime of a refresh token; every refresh draws it forward.
		public static int RefreshIdleDays = 30;

		// Hard lifetime of a grant, counted from the consent decision.
		public static int GrantMaxDays = 180;

		// Most registered clients without a grant that are kept.
		public static int MaxPendingClients = 500;

		/// <summary>
		/// One counter window per kind|cid|address key, compared ordinally; RateAdd creates and
		/// resets entries, RateLimited only reads them.
		/// </summary>
		private static readonly ConcurrentDictionary<string, Win> Windows =
			new ConcurrentDictionary<string, Win>(StringComparer.Ordinal);
		/// <summary>
		/// Time of the last sweep of stale windows in RateAdd; MinValue lets the first sweep run as
		/// soon as the table is large enough.
		/// </summary>
		private static DateTime LastRateSweepUtc = DateTime.MinValue;

		/// <summary>
		/// A fixed 60-second counting window; Count and Start are read and written only while
		/// holding a lock on the instance.
		/// </summary>
		private class Win
		{
			public int Count;
			public DateTime Start;
		}

		/// <summary>
		/// Issuer, Resource and ProtectedResourceMetadataUrl put the cid into paths without
		/// escaping; this check admits only characters that need none.
		/// </summary>
		public static bool IsValidCid(string sCid)
		{
			// 1-40 Characters, charset a-z A-Z 0-9 - _
			if (string.IsNullOrEmpty(sCid) || sCid.Length > 40) { return false; }
			foreach (char c in sCid)
			{
				if (!((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9')
					|| c == '-' || c == '_')) { return false; }
			}
			return true;
		}

		// The issuer advertised in every document.
		public static string Issuer(string sBase, string sCid)
		{
			return sBase + "/" + sCid + "/mcp-oauth";
		}

		// The resource indicator advertised in the Protected Resource Metadata.
		public static string Resource(string sBase, string sCid)
		{
			return sBase + "/" + sCid + "/mcp";
		}

		// The canonical RFC 9728 metadata address for GET /.well-known/oauth-protected-resource/<cid>/mcp.
		public static string ProtectedResourceMetadataUrl(string sBase, string sCid)
		{
			return sBase + "/.well-known/oauth-protected-resource/" + sCid + "/mcp";
		}

		// Protected Resource Metadata document (RFC 9728).
		public static string ProtectedResourceJson(string sBase, string sCid)
		{
			// The authorization server listed here is the issuer of the same cid, which ties the
			// resource and its issuer to one site.
			return AiJson.Serialize(new Dictionary<string, object>
			{
				{ "resource", Resource(sBase, sCid) },
				{ "authorization_servers", new List<object> { Issuer(sBase, sCid) } },
				{ "scopes_supported", new List<object> { "mcp" } },
				{ "bearer_methods_supported", new List<object> { "header" } }
			});
		}

		// Authorization Server Metadata document (RFC 8414).
		public static string ServerMetadataJson(string sBase, string sCid)
		{
			// Every endpoint address is derived from the issuer, so the endpoints of one site
			// differ from those of any other.
			string sIssuer = Issuer(sBase, sCid);
			return AiJson.Serialize(new Dictionary<string, object>
			{
				{ "issuer", sIssuer },
				{ "authorization_endpoint", sIssuer + "/authorize" },
				{ "token_endpoint", sIssuer + "/token" },
				{ "registration_endpoint", sIssuer + "/register" },
				{ "revocation_endpoint", sIssuer + "/revoke" },
				{ "revocation_endpoint_auth_methods_supported", new List<object> { "none" } },
				{ "response_types_supported", new List<object> { "code" } },
				{ "grant_types_supported", new List<object> { "authorization_code", "refresh_token" } },
				{ "code_challenge_methods_supported", new List<object> { "S256" } },
				{ "token_endpoint_auth_methods_supported", new List<object> { "none" } },
				{ "client_id_metadata_document_supported", true },
				{ "authorization_response_iss_parameter_supported", true },
				{ "scopes_supported", new List<object> { "mcp", "offline_access" } }
			});
		}

		// Scheme and host compare case-insensitively, the path exactly; one trailing slash is ignored.
		public static bool ResourceMatches(string sGiven, string sExpected)
		{
			// Both values must contain "://", and anything without it is rejected before any
			// comparison.
			if (string.IsNullOrEmpty(sGiven) || string.IsNullOrEmpty(sExpected)) { return false; }
			int nGivenScheme = sGiven.IndexOf("://", StringComparison.Ordinal);
			int nExpectedScheme = sExpected.IndexOf("://", StringComparison.Ordinal);
			if (nGivenScheme < 0 || nExpectedScheme < 0) { return false; }
			// The path starts at the first slash after the scheme separator; without one the whole
			// string is the authority and the path is empty.
			int nGivenPath = sGiven.IndexOf('/', nGivenScheme + 3);
			int nExpectedPath = sExpected.IndexOf('/', nExpectedScheme + 3);
			string sGivenAuthority = nGivenPath < 0 ? sGiven : sGiven.Substring(0, nGivenPath);
			string sExpectedAuthority = nExpectedPath < 0 ? sExpected : sExpected.Substring(0, nExpectedPath);
			string sGivenPath = nGivenPath < 0 ? "" : sGiven.Substring(nGivenPath);
			string sExpectedPath = nExpectedPath < 0 ? "" : sExpected.Substring(nExpectedPath);
			if (sGivenPath.Length > 1 && sGivenPath.EndsWith("/", StringComparison.Ordinal))
			{
				sGivenPath = sGivenPath.Substring(0, sGivenPath.Length - 1);
			}
			if (sExpectedPath.Length > 1 && sExpectedPath.EndsWith("/", StringComparison.Ordinal))
			{
				sExpectedPath = sExpectedPath.Substring(0, sExpectedPath.Length - 1);
			}
			// Port and user info stay part of the authority, so a differing port never matches.
			return string.Equals(sGivenAuthority, sExpectedAuthority, StringComparison.OrdinalIgnoreCase)
				&& string.Equals(sGivenPath, sExpectedPath, StringComparison.Ordinal);
		}

		// An absolute http address on localhost or 127.0.0.1 without query and fragment.
		private static bool TryLoopback(string sUri, out Uri U)
		{
			// U stays null on every rejected path, so callers may use it only when the method
			// returns true.
			U = null;
			Uri parsed;
			if (!Uri.TryCreate(sUri, UriKind.Absolute, out parsed)) { return false; }
			if (parsed.Scheme != Uri.UriSchemeHttp) { return false; }
			if (parsed.Host != "localhost" && parsed.Host != "127.0.0.1") { return false; }
			// Uri.Query and Uri.Fragment include their leading '?' or '#', so any query or
			// fragment at all, even an empty one, is refused.
			if (!string.IsNullOrEmpty(parsed.Query) || !string.IsNullOrEmpty(parsed.Fragment)) { return false; }
			U = parsed;
			return true;
		}

		public static bool IsAllowedLoopback(string sUri)
		{
			Uri u;
			if (!TryLoopback(sUri, out u)) { return false; }
			return u.AbsolutePath == "/callback" || u.AbsolutePath == "/oauth/callback";
		}

		// The platform callbacks, loopback and the allowlist; everything else is rejected.
		public static bool IsAllowedRedirect(string sUri)
		{
			// The length cap and the '#' check run before every other test, so even the platform
			// callbacks are bounded by them.
			if (string.IsNullOrEmpty(sUri) || sUri.Length > MaxRedirectLength) { return false; }
			if (sUri.IndexOf('#') >= 0) { return false; }
			const StringComparison ORD = StringComparison.Ordinal;
			if (string.Equals(sUri, ClaudeCallback, ORD) || string.Equals(sUri, ClaudeComCallback, ORD)
				|| string.Equals(sUri, ChatGptCallback, ORD)) { return true; }
			if (IsAllowedLoopback(sUri)) { return true; }
			foreach (string Entry in (RedirectAllowlist ?? "").Split(','))
			{
				string sEntry = Entry.Trim();
				if (sEntry.Length == 0 || sEntry.Length > MaxRedirectLength) { continue; }
				if (!sEntry.StartsWith("https://", ORD)) { continue; }
				if (string.Equals(sEntry, sUri, ORD)) { return true; }
			}
			return false;
		}

		// Exact match against the registered redirect_uris; loopback addresses match on
		// host and path regardless of the port.
		public static bool RedirectMatches(IEnumerable<string> Registered, string sRequested)
		{
			Uri requested;
			// The requested address is parsed as loopback once; non-loopback requests can only
			// match by exact string equality.
			bool reqLoopback = TryLoopback(sRequested, out requested);
			foreach (string candidate in Registered)
			{
				if (string.Equals(candidate, sRequested, StringComparison.Ordinal)) { return true; }
				Uri reg;
				if (reqLoopback && TryLoopback(candidate, out reg)
					&& reg.Host == requested.Host && reg.AbsolutePath == requested.AbsolutePath)
				{
					return true;
				}
			}
			return false;
		}

		// The origin for the form-action of the consent page; loopback allows any port.
		public static string FormActionOrigin(string sRedirectUri)
		{
			Uri u;
			// An address that does not parse as absolute yields the empty string.
			if (!Uri.TryCreate(sRedirectUri, UriKind.Absolute, out u)) { return ""; }
			Uri loopback;
			if (TryLoopback(sRedirectUri, out loopback))
			{
				return "http://" + loopback.Host + ":*";
			}
			return u.GetLeftPart(UriPartial.Authority);
		}

		// Response redirect built from the registered redirect_uri.
		public static string BuildRedirect(string sRedirectUri, string sIssuer, string sState, string sCode, string sError)
		{
			StringBuilder B = new StringBuilder(sRedirectUri);
			// An address that already has a query gets the parameters after '&' instead of a
			// second '?'.
			B.Append(sRedirectUri.IndexOf('?') >= 0 ? '&' : '?');
			List<string> P = new List<string>();
			// Parameters come in the order code, error, state, iss; empty values are left out, but
			// iss is always appended so the client can check which issuer answered.
			if (!string.IsNullOrEmpty(sCode))  { P.Add("code="  + Uri.EscapeDataString(sCode)); }
			if (!string.IsNullOrEmpty(sError)) { P.Add("error=" + Uri.EscapeDataString(sError)); }
			if (!string.IsNullOrEmpty(sState)) { P.Add("state=" + Uri.EscapeDataString(sState)); }
			P.Add("iss=" + Uri.EscapeDataString(sIssuer));
			B.Append(string.Join("&", P));
			return B.ToString();
		}

		// A base64url string of exactly nLen characters.
		private static bool IsBase64Url(string s, int nLen)
		{
			// Null or any length other than nLen fails before the character scan.
			if (s == null || s.Length != nLen) { return false; }
			foreach (char c in s)
			{
				if (!((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9')
					|| c == '-' || c == '_')) { return false; }
			}
			return true;
		}

		public static bool ValidateAuthorize(GlobalVars gv, string sBase, string sCid, IDictionary<string, string> P,
			out McpAuthorizeRequest Req, out string sError)
		{
			Req = null;
			sError = "";
			// Missing keys and null values both read as the empty string, so the later checks only
			// have to handle empty.
			Func<string, string> Q = (string k) =>
			{
				string v;
				return P.TryGetValue(k, out v) ? (v ?? "") : "";
			};
			string sClientId = Q("client_id");
			string sRedirectUri = Q("redirect_uri");

			// Explicit response_type=code.
			if (Q("response_type") != "code") { sError = "The request is not valid (response_type must be code)."; return false; }
			if (string.IsNullOrEmpty(sClientId) || sClientId.Length > 500)    { sError = "The request is not valid (client_id)."; return false; }
			if (string.IsNullOrEmpty(sRedirectUri) || sRedirectUri.Length > 500) { sError = "The request is not valid (redirect_uri)."; return false; }
			if (Q("state").Length > MaxStateLength) { sError = "The request is not valid (state is too long)."; return false; }

			string sClientName;
			bool bClientVerified = false;
			List<string> Registered;
			if (sClientId.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
				|| sClientId.IndexOf("://", StringComparison.Ordinal) > 0)
			{
				// client_id is the URL of the client's Client ID Metadata Document.
				McpClientDocument Doc; string sFetchError;
				// The fetch is limited to ClientHosts; any failure text from it is passed on in
				// the error shown to the user.
				if (!McpClientMetadata.TryFetch(sClientId, ClientHosts, out Doc, out sFetchError))
				{
					sError = "The application could not be identified: " + sFetchError;
					return false;
				}
				sClientName = Doc.ClientName;
				Registered = Doc.RedirectUris;
				// Only document-fetched clients are marked verified; the flag flows into the
				// request and the consent log line.
				bClientVerified = true;
			}
			else
			{
				// A store client has no fetched document, so its name and redirect list come from
				// its registration row.
				McpClientRow Client = McpOAuthStore.FindClient(gv, sClientId);
				if (Client == null) { sError = "The application is not registered."; return false; }
				McpOAuthStore.TouchClientThrottled(gv, Client.Guid);
				sClientName = Client.ClientName;
				Registered = Client.RedirectUris;
			}

			// The redirect_uri must be one the client registered.
			if (!RedirectMatches(Registered, sRedirectUri))
			{
				sError = "The redirect address is not registered for this application.";
				return false;
			}
			// Only allowed redirects.
			if (!IsAllowedRedirect(sRedirectUri))
			{
				sError = "The redirect address is not allowed.";
				return false;
			}
			// A SHA-256 digest is 32 bytes, which is exactly 43 base64url characters without
			// padding, so only an S256 challenge of that shape passes; plain PKCE is refused.
			if (!IsBase64Url(Q("code_challenge"), 43) || Q("code_challenge_method") != "S256")
			{
				sError = "The request is not valid (PKCE S256 is required).";
				return false;
			}
			string sResource = Q("resource");
			// resource is optional here; when present it must name this site's /mcp address.
			if (sResource.Length > 0 && !ResourceMatches(sResource, Resource(sBase, sCid)))
			{
				sError = "The request is not for this FenmeNex server.";
				return false;
			}
			// IssuedTicks records when validation succeeded; the request carries everything
			// CreateGrantAndCode needs after consent.
			Req = new McpAuthorizeRequest()
			{
				Cid = sCid,
				ClientId = sClientId,
				ClientName = Clip(sClientName, 255),
				RedirectUri = sRedirectUri,
				CodeChallenge = Q("code_challenge"),
				State = Q("state"),
				Resource = sResource,
				IssuedTicks = DateTime.UtcNow.Ticks,
				ClientVerified = bClientVerified
			};
			return true;
		}

		// Consent choices -> exclusion flags of the grant.
		public static string BuildGrantFlags(bool bWrite, bool bHideCost, bool bHideNames, bool bAllowCreate)
		{
			// The base pattern is padded to eight characters, and the four consent choices then
			// set or clear their exclusion flags on top of it.
			string sFlags = "0000100".PadRight(8, '0');
			AiModelSet.SetExclusionFlag(ref sFlags, AiModelSet.EF_COST_RATES, bHideCost);
			AiModelSet.SetExclusionFlag(ref sFlags, AiModelSet.EF_USER_NAMES, bHideNames);
			AiModelSet.SetExclusionFlag(ref sFlags, AiModelSet.EF_DATABASE_WRITES, !bWrite);
			// Creating is excluded unless write access and creating were both chosen, so
			// bAllowCreate alone has no effect.
			AiModelSet.SetExclusionFlag(ref sFlags, AiModelSet.EF_DATABASE_CREATES, !(bWrite && bAllowCreate));
			string sExact;
			// The return value of TryNormalize is not checked; the output string sExact is
			// returned as it comes back.
			McpFlags.TryNormalize(sFlags, out sExact);
			return sExact;
		}

		// Stores the grant of a consent decision and returns a fresh authorization code.
		public static string CreateGrantAndCode(GlobalVars gv, McpAuthorizeRequest Req,
			string sUserId, string sFlags)
		{
			DateTime dtNow = DateTime.UtcNow;
			// The grant's hard expiry is fixed here at now plus GrantMaxDays and is never extended
			// by later refreshes.
			string sGrant = McpOAuthStore.InsertGrant(gv, sUserId, Req.ClientId, Clip(Req.ClientName, 255), sFlags,
				dtNow.AddDays(GrantMaxDays));

			// The code lives 60 seconds and stores the PKCE challenge and redirect_uri, which
			// ExchangeCode compares against the token request.
			string sCode = McpOAuthStore.NewToken("stmac_");
			McpOAuthStore.InsertToken(gv, sGrant, "C", sCode,
				dtNow.AddSeconds(60), Req.CodeChallenge, Req.RedirectUri);

			McpDebugSet.LogEvent(gv, "Consent given to '" + Clip(Req.ClientName, 100) + "' ("
				+ (Req.ClientVerified ? "verified" : "unverified")
				+ "), flags " + sFlags + ", redirect " + Clip(Req.RedirectUri, 200),
				sUserId, sGrant);
			return sCode;
		}

		// --------------------------------------------------------------
		// Token endpoint - authorization_code and refresh_token.
		// --------------------------------------------------------------

		private static string TokenError(string sError, string sDescription, out int nStatus)
		{
			// Every token endpoint error uses status 400; error_description is left out when
			// empty.
			nStatus = 400;
			Dictionary<string, object> P = new Dictionary<string, object>();
			P["error"] = sError;
			if (!string.IsNullOrEmpty(sDescription)) { P["error_description"] = sDescription; }
			return AiJson.Serialize(P);
		}

		// BASE64URL-without-Pad(SHA256(code_verifier)).
		public static string ChallengeOf(string sVerifier)
		{
			using (SHA256 sha = SHA256.Create())
			{
				byte[] B = sha.ComputeHash(Encoding.ASCII.GetBytes(sVerifier));
				// Standard base64 is turned into base64url by swapping '+' and '/' and dropping
				// the '=' padding; a 32-byte digest always yields 43 characters.
				return Convert.ToBase64String(B).Replace('+', '-').Replace('/', '_').TrimEnd(new char[] { '=' });
			}
		}

		// Charset and length of a code_verifier (RFC 7636).
		private static bool VerifierShape(string s)
		{
			// Allowed are 43 to 128 characters of letters, digits and "-._~".
			if (s == null || s.Length < 43 || s.Length > 128) { return false; }
			foreach (char c in s)
			{
				if (!((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9')
					|| c == '-' || c == '.' || c == '_' || c == '~')) { return false; }
			}
			return true;
		}

		/// <summary>
		/// Missing form fields read as empty; an empty grant_type gives invalid_request, any other
		/// unknown value gives unsupported_grant_type.
		/// </summary>
		public static string HandleToken(GlobalVars gv, string sBase, string sCid, IDictionary<string, string> Form, out int nStatus)
		{
			Func<string, string> V = (string k) =>
			{
				string v;
				return Form.TryGetValue(k, out v) ? (v ?? "") : "";
			};
			// McpOAuthStore.PruneInBackground is called on each token request, before the grant
			// type is read.
			McpOAuthStore.PruneInBackground(gv);
			string sGrantType = V("grant_type");
			string sClientId = V("client_id");
			string sResource = V("resource");
			if (sGrantType == "authorization_code")
			{
				return ExchangeCode(gv, sBase, sCid, sClientId, V("code"), V("redirect_uri"),
					V("code_verifier"), sResource, out nStatus);
			}
			if (sGrantType == "refresh_token")
			{
				return Refresh(gv, sBase, sCid, sClientId, V("refresh_token"), sResource, out nStatus);
			}
			return TokenError(string.IsNullOrEmpty(sGrantType) ? "invalid_request" : "unsupported_grant_type",
				"grant_type must be authorization_code or refresh_token", out nStatus);
		}

		/// <summary>
		/// All four fields must be present before any store lookup takes place.
		/// </summary>
		private static string ExchangeCode(GlobalVars gv, string sBase, string sCid, string sClientId, string sCode,
			string sRedirect, string sVerifier, string sResource, out int nStatus)
		{
			// Rejection causes are not told - the client only learns invalid_grant.
			if (sClientId.Length == 0 || sCode.Length == 0 || sRedirect.Length == 0 || sVerifier.Length == 0)
			{
				return TokenError("invalid_request", "client_id, code, redirect_uri and code_verifier are required", out nStatus);
			}
			if (sResource.Length > 0 && !ResourceMatches(sResource, Resource(sBase, sCid)))
			{
				return TokenError("invalid_target", "resource is not this server", out nStatus);
			}
			// The prefix is checked before the lookup, so a value without the code prefix never
			// reaches the store.
			McpTokenRow Token = McpOAuthStore.KindOf(sCode) == "C" ? McpOAuthStore.FindToken(gv, sCode) : null;
			if (Token == null || Token.Kind != "C")
			{
				return TokenError("invalid_grant", "The code is not valid", out nStatus);
			}
			McpGrantRow Grant = McpOAuthStore.GetGrant(gv, Token.GrantID);
			// A used code revokes the grant only when the caller also passes every binding check;
			// a replay that fails them just gets invalid_grant and leaves the grant alone.
			if (Token.UsedAt.HasValue)
			{
				// Replay of a used code by the same client: withdraw the grant.
				if (Grant != null && string.Equals(Grant.ClientID, sClientId, StringComparison.Ordinal)
					&& string.Equals(Token.RedirectUri, sRedirect, StringComparison.Ordinal)
					&& VerifierShape(sVerifier)
					&& McpApiKeysSet.FixedTimeEquals(ChallengeOf(sVerifier), Token.CodeChallenge))
				{
					McpOAuthStore.RevokeGrant(gv, Token.GrantID);
				}
				return TokenError("invalid_grant", "The code was already used", out nStatus);
			}
			// Checks include grant state, code expiry (60 seconds after consent), client, exact
			// redirect_uri and PKCE; every failure gives the same message.
			if (Grant == null || !GrantUsable(Grant) || !Token.ExpiresAt.HasValue || Token.ExpiresAt.Value <= DateTime.UtcNow
				|| !string.Equals(Grant.ClientID, sClientId, StringComparison.Ordinal)
				|| !string.Equals(Token.RedirectUri, sRedirect, StringComparison.Ordinal)
				|| !VerifierShape(sVerifier)
				|| !McpApiKeysSet.FixedTimeEquals(ChallengeOf(sVerifier), Token.CodeChallenge))
			{
				return TokenError("invalid_grant", "The code is not valid", out nStatus);
			}
			// The grant owner must still be allowed to connect.
			new UserSet(gv).GetGlobalUserSet(true);
			UserSet US;
			string sReason;
			// The eligibility check runs before MarkUsed, so a refused user does not use up the
			// code.
			if (!McpKeyRules.TargetEligible(gv, Grant.UserID, out US, out sReason))
			{
				return TokenError("invalid_grant", "The user may no longer connect", out nStatus);
			}
			// Single-use is decided by the conditional update.
			if (!McpOAuthStore.MarkUsed(gv, Token.Guid))
			{
				// Replay: withdraw the grant.
				McpOAuthStore.RevokeGrant(gv, Token.GrantID);
				return TokenError("invalid_grant", "The code was already used", out nStatus);
			}
			// The code's guid is passed so that a failure while issuing clears the used mark
			// again.
			return IssueOrRelease(gv, Grant, Token.Guid, out nStatus);
		}

		private static string Refresh(GlobalVars gv, string sBase, string sCid, string sClientId, string sRefresh,
			string sResource, out int nStatus)
		{
			// Refresh requests carry no PKCE data; the binding is only the refresh token and the
			// client_id of its grant.
			if (sClientId.Length == 0 || sRefresh.Length == 0)
			{
				return TokenError("invalid_request", "client_id and refresh_token are required", out nStatus);
			}
			if (sResource.Length > 0 && !ResourceMatches(sResource, Resource(sBase, sCid)))
			{
				return TokenError("invalid_target", "resource is not this server", out nStatus);
			}
			McpTokenRow Token = McpOAuthStore.KindOf(sRefresh) == "R"
				? McpOAuthStore.FindToken(gv, sRefresh) : null;
			if (Token == null || Token.Kind != "R")
			{
				return TokenError("invalid_grant", "The refresh token is not valid", out nStatus);
			}
			// flag records that this request is a retry inside the replay window; such a request
			// neither marks the token nor gets the unmark on failure.
			bool flag = false;
			if (Token.UsedAt.HasValue)
			{
				// Used within the replay window = parallel client retry.
				if ((DateTime.UtcNow - Token.UsedAt.Value).TotalSeconds > ReplayWindowSeconds)
				{
					McpOAuthStore.RevokeGrant(gv, Token.GrantID);
					return TokenError("invalid_grant", "The refresh token was already used", out nStatus);
				}
				flag = true;
			}
			McpGrantRow Grant = McpOAuthStore.GetGrant(gv, Token.GrantID);
			// The refresh token's own expiry is checked here, after the replay test, so an expired
			// reused token can still cause a revocation.
			if (Grant == null || !GrantUsable(Grant) || !Token.ExpiresAt.HasValue || Token.ExpiresAt.Value <= DateTime.UtcNow
				|| !string.Equals(Grant.ClientID, sClientId, StringComparison.Ordinal))
			{
				return TokenError("invalid_grant", "The refresh token is not valid", out nStatus);
			}
			new UserSet(gv).GetGlobalUserSet(true);
			UserSet US;
			string sReason;
			if (!McpKeyRules.TargetEligible(gv, Grant.UserID, out US, out sReason))
			{
				return TokenError("invalid_grant", "The user may no longer connect", out nStatus);
			}
			if (!flag && !McpOAuthStore.MarkUsed(gv, Token.Guid))
			{
				// Parallel refresh: accepted only if the other use lies within the replay window.
				McpTokenRow row = McpOAuthStore.FindToken(gv, sRefresh);
				if (row == null
					|| !row.UsedAt.HasValue
					|| (DateTime.UtcNow - row.UsedAt.Value).TotalSeconds > ReplayWindowSeconds)
				{
					return TokenError("invalid_grant", "The refresh token was already used", out nStatus);
				}
				flag = true;
			}
			// A retry passes null, so a failed issue cannot clear the mark that the first request
			// set.
			return IssueOrRelease(gv, Grant, flag ? null : Token.Guid, out nStatus);
		}

		// A failure while issuing releases the single-use mark again, so the client can retry.
		private static string IssueOrRelease(GlobalVars gv, McpGrantRow Grant, string sUsedTokenGuid, out int nStatus)
		{
			try
			{
				// Issue writes the new tokens; if it throws, the single-use mark is lifted before
				// the exception is rethrown.
				return Issue(gv, Grant, out nStatus);
			}
			catch (Exception)
			{
				try
				{
					// Errors while clearing the mark are swallowed so the original exception is
					// the one that propagates.
					if (!string.IsNullOrEmpty(sUsedTokenGuid)) { McpOAuthStore.UnmarkUsed(gv, sUsedTokenGuid); }
				}
				catch (Exception)
				{
				}
				throw;
			}
		}

		// --------------------------------------------------------------
		// Revocation (RFC 7009) - token plus client_id.
		// --------------------------------------------------------------
		public static string HandleRevoke(GlobalVars gv, IDictionary<string, string> Form, out int nStatus)
		{
			Func<string, string> V = (string k) =>
			{
				string s;
				return Form.TryGetValue(k, out s) ? (s ?? "") : "";
			};
			string sToken = V("token");
			string sClientId = V("client_id");
			// Both fields are required; only this case answers 400.
			if (sToken.Length == 0 || sClientId.Length == 0)
			{
				return TokenError("invalid_request", "token and client_id are required", out nStatus);
			}
			// From here on the answer is always 200 with an empty JSON object, whether or not
			// anything was revoked.
			nStatus = 200;
			string sKind = McpOAuthStore.KindOf(sToken);
			// Answer neutral - 200 whether or not the token exists.
			if (sKind != "A" && sKind != "R") { return "{}"; }
			McpTokenRow rowKnown = McpOAuthStore.FindToken(gv, sToken);
			if (rowKnown == null || rowKnown.Kind != sKind) { return "{}"; }
			McpGrantRow Grant = McpOAuthStore.GetGrant(gv, rowKnown.GrantID);
			// Revocation removes the whole grant, not just the given token, and only when the
			// presented client_id owns the grant.
			if (Grant != null && string.Equals(Grant.ClientID, sClientId, StringComparison.Ordinal))
			{
				McpOAuthStore.RevokeGrant(gv, Grant.Guid);
			}
			return "{}";
		}

		/// <summary>
		/// The same three conditions that ResolveAccessToken checks one by one, here folded into
		/// one answer for the token endpoint.
		/// </summary>
		private static bool GrantUsable(McpGrantRow G)
		{
			return G.Active
				&& G.AbsoluteExpiry.HasValue && G.AbsoluteExpiry.Value > DateTime.UtcNow
				&& McpFlags.IsWellFormed(G.ExclusionFlags);
		}

		// Issues a new access and refresh token pair, both capped at the grant expiry.
		private static string Issue(GlobalVars gv, McpGrantRow Grant, out int nStatus)
		{
			DateTime dtNow = DateTime.UtcNow;
			// The fallback applies only when the grant has no absolute expiry.
			DateTime dtGrantExpiry = Grant.AbsoluteExpiry.HasValue ? Grant.AbsoluteExpiry.Value : dtNow.AddDays(GrantMaxDays);
			// The grant's existing access tokens are shortened through the store before the new
			// pair is written.
			McpOAuthStore.ShortenAccessTokens(gv, Grant.Guid, 60);
			string sAccess = McpOAuthStore.NewToken("stmat_");
			string sRefresh = McpOAuthStore.NewToken("stmrt_");
			DateTime dtAccess = dtNow.AddMinutes(AccessTokenMinutes);
			// Both lifetimes are capped at the grant expiry; with 20 minutes left on the grant the
			// access token gets 20 minutes (expires_in 1200) instead of 60, and the refresh token
			// gets 20 minutes instead of 30 days.
			if (dtAccess > dtGrantExpiry) { dtAccess = dtGrantExpiry; }
			// Each refresh issues a new refresh token dated from now, which is how refreshing
			// draws the idle lifetime forward.
			DateTime dtRefreshRow = dtNow.AddDays(RefreshIdleDays);
			if (dtRefreshRow > dtGrantExpiry) { dtRefreshRow = dtGrantExpiry; }
			McpOAuthStore.InsertToken(gv, Grant.Guid, "A", sAccess, dtAccess, null, null);
			McpOAuthStore.InsertToken(gv, Grant.Guid, "R", sRefresh, dtRefreshRow, null, null);
			nStatus = 200;
			return AiJson.Serialize(new Dictionary<string, object>
			{
				{ "access_token", sAccess },
				{ "token_type", "Bearer" },
				{ "expires_in", Math.Max(0, (int)(dtAccess - dtNow).TotalSeconds) },
				{ "refresh_token", sRefresh },
				{ "scope", "mcp offline_access" }
			});
		}

		/// <summary>
		/// Checks run in order: prefix, known row, token expiry, active grant, grant expiry, flag
		/// shape; the refusal names the first failure and includes the grant id where one is known.
		/// </summary>
		public static bool ResolveAccessToken(GlobalVars gv, string sToken, out McpGrantRow Grant, out string sRefusal)
		{
			Grant = null;
			sRefusal = "";
			if (McpOAuthStore.KindOf(sToken) != "A")
			{
				sRefusal = "malformed token";
				return false;
			}
			McpTokenRow Token = McpOAuthStore.FindToken(gv, sToken);
			if (Token == null || Token.Kind != "A")
			{
				sRefusal = "unknown token";
				return false;
			}
			if (!Token.ExpiresAt.HasValue || Token.ExpiresAt.Value <= DateTime.UtcNow)
			{
				sRefusal = "expired token for grant " + Token.GrantID;
				return false;
			}
			McpGrantRow row = McpOAuthStore.GetGrant(gv, Token.GrantID);
			if (row == null || !row.Active)
			{
				sRefusal = "revoked or missing grant " + Token.GrantID;
				return false;
			}
			if (!row.AbsoluteExpiry.HasValue || row.AbsoluteExpiry.Value <= DateTime.UtcNow)
			{
				sRefusal = "expired grant " + row.Guid;
				return false;
			}
			if (!McpFlags.IsWellFormed(row.ExclusionFlags))
			{
				sRefusal = "grant " + row.Guid + " has incomplete exclusion flags";
				return false;
			}
			Grant = row;
			return true;
		}

		// --------------------------------------------------------------
		// Registration endpoint (RFC 7591). Open registration; registered clients
		// still pass the explicit consent of the authorize step.
		// --------------------------------------------------------------

		private static string RegisterError(string sError, string sDescription, out int nStatus, int nCode = 400)
		{
			nStatus = nCode;
			return AiJson.Serialize(new Dictionary<string, object>
			{
				{ "error", sError },
				{ "error_description", sDescription }
			});
		}

		public static string HandleRegister(GlobalVars gv, string sBody, out int nStatus)
		{
			// The limit counts UTF-8 bytes, not characters; a null body gets the same "too large"
			// answer.
			if (sBody == null || Encoding.UTF8.GetByteCount(sBody) > MaxRegisterBody)
			{
				return RegisterError("invalid_client_metadata", "The request is too large", out nStatus);
			}
			Dictionary<string, object> Doc;
			// Any parse exception and a body that is not an object both end in the "must be a JSON
			// object" error.
			try { Doc = AiJson.DeserializeObject(sBody); }
			catch (Exception) { Doc = null; }
			if (Doc == null)
			{
				return RegisterError("invalid_client_metadata", "The body must be a JSON object", out nStatus);
			}
			// A missing, non-string or blank client_name falls back to "MCP client"; longer names
			// are trimmed and cut to 255 characters.
			string sName = Doc.ContainsKey("client_name") ? Doc["client_name"] as string : null;
			sName = string.IsNullOrWhiteSpace(sName) ? "MCP client" : Clip(sName.Trim(), 255);
			List<string> dynamicList = new List<string>();
			// A redirect_uris value that is not a list counts as missing and later fails as
			// "required".
			IList Uris = Doc.ContainsKey("redirect_uris") ? Doc["redirect_uris"] as IList : null;
			if (Uris != null)
			{
				foreach (object o in Uris)
				{
					if (o is string) { dynamicList.Add((string)o); }
					else
					{
						return RegisterError("invalid_redirect_uri", "redirect_uris must be strings", out nStatus);
					}
				}
			}
			if (dynamicList.Count == 0)
			{
				return RegisterError("invalid_redirect_uri", "redirect_uris is required", out nStatus);
			}
			// Count and content are checked before the store is read, so bad requests never create
			// or match a client.
			if (dynamicList.Count > MaxRedirectUris)
			{
				return RegisterError("invalid_redirect_uri", "At most " + MaxRedirectUris + " redirect_uris are accepted", out nStatus);
			}
			foreach (string sRedirect in dynamicList)
			{
				if (!IsAllowedRedirect(sRedirect))
				{
					return RegisterError("invalid_redirect_uri", "A redirect_uri is not allowed", out nStatus);
				}
			}
			// Idempotent: a retry with the same name and redirects gets the existing client.
			string sClientId = null;
			string sUrisJson = AiJson.Serialize(dynamicList.Cast<object>().ToList());
			foreach (McpClientRow row in McpOAuthStore.ReadClients(gv))
			{
				// A match needs source "dcr", the same name and the same redirect list regardless
				// of order; sorting keeps duplicates, so ["a","a"] does not match ["a","b"].
				if (row.Source == "dcr"
					&& string.Equals(row.ClientName, sName, StringComparison.Ordinal)
					&& row.RedirectUris.Count == dynamicList.Count
					&& row.RedirectUris.OrderBy(x => x, StringComparer.Ordinal)
						.SequenceEqual(dynamicList.OrderBy(x => x, StringComparer.Ordinal), StringComparer.Ordinal))
				{
					sClientId = row.ClientID;
					break;
				}
			}
			if (sClientId == null)
			{
				// Bound the number of clients without a grant; the oldest are removed,
				// unless they are still recent.
				int maxPending = MaxPendingClients <= 0 ? 500 : MaxPendingClients;
				List<McpClientRow> Swaps = McpOAuthStore.ClientsWithoutGrant(gv);
				DateTime dtCutoff = DateTime.UtcNow.AddMinutes(-PendingKeepMinutes);
				// The loop deletes entries from the start of the list until one slot is free: with
				// 500 allowed and 502 pending it deletes three, leaving 499; entries deleted
				// before a recent one is found stay deleted.
				for (int i = 0; Swaps.Count - i >= maxPending; i++)
				{
					// An entry created within the last PendingKeepMinutes stops the loop and the
					// request gets 503.
					if (Swaps[i].Created.HasValue && Swaps[i].Created.Value > dtCutoff)
					{
						return RegisterError("temporarily_unavailable",
							"Too many applications are waiting to connect. Try again later.",
							out nStatus, 503);
					}
					McpOAuthStore.DeleteClient(gv, Swaps[i].Guid);
				}
				// New client ids are random GUID strings; they hold no "://", so ValidateAuthorize
				// looks them up in the store.
				sClientId = Guid.NewGuid().ToString();
				McpOAuthStore.InsertClient(gv, sClientId, sName, sUrisJson, "dcr");
			}
			nStatus = 201;
			return AiJson.Serialize(new Dictionary<string, object>
			{
				{ "client_id", sClientId },
				{ "client_id_issued_at", (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds },
				{ "client_name", sName },
				{ "redirect_uris", dynamicList.Cast<object>().ToList() },
				{ "grant_types", new List<object> { "authorization_code", "refresh_token" } },
				{ "response_types", new List<object> { "code" } },
				{ "token_endpoint_auth_method", "none" }
			});
		}

		// --------------------------------------------------------------
		// Rate limit - fixed 60 second window per kind, site and address.
		// --------------------------------------------------------------
		private static string RateKey(string sKind, string sCid, string sIp)
		{
			return sKind + "|" + sCid + "|" + sIp;
		}

		public static void ResetRate()
		{
			// Drops every window of every kind and site.
			Windows.Clear();
		}

		public static bool RateLimited(string sKind, string sCid, string sIp, int nLimit,
			out int nRetryAfterSeconds)
		{
			nRetryAfterSeconds = 0;
			// A limit of zero or less is treated as 60.
			if (nLimit <= 0) { nLimit = 60; }
			Win W;
			// With no window yet the caller is not limited; this method never creates one.
			if (!Windows.TryGetValue(RateKey(sKind, sCid, sIp), out W)) { return false; }
			DateTime dtNow = DateTime.UtcNow;
			lock (W)
			{
				// Only counts above the limit block: with a limit of 5, five recorded events still
				// pass and the sixth blocks; an expired window passes but is not reset here.
				if ((dtNow - W.Start).TotalSeconds > 60 || W.Count <= nLimit) { return false; }
				// Seconds until the window ends, rounded up and at least 1: a window started 45.2
				// s ago gives 15.
				nRetryAfterSeconds = Math.Max(1, (int)Math.Ceiling((W.Start.AddSeconds(60) - dtNow).TotalSeconds));
				return true;
			}
		}

		public static void RateAdd(string sKind, string sCid, string sIp)
		{
			DateTime dtNow = DateTime.UtcNow;
			// The window's start is taken from the first event; a window older than 60 seconds
			// restarts at the current event.
			Win W = Windows.GetOrAdd(RateKey(sKind, sCid, sIp), (string k) => new Win() { Start = dtNow, Count = 0 });
			lock (W)
			{
				if ((dtNow - W.Start).TotalSeconds > 60)
				{
					W.Start = dtNow;
					W.Count = 0;
				}
				W.Count++;
			}
			// Sweep expired windows when the table grows large, at most every 10 seconds.
			if (Windows.Count > 20000 && (dtNow - LastRateSweepUtc).TotalSeconds >= 10)
			{
				LastRateSweepUtc = dtNow;
				foreach (KeyValuePair<string, Win> Entry in Windows.ToList())
				{
					if ((dtNow - Entry.Value.Start).TotalSeconds > 60)
					{
						Win removed;
						Windows.TryRemove(Entry.Key, out removed);
					}
				}
			}
		}

		// --------------------------------------------------------------
		// Consent icon - the Images.MCPCLIENT_* constant matching the client name.
		// --------------------------------------------------------------
		public static string ClientIconConstant(string sClientName)
		{
			// Order matters: "claude code" must be tested before "claude", since "Claude Code"
			// also contains "claude"; a null name gives the generic icon.
			string sLower = (sClientName ?? "").ToLowerInvariant();
			if (sLower.Contains("claude code")) { return Images.MCPCLIENT_TERMINAL; }
			if (sLower.Contains("claude")) { return Images.MCPCLIENT_ASSISTANT; }
			if (sLower.Contains("inspector")) { return Images.MCPCLIENT_INSPECTOR; }
			return Images.MCPCLIENT_GENERIC;
		}

		private static string Clip(string s, int nMax)
		{
			// Null becomes the empty string; longer strings are cut to the first nMax characters.
			s = s ?? "";
			if (s.Length > nMax) { return s.Substring(0, nMax); }
			return s;
		}
	}
}
