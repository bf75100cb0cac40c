using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using QuaviRex.Helpers;

namespace QuaviRex.Extensions
{
    public static class WindowExtensions
    {
        private const string TAG = "WindowExtensions";

        public enum FitToMonitorResult { None, Moved, Resized }

        /// <summary>
        /// Keeps the window on the work area of its monitor: with bResize a window larger than the
        /// area is shrunk to it, with bMove a window reaching past an edge is moved back inside.
        /// newSize is the size to check (the window's own size when empty or default). Returns
        /// Resized when the size changed, else Moved when the position changed, else None.
        /// </summary>
        public static FitToMonitorResult FitToMonitor(this Window window, bool bResize, bool bMove, Size newSize = default(Size))
        {
            FitToMonitorResult result = FitToMonitorResult.None;
            if (window == null)
                return result;

            Rect monitor;
            MonitorHelper.GetMonitorSizeForWindow(window, out monitor);
            if (monitor.IsEmpty || monitor.Width <= 0 || monitor.Height <= 0)
                return result;

            double dWidth = (newSize.Width > 0) ? newSize.Width : (window.ActualWidth > 0 ? window.ActualWidth : window.Width);
            double dHeight = (newSize.Height > 0) ? newSize.Height : (window.ActualHeight > 0 ? window.ActualHeight : window.Height);

            if (bResize)
            {
                if (!double.IsNaN(dWidth) && dWidth > monitor.Width)
                {
                    window.Width = dWidth = monitor.Width;
                    result = FitToMonitorResult.Resized;
                }
                if (!double.IsNaN(dHeight) && dHeight > monitor.Height)
                {
                    window.Height = dHeight = monitor.Height;
                    result = FitToMonitorResult.Resized;
                }
            }

            if (bMove && !double.IsNaN(window.Left) && !double.IsNaN(window.Top))
            {
                double dLeft = window.Left, dTop = window.Top;
                if (!double.IsNaN(dWidth) && dLeft + dWidth > monitor.Right)
                    dLeft = monitor.Right - dWidth;
                if (!double.IsNaN(dHeight) && dTop + dHeight > monitor.Bottom)
                    dTop = monitor.Bottom - dHeight;
                dLeft = Math.Max(dLeft, monitor.Left);
                dTop = Math.Max(dTop, monitor.Top);
                if (dLeft != window.Left || dTop != window.Top)
                {
                    window.Left = dLeft;
                    window.Top = dTop;
                    if (result == FitToMonitorResult.None)
                        result = FitToMonitorResult.Moved;
                }
            }

            if (result != FitToMonitorResult.None)
                Log.d(TAG, "FitToMonitor() " + result + " to " + window.Left + "," + window.Top + " " + window.Width + "x" + window.Height);
            return result;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        private const uint FLASHW_STOP = 0;
        private const uint FLASHW_ALL = 3;
        private const uint FLASHW_TIMERNOFG = 12;

        [DllImport("user32.dll")]
        private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

        /// <summary>
        /// Flashes the window's caption and task bar button until it comes to the foreground
        /// (bFlash true), or stops flashing (false).
        /// </summary>
        public static bool FlashEx(this Window window, bool bFlash)
        {
            try
            {
                IntPtr hwnd = new WindowInteropHelper(window).Handle;
                if (hwnd == IntPtr.Zero)
                    return false;
                FLASHWINFO info = new FLASHWINFO();
                info.cbSize = (uint)Marshal.SizeOf(typeof(FLASHWINFO));
                info.hwnd = hwnd;
                info.dwFlags = bFlash ? (FLASHW_ALL | FLASHW_TIMERNOFG) : FLASHW_STOP;
                info.uCount = uint.MaxValue;
                info.dwTimeout = 0;
                return FlashWindowEx(ref info);
            }
            catch (Exception e)
            {
                Log.d(TAG, "FlashEx()", e);
                return false;
            }
        }
    }
}
