using System;
using System.Drawing;
using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// A message box that closes itself after nTimeoutMilliseconds; a timed-out box returns
    /// TimeoutResult.
    /// </summary>
    public class AutoClosingMessageBox : Form
    {
        private Timer CloseTimer = new Timer();
        private DialogResult TimeoutResult;
        private bool bTimedOut;

        private AutoClosingMessageBox(string sText, string sCaption, int nTimeoutMilliseconds, MessageBoxButtons Buttons, DialogResult TimeoutResult)
        {
            this.TimeoutResult = TimeoutResult;
            Text = sCaption ?? "";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Padding = new Padding(12);

            FlowLayoutPanel ButtonPanel = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true };
            foreach (DialogResult Result in GetResults(Buttons))
            {
                Button b = new Button { Text = Result.ToString(), DialogResult = Result };
                ButtonPanel.Controls.Add(b);
                if (AcceptButton == null) AcceptButton = b;
            }
            Label MessageLabel = new Label { Text = sText ?? "", AutoSize = true, MaximumSize = new Size(480, 0), Dock = DockStyle.Top, Padding = new Padding(0, 0, 0, 12) };
            Controls.Add(ButtonPanel);
            Controls.Add(MessageLabel);
            // Mono's forms do not size themselves to their docked controls (AutoSize left a 1-pixel box): the size is set from theirs
            Size LabelSize = MessageLabel.GetPreferredSize(new Size(480, 0)), PanelSize = ButtonPanel.GetPreferredSize(Size.Empty);
            ClientSize = new Size(Math.Max(LabelSize.Width, PanelSize.Width) + Padding.Horizontal, LabelSize.Height + PanelSize.Height + Padding.Vertical);

            CloseTimer.Interval = Math.Max(1, nTimeoutMilliseconds);
            CloseTimer.Tick += (s, e) => { CloseTimer.Stop(); bTimedOut = true; Close(); };
            Shown += (s, e) => CloseTimer.Start();
            FormClosed += (s, e) => CloseTimer.Dispose();
        }

        private static DialogResult[] GetResults(MessageBoxButtons Buttons)
        {
            // Listed right to left, as the panel lays them out.
            switch (Buttons)
            {
                case MessageBoxButtons.OKCancel: return new[] { DialogResult.Cancel, DialogResult.OK };
                case MessageBoxButtons.YesNo: return new[] { DialogResult.No, DialogResult.Yes };
                case MessageBoxButtons.YesNoCancel: return new[] { DialogResult.Cancel, DialogResult.No, DialogResult.Yes };
                case MessageBoxButtons.RetryCancel: return new[] { DialogResult.Cancel, DialogResult.Retry };
                case MessageBoxButtons.AbortRetryIgnore: return new[] { DialogResult.Ignore, DialogResult.Retry, DialogResult.Abort };
                default: return new[] { DialogResult.OK };
            }
        }

        public static DialogResult Show(string sText, string sCaption, int nTimeoutMilliseconds, MessageBoxButtons Buttons = MessageBoxButtons.OK, DialogResult TimeoutResult = DialogResult.None)
        {
            using (AutoClosingMessageBox Box = new AutoClosingMessageBox(sText, sCaption, nTimeoutMilliseconds, Buttons, TimeoutResult))
            {
                DialogResult Result = Box.ShowDialog();
                // A box closed by its timer reports the timeout result.
                return Box.bTimedOut ? TimeoutResult : Result;
            }
        }
    }
}
