/*
 * Shows and edits the dependency links of one task in a fixed-size dialog with an inbound grid of
 * predecessors and an outbound grid of successors. Both grids are filled from
 * ProjectTaskSet.GetLinksDataTable and differ only in its first argument. A cell click is routed
 * by column to delete a link, open a menu of task choices to add one, open FormTaskLinkType for
 * the link, or edit the linked task, and the handler then reloads the task and rebuilds both
 * grids. Additions are checked for self-links, repeats and loops with IsDeepSuccessor before
 * LinkToSuccessor is called. All handlers work on the ProjectTaskSet field set by the constructor.
 */
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;
using WeifenLuo.WinFormsUI.Docking;
using cysafen;
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Linq;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.VisualStyles;
using System.Security.Cryptography;
using System.Linq.Expressions;
using System.Security.Principal;
using Color = System.Drawing.Color;

namespace st
{
    public class FormTaskLinks : Form
    {
        /// <summary>
        /// The task whose links are shown; it is the fixed end of every link listed, added or
        /// removed in this form.
        /// </summary>
        public ProjectTaskSet ProjectTaskSet;
        private System.ComponentModel.IContainer components;
        private Label NameLabel;
        private ConfigurableQualityPictureBox pictureBox1;
        private Label label1;
        private Label label2;
        private ConfigurableQualityPictureBox pictureBox2;
        private Button CloseButton;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private Button ClearLinksButton;
        private DataGridView PredecessorGrid;
        private DataGridView SuccessorGrid;
        /// <summary>
        /// Only stores the task and prepares the controls; the name label and grids are first
        /// filled in FormTaskLinks_Shown.
        /// </summary>
        public FormTaskLinks(ProjectTaskSet Task)
        {
            ProjectTaskSet = Task;
            InitializeComponent();

            // Size 32 matches the 32×32 picture boxes laid out in InitializeComponent.
            pictureBox1.Image = Images.GetImageByPreferredSizeStatic(Images.LINK_PREDECESSOR, 32);
            pictureBox2.Image = Images.GetImageByPreferredSizeStatic(Images.LINK_SUCCESSOR, 32);

            // The binding replaces the White background set in InitializeComponent, so the grids
            // follow the form's colour; it has to come after InitializeComponent, which creates
            // the grids.
            PredecessorGrid.DataBindings.Add("BackgroundColor", this, "BackColor");
            SuccessorGrid.DataBindings.Add("BackgroundColor", this, "BackColor");
        }
        private void FormTaskLinks_Shown(object sender, EventArgs e)
        {
            NameLabel.Text = ProjectTaskSet.GetName() + " (" + ProjectTaskSet.GetStartDateAsString() + ")";

            RebuildGrids();
        }
        void RebuildGrids()
        {
            FillPredecessorGrid();
            FillSuccessorGrid();
        }
        /// <summary>
        /// Fills the inbound grid; the true first argument is the only difference from the query in
        /// FillSuccessorGrid.
        /// </summary>
        void FillPredecessorGrid()
        {
            DataTable Table = ProjectTaskSet.GetLinksDataTable(true, true, true, true);

            // Clearing DataSource first makes the grid drop its old generated columns and rebuild
            // them from the new table.
            PredecessorGrid.DataSource = null;
            PredecessorGrid.DataSource = Table;

            // Every name below must exist in the table, because the string indexer returns null
            // for an unknown column. Widths are fractions of the grid width: at the designer's 740
            // pixels, Delete and Edit get 37 each, Name 259, Start and Finish 148 each and Link
            // type 103, which is 732 in all.
            PredecessorGrid.Columns["GUID"].Visible = false;
            PredecessorGrid.Columns["Delete"].HeaderText = "";
            PredecessorGrid.Columns["Edit"].HeaderText = "";
            PredecessorGrid.Columns["Delete"].Width = (int)(PredecessorGrid.Width * 0.05);
            PredecessorGrid.Columns["Edit"].Width = (int)(PredecessorGrid.Width * 0.05);
            PredecessorGrid.Columns["Name"].Width = (int)(PredecessorGrid.Width * 0.35);
            PredecessorGrid.Columns["Start"].Width = (int)(PredecessorGrid.Width * 0.20);
            PredecessorGrid.Columns["Finish"].Width = (int)(PredecessorGrid.Width * 0.20);
            PredecessorGrid.Columns["Link type"].Width = (int)(PredecessorGrid.Width * 0.14);
        }
        /// <summary>
        /// Same column layout as FillPredecessorGrid, with false as the first argument to list
        /// successors.
        /// </summary>
        void FillSuccessorGrid()
        {
            DataTable Table = ProjectTaskSet.GetLinksDataTable(false, true, true, true);

            SuccessorGrid.DataSource = null;
            SuccessorGrid.DataSource = Table;

            SuccessorGrid.Columns["GUID"].Visible = false;
            SuccessorGrid.Columns["Delete"].HeaderText = "";
            SuccessorGrid.Columns["Edit"].HeaderText = "";
            SuccessorGrid.Columns["Delete"].Width = (int)(SuccessorGrid.Width * 0.05);
            SuccessorGrid.Columns["Edit"].Width = (int)(SuccessorGrid.Width * 0.05);
            SuccessorGrid.Columns["Name"].Width = (int)(SuccessorGrid.Width * 0.35);
            SuccessorGrid.Columns["Start"].Width = (int)(SuccessorGrid.Width * 0.20);
            SuccessorGrid.Columns["Finish"].Width = (int)(SuccessorGrid.Width * 0.20);
            SuccessorGrid.Columns["Link type"].Width = (int)(SuccessorGrid.Width * 0.14);
        }
        /// <summary>
        /// Routes a click in the inbound grid by column; each row is a predecessor of
        /// ProjectTaskSet, identified by the hidden GUID column.
        /// </summary>
        private void PredecessorGrid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e == null) return;
            // Header cells report index -1 and are ignored.
            if (e.ColumnIndex < 0) return;
            if (e.RowIndex < 0) return;

