/*
 * Shows progress for a long file-adding run without blocking the UI thread, using two background
 * workers that share one progress model. Run stores the upload state handler and the items, then
 * starts the size worker, which walks folders recursively to find the total file count and byte
 * size. OnLoad starts a one-shot timer, whose tick starts the add worker; that worker passes each
 * item to the state handler and reports the result. Both workers' progress handlers update the
 * model on the UI thread and redraw the bar, the status text and the error link. The form closes
 * itself when the add worker finishes, and closing it cancels any worker that is still busy.
 */
using System;
using System.IO;
using System.Windows.Forms;
using SelveNor.WinUI;
using SelveNor.WinUI.Localization;

namespace SelveNor
{
    /// <summary>
    /// Form for processing uploads. This is a trick to show something during long opration (inside, the UI thread is free for show operation)
    /// </summary>
    public partial class frmUploadFilesProcessor : Form
    {
        /// <summary>
        /// Localized status text captured at construction and used as the composite format string
        /// for the status label, with placeholders 0 to 4 being percentage, processed count, total
        /// count, processed bytes and total bytes.
        /// </summary>
        private string lblStatusMask;

        /// <summary>
        /// Stores interface for handling shopping cart
        /// </summary>
        private IUploadStateHandler _stateHandler;

        /// <summary>
        /// List of files to add
        /// </summary>
        private System.Collections.Generic.IEnumerable<System.IO.FileSystemInfo> _addingFiles;
        
        /// <summary>
        /// Data formatter component
        /// </summary>
        private readonly IFormatter formatter;

        /// <summary>
        /// Main constructor
        /// </summary>
        public frmUploadFilesProcessor()
        {
            InitializeComponent();

            this.FixDpi();
            this.ReapplyUiResources();
            // The mask must be read here, after localization and before any progress update,
            // because ShowProgressInner overwrites this label's text.
            this.lblStatusMask = this.lblProcessedStatus.Text;

            // Assigning a readonly field through an out argument is allowed only in the
            // constructor; the formatter turns byte counts into display strings.
            ClassFactory.Create(out this.formatter);
        }

        private void ReapplyUiResources()
        {
            using (var ph = FormUtils.Localize(this))
            {
                var loc = ph.ControlLocalization;
                
                loc.ApplyResources(this.lblProcessedStatus, "lblProcessedStatus");
                loc.ApplyResources(this.pBar, "pBar");
                loc.ApplyResources(this.lnkError, "lnkError");
                loc.ApplyResources(this.btnCancel, "btnCancel", ButtonCaptions.ButtonAbortCaption);

                loc.ApplyResources(this, "$this");
            }
        }

        /// <summary>
        /// Returns true if this window must allways show as inactive (used in Notification or topmost windows).
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            // Returning true lets the window appear without taking focus from the window the user
            // is working in.
            get
            {
                return true;
            }
        }


        /// <summary>
        /// Gets number of files added
        /// </summary>
        public int FilesAdded => this.model.FilesOk;

        /// <summary>
        /// Written only by worker handlers running on the UI thread: Total by the size worker,
        /// Processed, FilesOk and errors by the add worker.
        /// </summary>
        private readonly ProgressModel model = new ProgressModel();

        /// <summary>
        /// A value type, so each Processed or Total read gives a copy, and a change only counts
        /// once the whole struct is assigned back.
        /// </summary>
        [Serializable]
        private struct SizeInfo
        {
            public int FileCount { get; set; }

            public long TotalSize { get; set; }
        }

        /// <summary>
        /// Holds the counters that ShowProgressInner turns into the bar and status text.
        /// </summary>
        private class ProgressModel
        {
            public SizeInfo Processed { get; set; }

            public SizeInfo Total { get; set; }

            public int FilesOk { get; set; }

            private readonly System.Text.StringBuilder errorMessages = new System.Text.StringBuilder();

            /// <summary>
            /// Entries are appended in the form "message: path", and the accumulated text is what
            /// the error link shows.
            /// </summary>
            public void AddError(string filePath, string errorMessage)
            {
                this.errorMessages.Append(string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}: {1}", errorMessage, filePath));
            }

            public string ErrorMessage => this.errorMessages.ToString();


