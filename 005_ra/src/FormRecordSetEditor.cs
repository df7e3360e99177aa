using System;
using System.Windows.Forms;
using cysafen;

namespace ra
{
    /// <summary>
    /// Edits one record in a property grid (cysafen's RecordSetObjectWrapper); each changed value
    /// is saved as the wrapper's property descriptors save it. Close ends the dialog.
    /// </summary>
    public class FormRecordSetEditor : Form
    {
        public BaseDataSet RecordSet;
        PropertyGrid PropertyGrid1 = new PropertyGrid();
        Button CloseButton = new Button();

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
