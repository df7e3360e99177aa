/*
 * Decides how AI chat reacts to a failed provider call, using the raw error text alone.
 * ParseHttpStatus and ParseRetryHintSeconds pull a status code and a "try again in" delay out of
 * that text. When a 429 text lacks a delay, HintsFromBody can build one, plus daily-quota wording,
 * from the response body. Classify turns the text into an AiFailoverAction with a long and a short
 * reason. DailyLimitNotice and FailBackSeconds rerun Classify to produce a notice, or the seconds
 * to keep a failing entry out of use (-1 meaning not at all). ExcludesNoMoreThan compares two flag
 * strings position by position.
 */
using System;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;

namespace cysafen
{
    public static class AiFailover
    {
        public const int MaxSameModelRetries = 2;
        public const double SameModelRetryDelaySeconds = 2.0;
        public const int MaxToolUseRetries = 2;

        public const int MaxRateLimitWaits = 8;
        public const double MaxTotalWaitSeconds = 120.0;

        /// <summary>
        /// A 429 whose retry hint exceeds this many seconds, such as "try again in 6m" (360), is
        /// treated as an exhausted quota rather than a short rate limit.
        /// </summary>
        public const double DailyLimitHintSeconds = 300.0;

        /// <summary>
        /// FailBackSeconds uses this default when no hint is usable. It pads a hint by 60 s and
        /// caps the result at one day (86400 s).
        /// </summary>
        public const double FailBackDefaultSeconds = 900.0;
        public const double FailBackHintPaddingSeconds = 60.0;
        public const double FailBackMaxSeconds = 86400.0;

        public const double EarlyFailBackMinSeconds = 900.0;

        /// <summary>
        /// Flag positions 0 through 5 are the ones ExcludesNoMoreThan skips when told to ignore
        /// database tool flags.
        /// </summary>
        public const int DatabaseToolFlagFirstIndex = 0;
        public const int DatabaseToolFlagLastIndex = 5;
        
        /// <summary>
        /// Returns the first status StatusRx finds, e.g. 429 from "HTTP 429 Too Many Requests", or
        /// 0 when there is none. The three-digit capture always parses as an int.
        /// </summary>
        public static int ParseHttpStatus(string sRawError)
        {
            if (string.IsNullOrEmpty(sRawError))
                return 0;
            Match m = StatusRx.Match(sRawError);
            return m.Success ? int.Parse(m.Groups[1].Value) : 0;
        }

        /// <summary>
        /// Returns -1 when there is no hint. For example, "try again in 1h2m3.5s" gives 3600 + 120
        /// + 3.5 = 3723.5, and "try again in 250ms" gives 0.25 through the millisecond branch.
        /// </summary>
        public static double ParseRetryHintSeconds(string sRawError)
        {
            if (string.IsNullOrEmpty(sRawError))
                return -1.0;
            Match m = HintRx.Match(sRawError);
            // HintRx can match with every part absent, so an empty capture counts as no hint.
            if (!m.Success || m.Groups[1].Value.Length == 0)
                return -1.0;

            string sTok = m.Groups[1].Value;
            CultureInfo ci = CultureInfo.InvariantCulture;

            Match jsonMs = Regex.Match(sTok, @"^([0-9.]+)ms$");
            if (jsonMs.Success)
                return double.Parse(jsonMs.Groups[1].Value, ci) / 1000.0;
            double dSec = 0.0;
            Match h = Regex.Match(sTok, @"(\d+)h");
            // The lookahead keeps the "m" of a millisecond suffix from being read as minutes.
            Match mi = Regex.Match(sTok, @"(\d+)m(?!s)");
            Match sec = Regex.Match(sTok, @"([0-9.]+)s");
            if (h.Success)  dSec += double.Parse(h.Groups[1].Value, ci) * 3600.0;
            if (mi.Success) dSec += double.Parse(mi.Groups[1].Value, ci) * 60.0;
            if (sec.Success) dSec += double.Parse(sec.Groups[1].Value, ci);
            return dSec;
        }

