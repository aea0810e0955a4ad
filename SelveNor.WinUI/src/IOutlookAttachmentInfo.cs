/*
 * A single file attachment: its name, its length, and operations to save or delete it; disposable.
 */
using System;

namespace SelveNor
{
    public interface IOutlookAttachmentInfo : IDisposable
    {
        void Delete();
        void Save(string filePath);

        string FileName { get; }

        long GetFileLength(bool okToSave);
    }
}
