using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace SelveNor.Tests
{
    /// <summary>
    /// The Outlook host example run as a user runs it (see <see cref="AddinHostTests"/>), its dialogs
    /// answered with xdotool.
    /// </summary>
    public abstract class AddinDialogTests : UserProcessTests
    {
        protected AddinDialogTests(string policies = "")
            : base(true, "<value name=\"CloseAgentOnQuitOutlook\" type=\"int\">1</value>" + policies)
        {
        }

        /// <summary>
        /// Picks the file of the user's home in the dialog that secure attach opens.
        /// </summary>
        protected void PickFile(string file)
        {
            Answer("Select files", "windowfocus --sync", "type --window %1 \"" + Path.Combine(home, file) + "\"", "key --window %1 Return");
        }

        /// <summary>
        /// Secure attaches the file and runs the steps after it, with the mail given.
        /// </summary>
        protected StringBuilder AttachThen(out Process host, string file, string mail, params string[] steps)
        {
            var output = new StringBuilder();
            host = StartHost(output, mail.Split(' ').Concat(new[] { "click:SelveNor_button_OptionAttach" }).Concat(steps).ToArray());
            PickFile(file);
            return output;
        }
    }

    /// <summary>
    /// Resend, closing a compose window unsent, and the mistakes the send checks for.
    /// </summary>
    public class AddinResendCloseAndMistakesTests : AddinDialogTests
    {
        [Fact]
        public void ResendSendsAnEarlierUploadAsLinkWithoutUploadingItAgain()
        {
            using (var zendaRex = Start("ZendaRex.exe", "send", "/url:" + server.BaseUrl, "/api_key:KEY1", "/to:x@y.test", "/f:f1.txt"))
                Assert.True(zendaRex.WaitForExit(60000) && zendaRex.ExitCode == 0);
            var earlier = (string)server.Records("attachments").Single()["id"];
            var output = new StringBuilder();
            var host = StartHost(output, "/to:b@y.test", "/subject:Again", "click:SelveNor_button_OptionResend", "wait:5", "send");

            // Add on the one row listed, then close the list.
            Answer("Resend Files", "mousemove --window %1 524 77 click 1", "key --window %1 Escape");
            var sent = EndOf(host, output);

            var message = server.Messages().Last();
            Assert.Equal(new[] { earlier }, ((IEnumerable)message["attachments"]).Cast<string>());
            Assert.Single(server.Records("attachments"));
            Assert.Contains("sent\nolTo: b@y.test\n", sent);
            Assert.Contains("Message " + message["id"] + ": 1 file(s)", sent);
            Assert.Contains("f1.txt (11 bytes)", sent);
        }

        [Fact]
        public void ClosingTheMailUnsentTakesItsUploadOffTheServer()
        {
            var output = AttachThen(out var host, "f1.txt", "/to:a@y.test", "wait:10", "close", "wait:3");

            Assert.True(WaitFor(() => server.Records("attachments").Any()), "the file did not go up");
            EndOf(host, output);
            Assert.True(WaitFor(() => !server.Records("attachments").Any()), "the upload is still on the server");
        }

        [Fact]
        public void SendWithNoToRecipientIsRefusedAndTheMailStaysUnsent()
        {
            var output = AttachThen(out var host, "f1.txt", "/cc:c@y.test", "wait:5", "send");

            // "Please enter at least one recipient in the To field."
            Answer("SelveNor for Outlook", "key --window %1 Return");
            var sent = EndOf(host, output);

            Assert.Contains("send cancelled", sent);
            Assert.DoesNotContain("sent\n", sent);
            Assert.Empty(server.Messages());
        }

        [Fact]
        public void UploadFailingWithTheServerStoppedOffersToResolveAndAbortKeepsTheMailUnsent()
        {
            var output = new StringBuilder();
            var host = StartHost(output, "/to:a@y.test", "click:SelveNor_button_OptionAttach", "wait:5", "send");
            Assert.True(WaitFor(() => WindowShown("Select files"), 90));
            server.Dispose();
            PickFile("f2.bin");

            // Cancel in the errors dialog aborts the send.
            Answer("Upload errors", "key --window %1 Escape");
            var sent = EndOf(host, output);

            Assert.Contains("send cancelled", sent);
            Assert.DoesNotContain("sent\n", sent);
        }
    }

    /// <summary>
    /// The download limit a blank count gets under the policy: its default per recipient.
    /// </summary>
    public class AddinDownloadLimitPolicyTests : AddinDialogTests
    {
        public AddinDownloadLimitPolicyTests()
            : base("<value name=\"RequireExpirationDownload\" type=\"int\">1</value><value name=\"UseNumberOfDownloadsWhenBlank\" type=\"int\">2</value>")
        {
        }

        [Fact]
        public void BlankDownloadCountBecomesThePolicyDefaultTimesTheRecipients()
        {
            var output = AttachThen(out var host, "f1.txt", "/to:a@y.test /to:b@y.test", "wait:20", "send");
            // The panel's download box shows the policy's count (its window takes the box's text);
            // the user empties it.
            Answer("2", "mousemove --window %1 20 5 click 1", "key --window %1 End BackSpace");
            EndOf(host, output);

            Assert.Equal(4, server.Messages().Single()["expires_after"]);
        }
    }
}
