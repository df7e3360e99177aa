/*
 * Stops and restarts a window's repainting with WM_SETREDRAW, optionally across a whole control
 * tree. The two methods are meant to be paired around a batch of changes, and the resume call
 * repaints what changed.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace st
{
    public class DrawingControl
    {
        private const int WM_SETREDRAW = 11;

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, Int32 wMsg, bool wParam, Int32 lParam);

        /// <summary>
        /// Reading Handle creates the window handle if none exists yet. Disposed controls are
        /// skipped.
        /// </summary>
        public static void SuspendDrawing(Control parent, bool bIncludeChildren = false)
        {
            if (parent.IsDisposed)
            {
                return;
            }    
            SendMessage(parent.Handle, WM_SETREDRAW, false, 0);
            if (bIncludeChildren)
            {
                foreach (Control c in parent.Controls)
                {
                    SuspendDrawing(c, bIncludeChildren);
                }
            }
        }

        /// <summary>
        /// Turning redraw back on does not repaint by itself, so each control that is visited is
        /// refreshed after its children.
        /// </summary>
        public static void ResumeDrawing(Control parent, bool bIncludeChildren = false)
        {
            if (parent.IsDisposed)
            {
                return;
            }
            SendMessage(parent.Handle, WM_SETREDRAW, true, 0);
            if (bIncludeChildren)
            {
                foreach (Control c in parent.Controls)
                {
                    ResumeDrawing(c, bIncludeChildren);
                }
            }
            parent.Refresh();
        }
    }
}
