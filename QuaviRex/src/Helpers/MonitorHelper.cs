using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// Lists the display monitors and gives the work area of the monitor that holds a window.
    /// </summary>
    public static class MonitorHelper
    {
        private const string TAG = "MonitorHelper";

        public const uint MONITORINFOF_PRIMARY = 0x00000001;
        private const uint MONITOR_DEFAULTTONEAREST = 0x00000002;

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MONITORINFO
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public uint dwFlags;
        }

        private delegate bool MonitorEnumProc(IntPtr hMonitor, IntPtr hdcMonitor, ref RECT lprcMonitor, IntPtr dwData);

        [DllImport("user32.dll")]
        private static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, MonitorEnumProc lpfnEnum, IntPtr dwData);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

        /// <summary>
        /// One entry per monitor, in the order the system enumerates them (empty when unknown).
        /// </summary>
        public static List<MONITORINFO> Monitors
        {
            get
            {
                List<MONITORINFO> list = new List<MONITORINFO>();
                try
                {
                    EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, (IntPtr hMonitor, IntPtr hdc, ref RECT rect, IntPtr data) =>
                    {
                        MONITORINFO mi = new MONITORINFO();
                        mi.cbSize = Marshal.SizeOf(typeof(MONITORINFO));
                        if (GetMonitorInfo(hMonitor, ref mi))
                            list.Add(mi);
                        return true;
                    }, IntPtr.Zero);
                }
                catch (Exception e)
                {
                    Log.d(TAG, "Monitors", e);
                }
                return list;
            }
        }

        /// <summary>
        /// Work area (without the task bar) of the monitor nearest to the window, in device
        /// independent units like the window's Left/Top/Width/Height. Falls back to the primary
        /// work area when the window has no handle yet or the system cannot tell.
        /// </summary>
        public static bool GetMonitorSizeForWindow(Window window, out Rect rectMonitor)
        {
            rectMonitor = SystemParameters.WorkArea;
            try
            {
                IntPtr hwnd = window != null ? new WindowInteropHelper(window).Handle : IntPtr.Zero;
                if (hwnd == IntPtr.Zero)
                    return false;

                IntPtr hMonitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
                MONITORINFO mi = new MONITORINFO();
                mi.cbSize = Marshal.SizeOf(typeof(MONITORINFO));
                if (hMonitor == IntPtr.Zero || !GetMonitorInfo(hMonitor, ref mi))
                    return false;

                Rect rectDevice = new Rect(mi.rcWork.Left, mi.rcWork.Top, mi.rcWork.Right - mi.rcWork.Left, mi.rcWork.Bottom - mi.rcWork.Top);
                PresentationSource source = PresentationSource.FromVisual(window);
                if (source?.CompositionTarget != null)
                {
                    Matrix fromDevice = source.CompositionTarget.TransformFromDevice;
                    rectDevice.Transform(fromDevice);
                }
                rectMonitor = rectDevice;
                return true;
            }
            catch (Exception e)
            {
                Log.d(TAG, "GetMonitorSizeForWindow()", e);
                return false;
            }
        }
    }
}
