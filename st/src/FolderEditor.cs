using cysafen;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace st
{
    /// <summary>
    /// Drop-down property-grid editor that picks a folder through FolderUserControl.
    /// </summary>
    public class FolderEditor : UITypeEditor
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

            FolderUserControl ListingsControl = new FolderUserControl();
            // The control receives the editor service so it can close the drop-down itself once a
            // folder is chosen.
            ListingsControl.editorService = _editorService;
            ListingsControl.AutoSize = false;
            ListingsControl.Width = 300;
            ListingsControl.Height = 400;
            ListingsControl.BorderStyle = BorderStyle.None;
            ListingsControl.FolderProperty = folder;
            // A null value starts the control from an empty folder. The control starts from value's text even when value is not
            // a FolderProperty, in which case FolderProperty is null.
            ListingsControl.sFolder = value?.ToString() ?? string.Empty;
            ListingsControl.Rebuild();
         
            _editorService.DropDownControl(ListingsControl);
            return ListingsControl.sFolder;
        }
    }
}
