using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using cysafen;
using st;
using Xunit;

namespace Tests
{
	// st.exe's record views opened on a temp SQLite database. The main window is not built: the
	// views get a Form1 instance without its constructor, as they only subscribe its handlers.
	// Needs st.exe, so it is built once st compiles (and tests reference 010_st/st.csproj).
	public class StViewsTests : IDisposable
	{
		private readonly TestDatabase Db = new TestDatabase();
		private readonly Form1 MainForm = (Form1)FormatterServices.GetUninitializedObject(typeof(Form1));

		public StViewsTests()
		{
			// st.Program is internal: its GlobalVars is set through reflection
			typeof(Form1).Assembly.GetType("st.Program").GetField("GlobalVars").SetValue(null, Db.Gv);
			Form1.MainForm = MainForm;	// as Form1's constructor sets it
		}

		public void Dispose()
		{
			Db.Dispose();
		}

		private string AddProject(string sName)
		{
			ProjectSet Project = new ProjectSet(Db.Gv);
			Project.CreateRecord();
			Project.SetValue("Name", sName);
			Project.Update();
			return Project.GetGUID();
		}

		private static object Call(object View, string sMethod)
		{
			return View.GetType().GetMethod(sMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(View, null);
		}

		[Fact]
		public void ProjectsGridShowsTheProjectRows()
		{
			AddProject("Alpha");
			AddProject("Beta");
			using (FormRecordsetGridView View = new FormRecordsetGridView(MainForm))
			{
				View.Recordset = new ProjectSet(Db.Gv);
				View.DisplayOptions = new RecordsetGridDisplayOptions(Db.Gv);
				// what the background rebuild runs: the table, then the grid bound to it
				Call(View, "RebuildGridTable");
				Call(View, "RebuildDataGridView");
				DataGridView Grid = View.Controls.Find("DataGridView1", true).OfType<DataGridView>().First();
				string[] Names = Grid.Rows.Cast<DataGridViewRow>().Select(r => ((DataRowView)r.DataBoundItem).Row)
					.Where(r => r.Table.Columns.Contains("Name")).Select(r => r["Name"].ToString()).ToArray();
				Assert.Contains("Alpha", Names);
				Assert.Contains("Beta", Names);
			}
		}

		[Fact]
		public void TaskCalendarShowsEachTaskAsAnItem()
		{
			string sProjectId = AddProject("Delta");
			ProjectTaskSet Task = NewTask("Survey", sProjectId);
			Task.SetStartDateNoUpdate(DateTime.Today.AddHours(8));
			Task.SetFinishDateNoUpdate(DateTime.Today.AddDays(2).AddHours(17));
			Task.Update();
			using (FormRecordsetCalendarView View = new FormRecordsetCalendarView(MainForm))
			{
				View.Recordset = new ProjectTaskSet(Db.Gv);
				View.DisplayOptions = new RecordsetCalendarDisplayOptions(Db.Gv);
				Call(View, "RebuildCalendarDataTable");
				Call(View, "RebuildCalendarView");
				cal.MultiMonth Calendar = View.Controls.Find("MultiMonth1", true).OfType<cal.MultiMonth>().First();
				cal.CalendarItem Item = Calendar.Items.Single(i => i.sGuid == Task.GetGUID());
				Assert.Equal(DateTime.Today, Item.StartDate.Date);
				Assert.Equal(DateTime.Today.AddDays(2), Item.EndDate.Date);
			}
		}

		[Fact]
		public void TaskLinkTypeDialogStoresTypeAndLag()
		{
			string sProjectId = AddProject("Gamma");
			ProjectTaskSet First = NewTask("Design", sProjectId);
			ProjectTaskSet Second = NewTask("Build", sProjectId);
			First.AddSuccessor(Second.GetGUID());
			First.Update();
			Second.AddPredecessor(First.GetGUID());
			Second.Update();

			using (FormTaskLinkType Form = new FormTaskLinkType(First, Second))
			{
				Form.Show();
				ComboBox Types = Form.Controls.OfType<ComboBox>().First();
				Types.SelectedIndex = Types.Items.Cast<TreeListItem>().ToList().FindIndex(i => (string)i.Value == "SS");
				Form.Controls.OfType<NumericUpDown>().First().Value = 2;
				Form.DialogResult = DialogResult.OK;
				Form.Close();
			}

			ProjectTaskSet Stored = new ProjectTaskSet(Db.Gv);
			Stored.QueryById(First.GetGUID());
			string sLinkType = "";
			double dLagDays = 0;
			Stored.GetSuccessorLinkType(Second, ref sLinkType, ref dLagDays);
			Assert.Equal("SS", sLinkType);
			Assert.Equal(2.0, dLagDays);
		}

		private ProjectTaskSet NewTask(string sName, string sProjectId)
		{
			ProjectTaskSet Task = new ProjectTaskSet(Db.Gv);
			Task.CreateRecord();
			Task.SetValue("Name", sName);
			Task.SetProjectId(sProjectId);
			Task.Update();
			return Task;
		}
	}
}
