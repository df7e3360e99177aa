/*
 * Answers selection queries for the main form, drives the status bar from the current selection,
 * runs the startup license check, shows a limited animated highlight around a control, and
 * prepares printing. Selection queries ask the active docked window first and then the other
 * recordset windows. The highlight path runs from ShowGlowingRectangleOnTimer through a one-shot
 * 100 ms timer into ShowGlowingRectangle, which checks session, lifetime and per-location counters
 * before animating a DottedLineHighlighter. The print helpers share MainForm.StPageSettings and
 * StPrinterSettings: InitializePageSettings builds them, the registry overrides them, and each
 * print job is set up from them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Data;
using Microsoft.Win32;
using WeifenLuo.WinFormsUI.Docking;
using cysafen;
using System.Xml.Linq;

namespace st
{
  public partial class Form1 : System.Windows.Forms.Form
  {
    /// <summary>
    /// Returns the first selected record whose runtime type equals GetThisType exactly, so
    /// subclasses do not match; a null type accepts any record. The active recordset window wins,
    /// but if its selection is empty or of the wrong type, every window is scanned, and that scan
    /// can include the active window again. Returns null when nothing matches.
    /// </summary>
    public BaseDataSet GetSelectedRecord(Type GetThisType)
    {
      if(ActiveDockContent != null && ActiveDockContent is FormRecordsetDockContent)
      {
        BaseDataSet dataset = ((FormRecordsetDockContent)ActiveDockContent).GetSelectedRecord();
        if(dataset != null)
        {
          if(GetThisType == null || dataset.GetType() == GetThisType)
          {
            return dataset;
          }
        }
      }

      foreach(BaseDockContent BaseDockContent in GetAllDockContentWindows())
      {
        if(BaseDockContent is FormRecordsetDockContent)
        {
          BaseDataSet dataset = ((FormRecordsetDockContent)BaseDockContent).GetSelectedRecord();
          if(dataset != null)
          {
            if(GetThisType == null || dataset.GetType() == GetThisType)
            {
              return dataset;
            }
          }
        }
      }
      return null;
    }
    /// <summary>
    /// Unlike GetSelectedRecord, the active recordset window's list is returned as is, even when
    /// null or empty, with no fallback. Otherwise the first recordset window found decides the
    /// result, whether or not it has a selection.
    /// </summary>
    public List<BaseDataSet> GetSelectedRecordsets()
    {
      if(ActiveDockContent != null && ActiveDockContent is FormRecordsetDockContent)
      {
        return ((FormRecordsetDockContent)ActiveDockContent).GetSelectedRecordsets();
      }

      foreach(BaseDockContent BaseDockContent in GetAllDockContentWindows())
      {
        if(BaseDockContent is FormRecordsetDockContent)
        {
          return ((FormRecordsetDockContent)BaseDockContent).GetSelectedRecordsets();
        }
      }
      return null;
    }
    /// <summary>
    /// The id is handed only to the active content; with no active content it is dropped silently.
    /// </summary>
    public void SetSelectGuidAfterRebuild(string sRecordId)
    {
      if(ActiveDockContent != null)
      {
        ActiveDockContent.sSelectGuidAfterRebuild = sRecordId;
      }
    }
    public void SetSelectUIActionRecentlyAddedRecordAfterRebuild(string sRecordId)
    {
      if(ActiveDockContent != null)
      {
        ActiveDockContent.sUIActionRecentlyAddedRecordId = sRecordId;
      }
    }
    public void SelectRecord(BaseDataSet Recordset)
    {
      if(Recordset == null)
      {
        return;
      }
      if(ActiveDockContent != null)
      {
        ActiveDockContent.SelectRecord(Recordset);
      }
    }
    /// <summary>
    /// Both outs get DateTime's default value before any return, so callers that get false still
    /// hold defined dates.
    /// </summary>
    public bool GetSelectedDateRange(out DateTime StartDate, out DateTime EndDate)
    {
      StartDate = new DateTime();
      EndDate = new DateTime();

      if(ActiveDockContent != null)
      {
        return ActiveDockContent.GetSelectedDateRange(out StartDate, out EndDate);
      }
      return false;
    }
    /// <summary>
    /// True only when the active content's display options are TimesheetGridDisplayOptions or a
    /// derived type, since the check uses is.
    /// </summary>
    public bool IsActiveContentTimesheet()
    {
      if(ActiveDockContent != null)
      {
        if(ActiveDockContent.DisplayOptions != null)
        {
          if(ActiveDockContent.DisplayOptions is TimesheetGridDisplayOptions)
          {
            return true;
          }
        }
      }
      return false;
    }

    public bool IsAdmin()
    {
      // A missing login counts as not admin.
      if(Program.GlobalVars.UserLogin != null)
      {
        if(Program.GlobalVars.UserLogin.bAdmin == true)
        {
          return true;
        }
      }
      return false;
    }
    /// <summary>
    /// Resets bInsufficientLicenses on every call. When the check fails, it closes the splash,
    /// opens the users and user-licenses grids, and shows a notification and then a message box
    /// with the license detail. It then prompts for a code and returns false whatever that prompt
    /// does.
    /// </summary>
    private bool CheckSufficientLicenses()
    {
      LicenseSet LicenseSet = new LicenseSet(Program.GlobalVars);
      string sLicenseInfo = "";
      bInsufficientLicenses = false;
      if (LicenseSet.CheckSufficientLicenses(ref sLicenseInfo) == false)
      {
        bInsufficientLicenses = true;

        Program.FormSplash.Close();

        ShowUsersGridView();
        ShowUserLicensesGridView();

        string sMessage = "You don't seem to have enough licenses.";

        // The notification gets only the short sentence; the license detail is added afterwards
        // and reaches only the message box.
        ShowNotification(sMessage + " Contact us at www.vendor.example", "ShowFenmeNexStoreWebpage");

        if (string.IsNullOrEmpty(sLicenseInfo) == false)
        {
          sMessage += "\r\n\r\n" + sLicenseInfo;
        }
        MessageBox.Show(sMessage, "FenmeNex Licenses");
        AddNewLicenseCode();
        return false;
      }
      return true;
    }
    /// <summary>
    /// Returns true whenever the user confirms the prompt, even if the new code still leaves
    /// licenses short; false only when the prompt is dismissed. A code that makes licenses
    /// sufficient ends in an app restart.
    /// </summary>
    public bool AddNewLicenseCode()
    {
      FormPromptValue FormPromptValue = new FormPromptValue();
      FormPromptValue.Text = "Add License Code";
      FormPromptValue.sPrompt = "Enter license code";
      DialogResult DialogResult = FormPromptValue.ShowDialog();

      if (
        DialogResult == DialogResult.Yes
        || DialogResult == DialogResult.OK)
      {
        string sLicenseCode = FormPromptValue.sValue.Trim();

        LicenseSet LicenseSet = new LicenseSet(Program.GlobalVars);
        LicenseSet.AddNewCode(sLicenseCode);

        string sLicenseInfo = "";
        // The whole license set is checked again after adding, so one valid code is not enough if
        // other shortfalls remain.
        if (LicenseSet.CheckSufficientLicenses(ref sLicenseInfo) == true)
        {
            AutoClosingMessageBox.Show(
                "License successfully added!",
                null,
                3000, MessageBoxButtons.OK, DialogResult.None);

            Globals.RestartAppWithMessageBox();
        }
        else
        {
            StToaster.ShowWarning(
            "FenmeNex Licenses",
            "Hmm, that didn't seem to do it." + "\r\n\r\n" + sLicenseInfo,
            15000);
        }
        return true;
      }
      return false;
    }


    private void GlowingRectangleTimer_Tick(object sender, EventArgs e)
    {
      // Stops on the first tick, so each scheduling draws at most one highlight, for the control
      // carried in Tag.
      GlowingRectangleTimer.Stop();
      ShowGlowingRectangle(GlowingRectangleTimer.Tag as Control);
    } 
    /// <summary>
    /// Every call replaces the timer, so when calls come within 100 ms of each other, only the last
    /// control is highlighted.
    /// </summary>
    public void ShowGlowingRectangleOnTimer(Control AroundCtrl)
    {
      GlowingRectangleTimer.Stop();
      GlowingRectangleTimer = new System.Windows.Forms.Timer();
      GlowingRectangleTimer.Interval = 100;
      GlowingRectangleTimer.Tag = AroundCtrl;
      GlowingRectangleTimer.Tick += new EventHandler(GlowingRectangleTimer_Tick);
      GlowingRectangleTimer.Start();
    }
    /// <summary>
    /// Each check before drawing returns early. Every tested count is checked before it is
    /// incremented. With the session limit of more than 5, six highlights can show per session, and
    /// with the per-location limit of more than 2, three can show per screen location.
    /// </summary>
    public void ShowGlowingRectangle(Control AroundCtrl)
    {
      if(DateTime.Now - StartupTime < new TimeSpan(0,0,4))//don't show upon StartupTime
      {
        return ;
      }
      if(this.nHighlighterShown > 5)
      {
        return ;
      }

      if(nTotalHighlighterShown > nMaxHighlighterShown)
      {
        return ;
      }

      if(AroundCtrl == null)
      {
        return ;
      }
      if(AroundCtrl.Visible == false)
      {
        return ;
      }
      if(AroundCtrl.ClientRectangle.Width <= 0)
      {
        return ;
      }
      if(AroundCtrl.ClientRectangle.Height <= 0)
      {
        return ;
      }

      // Recorded before the bounds and cursor checks, so it holds the last control considered even
      // when nothing is drawn. DisposeDottedLineHighlighter refreshes and clears it.
      this.GlowAroundCtrl = AroundCtrl;
        

      Rectangle AppBounds = this.RectangleToScreen(this.ClientRectangle);
      Rectangle ScreenBounds = AroundCtrl.RectangleToScreen(AroundCtrl.ClientRectangle);

      // The control must lie wholly inside the form's client area on screen. Example: client area
      // at (100,100) sized 800x600, control at (150,120) sized 200x50; its right edge 350 and
      // bottom 170 are inside 900 and 700, so it passes.
      if(ScreenBounds.X < AppBounds.X
        || ScreenBounds.Y < AppBounds.Y)
      {
        return;
      }

      if((ScreenBounds.X + ScreenBounds.Width) > (AppBounds.X + AppBounds.Width)
        || (ScreenBounds.Y + ScreenBounds.Height) > (AppBounds.Y + AppBounds.Height))
      {
        return;
      }

      //don't show if the cursor is inside the rectangle
      Rectangle MouseRectangle = ScreenBounds;
      // Inflate adds 20 to every side, so a 200x50 control gives a 240x90 no-cursor zone.
      MouseRectangle.Inflate(20, 20);

      if(MouseRectangle.Contains(Cursor.Position))
      {
        return;
      }

      // Keyed on the top-left screen point only, so a different control at the same spot shares
      // the count.
      if(this.GlowingRectangleShownDictionary.ContainsKey(ScreenBounds.Location) == true
        && this.GlowingRectangleShownDictionary[ScreenBounds.Location] > 2)
      {
        return;
      }

      // The previous highlighter goes before the counters move, so at most one is tracked at a
      // time.
      DisposeDottedLineHighlighter();
      nHighlighterShown++;
      nTotalHighlighterShown++;
      // The lifetime count is written to the registry on every show.
      Globals.SetRegKey("FenmeNex\\Prefs", "Highlight assist shown", nTotalHighlighterShown);

      if(GlowingRectangleShownDictionary.ContainsKey(ScreenBounds.Location))
      {
        GlowingRectangleShownDictionary[ScreenBounds.Location]++;
      }
      else
      {
        GlowingRectangleShownDictionary[ScreenBounds.Location] = 1;
      }

      this.DottedLineHighlighter = new DottedLineHighlighter();
      this.DottedLineHighlighter.ScreenBounds = ScreenBounds;
      this.DottedLineHighlighter.Animate();
    }
    public void ShowGlowingRectangleOnActiveDocument() 
    {
      if(ActiveDockContent == null)
      {
        return ;
      }
      ShowGlowingRectangleOnTimer(ActiveDockContent);
    }

    /// <summary>
    /// Does nothing when no highlighter exists. Otherwise it drops the reference and forces a
    /// repaint of the highlighted control, the form, the active content and every open form.
    /// </summary>
    public void DisposeDottedLineHighlighter()
    {
      if(this.DottedLineHighlighter == null)
      {
        return;
      }
      this.DottedLineHighlighter = null;
      if(GlowAroundCtrl != null)
      {
        GlowAroundCtrl.Refresh();
      }
      GlowAroundCtrl = null;
      this.Refresh();
      if(ActiveDockContent != null)
      {
        ActiveDockContent.Refresh();
      }

      foreach(Form MyForm in System.Windows.Forms.Application.OpenForms)
      {
        MyForm.Refresh();
      }
    }

    public void UpdateStatusPanelText(string sStatus)
    {
      toolStripStatusLabel1.Text = sStatus;
    }
    public void UpdateStatusPanelTextToDefault()
    {
      UpdateStatusPanelText("Hi there!");
    }

    public void UpdateStatusFromSelectedObject()
    {
      // The result is thrown away; only the selected record below feeds the status text.
      this.GetSelectedObject(null);
      BaseDataSet SelectedRecord = this.GetSelectedRecord(null);

      // With no selected record, the status text keeps its previous value.
      if(SelectedRecord != null)
      {
        string sDisplayhName = SelectedRecord.GetName();
        if(string.IsNullOrEmpty(SelectedRecord.sDisplayName) == false)
        {
          sDisplayhName = SelectedRecord.sDisplayName + ": " + sDisplayhName;
        }
        this.UpdateStatusPanelText(sDisplayhName);
      }
      
      toolStripStatusLabelSelectedTotal.Text = "";
      double nValue = 0;
      string sValueFmt = "";
      Type LastDataType = null;
      List<BaseDataSet> SelectedRecordsets = GetSelectedRecordsets();

      // Sums only records of the same runtime type as the first non-null one, formatted with the
      // first non-empty format. Example: A records worth 2.5 and 1.5 plus a B record worth 10 show
      // 4 in A's format.
      if(SelectedRecordsets != null && SelectedRecordsets.Count > 0)
      {
        foreach(BaseDataSet Ds in SelectedRecordsets)
        {
          if(Ds != null)
          {
            if(LastDataType == null)
            {
              LastDataType = Ds.GetType();
            }

            if(LastDataType != Ds.GetType())
            {
              continue;//datatypes don't match
            }

            double nSelectedValue = Ds.GetValue();
            string sSelectedValueFmt = Ds.GetValueFmt();
            if(string.IsNullOrEmpty(sValueFmt) == true)
            {
              sValueFmt = sSelectedValueFmt;
            }
            nValue += nSelectedValue;
          }
        }
        // An empty format string gives the general numeric format. A null or empty selection list
        // leaves the label blank.
        toolStripStatusLabelSelectedTotal.Text = nValue.ToString(sValueFmt);
      }
    }
    /// <summary>
    /// The shared settings are replaced only when the user confirms the dialog. Without the dialog,
    /// the job prints with the settings already stored.
    /// </summary>
    public static void PrintControl(System.Windows.Forms.Control ctrl, bool bShowPrintDialog, string sTitle, string sSubtitle)
    {
      st.PrintWindowsControl PrintWindowsControl = new st.PrintWindowsControl();
      SetupDataGridViewPrinter(PrintWindowsControl, sTitle, sSubtitle);

      if(bShowPrintDialog == true)
      {
        if(PrintWindowsControl.DisplayPrintDialog() == DialogResult.OK)
        {
          MainForm.StPageSettings = PrintWindowsControl.printDocument.DefaultPageSettings;
          MainForm.StPrinterSettings = PrintWindowsControl.printDocument.PrinterSettings;
          PrintWindowsControl.PrintNoDisplay(ctrl);
        }
      }
      else
      {
        PrintWindowsControl.PrintNoDisplay(ctrl);
      }
    }
    /// <summary>
    /// The print dialog still appears first, and cancelling it skips the preview.
    /// </summary>
    public static void PrintPreviewControl(System.Windows.Forms.Control ctrl, string sTitle, string sSubtitle)
    {
      st.PrintWindowsControl PrintWindowsControl = new st.PrintWindowsControl();
      SetupDataGridViewPrinter(PrintWindowsControl, sTitle, sSubtitle);

      if(PrintWindowsControl.DisplayPrintDialog() == DialogResult.OK)
      {
        MainForm.StPageSettings = PrintWindowsControl.printDocument.DefaultPageSettings;
        MainForm.StPrinterSettings = PrintWindowsControl.printDocument.PrinterSettings;
        PrintWindowsControl.PrintPreviewNoDisplay(ctrl);
      }
    }
    /// <summary>
    /// Sets PageNumbers to true and later to false, so the later false wins. The footer time is
    /// taken at setup, not at print time. The shared MainForm settings are assigned last.
    /// </summary>
    public static void SetupDataGridViewPrinter(st.PrintWindowsControl PrintWindowsControl, string sTitle, string sSubtitle) 
    {
      // Title and Font:
      PrintWindowsControl.Title = sTitle;
      PrintWindowsControl.SubTitle = sSubtitle;
      PrintWindowsControl.SubTitleFont = new Font("Tahoma", 9);
      PrintWindowsControl.SubTitleFormatFlags = StringFormatFlags.LineLimit | StringFormatFlags.NoClip;

      // Pagination:
      PrintWindowsControl.PageNumbers = true;
      PrintWindowsControl.PageNumberInHeader = false;

      // Set Report Look and Feel:
      PrintWindowsControl.PorportionalColumns = true;
      PrintWindowsControl.HeaderCellAlignment = StringAlignment.Near;
      PrintWindowsControl.Footer = "Printed: " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
      PrintWindowsControl.FooterFont = new System.Drawing.Font("Tahoma", 8);
      PrintWindowsControl.FooterSpacing = 50;

      PrintWindowsControl.PageNumbers = false;
      PrintWindowsControl.printDocument.DefaultPageSettings = MainForm.StPageSettings;
      PrintWindowsControl.printDocument.PrinterSettings = MainForm.StPrinterSettings;
    }

    /// <summary>
    /// Default landscape with 25-unit margins; PageSettings margins are in hundredths of an inch.
    /// Registry values then override these.
    /// </summary>
    private void InitializePageSettings()
    {
      StPageSettings = new PageSettings();
      StPrinterSettings = new PrinterSettings();
      StPageSettings.Landscape = true;
      StPageSettings.Margins = new Margins(25, 25, 25, 25);

      LoadPageSettingsFromReg();
    }
    /// <summary>
    /// Settings are stored per sAppInstance. A margin applies only when its stored value converts
    /// to more than zero, so missing or zero entries keep the defaults. Landscape changes only when
    /// a value is present.
    /// </summary>
    public void LoadPageSettingsFromReg()
    {
      string sKey = "FenmeNex\\Printer\\" + sAppInstance;

      string sLandscape = Globals.GetRegKey(sKey, "Landscape");
      int nMarginT = Globals.StringToLong(Globals.GetRegKey(sKey, "MarginT"));
      int nMarginL = Globals.StringToLong(Globals.GetRegKey(sKey, "MarginL"));
      int nMarginB = Globals.StringToLong(Globals.GetRegKey(sKey, "MarginB"));
      int nMarginR = Globals.StringToLong(Globals.GetRegKey(sKey, "MarginR"));

      if(nMarginT > 0)
      {
        StPageSettings.Margins.Top = nMarginT;
      }  
      if(nMarginL > 0)
      {
        StPageSettings.Margins.Left = nMarginL;
      }  
      if(nMarginB > 0)
      {
        StPageSettings.Margins.Bottom = nMarginB;
      }  
      if(nMarginR > 0)
      {
        StPageSettings.Margins.Right = nMarginR;
      }  
     
      if(string.IsNullOrEmpty(sLandscape) == false)
      {
        StPageSettings.Landscape = Globals.StringToBool(sLandscape);
      }
    }

    /// <summary>
    /// Landscape is written as "1" or "0", which the loader reads back through StringToBool.
    /// </summary>
    public void SavePageSettingsToReg()
    {
      string sKey = "FenmeNex\\Printer\\" + sAppInstance;

      Globals.SetRegKey(sKey, "Landscape", (StPageSettings.Landscape ? "1" : "0"));
      Globals.SetRegKey(sKey, "MarginT", StPageSettings.Margins.Top);
      Globals.SetRegKey(sKey, "MarginL", StPageSettings.Margins.Left);
      Globals.SetRegKey(sKey, "MarginB", StPageSettings.Margins.Bottom);
      Globals.SetRegKey(sKey, "MarginR", StPageSettings.Margins.Right);
    }
  }
}
