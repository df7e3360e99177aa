/*
 * Modal dialog that asks whether a report should be saved to the database or to disk. The caller
 * shows it, checks DialogResult for OK, then reads the public DatabaseRadioButton and
 * HardDriveRadioButton to learn the choice.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using st;
using cysafen;

namespace st
{
    public class FormReportSaveOptions : Form
	{


        public FormReportSaveOptions()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Icons are requested at 32 pixels to fit the 32 by 32 picture boxes.
		/// </summary>
		private void FormReportSaveOptions_Load(object sender, EventArgs e)
		{
            DatabasePictureBox.Image =
                cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.DATABASE, 32);

            HardDrivePictureBox.Image =
                cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.HARD_DRIVE, 32);
		}

		/// <summary>
		/// Only this button yields OK; Enter also triggers it, because it is the form's
		/// AcceptButton.
		/// </summary>
		private void SaveBtn_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			Close();
		}

        /// <summary>
        /// Escape reaches this handler too, because CancelBtn is the form's CancelButton.
        /// </summary>
        private void CancelBtn_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            Close();
        }


        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox DatabasePictureBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox HardDrivePictureBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button SaveBtn;
        private System.Windows.Forms.Button CancelBtn;
        /// <summary>
        /// Public so the caller can read the choice after the dialog closes; the database option
        /// starts checked.
        /// </summary>
        public System.Windows.Forms.RadioButton DatabaseRadioButton;
        public System.Windows.Forms.RadioButton HardDriveRadioButton;


        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.DatabasePictureBox = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.HardDrivePictureBox = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.SaveBtn = new System.Windows.Forms.Button();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.DatabaseRadioButton = new System.Windows.Forms.RadioButton();
            this.HardDriveRadioButton = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.DatabasePictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.HardDrivePictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // DatabasePictureBox
            // 
            this.DatabasePictureBox.Location = new System.Drawing.Point(16, 56);
            this.DatabasePictureBox.Name = "DatabasePictureBox";
            this.DatabasePictureBox.Size = new System.Drawing.Size(32, 32);
            this.DatabasePictureBox.TabIndex = 19;
            this.DatabasePictureBox.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(13, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(306, 17);
            this.label1.TabIndex = 20;
            this.label1.Text = "Where would you like to save the report?";
            // 
            // HardDrivePictureBox
            // 
            this.HardDrivePictureBox.Location = new System.Drawing.Point(16, 137);
            this.HardDrivePictureBox.Name = "HardDrivePictureBox";
            this.HardDrivePictureBox.Size = new System.Drawing.Size(32, 32);
            this.HardDrivePictureBox.TabIndex = 22;
            this.HardDrivePictureBox.TabStop = false;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(67, 74);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(265, 33);
            this.label2.TabIndex = 24;
            this.label2.Text = "Saving to your database makes the report available to other users without any effort";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(67, 157);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(265, 33);
            this.label3.TabIndex = 25;
            this.label3.Text = "Saving to a hard drive means you must publish the report or explicitly open it";
            // 
            // SaveBtn
            // 
            this.SaveBtn.Location = new System.Drawing.Point(21, 225);
            this.SaveBtn.Name = "SaveBtn";
            this.SaveBtn.Size = new System.Drawing.Size(196, 23);
            this.SaveBtn.TabIndex = 26;
            this.SaveBtn.Text = "Save Now";
            this.SaveBtn.UseVisualStyleBackColor = true;
            this.SaveBtn.Click += new System.EventHandler(this.SaveBtn_Click);
            // 
            // CancelBtn
            // 
            this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelBtn.Location = new System.Drawing.Point(235, 225);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new System.Drawing.Size(102, 23);
            this.CancelBtn.TabIndex = 27;
            this.CancelBtn.Text = "Cancel";
            this.CancelBtn.UseVisualStyleBackColor = true;
            this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
            // 
            // DatabaseRadioButton
            // 
            this.DatabaseRadioButton.AutoSize = true;
            this.DatabaseRadioButton.Checked = true;
            this.DatabaseRadioButton.Location = new System.Drawing.Point(70, 56);
            this.DatabaseRadioButton.Name = "DatabaseRadioButton";
            this.DatabaseRadioButton.Size = new System.Drawing.Size(71, 17);
            this.DatabaseRadioButton.TabIndex = 28;
            this.DatabaseRadioButton.TabStop = true;
            this.DatabaseRadioButton.Text = "Database";
            this.DatabaseRadioButton.UseVisualStyleBackColor = true;
            // 
            // HardDriveRadioButton
            // 
            this.HardDriveRadioButton.AutoSize = true;
            this.HardDriveRadioButton.Location = new System.Drawing.Point(70, 137);
            this.HardDriveRadioButton.Name = "HardDriveRadioButton";
            this.HardDriveRadioButton.Size = new System.Drawing.Size(115, 17);
            this.HardDriveRadioButton.TabIndex = 29;
            this.HardDriveRadioButton.Text = "Server or local disk";
            this.HardDriveRadioButton.UseVisualStyleBackColor = true;
            // 
            // FormReportSaveOptions
            // 
            this.AcceptButton = this.SaveBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CancelBtn;
            this.ClientSize = new System.Drawing.Size(359, 266);
            this.Controls.Add(this.HardDriveRadioButton);
            this.Controls.Add(this.DatabaseRadioButton);
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.SaveBtn);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.HardDrivePictureBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.DatabasePictureBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "FormReportSaveOptions";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Save Report Options";
            this.Load += new System.EventHandler(this.FormReportSaveOptions_Load);
            ((System.ComponentModel.ISupportInitialize)(this.DatabasePictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.HardDrivePictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
