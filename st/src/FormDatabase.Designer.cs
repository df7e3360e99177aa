namespace st
{
    partial class FormDatabase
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
            this.components = new System.ComponentModel.Container();
            this.OkBtn = new System.Windows.Forms.Button();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.FilenameTextBox = new System.Windows.Forms.TextBox();
            this.CheckDatabaseButton = new System.Windows.Forms.Button();
            this.OpenStorageButton = new System.Windows.Forms.Button();
            this.DatabaseNameTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.ConnectionTextBox = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.DatabasePictureBox = new System.Windows.Forms.PictureBox();
            this.DatabaseTypeTextBox = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.DatabaseActionsButton = new System.Windows.Forms.Button();
            this.LocationComboBox = new st.ImageComboBox();
            this.EditFileDsnButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.DatabasePictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // OkBtn
            // 
            this.OkBtn.Location = new System.Drawing.Point(91, 275);
            this.OkBtn.Name = "OkBtn";
            this.OkBtn.Size = new System.Drawing.Size(183, 23);
            this.OkBtn.TabIndex = 0;
            this.OkBtn.Text = "✔  Save and Close";
            this.OkBtn.UseVisualStyleBackColor = true;
            this.OkBtn.Click += new System.EventHandler(this.OkBtn_Click);
            // 
            // CancelBtn
            // 
            this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelBtn.Location = new System.Drawing.Point(303, 275);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new System.Drawing.Size(75, 23);
            this.CancelBtn.TabIndex = 1;
            this.CancelBtn.Text = "Cancel";
            this.CancelBtn.UseVisualStyleBackColor = true;
            this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(13, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(278, 20);
            this.label2.TabIndex = 3;
            this.label2.Text = "Where are your database credentials?";
            this.toolTip1.SetToolTip(this.label2, "A database holds all your information. Credentials tell how to connect and authenticate");
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.label3.Location = new System.Drawing.Point(48, 43);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(48, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Location";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.label5.Location = new System.Drawing.Point(40, 135);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(52, 13);
            this.label5.TabIndex = 8;
            this.label5.Text = "File name";
            // 
            // FilenameTextBox
            // 
            this.FilenameTextBox.Enabled = false;
            this.FilenameTextBox.Location = new System.Drawing.Point(98, 132);
            this.FilenameTextBox.Name = "FilenameTextBox";
            this.FilenameTextBox.Size = new System.Drawing.Size(261, 20);
            this.FilenameTextBox.TabIndex = 9;
            this.toolTip1.SetToolTip(this.FilenameTextBox, "Credential file that holds authentication information and location of the actual database file");
            // 
            // CheckDatabaseButton
            // 
            this.CheckDatabaseButton.FlatAppearance.BorderSize = 0;
            this.CheckDatabaseButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.CheckDatabaseButton.Location = new System.Drawing.Point(360, 212);
            this.CheckDatabaseButton.Name = "CheckDatabaseButton";
            this.CheckDatabaseButton.Size = new System.Drawing.Size(18, 18);
            this.CheckDatabaseButton.TabIndex = 10;
            this.CheckDatabaseButton.Text = "✔";
            this.toolTip1.SetToolTip(this.CheckDatabaseButton, "Check database connection");
            this.CheckDatabaseButton.UseVisualStyleBackColor = true;
            this.CheckDatabaseButton.Click += new System.EventHandler(this.CheckDatabaseButton_Click);
            // 
            // OpenStorageButton
            // 
            this.OpenStorageButton.Location = new System.Drawing.Point(362, 39);
            this.OpenStorageButton.Name = "OpenStorageButton";
            this.OpenStorageButton.Size = new System.Drawing.Size(24, 23);
            this.OpenStorageButton.TabIndex = 12;
            this.OpenStorageButton.Text = "...";
            this.toolTip1.SetToolTip(this.OpenStorageButton, "Navigate to the database connection file.\r\nThis contains credentials and the actual location of your database file.\r\n");
            this.OpenStorageButton.UseVisualStyleBackColor = true;
            this.OpenStorageButton.Click += new System.EventHandler(this.OpenStorageButton_Click);
            // 
            // DatabaseNameTextBox
            // 
            this.DatabaseNameTextBox.Enabled = false;
            this.DatabaseNameTextBox.Location = new System.Drawing.Point(98, 158);
            this.DatabaseNameTextBox.Name = "DatabaseNameTextBox";
            this.DatabaseNameTextBox.Size = new System.Drawing.Size(261, 20);
            this.DatabaseNameTextBox.TabIndex = 13;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(13, 97);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(129, 20);
            this.label1.TabIndex = 14;
            this.label1.Text = "Database details";
            this.toolTip1.SetToolTip(this.label1, "Information about the database you are connected to");
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.label4.Location = new System.Drawing.Point(39, 161);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(53, 13);
            this.label4.TabIndex = 15;
            this.label4.Text = "Database";
            // 
            // ConnectionTextBox
            // 
            this.ConnectionTextBox.Enabled = false;
            this.ConnectionTextBox.Location = new System.Drawing.Point(98, 211);
            this.ConnectionTextBox.Name = "ConnectionTextBox";
            this.ConnectionTextBox.Size = new System.Drawing.Size(261, 20);
            this.ConnectionTextBox.TabIndex = 16;
            this.toolTip1.SetToolTip(this.ConnectionTextBox, "Results of the attempt to connect to this database");
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.label6.Location = new System.Drawing.Point(31, 214);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(61, 13);
            this.label6.TabIndex = 17;
            this.label6.Text = "Connection";
            // 
            // DatabasePictureBox
            // 
            this.DatabasePictureBox.Location = new System.Drawing.Point(18, 133);
            this.DatabasePictureBox.Name = "DatabasePictureBox";
            this.DatabasePictureBox.Size = new System.Drawing.Size(16, 16);
            this.DatabasePictureBox.TabIndex = 18;
            this.DatabasePictureBox.TabStop = false;
            // 
            // DatabaseTypeTextBox
            // 
            this.DatabaseTypeTextBox.Enabled = false;
            this.DatabaseTypeTextBox.Location = new System.Drawing.Point(98, 184);
            this.DatabaseTypeTextBox.Name = "DatabaseTypeTextBox";
            this.DatabaseTypeTextBox.Size = new System.Drawing.Size(261, 20);
            this.DatabaseTypeTextBox.TabIndex = 19;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.label7.Location = new System.Drawing.Point(61, 187);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(31, 13);
            this.label7.TabIndex = 20;
            this.label7.Text = "Type";
            // 
            // DatabaseActionsButton
            // 
            this.DatabaseActionsButton.FlatAppearance.BorderSize = 0;
            this.DatabaseActionsButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.DatabaseActionsButton.Location = new System.Drawing.Point(384, 212);
            this.DatabaseActionsButton.Name = "DatabaseActionsButton";
            this.DatabaseActionsButton.Size = new System.Drawing.Size(18, 18);
            this.DatabaseActionsButton.TabIndex = 23;
            this.DatabaseActionsButton.Text = "➕";
            this.toolTip1.SetToolTip(this.DatabaseActionsButton, "Advanced database actions");
            this.DatabaseActionsButton.UseVisualStyleBackColor = true;
            this.DatabaseActionsButton.Click += new System.EventHandler(this.DatabaseActionsButton_Click);
            // 
            // LocationComboBox
            // 
            this.LocationComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.LocationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.LocationComboBox.FormattingEnabled = true;
            this.LocationComboBox.Location = new System.Drawing.Point(98, 40);
            this.LocationComboBox.Name = "LocationComboBox";
            this.LocationComboBox.Size = new System.Drawing.Size(261, 21);
            this.LocationComboBox.TabIndex = 6;
            this.toolTip1.SetToolTip(this.LocationComboBox, "The folder on your computer where your credentials are stored.\r\nThese credentials point to the actual database file.");
            // 
            // EditFileDsnButton
            // 
            this.EditFileDsnButton.FlatAppearance.BorderSize = 0;
            this.EditFileDsnButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.EditFileDsnButton.Location = new System.Drawing.Point(360, 133);
            this.EditFileDsnButton.Name = "EditFileDsnButton";
            this.EditFileDsnButton.Size = new System.Drawing.Size(18, 18);
            this.EditFileDsnButton.TabIndex = 24;
            this.EditFileDsnButton.Text = "A";
            this.toolTip1.SetToolTip(this.EditFileDsnButton, "Edit database credentials file");
            this.EditFileDsnButton.UseVisualStyleBackColor = true;
            this.EditFileDsnButton.Click += new System.EventHandler(this.EditFileDsnButton_Click);
            // 
            // FormDatabase
            // 
            this.AcceptButton = this.OkBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CancelBtn;
            this.ClientSize = new System.Drawing.Size(469, 310);
            this.Controls.Add(this.EditFileDsnButton);
            this.Controls.Add(this.DatabaseActionsButton);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.DatabaseTypeTextBox);
            this.Controls.Add(this.DatabasePictureBox);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.ConnectionTextBox);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.DatabaseNameTextBox);
            this.Controls.Add(this.OpenStorageButton);
            this.Controls.Add(this.CheckDatabaseButton);
            this.Controls.Add(this.FilenameTextBox);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.LocationComboBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.OkBtn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormDatabase";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Database";
            this.Shown += new System.EventHandler(this.FormDatabase_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.DatabasePictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button OkBtn;
        private System.Windows.Forms.Button CancelBtn;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private ImageComboBox LocationComboBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox FilenameTextBox;
        private System.Windows.Forms.Button CheckDatabaseButton;
        private System.Windows.Forms.Button OpenStorageButton;
        private System.Windows.Forms.TextBox DatabaseNameTextBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox ConnectionTextBox;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.PictureBox DatabasePictureBox;
        private System.Windows.Forms.TextBox DatabaseTypeTextBox;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Button DatabaseActionsButton;
        private System.Windows.Forms.Button EditFileDsnButton;
    }
}
