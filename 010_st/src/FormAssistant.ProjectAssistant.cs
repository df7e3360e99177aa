using System;
using System.Drawing;
using System.Windows.Forms;
using cysafen;

namespace st
{
    /// <summary>
    /// The Project Assistant: a five-tab wizard (Start, Project, Tasks, Client, Finish) over
    /// cysafen's ProjectCreator. Nothing is created until Finish.
    /// </summary>
    public static partial class FormAssistant
    {
        public static void ShowProjectAssistant()
        {
            using (ProjectAssistantForm Form = new ProjectAssistantForm(new ProjectCreator(Program.GlobalVars)))
            {
                Form.ShowDialog();
            }
        }

        private class ProjectAssistantForm : Form
        {
            readonly ProjectCreator Creator;
            readonly TabControl Tabs = new TabControl() { Dock = DockStyle.Fill };
            readonly RadioButton NewProjectRadio = new RadioButton() { Text = "Create a new project", Checked = true, AutoSize = true };
            readonly RadioButton DuplicateRadio = new RadioButton() { Text = "Duplicate an existing project", AutoSize = true };
            readonly RadioButton ExistingRadio = new RadioButton() { Text = "Add tasks to an existing project", AutoSize = true };
            readonly TextBox ProjectNameBox = new TextBox() { Width = 380 };
            readonly ComboBox ProjectCombo = new ComboBox() { Width = 380, DropDownStyle = ComboBoxStyle.DropDownList };
            readonly TextBox TasksBox = new TextBox() { Multiline = true, AcceptsTab = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
            readonly CheckBox BillableCheck = new CheckBox() { Text = "The project is billed to a client", AutoSize = true };
            readonly RadioButton ExistingClientRadio = new RadioButton() { Text = "Existing client", Checked = true, AutoSize = true };
            readonly RadioButton NewClientRadio = new RadioButton() { Text = "New client", AutoSize = true };
            readonly ComboBox ClientCombo = new ComboBox() { Width = 380, DropDownStyle = ComboBoxStyle.DropDownList };
            readonly TextBox ClientNameBox = new TextBox() { Width = 380 };
            readonly Label SummaryLabel = new Label() { Dock = DockStyle.Fill };
            readonly Button BackButton = new Button() { Text = "< Back" };
            readonly Button NextButton = new Button() { Text = "Next >" };
            readonly Button FinishButton = new Button() { Text = "Finish" };
            readonly Button CancelButtonCtl = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel };

            public ProjectAssistantForm(ProjectCreator creator)
            {
                Creator = creator;
                Name = "stDialogProjectAssistant";
                Text = "Project Assistant";
                StartPosition = FormStartPosition.CenterParent;
                ClientSize = new Size(520, 380);

                Tabs.TabPages.Add(Page("Start", new Label() { Text = "This assistant creates a project with its tasks, and its client if it is billable. Choose how to begin:", AutoSize = true, MaximumSize = new Size(480, 0) }, NewProjectRadio, DuplicateRadio, ExistingRadio));
                Tabs.TabPages.Add(Page("Project", new Label() { Text = "Name of the new project:", AutoSize = true }, ProjectNameBox, new Label() { Text = "Project to duplicate or add to:", AutoSize = true }, ProjectCombo));
                TabPage TasksPage = new TabPage("Tasks");
                TasksPage.Controls.Add(TasksBox);
                TasksPage.Controls.Add(new Label() { Text = "One task per line; Tab indents a line under the one above.", Dock = DockStyle.Top });
                Tabs.TabPages.Add(TasksPage);
                Tabs.TabPages.Add(Page("Client", BillableCheck, ExistingClientRadio, ClientCombo, NewClientRadio, ClientNameBox));
                TabPage FinishPage = new TabPage("Finish");
                FinishPage.Controls.Add(SummaryLabel);
                Tabs.TabPages.Add(FinishPage);

                foreach (TreeListItem Item in Creator.GetProjectChoices()) ProjectCombo.Items.Add(Item);
                foreach (TreeListItem Item in Creator.GetClientChoices()) ClientCombo.Items.Add(Item);

                FlowLayoutPanel ButtonRow = new FlowLayoutPanel() { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
                ButtonRow.Controls.AddRange(new Control[] { CancelButtonCtl, FinishButton, NextButton, BackButton });
                Controls.Add(Tabs);
                Controls.Add(ButtonRow);
                CancelButton = CancelButtonCtl;

                BackButton.Click += (s, e) => { if (Tabs.SelectedIndex > 0) Tabs.SelectedIndex--; };
                NextButton.Click += (s, e) => { if (Tabs.SelectedIndex < Tabs.TabCount - 1) Tabs.SelectedIndex++; };
                FinishButton.Click += FinishButton_Click;
                Tabs.SelectedIndexChanged += (s, e) => UpdateSummary();
            }

            static TabPage Page(string sTitle, params Control[] Controls)
            {
                TabPage Page = new TabPage(sTitle);
                FlowLayoutPanel Flow = new FlowLayoutPanel() { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, Padding = new Padding(8) };
                Flow.Controls.AddRange(Controls);
                Page.Controls.Add(Flow);
                return Page;
            }

            static string ChosenId(ComboBox Combo)
            {
                TreeListItem Item = Combo.SelectedItem as TreeListItem;
                return Item != null && Item.Value != null ? Item.Value.ToString() : "";
            }

            void CopyToCreator()
            {
                Creator.CreateProjectMethod = DuplicateRadio.Checked ? ProjectCreator.CREATEMETHOD.DUPLICATE
                    : ExistingRadio.Checked ? ProjectCreator.CREATEMETHOD.USEEXISTING : ProjectCreator.CREATEMETHOD.NEW;
                Creator.sNewProjectName = ProjectNameBox.Text.Trim();
                Creator.sDuplicateFromProjectId = DuplicateRadio.Checked ? ChosenId(ProjectCombo) : "";
                Creator.sExistingProjectId = ExistingRadio.Checked ? ChosenId(ProjectCombo) : "";
                Creator.sProjectTaskNames = TasksBox.Text;
                Creator.bBillable = BillableCheck.Checked;
                Creator.CreateClientMethod = NewClientRadio.Checked ? ProjectCreator.CREATEMETHOD.NEW : ProjectCreator.CREATEMETHOD.USEEXISTING;
                Creator.sNewClientName = ClientNameBox.Text.Trim();
                Creator.sExistingClientId = ChosenId(ClientCombo);
            }

            void UpdateSummary()
            {
                if (Tabs.SelectedIndex != Tabs.TabCount - 1) return;
                CopyToCreator();
                string sError;
                SummaryLabel.Text = Creator.CanCreateRecords(out sError)
                    ? "Press Finish to create the records." : "Not ready yet:\r\n\r\n" + sError;
            }

            void FinishButton_Click(object sender, EventArgs e)
            {
                CopyToCreator();
                string sError;
                if (!Creator.CanCreateRecords(out sError))
                {
                    MessageBox.Show(sError, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
                Cursor.Current = Cursors.WaitCursor;
                Creator.CreateAllRecords();
                MessageBox.Show("Project: " + Creator.sFinalProjectName +
                    (string.IsNullOrEmpty(Creator.sFinalTasksNamesCreated) ? "" : "\r\n\r\nTasks created: " + Creator.sFinalTasksNamesCreated),
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.OK;
                Close();
            }
        }
    }
}
