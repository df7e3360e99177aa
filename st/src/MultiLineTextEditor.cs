/*
 * A drop-down property-grid editor that shows a borderless multiline text box and returns its text
 * once the drop-down closes. The size comes from a MultilineRecordsetTextProperty value's
 * nDisplayWidth and nDisplayHeight when they are positive, and is 500×400 otherwise.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using cysafen;

namespace st
{
    public class MultiLineTextEditor : System.Drawing.Design.UITypeEditor
    {
        private IWindowsFormsEditorService _editorService;
        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
        {
            return System.Drawing.Design.UITypeEditorEditStyle.DropDown;
        }
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            _editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            int nWd = 0;
            int nHt = 0;
            // A value of any other type keeps both sizes at 0, so the defaults below apply.
            MultilineRecordsetTextProperty mlp = value as MultilineRecordsetTextProperty;
            if (mlp != null)
            {
                nWd = mlp.nDisplayWidth;
                nHt = mlp.nDisplayHeight;
            }
            if (nWd <= 0)
            {
                nWd = 500;
            }
            if (nHt <= 0)
            {
                nHt = 400;
            }
            // Grap a multiline text box
            TextBox txtValue = new TextBox();
            txtValue.Multiline = true;
            txtValue.ScrollBars = ScrollBars.Vertical;
            txtValue.Width = nWd;
            txtValue.Height = nHt;
            txtValue.BorderStyle = BorderStyle.None;
            txtValue.AcceptsReturn = true;
            // Raised to one billion characters so that large texts are not cut off.
            txtValue.MaxLength = 1000000000; // 32k is the default max length
            txtValue.Text = value.ToString();
            // Returns only when the drop-down closes. The result is then the text as a string,
            // even if value was a MultilineRecordsetTextProperty.
            _editorService.DropDownControl(txtValue);
            return txtValue.Text;
        }
    }
}
