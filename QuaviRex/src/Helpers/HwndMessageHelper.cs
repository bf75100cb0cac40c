using System;
using System.Runtime.InteropServices;
using System.Text;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// user32 window lookup and messaging used to drive the companion programs (sync engine,
    /// DejaDesktop, the Windows phone dialer) by window class.
    /// </summary>
    public static class HwndMessageHelper
    {
        /// <summary>
        /// Messages posted or sent to other programs' windows.
        /// </summary>
        public enum WMessages : uint
        {
            /// <summary>WM_SETTEXT: sets the edit text of a combo box.</summary>
            CB_SETTEXT = 0x000C,
            BM_CLICK = 0x00F5,
            /// <summary>Asks a companion program to exit (WM_APP + 5, the sync engine's exit message).</summary>
            CL_EXIT = 0x8005,
        }

        public enum GetWindowType : uint
        {
            GW_HWNDFIRST = 0,
            GW_HWNDLAST = 1,
            GW_HWNDNEXT = 2,
            GW_HWNDPREV = 3,
            GW_OWNER = 4,
            GW_CHILD = 5,
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr GetWindow(IntPtr hWnd, GetWindowType uCmd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        public static extern bool EnableWindow(IntPtr hWnd, bool bEnable);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, string lParam);

        public static bool PostMessage(IntPtr hWnd, uint msg, int wParam, int lParam)
        {
            return PostMessage(hWnd, msg, new IntPtr(wParam), new IntPtr(lParam));
        }
    }
}
