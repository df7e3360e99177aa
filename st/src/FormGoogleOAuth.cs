using System;
using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// Waits while the user signs in to Google in the browser that GoogleOAuthHandler opened.
    /// Closes with OK when the tokens were stored, Abort when the sign-in failed (the handler's
    /// ErrorMessage says why) and Cancel when the user gives up, which stops the handler.
    /// </summary>
    public class FormGoogleOAuth : Form
    {
        GoogleOAuthHandler Handler;
        Timer PollTimer = new Timer { Interval = 250 };

        public FormGoogleOAuth(GoogleOAuthHandler handler)
        {
            Handler = handler;
            Text = "Google Sign-In";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new System.Drawing.Size(400, 110);
            Button CancelBtn = new Button { Text = "Cancel", Left = 310, Top = 75, DialogResult = DialogResult.Cancel };
            Controls.Add(new Label { Text = "Sign in to your Google account in the browser window that opened, then return here.", Left = 12, Top = 15, Width = 376, Height = 50 });
            Controls.Add(CancelBtn);
            CancelButton = CancelBtn;
            PollTimer.Tick += (s, e) =>
            {
                if (!Handler.IsComplete) return;
                PollTimer.Stop();
                DialogResult = Handler.IsSuccess ? DialogResult.OK : DialogResult.Abort;
            };
            Shown += (s, e) => PollTimer.Start();
            FormClosing += (s, e) =>
            {
                PollTimer.Stop();
                if (!Handler.IsComplete) Handler.Cancel();
            };
        }
    }
}
