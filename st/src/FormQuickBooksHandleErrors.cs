using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// The QuickBooks error dialogs: an explanation of what to do, above the error text.
    /// </summary>
    public class FormQuickBooksHandleError : Form
    {
        Label HelpLabel = new Label { Dock = DockStyle.Top, Height = 90, Padding = new Padding(8) };
        TextBox ErrorTextBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both };
        public string sError { get { return ErrorTextBox.Text; } set { ErrorTextBox.Text = value; } }

        public FormQuickBooksHandleError(string sTitle, string sHelp)
        {
            Text = sTitle;
            HelpLabel.Text = sHelp;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(520, 320);
            Button OKBtn = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] { ErrorTextBox, HelpLabel, OKBtn });
            AcceptButton = CancelButton = OKBtn;
        }
    }

    public class FormQuickBooksHandleClassNotReg : FormQuickBooksHandleError
    {
        public FormQuickBooksHandleClassNotReg() : base("QuickBooks Is Not Installed",
            "The QuickBooks SDK (QBFC) is not registered on this computer. Install QuickBooks Desktop and the QuickBooks SDK, then try again.") { }
    }

    public class FormQuickBooksHandleCouldNotStart : FormQuickBooksHandleError
    {
        public FormQuickBooksHandleCouldNotStart() : base("Could Not Start QuickBooks",
            "QuickBooks could not be started. Open QuickBooks Desktop with your company file, sign in as the admin, allow FenmeNex access when asked, then try again.") { }
    }
}
