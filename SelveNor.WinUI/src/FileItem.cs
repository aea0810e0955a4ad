namespace SelveNor
{
    using System;
    using System.Drawing;
    using System.IO;
    using SelveNor.FTA;
    using SelveNor.WCF;

    /// <summary>
    /// Provides a class representing one file of an upload session: its source, its upload state
    /// and progress, and the attachment the server made of it.
    /// </summary>
    public sealed class FileItem
    {
        private string alias;
        private UploadStatusFile uploadStatus = new UploadStatusFile();
        private volatile bool canceled;

        /// <summary>
        /// Creates an item for a file or a folder, with a new element id.
        /// </summary>
        public FileItem(FileSystemInfo info)
            : this(info, null)
        {
        }

        /// <summary>
        /// Creates an item for a file or a folder; a null element id gets a new one.
        /// </summary>
        public FileItem(FileSystemInfo info, Guid? elementId)
        {
            if (info == null) throw new ArgumentNullException("info");

            this.ElementId = elementId ?? Guid.NewGuid();
            this.FullFileName = info.FullName;

            // A folder has no length of its own; it is uploaded as a zip.
            var fileInfo = info as FileInfo;
            if (fileInfo != null && fileInfo.Exists)
            {
                this.BytesTotal = fileInfo.Length;
            }
        }

        /// <summary>
        /// Creates an item for an attachment already on the server. It has no local file, counts
        /// as uploaded and needs no further information from the server.
        /// </summary>
        public FileItem(ResendFileInfo info)
        {
            this.ElementId = Guid.NewGuid();
            this.AttachmentId = info.AttachmentId;
            this.Alias = info.Alias;
            this.BytesTotal = info.FileSize;
            this.BytesUploaded = info.FileSize;
            this.UploadFinished = info.CreatedAt;
            this.IsResending = true;
            this.State = UploadingState.Uploaded;
            this.uploadStatus.IsAvailable = true;
        }

        /// <summary>
        /// Gets the id of the item in the queue.
        /// </summary>
        public Guid ElementId { get; private set; }

        /// <summary>
        /// Gets or sets the name the file gets on the server; without one, the local file name.
        /// </summary>
        public string Alias
        {
            get { return string.IsNullOrEmpty(this.alias) ? Path.GetFileName(this.FullFileName) : this.alias; }
            set { this.alias = value; }
        }

        /// <summary>
        /// Gets the full path of the local file or folder; null for a resent attachment.
        /// </summary>
        public string FullFileName { get; private set; }

        /// <summary>
        /// Gets or sets the id the server gave the uploaded file.
        /// </summary>
        public string AttachmentId { get; set; }

        /// <summary>
        /// Gets or sets the error of the file, from its upload or from the server's check of it.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets whether the file failed or carries an error message.
        /// </summary>
        public bool IsError
        {
            get { return this.State == UploadingState.Error || !string.IsNullOrEmpty(this.ErrorMessage); }
        }

        /// <summary>
        /// Gets or sets the upload state.
        /// </summary>
        public UploadingState State { get; set; }

        /// <summary>
        /// Gets or sets the state last drawn.
        /// </summary>
        public UploadingState LastState { get; set; }

        /// <summary>
        /// Gets the size of the file in bytes.
        /// </summary>
        public long BytesTotal { get; internal set; }

        /// <summary>
        /// Gets the number of bytes sent so far.
        /// </summary>
        public long BytesUploaded { get; internal set; }

        /// <summary>
        /// Gets or sets the number of bytes last drawn.
        /// </summary>
        public long LastBytesUploaded { get; set; }

        /// <summary>
        /// Gets the throughput last reported by the upload.
        /// </summary>
        public UploadStatistics UploadStatistics { get; internal set; } = new UploadStatistics(0, 0);

        /// <summary>
        /// Gets the time left for the upload at the last reported throughput; null when the file is
        /// not being uploaded or the throughput is unknown.
        /// </summary>
        public TimeSpan? Remaining
        {
            get
            {
                var bytesPerSecond = this.UploadStatistics.BytesPerSecond;
                if (this.State != UploadingState.InProgress || bytesPerSecond <= 0)
                {
                    return null;
                }

                return TimeSpan.FromSeconds(Math.Max(0, this.BytesTotal - this.BytesUploaded) / (double)bytesPerSecond);
            }
        }

        /// <summary>
        /// Gets or sets whether the file is a temporary copy.
        /// </summary>
        public bool TempFile { get; set; }

        /// <summary>
        /// Gets or sets whether the file lies in a folder of its own.
        /// </summary>
        public bool UniqueFolder { get; set; }

        /// <summary>
        /// Gets or sets whether the item is a folder to be uploaded as a zip.
        /// </summary>
        public bool IsDirectZip { get; set; }

        /// <summary>
        /// Gets or sets whether the item is a zip the queue built from other items.
        /// </summary>
        public bool IsDynamicZip { get; set; }

        /// <summary>
        /// Gets or sets the element id of the zip that holds this file.
        /// </summary>
        public Guid? ZippedWithElementId { get; set; }

        /// <summary>
        /// Gets whether the item is an attachment already on the server.
        /// </summary>
        public bool IsResending { get; private set; }

        /// <summary>
        /// Gets or sets the tooltip shown instead of the default one.
        /// </summary>
        public string SpecialTooltip { get; set; }

        /// <summary>
        /// Gets or sets what the server reported about the uploaded file; never null.
        /// </summary>
        public UploadStatusFile UploadStatus
        {
            get { return this.uploadStatus; }
            set { this.uploadStatus = value ?? new UploadStatusFile(); }
        }

        /// <summary>
        /// Gets or sets the UTC time the file was placed in the queue.
        /// </summary>
        public DateTime? PlacedInQueue { get; set; }

        /// <summary>
        /// Gets the UTC time the upload started.
        /// </summary>
        public DateTime? UploadStarted { get; internal set; }

        /// <summary>
        /// Gets the UTC time the upload finished.
        /// </summary>
        public DateTime? UploadFinished { get; internal set; }

        /// <summary>
        /// Next UTC time the queue may ask the server about the uploaded file.
        /// </summary>
        internal DateTime NextInfoCheckUtc;

        /// <summary>
        /// Gets whether the item was canceled.
        /// </summary>
        internal bool IsCanceled
        {
            get { return this.canceled; }
        }

        /// <summary>
        /// Cancels the item; a running upload stops at its next block.
        /// </summary>
        public void Cancel()
        {
            this.canceled = true;
            this.State = UploadingState.Canceled;
        }

        /// <summary>
        /// Creates the small icon of the file; null when there is none.
        /// </summary>
        public Image CreateImage()
        {
            return string.IsNullOrEmpty(this.FullFileName) ? null : ShellIcon.GetSmallIcon(this.FullFileName);
        }

        /// <summary>
        /// Returns the alias.
        /// </summary>
        public override string ToString()
        {
            return this.Alias;
        }
    }
}
