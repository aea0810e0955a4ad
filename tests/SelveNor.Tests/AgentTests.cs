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
    /// Runs SelveNorWindowsAgent.exe as a user does: mono processes on the test's X display with a
    /// home folder of their own (settings, and Mono's registry holding the AgentPort policy on a free
    /// port), signed in at the server stand-in the way ZendaRex /save signs in.
    /// </summary>
    public class AgentTests : IDisposable
    {
        private static readonly string Bin = Path.GetDirectoryName(new[] { ".", ".." }
            .Select(d => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, d, "SelveNorWindowsAgent.exe")))
            .First(File.Exists));
        private readonly StubServer server = new StubServer().AddUser("u@x.test", "pw", "KEY1", null).Start();
        private readonly string home = Path.Combine(Path.GetTempPath(), "selvenor-agent-" + Guid.NewGuid().ToString("N"));
        private readonly int port;
        private Process agent;

        public AgentTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var policies = Directory.CreateDirectory(Path.Combine(home, ".mono", "registry", "CurrentUser", "software", "selvenor", "sft"));
            File.WriteAllText(Path.Combine(policies.FullName, "values.xml"), "<values><value name=\"AgentPort\" type=\"int\">" + port + "</value></values>");
            File.WriteAllText(Path.Combine(home, "f1.txt"), "hello world");
            File.WriteAllBytes(Path.Combine(home, "f2.bin"), Enumerable.Range(0, 300000).Select(i => (byte)(i * 13)).ToArray());
            using (var signIn = Start("ZendaRex.exe", "retreive_api_key", "/url:" + server.BaseUrl, "/u:u@x.test", "/p:pw", "/save"))
            {
                Assert.True(signIn.WaitForExit(60000) && signIn.ExitCode == 0);
            }
        }

        public void Dispose()
        {
            if (agent != null && !agent.HasExited) agent.Kill();
            server.Dispose();
            Directory.Delete(home, true);
        }

        private Process Start(string exe, params string[] args)
        {
            var start = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(Bin, exe) }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                WorkingDirectory = home,
            };
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
            start.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(home, ".local", "share");
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(start);
        }

        private void StartAgent()
        {
            agent = Start("SelveNorWindowsAgent.exe");
            Assert.True(WaitFor(() =>
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }), "the agent's service did not open");
        }

        /// <summary>
        /// Runs a second start of the agent to its end, as a user does with the agent running.
        /// </summary>
        private void SecondStart(params string[] args)
        {
            using (var second = Start("SelveNorWindowsAgent.exe", args))
            {
                Assert.True(second.WaitForExit(60000), "the second start did not end");
            }
        }

        private static bool WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 300 && !condition(); i++) Thread.Sleep(100);
            return condition();
        }

        private static bool QueueWindowShown()
        {
            var search = new ProcessStartInfo("xdotool", "search --onlyvisible --name ^SelveNor$") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(search))
            {
                var found = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return found.Length > 0;
            }
        }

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

        [Fact]
        public void ExitEndsTheRunningAgent()
        {
            StartAgent();

            using (var exit = Start("SelveNorWindowsAgent.exe", "/exit"))
            {
                Assert.True(agent.WaitForExit(30000), "the agent is still running");
                // Under Mono the /exit process itself waits out its last call to the ended agent.
                if (!exit.HasExited) exit.Kill();
            }
        }
    }
}
