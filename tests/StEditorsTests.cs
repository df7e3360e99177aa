using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using bcdata;
using MailServer;
using cysafen;
using st;
using Xunit;

namespace Tests
{
    // st.exe's Scan Barcodes view (FormBarcodeScanView): scans typed into its input box, handled as
    // its 100 ms input timer hands them on (ProcessInputText), on a temp SQLite database.
    // Needs st.exe, so it is built once st compiles (and tests reference st/st.csproj).
    public class StEditorsTests : IDisposable
    {
        private readonly TestDatabase Db = new TestDatabase();
        private readonly string sUserId;
        private readonly FormBarcodeScanView View;

        public StEditorsTests()
        {
            StViewsTests.PostsToThisThread();
            GlobalVars gv = Db.Gv;
            UserLogin Login = new UserLogin(gv) { sUsername = "ann" };
            Assert.True(new UserSet(gv).CheckUserLogin(ref Login, out string sLoginError), sLoginError);
            gv.UserLogin = Login;
            sUserId = Login.sUserId;
            UserSet Ann = new UserSet(gv);
            Ann.QueryById(sUserId);
            Ann.SetValue("Active", "1");
            Ann.SetValue("Login", "1");
            Ann.Update();
            gv.GlobalUserSet = null;
            // st.Program is internal: its GlobalVars is set through reflection
            typeof(FormBarcodeScanView).Assembly.GetType("st.Program").GetField("GlobalVars").SetValue(null, gv);

            View = new FormBarcodeScanView(null);
            // the view refocuses its input box with BeginInvoke, which needs a window handle
            IntPtr Handle = View.Handle;
        }

        public void Dispose()
        {
            View.Dispose();
            Db.Dispose();
        }

