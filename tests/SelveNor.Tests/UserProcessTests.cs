using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace SelveNor.Tests
{
    /// <summary>
    /// Runs the programs of bin/ as a user does: mono processes on the test's X display with a home
    /// folder of their own (settings, and Mono's registry holding the AgentPort policy on a free
    /// port), signed in at the server stand-in the way ZendaRex /save signs in.
    /// </summary>
    public abstract class UserProcessTests : IDisposable
    {
        protected static readonly string Bin = Path.GetDirectoryName(new[] { ".", ".." }
            .Select(d => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, d, "SelveNorWindowsAgent.exe")))
            .First(File.Exists));
        protected readonly StubServer server;
        protected readonly string home = Path.Combine(Path.GetTempPath(), "selvenor-agent-" + Guid.NewGuid().ToString("N"));
        protected readonly int port;
        protected Process agent;
        private readonly System.Collections.Generic.List<Process> hosts = new System.Collections.Generic.List<Process>();

        protected UserProcessTests(bool signIn = true, string policies = "", bool fileLinks = true)
        {
            server = new StubServer().AddUser("u@x.test", "pw", "KEY1", null, fileLinks: fileLinks).Start();
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            SetPolicies(policies);
            File.WriteAllText(Path.Combine(home, "f1.txt"), "hello world");
            File.WriteAllBytes(Path.Combine(home, "f2.bin"), Enumerable.Range(0, 300000).Select(i => (byte)(i * 13)).ToArray());
            if (!signIn) return;
            using (var zendaRex = Start("ZendaRex.exe", "retreive_api_key", "/url:" + server.BaseUrl, "/u:u@x.test", "/p:pw", "/save"))
            {
                Assert.True(zendaRex.WaitForExit(60000) && zendaRex.ExitCode == 0);
            }
        }

        /// <summary>
        /// The user's policies (Mono's registry), beside the AgentPort policy.
        /// </summary>
        protected void SetPolicies(string policies)
        {
            var registry = Directory.CreateDirectory(Path.Combine(home, ".mono", "registry", "CurrentUser", "software", "selvenor", "sft"));
            File.WriteAllText(Path.Combine(registry.FullName, "values.xml"), "<values><value name=\"AgentPort\" type=\"int\">" + port + "</value>" + policies + "</values>");
        }

        public void Dispose()
        {
            if (agent != null && !agent.HasExited) agent.Kill();
            // An agent that a program under test started itself is ended as a user ends it.
            if (AgentListening())
            {
                using (var exit = Start("SelveNorWindowsAgent.exe", "/exit"))
                {
                    WaitFor(() => !AgentListening());
                    if (!exit.HasExited) exit.Kill();
                }
            }
            // Whatever is left of this user's processes (an agent held by an open dialog) goes.
            foreach (var proc in Directory.GetDirectories("/proc").Where(d => Path.GetFileName(d).All(char.IsDigit)))
            {
                try
                {
                    if (File.ReadAllText(Path.Combine(proc, "environ")).Contains("HOME=" + home + "\0"))
                    {
                        using (var process = Process.GetProcessById(int.Parse(Path.GetFileName(proc)))) process.Kill();
                    }
                }
                catch (Exception e) when (e is IOException || e is ArgumentException || e is InvalidOperationException || e is UnauthorizedAccessException)
                {
                }
            }
            // A host's output ends with the agent it started: only then is it disposed, as the reader
            // of a disposed host would go on reading whatever file takes the handle's number.
            foreach (var host in hosts)
            {
                host.WaitForExit();
                host.Dispose();
            }
            server.Dispose();
            Directory.Delete(home, true);
        }

        protected bool AgentListening()
        {
            try
            {
                using (new TcpClient("127.0.0.1", port)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        protected Process Start(string exe, params string[] args)
        {
            return Process.Start(StartInfo(exe, args));
        }

        protected ProcessStartInfo StartInfo(string exe, params string[] args)
        {
            var start = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(Bin, exe) }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                WorkingDirectory = home,
            };
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables["TMPDIR"] = home;
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
            start.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(home, ".local", "share");
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            return start;
        }

        /// <summary>
        /// Starts the Outlook host example; output collects what it prints.
        /// </summary>
        protected Process StartHost(StringBuilder output, params string[] args)
        {
            var start = StartInfo("OutlookHostExample.exe", args);
            start.RedirectStandardOutput = true;
            var host = new Process { StartInfo = start };
            host.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            host.Start();
            host.BeginOutputReadLine();
            return host;
        }

        /// <summary>
        /// Waits for the host example to end and returns what it printed.
        /// </summary>
        protected string EndOf(Process host, StringBuilder output)
        {
            hosts.Add(host);
            Assert.True(host.WaitForExit(120000), "the host example did not end");
            Assert.Equal(0, host.ExitCode);
            // An agent the add-in started keeps the output open, so the lines are taken as they are.
            Thread.Sleep(500);
            lock (output) return output.ToString().Replace("\r", "");
        }

        protected string RunHost(params string[] args)
        {
            var output = new StringBuilder();
            return EndOf(StartHost(output, args), output);
        }

        protected void StartAgent()
        {
            agent = Start("SelveNorWindowsAgent.exe");
            Assert.True(WaitFor(AgentListening), "the agent's service did not open");
        }

        /// <summary>
        /// Runs a second start of the agent to its end, as a user does with the agent running.
        /// </summary>
        protected void SecondStart(params string[] args)
        {
            using (var second = Start("SelveNorWindowsAgent.exe", args))
            {
                Assert.True(second.WaitForExit(60000), "the second start did not end");
            }
        }

        protected static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            for (var i = 0; i < seconds * 10 && !condition(); i++) Thread.Sleep(100);
            return condition();
        }

        protected static bool QueueWindowShown()
        {
            return WindowShown("SelveNor");
        }

        /// <summary>
        /// Runs xdotool with these arguments; returns what it printed.
        /// </summary>
        protected static string Xdotool(string arguments)
        {
            using (var xdotool = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                var output = xdotool.StandardOutput.ReadToEnd().Trim();
                xdotool.WaitForExit();
                return output;
            }
        }

        protected static bool WindowShown(string title)
        {
            return Xdotool("search --onlyvisible --name \"^" + title + "$\"").Length > 0;
        }

        /// <summary>
        /// Runs xdotool on the window the title names, once its controls take input: one run for
        /// each of the actions. With no window manager, keys reach a dialog reliably only once
        /// windowfocus has given it the input focus (the pointer may rest on another window).
        /// </summary>
        protected static void Answer(string title, params string[] actions)
        {
            Assert.True(WaitFor(() => WindowShown(title), 90), "no window " + title);
            Thread.Sleep(2000);
            foreach (var action in actions)
            {
                Xdotool("search --onlyvisible --name \"^" + title + "$\" " + action);
            }
        }
    }
}
