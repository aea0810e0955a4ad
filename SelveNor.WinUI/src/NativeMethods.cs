/*
 * Declares the user32 calls this assembly uses and the structs they marshal. GetWindowPlacement
 * fills a WINDOWPLACEMENT whose rcNormalPosition RECT converts to a Rectangle.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace SelveNor
{
	/// <summary>
	/// user32 calls used by this assembly.
	/// </summary>
	internal static class NativeMethods
	{
		[DllImport("user32.dll")]
		public static extern IntPtr GetForegroundWindow();

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

		/// <summary>
		/// A bool wParam marshals as a four-byte Win32 BOOL, 1 or 0.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern int SendMessage(IntPtr hWnd, int msg, bool wParam, int lParam);
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		public int Width
		{
			// Right is exclusive, so Left 10 and Right 110 give a width of 100.
			get { return Right - Left; }
		}

		public int Height
		{
			get { return Bottom - Top; }
		}

		public Rectangle ToRectangle()
		{
			return Rectangle.FromLTRB(Left, Top, Right, Bottom);
		}
	}

	/// <summary>
	/// Win32 WINDOWPLACEMENT; the length field must be set before GetWindowPlacement is called.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct WINDOWPLACEMENT
	{
		public int length;
		public int flags;
		public int showCmd;
		/// <summary>
		/// System.Drawing.Point holds two ints, the same layout as a Win32 POINT.
		/// </summary>
		public Point ptMinPosition;
		public Point ptMaxPosition;
		public RECT rcNormalPosition;

		public static WINDOWPLACEMENT Default
		{
			get { return new WINDOWPLACEMENT { length = Marshal.SizeOf(typeof(WINDOWPLACEMENT)) }; }
		}
	}
}
