/*
 * Shows a list of TaskContribution objects, which the caller puts in Tasks, as a read-only grid
 * with one row per task. An entry whose sGuid starts with "TIMEOFFID:" is read from a time-off
 * record and its user, then copied into a new in-memory project-task record. Any other entry is
 * loaded by id. RowTasks stays parallel to the table rows, so a double-click can map a row back to
 * its contribution, open the record editor, and then rebuild the grid. bChanged tells the caller
 * that an edit happened.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using cysafen;
using st;

namespace ra
{
    public class EditProjectTasksForm : Form
    {
        public ArrayList Tasks = new ArrayList();
        public bool bChanged = false;

        /// <summary>
        /// Holds one entry per row of the DataTable, in the same order. An entry that is skipped
        /// appears in neither, so index i in the table always matches RowTasks[i].
        /// </summary>
        private List<TaskContribution> RowTasks = new List<TaskContribution>();

        private System.ComponentModel.IContainer components;
        private st.DoubleBufferDataGridView DataGridView1;

        public EditProjectTasksForm()
        {
            InitializeComponent();
        }

        private void EditProjectTasksForm_Shown(object sender, System.EventArgs e)
        {
            BuildGrid();
        }

        private void BuildGrid()
        {
            DataTable tbl = new DataTable();
            // Clearing here lets BuildGrid run again after an edit without leaving stale entries
            // in the row mapping.
            RowTasks.Clear();

            tbl.Columns.Add("Name");
            tbl.Columns.Add("Start");
            tbl.Columns.Add("Duration");
            tbl.Columns.Add("Remaining");
            tbl.Columns.Add("Project");
            tbl.Columns.Add("Users");

            int nCount = Tasks.Count;
            for (int i = 0; i < nCount; i++)
            {
                TaskContribution c = Tasks[i] as TaskContribution;
                String sID = c.sGuid;
                if (sID == null || sID.Length == 0)
                    continue;

                ProjectTaskSet PTS = new ProjectTaskSet(Program.GlobalVars);
                // IndexOf returns 0 only when the prefix is at the very start. For example,
                // "TIMEOFFID:abc" takes the time-off branch with id "abc", while a plain id is
                // queried directly.
                if (c.sGuid.IndexOf("TIMEOFFID:") != 0)
                {
                    if (PTS.QueryById(sID) == 0)
                        continue;
                }
                else
                {
                    String sTimeOffId = c.sGuid.Replace("TIMEOFFID:", "");
                    TimeOffSet TOS = new TimeOffSet(Program.GlobalVars);
                    TOS.QueryById(sTimeOffId);

                    UserSet US = new UserSet(Program.GlobalVars);
                    US.QueryById(TOS.GetValue("UserID"));

                    // Builds a record only to shape the time-off data like a task row.
                    // RemainingDuration is never set on it.
                    PTS.CreateRecord();

                    PTS.SetValue("Name", c.sName);
                    PTS.SetValue("StartDate", TOS.GetValue("BeginDate"));
                    PTS.SetValue("Duration", TOS.GetValue("HoursOff"));
                    PTS.SetValue("Usernames", US.GetValue("User"));
                }

                DataRow row = tbl.NewRow();

                row["Name"] = PTS.GetValue("Name");
                row["Start"] = PTS.GetValue("StartDate");
                // Durations are divided by 3600 and shown with two decimals, so a stored 5400 is
                // shown as 1.50.
                row["Duration"] = (Globals.StringToDouble(PTS.GetValue("Duration")) / 3600.0).ToString("F2");
                row["Remaining"] = (Globals.StringToDouble(PTS.GetValue("RemainingDuration")) / 3600.0).ToString("F2");
                row["Project"] = c.sProjectName;
                row["Users"] = PTS.GetValue("Usernames");

                tbl.Rows.Add(row);
                // The contribution is added only after its row, which keeps the two lists aligned.
                RowTasks.Add(c);
            }

            DataGridView1.AutoGenerateColumns = true;
            DataGridView1.DataSource = tbl;
            DataGridView1.AllowUserToResizeColumns = true;
            DataGridView1.AllowUserToAddRows = false;
            // The grid itself cannot be edited; changes go only through the double-click editor.
            DataGridView1.ReadOnly = true;

            DataGridView1.Visible = true;
        }

        private void DataGridView1_CellDoubleClick(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            // A RowIndex of -1 belongs to the column header row and is ignored.
            if (e == null || e.RowIndex < 0 || e.RowIndex >= Tasks.Count)
                return;

            DataRowView view = DataGridView1.Rows[e.RowIndex].DataBoundItem as DataRowView;
            if (view == null)
                return;
            // The row index is taken from the underlying table rather than from the grid, so a row
            // still maps to the right RowTasks entry after the user sorts a column.
            int nRow = view.Row.Table.Rows.IndexOf(view.Row);
            if (nRow < 0 || nRow >= RowTasks.Count)
                return;

            String sGuid = RowTasks[nRow].sGuid;
            if (sGuid == null || sGuid.Length == 0)
                return;

            ProjectTaskSet PTS = new ProjectTaskSet(Program.GlobalVars);
            // The editor opens only when QueryById returns exactly 1; any other result makes the
            // double-click do nothing.
            if (PTS.QueryById(sGuid) == 1)
            {
                FormRecordSetEditor f = new FormRecordSetEditor(PTS);
                // An edited value is saved at once; bChanged tells the caller to rebuild its chart.
                foreach (Control c in f.Controls) if (c is PropertyGrid) ((PropertyGrid)c).PropertyValueChanged += delegate { bChanged = true; };
                f.ShowDialog();

                // The grid is rebuilt after the modal editor closes, so the rows show the values
                // just saved.
                BuildGrid();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.DataGridView1 = new st.DoubleBufferDataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.DataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // DataGridView1
            // 
            this.DataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.DataGridView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.DataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DataGridView1.Location = new System.Drawing.Point(0, 0);
            this.DataGridView1.Name = "DataGridView1";
            this.DataGridView1.Size = new System.Drawing.Size(1161, 354);
            this.DataGridView1.TabIndex = 0;
            this.DataGridView1.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridView1_CellDoubleClick);
            // 
            // EditProjectTasksForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1161, 354);
            this.Controls.Add(this.DataGridView1);
            this.Name = "EditProjectTasksForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Project Tasks";
            this.Shown += new System.EventHandler(this.EditProjectTasksForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.DataGridView1)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
