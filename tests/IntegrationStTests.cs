using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml.Linq;
using cysafen;
using st;
using Xunit;

namespace Tests
{
    // The main program's exports and its QuickBooks Desktop link (st.exe): these need st.exe built,
    // so this file stays in the tests' "not yet built" list, and Tests.csproj gets a reference to
    // st/st.csproj, once st compiles. The QuickBooks company is the QBFC stand-in's company file
    // in a temporary folder. The jobs run from their buttons (Form1's handlers, or behind the
    // licence gate the code the button leads to) with their dialogs answered as a user would.
    public class IntegrationStTests : IDisposable
    {
        private readonly TestDatabase Db = new TestDatabase();
        private readonly string sQbDirBefore = Environment.GetEnvironmentVariable("FENMENEX_QB_COMPANY_DIR");
        private readonly string sSheetsDirBefore = Environment.GetEnvironmentVariable("FENMENEX_SHEETS_DIR");
        private readonly List<string> Messages = new List<string>();

        public IntegrationStTests()
        {
            StViewsTests.PostsToThisThread();    // the dialogs' posted work runs on this test's thread
            Environment.SetEnvironmentVariable("FENMENEX_QB_COMPANY_DIR", Db.Dir);
            Environment.SetEnvironmentVariable("FENMENEX_SHEETS_DIR", Path.Combine(Db.Dir, "sheets"));
            typeof(Form1).Assembly.GetType("st.Program").GetField("GlobalVars").SetValue(null, Db.Gv);
            new XDocument(new XElement("QBCompany",
                new XElement("Customer", new XAttribute("Name", "Acme"), new XAttribute("IsActive", "true")),
                new XElement("Customer", new XAttribute("Name", "Old Co"), new XAttribute("IsActive", "false")),
                new XElement("Customer", new XAttribute("Name", "Beta"), new XAttribute("IsActive", "true"))))
                .Save(Path.Combine(Db.Dir, "company.xml"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("FENMENEX_QB_COMPANY_DIR", sQbDirBefore);
            Environment.SetEnvironmentVariable("FENMENEX_SHEETS_DIR", sSheetsDirBefore);
            Db.Dispose();
        }

        [Fact]
        public void GridExportsWriteFilesThatReadBack()
        {
            var Table = new DataTable();
            Table.Columns.Add(BaseDataSet.COL_NAME);
            Table.Columns.Add("Hours");
            Table.Rows.Add("alpha", "1.5");
            Table.Rows.Add("bravo", "2");
            var Grid = new DataGridView { AllowUserToAddRows = false, BindingContext = new BindingContext(), DataSource = Table };
            var Exporter = new DataGridViewExporter();
            string sError;

            Exporter.ExportToValueSeparatedText(Grid, Table, Path.Combine(Db.Dir, "grid.csv"), ",");
            Assert.Equal(new[] { BaseDataSet.COL_NAME + ",Hours", "alpha,1.5", "bravo,2" }, File.ReadAllLines(Path.Combine(Db.Dir, "grid.csv")));
            Exporter.ExportWithSimpleMsExcel(Grid, Table, Path.Combine(Db.Dir, "grid.xlsx"));
            Assert.Contains("bravo", SimpleXlsxParser.ToPlainText(File.ReadAllBytes(Path.Combine(Db.Dir, "grid.xlsx")), out sError));
            Exporter.ExportWithSimpleMsWord(Grid, Table, Path.Combine(Db.Dir, "grid.docx"));
            Assert.Contains("alpha", SimpleMsWordParser.ToPlainText(File.ReadAllBytes(Path.Combine(Db.Dir, "grid.docx")), out sError));
        }

        [Fact]
        public void QuickBooksCustomerQueryListsTheCompanyFilesActiveCustomers()
        {
            var QB = new QuickBooksFC { ImportType = typeof(ClientSet) };
            QB.SetPropertyObjectValue("Active_Property", true);
            Assert.True(QB.TryStartSession());
            int nCustomers, HResult;
            List<string> Names;
            string sError;
            Assert.True(QB.QueryQbCustomerCount(out nCustomers, out Names, out sError, out HResult), sError);
            QB.TryEndQbSession();
            Assert.Equal(new[] { "Acme", "Beta" }, Names);
        }

        [Fact]
        public void QuickBooksCustomerIsAddedOnceWhenMissing()
        {
            var QB = new QuickBooksFC();
            Assert.True(QB.TryStartSession());
            string sError;
            int HResult;
            Assert.True(QB.CheckAddQuickBooksCustomer("Gamma", out sError, out HResult), sError);
            Assert.True(QB.CheckAddQuickBooksCustomer("Gamma", out sError, out HResult), sError);
            QB.TryEndQbSession();
            Assert.Single(XDocument.Load(Path.Combine(Db.Dir, "company.xml")).Root.Elements("Customer").Where(e => (string)e.Attribute("Name") == "Gamma"));
        }

        [Fact]
        public void QuickBooksCustomerIsAddedWhenAnotherNameOnlyContainsIt()
        {
            var QB = new QuickBooksFC();
            Assert.True(QB.TryStartSession());
            string sError;
            int HResult;
            Assert.True(QB.CheckAddQuickBooksCustomer("Gamma Ray", out sError, out HResult), sError);
            Assert.True(QB.CheckAddQuickBooksCustomer("Gamma", out sError, out HResult), sError);
            QB.TryEndQbSession();
            Assert.Single(XDocument.Load(Path.Combine(Db.Dir, "company.xml")).Root.Elements("Customer").Where(e => (string)e.Attribute("Name") == "Gamma"));
        }

        [Fact]
        public void QuickBooksWithoutACompanyFileIsReportedUnavailable()
        {
            File.Delete(Path.Combine(Db.Dir, "company.xml"));
            string sError;
            int HResult;
            double dVersion;
            Assert.False(new QuickBooksFC().IsQuickBooksAvailable(out sError, out HResult, out dVersion));
            Assert.Equal(-2147220472, HResult);
        }

        // Ann, an administrator, logged in (the import buttons are for administrators).
        private void LogInAdmin()
        {
            UserLogin Login = new UserLogin(Db.Gv) { sUsername = "ann" };
            Assert.True(new UserSet(Db.Gv).CheckUserLogin(ref Login, out string sError), sError);
            UserSet Ann = new UserSet(Db.Gv);
            Ann.QueryById(Login.sUserId);
            Ann.SetValue("Admin", "1");
            Ann.Update();
            Assert.True(new UserSet(Db.Gv).CheckUserLogin(ref Login, out sError), sError);
            Db.Gv.UserLogin = Login;
        }

        // The main window, its Form part only (what its dialogs are shown over), as Form1.MainForm.
        private static Form1 NewMainForm()
        {
            Form1 Main = (Form1)FormatterServices.GetUninitializedObject(typeof(Form1));
            typeof(Form).GetConstructor(Type.EmptyTypes).Invoke(Main, null);
            Form1.MainForm = Main;
            return Main;
        }

        private static void Click(object Target, string sHandler)
        {
            Target.GetType().GetMethod(sHandler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Target, new object[] { null, EventArgs.Empty });
        }

        private static T Find<T>(Form F, string sName) where T : Control
        {
            return (T)F.Controls.Find(sName, true).Single();
        }

        // Runs Act while the dialogs it opens are answered as a user would: Answer gets the shown
        // dialog every 100 ms; a message box is noted in Messages and closed with No. After 30 s
        // every dialog is cancelled.
        private void WithDialogs(Action Act, Action<Form> Answer)
        {
            DateTime Deadline = DateTime.Now.AddSeconds(30);
            bool bAnswering = false;
            var Timer = new Timer { Interval = 100 };
            Timer.Tick += (s, e) =>
            {
                // the topmost dialog only: a message box shown from a dialog's button is answered first
                Form F = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
                if (F != null)
                {
                    if (DateTime.Now > Deadline)
                        F.DialogResult = DialogResult.Cancel;
                    else if (F.GetType().Name == "MessageBoxForm")
                    {
                        Messages.Add(F.Text + ": " + F.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(F));
                        F.DialogResult = DialogResult.No;
                    }
                    else if (!bAnswering)
                    {
                        // answered after this tick (a timer does not tick while its handler runs),
                        // so a message box the answer opens is met by later ticks
                        bAnswering = true;
                        F.BeginInvoke((Action)(() =>
                        {
                            try { Answer(F); }
                            finally { bAnswering = false; }
                        }));
                    }
                }
            };
            Timer.Start();
            try { Act(); }
            finally { Timer.Dispose(); }
        }

        private void AddClients(params string[] Names)
        {
            foreach (string sName in Names)
            {
                ClientSet Client = new ClientSet(Db.Gv);
                Client.CreateRecord();
                Client.SetValue("Company name", sName);
                Client.Update();
            }
        }

        [Fact]
        public void GoogleSheetsExportThenImportFromTheirButtonsRoundTripTheClients()
        {
            LogInAdmin();
            // Ann's Google account is connected: the sign-in stored her tokens
            GoogleIntegrationSet.GetOrCreate(Db.Gv).SaveDesktopOAuthApp("desktop-client", "desktop-secret");
            UserSet Ann = new UserSet(Db.Gv);
            Ann.QueryById(Db.Gv.UserLogin.sUserId);
            Ann.SaveGoogleTokens("access", "refresh", DateTime.UtcNow.AddHours(1));
            AddClients("Acme", "Beta");
            Form1 Main = NewMainForm();
            using (FormRecordsetGridView Clients = new FormRecordsetGridView(Main))
            {
                Clients.Text = "Clients";
                Clients.Recordset = new ClientSet(Db.Gv);
                Clients.DisplayOptions = new RecordsetGridDisplayOptions(Db.Gv) { bGroupRecords = false };
                typeof(FormRecordsetGridView).GetMethod("RebuildGridTable", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Clients, null);
                Main.ActiveDockContent = Clients;

                // Export > Google Sheets: the dialog as the user fills it in
                WithDialogs(() => Click(Main, "ExportGoogleSheetsRibbonDescriptionMenuItem_Click"), F =>
                {
                    Find<TextBox>(F, "SheetNameTextBox").Text = "Our clients";
                    Find<CheckBox>(F, "RememberSettingsCheckBox").Checked = false;
                    Find<Button>(F, "ExportButton").PerformClick();
                });
            }
            string sUrl = Messages.Single(m => m.StartsWith("Google Sheets Export: Export complete.")).Split('\n').Last();
            Assert.StartsWith("https://docs.google.com/spreadsheets/d/", sUrl);
            using (var Conn = new System.Data.OleDb.OleDbConnection(Db.Gv.sSQLConnect))
            {
                Conn.Open();
                new System.Data.OleDb.OleDbCommand("DELETE FROM Clients", Conn).ExecuteNonQuery();
            }

            // Import > Google Sheets: paste the address, Load the tabs, import them as clients
            WithDialogs(() => Click(Main, "ImportGoogleSheetsRibbonDescriptionMenuItem_Click"), F =>
            {
                Button Load = Find<Button>(F, "LoadButton");
                if (!Load.Enabled)
                    return;     // loading the tabs
                TextBox Url = Find<TextBox>(F, "SheetUrlTextBox");
                if (Url.Text != sUrl || !Find<ComboBox>(F, "SheetTabComboBox").Items.Contains("Sheet1"))
                {
                    Url.Text = sUrl;
                    Load.PerformClick();
                }
                else
                {
                    ComboBox Types = Find<ComboBox>(F, "RecordTypeComboBox");
                    Types.SelectedIndex = Types.Items.Cast<object>().ToList().FindIndex(i => i.ToString() == "Clients");
                    Find<Button>(F, "ImportButton").PerformClick();
                }
            });
            var Read = new DataTable();
            using (var Conn = new System.Data.OleDb.OleDbConnection(Db.Gv.sSQLConnect))
                new System.Data.OleDb.OleDbDataAdapter(new System.Data.OleDb.OleDbCommand("SELECT [Company name] FROM Clients ORDER BY [Company name]", Conn)).Fill(Read);
            Assert.Equal(new[] { "Acme", "Beta" }, Read.Rows.Cast<DataRow>().Select(r => r[0].ToString()));
        }
            [Fact]
        public void ScheduledExportSetUpInItsEditorRunsWhenDue()
        {
            AddClients("Acme");
            string sPath = Path.Combine(Db.Dir, "clients.csv");
            // the Scheduled Exports grid's New button: a blank record in the record editor, filled
            // in there as the user would, then Save
            ScheduledExportSet Export = new ScheduledExportSet(Db.Gv);
            Export.CreateRecord();
            WithDialogs(() => FormRecordSetEditor.CreateAndEditNewRecord(Export, new RecordsetGridDisplayOptions(Db.Gv)), F =>
            {
                object Record = F.Controls.OfType<PropertyGrid>().Single().SelectedObject;
                Action<string, object> Set = (sName, Value) => TypeDescriptor.GetProperties(Record)[sName].SetValue(Record, Value);
                Set("Name", "Clients every day");
                Set("Active", true);
                Set("Export path", sPath);
                Set("Data table", "Clients");
                Set("Export time", DateTime.Now.ToString());
                Set("Recurrence", ScheduledExportSet.GetRecurrenceChoices().Cast<TreeListItem>().Single(i => i.ToString() == "Weekly"));
                foreach (string sDay in new[] { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" })
                    Set(sDay, true);
                F.Controls.OfType<Button>().Single(b => b.Text == "Save").PerformClick();
            });

            string sStatus, sError;
            new ScheduledExportSet(Db.Gv).RunScheduledExports(out sStatus, out sError);
            Assert.True(File.Exists(sPath), sStatus + sError);
            Assert.Contains("Acme", File.ReadAllText(sPath));
        }
            [Fact]
        public void EmailSetupEditorSavesTheAccount()
        {
            // Email setup opens the Email Accounts grid; its New button opens the record editor
            EmailAccountsSet Account = new EmailAccountsSet(Db.Gv);
            Account.CreateRecord();
            WithDialogs(() => FormRecordSetEditor.CreateAndEditNewRecord(Account, new RecordsetGridDisplayOptions(Db.Gv)), F =>
            {
                object Record = F.Controls.OfType<PropertyGrid>().Single().SelectedObject;
                Action<string, object> Set = (sName, Value) => TypeDescriptor.GetProperties(Record)[sName].SetValue(Record, Value);
                Set("SMTP server", "mail.example.test");
                Set("Port", "587");
                Set("Authenticate", EmailAccountsSet.GetAuthTypeChoices().Cast<TreeListItem>().Single(i => i.ToString() == "SMTP Authentication"));
                Set("Username", "ann");
                Set("Password", "s3cret");
                F.Controls.OfType<Button>().Single(b => b.Text == "Save").PerformClick();
            });

            var Saved = new DataTable();
            using (var Conn = new System.Data.OleDb.OleDbConnection(Db.Gv.sSQLConnect))
                new System.Data.OleDb.OleDbDataAdapter(new System.Data.OleDb.OleDbCommand("SELECT Smtp, SmtpPort, AuthPop, Username FROM EmailAccounts", Conn)).Fill(Saved);
            Assert.Equal("mail.example.test 587 2 ann", string.Join(" ", Saved.Rows.Cast<DataRow>().Single().ItemArray));
        }
            [Fact]
        public void QuickBooksCustomerImportFromItsMenuListsTheCustomersButAddsNoClients()
        {
            // QuickBooks > Import Customers (behind the licence gate of the QuickBooks button)
            Form1 Main = NewMainForm();
            var MenuItem = new ToolStripMenuItem { Tag = new TreeListItem(Form1.QBD_IMPORT_CUST, Form1.QBD_IMPORT_CUST) };
            List<string> Listed = null;
            WithDialogs(() => Main.GetType().GetMethod("ClickQuickBooksContextMenuItem", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Main, new object[] { MenuItem, EventArgs.Empty }), F =>
            {
                if (Listed != null)
                {
                    F.Close();
                    return;
                }
                Listed = ((FormQuickBooksImportRecords)F).QuickBooksFC.ImportCustomerNames.ToList();
                Find<Button>(F, "OKBtn").PerformClick();
            });
            Assert.Equal(new[] { "Acme", "Beta" }, Listed);
            // the program's own answer: importing from QuickBooks Desktop is not supported
            Assert.Contains(Messages, m => m.StartsWith("QuickBooks Import: Importing from QuickBooks Desktop is not yet supported"));
            Assert.Equal(0, new ClientSet(Db.Gv).QueryAll());
        }
            [Fact]
        public void QuickBooksTimeExportFromItsMenuWritesTheBillableLogToTheCompany()
        {
            LogInAdmin();
            // one billable, not yet billed hour of Ann's yesterday
            using (var Conn = new System.Data.OleDb.OleDbConnection(Db.Gv.sSQLConnect))
            {
                Conn.Open();
                var Cmd = new System.Data.OleDb.OleDbCommand("INSERT INTO Tasks (GUID, Created, Modified, StartTime, EndTime, Duration, [Desc], UserID, Billable, Billed) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", Conn);
                DateTime Start = DateTime.Today.AddDays(-1).AddHours(9);
                foreach (object Value in new object[] { "T1", Start, Start, Start, Start.AddHours(1), 3600, "Survey", Db.Gv.UserLogin.sUserId, 1, 0 })
                    Cmd.Parameters.Add(new System.Data.OleDb.OleDbParameter("p" + Cmd.Parameters.Count, Value));
                Cmd.ExecuteNonQuery();
            }
            // Ann is an employee in the company (QuickBooks employees are made in QuickBooks)
            XDocument Company = XDocument.Load(Path.Combine(Db.Dir, "company.xml"));
            Company.Root.Add(new XElement("Employee", new XAttribute("Name", "ann")));
            Company.Save(Path.Combine(Db.Dir, "company.xml"));
            // QuickBooks > Export Time (behind the licence gate of the QuickBooks button): Export Now
            Form1 Main = NewMainForm();
            var MenuItem = new ToolStripMenuItem { Tag = new TreeListItem(Form1.QBD_EXPORT_TIME, Form1.QBD_EXPORT_TIME) };
            WithDialogs(() => Main.GetType().GetMethod("ClickQuickBooksContextMenuItem", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Main, new object[] { MenuItem, EventArgs.Empty }), F =>
            {
                if (Messages.Count > 0)
                    F.Close();
                else
                    F.Controls.OfType<Button>().Single(b => b.Text == "Export Now").PerformClick();
            });
            Assert.Equal(new[] { "QuickBooks Export: Success!" }, Messages);
            XElement Time = XDocument.Load(Path.Combine(Db.Dir, "company.xml")).Root.Elements("TimeTracking").Single();
            Assert.Equal("ann", (string)Time.Attribute("Employee"));
            TaskSet Log = new TaskSet(Db.Gv);
            Log.QueryById("T1");
            Assert.True(cysafen.Globals.StringToBool(Log.GetValue("Billed")));
        }
    }
}
