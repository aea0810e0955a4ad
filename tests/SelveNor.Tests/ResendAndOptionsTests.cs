/*
 * Runs two agent screens in process against a StubServer: the queue window's Resend files, and
 * Configure from the tray menu. The resend test queues two uploads, lets them finish, drops one
 * from the queue, then picks it again in the existing-files form and checks that it comes back as
 * already uploaded, with no new server record. The options test opens Configure while signed in,
 * signs out, and sees that the sign-in dialog follows. It then checks that the API key is cleared
 * both in memory and in the saved settings.
 */
using System;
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
    /// The queue window's "Resend files" and the tray menu's Configure, in this process against the
    /// server stand-in (see <see cref="AgentScreenTests"/>).
    /// </summary>
    public class ResendAndOptionsTests : IDisposable
    {
        private readonly StubServer server = new StubServer().AddUser("u@x.test", "pw", "KEY1", null).Start();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "selvenor-resend-" + Guid.NewGuid().ToString("N"));

        public ResendAndOptionsTests()
        {
            Directory.CreateDirectory(folder);
            AgentScreenTests.SignedInTo(server);
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ResendListsTheEarlierUploadsAndSendsThePickedOneAgainWithoutUploading()
        {
            var service = new UploaderService();
            // Program.UploaderService is non-public and static, so it is set through reflection
            // with a null target; the queue window's Resend files goes through this service.
            typeof(UploaderService).Assembly.GetType("SelveNor.Program")
                .GetProperty("UploaderService", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, service);
            string[] listed = null;

            // The using block disposes the service after the assertions.
            using (service)
            {
                foreach (var name in new[] { "a.txt", "b.txt" })
                {
                    File.WriteAllText(Path.Combine(folder, name), "earlier " + name);
                    // Each file goes in its own session without a dialog. The uploads are queued
                    // before Start and begin once the service runs.
                    service.UploadAttachments(new SessionInfo { SessionId = Guid.NewGuid(), ShowDialog = DialogAfterUpload.NoDialog }, new[] { new FileSourceInfo(Path.Combine(folder, name)) }, null);
                }
                service.Start();
                // Polls for up to about 30 s until both files are in the Uploaded state.
                for (var i = 0; i < 300 && service.Logic.GetPendingItems().Count(b => b.FileItem.State == UploadingState.Uploaded) < 2; i++) Thread.Sleep(100);
                var uploaded = server.Records("attachments").ToDictionary(a => (string)a["filename"], a => (string)a["id"]);
                // a.txt leaves the queue (it stays on the server); b.txt is still queued.
                service.CancelUpload(service.Logic.GetPendingItems().Single(b => b.FileItem.Alias == "a.txt").FileItem.ElementId);

                AgentScreenTests.RunScreen(() =>
                {
                    using (var form = new Form())
                    {
                        form.Controls.Add(new ViewQueue { Dock = DockStyle.Fill });
                        form.ShowDialog();
                    }
                }, () =>
                {
                    // ToList takes a snapshot because forms open and close between ticks.
                    var form = Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(f => f.Controls.OfType<ViewQueue>().Any());
                    if (form == null) return false;
                    // The message dialog that the queue opens once the resent session is ready.
                    var message = Application.OpenForms.OfType<frmEditMessage>().FirstOrDefault();
                    if (message != null)
                    {
                        // The dialog is closed and false keeps the loop going, so the picker
                        // branch and the final count are still reached.
                        message.Close();
                        return false;
                    }
                    var picker = Application.OpenForms.OfType<ShowExistingFilesForm>().FirstOrDefault();
                    // The button is clicked only once: when no picker is open and nothing has been
                    // listed yet.
                    if (picker == null && listed == null)
                        form.BeginInvoke(new Action(((Button)AgentScreenTests.Find(form, "cmdResendFiles")).PerformClick));
                    else if (picker != null)
                    {
                        var rows = picker.Controls.Find("pnlContainer", true).Single().Controls.OfType<ShowExistingFilesElement>().ToArray();
                        // The picker fills its rows after it opens, so an empty panel means
                        // waiting for a later tick.
                        if (rows.Length == 0) return false;
                        listed = rows.Select(r => r.FileInfo.Alias).ToArray();
                        ((Button)AgentScreenTests.Find(rows.Single(r => r.FileInfo.Alias == "a.txt"), "cmdAdd")).PerformClick();
                        ((Button)AgentScreenTests.Find(picker, "btnOk")).PerformClick();
                    }
                    else if (service.Logic.GetPendingItems().Count() == 2)
                    {
                        form.Close();
                        return true;
                    }
                    return false;
                });

                // The earlier uploads less the one still in the queue.
                Assert.Equal(new[] { "a.txt" }, listed);
                var resent = service.Logic.GetPendingItems().Single(b => b.FileItem.IsResending);
                // The resent item reuses a.txt's earlier server id, is Uploaded at once, and its
                // session holds only that id. The server still has two records, so nothing was
                // uploaded again.
                Assert.Equal(uploaded["a.txt"], resent.FileItem.AttachmentId);
                Assert.Equal(UploadingState.Uploaded, resent.FileItem.State);
                Assert.Equal(BatchState.Uploaded, resent.BatchState);
                Assert.Equal(new[] { uploaded["a.txt"] }, service.Logic.GetSession(resent.SessionId, false).AllAttachmentIds);
                Assert.Equal(2, server.Records("attachments").Count());
            }
        }

        [Fact]
        public void ConfigureWhileSignedInShowsOptionsAndSignOutLeadsToTheSignInDialog()
        {
            // Read before the screen runs, so the same provider shows the signed-out state
            // afterwards.
            var provider = MigrationUtils.Instance.SettingsProvider;
            string userShown = null;
            var signInShown = false;
            var ticks = 0;

            AgentScreenTests.RunScreen(() => MigrationUtils.Instance.UiHelper.ShowConfig(provider, false, false, false), () =>
            {
                var signIn = Application.OpenForms.OfType<frmConfig>().FirstOrDefault();
                var options = Application.OpenForms.OfType<frmOptions>().FirstOrDefault();
                if (signIn != null)
                {
                    // Connect asks the server shown (http, as saved) how to sign in: the user box shows.
                    if (!signInShown)
                        signIn.BeginInvoke(new Action(((Button)AgentScreenTests.Find(signIn, "btnConnect")).PerformClick));
                    signInShown = true;
                    // ticks caps the wait at 150 ticks. Reaching the cap closes the dialog anyway,
                    // and the assertion below then fails.
                    if (!AgentScreenTests.Find(signIn, "UserNameBox").Visible && ++ticks < 150) return false;
                    signIn.Close();
                    return true;
                }
                if (options != null && userShown == null)
                {
                    userShown = string.Join(" ", options.Controls.OfType<Label>().Select(l => l.Text));
                    // The Sign out button is found by its text and clicked through BeginInvoke, so
                    // the sign-in dialog it leads to does not block this tick.
                    options.BeginInvoke(new Action(options.Controls.OfType<Button>().Single(b => b.Text == "Sign out").PerformClick));
                }
                return false;
            });

            Assert.Contains("u@x.test", userShown);
            Assert.True(signInShown);
            Assert.True(ticks < 150, "Connect did not show the user box");
            Assert.False(provider.CurrentSettings.HasFullConnectionInfoAndKeys(CheckCredentialsLevel.Complete));
            // A new file provider reads the settings saved on disk, which shows that signing out
            // also cleared the stored API key.
            var saved = new Settings.SettingsProviderFile(new Settings.SettingsProviderWorker()).CurrentSettings;
            Assert.True(string.IsNullOrEmpty(saved.ResolvedApiKey));
        }
    }
}
