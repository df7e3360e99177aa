using System;
using System.Drawing;
using System.Windows.Forms;
using cysafen;

namespace st
{
	/// <summary>
	/// The assistants the program opens. This part holds the new-project wizard (name and
	/// description, dates, then its tasks one a line; Finish creates the project and its tasks).
	/// </summary>
	public static partial class FormAssistant
	{
		/// <summary>Runs the new-project wizard and rebuilds the active view when it is finished.</summary>
		public static void ShowProjectAssistant()
		{
			using (ProjectAssistantForm Form = new ProjectAssistantForm())
			{
				if (Form.ShowDialog() == DialogResult.OK && Form.NewProject != null && Form1.MainForm != null)
					Form1.MainForm.Rebuild(true);
			}
		}
	}

	/// <summary>The new-project wizard's three pages.</summary>
	public class ProjectAssistantForm : Form
	{
		private readonly Panel[] Pages;
		private int nPage;
		private readonly Button BackButton = new Button();
		private readonly Button NextButton = new Button();
		private readonly TextBox NameTextBox = new TextBox();
		private readonly TextBox DescriptionTextBox = new TextBox();
		private readonly DateTimePicker StartPicker = new DateTimePicker();
		private readonly DateTimePicker FinishPicker = new DateTimePicker();
		private readonly TextBox TasksTextBox = new TextBox();
		public ProjectSet NewProject;

		public ProjectAssistantForm()
		{
			Text = "Project Assistant";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MinimizeBox = false;
			MaximizeBox = false;
			ClientSize = new Size(460, 320);

			Panel NamePage = NewPage("Step 1 of 3: name the new project and describe it.");
			AddLabel(NamePage, "Name:", 50);
			NameTextBox.SetBounds(110, 47, 330, 23);
			NamePage.Controls.Add(NameTextBox);
			AddLabel(NamePage, "Description:", 84);
			DescriptionTextBox.Multiline = true;
			DescriptionTextBox.SetBounds(110, 81, 330, 150);
			NamePage.Controls.Add(DescriptionTextBox);

			Panel DatesPage = NewPage("Step 2 of 3: when does the project start and finish?");
			AddLabel(DatesPage, "Start:", 50);
			StartPicker.SetBounds(110, 47, 200, 23);
			StartPicker.Value = DateTime.Today;
			DatesPage.Controls.Add(StartPicker);
			AddLabel(DatesPage, "Finish:", 84);
			FinishPicker.SetBounds(110, 81, 200, 23);
			FinishPicker.Value = DateTime.Today.AddMonths(1);
			DatesPage.Controls.Add(FinishPicker);

			Panel TasksPage = NewPage("Step 3 of 3: the project's tasks, one a line (may stay empty).");
			TasksTextBox.Multiline = true;
			TasksTextBox.AcceptsReturn = true;
			TasksTextBox.ScrollBars = ScrollBars.Vertical;
			TasksTextBox.SetBounds(12, 47, 428, 184);
			TasksPage.Controls.Add(TasksTextBox);

			Pages = new Panel[] { NamePage, DatesPage, TasksPage };

			BackButton.Text = "< Back";
			BackButton.SetBounds(200, 280, 75, 28);
			BackButton.Click += (s, e) => ShowPage(nPage - 1);
			NextButton.SetBounds(285, 280, 75, 28);
			NextButton.Click += NextButton_Click;
			Button CancelWizardButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			CancelWizardButton.SetBounds(370, 280, 75, 28);
			CancelButton = CancelWizardButton;
			Controls.Add(BackButton);
			Controls.Add(NextButton);
			Controls.Add(CancelWizardButton);
			ShowPage(0);
		}

		Panel NewPage(string sTitle)
		{
			Panel Page = new Panel();
			Page.SetBounds(0, 0, 460, 270);
			Label Title = new Label { Text = sTitle, Location = new Point(12, 12), Size = new Size(430, 24), Font = new Font(Font, FontStyle.Bold) };
			Page.Controls.Add(Title);
			Controls.Add(Page);
			return Page;
		}

		static void AddLabel(Panel Page, string sText, int nTop)
		{
			Page.Controls.Add(new Label { Text = sText, Location = new Point(12, nTop), AutoSize = true });
		}

		void ShowPage(int n)
		{
			nPage = Math.Max(0, Math.Min(Pages.Length - 1, n));
			for (int i = 0; i < Pages.Length; i++)
				Pages[i].Visible = i == nPage;
			BackButton.Enabled = nPage > 0;
			NextButton.Text = nPage == Pages.Length - 1 ? "Finish" : "Next >";
		}

		void NextButton_Click(object sender, EventArgs e)
		{
			if (nPage == 0 && NameTextBox.Text.Trim().Length == 0)
			{
				MessageBox.Show("Please enter the project's name.", Text);
				return;
			}
			if (nPage == 1 && FinishPicker.Value.Date < StartPicker.Value.Date)
			{
				MessageBox.Show("The finish date is before the start date.", Text);
				return;
			}
			if (nPage < Pages.Length - 1)
			{
				ShowPage(nPage + 1);
				return;
			}
			if (CreateProject())
				DialogResult = DialogResult.OK;
		}

		/// <summary>Creates the project and a task a non-empty line through ProjectCreator (each task
		/// gets its order and a category, as tasks made anywhere else), then sets its description and dates.</summary>
		bool CreateProject()
		{
			ProjectCreator Creator = new ProjectCreator(Program.GlobalVars);
			Creator.CreateProjectMethod = ProjectCreator.CREATEMETHOD.NEW;
			Creator.sNewProjectName = NameTextBox.Text.Trim();
			Creator.sProjectTaskNames = TasksTextBox.Text;
			if (!Creator.CanCreateRecords(out string sError))
			{
				MessageBox.Show(sError, Text);
				return false;
			}
			NewProject = new BaseDataSet(Program.GlobalVars).GetProjectSet(Creator.CreateAllRecords(), true);
			if (NewProject == null)
				return false;
			NewProject.SetValue("Description", DescriptionTextBox.Text);
			NewProject.SetStartDateNoUpdate(StartPicker.Value.Date);
			NewProject.SetFinishDateNoUpdate(FinishPicker.Value.Date);
			NewProject.Update();
			return true;
		}
	}
}
