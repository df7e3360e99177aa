/*
 * Carries a standard mouse event's button, clicks, position and wheel delta, plus a file path and
 * an index that default to "" and -1.
 */
using System;
using System.Windows.Forms;


namespace st
{
    public class FilePreviewMouseEventArgs : MouseEventArgs
    {
        public string sPathname = "";
        public int Index = -1;

        public FilePreviewMouseEventArgs(MouseEventArgs e, string sFile, int idx) :
            base(e.Button, e.Clicks, e.X, e.Y, e.Delta)
        {
            sPathname = sFile;
            Index = idx;
        }
    }
}
