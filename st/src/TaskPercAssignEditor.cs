/*
 * UI type editor that shows a TaskPercAssignUserControl as a drop-down under the edited value.
 * EditValue takes the task from the TaskPercAssignProperty being edited and hands it to the
 * control. It then rebuilds the control and blocks in DropDownControl until the drop-down closes.
 * Finally it returns the control's sValue as the new value.
 */
using System;
using cysafen;

using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;

namespace st
{
    public class TaskPercAssignEditor : UITypeEditor
    {
        // indicates that we will display a drop-down

        private IWindowsFormsEditorService _editorService = null;
        public override UITypeEditorEditStyle GetEditStyle(
          ITypeDescriptorContext context)
        {
            // DropDown makes the host show an arrow button that calls EditValue when pressed.
            return UITypeEditorEditStyle.DropDown;
        }
        /// <summary>
        /// starts the actual dropdown
        /// properly sizes the "sizeable dialog" that is the dropdown window
        /// closes the dropdown
        /// 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="provider"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override object EditValue(
          ITypeDescriptorContext context, IServiceProvider provider,
          object value)
        {
            _editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

            ProjectTaskSet ProjectTaskSet = null;
            // This is the result when value is not a TaskPercAssignProperty: the control then has
            // no task, Rebuild returns at once, and this text comes back unchanged.
            string sValue = value.ToString();

            TaskPercAssignProperty parentProperty = (value as TaskPercAssignProperty);
            if (parentProperty != null)
            {
                ProjectTaskSet = (parentProperty.Recordset as ProjectTaskSet);
                sValue = parentProperty.GetValue();
            }

            TaskPercAssignUserControl UserControl = new TaskPercAssignUserControl();
            UserControl.AutoSize = false;
            UserControl.Width = 400;
            UserControl.Height = 300;
            UserControl.BorderStyle = BorderStyle.None;
            UserControl.TaskPercAssignProperty = parentProperty;
            UserControl.ProjectTaskSet = ProjectTaskSet;
            UserControl.sValue = sValue;

            UserControl.Rebuild();

            // Blocks until the drop-down closes. Edits made in the control have by then gone
            // straight to ProjectTaskSet, and sValue holds the property Text read by the last
            // Rebuild.
            _editorService.DropDownControl(UserControl);

            return UserControl.sValue;
        } // EditValue
    } // TaskPercAssignEditor
}