            public float Percentage
            {
                get
                {
                    // Until the size worker reports a total, TotalSize is 0, so the percentage
                    // stays 0 instead of dividing by zero.
                    if (this.Total.TotalSize > 0)
                    {
                        try
                        {
                            float got = (float) this.Processed.TotalSize/this.Total.TotalSize;
                            // The ratio is clamped to 0..1, so the bar never overflows. For
                            // example, 250 of 1000 bytes gives 0.25, and 1500 processed while the
                            // total still reads 1000 gives 1.
                            return Math.Max(0, Math.Min(1f, got));
                        }
                        catch
                        {
                        }
                    }
                    return 0f;
                }
            }
        }







        #region Run worker

        /// <summary>
        /// Runs the processing
        /// </summary>
        /// <param name="stateHandler">Interface for shopping card we try to insert to</param>
        /// <param name="addingFiles">Files we try to add to it</param>
        public void Run(IUploadStateHandler stateHandler, System.Collections.Generic.IEnumerable<FileSystemInfo> addingFiles)
        {
            // Both fields must be set before the timer ticks, because the add worker reads them.
            // The size worker also enumerates the same item sequence, in parallel with the add
            // worker.
            this._stateHandler = stateHandler;
            this._addingFiles = addingFiles;
            
            this.bgCalculateSize.RunWorkerAsync();
        }

