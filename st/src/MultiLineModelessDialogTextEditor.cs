/*
 * A property-grid editor that opens a modal 1200×800 form. A monospaced, non-wrapping multiline
 * text box fills all but a 75 px bottom strip, and a centred Save button sits in that strip. Save
 * returns the edited text, and any other close returns value.ToString(), so the result is always a
 * string.
 */
using cysafen;
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace st
{
    public class MultiLineModalDialogTextEditor : UITypeEditor
    {
        private IWindowsFormsEditorService _editorService;
        /// <summary>
        /// Kept as a field so that the button's click handler can set DialogResult. Each EditValue
        /// call replaces it.
        /// </summary>
        private Form FormMultiLineEditor;
        public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // The editor service from the property grid. It shows the form as a modal dialog
            // below.
            _editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

            int nButtonHeight = 75;
            // Create the dialog
            FormMultiLineEditor = new Form();
            FormMultiLineEditor.StartPosition = FormStartPosition.CenterParent;
            FormMultiLineEditor.Size = new Size(1200, 800);
            FormMultiLineEditor.Text = "Edit Value";
            FormMultiLineEditor.FormBorderStyle = FormBorderStyle.Sizable;
            // Add a field value to edit
            TextBox tb = new TextBox();
            tb.Multiline = true;
            tb.ScrollBars = ScrollBars.Both;
            tb.WordWrap = false;
            tb.BorderStyle = BorderStyle.None;
            tb.Location = new Point(0, 0);
            // Fills the client area above the button strip. With all four anchors it grows with
            // the form while the strip keeps its 75 px.
            tb.Size = new Size(FormMultiLineEditor.ClientSize.Width, FormMultiLineEditor.ClientSize.Height - nButtonHeight);
            tb.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tb.AcceptsReturn = true;
            tb.AcceptsTab = true;
            // value must not be null, because ToString is called on it here and again on cancel.
            tb.Text = value.ToString();
            tb.Font = new Font(FontFamily.GenericMonospace, 10f);
            tb.Select(0, 0);
            FormMultiLineEditor.Controls.Add(tb);
            // Add an okay button
            Button btnFinish = new Button();
            btnFinish.Width = 300;
            btnFinish.MinimumSize = new Size(250, 40);
            btnFinish.Font = new Font("Microsoft Sans Serif", 14f);
            btnFinish.Text = "✔  Save and Close";
            btnFinish.Click += FormMultiLineEditorOkButton_Click;
            FormMultiLineEditor.Controls.Add(btnFinish);
            // AcceptButton is set, but the text box has AcceptsReturn, so Enter inside it inserts
            // a newline.
            FormMultiLineEditor.AcceptButton = btnFinish;
            int nBtnContainerY = FormMultiLineEditor.ClientSize.Height - nButtonHeight;
            btnFinish.Left = (FormMultiLineEditor.ClientSize.Width - btnFinish.Width) / 2;
            // Centres the button vertically in the strip. A 40 px high button, for example, sits
            // (75 - 40) / 2 = 17 px below the strip's top.
            btnFinish.Top = nBtnContainerY + (nButtonHeight - btnFinish.Height) / 2;
            // With only the Bottom anchor, the button keeps its distance from the bottom edge and
            // stays horizontally centred as the form resizes.
            btnFinish.Anchor = AnchorStyles.Bottom;
            if (_editorService.ShowDialog(FormMultiLineEditor) == DialogResult.OK)
            {
                return tb.Text;
            }
            return value.ToString();
        }
        private void FormMultiLineEditorOkButton_Click(object sender, EventArgs e)
        {
            // Setting OK here is what makes EditValue return the text box content instead of the
            // original value.
            FormMultiLineEditor.DialogResult = DialogResult.OK;
            FormMultiLineEditor.Close();
        }
    }
    /// <summary>
    /// Adds nothing: it is the same modal editor under a second type name.
    /// </summary>
    public class MultilineModalDialogRecordsetTextProperty : MultiLineModalDialogTextEditor
    {
    }
}
