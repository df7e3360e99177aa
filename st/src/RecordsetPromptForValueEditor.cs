/*
 * Modal property editor that asks for a single value in a FormPromptValue dialog. It acts only
 * when the grid's property descriptor is a RecordsetPropertyDescriptor. The recordset is updated,
 * and the dialog is filled from the RecordsetPromptForValueProperty's title, prompt and current
 * value. On OK the new text is written back through SetPropertyObjectValue, and the recordset is
 * then reloaded. The same value object is returned, so changes travel through that object and the
 * recordset rather than through a new value.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using cysafen;


namespace st
{
    public class RecordsetPromptForValueEditor : UITypeEditor
    {
        private IWindowsFormsEditorService _editorService;

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal makes the grid show an ellipsis button and lets EditValue open its own dialog.
            return UITypeEditorEditStyle.Modal;
        }
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Get a reference to the IWindowsFormsEditorService
            _editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

            // Get a reference back to the property descriptor (contains a Recordset reference)
            RecordsetPropertyDescriptor RecordsetPropertyDescriptor = context.PropertyDescriptor as RecordsetPropertyDescriptor;

            if (RecordsetPropertyDescriptor != null)
            {
                
                // Update runs before any prompt, even when the value turns out not to be a prompt
                // property.
                RecordsetPropertyDescriptor.Recordset.Update();

                // Cast generic value property to the PromptForValue type
                RecordsetPromptForValueProperty
                    PromptForValueProperty = value as RecordsetPromptForValueProperty;

                // Is it the right type?
                if (PromptForValueProperty != null)
                {
                    // Do the prompt
                    FormPromptValue FormPromptValue = new FormPromptValue();
                    FormPromptValue.sTitle = PromptForValueProperty.sTitle;
                    FormPromptValue.sPrompt = PromptForValueProperty.sPrompt;
                    FormPromptValue.sValue = PromptForValueProperty.GetValue();

                    // Display the input form
                    if (FormPromptValue.ShowDialog() == DialogResult.OK)
                    {
                        // Copy the resuts
                        PromptForValueProperty.sValue = FormPromptValue.sValue;

                        // Called only on OK; on Cancel neither sValue nor SetPropertyObjectValue
                        // is touched.
                        PromptForValueProperty.SetPropertyObjectValue(PromptForValueProperty);
                    }
                }

                // Reload runs whether or not the dialog was accepted, and also when the value is
                // not a prompt property.
                RecordsetPropertyDescriptor.Recordset.Reload();

            }

            // Without a matching descriptor nothing is updated or reloaded and the value comes
            // back unchanged.
            return value;
        }
    }
}
