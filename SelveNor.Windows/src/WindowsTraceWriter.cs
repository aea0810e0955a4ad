using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace SelveNor
{
	/// <summary>
	/// An implementation of the <see cref="ITraceWriter"/> which writes the messages to the default <see cref="Trace"/> output.
	/// </summary>
	/// <remarks>
	/// <para>
	/// To redirect the Trace output to your log file, add the follow contents to your config file (web.config or app.config)
	/// </para>
	/// <para>&lt;system.diagnostics&gt;
	///		&lt;trace autoflush="true" indentsize="1"&gt;
	///				&lt;listeners&gt;
	///						&lt;add name="nline" type="System.Diagnostics.TextWriterTraceListener" initializeData="your file name" /&gt;
	///				&lt;/listeners&gt;
	///		&lt;/trace&gt;
	/// &lt;/system.diagnostics&gt;</para>
	/// <para>
	/// The Trace API may cause invalid output, for detail please check http://msdn.microsoft.com/en-us/library/system.diagnostics.trace.aspx
	/// </para>
	/// </remarks>
	public class WindowsTraceWriter : ITraceWriter
	{
		public void TraceError(string errorMessage)
		{
			Trace.TraceError(errorMessage);
		}

		public void TraceInformation(string informationMessage)
		{
			Trace.TraceInformation(informationMessage);
		}

		public void WriteLine(string message)
		{
			Trace.WriteLine(message);
		}

		private static bool VerifyPathIsNotUnc(string path)
		{
			// The Uri constructor throws UriFormatException on a relative or malformed path
			// instead of returning false.
			var uri = new Uri(path);
			// Only an absolute local file path passes; a UNC share is rejected, so logs are not
			// written to a network location.
			if (uri.IsAbsoluteUri && uri.IsFile && !uri.IsUnc)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Default search paths for the location of log file, this includes the default path and temp path. The default path is "C:\User\AppData\Local\SelveNor\Logs"
		/// <para>This property is used internally when no other log path has been specified.</para>
		/// </summary>
		/// <exception cref="IOException" />
		/// <exception cref="System.Security.SecurityException" />
		/// <exception cref="ArgumentException" />
		/// <exception cref="UnauthorizedAccessException"></exception>
		public static IEnumerable<string> DefaultLogPaths
		{
			get
			{
				// Attempt to first write to the path we're logging files to.
				var defaultPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelveNor", "Logs");
				// The local application data folder is yielded first only when it passes the UNC
				// check; the temp folder follows it either way.
				if (VerifyPathIsNotUnc(defaultPath))
				{
					yield return defaultPath;
				}

				// Use whatever is the users temp folder
				const string tempFolderName = "SelveNor";
				var tempFallbackPath = Path.Combine(Path.GetTempPath(), tempFolderName);
				// Because the temp folder is always yielded, the sequence is never empty.
				yield return tempFallbackPath;
			}
		}
	}
}
