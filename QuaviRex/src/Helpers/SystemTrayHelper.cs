/*
 * Adds and removes a notification-area icon by calling shell32's Shell_NotifyIcon with a
 * marshalled structure declared here. AddIcon and RemoveIcon both fill that structure through
 * BuildNotifyIconData and differ only in the message code they pass. Each logs a failure and
 * returns the shell's boolean result. GetIcon turns a WPF image source into the System.Drawing
 * icon whose handle the structure carries.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Media;

namespace QuaviRex.Helpers
{
	public class SystemTrayHelper
	{
		private const string TAG = "SystemTrayHelper";

		public enum NotifyIconMessage
		{
			NIM_ADD = 0,
			NIM_MODIFY = 1,
			NIM_DELETE = 2,
			NIM_SETFOCUS = 3,
			NIM_SETVERSION = 4
		}

		//https://msdn.microsoft.com/en-us/library/windows/desktop/bb773352(v=vs.85).aspx#uflags
		public enum NotifyFlags
		{
			NIF_MESSAGE = 0x1,
			NIF_ICON = 0x2,
			NIF_TIP = 0x4,
			NIF_STATE = 0x8,
			NIF_INFO = 0x10,
			NIF_GUID = 0x20,
			NIF_REALTIME = 0x40,
			NIF_SHOWTIP = 0x80
		}

		//https://msdn.microsoft.com/en-us/library/windows/desktop/bb773352(v=vs.85).aspx
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public class NOTIFYICONDATA
		{
			/// <summary>
			/// The layout is sequential, so field order must match the native structure, and cbSize
			/// tells the shell which size of structure it receives.
			/// </summary>
			public int cbSize = Marshal.SizeOf(typeof(NOTIFYICONDATA));
			public IntPtr hWnd;
			public int uID;
			public int uFlags;
			public int uCallbackMessage;
			public IntPtr hIcon;
			/// <summary>
			/// ByValTStr embeds a fixed-length inline character array, and the marshaller cuts a
			/// longer string to fit.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x80)]	//128.  Length of szTip
			public string szTip;
			public int dwState;
			public int dwStateMask;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x100)]	//256.  Length of szInfo
			public string szInfo;
			public int uTimeoutOrVersion;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x40)]	//64.  Length of szInfoTitle
			public string szInfoTitle;
			public int dwInfoFlags;
		}

		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		static extern bool Shell_NotifyIcon(uint dwMessage, [In] NOTIFYICONDATA pnid);

		public const int WM_USER = 0x0400;
		/// <summary>
		/// The offset from WM_USER keeps the default callback message in the application-defined
		/// range.
		/// </summary>
		public const int WM_DEFAULT_NOTIFY_ID = WM_USER + 10;

		/// <summary>
		/// The flags mark message, icon, tip and state as valid, so the zero dwState is applied
		/// rather than ignored.
		/// </summary>
		private static NOTIFYICONDATA BuildNotifyIconData(IntPtr hwnd, int id, Icon icon, string sTip, int wmMessage)
		{
			NOTIFYICONDATA cAppInfo = new NOTIFYICONDATA();

			cAppInfo.hWnd = hwnd;
			cAppInfo.uID = id;
			cAppInfo.uFlags = (int)(
					NotifyFlags.NIF_MESSAGE |
					NotifyFlags.NIF_ICON |
					NotifyFlags.NIF_TIP |
					NotifyFlags.NIF_STATE
				);
			cAppInfo.dwState = 0;	//If NIS_HIDDEN, then don't show it.
			cAppInfo.uCallbackMessage = wmMessage;
			// A null icon throws here, before any shell call is made.
			cAppInfo.hIcon = icon.Handle;
			cAppInfo.szTip = sTip;

			return cAppInfo;
		}

		public static bool AddIcon(IntPtr hwnd, int id, Icon icon, string sTip, int wmMessage = WM_DEFAULT_NOTIFY_ID)
		{
			NOTIFYICONDATA cAppInfo = BuildNotifyIconData(hwnd, id, icon, sTip, wmMessage);
			bool bRet=Shell_NotifyIcon((uint)NotifyIconMessage.NIM_ADD, cAppInfo);
			if(!bRet)
			{
				Log.d(TAG, "AddIcon() failed");
			}
			return bRet;
		}

		/// <summary>
		/// Builds the same full structure as AddIcon, so hwnd and id should match the values used
		/// when the icon was added.
		/// </summary>
		public static bool RemoveIcon(IntPtr hwnd, int id, Icon icon, string sTip, int wmMessage = WM_DEFAULT_NOTIFY_ID)
		{
			NOTIFYICONDATA cAppInfo=BuildNotifyIconData(hwnd, id, icon, sTip, wmMessage);
			bool bRet=Shell_NotifyIcon((uint)NotifyIconMessage.NIM_DELETE, cAppInfo);
			if(!bRet)
			{
				Log.d(TAG, "RemoveIcon() failed");
			}
			return bRet;
		}

		public static Icon GetIcon(ImageSource image)
		{
			// Relies on the image's string form being a URI of an application resource; other
			// sources fail in GetResourceStream.
			return new Icon(System.Windows.Application.GetResourceStream(new Uri(image.ToString())).Stream);
		}
	}
}