        /// <summary>
        /// Returns "" unless the error is a 429 and its text carries no "try again in" hint.
        /// Example: a body with "retryDelay": "37s" and a quotaId containing "RequestsPerDay" gives
        /// "[from the response body] try again in 37s; requests per day".
        /// </summary>
        public static string HintsFromBody(string sRawError, string sBody)
        {
            if (string.IsNullOrEmpty(sBody) || ParseHttpStatus(sRawError) != 429
                || ParseRetryHintSeconds(sRawError) >= 0.0)
                return "";

            CultureInfo ci = CultureInfo.InvariantCulture;
            string sBodyHint = "";
            Match d = BodyDelayRx.Match(sBody);
            if (d.Success)
            {
                // Group 1 comes from the JSON retryDelay form, group 2 from the "retry in Ns"
                // form.
                string sNum = d.Groups[1].Success ? d.Groups[1].Value : d.Groups[2].Value;
                double dSec;
                // The wording built here is the same text HintRx and Classify's daily-quota check
                // search for.
                if (double.TryParse(sNum, NumberStyles.Float, ci, out dSec))
                    sBodyHint = "try again in " + dSec.ToString("0.###", ci) + "s";
            }
            foreach (Match qm in BodyQuotaIdRx.Matches(sBody))
            {
                string sQuotaId = qm.Groups[1].Value;
                if (sQuotaId.IndexOf("PerDay", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    sBodyHint += (sBodyHint.Length > 0 ? "; " : "")
                        + (sQuotaId.IndexOf("Token", StringComparison.OrdinalIgnoreCase) >= 0
                            ? "tokens per day" : "requests per day");
                    // Only the first per-day quota id is reported; "Token" in that id selects
                    // tokens over requests.
                    break;
                }
            }
            return sBodyHint.Length == 0 ? "" : "[from the response body] " + sBodyHint;
        }

        private static bool Has(string sRawError, string sText)
        {
            return sRawError.IndexOf(sText, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        //this determines what to do with the specific error
        //returns FailoverAction with matching long and short reason strings that 
        //we can print to the user
        public static AiFailoverAction Classify(string sRawError,
            out string sReason, out string sShortReason)
        {
            // These defaults are returned for unmatched text. Branches that return NoFailover keep
            // the default short reason.
            sReason = AiChatErrors.UnexpectedError;
            sShortReason = "of an error";

            if (string.IsNullOrEmpty(sRawError))
                return AiFailoverAction.NoFailover;

            int nHttp = ParseHttpStatus(sRawError);

            // Daily-quota phrases count only when the status is 429 or none was parsed, while 402
            // and the two quota codes count at any status. For example, "HTTP 429 tokens per day
            // (TPD)" fails over at once instead of waiting.
            bool bRateOrQuota = nHttp == 429 || nHttp == 0;
            if (nHttp == 402
                || Has(sRawError, "insufficient_quota")
                || Has(sRawError, "billing_hard_limit")
                || (bRateOrQuota
                    && (Has(sRawError, "tokens per day") || Has(sRawError, "requests per day")
                        || Has(sRawError, "(TPD)") || Has(sRawError, "(RPD)"))))
            {
                sReason = AiChatErrors.QuotaExhausted;
                sShortReason = "it reached its usage limit";
                return AiFailoverAction.FailoverNow;
            }
            if (nHttp == 429)
            {
                // A remaining 429 waits unless its hint exceeds DailyLimitHintSeconds. "try again
                // in 20s" gives WaitAndRetry, while "try again in 6m" gives FailoverNow as an
                // exhausted quota.
                double dHint = ParseRetryHintSeconds(sRawError);
                if (dHint > DailyLimitHintSeconds)
                {
                    sReason = AiChatErrors.QuotaExhausted;
                    sShortReason = "it reached its usage limit";
                    return AiFailoverAction.FailoverNow;
                }
                sReason = AiChatErrors.RateLimitExceeded;
                sShortReason = "it was rate limited";
                return AiFailoverAction.WaitAndRetry;
            }
            // Order matters from here on. Key, access and model errors are tested before the
            // generic 400 and 5xx branches, and any parsed status is tested before the timeout and
            // network text.
            if (Has(sRawError, "invalid_api_key")
                || Has(sRawError, "incorrect_api_key") || nHttp == 401)
            {
                sReason = AiChatErrors.ApiKeyRejectedByProvider;
                sShortReason = "its API key was rejected";
                return AiFailoverAction.FailoverNow;
            }
            if (nHttp == 403)
            {
                sReason = AiChatErrors.InsufficientPermissionsOrBillingIssue;
                sShortReason = "its account was refused access";
                return AiFailoverAction.FailoverNow;
            }
            if (Has(sRawError, "model_not_found") || nHttp == 404)
            {
                sReason = AiChatErrors.ModelNotFoundAtProvider;
                sShortReason = "the provider could not find it";
                return AiFailoverAction.FailoverNow;
            }
            // Malformed tool-call output is the only case that returns RetrySameModel.
            if ((nHttp == 400 && (Has(sRawError, "tool_use_failed")
                    || Has(sRawError, "output_parse_failed")))
                || (nHttp == 500 && Has(sRawError, "error parsing tool call")))
            {
                sReason = AiChatErrors.InvalidRequestSentToProvider;
                sShortReason = "it wrote an invalid tool call";
                return AiFailoverAction.RetrySameModel;
            }
            // Context overflow returns NoFailover whatever the status, but it is reached only when
            // no earlier branch matched.
            if (Has(sRawError, "context_length_exceeded")
                || Has(sRawError, "maximum context length"))
            {
                sReason = AiChatErrors.ContextWindowExceeded;
                return AiFailoverAction.NoFailover;
            }
            if (nHttp == 400)
            {
                sReason = AiChatErrors.InvalidRequestSentToProvider;
                return AiFailoverAction.NoFailover;
            }
            if (nHttp == 502 || nHttp == 503 || nHttp == 504)
            {
                sReason = AiChatErrors.ProviderServiceUnavailable;
                sShortReason = "its provider is unavailable";
                return AiFailoverAction.RetryThenFailover;
            }
            // Any other status of 500 or above, including a 500 without tool-call text, also
            // retries before failing over.
            if (nHttp >= 500)
            {
                sReason = AiChatErrors.ProviderServerError;
                sShortReason = "its provider returned a server error";
                return AiFailoverAction.RetryThenFailover;
            }
            // Timeouts are recognized only when nothing above matched. For example, "HTTP 504
            // timed out" has already returned RetryThenFailover.
            if (Has(sRawError, "TaskCanceledException") || Has(sRawError, "OperationCanceledException")
                || Has(sRawError, "timed out") || Has(sRawError, "timeout"))
            {
                sReason = AiChatErrors.NetworkRequestTimedOut;
                sShortReason = "it did not answer in time";
                return AiFailoverAction.FailoverNow;
            }
            if (Has(sRawError, "An error occurred while sending the request")
                || Has(sRawError, "HttpRequestException")
                || Has(sRawError, "SocketException")
                || Has(sRawError, "WebException"))
            {
                sReason = AiChatErrors.NetworkConnectionFailed;
                sShortReason = "its provider could not be reached";
                return AiFailoverAction.RetryThenFailover;
            }
            // Anything else, such as text with an unlisted status like 409, gives NoFailover with
            // UnexpectedError.
            return AiFailoverAction.NoFailover;
        }

        public static string WaitNotice(double dSeconds, int nAttempt, int nMaxAttempts)
        {
            // Seconds are rounded up, so 12.3 gives "retrying in 13 s".
            return "The AI provider's rate limit was reached; retrying in " + Math.Ceiling(dSeconds)
                + " s (attempt " + nAttempt + " of " + nMaxAttempts + ").";
        }

        public static string? DailyLimitNotice(string sRawError)
        {
            string sReason, _;
            // Returns null unless Classify reports an exhausted quota.
            if (Classify(sRawError, out sReason, out _) != AiFailoverAction.FailoverNow
                || sReason != AiChatErrors.QuotaExhausted)
                return null;
            double dHint = ParseRetryHintSeconds(sRawError);
            if (dHint <= 0.0)
                return "The AI provider's usage limit has been reached. Try again later.";
            // FailBackHintPaddingSeconds (60) serves here as both seconds per minute and minutes
            // per hour. A hint of 3723.5 s gives 63 minutes. A hint of 7200 s gives 120 minutes,
            // which is 90 or more, so the notice says ceil(120 / 60) = 2 hours.
            int nMinutes = (int)Math.Ceiling(dHint / FailBackHintPaddingSeconds);
            return nMinutes >= 90
                ? "The AI provider's daily limit has been reached. Try again in about "
                    + ((int)Math.Ceiling(nMinutes / FailBackHintPaddingSeconds)) + " hours."
                : "The AI provider's daily limit has been reached. Try again in about "
                    + nMinutes + " minutes.";
        }

        //Database-prefixed flags are ignored when bIgnoreDatabaseToolFlags is true
        public static bool ExcludesNoMoreThan(string sFailoverFlags, string sPrimaryFlags,
            bool bIgnoreDatabaseToolFlags = false)
        {
            // An empty failover string excludes nothing, so it always passes.
            if (string.IsNullOrEmpty(sFailoverFlags))
                return true;
            // Every '1' in the failover flags must also be '1' at the same index of the primary
            // flags; index 7 is always exempt, and indexes 0 to 5 are exempt when asked. For
            // example, failover "1010" against primary "11" fails at index 2 because the primary
            // is too short, while "1000" against "1100" passes.
            for (int i = 0; i < sFailoverFlags.Length; i++)
            {
                if (sFailoverFlags[i] != '1' || i == 7)
                    continue;
                if (bIgnoreDatabaseToolFlags
                    && i >= DatabaseToolFlagFirstIndex && i <= DatabaseToolFlagLastIndex)
                    continue;
                if (string.IsNullOrEmpty(sPrimaryFlags)
                    || i >= sPrimaryFlags.Length || sPrimaryFlags[i] != '1')
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns -1 when the entry should not be benched. A 429 with "try again in 45s" gives 45
        /// + 60 = 105, and a 429 without a hint gives 900. A quota error with a 3723.5 s hint gives
        /// 3783.5. Context overflow, other 400s and tool-call retries give -1.
        /// </summary>
        public static double FailBackSeconds(string sRawError)
        {
            string sReason, sShortReason;
            AiFailoverAction a = Classify(sRawError, out sReason, out sShortReason);

            if (a == AiFailoverAction.WaitAndRetry)
            {
                double dHint = ParseRetryHintSeconds(sRawError);
                return dHint > 0.0
                    ? Math.Min(dHint + FailBackHintPaddingSeconds, FailBackMaxSeconds)
                    : FailBackDefaultSeconds;
            }
            if (a != AiFailoverAction.FailoverNow && a != AiFailoverAction.RetryThenFailover)
                return -1.0;

            //FailoverNow -> AiChatErrors.ApiKeyRejectedByProvider, AiChatErrors.InsufficientPermissionsOrBillingIssue, or AiChatErrors.ModelNotFoundAtProvider -> these are not transient -> dont bench it.
            //RetryThenFailover -> AiChatErrors.ProviderServerError, AiChatErrors.ProviderServiceUnavailable, AiChatErrors.NetworkConnectionFailed -> can be transient -> bench the failing entry for 15 minutes
            if (sReason ==
                    AiChatErrors.ApiKeyRejectedByProvider ||
                sReason ==
                    AiChatErrors.InsufficientPermissionsOrBillingIssue ||
                sReason ==
                    AiChatErrors.ModelNotFoundAtProvider)
                return -1.0;

            if (a == AiFailoverAction.FailoverNow
                && sReason == AiChatErrors.QuotaExhausted)
            {
                double dHint = ParseRetryHintSeconds(sRawError);
                if (dHint > 0.0)
                    return Math.Min(dHint + FailBackHintPaddingSeconds, FailBackMaxSeconds);
            }
            return FailBackDefaultSeconds; //defaulting activation to 15 minutes.
        }

        /// <summary>
        /// A static field rather than a constant, so its value can be changed at run time.
        /// </summary>
        public static int MaxFailoversPerChat = 1;

        /// <summary>
        /// Matches "HTTP 503" or "Status: 503" in any case; \b stops a longer number from matching
        /// its first three digits.
        /// </summary>
        private static readonly Regex StatusRx = new Regex(
            @"(?:HTTP\s+|Status:\s*)(\d{3})\b", RegexOptions.IgnoreCase);
        /// <summary>
        /// Captures a compact duration after "try again in", e.g. "1m30.5s" or "250ms", for
        /// ParseRetryHintSeconds to split.
        /// </summary>
        private static readonly Regex HintRx = new Regex(
            @"try again in ((?:\d+h)?(?:\d+m(?!s))?(?:[0-9.]+s)?(?:[0-9.]+ms)?)",
            RegexOptions.IgnoreCase);
        /// <summary>
        /// Has two alternatives, a JSON "retryDelay": "37s" field or the phrase "retry in 37s";
        /// each match sets only one group.
        /// </summary>
        private static readonly Regex BodyDelayRx = new Regex(
            @"""retryDelay""\s*:\s*""([0-9.]+)s""" + @"|" + @"retry in ([0-9.]+)s", RegexOptions.IgnoreCase);
        /// <summary>
        /// Captures each quotaId string value in the body; HintsFromBody scans them for "PerDay".
        /// </summary>
        private static readonly Regex BodyQuotaIdRx = new Regex(
            @"""quotaId""\s*:\s*""([^""]*)""", RegexOptions.IgnoreCase);
    }
}
