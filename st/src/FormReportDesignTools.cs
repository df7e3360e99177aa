/*
 * Dockable tool window with four tabbed trees of report items (fields, variables, special items,
 * sections) that the user drags onto the report design view. RefreshTrees, also reached through
 * Rebuild, takes the report from the linked FormReportView on the UI thread and starts a
 * background worker. DoWork builds the four item lists from that report off the UI thread, and
 * RunWorkerCompleted then rebuilds each TreeView from its list back on the UI thread. The
 * bLoadingTreeState flag and the worker's IsBusy state keep a second refresh from starting while
 * one is running. A mouse-down on any tree starts a copy drag that carries the clicked node's Tag.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using rptdata;
using cysafen;

#endregion


namespace st
{
    public class FormReportDesignTools : BaseDockContent
    {


        /// <summary>
        /// Set at the start of DoWork and cleared only at the end of RunWorkerCompleted, so it
        /// covers the whole refresh, including the tree rebuild on the UI thread.
        /// </summary>
        private bool bLoadingTreeState;
        
        /// <summary>
        /// Source of the report to list; when it is null, a refresh empties every tree.
        /// </summary>
        public FormReportView FormReportView;



        /// <summary>
        /// Snapshot of FormReportView.RptReport taken in RefreshTrees before the worker starts, so
        /// DoWork reads it without touching the view form from the worker thread.
        /// </summary>
        private RptReport RptReport;



        /// <summary>
        /// Filled by DoWork on the worker thread and read by RunWorkerCompleted on the UI thread;
        /// DoWork replaces each list with the one the report builds, so every refresh works on new
        /// list objects.
        /// </summary>
        private List<cysafen.TreeListItem> FieldListItems = new List<cysafen.TreeListItem>();
        private List<cysafen.TreeListItem> VariableListItems = new List<cysafen.TreeListItem>();
        private List<cysafen.TreeListItem> SpecialListItems = new List<cysafen.TreeListItem>();
        private List<cysafen.TreeListItem> SectionListItems = new List<cysafen.TreeListItem>();


        /// <summary>
        /// Runs DoWork off the UI thread; its completed event is raised back on the UI thread that
        /// called RunWorkerAsync, which is where the TreeViews may be touched.
        /// </summary>
        private BackgroundWorker RefreshTreeBackgroundWorker = new BackgroundWorker();


        /// <summary>
        /// Handlers are attached once here, so each RunWorkerAsync call runs the same DoWork and
        /// completion pair.
        /// </summary>
        public FormReportDesignTools(Form1 Form)
        {
            this.Form1 = Form;
            InitializeComponent();

            RefreshTreeBackgroundWorker.WorkerReportsProgress = true;
            RefreshTreeBackgroundWorker.WorkerSupportsCancellation = true;
            RefreshTreeBackgroundWorker.DoWork += new DoWorkEventHandler(this.RefreshTreeBackgroundWorker_DoWork);
            RefreshTreeBackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(this.RefreshTreeBackgroundWorker_ProgressChanged);
            RefreshTreeBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.RefreshTreeBackgroundWorker_RunWorkerCompleted);
        }


        private void FormReportDesignTools_Load(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// A rebuild just reruns the asynchronous tree refresh.
        /// </summary>
        public override void Rebuild(bool bWaitCursor = false)
        {
            RefreshTrees();
        }


        /// <summary>
        /// Returns at once and the trees update later, when RunWorkerCompleted runs. A call made
        /// during a refresh is dropped, not queued, so a report change made in that window shows
        /// only after the next call.
        /// </summary>
        public void RefreshTrees()
        {
            // if we're in the middle of loading, don't start another load operation
            if (bLoadingTreeState || RefreshTreeBackgroundWorker.IsBusy) { return; }


            // Cleared first so that a missing view yields an empty refresh rather than the
            // previous report's items.
            RptReport = null;

            if (FormReportView != null)
            {
                RptReport = FormReportView.RptReport;
            }


            RefreshTreeBackgroundWorker.RunWorkerAsync();
        }

        private void RefreshTreeBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            bLoadingTreeState = true;


            FieldListItems.Clear();
            VariableListItems.Clear();
            SpecialListItems.Clear();
            SectionListItems.Clear();

            // With no report the lists stay empty, and the completed handler still runs and clears
            // all four trees.
            if (RptReport == null) { return; }

            FieldListItems = RptReport.BuildFieldListItems();
            VariableListItems = RptReport.BuildVariableListItems();
            SpecialListItems = RptReport.BuildSpecialListItems();
            SectionListItems = RptReport.BuildSectionListItems();
        }


        private void RefreshTreeBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }


        private void RefreshTreeBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // BeginUpdate and EndUpdate hold off repainting while a tree is cleared and refilled,
            // so each tree redraws once.
            FieldsTreeView.BeginUpdate();
            FieldsTreeView.Nodes.Clear();
            Globals.AddToTreeView(
                FieldsTreeView,
                FieldsTreeView.Nodes,
                FieldListItems,
                null
                );
            FieldsTreeView.EndUpdate();



            VariablesTreeView.BeginUpdate();
            VariablesTreeView.Nodes.Clear();
            Globals.AddToTreeView(
                VariablesTreeView,
                VariablesTreeView.Nodes,
                VariableListItems,
                null
                );
            VariablesTreeView.EndUpdate();


            SpecialTreeView.BeginUpdate();
            SpecialTreeView.Nodes.Clear();
            Globals.AddToTreeView(
                SpecialTreeView,
                SpecialTreeView.Nodes,
                SpecialListItems,
                null
                );
            SpecialTreeView.EndUpdate();


            SectionTreeView.BeginUpdate();
            SectionTreeView.Nodes.Clear();
            Globals.AddToTreeView(
                SectionTreeView,
                SectionTreeView.Nodes,
                SectionListItems,
                null
                );
            SectionTreeView.EndUpdate();


            // Reset last, so a refresh requested while the trees are still being filled is
            // ignored.
            bLoadingTreeState = false;
        }





        #region Drag and Drop events

        /// <summary>
        /// GetNodeAt takes the mouse position in the tree's own client coordinates, and a click on
        /// empty space starts no drag. The node is selected first so it shows as highlighted while
        /// being dragged.
        /// </summary>
        private void TreeView_MouseDown(object sender, MouseEventArgs e)
        {
            TreeView TreeView = (sender as TreeView);

            if (TreeView == null) { return; }

            TreeNode TreeNode = TreeView.GetNodeAt(e.X, e.Y);

            if (TreeNode == null) { return; }

            TreeView.SelectedNode = TreeNode;

            if (TreeNode != null)
            {
                // DoDragDrop blocks until the drop ends; drop targets receive the node's Tag as
                // the data, offered only as a copy.
                TreeView.DoDragDrop(TreeNode.Tag, DragDropEffects.Copy);
            }
        }
        #endregion



        #region Component Designer generated code
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage FieldsTabPage;
        private System.Windows.Forms.TabPage VariablesTabPage;
        private System.Windows.Forms.TabPage SpecialTabPage;
        private System.Windows.Forms.TabPage SectionTabPage;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TreeView FieldsTreeView;
        private System.Windows.Forms.TreeView VariablesTreeView;
        private System.Windows.Forms.TreeView SpecialTreeView;
        private System.Windows.Forms.TreeView SectionTreeView;

        
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        
        /// <summary>
        /// All four trees share TreeView_MouseDown, which finds the clicked tree from its sender
        /// argument.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.FieldsTabPage = new System.Windows.Forms.TabPage();
            this.FieldsTreeView = new System.Windows.Forms.TreeView();
            this.VariablesTabPage = new System.Windows.Forms.TabPage();
            this.VariablesTreeView = new System.Windows.Forms.TreeView();
            this.SpecialTabPage = new System.Windows.Forms.TabPage();
            this.SpecialTreeView = new System.Windows.Forms.TreeView();
            this.SectionTabPage = new System.Windows.Forms.TabPage();
            this.SectionTreeView = new System.Windows.Forms.TreeView();
            this.label1 = new System.Windows.Forms.Label();
            this.tabControl1.SuspendLayout();
            this.FieldsTabPage.SuspendLayout();
            this.VariablesTabPage.SuspendLayout();
            this.SpecialTabPage.SuspendLayout();
            this.SectionTabPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.FieldsTabPage);
            this.tabControl1.Controls.Add(this.VariablesTabPage);
            this.tabControl1.Controls.Add(this.SpecialTabPage);
            this.tabControl1.Controls.Add(this.SectionTabPage);
            this.tabControl1.Location = new System.Drawing.Point(2, 36);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(336, 606);
            this.tabControl1.TabIndex = 0;
            // 
            // FieldsTabPage
            // 
            this.FieldsTabPage.Controls.Add(this.FieldsTreeView);
            this.FieldsTabPage.Location = new System.Drawing.Point(4, 22);
            this.FieldsTabPage.Name = "FieldsTabPage";
            this.FieldsTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.FieldsTabPage.Size = new System.Drawing.Size(328, 580);
            this.FieldsTabPage.TabIndex = 0;
            this.FieldsTabPage.Text = "Fields";
            this.FieldsTabPage.UseVisualStyleBackColor = true;
            // 
            // FieldsTreeView
            // 
            this.FieldsTreeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.FieldsTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.FieldsTreeView.Location = new System.Drawing.Point(3, 3);
            this.FieldsTreeView.Name = "FieldsTreeView";
            this.FieldsTreeView.Size = new System.Drawing.Size(322, 574);
            this.FieldsTreeView.TabIndex = 0;
            this.FieldsTreeView.MouseDown += TreeView_MouseDown;
            // 
            // VariablesTabPage
            // 
            this.VariablesTabPage.Controls.Add(this.VariablesTreeView);
            this.VariablesTabPage.Location = new System.Drawing.Point(4, 22);
            this.VariablesTabPage.Name = "VariablesTabPage";
            this.VariablesTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.VariablesTabPage.Size = new System.Drawing.Size(328, 580);
            this.VariablesTabPage.TabIndex = 1;
            this.VariablesTabPage.Text = "Variables";
            this.VariablesTabPage.UseVisualStyleBackColor = true;
            // 
            // VariablesTreeView
            // 
            this.VariablesTreeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.VariablesTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.VariablesTreeView.Location = new System.Drawing.Point(3, 3);
            this.VariablesTreeView.Name = "VariablesTreeView";
            this.VariablesTreeView.Size = new System.Drawing.Size(322, 574);
            this.VariablesTreeView.TabIndex = 0;
            this.VariablesTreeView.MouseDown += TreeView_MouseDown;
            // 
            // SpecialTabPage
            // 
            this.SpecialTabPage.Controls.Add(this.SpecialTreeView);
            this.SpecialTabPage.Location = new System.Drawing.Point(4, 22);
            this.SpecialTabPage.Name = "SpecialTabPage";
            this.SpecialTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.SpecialTabPage.Size = new System.Drawing.Size(328, 580);
            this.SpecialTabPage.TabIndex = 2;
            this.SpecialTabPage.Text = "Special";
            this.SpecialTabPage.UseVisualStyleBackColor = true;
            // 
            // SpecialTreeView
            // 
            this.SpecialTreeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.SpecialTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SpecialTreeView.Location = new System.Drawing.Point(3, 3);
            this.SpecialTreeView.Name = "SpecialTreeView";
            this.SpecialTreeView.Size = new System.Drawing.Size(322, 574);
            this.SpecialTreeView.TabIndex = 0;
            this.SpecialTreeView.MouseDown += TreeView_MouseDown;
            // 
            // SectionTabPage
            // 
            this.SectionTabPage.Controls.Add(this.SectionTreeView);
            this.SectionTabPage.Location = new System.Drawing.Point(4, 22);
            this.SectionTabPage.Name = "SectionTabPage";
            this.SectionTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.SectionTabPage.Size = new System.Drawing.Size(328, 580);
            this.SectionTabPage.TabIndex = 2;
            this.SectionTabPage.Text = "Sections";
            this.SectionTabPage.UseVisualStyleBackColor = true;
            // 
            // SectionTreeView
            // 
            this.SectionTreeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.SectionTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SectionTreeView.Location = new System.Drawing.Point(3, 3);
            this.SectionTreeView.Name = "SectionTreeView";
            this.SectionTreeView.Size = new System.Drawing.Size(322, 574);
            this.SectionTreeView.TabIndex = 0;
            this.SectionTreeView.MouseDown += TreeView_MouseDown;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.label1.Location = new System.Drawing.Point(3, 5);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(238, 20);
            this.label1.TabIndex = 1;
            this.label1.Text = "Drag items to report Design view";
            // 
            // FormReportDesignTools
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(336, 642);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tabControl1);
            this.Name = "FormReportDesignTools";
            this.Text = "Report Design";
            this.Load += new System.EventHandler(this.FormReportDesignTools_Load);
            this.tabControl1.ResumeLayout(false);
            this.FieldsTabPage.ResumeLayout(false);
            this.VariablesTabPage.ResumeLayout(false);
            this.SpecialTabPage.ResumeLayout(false);
            this.SectionTabPage.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
