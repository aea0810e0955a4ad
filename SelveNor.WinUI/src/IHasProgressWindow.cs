/*
 * Gets the progress window, where the creation mode decides whether a new one may be made.
 */
using System.Runtime.InteropServices;

namespace SelveNor
{
    [ComVisible(false)]
    public interface IHasProgressWindow
    {
        IProgressWindow GetProgressWindow(ProgressWindowCreationMode autoCreate, AddIdMode? createIdMode = null);
    }
}
