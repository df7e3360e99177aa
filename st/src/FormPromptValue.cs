using System;
using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// Asks for one value: sPrompt above a text box holding sValue (several lines when
    /// bMultiline). OK returns DialogResult.OK with the typed text in sValue.
    /// </summary>
    public class FormPromptValue : Form
    {
        public string sPrompt = "";
        public string sValue = "";
        public bool bMultiline;

        public string sTitle { get { return Text; } set { Text = value; } }

        private Label PromptLabel = new Label { AutoSize = true, MaximumSize = new System.Drawing.Size(360, 0) };
        private TextBox ValueTextBox = new TextBox { Width = 360 };

        public FormPromptValue()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            FlowLayoutPanel Panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(12) };
            Button OkButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button CancelBtn = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel Buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Width = 360 };
            Buttons.Controls.Add(CancelBtn);
            Buttons.Controls.Add(OkButton);
            Panel.Controls.Add(PromptLabel);
            Panel.Controls.Add(ValueTextBox);
            Panel.Controls.Add(Buttons);
            Controls.Add(Panel);
            CancelButton = CancelBtn;

            Load += (s, e) =>
            {
                PromptLabel.Text = sPrompt ?? "";
                ValueTextBox.Multiline = bMultiline;
                ValueTextBox.AcceptsReturn = bMultiline;
                if (bMultiline) { ValueTextBox.Height = 120; ValueTextBox.ScrollBars = ScrollBars.Vertical; }
                // Enter confirms a one-line value; in several lines it starts a new line.
                AcceptButton = bMultiline ? null : OkButton;
                ValueTextBox.Text = sValue ?? "";
            };
            FormClosing += (s, e) => { if (DialogResult == DialogResult.OK) sValue = ValueTextBox.Text; };
        }
    }
}
