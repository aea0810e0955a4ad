using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace mshtml
{
    /// <summary>
    /// Slim COM view of the base document interface; no member of it is called, it is here as the
    /// base of IHTMLDocument2.
    /// </summary>
    [ComImport, Guid("626FC520-A41E-11CF-A731-00A0C9082637")]
    [TypeIdentifier]
    public interface IHTMLDocument
    {
    }
}
