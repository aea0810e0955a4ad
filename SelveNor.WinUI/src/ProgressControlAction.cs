using System;
using System.Linq;
using System.Windows.Forms;
using SelveNor.WCF;

namespace SelveNor
{
    /// <summary>
    /// Queues the message of a progress window's session with the uploader service and waits,
    /// behind a wait dialog, until the service has uploaded the files and sent it.
    /// </summary>
    public class ProgressControlAction : IProgressWindowAction
    {
        public IProgressWindow Window { get; set; }
        public IWin32Window ComposeWindow { get; set; }

        /// <summary>
        /// The footnote the server returned for the sent message.
        /// </summary>
        public FootnoteInfo Footnote { get; private set; }

        /// <summary>
        /// Throws RemoteStorageUploadException when the service reports the batch failed; the
        /// files' errors are copied to the window's items first, so they can be shown.
        /// </summary>
        public UploadMode WaitForUploadComplete(RecipientsInfo recipients, string subject, string htmlBody, UploadOptions presenter)
        {
            // Without files there is nothing to upload, unless the body goes as a private message.
            if (Window == null || (!presenter.PrivateMessage && !Window.UploadStateHandler.Files.Any()))
                return UploadMode.UploadNotRequired;

            var worker = Window.SessionWorker;
            var sessionId = worker.GetSessionInfo().SessionId;

            // Files held back by a delayed upload are handed to the service now.
            worker.StartUpload();

            var message = new SendMessageInfo { Recipients = recipients, Subject = subject, HtmlBody = htmlBody };
            MigrationUtils.Instance.ActOnUploaderService(s => s.SendMessage(sessionId, message, presenter, true));

            var status = default(UploadStatusSession);
            using (var wait = FormUtils.CreateWaitDialog())
            {
                wait.SetCompleted(() =>
                {
                    status = MigrationUtils.Instance.ActOnUploaderService(s => s.QuerySessionStatus(new Guid[] { sessionId })).FirstOrDefault();
                    return status.Status == UploadStatusSessionStatus.BatchSent || status.Status == UploadStatusSessionStatus.BatchError;
                });

                if (!wait.ShowDialog(ComposeWindow ?? FormUtils.WindowFromHandle(Window)))
                {
                    // The user confirmed cancelling the upload, so the queued message goes too.
                    MigrationUtils.Instance.ActOnUploaderService(s => s.CancelSessions(new Guid[] { sessionId }));
                    return UploadMode.Canceled;
                }
            }

            if (status.Status == UploadStatusSessionStatus.BatchError)
            {
                if (status.Files != null)
                {
                    foreach (var item in Window.UploadStateHandler.Files)
                    {
                        var file = status.Files.FirstOrDefault(f => f.ElementId == item.ElementId);
                        if (file != null && !string.IsNullOrEmpty(file.Error))
                            item.ErrorMessage = file.Error;
                    }
                }
                throw new RemoteStorageUploadException(status.BatchError);
            }

            Footnote = status.Footnote.GetValueOrDefault();
            return UploadMode.Ready;
        }
    }
}
