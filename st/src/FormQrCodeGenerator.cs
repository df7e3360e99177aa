/*
 * Turns text typed into the dialog into a Code 39 barcode or a QR code image, and lets the user
 * copy, print or export that image as a .docx file. Each keystroke restarts a 250ms debounce
 * timer. When it ticks, or when the selected type changes, RegenerateImage clears the previous
 * result and encodes the text to PNG bytes. It then either shows the image through SetResultImage
 * or shows the encoder's exception message. SetResultImage and HideResultAndError switch the
 * result panel, the three action buttons and _resultPngBytes together, so those buttons are
 * enabled only while a result is showing.
 */
using cysafen;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;

namespace st
{
    // ----------------------------------------------------------------------------------------
    // Modal dialog for generating Code 39 Barcodes and QR Codes.

    public partial class FormQrCodeGenerator : Form
    {
        /// <summary>
        /// Holds the PNG bytes exactly as the encoder returned them, for the .docx export. It is
        /// null whenever no result is shown, and DownloadWordButton_Click treats that as nothing to
        /// export.
        /// </summary>
        private byte[] _resultPngBytes;

        public FormQrCodeGenerator()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Puts the button row 12px below the tip link label, whose height depends on how its text
        /// wraps within its 720px MaximumSize, then sizes the client area to end 12px below the
        /// row. For example, a label Bottom of 560 moves the row to 572, and with the row's 36px
        /// height the client height becomes 620.
        /// </summary>
        private void UpdateLayout()
        {
            int nBelowFontTipLinkLabel = this.FontTipLinkLabel.Bottom + 12;
            this.ButtonRowPanel.Top = nBelowFontTipLinkLabel;
            this.ClientSize = new Size(this.ClientSize.Width, nBelowFontTipLinkLabel + this.ButtonRowPanel.Height + 12);
        }

        private void FormQrCodeGenerator_Load(object sender, EventArgs e)
        {
            // Running this at Load uses the label's measured height before the form first appears.
            this.UpdateLayout();
        }

        private void FormQrCodeGenerator_Shown(object sender, EventArgs e)
        {
            // 32x32 preferred barcode/QR images.
            this.Code39RadioButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.BARCODE, 32);
            this.QrRadioButton.Image = cysafen.Images.GetImageByPreferredSizeStatic(cysafen.Images.QRCODE, 32);

            // Empty text (no placeholder/cue), 1D Barcode preselected.
            this.TextTextBox.Text = "";
            // Setting Checked to true when it is already checked raises no CheckedChanged. If the
            // box held text, clearing it raises TextChanged and starts the debounce timer, and the
            // later tick finds the text empty and only hides the result again.
            this.Code39RadioButton.Checked = true;

            // Gives the same blank starting state each time the form is shown, whether or not an
            // earlier result existed.
            this.HideResultAndError();
            this.TextTextBox.Focus();
        }

        private void TextTextBox_TextChanged(object sender, EventArgs e)
        {
            // Trailing-edge debounce: restart timer on every keystroke so we only encode/render
            // once per brief typing pause, not on every character.
            this.DebounceTimer.Stop();
            // Stop then Start resets the interval, so five characters typed 100ms apart produce
            // one regeneration, 250ms after the fifth.
            this.DebounceTimer.Start();
        }

