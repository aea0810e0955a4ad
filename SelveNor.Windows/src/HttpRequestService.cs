/*
 * Wraps an HttpWebRequest assigned through WebRequest, tuning it from policy settings read through
 * SharedSettings, then writing the body and reading the response. Both WebRequest and
 * SharedSettings must be set before PrepareRequest. PrepareRequest applies the common settings
 * first, then adds upload settings or an authentication timeout. The body is written with
 * WithRequestWriter or WithRequestStream. The response is then read with GetResponseContent or
 * WithResponseStream, which dispose it afterwards. A failure raised as a WebException can be
 * passed to GetErrorResponse to recover any server reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using SelveNor.FTA;

namespace SelveNor
{
    class HttpRequestService : IHttpRequestService
    {
        private HttpWebRequest webRequest;

        public HttpWebRequest WebRequest
        {
            get { return webRequest; }
            set { webRequest = value; }
        }

        /// <summary>
        /// Returns null when the policy is not set, so each caller picks its own default with ??
        /// right at the call.
        /// </summary>
        bool? GetBoolPolicySetting(string name)
        {
            return SettingsHelper.GetBoolPolicySetting(SharedSettings, name);
        }

        /// <summary>
        /// Shared by every request type; the upload preparation that may follow overrides
        /// ProtocolVersion and KeepAlive set here.
        /// </summary>
        private void PrepareNormalRequest()
        {
            HttpWebRequest wr = this.webRequest;
            wr.ProtocolVersion = ProtocolVersion;
            // Redirects stay off unless the policy turns them on; an unset policy gives false.
            wr.AllowAutoRedirect = GetBoolPolicySetting("HttpAllowAutoRedirect") ?? false;

            wr.KeepAlive = false;

            // Set: Expect: 100-continue  => No
            wr.Expect = "";

            // The request's proxy is replaced only when the settings yield one; otherwise the
            // request keeps whatever proxy it already had.
            WebProxyValue proxy = WebProxyValue.PickProxyForSettings(SharedSettings);
            if (proxy.ProxySet)
            {
                wr.Proxy = proxy.ProxyObject;
            }
            // The service point (of the proxy, when one is set) sends the Expect header.
            wr.ServicePoint.Expect100Continue = false;
        }

        public bool UseWindowsLoginCredentials
        {
            get
            {
                return webRequest.UseDefaultCredentials;
            }
            set
            {
                webRequest.UseDefaultCredentials = value;
            }
        }

        public string Accept
        {
            get
            {
                return webRequest.Accept;
            }
            set
            {
                webRequest.Accept = value;
            }
        }

        public Uri RequestUri
        {
            get { return webRequest.RequestUri; }
        }

        public string ContentType
        {
            get { return webRequest.ContentType; }
            set { webRequest.ContentType = value; }
        }

        public long ContentLength
        {
            get
            {
                return webRequest.ContentLength;
            }
        }

        public string Method
        {
            get
            {
                return this.webRequest.Method;
            }
            set
            {
                this.webRequest.Method = value;
            }
        }

        public void Abort()
        {
            this.webRequest.Abort();
        }

        private Version protocolVersion;

        public Version ProtocolVersion
        {
            get 
            { 
                // An explicitly set value wins. Otherwise it is worked out on every read: policy
                // true gives HTTP 1.0, while false or unset gives 1.1.
                return protocolVersion ?? (
                    GetBoolPolicySetting("UploadUseHttpVersion10") ?? false
                        ? HttpVersion.Version10 : HttpVersion.Version11);    
            }
            set { protocolVersion = value; }
        }

        private void PrepareUploadAttachmentsRequest()
        {
            webRequest.ProtocolVersion = ProtocolVersion;

            // There otherwise might be some problems talking to the servers using pipelining.
            bool isHttp10 = webRequest.ProtocolVersion.Major == 1 && webRequest.ProtocolVersion.Minor == 0;
            
            // Pipelining is only allowed on HTTP 1.1, so a 1.0 request is never pipelined whatever
            // the policy says.
            webRequest.Pipelined = !isHttp10 && (GetBoolPolicySetting("UploadRequestPipelined") ?? false);
            // Pipelining reuses the connection, so it forces KeepAlive on; otherwise KeepAlive
            // follows the policy and defaults to true.
            webRequest.KeepAlive = webRequest.Pipelined || (GetBoolPolicySetting("UploadRequestKeepAlive") ?? true);
            // With write buffering off, the body goes straight out, so ContentLength must be set
            // or SendChunked be true before the request stream is opened.
            webRequest.AllowWriteStreamBuffering = false;
            webRequest.SendChunked = GetBoolPolicySetting("UploadRequestChunked") ?? false;
            // The value is in milliseconds, so 300000000 ms is 300000 seconds, about 83 hours.
            webRequest.ReadWriteTimeout = 300000000; // We might take a while getting the data up there.
            webRequest.Timeout = System.Threading.Timeout.Infinite; // This is the connect timeout. Do not use it, infinte.
        }
        
        public ISharedSettingsValueProvider SharedSettings { get; set; }

        /// <summary>
        /// PrepareNormalRequest runs first so the cases below can override its values; any other
        /// request type keeps the request's existing timeout.
        /// </summary>
        public void PrepareRequest(RequestType requestType)
        {
            PrepareNormalRequest();

            switch(requestType)
            {
                case RequestType.UploadAttachments:
                    PrepareUploadAttachmentsRequest();
                    break;
                case RequestType.ShortAuthenticate:
                    webRequest.Timeout = 10 * 1000; // 10 sec (never tested what else it does then this)
                    break;
                case RequestType.ActualAuthenticate:
                    webRequest.Timeout = 30 * 1000; // 30 sec (never tested what else it does then this)
                    break;
            }
        }

        public string Authorization
        {
            get
            {
                return webRequest.Headers["Authorization"];
            }
            set
            {
                webRequest.Headers["Authorization"] = value;
            }
        }

        public void SetContentLength(long contentLength)
        {
            webRequest.ContentLength = contentLength;
        }

        /// <summary>
        /// The stream is disposed before the response that owns it, so the action must not keep it
        /// after returning.
        /// </summary>
        public void WithResponseStream(Action<Stream> action)
        {
            WithResponse(response =>
            {
                using (var stream = response.GetResponseStream())
                {
                    action(stream);
                }
            });
        }

        public System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> Headers
        {
            // Each header value is looked up during enumeration, so the result reflects the
            // headers at the time it is iterated, not when the property was read.
            get { return webRequest.Headers.AllKeys.Select(k => new KeyValuePair<string, string>(k, webRequest.Headers[k])); }
        }

        /// <summary>
        /// GetResponse sends the request and waits for the reply; the response is disposed once the
        /// action returns, so the action must finish reading before then.
        /// </summary>
        private void WithResponse(Action<WebResponse> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            using (WebResponse response = webRequest.GetResponse())
            {
                action(response);
            }
        }

        /// <summary>
        /// Carries only the data; CreateResponseException returns null here.
        /// </summary>
        private class HttpResponseDataWithErrorWrapper : IHttpResponseDataWithError 
        {
            public HttpResponseData Data { get; set; }

            public Exception CreateResponseException()
            {
                return null;
            }
        }

        public IHttpResponseDataWithError GetResponseContent()
        {
            HttpResponseData httpResponseData = new HttpResponseData();
            // The empty starting value is replaced inside the callback, which runs while the
            // response is still open.
            this.WithResponse(r => httpResponseData = Utils.GetResponseContent(r));
            return new HttpResponseDataWithErrorWrapper { Data = httpResponseData };
        }

        /// <summary>
        /// The whole body is built in memory first, so its exact length can be set as ContentLength
        /// before the request stream is opened.
        /// </summary>
        public void WithRequestWriter(Action<TextWriter> writeRequest)
        {
            if (writeRequest == null)
            {
                throw new ArgumentNullException("writeRequest");
            }

            // Write to memory buferrs to generate the full request.
            using (var memoryStream = new MemoryStream())
            using (var streamWrapper = new StreamWrapper(memoryStream))
            using (var writer = streamWrapper.OpenWriter())
            {
                writeRequest(writer);
                writer.Flush();

                // Write the memory buffer to the request.
                this.webRequest.ContentLength = memoryStream.Length;
                using (Stream wrs = this.webRequest.GetRequestStream())
                {
                    // Writing left the position at the end; without rewinding, CopyTo would send
                    // nothing.
                    memoryStream.Position = 0;
                    memoryStream.CopyTo(wrs);
                    wrs.Flush();
                }
            }
        }

        /// <summary>
        /// Unlike WithRequestWriter, no ContentLength is set here, so the caller must set it with
        /// SetContentLength first or use chunked sending.
        /// </summary>
        public void WithRequestStream(Action<Stream> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }            
            using (Stream wrs = this.webRequest.GetRequestStream())
            {
                action(wrs);
            }
        }

        public HttpResponseData? GetErrorResponse(Exception ex)
        {
            WebException webException = ex as WebException;
            // Only a WebException with a response carries a server response; anything else
            // (another exception, or a connection that failed) gives null.
            if (webException == null || webException.Response == null)
            {
                return null;
            }

            // Reads the body of the server's error response, such as a 401 or 500 reply, the same
            // way as a normal response.
            return Utils.GetResponseContent(webException.Response);
        }
    }
}
