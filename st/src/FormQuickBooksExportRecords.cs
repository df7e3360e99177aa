using System;
using System.Windows.Forms;
using cysafen;

namespace st
{
    /// <summary>
    /// Step 2 of a QuickBooks export: shows the export choices of the QuickBooksFC, then sends its
    /// queried records one by one, showing the progress.
    /// </summary>
    public class FormQuickBooksExportRecords : Form
    {
        public QuickBooksFC QuickBooksFC;
        public QuickBooksFCObjectWrapper Wrapper;
        Timer NextRecordTimer = new Timer { Interval = 200 };
        PropertyGrid PropertyGrid1 = new PropertyGrid { Dock = DockStyle.Fill };
        Label ObjectTypeLabel = new Label { Dock = DockStyle.Top, Height = 24, Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold) };
        Label ObjectDescriptionLabel = new Label { Dock = DockStyle.Top, Height = 20 };
        ProgressBar progressBar1 = new ProgressBar { Dock = DockStyle.Bottom, Height = 8, Visible = false };
        Label ProgressLabel = new Label { Dock = DockStyle.Bottom, Height = 20, Visible = false };
        Button OKBtn = new Button { Dock = DockStyle.Bottom, Height = 50, Text = "Export Now", Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold) };

        public FormQuickBooksExportRecords(QuickBooksFC QB)
        {
            QuickBooksFC = QB;
            Wrapper = new QuickBooksFCObjectWrapper(QB);
            Text = "Export To QuickBooks";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(503, 490);
            KeyPreview = true;
            Controls.AddRange(new Control[] { PropertyGrid1, ObjectDescriptionLabel, ObjectTypeLabel, ProgressLabel, progressBar1, OKBtn });
            AcceptButton = OKBtn;
            OKBtn.Click += OKBtn_Click;
            NextRecordTimer.Tick += NextRecordTimer_Tick;
            Shown += (s, e) =>
            {
                ObjectTypeLabel.Text = QuickBooksFC.GetExportObjectTypeLabel();
                ObjectDescriptionLabel.Text = QuickBooksFC.GetExportObjectDescriptionLabel();
                PropertyGrid1.SelectedObject = Wrapper;
            };
            FormClosed += (s, e) => { NextRecordTimer.Stop(); QuickBooksFC.FormQuickBooksExportRecords = null; };
            KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) { DialogResult = DialogResult.Cancel; Close(); } };
        }

        private void OKBtn_Click(object sender, EventArgs e)
        {
            // The records are queried again with the choices made in the grid.
            QuickBooksFC.ExportRecordset = QuickBooksFC.QueryRecordsetForExport(out QuickBooksFC.nExportRecords);
            if (QuickBooksFC.nExportRecords == 0)
            {
                MessageBox.Show("There are no records to export.", "QuickBooks Export");
                return;
            }
            OKBtn.Enabled = false;
            QuickBooksFC.PrepareToExport();
            NextRecordTimer.Start();
        }

        private void NextRecordTimer_Tick(object sender, EventArgs e)
        {
            // One record a tick, so the progress shows while the export runs.
            NextRecordTimer.Stop();
            QuickBooksFC.PrepareNextExportRecord();
            if (QuickBooksFC.IsExportComplete())
            {
                progressBar1.Visible = false;
                ProgressLabel.Text = "Success!";
                MessageBox.Show("Success!", "QuickBooks Export");
                return;
            }

            progressBar1.Maximum = QuickBooksFC.nExportRecords;
            progressBar1.Value = Math.Min(QuickBooksFC.nCurrentRecord + 1, progressBar1.Maximum);
            progressBar1.Visible = ProgressLabel.Visible = true;

            string sErrorText = "";
            int nErrors = 0;
            bool bSuccess = QuickBooksFC.ExportNextRecordToQuickBooks(out sErrorText, out nErrors);
            ProgressLabel.Text = String.Format("{0} of {1}   ({2})", QuickBooksFC.nCurrentRecord + 1, QuickBooksFC.nExportRecords, QuickBooksFC.sCurrentName);
            if (bSuccess) NextRecordTimer.Start();
            else
            {
                OKBtn.Enabled = true;
                MessageBox.Show(sErrorText, "QuickBooks Export Failed!");
            }
        }
    }
}
