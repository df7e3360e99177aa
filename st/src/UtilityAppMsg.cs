using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using cysafen;

namespace st
{
	public class UtilityAppMsg
	{

		public const int WM_APP = 0x8000;
		public const int IS_ST_APP_UTILITY_RESULT = 111;
		public const int IS_ST_APP_RESULT_YES = 112; // yes means the message was heard
		public const int IS_ST_APP_RESULT_NO = 113;  // no means you'll not be hearing any future messages
		public const int IS_ST_APP_RESULT_CANCEL = 114;

        /// <summary>
        /// Message ids sit above WM_APP, which is the range kept for private application messages.
        /// </summary>
        public const int WM_ST_APP_IS_UTILITY = WM_APP + 1200;
		public const int WM_ST_APP_VERIFYHANDLE = WM_APP + 1201; // called when we want to make sure that the handle is still valid (T/S error etc.)
		public const int WM_ST_APP_REFRESH = WM_APP + 1202; // any view message 

		public const int WM_ST_APP_GETVIEW = WM_APP + 1300; // sent out with an id
		public const int WM_ST_APP_SETVIEW = WM_APP + 1301; // wparam=>id  LOWORD wparam=>data
		public const int WM_ST_APP_INTERESTED = WM_APP + 1400; // called to determine whether any other message has been heard...
		// so a program that has been cranky can tell if it should re-read...

		// flags interests so as not to intefere with shutdown requests etc.
		public const int WM_ST_INTEREST_TLOG 	= 0x0001;	// the tasklog
		public const int WM_ST_INTEREST_PTSK	= 0x0002;	// project tasks
		public const int WM_ST_INTEREST_PROJ	= 0x0004;	// projects
		public const int WM_ST_INTEREST_USER 	= 0x0008;	// users
		public const int WM_ST_INTEREST_RATE	= 0x0010;	// daily rates table updated

		// interest bits of a broadcast: a task changed, which concerns project tasks and projects
		public static class APP_MSG
		{
			public const int MSG_TASK_CHANGED = WM_ST_INTEREST_PTSK | WM_ST_INTEREST_PROJ;
		}

        [DllImport("User32.dll")]    //window messages
        public static extern int SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);
        [DllImport("User32.dll")]    //window messages
        public static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);
        [DllImport("User32.dll")]    //window messages
        private static extern IntPtr SendMessageTimeout(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam, uint fuFlags, uint uTimeout, out IntPtr lpdwResult);

		private const uint SMTO_ABORTIFHUNG = 0x0002;
		private const uint SEND_TIMEOUT_MS = 1000;

		// sends a message but gives up if the target does not answer in time (returns 0 then)
		private static int SendMessageTimed(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam)
		{
			IntPtr result;
			if (SendMessageTimeout(hWnd, wMsg, wParam, lParam, SMTO_ABORTIFHUNG, SEND_TIMEOUT_MS, out result) == IntPtr.Zero)
				return 0;
			return unchecked((int)result.ToInt64());
		}

		// callers passing plain numbers as wParam and lParam (FormLinkConflict, GanttColumnHandler)
		public static void Broadcast(int wParamInterestBits, int Msg, int wParam, int lParam)
		{
			Broadcast(wParamInterestBits, Msg, new IntPtr(wParam), new IntPtr(lParam));
		}

		// will boradcast the default message as a message window message
		public static void Broadcast(int wParamInterestBits, int Msg, IntPtr wParam = default, IntPtr lParam = default)
		{
			Process ThisProcess = Process.GetCurrentProcess();

			IEnumerable<Process> ApplicationProcesses =
						from p in Process.GetProcesses()
						where p.MainWindowHandle != IntPtr.Zero && p.Id != ThisProcess.Id
						select p;

			foreach (Process p in ApplicationProcesses)
			{
				// is it a utility process (i.e. cares about being informed of messages)
				if (SendMessageTimed(p.MainWindowHandle, WM_ST_APP_IS_UTILITY, new IntPtr(0), new IntPtr(0)) == IS_ST_APP_UTILITY_RESULT)
				{
					// if user interests overlap 
					if (wParamInterestBits <= 0 || SendMessageTimed(p.MainWindowHandle, WM_ST_APP_INTERESTED, new IntPtr(wParamInterestBits), new IntPtr(0)) == IS_ST_APP_RESULT_YES)
					{
						// PostMessage returns without waiting for the target to handle the
						// message.
						PostMessage(p.MainWindowHandle, Msg, wParam, lParam);
					}
				}
			}
        }

    }
}
