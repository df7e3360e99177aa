using st;
using System.Windows.Forms;

namespace ra
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataVisualization.Charting.Chart Chart1;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel SettingsParentPanel;
        private Button CollapseExpandButton;
        private Button ProjListButton;
        private Button FoldListButton;
        private Button PortListButton;
        private Button AssyListButton;
        private DoubleBufferDataGridView DataGridView1;
        private Panel SettingsPanel;
        private Panel RefreshPanel;
        private Button RefreshNow;
        private CheckBox RefreshCheckBox;
        private Label RefreshLabelPeriod;
        private NumericUpDown RefreshNumericUpDown;
        private CircularProgressBar RefreshProgressBar;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.DateTimePicker EndDateTimePicker;
        private System.Windows.Forms.DateTimePicker StartDateTimePicker;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label VersionAndCopyrightLabel;
        private Button DatabaseButton;
        private Button SaveButton;
        private ToolTip toolTip1;
        private TableLayoutPanel SettingsTableLayoutPanel;
        private Button RefreshButton;
        private Panel SavePanel;
        private CheckBox SaveFileCheckBox;
        private CheckBox SaveDbCheckBox;
        private Button PrintButton;
        private ImageComboBox ProjectComboBox;
        private ImageComboBox ViewComboBox;
        private ImageComboBox TimePeriodComboBox;
        private ImageComboBox UserComboBox;
        private ImageComboBox DateRangeComboBox;
        private Label DatabaseLabel;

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
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea2 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Series series2 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.Chart1 = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.SettingsParentPanel = new System.Windows.Forms.TableLayoutPanel();
            this.CollapseExpandButton = new System.Windows.Forms.Button();
            this.SettingsPanel = new System.Windows.Forms.Panel();
            this.AssyListButton = new System.Windows.Forms.Button();
            this.PortListButton = new System.Windows.Forms.Button();
            this.FoldListButton = new System.Windows.Forms.Button();
            this.ProjListButton = new System.Windows.Forms.Button();
            this.SettingsTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.PrintButton = new System.Windows.Forms.Button();
            this.RefreshButton = new System.Windows.Forms.Button();
            this.SaveButton = new System.Windows.Forms.Button();
            this.RefreshPanel = new System.Windows.Forms.Panel();
            this.RefreshNow = new System.Windows.Forms.Button();
            this.RefreshCheckBox = new System.Windows.Forms.CheckBox();
            this.RefreshLabelPeriod = new System.Windows.Forms.Label();
            this.RefreshNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.RefreshProgressBar = new ra.CircularProgressBar();
            this.DatabaseButton = new System.Windows.Forms.Button();
            this.SavePanel = new System.Windows.Forms.Panel();
            this.SaveFileCheckBox = new System.Windows.Forms.CheckBox();
            this.SaveDbCheckBox = new System.Windows.Forms.CheckBox();
            this.DateRangeComboBox = new st.ImageComboBox();
            this.VersionAndCopyrightLabel = new System.Windows.Forms.Label();
            this.ViewComboBox = new st.ImageComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.TimePeriodComboBox = new st.ImageComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.EndDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.StartDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.label3 = new System.Windows.Forms.Label();
            this.ProjectComboBox = new st.ImageComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.UserComboBox = new st.ImageComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.DataGridView1 = new st.DoubleBufferDataGridView();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.DatabaseLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.Chart1)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SettingsParentPanel.SuspendLayout();
            this.SettingsPanel.SuspendLayout();
            this.SettingsTableLayoutPanel.SuspendLayout();
            this.RefreshPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.RefreshNumericUpDown)).BeginInit();
            this.SavePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // Chart1
            // 
            chartArea2.Name = "ChartArea1";
            this.Chart1.ChartAreas.Add(chartArea2);
            this.Chart1.Location = new System.Drawing.Point(3, 325);
            this.Chart1.Name = "Chart1";
            series2.ChartArea = "ChartArea1";
            series2.Name = "Series1";
            this.Chart1.Series.Add(series2);
            this.Chart1.Size = new System.Drawing.Size(300, 200);
            this.Chart1.TabIndex = 0;
            this.Chart1.Text = "chart1";
            this.Chart1.Visible = false;
            this.Chart1.GetToolTipText += new System.EventHandler<System.Windows.Forms.DataVisualization.Charting.ToolTipEventArgs>(this.Chart1_GetToolTipText);
            this.Chart1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.Chart1_MouseDoubleClick);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.SettingsParentPanel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.DataGridView1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.Chart1, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(1200, 800);
            this.tableLayoutPanel1.TabIndex = 2;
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
            this.SettingsParentPanel.Size = new System.Drawing.Size(1194, 316);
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
            this.CollapseExpandButton.Text = "Resource Allocation";
            this.CollapseExpandButton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.CollapseExpandButton.UseVisualStyleBackColor = true;
            this.CollapseExpandButton.Click += new System.EventHandler(this.CollapseExpandButton_Click);
            // 
            // SettingsPanel
            // 
            this.SettingsPanel.AutoSize = true;
            this.SettingsPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.SettingsPanel.BackColor = System.Drawing.Color.NavajoWhite;
            this.SettingsPanel.Controls.Add(this.AssyListButton);
            this.SettingsPanel.Controls.Add(this.PortListButton);
            this.SettingsPanel.Controls.Add(this.FoldListButton);
            this.SettingsPanel.Controls.Add(this.ProjListButton);
            this.SettingsPanel.Controls.Add(this.SettingsTableLayoutPanel);
            this.SettingsPanel.Controls.Add(this.DateRangeComboBox);
            this.SettingsPanel.Controls.Add(this.VersionAndCopyrightLabel);
            this.SettingsPanel.Controls.Add(this.ViewComboBox);
            this.SettingsPanel.Controls.Add(this.label6);
            this.SettingsPanel.Controls.Add(this.TimePeriodComboBox);
            this.SettingsPanel.Controls.Add(this.label5);
            this.SettingsPanel.Controls.Add(this.EndDateTimePicker);
            this.SettingsPanel.Controls.Add(this.StartDateTimePicker);
            this.SettingsPanel.Controls.Add(this.label3);
            this.SettingsPanel.Controls.Add(this.ProjectComboBox);
            this.SettingsPanel.Controls.Add(this.label2);
            this.SettingsPanel.Controls.Add(this.UserComboBox);
            this.SettingsPanel.Controls.Add(this.label1);
            this.SettingsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SettingsPanel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SettingsPanel.Location = new System.Drawing.Point(3, 39);
            this.SettingsPanel.Name = "SettingsPanel";
            this.SettingsPanel.Size = new System.Drawing.Size(1188, 274);
            this.SettingsPanel.TabIndex = 1;
            // 
            // AssyListButton
            // 
            this.AssyListButton.BackgroundImage = global::ra.Properties.Resources.AssyListBtn;
            this.AssyListButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.AssyListButton.Location = new System.Drawing.Point(505, 3);
            this.AssyListButton.Name = "AssyListButton";
            this.AssyListButton.Size = new System.Drawing.Size(18, 16);
            this.AssyListButton.TabIndex = 25;
            this.toolTip1.SetToolTip(this.AssyListButton, "Projects assigned to assembly lines");
            this.AssyListButton.UseVisualStyleBackColor = true;
            this.AssyListButton.Click += new System.EventHandler(this.AssyLineListButton_Click);
            // 
            // PortListButton
            // 
            this.PortListButton.BackgroundImage = global::ra.Properties.Resources.PortListBtn;
            this.PortListButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.PortListButton.Location = new System.Drawing.Point(485, 3);
            this.PortListButton.Name = "PortListButton";
            this.PortListButton.Size = new System.Drawing.Size(18, 16);
            this.PortListButton.TabIndex = 24;
            this.toolTip1.SetToolTip(this.PortListButton, "Projects listed by portfolio");
            this.PortListButton.UseVisualStyleBackColor = true;
            this.PortListButton.Click += new System.EventHandler(this.PortfolioListButton_Click);
            // 
            // FoldListButton
            // 
            this.FoldListButton.BackgroundImage = global::ra.Properties.Resources.FoldListBtn;
            this.FoldListButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.FoldListButton.Location = new System.Drawing.Point(465, 3);
            this.FoldListButton.Name = "FoldListButton";
            this.FoldListButton.Size = new System.Drawing.Size(18, 16);
            this.FoldListButton.TabIndex = 23;
            this.toolTip1.SetToolTip(this.FoldListButton, "Projects listed by folder");
            this.FoldListButton.UseVisualStyleBackColor = true;
            this.FoldListButton.Click += new System.EventHandler(this.FolderListButton_Click);
            // 
            // ProjListButton
            // 
            this.ProjListButton.BackgroundImage = global::ra.Properties.Resources.ProjListBtn;
            this.ProjListButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ProjListButton.Location = new System.Drawing.Point(445, 3);
            this.ProjListButton.Name = "ProjListButton";
            this.ProjListButton.Size = new System.Drawing.Size(18, 16);
            this.ProjListButton.TabIndex = 22;
            this.toolTip1.SetToolTip(this.ProjListButton, "Flat project list with no grouping");
            this.ProjListButton.UseVisualStyleBackColor = true;
            this.ProjListButton.Click += new System.EventHandler(this.ProjectListButton_Click);
            // 
            // SettingsTableLayoutPanel
            // 
            this.SettingsTableLayoutPanel.AutoSize = true;
            this.SettingsTableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.SettingsTableLayoutPanel.ColumnCount = 2;
            this.SettingsTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.SettingsTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.SettingsTableLayoutPanel.Controls.Add(this.PrintButton, 0, 3);
            this.SettingsTableLayoutPanel.Controls.Add(this.RefreshButton, 0, 0);
            this.SettingsTableLayoutPanel.Controls.Add(this.SaveButton, 0, 1);
            this.SettingsTableLayoutPanel.Controls.Add(this.RefreshPanel, 1, 0);
            this.SettingsTableLayoutPanel.Controls.Add(this.DatabaseButton, 0, 2);
            this.SettingsTableLayoutPanel.Controls.Add(this.SavePanel, 1, 1);
            this.SettingsTableLayoutPanel.Controls.Add(this.DatabaseLabel, 1, 2);
            this.SettingsTableLayoutPanel.Location = new System.Drawing.Point(545, 21);
            this.SettingsTableLayoutPanel.Name = "SettingsTableLayoutPanel";
            this.SettingsTableLayoutPanel.RowCount = 4;
            this.SettingsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.SettingsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.SettingsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.SettingsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.SettingsTableLayoutPanel.Size = new System.Drawing.Size(280, 250);
            this.SettingsTableLayoutPanel.TabIndex = 21;
            // 
            // PrintButton
            // 
            this.PrintButton.BackgroundImage = global::ra.Properties.Resources.print;
            this.PrintButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.PrintButton.FlatAppearance.BorderSize = 0;
            this.PrintButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.PrintButton.Location = new System.Drawing.Point(3, 227);
            this.PrintButton.Name = "PrintButton";
            this.PrintButton.Size = new System.Drawing.Size(20, 20);
            this.PrintButton.TabIndex = 23;
            this.toolTip1.SetToolTip(this.PrintButton, "Print the results");
            this.PrintButton.UseVisualStyleBackColor = true;
            this.PrintButton.Click += new System.EventHandler(this.PrintButton_Click);
            // 
            // RefreshButton
            // 
            this.RefreshButton.BackgroundImage = global::ra.Properties.Resources.refresh;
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
            // SaveButton
            // 
            this.SaveButton.BackgroundImage = global::ra.Properties.Resources.save;
            this.SaveButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.SaveButton.FlatAppearance.BorderSize = 0;
            this.SaveButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.SaveButton.Location = new System.Drawing.Point(3, 141);
            this.SaveButton.Name = "SaveButton";
            this.SaveButton.Size = new System.Drawing.Size(20, 20);
            this.SaveButton.TabIndex = 20;
            this.toolTip1.SetToolTip(this.SaveButton, "Write resource allocation records for external use");
            this.SaveButton.UseVisualStyleBackColor = true;
            this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
            // 
            // RefreshPanel
            // 
            this.RefreshPanel.AutoSize = true;
            this.RefreshPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.RefreshPanel.BackColor = System.Drawing.Color.SandyBrown;
            this.RefreshPanel.Controls.Add(this.RefreshNow);
            this.RefreshPanel.Controls.Add(this.RefreshCheckBox);
            this.RefreshPanel.Controls.Add(this.RefreshLabelPeriod);
            this.RefreshPanel.Controls.Add(this.RefreshNumericUpDown);
            this.RefreshPanel.Controls.Add(this.RefreshProgressBar);
            this.RefreshPanel.Location = new System.Drawing.Point(29, 3);
            this.RefreshPanel.Name = "RefreshPanel";
            this.RefreshPanel.Size = new System.Drawing.Size(248, 132);
            this.RefreshPanel.TabIndex = 16;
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
            this.RefreshNumericUpDown.Maximum = new decimal(new int[] {
            2880,
            0,
            0,
            0});
            this.RefreshNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.RefreshNumericUpDown.Name = "RefreshNumericUpDown";
            this.RefreshNumericUpDown.Size = new System.Drawing.Size(53, 23);
            this.RefreshNumericUpDown.TabIndex = 14;
            this.RefreshNumericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.RefreshNumericUpDown.ValueChanged += new System.EventHandler(this.RefreshNumericUpDown_ValueChanged);
            // 
            // RefreshProgressBar
            // 
            this.RefreshProgressBar.Font = new System.Drawing.Font("Segoe UI", 8F);
            this.RefreshProgressBar.ForeColor = System.Drawing.Color.DimGray;
            this.RefreshProgressBar.LineColor = System.Drawing.Color.Silver;
            this.RefreshProgressBar.Location = new System.Drawing.Point(14, 40);
            this.RefreshProgressBar.Maximum = ((long)(100));
            this.RefreshProgressBar.MinimumSize = new System.Drawing.Size(30, 30);
            this.RefreshProgressBar.Name = "RefreshProgressBar";
            this.RefreshProgressBar.ProgressColor1 = System.Drawing.Color.Orange;
            this.RefreshProgressBar.ProgressColor2 = System.Drawing.Color.Orange;
            this.RefreshProgressBar.ProgressShape = ra.CircularProgressBar._ProgressShape.Round;
            this.RefreshProgressBar.Size = new System.Drawing.Size(89, 89);
            this.RefreshProgressBar.TabIndex = 12;
            this.RefreshProgressBar.Text = "RequeryProgressBar";
            this.RefreshProgressBar.Value = ((long)(57));
            this.RefreshProgressBar.Visible = false;
            // 
            // DatabaseButton
            // 
            this.DatabaseButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("DatabaseButton.BackgroundImage")));
            this.DatabaseButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.DatabaseButton.FlatAppearance.BorderSize = 0;
            this.DatabaseButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.DatabaseButton.Location = new System.Drawing.Point(3, 201);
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
            this.SavePanel.Controls.Add(this.SaveFileCheckBox);
            this.SavePanel.Controls.Add(this.SaveDbCheckBox);
            this.SavePanel.Location = new System.Drawing.Point(29, 141);
            this.SavePanel.Name = "SavePanel";
            this.SavePanel.Size = new System.Drawing.Size(190, 54);
            this.SavePanel.TabIndex = 22;
            // 
            // SaveFileCheckBox
            // 
            this.SaveFileCheckBox.AutoSize = true;
            this.SaveFileCheckBox.Location = new System.Drawing.Point(3, 30);
            this.SaveFileCheckBox.Name = "SaveFileCheckBox";
            this.SaveFileCheckBox.Size = new System.Drawing.Size(150, 21);
            this.SaveFileCheckBox.TabIndex = 2;
            this.SaveFileCheckBox.Text = "Save results to files";
            this.SaveFileCheckBox.UseVisualStyleBackColor = true;
            this.SaveFileCheckBox.CheckedChanged += new System.EventHandler(this.SaveFileCheckBox_CheckedChanged);
            // 
            // SaveDbCheckBox
            // 
            this.SaveDbCheckBox.AutoSize = true;
            this.SaveDbCheckBox.Location = new System.Drawing.Point(3, 3);
            this.SaveDbCheckBox.Name = "SaveDbCheckBox";
            this.SaveDbCheckBox.Size = new System.Drawing.Size(184, 21);
            this.SaveDbCheckBox.TabIndex = 1;
            this.SaveDbCheckBox.Text = "Save results to database";
            this.SaveDbCheckBox.UseVisualStyleBackColor = true;
            this.SaveDbCheckBox.CheckedChanged += new System.EventHandler(this.SaveDbCheckBox_CheckedChanged);
            // 
            // DateRangeComboBox
            // 
            this.DateRangeComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.DateRangeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.DateRangeComboBox.FormattingEnabled = true;
            this.DateRangeComboBox.Location = new System.Drawing.Point(10, 71);
            this.DateRangeComboBox.Name = "DateRangeComboBox";
            this.DateRangeComboBox.Size = new System.Drawing.Size(236, 24);
            this.DateRangeComboBox.TabIndex = 19;
            this.DateRangeComboBox.SelectedIndexChanged += new System.EventHandler(this.DateRangeComboBox_SelectedIndexChanged);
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
            // ViewComboBox
            // 
            this.ViewComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.ViewComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ViewComboBox.FormattingEnabled = true;
            this.ViewComboBox.Location = new System.Drawing.Point(286, 120);
            this.ViewComboBox.Name = "ViewComboBox";
            this.ViewComboBox.Size = new System.Drawing.Size(236, 24);
            this.ViewComboBox.TabIndex = 11;
            this.ViewComboBox.SelectedIndexChanged += new System.EventHandler(this.ViewComboBox_SelectedIndexChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(283, 104);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(41, 17);
            this.label6.TabIndex = 10;
            this.label6.Text = "View:";
            // 
            // TimePeriodComboBox
            // 
            this.TimePeriodComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.TimePeriodComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.TimePeriodComboBox.FormattingEnabled = true;
            this.TimePeriodComboBox.Location = new System.Drawing.Point(286, 71);
            this.TimePeriodComboBox.Name = "TimePeriodComboBox";
            this.TimePeriodComboBox.Size = new System.Drawing.Size(236, 24);
            this.TimePeriodComboBox.TabIndex = 9;
            this.TimePeriodComboBox.SelectedIndexChanged += new System.EventHandler(this.TimePeriodComboBox_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(283, 54);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(87, 17);
            this.label5.TabIndex = 8;
            this.label5.Text = "Time period:";
            // 
            // EndDateTimePicker
            // 
            this.EndDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.EndDateTimePicker.Location = new System.Drawing.Point(42, 120);
            this.EndDateTimePicker.Name = "EndDateTimePicker";
            this.EndDateTimePicker.Size = new System.Drawing.Size(204, 23);
            this.EndDateTimePicker.TabIndex = 7;
            this.EndDateTimePicker.ValueChanged += new System.EventHandler(this.EndDateTimePicker_ValueChanged);
            // 
            // StartDateTimePicker
            // 
            this.StartDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.StartDateTimePicker.Location = new System.Drawing.Point(42, 96);
            this.StartDateTimePicker.Name = "StartDateTimePicker";
            this.StartDateTimePicker.Size = new System.Drawing.Size(204, 23);
            this.StartDateTimePicker.TabIndex = 5;
            this.StartDateTimePicker.ValueChanged += new System.EventHandler(this.StartDateTimePicker_ValueChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(7, 54);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(83, 17);
            this.label3.TabIndex = 4;
            this.label3.Text = "Date range:";
            // 
            // ProjectComboBox
            // 
            this.ProjectComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.ProjectComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ProjectComboBox.FormattingEnabled = true;
            this.ProjectComboBox.Location = new System.Drawing.Point(286, 21);
            this.ProjectComboBox.Name = "ProjectComboBox";
            this.ProjectComboBox.Size = new System.Drawing.Size(236, 24);
            this.ProjectComboBox.TabIndex = 3;
            this.ProjectComboBox.SelectedIndexChanged += new System.EventHandler(this.ProjectComboBox_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(283, 4);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(63, 17);
            this.label2.TabIndex = 2;
            this.label2.Text = "Projects:";
            // 
            // UserComboBox
            // 
            this.UserComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.UserComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.UserComboBox.FormattingEnabled = true;
            this.UserComboBox.Location = new System.Drawing.Point(10, 21);
            this.UserComboBox.Name = "UserComboBox";
            this.UserComboBox.Size = new System.Drawing.Size(236, 24);
            this.UserComboBox.TabIndex = 1;
            this.UserComboBox.SelectedIndexChanged += new System.EventHandler(this.UserComboBox_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 17);
            this.label1.TabIndex = 0;
            this.label1.Text = "Resources:";
            // 
            // DataGridView1
            // 
            this.DataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DataGridView1.Location = new System.Drawing.Point(3, 783);
            this.DataGridView1.Name = "DataGridView1";
            this.DataGridView1.Size = new System.Drawing.Size(300, 14);
            this.DataGridView1.TabIndex = 12;
            this.DataGridView1.Visible = false;
            // 
            // DatabaseLabel
            // 
            this.DatabaseLabel.AutoSize = true;
            this.DatabaseLabel.Location = new System.Drawing.Point(29, 198);
            this.DatabaseLabel.Name = "DatabaseLabel";
            this.DatabaseLabel.Size = new System.Drawing.Size(109, 17);
            this.DatabaseLabel.TabIndex = 24;
            this.DatabaseLabel.Text = "<connectstring>";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1200, 800);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Project Resource Allocation";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Shown += new System.EventHandler(this.Form1_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.Chart1)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.SettingsParentPanel.ResumeLayout(false);
            this.SettingsParentPanel.PerformLayout();
            this.SettingsPanel.ResumeLayout(false);
            this.SettingsPanel.PerformLayout();
            this.SettingsTableLayoutPanel.ResumeLayout(false);
            this.SettingsTableLayoutPanel.PerformLayout();
            this.RefreshPanel.ResumeLayout(false);
            this.RefreshPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.RefreshNumericUpDown)).EndInit();
            this.SavePanel.ResumeLayout(false);
            this.SavePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
