/*
 * Property-grid drop-down that lets the user pick one of a set of known values or type a new one.
 * When the value is a DistinctValuesProperty, its GetValues list fills a ComboBox whose text
 * starts as the value's ToString. After the drop-down closes, the box text is returned as a plain
 * string.
 */
using cysafen;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace st
{
    public class EditableComboBoxEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService editorService =
            (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

            // Fetch the values

            List<string> Values = new List<string>();

            DistinctValuesProperty DistinctValuesProperty = value as DistinctValuesProperty;
            if (DistinctValuesProperty != null)
            {
                
                Values = DistinctValuesProperty.GetValues();
            }

            
            // Create a ComboBox control with the values
            ComboBox comboBox = new ComboBox();
            // DropDown style keeps the text editable, so the result need not be one of the listed
            // values.
            comboBox.DropDownStyle = ComboBoxStyle.DropDown;
            comboBox.Items.AddRange(Values.ToArray());
            // A null value leaves the text empty, so an empty string comes back if nothing is
            // typed.
            if (value != null)
            {
                comboBox.Text = value.ToString();
            }
            


            // Display the ComboBox
            editorService.DropDownControl(comboBox);

            // Return the selected value
            return comboBox.Text;
        }
    }
}
