/*
 * Tracks upload items in a dictionary keyed by their ElementId, each with a temp flag, and has no
 * locking. Items come from local files, files in a unique folder and resend attachments. The
 * handler also cancels single items or all of them, and adds up byte counts for progress
 * reporting.
 */
namespace SelveNor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using SelveNor.WCF;
    using SelveNor.WinUI;

    internal class UploadStateHandler : IUploadStateHandler, IDisposable
    {
        private struct ItemInfo
        {
            public FileItem FileItem { get; set; }
            public bool IsTemp { get; set; }
        }

        /// <summary>
        /// Public adds from file system entries use Add and throw ArgumentException on a repeated
        /// ElementId, while adding a FileItem replaces the existing entry.
        /// </summary>
        private Dictionary<Guid, ItemInfo> allItems = new Dictionary<Guid, ItemInfo>();

        public IEnumerable<FileItem> Files
        {
            get
            {
                foreach (var item in this.allItems.Values)
                {
                    yield return item.FileItem;
                }
            }
        }

        public bool AutoUploadAllFiles { get; set; }

        #region IUploadStateHandler methods

        private static void Cancel(ItemInfo item)
        {
            item.FileItem.Cancel();
        }

        public void CancelUpload(Guid key)
        {
            // An unknown key is ignored and nothing is cancelled.
            if (this.allItems.ContainsKey(key))
            {
                Cancel(this.allItems[key]);
            }
        }

        public FileItem AddFileFromUniqueFolder(FileInfo fi)
        {
            var item = new FileItem(fi);
            item.UniqueFolder = true;
            item.TempFile = true;
            this.allItems.Add(item.ElementId, new ItemInfo { FileItem = item, IsTemp = true });
            return item;
        }

        public FileItem AddFile(FileSystemInfo fi, bool isTemp)
        {
            var item = new FileItem(fi);
            item.TempFile = isTemp;
            this.allItems.Add(item.ElementId, new ItemInfo { FileItem = item, IsTemp = isTemp });
            return item;
        }

        private void AddFile(ItemInfo info)
        {
            this.allItems[info.FileItem.ElementId] = info;
        }

        public void AddFile(FileItem item)
        {
            // Items added this way are stored with IsTemp false.
            this.AddFile(new ItemInfo { FileItem = item });
        }

        public void GetTotalInfo(ref Guid? id, ref long totalLength, ref long totalUploaded, ref int value1)
        {
            foreach (var fileItem in this.Files)
            {
                // With no id given, the first Uploading item is chosen, since once id is set only
                // that item matches. With an id given, only that item sets value1.
                if (id == null && fileItem.State == UploadingState.Uploading ||
                     id != null && id == fileItem.ElementId)
                {
                    id = fileItem.ElementId;
                    // Percent for the chosen item, capped at 100: 250 of 1000 bytes gives 25, and
                    // a zero total gives 0. The totals cover all items.
                    value1 = fileItem.BytesUploaded > 0 && fileItem.BytesTotal > 0 ? Math.Min((int)((fileItem.BytesUploaded * 100) / fileItem.BytesTotal), 100) : 0;
                }
                totalLength += fileItem.BytesTotal;
                totalUploaded += fileItem.BytesUploaded;
            }
        }

        public void CancelUpload()
        {
            foreach (var item in this.allItems.Values)
            {
                Cancel(item);
            }
        }

        public string[] AddAttachments(FileSourceInfo[] files, ResendFileInfo[] resendAttachments, bool? zipFile)
        {
            List<string> result = new List<string>();

            if (files != null)
            {
                foreach (var file in files)
                {
                    foreach (var fi in file.EnumerateFiles())
                    {
                        FileItem fileItem = AddFile(fi, false);
                        result.Add(fileItem.AttachmentId);
                    }
                }
            }

            if (resendAttachments != null)
            {
                foreach (var a in resendAttachments)
                {
                    bool exists = false;

                    // A resend attachment already present by AttachmentId is not added again, but
                    // its id is still returned.
                    foreach (var fileItem in Files)
                    {
                        if (fileItem.AttachmentId == a.AttachmentId)
                        {
                            exists = true;
                            break;
                        }
                    }

                    if (!exists)
                    {
                        var item = new FileItem(a);
                        item.SpecialTooltip = Utils.Format(Messages.ResendingFile, a.Alias);
                        this.AddFile(item);
                    }

                    result.Add(a.AttachmentId);
                }
            }

            return result.ToArray();
        }
        #endregion

        /// <summary>
        /// Nothing to release here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