            DataGridView DGV = sender as DataGridView;
            if (DGV == null) return;

            BaseDataSet bs = new BaseDataSet(Program.GlobalVars);

            // A DBNull GUID cell becomes an empty string, and a row whose GUID loads no task
            // leaves linktask null, which the Delete branch treats as a request to add a link.
            string GUID = DGV[DGV.Columns["GUID"].Index, e.RowIndex].Value.ToString();
            ProjectTaskSet linktask = bs.GetProjectTaskSet(GUID, false);

            if (e.ColumnIndex == DGV.Columns["Delete"].Index)
            {
                //delete link
                if(linktask != null)
                {
                    if (MessageBox.Show("Are you sure you wish to delete the link?\r\n\r\nThis cannot be undone!",
                                    "Delete link", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        // The predecessor owns the link, so the unlink goes through the row's task
                        // and names this task as the successor to drop.
                        linktask.UnlinkSuccessor(ProjectTaskSet.GetGUID());
                    }
                }

                //add link - to be done in context menu
                else
                {
                    // ContextMenuStrip.Show returns without waiting for a choice, so the reload
                    // and rebuild at the end of this handler run first, and the chosen menu item
                    // links and rebuilds later on its own.
                    OpenAddTaskContextMenu(new EventHandler(ClickAddPredecessorContextMenuItem));
                }
            }

            //show link type dialog
            else if (e.ColumnIndex == DGV.Columns["Edit"].Index || e.ColumnIndex == DGV.Columns["Link type"].Index)
            {
                if(string.IsNullOrEmpty(GUID) == false)
                {
                    // The row's task is passed first here and second in SuccessorGrid_CellClick,
                    // which keeps the pair in predecessor-then-successor order.
                    FormTaskLinkType Form = new FormTaskLinkType(linktask, ProjectTaskSet);
                    Form.ShowDialog();
                }
            }

            if (e.ColumnIndex == DGV.Columns["Name"].Index)
            {
                if (e.RowIndex == DGV.RowCount - 1) //ignore placeholder row
                    return;

                // EditProjectTask returns at once for a null task or one with no records.
                EditProjectTask(linktask);
            }

            // Reached after clicks in any column, including Start, Finish and a declined delete;
            // only a Name click on the last row returns before this.
            ProjectTaskSet.Reload();
            RebuildGrids();
        }
        /// <summary>
        /// Mirror of PredecessorGrid_CellClick for the outbound grid, where ProjectTaskSet is the
        /// predecessor of each row's task.
        /// </summary>
        private void SuccessorGrid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e == null) return;
            if (e.ColumnIndex < 0) return;
            if (e.RowIndex < 0) return;

            DataGridView DGV = sender as DataGridView;
            if (DGV == null) return;

            BaseDataSet bs = new BaseDataSet(Program.GlobalVars);

            string GUID = DGV[DGV.Columns["GUID"].Index, e.RowIndex].Value.ToString();
            ProjectTaskSet linktask = bs.GetProjectTaskSet(GUID, false);

            if (e.ColumnIndex == DGV.Columns["Delete"].Index)
            {
                //delete link
                if (linktask != null)
                {
                    if (MessageBox.Show("Are you sure you wish to delete the link?\r\n\r\nThis cannot be undone!",
                                    "Delete link", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        // Here this task owns the link, so it drops the row's task by GUID.
                        ProjectTaskSet.UnlinkSuccessor(linktask.GetGUID());
                    }
                }

                //add link - to be done in context menu
                else
                {
                    OpenAddTaskContextMenu(new EventHandler(ClickAddSuccessorContextMenuItem));
                }
            }

            //show link type dialog
            else if (e.ColumnIndex == DGV.Columns["Edit"].Index || e.ColumnIndex == DGV.Columns["Link type"].Index)
            {
                if (string.IsNullOrEmpty(GUID) == false)
                {
                    // This task is the predecessor, so it is passed first.
                    FormTaskLinkType Form = new FormTaskLinkType(ProjectTaskSet, linktask);
                    Form.ShowDialog();
                }
            }


            if (e.ColumnIndex == DGV.Columns["Name"].Index)
            {
                if (e.RowIndex == DGV.RowCount - 1) //ignore placeholder row
                    return;

                EditProjectTask(linktask);
            }

            ProjectTaskSet.Reload();
            RebuildGrids();
        }
        /// <summary>
        /// Opens the record editor for a linked task after a rights check; on refusal the err text
        /// from UIActionAccessToRecordsetProperties is shown in an AutoClosingMessageBox and
        /// nothing is edited.
        /// </summary>
        void EditProjectTask(ProjectTaskSet EditTask)
        {
            if (EditTask == null) return;
            if (EditTask.GetNumRecords() == 0) return;

            string err = "";
            BaseDataSet bds = new BaseDataSet(Program.GlobalVars);
            if (bds.UIActionAccessToRecordsetProperties(EditTask, out err) == false)
            {
                AutoClosingMessageBox.Show(err, "User Rights", 3000, MessageBoxButtons.OK, DialogResult.None);
                return;
            }

            RecordsetGridDisplayOptions gridoptions = new RecordsetGridDisplayOptions(Program.GlobalVars);
            FormRecordSetEditor Form = new FormRecordSetEditor(EditTask, gridoptions);
            // The grids are rebuilt here only when the editor closes with OK; the calling click
            // handler rebuilds them again afterwards.
            if (Form.ShowDialog() == DialogResult.OK)
            {
                RebuildGrids();
            }
        }



        /// <summary>
        /// Builds a context menu of the task choices for this task's ProjectID and shows it at the
        /// mouse; onClick decides whether a pick becomes a predecessor or a successor.
        /// </summary>
        private void OpenAddTaskContextMenu(EventHandler onClick)
        {
            if (ProjectTaskSet == null) return;

            ProjectTaskSet Tasks = new ProjectTaskSet(Program.GlobalVars);
            TypeConverter.StandardValuesCollection choices = Tasks.GetTaskListChoices(ProjectTaskSet.GetValue("ProjectID"), "", "", false, true);

            ContextMenuStrip Strip = new ContextMenuStrip();

            // Add menu items
            foreach (TreeListItem item in choices)
            {
                // Every item gets this task's GUID and the same handler.
                Globals.AddContextMenuItem(Strip.Items, item, ProjectTaskSet.GetGUID(), onClick);
            }

            // Cursor.Position is in screen coordinates, so PointToClient converts it to the
            // form-relative point that Show expects here.
            Strip.Show(this, PointToClient(Cursor.Position));
        }
        /// <summary>
        /// Turns a clicked menu item back into a task: the item's Tag must be a TreeListItem whose
        /// Value is a non-empty GUID string. A missing item, a Tag of another type or an empty GUID
        /// gives null, which the callers treat as no choice.
        /// </summary>
        ProjectTaskSet GetSelectedContextMenuTask(ToolStripItem ToolStripItem)
        {
            if(ToolStripItem == null)
            {
                return null;
            }

            TreeListItem selitem = ToolStripItem.Tag as TreeListItem;
            if (selitem == null)
            {
                return null;
            }

            string selguid = selitem.Value as string;
            if (string.IsNullOrEmpty(selguid))
            {
                return null;
            }

            BaseDataSet bds = new BaseDataSet(Program.GlobalVars);
            return bds.GetProjectTaskSet(selguid, true);
        }
        private void ClickAddPredecessorContextMenuItem(object sender, EventArgs e)
        {
            ToolStripItem ToolStripItem = sender as ToolStripItem;

            ProjectTaskSet selecttask = GetSelectedContextMenuTask(ToolStripItem);
            if (selecttask == null) return;

            string sGUID = selecttask.GetGUID();
            // GUIDs are compared ignoring case, so picking this task itself is caught whatever the
            // letter case.
            if (string.Compare(sGUID, ProjectTaskSet.GetGUID(), true) == 0)
            {
                MessageBox.Show("Oops, you selected this task!" + "\r\n" + "\r\n" + "Please choose a different one.");
                return;
            }


            string ThisName = ProjectTaskSet.GetName();
            string OtherName = selecttask.GetName();

            // If the picked task passes this task's IsDeepSuccessor, the link is refused as
            // circular. If this task passes the picked task's IsDeepSuccessor, the link is refused
            // as a repeat. The first test is checked first, so its message wins when both hold.
            bool bIsDeepSuccessor = ProjectTaskSet.IsDeepSuccessor(sGUID);
            bool bIsDeepPredecessor = selecttask.IsDeepSuccessor(ProjectTaskSet.GetGUID());

            if (bIsDeepSuccessor)
            {
                MessageBox.Show(OtherName + " is a successor to this task." + "\r\n" + "\r\n" + "Adding this task would create a circular link.");
                return;
            }
            else if(bIsDeepPredecessor)
            {
                MessageBox.Show(OtherName + " is already a predecessor to this task." + "\r\n" + "\r\n" + "A predecessor can only be added once for a task. It cannot be added multiple times to the same task." + "\r\n" + "\r\n"
                                    +"You cannot add " + OtherName + " again as another predecessor to this task.");
                return;
            }

            // Add predecessor
            selecttask.LinkToSuccessor(ProjectTaskSet);

            // The link is stored from the picked task's side, the same side
            // PredecessorGrid_CellClick unlinks from.
            RebuildGrids();
        }
        /// <summary>
        /// Adds the picked task as a successor of ProjectTaskSet with the same self, repeat and
        /// loop checks as ClickAddPredecessorContextMenuItem, but with their meanings swapped. A
        /// picked task that already passes this task's IsDeepSuccessor is a repeat, and the reverse
        /// case would be a loop.
        /// </summary>
        private void ClickAddSuccessorContextMenuItem(object sender, EventArgs e)
        {
            ToolStripItem ToolStripItem = sender as ToolStripItem;

            ProjectTaskSet selecttask = GetSelectedContextMenuTask(ToolStripItem);
            if (selecttask == null) return;

            string sGUID = selecttask.GetGUID();
            if (string.Compare(sGUID, ProjectTaskSet.GetGUID(), true) == 0)
            {
                MessageBox.Show("Oops, you selected this task!" + "\r\n" + "\r\n" + "Please choose a different one.");
                return;
            }

            bool bIsDeepSuccessor = ProjectTaskSet.IsDeepSuccessor(sGUID);
            bool bIsDeepPredecessor = selecttask.IsDeepSuccessor(ProjectTaskSet.GetGUID());

            if (bIsDeepSuccessor)
            {
                MessageBox.Show(selecttask.GetName() + " is already a successor to this task." + "\r\n" + "\r\n" + "A successor can only be added once for a task. It cannot be added multiple times to the same task." + "\r\n" + "\r\n"
                                    + "You cannot add " + selecttask.GetName() + " again as another successor to this task.");
                return;
            }
            else if (bIsDeepPredecessor)
            {
                MessageBox.Show(selecttask.GetName() + " is a predecessor to this task." + "\r\n" + "\r\n" + "Adding this task would create a circular link.");
                return;
            }

            // Add successor
            ProjectTaskSet.LinkToSuccessor(selecttask);

            // Here ProjectTaskSet owns the new link, as SuccessorGrid_CellClick expects when
            // unlinking.
            RebuildGrids();
        }
        private void CloseButton_Click(object sender, EventArgs e)
        {
            Close();
        }
        private void ClearLinksButton_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Are you sure you wish to delete all links?\r\n\r\nThis cannot be undone!",
                                    "Delete links", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Both flags are true, so predecessor and successor links are cleared together.
                ProjectTaskSet.ClearAllLinks(true, true);
            }

            // The grids are rebuilt even when the user answers No.
            RebuildGrids();
        }
        private void FormTaskLinks_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape reaches this handler while a grid has focus because KeyPreview is set to true
            // in InitializeComponent.
            if(e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }

        private void PredecessorGrid_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
        }

        private void SuccessorGrid_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
        }

        /// <summary>
        /// Acts only when the Name cell of the last row changes and that cell is a combo box cell;
        /// its value may arrive as a plain string or as a TreeListItem, whose Value is read
        /// instead.
        /// </summary>
        private void PredecessorGrid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView dgv = (DataGridView)sender;

            if (e == null) return;
            if (e.RowIndex < 0 || e.RowIndex >= dgv.RowCount) return;
            if (e.ColumnIndex < 0) return;

            int nameColIndex = dgv.Columns["Name"].Index;

            bool bIsNamesColumn =
                e.ColumnIndex == nameColIndex;
            bool bIsPlaceholderRow = e.RowIndex == PredecessorGrid.RowCount - 1;
            DataGridViewRow row = dgv.Rows[e.RowIndex];

            if (bIsPlaceholderRow && bIsNamesColumn)
            {
                DataGridViewComboBoxCell cmb = row.Cells[nameColIndex] as DataGridViewComboBoxCell;
                if (cmb != null)
                {
                    if (cmb.Value is string)
                    {
                        string sID = (string)cmb.Value;
                    }
                    else if (cmb.Value is TreeListItem)
                    {
                        string sId = ((TreeListItem)cmb.Value).Value.ToString();
                    }
                }
            }
        }

        private void SuccessorGrid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
        }

        private void PredecessorGrid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            DataGridView dgv = (DataGridView)sender;
            // Committing on every dirty change makes CellValueChanged fire as soon as a combo box
            // selection changes, instead of waiting for the cell to lose focus.
            dgv.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        private void SuccessorGrid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            DataGridView dgv = (DataGridView)sender;
            // Same immediate commit for the outbound grid.
            dgv.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The designer's component container is disposed only on an explicit Dispose, not from
            // a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            NameLabel = new Label();
            pictureBox1 = new ConfigurableQualityPictureBox();
            label1 = new Label();
            label2 = new Label();
            pictureBox2 = new ConfigurableQualityPictureBox();
            CloseButton = new Button();
            label3 = new Label();
            label4 = new Label();
            label5 = new Label();
            label6 = new Label();
            ClearLinksButton = new Button();
            PredecessorGrid = new DataGridView();
            SuccessorGrid = new DataGridView();
            ((ISupportInitialize)pictureBox1).BeginInit();
            ((ISupportInitialize)pictureBox2).BeginInit();
            ((ISupportInitialize)PredecessorGrid).BeginInit();
            ((ISupportInitialize)SuccessorGrid).BeginInit();
            SuspendLayout();
            // 
            // NameLabel
            // 
            NameLabel.AutoSize = true;
            NameLabel.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Bold, GraphicsUnit.Point, 0);
            NameLabel.Location = new Point(13, 13);
            NameLabel.Name = "NameLabel";
            NameLabel.Size = new Size(267, 24);
            NameLabel.TabIndex = 0;
            NameLabel.Text = "<Task name and start date>";
            // 
            // pictureBox1
            // 
            pictureBox1.Location = new Point(17, 64);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(32, 32);
            pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBox1.TabIndex = 1;
            pictureBox1.TabStop = false;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label1.Location = new Point(66, 64);
            label1.Name = "label1";
            label1.Size = new Size(277, 20);
            label1.TabIndex = 2;
            label1.Text = "Inbound tasks (linked to this one)";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label2.Location = new Point(65, 244);
            label2.Name = "label2";
            label2.Size = new Size(310, 20);
            label2.TabIndex = 4;
            label2.Text = "Outbound tasks (linked from this one)";
            // 
            // pictureBox2
            // 
            pictureBox2.Location = new Point(16, 244);
            pictureBox2.Name = "pictureBox2";
            pictureBox2.Size = new Size(32, 32);
            pictureBox2.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBox2.TabIndex = 3;
            pictureBox2.TabStop = false;
            // 
            // CloseButton
            // 
            CloseButton.Location = new Point(339, 463);
            CloseButton.Name = "CloseButton";
            CloseButton.Size = new Size(157, 23);
            CloseButton.TabIndex = 5;
            CloseButton.Text = "Close";
            CloseButton.UseVisualStyleBackColor = true;
            CloseButton.Click += CloseButton_Click;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.ForeColor = Color.Gray;
            label3.Location = new Point(70, 88);
            label3.Name = "label3";
            label3.Size = new Size(242, 13);
            label3.TabIndex = 6;
            label3.Text = "These predecessors control the dates of this task.";
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.ForeColor = Color.Gray;
            label4.Location = new Point(70, 103);
            label4.Name = "label4";
            label4.Size = new Size(296, 13);
            label4.TabIndex = 7;
            label4.Text = "When these predecessors change, this task will also change.";
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.ForeColor = Color.Gray;
            label5.Location = new Point(69, 281);
            label5.Name = "label5";
            label5.Size = new Size(291, 13);
            label5.TabIndex = 9;
            label5.Text = "When this task changes, these successors will also change.";
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.ForeColor = Color.Gray;
            label6.Location = new Point(69, 266);
            label6.Name = "label6";
            label6.Size = new Size(237, 13);
            label6.TabIndex = 8;
            label6.Text = "This task controls the dates of these successors.";
            // 
            // ClearLinksButton
            // 
            ClearLinksButton.Location = new Point(12, 463);
            ClearLinksButton.Name = "ClearLinksButton";
            ClearLinksButton.Size = new Size(115, 23);
            ClearLinksButton.TabIndex = 10;
            ClearLinksButton.Text = "Clear All Links";
            ClearLinksButton.UseVisualStyleBackColor = true;
            ClearLinksButton.Click += ClearLinksButton_Click;
            // 
            // PredecessorGrid
            // 
            PredecessorGrid.AllowUserToAddRows = false;
            PredecessorGrid.AllowUserToDeleteRows = false;
            PredecessorGrid.AllowUserToResizeRows = false;
            PredecessorGrid.BackgroundColor = Color.White;
            PredecessorGrid.BorderStyle = BorderStyle.None;
            PredecessorGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            PredecessorGrid.EditMode = DataGridViewEditMode.EditOnEnter;
            PredecessorGrid.Location = new Point(73, 119);
            PredecessorGrid.MultiSelect = false;
            PredecessorGrid.Name = "PredecessorGrid";
            PredecessorGrid.RowHeadersVisible = false;
            PredecessorGrid.SelectionMode = DataGridViewSelectionMode.CellSelect;
            PredecessorGrid.Size = new Size(740, 100);
            PredecessorGrid.TabIndex = 11;
            PredecessorGrid.CellClick += PredecessorGrid_CellClick;
            PredecessorGrid.CellValueChanged += PredecessorGrid_CellValueChanged;
            PredecessorGrid.CurrentCellDirtyStateChanged += PredecessorGrid_CurrentCellDirtyStateChanged;
            PredecessorGrid.DataBindingComplete += PredecessorGrid_DataBindingComplete;
            // 
            // SuccessorGrid
            // 
            SuccessorGrid.AllowUserToAddRows = false;
            SuccessorGrid.AllowUserToDeleteRows = false;
            SuccessorGrid.AllowUserToResizeRows = false;
            SuccessorGrid.BackgroundColor = Color.White;
            SuccessorGrid.BorderStyle = BorderStyle.None;
            SuccessorGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            SuccessorGrid.EditMode = DataGridViewEditMode.EditOnEnter;
            SuccessorGrid.Location = new Point(73, 297);
            SuccessorGrid.MultiSelect = false;
            SuccessorGrid.Name = "SuccessorGrid";
            SuccessorGrid.RowHeadersVisible = false;
            SuccessorGrid.SelectionMode = DataGridViewSelectionMode.CellSelect;
            SuccessorGrid.Size = new Size(740, 100);
            SuccessorGrid.TabIndex = 12;
            SuccessorGrid.CellClick += SuccessorGrid_CellClick;
            SuccessorGrid.CellValueChanged += SuccessorGrid_CellValueChanged;
            SuccessorGrid.CurrentCellDirtyStateChanged += SuccessorGrid_CurrentCellDirtyStateChanged;
            SuccessorGrid.DataBindingComplete += SuccessorGrid_DataBindingComplete;
            // 
            // FormTaskLinks
            // 
            AcceptButton = CloseButton;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(834, 498);
            Controls.Add(SuccessorGrid);
            Controls.Add(PredecessorGrid);
            Controls.Add(ClearLinksButton);
            Controls.Add(label5);
            Controls.Add(label6);
            Controls.Add(label4);
            Controls.Add(label3);
            Controls.Add(CloseButton);
            Controls.Add(label2);
            Controls.Add(pictureBox2);
            Controls.Add(label1);
            Controls.Add(pictureBox1);
            Controls.Add(NameLabel);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormTaskLinks";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Task Links";
            Shown += FormTaskLinks_Shown;
            KeyDown += FormTaskLinks_KeyDown;
            ((ISupportInitialize)pictureBox1).EndInit();
            ((ISupportInitialize)pictureBox2).EndInit();
            ((ISupportInitialize)PredecessorGrid).EndInit();
            ((ISupportInitialize)SuccessorGrid).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }


        #endregion
    }
}
