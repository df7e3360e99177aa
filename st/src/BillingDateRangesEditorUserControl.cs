/*
 * Lists a set of billing date ranges in a details ListView and lets the user add, edit and remove
 * them through clickable button cells. Rebuild draws one row per range held in
 * BillingDateRangesProperty, followed by a trailing add row. The button handlers prompt for dates
 * with PromptForDateRange and send the change through a new BillingRateSet. On success they call
 * QueryDateRanges and then Rebuild, so the list is reloaded from the stored data.
 * BillingDateRangesProperty has to be filled, by QueryDateRanges or by the caller, before the
 * first Rebuild, because Rebuild reads it without a null check.
 */
using cysafen;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace st
{
    public partial class BillingDateRangesEditorUserControl : UserControl
    {
        /// <summary>
        /// Source of the rows Rebuild draws; QueryDateRanges replaces it wholesale after each
        /// successful change.
        /// </summary>
        public BillingDateRangesProperty BillingDateRangesProperty;
        public IWindowsFormsEditorService editorService;

        /// <summary>
        /// Created on the first Rebuild only and then kept, so the two button columns are attached
        /// once even though the ListView columns are cleared and re-added on every call.
        /// </summary>
        private ListViewExtender extender;
        /// <summary>
        /// Set for the length of Rebuild. It makes a nested Rebuild return at once and makes the
        /// selection handler ignore the selection churn caused by clearing and refilling the items.
        /// </summary>
        private bool bInRebuild;
        /// <summary>
        /// Text of the trailing row; ListView1_MouseClick compares sub-item text against it.
        /// </summary>
        private String ADD_NEW_DATERANGE = "Add a new date range";

        public BillingDateRangesEditorUserControl()
        {
            InitializeComponent();
        }

        public void Rebuild()
        {
            if (bInRebuild) return;
            bInRebuild = true;

            listView1.Items.Clear();

            listView1.View = View.Details;

            // Row images index into this list, and each range row uses index 0, the calendar
            // image.
            ImageList ilSmall = new ImageList();
            ilSmall.Images.Add(new Bitmap(cysafen.Images.GetImageStatic(cysafen.Images.CALENDAR_ENABLED)));
            ilSmall.Images.Add(new Bitmap(cysafen.Images.GetImageStatic(cysafen.Images.EDIT)));
            listView1.SmallImageList = ilSmall;

            listView1.FullRowSelect = true;
            listView1.SelectedIndexChanged += ListView1_SelectedIndexChanged;
            listView1.ItemSelectionChanged += ListView1_ItemSelectionChanged;
            listView1.MouseClick += ListView1_MouseClick;

            if (extender == null)
            {
                extender = new ListViewExtender(listView1);

                // The number is the column index the button draws in: 1 is the ACTION column,
                // whose cell reads Add... or Remove..., and 2 is the EDIT column.
                ListViewButtonColumn NameButton = new ListViewButtonColumn(1);  // add/remove
                ListViewButtonColumn EditButton = new ListViewButtonColumn(2);  // edit

                NameButton.Click += OnButtonActionClick;
                EditButton.Click += OnButtonEditClick;

                NameButton.FixedWidth = false;
                EditButton.FixedWidth = false;

                extender.AddColumn(NameButton);
                extender.AddColumn(EditButton);
            }

            // Widths are fractions of the control's current width, so at 400 pixels wide the three
            // columns come out 300, 20 and 20.
            listView1.Columns.Clear();

            listView1.Columns.Add("NAME", "Date Range", (int)(listView1.Width * .75));
            listView1.Columns.Add("ACTION", "", (int)(listView1.Width * .05));
            listView1.Columns.Add("EDIT", "", (int)(listView1.Width * .05));

            foreach (DateRange dateRange in BillingDateRangesProperty.DateRanges)
            {
                ListViewItem lvItem = listView1.Items.Add(dateRange.ToString());
                // The Tag carries the DateRange itself. OnButtonEditClick reads it back from here,
                // while removal parses the row text instead.
                lvItem.Tag = dateRange;
                lvItem.ImageIndex = 0;

                lvItem.SubItems.Add("Remove...");
                lvItem.SubItems.Add("Edit...");
            }

            // The add row has no Tag and no third sub-item, so an edit click on it stops at the
            // Tag check in OnButtonEditClick.
            listView1.Items.Add(ADD_NEW_DATERANGE).SubItems.Add("Add...");

            bInRebuild = false;
        }

        public void QueryDateRanges()
        {
            // Reloads from the data source through a fresh BillingRateSet; Rebuild must follow for
            // the list to show the change.
            BillingDateRangesProperty = new BillingRateSet(Program.GlobalVars).GetDateRangesPropertyValue();
        }

        private void ListView1_MouseClick(object sender, MouseEventArgs e)
        {
            SetupSelectedItem();

            ListViewHitTestInfo lvi = listView1.HitTest(e.X, e.Y);
            if (lvi == null) return;
            if (lvi.Item == null) return;
            if (lvi.SubItem != null)
            {
                if (lvi.SubItem.Text == "Add..." ||
                    lvi.SubItem.Text == "Remove..." ||
                    lvi.SubItem.Text == "View..." ||
                    lvi.SubItem.Text == "Edit..." ||
                    lvi.SubItem.Text == ADD_NEW_DATERANGE)
                {
                    return;
                }
            }
        }

        private void ListView1_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
        }

        private void ListView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listView1.SelectedItems == null) return;
            if (listView1.SelectedItems.Count == 0) return;
            // Selection changes raised while Rebuild clears and refills the items are dropped
            // here.
            if (bInRebuild) return;

            SetupSelectedItem();
        }

        private void SetupSelectedItem()
        {
        }

        private void OnButtonActionClick(object sender, ListViewColumnMouseEventArgs e)
        {
            if (e == null) return;
            if (e.SubItem == null) return;
            if (string.IsNullOrEmpty(e.SubItem.Text)) return;

            // For a range row this is the DateRange's ToString output, which the Remove... case
            // parses back into a range.
            String sName = e.Item.Text;

            // Only the ACTION column's captions are acted on; any other text falls through to the
            // row reset below.
            switch (e.SubItem.Text)
            {
                case "Add...":
                    DateRange DateRangeNew;

                    // A blank DateRange is passed so the prompt offers its default dates.
                    if (PromptForDateRange(new DateRange(), out DateRangeNew))
                    {
                        String sMsg = "";
                        if (new BillingRateSet(Program.GlobalVars).AddNewDateRange(DateRangeNew, out sMsg))
                        {
                            QueryDateRanges();
                            Rebuild();
                        } else
                        {
                            MessageBox.Show(sMsg);
                        }
                    }
                    break;

                case "Remove...":
                    if (string.IsNullOrEmpty(sName)) return;
                    // Deleting takes two confirmations: this Yes/No box, then
                    // Globals.PromptDoubleVerifyDelete. Declining either one leaves the data
                    // untouched.
                    if (MessageBox.Show("Are you sure you wish to delete the date range?" + Environment.NewLine + Environment.NewLine + "This will remove all client and salary rates for this range." + Environment.NewLine + Environment.NewLine + "This cannot be undone!" + Environment.NewLine + Environment.NewLine + sName, "Delete Date Range", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        if (!Globals.PromptDoubleVerifyDelete("Delete Date Range", "Delete client and salaray rates for the entire date range?", "YES")) return;

                        DateRange DateRange = null;
                        // The range is rebuilt by parsing the row text rather than taken from the
                        // Tag. The text DateRange.ToString produces must therefore be accepted by
                        // ParseDateRange, or removal is refused with a three-second notice.
                        if (!cysafen.Globals.ParseDateRange(sName, out DateRange))
                        {
                            AutoClosingMessageBox.Show("Date range format not valid: " + sName, null, 3000, MessageBoxButtons.OK, DialogResult.None);
                            return;
                        }

                        String sMsg = "";
                        if (new BillingRateSet(Program.GlobalVars).DeleteDateRange(DateRange, out sMsg))
                        {
                            QueryDateRanges();
                            Rebuild();
                        } else
                        {
                            MessageBox.Show(sMsg);
                        }
                    }
                    break;
            }

            // Runs after both cases and for unknown captions, clearing the selection and selecting
            // the first row. The early returns inside Remove... skip it.
            SelectRow(0);
        }

        /// <summary>
        /// Clears every selection first, so an index outside 0 to Count-1 leaves nothing selected.
        /// </summary>
        private void SelectRow(int idxRow)
        {
            foreach (ListViewItem lvItem in listView1.Items)
            {
                lvItem.Selected = false;
            }
            if (idxRow < 0) return;
            if (idxRow >= listView1.Items.Count) return;
            listView1.Items[idxRow].Selected = true;
        }

        private void OnButtonEditClick(object sender, ListViewColumnMouseEventArgs e)
        {
            if (e == null) return;
            if (e.Item == null) return;

            // Rows without a DateRange in their Tag, such as the add row, are ignored.
            DateRange DateRangeOld = e.Item.Tag as DateRange;
            if (DateRangeOld == null) return;

            DateRange DateRangeNew;
            if (PromptForDateRange(DateRangeOld, out DateRangeNew))
            {
                String sMsg = "";
                // The old range from the Tag and the edited one are both handed to
                // UpdateDateRange. On failure its message is shown and the list is left as it was.
                if (new BillingRateSet(Program.GlobalVars).UpdateDateRange(DateRangeOld, DateRangeNew, out sMsg))
                {
                    QueryDateRanges();
                    Rebuild();
                } else
                {
                    MessageBox.Show(sMsg);
                }
            }
        }

        /// <summary>
        /// Asks for a start date and then an end date in two modal prompts. It returns true with
        /// DateRangeNew built from them only when both prompts are confirmed, both parse as dates
        /// and both years are 1970 or later. Any cancel, bad format or earlier year returns false
        /// with DateRangeNew left as an empty DateRange.
        /// </summary>
        protected bool PromptForDateRange(DateRange DateRangeOld, out DateRange DateRangeNew)
        {
            DateRangeNew = new DateRange();

            FormPromptValue fpvStart = new FormPromptValue();
            // An old start year of 1970 or earlier counts as unset and is replaced by the date
            // from Globals.NextYear().
            fpvStart.sValue = (DateRangeOld.StartDate.Year <= 1970) ? cysafen.Globals.NextYear().ToShortDateString() : DateRangeOld.StartDate.ToShortDateString();
            fpvStart.sTitle = "Starting Date";
            fpvStart.sPrompt = "Enter the starting date for the range";

            if (fpvStart.ShowDialog() == DialogResult.OK)
            {
                if (!cysafen.Globals.IsValidDate(fpvStart.sValue))
                {
                    AutoClosingMessageBox.Show("Oops, bad date format: " + fpvStart.sValue, null, 3000, MessageBoxButtons.OK, DialogResult.None);
                    return false;
                }

                DateTime dtStart = cysafen.Globals.StringToDateTime(fpvStart.sValue);
                // A year before 1970 is refused without any message, unlike a bad format.
                if (dtStart.Year < 1970)
                {
                    return false;
                }

                FormPromptValue fpvEnd = new FormPromptValue();
                // With no usable old end date the default is one year after the start less a day,
                // so a start on the first day of a year suggests the last day of that year.
                fpvEnd.sValue = (DateRangeOld.EndDate.Year <= 1970) ? dtStart.AddYears(1).AddDays(-1).ToShortDateString() : DateRangeOld.EndDate.ToShortDateString();
                fpvEnd.sTitle = "Ending Date";
                fpvEnd.sPrompt = "Enter the end date for the range";

                if (fpvEnd.ShowDialog() == DialogResult.OK)
                {
                    if (!cysafen.Globals.IsValidDate(fpvEnd.sValue))
                    {
                        AutoClosingMessageBox.Show("Oops, bad date format: " + fpvEnd.sValue, null, 3000, MessageBoxButtons.OK, DialogResult.None);
                        return false;
                    }

                    DateTime dtEnd = cysafen.Globals.StringToDateTime(fpvEnd.sValue);
                    if (dtEnd.Year < 1970)
                    {
                        return false;
                    }

                    DateRangeNew = new DateRange(dtStart, dtEnd);

                    return true;
                }
            }
            return false;
        }

    }
}
