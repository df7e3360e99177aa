/*
 * Declares Win32 functions from user32 and Gdi32 for getting and setting the foreground window,
 * animating a window, and creating a rounded-rectangle region; each call goes straight to the
 * operating system.
 */
using System;
using System.Runtime.InteropServices;

namespace ToastNotifications
{
    internal static class NativeMethods
    {
        #region API Declaration
        [DllImport("user32")]
        internal static extern IntPtr GetForegroundWindow();
        [DllImport("user32")]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32")]
        internal static extern bool AnimateWindow(IntPtr hWnd, int dwTime, int dwFlags);

        [DllImport("Gdi32.dll")]
        internal static extern IntPtr CreateRoundRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidthEllipse, int nHeightEllipse);
        #endregion
    }
}
