using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SelveNor.WCF;
using SelveNor.WinUI.Skins;
using SelveNor.WinUI.Skins.Controls;

namespace SelveNor
{
    /// <summary>
    /// The progress panel beside one Outlook item, in a task pane or an external window: it
    /// hosts SelveNor.WinUI's ProgressControl (the item's files and their upload) and raises the secure
    /// commands of the panel's buttons. The upload state is read from the uploader service every
    /// second while files are still uploading.
    /// </summary>
    public class ADXOlControl : UserControl, IProgressWindowInspector, IFormPresenter, IUploaderSessionWorker
    {
        private readonly IContainer components = new Container();
        private readonly Timer tmrRefreshProgress;
        private ProgressControl progressControl;
        private PanelVisibilityStates panelVisibility;
        private object connectedItem;

        public ADXOlControl()
        {
            tmrRefreshProgress = new Timer(components);
            tmrRefreshProgress.Interval = 1000;
            tmrRefreshProgress.Tick += tmrRefreshProgress_Tick;
        }

        public event EventHandler<ProgressWindowFilesEventArgs> SecureAttachCommand;
        public event EventHandler<ProgressWindowFilesEventArgs> SecureAttachFolderCommand;
        public event EventHandler<ProgressWindowEventArgs> SecureResendCommand;
        public event EventHandler ConfigurationCommand;
        public event EventHandler<ProgressWindowEventArgs> ShowAttachmentsPaneCommand;
        public event EventHandler<ProgressWindowEventArgs> SavePreferencesCommand;
        public event EventHandler<ProgressWindowEventArgs> SecureSendCommand;

        /// <summary>
        /// Where the panel is shown: the task pane instance or the external window.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IAdxControlHost ControlHost { get; set; }

        public bool HasInitialized
        {
            get { return progressControl != null; }
        }

        /// <summary>
        /// Creates the progress control, its upload session and skin; later calls do nothing.
        /// showControls shows the command buttons on the panel. The panel's own Send button stays
        /// hidden: Outlook sends the message.
        /// </summary>
        public void InitControl(bool showControls)
        {
            if (progressControl != null)
                return;

            var control = new ProgressControl();
            control.Dock = DockStyle.Fill;
            control.HideSend = true;
            control.ProgressWindowInitializer = handler => handler.ShowControls = showControls;
            Controls.Add(control);
            control.Init();
            progressControl = control;

            var skin = ProgressHandler == null ? null : ProgressHandler.Skin;
            if (skin != null)
            {
                OnAction(skin.SecureAttachBox, () => RaiseFilesCommand(SecureAttachCommand, AttachFilesMode.AttachFile));
                OnAction(skin.SecureAttachFolderBox, () => RaiseFilesCommand(SecureAttachFolderCommand, AttachFilesMode.AttachFolder));
                OnAction(skin.ResendFilesBox, () => RaiseCommand(SecureResendCommand));
                OnAction(skin.SecureSendBox, () => RaiseCommand(SecureSendCommand));
                OnAction(skin.OptionsBox, () =>
                {
                    var handler = ConfigurationCommand;
                    if (handler != null)
                        handler(this, EventArgs.Empty);
                });
                OnAction(skin.ClosePanel, () => PanelVisibility = PanelVisibilityStates.None);
            }

            tmrRefreshProgress.Start();
        }

        /// <summary>
        /// None hides the panel and its host; any other state shows them. Reads None once the
        /// progress control hid itself after its last file was removed.
        /// </summary>
        public PanelVisibilityStates PanelVisibility
        {
            get
            {
                if (progressControl != null && Visible && !progressControl.Visible)
                    return PanelVisibilityStates.None;
                return panelVisibility;
            }
            set
            {
                panelVisibility = value;
                var visible = value != PanelVisibilityStates.None;
                if (progressControl != null)
                    progressControl.Visible = visible;
                if (ControlHost != null)
                    ControlHost.SetVisible(visible);
            }
        }

        public IntPtr WindowHandle
        {
            get { return Handle; }
        }

        public IProgressWindowHandler ProgressHandler
        {
            get { return progressControl == null ? null : progressControl.SessionController.SkinHandler; }
        }

        public IUploadStateHandler UploadStateHandler
        {
            get { return progressControl == null ? null : progressControl.UploadStateHandler; }
        }

        public IUploaderSessionWorker SessionWorker
        {
            get { return this; }
        }

        /// <summary>
        /// Places the form over the centre of this panel.
        /// </summary>
        public void SetCenterManualPosition(Form processForm)
        {
            var bounds = RectangleToScreen(ClientRectangle);
            processForm.StartPosition = FormStartPosition.Manual;
            processForm.Location = new Point(
                bounds.Left + (bounds.Width - processForm.Width) / 2,
                bounds.Top + (bounds.Height - processForm.Height) / 2);
        }

        /// <summary>
        /// Keeps the item for as long as the panel stands for it; an item held before is
        /// released.
        /// </summary>
        public bool Connect(object item)
        {
            if (IsDisposed || item == null)
                return false;

            Release(connectedItem);
            connectedItem = item;
            return true;
        }

        /// <summary>
        /// Releases the item, takes the panel out of the add-in module's registrations (and so
        /// off the processor's presenters) and detaches it from its host, which is disposed.
        /// </summary>
        public void ReleaseControl()
        {
            Release(connectedItem);
            connectedItem = null;

            var host = ControlHost;
            if (host != null)
            {
                var module = host.AddinModule as AddinModule;
                if (module != null)
                    module.Unregister(this);

                ControlHost = null;
                var disposable = host as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }
        }

