#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace cysafen
{
    // Per-conversation state. Constructing it reads the current user's rights and hierarchy
    // and caches the ancestor set.
    public class AiToolContext
    {
        public GlobalVars gv;
        public List<string> AllowedUserIds;
        public TimeZoneInfo UserZone;
        public string UserId;
        public bool bKnownUser;
        public int ResultCharBudget;
        public bool bProposeOffered;
        public const int ProposalMinutes = 30;
        public const int MaxProposalEvents = 200;
        public bool ChangeRequested;
        public volatile bool bTurnRunning;
        public int TurnProposeCalls;
        public GlobalVars TurnGv;
        public int ProposalCounter;
        public bool KeepOpenProposals;
        public const int MaxOpenProposals = 10;
        public bool DestructiveRequested;
        public const int MaxDestructiveRows = 25;
        public bool bQuestionAnswered;
        public string PeriodFrom;
        public string PeriodTo;
        bool bFileAsked;
        public int CommandTimeoutOverrideSeconds;
        public const int MaxExports = 5;
        public const int MaxExportBytes = 41943040;
        public const int ExportMinutes = 30;
        public AiExportFile LastExport;
        public List<string> Ancestors = new List<string>();
        public List<AiToolSelectedRecord> SelectedRecords = new List<AiToolSelectedRecord>();
        public string EntryPoint = "";
        public string MainWindowDrift = "";
        // What the user picked (or asked for) in this window's navigator.
        public AiToolScope Scope = new AiToolScope();
        public AiToolRowScope.TaskScope TaskScope = new AiToolRowScope.TaskScope();
        Dictionary<int, bool> RightCache = new Dictionary<int, bool>();
        public string ExclusionFlags = "";
        // The user's own display name, so the aliases can map it to "You". Empty when the user
        // record has no name.
        public string SelfName = "";
        public string ConnectString = "";
        public List<KeyValuePair<string, string>> Definitions = new List<KeyValuePair<string, string>>();
        public List<string> UserTexts = new List<string>();
        public string AiModelSetId = "";
        // Proposal approval state. Execution happens only after a separate validation request
        // takes the matching proposal to Approved. Proposals expire after ProposalMinutes.
        public List<AiProposal> PendingProposalLogs = new List<AiProposal>(); // proposed this turn, read by the window to write the log
        public readonly object ProposalLock = new object();
        readonly List<AiProposal> ProposalList = new List<AiProposal>();
        readonly List<AiProposalEvent> ProposalEventList = new List<AiProposalEvent>();
        readonly List<string> ProposalNotes = new List<string>();
        readonly List<AiExportFile> ExportFiles = new List<AiExportFile>();
        public List<AiExportFile> PendingExportLogs = new List<AiExportFile>();      // exports made this turn, read by the window to write the log
        readonly Dictionary<string, string> AliasByName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> NameByAlias = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string StableAliasSalt = "";         // install-specific salt: aliases made after name exclusion stay stable

        public AiToolContext(GlobalVars gv)
        {
            // Checked before any field is set, so an unsupported install fails before any query
            // runs.
            AiToolContext.RequireSqlServer(gv);
            this.gv = gv;
            ConnectString = gv.sSQLConnect;
            UserId = (gv.UserLogin == null) ? "" : (gv.UserLogin.sUserId ?? "");
            Build();
        }

        public static void RequireSqlServer(GlobalVars gv)
        {
            if (gv == null || gv.bMsAccess)
            {
                throw new AiToolsNotSupportedException();
            }
        }

        // Pulls fresh rights and hierarchy right now. Used when the AI window is reused, so that
        // rights revoked or granted while the window was open take effect.
        public void Refresh(bool bReloadUsers = true)
        {
            AiToolContext.RequireSqlServer(gv);
            // User records are reloaded only while the same user is signed in. Build then re-reads
            // rights for the current session.
            if (bReloadUsers && IsSameLogin() && !string.IsNullOrEmpty(UserId))
            {
                BaseDataSet db = new BaseDataSet(gv);
                db.GetUserSet(UserId, true);
                db.GetGlobalUserSet(true);
            }
            Build();
        }

        void Build()
        {
            // Every per-user list is reset before the known-user check, so an unknown user ends
            // with no ancestors, rights or allowed users rather than the previous user's.
            Ancestors = new List<string>();
            RightCache = new Dictionary<int, bool>();
            TaskScope = new AiToolRowScope.TaskScope();
            AllowedUserIds = new List<string>();
            UserZone = null;
            bKnownUser = HasKnownUser();
            if (!bKnownUser)
            {
                return;
            }
            UserSet us = new BaseDataSet(gv).GetUserSet(gv.UserLogin.sUserId, false);
            SelfName = (us == null) ? "" : (us.GetName() ?? "");
            Ancestors = AiToolRowScope.AncestorSet(gv);
            AllowedUserIds = AiToolRowScope.AllowedUserIds(gv);
            TaskScope = AiToolRowScope.BuildTaskScope(gv);
            UserSet us2 = new UserSet(gv);
            for (int n = 1; n <= 100; n++)
            {
                RightCache[n] = us2.LoggedInUserHasRight(gv.UserLogin, n);
            }
            // The user's own time zone, kept only when it differs from this machine's.
            UserZone = gv.UserLogin.TimeZoneInfo;
            if (UserZone != null && UserZone.Equals(TimeZoneInfo.Local))
            {
                UserZone = null;   // the same zone this machine uses; nothing to reconcile
            }
            TurnGv = BuildTurnGv();
        }

        // True when the server holds a real user record for the logged-in user.
        public bool HasKnownUser()
        {
            return (gv.UserLogin != null) && !string.IsNullOrEmpty(gv.UserLogin.sUserId)
                && (new BaseDataSet(gv).GetUserSet(gv.UserLogin.sUserId, false) != null);
        }

        /// <summary>
        /// Rights 1 to 100 come from the cache filled in Build, and any other right is looked up
        /// live. Right 0 always passes, but only for a known user on the same login.
        /// </summary>
        public bool HasRight(int nRight)
        {
            if (!bKnownUser || !IsSameLogin())
            {
                return false;
            }
            if (nRight == 0)
            {
                return true;
            }
            bool v;
            if (RightCache.TryGetValue(nRight, out v))
            {
                return v;
            }
            return new UserSet(gv).LoggedInUserHasRight(gv.UserLogin, nRight);
        }

        // True when the current session is still this conversation's user. The ancestor set and
        // the rights cache were read for that user, so no answer built from them means anything
        // once someone else has signed in.
        public bool IsSameLogin()
        {
            return (gv.UserLogin != null)
                && string.Equals(gv.UserLogin.sUserId, UserId, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// From the user's zone to this machine's zone. Both conversions return the value untouched
        /// when no separate user zone is kept.
        /// </summary>
        public DateTime ToServerLocal(DateTime dt)
        {
            if (UserZone == null)
            {
                return dt;
            }
            // ConvertTime throws for a time that does not exist in the source zone, such as 02:30
            // on a spring-forward night. Moving it one hour later, to 03:30, makes it convertible.
            if (UserZone.IsInvalidTime(dt))
            {
                dt = dt.AddHours(1);
            }
            return TimeZoneInfo.ConvertTime(dt, UserZone, TimeZoneInfo.Local);
        }

        public DateTime ToUserZone(DateTime dt)
        {
            if (UserZone == null)
            {
                return dt;
            }
            return TimeZoneInfo.ConvertTime(dt, TimeZoneInfo.Local, UserZone);
        }

        /// <summary>
        /// Both flags are recomputed from each message, not carried over. Destructive wording also
        /// counts as a change request, so "delete task 4" sets both flags.
        /// </summary>
        public void NoteChangeRequest(string sMessage)
        {
            DestructiveRequested = !string.IsNullOrEmpty(sMessage) && DestructiveWordRx.IsMatch(sMessage);
            ChangeRequested = !string.IsNullOrEmpty(sMessage) && (DestructiveRequested || ChangeWordRx.IsMatch(sMessage));
        }

        public static string DestructiveWordIn(string sMessage)
        {
            Match m = DestructiveWordRx.Match(sMessage ?? "");
            if (!m.Success)
            {
                return "";
            }
            return m.Value;
        }

        public static string ChangeWordIn(string sMessage)
        {
            Match m = ChangeWordRx.Match(sMessage ?? "");
            if (!m.Success)
            {
                return "";
            }
            return m.Value;
        }

        public bool CanProposeDestructive()
        {
            return CanPropose() && DestructiveRequested;
        }

        public List<string> OfferedDestructiveOps()
        {
            List<string> ops = new List<string>();
            // delete and merge need UR_PT_DEL; split, copy and create need UR_PT_NEW. Each group
            // is also withheld when its exclusion flag is set, and nothing is offered without
            // destructive wording in the message.
            if (CanProposeDestructive() && !DeletesExcluded() && HasRight(UserSet.UR_PT_DEL))
            {
                ops.Add("delete");
                ops.Add("merge");
            }
            if (CanProposeDestructive() && !CreatesExcluded() && HasRight(UserSet.UR_PT_NEW))
            {
                ops.Add("split");
                ops.Add("copy");
                ops.Add("create");
            }
            return ops;
        }

        public bool DeletesExcluded()
        {
            return AiModelSet.HasExclusionFlag(ExclusionFlags, AiModelSet.EF_DATABASE_DELETES);
        }

        public bool CreatesExcluded()
        {
            return AiModelSet.HasExclusionFlag(ExclusionFlags, AiModelSet.EF_DATABASE_CREATES);
        }

        public bool WritesAllowed()
        {
            if (!bKnownUser || !IsSameLogin())
            {
                return false;
            }
            // Either exclusion flag blocks writes whatever the user's rights. Otherwise all three
            // rights are required.
            if (AiModelSet.HasExclusionFlag(ExclusionFlags, AiModelSet.EF_DATABASE_ACCESS)
                || AiModelSet.HasExclusionFlag(ExclusionFlags, AiModelSet.EF_DATABASE_WRITES))
            {
                return false;
            }
            return HasRight(UserSet.UR_AI_ACCESS) && HasRight(UserSet.UR_PT_EDIT) && HasRight(UserSet.UR_VIEW_PT);
        }

        public bool CanPropose()
        {
            return ChangeRequested && WritesAllowed();
        }

        public void AddProposalEvent(AiProposalEvent Event)
        {
            // Takes its own lock. Callers in this class already hold ProposalLock, so ProposalLock
            // is always taken first. Only the newest MaxProposalEvents (200) events are kept.
            lock (ProposalEventList)
            {
                ProposalEventList.Add(Event);
                while (ProposalEventList.Count > MaxProposalEvents)
                {
                    ProposalEventList.RemoveAt(0);
                }
            }
        }

        public List<AiProposalEvent> GetProposalEvents()
        {
            lock (ProposalEventList)
            {
                return new List<AiProposalEvent>(ProposalEventList);
            }
        }

        public AiProposal AddProposal(AiProposal P)
        {
            AiProposalImpact.Attach(this, P);
            lock (ProposalLock)
            {
                // A new proposal supersedes anything still waiting in an earlier one. With Keep
                // open proposals on, only the oldest open ones beyond MaxOpenProposals are cancelled.
                List<AiProposal> old = ProposalList.Where(p => p.State == AiProposalState.Proposed).ToList();
                // The count left after cancelling is one under the cap, so the new proposal fits.
                // With 10 open, Take(1) cancels one; with 12 open, Take(3) cancels three; both
                // leave 9 plus the new one. ProposalList is in creation order, so Take picks the
                // oldest.
                if (KeepOpenProposals)
                {
                    old = old.Count >= MaxOpenProposals
                        ? old.Take(old.Count - MaxOpenProposals + 1).ToList()
                        : new List<AiProposal>();
                }
                foreach (AiProposal o in old)
                {
                    o.State = AiProposalState.Cancelled;
                    o.ResultText = KeepOpenProposals ? "Cancelled: too many open proposals." : "Replaced by a newer proposal.";
                    AddProposalEvent(new AiProposalEvent { Kind = "Cancelled", Number = o.Number, Detail = "replaced by a newer proposal" });
                    PendingProposalLogs.Remove(o);   // never being validated, so no log waits on its account
                }
                AiProposal result = P;
                // Numbers start at 1 and are only assigned under ProposalLock, so each proposal in
                // this conversation gets a distinct number.
                result.Number = ++ProposalCounter;
                AiToolSet.MarkProposalScope(this, P);
                ProposalList.Add(P);
                PendingProposalLogs.Add(P);
                return P;
            }
        }

        public AiProposal TryGetProposal(string sHandle)
        {
            // Handles are exactly 64 characters, and anything else is rejected without taking the
            // lock. The comparison is ordinal, so case matters.
            if (string.IsNullOrEmpty(sHandle) || sHandle.Length != 64)
            {
                return null;
            }
            lock (ProposalLock)
            {
                AiProposal P = ProposalList.FirstOrDefault(p => string.Equals(p.Handle, sHandle, StringComparison.Ordinal));
                if (P != null)
                {
                    // Checked on lookup, so a stale handle comes back as Expired rather than still
                    // Proposed.
                    ExpireIfOld(P);
                }
                return P;
            }
        }

        // The newest proposal still waiting.
        public AiProposal OpenProposal()
        {
            lock (ProposalLock)
            {
                // LastOrDefault runs the predicate on each proposal it visits, so this also
                // expires old proposals along the way, not just the one returned.
                return ProposalList.LastOrDefault(p =>
                {
                    ExpireIfOld(p);
                    return p.State == AiProposalState.Proposed;
                });
            }
        }

        public List<AiProposal> GetProposals()
        {
            lock (ProposalLock)
            {
                return new List<AiProposal>(ProposalList);
            }
        }

        /// <summary>
        /// Takes no lock itself; every caller in this class holds ProposalLock. Expiry is strictly
        /// after ProposalMinutes, so at exactly 30 minutes a proposal is still open. Only Proposed
        /// ones change state.
        /// </summary>
        public void ExpireIfOld(AiProposal P)
        {
            if (P.State == AiProposalState.Proposed)
            {
                if ((DateTime.UtcNow - P.CreatedUtc).TotalMinutes > ProposalMinutes)
                {
                    P.State = AiProposalState.Expired;
                    P.ResultText = "This proposal expired. Ask for the change again.";
                    AddProposalEvent(new AiProposalEvent { Kind = "Expired", Number = P.Number });
                }
            }
        }

        public void AddProposalNote(string sNote)
        {
            lock (ProposalNotes)
            {
                ProposalNotes.Add(sNote);
            }
        }

        // A stopped turn should not leave a change waiting to be completed with Approve.
        // Already-approved proposals are unaffected.
        public void DiscardPendingProposals()
        {
            lock (ProposalLock)
            {
                // Only proposals made this turn are considered. The list is then cleared,
                // including entries already approved or cancelled.
                foreach (AiProposal P in PendingProposalLogs.ToList())
                {
                    if (P.State == AiProposalState.Proposed)
                    {
                        P.State = AiProposalState.Cancelled;
                        P.ResultText = "The turn was stopped.";
                        AddProposalEvent(new AiProposalEvent { Kind = "Cancelled", Number = P.Number, Detail = "the turn was stopped" });
                    }
                }
                PendingProposalLogs.Clear();
            }
        }

        public List<string> TakeProposalNotes()
        {
            lock (ProposalNotes)
            {
                List<string> L = new List<string>(ProposalNotes);
                ProposalNotes.Clear();
                return L;
            }
        }

        // This window's own connection settings as a GlobalVars, so a background turn carries
        // this window's connection.
        GlobalVars BuildTurnGv()
        {
            // Only the connection settings and the UserLogin reference are carried over.
            return new GlobalVars
            {
                bMsAccess = gv.bMsAccess,
                bSQLConnectWindowsAuth = gv.bSQLConnectWindowsAuth,
                sSQLConnect = gv.sSQLConnect,
                sSQLConnectServer = gv.sSQLConnectServer,
                sSQLConnectDatabase = gv.sSQLConnectDatabase,
                sSQLConnectUsername = gv.sSQLConnectUsername,
                sSQLConnectPassword = gv.sSQLConnectPassword,
                sFileDsnPathname = gv.sFileDsnPathname,
                UserLogin = gv.UserLogin
            };
        }

        // Remembers whether the user's message asks about exporting results to a file.
        public void NoteFileRequest(string sMessage)
        {
            // Once set, nothing in this class clears the flag, so one mention of a file lasts for
            // the rest of the conversation.
            if (!string.IsNullOrEmpty(sMessage) && FileWordRx.IsMatch(sMessage))
            {
                bFileAsked = true;
            }
        }

        public bool UserAskedForFile()
        {
            return bFileAsked;
        }

        /// <summary>
        /// Callers hold the ExportFiles lock. Files older than ExportMinutes are dropped before
        /// every add and lookup, so an old handle is no longer found.
        /// </summary>
        void PurgeExports()
        {
            ExportFiles.RemoveAll(f => (DateTime.UtcNow - f.CreatedUtc).TotalMinutes > ExportMinutes);
        }

        public void AddExport(AiExportFile File)
        {
            lock (ExportFiles)
            {
                PurgeExports();
                // Make room; the count and the byte budget are both enforced here, in one place.
                while (ExportFiles.Count > 0
                    && (ExportFiles.Count >= MaxExports
                        || ExportFiles.Sum(f => (long)f.Bytes.Length) + File.Bytes.Length > MaxExportBytes))
                {
                    ExportFiles.RemoveAt(0);   // oldest first
                }
                ExportFiles.Add(File);
                LastExport = File;
            }
        }

        public AiExportFile TryGetExport(string sHandle)
        {
            if (string.IsNullOrEmpty(sHandle) || sHandle.Length != 64)
            {
                return null;
            }
            lock (ExportFiles)
            {
                PurgeExports();
                return ExportFiles.FirstOrDefault(f => string.Equals(f.Handle, sHandle, StringComparison.Ordinal));
            }
        }

        // The user's side of the conversation. Capped so a long conversation cannot grow the
        // context without bound; the most recent texts are kept.
        public void AddUserText(string sText)
        {
            if (string.IsNullOrEmpty(sText))
            {
                return;
            }
            NoteFileRequest(sText);   // covers follow-ups after the turn's first message
            // Each text is cut to 2000 characters and only the latest 40 are kept.
            UserTexts.Add((sText.Length > 2000) ? sText.Substring(0, 2000) : sText);
            if (UserTexts.Count > 40)
            {
                UserTexts.RemoveAt(0);
            }
        }

        public bool ExcludeCosts
        {
            get
            {
                return AiModelSet.HasExclusionFlag(ExclusionFlags, AiModelSet.EF_COST_RATES);
            }
        }

        public bool ExcludeUserNames
        {
            get
            {
                return AiModelSet.HasExclusionFlag(ExclusionFlags, AiModelSet.EF_USER_NAMES);
            }
        }

        // Pre-assigns aliases to every user name in a fixed order, so the same name keeps the
        // same alias no matter which query or which row came back first.
        public void SeedStableAliases(string sSalt)
        {
            // An empty salt leaves aliases to the first-come numbering.
            StableAliasSalt = sSalt ?? "";
            if (StableAliasSalt.Length == 0)
            {
                return;
            }
            // Any failure while seeding is swallowed; names that were not seeded get an alias when
            // first seen.
            try
            {
                BaseDataSet db = new BaseDataSet(gv);
                UserSet gUS = db.GetGlobalUserSet(false);
                if (gUS == null)
                {
                    return;
                }
                List<string> names = new List<string>();
                foreach (string sId in gUS.GetRecordIds())
                {
                    UserSet us = db.GetUserSet(sId, false);
                    string sName = (us == null) ? null : us.GetName();
                    if (!string.IsNullOrEmpty(sName))
                    {
                        names.Add(sName);
                    }
                }
                // The hash fixes most numbers. The sorted order decides which name walks on when
                // two names hash to the same number, so that outcome is the same on every run.
                foreach (string sName in names.Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(s => s, StringComparer.OrdinalIgnoreCase))
                {
                    AliasFor(sName);
                }
            }
            catch (Exception)
            {
            }
        }

        const string NullNameKey = "\x01(no name)";          // keeps names with no name from colliding
        const string UnknownAliasKey = "\x01(unknown alias)"; // a handle this conversation never saw

        // "User <number>" alias for a real name, or "You" for the user's own name. With a salt,
        // the number comes from a hash of the salt and the name.
        public string AliasFor(string sRealName)
        {
            lock (AliasByName)
            {
                string key = string.IsNullOrEmpty(sRealName) ? NullNameKey : sRealName;
                string alias;
                if (AliasByName.TryGetValue(key, out alias))
                {
                    return alias;
                }
                // Checked before the salt branch, so the user's own name is always "You" and never
                // gets a number.
                if (!string.IsNullOrEmpty(SelfName) && string.Equals(key, SelfName, StringComparison.OrdinalIgnoreCase))
                {
                    alias = "You";
                }
                else if (StableAliasSalt.Length > 0)
                {
                    using (SHA256 sha = SHA256.Create())
                    {
                        // Lowercased so the same name in any case hashes alike, matching the
                        // case-insensitive dictionaries.
                        byte[] bytes = Encoding.UTF8.GetBytes(StableAliasSalt + "|" + key.ToLowerInvariant());
                        uint v = BitConverter.ToUInt32(sha.ComputeHash(bytes), 0);
                        // Takes the first four hash bytes as an unsigned number and folds them
                        // into 100000..999999. For example, a value of 1234567 gives 100000 +
                        // 334567 = 434567, so the alias is "User 434567".
                        int n = 100000 + (int)(v % 900000u);
                        while (NameByAlias.ContainsKey("User " + n.ToString()))
                        {
                            // The walk wraps from 999999 back to 100000, so the alias always keeps
                            // six digits. Which of two names gets the walked number depends on
                            // which one came first.
                            n = (n >= 999999) ? 100000 : n + 1;   // collision walk, still deterministic
                        }
                        alias = "User " + n.ToString();
                    }
                }
                else
                {
                    // Without a salt the number is the lowest free one, so it depends on the order
                    // in which names are first seen.
                    int n = 1;
                    while (NameByAlias.ContainsKey("User " + n.ToString()))
                    {
                        n++;
                    }
                    alias = "User " + n.ToString();
                }
                AliasByName[key] = alias;
                NameByAlias[alias] = key;
                return alias;
            }
        }

        // For the tools only: a name or alias the model sent back, mapped to the real name it
        // stands for. An alias this conversation never issued maps to a key that matches no user.
        public string RealNameFor(string sNameOrAlias)
        {
            // Mapping happens only when user names are excluded. Otherwise the text comes back
            // unchanged, and null always comes back as null.
            if (!ExcludeUserNames || sNameOrAlias == null)
            {
                return sNameOrAlias;
            }
            lock (AliasByName)
            {
                string real;
                if (NameByAlias.TryGetValue(sNameOrAlias.Trim(), out real))
                {
                    return real;
                }
                // Alias-shaped text that this conversation never issued, such as a "User 7" never
                // handed out, must not pass through. Otherwise the tools would look it up as a
                // real name.
                if (AliasShape.IsMatch(sNameOrAlias.Trim()))
                {
                    return UnknownAliasKey;
                }
                return sNameOrAlias;
            }
        }

        static readonly Regex AliasShape = new Regex(@"^(User \d+|You)$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Lookbehinds keep questions like "did it change" and phrases like "percent complete" from
        /// counting. "balance" counts only after words like "please" or "then", and "give" not
        /// before "me", "us" or "you". "take ... longer" may span up to 40 characters. Plain
        /// "please", "need" or "should" also count.
        /// </summary>
        private static readonly Regex ChangeWordRx = new Regex(@"\b(set\w*|(?<!\bdid\s+it\s)(?<!\bdoes\s+it\s)(?<!\bwill\s+it\s)chang\w*|updat\w*|mark\w*|mak\w*|made|mov\w*|shift\w*|push\w*|pull\w*|delay\w*|postpon\w*|reschedul\w*|extend\w*|reassign\w*|assign\w*|unassign\w*|link\w*|unlink\w*|(?<!percent\s)(?<!%\s)complet\w*|clos\w*|reopen\w*|renam\w*|add\w*|remov\w*|increas\w*|decreas\w*|rais\w*|lower\w*|reduc\w*|bump\w*|level\w*|(?<=(?:^|\b(?:please|then|and|to|should|you|just|also)\s+))balanc\w*|swap\w*|giv(?:e|es|ing|en)\b(?!\s+(?:me|us|you)\b)|gave|put\w*|appl\w*|fix\w*|correct\w*|please|want\w*|need\w*|should|go ahead|what\s+if|what\s+(?:would|will)\s+happen|what\s+happens\s+(?:if|when)|slip\w*|tak(?:e|es|ing)\s+(?:[^.?!\n]{0,40}?\s+)?longer)\b", RegexOptions.IgnoreCase);
        // delete/remove/merge/split/copy/create wording, for the destructive tools only.
        private static readonly Regex DestructiveWordRx = new Regex(@"\b(delet\w*|remov\w*|merg\w*|combin\w*|consolidat\w*|split\w*|cop(?:y|ies|ied|ying)|duplicat\w*|clon\w*|creat\w*|add\w*\s+(?:[^.?!\n]{0,60}?\s+)?(?:sub-?projects?|tasks?)|eras\w*|get\s+rid)\b", RegexOptions.IgnoreCase);
        // Export and file wording.
        private static readonly Regex FileWordRx = new Regex(@"\b(export\w*|excel|xlsx|csv|spreadsheets?|worksheets?|sheets?|downloads?|files?|save|markdown)\b", RegexOptions.IgnoreCase);
    }
}
