using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;

namespace DraneBex
{
    /// <summary>
    /// The window of a mail-program explorer: its handle (owner of the program's dialogs) and its
    /// place on the screen. A window that can't be asked falls back to the process's main window
    /// and the primary screen's working area.
    /// </summary>
    public class OutlookWindow
    {
        private const string TAG = "OutlookWindow";

        public OutlookWindow(object explorer)
        {
            IOleWindow window = explorer as IOleWindow;
            IntPtr hwnd = IntPtr.Zero;
            if (window == null || window.GetWindow(out hwnd) != 0)
                hwnd = Process.GetCurrentProcess().MainWindowHandle;
            Handle = hwnd;
        }

        public IntPtr Handle { get; }

        public Rect WindowRect
        {
            get
            {
                try
                {
                    RECT rect;
                    if (Handle != IntPtr.Zero && GetWindowRect(Handle, out rect))
                        return new Rect(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top);
                }
                catch (Exception ex)
                {
                    Log.d(TAG, "WindowRect", ex);
                }
                System.Drawing.Rectangle area = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                return new Rect(area.X, area.Y, area.Width, area.Height);
            }
        }

        [ComImport, Guid("00000114-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IOleWindow
        {
            [PreserveSig]
            int GetWindow(out IntPtr phwnd);

            [PreserveSig]
            int ContextSensitiveHelp([MarshalAs(UnmanagedType.Bool)] bool fEnterMode);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);
    }
}
