using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace SelveNor.Tests
{
    /// <summary>
    /// Runs the file-transfer server stand-in (bin/SelveNor.StubServer.exe) under mono on a free
    /// port of 127.0.0.1 with a fresh data folder; Dispose stops it and deletes the folder.
    /// </summary>
    public sealed class StubServer : IDisposable
    {
        private readonly List<string> arguments = new List<string>();
        private readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        private Process process;
        private Task[] drains;

        public StubServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            DataDir = Path.Combine(Path.GetTempPath(), "selvenor-stub-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
        }

        public int Port { get; }
        public string DataDir { get; }
        public string BaseUrl => "http://127.0.0.1:" + Port + "/";

        /// <summary>
        /// Adds a user before Start; an empty apiKey lets the server issue one at login. Without
        /// fileLinks, the user's settings turn file links off.
        /// </summary>
        public StubServer AddUser(string email, string password, string apiKey = null, string dropId = null, bool admin = false, bool fileLinks = true)
        {
            arguments.Add(admin ? "--admin" : "--user");
            arguments.Add(string.Join(":", email, password, apiKey ?? "", dropId ?? "") + (fileLinks ? "" : ":nofilelinks"));
            return this;
        }

        public StubServer Start()
        {
            var exe = new[] { "..", "." }
                .Select(d => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, d, "SelveNor.StubServer.exe")))
                .First(File.Exists);
            var startInfo = new ProcessStartInfo("mono", string.Join(" ", new[] { exe, Port.ToString(), DataDir }.Concat(arguments).Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            process = Process.Start(startInfo);
            var firstLine = process.StandardOutput.ReadLineAsync();
            if (!firstLine.Wait(TimeSpan.FromSeconds(30)) || firstLine.Result == null || !firstLine.Result.StartsWith("Listening"))
            {
                Dispose();
                throw new InvalidOperationException("The server stand-in did not start: " + firstLine.Result);
            }
            // Keep draining its log so it never blocks on a full pipe.
            drains = new[] { Task.Run(() => process.StandardOutput.ReadToEnd()), Task.Run(() => process.StandardError.ReadToEnd()) };
            return this;
        }

        /// <summary>
        /// The messages the server keeps (DataDir/messages/*.json), oldest first.
        /// </summary>
        public List<Dictionary<string, object>> Messages()
        {
            return Records("messages").OrderBy(m => (string)m["created_at"]).ToList();
        }

        /// <summary>
        /// The attachment record (DataDir/attachments/ID.json), or null when it is gone.
        /// </summary>
        public Dictionary<string, object> Attachment(string id)
        {
            return Records("attachments").FirstOrDefault(a => (string)a["id"] == id);
        }

        /// <summary>
        /// The bytes the server holds for an attachment.
        /// </summary>
        public byte[] AttachmentBytes(string id)
        {
            return File.ReadAllBytes(Path.Combine(DataDir, (string)Attachment(id)["path"]));
        }

        public IEnumerable<Dictionary<string, object>> Records(string kind)
        {
            var folder = Path.Combine(DataDir, kind);
            if (!Directory.Exists(folder)) return Enumerable.Empty<Dictionary<string, object>>();
            return Directory.GetFiles(folder, "*.json").Select(f => json.Deserialize<Dictionary<string, object>>(File.ReadAllText(f))).ToList();
        }

        public void Dispose()
        {
            if (process != null)
            {
                try
                {
                    if (!process.HasExited) process.Kill();
                    process.WaitForExit(5000);
                    // The drains end before the handles close, so that no read goes to a reused handle.
                    if (drains != null) Task.WaitAll(drains, 5000);
                }
                catch (InvalidOperationException)
                {
                }
                process.Dispose();
                process = null;
            }
            try
            {
                Directory.Delete(DataDir, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
