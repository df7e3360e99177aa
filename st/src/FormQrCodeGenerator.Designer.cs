namespace st
{
    public partial class FormQrCodeGenerator : global::System.Windows.Forms.Form
    {
        // ==================== CONTROLS ====================

        private System.Windows.Forms.Label TextLabel;
        private System.Windows.Forms.TextBox TextTextBox;
        private System.Windows.Forms.FlowLayoutPanel TypeButtonsPanel;
        private System.Windows.Forms.RadioButton Code39RadioButton;
        private System.Windows.Forms.RadioButton QrRadioButton;
        private System.Windows.Forms.Panel ResultPanel;
        private System.Windows.Forms.PictureBox ResultPictureBox;
        private System.Windows.Forms.Label ErrorLabel;
        private System.Windows.Forms.LinkLabel FontTipLinkLabel;
        private System.Windows.Forms.FlowLayoutPanel ButtonRowPanel;
        private System.Windows.Forms.Button CopyImageButton;
        private System.Windows.Forms.Button PrintButton;
        private System.Windows.Forms.Button DownloadWordButton;
        private System.Windows.Forms.Button CloseButton;
        private System.Windows.Forms.Timer DebounceTimer;
        private System.ComponentModel.IContainer components;

        // ==================== BOILERPLATE ====================

        // Clean up any resources we should
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // ==================== INITIALIZE COMPONENTS ====================

        #region Windows Form Designer generated code

        // Initialize our components that we added on the Design Surface
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.TextLabel = new System.Windows.Forms.Label();
            this.TextTextBox = new System.Windows.Forms.TextBox();
            this.TypeButtonsPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.Code39RadioButton = new System.Windows.Forms.RadioButton();
            this.QrRadioButton = new System.Windows.Forms.RadioButton();
            this.ResultPanel = new System.Windows.Forms.Panel();
            this.ResultPictureBox = new System.Windows.Forms.PictureBox();
            this.ErrorLabel = new System.Windows.Forms.Label();
            this.FontTipLinkLabel = new System.Windows.Forms.LinkLabel();
            this.ButtonRowPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.CopyImageButton = new System.Windows.Forms.Button();
            this.PrintButton = new System.Windows.Forms.Button();
            this.DownloadWordButton = new System.Windows.Forms.Button();
            this.CloseButton = new System.Windows.Forms.Button();
            this.DebounceTimer = new System.Windows.Forms.Timer(this.components);

            this.ResultPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ResultPictureBox)).BeginInit();
            this.SuspendLayout();

            // TextLabel
            this.TextLabel.AutoSize = true;
            this.TextLabel.Location = new System.Drawing.Point(16, 14);
            this.TextLabel.Name = "TextLabel";
            this.TextLabel.Text = "Text";

            // TextTextBox
            this.TextTextBox.Location = new System.Drawing.Point(16, 32);
            this.TextTextBox.Multiline = true;
            this.TextTextBox.Name = "TextTextBox";
            this.TextTextBox.Size = new System.Drawing.Size(720, 70);
            this.TextTextBox.TextChanged += new System.EventHandler(this.TextTextBox_TextChanged);

            // TypeButtonsPanel
            this.TypeButtonsPanel.FlowDirection = System.Windows.Forms.FlowDirection.LeftToRight;
            this.TypeButtonsPanel.Location = new System.Drawing.Point(16, 110);
            this.TypeButtonsPanel.Name = "TypeButtonsPanel";
            this.TypeButtonsPanel.Size = new System.Drawing.Size(720, 60);
            this.TypeButtonsPanel.Controls.Add(this.Code39RadioButton);
            this.TypeButtonsPanel.Controls.Add(this.QrRadioButton);

            // Code39RadioButton
            this.Code39RadioButton.Appearance = System.Windows.Forms.Appearance.Button;
            this.Code39RadioButton.AutoSize = false;
            this.Code39RadioButton.Size = new System.Drawing.Size(270, 56);
            this.Code39RadioButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.Code39RadioButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.Code39RadioButton.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.Code39RadioButton.Text = "1D Barcode (Code 39)";
            this.Code39RadioButton.Checked = true;
            this.Code39RadioButton.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
            this.Code39RadioButton.CheckedChanged += new System.EventHandler(this.TypeRadioButton_CheckedChanged);

            // QrRadioButton
            this.QrRadioButton.Appearance = System.Windows.Forms.Appearance.Button;
            this.QrRadioButton.AutoSize = false;
            this.QrRadioButton.Size = new System.Drawing.Size(270, 56);
            this.QrRadioButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.QrRadioButton.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.QrRadioButton.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.QrRadioButton.Text = "QR Code";
            this.QrRadioButton.Margin = new System.Windows.Forms.Padding(4, 0, 0, 0);
            this.QrRadioButton.CheckedChanged += new System.EventHandler(this.TypeRadioButton_CheckedChanged);

            // ResultPanel
            this.ResultPanel.AutoScroll = true;
            this.ResultPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ResultPanel.Location = new System.Drawing.Point(16, 180);
            this.ResultPanel.Name = "ResultPanel";
            this.ResultPanel.Size = new System.Drawing.Size(720, 340);
            this.ResultPanel.Visible = false;
            this.ResultPanel.Controls.Add(this.ResultPictureBox);

            // ResultPictureBox
            this.ResultPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.ResultPictureBox.Location = new System.Drawing.Point(0, 0);
            this.ResultPictureBox.Name = "ResultPictureBox";

            // ErrorLabel
            this.ErrorLabel.AutoSize = false;
            this.ErrorLabel.AutoEllipsis = true;
            this.ErrorLabel.ForeColor = System.Drawing.Color.Firebrick;
            this.ErrorLabel.Location = new System.Drawing.Point(16, 180);
            this.ErrorLabel.Size = new System.Drawing.Size(720, 340);
            this.ErrorLabel.Name = "ErrorLabel";
            this.ErrorLabel.Visible = false;

            // FontTipLinkLabel
            this.FontTipLinkLabel.AutoSize = true;
            this.FontTipLinkLabel.MaximumSize = new System.Drawing.Size(720, 0);
            this.FontTipLinkLabel.Location = new System.Drawing.Point(16, 530);
            this.FontTipLinkLabel.Name = "FontTipLinkLabel";
            this.FontTipLinkLabel.Text = "Pro tip: you can also create barcodes in a word processor with the IDAutomationHC39M_FREE.otf font. Click here to download it.";
            this.FontTipLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(this.FontTipLinkLabel.Text.IndexOf("Click here"), "Click here to download it.".Length);
            this.FontTipLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.FontTipLinkLabel_LinkClicked);

            // ButtonRowPanel (FlowDirection RightToLeft so controls added in Close →
            // Download → Print → Copy order appear left-to-right as Copy Image, Print,
            // Download as Word, Close, anchored at the panel's right edge)
            this.ButtonRowPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.ButtonRowPanel.Location = new System.Drawing.Point(16, 580);
            this.ButtonRowPanel.Size = new System.Drawing.Size(720, 36);
            this.ButtonRowPanel.Controls.Add(this.CloseButton);
            this.ButtonRowPanel.Controls.Add(this.DownloadWordButton);
            this.ButtonRowPanel.Controls.Add(this.PrintButton);
            this.ButtonRowPanel.Controls.Add(this.CopyImageButton);

            // CopyImageButton
            this.CopyImageButton.Size = new System.Drawing.Size(110, 30);
            this.CopyImageButton.Text = "Copy Image";
            this.CopyImageButton.Enabled = false;
            this.CopyImageButton.Click += new System.EventHandler(this.CopyImageButton_Click);

            // PrintButton
            this.PrintButton.Size = new System.Drawing.Size(90, 30);
            this.PrintButton.Text = "Print";
            this.PrintButton.Enabled = false;
            this.PrintButton.Click += new System.EventHandler(this.PrintButton_Click);

            // DownloadWordButton
            this.DownloadWordButton.Size = new System.Drawing.Size(130, 30);
            this.DownloadWordButton.Text = "Download as Word";
            this.DownloadWordButton.Enabled = false;
            this.DownloadWordButton.Click += new System.EventHandler(this.DownloadWordButton_Click);

            // CloseButton
            this.CloseButton.Size = new System.Drawing.Size(90, 30);
            this.CloseButton.Text = "Close";
            this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);

            // DebounceTimer
            this.DebounceTimer.Interval = 250;
            this.DebounceTimer.Tick += new System.EventHandler(this.DebounceTimer_Tick);

            // FormQrCodeGenerator
            this.AcceptButton = null;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CloseButton;
            this.ClientSize = new System.Drawing.Size(752, 626);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormQrCodeGenerator";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Generate Barcode or QR Code";
            this.Controls.Add(this.TextLabel);
            this.Controls.Add(this.TextTextBox);
            this.Controls.Add(this.TypeButtonsPanel);
            this.Controls.Add(this.ResultPanel);
            this.Controls.Add(this.ErrorLabel);
            this.Controls.Add(this.FontTipLinkLabel);
            this.Controls.Add(this.ButtonRowPanel);
            this.Load += new System.EventHandler(this.FormQrCodeGenerator_Load);
            this.Shown += new System.EventHandler(this.FormQrCodeGenerator_Shown);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormQrCodeGenerator_FormClosed);

            this.ResultPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ResultPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
