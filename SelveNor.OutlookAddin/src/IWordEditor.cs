using System;

namespace SelveNor
{
    /// <summary>
    /// The Word editor of an Outlook item.
    /// </summary>
    public interface IWordEditor : IDisposable
    {
        void ExportAsPdf(string path);
    }
}