        private void DebounceTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each tick one-shot; otherwise the timer would keep firing every
            // 250ms and re-encode unchanged text.
            this.DebounceTimer.Stop();
            this.RegenerateImage();
        }

        private void TypeRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton rdo = sender as RadioButton;
            // Both radio buttons share this handler, and a switch raises CheckedChanged on both
            // the one being cleared and the one being checked. Only the newly checked one
            // regenerates, so a switch encodes once.
            if (rdo != null && rdo.Checked == true)
            {
                // Cancels any pending tick, since the regeneration below already reads the current
                // text.
                this.DebounceTimer.Stop();
                this.RegenerateImage();
            }
        }

        private void RegenerateImage()
        {
            // Clearing first means that on empty input or on failure no stale image from earlier
            // text stays visible.
            this.HideResultAndError();

            string sText = this.TextTextBox.Text;
            if (String.IsNullOrEmpty(sText))
            {
                // Empty or null text leaves the area blank, with no error message.
                return;
            }

            try
            {
                byte[] PngBytes;
                if (this.Code39RadioButton.Checked == true)
                {
                    // Bracketed with 16px of padding every which way.
                    PngBytes = Code39Generator.EncodeLines(sText, 2, 3, 10, 80, true, 16);
                }
                else
                {
                    // Scale multiplier: each QR module rendered as N x N pixels.
                    PngBytes = QrCodeGenerator.Encode(sText, QrErrorCorrectionLevel.M, 8, 4);
                }

                // Any exception from either encoder, or from decoding the PNG inside
                // SetResultImage, goes to the catch. The message then appears in ErrorLabel, which
                // occupies the same area as the hidden result panel.
                this.SetResultImage(PngBytes);
            }
            catch (Exception ex)
            {
                // Include the actual exception message so the user can see what the encoder
                // rejected and adjust their input accordingly.
                this.ShowError( ex.Message);
            }
        }

        private void SetResultImage(byte[] PngBytes)
        {
            // Wrap the PNG bytes in a GDI+ bitmap and assign to the centered PictureBox.
            // Copy into a new bitmap, then stamp the source PNG's
            // HorizontalResolution/VerticalResolution onto the copy, so Print() can convert
            // pixel dimensions to physical units.
            Bitmap bitmap;
            // Copying into a new Bitmap lets the stream be disposed here, because an Image created
            // by Image.FromStream needs its stream kept open for as long as it is used.
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(PngBytes))
            using (Image sourceImage = Image.FromStream(ms))
            {
                bitmap = new Bitmap(sourceImage);
                bitmap.SetResolution(sourceImage.HorizontalResolution, sourceImage.VerticalResolution);
            }

            // The new image is assigned before the old one is disposed, so the PictureBox never
            // holds a disposed image.
            Image previousImage = this.ResultPictureBox.Image;
            this.ResultPictureBox.Image = bitmap;
            if (previousImage != null)
            {
                previousImage.Dispose();
            }
            // The PictureBox uses AutoSize, so it takes the image's size only after the
            // assignment, and centering must come after it.
            this.CenterResultPicture();
            this.ResultPanel.Visible = true;
            this.CopyImageButton.Enabled = true;
            this.PrintButton.Enabled = true;
            this.DownloadWordButton.Enabled = true;

            // Stash the original PNG bytes for the Word export
            this._resultPngBytes = PngBytes;
        }

        private void CenterResultPicture()
        {
            // Math.Max(0, ...) pins an oversized image to the top left so AutoScroll can reach all
            // of it. A 400px-wide image in a 700px-wide client area gets left 150, and a 900px one
            // gets 0.
            int nLeft = Math.Max(0, (this.ResultPanel.ClientSize.Width - this.ResultPictureBox.Width) / 2);
            int nTop = Math.Max(0, (this.ResultPanel.ClientSize.Height - this.ResultPictureBox.Height) / 2);
            this.ResultPictureBox.Location = new Point(nLeft, nTop);
        }

        /// <summary>
        /// Does not hide the result panel itself; RegenerateImage already hid it before encoding.
        /// </summary>
        private void ShowError( string sMessage)
        {
            this.ErrorLabel.Text = sMessage;
            this.ErrorLabel.Visible = true;
        }

        /// <summary>
        /// Leaves the old bitmap in ResultPictureBox; it is disposed only when SetResultImage
        /// replaces it or when the form closes.
        /// </summary>
        private void HideResultAndError()
        {
            this.ResultPanel.Visible = false;
            this.ErrorLabel.Visible = false;
            this.ErrorLabel.Text = "";
            this.CopyImageButton.Enabled = false;
            this.PrintButton.Enabled = false;
            this.DownloadWordButton.Enabled = false;
            this._resultPngBytes = null;
        }

        private void CopyImageButton_Click(object sender, EventArgs e)
        {
            if (this.ResultPictureBox.Image == null)
            {
                return;
            }

            try
            {
                // Copying and printing use the displayed bitmap, not the stored PNG bytes.
                Clipboard.SetImage(this.ResultPictureBox.Image);
                StToaster.ShowSuccess("Copy Image", "Image copied to clipboard.");
            }
            catch (Exception ex)
            {
                StToaster.ShowError("Copy Image", "Could not copy image to clipboard: " + ex.Message);
            }
        }

        private void PrintButton_Click(object sender, EventArgs e)
        {
            if (this.ResultPictureBox.Image == null)
            {
                return;
            }

            using (PrintDocument printDocument = new PrintDocument())
            using (PrintDialog printDialog = new PrintDialog())
            {
                printDialog.Document = printDocument;
                if (printDialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                // The page handler is attached only after the user confirms the dialog; on cancel,
                // the using blocks dispose the unused document.
                printDocument.PrintPage += PrintDoc_PrintPage;

                try
                {
                    printDocument.Print();
                }
                catch (Exception ex)
                {
                    StToaster.ShowError("Print", "Could not print: " + ex.Message);
                }
            }
        }

        private void PrintDoc_PrintPage(object sender, PrintPageEventArgs e)
        {
            Image img = this.ResultPictureBox.Image;
            Rectangle margins = e.MarginBounds;

            // Compute natural print size at 100% scale using the image's own resolution
            float naturalWidth = img.Width / img.HorizontalResolution * 100f;
            // Resolution is in dots per inch and the page Graphics works in hundredths of an inch.
            // For example, a 300px-wide image at 96 dpi comes to 312.5 units, about 3.1 inches.
            float naturalHeight = img.Height / img.VerticalResolution * 100f;

            // Shrink to fit margins if too large, never enlarge (pixel-art crispness)
            float scale = Math.Min(margins.Width / naturalWidth, margins.Height / naturalHeight);
            // With a natural width of 1000 and a margin width of 650, the scale is 0.65 if the
            // height also fits; the cap keeps small images at natural size.
            scale = Math.Min(scale, 1f);

            int printWidth = (int)(naturalWidth * scale);
            int printHeight = (int)(naturalHeight * scale);

            // Center within margins
            int x = margins.X + (margins.Width - printWidth) / 2;
            int y = margins.Y + (margins.Height - printHeight) / 2;

            // Nearest-neighbor sampling keeps module edges hard when the image is shrunk, instead
            // of blending them into grey.
            e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            e.Graphics.DrawImage(img, x, y, printWidth, printHeight);
        }

        private void DownloadWordButton_Click(object sender, EventArgs e)
        {
            if (this._resultPngBytes == null)
            {
                return;
            }

            // Uses the type selected at click time and the current short date. The date's
            // separators can be characters invalid in a file name, such as '/', and the loop below
            // turns each one into "-".
            string filename = (Code39RadioButton.Checked ? "Barcode" : "QR Code") + " " + DateTime.Now.ToShortDateString();

            // Sanitize the filename by replacing invalid characters with "-"
            string sBadChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            for (int i = 0; i < sBadChars.Length; i++)
            {
                char c = sBadChars[i];
                filename = filename.Replace(c.ToString(), "-");
            }

            filename = filename + ".docx";

            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = "Word Files (*.docx)|*.docx";
                dlg.DefaultExt = "docx";
                dlg.FileName = filename;
                dlg.InitialDirectory = cysafen.Globals.GetUserDocumentsExportDirectory();

                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                try
                {
                    cysafen.SimpleMsWordExport doc = new cysafen.SimpleMsWordExport();
                    // Exports the encoder's original PNG bytes, not the re-created display bitmap.
                    doc.SetImage(this._resultPngBytes);
                    doc.Save(dlg.FileName);
                    StToaster.ShowSuccess("Download as Word", $"Saved {Path.GetFileName(dlg.FileName)}.");

                    // Open directly in Word (or the user's configured .docx handler)
                    Process.Start(dlg.FileName);
                }
                catch (Exception ex)
                {
                    StToaster.ShowError("Download as Word", "Could not save file: " + ex.Message);
                }
            }
        }

        private void FontTipLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the font page with the shell's default handler. Only the "Click here" span set
            // as the label's LinkArea raises this event.
            Process.Start("https://www.fontpalace.com/font-details/idautomationhc39m-otf/");
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void FormQrCodeGenerator_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Stopping the timer keeps a pending tick from regenerating after close; the bitmap is
            // then disposed and its reference cleared.
            this.DebounceTimer.Stop();
            if (this.ResultPictureBox.Image != null)
            {
                this.ResultPictureBox.Image.Dispose();
                this.ResultPictureBox.Image = null;
            }
        }
    }
}
