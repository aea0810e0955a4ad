using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;

namespace SelveNor
{
    /// <summary>
    /// Represent the settings to use when processing a given file item
    /// </summary>
    public class FileItemMetadataProcessorSettings
    {
        private readonly List<Regex> processExtensions = new List<Regex>();
        public const string ArgumentMarkerInput = "%INPUT%";

        /// <summary>
        /// Set the expressions to watch for which we will perform processing.
        /// </summary>
        /// <param name="extensionRegexes">The set of expressions to process.</param>
        public void SetExtensionsToProcess(string[] extensionRegexes)
        {
            // Calling again replaces the patterns; null leaves none, which makes IsValid false.
            processExtensions.Clear();
            if (extensionRegexes == null)
            {
                return;
            }

            foreach (var extensionRegex in extensionRegexes)
            {
                try
                {
                    // Patterns are case-insensitive; an invalid one is logged and skipped so the
                    // rest still apply.
                    processExtensions.Add(new Regex(extensionRegex, RegexOptions.IgnoreCase));
                }
                catch (Exception exception)
                {
                    Utils.TraceError($"Unable to parse regular extension for extension: {extensionRegex}");
                    Utils.Trace(exception);
                }
            }
        }

        public const string ArgumentMarkerOutput = "%OUTPUT%";
        public const string ArgumentMarkerLogfile = "%LOGFILE%";

        /// <summary>
        /// Gets or sets the error xpath.
        /// </summary>
        public string OutputErrorXPath { get; set; }

        /// <summary>
        /// Gets or sets the output success capture regular expression.
        /// </summary>
        public string OutputSuccessCaptureRegex { get; set; }

        public MetadataCleanFailureAction MetadataCleanFailureAction { get; set; }

        /// <summary>
        /// Gets or sets the error mask message to present.
        /// </summary>
        public string ErrorMessageMask { get; set; }

        /// <summary>
        /// Gets or sets the error capture regular expression.
        /// </summary>
        public string OutputErrorCaptureRegex { get; set; }

        /// <summary>
        /// Process the error message for the metadata processor based on the current settings.
        /// </summary>
        /// <param name="errorMessageCandidate">The error message candidate.</param>
        /// <returns>The message transformation based on the settings associated with the given <see cref="FileItemMetadataProcessor"/>.</returns>
        public string ProcessErrorMessage(string errorMessageCandidate)
        {
            // Recover the error message
            if (!string.IsNullOrEmpty(OutputErrorXPath))
            {
                try
                {
                    var doc = new XmlDocument();
                    // With an XPath set, the candidate must be XML; if parsing fails the raw text
                    // is kept and the later checks run on it.
                    doc.LoadXml(errorMessageCandidate);
                    var errorNode = doc.SelectSingleNode(OutputErrorXPath);
                    // A missing node gives null, which is returned unchanged and means success.
                    errorMessageCandidate = errorNode?.InnerText;
                }
                catch (Exception x)
                {
                    Utils.TraceError(string.Format(CultureInfo.CurrentCulture, "Unable to parse XML content:\r\n{0}", errorMessageCandidate));
                    Utils.Trace(x);
                }
            }

            // Blank text is returned as it is, and callers treat it as no error.
            if (string.IsNullOrWhiteSpace(errorMessageCandidate))
            {
                return errorMessageCandidate;
            }

            // A success match takes priority over any error pattern, and null reports that the run
            // succeeded.
            if (!string.IsNullOrWhiteSpace(OutputSuccessCaptureRegex) &&
                Regex.IsMatch(errorMessageCandidate, OutputSuccessCaptureRegex))
            {
                //We found the pattern which success output, so we return null
                return null;
            }

            if (string.IsNullOrEmpty(OutputErrorCaptureRegex))
            {
                return errorMessageCandidate;
            }

            // Only the matched part becomes the message; with no match, the output is treated as
            // success.
            var match = Regex.Match(errorMessageCandidate, OutputErrorCaptureRegex);
            return match.Success
                       ? match.Value
                       : null;
        }

        public ITempFileHandler OutputFileHandler { get; set; }

        /// <summary>
        /// Gets and sets the path to the executable.
        /// </summary>
        public string ExecutablePath { get; set; }

        private string outputLogFileName;

        /// <summary>
        /// Gets or sets the file name to use for log output.
        /// </summary>
        /// <value>The file name as <see cref="string"/>.</value>
        public string OutputLogFileName
        {
            get => string.IsNullOrEmpty(outputLogFileName)
                       ? "output.log"
                       : outputLogFileName;
            set => outputLogFileName = value;
        }

        private string executableParametersMask;

        public string ExecutableParametersMask
        {
            // An unset mask defaults to "%INPUT% %OUTPUT%".
            get => string.IsNullOrEmpty(executableParametersMask)
                       ? $"{ArgumentMarkerInput} {ArgumentMarkerOutput}"
                       : executableParametersMask;
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // A non-empty mask must have both the input and output markers; the log marker
                    // is optional.
                    if (!value.Contains(ArgumentMarkerInput) || !value.Contains(ArgumentMarkerOutput))
                    {
                        throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "ExecutableParametersMask must contain format specifiers {0} for input file path and {1} for output file path; it also may contain {2} for log file path", ArgumentMarkerInput, ArgumentMarkerOutput, ArgumentMarkerLogfile));
                    }
                }

                executableParametersMask = value;
            }
        }

        public TimeSpan DefaultTimeout { get; set; }

        public bool IsValid
        {
            get
            {
                // Processing needs at least one valid extension pattern, an executable, and a temp
                // file handler.
                return processExtensions.Count > 0 
                       && !string.IsNullOrEmpty(ExecutablePath)
                       && OutputFileHandler != null;
            }
        }

        public long MaxFileSize { get; set; }

        /// <summary>
        /// The extension is expected without the leading dot.
        /// </summary>
        public bool IsMatch(string extension)
        {
            if (processExtensions == null)
            {
                return false;
            }

            foreach (var candidate in processExtensions)
            {
                if (candidate.IsMatch(extension))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
