using System;
using System.Text;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// Drives the Windows phone dialer by setting its number box and clicking its dial button
    /// through window messages.
    /// </summary>
    internal static class DialerHelper
    {
        private const string TAG = "DialerHelper";

        
        public static void Call(string sPhone)
        {
            try
            {
                //
                // launch Windows 7+ dialer.exe
                //
                System.Diagnostics.Process prevDialerProcess = null;
                System.Diagnostics.Process[] dialers = System.Diagnostics.Process.GetProcessesByName("dialer");
                // An already running dialer is reused so a second instance is not started.
                if (dialers != null && dialers.Length > 0)
                {
                    prevDialerProcess = dialers[0];
                }

                System.Diagnostics.Process newDialerProcess = prevDialerProcess;

                if (prevDialerProcess == null)
                {
                    newDialerProcess = System.Diagnostics.Process.Start("dialer.exe");
                }

                if (newDialerProcess != null)
                {
                    // Waits until the dialer can take input so its window exists before searching
                    // for it.
                    newDialerProcess.WaitForInputIdle();

                    IntPtr hwndDialer = HwndMessageHelper.FindWindow("DialerClass", null);
                    if (hwndDialer != IntPtr.Zero)
                    {
                        // The first child is read but never matched; the search starts from its
                        // next sibling, and the first ComboBox and first Button after it are used.
                        IntPtr hwndComboBoxEx = HwndMessageHelper.GetWindow(hwndDialer, HwndMessageHelper.GetWindowType.GW_CHILD);
                 
                        IntPtr hwndComboBox = IntPtr.Zero;
                        IntPtr hwndDialButton = IntPtr.Zero;

                        StringBuilder buf = new StringBuilder(256);
                        HwndMessageHelper.GetClassName(hwndComboBoxEx, buf, 256);
                        while (hwndComboBoxEx != IntPtr.Zero)
                        {
                            hwndComboBoxEx = HwndMessageHelper.GetWindow(hwndComboBoxEx, HwndMessageHelper.GetWindowType.GW_HWNDNEXT);
                            if (hwndComboBoxEx != IntPtr.Zero)
                            {
                                HwndMessageHelper.GetClassName(hwndComboBoxEx, buf, 256);
                                string sClassName = buf.ToString();
                                if (sClassName.Equals("ComboBox"))
                                {
                                    if (hwndComboBox == IntPtr.Zero)
                                    {
                                        hwndComboBox = hwndComboBoxEx;
                                    }
                                }
                                else if (sClassName.Equals("Button"))
                                {
                                    if (hwndDialButton == IntPtr.Zero)
                                    {
                                        hwndDialButton = hwndComboBoxEx;
                                    }
                                }
                            }
                        }
                        if (hwndComboBox != IntPtr.Zero)
                        {
                            HwndMessageHelper.SendMessage(hwndComboBox, (uint)HwndMessageHelper.WMessages.CB_SETTEXT, IntPtr.Zero, sPhone);
                        }
                        if (hwndDialButton != IntPtr.Zero)
                        {
                            // The dial button is enabled first, since a click message may do
                            // nothing on a disabled button.
                            HwndMessageHelper.EnableWindow(hwndDialButton, true);
                            HwndMessageHelper.PostMessage(hwndDialButton, (uint)HwndMessageHelper.WMessages.BM_CLICK, 0, 0);
                        }
                    }

                }
            }
            catch (Exception e)
            {
                Log.e(TAG, "Call()", e);
            }
        }
    }
}
