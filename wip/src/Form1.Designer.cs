using st;

namespace wip {
	partial class Form1 {
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
			this.ContentTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.SettingsParentPanel = new System.Windows.Forms.TableLayoutPanel();
			this.CollapseExpandButton = new System.Windows.Forms.Button();
			this.SettingsPanel = new System.Windows.Forms.Panel();
			this.SettingsTableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.WipTypeComboBox = new ImageComboBox();
			this.label6 = new System.Windows.Forms.Label();
			this.DateRangeComboBox = new ImageComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.UserFilterComboBox = new ImageComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.SettingsTableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.RefreshPanel = new System.Windows.Forms.Panel();
			this.RefreshProgressBar = new System.Windows.Forms.ProgressBar();
			this.RefreshNow = new System.Windows.Forms.Button();
			this.RefreshCheckBox = new System.Windows.Forms.CheckBox();
			this.RefreshLabelPeriod = new System.Windows.Forms.Label();
			this.RefreshNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.DatabaseButton = new System.Windows.Forms.Button();
			this.SavePanel = new System.Windows.Forms.Panel();
			this.DatabaseLabel = new System.Windows.Forms.Label();
			this.panel2 = new System.Windows.Forms.Panel();
			this.FontSmallerButton = new System.Windows.Forms.Button();
			this.FontBiggerButton = new System.Windows.Forms.Button();
			this.RefreshButton = new System.Windows.Forms.Button();
			this.panel3 = new System.Windows.Forms.Panel();
			this.StatusComboBox = new ImageComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.DeptComboBox = new ImageComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.ProjectComboBox = new ImageComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.panel4 = new System.Windows.Forms.Panel();
			this.ProjectFilterComboBox = new ImageComboBox();
			this.label8 = new System.Windows.Forms.Label();
			this.TimerFilterComboBox = new ImageComboBox();
			this.label7 = new System.Windows.Forms.Label();
			this.VersionAndCopyrightLabel = new System.Windows.Forms.Label();
			this.DataGridView1 = new System.Windows.Forms.DataGridView();
			this.DashboardTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.SaveButton = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.ContentTableLayoutPanel.SuspendLayout();
			this.SettingsParentPanel.SuspendLayout();
			this.SettingsPanel.SuspendLayout();
			this.SettingsTableLayoutPanel1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SettingsTableLayoutPanel2.SuspendLayout();
			this.RefreshPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.RefreshNumericUpDown)).BeginInit();
			this.panel2.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panel4.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.DataGridView1)).BeginInit();
			this.SuspendLayout();
			// 
			// ContentTableLayoutPanel
			// 
			this.ContentTableLayoutPanel.AutoSize = true;
			this.ContentTableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.ContentTableLayoutPanel.ColumnCount = 1;
			this.ContentTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.ContentTableLayoutPanel.Controls.Add(this.SettingsParentPanel, 0, 0);
			this.ContentTableLayoutPanel.Controls.Add(this.DataGridView1, 0, 1);
			this.ContentTableLayoutPanel.Controls.Add(this.DashboardTableLayoutPanel, 0, 2);
			this.ContentTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ContentTableLayoutPanel.Location = new System.Drawing.Point(0, 0);
			this.ContentTableLayoutPanel.Name = "ContentTableLayoutPanel";
			this.ContentTableLayoutPanel.RowCount = 3;
			this.ContentTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.ContentTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.ContentTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.ContentTableLayoutPanel.Size = new System.Drawing.Size(1324, 800);
			this.ContentTableLayoutPanel.TabIndex = 2;
			// 
			// SettingsParentPanel
			// 
			this.SettingsParentPanel.AutoSize = true;
			this.SettingsParentPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.SettingsParentPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.SettingsParentPanel.Controls.Add(this.CollapseExpandButton, 0, 0);
			this.SettingsParentPanel.Controls.Add(this.SettingsPanel, 0, 1);
			this.SettingsParentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.SettingsParentPanel.Location = new System.Drawing.Point(3, 3);
			this.SettingsParentPanel.Name = "SettingsParentPanel";
			this.SettingsParentPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.SettingsParentPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.SettingsParentPanel.Size = new System.Drawing.Size(1318, 220);
			this.SettingsParentPanel.TabIndex = 2;
			// 
			// CollapseExpandButton
			// 
			this.CollapseExpandButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.CollapseExpandButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.CollapseExpandButton.Location = new System.Drawing.Point(3, 3);
			this.CollapseExpandButton.MinimumSize = new System.Drawing.Size(200, 30);
			this.CollapseExpandButton.Name = "CollapseExpandButton";
			this.CollapseExpandButton.Size = new System.Drawing.Size(200, 30);
			this.CollapseExpandButton.TabIndex = 0;
			this.CollapseExpandButton.Text = "Work In Progress";
			this.CollapseExpandButton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.CollapseExpandButton.UseVisualStyleBackColor = true;
			this.CollapseExpandButton.Click += new System.EventHandler(this.CollapseExpandButton_Click);
			// 
			// SettingsPanel
			// 
			this.SettingsPanel.AutoSize = true;
			this.SettingsPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.SettingsPanel.BackColor = System.Drawing.Color.NavajoWhite;
			this.SettingsPanel.Controls.Add(this.SettingsTableLayoutPanel1);
			this.SettingsPanel.Controls.Add(this.VersionAndCopyrightLabel);
			this.SettingsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.SettingsPanel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.SettingsPanel.Location = new System.Drawing.Point(3, 39);
			this.SettingsPanel.Name = "SettingsPanel";
			this.SettingsPanel.Size = new System.Drawing.Size(1312, 178);
			this.SettingsPanel.TabIndex = 1;
			// 
			// SettingsTableLayoutPanel1
			// 
			this.SettingsTableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.SettingsTableLayoutPanel1.ColumnCount = 4;
			this.SettingsTableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.SettingsTableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.SettingsTableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.SettingsTableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.SettingsTableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
			this.SettingsTableLayoutPanel1.Controls.Add(this.SettingsTableLayoutPanel2, 3, 0);
			this.SettingsTableLayoutPanel1.Controls.Add(this.panel3, 2, 0);
			this.SettingsTableLayoutPanel1.Controls.Add(this.panel4, 1, 0);
			this.SettingsTableLayoutPanel1.Location = new System.Drawing.Point(3, 4);
			this.SettingsTableLayoutPanel1.Name = "SettingsTableLayoutPanel1";
			this.SettingsTableLayoutPanel1.RowCount = 1;
			this.SettingsTableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.SettingsTableLayoutPanel1.Size = new System.Drawing.Size(1139, 158);
			this.SettingsTableLayoutPanel1.TabIndex = 23;
			// 
			// panel1
			// 
			this.panel1.AutoSize = true;
			this.panel1.Controls.Add(this.WipTypeComboBox);
			this.panel1.Controls.Add(this.label6);
			this.panel1.Controls.Add(this.DateRangeComboBox);
			this.panel1.Controls.Add(this.label2);
			this.panel1.Controls.Add(this.UserFilterComboBox);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Location = new System.Drawing.Point(3, 3);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(229, 145);
			this.panel1.TabIndex = 23;
			// 
			// WipTypeComboBox
			// 
			this.WipTypeComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.WipTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.WipTypeComboBox.FormattingEnabled = true;
			this.WipTypeComboBox.Location = new System.Drawing.Point(4, 24);
			this.WipTypeComboBox.Name = "WipTypeComboBox";
			this.WipTypeComboBox.Size = new System.Drawing.Size(220, 24);
			this.WipTypeComboBox.TabIndex = 5;
			this.WipTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.WipTypeComboBox_SelectedIndexChanged);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(3, 6);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(40, 17);
			this.label6.TabIndex = 4;
			this.label6.Text = "Type";
			// 
			// DateRangeComboBox
			// 
			this.DateRangeComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.DateRangeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.DateRangeComboBox.FormattingEnabled = true;
			this.DateRangeComboBox.Location = new System.Drawing.Point(6, 118);
			this.DateRangeComboBox.Name = "DateRangeComboBox";
			this.DateRangeComboBox.Size = new System.Drawing.Size(220, 24);
			this.DateRangeComboBox.TabIndex = 3;
			this.DateRangeComboBox.SelectedIndexChanged += new System.EventHandler(this.DateComboBox_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(3, 99);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(91, 17);
			this.label2.TabIndex = 2;
			this.label2.Text = "Activity within";
			// 
			// UserFilterComboBox
			// 
			this.UserFilterComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.UserFilterComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.UserFilterComboBox.FormattingEnabled = true;
			this.UserFilterComboBox.Location = new System.Drawing.Point(6, 72);
			this.UserFilterComboBox.Name = "UserFilterComboBox";
			this.UserFilterComboBox.Size = new System.Drawing.Size(220, 24);
			this.UserFilterComboBox.TabIndex = 1;
			this.UserFilterComboBox.SelectedIndexChanged += new System.EventHandler(this.UserComboBox_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(3, 52);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(223, 17);
			this.label1.TabIndex = 0;
			this.label1.Text = "Activity by workgroup or employee";
			// 
			// SettingsTableLayoutPanel2
			// 
			this.SettingsTableLayoutPanel2.AutoSize = true;
			this.SettingsTableLayoutPanel2.ColumnCount = 2;
			this.SettingsTableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.SettingsTableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.SettingsTableLayoutPanel2.Controls.Add(this.RefreshPanel, 1, 0);
			this.SettingsTableLayoutPanel2.Controls.Add(this.DatabaseButton, 0, 2);
			this.SettingsTableLayoutPanel2.Controls.Add(this.SavePanel, 1, 1);
			this.SettingsTableLayoutPanel2.Controls.Add(this.DatabaseLabel, 1, 2);
			this.SettingsTableLayoutPanel2.Controls.Add(this.panel2, 1, 3);
			this.SettingsTableLayoutPanel2.Controls.Add(this.RefreshButton, 0, 0);
			this.SettingsTableLayoutPanel2.Location = new System.Drawing.Point(702, 3);
			this.SettingsTableLayoutPanel2.Name = "SettingsTableLayoutPanel2";
			this.SettingsTableLayoutPanel2.RowCount = 4;
			this.SettingsTableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.SettingsTableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.SettingsTableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.SettingsTableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.SettingsTableLayoutPanel2.Size = new System.Drawing.Size(280, 152);
			this.SettingsTableLayoutPanel2.TabIndex = 22;
			// 
			// RefreshPanel
			// 
			this.RefreshPanel.AutoSize = true;
			this.RefreshPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.RefreshPanel.BackColor = System.Drawing.Color.SandyBrown;
			this.RefreshPanel.Controls.Add(this.RefreshProgressBar);
			this.RefreshPanel.Controls.Add(this.RefreshNow);
			this.RefreshPanel.Controls.Add(this.RefreshCheckBox);
			this.RefreshPanel.Controls.Add(this.RefreshLabelPeriod);
			this.RefreshPanel.Controls.Add(this.RefreshNumericUpDown);
			this.RefreshPanel.Location = new System.Drawing.Point(29, 3);
			this.RefreshPanel.Name = "RefreshPanel";
			this.RefreshPanel.Size = new System.Drawing.Size(248, 74);
			this.RefreshPanel.TabIndex = 16;
			// 
			// RefreshProgressBar
			// 
			this.RefreshProgressBar.Location = new System.Drawing.Point(12, 61);
			this.RefreshProgressBar.Name = "RefreshProgressBar";
			this.RefreshProgressBar.Size = new System.Drawing.Size(233, 10);
			this.RefreshProgressBar.TabIndex = 17;
			// 
			// RefreshNow
			// 
			this.RefreshNow.Location = new System.Drawing.Point(12, 1);
			this.RefreshNow.Name = "RefreshNow";
			this.RefreshNow.Size = new System.Drawing.Size(113, 23);
			this.RefreshNow.TabIndex = 16;
			this.RefreshNow.Text = "Refresh Now";
			this.RefreshNow.UseVisualStyleBackColor = true;
			this.RefreshNow.Click += new System.EventHandler(this.RefreshNow_Click);
			// 
			// RefreshCheckBox
			// 
			this.RefreshCheckBox.AutoSize = true;
			this.RefreshCheckBox.Location = new System.Drawing.Point(12, 34);
			this.RefreshCheckBox.Name = "RefreshCheckBox";
			this.RefreshCheckBox.Size = new System.Drawing.Size(116, 21);
			this.RefreshCheckBox.TabIndex = 13;
			this.RefreshCheckBox.Text = "Refresh every";
			this.RefreshCheckBox.UseVisualStyleBackColor = true;
			this.RefreshCheckBox.CheckedChanged += new System.EventHandler(this.RefreshCheckBox_CheckedChanged);
			// 
			// RefreshLabelPeriod
			// 
			this.RefreshLabelPeriod.AutoSize = true;
			this.RefreshLabelPeriod.Location = new System.Drawing.Point(188, 34);
			this.RefreshLabelPeriod.Name = "RefreshLabelPeriod";
			this.RefreshLabelPeriod.Size = new System.Drawing.Size(57, 17);
			this.RefreshLabelPeriod.TabIndex = 15;
			this.RefreshLabelPeriod.Text = "minutes";
			// 
			// RefreshNumericUpDown
			// 
			this.RefreshNumericUpDown.Location = new System.Drawing.Point(132, 34);
			this.RefreshNumericUpDown.Maximum = new decimal(new int[] { 2880, 0, 0, 0 });
			this.RefreshNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.RefreshNumericUpDown.Name = "RefreshNumericUpDown";
			this.RefreshNumericUpDown.Size = new System.Drawing.Size(53, 23);
			this.RefreshNumericUpDown.TabIndex = 14;
			this.RefreshNumericUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
			this.RefreshNumericUpDown.ValueChanged += new System.EventHandler(this.RefreshNumericUpDown_ValueChanged);
			// 
			// DatabaseButton
			// 
			this.DatabaseButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("DatabaseButton.BackgroundImage")));
			this.DatabaseButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.DatabaseButton.FlatAppearance.BorderSize = 0;
			this.DatabaseButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.DatabaseButton.Location = new System.Drawing.Point(3, 89);
			this.DatabaseButton.Name = "DatabaseButton";
			this.DatabaseButton.Size = new System.Drawing.Size(20, 20);
			this.DatabaseButton.TabIndex = 18;
			this.toolTip1.SetToolTip(this.DatabaseButton, "Connect to FenmeNex database");
			this.DatabaseButton.UseVisualStyleBackColor = true;
			this.DatabaseButton.Click += new System.EventHandler(this.DatabaseButton_Click);
			// 
			// SavePanel
			// 
			this.SavePanel.AutoSize = true;
			this.SavePanel.BackColor = System.Drawing.Color.SandyBrown;
			this.SavePanel.Location = new System.Drawing.Point(29, 83);
			this.SavePanel.Name = "SavePanel";
			this.SavePanel.Size = new System.Drawing.Size(0, 0);
			this.SavePanel.TabIndex = 22;
			// 
			// DatabaseLabel
			// 
			this.DatabaseLabel.AutoSize = true;
			this.DatabaseLabel.Location = new System.Drawing.Point(29, 86);
			this.DatabaseLabel.Name = "DatabaseLabel";
			this.DatabaseLabel.Size = new System.Drawing.Size(93, 17);
			this.DatabaseLabel.TabIndex = 23;
			this.DatabaseLabel.Text = "<connection>";
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.FontSmallerButton);
			this.panel2.Controls.Add(this.FontBiggerButton);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(29, 115);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(248, 100);
			this.panel2.TabIndex = 25;
			// 
			// FontSmallerButton
			// 
			this.FontSmallerButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FontSmallerButton.Location = new System.Drawing.Point(42, 3);
			this.FontSmallerButton.Name = "FontSmallerButton";
			this.FontSmallerButton.Size = new System.Drawing.Size(32, 35);
			this.FontSmallerButton.TabIndex = 25;
			this.FontSmallerButton.Text = "A";
			this.FontSmallerButton.UseVisualStyleBackColor = true;
			this.FontSmallerButton.Click += new System.EventHandler(this.FontSmallerButton_Click);
			// 
			// FontBiggerButton
			// 
			this.FontBiggerButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FontBiggerButton.Location = new System.Drawing.Point(3, 3);
			this.FontBiggerButton.Name = "FontBiggerButton";
			this.FontBiggerButton.Size = new System.Drawing.Size(32, 35);
			this.FontBiggerButton.TabIndex = 24;
			this.FontBiggerButton.Text = "A";
			this.FontBiggerButton.UseVisualStyleBackColor = true;
			this.FontBiggerButton.Click += new System.EventHandler(this.FontBiggerButton_Click);
			// 
			// RefreshButton
			// 
			this.RefreshButton.BackgroundImage = wip.Properties.Resources.refresh;
			this.RefreshButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.RefreshButton.FlatAppearance.BorderSize = 0;
			this.RefreshButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.RefreshButton.Location = new System.Drawing.Point(3, 3);
			this.RefreshButton.Name = "RefreshButton";
			this.RefreshButton.Size = new System.Drawing.Size(20, 20);
			this.RefreshButton.TabIndex = 21;
			this.toolTip1.SetToolTip(this.RefreshButton, "Refresh the chart or grid");
			this.RefreshButton.UseVisualStyleBackColor = true;
			this.RefreshButton.Click += new System.EventHandler(this.RefreshButton_Click);
			// 
			// panel3
			// 
			this.panel3.AutoSize = true;
			this.panel3.Controls.Add(this.StatusComboBox);
			this.panel3.Controls.Add(this.label5);
			this.panel3.Controls.Add(this.DeptComboBox);
			this.panel3.Controls.Add(this.label4);
			this.panel3.Controls.Add(this.ProjectComboBox);
			this.panel3.Controls.Add(this.label3);
			this.panel3.Location = new System.Drawing.Point(470, 3);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(226, 145);
			this.panel3.TabIndex = 24;
			// 
			// StatusComboBox
			// 
			this.StatusComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.StatusComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.StatusComboBox.FormattingEnabled = true;
			this.StatusComboBox.Location = new System.Drawing.Point(3, 118);
			this.StatusComboBox.Name = "StatusComboBox";
			this.StatusComboBox.Size = new System.Drawing.Size(220, 24);
			this.StatusComboBox.TabIndex = 6;
			this.StatusComboBox.SelectedIndexChanged += new System.EventHandler(this.StatusComboBox_SelectedIndexChanged);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(3, 99);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(103, 17);
			this.label5.TabIndex = 5;
			this.label5.Text = "Job status field";
			// 
			// DeptComboBox
			// 
			this.DeptComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.DeptComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.DeptComboBox.FormattingEnabled = true;
			this.DeptComboBox.Location = new System.Drawing.Point(3, 72);
			this.DeptComboBox.Name = "DeptComboBox";
			this.DeptComboBox.Size = new System.Drawing.Size(220, 24);
			this.DeptComboBox.TabIndex = 4;
			this.DeptComboBox.SelectedIndexChanged += new System.EventHandler(this.DeptComboBox_SelectedIndexChanged);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(3, 52);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(112, 17);
			this.label4.TabIndex = 3;
			this.label4.Text = "Department field";
			// 
			// ProjectComboBox
			// 
			this.ProjectComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.ProjectComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ProjectComboBox.FormattingEnabled = true;
			this.ProjectComboBox.Location = new System.Drawing.Point(3, 24);
			this.ProjectComboBox.Name = "ProjectComboBox";
			this.ProjectComboBox.Size = new System.Drawing.Size(220, 24);
			this.ProjectComboBox.TabIndex = 2;
			this.ProjectComboBox.SelectedIndexChanged += new System.EventHandler(this.JobComboBox_SelectedIndexChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(3, 3);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(149, 17);
			this.label3.TabIndex = 1;
			this.label3.Text = "Job or work order field";
			// 
			// panel4
			// 
			this.panel4.AutoSize = true;
			this.panel4.Controls.Add(this.ProjectFilterComboBox);
			this.panel4.Controls.Add(this.label8);
			this.panel4.Controls.Add(this.TimerFilterComboBox);
			this.panel4.Controls.Add(this.label7);
			this.panel4.Location = new System.Drawing.Point(238, 3);
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(226, 99);
			this.panel4.TabIndex = 25;
			// 
			// ProjectFilterComboBox
			// 
			this.ProjectFilterComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.ProjectFilterComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ProjectFilterComboBox.FormattingEnabled = true;
			this.ProjectFilterComboBox.Location = new System.Drawing.Point(3, 24);
			this.ProjectFilterComboBox.Name = "ProjectFilterComboBox";
			this.ProjectFilterComboBox.Size = new System.Drawing.Size(220, 24);
			this.ProjectFilterComboBox.TabIndex = 7;
			this.ProjectFilterComboBox.SelectedIndexChanged += new System.EventHandler(this.ProjectFilterComboBox_SelectedIndexChanged);
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(3, 6);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(52, 17);
			this.label8.TabIndex = 6;
			this.label8.Text = "Project";
			// 
			// TimerFilterComboBox
			// 
			this.TimerFilterComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.TimerFilterComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.TimerFilterComboBox.FormattingEnabled = true;
			this.TimerFilterComboBox.Location = new System.Drawing.Point(3, 72);
			this.TimerFilterComboBox.Name = "TimerFilterComboBox";
			this.TimerFilterComboBox.Size = new System.Drawing.Size(220, 24);
			this.TimerFilterComboBox.TabIndex = 5;
			this.TimerFilterComboBox.SelectedIndexChanged += new System.EventHandler(this.TimerFilterComboBox_SelectedIndexChanged);
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(3, 52);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(44, 17);
			this.label7.TabIndex = 4;
			this.label7.Text = "Timer";
			// 
			// VersionAndCopyrightLabel
			// 
			this.VersionAndCopyrightLabel.AutoSize = true;
			this.VersionAndCopyrightLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.VersionAndCopyrightLabel.ForeColor = System.Drawing.Color.Gray;
			this.VersionAndCopyrightLabel.Location = new System.Drawing.Point(7, 165);
			this.VersionAndCopyrightLabel.Name = "VersionAndCopyrightLabel";
			this.VersionAndCopyrightLabel.Size = new System.Drawing.Size(110, 13);
			this.VersionAndCopyrightLabel.TabIndex = 17;
			this.VersionAndCopyrightLabel.Text = "Version and Copyright";
			// 
			// DataGridView1
			// 
			dataGridViewCellStyle1.BackColor = System.Drawing.Color.Blue;
			this.DataGridView1.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
			this.DataGridView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle2.BackColor = System.Drawing.Color.RoyalBlue;
			dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle2.ForeColor = System.Drawing.Color.Yellow;
			dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.DataGridView1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
			this.DataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.DataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.DataGridView1.EnableHeadersVisualStyles = false;
			this.DataGridView1.Location = new System.Drawing.Point(3, 229);
			this.DataGridView1.Name = "DataGridView1";
			dataGridViewCellStyle3.BackColor = System.Drawing.Color.RoyalBlue;
			dataGridViewCellStyle3.ForeColor = System.Drawing.Color.White;
			this.DataGridView1.RowsDefaultCellStyle = dataGridViewCellStyle3;
			this.DataGridView1.Size = new System.Drawing.Size(1318, 281);
			this.DataGridView1.TabIndex = 12;
			this.DataGridView1.Visible = false;
			this.DataGridView1.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.DataGridView1_CellFormatting);
			this.DataGridView1.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.DataGridView1_CellPainting);
			this.DataGridView1.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.DataGridView1_ColumnHeaderMouseClick);
			this.DataGridView1.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.DataGridView1_ColumnWidthChanged);
			this.DataGridView1.RowHeightInfoNeeded += new System.Windows.Forms.DataGridViewRowHeightInfoNeededEventHandler(this.DataGridView1_RowHeightInfoNeeded);
			this.DataGridView1.RowPostPaint += new System.Windows.Forms.DataGridViewRowPostPaintEventHandler(this.DataGridView1_RowPostPaint);
			this.DataGridView1.SortCompare += new System.Windows.Forms.DataGridViewSortCompareEventHandler(this.DataGridView1_SortCompare);
			this.DataGridView1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.DataGridView1_MouseClick);
			this.DataGridView1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.DataGridView1_MouseUp);
			// 
			// DashboardTableLayoutPanel
			// 
			this.DashboardTableLayoutPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.DashboardTableLayoutPanel.AutoSize = true;
			this.DashboardTableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.DashboardTableLayoutPanel.BackColor = System.Drawing.Color.FromArgb(255, 255, 192);
			this.DashboardTableLayoutPanel.ColumnCount = 1;
			this.DashboardTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.DashboardTableLayoutPanel.Location = new System.Drawing.Point(3, 516);
			this.DashboardTableLayoutPanel.Name = "DashboardTableLayoutPanel";
			this.DashboardTableLayoutPanel.RowCount = 1;
			this.DashboardTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.DashboardTableLayoutPanel.Size = new System.Drawing.Size(1318, 281);
			this.DashboardTableLayoutPanel.TabIndex = 13;
			this.DashboardTableLayoutPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.DashboardTableLayoutPanel_Paint);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.toolStripMenuItem2 });
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(140, 22);
			this.toolStripMenuItem1.Text = "Hello World!";
			// 
			// toolStripMenuItem2
			// 
			this.toolStripMenuItem2.Name = "toolStripMenuItem2";
			this.toolStripMenuItem2.Size = new System.Drawing.Size(123, 22);
			this.toolStripMenuItem2.Text = "subitem1";
			// 
			// SaveButton
			// 
			this.SaveButton.Location = new System.Drawing.Point(0, 0);
			this.SaveButton.Name = "SaveButton";
			this.SaveButton.Size = new System.Drawing.Size(75, 23);
			this.SaveButton.TabIndex = 0;
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1324, 800);
			this.Controls.Add(this.ContentTableLayoutPanel);
			this.Name = "Form1";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Work In Progress";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
			this.Shown += new System.EventHandler(this.Form1_Shown);
			this.ContentTableLayoutPanel.ResumeLayout(false);
			this.ContentTableLayoutPanel.PerformLayout();
			this.SettingsParentPanel.ResumeLayout(false);
			this.SettingsParentPanel.PerformLayout();
			this.SettingsPanel.ResumeLayout(false);
			this.SettingsPanel.PerformLayout();
			this.SettingsTableLayoutPanel1.ResumeLayout(false);
			this.SettingsTableLayoutPanel1.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.SettingsTableLayoutPanel2.ResumeLayout(false);
			this.SettingsTableLayoutPanel2.PerformLayout();
			this.RefreshPanel.ResumeLayout(false);
			this.RefreshPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.RefreshNumericUpDown)).EndInit();
			this.panel2.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel3.PerformLayout();
			this.panel4.ResumeLayout(false);
			this.panel4.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.DataGridView1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private System.Windows.Forms.TableLayoutPanel ContentTableLayoutPanel;
		private System.Windows.Forms.TableLayoutPanel SettingsParentPanel;
		private System.Windows.Forms.Button CollapseExpandButton;
		private System.Windows.Forms.DataGridView DataGridView1;
		private System.Windows.Forms.Panel SettingsPanel;
		private System.Windows.Forms.Label VersionAndCopyrightLabel;
		private System.Windows.Forms.Button SaveButton;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.TableLayoutPanel SettingsTableLayoutPanel2;
		private System.Windows.Forms.Panel RefreshPanel;
		private System.Windows.Forms.Button RefreshNow;
		private System.Windows.Forms.CheckBox RefreshCheckBox;
		private System.Windows.Forms.Label RefreshLabelPeriod;
		private System.Windows.Forms.NumericUpDown RefreshNumericUpDown;
		private System.Windows.Forms.Panel SavePanel;
		private System.Windows.Forms.Button RefreshButton;
		private System.Windows.Forms.Button DatabaseButton;
		private System.Windows.Forms.Label DatabaseLabel;
		private System.Windows.Forms.ProgressBar RefreshProgressBar;
		private System.Windows.Forms.TableLayoutPanel SettingsTableLayoutPanel1;
		private System.Windows.Forms.Panel panel1;
		private ImageComboBox UserFilterComboBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Button FontSmallerButton;
		private System.Windows.Forms.Button FontBiggerButton;
		private System.Windows.Forms.Panel panel3;
		private ImageComboBox DeptComboBox;
		private System.Windows.Forms.Label label4;
		private ImageComboBox ProjectComboBox;
		private System.Windows.Forms.Label label3;
		private ImageComboBox StatusComboBox;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
		private ImageComboBox WipTypeComboBox;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TableLayoutPanel DashboardTableLayoutPanel;
		private ImageComboBox DateRangeComboBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Panel panel4;
		private ImageComboBox ProjectFilterComboBox;
		private System.Windows.Forms.Label label8;
		private ImageComboBox TimerFilterComboBox;
		private System.Windows.Forms.Label label7;
	}
}
