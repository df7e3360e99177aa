using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace wip
{
    /// <summary>
    /// One panel of the Top Jobs dashboard: the job's name in large type over the row's other
    /// shown columns, one "header: value" line each. Hidden columns of the WipData grid are left out.
    /// </summary>
    public class TopJobUserControl : UserControl
    {
        public float fJobNameFontSize = 12;

        Label JobNameLabel = new Label();
        Label DetailsLabel = new Label();

        public TopJobUserControl()
        {
            BorderStyle = BorderStyle.FixedSingle;
            JobNameLabel.Dock = DockStyle.Top;
            JobNameLabel.AutoSize = false;
            DetailsLabel.Dock = DockStyle.Fill;
            Controls.Add(DetailsLabel);
            Controls.Add(JobNameLabel);
        }

        public void DataBind(wipdata.WipData WipData, DataRow dr)
        {
            string sJobName = null;
            string sDetails = "";

            foreach (DataColumn dc in dr.Table.Columns)
            {
                if (WipData.DataGridViewAttributes.HiddenColumns.Contains(dc.ColumnName) || dc.DataType != typeof(string))
                    continue;

                string sValue = Convert.ToString(dr[dc]);

                // The first shown column names the job.
                if (sJobName == null)
                    sJobName = sValue;
                else
                    sDetails += dc.ColumnName + ": " + sValue + "\r\n";
            }

            JobNameLabel.Font = new Font("Arial", fJobNameFontSize * 2, FontStyle.Bold);
            JobNameLabel.Height = JobNameLabel.Font.Height + 8;
            JobNameLabel.Text = sJobName ?? "";
            DetailsLabel.Font = new Font("Arial", fJobNameFontSize);
            DetailsLabel.Text = sDetails;
        }
    }
}
