/*
 * Drop-down property editor for an uploaded image held as Base64 text. The current
 * UploadImageProperty supplies its Base64 data and display name to an UploadImageUserControl,
 * which is rebuilt and shown. Once the drop-down closes, a fresh UploadImageProperty is built from
 * the control's data and name and returned in place of the original. The remaining constructor
 * arguments are empty strings.
 */
using cysafen;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace st
{
    public class UploadImageEditor : UITypeEditor
    {
        private IWindowsFormsEditorService _editorService;

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Get a reference to the IWindowsFormsEditorService so we can display a drop-down control
            _editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

            string sStart = value.ToString();


            UploadImageProperty ImageProperty = value as UploadImageProperty;
            if (ImageProperty != null)
            {
                string sValue = ImageProperty.Value;
            }

            UploadImageUserControl userControl = new UploadImageUserControl();
            userControl.editorService = _editorService;
            userControl.AutoSize = false;
            userControl.Width = 300;
            userControl.Height = 250;
            userControl.BorderStyle = System.Windows.Forms.BorderStyle.None;
            userControl.sBase64Data = ImageProperty.Base64Data;
            userControl.sBase64Name = ImageProperty.DisplayText;

            // Rebuild follows the data and name, so the control opens on the current image.
            userControl.Rebuild();

            // Blocks until the drop-down closes, so sBase64Data and sBase64Name below hold the
            // user's result.
            _editorService.DropDownControl(userControl);

            // A new object is returned instead of the edited one being changed in place.
            UploadImageProperty NewImageProperty = new UploadImageProperty(
                userControl.sBase64Name, 
                "", "", 
                userControl.sBase64Data, 
                "", "");
            // Both are assigned again after construction, so they hold the control's values
            // whatever the constructor does with its arguments.
            NewImageProperty.Base64Data = userControl.sBase64Data;
            NewImageProperty.DisplayText = userControl.sBase64Name;

            value = NewImageProperty;

            return value;
        }


    }
}
