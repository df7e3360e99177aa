using System;
using System.Windows.Forms;
using cysafen;

namespace st
{
    /// <summary>
    /// Moves an MS Access database into SQL Server: the user picks the Access file and the SQL
    /// Server database (created if missing, and made the program's connection), then
    /// DatabaseReplicator copies every replicated table one way, from Access to SQL Server.
    /// OK means the migration finished and the program must restart on the new database.
    /// </summary>
    public class FormMsAccessMigrateToSql : Form
    {
        TextBox ResultsTextBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
        ProgressBar progressBar1 = new ProgressBar { Dock = DockStyle.Bottom, Height = 12 };
        Button MigrateButton = new Button { Dock = DockStyle.Bottom, Height = 40, Text = "Choose the databases and migrate" };

        public FormMsAccessMigrateToSql()
        {
            Text = "Migrate MS Access To SQL Server";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(600, 420);
            Controls.AddRange(new Control[] { ResultsTextBox, progressBar1, MigrateButton });
            MigrateButton.Click += MigrateButton_Click;
        }

        private void MigrateButton_Click(object sender, EventArgs e)
        {
            FormMsAccessDatabase AccessForm = new FormMsAccessDatabase();
            if (AccessForm.ShowDialog(this) != DialogResult.OK || !AccessForm.DatabaseConnection.bConnectionSuccess) return;
            FormSQLDatabase SqlForm = new FormSQLDatabase();
            SqlForm.bCreateNewConnection = true;
            if (SqlForm.ShowDialog(this) != DialogResult.OK || !SqlForm.DatabaseConnection.bConnectionSuccess) return;

            DatabaseReplicator Replicator = new DatabaseReplicator(Program.GlobalVars);
            Replicator.Connection1 = AccessForm.DatabaseConnection;
            Replicator.Connection2 = SqlForm.DatabaseConnection;
            Replicator.bOneWayReplication = true;
            string sError;
            Replicator.PrepareForReplication(out sError);
            if (!Replicator.bReadyToReplicate)
            {
                // The program stays on the Access database.
                AccessForm.DatabaseConnection.SaveSettingsToReg();
                MessageBox.Show("The migration cannot start.\r\n\r\n" + sError, Text);
                return;
            }

            MigrateButton.Enabled = false;
            Cursor.Current = Cursors.WaitCursor;
            int nErrors = 0;
            while (!Replicator.IsReplicationEnded())
            {
                string sResults, sErrors, sUpdates;
                int nPercent;
                Replicator.ProcessRecord(out sResults, out sErrors, out sUpdates, out nPercent);
                if (!string.IsNullOrEmpty(sErrors)) { nErrors++; ResultsTextBox.AppendText(sErrors + "\r\n"); }
                else if (!string.IsNullOrEmpty(sResults)) ResultsTextBox.AppendText(sResults + "\r\n");
                progressBar1.Value = nPercent;
                Application.DoEvents();
            }
            progressBar1.Value = 100;
            Cursor.Current = Cursors.Default;
            MessageBox.Show(nErrors == 0 ? "The migration is complete. FenmeNex restarts on the SQL Server database."
                : "The migration finished with " + nErrors + " errors (see the results). FenmeNex restarts on the SQL Server database.", Text);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
