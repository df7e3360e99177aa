/*
 * Lets the user edit one project task in a filtered property grid. The caller sets sProjectTaskId
 * before showing the form. When the form is shown it loads that task, turns the three date
 * properties on or off according to the task's own Enable methods, and binds the task to the grid.
 * Any property edit sets bChanged so the caller can tell that something was altered.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms;
using cysafen;

namespace ra
{
    public class EditProjectTaskForm_OLD: Form
    {
        public String sProjectTaskId = "";
        ProjectTaskSet ProjectTaskSet = null;
        public bool bChanged = false;

        private System.ComponentModel.IContainer components;
        private ra.FilteredPropertyGrid propertyGrid1;

        public EditProjectTaskForm_OLD()
        {
            InitializeComponent();
        }

        private void EditProjectTaskForm_Shown(object sender, System.EventArgs e)
        {
            // With no id set, the form opens with an empty grid and ProjectTaskSet stays null.
            if (sProjectTaskId == null || sProjectTaskId.Length == 0)
                return;
            
            ProjectTaskSet = new ProjectTaskSet(Program.GlobalVars);
            // A zero result from QueryById also leaves the grid without a selected object.
            if (ProjectTaskSet.QueryById(sProjectTaskId) == 0)
                return;

            // These calls come before binding, so the grid picks up each date property's enabled
            // state when it first reads the object.
            Globals.EnableProperty(ProjectTaskSet, "StartDate", ProjectTaskSet.EnableStartDate());
            Globals.EnableProperty(ProjectTaskSet, "FinishDate", ProjectTaskSet.EnableFinishDate());
            Globals.EnableProperty(ProjectTaskSet, "DueDate", ProjectTaskSet.EnableDueDate());

            this.propertyGrid1.BrowsableAttributes = ProjectTaskSet.GetBrowsableAttributes();
            this.propertyGrid1.HiddenAttributes = null;
            this.propertyGrid1.HiddenProperties = null;

            this.propertyGrid1.SelectedObject = ProjectTaskSet;
            this.propertyGrid1.ExpandAllGridItems();
            this.propertyGrid1.Refresh();
        }

        private void PropertyGrid1_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            bChanged = true;
            this.propertyGrid1.Refresh();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
              }
            base.Dispose( disposing );
        }
       #region Windows Form Designer generated code

        private void InitializeComponent() {
            this.propertyGrid1 = new ra.FilteredPropertyGrid();
            this.SuspendLayout();
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.BrowsableProperties = null;
            this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGrid1.HiddenAttributes = null;
            this.propertyGrid1.HiddenProperties = null;
            this.propertyGrid1.Location = new System.Drawing.Point(0, 0);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.ReadOnlyProperties = null;
            this.propertyGrid1.Size = new System.Drawing.Size(435, 413);
            this.propertyGrid1.TabIndex = 0;
            this.propertyGrid1.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.PropertyGrid1_PropertyValueChanged);

            // 
            // EditProjectTaskForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(435, 413);
            this.Controls.Add(this.propertyGrid1);
            this.Name = "EditProjectTaskForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Edit Project Task";
            this.Shown += new System.EventHandler(this.EditProjectTaskForm_Shown);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
