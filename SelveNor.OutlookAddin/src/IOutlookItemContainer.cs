using System;

namespace SelveNor
{
    /// <summary>
    /// Holds an Outlook window's current item for the length of one operation.
    /// </summary>
    public interface IOutlookItemContainer : IHasProgressWindow, IDisposable
    {
        object CurrentItem { get; }
        IWordEditor GetWordEditor();
    }
}
