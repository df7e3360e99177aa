/*
 * Keeps a comma-joined list of attachment paths and shows it in a details ListView, with a
 * "Remove..." and a "View..." button column on each row and two trailing rows for attaching a file
 * or a folder. A file preview control below mirrors the same list. AddAttachment, RemoveAttachment
 * and ReplaceAttachment change only the string, so Rebuild must be called afterwards to refresh
 * the rows. Selecting a row passes the list and the row index to the preview. A click in the
 * preview selects the matching row, and bInEvent is set meanwhile so that Rebuild is skipped. Path
 * matching ignores case and skips empty segments.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using cysafen;

namespace st
{
    public partial class AttachmentsUserControl : UserControl
    {
        /// <summary>
        /// Paths joined by commas. Row indexes in the list view follow the order of the non-empty
        /// entries here.
        /// </summary>
        public string sAttachments = "";

        /// <summary>
        /// Created on the first Rebuild only, so the button columns and their Click handlers are
        /// never registered twice.
        /// </summary>
        ListViewExtender extender = null;
        /// <summary>
        /// True while a preview click handler is changing the row selection. Rebuild returns
        /// immediately while it is set.
        /// </summary>
        bool bInEvent = false;

        public AttachmentsUserControl()
        {
            InitializeComponent();
            // Preview clicks come back here so that the list selection follows the preview.
            filePreviewUserControl1.FileClick += FilePreviewUserControl1_FileClick;
            filePreviewUserControl1.FileDoubleClick += FilePreviewUserControl1_FileDoubleClick;
        }

        /// <summary>
        /// Null or empty paths are ignored, and so are paths already present in any letter case. A
        /// comma is added only when the list is not empty: adding "a.txt" to "" gives "a.txt", and
        /// then adding "b.txt" gives "a.txt,b.txt".
        /// </summary>
        public void AddAttachment(string sAttachment)
        {
            if (String.IsNullOrEmpty(sAttachment))
            {
                return;
            }
            if (HasAttachment(sAttachment))
            {
                return;
            }
            if (!String.IsNullOrEmpty(sAttachments))
            {
                sAttachments += ",";
            }
            sAttachments += sAttachment;
        }

        /// <summary>
        /// Rebuilds the string without the first case-insensitive match and drops empty segments
        /// along the way. For example, removing "A.TXT" from "a.txt,,b.txt" gives "b.txt". The
        /// HasAttachment check makes a path that is not present a no-op, so in that case the string
        /// is not rewritten.
        /// </summary>
        public void RemoveAttachment(string sAttachment)
        {
            if (String.IsNullOrEmpty(sAttachment))
            {
                return;
            }
            if (String.IsNullOrEmpty(sAttachments))
            {
                return;
            }
            if (!HasAttachment(sAttachment))
            {
                return;
            }
            List<string> list = new List<string>();
            bool bRemoved = false;
            foreach (string s in sAttachments.Split(new char[] { ',' }))
            {
                if (String.IsNullOrEmpty(s)) continue;
                if (!bRemoved && String.Compare(sAttachment, s, true) == 0)
                {
                    bRemoved = true;
                    continue;
                }
                list.Add(s);
            }
            sAttachments = String.Join(",", list.ToArray());
        }

        /// <summary>
        /// idx is a position in the list returned by Globals.StringToList, and indexes out of range
        /// are ignored. Empty or null replacement text is also ignored, so clearing a label cannot
        /// blank an entry.
        /// </summary>
        public void ReplaceAttachment(int idx, string sAttachment)
        {
            if (String.IsNullOrEmpty(sAttachment))
            {
                return;
            }
            if (String.IsNullOrEmpty(sAttachments))
            {
                return;
            }
            List<string> list = Globals.StringToList(sAttachments, ',');
            if (idx < 0 || idx >= list.Count)
            {
                return;
            }
            list[idx] = sAttachment;
            sAttachments = Globals.ListToString(list, ",");
        }

        /// <summary>
        /// Reconfigures the ListView on every call. Each handler is removed before it is added, so
        /// repeated calls leave exactly one subscription per event.
        /// </summary>
        public void Rebuild()
        {
            if (bInEvent)
            {
                return;
            }
            listView1.Items.Clear();
            listView1.View = System.Windows.Forms.View.Details;
            listView1.LabelEdit = true;
            // A new one-image list is built on each call, and every attachment row uses image
            // index 0.
            ImageList il = new ImageList();
            il.Images.Add(new Bitmap(Images.GetImageStatic(Images.DOCUMENT_ENABLED)));
            listView1.SmallImageList = il;
            listView1.FullRowSelect = true;
            listView1.SelectedIndexChanged -= ListView1_SelectedIndexChanged;
            listView1.SelectedIndexChanged += ListView1_SelectedIndexChanged;
            listView1.AfterLabelEdit -= ListView1_AfterLabelEdit;
            listView1.AfterLabelEdit += ListView1_AfterLabelEdit;
            // The ListViewExtender constructor throws unless View is Details, so this block has to
            // run after the View is set above.
            if (extender == null)
            {
                extender = new ListViewExtender(listView1);
                ListViewButtonColumn action = new ListViewButtonColumn(1);
                ListViewButtonColumn view = new ListViewButtonColumn(2);
                action.Click += OnButtonActionClick;
                view.Click += OnButtonViewClick;
                action.FixedWidth = false;
                view.FixedWidth = false;
                extender.AddColumn(action);
                extender.AddColumn(view);
            }
            listView1.Columns.Clear();
            // Widths come from the current control width. At a width of 268 this gives 227, 13 and
            // 13 pixels.
            listView1.Columns.Add("NAME", "File Path", (int)(listView1.Width * 0.85));
            listView1.Columns.Add("ACTION", "", (int)(listView1.Width * 0.05));
            listView1.Columns.Add("VIEW", "", (int)(listView1.Width * 0.05));
            string[] list = sAttachments.Split(new char[] { ',' });
            foreach (string s in list)
            {
                if (!String.IsNullOrEmpty(s))
                {
                    // Each row shows the name that GetAttachmentName returns and keeps the full
                    // path in Tag. Its "Remove..." text equals ListViewExtender.DELITEM, which the
                    // action handler switches on.
                    string s2 = new BaseDataSet(Program.GlobalVars).GetAttachmentName(s);
                    ListViewItem item = listView1.Items.Add(s2);
                    item.Tag = s;
                    item.ImageIndex = 0;
                    item.SubItems.Add("Remove...");
                    item.SubItems.Add("View...");
                }
            }
            // These two fixed rows put ADDFILE and ADDFOLDER in the action column. They have no
            // Tag and no view sub-item.
            listView1.Items.Add("Attach a new file").SubItems.Add(ListViewExtender.ADDFILE);
            listView1.Items.Add("Attach a new folder").SubItems.Add(ListViewExtender.ADDFOLDER);
            // There are always at least the two add rows here, so the first row always ends up
            // selected.
            if (listView1.Items.Count > 0)
            {
                listView1.Items[0].Selected = true;
            }
        }

        private void ListView1_SelectedIndexChanged(object sender, EventArgs e)
         {
            // The event also fires when the selection is cleared, and that case is ignored.
            if (listView1.SelectedItems == null || listView1.SelectedItems.Count == 0)
            {
                return;
            }
            ListViewItem item = listView1.SelectedItems[0];
            if (item == null)
            {
                return;
            }
            // For attachment rows this index matches the entry's position among the non-empty
            // paths. The add rows get indexes past the last attachment.
            int idx = item.Index;

            // show in file preview
            filePreviewUserControl1.sPathnames = sAttachments;
            filePreviewUserControl1.SelectedIndex = idx;
            filePreviewUserControl1.Rebuild();
        }

        private void ListView1_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            // The row's visible text is what gets edited, but it replaces the stored full path at
            // the same index. Label is null when the edit is cancelled, and ReplaceAttachment
            // ignores null.
            if (e == null)
            {
                return;
            }
            if (e.Item < 0 || e.Item >= listView1.Items.Count)
            {
                return;
            }
            int idx = e.Item;
            string s = e.Label;
            ReplaceAttachment(idx, s);
        }

        private void OnButtonActionClick(object sender, ListViewColumnMouseEventArgs e)
        {
            // Dispatches on the text of the clicked action sub-item. Early returns, such as a
            // cancelled dialog or a "No" answer, skip the final SelectRow.
            if (e == null || e.SubItem == null || String.IsNullOrEmpty(e.SubItem.Text))
            {
                return;
            }
            string s = e.Item.Text;
            switch (e.SubItem.Text)
            {
                case ListViewExtender.ADDFILE:
                    {
                        OpenFileDialog dlg = new OpenFileDialog();
                        dlg.Multiselect = false;
                        if (dlg.ShowDialog() != DialogResult.OK)
                        {
                            return;
                        }
                        // A path that no longer exists is dropped without a message.
                        if (!File.Exists(dlg.FileName))
                        {
                            return;
                        }
                        AddAttachment(dlg.FileName);
                        Rebuild();
                    }
                    break;
                case ListViewExtender.ADDFOLDER:
                    {
                        FolderBrowserDialog dlg = new FolderBrowserDialog();
                        if (dlg.ShowDialog() != DialogResult.OK)
                        {
                            return;
                        }
                        if (!Directory.Exists(dlg.SelectedPath))
                        {
                            return;
                        }
                        AddAttachment(dlg.SelectedPath);
                        Rebuild();
                    }
                    break;
                case ListViewExtender.DELITEM:
                    if (String.IsNullOrEmpty(s))
                    {
                        return;
                    }
                    if (System.Windows.Forms.MessageBox.Show("Are you sure you wish to remove the attachment?" + "\r\n" + "\r\n" + s, "Remove Attachment", System.Windows.Forms.MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        // Tag holds the full path. The visible name is used only when Tag is not a
                        // string.
                        RemoveAttachment(e.Item.Tag as string ?? s);
                        Rebuild();
                    }
                    break;
            }
            SelectRow(0);
        }

        /// <summary>
        /// Clears every selection first so that at most one row is selected. An index out of range
        /// leaves nothing selected.
        /// </summary>
        private void SelectRow(int idxRow)
        {
            foreach (ListViewItem x in listView1.Items) x.Selected = false;
            if (idxRow >= 0 && idxRow < listView1.Items.Count)
            {
                listView1.Items[idxRow].Selected = true;
            }
        }

        private void OnButtonViewClick(object sender, ListViewColumnMouseEventArgs e)
        {
            string sPathname = e.Item.Text;
            // Prefers the full path stored in Tag over the displayed name.
            if (e.Item.Tag != null && e.Item.Tag is string)
            {
                sPathname = (string)e.Item.Tag;
            }
            Globals.ViewFile(sPathname);
        }

        public bool HasAttachment(string sAttachment)
        {
            return (GetAttachmentIndex(sAttachment) >= 0);
        }

        /// <summary>
        /// Counts only non-empty entries, so the result lines up with the row index. For example,
        /// looking up "B" in "a,,b" returns 1. Returns -1 when there is no case-insensitive match.
        /// </summary>
        public int GetAttachmentIndex(string sFindAttachment)
        {
            int ret = 0;
            string[] list = sAttachments.Split(new char[] { ',' });
            foreach (string s in list)
            {
                if (String.IsNullOrEmpty(s)) continue;
                if (String.Compare(sFindAttachment, s, true) == 0)
                {
                    return ret;
                }
                ret++;
            }
            return -1;
        }

        private void FilePreviewUserControl1_FileClick(object sender, FilePreviewMouseEventArgs e)
        {
            // The flag brackets the selection change so that any Rebuild triggered meanwhile
            // returns early. e.Index is used directly as a row index.
            bInEvent = true;
            SelectRow(e.Index);
            bInEvent = false;
        }

        private void FilePreviewUserControl1_FileDoubleClick(object sender, FilePreviewMouseEventArgs e)
        {
            bInEvent = true;
            SelectRow(e.Index);
            Globals.ViewFile(e.sPathname);
            bInEvent = false;
        }
    }
}
