using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using cysafen;

namespace st
{
    /// <summary>
    /// Drop-down for UploadImageEditor: shows the image held in sBase64Data (a data URL, as the web
    /// app shows it in an img tag), and lets the user pick another image file or clear it.
    /// </summary>
    public class UploadImageUserControl : UserControl
    {
        public IWindowsFormsEditorService editorService;
        public string sBase64Data = "";
        public string sBase64Name = "";

        private Label NameLabel;
        private PictureBox ImageBox;
        private Button UploadButton;
        private Button ClearButton;

        public UploadImageUserControl()
        {
            NameLabel = new Label() { Dock = DockStyle.Top, Height = 20 };
            ImageBox = new PictureBox() { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
            FlowLayoutPanel Buttons = new FlowLayoutPanel() { Dock = DockStyle.Bottom, Height = 32, FlowDirection = FlowDirection.RightToLeft };
            UploadButton = new Button() { Text = "Upload...", Width = 80 };
            ClearButton = new Button() { Text = "Clear", Width = 80 };
            UploadButton.Click += UploadButton_Click;
            ClearButton.Click += ClearButton_Click;
            Buttons.Controls.Add(UploadButton);
            Buttons.Controls.Add(ClearButton);
            Controls.Add(ImageBox);
            Controls.Add(Buttons);
            Controls.Add(NameLabel);
        }

        public void Rebuild()
        {
            NameLabel.Text = string.IsNullOrEmpty(sBase64Name) ? "(no image)" : sBase64Name;
            string sData = sBase64Data ?? "";
            int nComma = sData.StartsWith("data:") ? sData.IndexOf(',') : -1;
            ImageBox.Image = string.IsNullOrEmpty(sData) ? null : Images.Base64ToImage(nComma >= 0 ? sData.Substring(nComma + 1) : sData);
        }

        private void UploadButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog Dialog = new OpenFileDialog())
            {
                Dialog.Filter = "Images|*.png;*.jpg;*.jpeg;*.gif;*.bmp|All files|*.*";
                if (Dialog.ShowDialog() != DialogResult.OK) return;
                Image Picked;
                try
                {
                    using (Image FromFile = Image.FromFile(Dialog.FileName))
                        Picked = new Bitmap(FromFile);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Upload Image");
                    return;
                }
                sBase64Data = Images.GetBase64UrlString(Picked) ?? "";
                sBase64Name = System.IO.Path.GetFileName(Dialog.FileName);
            }
            Rebuild();
            if (editorService != null) editorService.CloseDropDown();
        }

        private void ClearButton_Click(object sender, EventArgs e)
        {
            sBase64Data = "";
            sBase64Name = "";
            Rebuild();
            if (editorService != null) editorService.CloseDropDown();
        }
    }
}
