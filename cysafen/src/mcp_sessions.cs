/*
 * Keeps one working session per key id in a process-wide concurrent map whose keys ignore letter
 * case; a session is created on first use and reused after that. Each GetOrCreate first runs a
 * sweep, at most once a minute. The sweep drops sessions idle for over 90 minutes and then, if the
 * map is still above MaxSessions, the least recently used ones. Neither pass drops a session whose
 * Gate is held.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace cysafen
{
    // The working state of one connection, held on the AiToolContext a session holds.
    //
    // A session counts as busy while its gate is held; the sweep leaves busy
    // sessions in place.
    public class McpSession
    {
        public readonly object Gate = new object();
        public AiToolContext Ctx;
        public string KeyId = "";
        public string UserId = "";
        /// <summary>
        /// Set when the session is created and refreshed on each GetOrCreate; the sweep compares it
        /// with IdleMinutes.
        /// </summary>
        public DateTime LastUsedUtc = DateTime.UtcNow;
        public bool Fresh;
        public int Waiters;
    }

    public static class McpSessions
    {
        public const int IdleMinutes = 90;
        public static int MaxSessions = 2000;

        private static readonly ConcurrentDictionary<string, McpSession> Sessions = new ConcurrentDictionary<string, McpSession>(StringComparer.OrdinalIgnoreCase);
        private static DateTime LastSweepUtc = DateTime.UtcNow;

        public static McpSession GetOrCreate(McpPersona Persona)
        {
            Sweep();
            // Callers whose key ids differ only in letter case share one session, and UserId comes
            // from whichever call created it.
            McpSession s = Sessions.GetOrAdd(Persona.KeyId, (k) => new McpSession
            {
                KeyId = Persona.KeyId,
                UserId = Persona.UserId
            });
            s.LastUsedUtc = DateTime.UtcNow;
            return s;
        }

        public static void Remove(string sKeyId)
        {
            if (string.IsNullOrEmpty(sKeyId)) return;
            McpSession gone;
            Sessions.TryRemove(sKeyId, out gone);
        }

        public static int Count { get { return Sessions.Count; } }

        private static bool IsBusy(McpSession s)
        {
            // TryEnter without a timeout returns at once, and a free gate is released straight
            // away, so the check itself holds nothing.
            if (!System.Threading.Monitor.TryEnter(s.Gate)) return true;
            System.Threading.Monitor.Exit(s.Gate);
            return false;
        }

        private static void Sweep()
        {
            DateTime now = DateTime.UtcNow;
            if ((now - LastSweepUtc).TotalSeconds < 60) return;
            LastSweepUtc = now;
            // ToList takes a snapshot, so entries can be removed while looping.
            foreach (KeyValuePair<string, McpSession> kv in Sessions.ToList())
            {
                if ((now - kv.Value.LastUsedUtc).TotalMinutes <= IdleMinutes) continue;
                if (IsBusy(kv.Value)) continue;
                McpSession gone;
                Sessions.TryRemove(kv.Key, out gone);
            }
            if (Sessions.Count <= MaxSessions) return;
            // Over the cap: drop the oldest sessions that are not busy.
            foreach (KeyValuePair<string, McpSession> kv in Sessions.OrderBy(p => p.Value.LastUsedUtc).Take(Sessions.Count - MaxSessions).ToList())
            {
                // With 2005 sessions and a cap of 2000 the five oldest are taken. Any busy one
                // among them is skipped, so the map can stay above the cap until a later sweep.
                if (IsBusy(kv.Value)) continue;
                McpSession gone;
                Sessions.TryRemove(kv.Key, out gone);
            }
        }
    }
}
