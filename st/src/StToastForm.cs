using System;
using System.Drawing;
using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// Timeouts callers pass to StToaster, in milliseconds; 0 keeps the toast until it is closed.
    /// </summary>
    public static class ToasterTime
    {
        public const int UNTIL_CLOSED = 0;
        public const int T10_SECONDS = 10000;
    }

    /// <summary>
    /// One toast window of StToaster: title, message, optional close and copy links and a bar
    /// showing the time left. It closes itself when its timeout runs out (0 = never).
    /// </summary>
    public class StToastForm : Form
    {
        public int Id { get; private set; }
        public string Key { get; private set; }
        public bool IsClosing { get; private set; }

        private int nTimeoutMs;
        private int nElapsedMs;
        private bool bHovered;
        private bool bPauseOnHover;
        private Timer LifeTimer = new Timer { Interval = 100 };
        private Panel ProgressPanel;

        public StToastForm(int id, string key, StToastPriority priority, string title, string message, int timeoutMs,
            bool showProgress, bool pauseOnHover, bool closeButton, bool allowCopy, StToastPosition position)
        {
            Id = id;
            Key = key;
            nTimeoutMs = timeoutMs;
            bPauseOnHover = pauseOnHover;

            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;
            Width = 340;
            BackColor = GetBackColor(priority);
            Padding = new Padding(10, 8, 10, 8);

            Label MessageLabel = new Label { Text = message, AutoSize = true, MaximumSize = new Size(300, 0), Dock = DockStyle.Top };
            Label TitleLabel = new Label { Text = title, AutoSize = true, MaximumSize = new Size(280, 0), Dock = DockStyle.Top, Font = new Font(Font, FontStyle.Bold), Visible = title.Length > 0 };
            FlowLayoutPanel LinkPanel = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            if (closeButton)
            {
                LinkLabel CloseLink = new LinkLabel { Text = "Close", AutoSize = true };
                CloseLink.LinkClicked += (s, e) => BeginClose("user", immediate: true);
                LinkPanel.Controls.Add(CloseLink);
            }
            if (allowCopy)
            {
                LinkLabel CopyLink = new LinkLabel { Text = "Copy", AutoSize = true };
                CopyLink.LinkClicked += (s, e) => Clipboard.SetText(StToaster.SanitizeForClipboard((title.Length > 0 ? title + "\n" : "") + message));
                LinkPanel.Controls.Add(CopyLink);
            }
            ProgressPanel = new Panel { Height = 3, Anchor = AnchorStyles.Bottom | AnchorStyles.Left, BackColor = Color.FromArgb(90, 0, 0, 0), Visible = showProgress && timeoutMs > 0 };

            Controls.Add(MessageLabel);
            Controls.Add(TitleLabel);
            Controls.Add(LinkPanel);
            Controls.Add(ProgressPanel);

            int nTextHeight = MessageLabel.PreferredSize.Height + (TitleLabel.Visible ? TitleLabel.PreferredSize.Height : 0) + LinkPanel.PreferredSize.Height;
            Height = Math.Max(60, nTextHeight + Padding.Vertical + ProgressPanel.Height + 4);
            ProgressPanel.Bounds = new Rectangle(0, ClientSize.Height - 3, Width, 3);

            foreach (Control c in new Control[] { this, MessageLabel, TitleLabel, LinkPanel })
            {
                c.MouseEnter += (s, e) => bHovered = true;
                c.MouseLeave += (s, e) => bHovered = ClientRectangle.Contains(PointToClient(Cursor.Position));
            }

            LifeTimer.Tick += LifeTimer_Tick;
            FormClosed += (s, e) => LifeTimer.Dispose();
        }

        private static Color GetBackColor(StToastPriority priority)
        {
            switch (priority)
            {
                case StToastPriority.Success: return Color.FromArgb(212, 237, 218);
                case StToastPriority.Danger: return Color.FromArgb(248, 215, 218);
                case StToastPriority.Warning: return Color.FromArgb(255, 243, 205);
                default: return Color.FromArgb(209, 236, 241);
            }
        }

        // Shown without taking the focus from the main window.
        protected override bool ShowWithoutActivation { get { return true; } }

        public void BeginShow(Point target)
        {
            Location = target;
            Show();
            if (nTimeoutMs > 0) LifeTimer.Start();
        }

        // The same toast shown again: its time starts over.
        public void Bump(int timeoutMs)
        {
            nTimeoutMs = timeoutMs;
            nElapsedMs = 0;
            ProgressPanel.Width = Width;
            if (nTimeoutMs > 0) LifeTimer.Start(); else LifeTimer.Stop();
        }

        public void AnimateTo(Point target)
        {
            Location = target;
        }

        public void BeginClose(string reason, bool immediate)
        {
            if (IsClosing) return;
            IsClosing = true;
            LifeTimer.Stop();
            Close();
        }

        private void LifeTimer_Tick(object sender, EventArgs e)
        {
            // Time stands still while the pointer rests on the toast.
            if (bPauseOnHover && bHovered) return;
            nElapsedMs += LifeTimer.Interval;
            if (nElapsedMs >= nTimeoutMs)
            {
                BeginClose("timeout", immediate: false);
                return;
            }
            ProgressPanel.Width = Width * (nTimeoutMs - nElapsedMs) / nTimeoutMs;
        }
    }
}
