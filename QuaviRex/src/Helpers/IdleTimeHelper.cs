using System;
using System.Runtime.InteropServices;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// Time since the user's last keyboard or mouse input.
    /// </summary>
    public static class IdleTimeHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        /// <summary>
        /// Milliseconds since the last input; 0 when the system cannot tell.
        /// </summary>
        public static ulong IdleTimeMS
        {
            get
            {
                try
                {
                    LASTINPUTINFO info = new LASTINPUTINFO();
                    info.cbSize = (uint)Marshal.SizeOf(typeof(LASTINPUTINFO));
                    if (GetLastInputInfo(ref info))
                    {
                        // Both counters wrap at 2^32 ms; unsigned subtraction keeps the difference right.
                        return unchecked((uint)Environment.TickCount - info.dwTime);
                    }
                }
                catch (Exception)
                {
                }
                return 0;
            }
        }
    }
}
