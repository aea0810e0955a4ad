/*
 * Sets up process-wide System.Diagnostics tracing and hands out per-request and per-response trace
 * files. StartTracing picks a writable trace folder from the configured and default candidates. It
 * then decides where web responses and the single log file go, and registers a file listener on an
 * UnloadTraceHandler whose disposal removes it again. WebResponseFolder, assigned only during that
 * setup, drives GetWriteTraceFilePath, so GetWriteTraceFile and GetRequestTracer produce files
 * only after StartTracing has set it; otherwise they return null or a tracer that writes nowhere.
 * RequestTracer, TraceFile and ChainStreamWriter write request data into those files, optionally
 * copying it to another writer.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Globalization;
using System.Linq;

namespace SelveNor
{
    /// <summary>
    /// Both folder properties stay null until PopulateTraceHandler assigns them, so the
    /// file-producing methods depend on StartTracing having run first.
    /// </summary>
    class DefaultTracingModule : ITracingModule
    {
        #region ITracingModule Members

        /// <summary>
        /// Folder for the .htm request and response dumps; null or empty makes
        /// GetWriteTraceFilePath return null, which disables those files.
        /// </summary>
        public string WebResponseFolder { get; private set; }
        /// <summary>
        /// The first candidate folder that passed the write probe, or null when no candidate
        /// passed.
        /// </summary>
        public string CoreTraceFolder { get; private set; }

        /// <summary>
        /// The returned file has append mode off, so each WriteTraceContent replaces its whole
        /// content; null comes back when no response folder is set.
        /// </summary>
        public ITraceFile GetWriteTraceFile(string filePrefix, string fileSuffix)
        {
            string path = GetWriteTraceFilePath(filePrefix, fileSuffix);
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }
            return new TraceFile(path, false);
        }

        public IRequestTracer GetRequestTracer(IHttpRequestService request)
        {
            if(request == null)
            {
                throw new ArgumentNullException("request");
            }
            // retry is checked before it is incremented, so there are at most five attempts and
            // the fifth failure, seen with retry at 4, is rethrown; each attempt computes a fresh
            // timestamped path.
            int retry = 0;
            while (true)
            {
                string fileName;
                RequestTracer tempRequestTracer;
                try
                {
                    fileName = GetWriteTraceFilePath(null, "request");
                    // An empty path means response tracing is off, so the tracer gets no file and
                    // its writes are dropped.
                    if(!string.IsNullOrEmpty(fileName))
                    {
                        tempRequestTracer = new RequestTracer(fileName, request);
                        try
                        {
                            // The request URI becomes the first line of the file, ahead of the
                            // lazily written header; if this write fails, the stream is closed
                            // before the exception reaches the retry loop.
                            tempRequestTracer.WriteLine(request.RequestUri.ToString());
                            return tempRequestTracer;
                        }
                        catch
                        {
                            tempRequestTracer.Dispose();
                            throw;
                        }
                    }
                    else
                    {
                        return new RequestTracer(null, request);
                    }
                }
                catch
                {
                    // Any exception from building the path, opening the file or the first write
                    // ends up here.
                    if(retry > 3)
                    {
                        throw;
                    }
                }
                retry++;
            }
        }

        private string GetWriteTraceFilePath(string filePrefix, string fileSuffix)
        {
            string path = WebResponseFolder;
            if (!string.IsNullOrEmpty(path))
            {
                if (!Directory.Exists(path))
                {
                    // The folder is created on demand, so a configured WriteWebResponse folder
                    // need not exist in advance.
                    Directory.CreateDirectory(path);
                }
                DateTime currentTime = DateTime.Now;
                string fileExtraPrefix = filePrefix ?? "";
                if(fileExtraPrefix.Length > 0)
                {
                    fileExtraPrefix += "_";
                }
                string fileExtra = fileSuffix ?? "";
                if (fileExtra.Length > 0)
                {
                    fileExtra = "_" + fileExtra;
                }
                // The name is the optional prefix plus underscore, then year, month, day, hour,
                // minute and second, each padded to at least two digits, then milliseconds padded
                // to four, then underscore and suffix; a request tracer at millisecond 45 thus
                // gets a name ending in "_0045_request".
                string filePathBase = Path.Combine(path, string.Format(CultureInfo.InvariantCulture, fileExtraPrefix + "{0:00}_{1:00}_{2:00}_{3:00}_{4:00}_{5:00}_{6:0000}{7}", currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, currentTime.Minute, currentTime.Second, currentTime.Millisecond, fileExtra));

                string writePath = null;
                for (int index = 0; ; index++)
                {
                    // Index 0 uses the bare base name, index 1 appends "_2", index 2 appends "_3"
                    // and so on, always ending in ".htm".
                    string filePathTemp = filePathBase + (index <= 0 ? "" : "_" + (index + 1).ToString("0", CultureInfo.InvariantCulture)) + ".htm";
                    // Only the first 100 names are checked for existence; at index 100 the
                    // "_101.htm" name is returned even if such a file exists.
                    if(index < 100 && File.Exists(filePathTemp))
                    {
                        continue;
                    }
                    writePath = filePathTemp;
                    break;
                }
                return writePath;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Yields (folder, flag) pairs in order: the configured WriteLogsFolder first, then each
        /// default path.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, bool>> PathCandidates
        {
            get
            {
                // Evaluated lazily, so the setting is read again each time PathCandidates is
                // enumerated; environment variables such as %TEMP% in the setting are expanded.
                string settingsLogFolder = WindowsClassFactory.Instance.SettingsProvider.CurrentSettings.Settings.GetValue("WriteLogsFolder").Value as string;
                if (!string.IsNullOrEmpty(settingsLogFolder))
                {
                    yield return new KeyValuePair<string, bool>(Environment.ExpandEnvironmentVariables(settingsLogFolder), false);
                }
                string[] defaultFolders = WindowsTraceWriter.DefaultLogPaths.ToArray();
                for (int pathIndex = 0; pathIndex < defaultFolders.Length; pathIndex++)
                {
                    // The bool is true only for the last default path.
                    // PopulateTraceHandler rethrows an IOException for a candidate flagged true
                    // and moves on for one flagged false, including the configured folder.
                    yield return new KeyValuePair<string, bool>(defaultFolders[pathIndex], pathIndex == defaultFolders.Length - 1);
                }
            }
        }
        /// <summary>
        /// Chooses the trace folder, the web response folder and the log file, then adds a file
        /// listener to traceHandler; any exception during setup is passed to UiNotifyError rather
        /// than rethrown.
        /// </summary>
        private void PopulateTraceHandler(UnloadTraceHandler traceHandler, object traceHost)
        {
            using (var bufferingListener = new CatchListener())
            {
                try
                {
                    // Trace output produced during setup is buffered in memory; the finally block
                    // removes the buffer before replaying its text through Trace.WriteLine, so
                    // those messages reach the new log listener and are not captured again.
                    Trace.Listeners.Add(bufferingListener);

                    SharedSettings settings = WindowsClassFactory.Instance.SettingsProvider.CurrentSettings;
                    string traceFolder = null;

                    foreach (KeyValuePair<string, bool> pathCandidate in PathCandidates)
                    {
                        FileInfo writeCheckFile = null;
                        try
                        {
                            DirectoryInfo dir = new DirectoryInfo(pathCandidate.Key);
                            if (!dir.Exists)
                            {
                                dir.Create();
                            }
                            // Writability is probed by writing the 16 bytes of a fresh GUID to a
                            // randomly named .dat file; only a successful write selects the
                            // folder.
                            writeCheckFile = new FileInfo(Path.Combine(dir.FullName, Guid.NewGuid().ToString("n", CultureInfo.InstalledUICulture) + ".dat"));
                            using (FileStream writeToTest = writeCheckFile.OpenWrite())
                            {
                                byte[] testBytes = Guid.NewGuid().ToByteArray();
                                writeToTest.Write(testBytes, 0, testBytes.Length);
                            }
                            traceFolder = dir.FullName;
                            // The first candidate that passes wins, and later candidates are not
                            // tried.
                            break;
                        }
                        catch (IOException)
                        {
                            // Only IOException is handled per candidate; other exception types
                            // leave the loop and go to the outer catch, while the finally block
                            // still removes the probe file.
                            if (pathCandidate.Value)
                            {
                                throw;
                            }
                            traceFolder = null;
                        }
                        finally
                        {
                            // Runs after success and failure alike; Refresh updates the cached
                            // Exists state before the probe file is deleted.
                            if (writeCheckFile != null)
                            {
                                try
                                {
                                    writeCheckFile.Refresh();
                                    if (writeCheckFile.Exists)
                                    {
                                        writeCheckFile.Delete();
                                    }
                                }
                                catch (IOException) { } // Probably can't write at this directory at all => no need to clean up           
                            }
                        }
                    }

                    // An IOException on the final default candidate skips this assignment
                    // entirely, so CoreTraceFolder keeps whatever value it had before.
                    this.CoreTraceFolder = traceFolder;
                    // fill up WriteResponse if requested

                    this.WebResponseFolder = settings.Settings.GetValue("WriteWebResponse").Value as string;
                    if (string.IsNullOrEmpty(this.WebResponseFolder))
                    {
                        // Without that setting, response dumps are produced only under verbose
                        // logging, in a webResponses subfolder of the trace folder.
                        if (AssumeVerbose || settings.IsVerboseLoggingEnabled)
                        {
                            // If no candidate passed the write check, traceFolder is null here.
                            // Path.Combine then throws, and the outer catch reports it, so no log
                            // listener is added.
                            this.WebResponseFolder = Path.Combine(traceFolder, "webResponses");
                            try
                            {
                                if (!Directory.Exists(this.WebResponseFolder))
                                {
                                    Directory.CreateDirectory(this.WebResponseFolder);
                                }
                                else
                                {
                                    // clean the folder
                                    foreach (string file in Directory.GetFiles(this.WebResponseFolder))
                                    {
                                        // Files from an earlier run are deleted one by one; a file
                                        // that cannot be deleted is skipped, and errors from the
                                        // folder operations themselves are ignored by the
                                        // enclosing catch.
                                        try
                                        {
                                            File.Delete(file);
                                        }
                                        catch { }
                                    }
                                }
                            }
                            catch { }
                        }
                    }

                    // setup single-file logging if needed
                    string logFile = settings.Settings.GetValue("TraceFile").Value as string;
                    // With no TraceFile setting, the log goes into the trace folder, or into a
                    // SelveNor folder under local application data when the trace folder is a
                    // network path.
                    if (string.IsNullOrEmpty(logFile))
                    {
                        bool isNetwork;
                        try
                        {
                            isNetwork = NativeMethods.PathIsNetworkPath(traceFolder);
                        }
                        catch
                        {
                            // If the network check throws, the path is treated as local.
                            isNetwork = false;
                        }
                        if (isNetwork)
                        {
                            logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelveNor");
                        }
                        else
                        {
                            logFile = traceFolder;
                        }
                        if (!Directory.Exists(logFile))
                        {
                            Directory.CreateDirectory(logFile);
                        }

                        string logFileName = null;

                        if (traceHost != null)
                        {
                            try
                            {
                                // The log is named after the host object's assembly, so a host in
                                // an assembly named Foo writes Foo.log.
                                logFileName = traceHost.GetType().Assembly.GetName().Name;
                            }
                            catch { }
                        }

                        // When the host is null or its assembly name cannot be read, the log is
                        // named "selvenor.log".
                        if(string.IsNullOrEmpty(logFileName))
                        {
                            logFileName = "selvenor";
                        }

                        logFile = Path.Combine(logFile, logFileName + ".log");
                    }
                    // An existing log file is deleted so each start begins with an empty file; a
                    // failed delete is ignored.
                    if (!string.IsNullOrEmpty(logFile) && File.Exists(logFile))
                    {
                        try
                        {
                            File.Delete(logFile);
                        }
                        catch { }
                    }
                    // This listener stays registered until the handler returned by StartTracing is
                    // disposed.
                    traceHandler.AddListener(logFile);
                }
                catch (Exception ex)
                {
                    ClassFactory.Instance.UiHelper.UiNotifyError(ex);
                }
                finally
                {
                    Trace.Flush();
                    Trace.Listeners.Remove(bufferingListener);
                    Trace.WriteLine(bufferingListener.ToString());
                }
            }
        }
        public bool AssumeVerbose { get; set; }
        /// <summary>
        /// Returns the handler even when setup failed; disposing it flushes Trace and removes and
        /// disposes only the listeners it added.
        /// </summary>
        public IDisposable StartTracing(object traceHost)
        {
            UnloadTraceHandler traceHandler = new UnloadTraceHandler();
            try
            {
                PopulateTraceHandler(traceHandler, traceHost);

                // AutoFlush is switched on after the listeners are in place, so every later trace
                // call is flushed immediately.
                Trace.AutoFlush = true;
                // Without a host, the version in the start message comes from the entry assembly.
                Assembly hostAssembly = traceHost == null ? Assembly.GetEntryAssembly() : traceHost.GetType().Assembly;
                Trace.TraceInformation("Started, version {0}, threadid {1}, {2}", hostAssembly.GetName().Version, Thread.CurrentThread.ManagedThreadId, Thread.CurrentThread.IsBackground ? "(background)" : "(foreground)");
            }
            catch(Exception ex)
            {
                try
                {
                    ClassFactory.Instance.UiHelper.UiNotifyError(ex);
                }
                catch { }
            }
            return traceHandler;
        }
        #endregion

        /// <summary>
        /// Forwards each write to every target writer in the order given; GetWriter puts the
        /// caller's writer ahead of the request file.
        /// </summary>
        class ChainStreamWriter : TextWriter
        {
            private readonly TextWriter[] _copyTo;

            public ChainStreamWriter(params TextWriter[] copyTo) : base(CultureInfo.InvariantCulture)
            {
                _copyTo = copyTo;
            }
            public override void Write(char value)
            {
                foreach (var writer in _copyTo)
                {
                    writer.Write(value);
                }
            }
            public override void Write(char[] buffer)
            {
                foreach (var writer in _copyTo)
                {
                    writer.Write(buffer);
                }
            }
            public override void Write(char[] buffer, int index, int count)
            {
                foreach (var writer in _copyTo)
                {
                    writer.Write(buffer, index, count);
                }
            }
            public override void Write(string value)
            {
                foreach (var writer in _copyTo)
                {
                    writer.Write(value);
                }
            }
            /// <summary>
            /// Reports UTF-8 regardless of the targets' own encodings.
            /// </summary>
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
            public override void Flush()
            {
                foreach (var writer in _copyTo)
                {
                    writer.Flush();
                }
            }
        }

        /// <summary>
        /// Per-request trace writer; with a null or empty file name it holds no stream and its
        /// writes are dropped.
        /// </summary>
        class RequestTracer : IRequestTracer
        {
            private readonly TextWriter _writer;
            private readonly IHttpRequestService _rq;
            private readonly string _filePath;
            /// <summary>
            /// Set once the header has been written or skipped, so the header appears at most once
            /// per tracer.
            /// </summary>
            private bool _headerWritten;

            public ITraceFile TraceFile
            {
                get
                {
                    // Reading the property writes the header first, so content written through the
                    // returned file follows it.
                    FlushRequestHeader();
                    if(_filePath == null)
                    {
                        return null;
                    }
                    // The returned file appends through this tracer's open stream instead of
                    // reopening the path, sharing its position with WriteLine and GetWriter.
                    return new TraceFile(_filePath, true) { Writer = _writer };
                }
            }

            public RequestTracer(string fileName, IHttpRequestService request)
            {
                _rq = request;
                if (!string.IsNullOrEmpty(fileName))
                {
                    _filePath = fileName;
                    // StreamWriter(path) creates or overwrites the file; AutoFlush makes each
                    // write reach the file at once, and if setting it fails the stream is closed
                    // before rethrowing.
                    StreamWriter streamWriter = new StreamWriter(fileName);
                    try
                    {
                        streamWriter.AutoFlush = true;
                    }
                    catch
                    {
                        streamWriter.Dispose();
                        throw;
                    }
                    _writer = streamWriter;
                }
            }
            private void FlushRequestHeader()
            {
                if (!_headerWritten)
                {
                    if (_writer != null)
                    {
                        // A POST with content type text/xml and length 120 gives "Method: POST",
                        // "Content-type:text/xml" and "Content-Length:120" on three lines.
                        _writer.WriteLine(string.Format(CultureInfo.CurrentCulture, "Method: {0}\r\nContent-type:{1}\r\nContent-Length:{2}", _rq.Method, _rq.ContentType, _rq.ContentLength));
                    }
                    _headerWritten = true;
                }
            }
            #region IRequestTracer Members

            public void Dispose()
            {
                // A tracer disposed before TraceFile was read still gets its header, placed after
                // any lines already written.
                FlushRequestHeader();
                if(_writer != null)
                {
                    _writer.Close();
                }
            }

            #endregion
            #region ILogWriter Members

            /// <summary>
            /// The returned writer always writes to copyTo and, when the tracer has a file, to that
            /// file as well; GetWriter itself does not write the header.
            /// </summary>
            public TextWriter GetWriter(TextWriter copyTo)
            {
                if (_writer != null)
                {
                    return new ChainStreamWriter(copyTo, _writer);
                }
                else
                {
                    return new ChainStreamWriter(copyTo);
                }
            }

            public void WriteLine(string line)
            {
                if (_writer != null)
                {
                    _writer.WriteLine(line);
                }
            }

            #endregion
        }

        /// <summary>
        /// Writes a dump to writePath: in append mode each call adds one line, otherwise each call
        /// replaces the whole file.
        /// </summary>
        class TraceFile : ITraceFile
        {
            private readonly string writePath;
            private readonly bool _appendMode;

            /// <summary>
            /// Set only by RequestTracer.TraceFile, so appends go through the tracer's already open
            /// stream.
            /// </summary>
            internal TextWriter Writer { get; set; }

            public TraceFile(string writePath, bool appendMode)
            {
                this.writePath = writePath;
                _appendMode = appendMode;
            }
            #region ITraceFile Members

            private void Write(string data)
            {

            }
            public void WriteTraceContent(string fullContent)
            {
                string data = fullContent ?? "";
                if (_appendMode)
                {
                    if (Writer != null)
                    {
                        Writer.WriteLine(data);
                    }
                    else
                    {
                        // Without a shared writer, the file is opened and closed again on every
                        // call.
                        File.AppendAllText(writePath, data + Environment.NewLine);
                    }
                }
                else
                {
                    File.WriteAllText(writePath, data);
                }
            }
            public void WriteErrorInfo(string errorInfo)
            {
                // The suffix is appended to the full path, so the error text for "a.htm" goes to
                // "a.htmerror.txt".
                File.WriteAllText(writePath + "error.txt", errorInfo ?? "");
            }

            #endregion
        }

        /// <summary>
        /// Owns the listeners added during StartTracing and detaches them from the global
        /// Trace.Listeners collection on disposal.
        /// </summary>
        sealed class UnloadTraceHandler : IDisposable
        {
            readonly List<TraceListener> listeners = new List<TraceListener>();

            public void AddListener(string filePath)
            {
                // The listener is created inside the wrapper, and Complete is called only after it
                // has been added to both lists.
                using (var iWrapper = ClassFactory.WrapDisposable(() => new IgnoreErrorsTextListener(filePath)))
                {
                    AddListener(iWrapper.Value);
                    iWrapper.Complete();
                }
                
            }
            public void AddListener(TraceListener traceListener)
            {
                listeners.Add(traceListener);
                Trace.Listeners.Add(traceListener);
            }
            public void Dispose()
            {
                // Flushing before removal lets each listener write its pending output.
                Trace.Flush();
                foreach (TraceListener listener in listeners)
                {
                    Trace.Listeners.Remove(listener);
                    try
                    {
                        listener.Dispose();
                    }
                    catch { }
                }
                // Clearing the list makes a second Dispose do nothing beyond a flush.
                listeners.Clear();
            }
        }

        /// <summary>
        /// File listener whose Write and Flush swallow exceptions, so a failing log file does not
        /// surface through those trace calls.
        /// </summary>
        class IgnoreErrorsTextListener : TextWriterTraceListener
        {
            public IgnoreErrorsTextListener(string fileName)
                : base(fileName)
            {
            }

            public override void Flush()
            {
                try
                {
                    base.Flush();
                }
                catch { }
            }

            public override void Write(string message)
            {
                try
                {
                    base.Write(message);
                }
                catch { }
            }
        }
        /// <summary>
        /// In-memory listener used during PopulateTraceHandler; ToString returns everything
        /// captured so far so that it can be replayed.
        /// </summary>
        class CatchListener : TraceListener
        {
            StringBuilder sbCatch = new StringBuilder();

            public override void Write(string message)
            {
                sbCatch.Append(message);
            }

            public override void WriteLine(string message)
            {
                sbCatch.AppendLine(message);
            }

            public override string ToString()
            {
                return sbCatch.ToString();
            }
        }
    }
}
