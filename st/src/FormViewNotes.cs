using System;
using System.Windows.Forms;
using cysafen;

namespace st
{
    /// <summary>
    /// The Notes pane: the notes of the selected record (its HistoryNotesColumn, else its Notes
    /// column), editable; an edit is saved when the pane loses the focus or another record is
    /// shown.
    /// </summary>
    public class FormViewNotes : BaseDockContent
    {
        public object DisplayObject;

        private TextBox NotesTextBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical, AcceptsReturn = true, ReadOnly = true };
        private BaseDataSet ShownDataSet;
        private string sShownColumn = "";

        public FormViewNotes(Form1 parent)
        {
            Form1 = parent;
            Controls.Add(NotesTextBox);
            NotesTextBox.Leave += (s, e) => SaveNotes();
            FormClosed += (s, e) => { SaveNotes(); if (Form1 != null && Form1.FormViewNotes == this) Form1.FormViewNotes = null; };
        }

        public void RefreshDockContent(BaseDockContent ActiveDockContent)
        {
            if (ActiveDockContent == null || ActiveDockContent == this || ActiveDockContent is FormViewProperties || ActiveDockContent is FormViewSettings)
                return;
            object Selected = ActiveDockContent.GetSelectedObject();
            if (Selected == null) return;
            DisplayObject = Selected;
            DisplayObjectContent();
        }

        public void DisplayObjectContent()
        {
            SaveNotes();
            ShownDataSet = DisplayObject as BaseDataSet;
            sShownColumn = "";
            if (ShownDataSet != null)
            {
                sShownColumn = ShownDataSet.HistoryNotesColumn;
                if (string.IsNullOrEmpty(sShownColumn) && ShownDataSet.HasColumn("Notes")) sShownColumn = "Notes";
                if (!string.IsNullOrEmpty(sShownColumn) && !ShownDataSet.HasColumn(sShownColumn)) sShownColumn = "";
            }
            NotesTextBox.ReadOnly = string.IsNullOrEmpty(sShownColumn);
            NotesTextBox.Text = NotesTextBox.ReadOnly ? "" : ShownDataSet.GetValue(sShownColumn);
            NotesTextBox.Modified = false;
        }

        private void SaveNotes()
        {
            if (ShownDataSet == null || string.IsNullOrEmpty(sShownColumn) || !NotesTextBox.Modified) return;
            NotesTextBox.Modified = false;
            ShownDataSet.SetValue(sShownColumn, NotesTextBox.Text);
            ShownDataSet.Update();
        }

        public override string GetXmlPersistType()
        {
            // Names the pane in the saved dock layout.
            return "FormViewNotes";
        }
    }
}
