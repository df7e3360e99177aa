/*
 * Property-grid editor that shows a check list in a drop-down. EditValue takes items and title
 * from a CheckListProperty, or items alone from a bare List<TreeListItem>. Any other value yields
 * an empty list under a default title. The items go to a CheckListUserControl, which is rebuilt
 * and shown, and the control's Items list is returned, so a CheckListProperty comes back as a
 * List<TreeListItem>.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using cysafen;
using System.Collections.Generic;

namespace st
{
    public class CheckListEditor : UITypeEditor
    {
        private IWindowsFormsEditorService _editorService;

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            
            _editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

            

            string sTitle = "Select choices below";
            List<TreeListItem> Items = new List<TreeListItem>();
            if (value is CheckListProperty)
            {
                Items = (value as CheckListProperty).Items;
                sTitle = (value as CheckListProperty).sTitle;
              
            } else
            if (value is List<TreeListItem>)
            {
                Items = value as List<TreeListItem>;

            }


            CheckListUserControl userControl = new CheckListUserControl();
            // The control gets the service along with a fixed 300 by 400 size and no border.
            userControl.editorService = _editorService;
            userControl.AutoSize = false;
            userControl.Width = 300;
            userControl.Height = 400;
            userControl.BorderStyle = System.Windows.Forms.BorderStyle.None;
            userControl.sTitle = sTitle;
            userControl.Items = Items;

            // Rebuild runs after Items and sTitle are set, so the control builds from the final
            // values.
            userControl.Rebuild();

            // DropDownControl blocks until the drop-down closes, so Items below is read only once
            // the user is done.
            _editorService.DropDownControl(userControl);

            value = userControl.Items;

            return value;
        }
    }
}
