/*
 * Maps an exception raised during a progress window's work to abort, retry or ignore.
 */
using System;
using System.Windows.Forms;

namespace SelveNor
{
    public interface IFormLogicServices
    {
        AbortRetryIgnore ResolveErrors(IProgressWindow window, Exception ex);
    }
}
