/*
 * Adds the WS_EX_TOOLWINDOW extended style to a WPF window by reading its native extended style,
 * ORing in the flag and writing it back. The write goes through SetWindowLong, which calls
 * SetWindowLong or SetWindowLongPtr depending on pointer size and turns a failed call into a
 * Win32Exception.
 */
#nullable enable

using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace QuaviRex.Helpers
{
    public class WindowStyleHelper
    {
        [Flags]
        public enum ExtendedWindowStyles
        {
            WS_EX_TOOLWINDOW = 0x00000080,
        }

        public enum GetWindowLongFields
        {
            GWL_EXSTYLE = (-20),
        }

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", SetLastError = true)]
        private static extern IntPtr IntSetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong", SetLastError = true)]
        private static extern int IntSetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImportAttribute("kernel32.dll", EntryPoint = "SetLastError")]
        public static extern void SetLastError(int dwErrorCode);

        /// <summary>
        /// A zero result is ambiguous because it can be the previous value, so last error is
        /// cleared first and only a zero result with a nonzero error throws. A 4-byte IntPtr means
        /// a 32-bit process, where SetWindowLong is the exported function.
        /// </summary>
        public static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            int error = 0;
            IntPtr result = IntPtr.Zero;

            // Win32 SetWindowLong doesn't clear error on success
            SetLastError(0);

            if (IntPtr.Size == 4)
            {
                // use SetWindowLong
                Int32 tempResult = IntSetWindowLong(hWnd, nIndex, IntPtrToInt32(dwNewLong));
                error = Marshal.GetLastWin32Error();
                result = new IntPtr(tempResult);
            }
            else
            {
                // use SetWindowLongPtr
                result = IntSetWindowLongPtr(hWnd, nIndex, dwNewLong);
                error = Marshal.GetLastWin32Error();
            }

            if ((result == IntPtr.Zero) && (error != 0))
            {
                throw new System.ComponentModel.Win32Exception(error);
            }

            return result;
        }

        /// <summary>
        /// Keeps only the low 32 bits without overflow checking.
        /// </summary>
        private static int IntPtrToInt32(IntPtr intPtr)
        {
            return unchecked((int)intPtr.ToInt64());
        }

        /// <summary>
        /// The interop handle is zero until the native window exists, so this needs a window whose
        /// handle has been created.
        /// </summary>
        public static void SetExToolWindowStyle(Window window)
        {
            var pWindowInteropHelper = new WindowInteropHelper(window);

            var nStyle = (int)GetWindowLong(pWindowInteropHelper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE);

            nStyle |= (int)ExtendedWindowStyles.WS_EX_TOOLWINDOW;

            SetWindowLong(pWindowInteropHelper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE, (IntPtr)nStyle);
        }
    }
}
