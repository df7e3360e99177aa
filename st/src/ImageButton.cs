/*
 * A Button that draws its Image scaled to fit above centred text, keeps that scaled bitmap and its
 * rectangle, and then animates it by drawing frames straight onto the window. When the mouse
 * enters, a 250 ms one-shot timer checks that the cursor is still inside. If it is, a frame set
 * picked from the current second is built from the stored bitmap and played on AnimateTimer, and a
 * final Refresh restores the normal paint. The public StartContinuousGlow only records a duration
 * and repaints; OnPaint then starts a looping glow after it has drawn, so frames always come from
 * the current bitmap. Every timer start replaces the timer, and Dispose sets bIsDisposed so that
 * ticks still pending return early.
 */
using cysafen;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace st
{
    public class ImageButton : Button
    {
        /// <summary>
        /// Hover animation frames built from LastDrawnImage. This control owns them and
        /// DisposeAnimateImages frees them before each rebuild and after playback.
        /// </summary>
        private List<Image> AnimateImages = new List<Image>();
        public bool bDrawBackgroundOnPaint = true;
        /// <summary>
        /// When true, OnPaint shrinks the font for text wider than the client area instead of
        /// letting it overflow.
        /// </summary>
        public bool bAllowTextScaling = false;
        private Timer AnimateTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Index of the next hover frame. It is reset to 0 on every rebuild and after the last
        /// frame has played.
        /// </summary>
        private int nCurAnimateImage;
        /// <summary>
        /// Scaled bitmap from the latest OnPaint that reached the draw step, and the source of
        /// every animation frame. It stays null until such a paint has run.
        /// </summary>
        private Image LastDrawnImage;
        /// <summary>
        /// Client rectangle where LastDrawnImage was drawn. DrawAnimatedImage paints every frame
        /// into exactly this area.
        /// </summary>
        private Rectangle rLastDrawnImage;
        /// <summary>
        /// When true, OnPaint draws only the background unless the cursor is inside the clip
        /// rectangle, and the mouse enter and leave handlers repaint to switch between the two.
        /// </summary>
        public bool bDisplayOnlyWhenMouseInControl;
        public bool bAnimateWhenMouseEnter = true;
        /// <summary>
        /// Set a day in the past so that the first hover already passes the 60-second cooldown in
        /// ImageButton_MouseEnter.
        /// </summary>
        private DateTime LastAnimate = DateTime.Now.AddDays(-1);
        private Timer CheckAnimateTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Set by the public StartContinuousGlow. bContinuousGlowStarted records whether frames and
        /// timer exist for the current size.
        /// </summary>
        private bool bContinuousGlow = false;
        private bool bContinuousGlowStarted = false;
        /// <summary>
        /// Positive while a continuous glow runs. CheckAnimateTimer_Tick skips hover animation
        /// during that time, and the glow tick sets it back to zero when the glow ends.
        /// </summary>
        private TimeSpan ContinuousGlowDuration;
        private DateTime ContinuousGlowStart = DateTime.Now;
        private Timer ContinuousGlowTimer = new System.Windows.Forms.Timer();
        private List<Image> ContinuousGlowAnimateImages = new List<Image>();
        private int nCurContinuousGlowAnimateImage;
        /// <summary>
        /// Set first thing in Dispose. Each timer tick handler checks it so that a tick already
        /// queued does no drawing.
        /// </summary>
        private bool bIsDisposed = false;
        public ImageButton()
        {
            MouseEnter += ImageButton_MouseEnter;
            MouseLeave += ImageButton_MouseLeave;
            Resize += ImageButton_Resize;
        }
        protected override void Dispose(bool disposing)
        {
            // Set before anything is freed, so a tick that arrives during or after disposal
            // returns instead of touching disposed images.
            bIsDisposed = true;
            if (disposing)
            {
                AnimateTimer.Dispose();
                CheckAnimateTimer.Dispose();
                ContinuousGlowTimer.Dispose();
                DisposeAnimateImages();
                if (ContinuousGlowAnimateImages != null)
                {
                    DisposeContinuousGlowAnimateImages();
                }
                if (LastDrawnImage != null)
                {
                    LastDrawnImage.Dispose();
                    LastDrawnImage = null;
                }
            }
            // Cleared even when disposing is false. ContinuousGlowTimer_Tick checks for null
            // before it uses the list.
            ContinuousGlowAnimateImages = null;
            base.Dispose(disposing);
        }
        private void ImageButton_MouseEnter(object sender, EventArgs e)
        {
            if (bAnimateWhenMouseEnter)
            {
                // Hover animation runs at most once per 60 seconds, counted from LastAnimate,
                // which is set when a playback finishes.
                if ((DateTime.Now - LastAnimate).TotalSeconds > 60)
                {
                    CheckAnimateTimer.Stop();
                    // A new timer is made on each qualifying entry, after the old one is stopped,
                    // so only the latest entry's check is pending.
                    CheckAnimateTimer = new System.Windows.Forms.Timer();
                    // The tick re-checks the cursor after 250 ms, so a pointer that passes through
                    // the button in less time triggers nothing.
                    CheckAnimateTimer.Interval = 250;
                    CheckAnimateTimer.Tick += CheckAnimateTimer_Tick;
                    CheckAnimateTimer.Start();
                }
            }
            if (bDisplayOnlyWhenMouseInControl)
            {
                // Repaints so that OnPaint, now seeing the cursor inside, draws the image instead
                // of only the background.
                Refresh();
            }
        }
        private void ImageButton_MouseLeave(object sender, EventArgs e)
        {
            if (bDisplayOnlyWhenMouseInControl)
            {
                Console.WriteLine("ImageButton_MouseLeave: ");
                // Repaints so that OnPaint falls back to the background-only branch.
                Refresh();
            }
        }
        private void ImageButton_Resize(object sender, EventArgs e)
        {
            if (bContinuousGlow)
            {
                // Clearing the flag makes the next OnPaint rebuild the glow frames from the
                // resized bitmap.
                bContinuousGlowStarted = false;
                Refresh();
            }
        }
        private void CheckAnimateTimer_Tick(object sender, EventArgs e)
        {
            if (bIsDisposed == true)
            {
                return;
            }

            // Stopped on its first tick, so each mouse entry gets at most one check.
            CheckAnimateTimer.Stop();
            if (ContinuousGlowDuration.TotalSeconds > 0)
            {
                return;
            }
            Point ptClient = PointToClient(Cursor.Position);
            if (ClientRectangle.Contains(ptClient))
            {
                CheckCreateAnimationImages();
                AnimateTimer.Stop();
                if (AnimateImages.Count > 0)
                {
                    AnimateTimer = new System.Windows.Forms.Timer();
                    // Spreads the frames over about 150 ms. For example, zoom (10) plus glow (12)
                    // gives 22 frames and 150 / 22 = 6 ms, and glow alone gives 150 / 12 = 12 ms.
                    AnimateTimer.Interval = 150 / AnimateImages.Count;
                    AnimateTimer.Tick += AnimateTimer_Tick;
                    AnimateTimer.Start();
                }
            }
        }
        private void AnimateTimer_Tick(object sender, EventArgs e)
        {
            if (bIsDisposed == true)
            {
                return;
            }

            // Past the last frame: stop, repaint the normal image over the last frame, free the
            // frames and start the 60-second cooldown.
            if (nCurAnimateImage >= AnimateImages.Count)
            {
                AnimateTimer.Stop();
                Refresh();
                DisposeAnimateImages();
                nCurAnimateImage = 0;
                LastAnimate = DateTime.Now;
                return;
            }
            DrawAnimatedImage(AnimateImages[nCurAnimateImage]);
            nCurAnimateImage++;
        }
        private void CheckCreateAnimationImages()
        {
            DisposeAnimateImages();
            nCurAnimateImage = 0;
            // Refresh repaints right away, and OnPaint sets LastDrawnImage when it can draw. If it
            // is still null (no Image, or a size that fails), the list stays empty and no timer
            // starts.
            if (LastDrawnImage == null)
            {
                Refresh();
            }
            if (LastDrawnImage == null)
            {
                return;
            }
            // Yields 0 to 7. For example, second 13 gives 5 (jiggle), and 0 falls to the default
            // zoom.
            int n = (DateTime.Now.Second % 8);
            switch (n)
            {
                case 1:
                    CreateVertScrolledAnimationImages();
                    break;
                case 2:
                    CreateHorzScrolledAnimationImages();
                    break;
                case 3:
                    CreateRotatingAnimationImages();
                    break;
                case 4:
                    CreateFlipHorzAnimationImages();
                    break;
                case 5:
                    CreateJiggleAnimationImages();
                    break;
                case 6:
                    CreateGlowingAnimationImages();
                    break;
                case 7:
                    CreateTintAminationImages();
                    break;
                default:
                    CreateZoomInOutAnimationImages();
                    break;
            }
            // Every set except the plain glow (6) gets the 12 glow frames appended, so those
            // animations end with a glow.
            if (n != 6)
            {
                CreateGlowingAnimationImages();
            }
        }
        private void DisposeAnimateImages()
        {
            foreach (Image i in AnimateImages)
            {
                i.Dispose();
            }
            // Swapped for a new list after disposing, so the disposed images are never reused.
            AnimateImages = new List<Image>();
        }
        private void CreateZoomInOutAnimationImages()
        {
            // Ten frames that step down to 0.5 and back up to 0.95 of LastDrawnImage.
            AnimateImages.Add(ImageProcessor.ResizeImageByPercent(LastDrawnImage, .95));
            AnimateImages.Add(ImageProcessor.ResizeImageByPercent(LastDrawnImage, .9));
            AnimateImages.Add(ImageProcessor.ResizeImageByPercent(LastDrawnImage, .8));
            AnimateImages.Add(ImageProcessor.ResizeImageByPercent(LastDrawnImage, .75));
            AnimateImages.Add(ImageProcessor.ResizeImageByPercent(LastDrawnImage, .7));
            AnimateImages.Add(ImageProcessor.ResizeImageByPercent(LastDrawnImage, .5));
            AnimateImages.Add(ImageProcessor.ResizeImageByPercent(LastDrawnImage, .6));
            AnimateImages.Add(ImageProcessor.ResizeImageByPercent(LastDrawnImage, .75));
            AnimateImages.Add(ImageProcessor.ResizeImageByPercent(LastDrawnImage, .8));
            AnimateImages.Add(ImageProcessor.ResizeImageByPercent(LastDrawnImage, .95));
        }
        private void CreateVertScrolledAnimationImages()
        {
            int nSteps = 10;
            // Ten offsets, each a tenth larger. For example, a 50 px high image gives 5, 10, … 50.
            double dDivisor = (double)LastDrawnImage.Height / nSteps;
            for (int i = 0; i < nSteps; i++)
            {
                AnimateImages.Add(ImageProcessor.ScrollImage(LastDrawnImage, (int)(dDivisor * (i + 1)), 0));
            }
        }
        private void CreateHorzScrolledAnimationImages()
        {
            int nSteps = 10;
            double dDivisor = (double)LastDrawnImage.Height / nSteps;
            for (int i = 0; i < nSteps; i++)
            {
                AnimateImages.Add(ImageProcessor.ScrollImage(LastDrawnImage, 0, (int)(dDivisor * (i + 1))));
            }
        }
        private void CreateRotatingAnimationImages()
        {
            int nSteps = 10;
            // 360 / 10 is integer division, so the step is 36 and the angles run 36, 72, … 360,
            // with the last frame at a full turn.
            double dDivisor = 360 / nSteps;
            for (int i = 0; i < nSteps; i++)
            {
                AnimateImages.Add(ImageProcessor.RotateImage(LastDrawnImage, (float)(dDivisor * (i + 1))));
            }
        }
        private void CreateFlipHorzAnimationImages()
        {
            // Three frames: shifted by -2, flipped, then shifted by 2.
            AnimateImages.Add(ImageProcessor.Shiftmage(LastDrawnImage, 0, -2));
            AnimateImages.Add(ImageProcessor.FlipImage(LastDrawnImage, true));
            AnimateImages.Add(ImageProcessor.Shiftmage(LastDrawnImage, 0, 2));
        }
        private void CreateJiggleAnimationImages()
        {
            // Four frames that alternate between a 5 px offset either way and the unshifted
            // position.
            AnimateImages.Add(ImageProcessor.Shiftmage(LastDrawnImage, 5, 0));
            AnimateImages.Add(ImageProcessor.Shiftmage(LastDrawnImage, 0, 0));
            AnimateImages.Add(ImageProcessor.Shiftmage(LastDrawnImage, -5, 0));
            AnimateImages.Add(ImageProcessor.Shiftmage(LastDrawnImage, 0, 0));
        }
        private void CreateGlowingAnimationImages()
        {
            // Twelve frames whose glow argument rises 2 → 40 and falls back to 2.
            AnimateImages.Add(ImageProcessor.CreateImageWithGlow(LastDrawnImage, Color.Yellow, 2));
            AnimateImages.Add(ImageProcessor.CreateImageWithGlow(LastDrawnImage, Color.Yellow, 4));
            AnimateImages.Add(ImageProcessor.CreateImageWithGlow(LastDrawnImage, Color.Yellow, 8));
            AnimateImages.Add(ImageProcessor.CreateImageWithGlow(LastDrawnImage, Color.Yellow, 16));
            AnimateImages.Add(ImageProcessor.CreateImageWithGlow(LastDrawnImage, Color.Yellow, 20));
            AnimateImages.Add(ImageProcessor.CreateImageWithGlow(LastDrawnImage, Color.Yellow, 30));
            AnimateImages.Add(ImageProcessor.CreateImageWithGlow(LastDrawnImage, Color.Yellow, 40));
            AnimateImages.Add(ImageProcessor.CreateImageWithGlow(LastDrawnImage, Color.Yellow, 20));
            AnimateImages.Add(ImageProcessor.CreateImageWithGlow(LastDrawnImage, Color.Yellow, 16));
            AnimateImages.Add(ImageProcessor.CreateImageWithGlow(LastDrawnImage, Color.Yellow, 12));
            AnimateImages.Add(ImageProcessor.CreateImageWithGlow(LastDrawnImage, Color.Yellow, 8));
            AnimateImages.Add(ImageProcessor.CreateImageWithGlow(LastDrawnImage, Color.Yellow, 2));
        }
        private void CreateTintAminationImages()
        {
            // A random base colour for each build. R.Next(0, 255) returns 0 to 254 for each
            // channel.
            Random R = new Random();
            Color TintColor = Color.FromArgb(R.Next(0, 255), R.Next(0, 255), R.Next(0, 255));
            // Nine frames that step the Darken factor up to 2 and back down to 0.2.
            AnimateImages.Add(ImageProcessor.TintImage(LastDrawnImage, cysafen.Globals.Darken(TintColor, .2f)));
            AnimateImages.Add(ImageProcessor.TintImage(LastDrawnImage, cysafen.Globals.Darken(TintColor, .5f)));
            AnimateImages.Add(ImageProcessor.TintImage(LastDrawnImage, cysafen.Globals.Darken(TintColor, .8f)));
            AnimateImages.Add(ImageProcessor.TintImage(LastDrawnImage, cysafen.Globals.Darken(TintColor, 1.5f)));
            AnimateImages.Add(ImageProcessor.TintImage(LastDrawnImage, cysafen.Globals.Darken(TintColor, 2f)));
            AnimateImages.Add(ImageProcessor.TintImage(LastDrawnImage, cysafen.Globals.Darken(TintColor, 1.5f)));
            AnimateImages.Add(ImageProcessor.TintImage(LastDrawnImage, cysafen.Globals.Darken(TintColor, .8f)));
            AnimateImages.Add(ImageProcessor.TintImage(LastDrawnImage, cysafen.Globals.Darken(TintColor, .5f)));
            AnimateImages.Add(ImageProcessor.TintImage(LastDrawnImage, cysafen.Globals.Darken(TintColor, .2f)));
        }
        /// <summary>
        /// Only records the duration and start time and repaints. OnPaint calls the private
        /// overload after drawing, so the frames use the freshly scaled bitmap.
        /// </summary>
        public void StartContinuousGlow(TimeSpan Duration)
        {
            bContinuousGlow = true;
            bContinuousGlowStarted = false;
            ContinuousGlowDuration = Duration;
            ContinuousGlowStart = DateTime.Now;
            Refresh();
        }
        private void StartContinuousGlow()
        {
            // Set before the frames are built, so if no frames come out, later paints don't retry
            // until a resize or another public call clears it.
            bContinuousGlowStarted = true;
            CreateContinuousGlowAnimateImages();
            if (ContinuousGlowAnimateImages.Count == 0)
            {
                return;
            }
            ContinuousGlowTimer.Stop();
            ContinuousGlowTimer = new System.Windows.Forms.Timer();
            // Nine frames give 2000 / 9 = 222 ms per frame, so one glow cycle lasts about 2
            // seconds.
            ContinuousGlowTimer.Interval = 2000 / ContinuousGlowAnimateImages.Count;
            ContinuousGlowTimer.Tick += ContinuousGlowTimer_Tick;
            ContinuousGlowTimer.Start();
        }
        private void ContinuousGlowTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (bIsDisposed == true)
                {
                    return;
                }
                if (ContinuousGlowAnimateImages == null || ContinuousGlowAnimateImages.Count == 0)
                {
                    return;
                }
                // Duration has passed: end the glow, repaint the plain image and free the frames.
                if (DateTime.Now - ContinuousGlowStart >= ContinuousGlowDuration)
                {
                    // Zeroing the duration lets CheckAnimateTimer_Tick run hover animations again.
                    ContinuousGlowDuration = new TimeSpan();
                    ContinuousGlowTimer.Stop();
                    Refresh();
                    DisposeContinuousGlowAnimateImages();
                    return;
                }
                // Wraps the index to 0 so the nine frames loop until the duration runs out.
                if (nCurContinuousGlowAnimateImage >= ContinuousGlowAnimateImages.Count)
                {
                    nCurContinuousGlowAnimateImage = 0;
                }
                if (ContinuousGlowAnimateImages.Count == 0)
                {
                    return;
                }
                DrawAnimatedImage(ContinuousGlowAnimateImages[nCurContinuousGlowAnimateImage]);
                nCurContinuousGlowAnimateImage++;
            }
            catch (Exception ex)
            {
                // Any exception is caught and the message is built but not used, so a failed frame
                // is simply skipped.
                string strErrorMsg = ex.Message + "\r\n" + "\r\n" + ex.StackTrace;
            }
        }
        private void CreateContinuousGlowAnimateImages()
        {
            DisposeContinuousGlowAnimateImages();
            if (LastDrawnImage == null)
            {
                Refresh();
            }
            if (LastDrawnImage == null)
            {
                return;
            }
            // Nine frames with glow arguments 0 → 8 → 0, which form a seamless loop because both
            // ends match.
            ContinuousGlowAnimateImages.Add(ImageProcessor.CreateImageWithGlow(LastDrawnImage, Color.Yellow, 0));
            ContinuousGlowAnimateImages.Add(ImageProcessor.CreateImageWithGlow(LastDrawnImage, Color.Yellow, 2));
            ContinuousGlowAnimateImages.Add(ImageProcessor.CreateImageWithGlow(LastDrawnImage, Color.Yellow, 4));
            ContinuousGlowAnimateImages.Add(ImageProcessor.CreateImageWithGlow(LastDrawnImage, Color.Yellow, 6));
            ContinuousGlowAnimateImages.Add(ImageProcessor.CreateImageWithGlow(LastDrawnImage, Color.Yellow, 8));
            ContinuousGlowAnimateImages.Add(ImageProcessor.CreateImageWithGlow(LastDrawnImage, Color.Yellow, 8));
            ContinuousGlowAnimateImages.Add(ImageProcessor.CreateImageWithGlow(LastDrawnImage, Color.Yellow, 4));
            ContinuousGlowAnimateImages.Add(ImageProcessor.CreateImageWithGlow(LastDrawnImage, Color.Yellow, 2));
            ContinuousGlowAnimateImages.Add(ImageProcessor.CreateImageWithGlow(LastDrawnImage, Color.Yellow, 0));
        }
        private void DisposeContinuousGlowAnimateImages()
        {
            foreach (Image i in ContinuousGlowAnimateImages)
            {
                i.Dispose();
            }
            ContinuousGlowAnimateImages = new List<Image>();
            // Index reset so that the next loop starts at the first frame of any new set.
            nCurContinuousGlowAnimateImage = 0;
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // No Image, zero width or zero image width: plain Button painting, and LastDrawnImage
            // stays unchanged.
            if (Image == null || Width == 0 || Image.Width == 0)
            {
                base.OnPaint(e);
                return;
            }
            Point ptClient = PointToClient(Cursor.Position);
            // Tested against the clip rectangle of this paint, not the client rectangle. A partial
            // repaint that excludes the cursor therefore counts as cursor outside.
            bool bIsInClipRegion = e.ClipRectangle.Contains(ptClient);

            if (bDisplayOnlyWhenMouseInControl && bIsInClipRegion == false)
            {
                base.OnPaintBackground(e);
                return;
            }
            SizeF sz = e.Graphics.MeasureString(Text, Font);
            // Reserves a band two text lines high at the bottom for the caption.
            int nTextTop = ClientRectangle.Bottom - (int)(sz.Height * 2);
            Font fnt = Font;
            if (bAllowTextScaling)
            {
                if (sz.Width > ClientRectangle.Width && sz.Width >= 0)
                {
                    // Shrinks the font in proportion to the overflow. For example, text 200 px
                    // wide in a 100 px button halves the point size. The 0.1 pt floor keeps the Font
                    // constructor from getting zero.
                    double dRatio = (double)ClientRectangle.Width / sz.Width;
                    double dSize = Font.SizeInPoints * dRatio;
                    dSize = Math.Max(dSize, .1);
                    fnt = new Font(Font.FontFamily, (float)(dSize));
                    sz = e.Graphics.MeasureString(Text, fnt);
                    // After scaling, the caption needs only one line of height.
                    nTextTop = ClientRectangle.Bottom - (int)(sz.Height);
                }
            }

            // Create text and image format
            StringFormat strFmt = new StringFormat();
            strFmt.LineAlignment = StringAlignment.Center;
            strFmt.Alignment = StringAlignment.Center;

            bool bDrawImage = true;

            // Calc image size based on passed bounds
            double dImageScale = (double)Math.Min(ClientRectangle.Width, ClientRectangle.Height - (int)(sz.Height * 2)) / Image.Height;
            // Zero or negative when the text band takes the whole height, so the image is left out
            // and plain Button painting is used.
            if (dImageScale <= 0)
            {
                base.OnPaint(e);
                return;
            }
            // A new bitmap on every paint. It becomes LastDrawnImage below.
            Bitmap resizedImage = ImageProcessor.ResizeImageByPercent(Image, dImageScale);


            // Calc image draw area in client
            int nTextBottom = nTextTop - ClientRectangle.Top;
            // Centres the image vertically in the space above the text, but never above the client
            // top.
            int ImageTop = ClientRectangle.Top + ((nTextBottom - resizedImage.Height) / 2);
            ImageTop = Math.Max(ImageTop, ClientRectangle.Top);
            int ImageLeft = ClientRectangle.Left + ((ClientRectangle.Width - resizedImage.Width) / 2);
            Rectangle rcImage = new Rectangle(ImageLeft, ImageTop, resizedImage.Width, resizedImage.Height);
            // The text area runs from the image's bottom to the client bottom across the full
            // width, and the text is centred in it.
            Rectangle rcText = new Rectangle(ClientRectangle.Left, rcImage.Bottom, ClientRectangle.Width, ClientRectangle.Bottom - rcImage.Bottom);
            // Images narrower than 10 px are not drawn, but they are still stored as
            // LastDrawnImage below.
            if (resizedImage.Width < 10)
            {
                bDrawImage = false;
            }
            base.OnPaintBackground(e);
            // Button chrome is drawn only when the cursor is within this paint's clip rectangle.
            if (bDrawBackgroundOnPaint & bIsInClipRegion)
            {
                ButtonRenderer.DrawButton(e.Graphics, ClientRectangle, System.Windows.Forms.VisualStyles.PushButtonState.Normal);
            }
            if (bDrawImage)
            {
                e.Graphics.DrawImage(resizedImage, rcImage);
            }
            using (SolidBrush brText = new SolidBrush(ForeColor))
            {
                e.Graphics.DrawString(Text, fnt, brText, rcText, strFmt);
            }
            // Saved so that the animation builders and DrawAnimatedImage work from exactly what
            // was just painted and where.
            LastDrawnImage = resizedImage;
            rLastDrawnImage = rcImage;
            // Starts the glow once, after the first paint that follows a StartContinuousGlow call
            // or a resize.
            if (bContinuousGlow & bContinuousGlowStarted == false)
            {
                StartContinuousGlow();
            }
        }
        /// <summary>
        /// Draws one frame at the last image position through CreateGraphics, outside the paint
        /// cycle, so the next Refresh or paint overwrites it.
        /// </summary>
        private void DrawAnimatedImage(Image Image)
        {
            try
            {
                Point ptClient = PointToClient(Cursor.Position);
                bool bIsInClipRegion = ClientRectangle.Contains(ptClient);
                // An offscreen bitmap the size of the image rectangle, filled with the control
                // colour so that the previous frame doesn't show through.
                Rectangle rFull = new Rectangle(0, 0, rLastDrawnImage.Width, rLastDrawnImage.Height);
                using (Bitmap bmpAni = new Bitmap(rFull.Width, rFull.Height))
                using (Graphics gfxAni = Graphics.FromImage(bmpAni))
                using (SolidBrush sb = new SolidBrush(SystemColors.Control))
                {
                gfxAni.SmoothingMode = SmoothingMode.AntiAlias;
                gfxAni.InterpolationMode = InterpolationMode.HighQualityBicubic;
                gfxAni.FillRectangle(sb, rFull);
                // Chrome is drawn unless a continuous glow runs while the cursor is outside.
                if (bDrawBackgroundOnPaint & (bContinuousGlow == false | bIsInClipRegion))
                {
                    ButtonRenderer.DrawButton(gfxAni, rFull, System.Windows.Forms.VisualStyles.PushButtonState.Normal);
                }
                // Centres the frame in the rectangle. A frame larger than the rectangle gets a
                // negative offset and is cropped at the edges.
                Rectangle rImg = new Rectangle(rFull.Left + (rFull.Width - Image.Width) / 2, rFull.Top + (rFull.Height - Image.Height) / 2, Image.Width, Image.Height);
                gfxAni.DrawImage(Image, rImg);
                using (Graphics gfxWnd = CreateGraphics())
                {
                    gfxWnd.DrawImage(bmpAni, rLastDrawnImage);
                }
                }
            }
            catch (Exception ex)
            {
                // Any drawing exception is caught and ignored, so that frame is simply not shown.
                var t = ex.Message;
            }
        }
    }
}
