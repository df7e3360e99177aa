/*
 * Shows one document described by SaveAndEditDocumentProperty: a borderless button with the
 * document image and file name, the file's creation and modification times, and its full path as a
 * link. Clicking the button opens a save dialog whose chosen path replaces sPathname and marks the
 * document as saved. Clicking the link opens Explorer at the file or its folder. Rebuild must be
 * called after the property is assigned, because the handlers and the display read it.
 */
using cysafen;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace st
{
    public partial class SaveAndEditDocumentUserControl : UserControl
    {
        public SaveAndEditDocumentProperty SaveAndEditDocumentProperty = null;

        public SaveAndEditDocumentUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies the property into the controls. The button's Tag keeps the pathname.
        /// </summary>
        public void Rebuild()
        {
            if (SaveAndEditDocumentProperty == null)
                return;

            FileImageButton.Image = SaveAndEditDocumentProperty.DocumentImage;
            FileImageButton.ImageAlign = ContentAlignment.TopCenter;
            FileImageButton.TextAlign = ContentAlignment.BottomCenter;
            FileImageButton.Text = Path.GetFileName(SaveAndEditDocumentProperty.sPathname);
            FileImageButton.Font = new Font("Arial", 10.0f);
            FileImageButton.FlatAppearance.BorderSize = 0;
            FileImageButton.FlatStyle = FlatStyle.Flat;
            FileImageButton.Dock = DockStyle.Fill;
            FileImageButton.Tag = SaveAndEditDocumentProperty.sPathname;

            var created = "not yet created";
            var modified = "not yet created";
            var pathname = SaveAndEditDocumentProperty.sPathname;
            // When no file exists at the path, both labels read "not yet created". Otherwise the
            // times come from the file system in local time and are formatted with the current
            // culture.
            if (File.Exists(pathname))
            {
                DateTime dateTime = File.GetCreationTime(pathname);
                DateTime dateModified = File.GetLastWriteTime(pathname);
                created = dateTime.ToString();
                modified = dateModified.ToString();
            }

            CreatedLabel.Text = "Created: " + created;
            ModifiedLabel.Text = "Modified: " + modified;
            PathLinkLabel.Text = SaveAndEditDocumentProperty.sPathname;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The dialog starts at the current path. Only an OK result updates the property and
        /// redraws the control.
        /// </summary>
        private void FileImageButton_Click(object sender, EventArgs e)
        {
            if (SaveAndEditDocumentProperty == null)
                return;

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "All Files (*.*)|*.*";
            dialog.FileName = SaveAndEditDocumentProperty.sPathname;
            dialog.InitialDirectory = Path.GetDirectoryName(SaveAndEditDocumentProperty.sPathname);
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                SaveAndEditDocumentProperty.sPathname = dialog.FileName;
                SaveAndEditDocumentProperty.bDocumentSaved = true; // indicate save is already complete

                Rebuild();
            }

            return;
        }

        /// <summary>
        /// Opens Explorer with the file highlighted when it exists. Otherwise Explorer opens the
        /// folder. A path with no directory part, such as "report.pdf", falls back to the user's
        /// documents directory from Globals. Quotes keep paths that contain spaces intact as one
        /// argument.
        /// </summary>
        private void PathLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (SaveAndEditDocumentProperty == null)
                return;

            var dir = Path.GetDirectoryName(SaveAndEditDocumentProperty.sPathname);
            if (String.IsNullOrEmpty(dir))
            {
                dir = cysafen.Globals.GetUserDocumentsStDirectory(false);
            }

            var pathname = SaveAndEditDocumentProperty.sPathname;
            if (File.Exists(pathname))
            {
                System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + pathname + "\"");
            }
            else
            {
                Process.Start("explorer.exe", "\"" + dir + "\"");
            }
        }
    }
}
