using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace st
{
    /// <summary>
    /// TextBox clipped to a pill shape, with 6px of left and right inner padding reapplied on every
    /// resize.
    /// </summary>
    public class RoundedTextBox : TextBox
    {
        // Define the Windows messages, functiona nd structures to be used.
        const int EM_SETRECT = 179;

        // DLL function to create the rounded corner for the TextBox.
        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateRoundRectRgn
            (
                int nLeftRect,     // x-coordinate of upper-left corner
                int nTopRect,      // y-coordinate of upper-left corner
                int nRightRect,    // x-coordinate of lower-right corner
                int nBottomRect,   // y-coordinate of lower-right corner
                int nheightRect,    // height of rounded corner ellipse
                int nweightRect     // width of rounded corner ellipse
             );

        // DLL function to release a native GDI object such as a region handle.
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteObject(IntPtr hObject);

        // SendMessage function for setting the Edit Control messages
        [DllImport("User32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        private static extern int SendMessageRefRect(IntPtr hWnd, uint msg, int wParam, ref RECT rect);

        /// <summary>
        /// Sequential Left, Top, Right, Bottom matches the Win32 RECT that EM_SETRECT reads. Right
        /// and Bottom are edges, not width and height.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public readonly int Left;
            public readonly int Top;
            public readonly int Right;
            public readonly int Bottom;

            private RECT(int left, int top, int right, int bottom)
            {
                this.Left = left;
                this.Top = top;
                this.Right = right;
                this.Bottom = bottom;
            }

            public RECT(Rectangle r) : this(r.Left, r.Top, r.Right, r.Bottom)
            { }
        }

        // Method to set the left and right padding within the TextBox
        public void SetPadding(TextBox textBox, Padding padding)
        {
            // Example: a 100x20 client with 6px left and right padding gives the edit rectangle
            // (6,0)-(94,20).
            Rectangle newRect = new Rectangle(padding.Left, padding.Top, textBox.ClientSize.Width - padding.Left - padding.Right, textBox.ClientSize.Height - padding.Top - padding.Bottom);

            RECT rect = new RECT(newRect);
            SendMessageRefRect(textBox.Handle, EM_SETRECT, 0, ref rect);
        }

        /// <summary>
        /// The region is in fixed pixels, so it is rebuilt on each resize. A corner ellipse of
        /// Height-2, such as 22px for a 24px-high box, makes both ends nearly semicircular.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // Set the text box as a region having a round rectangle shape (gdi32 and the edit
            // control's EM_SETRECT exist on Windows only; elsewhere the same shape comes from a path)
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                this.Region = new Region(Globals.RoundedRect(new Rectangle(0, 0, Width, Height), (Height - 2) / 2));
                return;
            }
            IntPtr hRgn = CreateRoundRectRgn(0, 0, Width, Height, Height - 2, Height - 2);
            Region oldRegion = this.Region;
            this.Region = Region.FromHrgn(hRgn);
            DeleteObject(hRgn);
            if (oldRegion != null)
            {
                oldRegion.Dispose();
            }
            SetPadding(this, new Padding(6, 0, 6, 0));
        }

    }


}
