/*
 * Checks a username and password for an OAuth login and, on success, returns the GUID of the user
 * the caller may connect as. Verify refuses blank input and support credentials, consults
 * in-memory failure counters and looks the user up. It then checks the password against Active
 * Directory or with a fixed-time comparison. Last, it requires McpKeyRules.TargetEligible and,
 * when RequireAdmin is set, an administrator. Failures are counted in two process-wide
 * dictionaries that Gate guards: UserFailures, keyed by account and by account plus IP, and
 * IpFailures, keyed by customer plus IP. Over and Add must be called while Gate is held.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;

namespace cysafen
{
    public static class McpOAuthLogin
    {
        //与登录页 (UserLogin.WebForm1.aspx.cs) 的文字保持一致，前端按这两句区分显示
        public const string BadLogin = "Username or password is incorrect";
        public const string Locked = "Too many failed login attempts. Wait a while and try again.";

        // 失败节流
        public const int MaxFailures = 8;            // 同 用户 + 同 IP 的失败上限
        public const int MaxFailuresPerAccount = 40; // 同一 帐号 任意来源的硬上限
        public const int MaxTrackedKeys = 5000;      // 计数字典的硬上限，防止失败请求耗尽内存
        public const int WindowMinutes = 30;

        // 设为 true 时只允许管理员连接；为 false 时任何带权限的账户都可以。
        public static bool RequireAdmin = false;
        public const string AdminOnly = "Only an administrator may connect an app to this FenmeNex database.";

        /// <summary>
        /// Gate guards both dictionaries and LastSweepUtc. Each key maps to the UTC times of its
        /// failures, oldest first.
        /// </summary>
        private static readonly object Gate = new object();
        private static readonly Dictionary<string, List<DateTime>> UserFailures = new Dictionary<string, List<DateTime>>(StringComparer.Ordinal);
        private static readonly Dictionary<string, List<DateTime>> IpFailures = new Dictionary<string, List<DateTime>>(StringComparer.Ordinal);
        private static DateTime LastSweepUtc = DateTime.MinValue;

        public static void ResetThrottle()
        {
            lock (Gate)
            {
                UserFailures.Clear();
                IpFailures.Clear();
            }
        }

        /// <summary>
        /// Drops timestamps older than WindowMinutes, removes the key when none are left, and
        /// reports a lock only when more than nMax failures remain. With nMax 8, a key with 8
        /// failures is not locked and one with 9 is.
        /// </summary>
        static bool Over(Dictionary<string, List<DateTime>> D, string sKey, int nMax = MaxFailures)
        {
            List<DateTime> L;
            if (!D.TryGetValue(sKey, out L)) return false;
            DateTime Cut = DateTime.UtcNow.AddMinutes(-WindowMinutes);
            L.RemoveAll(delegate (DateTime d) { return d < Cut; });
            if (L.Count == 0) { D.Remove(sKey); return false; }
            return L.Count > nMax;
        }

        /// <summary>
        /// Appends the current time under sKey and creates the list when it is missing. When the
        /// table already holds MaxTrackedKeys keys, a sweep runs at most once every 10 seconds
        /// (LastSweepUtc is shared by both dictionaries). If the table is still full afterwards, a
        /// new key is opened only when bTrackNewWhenFull is true. Existing keys are always appended
        /// to.
        /// </summary>
        static void Add(Dictionary<string, List<DateTime>> D, string sKey, bool bTrackNewWhenFull = true)
        {
            List<DateTime> L;
            if (!D.TryGetValue(sKey, out L))
            {
                if (D.Count >= MaxTrackedKeys)
                {
                    // 先清掉窗口外的项；每 10 秒最多扫一次，防止洪泛时 O(N) 每个请求
                    DateTime Now = DateTime.UtcNow;
                    if ((Now - LastSweepUtc).TotalSeconds >= 10)
                    {
                        LastSweepUtc = Now;
                        DateTime Cut = Now.AddMinutes(-WindowMinutes);
                        // The last timestamp is the newest, so a key is dropped only when all of
                        // its failures are stale.
                        foreach (string s in D.Where(p => p.Value.Count == 0 || p.Value[p.Value.Count - 1] < Cut).Select(p => p.Key).ToList())
                            D.Remove(s);
                    }
                    // 仍满：不给失败请求继续开新桶；成功登录的重置不能因此丢，否则合法用户会被锁死
                    if (D.Count >= MaxTrackedKeys && !bTrackNewWhenFull) return;
                }
                D[sKey] = L = new List<DateTime>();
            }
            L.Add(DateTime.UtcNow);
        }

        // 验证 用户名 + 密码，成功返回 true 并给出 GUID。全部放在这里，这样其他应用不需要理解 cysafen：
        //   - 密码由 UserSet 保存，这里不读 UserAccess.UserPassword，也不碰 CustomerData.FModePassword
        //   - AD 用户交给 Globals.AuthenticateActiveDirectory
        //   - 密码校验使用固定时间比较
        //   - 连续失败有节流
        //   - 只作用于 恒等认证 这一步；GUID 是否可用仍由 McpKeyRules.TargetEligible 决定
        public static bool Verify(GlobalVars gv, string sCid, string sClientIp, string sUsername, string sPassword, out string sUserId, out string sError)
        {
            // sError starts as BadLogin, so every early failure and any exception report the same
            // text; only the eligibility and admin refusals return other messages. An empty sCid
            // falls back to gv.sCustomerId.
            sUserId = "";
            sError = BadLogin;
            string sLogKey = "";
            try
            {
                if (string.IsNullOrEmpty(sCid)) sCid = gv.sCustomerId ?? "";
                if (gv.UserLogin == null) gv.UserLogin = new UserLogin(gv);

                // BaseDataSet 等都靠 sUserId / sUserName 决定访问哪个用户，登录者平时是匿名 GUID
                // ，必须先切换过去：否则 QueryByName 在匿名用户的经理范围内查不到要登录的用户
                if (string.IsNullOrWhiteSpace(sUsername) || string.IsNullOrEmpty(sPassword))
                    return Fail(gv, sCid, sClientIp, "", "blank username or password", out sError);

                // Only trailing spaces are trimmed, so "bob  " becomes "bob" for the lookup and
                // the throttle keys.
                string sUser = sUsername.TrimEnd(' ');
                // Support account names and either support password from UserSet are refused
                // before any lookup, through Fail, which counts against customer plus IP only.
                if (string.Equals(sUser, "SupportLogin", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(sUser, "EmergencyLogin", StringComparison.OrdinalIgnoreCase)
                    || sPassword == new UserSet(gv).SUPPORT_LOGIN_PWD
                    || sPassword == new UserSet(gv).CUSTOMER_LOGIN_PWD)
                    return Fail(gv, sCid, sClientIp, "", "support login refused", out sError);

                bool bIpLocked;
                // This early check runs before the user lookup, so a locked IP costs no user-store
                // work, and it records no new failure.
                lock (Gate) { bIpLocked = Over(IpFailures, sCid + "|" + sClientIp); }

                if (bIpLocked)
                {
                    McpDebugSet.LogAuthFailure(gv, "OAuth login throttled", sCid + "|" + sClientIp);
                    sError = Locked;
                    return false;
                }

                new UserSet(gv).GetGlobalUserSet(true);
                UserSet Login = new UserSet(gv);
                string sUserId2 = Login.QueryByName(sUser);

                // 失败项要算到两个维度：用户 + IP（原来的限制），以及 账户 本身跨所有来源
                // 这样分布式地猜一个用户（含不存在的用户）也会被锁住。
                // 未知用户用稳定的伪键。
                string sUserKey = string.IsNullOrEmpty(sUserId2) ? "n:" + sUser.ToLowerInvariant() : "u:" + sUserId2.ToLowerInvariant();
                string sAccountKey = sCid + "|" + sUserKey;
                string sKey = sAccountKey + "|" + sClientIp;
                string sIpKey = sCid + "|" + sClientIp;
                string sLockout = "";
                lock (Gate)
                {
                    // Any one of three limits locks: 8 for account plus IP, 40 for the account
                    // from all IPs, and 8 for the IP across all accounts.
                    if (Over(UserFailures, sKey) || Over(UserFailures, sAccountKey, MaxFailuresPerAccount) || Over(IpFailures, sIpKey))
                    {
                        sError = Locked;
                        sLockout = "throttled";
                    }
                    else
                    {
                        // The attempt is counted as a failure here, under the same lock as the
                        // check, and is taken back only if it succeeds. New user keys are not
                        // opened when the table is full. The IP key always is, so the IP limit
                        // keeps counting.
                        Add(UserFailures, sKey, false);
                        Add(UserFailures, sAccountKey, false);
                        Add(IpFailures, sIpKey, true);
                    }
                }
                if (sLockout.Length > 0)
                {
                    McpDebugSet.LogAuthFailure(gv, "OAuth login throttled", sIpKey);
                    return false;
                }

                if (string.IsNullOrEmpty(sUserId2))
                {
                    // 与用户存在但密码错误的响应用时应相近：先装入一次用户库，再白做一次比较；
                    // 失败原因始终是同一句
                    new BaseDataSet(gv).GetUserSet("00000000-0000-0000-0000-000000000000", true);
                    McpApiKeysSet.FixedTimeEquals("no-such-user-placeholder", sPassword);
                    return FailCounted(gv, sKey, sAccountKey, sIpKey, "unknown user", out sError);
                }

                new BaseDataSet(gv).GetUserSet(sUserId2, true);
                int nAuthType = Login.GetAuthTypeThroughParents(sUserId2, out string ldapSetting);
                // An auth type of 0 is treated as an internal account, so the stored password is
                // compared.
                if (nAuthType == 0) nAuthType = (int)AuthType.AUTH_INTERNAL_ACCOUNT;
                // The name passed to Active Directory comes from the loaded user record, not from
                // the typed text.
                string sLogin = Login.GetName();

                if (nAuthType == (int)AuthType.AUTH_LDAP_ACCOUNT)
                {
                    if (string.IsNullOrEmpty(ldapSetting)) return FailCounted(gv, sKey, sAccountKey, sIpKey, "Active Directory user without an LDAP setting", out sError);
                    // The AD error goes only to the log, cut to its first line and 200 characters;
                    // the caller still gets BadLogin.
                    if (!Globals.AuthenticateActiveDirectory(ldapSetting, sLogin, sPassword, out string AdError))
                        return FailCounted(gv, sKey, sAccountKey, sIpKey, "Active Directory refused: " + Clip(FirstLine(AdError), 200), out sError);
                }
                else
                {
                    // A null stored password compares as an empty string.
                    if (!McpApiKeysSet.FixedTimeEquals(Login.GetPassword() ?? "", sPassword))
                        return FailCounted(gv, sKey, sAccountKey, sIpKey, "wrong password", out sError);
                }

                // The user keys are cleared. Only this attempt is taken off the IP count, so
                // failures from this IP against other accounts still count.
                lock (Gate)
                {
                    UserFailures.Remove(sKey);
                    UserFailures.Remove(sAccountKey);
                    List<DateTime> Lip;
                    if (IpFailures.TryGetValue(sIpKey, out Lip) && Lip.Count > 0)
                    {
                        // Removes the newest IP timestamp, so a successful login takes back only
                        // the one count it added.
                        Lip.RemoveAt(Lip.Count - 1);
                        if (Lip.Count == 0) IpFailures.Remove(sIpKey);
                    }
                }

                // 认证通过了，但仍然不能造出超出该用户所能查询范围的 URL
                if (!McpKeyRules.TargetEligible(gv, sUserId2, out UserSet Target, out string sWhy2))
                {
                    sError = sWhy2;
                    McpDebugSet.LogAuthFailure(gv, "OAuth login refused: " + sWhy2, "");
                    return false;
                }
                if (RequireAdmin && !Target.IsAdmin())
                {
                    sError = AdminOnly;
                    McpDebugSet.LogAuthFailure(gv, "OAuth login refused: administrators only", "");
                    return false;
                }

                // The returned id is taken from the Target that TargetEligible produced.
                sUserId = Target.GetGUID();
                sError = "";
                return true;
            }
            catch (Exception ex)
            {
                sUserId = "";
                sError = BadLogin;
                McpDebugSet.LogAuthFailure(gv, "OAuth login error: " + Clip(ex.Message, 200), sLogKey);
                return false;
            }
        }

        /// <summary>
        /// Only logs under the IP key and sets BadLogin, so unknown users, wrong passwords and AD
        /// refusals all get the same reply.
        /// </summary>
        static bool FailCounted(GlobalVars gv, string sKey, string sAccountKey, string sIpKey, string sWhy, out string sError)
        {
            // The failure was already counted when the attempt passed the throttle check.
            McpDebugSet.LogAuthFailure(gv, "OAuth login failed: " + sWhy, sIpKey);
            sError = BadLogin;
            return false;
        }

        /// <summary>
        /// Used before any user lookup. It records the failure only against customer plus IP, and
        /// Add opens the key even when the table is full.
        /// </summary>
        static bool Fail(GlobalVars gv, string sCid, string sClientIp, string sUnused, string sWhy, out string sError)
        {
            string sIpKey = sCid + "|" + sClientIp;
            lock (Gate) { Add(IpFailures, sIpKey); }
            McpDebugSet.LogAuthFailure(gv, "OAuth login failed: " + sWhy, sIpKey);
            sError = BadLogin;
            return false;
        }

        // AD 返回的错误可能带域名 / 服务器地址；只留第一行头部，不返回给操作者
        static string FirstLine(string s)
        {
            // Returns the text up to the first CR or LF; null gives an empty string.
            s = s ?? "";
            int i = s.IndexOfAny(new[] { '\r', '\n' });
            return i < 0 ? s : s.Substring(0, i);
        }

        static string Clip(string s, int nMax)
        {
            // Null becomes empty, and longer text is cut to nMax characters.
            s = s ?? "";
            return s.Length > nMax ? s.Substring(0, nMax) : s;
        }
    }
}
