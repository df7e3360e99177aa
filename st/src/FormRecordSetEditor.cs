using System;
using System.Windows.Forms;
using cysafen;

namespace st
{
    /// <summary>
    /// Edits one record in a property grid (cysafen's RecordSetObjectWrapper); each changed value
    /// is saved as the wrapper's property descriptors save it. Close ends the dialog. Built in st;
    /// ra uses it from st.exe.
    /// </summary>
    public class FormRecordSetEditor : Form
    {
        public BaseDataSet RecordSet;
        PropertyGrid PropertyGrid1 = new PropertyGrid();
        Button CloseButton = new Button();

        public BaseDisplayOptions DisplayOptions;

        /// <summary>Edits the record with the view's display options at hand (a grid's options).</summary>
        public FormRecordSetEditor(BaseDataSet RecordSet, BaseDisplayOptions DisplayOptions) : this(RecordSet)
        {
            this.DisplayOptions = DisplayOptions;
        }

        /// <summary>
        /// Edits a record not saved yet: prepares it for editing with the view's display options,
        /// shows the editor with Save and Cancel, and saves the record on Save (OK). Cancel leaves
        /// it unsaved.
        /// </summary>
        public static DialogResult CreateAndEditNewRecord(BaseDataSet RecordSet, BaseDisplayOptions DisplayOptions)
        {
            if (RecordSet == null || RecordSet.GetNumRecords() != 1)
                return DialogResult.None;
            string sDisplayUIMsg = "";
            RecordSet.UIActionPrepareForEdit(DisplayOptions, true, out sDisplayUIMsg);
            using (FormRecordSetEditor Form = new FormRecordSetEditor(RecordSet, DisplayOptions))
            {
                Form.CloseButton.Text = "Save";
                Button CancelEditButton = new Button();
                CancelEditButton.Text = "Cancel";
                CancelEditButton.Dock = DockStyle.Bottom;
                CancelEditButton.DialogResult = DialogResult.Cancel;
                Form.CancelButton = CancelEditButton;
                Form.Controls.Add(CancelEditButton);
                DialogResult Result = Form.ShowDialog();
                if (Result == DialogResult.OK)
                    RecordSet.Update();
                return Result;
            }
        }

        public FormRecordSetEditor(BaseDataSet RecordSet)
        {
            this.RecordSet = RecordSet;
            Text = RecordSet.GetName();
            Size = new System.Drawing.Size(500, 600);
            StartPosition = FormStartPosition.CenterParent;
            PropertyGrid1.Dock = DockStyle.Fill;
            PropertyGrid1.SelectedObject = new RecordSetObjectWrapper(RecordSet);
            CloseButton.Text = "Close";
            CloseButton.Dock = DockStyle.Bottom;
            CloseButton.DialogResult = DialogResult.OK;
            AcceptButton = CloseButton;
            Controls.Add(PropertyGrid1);
            Controls.Add(CloseButton);
        }
    }
}
