using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace SelveNor
{
	/// <summary>
	/// Win32 calls used by this assembly (user32, kernel32, shlwapi, urlmon).
	/// </summary>
	internal static class NativeMethods
	{
		private const int URLMON_OPTION_USERAGENT = 0x10000001;
		private const int MaxUserAgentLength = 2048;

		public delegate int KeyboardHookProc(int code, IntPtr wParam, IntPtr lParam);

		public enum HookType
		{
			WH_KEYBOARD = 2
		}

		[DllImport("user32.dll", SetLastError = true)]
		public static extern IntPtr SetWindowsHookEx(HookType idHook, KeyboardHookProc callback, IntPtr hInstance, uint threadId);

		[DllImport("user32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool UnhookWindowsHookEx(IntPtr hInstance);

		[DllImport("user32.dll")]
		public static extern int CallNextHookEx(IntPtr idHook, int nCode, IntPtr wParam, IntPtr lParam);

		[DllImport("kernel32.dll")]
		public static extern uint GetCurrentThreadId();

		[DllImport("user32.dll")]
		private static extern short GetKeyState(int nVirtKey);

		/// <summary>
		/// True while the key is down (high bit of its key state).
		/// </summary>
		public static bool IsVirtualKeyPressed(Keys key)
		{
			return (GetKeyState((int)key) & 0x8000) != 0;
		}

		[DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool PathIsNetworkPath(string pszPath);

		[DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
		private static extern int ObtainUserAgentString(int dwOption, StringBuilder pcszUAOut, ref int cbSize);

		[DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
		private static extern int UrlMkSetSessionOption(int dwOption, string pBuffer, int dwBufferLength, int dwReserved);

		/// <summary>
		/// The user agent of the Internet Explorer components in this process.
		/// </summary>
		public static StringBuilder GetUserAgent()
		{
			int size = MaxUserAgentLength;
			StringBuilder userAgent = new StringBuilder(size);
			Marshal.ThrowExceptionForHR(ObtainUserAgentString(0, userAgent, ref size));
			return userAgent;
		}

		/// <summary>
		/// Sets the user agent of the Internet Explorer components for this process.
		/// </summary>
		public static void SetUserAgent(string userAgent)
		{
			Marshal.ThrowExceptionForHR(UrlMkSetSessionOption(URLMON_OPTION_USERAGENT, userAgent, userAgent.Length, 0));
		}
	}
}
