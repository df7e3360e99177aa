/*
 * Modal dialog that edits the fill colour, line colour, line weight and line style of one
 * RptStyle. The Load handler fills the controls from RptStyle, and the two colour buttons hold the
 * chosen colours in their BackColor until OK. OkBtn_Click then copies all four values back into
 * the same RptStyle object, while Cancel closes without touching it. RptStyle must be assigned
 * before the form is shown; otherwise the controls keep their designer defaults and OK writes
 * nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using rptdata;
using cysafen;

namespace st
{
    public partial class RptStyleEditorLineStyleForm : Form
    {

        public RptStyle RptStyle;

        public RptStyleEditorLineStyleForm()
        {
            InitializeComponent();
            
        }

        private void SetupControls()
        {
            if (RptStyle == null) return;

            Color clrFill = RptStyle.BackColor;
            Color clrLine = RptStyle.LineColor;

            FillColorButton.BackColor = clrFill;
            LineColorButton.BackColor = clrLine;

            // XOR with 0xffffff inverts the red, green and blue bytes and keeps alpha, so the
            // caption contrasts with the fill: opaque white 0xFFFFFFFF becomes opaque black
            // 0xFF000000.
            FillColorButton.ForeColor = Color.FromArgb(FillColorButton.BackColor.ToArgb() ^ 0xffffff);
            LineColorButton.ForeColor = Color.FromArgb(LineColorButton.BackColor.ToArgb() ^ 0xffffff);

            // Items are cleared first so the lists are rebuilt from scratch each time
            // SetupControls runs.
            LineWeightComboBox.Items.Clear();
            LineWeightComboBox.Items.Add(new TreeListItem("0.00", "0.00"));
            LineWeightComboBox.Items.Add(new TreeListItem("0.10", "0.10"));
            LineWeightComboBox.Items.Add(new TreeListItem("0.20", "0.20"));
            LineWeightComboBox.Items.Add(new TreeListItem("0.25", "0.25"));
            LineWeightComboBox.Items.Add(new TreeListItem("0.30", "0.30"));
            LineWeightComboBox.Items.Add(new TreeListItem("0.40", "0.40"));
            LineWeightComboBox.Items.Add(new TreeListItem("0.50", "0.50"));
            LineWeightComboBox.Items.Add(new TreeListItem("0.60", "0.60"));
            LineWeightComboBox.Items.Add(new TreeListItem("0.70", "0.70"));
            LineWeightComboBox.Items.Add(new TreeListItem("0.80", "0.80"));
            LineWeightComboBox.Items.Add(new TreeListItem("0.90", "0.90"));
            LineWeightComboBox.Items.Add(new TreeListItem("1.00", "1.00"));
            LineWeightComboBox.Items.Add(new TreeListItem("1.25", "1.25"));
            LineWeightComboBox.Items.Add(new TreeListItem("1.50", "1.50"));
            LineWeightComboBox.Items.Add(new TreeListItem("2.00", "2.00"));

            // The weight is matched as text with two decimals. A value not in the fixed list, such
            // as 0.35, is inserted at the top and then selected by the second lookup.
            if (Globals.FindAndSelectByValue(LineWeightComboBox, RptStyle.dLineWeightInches.ToString("F2")) < 0)
            {
                LineWeightComboBox.Items.Insert(0, new TreeListItem(RptStyle.dLineWeightInches.ToString("F2"), RptStyle.dLineWeightInches.ToString("F2")));
            }
            Globals.FindAndSelectByValue(LineWeightComboBox, RptStyle.dLineWeightInches.ToString("F2"));

            LineStyleComboBox.Items.Clear();
            LineStyleComboBox.Items.Add(new TreeListItem("Solid", "0"));
            LineStyleComboBox.Items.Add(new TreeListItem("Dashed", "1"));
            LineStyleComboBox.Items.Add(new TreeListItem("Dotted", "2"));

            // The stored integer is matched as text against the values 0, 1 and 2 given above.
            Globals.FindAndSelectByValue(LineStyleComboBox, RptStyle.iLineStyle.ToString());
        }

        private void RptStyleEditorLineStyleForm_Load(object sender, EventArgs e)
        {
            SetupControls();
        }

        private void FillColorButton_Click(object sender, EventArgs e)
        {
            GetNewColor(FillColorButton);
        }

        private void LineColorButton_Click(object sender, EventArgs e)
        {
            GetNewColor(LineColorButton);
        }
        private void GetNewColor(Button SelectButton)
        {
            ColorDialog colorDialog1 = new ColorDialog();
            // The dialog starts at the button's current colour, and only OK changes it; nothing
            // reaches RptStyle until OkBtn_Click.
            colorDialog1.Color = SelectButton.BackColor;

            if (colorDialog1.ShowDialog() == DialogResult.OK)
            {
                SelectButton.BackColor = colorDialog1.Color;
                SelectButton.ForeColor = Color.FromArgb(SelectButton.BackColor.ToArgb() ^ 0xffffff);
            }
        }

        private void LineWeightComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void LineStyleComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void OkBtn_Click(object sender, EventArgs e)
        {
            if (RptStyle != null)
            {
                RptStyle.BackColor = FillColorButton.BackColor;
                RptStyle.LineColor = LineColorButton.BackColor;

                // With no weight selected the style gets 0.25, and with no line style selected it
                // gets 0, the Solid entry.
                String sWeight = "0.25";
                TreeListItem LineWeightItem = LineWeightComboBox.SelectedItem as TreeListItem;
                if (LineWeightItem != null)
                {
                    sWeight = LineWeightItem.ValueText;
                }
                RptStyle.dLineWeightInches = Globals.StringToDouble(sWeight);

                String sLineStyle = "0";
                TreeListItem LineStyleItem = LineStyleComboBox.SelectedItem as TreeListItem;
                if (LineStyleItem != null)
                {
                    sLineStyle = LineStyleItem.ValueText;
                }
                RptStyle.iLineStyle = Globals.StringToLong(sLineStyle);
            }

            // The caller receives OK even when RptStyle is null and nothing was written.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
