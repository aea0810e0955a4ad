namespace SelveNor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using SelveNor.FTA;
    using SelveNor.WCF;

    /// <summary>
    /// Provides the upload queue: it keeps the upload sessions, uploads their files one by one on
    /// a background thread, and sends a session's message once its files are on the server.
    /// </summary>
    public sealed class UploadQueueLogic : IDisposable
    {
        /// <summary>
        /// Pause between two questions to the server about one uploaded file.
        /// </summary>
        private static readonly TimeSpan InfoCheckInterval = TimeSpan.FromSeconds(2);

        private readonly List<SessionElement> sessions = new List<SessionElement>();
        private readonly AutoResetEvent wake = new AutoResetEvent(false);
        private Thread worker;
        private volatile bool disposed;

        /// <summary>
        /// Gets the queue of this process: the one last started.
        /// </summary>
        public static UploadQueueLogic Instance { get; private set; }

        /// <summary>
        /// Raised on the UI thread when a file or a session changed.
        /// </summary>
        public event EventHandler QueueStatusChanged;

        /// <summary>
        /// Gets whether the settings ask for the server's check of uploaded files.
        /// </summary>
        public static bool NeedUpdateInfo(SharedSettings settings)
        {
            return settings != null && settings.IsFeatureSupported(SelveNorServerFeature.AttachmentScanInfo);
        }

        /// <summary>
        /// Gets whether the server's check of the file is still to come.
        /// </summary>
        public static bool NeedUpdateInfo(UploadStatusFile status)
        {
            return status != null && !status.IsFinalized && NeedUpdateInfo(MigrationUtils.Instance.CurrentSettings);
        }

        /// <summary>
        /// Starts the upload thread and makes this queue the Instance.
        /// </summary>
        public void Start()
        {
            Instance = this;

            if (this.worker == null)
            {
                this.worker = new Thread(this.Run) { IsBackground = true, Name = "UploadQueue" };
                this.worker.Start();
            }
        }

        /// <summary>
        /// Wakes the upload thread to look for work.
        /// </summary>
        public void ResumeQueue()
        {
            this.wake.Set();
        }

        /// <summary>
        /// Gets the session with the id; with create, a missing one is made.
        /// </summary>
        public SessionElement GetSession(Guid sessionId, bool create)
        {
            return this.GetSession(new SessionInfo { SessionId = sessionId }, create);
        }

        /// <summary>
        /// Gets the session of the info's id; with create, a missing one is made from the info.
        /// </summary>
        public SessionElement GetSession(SessionInfo sessionInfo, bool create)
        {
            lock (this.sessions)
            {
                var session = this.sessions.FirstOrDefault(s => s.SessionInfo.SessionId == sessionInfo.SessionId);
                if (session == null && create)
                {
                    session = new SessionElement(sessionInfo);
                    this.sessions.Add(session);
                }

                return session;
            }
        }

        /// <summary>
        /// Queues a file, or a folder as a zip; null when the path does not exist.
        /// </summary>
        public FileItem AddFile(SessionInfo sessionInfo, string fullPath, Guid? elementId)
        {
            var session = this.GetSession(sessionInfo, true);
            FileItem result;

            if (Directory.Exists(fullPath))
            {
                result = new FileItem(new DirectoryInfo(fullPath), elementId) { IsDirectZip = true };
                session.UpdateAndAddFile(result);
            }
            else
            {
                result = session.AddFile(fullPath, elementId);
            }

            this.OnQueueStatusChanged();
            return result;
        }

        /// <summary>
        /// Gets every file of every session with the state of its session.
        /// </summary>
        public IEnumerable<BatchElement> GetPendingItems()
        {
            var result = new List<BatchElement>();

            foreach (var session in this.Sessions)
            {
                var state = session.ElementState;
                foreach (var fileItem in session.ToArray())
                {
                    result.Add(new BatchElement { FileItem = fileItem, SessionId = session.SessionInfo.SessionId, BatchState = state });
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the status of the sessions found; unknown ids are left out.
        /// </summary>
        public UploadStatusSession[] QuerySessionStatus(Guid[] sessionIds)
        {
            var result = new List<UploadStatusSession>();
            long queuedBefore = 0;

            foreach (var session in this.Sessions)
            {
                var files = session.ToArray();

                if (Array.IndexOf(sessionIds, session.SessionInfo.SessionId) >= 0)
                {
                    var state = session.ElementState;
                    result.Add(new UploadStatusSession
                    {
                        SessionId = session.SessionInfo.SessionId,
                        BytesQueuedBeforeUpload = queuedBefore,
                        BatchSent = state == BatchState.Sent,
                        BatchError = session.BatchError,
                        Status = state == BatchState.Sent ? UploadStatusSessionStatus.BatchSent
                            : state == BatchState.Error ? UploadStatusSessionStatus.BatchError
                            : session.HasSendInfo ? UploadStatusSessionStatus.HasSendInfo : UploadStatusSessionStatus.NoSendInfo,
                        Footnote = session.SendMessageFootnote,
                        Files = files.Select(ToStatus).ToArray()
                    });
                }

                // Bytes still to send in this session wait before those of the sessions after it.
                queuedBefore += files.Where(f => f.State == UploadingState.Waiting || f.State == UploadingState.Uploading)
                    .Sum(f => Math.Max(0, f.BytesTotal - f.BytesUploaded));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Gets the status of the files found; unknown ids are left out.
        /// </summary>
        public UploadStatusFile[] QueryFileStatus(Guid[] fileIds)
        {
            return this.Sessions.SelectMany(s => s.ToArray())
                .Where(f => Array.IndexOf(fileIds, f.ElementId) >= 0)
                .Select(ToStatus).ToArray();
        }

        /// <summary>
        /// Cancels the files and takes them out of their sessions; a session left empty goes too.
        /// </summary>
        public void CancelItems(Guid[] elementIds)
        {
            foreach (var session in this.Sessions)
            {
                var files = session.ToArray().Where(f => Array.IndexOf(elementIds, f.ElementId) >= 0).ToArray();
                if (files.Length > 0)
                {
                    foreach (var fileItem in files)
                    {
                        fileItem.Cancel();
                    }

                    session.Remove(files);

                    if (session.ToArray().Length == 0)
                    {
                        this.RemoveSession(session);
                    }
                }
            }

            this.OnQueueStatusChanged();
        }

        /// <summary>
        /// Cancels every file of the sessions and removes the sessions.
        /// </summary>
        public void CancelSessions(Guid[] sessionIds)
        {
            foreach (var session in this.Sessions.Where(s => Array.IndexOf(sessionIds, s.SessionInfo.SessionId) >= 0))
            {
                foreach (var fileItem in session.ToArray())
                {
                    fileItem.Cancel();
                }

                this.RemoveSession(session);
            }

            this.OnQueueStatusChanged();
        }

        /// <summary>
        /// Releases a session its client no longer needs: one with a message to send goes once it
        /// is sent, any other is canceled.
        /// </summary>
        public void Release(Guid sessionId)
        {
            var session = this.GetSession(sessionId, false);
            if (session == null)
            {
                return;
            }

            if (session.HasSendInfo)
            {
                session.RemoveAtUtc = DateTime.UtcNow;
                this.wake.Set();
            }
            else
            {
                this.CancelSessions(new[] { sessionId });
            }
        }

        /// <summary>
        /// Deletes the attachments on the server and takes their files out of the sessions (all
        /// sessions when sessionIds is null).
        /// </summary>
        public void DeleteAttachments(Guid[] sessionIds, string[] ids)
        {
            // Without attachment ids the sessions go whole, their uploads with them.
            if (ids == null)
            {
                ids = this.Sessions.Where(s => Array.IndexOf(sessionIds, s.SessionInfo.SessionId) >= 0).SelectMany(s => s.ToArray())
                    .Select(f => f.AttachmentId).Where(id => !string.IsNullOrEmpty(id)).ToArray();
                this.CancelSessions(sessionIds);
            }

            foreach (var session in this.Sessions.Where(s => sessionIds == null || Array.IndexOf(sessionIds, s.SessionInfo.SessionId) >= 0))
            {
                session.RemoveByAttachmentIds(ids);
            }

            this.OnQueueStatusChanged();

            using (var uploader = new Uploader(ClassFactory.Instance))
            {
                foreach (var id in ids)
                {
                    uploader.DeleteAttachment(id);
                }
            }
        }

        /// <summary>
        /// Reads the settings from the server again and saves them.
        /// </summary>
        public void RefreshInfo()
        {
            var settingsProvider = MigrationUtils.Instance.SettingsProvider;

            using (var uploader = new Uploader(ClassFactory.Instance))
            {
                uploader.ReadSettings(settingsProvider.CurrentSettings);
            }

            settingsProvider.Save();
        }

        /// <summary>
        /// Returns error texts for the recipients that are refused; empty when all are accepted.
        /// </summary>
        public string[] ValidateRecipients(string[] recipients)
        {
            using (var uploader = new Uploader(ClassFactory.Instance))
            {
                return uploader.ValidateRecipients(recipients);
            }
        }

        /// <summary>
        /// Creates a file link for an uploaded attachment and returns its URL.
        /// </summary>
        public string CreateFileLinkUrl(CreateFileLinkParameters parameters)
        {
            using (var uploader = new Uploader(ClassFactory.Instance))
            {
                return uploader.CreateFileLink(parameters.AttachmentId, parameters.Expiration, parameters.FileLinkParameters);
            }
        }

        /// <summary>
        /// Sets the message of a session, which is sent once its files are uploaded; false when
        /// there is no such session.
        /// </summary>
        public bool QueueSend(Guid sessionId, SendMessageInfo msgInfo, UploadOptions options)
        {
            var session = this.GetSession(sessionId, false);
            if (session == null)
            {
                return false;
            }

            session.UpdateQueueSend(msgInfo, options);
            this.wake.Set();
            this.OnQueueStatusChanged();
            return true;
        }

        /// <summary>
        /// Stops the upload thread, cancels a running upload and drops the sessions.
        /// </summary>
        public void Dispose()
        {
            this.disposed = true;
            this.wake.Set();

            foreach (var session in this.Sessions)
            {
                this.RemoveSession(session);
            }

            if (Instance == this)
            {
                Instance = null;
            }
        }

        private SessionElement[] Sessions
        {
            get
            {
                lock (this.sessions)
                {
                    return this.sessions.ToArray();
                }
            }
        }

        private void RemoveSession(SessionElement session)
        {
            lock (this.sessions)
            {
                this.sessions.Remove(session);
            }

            session.Dispose();
        }

        private void OnQueueStatusChanged()
        {
            var handler = this.QueueStatusChanged;
            if (handler != null)
            {
                FormUtils.ExecuteOnUiThread(() => handler(this, EventArgs.Empty));
            }
        }

        /// <summary>
        /// Works until disposed; one failing step is traced and the next one goes on.
        /// </summary>
        private void Run()
        {
            while (!this.disposed)
            {
                try
                {
                    if (!this.ProcessNext())
                    {
                        this.wake.WaitOne(1000);
                    }
                }
                catch (Exception ex)
                {
                    Utils.Trace(ex);
                }
            }
        }

        /// <summary>
        /// Does one step of work: removes sessions whose time is up, uploads the next waiting file,
        /// asks the server about uploaded files not yet checked, sends a message whose files are
        /// all done, or shows the dialog that follows an upload. Returns false when there was
        /// nothing to upload or send.
        /// </summary>
        private bool ProcessNext()
        {
            foreach (var session in this.Sessions)
            {
                if (this.disposed)
                {
                    return false;
                }

                var state = session.ElementState;

                // A session with a message still to send stays until it is sent.
                if (session.RemoveAtUtc <= DateTime.UtcNow && (state == BatchState.Sent || !session.HasSendInfo))
                {
                    this.RemoveSession(session);
                    this.OnQueueStatusChanged();
                    continue;
                }

                // A sent session, or one that failed, waits for its client.
                if (state == BatchState.Sent || state == BatchState.Error)
                {
                    continue;
                }

                try
                {
                    bool anyCompleted;
                    var fileItem = session.GetPendingElement(out anyCompleted);

                    if (fileItem != null)
                    {
                        if (fileItem.State == UploadingState.Waiting || fileItem.State == UploadingState.Uploading)
                        {
                            this.Upload(fileItem);
                            return true;
                        }

                        this.UpdateInfo(fileItem);
                    }
                    else if (session.HasSendInfo)
                    {
                        this.Send(session);
                        return true;
                    }
                    else if (state == BatchState.Ready && !session.FormShown)
                    {
                        session.FormShown = true;
                        ShowForm(session);
                    }
                }
                catch (Exception ex)
                {
                    // For example the dynamic zip could not be made.
                    Utils.Trace(ex);
                    session.SetError(ex);
                    this.OnQueueStatusChanged();
                }
            }

            return false;
        }

        /// <summary>
        /// Shows the dialog the session asks for after its upload, once.
        /// </summary>
        private static void ShowForm(SessionElement session)
        {
            try
            {
                FormUtils.ShowForm(session.SessionInfo, session.ToArray(), false);
            }
            catch (Exception ex)
            {
                Utils.Trace(ex);
            }
        }

        /// <summary>
        /// Uploads one file as ZendaRex's Worker does; a failure becomes the file's error.
        /// </summary>
        private void Upload(FileItem fileItem)
        {
            fileItem.State = UploadingState.InProgress;
            fileItem.UploadStarted = DateTime.UtcNow;
            fileItem.BytesUploaded = 0;
            this.OnQueueStatusChanged();

            try
            {
                using (var uploader = new Uploader(ClassFactory.Instance))
                {
                    var settings = uploader.SettingsProvider.CurrentSettings;

                    // With a chunk length, a stored session of the file may be picked up again.
                    UploadAttachmentSession uploadSession;
                    var chunkLength = settings.ChunkLengthToUpload;
                    if (chunkLength != null)
                    {
                        uploadSession = uploader.UploadStateFactory.PickOrCreateSession(fileItem.FullFileName, fileItem.Alias, false);
                        uploadSession.ChunkLengthInBytes = chunkLength.Value;
                    }
                    else
                    {
                        uploadSession = uploader.UploadStateFactory.CreateNewSession(fileItem.FullFileName);
                        uploadSession.FileAlias = fileItem.Alias;
                    }

                    var attachmentId = uploader.UploadAttachment(uploadSession,
                        (position, statistics) =>
                        {
                            fileItem.BytesUploaded = position.ChunkStart + position.ChunkUploadedBytes;
                            fileItem.UploadStatistics = statistics;
                            this.OnQueueStatusChanged();
                        },
                        path => fileItem.IsCanceled || this.disposed);

                    if (fileItem.IsCanceled)
                    {
                        return;
                    }

                    fileItem.AttachmentId = attachmentId;
                    fileItem.BytesUploaded = fileItem.BytesTotal;
                    fileItem.UploadFinished = DateTime.UtcNow;
                    ApplyInfo(fileItem, uploadSession.UploadedAttachmentInfo);

                    // A server that does not check files gives no more information than this.
                    if (!fileItem.UploadStatus.IsFinalized && !NeedUpdateInfo(settings))
                    {
                        fileItem.UploadStatus.IsAvailable = true;
                    }

                    fileItem.NextInfoCheckUtc = DateTime.UtcNow.Add(InfoCheckInterval);
                    fileItem.State = UploadingState.Uploaded;
                }

                // The files of a zip share its status, so they are done when it is.
                if (fileItem.IsDynamicZip)
                {
                    foreach (var zipped in this.Sessions.SelectMany(s => s.ToArray()).Where(f => f.ZippedWithElementId == fileItem.ElementId))
                    {
                        zipped.State = UploadingState.Zipped;
                        zipped.UploadStatus = fileItem.UploadStatus;
                    }
                }
            }
            catch (Exception ex)
            {
                if (!fileItem.IsCanceled)
                {
                    Utils.Trace(ex);
                    fileItem.State = UploadingState.Error;
                    fileItem.ErrorMessage = ex.Message;
                    fileItem.UploadStatus.Error = ex.Message;
                }
            }
            finally
            {
                this.OnQueueStatusChanged();
            }
        }

        /// <summary>
        /// Asks the server about an uploaded file whose check is not finished, at most once per
        /// interval; a failed question becomes the file's error.
        /// </summary>
        private void UpdateInfo(FileItem fileItem)
        {
            if (fileItem.NextInfoCheckUtc > DateTime.UtcNow)
            {
                return;
            }

            fileItem.NextInfoCheckUtc = DateTime.UtcNow.Add(InfoCheckInterval);

            try
            {
                using (var uploader = new Uploader(ClassFactory.Instance))
                {
                    ApplyInfo(fileItem, uploader.GetAttachmentInfo(fileItem.AttachmentId));
                }
            }
            catch (Exception ex)
            {
                fileItem.ErrorMessage = ex.Message;
                fileItem.UploadStatus.Error = ex.Message;
            }

            if (fileItem.UploadStatus.IsFinalized)
            {
                this.OnQueueStatusChanged();
            }
        }

        /// <summary>
        /// Keeps what the server reports about the file; content the server blocked becomes the
        /// file's error.
        /// </summary>
        private static void ApplyInfo(FileItem fileItem, UploadedAttachmentInfo info)
        {
            if (info == null)
            {
                return;
            }

            var status = fileItem.UploadStatus;
            status.IsAvailable = info.IsAvailable;
            status.IsAssembled = info.IsAssembled;
            status.IsProcessed = info.IsProcessed;
            status.IsAvInfected = info.IsAvInfected;
            status.InfoMessage = info.AvInfoMessage;

            if (info.IsAvInfected == true)
            {
                status.Error = string.IsNullOrEmpty(info.AvInfoMessage) ? "Content is blocked" : info.AvInfoMessage;
                fileItem.ErrorMessage = status.Error;
            }
        }

        /// <summary>
        /// Sends the session's message; SessionElement.Send keeps the outcome in the session.
        /// </summary>
        private void Send(SessionElement session)
        {
            this.OnQueueStatusChanged();

            try
            {
                using (var uploader = new Uploader(ClassFactory.Instance))
                {
                    session.Send(uploader);
                }
            }
            catch (Exception ex)
            {
                Utils.Trace(ex);
            }
            finally
            {
                session.WaitHandler.Set();
                this.OnQueueStatusChanged();
            }
        }

        /// <summary>
        /// The status of one file as the service reports it.
        /// </summary>
        private static UploadStatusFile ToStatus(FileItem fileItem)
        {
            var result = new UploadStatusFile
            {
                SourcePath = fileItem.FullFileName,
                FileName = fileItem.Alias,
                BytesTotal = fileItem.BytesTotal,
                BytesUploaded = fileItem.BytesUploaded,
                AttachmentId = fileItem.AttachmentId,
                ElementId = fileItem.ElementId,
                PlacedInQueue = fileItem.PlacedInQueue,
                UploadStarted = fileItem.UploadStarted,
                UploadFinished = fileItem.UploadFinished,
                State = fileItem.State,
                IsAvailable = fileItem.UploadStatus.IsAvailable,
                IsAssembled = fileItem.UploadStatus.IsAssembled
            };

            result.ImportFinalizedState(fileItem.UploadStatus);

            if (string.IsNullOrEmpty(result.Error))
            {
                result.Error = fileItem.ErrorMessage;
            }

            return result;
        }
    }
}
