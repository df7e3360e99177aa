using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace cysafen
{
    /// <summary>
    /// Everything the server needs to know about who the caller is.
    /// Built once per request from the bearer key; the tools never see the raw key.
    /// </summary>
    public class McpPersona
    {
        /// <summary>
        /// The gv the request runs under.
        /// </summary>
        public GlobalVars Gv;

        /// <summary>
        /// Initialised to "" so code reading a persona never meets null strings.
        /// </summary>
        public string KeyId = "";
        public string UserId = "";
        public string IssuedById = "";
        public string Label = "";
        public string ExclusionFlags = "";

        /// <summary>
        /// Diagnostic level for this connection; 0 follows the global level.
        /// </summary>
        public int TraceLevel;

        /// <summary>
        /// 0 when the caller used the overload without a limit.
        /// </summary>
        public int RateLimitPerMinute;

        public readonly System.Collections.Generic.List<string> ProposedHandles = new System.Collections.Generic.List<string>();

        /// <summary>Convenience for the write-exclusion check.</summary>
        public bool CanWrite { get { return McpFlags.WritesAllowed(ExclusionFlags); } }

        /// <summary>True when the user list was already loaded while resolving the caller.</summary>
        public bool UsersFresh;

        /// <summary>True while a batch runs several steps.</summary>
        public bool InBatch;

        /// <summary>Returns true when the client behind this request has gone away.</summary>
        public Func<bool> ClientGone;

        /// <summary>
        /// True once this request has re-read its local state after a change.
        /// </summary>
        public bool ContextRefreshed;
    }

    /// <summary>
    /// Resolves a bearer key to an McpPersona.
    /// Called once per MCP request, before any tool runs.
    /// </summary>
    public static class McpAuth
    {
        /// <summary>
        /// Resolve and authorise a bearer key. On refusal, sRefusal holds the reason.
        /// </summary>
        public static bool Resolve(GlobalVars gv, string sBearerKey, out McpPersona Persona, out string sRefusal)
        {
            int nRetryAfterSeconds;
            // A limit of 0 switches rate limiting off for this call.
            return Resolve(gv, sBearerKey, 0, out Persona, out sRefusal, out nRetryAfterSeconds);
        }

        public static bool Resolve(GlobalVars gv, string sBearerKey, int nRateLimitPerMinute,
            out McpPersona Persona, out string sRefusal, out int nRetryAfterSeconds)
        {
            Persona = null;
            sRefusal = "";
            nRetryAfterSeconds = 0;

            // Whatever the bearer, the central database must be SQL Server.
            AiToolContext.RequireSqlServer(gv);

            // An OAuth access token is resolved separately.
            if (sBearerKey != null && sBearerKey.StartsWith("stmat_", StringComparison.Ordinal))
                return ResolveToken(gv, sBearerKey, nRateLimitPerMinute, out Persona, out sRefusal, out nRetryAfterSeconds);

            // A malformed bearer is refused without touching the database.
            if (!McpApiKeysSet.LooksLikeKey(sBearerKey))
            {
                sRefusal = "malformed key";
                return false;
            }

            string sPrefix = McpApiKeysSet.PrefixOf(sBearerKey);
            string sHash = McpApiKeysSet.HashKey(sBearerKey);

            // The prefix narrows the rows; the hash decides. Several keys may share a prefix, so
            // every candidate is compared.
            List<object[]> Candidates = McpDb.Read(gv,
                "SELECT [GUID],[UserID],[IssuedByUserID],[ApiKeyHash],[Label],[Active]," +
                "[ExclusionFlags],[ExpiresAt],[TraceLevel] FROM McpApiKeys WHERE [ApiKeyPrefix] = ?",
                R => new object[]
                {
                    R["GUID"], R["UserID"], R["IssuedByUserID"], R["ApiKeyHash"],
                    R["Label"], R["Active"], R["ExclusionFlags"], R["ExpiresAt"], R["TraceLevel"]
                }, sPrefix);

            object[] kRow = null;
            foreach (object[] r in Candidates)
                if (McpApiKeysSet.FixedTimeEquals(McpDb.Text(r[3]), sHash)) { kRow = r; break; }

            if (kRow == null)
            {
                sRefusal = "unknown key";
                return false;
            }
            // These indexes follow the column order of the SELECT above; change one and you must
            // change the other.
            string sKeyGuid = McpDb.Text(kRow[0]);
            string sKeyUser = McpDb.Text(kRow[1]);
            string sFlags  = McpDb.Text(kRow[6]);

            // Anything but 1, including null, is treated as revoked.
            if (McpDb.Int(kRow[5], 0) != 1)
            {
                sRefusal = "revoked key " + sKeyGuid;
                return false;
            }

            DateTime? dtExpires = McpDb.Date(kRow[7]);
            if (dtExpires.HasValue && dtExpires.Value <= DateTime.UtcNow)
            {
                sRefusal = "expired key " + sKeyGuid;
                return false;
            }

            // A key whose flags are malformed is refused rather than granted.
            if (!McpFlags.IsWellFormed(sFlags))
            {
                sRefusal = "key " + sKeyGuid + " has incomplete exclusion flags";
                return false;
            }

            // Checked before the eligibility filter: the limiter is per key and needs
            // no Users state.
            if (nRateLimitPerMinute > 0 && RateLimited(sKeyGuid, nRateLimitPerMinute, out nRetryAfterSeconds))
            {
                sRefusal = "rate limited, key " + sKeyGuid;
                return false;
            }

            // For a key the issuer comes from its row; for a grant the user is passed as both
            // owner and issuer.
            if (!FillPersona(gv, "key " + sKeyGuid, sKeyGuid, sKeyUser, McpDb.Text(kRow[2]),
                    McpDb.Text(kRow[4]), sFlags, McpDb.Int(kRow[8], 0), false, out Persona, out sRefusal))
                return false;

            Persona.RateLimitPerMinute = nRateLimitPerMinute;
            // LastUsed is touched only after every check has passed.
            TouchLastUsed(gv, sKeyGuid);
            return true;
        }

        /// <summary>Access-token path: the same eligibility and user resolution as a key,
        /// but validated as an OAuth grant.</summary>
        private static bool ResolveToken(GlobalVars gv, string sToken, int nRateLimitPerMinute,
            out McpPersona Persona, out string sRefusal, out int nRetryAfterSeconds)
        {
            Persona = null;
            nRetryAfterSeconds = 0;

            McpGrantRow Grant;
            if (!McpOAuthServer.ResolveAccessToken(gv, sToken, out Grant, out sRefusal))
                return false;

            // Grants and keys share the same window table, keyed by their GUIDs.
            if (nRateLimitPerMinute > 0 && RateLimited(Grant.Guid, nRateLimitPerMinute, out nRetryAfterSeconds))
            {
                sRefusal = "rate limited, grant " + Grant.Guid;
                return false;
            }

            if (!FillPersona(gv, "grant " + Grant.Guid, Grant.Guid, Grant.UserID, Grant.UserID,
                    Grant.Label, Grant.ExclusionFlags, Grant.TraceLevel, true, out Persona, out sRefusal))
                return false;

            Persona.RateLimitPerMinute = nRateLimitPerMinute;
            McpOAuthStore.TouchGrant(gv, Grant.Guid);
            return true;
        }

        /// <summary>The eligibility and user-resolution tail shared by API keys and OAuth
        /// grants. Returns false with a refusal reason.</summary>
        private static bool FillPersona(GlobalVars gv, string sWho, string sCredentialId,
            string sUserId, string sIssuedById, string sLabel, string sFlags, int nTraceLevel,
            bool bGrant, out McpPersona Persona, out string sRefusal)
        {
            Persona = null;
            sRefusal = "";

            // Nothing below may assume an established session.
            if (gv.UserLogin == null) gv.UserLogin = new UserLogin(gv);

            // This load is why UsersFresh is set to true below.
            new UserSet(gv).GetGlobalUserSet(true);

            UserSet US;
            string sWhy;
            if (!McpKeyRules.TargetEligible(gv, sUserId, out US, out sWhy))
            {
                sRefusal = sWho + ": " + sWhy;
                return false;
            }

            // When required, a connected app must belong to an administrator.
            if (bGrant && McpOAuthLogin.RequireAdmin && !US.IsAdmin())
            {
                sRefusal = sWho + ": administrators only";
                return false;
            }

            // The authenticated user's UserLogin is filled from their own UserSet.
            US.FillUserLoginFromUserSet(US, ref gv.UserLogin);

            gv.UserLogin.CheckSetCurrentThreadLocale();

            TaskSet.SetLoggedInUserCanEditTimeLogs(gv);

            Persona = new McpPersona
            {
                Gv = gv,
                KeyId = sCredentialId,
                UserId = gv.UserLogin.sUserId,
                IssuedById = sIssuedById,
                Label = sLabel,
                ExclusionFlags = sFlags,
                TraceLevel = nTraceLevel,

                UsersFresh = true
            };
            return true;
        }

        // --- Per-key rate limit ---

        private class RateWindow { public int Count; public DateTime Start; }
        private static readonly ConcurrentDictionary<string, RateWindow> RateWindows =
            new ConcurrentDictionary<string, RateWindow>();

        /// <summary>
        /// Fixed one-minute window. Returns true when this request keeps the key over
        /// its limit; nRetryAfterSeconds is then how long to the end of the window.
        /// </summary>
        public static bool RateLimited(string sKeyId, int nLimitPerMinute, out int nRetryAfterSeconds)
        {
            nRetryAfterSeconds = 0;
            // A non-positive limit falls back to 120 per minute.
            if (nLimitPerMinute <= 0) nLimitPerMinute = 120;

            DateTime dtNow = DateTime.UtcNow;
            SweepIfLarge();
            // Each update stores a new RateWindow instead of mutating the old one, so a concurrent
            // reader never sees a count and start that do not match. The window restarts only
            // after more than 60 seconds.
            RateWindow w = RateWindows.AddOrUpdate(sKeyId,
                key => new RateWindow { Count = 1, Start = dtNow },
                (key, old) => (dtNow - old.Start).TotalSeconds > 60
                    ? new RateWindow { Count = 1, Start = dtNow }
                    : new RateWindow { Count = old.Count + 1, Start = old.Start });

            // Example: with a limit of 120, the 121st request inside the window is the first one
            // refused.
            if (w.Count <= nLimitPerMinute) return false;

            // The window restarts at w.Start + 60s, which is what Retry-After must say.
            nRetryAfterSeconds = Math.Max(0, (int)Math.Ceiling((w.Start.AddSeconds(60) - dtNow).TotalSeconds));
            return true;
        }

        /// <summary>Windows live for the whole AppDomain; without this, a stream of
        /// distinct keys leaks an entry each.</summary>
        private static void SweepIfLarge()
        {
            // Sweeping runs only once either table holds more than 5000 entries. It removes
            // windows older than 60 seconds and LastUsed marks older than 10 minutes, working from
            // snapshots taken with ToArray.
            if (RateWindows.Count <= 5000 && LastUsedWritten.Count <= 5000) return;
            DateTime dtNow = DateTime.UtcNow;
            foreach (var kv in RateWindows.ToArray())
                if ((dtNow - kv.Value.Start).TotalSeconds > 60) { RateWindow x; RateWindows.TryRemove(kv.Key, out x); }
            foreach (var kv in LastUsedWritten.ToArray())
                if ((dtNow - kv.Value).TotalMinutes > 10) { DateTime x; LastUsedWritten.TryRemove(kv.Key, out x); }
        }

        // --- LastUsed throttle ---

        // One write per key per minute at most.
        private static readonly ConcurrentDictionary<string, DateTime> LastUsedWritten =
            new ConcurrentDictionary<string, DateTime>();

        /// <summary>
        /// Keeps an always-on client from rewriting its own key row on every call.
        /// A failed write is swallowed: the column is informational and must never fail
        /// an authenticated request.
        /// </summary>
        private static void TouchLastUsed(GlobalVars gv, string sKeyId)
        {
            try
            {
                DateTime dtNow = DateTime.UtcNow;
                DateTime dtLast;
                // Less than 60 seconds since the last write for this key means no write.
                if (LastUsedWritten.TryGetValue(sKeyId, out dtLast) && (dtNow - dtLast).TotalSeconds < 60)
                    return;

                // Marked before the write, so a failing write is not retried until the minute has
                // passed.
                LastUsedWritten[sKeyId] = dtNow;

                McpDb.NonQuery(gv, "UPDATE McpApiKeys SET [LastUsed] = ? WHERE [GUID] = ?", dtNow, sKeyId);
            }
            catch (Exception) { }
        }
    }
}
