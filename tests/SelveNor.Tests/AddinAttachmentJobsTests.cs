/*
 * Drives the add-in in the host example through the base's RunHost and StartHost, then checks both
 * the printed mail and the server's attachment records. Each test sets policies, starts the host
 * with a composed mail and its steps, answers any dialog, and reads the output. A file that is
 * uploaded shows up as a link in the HTML body, while a file that is kept stays as an Attachment
 * line. The server's stored bytes must equal the local file.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace SelveNor.Tests
{
    /// <summary>
    /// The add-in's jobs on a mail's own attachments, in the host example: "Upload all current
    /// attachments" from the ribbon, and the automatic upload on send under the auto-upload
    /// policies and their recipient rules.
    /// </summary>
    public class AddinAttachmentJobsTests : UserProcessTests
    {
        /// <summary>
        /// Auto-upload on send with thresholds of 100 KB and 1024 KB. At 300000 bytes (about 293
        /// KB), f2.bin is over the first and under the second.
        /// </summary>
        private const string AutoUpload = "<value name=\"AutoUploadWhenSendEmail\" type=\"int\">2</value>"
            + "<value name=\"AutoUploadWhenSendThresholdAutoSendKb\" type=\"int\">100</value>"
            + "<value name=\"AutoUploadWhenSendThresholdDisplayKb\" type=\"int\">1024</value>";

        public AddinAttachmentJobsTests()
            : base(true, "<value name=\"CloseAgentOnQuitOutlook\" type=\"int\">1</value>")
        {
        }

        private void Policies(string values)
        {
            // Repeats the constructor's close-on-quit value, so every policy set given here
            // carries it too.
            SetPolicies("<value name=\"CloseAgentOnQuitOutlook\" type=\"int\">1</value>" + values);
        }

        private string SendWith(string attachment, params string[] steps)
        {
            // Recipient, subject and body are fixed. The given steps run after the one attachment,
            // which is taken from the home folder.
            return RunHost(new[] { "/to:a@y.test", "/subject:S", "/body:B", "/attach:" + Path.Combine(home, attachment) }.Concat(steps).ToArray());
        }

        [Fact]
        public void UploadAllCurrentAttachmentsUploadsTheChosenOnesAndSendsTheirLinks()
        {
            var output = new StringBuilder();
            var host = StartHost(output, "/to:a@y.test", "/subject:S", "/body:B", "/attach:" + Path.Combine(home, "f1.txt"), "/attach:" + Path.Combine(home, "f2.bin"),
                "click:SelveNor_button_OptionAttachAll", "wait:5", "send");
            // Both are checked; the user unchecks the first (f1.txt) and presses OK.
            Answer("Secure Attachments", "windowfocus key space Return");

            var text = EndOf(host, output);

            Assert.Contains("HTMLBody: <html><body><p>B</p><p class=MsoNormal>Message ", text);
            Assert.Contains(": 1 file(s), available until ", text);
            // Single fails if both files were uploaded, so only the file left checked reached the
            // server.
            var record = server.Records("attachments").Single();
            Assert.Contains("<BR>f2.bin (300000 bytes) <a href=\"" + server.BaseUrl + "download/" + record["id"] + "\">", text);
            // The unchecked f1.txt stays a real attachment after the HTML body, just before
            // shutdown.
            Assert.Contains("</p></body></html>\nAttachment: f1.txt\nshutdown", text);
            Assert.Equal(File.ReadAllBytes(Path.Combine(home, "f2.bin")), server.AttachmentBytes((string)record["id"]));
        }

        [Fact]
        public void AttachmentOverTheAutoUploadSizeIsUploadedOnSendAndASmallOneGoesUntouched()
        {
            Policies(AutoUpload);

            // The first send is cancelled while the upload starts; the user sends again.
            var output = SendWith("f2.bin", "send", "wait:5", "send");

            // The cancelled first send is how the started upload shows itself. Only the second
            // send goes out, and its HTML body carries the link.
            Assert.Contains("step send\nsend cancelled\nstep wait:5\nstep send\nsent\nolTo: a@y.test\nSubject: S\nBody: B\nHTMLBody: ", output);
            var record = server.Records("attachments").Single();
            Assert.Contains("<BR>f2.bin (300000 bytes) <a href=\"" + server.BaseUrl + "download/" + record["id"] + "\">", output);
            Assert.Equal(File.ReadAllBytes(Path.Combine(home, "f2.bin")), server.AttachmentBytes((string)record["id"]));

            output = SendWith("f1.txt", "send");

            // The small f1.txt does not cancel the send, and the file stays attached.
            Assert.Contains("step send\nsent\nolTo: a@y.test\nSubject: S\nBody: B\nAttachment: f1.txt\nshutdown", output);
            // Still one record, so the small file made no upload.
            Assert.Single(server.Records("attachments"));
        }

        /// <summary>
        /// A rule "*" stands for every domain: all recipients included means the upload, all
        /// excluded means none.
        /// </summary>
        [Fact]
        public void RecipientRuleStarIncludesOrExcludesEveryDomain()
        {
            // Mode 1 with include "*": a cancelled send means the upload started for the
            // recipient's domain.
            Policies(AutoUpload + "<value name=\"AutoUploadRuleMode\" type=\"int\">1</value><value name=\"AutoUploadRuleIncludeDomains\" type=\"string\">*</value>");
            Assert.Contains("step send\nsend cancelled\n", SendWith("f2.bin", "send"));

            // Mode 2 with exclude "*": the mail is sent at once with f2.bin still attached,
            // despite its size.
            Policies(AutoUpload + "<value name=\"AutoUploadRuleMode\" type=\"int\">2</value><value name=\"AutoUploadRuleExcludeDomains\" type=\"string\">*</value>");
            Assert.Contains("step send\nsent\nolTo: a@y.test\nSubject: S\nBody: B\nAttachment: f2.bin\n", SendWith("f2.bin", "send"));
        }
    }
}
