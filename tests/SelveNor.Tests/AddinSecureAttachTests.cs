using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace SelveNor.Tests
{
    /// <summary>
    /// Secure attach from the compose ribbon in the Outlook host example: the files go up through the
    /// agent and, on send, their links go into the mail's body.
    /// </summary>
    public class AddinSecureAttachTests : UserProcessTests
    {
        /// <summary>
        /// Presses the ribbon button, answers the dialog it opens, and sends the mail once the files
        /// had time to go up.
        /// </summary>
        private string AttachAndSend(string buttonId, string window, params string[] answer)
        {
            var output = new StringBuilder();
            var host = StartHost(output, "/to:a@y.test", "/subject:Files", "/html:<html><body><p>Hi</p></body></html>", "click:" + buttonId, "wait:15", "send");
            Answer(window, answer);
            return EndOf(host, output);
        }

        private void AssertSentWithLinksTo(string output, string folder, params string[] files)
        {
            var sent = output.Substring(output.IndexOf("sent\n"));
            var uploaded = server.Records("attachments").ToDictionary(a => (string)a["filename"], a => (string)a["id"]);
            Assert.Equal(files.OrderBy(f => f), uploaded.Keys.OrderBy(f => f));
            foreach (var file in files)
            {
                Assert.Contains("<a href=\"" + server.BaseUrl + "download/" + uploaded[file] + "\">", sent);
                Assert.Equal(File.ReadAllBytes(Path.Combine(folder, file)), server.AttachmentBytes(uploaded[file]));
            }
            Assert.DoesNotContain("Attachment:", sent);
        }

        [Fact]
        public void SecureAttachedFilesAreUploadedAndSentAsLinks()
        {
            var output = AttachAndSend("SelveNor_button_OptionAttach", "Select files", "windowfocus --sync",
                "type \"\\\"" + Path.Combine(home, "f1.txt") + "\\\" \\\"" + Path.Combine(home, "f2.bin") + "\\\"\"", "key Return");

            AssertSentWithLinksTo(output, home, "f1.txt", "f2.bin");
            // The panel's defaults: the settings' days of expiry (message_default_expiration).
            Assert.Equal(System.DateTime.Today.AddDays(14).ToString("yyyy-MM-dd"), server.Messages().Single()["expires_at"]);
        }

        [Fact]
        public void SecureAttachedFolderFilesAreUploadedAndSentAsLinks()
        {
            var folder = Directory.CreateDirectory(Path.Combine(home, "dir")).FullName;
            File.WriteAllText(Path.Combine(folder, "one.txt"), "one");
            File.WriteAllText(Path.Combine(folder, "two.txt"), "two");
            SetPolicies("<value name=\"DefaultBrowseFilesFolder\" type=\"string\">" + folder + "</value>");

            var output = AttachAndSend("SelveNor_button_OptionAttachFolder", "OK", "mousemove --window %1 10 10 click 1");

            AssertSentWithLinksTo(output, folder, "one.txt", "two.txt");
        }
    }
}
