/*
 * Holds the files of one send session in a list guarded by a reader/writer lock, works out a batch
 * state from their upload states, and sends the message once its files are uploaded. Files are
 * added through AddFile, UpdateAndAddFile and AddFiles. UpdateQueueSend then stores the message
 * info, and after that AddFile and UpdateAndAddFile throw. Send calls GetPendingElement in a loop
 * to upload items, packing waiting zip candidates into one generated archive. It then checks for
 * item errors and zero-length attachments and sends the message, ending in Sent or Error. The
 * elementState field overrides the computed ElementState until a file is added or UpdateQueueSend
 * clears it.
 */
namespace SelveNor
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using Ionic.Zip;
    using SelveNor.FTA;
    using SelveNor.WCF;
    using SelveNor.WinUI.Localization;
    using SelveNor.Properties;
    using WinUI;

    /// <summary>
    /// Provides a class representing a send session.
    /// </summary>
    public sealed class SessionElement : IDisposable
    {
        /// <summary>
        /// Provides a class representing a send session.
        /// </summary>
        /// <param name="info">Session information.</param>
        public SessionElement(SessionInfo info)
        {
            this.SessionInfo = info;
        }

        /// <summary>
        /// Gets a session info.
        /// </summary>
        public SessionInfo SessionInfo { get; private set; }

        /// <summary>
        /// Removes files by attachment ids.
        /// </summary>
        public void RemoveByAttachmentIds(string[] ids)
        {
            // The one-day timeout makes this wait practically without limit; ReaderWriterLock
            // throws an ApplicationException if the timeout does expire.
            this._rwLock.AcquireWriterLock(TimeSpan.FromDays(1));

            try
            {
                // Items are matched by AttachmentId, so an item with no attachment id is removed
                // only if ids itself contains null.
                this._files.RemoveAll(f => Array.IndexOf(ids, f.AttachmentId) >= 0);
            }
            finally
            {
                this._rwLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Gets error message.
        /// </summary>
        public string BatchError { get { return this.batchError; } }

        /// <summary>
        /// Also clears batchError, so setting Sending, Sent or null drops any message left by an
        /// earlier failure.
        /// </summary>
        private void setBatchState(BatchState? state)
        {
            this.elementState = state;
            this.batchError = null;
        }

        /// <summary>
        /// When non-null, ElementState returns this value directly instead of deriving one from the
        /// files; null means "compute from files".
        /// </summary>
        private Nullable<BatchState> elementState;
        private string batchError;
        internal bool FormShown;

        /// <summary>
        /// Gets file item that provides the next element for uploading.
        /// </summary>
        /// <param name="anyCompleted">Gets completed flag.</param>
        public FileItem GetPendingElement(out bool anyCompleted)
        {
            // result takes the first Waiting or Uploading item in list order; anyCompletedFileItem
            // is only a fallback for when no such item exists.
            FileItem result = null, anyCompletedFileItem = null;

            anyCompleted = false;
            // Starts as an empty list of zip candidates and becomes null for good once any item is
            // a generated zip, so a session builds at most one dynamic archive. Candidates
            // collected before that item is reached are dropped together with the list.
            List<FileItem> zippingFiles = new List<FileItem>();

            foreach (FileItem fileItem in this.Files)
            {
                if (fileItem.IsDynamicZip)
                {
                    zippingFiles = null;
                }

                switch (fileItem.State)
                {
                    case UploadingState.Waiting:

                        // If file from dynamic zip archive found, do not add it to the waiting list
                        if (zippingFiles != null)
                        {
                            // A waiting item is diverted into the zip list when it is a directory
                            // to zip or the session asks for zipping; diverted items are never
                            // chosen as result.
                            if (fileItem.IsDirectZip || this.SessionInfo.ZipFiles.GetValueOrDefault(false))
                            {
                                zippingFiles.Add(fileItem);
                                break;
                            }
                        }

                        if (result == null)
                        {
                            result = fileItem;
                        }

                        break;
                    // Uploading items compete with waiting ones on list position, so with
                    // [Uploading A, Waiting B] the method returns A.
                    case UploadingState.Uploading:

                        if (result == null)
                        {
                            result = fileItem;
                        }

                        break;
                    case UploadingState.Completed:

                        anyCompleted = true;

                        // A completed item whose upload is not yet finalized is kept as a
                        // fallback, so finalization is retried only when nothing waits or uploads.
                        if (anyCompletedFileItem == null && !fileItem.UploadStatus.IsFinalized)
                        {
                            anyCompletedFileItem = fileItem;
                        }

                        break;
                }
            }

            // Example: [Completed A not finalized, Waiting B] yields B; [Completed A not
            // finalized] alone yields A.
            result = result ?? anyCompletedFileItem;

            // create dynamic zip file
            if (result == null && zippingFiles != null && zippingFiles.Count > 0)
            {
                // The temp path is built from the first candidate's name with a .zip extension, so
                // "report.docx" is passed as "report.zip" to CreateTempFilePath.
                string zipPath = ClassFactory.Instance.CreatePolicy<TempFileHandler>().CreateTempFilePath(System.IO.Path.ChangeExtension(zippingFiles[0].FullFileName, "zip"));

                using (ZipFile zip = new ZipFile())
                {
                    foreach (FileItem fileItem in zippingFiles)
                    {
                        if (fileItem.IsDirectZip)
                        {
                            zip.AddDirectory(fileItem.FullFileName);
                        }
                        else
                        {
                            zip.AddFile(fileItem.FullFileName);
                        }
                    }

                    // The archive must be saved before the FileInfo below is created, so the new
                    // item points at an existing file.
                    zip.Save(zipPath);
                }

                result = new FileItem(new FileInfo(zipPath));
                result.IsDynamicZip = true;
                result.TempFile = true;

                // set waiting state for files included to the archive
                foreach (FileItem fileItem in zippingFiles)
                {
                    // PendingZipping keeps the originals out of the Waiting branch on later calls,
                    // and ZippedWithElementId links each of them to the archive item.
                    fileItem.State = UploadingState.PendingZipping;
                    fileItem.ZippedWithElementId = result.ElementId;
                }

                // Uses the private AddFile, which skips FailOnUploadStarted, so the archive can be
                // added while Send is running.
                this.AddFile(result);
            }

            return result;
        }

        /// <summary>
        /// Adds specified file to the list of files.
        /// </summary>
        public FileItem AddFile(string fullPath, Guid? elementId)
        {
            return this.AddFile(fullPath, elementId, false);
        }

        /// <summary>
        /// Adds specified file to the list of files as a temp fiel.
        /// </summary>
        public FileItem AddFile(string fullPath, Guid? elementId, bool isTemp)
        {
            this.FailOnUploadStarted();

            // Returns null for a path that is not an existing file, including a directory; in that
            // case nothing is added and null is passed back.
            FileItem result = GetFileItem(fullPath, elementId);

            if (result != null)
            {
                result.TempFile = isTemp;
                this.UpdateAndAddFile(result);
            }

            return result;
        }

        /// <summary>
        /// Updates properies of the file item.
        /// </summary>
        public void UpdateAndAddFile(FileItem fileItem)
        {
            this.FailOnUploadStarted();

            // A blocked extension does not stop the add: the item is stored in the Error state
            // with a formatted message, which later makes Send throw.
            if (MigrationUtils.Instance.CurrentSettings.BlockedByExtension(fileItem.FullFileName))
            {
                fileItem.State = UploadingState.Error;
                fileItem.ErrorMessage = Utils.Format(Messages.Error_BlockedByExtension, System.IO.Path.GetExtension(fileItem.FullFileName));
            }

            this.AddFile(fileItem);
        }

        /// <summary>
        /// Add files.
        /// </summary>
        public IEnumerable<Guid> AddFiles(IEnumerable<ResendFileInfo> files)
        {
            // As an iterator, this body runs only when the result is enumerated. Nothing is added
            // until the caller iterates, and the writer lock is held across every yield until the
            // enumeration ends or is disposed.
            this._rwLock.AcquireWriterLock(TimeSpan.FromDays(1));

            try
            {
                foreach (var f in files)
                {
                    bool exists = false;

                    // Deduplicates by AttachmentId against the current list, including items added
                    // earlier in this same call. Unlike AddFile, it neither resets elementState
                    // nor sets PlacedInQueue.
                    foreach (FileItem fileItem in this._files)
                    {
                        if (fileItem.AttachmentId == f.AttachmentId)
                        {
                            exists = true;
                            break;
                        }
                    }

                    if (!exists)
                    {
                        var fileItem = new FileItem(f);
                        this._files.Add(fileItem);
                        yield return fileItem.ElementId;
                    }
                }
            }
            finally
            {
                this._rwLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Add fileItem to the send element list.
        /// </summary>
        private void AddFile(FileItem fileItem)
        {
            // Duplicates are detected by FullFileName and silently ignored, so the public AddFile
            // overloads still return an item that was never stored.
            this._rwLock.AcquireWriterLock(TimeSpan.FromDays(1));

            try
            {
                if (!this._files.Exists(f => f.FullFileName == fileItem.FullFileName))
                {
                    this._files.Add(fileItem);
                    // Clearing the explicit state makes ElementState recompute from the files, for
                    // example after an earlier Error or Sent.
                    this.elementState = null;

                    // set placed in queue time to the specified UTC.
                    fileItem.PlacedInQueue = DateTime.UtcNow;
                }
            }
            finally
            {
                this._rwLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Gets ids of all attachments that were uploaded without errors.
        /// </summary>
        public IEnumerable<string> AllAttachmentIds
        {
            get
            {
                // Enumerates through Files, so it takes the reader lock and is evaluated lazily.
                // Each enumeration reflects the current items and their current states.
                foreach (FileItem fileItem in this.Files)
                {
                    if (!string.IsNullOrEmpty(fileItem.AttachmentId) && fileItem.State != UploadingState.Error)
                    {
                        yield return fileItem.AttachmentId;
                    }
                }
            }
        }

        /// <summary>
        /// Removes files specified.
        /// </summary>
        public void Remove(FileItem[] file)
        {
            this._rwLock.AcquireWriterLock(TimeSpan.FromDays(1));

            try
            {
                // Matching uses Array.IndexOf, that is, the Equals of FileItem against each
                // element of the given array.
                this._files.RemoveAll(fx => Array.IndexOf(file, fx) >= 0);
            }
            finally
            {
                this._rwLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Returns all file items as an array.
        /// </summary>
        public FileItem[] ToArray()
        {
            this._rwLock.AcquireReaderLock(TimeSpan.FromDays(1));

            try
            {
                // Returns a snapshot that callers can iterate without holding the lock.
                return this._files.ToArray();
            }
            finally
            {
                this._rwLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Enumerator.
        /// </summary>
        public IEnumerable<FileItem> Files
        {
            get
            {
                // The reader lock is held from the first MoveNext until the loop ends or the
                // enumerator is disposed. On the same thread, calling a method that takes the
                // writer lock inside such a loop would wait on its own reader lock.
                this._rwLock.AcquireReaderLock(TimeSpan.FromDays(1));

                try
                {
                    foreach (var f in this._files)
                    {
                        yield return f;
                    }
                }
                finally
                {
                    this._rwLock.ReleaseReaderLock();
                }
            }
        }

        /// <summary>
        /// Sets a time to remove element from the collection.
        /// </summary>
        public DateTime? RemoveAtUtc { get; set; }

        /// <summary>
        /// Gets or sets send message footnote message.
        /// </summary>
        public FootnoteInfo? SendMessageFootnote { get; set; }

        /// <summary>
        /// Sets exception state for the element.
        /// </summary>
        /// <param name="ex">Exception to set.</param>
        public void SetError(Exception ex)
        {
            if (ex == null) throw new ArgumentNullException("ex");

            // Unlike setBatchState, this keeps the exception's message in batchError for
            // BatchError.
            this.elementState = BatchState.Error;
            this.batchError = ex.Message;
        }

        /// <summary>
        /// Records ElementState as it was at the last AcknowledgeState call; before any call it
        /// holds the enum's default value.
        /// </summary>
        public BatchState BatchStateAcknowledged { get; private set; }

        public void AcknowledgeState()
        {
            this.BatchStateAcknowledged = this.ElementState;
        }

        public BatchState ElementState
        {
            get
            {
                // An explicit state (Sending, Sent, Error or one set by SetError) wins over
                // anything derived from the files.
                if (this.elementState != null)
                {
                    return (BatchState)this.elementState;
                }

                bool fileFound = false;
                bool completed = false;
                bool pending = false;
                bool error = false;

                foreach (FileItem fileItem in this.Files)
                {
                    fileFound = true;

                    // The error flag here also marks unfinished work: any unfinalized item or any
                    // Uploading item sets it.
                    if (!fileItem.UploadStatus.IsFinalized)
                    {
                        error = true;
                    }

                    switch (fileItem.State)
                    {
                        case UploadingState.Uploading: error = true; break;
                        case UploadingState.Completed: completed = true; break;
                        case UploadingState.Waiting: pending = true; break;
                    }
                }

                if (!fileFound)
                {
                    // An empty session is Ready for private messages and NotRequired otherwise;
                    // this reads _options, which UpdateQueueSend assigns.
                    return this._options.PrivateMessage ? BatchState.Ready : BatchState.NotRequired;
                }

                // Example: two Completed, finalized items give Ready. Completed plus Waiting gives
                // InProgress because completed is set. Only Waiting items give Queued, and so do
                // items in states outside the switch that are finalized.
                if (completed && !error && !pending)
                {
                    // here no files are being uploaded or have upload errors
                    return BatchState.Ready;
                }

                return error || completed ? BatchState.InProgress : BatchState.Queued;
            }
        }

        internal void UpdateQueueSend(SendMessageInfo msgInfo, UploadOptions options)
        {
            // Storing the message info makes HasSendInfo true, from which point AddFile and
            // UpdateAndAddFile throw.
            this._msgInfo = msgInfo;
            this._options = options;
            // Resets any Error or Sent state, so a resend starts from the state computed from the
            // files.
            this.setBatchState(null);

            foreach (var f in this.Files)
            {
                // clear errors of completed files when requested to resend files
                if (f.IsError && f.State == UploadingState.Completed)
                    f.ErrorMessage = null;
            }
        }

        private Nullable<SendMessageInfo> _msgInfo;
        private UploadOptions _options;

        /// <summary>
        /// Loaded once per type and used to build the localized UploadException messages in Send.
        /// </summary>
        private static readonly ILocalization resourceLocalization = LocalizationFactory.Instance.GetLocalization(typeof(Resources));

        /// <summary>
        /// Sends a batch item.
        /// </summary>
        public void Send(Uploader uploader)
        {
            // Checked before the try block, so calling Send without UpdateQueueSend throws without
            // recording an error state.
            if (!this.HasSendInfo) throw new InvalidOperationException();
            
            // While Sending is set, ElementState reports it instead of the computed state.
            this.setBatchState(BatchState.Sending);

            var anyCompleted = false;

            try
            {
                uploader.Execute(() =>
                {
                    FileItem pendingFile;

                    while (true)
                    {
                        // Each pass uploads one item. The loop stops when nothing is pending or
                        // the returned item already has an AttachmentId, which is the case for a
                        // completed or resent item.
                        pendingFile = this.GetPendingElement(out anyCompleted);

                        if (pendingFile == null || !String.IsNullOrWhiteSpace(pendingFile.AttachmentId))
                        {
                            break;
                        }

                        // upload zip file
                        var s = uploader.UploadStateFactory.PickOrCreateSession(
                            pendingFile.FullFileName, pendingFile.Alias, true);
                        // The upload runs synchronously inside Execute, with a session picked by
                        // the item's path and alias.
                        uploader.UploadAttachment(s, 
                            null, // no progress for zipping at the moment
                            null /* no cancel for zipping */);
                    }
                    
                    // The message is sent only while send info is set; the catch block clears it
                    // on failure.
                    if (this._msgInfo != null)
                    {
                        foreach (var f in this.Files)
                        {
                            // Any item in error aborts the send with that item's message before
                            // sizes are checked.
                            if( f.IsError )
                                throw new UploadException(f.ErrorMessage);
                        }

                        var settings = uploader.SettingsProvider.CurrentSettings;

                        if (settings.IsFeatureSupported(SelveNorServerFeature.GetAttachmentInfo))
                        {
                            // A missing policy setting counts as DoNotCheck, and the check runs
                            // only when the server supports GetAttachmentInfo.
                            var checkLength = settings.GetEnumPolicySetting<CheckAttachmentLengthPolicy>("CheckAttachmentLengthPolicy") ?? CheckAttachmentLengthPolicy.DoNotCheck;

                            if (checkLength != CheckAttachmentLengthPolicy.DoNotCheck)
                            {
                                var zeroLengthFiles = new List<string>();

                                foreach (var a in this.AllAttachmentIds)
                                {
                                    try
                                    {
                                        var info = uploader.GetAttachmentInfo(a);

                                        // Names with a size of zero or less are collected once
                                        // each and reported together after the loop.
                                        if (info.Size <= 0 && zeroLengthFiles.Contains(info.FileName) == false)
                                        {
                                            zeroLengthFiles.Add(info.FileName);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Under any policy other than CheckAndFailOnError, a
                                        // failed info lookup is ignored and that attachment goes
                                        // unchecked.
                                        if (checkLength == CheckAttachmentLengthPolicy.CheckAndFailOnError)
                                        {
                                            throw new UploadException(String.Format(CultureInfo.CurrentCulture,
                                                resourceLocalization.GetString("UnableToUploadFile"),
                                                a, ex.Message), ex);
                                        }
                                    }
                                }

                                if (zeroLengthFiles.Count > 0)
                                {
                                    throw new UploadException(String.Format(CultureInfo.CurrentCulture,
                                        resourceLocalization.GetString("UnableToUploadFile"),
                                        String.Join(", ", zeroLengthFiles),
                                        resourceLocalization.GetString("ServerReportedZeroLengthSize")));
                                }
                            }
                        }

                        // AllAttachmentIds is enumerated again here, so it skips any item in error
                        // and any with no attachment id.
                        this.SendMessageFootnote = uploader.SendMessage(this._msgInfo.Value.Recipients.To,
                            this._msgInfo.Value.Recipients.Cc, this._msgInfo.Value.Recipients.Bcc,
                            this._msgInfo.Value.Recipients.Sender,
                            this._msgInfo.Value.Subject, this._msgInfo.Value.HtmlBody,
                            this._options.ToSendMessageOptions(),
                            this.AllAttachmentIds);
                    }
                });

                // Sent is set only after Execute returns without an exception.
                this.setBatchState(BatchState.Sent);

                // The removal delay defaults to 60000 ms, and values up to 15000 ms are raised to
                // 60000. So 10000 gives 60 s, while 20000 is kept and gives 20 s.
                int removeDelayMs = SessionInfo.AutoRemoveInMs ?? 60000;
                if (removeDelayMs <= 15000)
                    removeDelayMs = 60000;
                this.RemoveAtUtc = DateTime.UtcNow.AddMilliseconds(removeDelayMs);
            }
            catch (Exception ex)
            {
                // The error state is recorded, the removal time is cleared and the send info is
                // dropped, so files can be added again and a retry needs UpdateQueueSend first;
                // the exception is then rethrown.
                this.elementState = BatchState.Error;
                this.batchError = ex.Message;
                this.RemoveAtUtc = null;
                this._msgInfo = null;
                throw;
            }
        }

        private void FailOnUploadStarted()
        {
            if (this.HasSendInfo)
            {
                // Any public add of a local file is refused once message info is stored; the
                // exception carries the localized UploadStarted message.
                throw new InvalidOperationException(Utils.LocalizeString(Messages.UploadStarted));
            }
        }

        /// <summary>
        /// Converts file path to file item
        /// </summary>
        static internal FileItem GetFileItem(string fullPath, Guid? elementId)
        {
            FileInfo fi = new FileInfo(fullPath);

            if (!fi.Exists)
            {
                return null;
            }

            return new FileItem(fi, elementId);
        }

        /// <summary>
        /// Gets whether send info was specified.
        /// </summary>
        public bool HasSendInfo { get { return this._msgInfo != null; } }

        /// <summary>
        /// Waiting on send item to finish.
        /// </summary>        
        public AutoResetEvent WaitHandler { get { return this.waitHandler; } }

        /// <summary>
        /// Dispose object.
        /// </summary>        
        public void Dispose()
        {
            // Closes the wait handle, so WaitHandler must not be used after Dispose.
            this.waitHandler.Close();
        }

        /// <summary>
        /// Every access to this list in the class goes through _rwLock.
        /// </summary>
        private readonly List<FileItem> _files = new List<FileItem>();
        /// <summary>
        /// Created unsignaled; as an AutoResetEvent, each Set releases one waiter and then resets.
        /// </summary>
        private readonly AutoResetEvent waitHandler = new AutoResetEvent(false);
        private readonly ReaderWriterLock _rwLock = new ReaderWriterLock();
    }
}
