namespace st
{
    partial class FormRecordsetDockContent
    {
        private System.ComponentModel.IContainer components;
        protected ImageButton RefreshButton;
        protected ImageButton OptionsMenuButton;
        protected ImageButton NewContentButton;
        protected ImageButton DeleteContentButton;
        private System.Windows.Forms.ToolTip toolTip1;
        public FilterStatusUserControl filterStatusUserControl1;
        protected ImageButton FilterButton;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.RefreshButton = new ImageButton();
            this.OptionsMenuButton = new ImageButton();
            this.NewContentButton = new ImageButton();
            this.DeleteContentButton = new ImageButton();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.FilterButton = new ImageButton();
            this.filterStatusUserControl1 = new FilterStatusUserControl();
            this.SuspendLayout();
            // 
            // RefreshButton
            // 
            this.RefreshButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.RefreshButton.FlatAppearance.BorderSize = 0;
            this.RefreshButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.RefreshButton.Location = new System.Drawing.Point(6, 5);
            this.RefreshButton.Name = "RefreshButton";
            this.RefreshButton.Size = new System.Drawing.Size(24, 24);
            this.RefreshButton.TabIndex = 17;
            this.RefreshButton.Text = "X";
            this.toolTip1.SetToolTip(this.RefreshButton, "Reload content from the database");
            this.RefreshButton.UseVisualStyleBackColor = true;
            this.RefreshButton.Click += new System.EventHandler(this.RefreshButton_Click);
            // 
            // OptionsMenuButton
            // 
            this.OptionsMenuButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.OptionsMenuButton.FlatAppearance.BorderSize = 0;
            this.OptionsMenuButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.OptionsMenuButton.Location = new System.Drawing.Point(96, 5);
            this.OptionsMenuButton.Name = "OptionsMenuButton";
            this.OptionsMenuButton.Size = new System.Drawing.Size(24, 24);
            this.OptionsMenuButton.TabIndex = 18;
            this.OptionsMenuButton.Text = "X";
            this.toolTip1.SetToolTip(this.OptionsMenuButton, "Display menu for the selected item");
            this.OptionsMenuButton.UseVisualStyleBackColor = true;
            this.OptionsMenuButton.Click += new System.EventHandler(this.OptionsMenuButton_Click);
            // 
            // NewContentButton
            // 
            this.NewContentButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.NewContentButton.FlatAppearance.BorderSize = 0;
            this.NewContentButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.NewContentButton.Location = new System.Drawing.Point(37, 5);
            this.NewContentButton.Name = "NewContentButton";
            this.NewContentButton.Size = new System.Drawing.Size(24, 24);
            this.NewContentButton.TabIndex = 19;
            this.NewContentButton.Text = "X";
            this.toolTip1.SetToolTip(this.NewContentButton, "Create a new record");
            this.NewContentButton.UseVisualStyleBackColor = true;
            this.NewContentButton.Click += new System.EventHandler(this.NewContentButton_Click);
            // 
            // DeleteContentButton
            // 
            this.DeleteContentButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.DeleteContentButton.FlatAppearance.BorderSize = 0;
            this.DeleteContentButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.DeleteContentButton.Location = new System.Drawing.Point(62, 5);
            this.DeleteContentButton.Name = "DeleteContentButton";
            this.DeleteContentButton.Size = new System.Drawing.Size(24, 24);
            this.DeleteContentButton.TabIndex = 20;
            this.DeleteContentButton.Text = "X";
            this.toolTip1.SetToolTip(this.DeleteContentButton, "Delete the selected record");
            this.DeleteContentButton.UseVisualStyleBackColor = true;
            this.DeleteContentButton.Click += new System.EventHandler(this.DeleteContentButton_Click);
            // 
            // FilterButton
            // 
            this.FilterButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.FilterButton.FlatAppearance.BorderSize = 0;
            this.FilterButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.FilterButton.Location = new System.Drawing.Point(156, 7);
            this.FilterButton.Name = "FilterButton";
            this.FilterButton.Size = new System.Drawing.Size(16, 16);
            this.FilterButton.TabIndex = 22;
            this.FilterButton.Text = "F";
            this.toolTip1.SetToolTip(this.FilterButton, "Filter choices for this page.\n\nAuto-filtering may occur when no filter choices are selected. Auto-filter helps prevent long lists.");
            this.FilterButton.UseVisualStyleBackColor = true;
            this.FilterButton.Click += new System.EventHandler(this.FilterButton_Click);
            // 
            // filterStatusUserControl1
            // 
            this.filterStatusUserControl1.BackColor = System.Drawing.SystemColors.Control;
            this.filterStatusUserControl1.Location = new System.Drawing.Point(170, 2);
            this.filterStatusUserControl1.Name = "filterStatusUserControl1";
            this.filterStatusUserControl1.Size = new System.Drawing.Size(268, 30);
            this.filterStatusUserControl1.TabIndex = 21;
            // 
            // FormRecordsetDockContent
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.FilterButton);
            this.Controls.Add(this.DeleteContentButton);
            this.Controls.Add(this.NewContentButton);
            this.Controls.Add(this.OptionsMenuButton);
            this.Controls.Add(this.RefreshButton);
            this.Controls.Add(this.filterStatusUserControl1);
            this.Name = "FormRecordsetDockContent";
            this.Text = "FormRecordsetDockContent";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormRecordsetDockContent_FormClosing);
            this.Shown += new System.EventHandler(this.FormRecordsetDockContent_Shown);
            this.Resize += new System.EventHandler(this.FormRecordsetDockContent_Resize);
            this.ResumeLayout(false);

        }
    }
}
