using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using cysafen;
using st;
using Xunit;

namespace Tests
{
	// st.exe's start: Program.Main's steps on a new database (File DSN, upgrade dialog, the first
	// user, the main window) up to the licence gate, and the login dialog. The dialogs are answered
	// by a WinForms timer that ticks inside their modal loops, as a user would click them. The
	// program's registry values (Mono keeps them under ~/.mono) are saved first and put back after.
	[Collection("FENMENEX_DB_DIR")]
	public class StStartTests : IDisposable
	{
		// The registry values the start reads and writes, named as the program names them (Mono
		// keeps one cache entry per spelling of a key and writes them all back at exit).
		private static readonly string[][] RegValues = {
			new[] { @"SOFTWARE\Renvotix\FenmeNex\Database", "File DSN Credentials" },
			new[] { @"SOFTWARE\Renvotix\FenmeNex\Database", "File DSN Path" },
			new[] { @"SOFTWARE\Renvotix\FenmeNex\Database", "DataSource" },
			new[] { "FenmeNex\\Logon\\", "Username" },
			new[] { "FenmeNex\\Logon\\", "WkgpBitmask" },
			new[] { "FenmeNex\\Prefs", "Login" } };
		private readonly string Dir = Path.Combine(Path.GetTempPath(), "ststart-" + Guid.NewGuid().ToString("N"));
		private readonly string sOldDbDir = Environment.GetEnvironmentVariable("FENMENEX_DB_DIR");
		private readonly string[] SavedReg = RegValues.Select(v => Globals.GetRegKey(v[0], v[1]) ?? "").ToArray();

		public StStartTests()
		{
			Directory.CreateDirectory(Dir);
			Environment.SetEnvironmentVariable("FENMENEX_DB_DIR", Path.Combine(Dir, "servers"));
			// no saved login and no "login form at start" preference
			foreach (string[] v in RegValues) Globals.SetRegKey(v[0], v[1], "");
		}

		public void Dispose()
		{
			for (int i = 0; i < RegValues.Length; i++) Globals.SetRegKey(RegValues[i][0], RegValues[i][1], SavedReg[i]);
			Environment.SetEnvironmentVariable("FENMENEX_DB_DIR", sOldDbDir);
			try { Directory.Delete(Dir, true); } catch (IOException) { }
		}

		private static Type ProgramType { get { return typeof(Form1).Assembly.GetType("st.Program"); } }

		// Calls Answer for each form that shows, once; a MessageBox is seen as "caption: text".
		// Mono does not tick a timer inside its own Tick, so a click that opens a dialog is posted.
		private sealed class DialogAnswerer : IDisposable
		{
			private readonly Timer Tick = new Timer { Interval = 150 };
			private readonly HashSet<Form> Answered = new HashSet<Form>();
			public readonly List<string> Seen = new List<string>();

			public DialogAnswerer(Func<Form, bool> Answer)
			{
				Tick.Tick += (s, e) =>
				{
					foreach (Form F in Application.OpenForms.Cast<Form>().ToList())
					{
						if (F.IsDisposed || !F.Visible || Answered.Contains(F)) continue;
						FieldInfo Msg = F.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
						string sSeen = F.Text + (Msg != null ? ": " + Msg.GetValue(F) : "");
						if (!Answer(F)) continue;
						Answered.Add(F);
						Seen.Add(sSeen);
					}
				};
				Tick.Start();
			}

			public void Dispose() { Tick.Dispose(); }
		}

		private static Button ButtonOf(Form F, string sText)
		{
			return FindAll(F).OfType<Button>().First(b => b.Text == sText);
		}

		private static IEnumerable<Control> FindAll(Control C)
		{
			foreach (Control Child in C.Controls)
			{
				yield return Child;
				foreach (Control Grand in FindAll(Child)) yield return Grand;
			}
		}

