/*
 * Builds new bitmaps from existing images: a glow along detected outlines, a per-channel tint,
 * resizing, rotation, flipping, shifting, wrap-around scrolling, side-by-side joining and a "+N"
 * count tile. It also builds file preview thumbnails. GetFilePreviewImage picks a source from the
 * path and first tries a plain GDI+ decode. It then tries the format parsers chosen by extension,
 * each of which returns null on failure or oversize so the next can run, and it ends with a stock
 * icon. The methods share no state beyond two constants, so they can be called in any order.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
/*----------------------------------------------------------------------------
DESCRIPTION 

The ImageProcessor class  handles operations with any of a number of 
different kinds of image files.

----------------------------------------------------------------------------*/

namespace cysafen
{ 
    /// <summary>
    /// All members are static, and the image transforms draw into a new Bitmap instead of changing
    /// their input.
    /// </summary>
    public class ImageProcessor
    {
        /// <summary>
        /// Used both as the preferred size when asking Images for stock icons and as the height
        /// argument passed to every document parser.
        /// </summary>
        private const int DOCUMENT_FILE_PREVIEW_HEIGHT = 256;
        /// <summary>
        /// This is 32 MiB (32 × 1024 × 1024). Larger RTF files are skipped before any bytes are
        /// read.
        /// </summary>
        private const long MAX_RTF_FILE_PREVIEW_BYTES = 33554432;

        /// <summary>
        /// Returns the image with a soft border of GlowColor drawn over each outline that
        /// BorderFinder reports. If no outline is found, or anything throws, it returns a plain
        /// copy of the original. When nGlowWidth is zero or negative it returns an unchanged copy,
        /// because no strokes are drawn.
        /// </summary>
        public static Bitmap CreateImageWithGlow(Image OriginalImage, Color GlowColor, int nGlowWidth)
        {
            try
            {
                BorderFinder OutlineFinder;
                List<Point[]> Outline;
                Bitmap OutlineBitmap;
                OutlineFinder = new BorderFinder();
                // BorderFinder gets its own Bitmap copy, so OriginalImage is never handed to it.
                Outline = OutlineFinder.Find( new Bitmap(OriginalImage), true);
                if (Outline == null || Outline.Count == 0)
                {
                    return new Bitmap(OriginalImage);
                }

                OutlineBitmap = new Bitmap(OriginalImage.Width,OriginalImage.Height);
                Graphics g = Graphics.FromImage(OutlineBitmap);
                // The original is painted first, so the glow strokes land on top of it and not
                // underneath.
                g.DrawImage(OriginalImage, new Point(0, 0));
                g.SmoothingMode = SmoothingMode.AntiAlias;

                for (int i = 0; i < Outline.Count; i++)
                {
                    var OutLine = Outline[i];
                    // An outline with fewer than three points cannot form a polygon for
                    // GraphicsPath.AddPolygon, so it is skipped.
                    if (Outline[i] is object && Outline[i].Length >= 3)
                    {
                        GraphicsPath gp = new GraphicsPath();
                        gp.AddPolygon(Outline[i]);
                        if (nGlowWidth > 0)
                        {
                            // Each stroke has a low alpha of 255 / nGlowWidth. With width 5 the
                            // alpha is 51. Integer division gives 0 once the width is above 255,
                            // which makes the strokes invisible.
                            Pen p = new Pen(new SolidBrush(Color.FromArgb(255 / nGlowWidth, GlowColor)), nGlowWidth);
                            p.LineJoin = LineJoin.Round;
                            using (Pen pw = p)
                            {
                                // Strokes go from the widest down to width 1 with the same
                                // translucent pen. Pixels close to the outline are covered by more
                                // strokes, so the colour builds up there and fades outward. With
                                // width 3, a pixel on the line is painted three times, while one
                                // 1.5 px out is painted only by the width-3 stroke.
                                for (int k = nGlowWidth; k >= 1; k += -1)
                                {
                                    pw.Width = k;
                                    g.DrawPath(pw, gp);
                                }
                            }
                        }
                    }
                }

                g.Dispose();
                return OutlineBitmap;

            }
            catch (Exception ex)
            {
                string sMsg = ex.Message;
                return new Bitmap(OriginalImage);
            }
        }


