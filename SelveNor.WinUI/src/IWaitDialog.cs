/*
 * A wait dialog, shown modelessly or modally, with a completion predicate and a flag telling
 * whether the user canceled.
 */
using System;
using System.Windows.Forms;

namespace SelveNor
{
    public interface IWaitDialog : IDisposable
    {
        bool IsCanceled { get; }
        void SetCompleted(Func<bool> completed);
        void Show(IWin32Window parentWindow);
        bool ShowDialog(IWin32Window parentWindow);
    }
}
