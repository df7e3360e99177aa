using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using cysafen;
using ra;

namespace st {
  public partial class FormQuickBooksImportRecords : Form {
    public QuickBooksFC QuickBooksFC;
    public QuickBooksFCObjectWrapper Wrapper; //Create a wrapper that collects all the fields the user will want to change before committing the transaction.
    private Timer NextRecordTimer = new Timer();
    public bool bPropertiesModified;

    public FormQuickBooksImportRecords(QuickBooksFC QB) {
      this.QuickBooksFC = QB;
      this.Wrapper = new QuickBooksFCObjectWrapper(QB);
      Init();
    }

    private void Init() {
      // The editor attribute is registered before InitializeComponent, so the grid already sees
      // the dropdown editor for TreeListItem properties.
      TypeDescriptor.AddAttributes(typeof(TreeListItem), new EditorAttribute(typeof(UIDropdownTypeEditor), typeof(UITypeEditor)));
      InitializeComponent();

      PropertyGrid1.PropertyValueChanged += PropertyGrid1_PropertyValueChanged; // Hook into the PropertyValueChanged event
      PropertyGrid1.SelectedGridItemChanged += PropertyGrid1_SelectedGridItemChanged; // Hook into the SelectedGridItemChanged event
    }

    private void FormQuickBooksImportRecords_Shown(object sender, EventArgs e) {
      this.ObjectImagePictureBox.BackgroundImage = Images.GetImageByPreferredSizeStatic(Images.QUICKBOOKS, 256);
      this.ObjectTypeLabel.Text = QuickBooksFC.GetImportObjectTypeLabel();
      this.ObjectDescriptionLabel.Text = QuickBooksFC.GetImportObjectDescriptionLabel();
      this.PropertyGrid1.SelectedObject = Wrapper;
    }

    private void FormQuickBooksImportRecords_FormClosed(object sender, FormClosedEventArgs e) {
      // Clears the back-reference so QuickBooksFC does not keep a closed form.
      this.QuickBooksFC.FormQuickBooksImportRecords = null;
    }

    private void PropertyGrid1_PropertyValueChanged(object s, PropertyValueChangedEventArgs e) {
      this.bPropertiesModified = true;
      this.PropertyGrid1.Refresh();
      //We need to check and see if QB already has record with an identical name. Duplicates are NOT supported!
      string sErrorMessage = "";
      int nNumberPreventingImport;
      // The duplicate-name query reruns on every edit so nImportRecords and ImportCustomerNames
      // track the current settings. Its result and message are ignored here and only enforced in
      // OKBtn_Click.
      this.QuickBooksFC.QueryQbCustomerCount(out this.QuickBooksFC.nImportRecords, out this.QuickBooksFC.ImportCustomerNames, out sErrorMessage, out nNumberPreventingImport);
    }

    private void PropertyGrid1_SelectedGridItemChanged(object sender, SelectedGridItemChangedEventArgs e) {
      if (e != null) {
        GridItem GridItem = e.NewSelection;
      }
    }
    private void FormQuickBooksImportRecords_KeyDown(object sender, KeyEventArgs e) {
      if (e.KeyCode == Keys.Escape) {
        this.DialogResult = DialogResult.Cancel;
        this.Close();
      }
    }

    private void StartNextRecordTimer() {
      //So this is kind of hacky but it appears that if we want to update a progress bar from a loop, even a seconary thread isn't enough to change the UI while it's blocked.
      //  The workaround is to call the functions asynchronusly so one execution of the function can complete without blocking anything else.
      //  Works for us since there's not really a nicce way of porting the current export iteration bool to async behaviors.
      NextRecordTimer.Stop();
      // A fresh Timer is made on every call and the old one is only stopped, not unsubscribed, so
      // each step runs on exactly one live timer.
      NextRecordTimer = new Timer();
      NextRecordTimer.Interval = 200; // ms
      NextRecordTimer.Tick += NextRecordTimer_Tick;
      NextRecordTimer.Start();
    }

    private void NextRecordTimer_Tick(object sender, EventArgs e) {
      // The timer is stopped first so a slow export step can't overlap the next tick. The chain
      // only continues if StartNextRecordTimer is called again after a successful record.
      NextRecordTimer.Stop();

      this.QuickBooksFC.PrepareNextImportRecord();

      if (this.QuickBooksFC.IsImportComplete()) {
        MessageBox.Show("Success!", "QuickBooks Import");
        progressBar1.Visible = false;
        ProgressLabel.Visible = true;
        ProgressLabel.Text = "Success!";
        this.PropertyGrid1.Refresh();
        return;
      }

      SetupProgressBar();
      SetupProgressLabel();

      string sErrorText = "";
      int nErrors = 0;
      // SetupProgressLabel runs both before and after the export because the export may advance
      // nCurrentRecord and sCurrentName.
      bool bSuccess = this.QuickBooksFC.ExportNextRecordToQuickBooks(out sErrorText, out nErrors);

      SetupProgressLabel();

      if (bSuccess == true) {
        StartNextRecordTimer(); //Recursive
      } else {
        // On failure the chain stops with no retry, and the progress bar keeps the last value it
        // showed.
        MessageBox.Show(sErrorText, "QuickBooks Import Failed!");
      }
    }

    private void SetupProgressBar() {
      //Will also set up value.
      this.progressBar1.Minimum = 0;
      this.progressBar1.Maximum = this.QuickBooksFC.nExportRecords;
      this.progressBar1.Step = 1;
      // Value is nCurrentRecord + 1 against Maximum = nExportRecords, so on the last record (index
      // n-1) the bar reads n of n. ProgressBar throws if Value falls outside Minimum..Maximum.
      this.progressBar1.Value = this.QuickBooksFC.nCurrentRecord + 1;
      this.progressBar1.Visible = true;
    }
    private void SetupProgressLabel() {
      string sLabelString = String.Format("{0} of {1}   ({2})", this.QuickBooksFC.nCurrentRecord + 1, this.QuickBooksFC.nExportRecords, this.QuickBooksFC.sCurrentName);
      this.ProgressLabel.Visible = true;
      this.ProgressLabel.Text = sLabelString;
    }

    private void OKBtn_Click(object sender, EventArgs e) {
      try {
        this.QuickBooksFC.PrepareToImport();

        //Check the name first, since it needs to be unique!
        string sErrorMessage = "";
        int nNumberPreventingImport;
        // When the query returns false, the import stops before the not-supported notice is shown.
        if (!this.QuickBooksFC.QueryQbCustomerCount(out this.QuickBooksFC.nImportRecords, out this.QuickBooksFC.ImportCustomerNames, out sErrorMessage, out nNumberPreventingImport)) {
          MessageBox.Show(sErrorMessage, "QuickBooks Import");
          return;
        }

        MessageBox.Show("Importing from QuickBooks Desktop is not yet supported. Consider using the FenmeNex Cloud Edition.", "QuickBooks Import");
      } catch (Exception exc) {
        MessageBox.Show(exc.Message + "\r\n\r\n" + exc.StackTrace);
      }
    }
  }
}
