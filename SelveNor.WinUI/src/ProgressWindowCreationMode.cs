/*
 * Defines three creation modes for GetProgressWindow, and every other name is an alias of one of
 * them. PresentHidden, DoNotCreate and ShowProgressPanel equal None, and CreateNew,
 * CreateIfNotPresent and EnsureProgressPanel equal AllowFull.
 */
using System.Runtime.InteropServices;

namespace SelveNor
{
    [ComVisible(false)]
    public enum ProgressWindowCreationMode
    {
        /// <summary>
        /// Do not automatically create a new window.
        /// </summary>
        None,

        AllowExternalOnly,

        AllowFull,
        PresentHidden = None,
        DoNotCreate = None,
        CreateMinimized = AllowExternalOnly,
        CreateNew = AllowFull,
        CreateIfNotPresent = AllowFull,
        ShowProgressPanel = None,
        EnsureProgressPanel = AllowFull
    }
}
