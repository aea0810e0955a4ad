using System;

namespace SelveNor {
	/// <summary>
	/// Target for writing trace output and error details to a file.
	/// </summary>
	public interface ITraceFile {
		void WriteTraceContent(string fullContent);
		void WriteErrorInfo(string errorInfo);
	}

	public interface ITraceWriter {
		void TraceError(string errorMessage);
		void TraceInformation(string informationMessage);
		void WriteLine(string message);
	}

	/// <summary>
	/// Central tracing setup, covering core and web response trace folders.
	/// </summary>
	public interface ITracingModule {
		// base tracing configuration
		string CoreTraceFolder { get; }

		// web tracing configuration
		string WebResponseFolder { get; }
		bool AssumeVerbose { get; set; }

		/// <summary>
		/// The returned handle is disposed to end tracing for the given host.
		/// </summary>
		IDisposable StartTracing(object traceHost);

		// in: filePrefix - filePrefix (like application / host specific naming scheme)
		// in: fileSuffix - fileSuffix (extension)
		// out: ITraceFile
		ITraceFile GetWriteTraceFile(string filePrefix, string fileSuffix);

		/// <summary>
		/// Gives a tracer bound to one HTTP request.
		/// </summary>
		IRequestTracer GetRequestTracer(IHttpRequestService request);
	}
}
