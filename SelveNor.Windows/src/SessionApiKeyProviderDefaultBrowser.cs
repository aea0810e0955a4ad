/*
 * Obtains an API key by opening a browser page and waiting on a local HTTP listener for that page
 * to post the key back. SetUri must run first: it chooses the port kept in the static TcpPort,
 * builds BrowserUri with that port and the app's name and version as query parameters, and records
 * the page's origin. OpenExternalWindow then launches BrowserUri. Run blocks until a POST carries
 * a non-empty api_key, which it leaves in ApiKey.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Messages = SelveNor.WinUI.Base.Messages;
using WinUiSettings = SelveNor.WinUI.Base.Settings;
using System.Web;

namespace SelveNor
{
    public class SessionApiKeyProviderDefaultBrowser : ISessionApiKeyProvider, IDisposable
    {
        public string ApiKey { get; private set; }

        private readonly IEnvironmentInformation _environment;
        HttpListener listener = new HttpListener();
        private string _expectedOrigin;

        public void Dispose()
        {
            listener.Close();
        }

        public SessionApiKeyProviderDefaultBrowser(IEnvironmentInformation environment)
        {
            this._environment = environment;
        }

        private static int FreeTcpPort()
        {
            // Binding to port 0 makes the OS assign a free ephemeral loopback port. The socket
            // closes on return, so the port is only known to be free at that moment.
            var l = new IPEndPoint(IPAddress.Loopback, 0);
            using (var s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                s.Bind(l);
                var ipEndPoint = s.LocalEndPoint as IPEndPoint;
                return ipEndPoint.Port;
            }
        }

        private static bool IsPortAvailable(int port)
        {
            if (port == 0) return false;
            // Only active TCP connections are checked, not listening sockets. Port 0 counts as
            // unavailable, so an unset port is always replaced.
            return !IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections().Any(c => c.LocalEndPoint.Port == port);
        }

        public string BrowserUri { get; private set; }

        public static int TcpPort { get; set; }

        public void SetUri(Uri uri)
        {
            // TcpPort is static, so all instances share one port and keep reusing it until it
            // appears among active connections.
            if (TcpPort == 0 || !IsPortAvailable(TcpPort))
            {
                TcpPort = FreeTcpPort();
            }

            this.BrowserUri = uri.ToString() + string.Format(CultureInfo.InvariantCulture, "?agent_port={0:0}&agent_name={1}&agent_version={2}", TcpPort, this._environment.AppName, this._environment.AppVersion);
            // GetLeftPart(Authority) keeps scheme, host and port, so each POST's Origin is
            // compared without path or query.
            this._expectedOrigin = uri.GetLeftPart(UriPartial.Authority);
        }

        public bool OpenExternalWindow()
        {
            var startInfo = new ProcessStartInfo();
            startInfo.FileName = this.BrowserUri;
            startInfo.UseShellExecute = true;
            // UseShellExecute lets the system open the URI with the default browser. Any process
            // handle returned is disposed at once.
            using (Process.Start(startInfo)) { }
            return true;
        }

        public void Run()
        {
            Trace.WriteLine(string.Format("Listening at port {0:0}", TcpPort));
            listener.Prefixes.Clear();
            var localhost = new UriBuilder("http", "localhost", TcpPort);
            listener.Prefixes.Add(localhost.ToString());
            listener.Start();

            // Note: The GetContext method blocks while waiting for a request.
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                // Obtain a response object.
                if (string.Equals(context.Request.HttpMethod, "OPTIONS"))
                {
                    context.Response.Headers.Add("Access-Control-Allow-Origin", "*");
                    context.Response.Headers.Add("Access-Control-Allow-Headers",
                                                 "X-CSRF-Token, X-Requested-With");
                    context.Response.Headers.Add("Allow", "OPTIONS, GET, POST");
                }

                if (string.Equals(context.Request.HttpMethod, "POST", StringComparison.OrdinalIgnoreCase))
                {
                    var origin = context.Request.Headers["Origin"];
                    // A POST from another origin gets 403 and is skipped; a POST with no Origin
                    // header is not checked.
                    if (origin != null && !string.Equals(origin, _expectedOrigin, StringComparison.OrdinalIgnoreCase))
                    {
                        context.Response.StatusCode = 403;
                        context.Response.OutputStream.Close();
                        continue;
                    }

                    // Read the api-key
                    try
                    {
                        using (StreamReader sr = new StreamReader(context.Request.InputStream))
                        {
                            var text = sr.ReadToEnd();
                            // The body is first read as form-encoded pairs. If that gives no
                            // api_key, it is parsed as JSON instead.
                            var p = HttpUtility.ParseQueryString(text);
                            ApiKey = p["api_key"];

                            if (string.IsNullOrEmpty(ApiKey))
                            {
                                ResponseContentParserJson json = new ResponseContentParserJson(text);
                                ApiKey = json.GetData("api_key");
                            }

                            // Leaving the loop here ends Run with ApiKey set; otherwise the
                            // request gets the reply below and listening continues.
                            if (!string.IsNullOrEmpty(ApiKey))
                                break;
                        }
                    }
                    catch
                    {
                        // We want to stay resilient to other posts
                        context.Response.StatusCode = 500;
                    }
                }

                // Construct a response with an OK status
                context.Response.StatusCode = 200;

                context.Response.OutputStream.Close();
            }
        }

        private class CallbackData
        {
            public string api_key { get; set; }
        }
    }
}
