using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace wip
{
    public class UtilityAppMsg
    {
        /// <summary>
        /// Application-private message numbers start here, so the helper messages below are WM_APP
        /// plus an offset, e.g. 0x8000 + 1200.
        /// </summary>
        public const int WM_APP = 0x8000;

        public const int IS_ST_APP_UTILITY_RESULT = 111;
        public const int IS_ST_APP_RESULT_YES = 112;     // YES
        public const int IS_ST_APP_RESULT_NO = 113;      // NO
        public const int IS_ST_APP_RESULT_CANCEL = 114;  // CANCEL 

        // wip -> utility app messages
        public const int WM_ST_APP_IS_UTILITY = WM_APP + 1200;  // never wParam->Interest; wParam=0 lParam=0
        public const int WM_ST_APP_VERIFYHANDLE = WM_APP + 1201;  // wParam=0 lParam=lParamHndl
        public const int WM_ST_APP_REFRESH = WM_APP + 1202;  // never wParam->Interest; wParam=Info lParam=lParam
        public const int WM_ST_APP_GETVIEW = WM_APP + 1300;  // no interest; wParam=0 lParam=0
        public const int WM_ST_APP_SETVIEW = WM_APP + 1301;  // no interest; wParam=View lParam=0
        public const int WM_ST_APP_INTERESTED = WM_APP + 1400; // wParam=Interest lParam=0
 
        // bits | to indicate Interest in one or more events
        public const int WM_ST_INTEREST_TLOG = 0x1;  // user TLOG update
        public const int WM_ST_INTEREST_PTSK = 0x2;  // social post update
        public const int WM_ST_INTEREST_PROJ = 0x4;  // task state update
        public const int WM_ST_INTEREST_USER = 0x8;  // user data changed (UD_REFRESH_COMPLETE)
        public const int WM_ST_INTEREST_RATE = 0x10;

        // p/invoke
        [DllImport("user32.dll")] public static extern Int32 SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")] public static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")] private static extern IntPtr SendMessageTimeout(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam, uint fuFlags, uint uTimeout, out IntPtr lpdwResult);

        private const uint SMTO_ABORTIFHUNG = 0x0002;
        private const uint SEND_TIMEOUT_MS = 1000;

        // Returns 0 when the window is hung or does not reply in time.
        private static int SendWithTimeout(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam)
        {
            IntPtr result;
            if (SendMessageTimeout(hWnd, wMsg, wParam, lParam, SMTO_ABORTIFHUNG, SEND_TIMEOUT_MS, out result) == IntPtr.Zero)
                return 0;
            return (int)result.ToInt64();
        }

        public static void Broadcast(int wParamInterestBits, int Msg, IntPtr wParam = new IntPtr(), IntPtr lParam = new IntPtr())
        {
            Process ThisProcess =  Process.GetCurrentProcess();
            Process[] preProcess = Process.GetProcesses();
            // Only processes with a main window can receive messages, and the current process is
            // skipped so it never messages itself.
            foreach (Process AppProcess in preProcess.Where(p => (p.MainWindowHandle != IntPtr.Zero) && (p.Id != ThisProcess.Id)))
            {
                // The query waits a bounded time for the target window to reply, so a hung window
                // is skipped; only windows answering IS_ST_APP_UTILITY_RESULT are treated as
                // helpers.
                if (SendWithTimeout(AppProcess.MainWindowHandle, WM_ST_APP_IS_UTILITY, new IntPtr(0), new IntPtr(0)) == IS_ST_APP_UTILITY_RESULT)
                {
                    // A zero or negative interest mask skips the interest query and posts to every
                    // helper; otherwise the helper must answer YES to the mask in wParam.
                    if ((wParamInterestBits <= 0) || (IS_ST_APP_RESULT_YES == SendWithTimeout(AppProcess.MainWindowHandle, WM_ST_APP_INTERESTED, new IntPtr(wParamInterestBits), new IntPtr(0))))
                    {
                        // Posted, not sent, so the caller does not wait for the helper to handle
                        // the update; the result of PostMessage is ignored.
                        PostMessage(AppProcess.MainWindowHandle, Msg, wParam, lParam);
                    }
                }
            }
        }
    }
}
