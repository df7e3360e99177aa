/*
 * Adds Form1 commands for submitting a timesheet for approval, moving the active view's period by
 * weeks, editing filter favorites, opening one property's editor, starting AI data chats, and
 * saving or restoring document tabs as JSON. Every AI chat entry point passes through
 * PrepareAiDataChat, which resolves and checks a model. The chat then either starts at once or
 * first asks FormAiChatScope for a scope. ActiveFormAiChat follows whichever chat window was last
 * activated. Tab snapshots walk the tabs pane by pane and pair each view's display options with
 * its column layout read from the registry. Restoring writes the layout and filter back before the
 * view is opened.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using cysafen;
using WeifenLuo.WinFormsUI.Docking;

namespace st
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Submits the period shown in the open timesheet view for approval. The steps are: resolve
        /// the global and logged-in user sets, decide whose timesheet it is from the view's user
        /// filter, and pick the date range. The user then confirms, the current status is read, and
        /// the submission is stored with TimesheetSet. A notification email is tried next, and the
        /// result is reported. Every early return leaves nothing submitted.
        /// </summary>
        public void SubmitTimesheetForApproval()
        {
            BaseDockContent dc = FindTimesheetView();

            if (dc == null)
            {
                MessageBox.Show("Open the timesheet view before using this command.");
                return;
            }

            // Only a timesheet grid carries the user filter and period dates used below, so any
            // other options type ends the command without a message.
            TimesheetGridDisplayOptions opts = dc.DisplayOptions as TimesheetGridDisplayOptions;
            if (opts == null)
                return;            

            BaseDataSet BaseDataSet = new BaseDataSet(Program.GlobalVars);
            UserSet TimesheetAuto = BaseDataSet.GetGlobalUserSet(false);
            if (TimesheetAuto == null)
                return;

            string sLoggedInUser = Program.GlobalVars.UserLogin.sUserId;
            UserSet UserSet = BaseDataSet.GetUserSet(sLoggedInUser, true);
            if (UserSet == null)
                return;

            string sWhoAmI = UserSet.GetName();
            bool bAmAdmin = UserSet.IsAdmin();

            // check if we are filtering by some other user
            string sFilteredUser = "";
            string sFilteredUserName = "";
            opts.GetFilteredUser(Program.GlobalVars.UserLogin, 
                                     false, 
                                     out sFilteredUser, 
                                     out sFilteredUserName);

            // A filter naming another user (compared case-insensitively) needs the admin right. An
            // admin must answer Yes and then type the expected value "YES". A non-admin is stopped
            // with a message. With no filter, or one naming the logged-in user, no extra check
            // runs.
            if(!string.IsNullOrEmpty(sFilteredUser) && string.Compare(sFilteredUser, sLoggedInUser, ignoreCase: true) != 0)
            {
                if(bAmAdmin)
                {
                    if(MessageBox.Show ( $"You're about to submit a timesheet for another user.\r\n\r\nUser: {sFilteredUserName}\r\n\r\nAre you sure?" ,
                                        $"Submit Timesheet For {sFilteredUserName}" , 
                                         MessageBoxButtons.YesNo ) == DialogResult.Yes)
                    {
                        if (!Globals.PromptForExpectedValue("Verify Intent", $"Enter YES to verify your intent to submit timesheet for {sFilteredUserName}", "YES"))
                        {
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show   ("Operation canceled!\r\n\r\nRemove the user filter to submit your own timesheet for approval." , 
                                            $"Submit Timesheet For {sFilteredUserName}" );
                        return;
                    }
                }                    
                else
                {
                    MessageBox.Show ($"You must be logged in as '{sFilteredUserName}' to submit a timesheet for them.\r\n\r\nRemove the user filter to submit your own timesheet for approval.");
                    return;
                }
            }
                        
            
            // The manager is looked up for the filtered user, not the logged-in one. If no user
            // set is found, the manager name stays empty but the id is still passed to
            // SubmitTimesheet.
            string sManagerId = TimesheetAuto.GetTimesheetManagerId(sFilteredUser);
            UserSet ManagerSet = BaseDataSet.GetUserSet(sManagerId, false);
            string sManagerName = "";
            if (ManagerSet != null)
                sManagerName = ManagerSet.GetName();

            DateTime EffectiveStartDate = cysafen.Globals.GetFirstDayOfWeek(Program.GlobalVars.UserLogin.WeekStart, opts.TimesheetStartDate);
            DateTime EffectiveEndDate   = EffectiveStartDate.AddDays(7);
            string sTsWeek = EffectiveStartDate.ToShortDateString();
            // The range comes from the pay period when the options report one, and otherwise from
            // the options' own start and end dates. Both branches replace the week-based values
            // set just above.
            PayPeriodSet PayPeriod = opts.IsInPayPeriod();
            if (PayPeriod != null)
            {
                EffectiveStartDate    = PayPeriod.GetStartDate();
                EffectiveEndDate      = PayPeriod.GetEndDate();
            }
            else
            {
                EffectiveStartDate    = opts.TimesheetStartDate;
                EffectiveEndDate      = opts.TimesheetEndDate;
            }

            sTsWeek = $"{EffectiveStartDate.ToShortDateString()} - {EffectiveEndDate.ToShortDateString()}";

            // A start year before 1970 is treated as an unset date. The range falls back to
            // LastWeek for the user's week start plus seven days.
            if (EffectiveStartDate.Year < 1970)
            {
                EffectiveStartDate = cysafen.Globals.LastWeek(Program.GlobalVars.UserLogin.WeekStart);
                EffectiveEndDate = EffectiveStartDate.AddDays(7);
            }

            if (MessageBox.Show($"Timesheet: {sTsWeek}\n\nYou are about to submit this timesheet for approval. You will only need to do this once, after reviewing the time.\n\nAre you sure you want to continue?",
                                          "Submit Timesheet",
                                          MessageBoxButtons.YesNo
                                          ) == DialogResult.No)
                return;

            // These locals are passed by ref to GetStatus, and C# requires ref arguments to be
            // definitely assigned, hence the placeholder values.
            string          sTimesheetStatus = "";
            bool bEmployeeHasSubmittedTSForApproval = false;
            int nApprovedHours = 0, nBillableHours = 0;
            bool bCanModify = false;
            string sLastApprovedBy = "";
            string sLastApprovedUserId = "";
            string sLastApprovedDate = "";
            string sWeekSubmitted = "";
            string sWeekEnded = "";
            string sWeekComment = "";

            TimesheetSet TimesheetSet = new TimesheetSet(Program.GlobalVars);
            TimesheetSet.GetStatus(EffectiveStartDate,
                                                sFilteredUser,
                                                false,
                                                out sTimesheetStatus,
                                                ref bEmployeeHasSubmittedTSForApproval,
                                                ref nApprovedHours,
                                                ref nBillableHours,
                                                ref bCanModify,
                                                ref sLastApprovedBy,
                                                ref sLastApprovedUserId,
                                                ref sLastApprovedDate,
                                                ref sWeekSubmitted,
                                                ref sWeekEnded,
                                                ref sWeekComment);

            // if this is already approved ... do not submit
            if (bEmployeeHasSubmittedTSForApproval &&
                nApprovedHours > 0)
                return;

            // Whether the submission is locked comes from the filtered user's UF_SUBMIT_LOCK
            // feature. The note records the logged-in user's name, so a submission made by an
            // admin for someone else shows who made it.
            bool bLock = TimesheetAuto.HasFeature(sFilteredUser, Globals.UF_SUBMIT_LOCK, true);
            bool bOK = new TimesheetSet(Program.GlobalVars).SubmitTimesheet(
                                            EffectiveStartDate, 0, sFilteredUser, sFilteredUser, sManagerId, "",
                                            true, true,
                                            0, 0, bLock, $"Submitted by {sWhoAmI}");

            // Runs only for pay-period submissions, after SubmitTimesheet. It passes the period's
            // start twice and its end, so the stored dates span the whole pay period rather than
            // one week.
            if (PayPeriod != null)
            {
                TimesheetSet ts = new TimesheetSet(Program.GlobalVars);
                ts.ReplaceDates(sFilteredUser, EffectiveStartDate, default, EffectiveStartDate, EffectiveEndDate);
            }

            string sErr = "";
            // The email check runs whatever SubmitTimesheet returned. It uses the logged-in user's
            // login and the effective range.
            bool bSent = new EmailNotifications(Program.GlobalVars).CheckSendTimesheetHasBeenSubmittedEmail(Program.GlobalVars.UserLogin, EffectiveStartDate, EffectiveEndDate, out sErr);

            // The success toast depends only on the submit result. An email problem is shown on
            // its own, and only when nothing was sent and an error text came back.
            if (bOK)
                StToaster.ShowSuccess("",  $"Timesheet for '{sFilteredUserName}' was submitted for approval!");

            if (!bSent && !string.IsNullOrEmpty(sErr))
            {
                MessageBox.Show(sErr);
            }
        }

        /// <summary>
        /// The Timesheet-named and plain Go methods are pairs that call the same GoTimePeriod
        /// helpers, so either command name moves the active view identically.
        /// </summary>
        public void GoTimesheetNextWeek()
        {
            GoTimePeriodNextWeek();
        }

        public void GoTimesheetPreviousWeek()
        {
            GoTimePeriodPrevWeek();
        }

        public void GoTimesheetThisWeek()
        {
            GoTimePeriodThisWeek();
        }

        public void GoNextWeek()
        {
            GoTimePeriodNextWeek();
        }

        public void GoPreviousWeek()
        {
            GoTimePeriodPrevWeek();
        }

        public void GoThisWeek()
        {
            GoTimePeriodThisWeek();
        }

        /// <summary>
        /// One-week steps go through GoTimePeriodNextWeeks: +1 moves forward and -1 moves back.
        /// </summary>
        public void GoNextOneWeek()
        {
            GoTimePeriodNextWeeks(1);
        }

        public void GoPrevOneWeek()
        {
            GoTimePeriodNextWeeks(-1);
        }

        /// <summary>
        /// With no active dock content, the filter change lands on a new BaseDisplayOptions that
        /// nothing else holds; only the scheduled rebuild still happens. Every navigation command
        /// rebuilds with the same arguments, true and 250.
        /// </summary>
        public void GoTimePeriodNextWeek()
        {
            BaseDisplayOptions opts = new BaseDisplayOptions(Program.GlobalVars);
            if (ActiveDockContent != null)
                opts = ActiveDockContent.DisplayOptions;

            opts.SetFilterNextWeek();
            RebuildOnTimer(true, 250);
        }

        public void GoTimePeriodPrevWeek()
        {
            BaseDisplayOptions opts = new BaseDisplayOptions(Program.GlobalVars);
            if (ActiveDockContent != null)
                opts = ActiveDockContent.DisplayOptions;

            opts.SetFilterPrevWeek();
            RebuildOnTimer(true, 250);
        }

        public void GoTimePeriodThisWeek()
        {
            BaseDisplayOptions opts = new BaseDisplayOptions(Program.GlobalVars);
            if (ActiveDockContent != null)
                opts = ActiveDockContent.DisplayOptions;

            opts.SetFilterThisWeek();
            RebuildOnTimer(true, 250);
        }

        /// <summary>
        /// The sign of nWeeks sets the direction, as GoPrevOneWeek shows by passing -1.
        /// </summary>
        public void GoTimePeriodNextWeeks(int nWeeks)
        {
            BaseDisplayOptions opts = new BaseDisplayOptions(Program.GlobalVars);
            if (ActiveDockContent != null)
                opts = ActiveDockContent.DisplayOptions;

            opts.SetFilterNextWeeks  (nWeeks);
            RebuildOnTimer(true, 250);
        }

        /// <summary>
        /// Favorites are kept per app instance and per filter type. For example, "Projects" reads
        /// and writes the value "Favorites-Projects" under "FenmeNex\\Filter\\" plus sAppInstance.
        /// The dialog starts from the saved ids. Nothing happens without an active dock content, or
        /// when the dialog is not closed with OK.
        /// </summary>
        public void OpenFilterFavoritesDialog(string sFilterType)
        {
            if (GetActiveDockContent() == null)
                return;

            string sExtension = "FenmeNex\\Filter\\" + sAppInstance;
            string sFav = Globals.GetRegKey(sExtension, "Favorites-" + sFilterType);
            FormFilterFavorites form = new FormFilterFavorites();
            form.sFilterType = sFilterType;
            form.sRecordIds = sFav;
            if (form.ShowDialog() == DialogResult.OK)
            {
                // The edited ids are applied as a filter first and then saved, so the next call
                // opens the dialog with this selection.
                FilterItem("Favorites", "Favorites-" + sFilterType, form.sRecordIds);

                // save it
                Globals.SetRegKey(sExtension, "Favorites-" + sFilterType, form.sRecordIds);
            }

        }

        public void OpenProjectsFavoritesDialog()
        {
            OpenFilterFavoritesDialog("Projects");
        }

        public void OnFilterByDateRange(string sDateRange)
        {
            // The range text is passed as both the first and the third argument of FilterItem.
            FilterItem(sDateRange, "Date range", sDateRange);
        }

        private void ScheduledImportsRibbonButton_Click(object sender, EventArgs e)
        {
            ShowScheduledImports();
        }

        private void ScheduledExportsRibbonButton_Click(object sender, EventArgs e)
        {
            ShowScheduledExports();
        }

        /// <summary>
        /// Forwards to the other scheduled-reports handler, so both ribbon buttons behave the same.
        /// </summary>
        private void ScheduledReportsRibbonButton2_Click(object sender, EventArgs e)
        {
            ScheduledReportsRibbonButton_Click(sender, e);
        }

        private void ScheduledScriptsRibbonButton_Click(object sender, EventArgs e)
        {
            ShowScheduledScripts();
        }

        /// <summary>
        /// After the license check this only shows a toast naming the AI menus; no scheduling is
        /// done here.
        /// </summary>
        public void ShowAutoScheduleProjectTasks()
        {
            if (!CheckSufficientLicenses())
                return;

            StToaster.ShowInfo("Moved to AI!", "See Tools > AI Providers and View > Chat with AI");
        }

        /// <summary>
        /// Opens the type editor of one recordset property without the user clicking it in the
        /// grid. The method shows the Properties pane for the record, finds the matching descriptor
        /// and grid item, and runs the descriptor's UITypeEditor. It then writes the result back,
        /// saves, and rebuilds. Because the method is async void, the exceptions thrown below go to
        /// the WinForms synchronization context and cannot be caught by the caller.
        /// </summary>
        public async void TriggerPropertyGridEditor(object RecordsetObject,
                                                    string sDbTable,
                                                    string sDbRecordId,
                                                    string sPropertyName,
                                                    string sDbProperty)
        {
            if (!CheckSufficientLicenses())
                return;

            if (string.IsNullOrEmpty(sPropertyName))
                return;

            // A caller may pass an already loaded recordset; otherwise the record is loaded by its
            // id and table.
            BaseDataSet Recordset = RecordsetObject as BaseDataSet;
            if (Recordset == null)
                Recordset = new BaseDataSet(Program.GlobalVars).GetRecordSet(sDbRecordId, sDbTable, true);

            if (Recordset == null)
                return;

            ShowProperties();
            FormViewProperties?.DisplayProperties(Recordset);
            Thread.Sleep(250);

            // FormViewProperties is only used above if it is set. Each retry re-shows
            // the pane and re-displays the record before testing again.
            if (FormViewProperties == null)
            {

                // Retries once by showing the pane again. The toast is raised only if
                // FormViewProperties is still null after that.
                ShowProperties();
                FormViewProperties?.DisplayProperties(Recordset);

                if (FormViewProperties == null)
                {
                    StToaster.ShowInfo("",  "Choose View > Properties before using this function.");
                    return;
                }
            }

            PropertyGrid PropertyGrid = FormViewProperties.GetPropertyGrid();
            if (PropertyGrid == null)
            {
                ShowProperties();
                FormViewProperties.DisplayProperties(Recordset);

                PropertyGrid = FormViewProperties.GetPropertyGrid();
                if (PropertyGrid == null)
                {
                    StToaster.ShowInfo("",  "Choose View > Properties before using this function. (tried to open this twice)");
                    return;
                }
            }

            #region TURBLE
            List<RecordsetPropertyDescriptor> PropertyDescriptors = Recordset.GetPropertyDescriptors();
            if (PropertyDescriptors == null)
                throw new Exception("TriggerPropertyGridEditor failed for recordset properties");

            // The database column name is tried first, then the field name. Whichever matches
            // supplies the descriptor used for the editor and value below.
            RecordsetPropertyDescriptor PropertyDescriptor = PropertyDescriptors.Find(

                        RecordsetPropertyDescriptor.ByDbName(sDbProperty));

            if (PropertyDescriptor == null)
            {
                PropertyDescriptor = PropertyDescriptors.Find(

                            RecordsetPropertyDescriptor.ByFieldName(sPropertyName));
            }
                

            if (PropertyDescriptor == null)
                throw new Exception("TriggerPropertyGridEditor failed for property: " + sPropertyName);

            // https://www.codeproject.com/articles/25359/uitypeeditor-to-extend-a-windows-property-grid

            GridItem PropertyGridItem = null;

            // The search runs on a worker thread, but each lookup is marshaled to the grid's UI
            // thread with Invoke, because grid items belong to that thread. The 200 pause sits on
            // the worker between the two attempts, so the UI thread stays free to finish filling
            // the grid.
            await Task.Run(() => 
            {
                PropertyGrid.Invoke(new Action(() => { 
                                                        PropertyGridItem = Globals.FindPropertyGridItemByName(PropertyGrid, PropertyDescriptor.Name);
                                                        if (PropertyGridItem == null)
                                                            PropertyGridItem = Globals.FindPropertyGridItemByName(PropertyGrid, sDbProperty);
                                                      }

                                        ));
                // This return leaves only the lambda, skipping the second attempt when the first
                // found the item.
                if (PropertyGridItem != null)
                    return;

                Thread.Sleep(200);

                PropertyGrid.Invoke(new Action(() => {
                                                        PropertyGridItem = Globals.FindPropertyGridItemByName(PropertyGrid, PropertyDescriptor.Name);
                                                        if (PropertyGridItem == null)
                                                            PropertyGridItem = Globals.FindPropertyGridItemByName(PropertyGrid, sDbProperty);
                                                     }

                                    ));
            });

            if (PropertyGridItem == null)
            {
                StToaster.ShowWarning("", $"Choose View > Properties before using this function.\r\n\r\nUnable to find '{PropertyDescriptor.Name}' in property list");
                return;
            }
                

            // The editor comes from the descriptor, not from the grid item. A property without an
            // editor throws rather than falling back to in-place editing.
            UITypeEditor editor = PropertyDescriptor.GetEditor(typeof(UITypeEditor)) as UITypeEditor;
            if (editor == null)
                throw new Exception("TriggerPropertyGridEditor failed to get editor for property: " + sPropertyName);

            object oValue = PropertyDescriptor.GetValue(null);

            // The grid item is cast to IServiceProvider and given as the provider, so the editor
            // can obtain the services it uses to show its drop-down or dialog. The context
            // argument is null.
            object oValue2 = editor.EditValue(null, (IServiceProvider)PropertyGridItem, oValue);

            // The value is always stored under sDbProperty, even when the descriptor was found by
            // field name. Update saves the record before the views are rebuilt.
            Recordset.SetPropertyObjectValue(sDbProperty, oValue2);
            Recordset.Update();
            RebuildOnTimer(true, 250);
            #endregion
        }

        /// <summary>
        /// Starts a chat with no scope dialog, using scope kind "None". It returns the new window,
        /// or null when the model checks or the session creation fail.
        /// </summary>
        public FormAiChat OpenAiDataChat()
        {
            AiModelSet CachedModel = PrepareAiDataChat();
            if (CachedModel == null)
                return null;

            return StartAiDataChat(CachedModel, new AiScopeRequest
            {
                Kind = "None",
                EntryPoint = "desktop-chat"
            });
        }

        /// <summary>
        /// Collects the active pane's name, selected record and task ids, then lets the user choose
        /// a scope. bPreferTasks is false because the ids come from a general selection.
        /// </summary>
        public void OpenAiChatWithSelection()
        {
            string sPane;
            string sRecordId;
            List<string> TaskIds;
            GetActivePaneSelection(out sPane, out sRecordId, out TaskIds);
            OpenAiChatScopeDialog(sPane, sRecordId, TaskIds, bPreferTasks: false,
                                  sEntryPoint: "desktop-with-selection");
        }

        /// <summary>
        /// Shared path for all scoped entry points. The model is checked before the dialog, so the
        /// scope dialog never appears for an unusable model. A null result from Ask means the user
        /// gave no scope, and no chat starts.
        /// </summary>
        private void OpenAiChatScopeDialog(string sPane, string sRecordId,
                                           List<string> TaskIds, bool bPreferTasks, string sEntryPoint)
        {
            AiModelSet CachedModel = PrepareAiDataChat();
            if (CachedModel == null)
                return;

            AiScopeRequest Scope = FormAiChatScope.Ask(this, sPane, sRecordId, TaskIds,
                                                       true,
                                                       bPreferTasks, sEntryPoint);
            if (Scope == null)
                return;

            StartAiDataChat(CachedModel, Scope);
        }

        /// <summary>
        /// All three outputs start empty and non-null, so callers can test TaskIds.Count without a
        /// null check. Task ids come from a resource allocation view's record ids when it has any.
        /// Otherwise, for a recordset view holding ProjectTaskSet rows, they come from re-running
        /// that view's results SQL.
        /// </summary>
        private void GetActivePaneSelection(out string sPane, out string sRecordId,
                                            out List<string> TaskIds)
        {
            sPane = "";
            sRecordId = "";
            TaskIds = new List<string>();

            BaseDockContent dc = GetActiveDockContent();
            if (dc == null)
                return;

            sPane = dc.TabText ?? "";

            BaseDataSet Sel = dc.GetSelectedRecord();
            if (Sel != null && Sel.HasRecord())
                sRecordId = Sel.GetGUID() ?? "";

            FormResourceAllocationView ra = dc as FormResourceAllocationView;
            FormRecordsetDockContent rd = dc as FormRecordsetDockContent;

            if (ra != null && ra.RaData != null &&
                !string.IsNullOrEmpty(ra.RaData.sRecordIds))
            {
                TaskIds = Globals.StringToList(ra.RaData.sRecordIds, ',');
            }
            else if (rd != null && rd.Recordset is ProjectTaskSet &&
                     !string.IsNullOrEmpty(dc.sResultsSql))
            {
                TaskIds = GetTaskIdsFromSql(dc.sResultsSql);
            }
        }

        /// <summary>
        /// Runs the SQL again on a new ProjectTaskSet and returns every record id of the result.
        /// Each call queries again rather than reading rows already loaded.
        /// </summary>
        private List<string> GetTaskIdsFromSql(string sSql)
        {
            BaseDataSet Set = new ProjectTaskSet(Program.GlobalVars);
            Set.QuerySql(sSql);
            return Globals.StringToList(Set.GetAllRecordIdsAsString(), ',');
        }

        /// <summary>
        /// The checks run in this order: license, AI right and usable model (in
        /// ResolveAiModelForChat), then the MS Access back end, then the model's EF_DATABASE_ACCESS
        /// exclusion flag. The first failure shows its own message and returns null.
        /// </summary>
        private AiModelSet PrepareAiDataChat()
        {
            AiModelSet CachedModel = ResolveAiModelForChat();
            if (CachedModel == null)
                return null;

            if (Program.GlobalVars.bMsAccess)
            {
                MessageBox.Show(new AiToolsNotSupportedException().Message, "AI Chat");
                return null;
            }

            if (CachedModel.HasExclusionFlag(AiModelSet.EF_DATABASE_ACCESS))
            {
                MessageBox.Show("Database access is turned off for this AI model.", "AI Chat");
                return null;
            }

            return CachedModel;
        }

        private FormAiChat StartAiDataChat(AiModelSet CachedModel, AiScopeRequest Scope)
        {
            string sErr;
            // The session is bound to the model's GUID and the requested scope, with no
            // preselected project. A null session means creation failed, and sErr holds the reason
            // shown to the user.
            AiDataChatSession Session = AiDataChatSession.Create(
                Program.GlobalVars,
                CachedModel.GetGUID(),
                out sErr,
                sSelectedProjectId: null,
                ScopeRequest: Scope);

            if (Session == null)
            {
                MessageBox.Show(sErr, "AI Chat");
                return null;
            }

            /// Always a standalone window — never embedded in the app UI.
            FormAiChat Window = new FormAiChat();
            // The handlers are attached before Show so the window's first activation already
            // updates ActiveFormAiChat. The session is attached after the window is shown.
            Window.Activated += FormAiChat_Activated;
            Window.FormClosing += FormAiChat_FormClosing;
            Window.Show();
            Window.SetDataChat(Session);

            ActiveFormAiChat = Window;
            return Window;
        }

        /// <summary>
        /// The model is taken from a selected AiModelSet record in the active view when there is
        /// one. Otherwise it is the logged-in user's own model. Either way it must pass
        /// CanCreateAiClient before it is returned.
        /// </summary>
        private AiModelSet ResolveAiModelForChat()
        {
            if (!CheckSufficientLicenses())
                return null;

            UserSet WhoAmI = new UserSet(Program.GlobalVars);
            if (!WhoAmI.LoggedInUserHasRight(Program.GlobalVars.UserLogin, UserSet.UR_AI_ACCESS))
            {
                StToaster.ShowWarning("",  "Your user rights do not allow access to AI chat.\r\n\r\nCheck with your administrator.");
                return null;
            }

            AiModelSet CachedModel = GetSelectedRecord(typeof(AiModelSet)) as AiModelSet;
            if (CachedModel == null)
            {
                UserSet My = new BaseDataSet(Program.GlobalVars).GetUserSet(Program.GlobalVars.UserLogin.sUserId, true);
                if (My != null)
                    CachedModel = My.GetAiModelSet(true);
            }

            if (CachedModel == null)
            {
                StToaster.ShowInfo("",  "Select an AI Model and try again");
                return null;
            }

            string sErr;
            if (!CachedModel.CanCreateAiClient(out sErr))
            {
                MessageBox.Show(sErr, "AI Chat");
                return null;
            }

            return CachedModel;
        }

        /// <summary>
        /// Keeps ActiveFormAiChat on the chat window activated most recently when several are open.
        /// </summary>
        private void FormAiChat_Activated(object sender, EventArgs e)
        {
            FormAiChat Win = sender as FormAiChat;
            if (Win != null)
                ActiveFormAiChat = Win;
        }

        /// <summary>
        /// A closing form is still listed in Application.OpenForms during FormClosing, so it is
        /// skipped explicitly. The first other chat window in that list becomes active. With none
        /// left, ActiveFormAiChat becomes null.
        /// </summary>
        private void FormAiChat_FormClosing(object sender, FormClosingEventArgs e)
        {
            FormAiChat Closing = sender as FormAiChat;
            FormAiChat Other = null;

            foreach (Form Open in Application.OpenForms)
            {
                FormAiChat Candidate = Open as FormAiChat;
                if (Candidate != null && Candidate != Closing)
                {
                    Other = Candidate;
                    break;
                }
            }

            ActiveFormAiChat = Other;
            if (Other != null)
                Other.Activate();
        }
        #region Scope open functions
        /// <summary>
        /// Works only when the active dock content is a resource allocation view with loaded data.
        /// Its record ids are sent as tasks with no selected record, and an empty id list stops
        /// with a message instead of opening the dialog.
        /// </summary>
        public void ResourceAllocationOpenAiChat()
        {
            FormResourceAllocationView ValidDock = ActiveDockContent as FormResourceAllocationView;
            if (ValidDock == null)
                return;

            radata.RaData RaData = ValidDock.RaData;
            if (RaData == null)
                return;

            if (string.IsNullOrEmpty(RaData.sRecordIds))
            {
                MessageBox.Show("Hmm, it doesn't look like there are any items to send to AI.\r\n\r\nTry filtering the page by future dates or project.", "Chat With AI");
                return;
            }

            OpenAiChatScopeDialog(ValidDock.TabText ?? "", "",
                                  Globals.StringToList(RaData.sRecordIds, ','), bPreferTasks: true,
                                  sEntryPoint: "desktop-menu-resource-allocation");
        }

        public void OpenAiModelChatFromRecordset(BaseDataSet Recordset, string sDbTable, string sDbRecordId)
        {
            BaseDockContent dc = GetActiveDockContent();
            // Sends the given record id with the active tab's name, or an empty name when no tab
            // is active. No task ids are passed.
            OpenAiChatScopeDialog(dc != null ? dc.TabText ?? "" : "", sDbRecordId,
                                  null, bPreferTasks: false,
                                  sEntryPoint: "desktop-menu-project");
        }

        /// <summary>
        /// Task ids are chosen in order: the explicit comma list, then the active pane's selection,
        /// then the ids from re-running the active view's results SQL. If all three give nothing,
        /// the user sees a message and no dialog opens.
        /// </summary>
        public void OpenAiModelChatFromRecordIds(string sRecordIds)
        {
            string sPane;
            string sRecordId;
            List<string> TaskIds;
            GetActivePaneSelection(out sPane, out sRecordId, out TaskIds);

            if (!string.IsNullOrEmpty(sRecordIds))
                TaskIds = Globals.StringToList(sRecordIds, ',');
            else if (TaskIds.Count == 0)
                TaskIds = GetTaskIdsFromSql(GetSqlResultsFromActiveDockContent());

            if (TaskIds == null || TaskIds.Count == 0)
            {
                MessageBox.Show("Hmm, it doesn't look like there are any items to send to AI.\r\n\r\nTry filtering the page by future dates or project.", "Chat With AI");
                return;
            }

            OpenAiChatScopeDialog(sPane, sRecordId, TaskIds, bPreferTasks: true,
                                  sEntryPoint: "desktop-menu-records");
        }
        #endregion

        /// <summary>
        /// Returns true as soon as any tab's content description differs, ignoring case, from the
        /// TIMESHEET content type name. It returns false when there are no tabs or every tab is a
        /// timesheet.
        /// </summary>
        private bool HasSavableDockLayoutTabs()
        {
            string sWip = cysafen.BaseDataSet.CONTENTTYPE.TIMESHEET.ToString();

            foreach (BaseDockContent DockContent in GetDocumentTabsInVisualOrder())
            {
                if (DockContent == null)
                    continue;

                string sType = DockContent.sContentDescription ?? "";
                if (!string.Equals(sType, sWip, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Builds one tab object by hand. Every string goes through JsonEscape. The filter and
        /// settings JSON are embedded as escaped strings rather than nested objects, and become
        /// null when empty or when reading them throws. A failure in the display options therefore
        /// still yields a saved tab. ValueString is always empty.
        /// </summary>
        private string BuildTabEntryJson(BaseDockContent DockContent)
        {
            string sType = DockContent.sContentDescription ?? "";
            string sHeader = DockContent.TabText ?? "";

            string sFilterJson = "";
            string sSettingsJson = "";
            if (DockContent.DisplayOptions != null)
            {
                try { sFilterJson = DockContent.DisplayOptions.GetFilterJsonString() ?? ""; } catch (Exception) { }
                try { sSettingsJson = DockContent.DisplayOptions.GetPropertiesJsonString() ?? ""; } catch (Exception) { }
            }

            string sCol;
            Dictionary<string, string> widths;
            // Column order and widths are read back from the registry for this content type, not
            // from the live grid. A layout saved before the view wrote its columns is empty.
            ReadColumnLayoutFromReg(sType, out sCol, out widths);

            StringBuilder b = new StringBuilder();
            b.Append("{\r\n");
            b.Append("      \"STCONTENTTYPE\":\"" + JsonEscape(sType) + "\",\r\n");
            b.Append("      \"header\":\"" + JsonEscape(sHeader) + "\",\r\n");
            b.Append("      \"ValueString\":\"\",\r\n");
            b.Append("      \"FilterJsonString\":" + (string.IsNullOrEmpty(sFilterJson) ? "null" : "\"" + JsonEscape(sFilterJson) + "\"") + ",\r\n");
            b.Append("      \"SettingsJsonString\":" + (string.IsNullOrEmpty(sSettingsJson) ? "null" : "\"" + JsonEscape(sSettingsJson) + "\"") + ",\r\n");
            b.Append("      \"ColumnLayoutString\":\"" + JsonEscape(sCol) + "\",\r\n");
            // For example, one column named Name with width 120 gives "ColumnWidths":
            // {"Name":"120"}. No columns give {}.
            b.Append("      \"ColumnWidths\": {" +
                     string.Join(",", widths.Select(kv => "\"" + JsonEscape(kv.Key) + "\":\"" + JsonEscape(kv.Value) + "\"").ToArray()) + "}\r\n");
            b.Append("    }");

            return b.ToString();
        }

        /// <summary>
        /// Serializes every document tab in pane order and records which one is active.
        /// </summary>
        private string BuildCurrentDockLayoutSnapshotJson()
        {
            List<BaseDockContent> Order = GetDocumentTabsInVisualOrder();
            int selIdx = -1;
            StringBuilder tabs = new StringBuilder();
            int emitIdx = 0;
            for (int i = 0; i < Order.Count; i++)
            {
                BaseDockContent dc = Order[i];
                if (dc == null)
                    continue;

                // selIdx counts only emitted tabs, so it indexes the Tabs array. For example, with
                // order [A, null, B] and B active, selIdx is 1. It stays -1 when the active
                // document is not among them.
                if (dc == dockPanel.ActiveDocument)
                    selIdx = emitIdx;

                if (tabs.Length > 0)
                    tabs.Append(",");
                tabs.Append(BuildTabEntryJson(dc));
                emitIdx++;
            }

            StringBuilder b = new StringBuilder();
            b.Append("{\r\n");
            b.Append("  \"Tabs\":[" + tabs.ToString() + "],\r\n");
            b.Append("  \"SelectedTabIndex\":" + selIdx + "\r\n");
            b.Append("}");
            return b.ToString();
        }

        /// <summary>
        /// Same shape as the full snapshot, but with one tab that is also the selected one.
        /// </summary>
        private string BuildSingleTabDockLayoutSnapshotJson(BaseDockContent DockContent)
        {
            StringBuilder b = new StringBuilder();
            b.Append("{\r\n");
            b.Append("  \"Tabs\":[" + BuildTabEntryJson(DockContent) + "],\r\n");
            b.Append("  \"SelectedTabIndex\":0\r\n");
            b.Append("}");
            return b.ToString();
        }

        /// <summary>
        /// Recreates one tab from a parsed snapshot entry and returns it, or null when it cannot.
        /// The steps are: check the type, write the column layout and filter to the registry, open
        /// the view, set its header, apply the filter and settings, then rebuild.
        /// </summary>
        private BaseDockContent RestoreTabEntry(Dictionary<string, object> Tab)
        {
            string sType = GetJsonString(Tab, "STCONTENTTYPE");
            if (string.IsNullOrEmpty(sType))
                return null;

            // Resource allocation and "Work In Progress" tabs are opened by direct calls. Every
            // other type must have a show method in DockLayoutShowMethodsByContentType, or the
            // entry is skipped.
            bool bRa = string.Equals(sType, BaseDataSet.CONTENTTYPE.RAVIEW.ToString(), StringComparison.OrdinalIgnoreCase);
            bool bWip = string.Equals(sType, "Work In Progress", StringComparison.OrdinalIgnoreCase);

            string sMethod = null;
            if (!bRa && !bWip && !DockLayoutShowMethodsByContentType.TryGetValue(sType, out sMethod))
                return null;

            string sColLayout = GetJsonString(Tab, "ColumnLayoutString");
            Dictionary<string, string> widths = new Dictionary<string, string>();
            object wobj;
            if (Tab.TryGetValue("ColumnWidths", out wobj))
            {
                var wd = wobj as Dictionary<string, object>;
                if (wd != null)
                {
                    // A width that is not a string becomes null through the "as" cast and is later
                    // skipped by WriteColumnLayoutToReg.
                    foreach (var kv in wd)
                        widths[kv.Key] = kv.Value as string;
                }
            }
            // The layout and filter go to the registry before the view is created, so they are in
            // place when the view opens.
            if (!string.IsNullOrEmpty(sColLayout))
                WriteColumnLayoutToReg(sType, sColLayout, widths);

            WriteFilterJsonToReg(sType, GetJsonString(Tab, "FilterJsonString"));

            BaseDockContent DockContent;
            if (bRa)
            {
                if (!CheckSufficientLicenses())
                    return null;

                DockContent = AddResourceAllocationViewToDock(radata.RaData.VIEWTYPE.TASKGRID);
            }
            else if (bWip)
            {
                if (!CheckSufficientLicenses())
                    return null;

                DockContent = AddWipGridViewToDock(wipdata.WipData.WIP_GROUP.WIP_GROUP_PROJ);
            }
            else
            {
                // The show method is invoked by name with no arguments. The new view is then
                // looked up by its content description, which gives null when none matches.
                Globals.InvokeMethod(this, sMethod, null);
                DockContent = FindDockContentByDescription(sType);
            }

            if (DockContent == null)
                return null;

            string sHeader = GetJsonString(Tab, "header");
            if (!string.IsNullOrEmpty(sHeader))
            {
                DockContent.TabText = sHeader;
                DockContent.Text = sHeader;
            }

            if (DockContent.DisplayOptions != null)
            {
                string sFilterJson = GetJsonString(Tab, "FilterJsonString");
                string sSettingsJson = GetJsonString(Tab, "SettingsJsonString");
                // Each JSON part is applied on its own, and a failure in one is ignored. A bad
                // filter still lets the settings and the rebuild go ahead.
                try
                {
                    if (!string.IsNullOrEmpty(sFilterJson))
                        DockContent.DisplayOptions.BuildFilterFromJsonString(sFilterJson);
                }
                catch (Exception) { }
                try
                {
                    if (!string.IsNullOrEmpty(sSettingsJson))
                        DockContent.DisplayOptions.BuildPropertiesFromJsonString(sSettingsJson);
                }
                catch (Exception) { }
            }

            DockContent.Rebuild(true);
            return DockContent;
        }

        /// <summary>
        /// Backslashes are doubled first, so the backslashes added for quotes and control
        /// characters are not doubled again. For example, a"b\ becomes a\"b\\. Null and empty input
        /// both give "".
        /// </summary>
        private static string JsonEscape(string s)
        {
            if (string.IsNullOrEmpty(s))
                return "";

            return s.Replace("\\", "\\\\")
                    .Replace("\"", "\\\"")
                    .Replace("\r", "\\r")
                    .Replace("\n", "\\n")
                    .Replace("\t", "\\t");
        }

        /// <summary>
        /// Reads slots COL_001, WID_001, COL_002 and so on, for at most 1000 slots, and stops at
        /// the first empty column name. A width is kept only when non-empty and is keyed by column
        /// name, so a repeated name keeps its last width. For example, COL_001=Name, WID_001=120
        /// and an empty COL_002 give "Name" and {Name:120}.
        /// </summary>
        private void ReadColumnLayoutFromReg(string sContentDescription, out string sColumnLayoutString, out Dictionary<string, string> ColumnWidths)
        {
            ColumnWidths = new Dictionary<string, string>();
            List<string> cols = new List<string>();

            string sSubPath = "FenmeNex\\Columns\\" + sContentDescription + "\\" + sAppInstance;
            for (int i = 0; i < 1000; i++)
            {
                string h = Globals.GetRegKey(sSubPath, "COL_" + (i + 1).ToString("D3"));
                string w = Globals.GetRegKey(sSubPath, "WID_" + (i + 1).ToString("D3"));
                if (string.IsNullOrEmpty(h))
                    break;
                cols.Add(h);
                if (!string.IsNullOrEmpty(w))
                    ColumnWidths[h] = w;
            }

            sColumnLayoutString = string.Join(",", cols);
        }

        /// <summary>
        /// The JSON is parsed into a temporary BaseDisplayOptions and stored as its persist string
        /// under the sub path "1" for this content type and app instance. Empty JSON leaves the
        /// stored filter as it was.
        /// </summary>
        private void WriteFilterJsonToReg(string sContentDescription, string sFilterJson)
        {
            if (string.IsNullOrEmpty(sFilterJson))
                return;

            BaseDisplayOptions opts = new BaseDisplayOptions(Program.GlobalVars);
            opts.BuildFilterFromJsonString(sFilterJson);
            string sPersist = opts.GetFilterPersistString();

            string sSubPath = "1";
            Globals.SetRegKey("FenmeNex\\Filter\\" + sContentDescription + "\\" + sSubPath + "\\" + sAppInstance,
                "Filter", sPersist);
        }

        private void WriteColumnLayoutToReg(string sContentDescription, string sColumnLayoutString, Dictionary<string, string> ColumnWidths)
        {
            if (string.IsNullOrEmpty(sColumnLayoutString))
                return;

            string sSubPath = "FenmeNex\\Columns\\" + sContentDescription + "\\" + sAppInstance;
            // For example, "Name,Hours" writes COL_001=Name and COL_002=Hours, then clears
            // COL_003. WID_ slots are written only for names with a non-empty width, and older
            // WID_ values are left as they are.
            string[] cols = sColumnLayoutString.Split(',');
            // Empty names are skipped but still use up their slot number. A skipped slot leaves a
            // gap, and the reader stops at that gap. The slot after the new list is cleared, so
            // stale COL_ keys beyond it are not read back.
            for (int i = 0; i < cols.Length; i++)
            {
                string h = cols[i];
                if (string.IsNullOrEmpty(h))
                    continue;
                Globals.SetRegKey(sSubPath, "COL_" + (i + 1).ToString("D3"), h);

                string w;
                if (ColumnWidths != null && ColumnWidths.TryGetValue(h, out w) && !string.IsNullOrEmpty(w))
                    Globals.SetRegKey(sSubPath, "WID_" + (i + 1).ToString("D3"), w);
            }
            Globals.SetRegKey(sSubPath, "COL_" + (cols.Length + 1).ToString("D3"), "");
        }

        /// <summary>
        /// Lists tabs grouped by pane. Panes are visited in the order their first document appears
        /// in DocumentsToArray, and each pane's contents are taken in the pane's own order. The
        /// pane list stops a pane holding several documents from being listed twice. Entries that
        /// are not BaseDockContent are dropped.
        /// </summary>
        private List<BaseDockContent> GetDocumentTabsInVisualOrder()
        {
            List<BaseDockContent> docs = new List<BaseDockContent>();
            List<DockPane> panes = new List<DockPane>();
            IDockContent[] arr = dockPanel.DocumentsToArray();
            foreach (IDockContent id in arr)
            {
                BaseDockContent dc = id as BaseDockContent;
                if (dc == null || dc.DockHandler == null)
                    continue;
                DockPane pane = dc.DockHandler.Pane;
                if (pane == null || panes.Contains(pane))
                    continue;
                panes.Add(pane);
                foreach (IDockContent paneCont in pane.Contents)
                {
                    BaseDockContent child = paneCont as BaseDockContent;
                    if (child == null)
                        continue;
                    docs.Add(child);
                }
            }

            return docs;
        }
    }
}
