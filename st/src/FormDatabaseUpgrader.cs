using System;
using System.Windows.Forms;
using cysafen;

namespace st
{
    /// <summary>
    /// Brings the connected database up to this program's version: creates every missing table
    /// and column of DatabaseUpgrader's list, runs the upgrade scripts and stores the new version.
    /// bCancelled tells the caller that the user declined.
    /// </summary>
    public class FormDatabaseUpgrader : Form
    {
        public DatabaseConnection DatabaseConnection;
        public bool bCancelled = true;

        private Label MessageLabel = new Label { AutoSize = true, MaximumSize = new System.Drawing.Size(420, 0), Text = "The database must be updated to work with this version of FenmeNex." };
        private ProgressBar UpgradeProgressBar = new ProgressBar { Width = 420 };
        private Button UpgradeButton = new Button { Text = "Update" };
        private Button CancelBtn = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };

        public FormDatabaseUpgrader()
        {
            Text = "Database Update";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            FlowLayoutPanel Panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(12) };
            FlowLayoutPanel Buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.LeftToRight };
            Buttons.Controls.Add(UpgradeButton);
            Buttons.Controls.Add(CancelBtn);
            Panel.Controls.Add(MessageLabel);
            Panel.Controls.Add(UpgradeProgressBar);
            Panel.Controls.Add(Buttons);
            Controls.Add(Panel);
            AcceptButton = UpgradeButton;
            CancelButton = CancelBtn;
            UpgradeButton.Click += UpgradeButton_Click;
        }

        private void UpgradeButton_Click(object sender, EventArgs e)
        {
            UpgradeButton.Enabled = false;
            CancelBtn.Enabled = false;
            Cursor.Current = Cursors.WaitCursor;

            DatabaseConnection.GlobalVars = Program.GlobalVars;
            DatabaseUpgrader Upgrader = new DatabaseUpgrader(Program.GlobalVars) { DatabaseConnection = DatabaseConnection };
            int nColumns = Upgrader.GetNumColumns();
            UpgradeProgressBar.Maximum = Math.Max(1, nColumns);
            for (int i = 0; i < nColumns; i++)
            {
                string sTable, sColumn, sType, sError;
                Upgrader.GetColumn(i, out sTable, out sColumn, out sType);
                MessageLabel.Text = "Checking " + sTable + "." + sColumn;
                UpgradeProgressBar.Value = i;
                Application.DoEvents();
                if (!Upgrader.ColumnExists(i, true, out sError))
                {
                    // The upgrade stops at the first column that can't be created; the user may
                    // try again or cancel.
                    MessageBox.Show("Column could not be created: " + sTable + "." + sColumn + " [" + sType + "]\r\n\r\n" + sError, Text);
                    MessageLabel.Text = "The database update did not finish.";
                    UpgradeButton.Enabled = true;
                    CancelBtn.Enabled = true;
                    return;
                }
            }
            Upgrader.RunUpgradeScripts();
            Upgrader.UpdateDatabaseVersionNumber();

            bCancelled = false;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
