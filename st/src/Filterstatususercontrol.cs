/*
 * Displays the current filter as a bold title label, followed by a row of removable detail chips,
 * an optional greyed auto-filter chip and a close button that clears every filter. Rebuild is the
 * entry point. It fills a new FilterStatus from the dock content's display options, recreates the
 * chips, places the close button after the rightmost chip and widens the control to fit. The
 * public delete and filter methods change DockContent.DisplayOptions and then call Rebuild.
 * DockContent must therefore be assigned before Rebuild or any of those methods run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using cysafen;

namespace st
{
    /// <summary>
    /// Shows the current filter with its detail parts and close buttons
    /// </summary>
    public class FilterStatusUserControl : UserControl
    {
        /// <summary>
        /// Chip for FilterStatus.sAutoFilter, or null when there is no auto filter. It is a
        /// FilterDetailUserControl in Controls, so the rightmost-position scan also counts it.
        /// </summary>
        FilterDetailUserControl AutoFilterLabel;

        public BaseDockContent DockContent;

        private IContainer components;
        protected Label FilterDetailLabel;
        protected Label FilterLabel;

        /// <summary>
        /// Replaced on every Rebuild; this initial instance is only a placeholder until the first
        /// rebuild.
        /// </summary>
        FilterStatus FilterStatus = new FilterStatus(Program.GlobalVars);

        //s ctor
        //--------------------------------------------------------------
        public FilterStatusUserControl()
        {
            this.InitializeComponent();
        }

        //s Rebuild
        public void Rebuild()
        {
            // A new status is built each time and filled from the dock content's current options,
            // so parts from an earlier filter are not carried over.
            FilterStatus = new FilterStatus(Program.GlobalVars);
            FilterStatus.FillStatus(DockContent.DisplayOptions);
            this.FilterLabel.Text = FilterStatus.FilterLabel;
            this.FilterDetailLabel.Text = FilterStatus.FilterDetails;
            FilterLabel.Visible = true;
            // When filtered, the plain detail label is hidden and the per-part chips stand in its
            // place; otherwise the FilterDetails text is shown.
            if (FilterStatus.IsFiltered())
            {
                FilterDetailLabel.Visible = false;
            }
            else
            {
                FilterDetailLabel.Visible = true;
            }

            // The chips must exist before the close button is fetched, because the button
            // positions itself after the rightmost chip. The width update comes last so it
            // includes the button.
            AddAllDetailControls();
            ImageButton ib = GetFilterCloseButton();
            if (ib != null)
                ib.Visible = FilterStatus.IsFiltered();
            UpdateWidthFromControls();
            this.Refresh();
            this.FilterDetailLabel.Refresh();

        }

        //s GetFilterCloseButton
        private ImageButton GetFilterCloseButton()
        {
            // The button is created only once, on the first call, and found again by name
            // afterwards; its bounds are recomputed on every call.
            ImageButton ib =
                Globals.FindControl(this.Controls, "FilterCloseButton") as ImageButton;
            // if button not found create it
            if (ib == null)
            {
                ib = new ImageButton();
                ib.Name = "FilterCloseButton";
                ib.bDrawBackgroundOnPaint = false;
                ib.Image = Images.GetImageStatic(Images.REMOVE);
                ib.Click += new EventHandler(this.FilterCloseButton_Click);
                this.Controls.Add(ib);
                ToolTip tip = new ToolTip();
                tip.SetToolTip(ib, "Remove this filter");
            }
            //...filter details label top is always at same place
            FilterDetailLabel.Bounds =
                    new Rectangle(FilterLabel.Bounds.Right,
                                                        FilterLabel.Bounds.Bottom - FilterDetailLabel.Bounds.Height,
                                                        FilterDetailLabel.Bounds.Width, FilterDetailLabel.Bounds.Height);


            // Bottom-aligns the button with the title label; for example, a label bottom of 26 and
            // a button height of 16 give y = 10.
            int nButtonY = FilterLabel.Bottom - ib.Height;
            // Four pixels right of the furthest chip, or x = 4 when no chip exists, because the
            // scan then returns 0.
            int nControlLeft = GetRightMostDetailControlPos();
            ib.Bounds = new Rectangle(nControlLeft + 4,
                                                            nButtonY,
                                                            16, ib.Height);
            return ib;
        }

        //s FilterCloseButton_Click
        private void FilterCloseButton_Click(object sender, EventArgs e)
        {
            DockContent.ClearFilters();
        }

        //s DisposeAllDetailUserControls
        private void DisposeAllDetailUserControls()
        {
            if (AutoFilterLabel != null)
            {
                this.Controls.Remove(AutoFilterLabel);
                AutoFilterLabel.Dispose();
            }
            AutoFilterLabel = null;

            // Walks backwards because removing a control shifts the indices of the ones after it.
            for (int i = this.Controls.Count - 1; i >= 0; i--)
            {
                Control c = this.Controls[i];
                FilterDetailUserControl fc = c as FilterDetailUserControl;
                if (fc != null)
                {
                    this.Controls.Remove(c);
                    fc.Dispose();
                }
            }

            
        }

        //...detail value labels and close buttons
        //s AddAllDetailControls
        private void AddAllDetailControls()
        {
            this.DisposeAllDetailUserControls();


            // DetailParts and DetailKeys are read by the same index, so DetailKeys must have at
            // least as many entries as DetailParts.
            for (int i = 0; i < FilterStatus.DetailParts.Count; i++)
            {
                string sValue = FilterStatus.DetailParts[i];
                string sKeyval = FilterStatus.DetailKeys[i];

                FilterDetailUserControl fdc = new FilterDetailUserControl();
                fdc.FilterStatusUserControl = this;
                fdc.DetailLabel.Text = sValue;
                fdc.sDetailPartsValue = sValue;
                fdc.sDetailPartsKey = sKeyval;
                // The delete button overlaps the label's right edge by 5 px. For example, a label
                // spanning 0 to 50 with a 16 px button puts the button at 45 to 61, and the chip
                // width becomes 61 − 0 − 3 = 58.
                fdc.DeleteButton.Bounds = new Rectangle(fdc.DetailLabel.Right - 5,
                                                                                                0,
                                                                                                fdc.DeleteButton.Width,
                                                                                                fdc.DeleteButton.Height);
                fdc.Width = fdc.DeleteButton.Right - fdc.DetailLabel.Left + -3;
                // Every part except the last gets a trailing comma, added after the chip width has
                // already been set.
                if (i < FilterStatus.DetailParts.Count - 1)
                    fdc.DetailLabel.Text += ",";

                this.Controls.Add(fdc);
            }
            Point pt;
            this.SetDetailControlBounds(out pt);
            AddAutofilterLabel(pt);

        }

        //s SetDetailControlBounds
        private void SetDetailControlBounds(out Point NextControlBottomLeftPt)
        {
            if (AutoFilterLabel != null)
                this.Controls.Remove(AutoFilterLabel);
            AutoFilterLabel = null;

            // Chips are laid out left to right, starting at the title's right edge. They all share
            // the y of the first chip, which bottom-aligns them with the title.
            int X = FilterLabel.Bounds.Right;
            int nYPos = -1;

            // With no chips, the out point stays at the title's bottom-right corner; otherwise it
            // moves to the right end of the last chip.
            NextControlBottomLeftPt = new Point(X, FilterLabel.Bottom);
            foreach (Control c in this.Controls)
            {
                FilterDetailUserControl dc = c as FilterDetailUserControl;
                if (dc != null)
                {
                    if (nYPos == -1)
                        nYPos = FilterLabel.Bottom - dc.Height;
                    dc.Bounds = new Rectangle(X, nYPos, dc.Width, dc.Height);
                    dc.BringToFront();
                    X = X + dc.Width;
                    NextControlBottomLeftPt = new Point(X, FilterLabel.Bottom);
                }
            }
        }

        //s AddAutofilterLabel
        private void AddAutofilterLabel(Point BottomLeftPt)
        {
            if (AutoFilterLabel != null)
            {
                this.Controls.Remove(AutoFilterLabel);
                AutoFilterLabel.Dispose();
            }
            AutoFilterLabel = null;
            // An empty or null auto filter leaves AutoFilterLabel null and adds nothing.
            if (string.IsNullOrEmpty(FilterStatus.sAutoFilter))
                return;

            AutoFilterLabel = new FilterDetailUserControl();
            AutoFilterLabel.DetailLabel.Text = FilterStatus.sAutoFilter;
            AutoFilterLabel.DetailLabel.ForeColor = SystemColors.ControlDark;
            AutoFilterLabel.DeleteButton.Visible = false; // delete button not available on autofilter
            // Placed where the last chip ended and bottom-aligned with the title; the width is
            // then narrowed to the label's own width, since the delete button is hidden.
            AutoFilterLabel.Bounds = new Rectangle(BottomLeftPt.X, FilterLabel.Bottom - AutoFilterLabel.Height, AutoFilterLabel.Width, AutoFilterLabel.Height);
            AutoFilterLabel.Width = AutoFilterLabel.DetailLabel.Width;
            this.Controls.Add(AutoFilterLabel);
        }

        // for close button
        //s GetRightMostDetailControlPos
        private int GetRightMostDetailControlPos()
        {
            // Starts at 0, so the result is 0 when no detail chip is present.
            int x = 0;
            foreach (Control c in this.Controls)
            {
                FilterDetailUserControl dc = c as FilterDetailUserControl;
                if (dc != null)
                {
                    x = Math.Max(x, dc.Right);
                }
            }
            return x;
        }


        //s UpdateWidthFromControls
        private void UpdateWidthFromControls()
        {
            // Every child counts, including hidden ones such as the close button when nothing is
            // filtered.
            int nFilterStatusRight = 0;
            foreach (Control c in this.Controls)
            {
                if (c.Bounds.Right > nFilterStatusRight)
                    nFilterStatusRight = c.Bounds.Right;
            }
            // Adds 20 px of padding to the right of the rightmost child.
            this.Width = nFilterStatusRight + 20;
        }


        //s DeleteFilterByIndex
        public void DeleteFilterByIndex(int idx)
        {
            // An out-of-range index in either list is ignored. Unlike DeleteFilterByKey, this
            // method only rebuilds this control and does not save the filter or schedule a rebuild
            // of the dock content.
            if (idx < 0) return;
            if (idx >= FilterStatus.DetailParts.Count) return;
            if (idx >= FilterStatus.DetailKeys.Count) return;
            string sKey = FilterStatus.DetailKeys[idx];
            DockContent.DisplayOptions.RemoveFilter(sKey);
            Rebuild();
        }


        //s DeleteFilterByKey
        public void DeleteFilterByKey(string sKey)
        {
            DockContent.DisplayOptions.RemoveFilter(sKey);
            DockContent.SaveFilterToReg();
            // Asks the dock content to rebuild after 100 ms, then immediately rebuilds this
            // control from the changed options.
            DockContent.RebuildOnTimer(true, 100);
            Rebuild();
        }

        //s FilterByKey
        public void FilterByKey(string sKey, TreeListItem TreeListItem)
        {
            if (string.IsNullOrEmpty(sKey)) return;
            if (TreeListItem == null) return;
            // The item's Value is passed as a string, or as null when it is not a string.
            DockContent.DisplayOptions.SetFilterValue(sKey, TreeListItem.Value as string);
            DockContent.SaveFilterToReg();
            DockContent.RebuildOnTimer(true, 100);
            Rebuild();
        }


        //s GetFilterChoicesByKey
        public List<TreeListItem> GetFilterChoicesByKey(string sKey, int nShowActive)
        {
            return DockContent.GetFilterChoices(sKey, nShowActive);
        }

        //s FilterLabel_Click
        private void FilterLabel_Click(object sender, EventArgs e)
        {

        }

        //s FilterLabel_DoubleClick
        private void FilterLabel_DoubleClick(object sender, EventArgs e)
        {
            // Double-clicking the title opens the main form's filter view.
            Form1.MainForm.ShowFilterView();
        }

        //s Dispose
        protected override void Dispose(bool disposing)
        {
            // Only the designer components container is disposed here; child controls are released
            // by the base class.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //s InitializeComponent
        private void InitializeComponent()
        {
            this.FilterDetailLabel = new Label();
            this.FilterLabel = new Label();
            this.SuspendLayout();
            // 
            // FilterDetailLabel
            // 
            this.FilterDetailLabel.AutoSize = true;
            this.FilterDetailLabel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.FilterDetailLabel.Location = new Point(116, 3);
            this.FilterDetailLabel.Name = "FilterDetailLabel";
            this.FilterDetailLabel.Size = new Size(0, 20);
            this.FilterDetailLabel.TabIndex = 17;
            // 
            // FilterLabel
            // 
            this.FilterLabel.AutoSize = true;
            this.FilterLabel.Font = new Font("Microsoft Sans Serif", 16F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.FilterLabel.Location = new Point(0, 0);
            this.FilterLabel.Name = "FilterLabel";
            this.FilterLabel.Size = new Size(60, 26);
            this.FilterLabel.TabIndex = 16;
            this.FilterLabel.Text = "------";
            this.FilterLabel.Click += new EventHandler(this.FilterLabel_Click);
            this.FilterLabel.DoubleClick += new EventHandler(this.FilterLabel_DoubleClick);
            // 
            // FilterStatusUserControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.FilterDetailLabel);
            this.Controls.Add(this.FilterLabel);
            this.Name = "FilterStatusUserControl";
            this.Size = new Size(268, 30);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
