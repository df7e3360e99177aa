using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using QRCoder;

namespace cysafen
{
    /// <summary>
    /// Draws a QR code for a text as a black-on-white PNG, each module nPixelsPerModule pixels
    /// square, with nQuietZoneModules white modules around it. The symbol itself comes from
    /// QRCoder.
    /// </summary>
    public static class QrCodeGenerator
    {
        // QRCoder's module matrix carries a 4-module quiet zone on every side.
        private const int QRCODER_QUIET_ZONE = 4;

        public static byte[] Encode(string sText, QrErrorCorrectionLevel Level, int nPixelsPerModule, int nQuietZoneModules)
        {
            if (string.IsNullOrEmpty(sText)) throw new ArgumentException("Text to encode as a QR code cannot be empty.", "sText");
            if (nPixelsPerModule < 1) nPixelsPerModule = 1;
            if (nQuietZoneModules < 0) nQuietZoneModules = 0;

            QRCodeGenerator.ECCLevel Ecc = (QRCodeGenerator.ECCLevel)Enum.Parse(typeof(QRCodeGenerator.ECCLevel), Level.ToString());
            using (QRCodeGenerator Generator = new QRCodeGenerator())
            using (QRCodeData Data = Generator.CreateQrCode(sText, Ecc))
            {
                int nSymbol = Data.ModuleMatrix.Count - 2 * QRCODER_QUIET_ZONE;
                int nSide = (nSymbol + 2 * nQuietZoneModules) * nPixelsPerModule;
                using (Bitmap Bmp = new Bitmap(nSide, nSide, PixelFormat.Format24bppRgb))
                {
                    using (Graphics g = Graphics.FromImage(Bmp))
                    {
                        g.Clear(Color.White);
                        for (int y = 0; y < nSymbol; y++)
                            for (int x = 0; x < nSymbol; x++)
                                if (Data.ModuleMatrix[y + QRCODER_QUIET_ZONE][x + QRCODER_QUIET_ZONE])
                                    g.FillRectangle(Brushes.Black, (x + nQuietZoneModules) * nPixelsPerModule, (y + nQuietZoneModules) * nPixelsPerModule, nPixelsPerModule, nPixelsPerModule);
                    }
                    using (MemoryStream Png = new MemoryStream())
                    {
                        Bmp.Save(Png, ImageFormat.Png);
                        return Png.ToArray();
                    }
                }
            }
        }
    }
}
