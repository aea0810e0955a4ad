/*
 * A dialog that follows the upload of a single file to the uploader service and then creates a
 * shareable link for it. Init has to run before the form loads, because OnLoad reads _item. Init
 * applies the configured limits to the expiration, authentication and password controls, then
 * either treats the file as already uploaded or starts bgUpload polling the session status.
 * Polling runs on a worker thread and reports progress to the UI thread; its completion stores the
 * final status on the item and enables link creation. bgCreateLink asks the service for the URL,
 * and the closing handler guards against leaving mid-upload or before the link was copied.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Infragistics.Win.UltraWinSchedule;
using SelveNor.WCF;
using System.Threading;
using System.ServiceModel;
using SelveNor.Properties;
using SelveNor.WinUI;
using SelveNor.WinUI.Localization;

namespace SelveNor
{
    public class frmFileLink : Form
    {
        /// <summary>
        /// Set by Init; its AttachmentId decides whether a link can be created, and its
        /// UploadStatus receives the final polled status.
        /// </summary>
        private FileItem _item;
        /// <summary>
        /// Captured from settings in Init; when false, the password panel is hidden and null is
        /// sent as the password.
        /// </summary>
        private bool passwordEnabled = false;
        /// <summary>
        /// When false, the dialog sends null for RequireAuthentication instead of the checkbox
        /// state.
        /// </summary>
        private bool requireAuthenticationEnabled = false;

        public frmFileLink()
        {
            InitializeComponent();
            FormUtils.FixDpi(this);
        }

        private Guid _sessionId;

        /// <summary>
        /// Starting element id for polling; bgUpload_DoWork replaces it with the id the service
        /// reports.
        /// </summary>
        private Guid _elementId { get { return _item.ElementId; } }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ApplyResources();
            // The resources disable the button; it follows the upload of the file.
            OnCreateFileLink(false);
        }

        /// <summary>
        /// Set by OnUploaded; while false and bgUpload is busy, closing asks whether to abort the
        /// upload.
        /// </summary>
        private bool isUploaded;

        private void ApplyResources()
        {
            using (var usi = FormUtils.Localize(this))
            {
                var localization = usi.ControlLocalization;
                localization.ApplyResources(dtSelect, "dtSelect");
                localization.ApplyResources(lblFilesExpire, "lblFilesExpire", ButtonCaptions.LabelFilesExpire);
                localization.ApplyResources(lblPassword, "lblFilesExpire", ButtonCaptions.LabelFilesExpire);
                localization.ApplyResources(expirationPanel, "expirationPanel");
                localization.ApplyResources(requireAuthentication, "requireAuthentication");
                localization.ApplyResources(flowLayoutPanelMain, "flowLayoutPanelMain");
                localization.ApplyResources(requireDownloadReceipt, "requireDownloadReceipt");
                localization.ApplyResources(createFileLink, "createFileLink");
                localization.ApplyResources(pbCreateLink, "pbCreateLink");
                localization.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
                localization.ApplyResources(lblFileName, "lblFileName");
                localization.ApplyResources(lblPassword, "lblPassword", ButtonCaptions.PasswordLabel);
                localization.ApplyResources(txtPassword, "txtPassword");
                localization.ApplyResources(PasswordPanel, "PasswordPanel");

                // The resources reset the label to its design-time text, so the alias that Init
                // set is put back here.
                if (_item != null) { lblFileName.Text = _item.Alias; }
                localization.ApplyResources(pbUpload, "pbUpload");
                localization.ApplyResources(btnCancel, "btnCancel", ButtonCaptions.ButtonCancelCaption);
                localization.ApplyResources(txtUrl, "txtUrl");
                localization.ApplyResources(tableLayoutPanel2, "tableLayoutPanel2");
                localization.ApplyResources(link, "link");
                localization.ApplyResources(copyLink, "copyLink");
                localization.ApplyResources(this, "$this");
            }
        }

        /// <summary>
        /// Must be called before showing the form; it throws on a null item or an empty session id.
        /// </summary>
        public void Init(Guid sessionId, FileItem item)
        {
            if (item == null) { throw new ArgumentNullException("item"); }
            // An empty session id is also what bgUpload_DoWork reads as a failed status query, so
            // it cannot be used as a real session.
            if (sessionId == Guid.Empty) { throw new ArgumentNullException("sessionId"); }

            _item = item;
            var settings = MigrationUtils.Instance.CurrentSettings;
            var minDate = DateTime.Today;
            var maxExpiration = settings.FileLinkMaxExpirationDaysResolved;
            // The default lies a number of days after today; for example, a default of 7 selects
            // today plus 7.
            dtSelect.Value = minDate.AddDays(settings.FileLinkDefaultExpirationDaysResolved);
            if (maxExpiration.HasValue)
            {
                // An upper bound is set only when a maximum is configured; MinDate keeps past
                // dates out of the calendar.
                dtSelect.CalendarInfo.MaxDate = minDate.AddDays(maxExpiration.Value);
            }
            dtSelect.CalendarInfo.MinDate = minDate;

            requireAuthentication.Checked = settings.FileLinkDefaultRequireAuthenticationResolved;
            requireAuthenticationEnabled = settings.FileLinkCanChangeRequireAuthenticationResolved;
            requireAuthentication.Enabled = requireAuthenticationEnabled;
            dtSelect.Enabled = settings.FileLinkCanChangeExpirationResolved;
            passwordEnabled = settings.EnablePasswordOnFileLinkResolved;
            if (!passwordEnabled)
            {
                PasswordPanel.Visible = false;
                // With the password panel hidden, the flow break keeps the next control on its own
                // row.
                flowLayoutPanelMain.SetFlowBreak(requireAuthentication, true);
            }
            lblFileName.Text = item.Alias;
            _sessionId = sessionId;

            // A non-empty AttachmentId means the upload already finished, so no polling is
            // started.
            if (!string.IsNullOrEmpty(item.AttachmentId))
            {
                OnUploaded();
            }
            else { RunFetchUploadData(); }
        }

        private void RunFetchUploadData()
        {
            // RunWorkerAsync throws when the worker is already running, and the timer calls this
            // every second.
            if (!bgUpload.IsBusy)
            {
                bgUpload.RunWorkerAsync(_sessionId);
            }
        }

        private void OnUploaded()
        {
            // Only an item with an attachment id can get a link.
            createFileLink.Enabled = !string.IsNullOrEmpty(_item.AttachmentId);
            isUploaded = true;
            pbUpload.Value = pbUpload.Maximum;
            UpdatedRefreshTimer();
        }

        private void UpdatedRefreshTimer()
        {
            // The timer keeps running, and re-polling each tick, for as long as the status needs
            // refreshing.
            tmrRefreshInfo.Enabled = UploadQueueLogic.NeedUpdateInfo(_item.UploadStatus);
        }

        private void bgUpload_DoWork(object sender, DoWorkEventArgs e)
        {
            // The service takes an array of session ids; only the first returned session is used.
            var sids = new[] { (Guid)e.Argument };
            var elementId = _elementId;

            var isCompleted = false;
            var queryErrorCount = 0;
            while (!isCompleted && !e.Cancel)
            {
                var status = default(UploadStatusSession);

                MigrationUtils.Instance.ActOnUploaderService(svc =>
                {
                    // Cancellation is checked inside the service callback, so a pending cancel
                    // also cancels the element's upload on the service.
                    if (bgUpload.CancellationPending)
                    {
                        svc.CancelUpload(new[] { elementId });
                        e.Cancel = true;
                        return;
                    }
                    status = svc.QuerySessionStatus(sids).FirstOrDefault();
                });
                if (status.SessionId == Guid.Empty)//failed to query status. The service may be busy, will wait 3 more seconds
                {
                    // The counter is tested before it is incremented, so values 0, 1 and 2 retry
                    // after a one-second pause and the fourth consecutive failure cancels. A
                    // cancel set in the callback also arrives here and leaves at the while test.
                    if (queryErrorCount++ < 3)
                    {
                        Thread.Sleep(1000);
                        continue;
                    }
                    e.Cancel = true;
                    break;
                }
                // Only consecutive failed queries count toward the limit.
                queryErrorCount = 0;
                // The session must report exactly one file; any other shape ends polling as
                // cancelled.
                if (e.Cancel || status.Files == null || status.Files.Length != 1)
                {
                    e.Cancel = true;
                    break;
                }
                var ufs = status.Files[0];
                // Keeps a later CancelUpload aimed at the id the service reports.
                elementId = ufs.ElementId;
                // The long cast keeps BytesUploaded * 100 from overflowing an int; 50 of 200 bytes
                // gives 25, and a zero total gives 0.
                var percentage = ufs.BytesTotal > 0 ? (int)((long)ufs.BytesUploaded * 100 / ufs.BytesTotal) : 0;
                bgUpload.ReportProgress(percentage, ufs);
                switch (ufs.State)
                {
                    case UploadingState.Processed:
                        // Only Processed sets a result. The Error state was already shown through
                        // the progress report, so the completion handler then gets a null result
                        // and does nothing.
                        e.Result = ufs;
                        isCompleted = true;
                        break;
                    case UploadingState.Error:
                        isCompleted = true;
                        break;
                }
                // The pause also follows the final state, so completion arrives about one second
                // later.
                Thread.Sleep(1000);//wait to not overload the service with too many queries
            }
        }

        private void bgUpload_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Progress can be delivered after the form has closed and been disposed.
            if (IsDisposed) { return; }
            try
            {
                if (e.ProgressPercentage >= 0)
                {
                    pbUpload.Value = e.ProgressPercentage;
                }
                ShowUploadStatus(e.UserState as UploadStatusFile, false);
            }
            catch (Exception ex)
            {
                Utils.Trace(ex);
            }
        }

        /// <summary>
        /// Updates the file label from a status. An Error state shows red, and other error text
        /// shows a yellow scan warning. isFinal stores the status on the item and finishes the
        /// upload state.
        /// </summary>
        private void ShowUploadStatus(UploadStatusFile reportedStatus, bool isFinal)
        {
            if (reportedStatus == null) { return; }
            if (reportedStatus.State == UploadingState.Error)
            {
                pbUpload.Value = 100;
                // Once the upload has failed, closing no longer asks any question.
                canceled = true;
                lblFileName.BackColor = Color.Red;
                lblFileName.Text = Utils.Format(Resources.UnableToUploadFile, _item.Alias, reportedStatus.Error);
            }
            else if (!string.IsNullOrEmpty(reportedStatus.Error))
            {
                lblFileName.BackColor = Color.Yellow;
                lblFileName.Text = Utils.Format(Resources.ScanFileError, _item.Alias, reportedStatus.Error);
            }
            if (isFinal)
            {
                _item.UploadStatus = reportedStatus;
                OnUploaded();
            }
        }

        private void bgUpload_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (IsDisposed) { return; }
            try
            {
                // After cancellation the item keeps its previous status and OnUploaded is not
                // called.
                if (e.Cancelled) { return; }
                if (e.Error != null)
                {
                    ShowEx(e.Error);
                    return;
                }
                ShowUploadStatus(e.Result as UploadStatusFile, true);
            }
            catch (Exception ex)
            {
                Utils.Trace(ex);
            }
        }

        /// <summary>
        /// Maps Unchecked to false and Checked to true; Indeterminate yields null.
        /// </summary>
        private static bool? GetBoolTriState(CheckBox cb)
        {
            switch (cb.CheckState)
            {
                case CheckState.Unchecked:
                    return false;
                case CheckState.Checked:
                    return true;
            }
            return null;
        }

        /// <summary>
        /// Shows the marquee while a link request runs. The button stays disabled during the
        /// request, without an attachment id, or when the item is in error.
        /// </summary>
        private void OnCreateFileLink(bool inAction)
        {
            pbCreateLink.Visible = inAction;
            createFileLink.Enabled = !inAction && !string.IsNullOrEmpty(_item.AttachmentId) && !_item.IsError;
        }

        private void cmdCreateFileLink_Click(object sender, EventArgs e)
        {
            // A non-empty error on the item triggers a warning; any answer but OK stops link
            // creation.
            var errorMessage = _item.ErrorMessage;
            if (!string.IsNullOrEmpty(errorMessage) &&
                MessageBox.Show(this, Utils.Format(Resources.ScanResultUploadedFilesWarning,
                    Utils.Format(Resources.ScanFileError, _item.Alias, errorMessage)) + Environment.NewLine + Messages.DoYouWantToSendAnyway,
                        Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) != DialogResult.OK)
            { return; }

            var argument = new CreateFileLinkParameters
            {
                AttachmentId = _item.AttachmentId,
                Expiration = (DateTime)dtSelect.Value,
                FileLinkParameters = new FileLinkParameters
                {
                    RequestDownloadReceipt = requireDownloadReceipt.Checked,
                    RequireAuthentication = this.requireAuthenticationEnabled ? GetBoolTriState(requireAuthentication) : null,
                    Password = passwordEnabled ? txtPassword.Text.Trim() : null
                }
            };
            // The button is disabled on the same UI thread right after the worker starts, so a
            // second click cannot start the busy worker again.
            bgCreateLink.RunWorkerAsync(argument);
            OnCreateFileLink(true);
        }

        /// <summary>
        /// Runs on a worker thread; a service exception arrives in RunWorkerCompleted as e.Error.
        /// </summary>
        private void bgCreateLink_DoWork(object sender, DoWorkEventArgs e)
        {
            MigrationUtils.Instance.ActOnUploaderService(s =>
            {
                e.Result = s.CreateFileLinkUrl((CreateFileLinkParameters)e.Argument);
            });
        }

        private void ShowEx(Exception ex)
        {
            FormUtils.ShowEx(this, ex);
        }

        private void bgCreateLink_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (IsDisposed) { return; }
                OnCreateFileLink(false);
                if (e.Error != null)
                {
                    ShowEx(e.Error);
                    return;
                }
                Uri uri;
                var link = e.Result as String;
                // Only an absolute URI is shown. Enter then copies the link; otherwise Enter goes
                // back to creating one.
                if (link != null && Uri.TryCreate(link, UriKind.Absolute, out uri))
                {
                    AcceptButton = copyLink;
                    copyLink.Enabled = true;
                    txtUrl.Text = link;
                }
                else
                {
                    copyLink.Enabled = false;
                    AcceptButton = createFileLink;
                }
            }
            catch (Exception ex)
            {
                Utils.Trace(ex);
            }
        }

        private void cmdCopy_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                FormUtils.SetClipboardText(txtUrl.Text);
                // The confirmation tooltip stays for 15 seconds; linkCopied removes the closing
                // prompt about the clipboard.
                toolTip.Show(Messages.LinkCopiedToClipboard, copyLink, 15000);
                linkCopied = true;
            }
            catch (Exception ex)
            {
                ShowEx(ex);
            }
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private bool canceled;
        private bool linkCopied;

        private void frmFileLink_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only user-initiated or unspecified closes are checked; other close reasons pass
            // through.
            if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.None)
            {
                if (!canceled)
                {
                    if (!isUploaded && bgUpload.IsBusy)
                    {
                        // While the upload is unfinished, the close is always refused; answering
                        // OK only requests cancellation and the form stays open.
                        e.Cancel = true;
                        if (MessageBox.Show(this, Messages.AbortUploadingFileQuestion,
                            Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1)
                                == DialogResult.OK)
                        {
                            if (bgUpload.IsBusy)
                            {
                                bgUpload.CancelAsync();
                                //and not close
                            }
                        }
                    }
                    else if (!linkCopied && !string.IsNullOrEmpty(_item.AttachmentId) &&
                        MessageBox.Show(this, Messages.ClipboardNotSetWithLinkQuestion, Text,
                            MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
                    {
                        e.Cancel = true;
                    }
                }
                // A close that goes ahead stops the polling worker.
                if (!e.Cancel && bgUpload.IsBusy)
                {
                    bgUpload.CancelAsync();
                }
            }
        }

        private void tmrRefreshInfo_Tick(object sender, EventArgs e)
        {
            // Restarts polling unless a poll is running, then re-checks whether the timer is still
            // needed.
            RunFetchUploadData();
            UpdatedRefreshTimer();
        }

        /// <summary>
        /// Owns the tooltip and timer and is disposed in Dispose.
        /// </summary>
        private IContainer components;
        private UltraCalendarCombo dtSelect;
        private CheckBox requireAuthentication;
        private FlowLayoutPanel flowLayoutPanelMain;
        private CheckBox requireDownloadReceipt;
        private TableLayoutPanel tableLayoutPanel1;
        private Button createFileLink;
        private Label lblFileName;
        private ProgressBar pbUpload;
        private Button btnCancel;
        private TextBox txtUrl;
        private TableLayoutPanel tableLayoutPanel2;
        private Label link;
        private LinkLabel copyLink;
        private ToolTip toolTip;
        /// <summary>
        /// Reports progress and supports cancellation; bgCreateLink does neither.
        /// </summary>
        private BackgroundWorker bgUpload;
        private BackgroundWorker bgCreateLink;
        private ProgressBar pbCreateLink;
        private TableLayoutPanel tableLayoutContainer;
        private TableLayoutPanel expirationPanel;
        private Label lblFilesExpire;
        private TableLayoutPanel PasswordPanel;
        private Label lblPassword;
        private TextBox txtPassword;
        /// <summary>
        /// Ticks every 1000 ms once UpdatedRefreshTimer enables it.
        /// </summary>
        private System.Windows.Forms.Timer tmrRefreshInfo;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the control tree from the resource file. The container rows hold the file label
        /// with its progress bar, the options flow, the URL row and the cancel button, in that
        /// order. It also wires every event handler used above.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            var dateButton = new Infragistics.Win.UltraWinSchedule.CalendarCombo.DateButton();
            var resources = new ComponentResourceManager(typeof(frmFileLink));
            this.dtSelect = new UltraCalendarCombo();
            this.requireAuthentication = new CheckBox();
            this.flowLayoutPanelMain = new FlowLayoutPanel();
            this.expirationPanel = new TableLayoutPanel();
            this.lblFilesExpire = new Label();
            this.PasswordPanel = new TableLayoutPanel();
            this.lblPassword = new Label();
            this.txtPassword = new TextBox();
            this.requireDownloadReceipt = new CheckBox();
            this.createFileLink = new Button();
            this.pbCreateLink = new ProgressBar();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.lblFileName = new Label();
            this.pbUpload = new ProgressBar();
            this.btnCancel = new Button();
            this.txtUrl = new TextBox();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.link = new Label();
            this.copyLink = new LinkLabel();
            this.toolTip = new ToolTip(this.components);
            this.bgUpload = new BackgroundWorker();
            this.bgCreateLink = new BackgroundWorker();
            this.tableLayoutContainer = new TableLayoutPanel();
            this.tmrRefreshInfo = new System.Windows.Forms.Timer(this.components);
            ((ISupportInitialize)this.dtSelect).BeginInit();
            this.flowLayoutPanelMain.SuspendLayout();
            this.expirationPanel.SuspendLayout();
            this.PasswordPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // dtSelect
            // 
            this.dtSelect.DateButtons.Add(dateButton);
            resources.ApplyResources(this.dtSelect, "dtSelect");
            this.dtSelect.Name = "dtSelect";
            this.dtSelect.NonAutoSizeHeight = 21;
            this.dtSelect.Value = new DateTime(2014, 8, 10, 0, 0, 0, 0);
            // 
            // requireAuthentication
            // 
            resources.ApplyResources(this.requireAuthentication, "requireAuthentication");
            this.requireAuthentication.Name = "requireAuthentication";
            this.requireAuthentication.UseVisualStyleBackColor = true;
            // 
            // flowLayoutPanelMain
            // 
            resources.ApplyResources(this.flowLayoutPanelMain, "flowLayoutPanelMain");
            this.flowLayoutPanelMain.Controls.Add(this.expirationPanel);
            this.flowLayoutPanelMain.Controls.Add(this.PasswordPanel);
            this.flowLayoutPanelMain.Controls.Add(this.requireAuthentication);
            this.flowLayoutPanelMain.Controls.Add(this.requireDownloadReceipt);
            this.flowLayoutPanelMain.Controls.Add(this.createFileLink);
            this.flowLayoutPanelMain.Controls.Add(this.pbCreateLink);
            this.flowLayoutPanelMain.Name = "flowLayoutPanelMain";
            // 
            // expirationPanel
            // 
            resources.ApplyResources(this.expirationPanel, "expirationPanel");
            this.expirationPanel.Controls.Add(this.lblFilesExpire, 0, 0);
            this.expirationPanel.Controls.Add(this.dtSelect, 1, 0);
            this.flowLayoutPanelMain.SetFlowBreak(this.expirationPanel, true);
            this.expirationPanel.Name = "expirationPanel";
            // 
            // lblFilesExpire
            // 
            resources.ApplyResources(this.lblFilesExpire, "lblFilesExpire");
            this.lblFilesExpire.Name = "lblFilesExpire";
            // 
            // PasswordPanel
            // 
            resources.ApplyResources(this.PasswordPanel, "PasswordPanel");
            this.PasswordPanel.Controls.Add(this.lblPassword, 0, 0);
            this.PasswordPanel.Controls.Add(this.txtPassword, 1, 0);
            this.PasswordPanel.Name = "PasswordPanel";
            // 
            // lblPassword
            // 
            resources.ApplyResources(this.lblPassword, "lblPassword");
            this.lblPassword.Name = "lblPassword";
            // 
            // txtPassword
            // 
            resources.ApplyResources(this.txtPassword, "txtPassword");
            this.txtPassword.Name = "txtPassword";
            // 
            // requireDownloadReceipt
            // 
            resources.ApplyResources(this.requireDownloadReceipt, "requireDownloadReceipt");
            this.requireDownloadReceipt.Checked = true;
            this.requireDownloadReceipt.CheckState = CheckState.Checked;
            this.flowLayoutPanelMain.SetFlowBreak(this.requireDownloadReceipt, true);
            this.requireDownloadReceipt.Name = "requireDownloadReceipt";
            this.requireDownloadReceipt.UseVisualStyleBackColor = true;
            // 
            // createFileLink
            // 
            resources.ApplyResources(this.createFileLink, "createFileLink");
            this.createFileLink.Name = "createFileLink";
            this.createFileLink.UseVisualStyleBackColor = true;
            this.createFileLink.Click += new EventHandler(this.cmdCreateFileLink_Click);
            // 
            // pbCreateLink
            // 
            resources.ApplyResources(this.pbCreateLink, "pbCreateLink");
            this.pbCreateLink.Name = "pbCreateLink";
            this.pbCreateLink.Style = ProgressBarStyle.Marquee;
            this.pbCreateLink.Value = 33;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.lblFileName, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.pbUpload, 1, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // lblFileName
            // 
            resources.ApplyResources(this.lblFileName, "lblFileName");
            this.lblFileName.Name = "lblFileName";
            // 
            // pbUpload
            // 
            resources.ApplyResources(this.pbUpload, "pbUpload");
            this.pbUpload.Name = "pbUpload";
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.cmdCancel_Click);
            // 
            // txtUrl
            // 
            resources.ApplyResources(this.txtUrl, "txtUrl");
            this.txtUrl.Name = "txtUrl";
            this.txtUrl.ReadOnly = true;
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.link, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.txtUrl, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.copyLink, 0, 1);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // link
            // 
            resources.ApplyResources(this.link, "link");
            this.link.Name = "link";
            // 
            // copyLink
            // 
            resources.ApplyResources(this.copyLink, "copyLink");
            this.tableLayoutPanel2.SetColumnSpan(this.copyLink, 2);
            this.copyLink.Name = "copyLink";
            this.copyLink.TabStop = true;
            this.copyLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.cmdCopy_LinkClicked);
            // 
            // bgUpload
            // 
            this.bgUpload.WorkerReportsProgress = true;
            this.bgUpload.WorkerSupportsCancellation = true;
            this.bgUpload.DoWork += new DoWorkEventHandler(this.bgUpload_DoWork);
            this.bgUpload.ProgressChanged += new ProgressChangedEventHandler(this.bgUpload_ProgressChanged);
            this.bgUpload.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bgUpload_RunWorkerCompleted);
            // 
            // bgCreateLink
            // 
            this.bgCreateLink.DoWork += new DoWorkEventHandler(this.bgCreateLink_DoWork);
            this.bgCreateLink.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bgCreateLink_RunWorkerCompleted);
            // 
            // tableLayoutContainer
            // 
            resources.ApplyResources(this.tableLayoutContainer, "tableLayoutContainer");
            this.tableLayoutContainer.Controls.Add(this.tableLayoutPanel1, 0, 0);
            this.tableLayoutContainer.Controls.Add(this.btnCancel, 0, 3);
            this.tableLayoutContainer.Controls.Add(this.flowLayoutPanelMain, 0, 1);
            this.tableLayoutContainer.Controls.Add(this.tableLayoutPanel2, 0, 2);
            this.tableLayoutContainer.Name = "tableLayoutContainer";
            // 
            // tmrRefreshInfo
            // 
            this.tmrRefreshInfo.Interval = 1000;
            this.tmrRefreshInfo.Tick += new EventHandler(this.tmrRefreshInfo_Tick);
            // 
            // frmFileLink
            // 
            this.AcceptButton = this.createFileLink;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = SystemColors.Window;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.tableLayoutContainer);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.Name = "frmFileLink";
            this.TopMost = true;
            this.FormClosing += new FormClosingEventHandler(this.frmFileLink_FormClosing);
            ((ISupportInitialize)this.dtSelect).EndInit();
            this.flowLayoutPanelMain.ResumeLayout(false);
            this.flowLayoutPanelMain.PerformLayout();
            this.expirationPanel.ResumeLayout(false);
            this.expirationPanel.PerformLayout();
            this.PasswordPanel.ResumeLayout(false);
            this.PasswordPanel.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutContainer.ResumeLayout(false);
            this.tableLayoutContainer.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
