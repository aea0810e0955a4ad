using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SelveNor
{
    /// <summary>
    /// Represent a metadata processor for a given file item.
    /// </summary>
    [MetadataIdentifier("General")]
    public sealed class FileItemMetadataProcessor : IFileItemMetadataProcessor, IDisposable
    {
        /// <summary>
        /// Represents a method for processing an error file for a given processor.
        /// </summary>
        private interface IReadErrorSource
        {
            /// <summary>
            /// Processes the error file for the metadata processor.
            /// </summary>
            /// <returns>The text of the processed file.</returns>
            string ReadError();

            /// <summary>
            /// Gets the source of the file to be processed.
            /// </summary>
            string Source { get; }
        }

        /// <summary>
        /// Represent a means for reading formatted source files based on a given stream source.
        /// </summary>
        private class ReadErrorFromStreamAppend : IReadErrorSource
        {
            private readonly StreamReader reader;
            public string Source { get; set; }
            public Process Owner { get; set; }
            private readonly StringBuilder _value = new StringBuilder();
            private Task<string> _pending;

            /// <summary>
            /// Initializes a new instance of the <see cref="ReadErrorFromStreamAppend"/> class.
            /// </summary>
            /// <param name="reader">The stream source reader.</param>
            public ReadErrorFromStreamAppend(StreamReader reader)
            {
                this.reader = reader;
            }

            /// <summary>
            /// Processes the error file or other source.
            /// </summary>
            /// <returns>The processes results as a string.</returns>
            public string ReadError()
            {
                // The stream is read in the background; its text is appended once the read has
                // ended or the owning process has exited, so repeated reads return the full
                // accumulated output, not just the new part.
                if (_pending == null)
                {
                    _pending = reader.ReadToEndAsync();
                }

                if (_pending.IsCompleted || (Owner != null && Owner.HasExited))
                {
                    _value.Append(_pending.Result);
                    _pending = null;
                }

                return _value.ToString();
            }
        }

        /// <summary>
        /// Represent a means of reading the results from a file on sytem disk.
        /// </summary>
        private class ReadErrorFromFile : IReadErrorSource
        {
            private readonly FileInfo _file;

            public string Source => _file.Name;

            /// <summary>
            /// Initializes a new instance of the <see cref="ReadErrorFromFile"/> class.
            /// </summary>
            /// <param name="filePath">The full path to the file to read.</param>
            public ReadErrorFromFile(string filePath)
            {
                _file = new FileInfo(filePath);
            }

            /// <summary>
            /// Processes the error file.
            /// </summary>
            /// <returns>The resulting text.</returns>
            public string ReadError()
            {
                // Refresh is needed because FileInfo caches Exists from an earlier check.
                _file.Refresh();
                if (_file.Exists)
                {
                    // FileShare.ReadWrite lets the log be read while the cleaning program may
                    // still hold it open for writing.
                    using (var stream = _file.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }

                // A log file that was never created reads as empty rather than as an error.
                return "";
            }
        }

        private readonly string _sourceFilePath;

        private string SourceFileName => Path.GetFileName(_sourceFilePath);
        private readonly FileInfo fileCandidate;
        private DirectoryInfo folderCandidate;
        private string _errorMessageReturned;
        private FileInfo _processedFile;

        private ProcessingState? state;

        private TimeSpan _timeout;
        private bool finalErrorOutputSet;
        private IReadErrorSource standardErrorSource;
        private IReadErrorSource standardOutputSource;
        private IReadErrorSource logFileSource;
        private readonly FileItemMetadataProcessorSettingsWorker settingsWorker;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileItemMetadataProcessor"/> class.
        /// </summary>
        /// <param name="settings">The setting to use while proessing the give item.</param>
        /// <param name="sourceFilePath">The source path of the item to process.</param>
        public FileItemMetadataProcessor(FileItemMetadataProcessorSettings settings, string sourceFilePath)
        {
            _sourceFilePath = sourceFilePath;
            // The output path is fixed at construction from the temp handler, so the same path is
            // passed to the program and later checked for the result.
            fileCandidate = new FileInfo(settings.OutputFileHandler.CreateTempFilePath(SourceFileName));
            Timeout = settings.DefaultTimeout;
            settingsWorker = new FileItemMetadataProcessorSettingsWorker(settings);
        }

        /// <summary>
        /// Gets the metadata clean failure action associated with this processor.
        /// </summary>
        public MetadataCleanFailureAction MetadataCleanFailureAction => settingsWorker.Settings.MetadataCleanFailureAction;

        /// <summary>
        /// Gets the error message associated with the processor.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                // Null or empty means no error, and the mask is not applied to it, so callers can
                // test ErrorMessage for emptiness.
                if (string.IsNullOrEmpty(_errorMessageReturned))
                {
                    return _errorMessageReturned;
                }

                var maskFormat = settingsWorker.Settings.ErrorMessageMask;
                return string.IsNullOrEmpty(maskFormat)
                    ? _errorMessageReturned
                    : Utils.Format(maskFormat, SourceFileName, _errorMessageReturned);
            }
        }

        public void Dispose()
        {
            settingsWorker.Dispose();
        }

        /// <summary>
        /// Gets the resulting processed file.
        /// </summary>
        public FileInfo ProcessedFile
        {
            get
            {
                // Once found, the processed file is cached; until then each read probes the disk
                // again.
                if (_processedFile == null)
                {
                    fileCandidate.Refresh();
                    if (fileCandidate.Exists)
                    {
                        _processedFile = fileCandidate;
                    }
                    else
                    {
                        // Some cleaning programs treat the output path as a folder; in that case
                        // the result is looked for as a file of the same name inside that folder.
                        if (folderCandidate == null)
                        {
                            folderCandidate = new DirectoryInfo(fileCandidate.FullName);
                        }
                        else
                        {
                            folderCandidate.Refresh();
                        }

                        if (folderCandidate.Exists)
                        {
                            _processedFile = new FileInfo(Path.Combine(fileCandidate.FullName, fileCandidate.Name));
                        }
                    }
                }

                return _processedFile;
            }
        }

        /// <summary>
        /// Gets the <see cref="ProcessingState">state</see> of the processor.
        /// </summary>
        public ProcessingState State
        {
            get
            {
                // A stored state wins: Canceled, Error, or the final result set by ReadError.
                if (state != null)
                {
                    return state.Value;
                }

                var proc = settingsWorker.Process;
                if (proc == null)
                {
                    return ProcessingState.NotStarted;
                }

                proc.Refresh();
                if (proc.HasExited)
                {
                    // On exit, ReadError stores the final state; if it could not, Finished is
                    // reported.
                    ReadError();
                    return state ?? ProcessingState.Finished;
                }

                return ProcessingState.InProgress;
            }
        }

        /// <summary>
        /// Gets or sets the timeout after which we will stop processing the processes for final determination.
        /// </summary>
        /// <value>Given value as time span value.</value>
        public TimeSpan Timeout
        {
            // A zero or negative timeout, including the default when no policy value is set,
            // becomes 10 seconds.
            get => _timeout <= TimeSpan.Zero
                ? TimeSpan.FromSeconds(10)
                : _timeout;
            set => _timeout = value;
        }

        /// <summary>
        /// Cancel the processing of a given metadata processor.
        /// </summary>
        public void CancelProcessing()
        {
            var proc = settingsWorker.Process;
            if (proc == null)
            {
                return;
            }

            proc.Refresh();
            if (proc.HasExited)
            {
                return;
            }

            // Canceled is set before closing input so that ReadError keeps it instead of replacing
            // it with Error or Finished.
            state = ProcessingState.Canceled;
            proc.StandardInput.Close();
            proc.CloseMainWindow();
            // Gives the process a short time to exit after its input and main window are closed.
            Thread.Sleep(500);
        }

        /// <summary>
        /// Gets the sources from which error output is read: the log file, then standard error and standard output.
        /// </summary>
        private IEnumerable<IReadErrorSource> ReadErrorSources
        {
            get
            {
                {
                    // The log file is read first, so its content takes priority over console
                    // output.
                    var logFile = settingsWorker.CurrentLogFilePath;
                    if (!string.IsNullOrEmpty(logFile))
                    {
                        // Sources are created once and reused, so stream sources keep their
                        // accumulated text across calls.
                        yield return logFileSource ?? (logFileSource = new ReadErrorFromFile(logFile));
                    }
                }

                var proc = settingsWorker.Process;
                if (proc != null)
                {
                    yield return standardErrorSource ?? (standardErrorSource = new ReadErrorFromStreamAppend(proc.StandardError)
                                                                               {
                                                                                   Source = nameof(proc.StandardError),
                                                                                   Owner = proc
                                                                               });

                    yield return standardOutputSource ?? (standardOutputSource = new ReadErrorFromStreamAppend(proc.StandardOutput)
                                                                                 {
                                                                                     Source = nameof(proc.StandardOutput),
                                                                                     Owner = proc
                                                                                 });
                }
            }
        }

        /// <summary>
        /// Read the error output of the <see cref="Process"/> and update the processing state.
        /// </summary>
        private void ReadError()
        {
            // After the process has exited and the result is stored, later calls do not read
            // again.
            if (finalErrorOutputSet)
            {
                return;
            }

            string errorMessageCandidate = null;

            foreach (var source in ReadErrorSources)
            {
                try
                {
                    Utils.TraceVerbose($"Reading content from {source.Source}");
                    var errorValue = source.ReadError() ?? "";
                    if (!string.IsNullOrEmpty(errorValue))
                    {
                        errorMessageCandidate = settingsWorker
                                                .Settings
                                                .ProcessErrorMessage(errorValue);
                        // Null means a success pattern matched, and non-empty means an error was
                        // found; either way the search ends. Only an empty result moves on to the
                        // next source.
                        if ((errorMessageCandidate == null) || !string.IsNullOrEmpty(errorMessageCandidate))
                        {
                            break;
                        }
                    }
                }
                catch (Exception x)
                {
                    // Something went wrong reading a particular stream,
                    // we've got a backup so don't fuss it.
                    Utils.Trace(x);
                }
            }

            var proc = settingsWorker.Process;
            // With no message from any source, a nonzero exit code alone still counts as an error.
            if ((proc != null) && string.IsNullOrEmpty(errorMessageCandidate) && proc.HasExited && (proc.ExitCode != 0))
            {
                errorMessageCandidate = string.Format(CultureInfo.CurrentCulture, "Process exited with code {0}", proc.ExitCode);
            }

            _errorMessageReturned = errorMessageCandidate;
            // The state becomes final only once the process has exited; while it is still running,
            // the message can change on the next read.
            if ((proc != null) && proc.HasExited)
            {
                finalErrorOutputSet = true;
                if (state == ProcessingState.Canceled)
                {
                    return;
                }

                state = !string.IsNullOrEmpty(errorMessageCandidate)
                            ? ProcessingState.Error
                            : ProcessingState.Finished;
            }
        }

        /// <summary>
        /// Start the process and wait for it to stop.
        /// </summary>
        public void Run()
        {
            try
            {
                // Clears any state from an earlier run so State reflects this process.
                state = null;
                var process = settingsWorker.StartProcess(_sourceFilePath, fileCandidate.FullName);

                // Wait for up to a given time interval or until the process reports its has exited on its own.
                process.WaitForExit((int)Timeout.TotalMilliseconds);

                // Ascertain the underlying process has concluded.
                ReadError();
            }
            catch (Exception e)
            {
                // Keeps a message already read from the tool over the exception text, then
                // rethrows to the caller.
                state = ProcessingState.Error;
                if (string.IsNullOrEmpty(_errorMessageReturned))
                {
                    _errorMessageReturned = e.Message;
                }

                throw;
            }
        }
    }
}
