/*
 * Shows the attachment information returned by an Uploader as one row per file, so the user can
 * pick files to add. A BackgroundWorker runs QueryInfos off the UI thread, and
 * OnRunWorkerCompleted hands the result to ShowFiles, which rebuilds the rows and skips any file
 * that matches the exclude list. A row's AddCommand appends its file to the selected list and
 * raises FileSelected. The _loaded flag ties the first load to later exclude-list changes: once a
 * query has started, a changed exclude list forces a new query.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SelveNor.FTA;
using SelveNor.WinUI;

namespace SelveNor
{
    public partial class ShowExistingFilesForm : Form
    {
        /// <summary>
        /// Set by the first DoRequery; until then SetExcludeFiles only stores the list and OnLoad
        /// starts the first query.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Null or empty means no file is filtered out.
        /// </summary>
        private ResendFileInfo[] _excludeFiles;

        public ShowExistingFilesForm()
        {
            InitializeComponent();
            FormUtils.FixDpi(this);
            ReapplyUiResources();
        }

        /// <summary>
        /// Files picked through row Add commands since the rows were last rebuilt; c_AddCommand
        /// does not check for duplicates.
        /// </summary>
        private readonly List<ResendFileInfo> _selectedFiles = new List<ResendFileInfo>();

        private Control.ControlCollection ContainerControls
        {
            get { return pnlContainer.Controls; }
        }

        public void ReapplyUiResources()
        {
            using (var helper = FormUtils.Localize(this))
            {
                var localization = helper.ControlLocalization;
                localization.ApplyResources(this, "$this");
                localization.ApplyResources(pnlTop, "pnlTop");
                localization.ApplyResources(lnkRefresh, "lnkRefresh");
                localization.ApplyResources(lblSentTitle, "lblSentTitle");
                localization.ApplyResources(btnOk, "btnOk", ButtonCaptions.ButtonOkCaption);
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Only ShowExistingFilesElement rows are unhooked and collected; disposal waits until
        /// after Clear so the collection is not changed while it is being enumerated, and unhooking
        /// first stops disposed rows from reaching c_AddCommand.
        /// </summary>
        private void ClearContainer()
        {
            var callbacks = new List<Control>();
            foreach (var control in ContainerControls)
            {
                var element = control as ShowExistingFilesElement;
                if (element != null)
                {
                    element.AddCommand -= c_AddCommand;
                    callbacks.Add(element);
                }
            }
            ContainerControls.Clear();
            foreach (var control in callbacks)
                if (!control.IsDisposed)
                    control.Dispose();
        }

        public ResendFileInfo[] GetExcludeFiles()
        {
            return _excludeFiles;
        }

        public void Requery()
        {
            DoRequery(true);
        }

        /// <summary>
        /// With force, it pumps messages until a running query ends, so a query with the current
        /// exclude list always starts; without force, a busy worker makes the call do nothing.
        /// Errors are shown, not thrown.
        /// </summary>
        private void DoRequery(bool force)
        {
            _loaded = true;
            try
            {
                if (force)
                    while (bgWorker.IsBusy)
                        Application.DoEvents();

                if (!bgWorker.IsBusy)
                {
                    // Empties the rows at once and keeps refresh disabled until
                    // OnRunWorkerCompleted enables it again.
                    ShowFiles(null);
                    lnkRefresh.Enabled = false;
                    bgWorker.RunWorkerAsync();
                }
            }
            catch (Exception exception)
            {
                FormUtils.ShowEx(exception);
            }
        }

        public void SetExcludeFiles(ResendFileInfo[] files)
        {
            // Changed when exactly one list is null or empty, when the lengths differ, or when,
            // after sorting both by AttachmentId ignoring case, any pair differs in id, size or
            // alias. Both arrays, the caller's included, are sorted in place. Example: [A,B]
            // against a stored [B,A] with the same sizes and aliases counts as unchanged, so no
            // requery runs.
            bool changed;
            var current = _excludeFiles;
            if (current == null || current.Length == 0)
                changed = files != null && files.Length != 0;
            else if (files == null || files.Length == 0)
                changed = current != null && current.Length != 0;
            else if (files.Length != current.Length)
                changed = true;
            else
            {
                Array.Sort(files, (f1, f2) => string.Compare(f1.AttachmentId, f2.AttachmentId, StringComparison.CurrentCultureIgnoreCase));
                Array.Sort(current, (f1, f2) => string.Compare(f1.AttachmentId, f2.AttachmentId, StringComparison.CurrentCultureIgnoreCase));
                changed = false;
                for (var i = 0; i < files.Length; i++)
                {
                    var file1 = files[i];
                    var file2 = current[i];
                    if (file1.AttachmentId != file2.AttachmentId || file1.FileSize != file2.FileSize || !string.Equals(file1.Alias, file2.Alias, StringComparison.CurrentCultureIgnoreCase))
                    {
                        changed = true;
                        break;
                    }
                }
            }

            if (changed)
            {
                // A new list is stored only when it differs, and a query runs only if loading has
                // already begun.
                _excludeFiles = files;
                if (_loaded)
                    DoRequery(true);
            }
        }

        /// <summary>
        /// Starts the first query only if Requery or SetExcludeFiles has not already started one.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!_loaded)
                DoRequery(false);
        }

        /// <summary>
        /// Called on the worker thread; the uploader is disposed as soon as the call returns.
        /// </summary>
        private static IEnumerable<ResendFileInfo> QueryInfos()
        {
            using (
                var uploader = new SelveNor.FTA.Uploader(ClassFactory.Instance)
                )
            {
                return uploader.GetAttachmentInformation();
            }
        }

		/// <summary>
		/// A null window shows the form on its own; otherwise the form is shown with the window
		/// that FormUtils.WindowFromHandle gets for the progress window as its owner.
		/// </summary>
		public void Show(IProgressWindow window)
        {
            if (window == null)
                base.Show();
            else
                base.Show(FormUtils.WindowFromHandle(window));
        }

        /// <summary>
        /// Goes through FormUtils.DispatchAction with this form, the same path the worker's
        /// completion takes before it touches controls.
        /// </summary>
        public void ShowFiles(IEnumerable<ResendFileInfo> files)
        {
            FormUtils.DispatchAction(this, () => ShowFilesInner(files));
        }

        private void ShowFilesInner(IEnumerable<ResendFileInfo> files)
        {
            _selectedFiles.Clear();
            // Rows are 5 pixels narrower than the panel, with 5 as the minimum: a 300-pixel panel
            // gives 295, a 3-pixel panel gives 5.
            var width = Math.Max(5, pnlContainer.Width - 5);
            using (FormUtils.SuspendRedraw(pnlContainer, true))
            {
                ClearContainer();
                var bottom = 0;
                var insertAt = 0;
                // Each row added below gets its own AutoSize style, so its height follows its
                // element.
                pnlContainer.RowStyles.Clear();

                if (files != null)
                {
                    var excludeInfo = GetExcludeFiles();
                    foreach (var info in files)
                    {
                        if (excludeInfo != null)
                        {
                            var skip = false;
                            foreach (var fileInfo in excludeInfo)
                            {
                                // Because && binds tighter than ||, a file is skipped on the same
                                // AttachmentId, or on the same alias (ignoring case) when the
                                // sizes match or either size is zero or less. Example: "a.pdf"
                                // with size 0 against "A.PDF" with size 1200 is skipped.
                                if (info.AttachmentId == fileInfo.AttachmentId || string.Equals(info.Alias, fileInfo.Alias, StringComparison.CurrentCultureIgnoreCase) && (info.FileSize == fileInfo.FileSize || info.FileSize <= 0 || fileInfo.FileSize <= 0))
                                {
                                    skip = true;
                                    break;
                                }
                            }

                            if (skip)
                                continue;
                        }
                        var element = new ShowExistingFilesElement();
                        try
                        {
                            element.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
                            element.Location = new Point(0, bottom);
                            element.Width = width;
                            element.IsHeader = false;
                            element.FileInfo = info;
                            element.AddCommand += c_AddCommand;
                            pnlContainer.RowStyles.Add(new RowStyle { SizeType = SizeType.AutoSize });
                            pnlContainer.Controls.Add(element, 0, insertAt++);
                        }
                        catch
                        {
                            // A row that fails setup is disposed before the rethrow; rows added
                            // earlier stay in the panel.
                            element.Dispose();
                            throw;
                        }
                        // The next row's Location is set from this row's bottom edge.
                        bottom = element.Bottom;
                    }
                }
            }
        }

        public ResendFileInfo[] GetSelectedFiles()
        {
            return _selectedFiles.ToArray();
        }

        public event EventHandler<ExistingFileEventArgs> FileSelected;

        /// <summary>
        /// The cast requires the sender to be a ShowExistingFilesElement.
        /// </summary>
        void c_AddCommand(object sender, EventArgs e)
        {
            var fileInfo = ((ShowExistingFilesElement)sender).FileInfo;
            _selectedFiles.Add(fileInfo);
            if (FileSelected != null)
                FileSelected(this, new ExistingFileEventArgs { FileInfo = fileInfo });
        }

        /// <summary>
        /// A failure is stored as the Result, so the completion step can tell it apart from a file
        /// array.
        /// </summary>
        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                e.Result = new List<ResendFileInfo>(QueryInfos()).ToArray();
            }
            catch (Exception exception)
            {
                e.Result = exception;
            }
        }

        /// <summary>
        /// Exceptions from the dispatch itself are only traced.
        /// </summary>
        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                FormUtils.DispatchAction(this, () => OnRunWorkerCompleted(e));
            }
            catch (Exception exception)
            {
                Utils.Trace(exception);
            }
        }

        private void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            try
            {
                lnkRefresh.Enabled = true;
                // Takes the worker error or an exception passed back as Result; a Result that is
                // neither an exception nor a file list leaves the rows empty.
                var ex = e.Error ?? e.Result as Exception;
                if (ex != null)
                    FormUtils.ShowEx(ex);
                else
                {
                    var files = e.Result as IEnumerable<ResendFileInfo>;
                    if (files != null)
                        ShowFiles(files);
                }
            }
            catch (Exception exception)
            {
                FormUtils.ShowEx(exception);
            }
        }

        private void lnkRefresh_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            DoRequery(false);
        }

        /// <summary>
        /// Narrows pnlContainer so its right edge clears a vertical scroll bar. Example: form width
        /// 400, scroll bar 17, left 10, right edge 395 gives width 373.
        /// </summary>
        private void ShowExistingFilesForm_Load(object sender, EventArgs e)
        {
            if (pnlContainer.Right > this.Width - SystemInformation.VerticalScrollBarWidth)
                pnlContainer.Width = Math.Max(0, this.Width - SystemInformation.VerticalScrollBarWidth - pnlContainer.Left);
        }

        /// <summary>
        /// Moves pnlScrollHelper to x 0 and y equal to the container's new height.
        /// </summary>
        private void pnlContainer_Resize(object sender, EventArgs e)
        {
            pnlScrollHelper.Location = new Point(0, pnlContainer.Height);
        }
    }
}
