using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using cysafen;

namespace st
{
    public class ProjectSelectionUserControl : UserControl
    {
        public System.Windows.Forms.Design.IWindowsFormsEditorService editorService;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.Label TitleLabel;
        public string sTitle = "Select projects";
        public string sProjectNames = "";
        public string sProjectIds = "";

        private bool bFirstBuild = true;

        public ProjectSelectionUserControl()
        {
            InitializeComponent();
        }

        public void Rebuild()
        {
            TitleLabel.Text = sTitle;

            treeView1.Nodes.Clear();

            BaseDataSet ProjectSet = new ProjectSet(Program.GlobalVars);
            ProjectSet.sDbOrderBy = "[Projects].[Name]";
            ProjectSet.QueryActive();



            List<TreeListItem> ListOfTreeRootChoices = ProjectSet.BuildArrayListByFolder(null);
            Globals.AddToTreeView(treeView1, treeView1.Nodes, ListOfTreeRootChoices, null);

            CheckUsernames();

            if (bFirstBuild) { treeView1.ExpandAll(); }
            bFirstBuild = false;
        }
        private void CheckUsernames()
        {
            string[] sNames = sProjectNames.Split(',');
            foreach (string sName in sNames)
            {
                List<TreeNode> NodeReferenceList = new List<TreeNode>();
                Globals.GetNodesByText(treeView1.Nodes, sName, NodeReferenceList);
                if (NodeReferenceList.Count > 0)
                {
                    NodeReferenceList[0].Checked = true;
                }
            }
        }
        private void CollectCheckedUsernames()
        {
            sProjectNames = Globals.GetCheckedNames(treeView1);
            sProjectIds = Globals.GetCheckedValues(treeView1);
        }

        private void treeView1_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (e.Action != TreeViewAction.Unknown) { CollectCheckedUsernames(); }
        }

        private void treeView1_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e == null || e.Node == null || e.Node.Name == null) { return; }
            if (e.Node.TreeView.HitTest(e.Location).Location == TreeViewHitTestLocations.PlusMinus) { return; }
            if (e.Node.TreeView.HitTest(e.Location).Location == TreeViewHitTestLocations.StateImage) { return; }

            switch (e.Button)
            {
                case System.Windows.Forms.MouseButtons.Left:
                    CollectCheckedUsernames();
                    if (editorService != null)
                    {
                        editorService.CloseDropDown();
                    }
                    break;
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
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
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.TitleLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // treeView1
            // 
            this.treeView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.treeView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.treeView1.CheckBoxes = true;
            this.treeView1.LabelEdit = true;
            this.treeView1.Location = new System.Drawing.Point(0, 23);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(384, 243);
            this.treeView1.TabIndex = 3;
            this.treeView1.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterCheck);
            this.treeView1.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView1_NodeMouseClick);
            // 
            // TitleLabel
            // 
            this.TitleLabel.AutoSize = true;
            this.TitleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TitleLabel.Location = new System.Drawing.Point(-4, 0);
            this.TitleLabel.Name = "TitleLabel";
            this.TitleLabel.Size = new System.Drawing.Size(129, 20);
            this.TitleLabel.TabIndex = 2;
            this.TitleLabel.Text = "Select projects";
            // 
            // ProjectSelectionUserControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.treeView1);
            this.Controls.Add(this.TitleLabel);
            this.Name = "ProjectSelectionUserControl";
            this.Size = new System.Drawing.Size(387, 269);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
