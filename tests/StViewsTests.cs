using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Drawing;
using System.Windows.Forms;
using cysafen;
using radata;
using st;
using wipdata;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;

namespace Tests
{
	// st.exe's record views opened on a temp SQLite database. The main window is not built: the
	// views get a Form1 instance without its constructor, as they only subscribe its handlers.
	// Needs st.exe, so it is built once st compiles (and tests reference st/st.csproj).
	public class StViewsTests : IDisposable
	{
		private readonly TestDatabase Db = new TestDatabase();
		private readonly Form1 MainForm = (Form1)FormatterServices.GetUninitializedObject(typeof(Form1));

		public StViewsTests()
		{
			// st.Program is internal: its GlobalVars is set through reflection
			typeof(Form1).Assembly.GetType("st.Program").GetField("GlobalVars").SetValue(null, Db.Gv);
			Form1.MainForm = MainForm;	// as Form1's constructor sets it
			Login();	// the first login makes the company and its admin user
			PostsToThisThread();	// the views' background rebuilds report their end here
			// the status bar labels the views' selection events write to, as Form1's designer makes them
			foreach (string sLabel in new[] { "toolStripStatusLabel1", "toolStripStatusLabelSelectedTotal" })
				typeof(Form1).GetField(sLabel, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(MainForm, new ToolStripStatusLabel());
			// a message box nothing in the test expects (an error report) is closed and fails the test
			Watchdog.Tick += (s, e) =>
			{
				Form Dialog = Answering == 0 ? Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible) : null;
				if (Dialog == null)
					return;
				FieldInfo Message = Dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);	// Mono's message box
				Unexpected += Dialog.Text + ": " + (Message != null ? Message.GetValue(Dialog) : string.Join(" ", AllControls(Dialog).Select(c => c.Text))) + "\n";
				Dialog.Close();
			};
			Watchdog.Start();
		}

