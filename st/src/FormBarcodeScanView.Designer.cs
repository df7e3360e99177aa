using System;

namespace st
{
    partial class FormBarcodeScanView
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            InputTextBox = new System.Windows.Forms.TextBox();
            HelpLabel = new System.Windows.Forms.Label();
            BarcodePictureBox = new ConfigurableQualityPictureBox();
            StatusLabel = new System.Windows.Forms.Label();
            EmployeeLabel = new System.Windows.Forms.Label();
            ProjectLabel = new System.Windows.Forms.Label();
            OptionsMenuButton = new ImageButton();
            PromptOrderLabel = new System.Windows.Forms.Label();
            PromptEmployeeLabel = new System.Windows.Forms.Label();
            PromptJobLabel = new System.Windows.Forms.Label();
            PromptTaskLabel = new System.Windows.Forms.Label();
            EmployeePictureBox = new ConfigurableQualityPictureBox();
            JobPictureBox = new ConfigurableQualityPictureBox();
            TaskPictureBox = new ConfigurableQualityPictureBox();
            TaskLabel = new System.Windows.Forms.Label();
            ShotTimerRing = new ShotTimerRingControl();
            InputRowPanel = new System.Windows.Forms.Panel();
            SpeechMicButton = new ImageButton();
            TableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            TapToStartPanel = new System.Windows.Forms.TableLayoutPanel();
            tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            TapToStartCloseButton = new ImageButton();
            TapToStartClearButton = new ImageButton();
            TapToStartIcon = new ImageButton();
            label1 = new System.Windows.Forms.Label();
            TapToStartItemsTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)BarcodePictureBox).BeginInit();
            ((System.ComponentModel.ISupportInitialize)EmployeePictureBox).BeginInit();
            ((System.ComponentModel.ISupportInitialize)JobPictureBox).BeginInit();
            ((System.ComponentModel.ISupportInitialize)TaskPictureBox).BeginInit();
            TableLayoutPanel1.SuspendLayout();
            tableLayoutPanel2.SuspendLayout();
            tableLayoutPanel3.SuspendLayout();
            TapToStartPanel.SuspendLayout();
            tableLayoutPanel4.SuspendLayout();
            InputRowPanel.SuspendLayout();
            SuspendLayout();
            // 
            // InputTextBox
            // 
            InputTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            InputTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 36F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            InputTextBox.Location = new System.Drawing.Point(0, 0);
            InputTextBox.MinimumSize = new System.Drawing.Size(100, 30);
            InputTextBox.Multiline = true;
            InputTextBox.Name = "InputTextBox";
            InputTextBox.Size = new System.Drawing.Size(708, 148);
            InputTextBox.TabIndex = 1;
            InputTextBox.AcceptsTab = true;
            InputTextBox.TextChanged += new System.EventHandler(InputTextBox_TextChanged);
            // 
            // HelpLabel
            // 
            HelpLabel.AutoSize = true;
            HelpLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            HelpLabel.Location = new System.Drawing.Point(3, 0);
            HelpLabel.Name = "HelpLabel";
            HelpLabel.Size = new System.Drawing.Size(484, 20);
            HelpLabel.TabIndex = 2;
            HelpLabel.Text = "Scan employee, project, task or inventory. Scan STOP to stop timer.";
            // 
            // BarcodePictureBox
            // 
            BarcodePictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            BarcodePictureBox.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            BarcodePictureBox.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            BarcodePictureBox.Location = new System.Drawing.Point(12, 51);
            BarcodePictureBox.Name = "BarcodePictureBox";
            BarcodePictureBox.Size = new System.Drawing.Size(40, 40);
            BarcodePictureBox.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            BarcodePictureBox.TabIndex = 3;
            BarcodePictureBox.TabStop = false;
            BarcodePictureBox.Click += new System.EventHandler(BarcodePictureBox_Click);
            // 
            // StatusLabel
            // 
            StatusLabel.AutoSize = true;
            StatusLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            StatusLabel.Location = new System.Drawing.Point(3, 328);
            StatusLabel.Name = "StatusLabel";
            StatusLabel.Size = new System.Drawing.Size(56, 20);
            StatusLabel.TabIndex = 4;
            StatusLabel.Text = "Status";
            // 
            // EmployeeLabel
            // 
            EmployeeLabel.AutoSize = true;
            EmployeeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            EmployeeLabel.Location = new System.Drawing.Point(138, 0);
            EmployeeLabel.Name = "EmployeeLabel";
            EmployeeLabel.Size = new System.Drawing.Size(79, 20);
            EmployeeLabel.TabIndex = 5;
            EmployeeLabel.Text = "Employee";
            // 
            // ProjectLabel
            // 
            ProjectLabel.AutoSize = true;
            ProjectLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            ProjectLabel.Location = new System.Drawing.Point(138, 22);
            ProjectLabel.Name = "ProjectLabel";
            ProjectLabel.Size = new System.Drawing.Size(58, 20);
            ProjectLabel.TabIndex = 6;
            ProjectLabel.Text = "Project";
            // 
            // OptionsMenuButton
            // 
            OptionsMenuButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            OptionsMenuButton.FlatAppearance.BorderSize = 0;
            OptionsMenuButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            OptionsMenuButton.Location = new System.Drawing.Point(19, 1);
            OptionsMenuButton.Name = "OptionsMenuButton";
            OptionsMenuButton.Size = new System.Drawing.Size(24, 24);
            OptionsMenuButton.TabIndex = 19;
            OptionsMenuButton.Text = "X";
            OptionsMenuButton.UseVisualStyleBackColor = true;
            OptionsMenuButton.Click += new System.EventHandler(OptionsMenuButton_Click);
            // 
            // PromptOrderLabel
            // 
            PromptOrderLabel.AutoSize = true;
            PromptOrderLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            PromptOrderLabel.Location = new System.Drawing.Point(3, 216);
            PromptOrderLabel.Name = "PromptOrderLabel";
            PromptOrderLabel.Size = new System.Drawing.Size(136, 20);
            PromptOrderLabel.TabIndex = 20;
            PromptOrderLabel.Text = "Scan in this order:";
            // 
            // PromptEmployeeLabel
            // 
            PromptEmployeeLabel.AutoSize = true;
            PromptEmployeeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            PromptEmployeeLabel.Location = new System.Drawing.Point(45, 0);
            PromptEmployeeLabel.Name = "PromptEmployeeLabel";
            PromptEmployeeLabel.Size = new System.Drawing.Size(87, 20);
            PromptEmployeeLabel.TabIndex = 21;
            PromptEmployeeLabel.Text = "Employee: ";
            // 
            // PromptJobLabel
            // 
            PromptJobLabel.AutoSize = true;
            PromptJobLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            PromptJobLabel.Location = new System.Drawing.Point(45, 22);
            PromptJobLabel.Name = "PromptJobLabel";
            PromptJobLabel.Size = new System.Drawing.Size(43, 20);
            PromptJobLabel.TabIndex = 22;
            PromptJobLabel.Text = "Job: ";
            // 
            // PromptTaskLabel
            // 
            PromptTaskLabel.AutoSize = true;
            PromptTaskLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            PromptTaskLabel.Location = new System.Drawing.Point(45, 44);
            PromptTaskLabel.Name = "PromptTaskLabel";
            PromptTaskLabel.Size = new System.Drawing.Size(51, 20);
            PromptTaskLabel.TabIndex = 23;
            PromptTaskLabel.Text = "Task: ";
            // 
            // EmployeePictureBox
            // 
            EmployeePictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            EmployeePictureBox.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            EmployeePictureBox.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            EmployeePictureBox.Location = new System.Drawing.Point(23, 3);
            EmployeePictureBox.Name = "EmployeePictureBox";
            EmployeePictureBox.Size = new System.Drawing.Size(16, 16);
            EmployeePictureBox.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            EmployeePictureBox.TabIndex = 24;
            EmployeePictureBox.TabStop = false;
            // 
            // JobPictureBox
            // 
            JobPictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            JobPictureBox.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            JobPictureBox.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            JobPictureBox.Location = new System.Drawing.Point(23, 25);
            JobPictureBox.Name = "JobPictureBox";
            JobPictureBox.Size = new System.Drawing.Size(16, 16);
            JobPictureBox.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            JobPictureBox.TabIndex = 25;
            JobPictureBox.TabStop = false;
            // 
            // TaskPictureBox
            // 
            TaskPictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            TaskPictureBox.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            TaskPictureBox.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            TaskPictureBox.Location = new System.Drawing.Point(23, 47);
            TaskPictureBox.Name = "TaskPictureBox";
            TaskPictureBox.Size = new System.Drawing.Size(16, 16);
            TaskPictureBox.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            TaskPictureBox.TabIndex = 26;
            TaskPictureBox.TabStop = false;
            // 
            // TaskLabel
            // 
            TaskLabel.AutoSize = true;
            TaskLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            TaskLabel.Location = new System.Drawing.Point(138, 44);
            TaskLabel.Name = "TaskLabel";
            TaskLabel.Size = new System.Drawing.Size(43, 20);
            TaskLabel.TabIndex = 27;
            TaskLabel.Text = "Task";
            // 
            // ShotTimerRing
            // 
            ShotTimerRing.Location = new System.Drawing.Point(557, 0);
            ShotTimerRing.Name = "ShotTimerRing";
            ShotTimerRing.Size = new System.Drawing.Size(148, 148);
            ShotTimerRing.TabIndex = 33;
            ShotTimerRing.Visible = false;
            // 
            // InputRowPanel
            // 
            InputRowPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            InputRowPanel.Controls.Add(InputTextBox);
            InputRowPanel.Controls.Add(ShotTimerRing);
            InputRowPanel.Location = new System.Drawing.Point(3, 23);
            InputRowPanel.Name = "InputRowPanel";
            InputRowPanel.Size = new System.Drawing.Size(708, 148);
            InputRowPanel.TabIndex = 34;
            // 
            // SpeechMicButton
            // 
            SpeechMicButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            SpeechMicButton.FlatAppearance.BorderSize = 0;
            SpeechMicButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            SpeechMicButton.Location = new System.Drawing.Point(68, 1);
            SpeechMicButton.Name = "SpeechMicButton";
            SpeechMicButton.Size = new System.Drawing.Size(24, 24);
            SpeechMicButton.TabIndex = 28;
            SpeechMicButton.Text = "X";
            SpeechMicButton.UseVisualStyleBackColor = true;
            SpeechMicButton.Click += new System.EventHandler(SpeechMicButton_Click);
            // 
            // TableLayoutPanel1
            // 
            TableLayoutPanel1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            TableLayoutPanel1.AutoSize = true;
            TableLayoutPanel1.ColumnCount = 1;
            TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            TableLayoutPanel1.Controls.Add(tableLayoutPanel2, 0, 1);
            TableLayoutPanel1.Controls.Add(PromptOrderLabel, 0, 2);
            TableLayoutPanel1.Controls.Add(tableLayoutPanel3, 0, 3);
            TableLayoutPanel1.Controls.Add(StatusLabel, 0, 5);
            TableLayoutPanel1.Controls.Add(TapToStartPanel, 0, 0);
            TableLayoutPanel1.Location = new System.Drawing.Point(68, 32);
            TableLayoutPanel1.Name = "TableLayoutPanel1";
            TableLayoutPanel1.RowCount = 6;
            TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            TableLayoutPanel1.Size = new System.Drawing.Size(720, 422);
            TableLayoutPanel1.TabIndex = 30;
            // 
            // tableLayoutPanel2
            // 
            tableLayoutPanel2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            tableLayoutPanel2.AutoSize = true;
            tableLayoutPanel2.ColumnCount = 1;
            tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel2.Controls.Add(HelpLabel, 0, 0);
            tableLayoutPanel2.Controls.Add(InputRowPanel, 0, 1);
            tableLayoutPanel2.Location = new System.Drawing.Point(3, 47);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 2;
            tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel2.Size = new System.Drawing.Size(714, 166);
            tableLayoutPanel2.TabIndex = 30;
            // 
            // tableLayoutPanel3
            // 
            tableLayoutPanel3.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            tableLayoutPanel3.AutoSize = true;
            tableLayoutPanel3.ColumnCount = 4;
            tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tableLayoutPanel3.Controls.Add(EmployeePictureBox, 1, 0);
            tableLayoutPanel3.Controls.Add(EmployeeLabel, 3, 0);
            tableLayoutPanel3.Controls.Add(TaskLabel, 3, 2);
            tableLayoutPanel3.Controls.Add(PromptEmployeeLabel, 2, 0);
            tableLayoutPanel3.Controls.Add(JobPictureBox, 1, 1);
            tableLayoutPanel3.Controls.Add(TaskPictureBox, 1, 2);
            tableLayoutPanel3.Controls.Add(PromptJobLabel, 2, 1);
            tableLayoutPanel3.Controls.Add(ProjectLabel, 3, 1);
            tableLayoutPanel3.Controls.Add(PromptTaskLabel, 2, 2);
            tableLayoutPanel3.Location = new System.Drawing.Point(3, 239);
            tableLayoutPanel3.Name = "tableLayoutPanel3";
            tableLayoutPanel3.RowCount = 3;
            tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tableLayoutPanel3.Size = new System.Drawing.Size(714, 66);
            tableLayoutPanel3.TabIndex = 31;
            // 
            // TapToStartPanel
            // 
            TapToStartPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            TapToStartPanel.AutoSize = true;
            TapToStartPanel.BackColor = System.Drawing.Color.GhostWhite;
            TapToStartPanel.ColumnCount = 1;
            TapToStartPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            TapToStartPanel.Controls.Add(tableLayoutPanel4, 0, 0);
            TapToStartPanel.Controls.Add(TapToStartItemsTableLayoutPanel, 0, 1);
            TapToStartPanel.Location = new System.Drawing.Point(3, 3);
            TapToStartPanel.Name = "TapToStartPanel";
            TapToStartPanel.RowCount = 2;
            TapToStartPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
            TapToStartPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            TapToStartPanel.Size = new System.Drawing.Size(714, 38);
            TapToStartPanel.TabIndex = 32;
            TapToStartPanel.Visible = false;
            // 
            // tableLayoutPanel4
            // 
            tableLayoutPanel4.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            tableLayoutPanel4.ColumnCount = 5;
            tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 26F));
            tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 26F));
            tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 26F));
            tableLayoutPanel4.Controls.Add(TapToStartCloseButton, 4, 0);
            tableLayoutPanel4.Controls.Add(TapToStartClearButton, 2, 0);
            tableLayoutPanel4.Controls.Add(TapToStartIcon, 0, 0);
            tableLayoutPanel4.Controls.Add(label1, 1, 0);
            tableLayoutPanel4.Location = new System.Drawing.Point(3, 3);
            tableLayoutPanel4.Name = "tableLayoutPanel4";
            tableLayoutPanel4.RowCount = 1;
            tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel4.Size = new System.Drawing.Size(708, 26);
            tableLayoutPanel4.TabIndex = 0;
            // 
            // TapToStartCloseButton
            // 
            TapToStartCloseButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            TapToStartCloseButton.FlatAppearance.BorderSize = 0;
            TapToStartCloseButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            TapToStartCloseButton.Location = new System.Drawing.Point(685, 3);
            TapToStartCloseButton.Name = "TapToStartCloseButton";
            TapToStartCloseButton.Size = new System.Drawing.Size(20, 20);
            TapToStartCloseButton.TabIndex = 31;
            TapToStartCloseButton.Text = "X";
            TapToStartCloseButton.UseVisualStyleBackColor = true;
            TapToStartCloseButton.Click += new System.EventHandler(TapToStartCloseButton_Click);
            // 
            // TapToStartClearButton
            // 
            TapToStartClearButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            TapToStartClearButton.FlatAppearance.BorderSize = 0;
            TapToStartClearButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            TapToStartClearButton.Location = new System.Drawing.Point(649, 3);
            TapToStartClearButton.Name = "TapToStartClearButton";
            TapToStartClearButton.Size = new System.Drawing.Size(20, 20);
            TapToStartClearButton.TabIndex = 31;
            TapToStartClearButton.Text = "X";
            TapToStartClearButton.UseVisualStyleBackColor = true;
            TapToStartClearButton.Click += new System.EventHandler(TapToStartClearButton_Click);
            // 
            // TapToStartIcon
            // 
            TapToStartIcon.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            TapToStartIcon.FlatAppearance.BorderSize = 0;
            TapToStartIcon.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            TapToStartIcon.Location = new System.Drawing.Point(3, 3);
            TapToStartIcon.Name = "TapToStartIcon";
            TapToStartIcon.Size = new System.Drawing.Size(20, 20);
            TapToStartIcon.TabIndex = 31;
            TapToStartIcon.Text = "X";
            TapToStartIcon.UseVisualStyleBackColor = true;
            TapToStartIcon.Click += new System.EventHandler(TapToStartIcon_Click);
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            label1.Location = new System.Drawing.Point(29, 0);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(124, 24);
            label1.TabIndex = 32;
            label1.Text = "Tap To Start";
            // 
            // TapToStartItemsTableLayoutPanel
            // 
            TapToStartItemsTableLayoutPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            TapToStartItemsTableLayoutPanel.AutoSize = true;
            TapToStartItemsTableLayoutPanel.ColumnCount = 2;
            TapToStartItemsTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            TapToStartItemsTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            TapToStartItemsTableLayoutPanel.Location = new System.Drawing.Point(3, 35);
            TapToStartItemsTableLayoutPanel.Name = "TapToStartItemsTableLayoutPanel";
            TapToStartItemsTableLayoutPanel.RowCount = 1;
            TapToStartItemsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            TapToStartItemsTableLayoutPanel.Size = new System.Drawing.Size(708, 0);
            TapToStartItemsTableLayoutPanel.TabIndex = 1;
            // 
            // FormBarcodeScanView
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(800, 450);
            Controls.Add(SpeechMicButton);
            Controls.Add(OptionsMenuButton);
            Controls.Add(BarcodePictureBox);
            Controls.Add(TableLayoutPanel1);
            Name = "FormBarcodeScanView";
            Text = "FormBarcodeScanView";
            Shown += new System.EventHandler(FormBarcodeScanView_Shown);
            ((System.ComponentModel.ISupportInitialize)BarcodePictureBox).EndInit();
            ((System.ComponentModel.ISupportInitialize)EmployeePictureBox).EndInit();
            ((System.ComponentModel.ISupportInitialize)JobPictureBox).EndInit();
            ((System.ComponentModel.ISupportInitialize)TaskPictureBox).EndInit();
            TableLayoutPanel1.ResumeLayout(false);
            TableLayoutPanel1.PerformLayout();
            tableLayoutPanel2.ResumeLayout(false);
            tableLayoutPanel2.PerformLayout();
            tableLayoutPanel3.ResumeLayout(false);
            tableLayoutPanel3.PerformLayout();
            TapToStartPanel.ResumeLayout(false);
            TapToStartPanel.PerformLayout();
            tableLayoutPanel4.ResumeLayout(false);
            tableLayoutPanel4.PerformLayout();
            InputRowPanel.ResumeLayout(false);
            InputRowPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();

        }

        #endregion

        System.Windows.Forms.TextBox InputTextBox;
        System.Windows.Forms.Label HelpLabel;
        ConfigurableQualityPictureBox BarcodePictureBox;
        System.Windows.Forms.Label StatusLabel;
        System.Windows.Forms.Label EmployeeLabel;
        System.Windows.Forms.Label ProjectLabel;
        protected ImageButton OptionsMenuButton;
        System.Windows.Forms.Label PromptOrderLabel;
        System.Windows.Forms.Label PromptEmployeeLabel;
        System.Windows.Forms.Label PromptJobLabel;
        System.Windows.Forms.Label PromptTaskLabel;
        System.Windows.Forms.TableLayoutPanel TableLayoutPanel1;
        System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        ConfigurableQualityPictureBox EmployeePictureBox;
        ConfigurableQualityPictureBox JobPictureBox;
        ConfigurableQualityPictureBox TaskPictureBox;
        System.Windows.Forms.Label TaskLabel;
        ShotTimerRingControl ShotTimerRing;
        System.Windows.Forms.Panel InputRowPanel;
        System.Windows.Forms.TableLayoutPanel TapToStartPanel;
        System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        protected ImageButton TapToStartIcon;
        protected ImageButton TapToStartClearButton;
        protected ImageButton TapToStartCloseButton;
        System.Windows.Forms.Label label1;
        System.Windows.Forms.TableLayoutPanel TapToStartItemsTableLayoutPanel;
        protected ImageButton SpeechMicButton;
    }
}
