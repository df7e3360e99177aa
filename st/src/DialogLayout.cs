using System;
using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// The frame the small dialogs share: fixed border, sized to their rows of labelled fields, with
    /// OK and Cancel under the fields.
    /// </summary>
    internal static class DialogLayout
    {
        public static TableLayoutPanel SetUp(Form Dialog, string sTitle, FormStartPosition Position, int nColumns = 2)
        {
            Dialog.Text = sTitle;
            Dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
            Dialog.MinimizeBox = false;
            Dialog.MaximizeBox = false;
            Dialog.StartPosition = Position;
            Dialog.AutoSize = true;
            Dialog.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            return new TableLayoutPanel { ColumnCount = nColumns, AutoSize = true, Padding = new Padding(12) };
        }

        public static void AddRow(TableLayoutPanel Table, string sLabel, params Control[] Ctrls)
        {
            Table.Controls.Add(new Label { Text = sLabel, AutoSize = true, Anchor = AnchorStyles.Left }, 0, Table.RowCount);
            for (int i = 0; i < Ctrls.Length; i++)
                Table.Controls.Add(Ctrls[i], i + 1, Table.RowCount);
            Table.RowCount++;
        }

        // OK only closes the dialog when its handler says so; Cancel always does.
        public static void AddOkCancel(Form Dialog, TableLayoutPanel Table, EventHandler OkClick)
        {
            Button OkButton = new Button { Text = "OK" };
            Button CancelBtn = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            OkButton.Click += OkClick;
            FlowLayoutPanel Buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
            Buttons.Controls.Add(CancelBtn);
            Buttons.Controls.Add(OkButton);
            Table.Controls.Add(Buttons, 1, Table.RowCount);
            Dialog.Controls.Add(Table);
            Dialog.AcceptButton = OkButton;
            Dialog.CancelButton = CancelBtn;
        }
    }
}