        /// <summary>
        /// Each channel is scaled by the matching tint channel as a 0..1 factor. For example,
        /// source 200 with tint 128 gives 256*(200/256)*(128/256) = 100. The largest result is
        /// 255*255/256, about 254, so the byte cast cannot overflow. Only pixels whose alpha is not
        /// 0 are written; the others keep the fresh bitmap's initial value.
        /// </summary>
        public static Bitmap TintImage(Image OriginalImage, Color tintColor)
        {
          Bitmap NewImage;
            Bitmap WorkImage;

            // Copying into a Bitmap gives GetPixel access for any Image subtype and leaves the
            // caller's image untouched.
            WorkImage = new Bitmap(OriginalImage);
            NewImage = new Bitmap(WorkImage.Width, WorkImage.Height);

            int nImageWidth;
            int nImageHeight;

            nImageWidth = WorkImage.Width;
            nImageHeight = WorkImage.Height;

            for (int x = 0; x < nImageWidth; x++)
            {
                for (int y = 0; y < nImageHeight; y++)
                {
                    Color srcPixel = WorkImage.GetPixel(x, y);
                    if (srcPixel.A != 0)
                    {
                        // The value named alpha is computed from the red channels and is passed to
                        // FromArgb in the red position. The source alpha is kept as it is.
                        byte alpha = (byte)(256f * (srcPixel.R / 256f) * (tintColor.R / 256f));
                        byte blue = (byte)(256f * (srcPixel.B / 256f) * (tintColor.B / 256f));
                        byte green = (byte)(256f * (srcPixel.G / 256f) * (tintColor.G / 256f));
                        Color newColor = Color.FromArgb(srcPixel.A, alpha, green, blue);
                        NewImage.SetPixel(x, y, newColor);
                    }
                }
            }

            return NewImage;
        }

