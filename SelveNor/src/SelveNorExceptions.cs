/*
 * Describes one HTTP request whose headers, credentials and method are settable, and whose body
 * and response streams are reached through callback actions. The result comes back together with
 * its error details.
 */
using System;
using System.IO;
using SelveNor.FTA;

namespace SelveNor
{
	public interface IHttpRequestService
	{
		bool UseWindowsLoginCredentials { get; set; }
		string Accept { get; set; }
		System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> Headers { get; }
		string Authorization { get; set; }
		Uri RequestUri { get; }
		string ContentType { get; set; }
		long ContentLength { get; }
		string Method { get; set; }

		void Abort();
		void PrepareRequest(RequestType requestType);
		void SetContentLength(long contentLength);
		void WithRequestWriter(Action<TextWriter> writeRequest);
		void WithRequestStream(Action<Stream> action);
		void WithResponseStream(Action<Stream> action);
		IHttpResponseDataWithError GetResponseContent();
		HttpResponseData? GetErrorResponse(Exception ex);
	}
	/// <summary>
	/// Pairs response data with a way to build the matching exception.
	/// </summary>
	public interface IHttpResponseDataWithError
	{
		HttpResponseData Data { get; }
		Exception CreateResponseException();
	}
}
