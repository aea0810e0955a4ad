using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace SelveNor.Tests
{
    /// <summary>
    /// The tray agent, run as a user runs it.
    /// </summary>
    public class AgentTests : UserProcessTests
    {
        [Fact]
        public void SecondStartHandsTheFilesToTheRunningAgent()
        {
            StartAgent();

            SecondStart(Path.Combine(home, "f1.txt"), Path.Combine(home, "f2.bin"), Path.Combine(home, "missing.txt"));

            Assert.True(WaitFor(() => server.Records("attachments").Count(a => (bool)a["assembled"]) == 2), "the agent did not upload both files");
            var uploaded = server.Records("attachments").ToDictionary(a => (string)a["filename"], a => (string)a["id"]);
            Assert.Equal(new[] { "f1.txt", "f2.bin" }, uploaded.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal(File.ReadAllBytes(Path.Combine(home, "f2.bin")), server.AttachmentBytes(uploaded["f2.bin"]));
            Assert.False(agent.HasExited);
        }

        [Fact]
        public void SecondStartWithoutArgumentsShowsTheQueueWindow()
        {
            StartAgent();
            Assert.False(QueueWindowShown());

            SecondStart();

            Assert.True(WaitFor(QueueWindowShown));
            Assert.False(agent.HasExited);
        }
    }

    /// <summary>
    /// The agent for a user whose settings turn file links off: files handed over go into a message.
    /// </summary>
    public class AgentWithoutFileLinksTests : UserProcessTests
    {
        public AgentWithoutFileLinksTests() : base(fileLinks: false)
        {
        }

        [Fact]
        public void ExitEndsTheRunningAgentWithItsMessageDialogOpen()
        {
            StartAgent();
            // Once the files are up, the agent opens its message dialog for them itself.
            SecondStart(Path.Combine(home, "f1.txt"), Path.Combine(home, "f2.bin"));
            Assert.True(WaitFor(() => WindowShown("New message"), 60), "no message dialog");

            using (var exit = Start("SelveNorWindowsAgent.exe", "/exit"))
            {
                Assert.True(agent.WaitForExit(30000), "the agent is still running");
                // Under Mono the /exit process itself waits out its last call to the ended agent.
                if (!exit.HasExited) exit.Kill();
            }
        }
    }
}
