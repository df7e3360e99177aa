using System;
using System.Drawing;
using System.Windows.Forms;
using bcdata;
using cysafen;

namespace bc
{
	/// <summary>
	/// The station's scan defaults: the employee, project, task and category a scan falls back on
	/// when none was scanned, the three texts, the location and the device. They are read from and
	/// saved to the registry through BcData, where each scan reads them (BcData.LoadDefaultValuesFromReg);
	/// OK saves, Cancel leaves them as they were. The project list narrows the task list.
	/// </summary>
	public class FormScanDefaults : Form
	{
		private BcData BcData = new BcData(Program.GlobalVars);
		private ProjectSet ProjectSet;
		private bool bFilling;

		private ImageComboBox UserComboBox;
		private ImageComboBox ProjectComboBox;
		private ImageComboBox TaskComboBox;
		private ImageComboBox CategoryComboBox;
		private TextBox Text1TextBox;
		private TextBox Text2TextBox;
		private TextBox Text3TextBox;
		private TextBox LocationTextBox;
		private TextBox DeviceTextBox;
		private Button OkBtn;
		private Button CancelBtn;

		public FormScanDefaults()
		{
			this.InitializeComponent();
		}

		private void FormScanDefaults_Load(object sender, EventArgs e)
		{
			this.bFilling = true;
			this.BcData.LoadDefaultValuesFromReg();

			UserSet UserSet = new UserSet(Program.GlobalVars);
			UserSet.Fill();
			Globals.FillUserDropDown(UserSet, this.UserComboBox, true);
			this.ProjectSet = new ProjectSet(Program.GlobalVars);
			this.ProjectSet.Fill();
			Globals.FillProjectDropDown(this.ProjectSet, this.ProjectComboBox, true);
			CategorySet CategorySet = new CategorySet(Program.GlobalVars);
			CategorySet.Fill();
			Globals.FillCategoryDropDown(CategorySet, this.CategoryComboBox, true);

			SelectValue(this.UserComboBox, this.BcData.sDefaultUserId);
			SelectValue(this.ProjectComboBox, this.BcData.sDefaultProjectId);
			this.FillTasks();
			SelectValue(this.TaskComboBox, this.BcData.sDefaultTaskId);
			SelectValue(this.CategoryComboBox, this.BcData.sDefaultCategoryId);

			this.Text1TextBox.Text = this.BcData.sDefaultText1;
			this.Text2TextBox.Text = this.BcData.sDefaultText2;
			this.Text3TextBox.Text = this.BcData.sDefaultText3;
			this.LocationTextBox.Text = this.BcData.sDefaultLocation;
			this.DeviceTextBox.Text = this.BcData.sDefaultDevice;
			this.bFilling = false;
		}

		/// <summary>
		/// Selects the entry with this id; an empty or unknown id selects the first entry, "none".
		/// </summary>
		private static void SelectValue(ComboBox ComboBox, string sValue) {
			if (Globals.FindAndSelectByValue(ComboBox, sValue) < 0 && ComboBox.Items.Count > 0) {
				ComboBox.SelectedIndex = 0;
			}
		}

		private static string GetSelectedValue(ComboBox ComboBox) {
			ComboBoxItem Item = ComboBox.SelectedItem as ComboBoxItem;
			return Item == null ? "" : Convert.ToString(Item.Value);
		}

		private void FillTasks() {
			Globals.FillProjectTaskDropDown(this.ProjectSet, GetSelectedValue(this.ProjectComboBox), this.TaskComboBox, true);
			if (this.TaskComboBox.Items.Count > 0) {
				this.TaskComboBox.SelectedIndex = 0;
			}
		}

		private void ProjectComboBox_SelectedIndexChanged(object sender, EventArgs e) {
			if (this.bFilling) {
				return;
			}
			this.FillTasks();
		}

		private void OkBtn_Click(object sender, EventArgs e) {
			this.BcData.sDefaultUserId = GetSelectedValue(this.UserComboBox);
			this.BcData.sDefaultProjectId = GetSelectedValue(this.ProjectComboBox);
			this.BcData.sDefaultTaskId = GetSelectedValue(this.TaskComboBox);
			// The task name is kept beside its id; no task, no name.
			this.BcData.sDefaultTaskName = string.IsNullOrEmpty(this.BcData.sDefaultTaskId) ? "" : this.TaskComboBox.Text;
			this.BcData.sDefaultCategoryId = GetSelectedValue(this.CategoryComboBox);
			this.BcData.sDefaultText1 = this.Text1TextBox.Text;
			this.BcData.sDefaultText2 = this.Text2TextBox.Text;
			this.BcData.sDefaultText3 = this.Text3TextBox.Text;
			this.BcData.sDefaultLocation = this.LocationTextBox.Text;
			this.BcData.sDefaultDevice = this.DeviceTextBox.Text;
			this.BcData.SaveDefaultValuesToReg();
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void CancelBtn_Click(object sender, EventArgs e) {
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		private void InitializeComponent() {
			this.UserComboBox = new ImageComboBox();
			this.ProjectComboBox = new ImageComboBox();
			this.TaskComboBox = new ImageComboBox();
			this.CategoryComboBox = new ImageComboBox();
			this.Text1TextBox = new TextBox();
			this.Text2TextBox = new TextBox();
			this.Text3TextBox = new TextBox();
			this.LocationTextBox = new TextBox();
			this.DeviceTextBox = new TextBox();
			this.OkBtn = new Button();
			this.CancelBtn = new Button();
			this.SuspendLayout();
			string[] aLabels = { "Employee", "Project", "Task", "Category", "Text 1", "Text 2", "Text 3", "Location", "Device" };
			Control[] aFields = { this.UserComboBox, this.ProjectComboBox, this.TaskComboBox, this.CategoryComboBox,
				this.Text1TextBox, this.Text2TextBox, this.Text3TextBox, this.LocationTextBox, this.DeviceTextBox };
			for (int n = 0; n < aFields.Length; n++) {
				int nTop = 12 + n * 28;
				this.Controls.Add(new Label { Text = aLabels[n], Location = new Point(12, nTop + 3), Size = new Size(80, 20) });
				aFields[n].Location = new Point(96, nTop);
				aFields[n].Size = new Size(300, 21);
				aFields[n].TabIndex = n;
				this.Controls.Add(aFields[n]);
			}
			this.ProjectComboBox.SelectedIndexChanged += new EventHandler(this.ProjectComboBox_SelectedIndexChanged);
			this.OkBtn.Location = new Point(240, 12 + aFields.Length * 28 + 6);
			this.OkBtn.Size = new Size(75, 23);
			this.OkBtn.TabIndex = aFields.Length;
			this.OkBtn.Text = "OK";
			this.OkBtn.Click += new EventHandler(this.OkBtn_Click);
			this.CancelBtn.Location = new Point(321, 12 + aFields.Length * 28 + 6);
			this.CancelBtn.Size = new Size(75, 23);
			this.CancelBtn.TabIndex = aFields.Length + 1;
			this.CancelBtn.Text = "Cancel";
			this.CancelBtn.Click += new EventHandler(this.CancelBtn_Click);
			this.Controls.Add(this.OkBtn);
			this.Controls.Add(this.CancelBtn);
			this.AcceptButton = this.OkBtn;
			this.CancelButton = this.CancelBtn;
			this.ClientSize = new Size(410, 12 + aFields.Length * 28 + 40);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Scan Defaults";
			this.Load += new EventHandler(this.FormScanDefaults_Load);
			this.ResumeLayout(false);
		}
	}
}
