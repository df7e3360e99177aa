/*
 * Hosts a file preview control. The caller fills FilePreviewPaths, and the form passes them to the
 * control and rebuilds it when it is first shown. Double-clicking a file views it.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using st;


namespace bc
{
    public partial class FormFilePreview : Form
    {
        public FormFilePreview()
        {
            InitializeComponent();
        }

        private void FormFilePreview_Shown(object sender, EventArgs e)
        {
            this.filePreviewUserControl1.FilePreviewPaths = this.FilePreviewPaths;
            this.filePreviewUserControl1.Rebuild();
        }

        private void filePreviewUserControl1_FileClick(object sender, FilePreviewMouseEventArgs e)
        {
        }

        private void filePreviewUserControl1_FileDoubleClick(object sender, FilePreviewMouseEventArgs e)
        {
            // Holding Control during the double-click also closes the preview.
            Globals.ViewFile(e.sPathname);
            if (Globals.ControlKeyDown())
                this.Close();
        }

        public ArrayList FilePreviewPaths = new ArrayList();
    }
}
