using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using SelveNor.WCF;

namespace SelveNor
{
    /// <summary>
    /// The attachments and progress panel of one upload session: it hosts the skin that
    /// ProgressControlHandler drives and hands the listed files to the uploader service.
    /// </summary>
    public class ProgressControl : UserControl
    {
        readonly HashSet<Guid> queuedItems = new HashSet<Guid>();
        IProgressWindowHandler progressHandler;
        IUploadStateHandler uploadStateHandler;
        ProgressControlSessionController sessionController;
        bool hideSend;
        bool showSecureSend = true;

        /// <summary>
        /// A DelayedUpload value not yet shown on the skin's AutoStartSend box; UpdateSkin of the
        /// handler applies it and clears it.
        /// </summary>
        internal bool? delayedUpload;

        /// <summary>
        /// Called by Init with the new handler before its skin is created, for example to set
        /// ShowControls.
        /// </summary>
        [Browsable(false)]
        public Action<IProgressWindowHandler> ProgressWindowInitializer { get; set; }

        public ProgressControlSessionController SessionController
        {
            get { return sessionController; }
        }

        public IUploadStateHandler UploadStateHandler
        {
            get { return uploadStateHandler; }
        }

        /// <summary>
        /// Creates the handler, a new session and the skin on this control; later calls do
        /// nothing.
        /// </summary>
        public void Init()
        {
            if (progressHandler != null)
                return;

            var handlers = FormUtils.CreateProgressWindowHandler(this, handler =>
            {
                // The session controller has to exist before the skin, because the handler's
                // UpdateSkin reads it.
                sessionController = new ProgressControlSessionController(SessionInfo.Create(), handler);

                if (ProgressWindowInitializer != null)
                    ProgressWindowInitializer(handler);
            });

            progressHandler = handlers.Key;
            uploadStateHandler = handlers.Value;
        }

        /// <summary>
        /// When true, added files wait for StartUpload instead of being uploaded at once. The
        /// skin's AutoStartSend box shows the choice and is read back once shown.
        /// </summary>
        [DefaultValue(false)]
        public bool DelayedUpload
        {
            get
            {
                if (delayedUpload.HasValue)
                    return delayedUpload.Value;

                var skin = progressHandler == null ? null : progressHandler.Skin;
                return skin != null && skin.AutoStartSend != null && skin.AutoStartSend.Selected;
            }
            set
            {
                delayedUpload = value;
                UpdateSkin();
            }
        }

        [DefaultValue(false)]
        public bool HideSend
        {
            get { return hideSend; }
            set
            {
                hideSend = value;
                UpdateSkin();
            }
        }

        [DefaultValue(true)]
        public bool ShowSecureSend
        {
            get { return showSecureSend; }
            set
            {
                showSecureSend = value;
                UpdateSkin();
            }
        }

        void UpdateSkin()
        {
            if (progressHandler != null)
                progressHandler.UpdateSkin();
        }

        /// <summary>
        /// Hides the whole panel; its host shows it again.
        /// </summary>
        public void HidePanel()
        {
            Visible = false;
        }

        /// <summary>
        /// Hands the listed files that the uploader service does not have yet to it, in this
        /// control's session. Returns false when there was none.
        /// </summary>
        public bool StartUpload()
        {
            var pending = uploadStateHandler.Files.Where(item => !queuedItems.Contains(item.ElementId)).ToArray();
            if (pending.Length == 0)
                return false;

            var files = new List<FileSourceInfo>();
            var resendFiles = new List<ResendFileInfo>();

            foreach (var item in pending)
            {
                if (item.IsResending)
                    resendFiles.Add(new ResendFileInfo { AttachmentId = item.AttachmentId, Alias = item.Alias, FileSize = item.BytesTotal });
                else
                    files.Add(new FileSourceInfo(item.FullFileName, item.ElementId) { Alias = item.Alias });
            }

            var session = sessionController.SessionInfo;
            MigrationUtils.Instance.ActOnUploaderService(s => s.UploadAttachments(session, files.ToArray(), resendFiles.ToArray()));

            // Marked only after the service took them, so a failed call is tried again.
            foreach (var item in pending)
                queuedItems.Add(item.ElementId);

            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && progressHandler != null)
                progressHandler.Dispose();
            base.Dispose(disposing);
        }
    }
}
