/*
 * Shows and edits which users are assigned to a project task, with what percentage and hours, as
 * the drop-down of a property editor. The caller sets ProjectTaskSet and TaskPercAssignProperty,
 * then calls Rebuild. Rebuild reads the task's assignment strings, fills a details list with one
 * row per assigned user plus a trailing add row, and reselects a remembered GUID. Removing via the
 * action column, adding through a context menu or by typing a name on the add row, and editing a
 * Percent or Hours cell in a floating text box all write to ProjectTaskSet and then call Rebuild,
 * so the list is redrawn from the task's data rather than edited in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using cysafen;

namespace st
{
    public class TaskPercAssignUserControl : UserControl
    {
        /// <summary>
        /// All reads and changes of assignments go through this task. Rebuild does nothing while
        /// this or TaskPercAssignProperty is null, so both must be set first.
        /// </summary>
        public ProjectTaskSet ProjectTaskSet = null;
        public TaskPercAssignProperty TaskPercAssignProperty = null;
        /// <summary>
        /// Set by Rebuild from TaskPercAssignProperty.Text; TaskPercAssignEditor returns it as the
        /// edited value once the drop-down closes.
        /// </summary>
        public string sValue = "";
        /// <summary>
        /// GUID of the row to select at the end of Rebuild, matched case-insensitively against the
        /// hidden GUID column. It is set after an add or a cell commit and is not reset, so later
        /// rebuilds keep reselecting that row until another GUID is stored.
        /// </summary>
        public string sSelectGuidAfterRebuild = "";

        /// <summary>
        /// Created on the first Rebuild only, so the button column and its Click handler are
        /// attached once even though Rebuild runs on every resize.
        /// </summary>
        private ListViewExtender extender = null;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label TaskNameLabel;
        private System.Windows.Forms.ListView listView1;

        /// <summary>
        /// Floating editor for Percent and Hours cells. It is a child of this control, not of the
        /// list, so its position adds the list's offset. While it is open, sEditItemId holds the
        /// row's GUID and sEditColumnKey holds PERC or HOUR; with either empty, nothing is
        /// committed.
        /// </summary>
        private TextBox TxtEdit = new TextBox();
        string sEditItemId = "";
        string sEditColumnKey = "";

        /// <summary>
        /// Text of the trailing add row, chosen by whether any user row was added. AfterLabelEdit
        /// compares against both so an unchanged label is not looked up as a user name.
        /// </summary>
        string ASSIGNANOTHERUSER = "Assign another user";
        string ASSIGNAUSER = "Assign a user";

        public TaskPercAssignUserControl()
        {
            InitializeComponent();

            TxtEdit.Visible = false;
            TxtEdit.AcceptsReturn = true;
            TxtEdit.PreviewKeyDown += new PreviewKeyDownEventHandler(TxtEdit_PreviewKeyDown);
            TxtEdit.KeyDown += new KeyEventHandler(TxtEdit_KeyDown);
            TxtEdit.Leave += new EventHandler(TxtEdit_Leave);
            this.Controls.Add(TxtEdit);

            // Column widths are fractions of Width, so each resize rebuilds the list to recompute
            // them.
            this.SizeChanged += TaskPercAssignUserControl_SizeChanged;
        }

        void TaskPercAssignUserControl_SizeChanged(object sender, EventArgs e)
        {
            Rebuild();
        }

        public void Rebuild()
        {
            if (ProjectTaskSet == null) { return; }
            if (TaskPercAssignProperty == null) { return; }

            // These early returns all come before the list is cleared, so without a task, property
            // or global user set the old rows stay on screen.
            UserSet UserSet = ProjectTaskSet.GetGlobalUserSet(true);
            if (UserSet == null) { return; }

            sValue = TaskPercAssignProperty.Text;

            string sTaskName = ProjectTaskSet.GetName();

            // A task named Design with duration 8 shows as "Design (8h)".
            TaskNameLabel.Text = sTaskName + " (" + ProjectTaskSet.GetDuration().ToString() + "h)";

            // Both strings describe the same assignments. The percent string is converted to
            // id:percent pairs in sUserIds, and the hours string is parsed into parallel name and
            // hours lists that are matched later by user name.
            string sAssignedUserPercentAsString = ProjectTaskSet.GetAssignedUserPercentAsString();
            string sAssignedUserHoursAsString = ProjectTaskSet.GetAssignedUserHoursAsString();

            string sResourceNames = "";
            string sUserIds = "";
            UserSet.ConvertResourceNamesToUserIds(sAssignedUserPercentAsString, ref sResourceNames, ref sUserIds);
            List<string> ParsedUserHours_Names = new List<string>();
            List<double> ParsedUserHours_Hours = new List<double>();
            cysafen.Globals.ParseCommaBracketString(sAssignedUserHoursAsString, out ParsedUserHours_Names, out ParsedUserHours_Hours);

            listView1.Items.Clear();
            listView1.View = View.Details;
            listView1.LabelEdit = true;

            ImageList myImageList = new ImageList();
            myImageList.Images.Add(new Bitmap(cysafen.Images.GetImageStatic(cysafen.Images.RECORD_USER_ENABLED)));
            listView1.SmallImageList = myImageList;
            listView1.FullRowSelect = true;
            // Removing before adding keeps one subscription of each handler however often Rebuild
            // runs; removing a handler that is not attached has no effect.
            listView1.SelectedIndexChanged -= ListView1_SelectedIndexChanged;
            listView1.SelectedIndexChanged += ListView1_SelectedIndexChanged;
            listView1.AfterLabelEdit -= ListView1_AfterLabelEdit;
            listView1.AfterLabelEdit += ListView1_AfterLabelEdit;
            listView1.MouseUp -= ListView1_MouseUp;
            listView1.MouseUp += new MouseEventHandler(ListView1_MouseUp);

            if (extender == null)
            {
                extender = new ListViewExtender(listView1);

                ListViewButtonColumn buttonActionColumn = new ListViewButtonColumn(4);
                buttonActionColumn.Click += new EventHandler<ListViewColumnMouseEventArgs>(ButtonAction_Click);
                buttonActionColumn.FixedWidth = false;
                extender.AddColumn(buttonActionColumn);
            }

            listView1.Columns.Clear();
            // With Width 400 the columns get 216, 0, 80, 80 and 20 pixels. The GUID column is
            // zero-wide but still present, because SubItems[1] is the row key read by the click,
            // edit and selection code.
            listView1.Columns.Add("USER", "User", (int)(Width * 0.54));
            listView1.Columns.Add("GUID", "GUID", Width * 0);
            listView1.Columns.Add("PERC", "Percent", (int)(Width * 0.2));
            listView1.Columns.Add("HOUR", "Hours", (int)(Width * 0.2));
            listView1.Columns.Add("ACTION", "", (int)(Width * 0.05));

            bool bUsersExist = false;
            string[] UserParts = sUserIds.Split(',');
            // Each part is one assignment written as id:percent, so "<id>:50" gives key <id> and
            // percent text 50; a part without a colon gets an empty percent. Parts whose id has no
            // UserSet are skipped and get no row.
            foreach (string sPart in UserParts)
            {
                if (string.IsNullOrEmpty(sPart)) { continue; }
                string[] sKeyAndValue = sPart.Split(':');
                if (sKeyAndValue.Length == 0) { continue; }
                string sKey = sKeyAndValue[0];
                string value = (sKeyAndValue.Length > 1) ? sKeyAndValue[1] : "";
                double fPercValue = cysafen.Globals.StringToDouble(value);
                UserSet ThisUserSet = ProjectTaskSet.GetUserSet(sKey, false);
                if (ThisUserSet == null) { continue; }
                string sUserName = ThisUserSet.GetName();
                string sHoursValue = "0";
                // Hours are matched by the user's display name, not by id; a user missing from the
                // hours string shows 0.
                int idx = ParsedUserHours_Names.IndexOf(sUserName);
                if (idx >= 0) { sHoursValue = ParsedUserHours_Hours[idx].ToString(); }

                ListViewItem NewItem = listView1.Items.Add(sUserName);
                NewItem.Tag = sPart;
                NewItem.ImageIndex = 0;
                // Subitems follow the column order: GUID, Percent, Hours, then the action text
                // that ButtonAction_Click dispatches on.
                NewItem.SubItems.Add(sKey);
                NewItem.SubItems.Add(value);
                NewItem.SubItems.Add(sHoursValue);
                NewItem.SubItems.Add("Remove...");

                bUsersExist = true;
            }

            // The trailing row is told apart from user rows by its empty GUID subitem, and its
            // action cell reads Add... instead of Remove...
            ListViewItem AddItem = listView1.Items.Add(bUsersExist ? ASSIGNANOTHERUSER : ASSIGNAUSER);

            AddItem.SubItems.Add("");
            AddItem.SubItems.Add("");
            AddItem.SubItems.Add("");
            AddItem.SubItems.Add("Add...");

            if (listView1.Items.Count > 0)
            {
                listView1.Items[0].Selected = true; //Always select the first one in the list at a minimum
            }

            //Find the GUID indicated and selct it, if specified
            SelectRowByGuid(sSelectGuidAfterRebuild);
        }

        /// <summary>
        /// Called through the extender's button column; the clicked cell's text picks the action.
        /// Add... opens the user and group menu, and Remove... drops the row's GUID from the task
        /// and rebuilds. When the switch completes, SelectRow(0) replaces any selection Rebuild
        /// restored.
        /// </summary>
        private void ButtonAction_Click(object sender, ListViewColumnMouseEventArgs e)
        {
            if (e == null || e.SubItem == null || string.IsNullOrEmpty(e.SubItem.Text)) { return; }
            if (ProjectTaskSet == null) { return; }

            string sUserGuid = "";
            string sUserName = e.Item.Text;
            if (e.Item != null && e.Item.Index >= 0)
            {
                int iListItemIndex = e.Item.Index;
                // SubItems[1] is the hidden GUID column; it is empty on the add row.
                sUserGuid = e.Item.SubItems[1].Text;
            }

            switch (e.SubItem.Text)
            {
                case "Add...":
                    ShowAddUsersMenu();
                    break;
                case "Remove...":
                    //Remove a resource from being assigned to the task

                    if (string.IsNullOrEmpty(sUserGuid)) { return; }

                    ProjectTaskSet.RemoveAssignedUserPercent(sUserGuid);

                    Rebuild();
                    break;
            }

            SelectRow(0);
        }


        private void ListView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listView1.SelectedItems == null || listView1.SelectedItems.Count == 0) { return; }
            ListViewItem SelectedItem = listView1.SelectedItems[0];
            if (SelectedItem == null) { return; }
            int idx = SelectedItem.Index;
        }

        /// <summary>
        /// Handles in-place renaming of a row label. Once a non-empty label passes the checks, the
        /// edit is canceled so the typed text never stays in the list. The text is used only on the
        /// add row (empty GUID), as a user name to look up and assign; user rows just drop the
        /// edit.
        /// </summary>
        private void ListView1_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            if (e == null) { return; }
            if (e.Item < 0 || e.Item >= listView1.Items.Count) { return; }
            ListViewItem SelectedItem = listView1.Items[e.Item];
            if (SelectedItem == null) { return; }
            if (string.IsNullOrEmpty(e.Label)) { return; }

            if (ProjectTaskSet == null) { return; }
            UserSet UserSet = ProjectTaskSet.GetGlobalUserSet(true);
            if (UserSet == null) { return; }

            int index = e.Item;
            string sNewName = e.Label;
            string sGuidValue = SelectedItem.SubItems[1].Text;

            e.CancelEdit = true;
            if (string.IsNullOrEmpty(sGuidValue))
            { //Not a GUID value, so we are dealing with a new name
                if (sNewName != ASSIGNANOTHERUSER && sNewName != ASSIGNAUSER)
                {
                    // A name matching a user assigns that user at 0 percent and rebuilds; any
                    // other name shows a message that closes itself after 3000 ms.
                    string sUserId = UserSet.FindUserGuidByName(sNewName, true);
                    if (string.IsNullOrEmpty(sUserId) == false)
                    {
                        AddUserAssignmentByUserId(sUserId);

                        return;
                    }

                    AutoClosingMessageBox.Show("Click the Plus button for a list of users", null, 3000);
                }
            }
        }

        /// <summary>
        /// Clears every selection, then selects idxRow if it is in range; an out-of-range index
        /// leaves nothing selected.
        /// </summary>
        private void SelectRow(int idxRow)
        {
            foreach (var item in listView1.Items)
            {
                ((ListViewItem)item).Selected = false;
            }

            if (idxRow >= 0 && idxRow < listView1.Items.Count)
            {
                listView1.Items[idxRow].Selected = true; //Always select the first one in the list at a minimum
            }
        }

        /// <summary>
        /// An empty id keeps the current selection. Otherwise all rows are deselected and the first
        /// row whose GUID column matches, ignoring case, is selected, so an id with no row leaves
        /// nothing selected.
        /// </summary>
        private void SelectRowByGuid(string sFindId)
        {
            if (string.IsNullOrEmpty(sFindId)) { return; }
            foreach (var item in listView1.Items)
            {
                ((ListViewItem)item).Selected = false;
            }

            foreach (ListViewItem lvi in listView1.Items)
            {
                if (string.Compare(lvi.SubItems[1].Text, sFindId, true) == 0)
                {
                    lvi.Selected = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Opens the floating editor over a clicked Percent or Hours cell. The clicked subitem is
        /// found by reference among the row's subitems to get its column index, and that column's
        /// Name decides whether editing goes ahead. Other columns return with sEditItemId already
        /// set but sEditColumnKey empty.
        /// </summary>
        private void ListView1_MouseUp(object sender, MouseEventArgs e)
        {
            ListViewHitTestInfo LvHittest = listView1.HitTest(e.X, e.Y);
            ListViewItem.ListViewSubItem subitem = LvHittest.SubItem;
            if (subitem == null) { return; }
            sEditItemId = LvHittest.Item.SubItems[1].Text;
            sEditColumnKey = "";

            int subItemIndex = -1;
            for (int iDex = 0; iDex < LvHittest.Item.SubItems.Count; iDex++)
            {
                if (subitem == LvHittest.Item.SubItems[iDex])
                {
                    subItemIndex = iDex;
                    break;
                }
            }

            ColumnHeader CH = listView1.Columns[subItemIndex];
            if (CH == null || (CH.Name != "PERC" && CH.Name != "HOUR")) { return; }

            // Offset for the list's own border: 0 with None (as the designer sets it), 1 with
            // FixedSingle, 2 with Fixed3D.
            int fBorder = 0;
            switch (this.listView1.BorderStyle)
            {
                case BorderStyle.FixedSingle:
                    fBorder = 1;
                    break;
                case BorderStyle.Fixed3D:
                    fBorder = 2;
                    break;
            }

            int NewWidth = subitem.Bounds.Width;
            int NewHeight = subitem.Bounds.Height;
            // Subitem bounds are relative to the list, so the list's Left and Top are added. With
            // the list at (0, 50) and no border, a cell at (216, 17) puts the box at (216, 67).
            int myleft = fBorder + listView1.Left + LvHittest.SubItem.Bounds.Left;
            int mytop = listView1.Top + LvHittest.SubItem.Bounds.Top;
            // The first subitem's bounds span the whole row, so its width is taken from the first
            // column instead.
            if (LvHittest.SubItem == LvHittest.Item.SubItems[0])
            {
                NewWidth = listView1.Columns[0].Width;
            }

            // Set only after the column check passes, so a click on any other column leaves it
            // empty and Enter commits nothing.
            sEditColumnKey = CH.Name;

            TxtEdit.Location = new System.Drawing.Point(myleft, mytop);
            TxtEdit.Size = new System.Drawing.Size(NewWidth, NewHeight);
            TxtEdit.Visible = true;
            TxtEdit.BringToFront();
            // Starts with the cell's current text, fully selected so typing replaces it.
            TxtEdit.Text = LvHittest.SubItem.Text;
            TxtEdit.Select();
            TxtEdit.SelectAll();
        }

        /// <summary>
        /// Clears both keys along with hiding, so a later Enter cannot commit to the previous cell.
        /// </summary>
        private void HideTextEditor()
        {
            sEditItemId = "";
            sEditColumnKey = "";
            TxtEdit.Visible = false;
            TxtEdit.Text = "";
        }
        /// <summary>
        /// Leaving the box discards any uncommitted text.
        /// </summary>
        private void TxtEdit_Leave(object sender, EventArgs e)
        {
            //Keep this
            HideTextEditor();
        }
        /// <summary>
        /// Enter, Return and Tab commit the typed number to the task through the method for the
        /// open column. They then remember the row's GUID and rebuild, so the row reappears
        /// selected with its new values. A value that parses below zero is not stored, and the
        /// editor is hidden either way.
        /// </summary>
        private void TxtEdit_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Enter || e.KeyCode == Keys.Tab)
            {
                if (string.IsNullOrEmpty(sEditItemId) == false && string.IsNullOrEmpty(sEditColumnKey) == false)
                {
                    double fValue = Globals.StringToDouble(TxtEdit.Text);
                    if (fValue >= 0)
                    {
                        //sValue now must add or change the resource
                        if (sEditColumnKey == "PERC")
                        {
                            // For example, 25 typed in a Percent cell arrives here as that row's
                            // GUID and 25.
                            ProjectTaskSet.ChangeAssignedUserPercent(sEditItemId, fValue);
                        }
                        else if (sEditColumnKey == "HOUR")
                        {
                            ProjectTaskSet.ChangeAssignedUserHours(sEditItemId, fValue);
                        }

                        sSelectGuidAfterRebuild = sEditItemId;

                        Rebuild();
                    }
                }
                // Runs after Rebuild has redrawn the list, and also clears the edit keys.
                HideTextEditor();

                //Stops the bing sound
                e.IsInputKey = true;
            }
        }
        /// <summary>
        /// PreviewKeyDown marks these keys as input; here their key press is suppressed as well.
        /// </summary>
        private void TxtEdit_KeyDown(object sender, KeyEventArgs e)
        {
            //Stops the bing sound
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Enter || e.KeyCode == Keys.Tab)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Builds a two-entry context menu, Assign a user and Assign a group, whose children are
        /// the user and workgroup choices. It shows the menu at the mouse position converted to
        /// this control's coordinates, and clicks go to ClickAddUserContextMenuItem.
        /// </summary>
        private void ShowAddUsersMenu()
        {
            //Add a resource to be assigned

            UserSet UserSet = ProjectTaskSet.GetGlobalUserSet(true);
            if (UserSet == null) { return; }

            List<TreeListItem> ListOfTreeRootChoices = UserSet.GetPropertyComboBoxListChoices("", false, false).Cast<TreeListItem>().ToList();
            // When the first returned entry has children, the list is replaced by those children,
            // lifting that level out of the menu.
            if (ListOfTreeRootChoices != null && ListOfTreeRootChoices.Count > 0 && ListOfTreeRootChoices[0].ChildItems != null && ListOfTreeRootChoices[0].ChildItems.Count > 0)
            {
                ListOfTreeRootChoices = ListOfTreeRootChoices[0].ChildItems;
            }
            List<TreeListItem> ListOfTreeRootChoicesGroups = UserSet.GetWorkgroupComboBoxListChoices().Cast<TreeListItem>().ToList();
            if (ListOfTreeRootChoicesGroups != null && ListOfTreeRootChoicesGroups.Count > 0 && ListOfTreeRootChoicesGroups[0].ChildItems != null && ListOfTreeRootChoicesGroups[0].ChildItems.Count > 0)
            {
                ListOfTreeRootChoicesGroups = ListOfTreeRootChoicesGroups[0].ChildItems;
            }
            TreeListItem sAddUser = new TreeListItem();
            TreeListItem sAddWorkgroup = new TreeListItem();
            sAddUser.Text = "Assign a user";
            sAddWorkgroup.Text = "Assign a group";
            sAddUser.ChildItems = ListOfTreeRootChoices;
            sAddWorkgroup.ChildItems = ListOfTreeRootChoicesGroups;
            Globals.BuildContextMenuStrip(new List<TreeListItem>() { sAddUser, sAddWorkgroup }, ClickAddUserContextMenuItem).Show(this, this.PointToClient(Cursor.Position));

            return;
        }

        /// <summary>
        /// Adds one menu entry tagged with its TreeListItem and indented by the item's IndentPixels
        /// as a left margin.
        /// </summary>
        private void AddContextMenuItem(ToolStripItemCollection Items, TreeListItem Item, EventHandler onClick)
        {
            ToolStripItem newMenuItem = Items.Add(Item.Text, Item.Image, onClick);
            newMenuItem.Tag = Item;
            newMenuItem.Margin = new Padding(Item.IndentPixels, 0, 0, 0);
        }
        /// <summary>
        /// The tag may be a plain id string or a TreeListItem, whose Value string is used instead;
        /// a missing or empty id gives null.
        /// </summary>
        private UserSet GetSelectedContextMenuUserSet(ToolStripItem ToolStripItem)
        {
            if (ToolStripItem == null) { return null; }

            string sContextMenuValue = (ToolStripItem.Tag as string);
            TreeListItem ThisItem = (ToolStripItem.Tag as TreeListItem);
            if (ThisItem != null)
            {
                sContextMenuValue = (ThisItem.Value as string);
            }
            if (string.IsNullOrEmpty(sContextMenuValue)) { return null; }

            return ProjectTaskSet.GetUserSet(sContextMenuValue, true);
        }
        private void ClickAddUserContextMenuItem(object sender, EventArgs e)
        {
            ToolStripItem ToolStripItem = (sender as ToolStripItem);

            UserSet UserSet = GetSelectedContextMenuUserSet(ToolStripItem);
            if (UserSet == null) { return; }

            // The assignment uses the GUID of the resolved UserSet, not the menu id itself.
            string sAddUserId = UserSet.GetGUID();

            AddUserAssignmentByUserId(sAddUserId);
        }
        /// <summary>
        /// Adds a user at 0 percent unless the id is empty or already assigned. The duplicate check
        /// is a substring search in the converted id:percent list, and a hit shows a message and
        /// selects the existing row instead. A new assignment stores the id for reselection and
        /// rebuilds.
        /// </summary>
        private void AddUserAssignmentByUserId(string sAddUserId)
        {
            UserSet UserSet = ProjectTaskSet.GetGlobalUserSet(true);
            if (UserSet == null) { return; }

            if (string.IsNullOrEmpty(sAddUserId))
            {
                AutoClosingMessageBox.Show("Please choose a user from the list!", null, 3000);
                return;
            }

            string sUserPerc = ProjectTaskSet.GetAssignedUserPercentAsString();
            // A null assignment string is treated as no assignments.
            if (sUserPerc == null) { sUserPerc = ""; }

            string sResourceName = "";
            string sUserIds = "";
            ProjectTaskSet.GetGlobalUserSet(true).ConvertResourceNamesToUserIds(sUserPerc, ref sResourceName, ref sUserIds);

            //Check for duplicate
            if (sUserIds.IndexOf(sAddUserId) >= 0)
            {
                AutoClosingMessageBox.Show("The user is already assigned!", null, 3000);
                SelectRowByGuid(sAddUserId);
                return;
            }

            ProjectTaskSet.AddAssignedUserPercent(sAddUserId, 0);

            sSelectGuidAfterRebuild = sAddUserId;

            Rebuild();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only when disposing is true, that is, from Dispose() rather
            // than from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.TaskNameLabel = new System.Windows.Forms.Label();
            this.listView1 = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(-3, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(197, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Assign employees to task by percentage";
            // 
            // TaskNameLabel
            // 
            this.TaskNameLabel.AutoSize = true;
            this.TaskNameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TaskNameLabel.Location = new System.Drawing.Point(-3, 0);
            this.TaskNameLabel.Name = "TaskNameLabel";
            this.TaskNameLabel.Size = new System.Drawing.Size(101, 18);
            this.TaskNameLabel.TabIndex = 1;
            this.TaskNameLabel.Text = "[Task name]";
            // 
            // listView1
            // 
            this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.listView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listView1.HideSelection = false;
            this.listView1.Location = new System.Drawing.Point(0, 50);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(501, 373);
            this.listView1.TabIndex = 2;
            this.listView1.UseCompatibleStateImageBehavior = false;
            // 
            // TaskPercAssignUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.TaskNameLabel);
            this.Controls.Add(this.label1);
            this.Name = "TaskPercAssignUserControl";
            this.Size = new System.Drawing.Size(504, 426);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
