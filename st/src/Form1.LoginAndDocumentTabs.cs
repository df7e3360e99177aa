/*
 * Resolves which user is logged in at startup and runs the main form's document-tab area.
 * CheckOpenUserLoginForm reads saved credentials from the registry into
 * Program.GlobalVars.UserLogin and checks them with UserSet.CheckUserLogin. When they fail, it
 * adopts the only user, shows the login form, or creates a user from the Windows account,
 * depending on how many active non-workgroup users exist; changed logins go through a
 * save-then-load round trip to the registry. On the dock side, panel events feed
 * CheckSetNewActiveDockContent, which tracks ActiveDockContent and refreshes the open tool
 * windows. Closed documents are serialized onto ClosedDocumentTabsStack so they can be reopened,
 * and each document tab strip gets one "+" button, kept in DocumentTabStripButtons, that opens a
 * menu of home icons invoked by method name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using cysafen;
using cal;
using rptdata;
using radata;
using bcdata;
using wipdata;
using WeifenLuo.WinFormsUI.Docking;

namespace st
{
	public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Check if login form needs to be opened for login.
        /// </summary>
        private void CheckOpenUserLoginForm()
        {
            // Loads the saved username and password first. If nothing is stored the current
            // UserLogin is left as is, and if CheckUserLogin rejects the stored values the fields
            // are cleared, so IsUserLoginValid below fails and the fallback branches run.
            LoadUserLoginFromReg();

            Program.CheckDisplayTroubleshootingMsg("Check open user login form\r\n\r\n" + Program.GlobalVars.UserLogin.sUsername);
            
            if (IsUserLoginValid())
            {
                // A valid saved login is looked up again to read its rights. If GetUserSet returns
                // null, no form opens and the method still returns below.
                UserSet US = new BaseDataSet(Program.GlobalVars).GetUserSet(Program.GlobalVars.UserLogin.sUserId, true);
                if (US != null)
                {
                    // Is startup with login form.
                    bool bStartupLogin = Globals.GetRegKeyAsBool("FenmeNex\\Prefs", "Login");

                    // Check if form needs to be opened for entering password.
                    bool bNeedLoginPassword = !US.HasRight(UserSet.UR_AUTO_LOGIN);

                    // Open login form if startup with login form or if password is needed.
                    bool bOpenLoginForm = (bStartupLogin || bNeedLoginPassword);

                    // The form appears when the "Login" startup preference is set or the user
                    // lacks UR_AUTO_LOGIN. An auto-login user with the preference off skips the
                    // form entirely.
                    if (bOpenLoginForm)
                    {
                        OpenUserLoginForm();
                    }
                }
                // Returning here keeps a valid saved login from ever reaching the fallback
                // branches, whether or not the form was opened.
                return;
            }

            // Reached only after the check above failed. The check runs again, and if it now
            // passes, control drops past every branch to the final prompt at the end of the
            // method.
            if (!IsUserLoginValid())
            {
                // No user saved in registry
                // Try to use global user

                Program.CheckDisplayTroubleshootingMsg("Invalid login credentials\r\n\r\n" + Program.GlobalVars.UserLogin.sUsername);

                UserSet US = new UserSet(Program.GlobalVars);

                // The count chooses the fallback: exactly one user is adopted without asking,
                // several users need the login form, and zero creates a new user. A negative count
                // matches no branch and falls through to the final prompt.
                int nUsers = US.QueryActiveNonWorkgroupUsers();

                if (nUsers == 1)
                {
                    // The single existing user is taken over as an admin login together with its
                    // email.
                    Program.GlobalVars.UserLogin.sUsername = US.GetName();
                    Program.GlobalVars.UserLogin.sUserId = US.GetGUID();
                    Program.GlobalVars.UserLogin.bAdmin = true;
                    Program.GlobalVars.UserLogin.sEmail = US.GetValue("Email");
                    string sWkgpBitmask = US.GetValue("WkgpBitmask");
                    String sMasterWkgpBitmask = "";
                    // The stored value is decrypted into plain text and kept in sPassword, because
                    // SaveUserLoginToReg encrypts sPassword again before writing it.
                    Globals.DecryptText(ref sWkgpBitmask, ref sMasterWkgpBitmask);
                    Program.GlobalVars.UserLogin.sPassword = sMasterWkgpBitmask;

                    Program.CheckDisplayTroubleshootingMsg("Single user login\r\n\r\n" + Program.GlobalVars.UserLogin.sUsername);

                    // Save user to reg
                    SaveUserLoginToReg();
                    // Load from reg
                    LoadUserLoginFromReg();
                    // Saving only happens for a login that validates, and the reload runs
                    // CheckUserLogin again. If the round trip still does not give a valid login,
                    // the form is shown and its result goes through the same save and reload.
                    if (!IsUserLoginValid())
                    {
                        Program.CheckDisplayTroubleshootingMsg("Open user login\r\n\r\n" + Program.GlobalVars.UserLogin.sUsername);
                        OpenUserLoginForm();
                        SaveUserLoginToReg();
                        LoadUserLoginFromReg();
                    }
                    return;
                }
                else if (nUsers > 1)
                {
                    // With several candidates no user can be picked automatically, so only the
                    // form is shown; unlike the other branches nothing is saved or reloaded here.
                    OpenUserLoginForm();
                    return;
                }
                else if (nUsers == 0)
                {
                    // Create new user and workgroup

                    UserSet NewUS = new UserSet(Program.GlobalVars);
                    // The Windows account name is used as the new username, with "Admin" when it
                    // is null or empty.
                    string sNewUsername = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                    if (string.IsNullOrEmpty(sNewUsername))
                    {
                        sNewUsername = "Admin";
                    }
                    // A name such as "DOMAIN\name" splits into two parts and index 1, "name", is
                    // kept. A name with no backslash gives one part and stays unchanged. A name
                    // with more backslashes keeps only the second segment.
                    string[] aNewUsername = sNewUsername.Split(new char[] { '\\' });
                    if (aNewUsername != null && aNewUsername.Length > 1)
                    {
                        sNewUsername = aNewUsername[1]; // Strip domain off of win login name
                    }

                    Program.CheckDisplayTroubleshootingMsg("Try to create new user\r\n\r\n" + sNewUsername);

                    // If creation fails the returned id is null or empty, but the name is still
                    // stored below; the validation after the registry round trip then decides
                    // whether the form opens.
                    string sUserId = NewUS.CreateNewUserWithWorkgroup(sNewUsername);
                    if (string.IsNullOrEmpty(sUserId))
                    {
                        Program.CheckDisplayTroubleshootingMsg("Could not create new user\r\n\r\n" + sNewUsername);
                    }
                    Program.GlobalVars.UserLogin.sUsername = sNewUsername;
                    Program.GlobalVars.UserLogin.sUserId = sUserId;
                    // The new user starts with an empty password.
                    Program.GlobalVars.UserLogin.sPassword = "";
                    Program.GlobalVars.UserLogin.bAdmin = true;

                    Program.CheckDisplayTroubleshootingMsg("Try using this user\r\n\r\n" + Program.GlobalVars.UserLogin.sUsername);

                    // Save user to reg
                    SaveUserLoginToReg();
                    // Load from reg
                    LoadUserLoginFromReg();

                    if (!IsUserLoginValid())
                    {
                        Program.CheckDisplayTroubleshootingMsg("Ask for user login\r\n\r\n" + Program.GlobalVars.UserLogin.sUsername);
                        OpenUserLoginForm();
                        SaveUserLoginToReg();
                        LoadUserLoginFromReg();
                    }
                    return;
                }
            }

            // Reached only when no user-count branch returned, for example with a negative count.
            Program.CheckDisplayTroubleshootingMsg("Login attempts failed\r\n\r\n" + Program.GlobalVars.UserLogin.sUsername);
            // If user information was not saved in the registry, prompt for username, email, and password
            OpenUserLoginForm();
            SaveUserLoginToReg();
            LoadUserLoginFromReg();
        }

        /// <summary>
        /// A null login or an empty username fails without a database call. Otherwise UserLogin is
        /// passed by reference to CheckUserLogin, so that call can change its fields; the data file
        /// path it returns is ignored.
        /// </summary>
        public bool IsUserLoginValid()
        {
            if (Program.GlobalVars.UserLogin == null)
                return false;
            if (string.IsNullOrEmpty(Program.GlobalVars.UserLogin.sUsername))
                return false;

            UserSet US = new UserSet(Program.GlobalVars);
            string sDataFilePath = "";

            return US.CheckUserLogin(ref Program.GlobalVars.UserLogin, out sDataFilePath);
        }
        /// <summary>
        /// Only a login that passes validation is written, so a failed login never overwrites the
        /// stored credentials.
        /// </summary>
        public void SaveUserLoginToReg()
        {
            if (!IsUserLoginValid())
                return;

            // sPassword is encrypted with EncryptText mode 0, and LoadUserLoginFromReg reverses it
            // with DecryptText.
            string sEncryptedPassword = cysafen.Globals.EncryptText(0, Program.GlobalVars.UserLogin.sPassword);

            // The registry key includes this.sAppInstance, so each application instance keeps its
            // own saved login.
            Globals.SetRegKey("FenmeNex\\Logon\\" + this.sAppInstance, "Username", Program.GlobalVars.UserLogin.sUsername);
            Globals.SetRegKey("FenmeNex\\Logon\\" + this.sAppInstance, "WkgpBitmask", sEncryptedPassword);
        }

        /// <summary>
        /// A stored login is copied into UserLogin and then checked. A rejected login, or any
        /// exception, clears id, username, password and email, so IsUserLoginValid fails afterward
        /// and callers prompt.
        /// </summary>
        public void LoadUserLoginFromReg()
        {
            try
            {
                Program.CheckDisplayTroubleshootingMsg("Form1.LoadUserLoginFromReg 1");
                String username = Globals.GetRegKey("FenmeNex\\Logon\\" + this.sAppInstance, "Username");
                String encryptedPassword = Globals.GetRegKey("FenmeNex\\Logon\\" + this.sAppInstance, "WkgpBitmask");
                string sPassword = "";
                // Decryption runs before the username test, so a failure there also lands in the
                // catch and clears the login.
                Globals.DecryptText(ref encryptedPassword, ref sPassword);

                Program.CheckDisplayTroubleshootingMsg("Form1.LoadUserLoginFromReg Username: " + username);

                // An empty stored username leaves the current UserLogin untouched and skips the
                // database check.
                if (!String.IsNullOrEmpty(username))
                {
                    
                    Program.GlobalVars.UserLogin.sUsername = username;
                    Program.GlobalVars.UserLogin.sPassword = sPassword;

                    Program.CheckDisplayTroubleshootingMsg("Form1.LoadUserLoginFromReg UserSet.CheckUserLogin: " + Program.GlobalVars.UserLogin.sUsername);

                    UserSet US = new UserSet(Program.GlobalVars);
                    string sDataFilePath = "";
                    bool bResults = US.CheckUserLogin(ref Program.GlobalVars.UserLogin, out sDataFilePath);

                    // On rejection only the four login fields are reset; the other fields of
                    // UserLogin keep whatever CheckUserLogin left in them.
                    if (!bResults)
                    {
                        Program.GlobalVars.UserLogin.sUserId = "";
                        Program.GlobalVars.UserLogin.sUsername = "";
                        Program.GlobalVars.UserLogin.sPassword = "";
                        Program.GlobalVars.UserLogin.sEmail = "";
                    }

                    Program.CheckDisplayTroubleshootingMsg("Form1.LoadUserLoginFromReg UserSet.CheckUserLogin Results: " + bResults.ToString());
                }
            }
            catch (Exception e)
            {
                Program.CheckDisplayTroubleshootingMsg("Form1.LoadUserLoginFromReg Error: " + e.Message);

                String msg = e.Message;
                // In the event something goes wrong initiate user information to empty string so a prompt will be opened
                Program.GlobalVars.UserLogin.sUserId = "";
                Program.GlobalVars.UserLogin.sUsername = "";
                Program.GlobalVars.UserLogin.sPassword = "";
                Program.GlobalVars.UserLogin.sEmail = "";
            }
        }


        // ==============================================================================
        // == Filter ====================================================================
        // ==============================================================================

        public List<TreeListItem> GetFilterTreeItems(int nShowActive)
        {
            // Filter items come from the first source that has any: the active recordset document,
            // then the active dock content's own list, then the task list.
            List<TreeListItem> WorkingItems = new List<TreeListItem>();

            FormRecordsetDockContent f = ActiveDockContent as FormRecordsetDockContent;
            if (f != null && f.Recordset != null)
            {
                WorkingItems = f.Recordset.BuildFilterTreeList(nShowActive);
            }
            else if (ActiveDockContent != null)
            {
                WorkingItems = ActiveDockContent.GetFilterTreeItems(nShowActive);
            }

            // A null or empty list from the active content also falls back to the task list, so
            // the filter tree always has something to build from.
            if (WorkingItems == null || WorkingItems.Count == 0)
            {
                WorkingItems = new TaskSet(Program.GlobalVars).BuildFilterTreeList(nShowActive);
            }

            return WorkingItems;
        }

        public void FilterItem(string sName, string sType, string sFilter)
        {
            // A missing type or filter value does nothing.
            if (String.IsNullOrEmpty(sType))
                return;
            if (String.IsNullOrEmpty(sFilter))
                return;

            IDockContent ActiveDockContentTemp = dockPanel.ActiveContent;

            // The filter goes to whichever content GetActiveDockContent resolves; with none found,
            // nothing is filtered.
            BaseDockContent c = this.GetActiveDockContent();

            if (c != null)
            {
                c.FilterItem(sName, sType, sFilter);
            }
        }


        // ==============================================================================
        // == Active dock content functions =============================================
        // ==============================================================================

        public BaseDockContent GetActiveDockContent()
        {
            // Lookup order: the tracked ActiveDockContent, then the application's active form if
            // it is a BaseDockContent, then the dock panel's active document. Null is returned
            // when none matches.
            if (ActiveDockContent != null)
                return ActiveDockContent;

            BaseDockContent ActiveForm = Form.ActiveForm as BaseDockContent;
            if (ActiveForm != null)
                return ActiveForm;

            if (dockPanel.ActiveDocument != null && dockPanel.ActiveDocument is BaseDockContent)
            {
                return (BaseDockContent)dockPanel.ActiveDocument;
            }

            return null;
        }

        public String GetSqlResultsFromActiveDockContent()
        {
            BaseDockContent ActiveContent = this.GetActiveDockContent();
            if (ActiveContent != null)
            {
                // The SQL string comes from the resolved content's sResultsSql; without active
                // content an empty string is returned rather than null.
                return ActiveContent.sResultsSql;
            }
            return "";
        }

        /// <summary>
        /// Document activation and pane activation both go through CheckSetNewActiveDockContent.
        /// Because it ignores content that is already active, a change reported by both events is
        /// handled only once.
        /// </summary>
        private void dockPanel_ActiveDocumentChanged(object sender, EventArgs e)
        {
            if (dockPanel.ActiveDocument != null && dockPanel.ActiveDocument is BaseDockContent)
            {
                BaseDockContent bdc = dockPanel.ActiveDocument as BaseDockContent;
                this.CheckSetNewActiveDockContent(bdc);
            }
        }

        private void dockPanel_ActivePaneChanged(object sender, EventArgs e)
        {
            if (dockPanel.ActivePane != null && dockPanel.ActivePane.ActiveContent != null && dockPanel.ActivePane.ActiveContent is BaseDockContent)
            {
                BaseDockContent bdc = dockPanel.ActivePane.ActiveContent as BaseDockContent;
                this.CheckSetNewActiveDockContent(bdc);
            }
        }

        /// <summary>
        /// The five tool windows are only forgotten, so later code can create them again; they
        /// never go onto the closed-tab stack. Every other removed content is serialized for
        /// reopening.
        /// </summary>
        private void DockPanel_ContentRemoved(object sender, DockContentEventArgs e)
        {
            if (e.Content == FormViewProperties)
            {
                FormViewProperties = null;
                return;
            }

            if (e.Content == FormViewSettings)
            {
                FormViewSettings = null;
                return;
            }

            if (e.Content == FormViewNotes)
            {
                FormViewNotes = null;
                return;
            }

            if (e.Content == FormViewFilter)
            {
                FormViewFilter = null;
                return;
            }

            if (e.Content == FormReportDesignTools)
            {
                FormReportDesignTools = null;
                return;
            }

            PushClosedDocumentTab(e.Content as BaseDockContent);

            // When the last document closes, the home view is shown after the removal finishes.
            // The handle and dispose checks are needed because BeginInvoke requires a live window
            // handle.
            if (dockPanel.DocumentsToArray().Length == 0 && dockPanel.IsHandleCreated && !dockPanel.IsDisposed && !dockPanel.Disposing)
            {
                dockPanel.BeginInvoke(new Action(() =>
                {
                    // Counted again inside the callback because a document may have been added
                    // before the callback ran.
                    if (dockPanel.DocumentsToArray().Length == 0)
                    {
                        ShowHomeAllViews();
                    }
                }));
            }
        }

        /// <summary>
        /// Null content, or content with null DisplayOptions, never becomes active.
        /// </summary>
        private void CheckSetNewActiveDockContent(BaseDockContent NewActiveDockContent)
        {
            if (NewActiveDockContent == null)
                return;

            // Order matters: the old content is deactivated before the new one is activated, and
            // only then is each open tool window refreshed with the new content.
            if (NewActiveDockContent != OldActiveDockContent && NewActiveDockContent.DisplayOptions != null)
            {
                ActiveDockContent = NewActiveDockContent;

                if (OldActiveDockContent != null)
                    OldActiveDockContent.OnDeactivated();

                OldActiveDockContent = NewActiveDockContent;

                if (ActiveDockContent != null)
                    ActiveDockContent.OnActivated();
   
                if (FormViewProperties != null)
                {
                    FormViewProperties.RefreshDockContent(ActiveDockContent);
                }
                if (FormViewSettings != null)
                {
                    FormViewSettings.RefreshDockContent(ActiveDockContent);
                }
                if (FormViewNotes != null)
                {
                    FormViewNotes.RefreshDockContent(ActiveDockContent);
                }
                if (FormViewFilter != null)
                {
                    FormViewFilter.RefreshDockContent(ActiveDockContent);
                }
            }
        }

        /// <summary>
        /// Tabs are kept as XML strings from ToXmlElement, with the newest at the end of the list.
        /// </summary>
        private void PushClosedDocumentTab(BaseDockContent DockContent)
        {
            if (DockContent == null)
                return;

            try
            {
                string sPersistString = DockContent.ToXmlElement().ToString();
                if (String.IsNullOrEmpty(sPersistString))
                    return;

                ClosedDocumentTabsStack.Add(sPersistString);

                // Trimmed from the front, so only the newest MAX_CLOSED_DOCUMENT_TABS entries
                // stay.
                while (ClosedDocumentTabsStack.Count > MAX_CLOSED_DOCUMENT_TABS)
                {
                    ClosedDocumentTabsStack.RemoveAt(0);
                }
            }
            catch (Exception ex)
            {
                String msg = ex.Message;
            }
        }

        public bool CanReopenClosedTab()
        {
            return (ClosedDocumentTabsStack.Count > 0);
        }

        /// <summary>
        /// Pops the newest entry before rebuilding it, so an entry that cannot be rebuilt is
        /// discarded rather than retried.
        /// </summary>
        public void ReopenClosedTab()
        {
            if (ClosedDocumentTabsStack.Count == 0)
                return;

            string sPersistString = ClosedDocumentTabsStack[ClosedDocumentTabsStack.Count - 1];
            ClosedDocumentTabsStack.RemoveAt(ClosedDocumentTabsStack.Count - 1);

            BaseDockContent bdc = GetDockContentFromPersistString(sPersistString) as BaseDockContent;
            if (bdc == null)
                return;

            // If the reopened tab is the home view and one is already open, the rebuilt copy is
            // disposed and the existing one is brought forward, so no duplicate home tab appears.
            if (bdc.sContentDescription == BaseDataSet.CONTENTTYPE.HOMEALLVIEWS.ToString())
            {
                BaseDockContent ChildAllViews = FindDockContentByDescription(BaseDataSet.CONTENTTYPE.HOMEALLVIEWS.ToString());
                if (ChildAllViews != null)
                {
                    bdc.Dispose();
                    ChildAllViews.Show();
                    CheckSetNewActiveDockContent(ChildAllViews);
                    return;
                }
            }

            // Any other tab is docked as a document, made active and included in the saved layout.
            bdc.Show(dockPanel, DockState.Document);
            this.CheckSetNewActiveDockContent(bdc);
            SaveDockContentToFile();
        }

        internal void CloseAllDocumentTabs()
        {
            // The documents are copied to an array before the loop because closing changes the
            // panel's collection. Each close goes through DockHandler, so DockPanel_ContentRemoved
            // pushes it onto the closed-tab stack.
            IDockContent[] Contents = dockPanel.DocumentsToArray();

            foreach (IDockContent Content in Contents)
            {
                Content.DockHandler.Close();
            }

            SaveDockContentToFile();
        }

        private void dockPanel_ContentAdded(object sender, DockContentEventArgs e)
        {
            IDockContent Content = e.Content;
            // Wiring is deferred with BeginInvoke because the content's pane and tab strip may not
            // be set yet when ContentAdded fires.
            dockPanel.BeginInvoke(new Action(() =>
            {
                CheckWireDocumentTabStrip(Content);
            }));
        }

        private void CheckWireDocumentTabStrip(IDockContent Content)
        {
            if (Content == null || Content.DockHandler == null)
                return;

            DockPane Pane = Content.DockHandler.Pane;
            if (Pane == null || Pane.TabStripControl == null)
                return;

            // The home view is moved first every time content is added to its pane.
            PinHomeAllViewsToFirstPosition(Pane, Content);

            // Each tab strip gets exactly one "+" button; strips that already have one only get it
            // repositioned.
            if (DocumentTabStripButtons.TryGetValue(Pane.TabStripControl, out Button ExistingTabButton))
            {
                RepositionNewTabStripButton(Pane.TabStripControl, ExistingTabButton);
                return;
            }

            AddNewTabStripButton(Pane);

            // After a button is added, a one-shot 300 ms timer repositions it again, once the
            // strip has laid out its tabs.
            DockPaneStripBase StripForRecheck = Pane.TabStripControl;
            Timer RecheckTimer = new Timer();
            RecheckTimer.Interval = 300;
            RecheckTimer.Tick += (s, e) =>
            {
                RecheckTimer.Stop();
                if (DocumentTabStripButtons.TryGetValue(StripForRecheck, out Button RecheckButton))
                {
                    RepositionNewTabStripButton(StripForRecheck, RecheckButton);
                }
            };
            RecheckTimer.Start();
        }

        private void PinHomeAllViewsToFirstPosition(DockPane Pane, IDockContent Content)
        {
            BaseDockContent bdc = Content as BaseDockContent;
            if (bdc == null)
                return;

            if (bdc.sContentDescription != BaseDataSet.CONTENTTYPE.HOMEALLVIEWS.ToString())
                return;

            // Moves the home (All Views) tab to index 0 of its pane, wherever it was added.
            Pane.SetContentIndex(Content, 0);
        }

        internal void ShowEmptyDocumentStripMenu(DockPane Pane, Point LocalPoint)
        {
            if (Pane == null || Pane.TabStripControl == null)
                return;

            // The menu is built fresh on each call, so enabled states reflect the current
            // closed-tab stack and saved layouts.
            ContextMenuStrip Menu = BuildEmptyDocumentStripContextMenu();

            Menu.Show(Pane.TabStripControl, LocalPoint);
        }

        private ContextMenuStrip BuildEmptyDocumentStripContextMenu()
        {
            ContextMenuStrip Menu = new ContextMenuStrip();

            Menu.Items.Add(new ToolStripMenuItem("Home (All Views)", Images.GetImageByPreferredSizeStatic(Images.HOME, 16), (s, e) => ShowHomeAllViews()));

            ToolStripMenuItem ReopenItem = new ToolStripMenuItem("Reopen Closed Tab", null, (s, e) => ReopenClosedTab());
            ReopenItem.Enabled = CanReopenClosedTab();
            Menu.Items.Add(ReopenItem);

            Menu.Items.Add(new ToolStripSeparator());

            bool bCanSaveLayout = HasSavableDockLayoutTabs();

            ToolStripMenuItem SaveAsItem = new ToolStripMenuItem("Save Current Layout As...", null, (s, e) => PromptSaveCurrentDockLayoutAs());
            SaveAsItem.Enabled = bCanSaveLayout;
            Menu.Items.Add(SaveAsItem);

            ToolStripMenuItem SaveItem = new ToolStripMenuItem("Save Layout", null, (s, e) => SaveCurrentDockLayoutQuick());
            // Quick save also needs an active layout, meaning a non-empty ActiveDockLayoutGuid;
            // Save As only needs savable tabs.
            SaveItem.Enabled = bCanSaveLayout && !string.IsNullOrEmpty(ActiveDockLayoutGuid);
            Menu.Items.Add(SaveItem);

            List<ToolStripItem> RestoreItems = BuildRestoreDockLayoutMenuItems();
            ToolStripMenuItem RestoreItem = new ToolStripMenuItem("Restore Layout...");
            RestoreItem.DropDownItems.AddRange(RestoreItems.ToArray());
            // Submenus with no entries are still added but disabled.
            RestoreItem.Enabled = (RestoreItems.Count > 0);
            Menu.Items.Add(RestoreItem);

            List<ToolStripItem> RestoreTabItems = BuildRestoreSavedTabMenuItems();
            ToolStripMenuItem RestoreTabMenu = new ToolStripMenuItem("Restore Tab");
            RestoreTabMenu.DropDownItems.AddRange(RestoreTabItems.ToArray());
            RestoreTabMenu.Enabled = (RestoreTabItems.Count > 0);
            Menu.Items.Add(RestoreTabMenu);

            Menu.Items.Add(new ToolStripMenuItem("Edit Layouts", null, (s, e) => ShowDockLayouts()));

            Menu.Items.Add(new ToolStripSeparator());

            Menu.Items.Add(new ToolStripMenuItem("Close All Tabs", null, (s, e) => CloseAllDocumentTabs()));

            return Menu;
        }

        private void AddNewTabStripButton(DockPane Pane)
        {
            // Only document panes get the button.
            if (Pane == null || Pane.DockState != DockState.Document || Pane.TabStripControl == null)
                return;

            Control Strip = Pane.TabStripControl;

            // Height is the strip's client height minus 4, never below 16. A 24-pixel strip gives
            // 20 and an 18-pixel strip gives 16; the width is fixed at 22.
            int nButtonSize = Math.Max(16, Strip.ClientSize.Height - 4);

            Button NewTabButton = new Button();
            NewTabButton.Text = "";
            NewTabButton.Size = new Size(22, nButtonSize);
            NewTabButton.FlatStyle = FlatStyle.Flat;
            NewTabButton.FlatAppearance.BorderSize = 0;
            NewTabButton.TabStop = false;
            NewTabButton.Cursor = Cursors.Hand;

            NewTabButton.UseVisualStyleBackColor = false;

            Color ChartreuseDark = Color.FromArgb(41, 57, 85);
            NewTabButton.BackColor = ChartreuseDark;
            NewTabButton.ForeColor = Color.White;

            NewTabButton.FlatAppearance.MouseOverBackColor = ControlPaint.Light(ChartreuseDark, 0.3f);
            NewTabButton.FlatAppearance.MouseDownBackColor = ControlPaint.Dark(ChartreuseDark, 0.1f);

            NewTabButton.Paint += (s, e) =>
            {
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // The plus sign is centered with arms of half the smaller side minus 3. For a
                // 22x20 button the arm is 7 around (11,10), so the lines run x 4..18 and y 3..17.
                int nArm = (Math.Min(NewTabButton.Width, NewTabButton.Height) / 2) - 3;
                int nCx = NewTabButton.Width / 2;
                int nCy = NewTabButton.Height / 2;
                using (Pen ThickPen = new Pen(Color.White, 1.6f))
                {
                    e.Graphics.DrawLine(ThickPen, nCx - nArm, nCy, nCx + nArm, nCy);
                    e.Graphics.DrawLine(ThickPen, nCx, nCy - nArm, nCx, nCy + nArm);
                }
            };

            // Positioned before it is added to the strip, then brought to the front so tabs drawn
            // by the strip do not cover it.
            RepositionNewTabStripButton(Strip, NewTabButton);

            Strip.Controls.Add(NewTabButton);
            NewTabButton.BringToFront();

            // Tab widths change as tabs are added, removed or renamed, so position is recomputed
            // on resize, layout and paint.
            Strip.Resize += (s, e) => RepositionNewTabStripButton(Strip, NewTabButton);
            Strip.Layout += (s, e) => RepositionNewTabStripButton(Strip, NewTabButton);
            Strip.Paint += (s, e) => RepositionNewTabStripButton(Strip, NewTabButton);

            NewTabButton.Click += (s, e) =>
            {
                // A new menu is built on every click, so it reflects the current home icon lists.
                ContextMenuStrip Menu = new ContextMenuStrip();
                PopulateNewTabMenuItems(Menu.Items);
                Menu.Show(NewTabButton, new Point(0, NewTabButton.Height));
            };

            // Registering the strip is what makes CheckWireDocumentTabStrip reposition the button
            // instead of adding a second one.
            DocumentTabStripButtons[Pane.TabStripControl] = NewTabButton;
        }

        /// <summary>
        /// Reads the strip's non-public "Tabs" collection by reflection and returns the largest tab
        /// Rectangle.Right. The PropertyInfo objects are cached in static fields on first use and
        /// reused for every strip afterward. Returns false with -1 when the property is missing,
        /// there are no tabs, or anything throws.
        /// </summary>
        private static bool TryGetLastTabRight(Control Strip, out int nRight)
        {
            nRight = -1;
            try
            {
                if (s_TabsProperty == null)
                {
                    s_TabsProperty = Strip.GetType().GetProperty("Tabs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.FlattenHierarchy);
                }
                if (s_TabsProperty == null)
                    return false;

                object TabCollection = s_TabsProperty.GetValue(Strip, null);
                if (TabCollection == null)
                    return false;

                if (s_TabCollectionCountProperty == null)
                {
                    s_TabCollectionCountProperty = TabCollection.GetType().GetProperty("Count");
                }
                int nCount = (int)s_TabCollectionCountProperty.GetValue(TabCollection, null);
                if (nCount == 0)
                    return false;

                if (s_TabCollectionItemProperty == null)
                {
                    s_TabCollectionItemProperty = TabCollection.GetType().GetProperty("Item");
                }

                int nMaxRight = -1;
                for (int i = 0; i < nCount; i++)
                {
                    object Tab = s_TabCollectionItemProperty.GetValue(TabCollection, new object[] { i });
                    if (Tab == null)
                        continue;

                    if (s_TabRectangleProperty == null)
                    {
                        s_TabRectangleProperty = Tab.GetType().GetProperty("Rectangle");
                    }
                    object RectValue = s_TabRectangleProperty.GetValue(Tab, null);
                    if (RectValue == null)
                        continue;

                    Rectangle R = (Rectangle)RectValue;
                    if (R.Right > nMaxRight)
                        nMaxRight = R.Right;
                }

                if (nMaxRight < 0)
                    return false;

                nRight = nMaxRight;
                return true;
            }
            catch (Exception ex)
            {
                String msg = ex.Message;
                return false;
            }
        }

        private void RepositionNewTabStripButton(Control Strip, Button NewTabButton)
        {
            if (NewTabButton == null || NewTabButton.IsDisposed)
                return;

            // The leftmost left edge of the strip's other child controls marks where its own
            // buttons start; with no other children it is the strip width.
            int nCloseButtonLeft = Strip.ClientSize.Width;
            foreach (Control Child in Strip.Controls)
            {
                if (Child == NewTabButton)
                    continue;
                if (Child.Left < nCloseButtonLeft)
                    nCloseButtonLeft = Child.Left;
            }

            int nLastTabRight;
            bool bHasTabRight = TryGetLastTabRight(Strip, out nLastTabRight);

            // The target is 4 pixels right of the last tab, but never within 4 pixels of those
            // controls, and never below 0. Example: strip 500 wide, controls at 470, button 22,
            // last tab right 300 gives min(304, 444) = 304; tabs reaching 460 give 444.
            int nTargetLeft = bHasTabRight ? nLastTabRight + 4 : nCloseButtonLeft - NewTabButton.Width - 4;
            nTargetLeft = Math.Min(nTargetLeft, nCloseButtonLeft - NewTabButton.Width - 4);
            nTargetLeft = Math.Max(0, nTargetLeft);

            // Location is set only when it changes. Setting it raises layout, and the Layout and
            // Paint handlers call this method again, so the check keeps them from looping.
            if (NewTabButton.Location.X != nTargetLeft || NewTabButton.Location.Y != 0)
            {
                NewTabButton.Location = new Point(nTargetLeft, 0);
            }
        }

        /// <summary>
        /// Takes visible sub-items of visible menu items whose value is a HomeIcon flagged both
        /// bHomepage and bVisible. They are grouped by nIconType in a SortedDictionary, so sections
        /// appear in ICONTYPE order and empty types produce no section.
        /// </summary>
        private void PopulateNewTabMenuItems(ToolStripItemCollection Items)
        {
            HomeIconLists HIL = new HomeIconLists(Program.GlobalVars);
            HIL.BuildHomeIconLists();

            SortedDictionary<HomeIconLists.ICONTYPE, List<HomeIcon>> Sections = new SortedDictionary<HomeIconLists.ICONTYPE, List<HomeIcon>>();

            foreach (MenuCmdItem MenuItem in HIL.MenuCmdList)
            {
                if (!MenuItem.Visible)
                    continue;

                foreach (MenuCmdItem SubMenuCmdItem in MenuItem.Items)
                {
                    if (!SubMenuCmdItem.Visible)
                        continue;

                    HomeIcon HomeIcon = SubMenuCmdItem.Value as HomeIcon;
                    if (HomeIcon == null)
                        continue;
                    if (!HomeIcon.bHomepage)
                        continue;
                    if (!HomeIcon.bVisible)
                        continue;

                    if (!Sections.ContainsKey(HomeIcon.nIconType))
                    {
                        Sections[HomeIcon.nIconType] = new List<HomeIcon>();
                    }
                    Sections[HomeIcon.nIconType].Add(HomeIcon);
                }
            }

            foreach (KeyValuePair<HomeIconLists.ICONTYPE, List<HomeIcon>> Pair in Sections)
            {
                ToolStripMenuItem SectionMenu = new ToolStripMenuItem(HomeIconLists.GetIconTypeLabel(Pair.Key));

                foreach (HomeIcon HomeIcon in Pair.Value)
                {
                    // Each click handler captures its own icon variable.
                    HomeIcon CapturedIcon = HomeIcon;
                    ToolStripMenuItem Item = new ToolStripMenuItem(CapturedIcon.sText, Images.GetImageByPreferredSizeStatic(CapturedIcon.sImage, 16));
                    Item.Click += (s, e) => InvokeNewTabHomeIcon(CapturedIcon);
                    SectionMenu.DropDownItems.Add(Item);
                }

                Items.Add(SectionMenu);
            }
        }

        private void InvokeNewTabHomeIcon(HomeIcon HomeIcon)
        {
            // Icons with no click function are ignored.
            if (HomeIcon == null || string.IsNullOrEmpty(HomeIcon.sClickFunction))
                return;

            Cursor.Current = Cursors.WaitCursor;
            // sClickFunction names a method that is invoked on this form; the wait cursor is set
            // before the call.
            Globals.InvokeMethod(this, HomeIcon.sClickFunction, null);
        }

        public void ShowNewTabMenu()
        {
            ContextMenuStrip Menu = new ContextMenuStrip();
            PopulateNewTabMenuItems(Menu.Items);
            // Same menu as the "+" button, shown at the mouse position.
            Menu.Show(Cursor.Position);
        }


        public void RefreshFilterTree()
        {
            // Does nothing while the filter window is closed, because DockPanel_ContentRemoved
            // nulls this field when it closes.
            if (FormViewFilter != null)
            {
                FormViewFilter.RefreshTree();
            }
        }


        public void CheckAskRequireProjectTasks()
        {
            // Check access rights to projects-only / task-specific access

            BaseDataSet bdc = new BaseDataSet(Program.GlobalVars);

            UserSet GlobalUS = bdc.GetGlobalUserSet(false);
            if (GlobalUS == null)
                return;

            // The rights are read from the top-level parent of the global user, not from the user
            // itself.
            String sUserId = GlobalUS.GetTopLevelParent();

            UserSet US = bdc.GetUserSet(sUserId, false);
            if (US != null)
            {
                // The question is only asked while UR_PT_NONE is set. Answering Yes clears that
                // right, saves it and restarts the application so the new rule applies.
                bool bNoneChecked = US.HasRight(UserSet.UR_PT_NONE);
                if (bNoneChecked)
                {
                    if (MessageBox.Show("Would you like to require everyone to use project tasks when logging time?", "",
                        MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        US.SetRight(UserSet.UR_PT_NONE, false);
                        US.Update();
                        Globals.RestartAppWithMessageBox();
                    }
                }
            }
        }

        public void SetActiveDockContentFocusOnTimer()
        {
            if (ActiveDockContent == null)
                return;

            // Resets the attempt count, stops any earlier timer and replaces it with a new 250 ms
            // timer.
            nActiveDockContentFocusAttempts = 0;

            ActiveDockContentFocusTimer.Stop();
            ActiveDockContentFocusTimer = new Timer();
            ActiveDockContentFocusTimer.Interval = 250;
            ActiveDockContentFocusTimer.Tick += new EventHandler(ActiveDockContentFocusTimer_Tick);
            ActiveDockContentFocusTimer.Start();
        }

        private void ActiveDockContentFocusTimer_Tick(object sender, EventArgs e)
        {
            // Stops once there is no active content, once it already holds focus, or once the
            // count exceeds 4. Focus is tried while the count is 0 through 4, which is up to five
            // tries over about 1.25 seconds.
            if (ActiveDockContent == null || nActiveDockContentFocusAttempts > 4 || ActiveDockContent.ContainsFocus)
            {
                ActiveDockContentFocusTimer.Stop();
                nActiveDockContentFocusAttempts = 0;
                return;
            }

            ActiveDockContent.Focus();
            nActiveDockContentFocusAttempts++;
        }

        /// <summary>
        /// Rebuild the record list.
        /// </summary>
        public void Rebuild(bool bWaitCursor)
        {
            // Forwarded only to the tracked active content; nothing happens when none is active.
            if (ActiveDockContent != null)
                ActiveDockContent.Rebuild(bWaitCursor);
        }

        /// <summary>
        /// Rebuild the record list on timer.
        /// </summary>
        public void RebuildOnTimer(bool bWaitCursor = true, int nInterval = 250)
        {
            // Defaults are a wait cursor and a 250 ms delay, passed through unchanged to the
            // active content.
            if (ActiveDockContent != null)
                ActiveDockContent.RebuildOnTimer(bWaitCursor, nInterval);
        }

        public object GetSelectedObject(Type GetThisType)
        {
            return null;
        }
    }
}