		[Fact]
		public void StartOnANewDatabaseUpgradesItMakesTheFirstUserAndStopsAtTheLicenceGate()
		{
			string sDsn = Path.Combine(Dir, "FenmeNex SQL.dsn");
			File.WriteAllText(sDsn, "[ODBC]\r\nDRIVER=SQL Server\r\nSERVER=localhost\r\nDATABASE=FenmeNex\r\nTrusted_Connection=Yes\r\n");
			// Where FormDatabase's OK button leaves a chosen File DSN.
			Globals.SetRegKey(RegValues[0][0], "File DSN Credentials", "1");
			Globals.SetRegKey(RegValues[1][0], "File DSN Path", sDsn);
			ProgramType.GetField("GlobalVars").SetValue(null, new GlobalVars { sHistorySource = "St" });

			bool bPromptClosed = false;
			List<string> Documents = new List<string>(), Defaults = new List<string>();
			using (DialogAnswerer Answerer = new DialogAnswerer(F =>
			{
				if (F is FormDatabaseUpgrader) { F.BeginInvoke((Action)ButtonOf(F, "Update").PerformClick); return true; }
				if (F is Form1)
				{
					if (!bPromptClosed) return false;
					Documents.AddRange(FindAll(F).OfType<BaseDockContent>().Select(d => d.TabText));
					// Past the gate, with no saved layout, LoadDockContentFromFile lays out the defaults.
					typeof(Form1).GetMethod("CreateDefaultDockWindows", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(F, null);
					Defaults.AddRange(FindAll(F).OfType<BaseDockContent>().Where(d => d.DockPanel != null && !d.IsHidden).Select(d => d.TabText));
					F.Close();
					return true;
				}
				if (!F.Modal) return false;	// the views and panes are forms too
				if (F.Text == "Add License Code") bPromptClosed = true;
				F.Close();	// a message box's OK, a dialog's Cancel
				return true;
			}))
			{
				// Program.Main's steps but CheckMultipleInstances (it names the running exe: a test host has none)
				GlobalVars Gv = (GlobalVars)ProgramType.GetField("GlobalVars").GetValue(null);
				Gv.UserLogin = new UserLogin(Gv);
				FormDatabase DatabaseForm = new FormDatabase();
				Assert.True(DatabaseForm.LoadAndCheckConnection());
				DatabaseForm.CheckMustUpdateDatabaseVersion();
				Gv.sSQLConnect = DatabaseForm.DatabaseConnection.sSQLConnect;
				Gv.bMsAccess = DatabaseForm.DatabaseConnection.IsMsAccess();
				Form1 MainForm = new Form1();
				ProgramType.GetMethod("ResetMainFormCaptionText").Invoke(null, new object[] { MainForm, DatabaseForm });
				Application.Run(MainForm);

				Assert.True(File.Exists(Path.Combine(Dir, "servers", "localhost", "FenmeNex.sqlite")));
				Assert.True(new BaseDataSet(Gv).CheckDatabaseTableExists("ProjectTasks", out string sExists));
				// no user yet: the first one is made from the login name, as administrator
				Assert.Equal(1, new UserSet(Gv).QueryActiveNonWorkgroupUsers());
				Assert.True(Gv.UserLogin.bAdmin);
				Assert.Equal(new[] { "Database Update", "FenmeNex Licenses: You don't seem to have enough licenses.\r\n\r\nLicenses: 0\r\nActive users: 1", "Add License Code", "FenmeNex - FenmeNex" }, Answerer.Seen);
				Assert.True(Form1.MainForm.bInsufficientLicenses);
				// the gate opened the user and licence grids instead of the saved or default layout
				Assert.Equal(new[] { "Users", "User Licenses" }, Documents);
				Assert.Equal(new[] { "Filter", "Properties", "Settings", "Notes", "Home", "Home (All Views)", "Timesheet", "Time Logs" }.OrderBy(t => t), Defaults.OrderBy(t => t));
			}
		}

		// The AI data chat window as Form1.StartAiDataChat opens it past the gate, against the LLM
		// stand-in: a question answered through the tools, then a proposal applied and undone.
		[Fact]
		public void AiChatWindowAnswersFromTheDataAndAppliesAndUndoesAProposal()
		{
			using (TestDatabase Db = new TestDatabase())
			using (LlmServer.ChatServer Llm = LlmServer.ChatServer.Start(FreePort()))
			{
				UserLogin Login = new UserLogin(Db.Gv) { sUsername = "ann" };
				Assert.True(new UserSet(Db.Gv).CheckUserLogin(ref Login, out string sError), sError);
				Db.Gv.UserLogin = Login;
				ProgramType.GetField("GlobalVars").SetValue(null, Db.Gv);
				Form1.MainForm = null;
				AiProviderSet.EnsureDefaultProvidersAndModels(Db.Gv);
				AiProviderSet Provider = new AiProviderSet(Db.Gv);
				Provider.QueryByProviderType(AiProviderSet.AiProviderType.Ollama);
				Provider.SetValue("BaseUrl", Llm.BaseUrl);
				Provider.Update();
				ProjectCreator Creator = new ProjectCreator(Db.Gv) { CreateProjectMethod = ProjectCreator.CREATEMETHOD.NEW, sNewProjectName = "Alpha", sProjectTaskNames = "Design\r\nBuild" };
				ProjectTaskSet Design = new ProjectTaskSet(Db.Gv);
				Assert.Equal(1, Design.QueryByName("Design", Creator.CreateAllRecords()));
				Design.SetStartDateNoUpdate(new DateTime(2026, 3, 2, 8, 0, 0));
				Design.Update();

				AiDataChatSession Session = AiDataChatSession.Create(Db.Gv, new AiModelSet(Db.Gv).QueryByModelName("llama3.3"), out sError,
					sSelectedProjectId: null, ScopeRequest: new AiScopeRequest { Kind = "None", EntryPoint = "desktop-chat" });
				Assert.True(Session != null, sError);
				// Replies come back through the UI thread's context, as under Application.Run
				StViewsTests.PostsToThisThread();
				System.Threading.SynchronizationContext Old = System.Threading.SynchronizationContext.Current;
				UiContext Ui = new UiContext();
				System.Threading.SynchronizationContext.SetSynchronizationContext(Ui);
				try { using (FormAiChat Window = new FormAiChat())
				{
					Window.Show();
					Window.SetDataChat(Session);
					Func<string, Control> Find = sText => FindAll(Window).FirstOrDefault(c => c.Text.Contains(sText) && c.Visible);
					Action<string, string> Ask = (sQuestion, sAnswer) =>
					{
						FindAll(Window).OfType<TextBox>().First(t => !t.ReadOnly).Text = sQuestion;	// the bubbles are read-only boxes
						ButtonOf(Window, "Send").PerformClick();
						for (DateTime Until = DateTime.Now.AddSeconds(30); Find(sAnswer) == null && DateTime.Now < Until; )
							Ui.Pump();
						Assert.True(Find(sAnswer) != null, string.Join(" | ", FindAll(Window).OfType<TextBox>().Select(t => t.Text)));
					};
					Func<DateTime> StartOfDesign = () => { ProjectTaskSet T = new ProjectTaskSet(Db.Gv); T.QueryById(Design.GetGUID()); return T.GetValueAsDateTime("StartDate").Date; };

					Ask("How many projects are there?", "The count of Projects is 1.");
					Ask("Move the 'Design' task one week later", "Proposed change (Proposed)");
					ButtonOf(Window, "Apply").PerformClick();
					Assert.Equal(new DateTime(2026, 3, 9), StartOfDesign());
					Application.DoEvents();	// the card is rebuilt with its Undo button
					ButtonOf(Window, "Undo").PerformClick();
					Assert.Equal(new DateTime(2026, 3, 2), StartOfDesign());
				} }
				finally { System.Threading.SynchronizationContext.SetSynchronizationContext(Old); }
			}
		}

		private sealed class UiContext : System.Threading.SynchronizationContext
		{
			private readonly System.Collections.Concurrent.ConcurrentQueue<Action> Posted = new System.Collections.Concurrent.ConcurrentQueue<Action>();
			public override void Post(System.Threading.SendOrPostCallback d, object state) { Posted.Enqueue(() => d(state)); }
			public void Pump() { Action a; while (Posted.TryDequeue(out a)) a(); Application.DoEvents(); }
		}

		private static int FreePort()
		{
			System.Net.Sockets.TcpListener L = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			L.Start();
			int nPort = ((System.Net.IPEndPoint)L.LocalEndpoint).Port;
			L.Stop();
			return nPort;
		}

		// The login dialog Form1 opens (its login button, or a start that needs a password): a wrong
		// password is told and the dialog stays open; the right one closes it with the user filled in.
		[Fact]
		public void LoginDialogRefusesAWrongPasswordAndTakesTheRightOne()
		{
			using (TestDatabase Db = new TestDatabase())
			{
				UserLogin First = new UserLogin(Db.Gv) { sUsername = "ann" };
				Assert.True(new UserSet(Db.Gv).CheckUserLogin(ref First, out string sError), sError);
				UserSet Ann = new UserSet(Db.Gv);
				Ann.QueryByName("ann");
				Ann.SetPassword("s3cret");
				Ann.Update();
				ProgramType.GetField("GlobalVars").SetValue(null, Db.Gv);

				List<string> Passwords = new List<string> { "wrong", "s3cret" };
				using (FormLogin Login = new FormLogin { UserLogin = new UserLogin(Db.Gv) { sUsername = "ann" } })
				using (DialogAnswerer Answerer = new DialogAnswerer(F =>
				{
					if (F is FormLogin)
					{
						TextBox[] Boxes = FindAll(F).OfType<TextBox>().ToArray();
						// once shown, the dialog offers the user name it was given
						if (Passwords.Count == 0 || Boxes[0].Text != "ann") return false;
						Boxes[1].Text = Passwords[0];
						Passwords.RemoveAt(0);
						F.BeginInvoke((Action)ButtonOf(F, "OK").PerformClick);
						return false;
					}
					if (!F.Modal) return false;	// forms other tests left open
					F.Close();
					return true;
				}))
				{
					Assert.Equal(DialogResult.OK, Login.ShowDialog());
					Assert.Equal(new[] { "FenmeNex Login: Username or password is incorrect" }, Answerer.Seen);
					Assert.Equal(Ann.GetGUID(), Login.UserLogin.sUserId);
				}
			}
		}
	}
}