        private BcData Bc => (BcData)typeof(FormBarcodeScanView).GetField("BcData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(View);

        private bool ShotTimerActive => (bool)typeof(FormBarcodeScanView).GetField("bShotTimerActive", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(View);

        // Types the text, lets nSecondsIdle pass since the last keystroke, then runs one input tick.
        private void Type(string sText, double nSecondsIdle = 1)
        {
            ((TextBox)View.Controls.Find("InputTextBox", true)[0]).Text = sText;
            typeof(FormBarcodeScanView).GetField("LastInput", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(View, DateTime.Now.AddSeconds(-nSecondsIdle));
            typeof(FormBarcodeScanView).GetMethod("ProcessInputText", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(View, null);
        }

        [Fact]
        public void TypedBadgeProjectAndTaskStartATimer()
        {
            ProjectCreator Creator = new ProjectCreator(Db.Gv);
            Creator.CreateProjectMethod = ProjectCreator.CREATEMETHOD.NEW;
            Creator.sNewProjectName = "Shed";
            Creator.sProjectTaskNames = "Design\r\nBuild";
            Assert.True(Creator.CanCreateRecords(out string sError), sError);
            ProjectSet Project = new BaseDataSet(Db.Gv).GetProjectSet(Creator.CreateAllRecords(), true);
            Project.SetValue("Active", "1");
            Project.SetValue("CanLogTime", "1");
            Project.Update();

            Type("ann");
            Type("Shed");
            Type("Design");

            string sStatus = "";
            Assert.True(new TaskSet(Db.Gv).QueryTimingTask(sUserId, ref sStatus), Bc.StatusLabel_Text);
            Assert.Equal("", ((TextBox)View.Controls.Find("InputTextBox", true)[0]).Text);
        }

        [Fact]
        public void TaskWithAUnitTimeStartsTheShotTimerAndStopHidesIt()
        {
            ProjectCreator Creator = new ProjectCreator(Db.Gv) { CreateProjectMethod = ProjectCreator.CREATEMETHOD.NEW, sNewProjectName = "Shed", sProjectTaskNames = "Build" };
            ProjectSet Project = new BaseDataSet(Db.Gv).GetProjectSet(Creator.CreateAllRecords(), true);
            Project.SetValue("Active", "1");
            Project.SetValue("CanLogTime", "1");
            Project.Update();
            ProjectTaskSet Task = new ProjectTaskSet(Db.Gv);
            Task.QueryByName("Build", Project.GetGUID());
            // 3 units of 40 s each, 1 built: 80 s left
            Task.SetValue("UnitDuration", "40");
            Task.SetValue("Qty", "3");
            Task.SetValue("QtyBuilt", "1");
            Task.Update();
            Type("ann");
            Type("Shed");
            Type("Build");
            Assert.True(ShotTimerActive, Bc.StatusLabel_Text);
            Assert.Equal(80.0, (double)typeof(FormBarcodeScanView).GetField("dShotTimerRemainingSeconds", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(View));
            Type("stop");
            Assert.False(ShotTimerActive);
        }

        [Fact]
        public void WithAutoAcceptOffAScanWaitsForEnter()
        {
            View.bAutoAcceptInput = false;
            Type("ann");
            Assert.Equal("", Bc.sUserId);
            Type("ann\r\n");
            Assert.Equal(sUserId, Bc.sUserId);
        }

        [Fact]
        public void IdleViewClearsTheScannedEmployee()
        {
            Type("ann");
            Assert.Equal(sUserId, Bc.sUserId);
            Type("", View.nAutoClearSecs + 1);
            Assert.Equal("", Bc.sUserId);
        }
    }

    // st.exe's property-grid editors (BaseDockContent.InitializeTypeEditors), the new-project wizard
    // and skins, opened the way the program opens them behind the licence gate: an editor gets the
    // value the grid's descriptor reads, the user's clicks run on its drop-down, and the value it
    // returns goes back through the descriptor, on a temp SQLite database.
    public class StPropertyEditorsTests : IDisposable
    {
        private readonly TestDatabase Db = new TestDatabase();
        private readonly string sUserId;

        public StPropertyEditorsTests()
        {
            StViewsTests.PostsToThisThread();
            UserLogin Login = new UserLogin(Db.Gv) { sUsername = "ann" };
            Assert.True(new UserSet(Db.Gv).CheckUserLogin(ref Login, out string sLoginError), sLoginError);
            Db.Gv.UserLogin = Login;
            sUserId = Login.sUserId;
            typeof(BaseDockContent).Assembly.GetType("st.Program").GetField("GlobalVars").SetValue(null, Db.Gv);
            BaseDockContent.InitializeTypeEditors();
        }

        public void Dispose()
        {
            Db.Dispose();
        }

        // What the property grid hands an editor: its context, and an editor service whose drop-down
        // runs the user's clicks on the control and returns when they are done.
        private sealed class Grid : IServiceProvider, IWindowsFormsEditorService, ITypeDescriptorContext
        {
            private readonly Action<Control> User;
            public PropertyDescriptor PropertyDescriptor { get; set; }
            public Grid(Action<Control> user) { User = user; }
            public object GetService(Type t) { return t == typeof(IWindowsFormsEditorService) ? this : null; }
            public void DropDownControl(Control c) { IntPtr h = c.Handle; User(c); }
            public void CloseDropDown() { }
            public DialogResult ShowDialog(Form f) { return f.ShowDialog(); }
            public IContainer Container => null;
            public object Instance => null;
            public bool OnComponentChanging() { return true; }
            public void OnComponentChanged() { }
        }

        // Edits the record's property (its database column or _Property name) with the editor the
        // program registered for its value, as the property grid does.
        private static void Edit(BaseDataSet Set, string sDbColumn, Action<Control> User)
        {
            RecordSetObjectWrapper Wrapper = new RecordSetObjectWrapper(Set);
            RecordsetPropertyDescriptor Pd = Set.GetPropertyDescriptors(null).First(p => p.sDbColumn == sDbColumn);
            object Value = Pd.GetValue(Wrapper);
            UITypeEditor Editor = (UITypeEditor)TypeDescriptor.GetEditor(Value, typeof(UITypeEditor));
            Assert.NotNull(Editor);
            object NewValue = Editor.EditValue(new Grid(User) { PropertyDescriptor = Pd }, new Grid(User), Value);
            // the grid sets only a value the editor changed (not the same object handed back)
            if (!ReferenceEquals(NewValue, Value))
                Pd.SetValue(Wrapper, NewValue);
        }

        private static object Call(object o, string sMethod, params object[] Args)
        {
            return o.GetType().GetMethod(sMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, Args);
        }

        private static T Field<T>(object o, string sField)
        {
            return (T)o.GetType().GetField(sField, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        // Clicks the row's cell in the column named sColumn (a button cell: its handler gets the click).
        private static void ClickCell(Control c, string sHandler, int nRow, string sColumn)
        {
            ListView List = Field<ListView>(c, "listView1");
            ListViewItem Row = List.Items[nRow];
            Call(c, sHandler, List, new ListViewColumnMouseEventArgs(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0), Row, Row.SubItems[List.Columns[sColumn].Index]));
        }

        // Clicks the row's cell to open its in-place box, types the text and presses Enter.
        private static void TypeInCell(Control c, int nRow, string sColumn, string sText)
        {
            ListView List = Field<ListView>(c, "listView1");
            Rectangle Cell = List.Items[nRow].SubItems[List.Columns[sColumn].Index].Bounds;
            Call(c, "ListView1_MouseUp", List, new MouseEventArgs(MouseButtons.Left, 1, Cell.X + Cell.Width / 2, Cell.Y + Cell.Height / 2, 0));
            TextBox Box = Field<TextBox>(c, "TxtEdit");
            Assert.True(Box.Visible, "the cell's edit box opens");
            Box.Text = sText;
            Call(c, "TxtEdit_PreviewKeyDown", Box, new PreviewKeyDownEventArgs(Keys.Enter));
        }

        // Answers each FormPromptValue that opens (in turn) with the next text, null keeping the
        // offered value, and OK.
        private sealed class PromptAnswers : IDisposable
        {
            private readonly Timer Ticker = new Timer { Interval = 50 };
            public readonly List<string> Offered = new List<string>();

            public PromptAnswers(params string[] Answers)
            {
                Queue<string> Left = new Queue<string>(Answers);
                Ticker.Tick += (s, e) =>
                {
                    FormPromptValue Prompt = Application.OpenForms.OfType<FormPromptValue>().FirstOrDefault(f => f.Visible);
                    if (Prompt == null || Left.Count == 0) return;
                    TextBox Box = AllControls(Prompt).OfType<TextBox>().First();
                    Offered.Add(Box.Text);
                    string sAnswer = Left.Dequeue();
                    if (sAnswer != null) Box.Text = sAnswer;
                    Prompt.DialogResult = DialogResult.OK;
                };
                Ticker.Start();
            }

            public void Dispose()
            {
                Ticker.Dispose();
            }
        }

        private static IEnumerable<Control> AllControls(Control Root)
        {
            foreach (Control c in Root.Controls)
            {
                yield return c;
                foreach (Control d in AllControls(c)) yield return d;
            }
        }

        private static IEnumerable<TreeNode> AllNodes(TreeNodeCollection Nodes)
        {
            foreach (TreeNode n in Nodes)
            {
                yield return n;
                foreach (TreeNode m in AllNodes(n.Nodes)) yield return m;
            }
        }

        private string NewUser(string sName)
        {
            UserSet User = new UserSet(Db.Gv);
            User.CreateRecord();
            User.SetValue("User", sName);
            User.SetValue("Active", "1");
            User.Update();
            Db.Gv.GlobalUserSet = null;	// the cached user list is read afresh, as after the users view's insert
            return User.GetGUID();
        }

        private ProjectTaskSet NewTask(string sTaskName)
        {
            ProjectCreator Creator = new ProjectCreator(Db.Gv) { CreateProjectMethod = ProjectCreator.CREATEMETHOD.NEW, sNewProjectName = "Shed", sProjectTaskNames = sTaskName };
            string sProjectId = Creator.CreateAllRecords();
            ProjectTaskSet Task = new ProjectTaskSet(Db.Gv);
            Assert.Equal(1, Task.QueryByName(sTaskName, sProjectId));
            return Task;
        }

        private string NewInventory(string sName)
        {
            InventorySet Item = new InventorySet(Db.Gv);
            Item.CreateRecord();
            Item.SetValue("Name", sName);
            Item.Update();
            return Item.GetGUID();
        }

        [Fact]
        public void UserAssignEditorAssignsTheCheckedUsersToTheTask()
        {
            NewUser("bob");
            ProjectTaskSet Task = NewTask("Paint");
            Edit(Task, "Assign_Property", c =>
            {
                TreeView Tree = Field<TreeView>(c, "treeView1");
                TreeNode Bob = AllNodes(Tree.Nodes).First(n => n.Text == "bob");
                Bob.Checked = true;
                Call(c, "treeView1_NodeMouseClick", Tree, new TreeNodeMouseClickEventArgs(Bob, MouseButtons.Left, 1, 0, 0));
            });
            ProjectTaskSet Saved = new ProjectTaskSet(Db.Gv);
            Saved.QueryById(Task.GetGUID());
            Assert.Equal("bob", Saved.GetAssignedUsersAsString());
        }

        [Fact]
        public void TaskPercentEditorAddsAUserAndSavesTheirPercent()
        {
            NewUser("bob");
            ProjectTaskSet Task = NewTask("Paint");
            Edit(Task, "AssignPercent_Property", c =>
            {
                ListView List = Field<ListView>(c, "listView1");
                // the name typed on the "assign a user" row adds that user, then their percent is typed
                Call(c, "ListView1_AfterLabelEdit", List, new LabelEditEventArgs(List.Items.Count - 1, "bob"));
                Assert.Equal("bob", List.Items[0].Text);
                TypeInCell(c, 0, "PERC", "50");
            });
            ProjectTaskSet Saved = new ProjectTaskSet(Db.Gv);
            Saved.QueryById(Task.GetGUID());
            Assert.Contains("bob", Saved.GetAssignedUserPercentAsString());
            Assert.Contains("50", Saved.GetAssignedUserPercentAsString());
        }

        [Fact]
        public void InventoryBomEditorAddsAPartAndItsQuantity()
        {
            string sBikeId = NewInventory("Bike");
            string sWheelId = NewInventory("Wheel");
            InventorySet Bike = new InventorySet(Db.Gv);
            Bike.QueryById(sBikeId);
            Edit(Bike, "Inventory_Bom_Property", c =>
            {
                Call(c, "ClickAddInventoryContextMenuItem", new ToolStripMenuItem { Tag = new TreeListItem { Text = "Wheel", Value = sWheelId } }, EventArgs.Empty);
                TypeInCell(c, 0, "QTY", "2");
            });
            InventoryBomItemSet Bom = new InventoryBomItemSet(Db.Gv);
            Assert.Equal(1, Bom.QueryByInventoryId(sBikeId));
            Assert.Equal(sWheelId, Bom.GetValue("InvItemID"));
            Assert.Equal(2, cysafen.Globals.StringToDouble(Bom.GetValue("Qty")));
        }

        [Fact]
        public void InventoryLocationsEditorAddsALocationAndItsQuantity()
        {
            string sBikeId = NewInventory("Bike");
            InventorySet Bike = new InventorySet(Db.Gv);
            Bike.QueryById(sBikeId);
            Edit(Bike, "Locations_Property", c =>
            {
                using (new PromptAnswers("Shelf 3"))
                    ClickCell(c, "ActionButton_Click", 0, "ACTION");
                TypeInCell(c, 0, "QTY", "7");
            });
            InventoryLocationSet Locations = new InventoryLocationSet(Db.Gv);
            Assert.Equal(1, Locations.QueryByInventoryId(sBikeId));
            Assert.Equal("Shelf 3", Locations.GetValue("Location"));
            Assert.Equal(7, cysafen.Globals.StringToDouble(Locations.GetValue("Qty")));
        }

        [Fact]
        public void BillingDateRangeEditorAddsTheRangeEntered()
        {
            BillingRateSet Rates = new BillingRateSet(Db.Gv);
            BillingDateRangesProperty Ranges = Rates.GetDateRangesPropertyValue();
            UITypeEditor Editor = (UITypeEditor)TypeDescriptor.GetEditor(Ranges, typeof(UITypeEditor));
            Editor.EditValue(null, new Grid(c =>
            {
                using (new PromptAnswers("1/1/2030", "6/30/2030"))
                    ClickCell(c, "OnButtonActionClick", 0, "ACTION");
            }), Ranges);
            DateRange Added = new BillingRateSet(Db.Gv).GetDateRangesPropertyValue().DateRanges.Single();
            Assert.Equal(new DateTime(2030, 1, 1), Added.StartDate.Date);
            Assert.Equal(new DateTime(2030, 6, 30), Added.EndDate.Date);
        }

        [Fact]
        public void CheckListEditorSavesTheUserRightUnchecked()
        {
            UserSet Bob = new UserSet(Db.Gv);
            Bob.QueryById(NewUser("bob"));
            Assert.Equal(0, Bob.CountUncheckedRights());
            Edit(Bob, "Rights_Property", c => ((CheckedListBox)AllControls(c).First(x => x is CheckedListBox)).SetItemChecked(0, false));
            UserSet Saved = new UserSet(Db.Gv);
            Saved.QueryById(Bob.GetGUID());
            Assert.Equal(1, Saved.CountUncheckedRights());
            Assert.False(Saved.GetRightsItemList()[0].Checked);
        }

        [Fact]
        public void FolderEditorRenamesAFolderForItsRecordsAndFilesTheRecordInIt()
        {
            ProjectSet Project = new ProjectSet(Db.Gv);
            Project.QueryById(NewTask("Paint").GetValue("ProjectID"));
            ProjectSet Other = new ProjectSet(Db.Gv);
            Other.CreateRecord();
            Other.SetValue("Name", "Barn");
            Other.SetValue("Folder", "Work");
            Other.Update();
            Edit(Project, "Folder_Property", c =>
            {
                TreeView Tree = Field<TreeView>(c, "treeView1");
                TreeNode Work = Tree.Nodes.Find("Work", true).Single();
                Call(c, "treeView1_AfterLabelEdit", Tree, new NodeLabelEditEventArgs(Work, "Jobs"));
                Call(c, "treeView1_NodeMouseClick", Tree, new TreeNodeMouseClickEventArgs(Work, MouseButtons.Left, 1, 0, 0));
            });
            ProjectSet Saved = new ProjectSet(Db.Gv);
            Saved.QueryById(Project.GetGUID());
            Assert.Equal("Jobs", Saved.GetValue("Folder"));
            Saved.QueryById(Other.GetGUID());
            Assert.Equal("Jobs", Saved.GetValue("Folder"));
        }

        [Fact]
        public void AttachmentsAndTextEditorsWriteWhatWasEnteredToTheRecord()
        {
            ProjectSet Project = new ProjectSet(Db.Gv);
            Project.QueryById(NewTask("Paint").GetValue("ProjectID"));
            string sFile = Path.Combine(Db.Dir, "plan.txt");
            File.WriteAllText(sFile, "plan");
            Edit(Project, "Attachments_Property", c =>
            {
                AttachmentsUserControl Attachments = (AttachmentsUserControl)c;
                Attachments.AddAttachment(sFile);
                Attachments.AddAttachment(sFile.ToUpperInvariant());
                Attachments.Rebuild();
            });
            ProjectSet Saved = new ProjectSet(Db.Gv);
            Saved.QueryById(Project.GetGUID());
            Assert.Equal(sFile, Saved.GetValue("Attachments"));

            object Typed = new MultiLineTextEditor().EditValue(null, new Grid(c => ((TextBox)c).Text = "line 1\r\nline 2"), "old");
            Assert.Equal("line 1\r\nline 2", Typed);

            UploadImageProperty Image = (UploadImageProperty)new UploadImageEditor().EditValue(null, new Grid(c => Call(c, "ClearButton_Click", c, EventArgs.Empty)),
                new UploadImageProperty("logo.png", "", "", "data:image/png;base64,AAAA", "", ""));
            Assert.Equal("", Image.Base64Data);
        }

        [Fact]
        public void AttachmentsEditorRemovesAStoredAttachmentFromItsRow()
        {
            ProjectSet Project = new ProjectSet(Db.Gv);
            Project.QueryById(NewTask("Paint").GetValue("ProjectID"));
            string sStored = new AttachmentSet(Db.Gv).CreateNewAttachmentRecord("notes.txt", new byte[] { 1, 2 }, "Projects", Project.GetGUID());
            string sFile = Path.Combine(Db.Dir, "plan.txt");
            File.WriteAllText(sFile, "plan");
            Edit(Project, "Attachments_Property", c =>
            {
                AttachmentsUserControl Attachments = (AttachmentsUserControl)c;
                Attachments.AddAttachment(sStored);
                Attachments.AddAttachment(sFile);
                Attachments.Rebuild();
                // the row shows the stored file's name; Remove... asks, and is answered Yes
                using (Timer Yes = new Timer { Interval = 50 })
                {
                    Yes.Tick += (s, e) =>
                    {
                        Form Box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "MessageBoxForm");
                        if (Box != null) Box.DialogResult = DialogResult.Yes;
                    };
                    Yes.Start();
                    ClickCell(c, "OnButtonActionClick", 0, "ACTION");
                }
            });
            ProjectSet Saved = new ProjectSet(Db.Gv);
            Saved.QueryById(Project.GetGUID());
            Assert.Equal(sFile, Saved.GetValue("Attachments"));
        }

        [Fact]
        public void PromptForValueEditorSendsTheTestEmailToTheAddressEntered()
        {
            using (LocalMailServer Server = LocalMail.Start())
            {
                LocalMail.PointAccountAt(Db.Gv, "localhost", Server);
                EmailAccountsSet Account = new EmailAccountsSet(Db.Gv);
                Account.GetEmailAccount();
                using (new PromptAnswers("bob@example.com"))
                    Edit(Account, "SendTestEmail_Property", c => { });
                Assert.Equal("bob@example.com", Account.GetPropertyObjectValue("TestEmailAddress_Property"));
                lock (Server.Mailbox) Assert.Contains(Server.Mailbox, m => m.To.Contains("bob@example.com"));
            }
        }

        [Fact]
        public void ProjectWizardFinishCreatesTheProjectWithItsTasks()
        {
            using (ProjectAssistantForm Wizard = new ProjectAssistantForm())
            {
                Field<TextBox>(Wizard, "NameTextBox").Text = "Garage";
                Call(Wizard, "NextButton_Click", Wizard, EventArgs.Empty);
                Field<DateTimePicker>(Wizard, "StartPicker").Value = new DateTime(2030, 3, 1);
                Field<DateTimePicker>(Wizard, "FinishPicker").Value = new DateTime(2030, 4, 30);
                Call(Wizard, "NextButton_Click", Wizard, EventArgs.Empty);
                Field<TextBox>(Wizard, "TasksTextBox").Text = "Dig\r\n\r\nPour";
                Call(Wizard, "NextButton_Click", Wizard, EventArgs.Empty);
                Assert.Equal(DialogResult.OK, Wizard.DialogResult);
            }
            ProjectSet Project = new ProjectSet(Db.Gv);
            string sProjectId = Project.QueryByName("Garage");
            Assert.NotEqual("", sProjectId);
            Project.QueryById(sProjectId);
            Assert.Equal(new DateTime(2030, 3, 1), Project.GetStartDate().Date);
            // a task a non-empty line, in their order, each with a category (as ProjectCreator makes them)
            List<double> Orders = new List<double>();
            foreach (string sTask in new[] { "Dig", "Pour" })
            {
                ProjectTaskSet Task = new ProjectTaskSet(Db.Gv);
                Assert.Equal(1, Task.QueryByName(sTask, sProjectId));
                Assert.NotEqual("", Task.GetCategoryId());
                Orders.Add(cysafen.Globals.StringToDouble(Task.GetValue("Order")));
            }
            Assert.True(Orders[0] < Orders[1]);
        }

        [Fact]
        public void SkinSetsTheBodyAndGridColoursAndAnotherSkinRestoresThem()
        {
            string sDark = Path.Combine(Db.Dir, "st-dark.css");
            File.WriteAllText(sDark, ":root { --st-bg-body: #102030; --st-text-body: #f0f0f0; --st-grid-header-bg: rgb(1, 2, 3); }");
            string sPlain = Path.Combine(Db.Dir, "st-plain.css");
            File.WriteAllText(sPlain, ":root { --st-accent: #ff0000; }");
            using (Form Main = new Form())
            {
                Panel Body = new Panel();
                DataGridView Grid = new DataGridView();
                Body.Controls.Add(Grid);
                Main.Controls.Add(Body);
                Color Back = Body.BackColor, HeaderBack = Grid.ColumnHeadersDefaultCellStyle.BackColor;

                Skins.ApplySkin(Skins.LoadSkin(sDark), Main, null, null);
                Assert.Equal(Color.FromArgb(0x10, 0x20, 0x30).ToArgb(), Body.BackColor.ToArgb());
                Assert.Equal(Color.FromArgb(0xf0, 0xf0, 0xf0).ToArgb(), Body.ForeColor.ToArgb());
                Assert.Equal(Color.FromArgb(1, 2, 3).ToArgb(), Grid.ColumnHeadersDefaultCellStyle.BackColor.ToArgb());
                Assert.Equal(Body.BackColor.ToArgb(), Grid.BackgroundColor.ToArgb());

                Skins.ApplySkin(Skins.LoadSkin(sPlain), Main, null, null);
                Assert.Equal(Back, Body.BackColor);
                Assert.Equal(HeaderBack, Grid.ColumnHeadersDefaultCellStyle.BackColor);
                Assert.Equal("st-plain", Skins.CurrentSkin.Name);
            }
        }
    }
}
