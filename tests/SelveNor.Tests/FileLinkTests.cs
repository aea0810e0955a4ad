/*
 * Runs frmFileLink in process against a StubServer and checks the link it makes. The constructor
 * signs in to that server, starts an UploaderService and hands it to WcfHelper through a singleton
 * factory, so the form's calls reach this instance; Dispose clears the factory before disposing
 * the service. The test uploads one file, lets the form create a password-protected link, closes
 * the form, answers the question it asks, and then checks the server's record and how the link
 * answers with and without the password.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Infragistics.Win.UltraWinSchedule;
using SelveNor.WCF;
using Xunit;

namespace SelveNor.Tests
{
    /// <summary>
    /// The file link: the agent's service opens the file link form for a file, as the queue window's
    /// button and a second start do; the form makes the link on the server stand-in.
    /// </summary>
    public class FileLinkTests : IDisposable
    {
        private readonly StubServer server = new StubServer().AddUser("u@x.test", "pw", "KEY1", null).Start();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "selvenor-filelink-" + Guid.NewGuid().ToString("N"));
        private readonly UploaderService service = new UploaderService();

        public FileLinkTests()
        {
            Directory.CreateDirectory(folder);
            AgentScreenTests.SignedInTo(server);
            service.Start();
            // The form asks the service as the agent's own forms do: the hosted instance, in process.
            MigrationUtils.Instance.WcfHelper.UploaderFactory = new SingletonUploaderServiceFactory(service);
        }

        public void Dispose()
        {
            MigrationUtils.Instance.WcfHelper.UploaderFactory = null;
            service.Dispose();
            server.Dispose();
            Directory.Delete(folder, true);
        }

        private static HttpStatusCode Status(string url)
        {
            try
            {
                // Success counts as OK. A WebException that carries an HTTP response gives that
                // response's status; any other exception passes through.
                using (var client = new WebClient()) client.DownloadData(url);
                return HttpStatusCode.OK;
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                return ((HttpWebResponse)ex.Response).StatusCode;
            }
        }

        [Fact]
        public void LinkForAnUploadedFileGivesTheFileOnlyWithItsPasswordAndClosingUncopiedAsks()
        {
            var path = Path.Combine(folder, "report.txt");
            File.WriteAllText(path, "hello file link");
            // Three days ahead. It is later compared with the record's expires_at, formatted as
            // yyyy-MM-dd.
            var expires = DateTime.Today.AddDays(3);
            string url = null;
            var asked = false;
            var step = 0;

            // The window is set up only once the file is up, as when the queue window's File Link
            // opens it for an uploaded file: the button must then make the link.
            AgentScreenTests.RunScreen(() =>
            {
                // Makes a session for one file, then polls for up to about 30 s until that file
                // has an AttachmentId. The ?. covers a Files list that is not there yet; Single
                // throws if the session or its file list does not hold exactly one entry.
                var sessionId = service.CreateFileLinkSession(new[] { new FileSourceInfo(path) }, null);
                for (var i = 0; i < 300 && string.IsNullOrEmpty(service.QuerySessionStatus(new[] { sessionId }).Single().Files?.Single().AttachmentId); i++)
                    System.Threading.Thread.Sleep(100);
            }, () =>
            {
                var form = Application.OpenForms.OfType<frmFileLink>().FirstOrDefault();
                var box = AgentScreenTests.MessageBoxShown();
                switch (step)
                {
                    case 0:
                        // Waits until the form is open and its button is enabled before filling in
                        // the expiry, the password and the checkbox.
                        if (form == null || !AgentScreenTests.Find(form, "createFileLink").Enabled) break;
                        ((UltraCalendarCombo)AgentScreenTests.Find(form, "dtSelect")).Value = expires;
                        AgentScreenTests.Find(form, "txtPassword").Text = "s3cret";
                        ((CheckBox)AgentScreenTests.Find(form, "requireAuthentication")).Checked = false;
                        form.BeginInvoke(new Action(((Button)AgentScreenTests.Find(form, "createFileLink")).PerformClick));
                        step++;
                        break;
                    case 1:
                        url = AgentScreenTests.Find(form, "txtUrl").Text;
                        // The URL box stays empty until the link has been created.
                        if (url.Length == 0) break;
                        // The link has not been copied, so this Close brings up a question instead
                        // of closing the form.
                        form.BeginInvoke(new Action(form.Close));
                        step++;
                        break;
                    case 2:
                        if (box == null) break;
                        // The form is still alive while the message box shows, which proves the
                        // close was held back.
                        asked = !form.IsDisposed;
                        box.DialogResult = DialogResult.OK;
                        step++;
                        break;
                    case 3:
                        // Ends once the form is gone after the question was answered.
                        return form == null;
                }
                return false;
            });

            Assert.True(asked);
            var link = server.Records("filelinks").Single();
            Assert.Equal(server.BaseUrl + "filelinks/" + link["id"], url);
            Assert.Equal(expires.ToString("yyyy-MM-dd"), link["expires_at"]);
            Assert.Equal(true, link["download_receipt"]);
            // Without the password, the link answers 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Status(url));
            using (var client = new WebClient())
            {
                // With the password in the query, the link returns the file's content.
                Assert.Equal("hello file link", client.DownloadString(url + "?password=s3cret"));
            }
        }
    }
}
