using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace st
{
    // Stacking-toast notification API for the host app's long-running background operations.
    //
    // Show, Dismiss and Clear detect InvokeRequired against the host form and marshal via
    // Invoke, so they can be called from ProgressChanged, RunWorkerCompleted, or any
    // background-thread context.
    //
    // Anchored to the working area of the host form's screen (primary screen when no host is set).
    public static class StToaster
    {
        private const int Margin = 12;
        private const int Spacing = 8;
        private const int MaxDangerBeeps = 2;

        private static readonly List<StToastForm> visible = new List<StToastForm>();
        private static readonly Dictionary<string, StToastForm> byKey = new Dictionary<string, StToastForm>();
        private static StToastDefaults defaults = new StToastDefaults();
        private static int nextId = 1;
        private static int dangerBeepCount = 0;

        // Parent window for screen positioning + thread marshaling. Set this before the
        // first Show():
        //
        //     StToaster.HostForm = this;
        //
        // Without a HostForm set, positioning falls back to the primary screen working area
        // and thread marshaling goes direct (no Invoke).
        public static Form HostForm { get; set; }

        // When false, Info toasts are suppressed (Success/Warning/Danger still render).
        // Defaults to true.
        public static bool DisplayToasterMessages { get; set; } = true;

        // Show a new toast, or extend an existing matching one if dedupe is on.
        // Returns the toast's id, which callers can capture for explicit Dismiss(id).
        public static int Show(string title, string message, StToastPriority priority = StToastPriority.Info, int timeoutMs = -1, bool? dedupe = null)
        {
            // Thread-safety guard: hop to the host form thread if not already on it.
            // The marshal must happen BEFORE any of this method's state reads/writes —
            // everything downstream (byKey, visible, nextId) is unsynchronized.
            Form host;
            if (RequiresInvoke(out host))
            {
                int marshaled = 0;
                // Invoke blocks until the lambda has run, so marshaled holds the real id on
                // return. The recursive call re-checks RequiresInvoke and runs inline on the host
                // thread.
                host.Invoke(() => { marshaled = Show(title, message, priority, timeoutMs, dedupe); });
                return marshaled;
            }

            // Info toasts are user preference-gated; Success/Warning/Danger always render.
            if (((priority == default(StToastPriority)) || (priority == StToastPriority.Info)) && !DisplayToasterMessages)
            {
                // Ids start at 1, so 0 tells the caller nothing was shown.
                return 0;
            }

            // Normalize CRLF and bare CR line breaks to LF.
            title = NormalizeText(title);
            message = NormalizeText(message);

            if ((title.Length == 0) && (message.Length == 0))
            {
                // Null and empty both normalize to "", so a toast with no text at all is dropped.
                return 0;
            }

            // Any negative timeout means "use the default". ShowSticky passes 0 explicitly.
            int effectiveTimeout = (timeoutMs >= 0) ? timeoutMs : defaults.TimeoutMs;
            bool useDedupe = dedupe ?? defaults.Dedupe;
            string key = BuildKey(priority, title, message);

            StToastForm existing;
            // A byKey entry can still point at a toast that is fading out or already gone until
            // its FormClosed fires. Only a live, non-closing toast is bumped; otherwise a fresh
            // one is created below.
            if (useDedupe && byKey.TryGetValue(key, out existing) && visible.Contains(existing) && !existing.IsClosing)
            {
                existing.Bump(effectiveTimeout);
                return existing.Id;
            }

            // Enforce stack cap before adding the new one. Oldest gets dismissed first.
            if ((defaults.MaxVisible > 0) && (visible.Count >= defaults.MaxVisible))
            {
                // Only the oldest is closed, immediately, to make room for the one about to be
                // added.
                visible[0].BeginClose("overflow", immediate: true);
            }

            bool allowCopy = defaults.CopyPriorities.Contains(priority);

            StToastForm toast = new StToastForm(
                nextId++,
                key,
                priority,
                title,
                message,
                effectiveTimeout,
                defaults.ShowProgress,
                defaults.PauseOnHover,
                defaults.CloseButton,
                allowCopy,
                defaults.Position
            );
            toast.FormClosed += Toast_FormClosed;

            visible.Add(toast);
            if (useDedupe)
            {
                byKey[key] = toast;
            }

            // The toast is added to visible first because ComputeTargetLocation reads
            // visible[index].Height for the new entry.
            Point target = ComputeTargetLocation(visible.Count - 1);
            toast.BeginShow(target);

            // Danger toasts play a system sound, capped at MaxDangerBeeps so a busy failure
            // flow doesn't cause audio annoyance -- later Danger toasts still display visually.
            if (priority == StToastPriority.Danger)
            {
                PlayDangerBeep();
            }

            return toast.Id;
        }

        public static int ShowSuccess(string title, string message, int timeoutMs = -1)
        {
            return Show(title, message, StToastPriority.Success, timeoutMs, null);
        }

        public static int ShowError(string title, string message, int timeoutMs = -1)
        {
            return Show(title, message, StToastPriority.Danger, timeoutMs, null);
        }

        public static int ShowWarning(string title, string message, int timeoutMs = -1)
        {
            return Show(title, message, StToastPriority.Warning, timeoutMs, null);
        }

        public static int ShowInfo(string title, string message, int timeoutMs = -1)
        {
            return Show(title, message, StToastPriority.Info, timeoutMs, null);
        }

        public static int ShowSticky(string title, string message, StToastPriority priority = StToastPriority.Info)
        {
            return Show(title, message, priority, 0, null);
        }

        // Programmatic dismiss by id. Common pattern is to dismiss the "Working..." toast
        // in RunWorkerCompleted.
        public static void Dismiss(int id)
        {
            // Marshal to the host thread before touching `visible`.
            Form host;
            if (RequiresInvoke(out host))
            {
                host.Invoke(() => Dismiss(id));
                return;
            }

            for (int i = 0; i < visible.Count; i++)
            {
                if (visible[i].Id == id)
                {
                    visible[i].BeginClose("api", immediate: false);
                    return;
                }
            }
        }

        // Dismiss all currently visible toasts (immediate, no fade).
        public static void Clear()
        {
            Form host;
            if (RequiresInvoke(out host))
            {
                host.Invoke(Clear);
                return;
            }

            // Copy first. Closing fires Toast_FormClosed, which removes entries from visible
            // during the loop.
            StToastForm[] snapshot = visible.ToArray();
            foreach (StToastForm toast in snapshot)
            {
                toast.BeginClose("clear", immediate: true);
            }
        }

        // Currently visible count.
        public static int Count()
        {
            return visible.Count;
        }

        // Replaces the defaults and trims the stack to the new cap.
        public static void SetDefaults(StToastDefaults newDefaults)
        {
            if (newDefaults == null) { return; }

            // Stored as a clone, so later edits to the caller's object have no effect.
            // EnforceStackCap then applies a lowered MaxVisible to toasts already showing.
            defaults = newDefaults.Clone();
            EnforceStackCap();
        }

        public static StToastDefaults GetDefaults()
        {
            // Return a copy so callers must go through SetDefaults to change anything.
            return defaults.Clone();
        }

        private static void Toast_FormClosed(object sender, FormClosedEventArgs e)
        {
            StToastForm toast = (StToastForm)sender;
            // Unsubscribe so this handler runs once per toast.
            toast.FormClosed -= Toast_FormClosed;

            visible.Remove(toast);
            StToastForm current;
            // Remove the key only if it still maps to this toast. A newer toast with the same key
            // may already have overwritten the entry while this one was closing.
            if (byKey.TryGetValue(toast.Key, out current) && object.ReferenceEquals(current, toast))
            {
                byKey.Remove(toast.Key);
            }

            // Restack the remaining toasts so the gap left by the closed one is filled.
            Reflow();
        }

        private static void EnforceStackCap()
        {
            int cap = defaults.MaxVisible;
            if (cap <= 0) { return; }

            int safety = 0;
            // BeginClose may not remove the toast from visible right away, since removal happens
            // in FormClosed. The safety counter bounds this loop to at most 1000 passes.
            while ((visible.Count > cap) && (safety++ < 1000))
            {
                visible[0].BeginClose("overflow", immediate: true);
            }
        }

        // Animates every visible toast to its new stacked position. Called after a toast closes.
        private static void Reflow()
        {
            for (int i = 0; i < visible.Count; i++)
            {
                visible[i].AnimateTo(ComputeTargetLocation(i));
            }
        }

        // Stacked position of the toast at the given index, counted from the anchored corner.
        private static Point ComputeTargetLocation(int index)
        {
            Rectangle area = GetAnchorScreen().WorkingArea;
            bool right = IsRightAnchored(defaults.Position);
            bool top = IsTopAnchored(defaults.Position);

            int offset = 0;
            // Offset is the summed heights of all toasts nearer the corner plus Spacing each. For
            // example, two 80-pixel toasts give 2 * (80 + 8) = 176.
            for (int i = 0; i < index; i++)
            {
                offset += visible[i].Height + Spacing;
            }

            int width = 340;
            // Width is fixed at 340. With a right anchor and area.Right 1920, x = 1920 - 12 - 340
            // = 1568.
            int x = right ? area.Right - Margin - width : area.Left + Margin;
            int y;
            if (top)
            {
                y = area.Top + Margin + offset;
            }
            else
            {
                // Bottom-anchored toasts subtract their own height so the bottom edge sits offset
                // pixels above the margin. For example, Bottom 1040, offset 0, height 80 gives y =
                // 1040 - 12 - 0 - 80 = 948.
                y = area.Bottom - Margin - offset - visible[index].Height;
            }

            return new Point(x, y);
        }

        // Anchored to the host form's screen (falls back to primary screen).
        private static Screen GetAnchorScreen()
        {
            if ((HostForm != null) && !HostForm.IsDisposed)
            {
                try
                {
                    // Screen.FromControl can throw if the form is disposed between the check and
                    // the call.
                    return Screen.FromControl(HostForm);
                }
                catch (ObjectDisposedException) { /* fall through to primary */ }
            }
            return Screen.PrimaryScreen;
        }

        internal static bool IsRightAnchored(StToastPosition position)
        {
            return (position == StToastPosition.TopRight) || (position == StToastPosition.BottomRight);
        }

        internal static bool IsTopAnchored(StToastPosition position)
        {
            return (position == StToastPosition.TopRight) || (position == StToastPosition.TopLeft);
        }

        // Returns true if the calling thread differs from the host's UI thread (and the
        // host has a created handle). Caller is expected to wrap the body in a lambda and
        // pass it via host.Invoke(). When host is null or already on the right thread,
        // returns false and the caller proceeds inline.
        private static bool RequiresInvoke(out Form host)
        {
            host = HostForm;
            // Without a created handle, or with no host, the call runs inline on the current
            // thread.
            return ((host != null) && host.IsHandleCreated && host.InvokeRequired);
        }

        // System sound cap. Plays the OS Asterisk sound, at most MaxDangerBeeps times,
        // so a busy failure flow does not turn into an audio annoyance.
        private static void PlayDangerBeep()
        {
            if (dangerBeepCount >= MaxDangerBeeps) { return; }
            // The counter is never reset here, so only the first two Danger toasts ever make a
            // sound.
            dangerBeepCount++;
            System.Media.SystemSounds.Asterisk.Play();
        }

        private static string NormalizeText(string s)
        {
            if (((s == null) || (s.Length == 0))) { return ""; }
            return s.Replace("\r\n", "\n").Replace("\r", "\n");
        }

        private static string BuildKey(StToastPriority priority, string title, string message)
        {
            // Priority is part of the key, so the same text at two priorities never merges. For
            // example, Info, "a", "|b" gives "Info|1:a2:|b".
            return priority.ToString() + "|" + LengthPrefixed(title) + LengthPrefixed(message);
        }

        // Length-prefix the section so concatenation can't produce false collisions
        // (e.g. title="a", msg="|b" vs title="a|", msg="b").
        private static string LengthPrefixed(string s)
        {
            return s.Length.ToString() + ":" + s;
        }

        // Strips C0/C1 control chars (preserving newline + tab) before clipboard write.
        internal static string SanitizeForClipboard(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (!IsStrippedControlChar(c))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        private static bool IsStrippedControlChar(char c)
        {
            if ((c == '\n') || (c == '\t')) { return false; }
            // CR (0x0D) is kept as well, along with newline and tab. C0 controls other than these
            // are stripped.
            if ((c <= 0x08) || (c == 0x0B) || (c == 0x0C) || ((c >= 0x0E) && (c <= 0x1F))) { return true; }
            // This covers DEL and the C1 range 0x80–0x9F.
            if (((c >= 0x7F) && (c <= 0x9F))) { return true; }
            return false;
        }
    }
}
