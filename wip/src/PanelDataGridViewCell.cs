/*
 * Defines a grid text cell with a green background that edits through PanelEditingControl and
 * holds its value as a string; each cell also builds its own red Panel.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace wip
{
    class PanelDataGridViewCell : DataGridViewTextBoxCell
    {
        Panel MainPanel;

        public PanelDataGridViewCell()
            : base()
        {
            this.Style.Format = "";
            this.Style.BackColor = Color.Green;

            MainPanel = new Panel();
            MainPanel.BackColor = Color.Red;
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);

            Control editingControl = this.DataGridView.EditingControl;
            object o = Value;
        }

        /// <summary>
        /// The grid reads this type when the cell enters edit mode and creates or reuses a control
        /// of it.
        /// </summary>
        public override Type EditType
        {
            get
            {
                return typeof(PanelEditingControl);
            }
        }

        /// <summary>
        /// The grid parses edited text against this type, so cell values stay strings.
        /// </summary>
        public override Type ValueType
        {
            get
            {
                return typeof(string);
            }
        }

        public override object DefaultNewRowValue
        {
            get
            {
                return base.DefaultNewRowValue;
            }
        }
    }
}
