using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using SelveNor.Collections;
using Xunit;

namespace SelveNor.Tests
{
    /// <summary>
    /// The Outlook add-in (SelveNor.OutlookAddin) in its host example (bin/OutlookHostExample.exe), run as a user runs
    /// Outlook: the example creates AddinModule, raises its start events, opens a compose window on
    /// the mail given on its command line, runs the steps and shuts the add-in down.
    /// </summary>
    public class AddinHostTests : UserProcessTests
    {
        public AddinHostTests()
            : base(true, "<value name=\"CloseAgentOnQuitOutlook\" type=\"int\">1</value>")
        {
        }

        [Fact]
        public void AddinStartsTheAgentBesideItAndItsRibbonAnswersWithItsCaptions()
        {
            Assert.False(AgentListening());

            var output = RunHost("wait:1");

            Assert.Contains("ribbon SelveNor_button_OptionAttach: Secure Attach", output);
            Assert.Contains("ribbon SelveNor_button_OptionAttachFolder: Attach Folder", output);
            Assert.Contains("ribbon SelveNor_button_OptionResend: Resend Files", output);
            Assert.Contains("shutdown", output);
            // With no agent running, the first window activation started it from beside the add-in.
            Assert.True(WaitFor(AgentListening), "the add-in did not start the agent");
        }

        [Fact]
        public void SetupOpensTheOptionsOfASignedInUserAndShutdownEndsTheAgentUnderItsPolicy()
        {
            StartAgent();
            var output = new StringBuilder();
            var host = StartHost(output, "wait:3", "click:SelveNor_button_OptionSetup2", "wait:30");

            Assert.True(WaitFor(() => WindowShown("Options"), 90), "the options dialog did not open");
            EndOf(host, output);

            // The agent ends with its Options dialog open.
            Assert.True(agent.WaitForExit(30000), "the agent is still running");
        }

        [Fact]
        public void MailSentWithNoAddinActionGoesOutUntouched()
        {
            var output = RunHost("/to:a@y.test", "/subject:Hi", "/body:Hello there", "/attach:" + Path.Combine(home, "f1.txt"), "send");

            Assert.Contains("sent\nolTo: a@y.test\nSubject: Hi\nBody: Hello there\nAttachment: f1.txt\n", output);
            Assert.Empty(server.Records("attachments"));
        }
    }

    /// <summary>
    /// A user who has not signed in yet.
    /// </summary>
    public class AddinSetupWithoutSignInTests : UserProcessTests
    {
        public AddinSetupWithoutSignInTests()
            : base(false, "<value name=\"CloseAgentOnQuitOutlook\" type=\"int\">1</value>")
        {
        }

        [Fact]
        public void SetupOpensTheSignInDialogWhileTheSettingsAreIncomplete()
        {
            using (var host = Start("OutlookHostExample.exe", "click:SelveNor_button_OptionSetup2", "wait:60"))
            {
                Assert.True(WaitFor(() => WindowShown("Sign in to SelveNor"), 90), "the sign-in dialog did not open");
                host.Kill();
            }
        }
    }

    /// <summary>
    /// The rules the add-in's start rests on.
    /// </summary>
    public class AddinRulesTests
    {
        private static string RibbonAction(string controlId)
        {
            var getRibbonAction = typeof(AddinModule).GetMethod("GetRibbonAction", BindingFlags.NonPublic | BindingFlags.Static);
            var action = getRibbonAction.Invoke(null, new object[] { controlId });
            return Convert.ToInt32(action) == 0 ? "Unknown" : action.ToString();
        }

        [Fact]
        public void RibbonControlIdsMapToTheirActions()
        {
            Assert.Equal("AttachFile", RibbonAction("SelveNor_button_OptionAttach"));
            Assert.Equal("AttachFolder", RibbonAction("SelveNor_button_appt_OptionAttachFolder"));
            Assert.Equal("AttachAll", RibbonAction("SelveNor_button_inline_OptionAttachAll"));
            Assert.Equal("ShowSetup", RibbonAction("SelveNor_meeting_OptionSetup"));
            // The last known part wins; ids of other add-ins and unknown parts map to nothing.
            Assert.Equal("Resend", RibbonAction("SelveNor_OptionAttach_OptionResend"));
            Assert.Equal("Unknown", RibbonAction("Other_button_OptionAttach"));
            Assert.Equal("Unknown", RibbonAction("SelveNor_button_Split"));
        }

        [Fact]
        public void ItemIdsFindTheWindowOfTheSameItemBeforeAndAfterItIsSaved()
        {
            var windows = new ItemIdCollection<string>();
            var unsaved = new ItemId("stamp1", null);
            var saved = new ItemId("stamp1", "entry1");

            Assert.True(new ItemId(null, null).IsEmpty);
            Assert.False(windows.Register(new ItemId(null, null), "none"));
            Assert.True(windows.Register(unsaved, "window1"));
            Assert.False(windows.Register(saved, "window1"));
            Assert.Equal("window1", windows.Pick(saved));
            Assert.Null(windows.Pick(new ItemId("stamp2", "entry1x")));
            // An item known by its entry id alone is the same item.
            Assert.True(new ItemId(null, "entry1").CanOriginateFrom(saved));

            var removed = new List<string>();
            windows.Remove(saved, removed.Add);
            Assert.Equal(new[] { "window1" }, removed);
            Assert.Null(windows.Pick(unsaved));
        }
    }
}
