/*
 * Provides a drop-down editor that edits a user and group assignment string in a property grid.
 * EditValue puts the value's text into a 300×400 UserSelectionUserControl titled "Assign to users
 * and groups" and passes the control the editor service. It then shows the control with
 * DropDownControl and returns the control's sUsernames.
 */
using cysafen;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace st
{
    public class UserAssignEditor : UITypeEditor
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

            FolderProperty folder = value as FolderProperty;
            var recordset = folder?.Recordset;

            UserSelectionUserControl f = new UserSelectionUserControl();
            f.editorService = _editorService;
            f.AutoSize = false;
            f.Width = 300;
            f.Height = 400;
            f.BorderStyle = BorderStyle.None;
            f.sTitle = "Assign to users and groups";
            f.sUsernames = value.ToString();
            // Rebuild runs after sTitle and sUsernames are set, so the control is built from them.
            f.Rebuild();
         
            // DropDownControl blocks until the drop-down closes, so sUsernames holds the user's
            // final selection.
            _editorService.DropDownControl(f);
            return f.sUsernames;
        }
    }
}
