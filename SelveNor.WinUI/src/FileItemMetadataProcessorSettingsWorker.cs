namespace SelveNor {
  using System;
  using System.Diagnostics;
  using System.Globalization;
  using System.IO;
  using SelveNor.WinUI.Localization;

  /// <summary>
  /// This class is responsible to invoke the metadata scrubber for a file
  /// </summary>
  internal class FileItemMetadataProcessorSettingsWorker : IDisposable {
    /// <summary>
    /// For all resources of this project a resource manager is declared here.
    /// </summary>
    private static readonly ILocalization resourceLocalization = LocalizationFactory.Instance.GetLocalization(typeof(SelveNor.Properties.Resources));

    /// <summary>
    /// Immutable settings used by this worker
    /// </summary>
    private readonly FileItemMetadataProcessorSettings _settings;

    /// <summary>
    /// Used by this class only. Holds the currently executed process.
    /// </summary>
    private Process process;

    /// <summary>
    /// Gets or sets the path of the log file created for a scrubbing process. Can be null
    /// </summary>
    public string CurrentLogFilePath { get; set; }

    /// <summary>
    /// Gets an immutable object of all settings needed to instantiate a metadata scrubbing process
    /// </summary>
    public FileItemMetadataProcessorSettings Settings {
      get { return _settings; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FileItemMetadataProcessorSettingsWorker"/> class.
    /// </summary>
    /// <param name="settings">The settings.</param>
    public FileItemMetadataProcessorSettingsWorker(FileItemMetadataProcessorSettings settings) {
      _settings = settings;
    }

    /// <summary>
    /// Creates the metadata-scrubber application arguments from the settings. In addition
    /// a log file may be created. It is the caller's responsibility to delete the log file.
    /// The file name is stored in <code>CurrentLogFilePath</code>.
    /// </summary>
    /// <param name="inputFilePath">The input file path.</param>
    /// <param name="outputFilePath">The output file path.</param>
    /// <returns>Application arguments fitting to the <see cref="_settings"/> of this instance.</returns>
    public string CreateArguments(string inputFilePath, string outputFilePath) {
      // %INPUT% and %OUTPUT% are replaced before the %LOGFILE% check. A mask of "-i %INPUT%" with
      // input C:\a b.doc gives: -i "C:\a b.doc".
      string args = _settings.ExecutableParametersMask
        .Replace("%INPUT%", ToArgument(inputFilePath))
        .Replace("%OUTPUT%", ToArgument(outputFilePath));
      // Reset so that the path belongs to this call only. It stays null when no handler is set or
      // the mask has no %LOGFILE% placeholder.
      CurrentLogFilePath = null;
      if (_settings.OutputFileHandler != null && args.Contains("%LOGFILE%")) {
        CurrentLogFilePath = _settings.OutputFileHandler.CreateTempFilePath(_settings.OutputLogFileName);
        args = args.Replace("%LOGFILE%", ToArgument(CurrentLogFilePath));
      }

      return args;
    }

    /// <summary>
    /// Encapsulates a file path in quotes, so that it can be used as an argument in the command line.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <returns></returns>
    private static string ToArgument(string filePath) {
      return "\"" + filePath + "\"";
    }

    /// <summary>
    /// <see cref="IDisposable.Dispose"/>
    /// </summary>
    /// <param name="isDisposing">if set to <c>true</c> this instance is currently disposing.</param>
    protected virtual void Dispose(bool isDisposing) {
      if (isDisposing) {
        if (null != process) {
          process.Dispose();
          process = null;
        }
      }

      // This runs on the finalizer path too, because the path is only a string. Delete errors are
      // swallowed so that Dispose never throws; on failure the path stays set.
      if (!String.IsNullOrEmpty(CurrentLogFilePath)) {
        try {
          File.Delete(CurrentLogFilePath);
          CurrentLogFilePath = null;
        } catch {
        }
      }
    }

    /// <see cref="IDisposable.Dispose"/>
    public void Dispose() {
      Dispose(true);
      // Dispose(true) has already removed the log file, so the finalizer is not needed.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Finalizer releasing unmanaged resources.
    /// </summary>
    ~FileItemMetadataProcessorSettingsWorker() {
      Dispose(false);
    }

    /// <summary>
    /// Returns the currently executing process
    /// </summary>
    public Process Process {
      get { return process; }
    }

    /// <summary>
    /// Starts a metadata scrubbing process according to the settings of
    /// this instance.
    /// </summary>
    /// <param name="sourceFilePath">The source file path.</param>
    /// <param name="targetPath">The target path.</param>
    /// <exception cref="System.InvalidOperationException">Occurs if a process is already running</exception>
    public Process StartProcess(string sourceFilePath, string targetPath) {
      // Only one process per instance: the field is cleared only by Dispose, so a second call
      // throws even after the first process has exited.
      if (null != process) {
        throw new InvalidOperationException("Process already started");
      }

      // Redirecting the standard streams requires UseShellExecute to be false.
      ProcessStartInfo processStartInfo = new ProcessStartInfo {
        RedirectStandardError = true,
        RedirectStandardOutput = true,
        RedirectStandardInput = true,
        UseShellExecute = false,
        FileName = _settings.ExecutablePath,
        Arguments = CreateArguments(sourceFilePath, targetPath)
        ,
        CreateNoWindow = true
      };

      Utils.TraceInformation(
        String.Format(
          CultureInfo.InvariantCulture,
          "Running metadata scrubber:\r\n\"{0}\" {1}",
          processStartInfo.FileName,
          processStartInfo.Arguments));
      try {
        process = Process.Start(processStartInfo);
      }
      catch (Exception e) {
        string details = "";
        // This check is guarded so that a malformed path cannot replace the start failure with
        // another exception.
        try {
          if (!File.Exists(processStartInfo.FileName)) {
            details = resourceLocalization.GetString("CannotStartMetadataCleanupExeNotFound");
          }
        } catch { }

        // The format receives the executable as {0}, the arguments as {1}, the start error message
        // as {2} and the not-found hint as {3}, which is empty otherwise. The original exception
        // is kept as the inner exception.
        throw new InvalidOperationException(
          String.Format(CultureInfo.CurrentCulture, resourceLocalization.GetString("CannotStartMetadataCleanup"), processStartInfo.FileName, processStartInfo.Arguments, e.Message, details), e);

      }

      return process;

    }
  }
}
