/*
 * Provides a drop-down editor for an attachments value in a property grid. EditValue reads the
 * current text, or the result of GetValue() when the value is an AttachmentsProperty, and loads it
 * into a 600×400 AttachmentsUserControl. It shows the control through the Windows Forms editor
 * service and returns the control's sAttachments text.
 */
using cysafen;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace st
{
    public class AttachmentsEditor : UITypeEditor
    {
        private IWindowsFormsEditorService _editorService;

        public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context,
                                            System.IServiceProvider provider, object value)
        {
            // Get the editor service.
            _editorService =
                (IWindowsFormsEditorService)provider.GetService(
                typeof(IWindowsFormsEditorService));

            string sFolder = value.ToString();
            // An AttachmentsProperty supplies its text through GetValue, so the ToString result
            // from the line above is replaced for that type.
            if (value is AttachmentsProperty)
            {
                AttachmentsProperty attachments = value as AttachmentsProperty;
                sFolder = attachments.GetValue();
            }

            AttachmentsUserControl ListingsControl = new AttachmentsUserControl();
            ListingsControl.AutoSize = false;
            ListingsControl.Width = 600;
            ListingsControl.Height = 400;
            ListingsControl.BorderStyle = BorderStyle.None;
            ListingsControl.sAttachments = sFolder;
            // Rebuild runs after sAttachments is set, so the control is built from the incoming
            // value.
            ListingsControl.Rebuild();
         
            // DropDownControl blocks until the drop-down closes, so the next line returns whatever
            // the user left in sAttachments.
            _editorService.DropDownControl(ListingsControl);
            return ListingsControl.sAttachments;
        }
    }
}
