/*
 * Modal prompt that collects one required value by barcode scan, typing or speech, and reports it
 * through the public sValue and bCancel fields. Callers set Prompt and the label and initial-value
 * fields before showing it. Load may skip the prompt when the project, category or task conditions
 * on the prompt don't match the referenced task record. A 100 ms timer takes scanned input on its
 * own, while typed input waits for a line break or the Close button. Both paths check cancel
 * keywords, run Prompt.CheckRules, and may store a running timer's GUID in the static substitute
 * id used by the next prompt.
 */
using cysafen;
using bcdata;
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace st
{
    public partial class FormRequiredScan : Form
    {
        /// <summary>
        /// Starts true and is set true again on Shown, so any close that doesn't come from an
        /// accepted value, including the window's close box, reads as a cancel.
        /// </summary>
        public bool bCancel = true;
        public string sValue = "";
        /// <summary>
        /// A value of 1 pre-checks the type-text box, which makes the timer wait for a line break
        /// before taking input.
        /// </summary>
        public long EntryType = 0;

        /// <summary>
        /// Updated on every text change; the timer compares against it so a scan can finish
        /// arriving before the text is taken.
        /// </summary>
        DateTime LastInput = DateTime.Now;
        TimeSpan SinceLastInput = new TimeSpan(0);
        public string NameLabelText = "";
        public string PromptLabelText = "";
        public string InitialValue = "";

        /// <summary>
        /// Static, so all instances share it: a GUID saved by one prompt replaces
        /// Prompt.sRecordsetId when the next instance loads.
        /// </summary>
        public static string sSubstituteRecordId = "";
        public Prompt Prompt = null;

        public BcData BcData = new BcData(Program.GlobalVars);

        public FormRequiredScan()
        {
            InitializeComponent();

            // Timer to keep checking type-to-enter text length, so that
            // if more text is added, the timer can be extended.

            var InputTimer = new System.Windows.Forms.Timer() { Interval = 100 };
            // Ticks every 100 ms for the form's lifetime; the FormClosed handler stops and
            // disposes it so no tick runs against a closed form.
            InputTimer.Tick += new EventHandler(InputTimer_Tick);
            InputTimer.Start();
            this.FormClosed += (s, args) => { InputTimer.Stop(); InputTimer.Dispose(); };
        }

        /// <summary>
        /// Prompt must be set before the form is shown, because the condition check always reads
        /// Prompt.sRecordsetId.
        /// </summary>
        private void FormRequiredScan_Load(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(sSubstituteRecordId))
            {
                Prompt.sRecordsetId = sSubstituteRecordId;
            }

            // When the conditions don't match, the form closes as an accepted empty value, so the
            // caller moves on without asking.
            if (CheckRequiredScanConditionsFailed())
            {
                bCancel = false;
                sValue = "";
                DialogResult = System.Windows.Forms.DialogResult.OK;
                Close();
                return;
            }
        }

        private void FormRequiredScan_Shown(object sender, EventArgs e)
        {   
            // Reset here so that closing by any route other than an accepted value is reported as
            // a cancel.
            bCancel = true;

            NameLabel.Text = NameLabelText;
            PromptLabel.Text = PromptLabelText;
            InputTextBox.Text = InitialValue;
            if (EntryType == 1) TypeTextCheckbox.Checked = true;

            this.SpeechMicButton.Image = Images.GetImageByPreferredSizeStatic(Images.MIC_ON, 32);
            this.SpeechMicButton.Text = "";
            this.SpeechMicButton.bDrawBackgroundOnPaint = false;

            // Stays disabled until the text-changed handler or the timer sees text.
            this.BtnClose.Enabled = false;
        }
        
        /// <summary>
        /// Returns true only when the record is a TaskSet and one of the non-empty conditions
        /// fails; a missing id, a missing record or a non-task record passes.
        /// </summary>
        private bool CheckRequiredScanConditionsFailed()
        {
            // this is for scan to continue timers as well as required scan
            if ((String.IsNullOrEmpty(Prompt.sRecordsetId)))
            {
                return false;
            }

            BaseDataSet bds = new BaseDataSet(Program.GlobalVars).GetRecordSetFromIdOnly(Prompt.sRecordsetId, false);
            if (bds == null)
            {
                // the recordset was not found, so the conditions are not checked
                return false;
            }

            if (bds is TaskSet)
            {
                TaskSet taskset = bds as TaskSet;

                if (taskset != null)
                {
                    string ProjectGUID = taskset.GetProjectId();
                    string CategoryGUID = taskset.GetCategoryId();
                    string TaskNames = taskset.GetProjectTaskName();

                    // Project and category are compared case-insensitively, and an empty condition
                    // is skipped.
                    if (!String.IsNullOrEmpty(Prompt.sConditionProjectId))
                    {
                        if (String.Compare(Prompt.sConditionProjectId, ProjectGUID, true) != 0)
                        {
                            // project doesn't match
                            return true;
                        }
                    }

                    if (!String.IsNullOrEmpty(Prompt.sConditionCategoryId))
                    {
                        if (String.Compare(Prompt.sConditionCategoryId, CategoryGUID, true) != 0)
                        {
                            // category doesn't match
                            return true;
                        }
                    }

                    if (!String.IsNullOrEmpty(Prompt.sConditionTaskNames))
                    {
                        // Task conditions are a tilde-separated list, and the record passes when
                        // its task name starts with any trimmed entry. For example, "Weld~ Paint"
                        // matches a task named "Painting" through "Paint".
                        String[] DelimitedTaskList = Prompt.sConditionTaskNames.Split(new char[] { '~' });
                        bool bListHasItems = (DelimitedTaskList.Length > 0);
                        bool bTasksMatch = false;

                        for (int i = 0; i < DelimitedTaskList.Length; i++)
                        {
                            string sCompareTask = DelimitedTaskList[i];

                            if (!String.IsNullOrEmpty(sCompareTask))
                            {
                                sCompareTask = sCompareTask.Trim();

                                if (TaskNames.IndexOf(sCompareTask) == 0)
                                {
                                    bTasksMatch = true;
                                }
                            }

                        }

                        if (bListHasItems && !bTasksMatch)
                        {
                            // tasks don't match
                            return true;
                        }
                    }                    
                }
            }

            return false;
        }

        private void BtnClose_Click(object sender, EventArgs e)
        {
            // The value is trimmed before the cancel check and the rules run, and the button does
            // nothing on blank input.
            sValue = InputTextBox.Text.Trim();
            if (String.IsNullOrEmpty(sValue)) return;

            if (CheckCancelAndClose(sValue)) return; // check for a cancel command, and handle it

            // clear the text box to make sure no garbage at the start or end of the string
            InputTextBox.Text = "";

            string sMessage = "";
            if (Prompt != null && !Prompt.CheckRules(sValue, NameLabelText, out sMessage))
            {   
                MessageBox.Show(sMessage);
                return;
            }

            bCancel = false;
            // For end-timer-by-project prompts, the value is a project name or code, which is
            // resolved to a running timer for the next prompt.
            if ((Prompt.UserObject1 as string) == BcData.TAG_ENDTIMERBYPROJ)
            {
                SaveEndTimerRecordIdToSubstitute(sValue);                
            }

            Close();
        }

        /// <summary>
        /// Escape cancels from any control and sets DialogResult to Cancel as well as bCancel.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                DialogResult = System.Windows.Forms.DialogResult.Cancel;
                bCancel = true;
                Close();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData); // Send key to base component
        }

        private void ValueTextBox_TextChanged(object sender, EventArgs e)
        {
            LastInput = DateTime.Now;

            BtnClose.Enabled = !String.IsNullOrEmpty(InputTextBox.Text);
        }

        private bool CheckCancelAndClose(string sText)
        {
            // Upper-casing makes the keywords case-insensitive, so "cancel" or "Stop" also end the
            // sequence.
            string TestCancel = sText.ToUpper().Trim();

            if (TestCancel == "CANCEL" || TestCancel == "STOP" || TestCancel == "CLEAR" || TestCancel == "CANCELTIMER")
            {
                InputTextBox.Text = "";
                bCancel = true;
                Close();
                return true;
            }

            return false;
        }

        private void InputTimer_Tick(object sender, EventArgs e)
        {
            string sText = InputTextBox.Text.Trim();
            bool bAvailable = (!String.IsNullOrEmpty(sText));

            // Kept in step with trimmed text, so whitespace alone never enables Close.
            this.BtnClose.Enabled = bAvailable;

            if (!bAvailable) return;

            // if you type a required field then hit the return key, the return key
            // is *not* processed because the form is closed. So it'll have to read the CRLF at the back end.

            bool bCRFront = (InputTextBox.Text[0] == '\r' || InputTextBox.Text[0] == '\n');
            bool bCRBack = (InputTextBox.Text[InputTextBox.Text.Length - 1] == '\r' || InputTextBox.Text[InputTextBox.Text.Length - 1] == '\n');

            // In typed mode the value is taken only once a CR or LF appears at either end; scanned
            // input needs no terminator.
            if (TypeTextCheckbox.Checked && !bCRBack && !bCRFront) return;

            SinceLastInput = DateTime.Now - LastInput;
            // Returns while the Milliseconds component of the time since the last text change is
            // under 250, which gives the scanner time to send the rest of the value.
            if (SinceLastInput.Milliseconds < 250) return;

            if (CheckCancelAndClose(sText)) return; // check for a cancel command, and handle it

            // The box is cleared before the rules run, so a rejected value has to be entered
            // again.
            InputTextBox.Text = "";

            string sMessage = "";
            if (Prompt != null && !Prompt.CheckRules(sText, NameLabelText, out sMessage))
            {
                MessageBox.Show(sMessage, Prompt.sTitle);
                return;
            }

            bCancel = false;
            sValue = sText;
            if ((Prompt.UserObject1 as string) == BcData.TAG_ENDTIMERBYPROJ)
            {
                SaveEndTimerRecordIdToSubstitute(sValue);
            }

            Close();
        }

        private void SpeechMicButton_Click(object sender, EventArgs e)
        {
            FormSpeechRecognition FormSpeechRecognition = new FormSpeechRecognition();
            if (FormSpeechRecognition.ShowDialog() == DialogResult.OK)
            {
                if (!String.IsNullOrEmpty(FormSpeechRecognition.sAcceptedText))
                {
                    // Accepted speech text replaces the box contents, and the timer then handles
                    // it like a scan unless typed mode is on.
                    InputTextBox.Text = FormSpeechRecognition.sAcceptedText;
                }
            }
        }

        /// <summary>
        /// Looks up the project by name or code, then the current user's running timers in that
        /// project, and stores the GUID read from that query in sSubstituteRecordId. If any step
        /// finds nothing, the static value is left unchanged.
        /// </summary>
        private void SaveEndTimerRecordIdToSubstitute(string sEndTimerByProjectName)
        {
            if (BcData == null) return;
            if (sEndTimerByProjectName == null) return;

            sEndTimerByProjectName = sEndTimerByProjectName.Trim();
            if (String.IsNullOrEmpty(sEndTimerByProjectName)) return;

            string UserId = BcData.sUserId;
            if (String.IsNullOrEmpty(UserId)) return;

            ProjectSet PrSet = new ProjectSet(Program.GlobalVars);
            PrSet.QueryByNameOrCode(sEndTimerByProjectName);
            if (!PrSet.HasRecord()) return;
            string ProjectID = PrSet.GetGUID();

            TaskSet TkSet = new TaskSet(Program.GlobalVars);
            int nRecords =  TkSet.QueryRunningTimersByValues(UserId, ProjectID, "");
            if (nRecords == 0) return; // no running timers in this project by this user

            string RecordId = TkSet.GetValue("GUID");
            if (String.IsNullOrEmpty(RecordId)) return;

            sSubstituteRecordId = RecordId;
        }

    }
}
