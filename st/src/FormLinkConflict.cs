/*
 * A dialog that settles a clash between moving a task to MoveDate and the task's incoming
 * predecessor links. On Shown it loads three saved choices from the registry, fills the labels
 * with the task, its predecessors and a suggested lag, and may press OK by itself. OK either
 * clears the links and moves the start or finish date, or writes the typed lag onto every
 * predecessor link, then saves the choices back. MoveDate, the move flags, ProjectTaskSet and
 * sAppInstanceKey are read in Shown, so they must be set before the form is shown.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace st
{
    public class FormLinkConflict : Form
    {
        //vars
        public bool bMoveStartDate;
        public bool bMoveFinishDate;
        /// <summary>
        /// Set to the suggested lag in Shown, then replaced by the parsed text box value if the lag
        /// option is confirmed.
        /// </summary>
        public double dLagDays;

        //controls
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label ThisTaskNameLabel;
        private Label PredecessorNameLabel;
        private Label label5;
        private RadioButton BreakLinksRadioButton;
        private RadioButton LagRadioButton;
        private Label label6;
        private Label label7;
        private Label MoveDateLabel;
        private Label label8;
        private Label label9;
        private TextBox LagDaysTextBox;
        private CheckBox DontAskAgainCheckBox;
        private Button OkBtn;
        private Button CancelBtn;
        private ConfigurableQualityPictureBox AlertPictureBox;
        private ConfigurableQualityPictureBox BreakLinkPictureBox;
        private ConfigurableQualityPictureBox LagLinkPictureBox;

        //global objects
        public cysafen.ProjectTaskSet ProjectTaskSet = new cysafen.ProjectTaskSet(Program.GlobalVars);
        /// <summary>
        /// Defaults to today at midnight, so no time is shown unless the caller sets one.
        /// </summary>
        public DateTime MoveDate = DateTime.Now.Date;
        public string sMoveDate = "";
        public string sLagDays = "0";

        /// <summary>
        /// Appended to "FenmeNex" so each app instance keeps its own saved choice.
        /// </summary>
        public string sAppInstanceKey = "";
        public string sAppInstanceVal = "";

        public FormLinkConflict()
        {
            InitializeComponent();
        }

        private void FormLinkConflict_Shown(object sender, EventArgs e)
        {
            AlertPictureBox.BackgroundImage = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.LINK_PREDECESSOR, 256);
            BreakLinkPictureBox.BackgroundImage = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.LINK_BREAK, 256);
            LagLinkPictureBox.BackgroundImage = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.LINK_LAG, 256);

            //get custom options
            bool bUseBreakLinks = Globals.StringToBool(Globals.GetRegKey("FenmeNex" + this.sAppInstanceKey, "Break links"));
            bool bUseLag = Globals.StringToBool(Globals.GetRegKey("FenmeNex" + this.sAppInstanceKey, "Use Lag"));
            bool bDontAskAgain = Globals.StringToBool(Globals.GetRegKey("FenmeNex" + this.sAppInstanceKey, "Link conflict dont ask"));

            // If both saved flags are "1", break links wins; if neither is, the designer default
            // (break links checked) stays.
            if (bUseBreakLinks) BreakLinksRadioButton.Checked = true;
            else if (bUseLag) LagRadioButton.Checked = true;

            // Holding Shift while the dialog opens keeps it interactive, and since the check box
            // stays unchecked, OK will then save "0" for dont ask.
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                //user wants us to ask them
                bDontAskAgain = false;
            }

            string sLocalStart = ProjectTaskSet.GetValue("StartDate");
            string sLocalFinish = ProjectTaskSet.GetValue("FinishDate");
            ThisTaskNameLabel.Text = ProjectTaskSet.GetValue("Name");
            // The date range is appended only when both dates are present, e.g. "Build (start -
            // finish)".
            if (!String.IsNullOrEmpty(sLocalStart) && !String.IsNullOrEmpty(sLocalFinish)) ThisTaskNameLabel.Text += " (" + sLocalStart + " - " + sLocalFinish + ")";
            PredecessorNameLabel.Text = ProjectTaskSet.GetPredecessorNames();

            dLagDays = ProjectTaskSet.CalcLagDaysForMoveDate(MoveDate, this.bMoveStartDate, this.bMoveFinishDate);
            // Rounds to three decimals first, e.g. 2.5 gives "2.500" before the trim.
            sLagDays = dLagDays.ToString("F3");
            sLagDays = Globals.TrimTrailingZeros(sLagDays);
            LagDaysTextBox.Text = sLagDays;

            sMoveDate = MoveDate.ToShortDateString();
            // The time is added only when hour or minute is non-zero; seconds alone do not show
            // it.
            if (MoveDate.Hour != 0 || MoveDate.Minute != 0)
            {
                sMoveDate += " " + MoveDate.ToShortTimeString();
            }

            MoveDateLabel.Text = sMoveDate;

            // The check box is ticked before the click so OkBtn_Click saves "1" again and the
            // choice persists.
            if (bDontAskAgain)
            {
                DontAskAgainCheckBox.Checked = true;
                OkBtn.PerformClick();
            }
        }

        private void OkBtn_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            if (BreakLinksRadioButton.Checked)
            {
                // Links are cleared before the move so they no longer hold the task in place.
                ProjectTaskSet.ClearAllLinks(true, false);

                // If neither flag is set, the links are broken but no date is moved.
                if (this.bMoveStartDate)
                {
                    ProjectTaskSet.UIActionMoveToNewStartDate(this.MoveDate);
                }
                else if (this.bMoveFinishDate)
                {
                    ProjectTaskSet.UIActionMoveEndDateOnly(this.MoveDate);
                }

                // Only the break links path broadcasts; the lag path does not.
                UtilityAppMsg.Broadcast(6, 33970, 0, 0);
            }
            else if (LagRadioButton.Checked)
            {
                // Reformatted the same way as in Shown, so sLagDays matches the lag applied.
                dLagDays = Globals.StringToDouble(LagDaysTextBox.Text);
                sLagDays = dLagDays.ToString("F3");
                sLagDays = Globals.TrimTrailingZeros(sLagDays);
                ProjectTaskSet.UpdateAllPredecessorLinkLags(dLagDays);
            }

            //write to reg key
            Globals.SetRegKey(
                "FenmeNex" + this.sAppInstanceKey,
                "Break links",
                (BreakLinksRadioButton.Checked ? "1" : "0")
            );

            // All three keys are written on every OK, whichever option was chosen.
            Globals.SetRegKey(
                "FenmeNex" + this.sAppInstanceKey,
                "Use Lag",
                (LagRadioButton.Checked ? "1" : "0")
            );

            Globals.SetRegKey(
                "FenmeNex" + this.sAppInstanceKey,
                "Link conflict dont ask",
                (DontAskAgainCheckBox.Checked ? "1" : "0")
            );

            this.Close();
        }
    
        /// <summary>
        /// Cancel changes nothing and saves nothing; any closing comes from the button's
        /// DialogResult.
        /// </summary>
        private void CancelBtn_Click(object sender, EventArgs e)
        {

        }

        private void BreakLinksRadioButton_CheckedChanged(object sender, EventArgs e)
        {

        }

        private void LagRadioButton_CheckedChanged(object sender, EventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// BreakLinksRadioButton starts checked here, and Shown is hooked here so the loading in
        /// FormLinkConflict_Shown runs after the form first appears.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.label4 = new Label();
            this.ThisTaskNameLabel = new Label();
            this.PredecessorNameLabel = new Label();
            this.label5 = new Label();
            this.BreakLinksRadioButton = new RadioButton();
            this.LagRadioButton = new RadioButton();
            this.label6 = new Label();
            this.label7 = new Label();
            this.MoveDateLabel = new Label();
            this.label8 = new Label();
            this.label9 = new Label();
            this.LagDaysTextBox = new TextBox();
            this.DontAskAgainCheckBox = new CheckBox();
            this.OkBtn = new Button();
            this.CancelBtn = new Button();
            this.AlertPictureBox = new ConfigurableQualityPictureBox();
            this.BreakLinkPictureBox = new ConfigurableQualityPictureBox();
            this.LagLinkPictureBox = new ConfigurableQualityPictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.AlertPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.BreakLinkPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.LagLinkPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new Point(75, 13);
            this.label1.Name = "label1";
            this.label1.Size = new Size(529, 71);
            this.label1.TabIndex = 0;
            this.label1.Text = "This task has an incoming link. It cannot be moved without first resolving a link dependency that conflicts with this move.";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new Point(79, 84);
            this.label2.Name = "label2";
            this.label2.Size = new Size(299, 17);
            this.label2.TabIndex = 1;
            this.label2.Text = "This task is controlled by a predecessor";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(82, 103);
            this.label3.Name = "label3";
            this.label3.Size = new Size(56, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "This task: ";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(82, 118);
            this.label4.Name = "label4";
            this.label4.Size = new Size(72, 13);
            this.label4.TabIndex = 3;
            this.label4.Text = "Predecessor: ";
            // 
            // ThisTaskNameLabel
            // 
            this.ThisTaskNameLabel.AutoSize = true;
            this.ThisTaskNameLabel.Location = new Point(161, 103);
            this.ThisTaskNameLabel.Name = "ThisTaskNameLabel";
            this.ThisTaskNameLabel.Size = new Size(87, 13);
            this.ThisTaskNameLabel.TabIndex = 4;
            this.ThisTaskNameLabel.Text = "<this task name>";
            // 
            // PredecessorNameLabel
            // 
            this.PredecessorNameLabel.AutoSize = true;
            this.PredecessorNameLabel.Location = new Point(161, 118);
            this.PredecessorNameLabel.Name = "PredecessorNameLabel";
            this.PredecessorNameLabel.Size = new Size(106, 13);
            this.PredecessorNameLabel.TabIndex = 5;
            this.PredecessorNameLabel.Text = "<predecessor name>";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new Point(79, 168);
            this.label5.Name = "label5";
            this.label5.Size = new Size(203, 17);
            this.label5.TabIndex = 6;
            this.label5.Text = "What would you like to do?";
            // 
            // BreakLinksRadioButton
            // 
            this.BreakLinksRadioButton.AutoSize = true;
            this.BreakLinksRadioButton.Checked = true;
            this.BreakLinksRadioButton.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.BreakLinksRadioButton.Location = new Point(137, 190);
            this.BreakLinksRadioButton.Name = "BreakLinksRadioButton";
            this.BreakLinksRadioButton.Size = new Size(293, 21);
            this.BreakLinksRadioButton.TabIndex = 7;
            this.BreakLinksRadioButton.TabStop = true;
            this.BreakLinksRadioButton.Text = "Break all incoming links and move the task";
            this.BreakLinksRadioButton.UseVisualStyleBackColor = true;
            this.BreakLinksRadioButton.CheckedChanged += new EventHandler(this.BreakLinksRadioButton_CheckedChanged);
            // 
            // LagRadioButton
            // 
            this.LagRadioButton.AutoSize = true;
            this.LagRadioButton.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.LagRadioButton.Location = new Point(137, 261);
            this.LagRadioButton.Name = "LagRadioButton";
            this.LagRadioButton.Size = new Size(364, 21);
            this.LagRadioButton.TabIndex = 8;
            this.LagRadioButton.Text = "Retain the task link, but delay it using the \"lag\" setting";
            this.LagRadioButton.UseVisualStyleBackColor = true;
            this.LagRadioButton.CheckedChanged += new EventHandler(this.LagRadioButton_CheckedChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(155, 212);
            this.label6.Name = "label6";
            this.label6.Size = new Size(291, 13);
            this.label6.TabIndex = 9;
            this.label6.Text = "Task dates will no longer be controlled by predecessor tasks";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(155, 229);
            this.label7.Name = "label7";
            this.label7.Size = new Size(75, 13);
            this.label7.TabIndex = 10;
            this.label7.Text = "Move task to: ";
            // 
            // MoveDateLabel
            // 
            this.MoveDateLabel.AutoSize = true;
            this.MoveDateLabel.Location = new Point(236, 229);
            this.MoveDateLabel.Name = "MoveDateLabel";
            this.MoveDateLabel.Size = new Size(86, 13);
            this.MoveDateLabel.TabIndex = 11;
            this.MoveDateLabel.Text = "<new start date>";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new Point(155, 283);
            this.label8.Name = "label8";
            this.label8.Size = new Size(285, 13);
            this.label8.TabIndex = 12;
            this.label8.Text = "The task will be delayed but still controlled by predecessors";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new Point(155, 304);
            this.label9.Name = "label9";
            this.label9.Size = new Size(77, 13);
            this.label9.TabIndex = 13;
            this.label9.Text = "New lag days: ";
            // 
            // LagDaysTextBox
            // 
            this.LagDaysTextBox.Location = new Point(239, 302);
            this.LagDaysTextBox.Name = "LagDaysTextBox";
            this.LagDaysTextBox.Size = new Size(49, 20);
            this.LagDaysTextBox.TabIndex = 14;
            // 
            // DontAskAgainCheckBox
            // 
            this.DontAskAgainCheckBox.AutoSize = true;
            this.DontAskAgainCheckBox.Location = new Point(13, 376);
            this.DontAskAgainCheckBox.Name = "DontAskAgainCheckBox";
            this.DontAskAgainCheckBox.Size = new Size(117, 17);
            this.DontAskAgainCheckBox.TabIndex = 15;
            this.DontAskAgainCheckBox.Text = "Don't ask me again";
            this.DontAskAgainCheckBox.UseVisualStyleBackColor = true;
            // 
            // OkBtn
            // 
            this.OkBtn.DialogResult = DialogResult.OK;
            this.OkBtn.Location = new Point(310, 372);
            this.OkBtn.Name = "OkBtn";
            this.OkBtn.Size = new Size(159, 23);
            this.OkBtn.TabIndex = 16;
            this.OkBtn.Text = "OK";
            this.OkBtn.UseVisualStyleBackColor = true;
            this.OkBtn.Click += new EventHandler(this.OkBtn_Click);
            // 
            // CancelBtn
            // 
            this.CancelBtn.DialogResult = DialogResult.Cancel;
            this.CancelBtn.Location = new Point(480, 372);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new Size(103, 23);
            this.CancelBtn.TabIndex = 17;
            this.CancelBtn.Text = "Cancel";
            this.CancelBtn.UseVisualStyleBackColor = true;
            this.CancelBtn.Click += new EventHandler(this.CancelBtn_Click);
            // 
            // AlertPictureBox
            // 
            this.AlertPictureBox.BackgroundImageLayout = ImageLayout.Zoom;
            this.AlertPictureBox.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            this.AlertPictureBox.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            this.AlertPictureBox.Location = new Point(13, 13);
            this.AlertPictureBox.Name = "AlertPictureBox";
            this.AlertPictureBox.Size = new Size(50, 50);
            this.AlertPictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
            this.AlertPictureBox.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            this.AlertPictureBox.TabIndex = 18;
            this.AlertPictureBox.TabStop = false;
            // 
            // BreakLinkPictureBox
            // 
            this.BreakLinkPictureBox.BackgroundImageLayout = ImageLayout.Zoom;
            this.BreakLinkPictureBox.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            this.BreakLinkPictureBox.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            this.BreakLinkPictureBox.Location = new Point(83, 190);
            this.BreakLinkPictureBox.Name = "BreakLinkPictureBox";
            this.BreakLinkPictureBox.Size = new Size(32, 32);
            this.BreakLinkPictureBox.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            this.BreakLinkPictureBox.TabIndex = 19;
            this.BreakLinkPictureBox.TabStop = false;
            // 
            // LagLinkPictureBox
            // 
            this.LagLinkPictureBox.BackgroundImageLayout = ImageLayout.Zoom;
            this.LagLinkPictureBox.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            this.LagLinkPictureBox.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            this.LagLinkPictureBox.Location = new Point(83, 264);
            this.LagLinkPictureBox.Name = "LagLinkPictureBox";
            this.LagLinkPictureBox.Size = new Size(32, 32);
            this.LagLinkPictureBox.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            this.LagLinkPictureBox.TabIndex = 20;
            this.LagLinkPictureBox.TabStop = false;
            // 
            // FormLinkConflict
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(598, 408);
            this.Controls.Add(this.LagLinkPictureBox);
            this.Controls.Add(this.BreakLinkPictureBox);
            this.Controls.Add(this.AlertPictureBox);
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.OkBtn);
            this.Controls.Add(this.DontAskAgainCheckBox);
            this.Controls.Add(this.LagDaysTextBox);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.MoveDateLabel);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.LagRadioButton);
            this.Controls.Add(this.BreakLinksRadioButton);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.PredecessorNameLabel);
            this.Controls.Add(this.ThisTaskNameLabel);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Name = "FormLinkConflict";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Resolve Link Conflict";
            this.Shown += new EventHandler(this.FormLinkConflict_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.AlertPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.BreakLinkPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.LagLinkPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