        // Resize
        public static Bitmap ResizeImageBySize(Image image, int width, int height)
        {
            if (image == null)
            {
               return null;
            }


            // Zero or negative sizes are clamped to 1, because a Bitmap cannot have a zero
            // dimension. A request for 0 × 40 gives a 1 × 40 image.
            width = Math.Max(width, 1);
            height = Math.Max(height, 1);

            Rectangle destRect = new Rectangle(0, 0, width, height);
            Bitmap resultImage = new Bitmap(width, height);

            // Copying the DPI keeps the physical size metadata consistent with the source.
            resultImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (Graphics graphics = Graphics.FromImage(resultImage))
            {
                // SourceCopy writes source pixels, including their alpha, straight into the target
                // instead of blending them over it.
                graphics.CompositingMode = CompositingMode.SourceCopy;
                graphics.CompositingQuality =CompositingQuality.HighQuality;

                // Draw the image using the specified interpolation mode.
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

                using (ImageAttributes wrapMode = new ImageAttributes())
                {
                    // Mirrored tiling gives the bicubic filter real neighbouring pixels when it
                    // samples past the image border. This stops a faint dark or transparent fringe
                    // from appearing along the edges.
                    wrapMode.SetWrapMode(WrapMode.TileFlipXY);
                    graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }
            
            return resultImage;
        }



        /// <summary>
        /// dPercent is a scale factor, not a percentage: 0.5 halves the image, 2 doubles it, and 50
        /// makes it fifty times larger. The sizes are truncated, so a 101 px width at 0.5 becomes
        /// 50. Results below 1 are clamped to 1 by ResizeImageBySize.
        /// </summary>
        public static Bitmap ResizeImageByPercent(Image image, double dPercent)
        {
           int nNewWidth; 
           int nNewHeight;

           if (image == null)
           {
                return null;
           } 

            nNewWidth = (int)(image.Width * dPercent);
            nNewHeight = (int)(image.Height * dPercent);
            return ImageProcessor.ResizeImageBySize(image, nNewWidth, nNewHeight);

        }


        /// <summary>
        /// Returns a thumbnail for a path, or null for a null or empty path or when an exception
        /// escapes before a result is set. A path starting with Images.IMAGEPREFIX is resolved
        /// through Images. An existing file goes through the decode and parser cascade. A directory
        /// gets the open-folder icon, and anything else gets the missing-document icon.
        /// </summary>
        public static Image GetFilePreviewImage(string sPathname)
        {
            Bitmap rtfPreview;

            if (string.IsNullOrEmpty(sPathname))
            {
                return null;
            }

            rtfPreview = null;

            try
            {
                if (sPathname.StartsWith(Images.IMAGEPREFIX))
                {
                    rtfPreview = CopyOfSharedImage(Images.GetImageByPreferredSizeStatic(
                        sPathname, DOCUMENT_FILE_PREVIEW_HEIGHT));
                }
                else if (File.Exists(sPathname))
                {
                    try
                    {
                        // The decoded image is copied and the file-backed Bitmap is disposed at
                        // once. GDI+ keeps a file locked for as long as a Bitmap loaded from it is
                        // alive, so the copy releases the file.
                        using (Bitmap fileBitmap = new Bitmap(sPathname))
                        {
                            rtfPreview = new Bitmap(fileBitmap);
                        }
                    }
                    catch (Exception exFilePreview)
                    {
                        // A failed decode is expected for non-image files, so the exception is
                        // swallowed and rtfPreview stays null. The extension checks below then get
                        // their turn.
                        string sDecodeMessage = exFilePreview.Message;
                        sDecodeMessage = sDecodeMessage;
                    }

                    // Each parser runs only while rtfPreview is still null, so the first one that
                    // succeeds wins. The order is a plain image decode, then RTF, PDF, Word, Excel
                    // and text.
                    if (rtfPreview == null && string.Equals(Path.GetExtension(sPathname), ".rtf", StringComparison.OrdinalIgnoreCase))
                    {
                        rtfPreview = GetRtfFilePreviewImage(sPathname);
                    }

                    if (rtfPreview == null && string.Equals(Path.GetExtension(sPathname), ".pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        rtfPreview = GetPdfFilePreviewImage(sPathname);
                    }

                    if (rtfPreview == null && IsWordDocumentExtension(Path.GetExtension(sPathname)))
                    {
                        rtfPreview = GetDocxFilePreviewImage(sPathname);
                    }

                    if (rtfPreview == null && IsExcelWorkbookExtension(Path.GetExtension(sPathname)))
                    {
                        rtfPreview = GetXlsxFilePreviewImage(sPathname);
                    }

                    if (rtfPreview == null && SimpleTextFileParser.KindFromFileName(sPathname) != SimpleTextFileParser.TextFileKind.None)
                    {
                        rtfPreview = GetTextFilePreviewImage(sPathname);
                    }

                    // No decoder produced an image, so a generic document icon is used. This still
                    // returns null if Images has nothing for that name.
                    if (rtfPreview == null)
                    {
                        rtfPreview = CopyOfSharedImage(Images.GetImageByPreferredSizeStatic(
                            Images.DOCUMENT_ENABLED, DOCUMENT_FILE_PREVIEW_HEIGHT));
                    }
                }
                else if (Directory.Exists(sPathname))
                {
                    rtfPreview = CopyOfSharedImage(Images.GetImageByPreferredSizeStatic(
                        Images.FOLDER_OPENED, DOCUMENT_FILE_PREVIEW_HEIGHT));
                }
                else
                {
                    rtfPreview = CopyOfSharedImage(Images.GetImageByPreferredSizeStatic(
                        Images.DOCUMENT_MISSING, DOCUMENT_FILE_PREVIEW_HEIGHT));
                }
            }
            catch (Exception exRtfPreview)
            {
                string sDecodeMessage = exRtfPreview.Message;
                sDecodeMessage = sDecodeMessage;
            }

            return rtfPreview;
        }

        /// <summary>
        /// Returns a separate Bitmap so the caller can dispose it without disposing the image that
        /// Images hands out to others. A null input gives null.
        /// </summary>
        public static Bitmap CopyOfSharedImage(Image SharedImage)
        {
            if (SharedImage == null)
            {
                return null;
            }

            return new Bitmap(SharedImage);
        }

        /// <summary>
        /// Builds the "+N" overflow tile from scratch at the requested height rather than
        /// re-scaling the asset image.
        /// </summary>
        public static Bitmap BuildOverflowCountTile(int nMore, int nHeight)
        {
            if (nMore <= 0 || nHeight <= 0)
            {
                return null;
            }

            string sLabel = "+" + nMore.ToString();
            // The font is a quarter of the height, clamped to the range 7 to 14 px. A height of 32
            // gives 8 px, 100 gives 14 px, and 20 gives 7 px.
            float fontSize = Math.Max(7, Math.Min(14, (float)(nHeight) / 4f));
            using (FontFamily family = FontFamily.GenericSansSerif)
            using (Font font = new Font(family, fontSize, FontStyle.Bold, GraphicsUnit.Pixel))
            {
                SizeF textSize;
                // A 1 × 1 probe provides a Graphics object for measuring, because the tile itself
                // cannot be created until its width is known.
                using (Bitmap measureProbe = new Bitmap(1, 1))
                using (Graphics measureGraphics = Graphics.FromImage(measureProbe))
                {
                    textSize = measureGraphics.MeasureString(sLabel, font);
                }
                // The label is rounded up and given 8 px of padding in total, 4 px on each side
                // once it is centred. A label measuring 17.3 px gives a width of 26.
                int nWidth = (int)(Math.Ceiling(textSize.Width)) + 8;
                Bitmap tile = new Bitmap(nWidth, nHeight);
                using (Graphics graphics = Graphics.FromImage(tile))
                {
                    graphics.Clear(Color.Transparent);
                    graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                    using (StringFormat format = new StringFormat()
                    {
                        Alignment = StringAlignment.Center,
                        LineAlignment = StringAlignment.Center
                    })
                    {
                        graphics.DrawString(sLabel, font, Brushes.DimGray, new RectangleF(0, 0, tile.Width, tile.Height), format);
                    }
                }
                return tile;
            }
        }

        /// <summary>
        /// Returns null if the file is over the size limit, does not start like RTF, or throws
        /// while being read or parsed. It also returns null if the parser's result is not a Bitmap,
        /// because the "as" cast then yields null. The parser's error text is not used.
        /// </summary>
        private static Bitmap GetRtfFilePreviewImage(string sPathname)
        {
            byte[] rtfBytes;
            string rtfError;
            object rtfBitmapObject;

            try
            {
                if (new FileInfo(sPathname).Length > MAX_RTF_FILE_PREVIEW_BYTES)
                {
                    return null;
                }

                rtfBytes = File.ReadAllBytes(sPathname);
                // Checking the content stops a file that only has an .rtf name from being sent to
                // the full parser.
                if (!SimpleRtfParser.LooksLikeRtf(rtfBytes))
                {
                    return null;
                }

                rtfBitmapObject = SimpleRtfParser.GetPreviewImage(rtfBytes, 512, DOCUMENT_FILE_PREVIEW_HEIGHT, out rtfError);
                return rtfBitmapObject as Bitmap;
            }
            catch (Exception ex)
            {
                string sDecodeMessage = ex.Message;
                sDecodeMessage = sDecodeMessage;
                return null;
            }
        }

        /// <summary>
        /// The extension comparison ignores case and includes the leading dot, as Path.GetExtension
        /// returns it.
        /// </summary>
        private static bool IsWordDocumentExtension(string sExtension)
        {
            return string.Equals(sExtension, ".docx", StringComparison.OrdinalIgnoreCase)
                || string.Equals(sExtension, ".docm", StringComparison.OrdinalIgnoreCase)
                || string.Equals(sExtension, ".dotx", StringComparison.OrdinalIgnoreCase)
                || string.Equals(sExtension, ".dotm", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Files over 64 MiB (67108864 bytes) are skipped, because the whole file would be read
        /// into memory. Failures and non-Bitmap results give null, so the cascade continues.
        /// </summary>
        private static Bitmap GetDocxFilePreviewImage(string sPathname)
        {
            try
            {
                if (new FileInfo(sPathname).Length > 67108864)
                {
                    return null;
                }

                string docxError;
                object docxBitmap = SimpleMsWordParser.GetPreviewImage(
                    File.ReadAllBytes(sPathname), 512, DOCUMENT_FILE_PREVIEW_HEIGHT, out docxError);
                return docxBitmap as Bitmap;
            }
            catch (Exception ex)
            {
                string sDecodeMessage = ex.Message;
                sDecodeMessage = sDecodeMessage;
                return null;
            }
        }

        private static bool IsExcelWorkbookExtension(string sExtension)
        {
            return string.Equals(sExtension, ".xlsx", StringComparison.OrdinalIgnoreCase)
                || string.Equals(sExtension, ".xlsm", StringComparison.OrdinalIgnoreCase)
                || string.Equals(sExtension, ".xltx", StringComparison.OrdinalIgnoreCase)
                || string.Equals(sExtension, ".xltm", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads at most the first 512 KiB (524288 bytes) and passes those bytes, with the path, to
        /// SimpleTextFileParser. Returns null on any exception.
        /// </summary>
        private static Bitmap GetTextFilePreviewImage(string sPathname)
        {
            try
            {
                byte[] previewBytes;
                // FileShare.ReadWrite lets the file open even while another process holds it open
                // for writing.
                using (FileStream stream = new FileStream(sPathname, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Taking the minimum with 524288 keeps the long-to-int cast in range for any
                    // file length.
                    int nPreviewByteLength = (int)(Math.Min(stream.Length, 524288L));
                    previewBytes = new byte[nPreviewByteLength];
                    int nBytesRead = 0;
                    // Stream.Read may return fewer bytes than asked for, so reading repeats until
                    // the buffer is full. It stops early if a read returns 0, for example when the
                    // file has shrunk since Length was taken.
                    while (nBytesRead < previewBytes.Length)
                    {
                        int nRead = stream.Read(previewBytes, nBytesRead, previewBytes.Length - nBytesRead);
                        if (nRead <= 0)
                        {
                            break;
                        }
                        nBytesRead += nRead;
                    }
                    if (nBytesRead < previewBytes.Length)
                    {
                        // The buffer is trimmed so the parser never sees the zero bytes that were
                        // not filled.
                        Array.Resize(ref previewBytes, nBytesRead);
                    }
                }

                string sTextError;
                object textPreview = SimpleTextFileParser.GetPreviewImage(previewBytes, sPathname, 512, DOCUMENT_FILE_PREVIEW_HEIGHT, out sTextError);
                return textPreview as Bitmap;
            }
            catch (Exception ex)
            {
                string sDecodeMessage = ex.Message;
                sDecodeMessage = sDecodeMessage;
                return null;
            }
        }

        /// <summary>
        /// Uses the same 64 MiB limit and null-on-failure rules as the Word preview, but with
        /// SimpleXlsxParser.
        /// </summary>
        private static Bitmap GetXlsxFilePreviewImage(string sPathname)
        {
            try
            {
                if (new FileInfo(sPathname).Length > 67108864)
                {
                    return null;
                }

                string sXlsxError;
                object xlsxBitmap = SimpleXlsxParser.GetPreviewImage(
                    File.ReadAllBytes(sPathname), 512, DOCUMENT_FILE_PREVIEW_HEIGHT, out sXlsxError);
                return xlsxBitmap as Bitmap;
            }
            catch (Exception ex)
            {
                string sDecodeMessage = ex.Message;
                sDecodeMessage = sDecodeMessage;
                return null;
            }
        }


        /// <summary>
        /// Uses the same 64 MiB limit and null-on-failure rules as the other whole-file parsers,
        /// with SimplePdfParser.
        /// </summary>
        private static Bitmap GetPdfFilePreviewImage(string sPathname)
        {
            try
            {
                if (new FileInfo(sPathname).Length > 67108864)
                {
                    return null;
                }

                string sError;
                object previewBitmap = SimplePdfParser.GetPreviewImage(File.ReadAllBytes(sPathname), 512, DOCUMENT_FILE_PREVIEW_HEIGHT, out sError);
                return previewBitmap as Bitmap;
            }
            catch (Exception ex)
            {
                string sDecodeMessage = ex.Message;
                sDecodeMessage = sDecodeMessage;
                return null;
            }
        }


/// <summary>
/// Rotates by angle degrees about the image centre onto a canvas of the same size. Because the
/// canvas is not enlarged, corners that turn outside it are cut off. Rotating a 100 × 50 image by
/// 90 degrees keeps only a central 50 × 50 band of it.
/// </summary>
public static Bitmap RotateImage(Image b, float angle)
{
    var returnBitmap = new Bitmap(b.Width, b.Height);
    using (Graphics g = Graphics.FromImage(returnBitmap))
    {
        //if rotating around image center... 
        g.TranslateTransform(b.Width / 2f, b.Height / 2f);
        g.RotateTransform(angle);
        g.TranslateTransform(-(float)b.Width / 2f, -(float)b.Height / 2f);

        g.DrawImage(b, new Point(0, 0));   
    }
    return returnBitmap;
}





/// <summary>
/// Draws the image moved left by nHorzScroll and up by nVertScroll, then draws a second copy to
/// fill the uncovered strip. If nVertScroll is positive, that copy is placed at y = Height −
/// nVertScroll, which wraps vertically. Otherwise it goes at x = Width − nHorzScroll. For a 100 px
/// tall image with nVertScroll 10, the main copy starts at y = −10 and the second at y = 90.
/// </summary>
public static Bitmap ScrollImage(Image OriginalImage, int nVertScroll, int nHorzScroll)
         
{
        Rectangle SrcImage;
        Rectangle NewImage;

        SrcImage= new Rectangle( -nHorzScroll, -nVertScroll, OriginalImage.Width, OriginalImage.Height);
        if (nVertScroll >0)
        {
           NewImage = new Rectangle(0,OriginalImage.Height-nVertScroll, OriginalImage.Width, OriginalImage.Height);
        }
        else
        {
           NewImage = new Rectangle(OriginalImage.Width-nHorzScroll,0, OriginalImage.Width, OriginalImage.Height);
        }     
  
        Bitmap ShiftedBitmap= new Bitmap (OriginalImage.Width,OriginalImage.Height);
        Graphics g = Graphics.FromImage (ShiftedBitmap);
        g.DrawImage( OriginalImage, SrcImage);
        g.DrawImage( OriginalImage, NewImage);
        return ShiftedBitmap;
} // Scroll Image

           

        /// <summary>
        /// Draws the image with its top-left corner at (xShift, yShift) on a canvas of the same
        /// size. Pixels pushed past the edges are lost, and the uncovered area stays transparent.
        /// </summary>
        public static Bitmap Shiftmage(Image OriginalImage, int xShift, int yShift)
    
           
{
        Rectangle SrcImage;
        SrcImage = new Rectangle(
            xShift, yShift, OriginalImage.Width, OriginalImage.Height);
        Bitmap ShiftedImage = new Bitmap(OriginalImage.Width, OriginalImage.Height);
        Graphics g = Graphics.FromImage(ShiftedImage);
        g.DrawImage( OriginalImage, SrcImage);
        return ShiftedImage;
} // shift Image



/// <summary>
/// Works on a copy, so b is not changed. When xFlip is true the image is mirrored left to right,
/// and when it is false it is mirrored top to bottom.
/// </summary>
public static Bitmap FlipImage(Image b, bool xFlip)
{
    var mirrorImage = new Bitmap(b);
    mirrorImage.RotateFlip(xFlip ? RotateFlipType.RotateNoneFlipX : RotateFlipType.RotateNoneFlipY);
    return mirrorImage;
}   // FlipImage


/// <summary>
/// Places AddImage directly to the right of OriginalImage. The result is as wide as both together
/// and as tall as the taller one, and the shorter image leaves a transparent strip below it. If
/// either argument is null, OriginalImage itself is returned and not a copy.
/// </summary>
public static Bitmap AddToRightSide(Bitmap OriginalImage, Bitmap AddImage)
{
    int nNewWidth;
    int nNewHeight;
    Bitmap NewImage;

    if (OriginalImage == null || AddImage == null)
    {
        return OriginalImage;
    }


    nNewWidth = OriginalImage.Width + AddImage.Width;
    nNewHeight = Math.Max(OriginalImage.Height, AddImage.Height);

    Rectangle SrcRectangle;
    Rectangle AddRectangle;

    SrcRectangle = new Rectangle(0, 0, 
                 OriginalImage.Width, OriginalImage.Height);

    AddRectangle = new Rectangle(
     OriginalImage.Width, 0, AddImage.Width, AddImage.Height);
    
    NewImage = new Bitmap(nNewWidth, nNewHeight);
    Graphics g=Graphics.FromImage(NewImage);
    // Each image is drawn into a rectangle of its own pixel size, so neither is scaled.
    g.DrawImage( (Image)(OriginalImage), SrcRectangle);
    g.DrawImage((Image)(AddImage), AddRectangle);
    return NewImage;
} // AddToRightSide
    } //class ImageProcessor
} // namespace
