namespace st
{
    partial class FilterDetailUserControl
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
            this.DetailLabel = new System.Windows.Forms.Label();
            this.DeleteButton = new st.ImageButton();
            this.SuspendLayout();
            // 
            // DetailLabel
            // 
            this.DetailLabel.AutoSize = true;
            this.DetailLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DetailLabel.Location = new System.Drawing.Point(-5, 0);
            this.DetailLabel.Margin = new System.Windows.Forms.Padding(0);
            this.DetailLabel.Name = "DetailLabel";
            this.DetailLabel.Size = new System.Drawing.Size(55, 20);
            this.DetailLabel.TabIndex = 0;
            this.DetailLabel.Text = "details";
            this.DetailLabel.Click += new System.EventHandler(this.DetailLabel_Click);
            // 
            // DeleteButton
            // 
            this.DeleteButton.Location = new System.Drawing.Point(117, 0);
            this.DeleteButton.Name = "DeleteButton";
            this.DeleteButton.Size = new System.Drawing.Size(12, 12);
            this.DeleteButton.TabIndex = 1;
            this.DeleteButton.Text = "X";
            this.DeleteButton.UseVisualStyleBackColor = true;
            this.DeleteButton.Click += new System.EventHandler(this.DeleteButton_Click);
            // 
            // FilterDetailUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.DeleteButton);
            this.Controls.Add(this.DetailLabel);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "FilterDetailUserControl";
            this.Size = new System.Drawing.Size(159, 22);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public System.Windows.Forms.Label DetailLabel;
        public st.ImageButton DeleteButton;
    }
}
