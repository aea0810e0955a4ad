using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace mshtml
{
    /// <summary>
    /// Slim COM view of the document object, reached by casting an IHTMLDocument2. It is the
    /// document's dispatch interface, so its members are called through IDispatch by DispId.
    /// </summary>
    [ComImport, Guid("3050F55F-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    public interface HTMLDocument
    {
        /// <summary>
        /// The html element, whose outerHTML is the whole document.
        /// </summary>
        [DispId(1075)]
        IHTMLElement documentElement
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(1075)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
