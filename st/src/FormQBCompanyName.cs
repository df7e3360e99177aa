using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// Asks for the QuickBooks company name and number that a time log IIF export is written for.
    /// </summary>
    public class FormQBCompanyName : Form
    {
        TextBox NameTextBox = new TextBox { Left = 140, Top = 15, Width = 220 };
        TextBox NumTextBox = new TextBox { Left = 140, Top = 45, Width = 220 };
        public string sCompanyNum = "";

        public new string CompanyName = "";

        public FormQBCompanyName()
        {
            Text = "QuickBooks Company";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ClientSize = new System.Drawing.Size(380, 120);
            Button OKBtn = new Button { Text = "OK", Left = 200, Top = 80, DialogResult = DialogResult.OK };
            Button CancelBtn = new Button { Text = "Cancel", Left = 285, Top = 80, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] {
                new Label { Text = "Company name", Left = 12, Top = 18, AutoSize = true }, NameTextBox,
                new Label { Text = "Company number", Left = 12, Top = 48, AutoSize = true }, NumTextBox, OKBtn, CancelBtn });
            AcceptButton = OKBtn;
            CancelButton = CancelBtn;
            FormClosing += (s, e) =>
            {
                if (DialogResult != DialogResult.OK) return;
                CompanyName = NameTextBox.Text.Trim();
                sCompanyNum = NumTextBox.Text.Trim();
            };
        }
    }
}