		// Mono's WindowsFormsSynchronizationContext posts through one control made by the first thread
		// that used it (an earlier test's): a control of this thread, which the tests pump, takes over.
		internal static void PostsToThisThread()
		{
			Control Invoker = new Control();
			Invoker.CreateControl();
			typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, Invoker);
		}

		private readonly Timer Watchdog = new Timer { Interval = 500 };
		private static int Answering;
		private string Unexpected = "";

		public void Dispose()
		{
			Watchdog.Dispose();
			Db.Dispose();
			Assert.True(Unexpected == "", Unexpected);
		}

		private string AddProject(string sName)
		{
			ProjectSet Project = new ProjectSet(Db.Gv);
			Project.CreateRecord();
			Project.SetValue("Name", sName);
			Project.Update();
			return Project.GetGUID();
		}

		// Opens a record grid as Form1's Add*GridViewToDock does (after the licence gate): shown, it
		// builds itself.
		private FormRecordsetGridView OpenGrid(BaseDataSet Recordset, RecordsetGridDisplayOptions Options = null)
		{
			FormRecordsetGridView View = new FormRecordsetGridView(MainForm);
			View.Recordset = Recordset;
			View.DisplayOptions = Options ?? new RecordsetGridDisplayOptions(Db.Gv);
			return Open(View);
		}

		private T Open<T>(T View, BaseDataSet.CONTENTTYPE? nType = null) where T : BaseDockContent
		{
			View.sContentDescription = nType?.ToString() ?? "Test" + Guid.NewGuid().ToString("N");	// no saved layout
			View.Size = new System.Drawing.Size(1200, 700);
			MainForm.ActiveDockContent = View;
			DateTime Since = DateTime.Now;
			View.Show();
			WaitForRebuild(View, Since);
			return View;
		}

		// Lets the view's own rebuild (started since then by the view or its timer, else started here)
		// run to its end.
		private static void WaitForRebuild(BaseDockContent View, DateTime Since)
		{
			for (DateTime Deadline = DateTime.Now.AddSeconds(20); DateTime.Now < Deadline && (View.LastRebuild < Since || View.bRebuilding); System.Threading.Thread.Sleep(10))
			{
				Application.DoEvents();
				if (View.LastRebuild < Since && !View.bRebuilding && DateTime.Now > Since.AddSeconds(1))
					View.Rebuild(false);
			}
		}

		private static DataGridView Grid(Control View)
		{
			return AllControls(View).OfType<DataGridView>().First();
		}

		// The values of one column in the record rows the grid shows (group rows left out).
		private static string[] Shown(Control View, string sColumn)
		{
			return Grid(View).Rows.Cast<DataGridViewRow>().Select(r => ((DataRowView)r.DataBoundItem).Row)
				.Where(r => !r.Table.Columns.Contains(BaseDataSet.COL_GROUP) || !Globals.StringToBool(r[BaseDataSet.COL_GROUP]))
				.Select(r => r[sColumn].ToString()).ToArray();
		}

		// Clicks the row of a record as a user would (its current cell in a visible column).
		private static void SelectRow(Control View, string sColumn, string sValue)
		{
			DataGridView Grid = StViewsTests.Grid(View);
			DataGridViewRow Row = Grid.Rows.Cast<DataGridViewRow>().First(r => ((DataRowView)r.DataBoundItem).Row[sColumn].ToString() == sValue);
			Grid.CurrentCell = Row.Cells.Cast<DataGridViewCell>().First(c => c.Visible);
			Row.Selected = true;
		}

		// Answers each modal dialog (message box, prompt, editor) that opens while the test waits on it.
		private static Timer AnswerDialogs(Action<Form> Answer)
		{
			Answering++;
			Timer Answerer = new Timer { Interval = 200 };
			Answerer.Disposed += (s, e) => Answering--;
			Answerer.Tick += (s, e) =>
			{
				Form Dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
				if (Dialog != null)
					Answer(Dialog);
			};
			Answerer.Start();
			return Answerer;
		}

		private static void Click(Form Dialog, string sButton)
		{
			Button Found = AllControls(Dialog).OfType<Button>().First(b => b.Text.Replace("&", "") == sButton);
			Found.PerformClick();
		}

		private static System.Collections.Generic.IEnumerable<Control> AllControls(Control Parent)
		{
			foreach (Control Child in Parent.Controls)
			{
				yield return Child;
				foreach (Control Inner in AllControls(Child))
					yield return Inner;
			}
		}

		private static void SetProperty(PropertyGrid PropertyGrid, string sName, object Value)
		{
			// what the property grid's edit box sets
			TypeDescriptor.GetProperties(PropertyGrid.SelectedObject).OfType<RecordsetPropertyDescriptor>()
				.First(p => p.Name == sName).SetValue(PropertyGrid.SelectedObject, Value);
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
			using (FormRecordsetGridView View = OpenGrid(new ProjectSet(Db.Gv)))
				Assert.Equal(new[] { "Alpha", "Beta" }, Shown(View, "Name").OrderBy(n => n));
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
		public void HolidaySelectedInTheTaskCalendarIsItsMeetingRecord()
		{
			MeetingSet Holiday = new MeetingSet(Db.Gv);
			Holiday.CreateRecord();
			Holiday.SetValue("Name", "Founders day");
			Holiday.SetValue("OnDay", DateTime.Today.Day.ToString());
			Holiday.SetValue("OnMonth", DateTime.Today.Month.ToString());
			Holiday.Update();
			using (FormRecordsetCalendarView View = new FormRecordsetCalendarView(MainForm))
			{
				View.Recordset = new ProjectTaskSet(Db.Gv);
				View.DisplayOptions = new RecordsetCalendarDisplayOptions(Db.Gv);
				Call(View, "RebuildCalendarDataTable");
				Call(View, "RebuildCalendarView");
				View.UnselectAllButItemId(Holiday.GetGUID());	// the holiday clicked
				Assert.Equal(Holiday.GetGUID(), View.GetSelectedRecord()?.GetGUID());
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

		[Fact]
		public void GoogleIntegrationShowsAndSavesTheWebClientApartFromTheDesktopClient()
		{
			GoogleIntegrationSet Stored = GoogleIntegrationSet.GetOrCreate(Db.Gv);
			Stored.SetValue("AuthType", "2");
			Stored.SaveWebOAuthApp("web-client", "web-secret", "http://localhost/GoogleOAuth");
			Stored.SaveDesktopOAuthApp("desktop-client", "desktop-secret");
			using (FormGoogleIntegration Form = new FormGoogleIntegration())
			{
				Form.Show();
				TextBox WebClientId = (TextBox)Form.Controls.Find("OAuthClientIdTextBox", true)[0];
				Assert.Equal("web-client", WebClientId.Text);
				WebClientId.Text = "web-client-2";
				Click(Form, "Save");
			}
			Stored = GoogleIntegrationSet.GetOrCreate(Db.Gv);
			Stored.LoadWebOAuthApp(out string sWebId, out string sWebSecret, out string sRedirectUri);
			Stored.LoadDesktopOAuthApp(out string sDesktopId, out string sDesktopSecret);
			Assert.Equal(new[] { "web-client-2", "web-secret", "http://localhost/GoogleOAuth", "desktop-client", "desktop-secret" },
				new[] { sWebId, sWebSecret, sRedirectUri, sDesktopId, sDesktopSecret });
		}

		[Fact]
		public void InventoryEditInThePropertyGridIsSaved()
		{
			InventorySet Item = new InventorySet(Db.Gv);
			Item.CreateRecord();
			Item.SetValue("Name", "Bolt");
			Item.Update();
			using (FormRecordsetGridView View = OpenGrid(new InventorySet(Db.Gv)))
			using (FormViewProperties Properties = new FormViewProperties(MainForm))
			{
				SelectRow(View, "Name", "Bolt");
				Properties.bIsShown = true;
				Properties.RefreshDockContent(View);
				Call(Properties, "DisplayObjectContent");	// what its display timer runs
				PropertyGrid PropertyGrid = Properties.GetPropertyGrid();
				SetProperty(PropertyGrid, "Name", "Hex bolt");
				typeof(FormViewProperties).GetMethod("propertyGrid1_PropertyValueChanged", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(Properties, new object[] { PropertyGrid, null });
			}
			InventorySet Stored = new InventorySet(Db.Gv);
			Stored.QueryById(Item.GetGUID());
			Assert.Equal("Hex bolt", Stored.GetName());
		}

		[Fact]
		public void NewClientSavedInTheEditorIsInsertedIntoTheGrid()
		{
			// Form1.OpenRecordsetEditorByType: a new record, edited and saved in FormRecordSetEditor
			ClientSet Client = new ClientSet(Db.Gv);
			Client.CreateRecord();
			DialogResult Result;
			using (Timer Answerer = AnswerDialogs(Editor =>
			{
				SetProperty(Editor.Controls.OfType<PropertyGrid>().First(), "Name", "Acme");
				Click(Editor, "Save");
			}))
				Result = FormRecordSetEditor.CreateAndEditNewRecord(Client, new RecordsetGridDisplayOptions(Db.Gv));
			Assert.Equal(DialogResult.OK, Result);
			using (FormRecordsetGridView View = OpenGrid(new ClientSet(Db.Gv)))
				Assert.Contains("Acme", Shown(View, "Name"));
		}

		[Fact]
		public void CategoryDeletedFromTheGridIsGone()
		{
			AddCategory("Design");
			AddCategory("Build");
			using (FormRecordsetGridView View = OpenGrid(new CategorySet(Db.Gv)))
			{
				SelectRow(View, "Name", "Build");
				DateTime Since = DateTime.Now;
				using (Timer Answerer = AnswerDialogs(Box => Click(Box, "Yes")))
					View.ProcessDeleteButtonClick();	// the grid's delete button
				WaitForRebuild(View, Since);
				Assert.Equal(new[] { "Design" }, Shown(View, "Name"));
			}
		}

		[Fact]
		public void UsersGridSearchSelectsTheMatchingRows()
		{
			foreach (string sName in new[] { "bob", "bella", "carl" })
			{
				UserSet User = new UserSet(Db.Gv);
				User.CreateRecord();
				User.SetValue("User", sName);
				User.SetValue("Active", "1");	// as Form1.OpenRecordsetEditorByType sets a new user
				User.SetParentId(new UserSet(Db.Gv).QueryTopLevelGroup());
				User.Update();
			}
			using (FormRecordsetGridView View = OpenGrid(new UserSet(Db.Gv)))
			{
				View.SearchAndSelect("b");
				string[] Selected = Grid(View).SelectedRows.Cast<DataGridViewRow>().Select(r => ((DataRowView)r.DataBoundItem).Row["Name"].ToString()).ToArray();
				Assert.Equal(new[] { "bella", "bob" }, Selected.OrderBy(n => n));
			}
		}

		[Fact]
		public void TaskGridFilteredByAProjectFromTheFilterTreeShowsItsTasksOnly()
		{
			string sAlphaId = AddProject("Alpha");
			NewTask("Survey", sAlphaId);
			NewTask("Pour", AddProject("Beta"));
			using (FormRecordsetGridView View = OpenGrid(new ProjectTaskSet(Db.Gv)))
			{
				Assert.Equal(new[] { "Pour", "Survey" }, Shown(View, "Name").OrderBy(n => n));
				// the filter tree's project item, as FormViewFilter hands it to FilterItem
				TreeListItem Projects = View.GetFilterChoices(1).First(i => i.Text == "Alpha");
				DateTime Since = DateTime.Now;
				View.DisplayOptions.SetFilterValue("Projects", Projects.Value.ToString());
				View.Rebuild(true);
				WaitForRebuild(View, Since);
				Assert.Equal(new[] { "Survey" }, Shown(View, "Name"));
			}
		}

		[Fact]
		public void CategoryGridSortsByAClickedHeaderAndGroupsByFolder()
		{
			foreach (string sName in new[] { "Build", "Design", "Assemble" })
				AddCategory(sName);
			using (FormRecordsetGridView View = OpenGrid(new CategorySet(Db.Gv)))
			{
				// grouped by default: the folder heads its categories
				DataRow[] Rows = Grid(View).Rows.Cast<DataGridViewRow>().Select(r => ((DataRowView)r.DataBoundItem).Row).ToArray();
				Assert.True(Globals.StringToBool(Rows[0][BaseDataSet.COL_GROUP]));
				Assert.Equal("No folder", Rows[0]["Name"].ToString());
				// a click on the Name header sorts by it, a second click turns the order round
				DataGridView Cells = Grid(View);
				Rectangle Header = Cells.GetCellDisplayRectangle(Cells.Columns["Name"].Index, -1, false);
				foreach (string[] Expected in new[] { new[] { "Assemble", "Build", "Design" }, new[] { "Design", "Build", "Assemble" } })
				{
					Cursor.Position = Cells.PointToScreen(new Point(Header.X + Header.Width / 2, Header.Y + Header.Height / 2));
					DateTime Since = DateTime.Now;
					typeof(FormRecordsetGridView).GetMethod("DataGridView1_ColumnHeaderMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
						.Invoke(View, new object[] { Cells, new DataGridViewCellMouseEventArgs(Cells.Columns["Name"].Index, -1, 0, 0, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)) });
					WaitForRebuild(View, Since);
					Assert.Equal(Expected, Shown(View, "Name"));
				}
				// grouping off: category rows only
				((RecordsetGridDisplayOptions)View.DisplayOptions).bGroupRecords = false;
				View.Rebuild(true);
				WaitForRebuild(View, DateTime.Now.AddSeconds(-1));
				Assert.Equal(3, Grid(View).Rows.Count);
			}
		}

		[Fact]
		public void TimesheetShowsTheWeeksHoursAndApprovalSetsTheApprovedFlag()
		{
			string sProjectId = AddProject("Alpha");
			AddTimeLog(sProjectId, 2);
			// Form1.AddTimesheetViewToDock: time logs with the timesheet's options, this week's days
			using (FormRecordsetGridView View = new FormRecordsetGridView(MainForm))
			{
				View.Recordset = new TaskSet(Db.Gv);
				View.DisplayOptions = new TimesheetGridDisplayOptions(Db.Gv);
				Open(View, BaseDataSet.CONTENTTYPE.TIMESHEET);
				DataGridViewRow Alpha = Grid(View).Rows.Cast<DataGridViewRow>().First(r => r.Cells["Name"].Value.ToString() == "Alpha");
				DataGridViewColumn Today = Grid(View).Columns.Cast<DataGridViewColumn>().First(c => c.Name.Replace("TAG-SLASH", "/").Contains(DateTime.Today.ToShortDateString()));
				Assert.Equal("2.00", Alpha.Cells[Today.Index].Value.ToString());
			}
			// Form1.AddApproveTimesheetsGridViewToDock: last week's activity of each user, approved from its menu
			string sLastWeekId = AddTimeLog(sProjectId, 2);
			TaskSet LastWeek = new TaskSet(Db.Gv);
			LastWeek.QueryById(sLastWeekId);
			DateTime Start = Globals.LastWeek(DayOfWeek.Monday).AddDays(1).AddHours(9);
			LastWeek.SetValue("StartTime", Start.ToString());
			LastWeek.SetValue("EndTime", Start.AddHours(2).ToString());
			LastWeek.Update();
			using (FormRecordsetGridView View = OpenGrid(new TimesheetSet(Db.Gv)))
			{
				SelectRow(View, "Name", "ann");
				DateTime Since = DateTime.Now;
				View.ProcessMenuCmd(View.FindContextMenuCmdItem("Approve this timesheet"));
				WaitForRebuild(View, Since);
			}
			LastWeek.QueryById(sLastWeekId);
			Assert.Equal("1", LastWeek.GetValue("Approved").ToString());
		}

		[Fact]
		public void HoursTypedIntoATimesheetDayCellAreStoredAsATimeLog()
		{
			AddTimeLog(AddProject("Alpha"), 2);
			using (FormRecordsetGridView View = new FormRecordsetGridView(MainForm))
			{
				View.Recordset = new TaskSet(Db.Gv);
				View.DisplayOptions = new TimesheetGridDisplayOptions(Db.Gv);
				Open(View, BaseDataSet.CONTENTTYPE.TIMESHEET);
				DataGridView Cells = Grid(View);
				DataGridViewRow Alpha = Cells.Rows.Cast<DataGridViewRow>().First(r => r.Cells["Name"].Value.ToString() == "Alpha");
				DataGridViewColumn Day = Cells.Columns.Cast<DataGridViewColumn>().First(c => c.Name.Replace("TAG-SLASH", "/").Contains(DateTime.Today.ToShortDateString()));
				// a user types 5 over the day's 2.00 hours and leaves the cell
				Cells.CurrentCell = Alpha.Cells[Day.Index];
				Cells.BeginEdit(false);
				Cells.EditingControl.Text = "5";
				Cells.EndEdit();
			}
			double dHours = new TaskSet(Db.Gv).QueryTotalByDbColumn("Tasks.Duration", DateTime.Today, DateTime.Today.AddDays(1), Db.Gv.UserLogin.sUserId, "", "", "", "", "", "");
			Assert.InRange(dHours, 4.99, 5.01);
		}

		[Fact]
		public void GroupByClientPickedInTheSettingsPaneGroupsTheTasksByClient()
		{
			ClientSet Client = new ClientSet(Db.Gv);
			Client.CreateRecord();
			Client.SetValue("Company name", "Acme");
			Client.Update();
			ProjectSet Project = new ProjectSet(Db.Gv);
			Project.QueryById(AddProject("Alpha"));
			Project.SetValue("ClientID", Client.GetGUID());
			Project.Update();
			NewTask("Survey", Project.GetGUID());
			using (FormRecordsetGridView View = OpenGrid(new ProjectTaskSet(Db.Gv)))
			{
				// the Settings pane's "Group by" drop-down, as its property grid opens it, and Client picked from its list
				ContentPropertyDescriptor GroupBy = View.GetSettingsPropertyDescriptors().First(d => d.Name == "Group by");
				BaseDockContent.InitializeTypeEditors();
				PickFromDropDown Pick = new PickFromDropDown { Descriptor = GroupBy, sPick = "Client" };
				object Chosen = ((System.Drawing.Design.UITypeEditor)GroupBy.GetEditor(typeof(System.Drawing.Design.UITypeEditor))).EditValue(Pick, Pick, GroupBy.GetValue(null));
				Assert.Equal(new[] { "Project", "Client" }, Pick.Offered);
				DateTime Since = DateTime.Now;
				GroupBy.SetValue(null, Chosen);
				WaitForRebuild(View, Since);
				Assert.Equal(1, ((RecordsetGridDisplayOptions)View.DisplayOptions).GroupBy);
				Assert.Contains("Acme", Grid(View).Rows.Cast<DataGridViewRow>().Select(r => ((DataRowView)r.DataBoundItem).Row)
					.Where(r => Globals.StringToBool(r[BaseDataSet.COL_GROUP])).Select(r => r["Name"].ToString()));
			}
		}

		[Fact]
		public void TotalsRowOfAGroupedGridTakesTheHandlersRowHeight()
		{
			NewTask("Survey", AddProject("Alpha"));
			using (FormRecordsetGridView View = OpenGrid(new ProjectTaskSet(Db.Gv), new RecordsetGridDisplayOptions(Db.Gv) { bGroupRecords = true, bTotalsAtBot = true }))
			{
				// Mono raises no RowHeightInfoNeeded: the row has the height its larger font is drawn in
				DataGridViewRow Totals = Grid(View).Rows.Cast<DataGridViewRow>().First(r => ((DataRowView)r.DataBoundItem).Row["GUID"].ToString() == BaseDataSet.ROW_GUID_TOTALS_BOT);
				int nHeight;
				Assert.True(View.DataGridViewHandler.GetRowHeight(View.GridDataTable, Totals.Index, out nHeight));	// not the template's
				Assert.Equal(nHeight, Totals.Height);
			}
		}

		[Fact]
		public void SettingsChangedInAViewAreThereWhenTheViewIsBuiltAgain()
		{
			FormRecordsetGridView View = OpenGrid(new ProjectTaskSet(Db.Gv));
			using (View)
			{
				DateTime Since = DateTime.Now;
				View.GetSettingsPropertyDescriptors().First(d => d.Name == "Totals at bottom").SetValue(null, true);	// as the Settings pane sets it
				WaitForRebuild(View, Since);
			}
			using (FormRecordsetGridView Again = new FormRecordsetGridView(MainForm) { Recordset = new ProjectTaskSet(Db.Gv), DisplayOptions = new RecordsetGridDisplayOptions(Db.Gv), sContentDescription = View.sContentDescription })
			{
				Again.Show();
				WaitForRebuild(Again, DateTime.Now);
				Assert.True(((RecordsetGridDisplayOptions)Again.DisplayOptions).bTotalsAtBot);
			}
		}

		// The property grid's side of a drop-down editor: the list it shows, and the item a user clicks.
		private class PickFromDropDown : ITypeDescriptorContext, System.Windows.Forms.Design.IWindowsFormsEditorService
		{
			public PropertyDescriptor Descriptor;
			public string sPick;
			public string[] Offered;
			public void DropDownControl(Control List)
			{
				Offered = ((ListBox)List).Items.Cast<TreeListItem>().Select(i => i.Text).ToArray();
				((ListBox)List).SelectedIndex = Array.IndexOf(Offered, sPick);
			}
			public void CloseDropDown() { }
			public DialogResult ShowDialog(Form Dialog) { return DialogResult.None; }
			public object GetService(Type Service) { return Service == typeof(System.Windows.Forms.Design.IWindowsFormsEditorService) ? this : null; }
			public IContainer Container { get { return null; } }
			public object Instance { get { return null; } }
			public PropertyDescriptor PropertyDescriptor { get { return Descriptor; } }
			public bool OnComponentChanging() { return true; }
			public void OnComponentChanged() { }
		}

		[Fact]
		public void ExpensesGridShowsEachAmount()
		{
			foreach (string sAmount in new[] { "91", "120" })
			{
				ExpenseSet Expense = new ExpenseSet(Db.Gv);
				Expense.CreateRecord();
				Expense.SetValue("UserUID", Db.Gv.UserLogin.sUserId);
				Expense.SetValue("StartDate", DateTime.Today.ToShortDateString());
				Expense.SetValue("Amount", sAmount);
				Expense.Update();
			}
			// Form1.AddExpenseGridViewToDock
			using (FormRecordsetGridView View = OpenGrid(new ExpenseSet(Db.Gv)))
				Assert.Equal(new[] { 120.0.ToString("C"), 91.0.ToString("C") }, Shown(View, "Amount").OrderBy(a => a));
		}

		[Fact]
		public void StartTimerOnASelectedProjectRunsATimeLogForIt()
		{
			AddProject("Alpha");
			using (FormRecordsetGridView View = OpenGrid(new ProjectSet(Db.Gv)))
			{
				SelectRow(View, "Name", "Alpha");
				using (Timer Answerer = AnswerDialogs(Editor => Click(Editor, "Save")))
					typeof(Form1).GetMethod("StartTimerRibbonButton_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(MainForm, new object[] { null, EventArgs.Empty });
			}
			TaskSet Running = new TaskSet(Db.Gv);
			string sRunningId = "";
			Assert.True(Running.QueryTimingTask(Db.Gv.UserLogin.sUserId, ref sRunningId));
			Assert.Equal("Alpha", Running.GetProjectName());
		}

		[Fact]
		public void TimeLogChartShowsTheHoursOfEachDay()
		{
			AddTimeLog(AddProject("Alpha"), 3);
			// Form1.AddTimelogChartViewToDock
			using (FormRecordsetChartView View = new FormRecordsetChartView(MainForm))
			{
				View.Recordset = new TaskSet(Db.Gv);
				View.DisplayOptions = new RecordsetChartDisplayOptions(Db.Gv);
				Open(View);
				SimpleChartSeries Series = View.Controls.Find("Chart1", true).OfType<SimpleChartControl>().First().Series.Single();
				Assert.Equal(3.0, Series.Points.Sum(p => p.Y), 2);
			}
		}

		[Fact]
		public void WipJobsViewShowsEachJobsHours()
		{
			WipDataTests.Seed(Db.Gv);	// Shed: ann's timer for 1.5 h, Barn: bob's 2 h log
			// Form1.AddWipGridViewToDock
			using (FormWipGridView View = new FormWipGridView(MainForm))
			{
				View.DisplayOptions = new WipGridDisplayOptions(Db.Gv) { nWipGroup = (int)WipData.WIP_GROUP.WIP_GROUP_PROJ };
				View.WipData.nGroup = WipData.WIP_GROUP.WIP_GROUP_PROJ;
				View.Show();
				Application.DoEvents();
				Assert.Equal(new[] { "Barn=2.00", "Shed=1.50" }, Grid(View).Rows.Cast<DataGridViewRow>()
					.Select(r => r.Cells["Name"].Value + "=" + r.Cells[WipData.COLM_HOURS].Value).OrderBy(s => s));
			}
		}

		[Fact]
		public void ResourceAllocationGridShowsEachTasksHoursPerDay()
		{
			RaDataTests.Seed(Db.Gv, RaDataTests.Monday);
			// Form1.AddResourceAllocationViewToDock, on the seeded two weeks
			using (FormResourceAllocationView View = new FormResourceAllocationView(MainForm))
			{
				View.DisplayOptions = new ResourceAllocationDisplayOptions(Db.Gv) { nViewType = (int)RaData.VIEWTYPE.USERGRID };
				View.RaData.nViewType = RaData.VIEWTYPE.USERGRID;
				View.DisplayOptions.SetFilterValue("Date range", RaDataTests.Monday.ToShortDateString() + " - " + RaDataTests.Monday.AddDays(14).ToShortDateString());
				Open(View);
				// bob's 30 h from Wednesday: 8 h a day
				DataGridViewRow Build = Grid(View).Rows.Cast<DataGridViewRow>().First(r => r.Cells["Name"].Value.ToString() == "Shed/Build");
				Assert.Equal("8.00", Build.Cells[RaDataTests.Monday.AddDays(2).ToShortDateString()].Value.ToString());
			}
		}

		[Fact]
		public void HomeAndAllViewsOfferViewsThatForm1Opens()
		{
			// Form1.AddHomeViewToDock and AddHomeAllViewsToDock
			using (FormHomeView Home = new FormHomeView(MainForm) { DisplayOptions = new RecordsetDisplayOptions(Db.Gv) })
			using (FormHomeAllViews AllViews = new FormHomeAllViews(MainForm) { DisplayOptions = new BaseDisplayOptions(Db.Gv) })
			{
				MainForm.FormHomeView = Home;
				foreach (Form View in new Form[] { Home, AllViews })
				{
					View.Show();
					Application.DoEvents();
					HomeIcon[] Icons = AllControls(View).Select(c => c.Tag).OfType<HomeIcon>().ToArray();
					Assert.NotEmpty(Icons);
					// each icon's click calls Form1 by the method name it carries
					foreach (HomeIcon Icon in Icons.Where(i => !string.IsNullOrEmpty(i.sClickFunction)))
						Assert.True(typeof(Form1).GetMethod(Icon.sClickFunction, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance) != null, Icon.sClickFunction);
				}
				Assert.Contains(AllControls(Home).Select(c => c.Tag).OfType<HomeIcon>(), i => i.sClickFunction == "ShowTimesheetView");
				// the hover timers (0.5 s, 2 s) the pointer over an icon starts run out while the icons are there
				Home.Hide();
				AllViews.Hide();
				for (DateTime Until = DateTime.Now.AddSeconds(2.2); DateTime.Now < Until; System.Threading.Thread.Sleep(10))
					Application.DoEvents();
			}
		}

		[Fact]
		public void PrintPreviewOfAGridPagesItsRows()
		{
			for (int i = 0; i < 80; i++)
				AddProject("Project " + i.ToString("00"));
			MainForm.StPageSettings = new System.Drawing.Printing.PageSettings();	// as Form1 starts them
			MainForm.StPrinterSettings = new System.Drawing.Printing.PrinterSettings();
			int nPages = 0;
			using (FormRecordsetGridView View = OpenGrid(new ProjectSet(Db.Gv)))
			using (Timer Answerer = AnswerDialogs(Dialog =>
			{
				PrintPreviewDialog Preview = Dialog as PrintPreviewDialog;
				if (Preview == null)
				{
					Click(Dialog, AllControls(Dialog).OfType<Button>().Any(b => b.Text.Replace("&", "") == "Print") ? "Print" : "OK");
					return;
				}
				// the pages the preview shows, drawn on a bitmap page (no printer here for Mono's preview controller)
				System.Drawing.Printing.PrintDocument Document = Preview.Document;
				using (Bitmap Page = new Bitmap(850, 1100))
				using (Graphics Canvas = Graphics.FromImage(Page))
				{
					typeof(System.Drawing.Printing.PrintDocument).GetMethod("OnBeginPrint", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Document, new object[] { new System.Drawing.Printing.PrintEventArgs() });
					System.Drawing.Printing.PrintPageEventArgs Args;
					do
					{
						Args = new System.Drawing.Printing.PrintPageEventArgs(Canvas, new Rectangle(50, 50, 750, 1000), new Rectangle(0, 0, 850, 1100), Document.DefaultPageSettings);
						typeof(System.Drawing.Printing.PrintDocument).GetMethod("OnPrintPage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Document, new object[] { Args });
						nPages++;
					}
					while (Args.HasMorePages && nPages < 100);
				}
				Preview.Close();
			}))
				View.PrintPreview();
			Assert.True(nPages >= 2, nPages + " pages");
		}

		// A stopped time log of the login on a project, dHours long from midnight (today's whatever the hour now).
		private string AddTimeLog(string sProjectId, double dHours)
		{
			string sTimelogId = "";
			Assert.True(new TaskSet(Db.Gv).StartTimerByValues(Db.Gv.UserLogin.sUserId, sProjectId, "", "", "", ref sTimelogId, 0));
			TaskSet Timelog = new TaskSet(Db.Gv);
			Timelog.QueryById(sTimelogId);
			Timelog.StopTimer();
			Timelog.QueryById(sTimelogId);
			Timelog.SetValue("StartTime", DateTime.Today.ToString());
			Timelog.SetValue("EndTime", DateTime.Today.AddHours(dHours).ToString());
			Timelog.SetValue("Duration", (dHours * 3600).ToString());
			Timelog.Update();
			return sTimelogId;
		}

		// Form1's dock panel with its theme, shown, and a record grid docked in it as Form1's
		// Add*GridViewToDock docks one (after the licence gate).
		private DockPanel NewDockPanel(Form Main)
		{
			DockPanel Dock = new DockPanel { Dock = DockStyle.Fill, DocumentStyle = DocumentStyle.DockingWindow, Theme = new VS2015BlueTheme() };
			Main.Controls.Add(Dock);
			Main.Show();
			return Dock;
		}

		private FormRecordsetGridView DockGrid(DockPanel Dock, BaseDataSet Recordset)
		{
			FormRecordsetGridView View = new FormRecordsetGridView(MainForm) { Recordset = Recordset, DisplayOptions = new RecordsetGridDisplayOptions(Db.Gv) };
			View.sContentDescription = "Test" + Guid.NewGuid().ToString("N");
			View.Show(Dock, DockState.Document);
			return View;
		}

		[Fact]
		public void GridDockedWhileTheWindowGrowsFillsItsPane()
		{
			using (Form Main = new Form { Size = new Size(300, 200) })
			{
				DockPanel Dock = NewDockPanel(Main);
				DateTime Since = DateTime.Now;
				FormRecordsetGridView Users = DockGrid(Dock, new UserSet(Db.Gv));
				// the window grows and a second grid docks before the first one's build ends (as at start)
				Main.Size = new Size(1600, 900);
				DockGrid(Dock, new CategorySet(Db.Gv));
				Users.Activate();
				WaitForRebuild(Users, Since);
				Application.DoEvents();
				Assert.Equal(Users.ClientSize.Width, Grid(Users).Right);
				Assert.Equal(Users.ClientSize.Height, Grid(Users).Bottom);
			}
		}

		[Fact]
		public void TabClickMakesItsViewTheActiveOne()
		{
			using (Form Main = new Form { Size = new Size(1600, 900) })
			{
				DockPanel Dock = NewDockPanel(Main);
				// Form1's dock panel and its handler of the panel's active document
				typeof(Form1).GetField("dockPanel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(MainForm, Dock);
				Dock.ActiveDocumentChanged += (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), MainForm, "dockPanel_ActiveDocumentChanged");
				FormRecordsetGridView Users = DockGrid(Dock, new UserSet(Db.Gv));
				DockGrid(Dock, new CategorySet(Db.Gv));
				Application.DoEvents();
				// a click on the pane strip's first tab, Users
				DockPaneStripBase Strip = Users.Pane.Controls.OfType<DockPaneStripBase>().Single();
				MouseEventArgs Click = new MouseEventArgs(MouseButtons.Left, 1, 8, Strip.Height / 2, 0);
				foreach (string sEvent in new[] { "OnMouseDown", "OnMouseUp" })
					typeof(Control).GetMethod(sEvent, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Strip, new object[] { Click });
				Application.DoEvents();
				Assert.Same(Users, Users.Pane.ActiveContent);
				Assert.Same(Users, Dock.ActiveDocument);
				Assert.Same(Users, MainForm.ActiveDockContent);
			}
		}

		[Fact]
		public void ViewShownBecomesTheActiveOneAndClosesAReportsDesignPane()
		{
			using (Form Main = new Form { Size = new Size(1600, 900) })
			using (Timer Answerer = AnswerDialogs(Dialog => Click(Dialog, "OK")))	// the report's preview: no printer here
			{
				DockPanel Dock = NewDockPanel(Main);
				typeof(Form1).GetField("dockPanel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(MainForm, Dock);
				Dock.ActiveDocumentChanged += (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), MainForm, "dockPanel_ActiveDocumentChanged");
				Dock.ContentRemoved += (EventHandler<DockContentEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<DockContentEventArgs>), MainForm, "DockPanel_ContentRemoved");
				// the design pane's glow, as Form1's field initializers make it (no glow in its first seconds)
				typeof(Form1).GetField("GlowingRectangleTimer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(MainForm, new Timer());
				typeof(Form1).GetField("StartupTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(MainForm, DateTime.Now);
				// ShowReportView past the licence gate: the new view is the active one
				MainForm.AddReportViewToDock("");
				FormReportView Report = Assert.IsType<FormReportView>(MainForm.ActiveDockContent);
				Assert.Same(Report, Dock.ActiveDocument);
				TabControl Tabs = AllControls(Report).OfType<TabControl>().First();
				Tabs.SelectedTab = Tabs.TabPages.Cast<TabPage>().Single(t => t.Text == "Design");
				Application.DoEvents();
				Assert.NotNull(MainForm.FormReportDesignTools);
				// ShowClientsGridView past the gate: no exception, Clients active, the design pane closed
				typeof(Form1).GetMethod("AddClientsGridViewToDock", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(MainForm, null);
				Assert.Equal("Clients", MainForm.ActiveDockContent.TabText);
				Assert.Same(MainForm.ActiveDockContent, Dock.ActiveDocument);
				Assert.Null(MainForm.FormReportDesignTools);
				Report.Close();
			}
		}

		// A report view opened as Form1's AddReportViewToDock opens one (after the licence gate).
		private FormReportView OpenReport(string sRptPathname)
		{
			return Open(new FormReportView(MainForm) { DisplayOptions = new ReportDisplayOptions(Db.Gv) { sRptPathname = sRptPathname } });
		}

		[Fact]
		public void ReportWhoseFirstBuildFailsShowsItsTabs()
		{
			using (Timer Answerer = AnswerDialogs(Dialog => Click(Dialog, "OK")))	// the load and build errors
			using (FormReportView Report = OpenReport("/nonexistent/x.rpx"))
				Assert.True(AllControls(Report).OfType<TabControl>().First().Visible);
		}

		[Fact]
		public void MissingDefaultReportIsAskedForOnTheViewsThread()
		{
			string sDefault = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Reports", "Time logs", "List, by employee.rpx");
			System.IO.File.Move(sDefault, sDefault + ".away");
			string sAskedOn = "";
			try
			{
				// the file dialog is cancelled, then the load and build errors are answered
				using (Timer Answerer = AnswerDialogs(Dialog =>
				{
					if (Dialog.Text != "Open")
						Click(Dialog, "OK");
					else if (sAskedOn == "")
					{
						sAskedOn = Dialog.InvokeRequired ? "the rebuild worker" : "the view's thread";
						Dialog.Close();
					}
				}))
				using (FormReportView Report = OpenReport(""))
					Assert.Equal("the view's thread", sAskedOn);
			}
			finally
			{
				System.IO.File.Move(sDefault + ".away", sDefault);
			}
		}

		[Fact]
		public void GridDrawnOnAReportPageLeavesNoHiddenFormBehind()
		{
			using (FormReportView Report = new FormReportView(MainForm))
			using (Bitmap Page = new Bitmap(850, 1100))
			using (Graphics Canvas = Graphics.FromImage(Page))
			{
				DataGridView Grid = new DataGridView { Size = new Size(300, 200), DataSource = new[] { new { Name = "Ann" } } };
				Report.DrawDataGridView(Grid, new rptdata.DisplayObject(), Canvas, new RectangleF(1, 1, 3, 2), out Size Drawn, Pens.Black, Brushes.Black, Brushes.White, Brushes.Orange);
				Assert.True(Grid.IsDisposed);	// with the form made to host it
			}
		}

		[Fact]
		public void ImageSizeOnAReportPageIsTheSameWhereverThePageLies()
		{
			// the first page's size and place, as the Design tab's paint leaves them, and the
			// inches DrawRptImage draws a 100 x 50 pixel image at
			using (FormReportView Report = new FormReportView(MainForm))
			{
				typeof(FormReportView).GetField("PrinterPageSize", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Report, new Size(850, 1100));
				Func<Rectangle, string> Inches = rPage =>
				{
					typeof(FormReportView).GetField("PreviewPageRectangles", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Report, new System.Collections.Generic.List<Rectangle> { rPage });
					object[] Args = { new PrintPreviewControl(), new Point(100, 50), 0d, 0d };
					typeof(FormReportView).GetMethod("SizeToInchesOnFirstPage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Report, Args);
					return Args[2] + " x " + Args[3];
				};
				Assert.Equal(Inches(new Rectangle(0, 0, 816, 1056)), Inches(new Rectangle(9, 9, 816, 1056)));
			}
		}

		private void AddCategory(string sName)
		{
			CategorySet Category = new CategorySet(Db.Gv);
			Category.CreateRecord();
			Category.SetValue("Name", sName);
			Category.Update();
		}

		private void Login()
		{
			UserLogin Login = new UserLogin(Db.Gv) { sUsername = "ann" };
			Assert.True(new UserSet(Db.Gv).CheckUserLogin(ref Login, out string sError), sError);
			Db.Gv.UserLogin = Login;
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
	// The stock skins that SkinNames lists ship in the Skins folder beside st.exe (st/Skins, copied
	// by st.csproj), and Skins loads each with its colours, as the VIEW tab's Skins picker does.
	public class StSkinsTests
	{
		[Fact]
		public void EveryStockSkinShipsAndLoads()
		{
			string sDir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Skins");
			foreach (SkinNameEntry Entry in SkinNames.Entries)
			{
				string sFile = System.IO.Path.Combine(sDir, Entry.Id + ".css");
				Assert.True(System.IO.File.Exists(sFile), sFile);
				Skin Loaded = Skins.LoadSkin(sFile);
				Assert.Equal(Entry.Id, Loaded.Name);
				Assert.True(CssValueParser.TryParseColor(Loaded.StyleSheet.GetCustomProperty("--st-bg-body"), out Color Body), Entry.Id);
			}
		}
	}
}
