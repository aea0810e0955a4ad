using System;
using System.Runtime.InteropServices;

namespace SelveNor
{
    /// <summary>
    /// The user32 and ole32 calls the add-in makes on Outlook's windows. They exist on Windows
    /// only; elsewhere a call throws DllNotFoundException, which the callers catch.
    /// </summary>
    internal static class NativeMethods
    {
        private const uint GW_OWNER = 4;

        /// <summary>
        /// True when the window is shown modally: it has an owner window and that owner is
        /// disabled while it is up.
        /// </summary>
        public static bool IsModal(IntPtr hWnd)
        {
            IntPtr owner = GetWindow(hWnd, GW_OWNER);
            return owner != IntPtr.Zero && !IsWindowEnabled(owner);
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWindowEnabled(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "SendMessageW")]
        public static extern int SendMessageInternal(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "GetPropW", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetProp(IntPtr hWnd, string lpString);

        [DllImport("user32.dll", EntryPoint = "FindWindowExW", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        /// <summary>
        /// Returns the HRESULT; 0 when the target was registered.
        /// </summary>
        [DllImport("ole32.dll", EntryPoint = "RegisterDragDrop")]
        public static extern int OleRegisterDragDrop(IntPtr hwnd, IOleDropTarget target);

        [DllImport("ole32.dll", EntryPoint = "RevokeDragDrop")]
        public static extern int OleRevokeDragDrop(IntPtr hwnd);
    }
}
