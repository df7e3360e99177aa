using System;
using System.Drawing;
using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// The banner Form1 shows above its dock panel. Clicking the message runs the Form1 method
    /// named by sClickFunction; the close link removes the banner.
    /// </summary>
    public class FormNotifications : Form
    {
        public Form1 Form1;
        public string sClickFunction = "";
        public Label MessageLabel;

        public FormNotifications(Form1 parent)
        {
            Form1 = parent;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            Height = 30;
            BackColor = Color.FromArgb(255, 243, 205);

            MessageLabel = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(8, 0, 0, 0), Cursor = Cursors.Hand };
            MessageLabel.Click += MessageLabel_Click;
            LinkLabel CloseLink = new LinkLabel { Text = "Close", Dock = DockStyle.Right, AutoSize = true, TextAlign = ContentAlignment.MiddleRight, Padding = new Padding(0, 7, 8, 0) };
            CloseLink.LinkClicked += (s, e) => Form1.CloseNotifications();
            Controls.Add(MessageLabel);
            Controls.Add(CloseLink);
        }

        private void MessageLabel_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(sClickFunction)) return;
            Globals.InvokeMethod(Form1, sClickFunction, null);
        }
    }
}
