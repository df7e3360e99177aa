/*
 * Provides a search box that slides out from a search button at the parent's top-right corner and
 * reports the typed text to subscribers through SearchTextChanged. A click on the button, or Open,
 * starts a 10 ms animation timer that widens the text box in 10-pixel steps up to 200 while moving
 * it left of the button, and hiding shrinks it back to zero. Typing is debounced by a 250 ms timer
 * before a search-all event fires, while Enter, F3 and Shift+F3 fire events at once. After each
 * non-empty search a second timer later sends an empty search, and every show starts a two-minute
 * timer that hides the box again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Drawing.Text;
using System.Windows.Forms.VisualStyles;
using WeifenLuo.WinFormsUI.Docking;
using cysafen;
using st;


namespace st
{
    public partial class SearchUserControl : UserControl
    {
        /// <summary>
        /// Drives the slide animation; its Tag holds "show" or "hide" so the tick handler knows
        /// which way to resize.
        /// </summary>
        private System.Windows.Forms.Timer AnimateSearchBoxTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Debounces typing: every change restarts it, so the event fires only once 250 ms pass
        /// without another change.
        /// </summary>
        private System.Windows.Forms.Timer TextChangedTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// After a non-empty search, sends an empty search event once the delay elapses.
        /// </summary>
        private System.Windows.Forms.Timer TempHighlightTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// When true, the control is sent behind its siblings once fully hidden.
        /// </summary>
        public bool bAllowSendToBack = true;
        /// <summary>
        /// Delay before the empty follow-up search, 10 × 60 × 1000 = 600000 ms by default; a value
        /// of 100 or less turns the follow-up off.
        /// </summary>
        public int nTempHighlightMilliseconds = 10 * 60 * 1000;

        [Description("Occurs when search text has changed")]
        public event SearchTextEventHandler SearchTextChanged;


        public delegate void SearchTextEventHandler(object sender, SearchTextEventArgs e);

        /// <summary>
        /// Starts collapsed with a zero-width text box, so the first show animates from nothing,
        /// and the button shows only its image.
        /// </summary>
        public SearchUserControl()
        {
            InitializeComponent();
            SearchButton.Image = Images.GetImageByPreferredSizeStatic(Images.SEARCH, 24);
            SearchButton.Text = "";
            SearchButton.bDrawBackgroundOnPaint = false;
            SearchTextBox.Width = 0;
            SearchTextBox.LostFocus += SearchTextBox_LostFocus;

        }

        

        public void Open()
        {
            SearchButton.PerformClick();
        }

        private void SearchButton_Click(object sender, EventArgs e)
        {
            ShowHideSearchBox(true);
            SearchTextBox.Focus();
            // Reopening repeats the search only when at least two characters are already in the
            // box.
            if (!String.IsNullOrEmpty(SearchTextBox.Text) && SearchTextBox.Text.Length > 1)
            {
                FireSearchTextChanged(true, false, false);
            }
        }

        private void SearchTextBox_Leave(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Closes the box unless focus has moved to a TextBox on the main form; focus going
        /// anywhere else, or leaving the form, hides it.
        /// </summary>
        private void SearchTextBox_LostFocus(object sender, EventArgs e)
        {
            // Here we detect if the focus is being transferred to another child control on the main
            // form or else if we leave the search box altogether by leaving the form
            // if leaving the search box altogether we close the control

            Control nCtrlFocus = Globals.FindFocusedControl(Form1.MainForm);

            // we ignore focus moving to another text box
            if (nCtrlFocus != null && nCtrlFocus is TextBox)
            {
                return;
            }
            else
            {
                ShowHideSearchBox(false);
            }


        }

        private void SearchTextBox_TextChanged(object sender, EventArgs e)
        {
            string sSearchText = ((TextBox)sender).Text;

            // reset the timer
            TextChangedTimer.Stop();
            // A fresh timer is made on every change; the previous one is only stopped, so its
            // pending tick never arrives.
            TextChangedTimer = new System.Windows.Forms.Timer();
            TextChangedTimer.Interval = 250;
            TextChangedTimer.Tick += TextChangedTimer_Tick;
            TextChangedTimer.Start();
        }

        private void TextChangedTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so the debounce fires once per pause rather than every 250 ms.
            TextChangedTimer.Stop();

            FireSearchTextChanged(true, false, false);
        }

        private void FireSearchTextChanged(bool bSearchAll, bool bSearchNext, bool bSearchPrev)
        {
            // Leading and trailing spaces are removed before subscribers see the text.
            string strSearchText = SearchTextBox.Text.Trim();
            if (strSearchText == null)
            {
                strSearchText = "";
            }

            this.FireSearchTextChanged(new SearchTextEventArgs(strSearchText, bSearchAll, bSearchNext, bSearchPrev));

            // set up a temporary highlight timer
            TempHighlightTimer.Stop();
            // An empty search stops any pending follow-up without starting a new one, and so does
            // a delay of 100 ms or less.
            if (nTempHighlightMilliseconds > 100 && (!String.IsNullOrEmpty(strSearchText)))
            {
                TempHighlightTimer = new System.Windows.Forms.Timer();
                TempHighlightTimer.Interval = nTempHighlightMilliseconds;
                TempHighlightTimer.Tick += TempHighlightTimer_Tick;
                TempHighlightTimer.Start();
            }
        }

        private void TempHighlightTimer_Tick(object sender, EventArgs e)
        {
            TempHighlightTimer.Stop();
            // Reports empty text with search-all set, the same arguments a cleared box produces.
            this.FireSearchTextChanged(new SearchTextEventArgs("", true, false, false));
        }

        /// <summary>
        /// Raises the event only when a handler is attached; otherwise nothing happens.
        /// </summary>
        protected virtual void FireSearchTextChanged(SearchTextEventArgs e)
        {
            if (SearchTextChanged != null)
            {
                SearchTextChanged(this, e);
            }

        }

        private void SearchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Keys are intercepted only while the text box has focus; returning true keeps them from
        /// being processed further, and any other key goes to the base handling.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (this.SearchTextBox.Focused)
            {
                if (keyData == Keys.Escape)
                {
                    ShowHideSearchBox(false);
                    return true;
                }
                else if (keyData == Keys.Enter)
                {
                    FireSearchTextChanged(true, false, false);
                    return true;
                }
                else if (keyData == Keys.F3 || keyData == (Keys.F3 | Keys.Shift))
                {
                    // F3 alone gives (false, true, false) and Shift+F3 gives (false, false, true).
                    bool bShift = keyData == (Keys.F3 | Keys.Shift);
                    FireSearchTextChanged(false, !bShift, bShift);
                    return true;
                }
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Restarting the animation timer lets a show reverse a hide that is under way, and the
        /// reverse, since each tick reads its direction only from its own Tag.
        /// </summary>
        private void ShowHideSearchBox(bool bShow)
        {
            AnimateSearchBoxTimer.Stop();
            AnimateSearchBoxTimer = new System.Windows.Forms.Timer();
            AnimateSearchBoxTimer.Interval = 10;
            AnimateSearchBoxTimer.Tag = bShow ? "show" : "hide";
            AnimateSearchBoxTimer.Tick += AnimateSearchBoxTimer_Tick;
            AnimateSearchBoxTimer.Start();

            if (bShow)
            {
                // Each show starts its own close timer, referenced only through its Tick
                // subscription.
                Timer CloseSeachBoxTimer = new Timer();
                CloseSeachBoxTimer.Interval = 120 * 1000; // 2 minutes

                CloseSeachBoxTimer.Tick += CloseSeachBoxTimer_Tick;
                CloseSeachBoxTimer.Start();
            }
        }

        private void CloseSeachBoxTimer_Tick(object sender, EventArgs e)
        {
            // The sender tells which close timer fired, since no field holds it.
            Timer nTimer = sender as Timer;
            if (nTimer == null) return;
            nTimer.Stop();
            ShowHideSearchBox(false);
            if (Parent != null)
                Parent.Focus();
            
        }

        private void AnimateSearchBoxTimer_Tick(object sender, EventArgs e)
        {
            if (SearchTextBox == null) return;
            // A tick arriving after disposal stops the timer so it does not keep firing.
            if (IsDisposed) { 
                if (AnimateSearchBoxTimer != null)
                    AnimateSearchBoxTimer.Stop();
                return; 
            }
            if (SearchTextBox.IsDisposed) return;
            if (SearchButton.IsDisposed) return;
            if (sender == null) return;
            if (!(sender is System.Windows.Forms.Timer)) return;


            Timer nTimer = (Timer)sender;

            bool bShow = nTimer.Tag.ToString() == "show";
            // Set visible on every tick, hiding included; at zero width the box takes up no space.
            SearchTextBox.Visible = true;

            // Stops at width 200 or more when showing, or at zero when hiding; otherwise moves one
            // step.
            if ((bShow && SearchTextBox.Width >= 200) || (!bShow && SearchTextBox.Width == 0))
            {
                nTimer.Stop();
                if (bShow)
                {
                    BringToFront();
                }
                else
                {
                    if (bAllowSendToBack)
                    {
                        SendToBack();
                    }
                    if (Parent != null)
                        Parent.Refresh();
                }
                SetupAutoComplete(bShow);

            }
            else
            {
                // From width 0, twenty ticks of +10 reach 200, roughly 200 ms at the 10 ms
                // interval; the next line keeps shrinking from going below zero.
                SearchTextBox.Width += bShow ? 10 : -10;
                SearchTextBox.Width = Math.Max(SearchTextBox.Width, 0);

                // Keeps the box's right edge 10 pixels left of the button: with the button at X
                // 221 and width 200, the box sits at X 11.
                SearchTextBox.Location = new Point(SearchButton.Location.X - SearchTextBox.Width - 10, SearchTextBox.Location.Y);

                if (bShow)
                {
                    // Focus is reapplied each step so typing can start while the box is still
                    // widening.
                    SearchTextBox.Focus();
                }
                else
                {
                    SetupAutoComplete(false);
                }
            }

        }

        /// <summary>
        /// Subscribes to the parent's resizing so the control stays in the top-right corner.
        /// </summary>
        private void SearchUserControl_Load(object sender, EventArgs e)
        {
            if (Parent != null)
            {
                Parent.Resize += Parent_Resize;
            }
            MoveToParentTopRight();
        }
        private void Parent_Resize(object sender, EventArgs e)
        {
            MoveToParentTopRight();
        }
        private void MoveToParentTopRight()
        {
            if (Parent == null)
            {
                return;
            }

            // Anchoring is off during the move and set to top-right afterwards; with a parent 800
            // wide and this control 250 wide, the control lands at X 550, Y 2.
            Anchor = AnchorStyles.None;
            Location = new Point(Parent.Bounds.Width - Width, 2);
            Anchor = AnchorStyles.Top | AnchorStyles.Right;
        }
        /// <summary>
        /// Auto-complete is attached only while the box is shown; hiding clears the mode, the
        /// source and the list.
        /// </summary>
        private void SetupAutoComplete(bool bShow)
        {
            if (bShow)
            {
                string[] MyCollection = { "aaa", "xxx" };
                AutoCompleteStringCollection source = new AutoCompleteStringCollection();
                source.AddRange(MyCollection);
                SearchTextBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                SearchTextBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
                SearchTextBox.AutoCompleteCustomSource = source;
            }
            else
            {
                SearchTextBox.AutoCompleteMode = AutoCompleteMode.None;
                SearchTextBox.AutoCompleteSource = AutoCompleteSource.None;
                SearchTextBox.AutoCompleteCustomSource = null;

            }

        }
    }

    /// <summary>
    /// Callers in this control set exactly one of the three flags, which selects search all, next
    /// or previous.
    /// </summary>
    public class SearchTextEventArgs : EventArgs
    {
        public string sSearchText = "";
        public bool bSearchAll = true;
        public bool bSearchNext = false;
        public bool bSearchPrev = false;

        public SearchTextEventArgs(string text, bool searchall, bool searchnext, bool searchprev)
        {
            sSearchText = text;
            bSearchAll = searchall;
            bSearchNext = searchnext;
            bSearchPrev = searchprev;
        }
    }
}
