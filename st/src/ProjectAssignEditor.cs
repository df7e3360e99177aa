/*
 * Drop-down property editor for assigning projects. The current value's string form goes to a
 * ProjectSelectionUserControl as sProjectNames, and the control is rebuilt and shown. Whatever
 * sProjectNames holds when the drop-down closes is returned, so the result is a string whatever
 * type came in.
 */
using cysafen;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace st
{
    public class ProjectAssignEditor : UITypeEditor
    {
        private IWindowsFormsEditorService _editorService;
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            _editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

            // Cast generic value property to a folder property.
            FolderProperty FolderProp = value as FolderProperty;
            if (FolderProp != null)
            {
                BaseDataSet Recordset = FolderProp.Recordset;
            }

            ProjectSelectionUserControl userControl = new ProjectSelectionUserControl();
            userControl.editorService = _editorService;
            userControl.AutoSize = false;
            userControl.Width = 300;
            userControl.Height = 400;
            userControl.BorderStyle = System.Windows.Forms.BorderStyle.None;
            userControl.sTitle = "Assign to projects";
            // The value's ToString is the starting project list that Rebuild works from.
            userControl.sProjectNames = value.ToString();

            userControl.Rebuild();

            // Blocks until the drop-down closes, after which sProjectNames holds the user's
            // choice.
            _editorService.DropDownControl(userControl);

            value = userControl.sProjectNames;

            return value;
        }
    }
}
