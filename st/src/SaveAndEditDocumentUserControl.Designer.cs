namespace st
{
    partial class SaveAndEditDocumentUserControl
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.FileImageButton = new st.ImageButton();
            this.CreatedLabel = new System.Windows.Forms.Label();
            this.ModifiedLabel = new System.Windows.Forms.Label();
            this.PathLinkLabel = new System.Windows.Forms.LinkLabel();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.FileImageButton, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.CreatedLabel, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.ModifiedLabel, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.PathLinkLabel, 0, 4);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(372, 322);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // FileImageButton
            // 
            this.FileImageButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.FileImageButton.Location = new System.Drawing.Point(3, 3);
            this.FileImageButton.Name = "FileImageButton";
            this.FileImageButton.Size = new System.Drawing.Size(366, 277);
            this.FileImageButton.TabIndex = 1;
            this.FileImageButton.Text = "document image";
            this.FileImageButton.UseVisualStyleBackColor = true;
            this.FileImageButton.Click += new System.EventHandler(this.FileImageButton_Click);
            // 
            // CreatedLabel
            // 
            this.CreatedLabel.AutoSize = true;
            this.CreatedLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CreatedLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.CreatedLabel.Location = new System.Drawing.Point(3, 283);
            this.CreatedLabel.Name = "CreatedLabel";
            this.CreatedLabel.Size = new System.Drawing.Size(74, 13);
            this.CreatedLabel.TabIndex = 2;
            this.CreatedLabel.Text = "[creation date]";
            // 
            // ModifiedLabel
            // 
            this.ModifiedLabel.AutoSize = true;
            this.ModifiedLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ModifiedLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.ModifiedLabel.Location = new System.Drawing.Point(3, 296);
            this.ModifiedLabel.Name = "ModifiedLabel";
            this.ModifiedLabel.Size = new System.Drawing.Size(92, 13);
            this.ModifiedLabel.TabIndex = 3;
            this.ModifiedLabel.Text = "[modification date]";
            // 
            // PathLinkLabel
            // 
            this.PathLinkLabel.AutoSize = true;
            this.PathLinkLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PathLinkLabel.Location = new System.Drawing.Point(3, 309);
            this.PathLinkLabel.Name = "PathLinkLabel";
            this.PathLinkLabel.Size = new System.Drawing.Size(60, 13);
            this.PathLinkLabel.TabIndex = 4;
            this.PathLinkLabel.TabStop = true;
            this.PathLinkLabel.Text = "[pathname]";
            this.PathLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.PathLinkLabel_LinkClicked);
            // 
            // SaveAndEditDocumentUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "SaveAndEditDocumentUserControl";
            this.Size = new System.Drawing.Size(372, 322);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private ImageButton FileImageButton;
        private System.Windows.Forms.Label CreatedLabel;
        private System.Windows.Forms.Label ModifiedLabel;
        private System.Windows.Forms.LinkLabel PathLinkLabel;
    }
}
