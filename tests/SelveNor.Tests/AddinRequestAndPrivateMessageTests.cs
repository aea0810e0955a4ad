using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace SelveNor.Tests
{
    /// <summary>
    /// The add-in's file request and private message buttons, pressed in the host example's compose
    /// window. The administrator lets users change the private-message choice (policy
    /// ApiCanChangePrivateMessage), which shows the private message button.
    /// </summary>
    public class AddinRequestAndPrivateMessageTests : UserProcessTests
    {
        public AddinRequestAndPrivateMessageTests()
            : base(true, "<value name=\"CloseAgentOnQuitOutlook\" type=\"int\">1</value><value name=\"ApiCanChangePrivateMessage\" type=\"int\">1</value>")
        {
        }

        /// <summary>
        /// Waits for the window of the title, presses Return in it and waits for it to go.
        /// </summary>
        private static void AnswerReturn(string title)
        {
            string window = null;
            Assert.True(WaitFor(() => (window = Xdotool("search --onlyvisible --name \"^" + title + "$\"").Split('\n')[0]).Length > 0, 90), "no window " + title);
            Xdotool("key --window " + window + " Return");
            Assert.True(WaitFor(() => !Xdotool("search --onlyvisible --name \"^" + title + "$\"").Contains(window)), "the window " + title + " stayed");
        }

        [Fact]
        public void FileRequestIsMadeForTheOneRecipientAndItsLinkShownToCopyAndTwoRecipientsAreWarned()
        {
            var output = new StringBuilder();
            var host = StartHost(output, "/to:a@y.test", "/subject:Send me", "/body:The report", "click:SelveNor_button_OptionFileRequest", "wait:2");
            // No Word editor and no hooked window here, so the link is shown to copy.
            Assert.True(WaitFor(() => WindowShown("Link"), 90), "the link was not shown");
            Assert.Contains("ribbon SelveNor_button_OptionFileRequest: Request Files", EndOf(host, output));

            var request = server.Records("filerequests").Single();
            Assert.Equal(new object[] { "a@y.test", "Send me", "The report", false, "u@x.test" },
                new[] { "recipient", "subject", "message", "send_email", "owner" }.Select(k => request[k]));

            output = new StringBuilder();
            host = StartHost(output, "/to:a@y.test", "/to:b@y.test", "/subject:S", "click:SelveNor_button_OptionFileRequest");
            AnswerReturn("SelveNor Outlook Plugin");
            EndOf(host, output);
            Assert.Single(server.Records("filerequests"));
        }

        [Fact]
        public void PrivateMessageSendsBodyAndAttachmentsToTheServerAndTheMailOnlyItsNotice()
        {
            var output = new StringBuilder();
            var host = StartHost(output, "/to:a@y.test", "/subject:PM", "/body:Secret", "/attach:" + Path.Combine(home, "f1.txt"),
                "click:SelveNor_button_OptionPrivateMessage", "wait:1");
            AnswerReturn("SelveNor for Outlook"); // Please confirm "Secure Send".
            AnswerReturn("SelveNor for Outlook"); // Please confirm "Send".
            var printed = EndOf(host, output);

            Assert.Contains("ribbon SelveNor_button_OptionPrivateMessage: Secure Send", printed);
            var sent = printed.Substring(printed.IndexOf("sent\n"));
            Assert.StartsWith("sent\nolTo: a@y.test\nSubject: PM\nBody: " + Messages.PleaseDownloadAndCheck + "\n", sent);
            Assert.DoesNotContain("Secret", sent);
            Assert.DoesNotContain("Attachment:", sent);

            var message = server.Messages().Single();
            Assert.Equal(new[] { "a@y.test" }, ((IEnumerable)message["recipients"]).Cast<string>());
            var files = ((IEnumerable)message["attachments"]).Cast<string>()
                .ToDictionary(id => (string)server.Attachment(id)["filename"], id => Encoding.UTF8.GetString(server.AttachmentBytes(id)));
            Assert.Equal("hello world", files["f1.txt"]);
            Assert.Equal("Secret", files["PM.doc"]);
        }
    }
}
