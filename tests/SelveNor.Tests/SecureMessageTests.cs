/*
 * Drives the agent's send dialog end to end. The constructor signs in to a StubServer, uploads one
 * text file through an UploaderService, and waits until the session is Uploaded. Each test then
 * opens frmEditMessage through RunSendDialog and works on it from the tick callback. The session
 * id ties together the queue's SessionElement, the dialog's SessionInfo and the assertions, all
 * read back through UploadQueueLogic.Instance. Dispose stops the service, then the server, then
 * deletes the temporary folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SelveNor.WCF;
using Xunit;

namespace SelveNor.Tests
{
    /// <summary>
    /// The secure message of a queue row: a session uploaded by the agent's service, the send dialog
    /// opened as the row's send button opens it, filled in and sent to the server stand-in.
    /// </summary>
    public class SecureMessageTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own server process on a free port, with one user whose API
        /// key is KEY1; Start returns only after the process prints its Listening line, so the
        /// constructor can sign in at once.
        /// </summary>
        private readonly StubServer server = new StubServer().AddUser("u@x.test", "pw", "KEY1", null).Start();
        /// <summary>
        /// Named with a fresh Guid so that test instances never write into the same folder; it is
        /// deleted recursively in Dispose.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "selvenor-message-" + Guid.NewGuid().ToString("N"));
        private readonly UploaderService service = new UploaderService();
        // The queue opens the send dialog itself once a session is ready; this session skips that,
        // and the row's command opens it below for the session as the agent makes them.
        private readonly SessionInfo session = new SessionInfo { SessionId = Guid.NewGuid(), ShowDialog = DialogAfterUpload.NoDialog };

        public SecureMessageTests()
        {
            Directory.CreateDirectory(folder);
            AgentScreenTests.SignedInTo(server);
            var path = Path.Combine(folder, "report.txt");
            File.WriteAllText(path, "hello world");
            service.Start();
            service.UploadAttachments(session, new[] { new FileSourceInfo(path) }, null);
            // Polls up to 300 times, 100 ms apart (about 30 seconds); the assertion after it turns
            // a timeout into a failure here instead of letting a test run on a session that never
            // finished uploading.
            for (var i = 0; i < 300 && Session().ElementState != BatchState.Uploaded; i++) Thread.Sleep(100);
            Assert.Equal(BatchState.Uploaded, Session().ElementState);
        }

        public void Dispose()
        {
            service.Dispose();
            server.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Reads the session from the process-wide UploadQueueLogic.Instance on every call, so the
        /// polling loops see its current state.
        /// </summary>
        private static SessionElement Session(Guid id)
        {
            return UploadQueueLogic.Instance.GetSession(id, false);
        }

        private SessionElement Session()
        {
            return Session(session.SessionId);
        }

        /// <summary>
        /// Turns a deserialized JSON array into strings so it can be compared with a string array;
        /// each element goes through Convert.ToString.
        /// </summary>
        private static string[] Strings(object list)
        {
            return ((IEnumerable)list).Cast<object>().Select(Convert.ToString).ToArray();
        }

        /// <summary>
        /// Opens the send dialog as ViewQueue's SendMail command does, on a UI thread of its own;
        /// steps runs on each tick with the open dialog until it returns true.
        /// </summary>
        private void RunSendDialog(Func<frmEditMessage, bool> steps)
        {
            // The first delegate shows the form for a copy of the session set to
            // ShowCheckLinkDialog, with the session's file elements. The second is the tick check:
            // steps runs only once an frmEditMessage is open and visible, so it never works on a
            // dialog that is still being built.
            AgentScreenTests.RunScreen(() => FormUtils.ShowForm(new SessionInfo { SessionId = session.SessionId, ShowDialog = DialogAfterUpload.ShowCheckLinkDialog }, Session().ToArray(), true), () =>
            {
                var dialog = Application.OpenForms.OfType<frmEditMessage>().FirstOrDefault();
                return dialog != null && dialog.Visible && steps(dialog);
            });
        }

        [Fact]
        public void SendQueuesTheMessageAndTheServerHoldsItWithFilesAndOptions()
        {
            var expires = DateTime.Today.AddDays(5);
            RunSendDialog(dialog =>
            {
                AgentScreenTests.Find(dialog, "txtTo").Text = "r1@y.test";
                AgentScreenTests.Find(dialog, "txtCC").Text = "r2@y.test";
                AgentScreenTests.Find(dialog, "txtSubject").Text = "Quarterly report";
                ((ComboBox)AgentScreenTests.Find(dialog, "cmdSelectSecure")).SelectedIndex = 0;
                ((Infragistics.Win.UltraWinSchedule.UltraCalendarCombo)AgentScreenTests.Find(dialog, "dtSelect")).Value = expires;
                AgentScreenTests.Find(dialog, "numDownloads").Text = "3";
                // The click is queued with BeginInvoke rather than run inline, so this callback
                // returns before anything the click opens can block it.
                dialog.BeginInvoke(new Action(((Button)AgentScreenTests.Find(dialog, "cmdSend")).PerformClick));
                return true;
            });

            // Polls the session for Sent for up to about 30 seconds; there is no assertion here,
            // because Single below fails if the server holds no message or more than one.
            for (var i = 0; i < 300 && Session().ElementState != BatchState.Sent; i++) Thread.Sleep(100);
            var message = server.Messages().Single();
            Assert.Equal(new[] { "r1@y.test" }, Strings(message["recipients"]));
            Assert.Equal(new[] { "r2@y.test" }, Strings(message["cc"]));
            Assert.Equal("Quarterly report", message["subject"]);
            // The attachment ids must match the session's files in the same order.
            Assert.Equal(Session().ToArray().Select(f => f.AttachmentId), Strings(message["attachments"]));
            // Combo index 0 must arrive as SpecifiedRecipientsOnly; Convert.ToInt64 accepts
            // whichever numeric type the deserializer produced.
            Assert.Equal((long)SecureOption.SpecifiedRecipientsOnly, Convert.ToInt64(message["authorization"]));
            // Only the date is compared, as yyyy-MM-dd; expires is five days from today, so it is
            // never in the past.
            Assert.Equal(expires.ToString("yyyy-MM-dd"), message["expires_at"]);
            Assert.Equal(3L, Convert.ToInt64(message["expires_after"]));
        }

        [Fact]
        public void SendWithNoRecipientShowsTheErrorAndSendsNothing()
        {
            string error = null;
            var step = 0;
            RunSendDialog(dialog =>
            {
                var box = AgentScreenTests.MessageBoxShown();
                // One state per tick. Step 0 fills only the subject and queues a Send click. Step
                // 1 waits for the message box, reads its text and closes it with OK. Step 2 waits
                // until the box is gone, then closes the dialog and ends the loop.
                switch (step)
                {
                    case 0:
                        AgentScreenTests.Find(dialog, "txtSubject").Text = "No one";
                        dialog.BeginInvoke(new Action(((Button)AgentScreenTests.Find(dialog, "cmdSend")).PerformClick));
                        step++;
                        break;
                    case 1:
                        if (box == null) break;
                        // The text comes by reflection from the non-public msgbox_text field; if
                        // the box's type had no such field, GetField would return null and this
                        // line would throw.
                        error = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                        box.DialogResult = DialogResult.OK;
                        step++;
                        break;
                    case 2:
                        if (box != null) break;
                        dialog.Close();
                        return true;
                }
                return false;
            });

            Assert.Equal(Messages.Error_EnterAtLeastOneEmailAddress, error);
            // A refused send must leave the session without send info, still in Uploaded, and the
            // server without any message.
            Assert.False(Session().HasSendInfo);
            Assert.Equal(BatchState.Uploaded, Session().ElementState);
            Assert.Empty(server.Messages());
        }
    }
}