        /// <summary>
        /// The upload options chosen on the panel: expiry date, download count, access and
        /// whether the message goes as a private message.
        /// </summary>
        public UploadOptions UploadOptions
        {
            get
            {
                var handler = ProgressHandler;
                var skin = handler.Skin;
                var settings = handler.Settings;
                return new UploadOptions
                {
                    ExpiresAt = skin.ExpirationDate != null ? skin.ExpirationDate.SelectedDate : DateTime.Today.AddDays(settings.DefaultDaysExpiration),
                    ExpiresAfterDownloads = skin.ExpirationCount != null ? skin.ExpirationCount.Value.GetValueOrDefault() : 0,
                    SecureOptions = handler.SelectedSecureOption ?? settings.GetDefaultSecureOption(),
                    PrivateMessage = skin.PrivateMessageBox != null && skin.PrivateMessageBox.Selected
                };
            }
        }

        /// <summary>
        /// True while the panel is shown with its private message box, which the skin shows when
        /// the private message mode leaves the choice to the user.
        /// </summary>
        public bool PrivateMessageBoxVisible
        {
            get
            {
                var handler = ProgressHandler;
                return handler != null && Visible && handler.Skin.PrivateMessageBox != null
                    && handler.Settings.PrivateMessageModeResolved == PrivateMessageMode.Choice;
            }
        }

        public void OnSettingsUpdate(SharedSettings settings)
        {
            var handler = ProgressHandler;
            if (handler != null)
            {
                handler.Settings = settings;
                handler.UpdateSkin();
            }
        }

        SessionInfo IUploaderSessionWorker.GetSessionInfo()
        {
            return progressControl.SessionController.SessionInfo;
        }

        void IUploaderSessionWorker.CancelUpload()
        {
            UploadStateHandler.CancelUpload();
        }

        bool IUploaderSessionWorker.StartUpload()
        {
            return progressControl.StartUpload();
        }

        bool IUploaderSessionWorker.IsUploading
        {
            get { return UploadStateHandler.Files.Any(IsPending); }
        }

        /// <summary>
        /// Copies the state the uploader service reports for this session's files onto the
        /// listed files and the progress bars, and repaints the list.
        /// </summary>
        private void tmrRefreshProgress_Tick(object sender, EventArgs e)
        {
            var files = UploadStateHandler.Files.ToArray();
            if (!files.Any(IsPending))
                return;

            UploadStatusSession status;
            try
            {
                var sessionId = progressControl.SessionController.SessionId;
                status = MigrationUtils.Instance.ActOnUploaderService(s => s.QuerySessionStatus(new Guid[] { sessionId })).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Utils.Trace(ex);
                return;
            }

            if (status.Files == null)
                return;

            foreach (var item in files)
            {
                var file = status.Files.FirstOrDefault(f => f.ElementId == item.ElementId);
                if (file == null)
                    continue;

                item.State = file.State;
                item.ErrorMessage = file.Error;
                if (!string.IsNullOrEmpty(file.AttachmentId))
                    item.AttachmentId = file.AttachmentId;
                item.UploadStatus = file;
            }

            var skin = ProgressHandler.Skin;
            if (skin.ProgressTotal != null)
                skin.ProgressTotal.SetProgress(Percent(status.Files.Sum(f => f.BytesUploaded), status.Files.Sum(f => f.BytesTotal)), null);
            if (skin.ProgressCurrent != null)
            {
                var current = status.Files.FirstOrDefault(f => f.State == UploadingState.InProgress);
                skin.ProgressCurrent.SetProgress(current == null ? 0 : Percent(current.BytesUploaded, current.BytesTotal), null);
            }

            InvalidateAll(progressControl);
        }

        /// <summary>
        /// Repaints the control and all inside it. Invalidate(true) reaches every level on
        /// Windows but only the direct children under Mono, so each level is invalidated.
        /// </summary>
        private static void InvalidateAll(Control control)
        {
            control.Invalidate(true);
            foreach (Control child in control.Controls)
                InvalidateAll(child);
        }

        /// <summary>
        /// A file the service has not finished with: not uploaded, failed or cancelled yet.
        /// </summary>
        private static bool IsPending(FileItem item)
        {
            return !item.IsResending && !item.IsError
                && item.State != UploadingState.Uploaded && item.State != UploadingState.Canceled;
        }

        private static int Percent(long part, long total)
        {
            return total <= 0 ? 0 : (int)Math.Min(100, part * 100 / total);
        }

        /// <summary>
        /// Runs action on each click of the control, if the skin has it; errors are shown.
        /// </summary>
        private static void OnAction(ISkinAction control, Action action)
        {
            if (control != null)
            {
                control.Action += (sender, e) =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        FormUtils.ShowEx(ex);
                    }
                };
            }
        }

        private void RaiseFilesCommand(EventHandler<ProgressWindowFilesEventArgs> handler, AttachFilesMode mode)
        {
            if (handler != null)
                handler(this, new ProgressWindowFilesEventArgs(null, this, null, mode));
        }

        private void RaiseCommand(EventHandler<ProgressWindowEventArgs> handler)
        {
            if (handler != null)
                handler(this, new ProgressWindowEventArgs(this));
        }

        private static void Release(object comObject)
        {
            if (comObject != null && Marshal.IsComObject(comObject))
                Marshal.ReleaseComObject(comObject);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                components.Dispose();
            base.Dispose(disposing);
        }
    }
}
