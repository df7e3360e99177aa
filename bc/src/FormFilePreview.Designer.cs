namespace bc {
    partial class FormFilePreview {
        private System.ComponentModel.IContainer components = null;
        private st.FilePreviewUserControl filePreviewUserControl1;
        /// <summary>
        /// CloseButton is both AcceptButton and CancelButton, so Enter and Esc both close the
        /// dialog with DialogResult.Cancel.
        /// </summary>
        private System.Windows.Forms.Button CloseButton;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            // components holds only designer-registered components; the child control and button
            // are disposed through the form's Controls collection by base.Dispose.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.filePreviewUserControl1 = new st.FilePreviewUserControl();
            this.CloseButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // filePreviewUserControl1
            // 
            this.filePreviewUserControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.filePreviewUserControl1.Location = new System.Drawing.Point(12, 12);
            this.filePreviewUserControl1.Name = "filePreviewUserControl1";
            this.filePreviewUserControl1.Size = new System.Drawing.Size(776, 184);
            this.filePreviewUserControl1.TabIndex = 0;
            this.filePreviewUserControl1.FileClick += new System.EventHandler<st.FilePreviewMouseEventArgs>(this.filePreviewUserControl1_FileClick);
            this.filePreviewUserControl1.FileDoubleClick += new System.EventHandler<st.FilePreviewMouseEventArgs>(this.filePreviewUserControl1_FileDoubleClick);
            // 
            // CloseButton
            // 
            this.CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CloseButton.Location = new System.Drawing.Point(363, 210);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(75, 23);
            this.CloseButton.TabIndex = 1;
            this.CloseButton.Text = "Close";
            this.CloseButton.UseVisualStyleBackColor = true;
            // 
            // FormFilePreview
            // 
            this.AcceptButton = this.CloseButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CloseButton;
            this.ClientSize = new System.Drawing.Size(800, 245);
            this.Controls.Add(this.CloseButton);
            this.Controls.Add(this.filePreviewUserControl1);
            this.Name = "FormFilePreview";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "File Preview";
            this.Shown += new System.EventHandler(this.FormFilePreview_Shown);
            this.ResumeLayout(false);

        }

        #endregion

    }
}
