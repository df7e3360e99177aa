namespace st
{
    partial class FormGoogleExport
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
            this.GoogleLogoPictureBox = new System.Windows.Forms.PictureBox();
            this.DescriptionLabel = new System.Windows.Forms.Label();
            this.DocIconPictureBox = new System.Windows.Forms.PictureBox();
            this.SheetNameLabel = new System.Windows.Forms.Label();
            this.SheetNameTextBox = new System.Windows.Forms.TextBox();
            this.AddDateCheckBox = new System.Windows.Forms.CheckBox();
            this.FolderIconPictureBox = new System.Windows.Forms.PictureBox();
            this.DriveFolderLabel = new System.Windows.Forms.Label();
            this.DriveFolderTextBox = new System.Windows.Forms.TextBox();
            this.OverrideCheckBox = new System.Windows.Forms.CheckBox();
            this.SeparatorPanel = new System.Windows.Forms.Panel();
            this.RememberSettingsCheckBox = new System.Windows.Forms.CheckBox();
            this.AltHintLabel = new System.Windows.Forms.Label();
            this.ExportButton = new System.Windows.Forms.Button();
            this.CancelExportButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.GoogleLogoPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DocIconPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.FolderIconPictureBox)).BeginInit();
            this.SuspendLayout();
            //
            // GoogleLogoPictureBox
            //
            this.GoogleLogoPictureBox.Location = new System.Drawing.Point(12, 12);
            this.GoogleLogoPictureBox.Name = "GoogleLogoPictureBox";
            this.GoogleLogoPictureBox.Size = new System.Drawing.Size(32, 32);
            this.GoogleLogoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.GoogleLogoPictureBox.TabIndex = 0;
            this.GoogleLogoPictureBox.TabStop = false;
            //
            // DescriptionLabel
            //
            this.DescriptionLabel.Location = new System.Drawing.Point(54, 12);
            this.DescriptionLabel.Name = "DescriptionLabel";
            this.DescriptionLabel.Size = new System.Drawing.Size(418, 32);
            this.DescriptionLabel.TabIndex = 1;
            this.DescriptionLabel.Text = "Export the current view to a Google Sheet.";
            this.DescriptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // DocIconPictureBox
            //
            this.DocIconPictureBox.Location = new System.Drawing.Point(12, 83);
            this.DocIconPictureBox.Name = "DocIconPictureBox";
            this.DocIconPictureBox.Size = new System.Drawing.Size(16, 16);
            this.DocIconPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.DocIconPictureBox.TabIndex = 0;
            this.DocIconPictureBox.TabStop = false;
            //
            // SheetNameLabel
            //
            this.SheetNameLabel.Location = new System.Drawing.Point(32, 80);
            this.SheetNameLabel.Name = "SheetNameLabel";
            this.SheetNameLabel.Size = new System.Drawing.Size(100, 21);
            this.SheetNameLabel.TabIndex = 2;
            this.SheetNameLabel.Text = "Sheet name";
            this.SheetNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // SheetNameTextBox
            //
            this.SheetNameTextBox.Location = new System.Drawing.Point(140, 81);
            this.SheetNameTextBox.Name = "SheetNameTextBox";
            this.SheetNameTextBox.Size = new System.Drawing.Size(332, 20);
            this.SheetNameTextBox.TabIndex = 3;
            //
            // AddDateCheckBox
            //
            this.AddDateCheckBox.Location = new System.Drawing.Point(140, 109);
            this.AddDateCheckBox.Name = "AddDateCheckBox";
            this.AddDateCheckBox.Size = new System.Drawing.Size(332, 17);
            this.AddDateCheckBox.TabIndex = 4;
            this.AddDateCheckBox.Text = "Add today's date as a suffix";
            this.AddDateCheckBox.UseVisualStyleBackColor = true;
            //
            // FolderIconPictureBox
            //
            this.FolderIconPictureBox.Location = new System.Drawing.Point(12, 143);
            this.FolderIconPictureBox.Name = "FolderIconPictureBox";
            this.FolderIconPictureBox.Size = new System.Drawing.Size(16, 16);
            this.FolderIconPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.FolderIconPictureBox.TabIndex = 0;
            this.FolderIconPictureBox.TabStop = false;
            //
            // DriveFolderLabel
            //
            this.DriveFolderLabel.Location = new System.Drawing.Point(32, 140);
            this.DriveFolderLabel.Name = "DriveFolderLabel";
            this.DriveFolderLabel.Size = new System.Drawing.Size(100, 21);
            this.DriveFolderLabel.TabIndex = 5;
            this.DriveFolderLabel.Text = "Drive folder";
            this.DriveFolderLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // DriveFolderTextBox
            //
            this.DriveFolderTextBox.Location = new System.Drawing.Point(140, 141);
            this.DriveFolderTextBox.Name = "DriveFolderTextBox";
            this.DriveFolderTextBox.Size = new System.Drawing.Size(332, 20);
            this.DriveFolderTextBox.TabIndex = 6;
            //
            // OverrideCheckBox
            //
            this.OverrideCheckBox.Location = new System.Drawing.Point(140, 169);
            this.OverrideCheckBox.Name = "OverrideCheckBox";
            this.OverrideCheckBox.Size = new System.Drawing.Size(332, 17);
            this.OverrideCheckBox.TabIndex = 7;
            this.OverrideCheckBox.Text = "Override existing sheet if folder and name matches";
            this.OverrideCheckBox.UseVisualStyleBackColor = true;
            //
            // SeparatorPanel
            //
            this.SeparatorPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.SeparatorPanel.Location = new System.Drawing.Point(12, 200);
            this.SeparatorPanel.Name = "SeparatorPanel";
            this.SeparatorPanel.Size = new System.Drawing.Size(460, 1);
            this.SeparatorPanel.TabIndex = 8;
            //
            // RememberSettingsCheckBox
            //
            this.RememberSettingsCheckBox.AutoSize = true;
            this.RememberSettingsCheckBox.Location = new System.Drawing.Point(12, 212);
            this.RememberSettingsCheckBox.Name = "RememberSettingsCheckBox";
            this.RememberSettingsCheckBox.Size = new System.Drawing.Size(145, 17);
            this.RememberSettingsCheckBox.TabIndex = 9;
            this.RememberSettingsCheckBox.Text = "Remember these settings";
            this.RememberSettingsCheckBox.UseVisualStyleBackColor = true;
            //
            // AltHintLabel
            //
            this.AltHintLabel.AutoSize = true;
            this.AltHintLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            this.AltHintLabel.Location = new System.Drawing.Point(163, 213);
            this.AltHintLabel.Name = "AltHintLabel";
            this.AltHintLabel.TabIndex = 10;
            this.AltHintLabel.Text = "(hold Shift to reopen this dialog)";
            //
            // ExportButton
            //
            this.ExportButton.Location = new System.Drawing.Point(101, 244);
            this.ExportButton.Name = "ExportButton";
            this.ExportButton.Size = new System.Drawing.Size(130, 25);
            this.ExportButton.TabIndex = 11;
            this.ExportButton.Text = "Export";
            this.ExportButton.UseVisualStyleBackColor = true;
            this.ExportButton.Click += new System.EventHandler(this.ExportButton_Click);
            //
            // CancelExportButton
            //
            this.CancelExportButton.Location = new System.Drawing.Point(249, 244);
            this.CancelExportButton.Name = "CancelExportButton";
            this.CancelExportButton.Size = new System.Drawing.Size(130, 25);
            this.CancelExportButton.TabIndex = 12;
            this.CancelExportButton.Text = "Cancel";
            this.CancelExportButton.UseVisualStyleBackColor = true;
            this.CancelExportButton.Click += new System.EventHandler(this.CancelButton_Click);
            //
            // FormGoogleExport
            //
            this.AcceptButton = this.ExportButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CancelExportButton;
            this.ClientSize = new System.Drawing.Size(484, 282);
            this.Controls.Add(this.AltHintLabel);
            this.Controls.Add(this.RememberSettingsCheckBox);
            this.Controls.Add(this.SeparatorPanel);
            this.Controls.Add(this.OverrideCheckBox);
            this.Controls.Add(this.DriveFolderLabel);
            this.Controls.Add(this.DriveFolderTextBox);
            this.Controls.Add(this.FolderIconPictureBox);
            this.Controls.Add(this.AddDateCheckBox);
            this.Controls.Add(this.SheetNameTextBox);
            this.Controls.Add(this.SheetNameLabel);
            this.Controls.Add(this.DocIconPictureBox);
            this.Controls.Add(this.DescriptionLabel);
            this.Controls.Add(this.GoogleLogoPictureBox);
            this.Controls.Add(this.ExportButton);
            this.Controls.Add(this.CancelExportButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormGoogleExport";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Export to Google Sheets";
            this.Load += new System.EventHandler(this.FormGoogleExport_Load);
            ((System.ComponentModel.ISupportInitialize)(this.GoogleLogoPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.DocIconPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.FolderIconPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.PictureBox GoogleLogoPictureBox;
        private System.Windows.Forms.Label DescriptionLabel;
        private System.Windows.Forms.PictureBox DocIconPictureBox;
        private System.Windows.Forms.Label SheetNameLabel;
        private System.Windows.Forms.TextBox SheetNameTextBox;
        private System.Windows.Forms.CheckBox AddDateCheckBox;
        private System.Windows.Forms.PictureBox FolderIconPictureBox;
        private System.Windows.Forms.Label DriveFolderLabel;
        private System.Windows.Forms.TextBox DriveFolderTextBox;
        private System.Windows.Forms.CheckBox OverrideCheckBox;
        private System.Windows.Forms.Panel SeparatorPanel;
        private System.Windows.Forms.CheckBox RememberSettingsCheckBox;
        private System.Windows.Forms.Label AltHintLabel;
        private System.Windows.Forms.Button ExportButton;
        private System.Windows.Forms.Button CancelExportButton;
    }
}