        /// <inheritdoc />
        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);

            // Starting the add worker from the timer, not from here, lets the form finish showing
            // first.
            this.tmrStart.Enabled = true;
        }

        /// <summary>
        /// Called when user clicks error message caption linkbutton
        /// </summary>
        /// <param name="sender">Standard parameter</param>
        /// <param name="e">Standard parameter</param>
        private void lnkError_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            FormUtils.ShowEx(this, this.lnkError.Text);
        }


        /// <summary>
        /// Called when the timer is ready to start file processing. 
        /// This will delay file processing until form is displayed completely.
        /// </summary>
        /// <param name="sender">Standard parameter</param>
        /// <param name="e">Standard parameter</param>
        private void tmrStart_Tick(object sender, System.EventArgs e)
        {
            // Disabling the timer on its first tick makes the add worker start only once.
            this.tmrStart.Enabled = false;

            this.bgRunAdd.RunWorkerAsync();
        }

        /// <summary>
        /// Cancels background worker on closing form
        /// </summary>
        /// <param name="sender">Standard parameter</param>
        /// <param name="e">Standard parameter</param>
        private void frmUploadFilesProcessor_FormClosing(object sender, FormClosingEventArgs e)
        {
            // CancelAsync only sets CancellationPending; each worker stops at its next loop check,
            // not at once.
            if (this.bgRunAdd.IsBusy)
            {
                this.bgRunAdd.CancelAsync();
            }

            if (this.bgCalculateSize.IsBusy)
            {
                this.bgCalculateSize.CancelAsync();
            }
        }



        #endregion

        #region UI size count

        /// <summary>
        /// Returns all files, enumerating folders correctly
        /// </summary>
        /// <param name="source">Source files (can be folder(s))</param>
        /// <returns>Enumeration of files</returns>
        private static System.Collections.Generic.IEnumerable<FileInfo> EnumerateFilesInFolders(System.Collections.Generic.IEnumerable<FileSystemInfo> source)
        {
            // A directory is expanded to every file in it and its subfolders; any other item is
            // yielded as a FileInfo cast.
            foreach (FileSystemInfo item in source)
            {
                var di = item as DirectoryInfo;
                if (di != null)
                {
                    foreach (var fi in di.EnumerateFiles("*.*", SearchOption.AllDirectories))
                    {
                        yield return fi;
                    }
                }
                else
                {
                    var fi2 = item as FileInfo;
                    if (item != null)
                    {
                        yield return fi2;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the calculation of total size
        /// </summary>
        /// <param name="sender">Standard parameter</param>
        /// <param name="e">Standard parameter</param>
        private void bgCalculateSize_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            SizeInfo sizeInfo = new SizeInfo();

            // Starting at the current time makes the first file report at once; later reports come
            // at most once a second.
            DateTime nextReport = DateTime.Now;

            foreach (FileInfo item in EnumerateFilesInFolders(this._addingFiles))
            {
                if (this.bgCalculateSize.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }

                sizeInfo.FileCount++;

                sizeInfo.TotalSize += item.Length;

                if (DateTime.Now >= nextReport)
                {
                    // The struct is boxed here, so the handler gets a snapshot that later
                    // increments in this loop do not change.
                    this.bgCalculateSize.ReportProgress(0, sizeInfo);

                    nextReport = DateTime.Now.AddSeconds(1);
                }
            }

            // When the loop stops on cancellation, RunWorkerCompleted sees Cancelled set and does
            // not read this result.
            e.Result = sizeInfo;
        }

        /// <summary>
        /// Progress updated
        /// </summary>
        /// <param name="sender">Standard parameter</param>
        /// <param name="e">Standard parameter</param>
        private void bgCalculateSize_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // Total is replaced with the latest snapshot, not added to, since each snapshot
            // already holds the running sums.
            this.model.Total = (SizeInfo) e.UserState;
            // False because the size worker never records errors, so the error link is left alone.
            ShowProgress(false);
        }

        /// <summary>
        /// Shows the progress again, from UI thread.
        /// </summary>
        /// <param name="showErrorCaption">If true Error caption may be also updated</param>
        private void ShowProgress(bool showErrorCaption)
        {
            FormUtils.DispatchAction(this, () => ShowProgressInner(showErrorCaption));
        }

        private void ShowProgressInner(bool showErrorCaption)
        {
            float p = this.model.Percentage;

            // The 0..1 percentage becomes 0..100 for the bar, for example 0.25 gives 25.
            this.pBar.Value = (int) (p*100);
            this.lblProcessedStatus.Text = string.Format(
                $"{this.lblStatusMask}",
                p,
                this.model.Processed.FileCount,
                this.model.Total.FileCount,
                this.formatter.BytesToString(this.model.Processed.TotalSize, 0, 0),
                this.formatter.BytesToString(this.model.Total.TotalSize, 0, 0)
                );

            this.lblProcessedStatus.Visible = true;

            if (showErrorCaption)
            {
                var msg = this.model.ErrorMessage;
                if (!string.IsNullOrEmpty(msg))
                {
                    // The link text is set only when the accumulated errors changed, which avoids
                    // redrawing it on every file.
                    if (this.lnkError.Text != msg)
                    {
                        this.lnkError.Text = msg;
                        lnkError.Visible = true;
                    }
                }
                else if (this.lnkError.Visible)
                {
                    this.lnkError.Visible = false;
                }
            }
        }


        /// <summary>
        /// Called when process ended
        /// </summary>
        /// <param name="sender">Standard parameter</param>
        /// <param name="e">Standard parameter</param>
        private void bgCalculateSize_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // A cancelled or failed count keeps the last snapshot the progress handler stored.
            if (e.Cancelled == false && e.Error == null)
            {
                this.model.Total = (SizeInfo) e.Result;
                ShowProgress(false);
            }
        }

        #endregion

        #region Add files

        // Info structure about single file adding operation
        [Serializable]
        private struct FileProcessed
        {
            public long Size { get; set; }

            public string ErrorMessage { get; set; }

            public string FilePath { get; set; }
        }

        /// <summary>
        /// Runs during file processing process
        /// </summary>
        /// <param name="sender">Standard parameter</param>
        /// <param name="e">Standard parameter</param>
        private void bgRunAdd_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Only the top-level items are handed to AddFile, so each report adds one processed
            // entry per item, while the size worker counts the individual files inside folders.
            foreach (FileSystemInfo item2 in this._addingFiles)
            {
                if (this.bgRunAdd.CancellationPending)
                {
                    return;
                }

                // The second argument is passed as false on every call.
                var item = this._stateHandler.AddFile(item2, false);
                // A cancelled state from the handler ends the whole run; RunWorkerCompleted then
                // closes the form.
                if (item.State == UploadingState.Cancelled)
                {
                    return;
                }

                var report = new FileProcessed
                {
                    Size = item.BytesTotal,
                    ErrorMessage = item.ErrorMessage,
                    FilePath = item2.FullName
                };

                this.bgRunAdd.ReportProgress(0, report);
            }
        }

        /// <summary>
        /// Progress changed event
        /// </summary>
        /// <param name="sender">Standard parameter</param>
        /// <param name="e">Standard parameter</param>
        private void bgRunAdd_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // Copying, changing and assigning back is needed because Processed returns a struct
            // copy; changing the copy alone would be lost.
            var ts = this.model.Processed;

            ts.FileCount++;
            var item = (FileProcessed) e.UserState;
            ts.TotalSize += item.Size;
            this.model.Processed = ts;

            // Each report either adds an error entry or increases FilesOk, so FilesAdded counts
            // only reports without an error message.
            if (!string.IsNullOrEmpty(item.ErrorMessage))
            {
                this.model.AddError(item.FilePath, item.ErrorMessage);
            }
            else
            {
                this.model.FilesOk++;
            }

            ShowProgress(true);
        }

        /// <summary>
        /// Worker process finished
        /// </summary>
        /// <param name="sender">Standard parameter</param>
        /// <param name="e">Standard parameter</param>
        private void bgRunAdd_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // This runs whenever the add worker ends, whether it finished, was cancelled or threw,
            // so the form closes in each case.
            FormUtils.DispatchAction(this, this.Close);
        }

        #endregion


        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }




    partial class frmUploadFilesProcessor
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The components container owns the timer, so disposing it releases tmrStart too.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmUploadFilesProcessor));
            this.btnCancel = new System.Windows.Forms.Button();
            this.pBar = new System.Windows.Forms.ProgressBar();
            this.lnkError = new System.Windows.Forms.LinkLabel();
            this.bgCalculateSize = new System.ComponentModel.BackgroundWorker();
            this.bgRunAdd = new System.ComponentModel.BackgroundWorker();
            this.tmrStart = new System.Windows.Forms.Timer(this.components);
            this.lblProcessedStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // pBar
            // 
            resources.ApplyResources(this.pBar, "pBar");
            this.pBar.Name = "pBar";
            // 
            // lnkError
            // 
            resources.ApplyResources(this.lnkError, "lnkError");
            this.lnkError.LinkColor = System.Drawing.Color.Red;
            this.lnkError.Name = "lnkError";
            this.lnkError.TabStop = true;
            this.lnkError.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkError_LinkClicked);
            // 
            // bgCalculateSize
            // 
            this.bgCalculateSize.WorkerReportsProgress = true;
            this.bgCalculateSize.WorkerSupportsCancellation = true;
            this.bgCalculateSize.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgCalculateSize_DoWork);
            this.bgCalculateSize.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgCalculateSize_ProgressChanged);
            this.bgCalculateSize.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgCalculateSize_RunWorkerCompleted);
            // 
            // bgRunAdd
            // 
            this.bgRunAdd.WorkerReportsProgress = true;
            this.bgRunAdd.WorkerSupportsCancellation = true;
            this.bgRunAdd.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgRunAdd_DoWork);
            this.bgRunAdd.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgRunAdd_ProgressChanged);
            this.bgRunAdd.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgRunAdd_RunWorkerCompleted);
            // 
            // tmrStart
            // 
            this.tmrStart.Tick += new System.EventHandler(this.tmrStart_Tick);
            // 
            // lblProcessedStatus
            // 
            resources.ApplyResources(this.lblProcessedStatus, "lblProcessedStatus");
            this.lblProcessedStatus.Name = "lblProcessedStatus";
            // 
            // frmUploadFilesProcessor
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.lblProcessedStatus);
            this.Controls.Add(this.lnkError);
            this.Controls.Add(this.pBar);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "frmUploadFilesProcessor";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmUploadFilesProcessor_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ProgressBar pBar;
        private System.Windows.Forms.LinkLabel lnkError;
        /// <summary>
        /// Counts the total file count and byte size in the background; it reports progress and can
        /// be cancelled.
        /// </summary>
        private System.ComponentModel.BackgroundWorker bgCalculateSize;
        /// <summary>
        /// Adds the items through the state handler and reports each result; it can be cancelled
        /// from FormClosing.
        /// </summary>
        private System.ComponentModel.BackgroundWorker bgRunAdd;
        /// <summary>
        /// A one-shot delay, started in OnLoad and stopped on its first tick.
        /// </summary>
        private System.Windows.Forms.Timer tmrStart;
        private System.Windows.Forms.Label lblProcessedStatus;
    }
}
