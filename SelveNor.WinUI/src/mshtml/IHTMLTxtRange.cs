using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace mshtml
{
    /// <summary>
    /// Slim COM view of a text range, holding only the editing commands TextRange calls. As only
    /// some members are declared, they are called through IDispatch by DispId.
    /// </summary>
    [ComImport, Guid("3050F220-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    public interface IHTMLTxtRange
    {
        /// <summary>
        /// Replaces the range with the given markup.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1026)]
        void pasteHTML([In] [MarshalAs(UnmanagedType.BStr)] string html);

        /// <summary>
        /// Whether the command (Bold, JustifyLeft ...) is on for the range.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1029)]
        bool queryCommandState([In] [MarshalAs(UnmanagedType.BStr)] string cmdID);

        /// <summary>
        /// The command's current value for the range (FontSize, FontName ...); may be null.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1032)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object queryCommandValue([In] [MarshalAs(UnmanagedType.BStr)] string cmdID);

        /// <summary>
        /// Runs the command on the range; showUI lets the browser show its own dialog.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(1033)]
        bool execCommand([In] [MarshalAs(UnmanagedType.BStr)] string cmdID, [In] bool showUI, [In] [MarshalAs(UnmanagedType.Struct)] object value);
    }
}
