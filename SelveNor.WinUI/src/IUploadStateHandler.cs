/*
 * Tracks the FileItems of an upload. Files come in from file system entries, unique folders,
 * existing items, or attachment and resend sources. Uploads can be canceled singly by key or all
 * at once. GetTotalInfo fills progress totals through its ref parameters.
 */
using SelveNor.WCF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace SelveNor
{
    [ComVisibleAttribute(false)]
    public interface IUploadStateHandler : IDisposable
    {
        IEnumerable<FileItem> Files { get; }
        void CancelUpload(Guid key);
        FileItem AddFile(FileSystemInfo fi, bool isTemp);
        FileItem AddFileFromUniqueFolder(FileInfo fi);
        void AddFile(FileItem item);
        bool AutoUploadAllFiles { get; set; }
        void GetTotalInfo(ref Guid? id, ref long totalLength, ref long totalUploaded, ref int value1);
        void CancelUpload();
        /// <summary>
        /// zipFile is nullable, so callers can also pass no zip preference.
        /// </summary>
        string[] AddAttachments(FileSourceInfo[] files, ResendFileInfo[] resendAttachments, bool? zipFile);
    }
}
