namespace st
{
    partial class RptStyleEditorLineStyleForm
    {
        private System.ComponentModel.IContainer components = null;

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
            this.OkBtn = new System.Windows.Forms.Button();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.FillColorButton = new System.Windows.Forms.Button();
            this.LineColorButton = new System.Windows.Forms.Button();
            this.LineWeightComboBox = new System.Windows.Forms.ComboBox();
            this.LineStyleComboBox = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // OkBtn
            // 
            this.OkBtn.Location = new System.Drawing.Point(58, 211);
            this.OkBtn.Name = "OkBtn";
            this.OkBtn.Size = new System.Drawing.Size(146, 23);
            this.OkBtn.TabIndex = 0;
            this.OkBtn.Text = "✔  Save and Close";
            this.OkBtn.UseVisualStyleBackColor = true;
            this.OkBtn.Click += new System.EventHandler(this.OkBtn_Click);
            // 
            // CancelBtn
            // 
            this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelBtn.Location = new System.Drawing.Point(260, 211);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new System.Drawing.Size(75, 23);
            this.CancelBtn.TabIndex = 1;
            this.CancelBtn.Text = "Cancel";
            this.CancelBtn.UseVisualStyleBackColor = true;
            // 
            // FillColorButton
            // 
            this.FillColorButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FillColorButton.Location = new System.Drawing.Point(91, 19);
            this.FillColorButton.Name = "FillColorButton";
            this.FillColorButton.Size = new System.Drawing.Size(210, 32);
            this.FillColorButton.TabIndex = 5;
            this.FillColorButton.Text = "Fill Color...";
            this.FillColorButton.UseVisualStyleBackColor = true;
            this.FillColorButton.Click += new System.EventHandler(this.FillColorButton_Click);
            // 
            // LineColorButton
            // 
            this.LineColorButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LineColorButton.Location = new System.Drawing.Point(91, 80);
            this.LineColorButton.Name = "LineColorButton";
            this.LineColorButton.Size = new System.Drawing.Size(210, 32);
            this.LineColorButton.TabIndex = 6;
            this.LineColorButton.Text = "Line Color...";
            this.LineColorButton.UseVisualStyleBackColor = true;
            this.LineColorButton.Click += new System.EventHandler(this.LineColorButton_Click);
            // 
            // LineWeightComboBox
            // 
            this.LineWeightComboBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LineWeightComboBox.FormattingEnabled = true;
            this.LineWeightComboBox.Location = new System.Drawing.Point(91, 119);
            this.LineWeightComboBox.Name = "LineWeightComboBox";
            this.LineWeightComboBox.Size = new System.Drawing.Size(210, 24);
            this.LineWeightComboBox.TabIndex = 7;
            this.LineWeightComboBox.SelectedIndexChanged += new System.EventHandler(this.LineWeightComboBox_SelectedIndexChanged);
            // 
            // LineStyleComboBox
            // 
            this.LineStyleComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.LineStyleComboBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LineStyleComboBox.FormattingEnabled = true;
            this.LineStyleComboBox.Location = new System.Drawing.Point(91, 148);
            this.LineStyleComboBox.Name = "LineStyleComboBox";
            this.LineStyleComboBox.Size = new System.Drawing.Size(210, 24);
            this.LineStyleComboBox.TabIndex = 8;
            this.LineStyleComboBox.SelectedIndexChanged += new System.EventHandler(this.LineStyleComboBox_SelectedIndexChanged);
            // 
            // RptStyleEditorLineStyleForm
            // 
            this.AcceptButton = this.OkBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CancelBtn;
            this.ClientSize = new System.Drawing.Size(393, 246);
            this.Controls.Add(this.LineStyleComboBox);
            this.Controls.Add(this.LineWeightComboBox);
            this.Controls.Add(this.LineColorButton);
            this.Controls.Add(this.FillColorButton);
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.OkBtn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "RptStyleEditorLineStyleForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Line and Fill Styles";
            this.Load += new System.EventHandler(this.RptStyleEditorLineStyleForm_Load);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button OkBtn;
        private System.Windows.Forms.Button CancelBtn;
        private System.Windows.Forms.Button FillColorButton;
        private System.Windows.Forms.Button LineColorButton;
        private System.Windows.Forms.ComboBox LineWeightComboBox;
        private System.Windows.Forms.ComboBox LineStyleComboBox;
    }
}
