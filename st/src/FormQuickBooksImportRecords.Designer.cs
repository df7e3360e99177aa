namespace st {
  partial class FormQuickBooksImportRecords {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent() {
            tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            RecordDisplayPanel = new System.Windows.Forms.Panel();
            ObjectDescriptionLabel = new System.Windows.Forms.Label();
            ObjectTypeLabel = new System.Windows.Forms.Label();
            ObjectImagePictureBox = new ConfigurableQualityPictureBox();
            PropertyGrid1 = new ExtendedPropertyGrid();
            OKBtn = new System.Windows.Forms.Button();
            tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            progressBar1 = new System.Windows.Forms.ProgressBar();
            ProgressLabel = new System.Windows.Forms.Label();
            tableLayoutPanel1.SuspendLayout();
            RecordDisplayPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)ObjectImagePictureBox).BeginInit();
            tableLayoutPanel3.SuspendLayout();
            SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(RecordDisplayPanel, 0, 0);
            tableLayoutPanel1.Controls.Add(PropertyGrid1, 0, 1);
            tableLayoutPanel1.Controls.Add(OKBtn, 0, 4);
            tableLayoutPanel1.Controls.Add(tableLayoutPanel3, 0, 3);
            tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 5;
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 70.12106F));
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 5.173478F));
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 10.68124F));
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 14.02421F));
            tableLayoutPanel1.Size = new System.Drawing.Size(503, 490);
            tableLayoutPanel1.TabIndex = 0;
            // 
            // RecordDisplayPanel
            // 
            RecordDisplayPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            RecordDisplayPanel.BackColor = System.Drawing.Color.AliceBlue;
            RecordDisplayPanel.Controls.Add(ObjectDescriptionLabel);
            RecordDisplayPanel.Controls.Add(ObjectTypeLabel);
            RecordDisplayPanel.Controls.Add(ObjectImagePictureBox);
            RecordDisplayPanel.Location = new System.Drawing.Point(3, 3);
            RecordDisplayPanel.Name = "RecordDisplayPanel";
            RecordDisplayPanel.Size = new System.Drawing.Size(497, 44);
            RecordDisplayPanel.TabIndex = 3;
            // 
            // ObjectDescriptionLabel
            // 
            ObjectDescriptionLabel.AutoSize = true;
            ObjectDescriptionLabel.BackColor = System.Drawing.Color.Transparent;
            ObjectDescriptionLabel.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            ObjectDescriptionLabel.Location = new System.Drawing.Point(64, 31);
            ObjectDescriptionLabel.Name = "ObjectDescriptionLabel";
            ObjectDescriptionLabel.Size = new System.Drawing.Size(81, 13);
            ObjectDescriptionLabel.TabIndex = 2;
            ObjectDescriptionLabel.Text = "Item description";
            // 
            // ObjectTypeLabel
            // 
            ObjectTypeLabel.AutoSize = true;
            ObjectTypeLabel.BackColor = System.Drawing.Color.Transparent;
            ObjectTypeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 16F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            ObjectTypeLabel.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            ObjectTypeLabel.Location = new System.Drawing.Point(59, 4);
            ObjectTypeLabel.Name = "ObjectTypeLabel";
            ObjectTypeLabel.Size = new System.Drawing.Size(125, 26);
            ObjectTypeLabel.TabIndex = 1;
            ObjectTypeLabel.Text = "Item name";
            // 
            // ObjectImagePictureBox
            // 
            ObjectImagePictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            ObjectImagePictureBox.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            ObjectImagePictureBox.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            ObjectImagePictureBox.Location = new System.Drawing.Point(13, 4);
            ObjectImagePictureBox.Name = "ObjectImagePictureBox";
            ObjectImagePictureBox.Size = new System.Drawing.Size(40, 40);
            ObjectImagePictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            ObjectImagePictureBox.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            ObjectImagePictureBox.TabIndex = 0;
            ObjectImagePictureBox.TabStop = false;
            // 
            // PropertyGrid1
            // 
            PropertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            PropertyGrid1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            PropertyGrid1.Location = new System.Drawing.Point(3, 53);
            PropertyGrid1.Name = "PropertyGrid1";
            PropertyGrid1.Size = new System.Drawing.Size(497, 302);
            PropertyGrid1.TabIndex = 0;
            // 
            // OKBtn
            // 
            OKBtn.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            OKBtn.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            OKBtn.Location = new System.Drawing.Point(3, 429);
            OKBtn.Name = "OKBtn";
            OKBtn.Size = new System.Drawing.Size(497, 58);
            OKBtn.TabIndex = 1;
            OKBtn.Text = "Import Now";
            OKBtn.UseVisualStyleBackColor = true;
            OKBtn.Click += OKBtn_Click;
            // 
            // tableLayoutPanel3
            // 
            tableLayoutPanel3.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            tableLayoutPanel3.ColumnCount = 1;
            tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tableLayoutPanel3.Controls.Add(progressBar1, 0, 0);
            tableLayoutPanel3.Controls.Add(ProgressLabel, 0, 1);
            tableLayoutPanel3.Location = new System.Drawing.Point(3, 383);
            tableLayoutPanel3.Name = "tableLayoutPanel3";
            tableLayoutPanel3.RowCount = 2;
            tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            tableLayoutPanel3.Size = new System.Drawing.Size(497, 40);
            tableLayoutPanel3.TabIndex = 5;
            // 
            // progressBar1
            // 
            progressBar1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            progressBar1.ForeColor = System.Drawing.SystemColors.ControlText;
            progressBar1.Location = new System.Drawing.Point(3, 3);
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new System.Drawing.Size(491, 8);
            progressBar1.TabIndex = 0;
            progressBar1.Visible = false;
            // 
            // ProgressLabel
            // 
            ProgressLabel.AutoSize = true;
            ProgressLabel.Location = new System.Drawing.Point(3, 20);
            ProgressLabel.Name = "ProgressLabel";
            ProgressLabel.Size = new System.Drawing.Size(48, 13);
            ProgressLabel.TabIndex = 1;
            ProgressLabel.Text = "Progress";
            ProgressLabel.Visible = false;
            // 
            // FormQuickBooksImportRecords
            // 
            AcceptButton = OKBtn;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(503, 490);
            Controls.Add(tableLayoutPanel1);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormQuickBooksImportRecords";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Import From QuickBooks";
            FormClosed += FormQuickBooksImportRecords_FormClosed;
            Shown += FormQuickBooksImportRecords_Shown;
            KeyDown += FormQuickBooksImportRecords_KeyDown;
            tableLayoutPanel1.ResumeLayout(false);
            RecordDisplayPanel.ResumeLayout(false);
            RecordDisplayPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)ObjectImagePictureBox).EndInit();
            tableLayoutPanel3.ResumeLayout(false);
            tableLayoutPanel3.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private ExtendedPropertyGrid PropertyGrid1;
        private System.Windows.Forms.Button OKBtn;
        private System.Windows.Forms.Panel RecordDisplayPanel;
        private System.Windows.Forms.Label ObjectDescriptionLabel;
        private System.Windows.Forms.Label ObjectTypeLabel;
        private ConfigurableQualityPictureBox ObjectImagePictureBox;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label ProgressLabel;
    }
}
