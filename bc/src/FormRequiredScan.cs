/*
 * Collects one required value, scanned or typed, and reports it through the public bCancel and
 * sValue fields. A 100 ms timer polls the text box and accepts the text once input pauses, and the
 * Close button and Escape give manual paths. Both accept paths run the same cancel-word check and
 * Prompt.CheckRules validation. The static sSubstituteRecordId carries a running timer's record id
 * to the next instance, whose Load applies it to Prompt before testing whether the prompt applies
 * at all.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace bc
{
    public partial class FormRequiredScan : System.Windows.Forms.Form
    {
        	/// <summary>
        	/// Stays true unless a value is accepted or Load skips the prompt; Escape and cancel
        	/// words set it back to true.
        	/// </summary>
        	public bool bCancel = true;
        	public string sValue = "";
            /// <summary>
            /// A value of 1 pre-checks the typing checkbox in Shown; no other value is tested here.
            /// </summary>
            public long EntryType;
            public cysafen.Prompt Prompt;

            private DateTime LastInput = DateTime.Now;
            private TimeSpan SinceLastInput = new TimeSpan(0);
        	
        	public string NameLabelText = "";
        	public string PromptLabelText = "";
        	public string InitialValue = "";
        	

	
		public FormRequiredScan()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

            // The timer is enabled only while the form is visible and is disposed with the form.
            Timer t = new Timer();
            t.Interval = 100;
            t.Tick += new System.EventHandler(this.InputTimer_Tick);
			t.Start();
            this.VisibleChanged += delegate { t.Enabled = this.Visible; };
            this.Disposed += delegate { t.Dispose(); };

		}

        /// <summary>
        /// Static, so it outlives this instance: SaveEndTimerRecordIdToSubstitute sets it, the next
        /// Load consumes it, and a cancel word clears it.
        /// </summary>
        public static string sSubstituteRecordId = "";

        public bcdata.BcData BcData = new bcdata.BcData(Program.GlobalVars);

        private void FormRequiredScan_Load(object sender, EventArgs e)
        {
            if (!(String.IsNullOrEmpty(FormRequiredScan.sSubstituteRecordId)))
                this.Prompt.sRecordsetId = FormRequiredScan.sSubstituteRecordId;

            // When the record fails the prompt's conditions, the form closes at once with OK,
            // bCancel false and an empty sValue.
            if (this.CheckRequiredScanConditionsFailed())
            {
                this.bCancel = false;
                this.sValue = "";
                this.DialogResult = DialogResult.OK;
                this.Close();
                return;
            }
        }

		private void FormRequiredScan_Shown(object sender, EventArgs e)
		{
			bCancel = true;
			this.NameLabel.Text = NameLabelText;
			this.PromptLabel.Text = PromptLabelText;
			this.InputTextBox.Text = InitialValue;
            if (EntryType == 1)
                this.TypeTextCheckbox.Checked = true;
			this.BtnClose.Enabled = false;
        }

        /// <summary>
        /// Returns true only for a TaskSet record that fails a condition that has been set. No
        /// record id, no record, or another record set type returns false, and the prompt is shown.
        /// Project and category ids compare case-insensitively.
        /// </summary>
        private bool CheckRequiredScanConditionsFailed()
        {
            if (String.IsNullOrEmpty(this.Prompt.sRecordsetId))
                return false;
            cysafen.BaseDataSet baseDataSet = new cysafen.BaseDataSet(Program.GlobalVars).GetRecordSetFromIdOnly(this.Prompt.sRecordsetId, false);
            if (baseDataSet == null)
                return false;
            if (baseDataSet is cysafen.TaskSet)
            {
                cysafen.TaskSet setTask = baseDataSet as cysafen.TaskSet;
                if (setTask != null)
                {
                    string sProjectId = setTask.GetProjectId();
                    string sCategoryId = setTask.GetCategoryId();
                    string sProjectTaskName = setTask.GetProjectTaskName();
                    if (!String.IsNullOrEmpty(this.Prompt.sConditionProjectId) && 0 != String.Compare(this.Prompt.sConditionProjectId, sProjectId, true))
                        return true;
                    if (!String.IsNullOrEmpty(this.Prompt.sConditionCategoryId) && 0 != String.Compare(this.Prompt.sConditionCategoryId, sCategoryId, true))
                        return true;
                    // Task names are '~'-separated prefixes, trimmed and matched at the start of
                    // the task name: with "Weld~Paint", task "Paint booth" matches and no failure
                    // results. Empty entries are skipped, so a list of "~" matches nothing and
                    // returns true.
                    if (!String.IsNullOrEmpty(this.Prompt.sConditionTaskNames))
                    {
                        string[] sArr = this.Prompt.sConditionTaskNames.Split('~');
                        bool bAnyResults = sArr.Length != 0;
                        bool bMatch = false;
                        for (int i = 0; i < sArr.Length; i++)
                        {
                            string sName = sArr[i];
                            if (!String.IsNullOrEmpty(sName))
                            {
                                sName = sName.Trim();
                                if (sProjectTaskName.IndexOf(sName) == 0)
                                    bMatch = true;
                            }
                        }
                        if (bAnyResults && !bMatch)
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Escape clears the text and cancels whatever control has focus; other keys return false.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (keyData == Keys.Escape)
			{
				InputTextBox.Text = "";
				bCancel = true;
				this.Close();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Takes the trimmed text before the box is cleared, then applies the same cancel-word
		/// check and rules as the timer path.
		/// </summary>
		private void BtnClose_Click(object sender, EventArgs e)
		{
            sValue = this.InputTextBox.Text.Trim();
            if (String.IsNullOrEmpty(sValue))
                return;
            if (this.CheckCancelAndClose(sValue))
                return;
            // The box is cleared before validation, so a rejected value must be entered again.
            this.InputTextBox.Text = "";
            string sActivityName = "";
            if (this.Prompt != null)
            {
                if (!this.Prompt.CheckRules(sValue, this.NameLabelText, out sActivityName))
                {
                    MessageBox.Show(sActivityName);
                    return;
                }
            }
            bCancel = false;
            // For the end-timer-by-project tag, the accepted value is treated as a project name or
            // code whose running timer is remembered for the next prompt.
            if (this.Prompt.UserObject1 as string == BcData.TAG_ENDTIMERBYPROJ)
            {
                this.SaveEndTimerRecordIdToSubstitute(sValue);
            }
			this.Close();
		}
	
		private void ValueTextBox_TextChanged(object sender, EventArgs e)
		{	
			LastInput = DateTime.Now;
			BtnClose.Enabled = !String.IsNullOrEmpty(InputTextBox.Text);
		}

        /// <summary>
        /// The check is case-insensitive after trimming, so " Stop " also cancels.
        /// </summary>
        private bool CheckCancelAndClose(string sText)
        {
            string sTest = sText.ToUpper().Trim();
            if (sTest == "CANCEL" || sTest == "STOP" || sTest == "CLEAR" || sTest == "CANCELTIMER")
            {
                this.InputTextBox.Text = "";
                this.bCancel = true;
				sSubstituteRecordId = "";
				this.Close();
                return true;
            }
            return false;
        }

		private void InputTimer_Tick(object sender, EventArgs e)
		{
			string sText = InputTextBox.Text.Trim();
			bool bInputTextAlreadyFilled = !String.IsNullOrEmpty(sText);
			this.BtnClose.Enabled = bInputTextAlreadyFilled;
			if (!bInputTextAlreadyFilled)
				return;

			// The box is multiline, so Enter adds CR or LF. In typing mode the text waits until
			// such a character sits at either end; sText has already had it trimmed off.
			bool bStartsWith__ = InputTextBox.Text[0] == 13 || InputTextBox.Text[0] == 10;
			bool bEndsWith__ = InputTextBox.Text[InputTextBox.Text.Length - 1] == 13 || InputTextBox.Text[InputTextBox.Text.Length - 1] == 10;	
			if (TypeTextCheckbox.Checked && !bEndsWith__ && !bStartsWith__)
				return;

			SinceLastInput = DateTime.Now - LastInput;
			// Milliseconds is the 0–999 component of the span: 300 ms since the last edit gives
			// 300 and proceeds, while 120 ms returns and waits for a later tick.
			if (SinceLastInput.Milliseconds < 250)
				return;

			if (this.CheckCancelAndClose(sText))
				return;

			this.InputTextBox.Text = "";
            string sActivityName = "";
            if (this.Prompt != null)
            {
                if (!this.Prompt.CheckRules(sText, this.NameLabelText, out sActivityName))
                {
                    MessageBox.Show(sActivityName, this.Prompt.sTitle);
                    return;
                }
            }
            this.bCancel = false;
			this.sValue = sText;
            if (this.Prompt.UserObject1 as string == BcData.TAG_ENDTIMERBYPROJ)
            {
                this.SaveEndTimerRecordIdToSubstitute(this.sValue);
            }
			this.Close();
        }

        /// <summary>
        /// Finds the project by name or code, then the running timers for the current user and that
        /// project, and stores the current task record's GUID. Any missing input or empty result
        /// returns and leaves the static id unchanged.
        /// </summary>
        private void SaveEndTimerRecordIdToSubstitute(string sEndTimerByProjectName)
        {
            if (this.BcData == null)
                return;
            if (sEndTimerByProjectName == null)
                return;
            sEndTimerByProjectName = sEndTimerByProjectName.Trim();
            if (String.IsNullOrEmpty(sEndTimerByProjectName))
                return;
            string sUserId = this.BcData.sUserId;
            if (String.IsNullOrEmpty(sUserId))
                return;
            cysafen.ProjectSet setProject = new cysafen.ProjectSet(Program.GlobalVars);
            setProject.QueryByNameOrCode(sEndTimerByProjectName);
            if (!setProject.HasRecord())
                return;
            string sProjectId = setProject.GetGUID();
            cysafen.TaskSet setTask = new cysafen.TaskSet(Program.GlobalVars);
            int iTaskRecords = setTask.QueryRunningTimersByValues(sUserId, sProjectId, "");
            if (iTaskRecords == 0)
                return;
            string sRecordId = setTask.GetValue("GUID");
            if (String.IsNullOrEmpty(sRecordId))
                return;
            FormRequiredScan.sSubstituteRecordId = sRecordId;
        }

	}
}
