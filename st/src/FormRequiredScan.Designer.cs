namespace st
{
    partial class FormRequiredScan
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormRequiredScan));
            this.BtnClose = new System.Windows.Forms.Button();
            this.InputTextBox = new System.Windows.Forms.TextBox();
            this.NameLabel = new System.Windows.Forms.Label();
            this.PromptLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.TypeTextCheckbox = new System.Windows.Forms.CheckBox();
            this.SpeechMicButton = new ImageButton();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // BtnClose
            // 
            this.BtnClose.Location = new System.Drawing.Point(133, 267);
            this.BtnClose.Name = "BtnClose";
            this.BtnClose.Size = new System.Drawing.Size(146, 23);
            this.BtnClose.TabIndex = 0;
            this.BtnClose.Text = "Close";
            this.BtnClose.UseVisualStyleBackColor = true;
            this.BtnClose.Click += new System.EventHandler(this.BtnClose_Click);
            // 
            // InputTextBox
            // 
            this.InputTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.InputTextBox.Location = new System.Drawing.Point(107, 124);
            this.InputTextBox.Multiline = true;
            this.InputTextBox.Name = "InputTextBox";
            this.InputTextBox.Size = new System.Drawing.Size(383, 97);
            this.InputTextBox.TabIndex = 0;
            this.InputTextBox.TextChanged += new System.EventHandler(this.ValueTextBox_TextChanged);
            // 
            // NameLabel
            // 
            this.NameLabel.AutoSize = true;
            this.NameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.NameLabel.Location = new System.Drawing.Point(107, 70);
            this.NameLabel.Name = "NameLabel";
            this.NameLabel.Size = new System.Drawing.Size(70, 13);
            this.NameLabel.TabIndex = 2;
            this.NameLabel.Text = "NameLabel";
            // 
            // PromptLabel
            // 
            this.PromptLabel.Location = new System.Drawing.Point(107, 86);
            this.PromptLabel.Name = "PromptLabel";
            this.PromptLabel.Size = new System.Drawing.Size(285, 35);
            this.PromptLabel.TabIndex = 3;
            this.PromptLabel.Text = "PromptLabel";
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(103, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(289, 62);
            this.label1.TabIndex = 4;
            this.label1.Text = "The following information is required. Scan a value, or scan CANCEL to stop the sequence.";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(12, 9);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(64, 100);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 8;
            this.pictureBox1.TabStop = false;
            // 
            // TypeTextCheckbox
            // 
            this.TypeTextCheckbox.Location = new System.Drawing.Point(375, 227);
            this.TypeTextCheckbox.Name = "TypeTextCheckbox";
            this.TypeTextCheckbox.Size = new System.Drawing.Size(115, 36);
            this.TypeTextCheckbox.TabIndex = 9;
            this.TypeTextCheckbox.Text = "I will type the text (Not scanned)";
            this.TypeTextCheckbox.UseVisualStyleBackColor = true;
            // 
            // SpeechMicButton
            // 
            this.SpeechMicButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.SpeechMicButton.FlatAppearance.BorderSize = 0;
            this.SpeechMicButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.SpeechMicButton.Location = new System.Drawing.Point(52, 124);
            this.SpeechMicButton.Name = "SpeechMicButton";
            this.SpeechMicButton.Size = new System.Drawing.Size(24, 24);
            this.SpeechMicButton.TabIndex = 29;
            this.SpeechMicButton.Text = "X";
            this.SpeechMicButton.UseVisualStyleBackColor = true;
            this.SpeechMicButton.Click += new System.EventHandler(this.SpeechMicButton_Click);
            // 
            // FormRequiredScan
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(502, 302);
            this.Controls.Add(this.SpeechMicButton);
            this.Controls.Add(this.TypeTextCheckbox);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.InputTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.PromptLabel);
            this.Controls.Add(this.NameLabel);
            this.Controls.Add(this.BtnClose);
            this.Name = "FormRequiredScan";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Required Information";
            this.Load += new System.EventHandler(this.FormRequiredScan_Load);
            this.Shown += new System.EventHandler(this.FormRequiredScan_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button BtnClose;
        private System.Windows.Forms.TextBox InputTextBox;
        private System.Windows.Forms.Label NameLabel;
        private System.Windows.Forms.Label PromptLabel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.CheckBox TypeTextCheckbox;
        protected ImageButton SpeechMicButton;
    }
}
