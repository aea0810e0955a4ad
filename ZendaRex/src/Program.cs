/*
 * Command-line front end that turns an argument list into one configured Worker and runs it once.
 * Main calls Run inside a try/finally that shuts down the class factory. Run bootstraps the
 * factory and reads the tokens in order: bare words choose a mode through FromCommand, and slash
 * switches fill the Worker, the settings and the SendMessageOptions. It then checks the result for
 * the chosen mode and passes a factory cloned with the chosen settings provider to Worker.DoWork.
 * Each error goes through WriteError, which prints it and stores the exit code in the static
 * errorCodeExit that Main returns; Usage tries an HTML page through DisplayRichHelp before
 * printing plain text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using SelveNor.Documentation;
using SelveNor.FTA;
using SelveNor.Settings;
using System.Net;

namespace SelveNor
{
    /// <summary>
    /// Holds only static members. The one piece of state its methods share is errorCodeExit, which
    /// WriteError writes and Main reads.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Command words that FromCommand matches exactly and case-sensitively. The same constants
        /// name the HTML help files in DisplayRichHelp and appear in the command list from
        /// GetUseHelpString.
        /// </summary>
        const string COMMAND_SEND = "send";
        const string COMMAND_FILEDROP = "filedrop";
        const string COMMAND_FILELINK = "filelink";
        const string COMMAND_FILEDROPAUTH = "filedrop_auth";
        const string COMMAND_REQUESTFILE = "request_file";
        const string COMMAND_DOWNLOAD = "download";
        const string COMMAND_APIKEY = "retreive_api_key";
        const string COMMAND_HELP = "help";

        /// <summary>
        /// The numeric values are the process exit codes Main returns, so changing one changes what
        /// calling scripts see.
        /// </summary>
        enum ErrorCode
        {
            Success = 0,
            FileNotFound = 1,
            ServerConnectionError = 2,
            AuthenticationFailed = 3,
            APIDisabled = 4, 
            RuntimeError = 98,
            WrongParameters = 99,
        }
        /// <summary>
        /// Starts at Success (0) as a static default. Only WriteError assigns it, and only with a
        /// non-Success code, so the last failure reported wins.
        /// </summary>
        static ErrorCode errorCodeExit;

        /// <summary>
        /// Entry point. The exit code is whatever the last failing WriteError stored in
        /// errorCodeExit, and stays 0 (Success) if nothing failed. Run catches its own
        /// exceptions, so the finally block mainly ensures the class factory is shut down on every
        /// path before the code is returned.
        /// </summary>
        static int Main(string[] args)
        {
            try
            {
                Run(args);
            }
            finally
            {
                ClassFactory.Shutdown();
            }
            return (int)errorCodeExit;
        }

        /// <summary>
        /// Formats with the current culture, so numbers and dates in messages follow the user's
        /// locale. A few call sites pass InvariantCulture explicitly instead.
        /// </summary>
        internal static string Format(string format, params object[] parameters)
        {
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, format, parameters);
        }

        /// <summary>
        /// Registers an initializer so that each IFileContentDownloader the factory builds gets
        /// AllowLocalFileSystem set. It then starts tracing and returns that handle, which the
        /// using block in Run disposes after all work is done.
        /// </summary>
        static IDisposable InitializeClassFactory(IClassFactory factory)
        {
            factory.RegisterInitializer<IFileContentDownloader>((c, a) =>
            {
                a.AllowLocalFileSystem = true;
            });
            return factory.TracingModule.StartTracing(null);
        }

        static void Run(string[] args)
        {
            // Stays false only where nothing was handled: no arguments, or an early return after a
            // parse or validation error. In those cases the closing block prints the version
            // banner and the command list.
            bool helpOnly = false;
            try
            {
                // Bootstrap has to run before ClassFactory.Instance is read, and
                // InitializeClassFactory on the next line reads it.
                ClassFactory.Bootstrap(new WindowsBootstrapper());
                using (InitializeClassFactory(ClassFactory.Instance))
                {
                    // Uses the factory's policy object when it is a GenericEnvironmentInformation,
                    // otherwise a new one. The same instance is stored in Utils.EnvironmentInfo,
                    // so the later /k switch and the verbose flag reach every reader of that
                    // property.
                    var environmentInfo = ClassFactory.Instance.CreatePolicy<IEnvironmentInformation>() as GenericEnvironmentInformation ?? new GenericEnvironmentInformation();
                    environmentInfo.AllowInsecureHttps = false;
                    Utils.EnvironmentInfo = environmentInfo;
                    environmentInfo.IsStandAloneApplication = true;

                    // A null or empty argument list skips all work and leaves helpOnly false. The
                    // run then ends with the banner and usage summary and exit code
                    // WrongParameters.
                    if (args != null && args.Length != 0)
                    {
                        var settingsProvider = ClassFactory.Instance.SettingsProvider;
                        var settings = settingsProvider.CurrentSettings;
                        // Recipient validation starts as on here; /validate_recipients can replace
                        // it with false.
                        settings.ValidateRecipientsOverride = true;

                        bool anyFile = false;
                        Uri filedropUrl = null;

                        // The worker gathers every parsed option. It is disposed when the block
                        // ends, whether or not DoWork ran.
                        using (var worker = new Worker())
                        {
                            // process command line parameters
                            worker.Mode = ConsoleOutputMode.NormalVerbose;
                            // Notification defaults to sending a message; /n later stops the send
                            // through worker.NoSend rather than through these options.
                            SendMessageOptions sendMessageOptions = new SendMessageOptions();
                            sendMessageOptions.NotifyRecipients = NotifyRecipientMode.SendMessage;
                            // Credential checking starts at NoCheck. /url, /api_key, /u and /p
                            // raise it as they are parsed.
                            worker.NeedCheckCredentials = CheckCredentialsMode.NoCheck;
                            worker.DeleteAfterUpload = false;
                            // Expiry starts at the current time, and expiresAfter is added to it
                            // once after parsing. With neither /expires nor /days the result is
                            // now plus the settings' DefaultDaysExpiration days.
                            sendMessageOptions.ExpiresAt = DateTime.Now;
                            // files is the worker's own list, so later checks such as files.Count
                            // and the /a switch see whatever AddFile put there.
                            var files = worker.Files;
                            var expiresAfter = TimeSpan.FromDays(settings.DefaultDaysExpiration);
                            string keyForFiledrop = null;
                            worker.GetApiKeyParameter = null;

                            // A queue lets the help branch Peek at the next token without
                            // consuming it.
                            var pendingArgs = new Queue<string>(args);

                            // Pre-scan: an exact /c:v anywhere, in any case, turns on extended
                            // verbose before parsing starts, so earlier tokens are already handled
                            // in that mode. Longer spellings such as /c:verbose are not caught
                            // here, and a later /c switch in the loop still overrides it.
                            if (args.Any(a => string.Equals(a, "/c:v", StringComparison.OrdinalIgnoreCase)))
                                worker.Mode = ConsoleOutputMode.ExtendedVerbose;

                            for (; pendingArgs.Count > 0; )
                            {
                                var arg = pendingArgs.Dequeue();
                                // Empty tokens are skipped. A token of only spaces is not skipped;
                                // it trims to an empty command name and is reported as unknown.
                                if (string.IsNullOrEmpty(arg))
                                    continue;
                                string parName = null;

                                // For bare words the trimmed token is the command name. For
                                // switches this value is replaced by the text after the colon, or
                                // kept whole when there is no colon.
                                string parValue = arg.Trim();

                                // Reads parValue when called, not when created, so it sees the
                                // value split off below. Only lowercase 'on' and 'off' are
                                // accepted. Anything else writes an error and returns null, and
                                // every caller stops the run when it gets null.
                                Func<bool?> GetOnOffSwitch = () =>
                                    {
                                        switch (parValue)
                                        {
                                            case "on": return true;
                                            case "off": return false;
                                            default:
                                                WriteError(string.Format("ERROR {0}: parameter {1} must be 'on' or 'off'", arg, parValue), ErrorCode.WrongParameters);
                                                return null;
                                        }
                                    };

                                if (arg[0] == '/')
                                {
                                    // colon > 1 needs at least one character between the slash and
                                    // the colon. For /chunk:512 the name is chunk and the value is
                                    // 512. For /w with no colon the name is w and parValue keeps
                                    // the whole trimmed token "/w".
                                    var colon = arg.IndexOf(':');
                                    if (colon > 1)
                                    {
                                        parName = arg.Substring(1, colon - 1).Trim();
                                        parValue = arg.Substring(colon + 1).Trim();
                                    }
                                    else
                                    {
                                        parName = arg.Substring(1);
                                    }
                                }
                                else
                                {
                                    // Bare words select the mode, and a later command word
                                    // replaces an earlier one. Mode-dependent switches check the
                                    // mode that is current when they are parsed, so the command
                                    // word has to come before switches such as /download_password.
                                    var command = FromCommand(parValue);
                                    if (command.WorkerMode.HasValue)
                                    {
                                        worker.WorkerMode = command.WorkerMode.Value;
                                    }
                                    else if (command.IsHelp)
                                    {
                                        // Help ends parsing. At most one following token is looked
                                        // at, and it must be a command name. With no following
                                        // token helpTopic has no mode, and Usage(null) prints the help
                                        // for every mode.
                                        worker.WorkerMode = WorkerMode.None;
                                        var nextParam = pendingArgs.Count > 0 ? pendingArgs.Peek() : null;
                                        var helpTopic = FromCommand(nextParam);
                                        if (!string.IsNullOrEmpty(nextParam) && !helpTopic.WorkerMode.HasValue)
                                        {
                                            WriteError(Format("Unknown parameter for Help command: {0}. {1}", nextParam, GetUseHelpString()),
                                                errorCode: ErrorCode.WrongParameters);
                                        }
                                        else
                                        {
                                            Usage(helpTopic.WorkerMode);
                                        }
                                        // Setting helpOnly here suppresses the closing banner even
                                        // when the help topic was unknown and an error was
                                        // written.
                                        helpOnly = true;
                                        break;
                                    }
                                    else
                                    {
                                        // Any bare word that is not a command ends the run. The
                                        // early return leaves helpOnly false, so the general usage
                                        // is printed after the error.
                                        WriteError(Format("ERROR {0}: unknown command", parValue), errorCode: ErrorCode.WrongParameters);
                                        return;
                                    }
                                }

                                // parName is null only for command words, which the branch above
                                // already handled.
                                if (parName != null)
                                {
                                    if (parName != "save" && string.IsNullOrEmpty(parName))
                                    {
                                        WriteError(Format("ERROR {0}: no value specified", arg), errorCode: ErrorCode.WrongParameters);
                                        return;
                                    }

                                    // Switch names are compared after lowercasing, so /TO:x and
                                    // /to:x behave alike.
                                    switch (parName.ToLowerInvariant())
                                    {
                                        // Common authentication parameters

                                        case "url":
                                            // In anonymous FileDrop mode the url is kept apart in
                                            // filedropUrl and later used to fetch that drop's
                                            // settings. In every other mode it becomes the
                                            // settings' base url. Which branch runs depends on the
                                            // filedrop command coming before /url.
                                            if (worker.WorkerMode == WorkerMode.FileDropAnonymous)
                                            {
                                                if (!Uri.TryCreate(parValue, UriKind.Absolute, out filedropUrl))
                                                {
                                                    WriteError(Format("ERROR: '{0}' is not a valid url", parValue), errorCode: ErrorCode.AuthenticationFailed);
                                                    return;
                                                }
                                            }
                                            else
                                            {
                                                settings.DefaultBaseUrl = parValue;
                                                // Only raises the mode from NoCheck, so a /u or /p
                                                // seen earlier keeps Logon.
                                                if (worker.NeedCheckCredentials == CheckCredentialsMode.NoCheck)
                                                    worker.NeedCheckCredentials = CheckCredentialsMode.InitWithKey;
                                            }
                                            break;
                                        case "api_key":
                                            // The credential mode follows the last credential
                                            // switch: /api_key after /u gives InitWithKey, and /u
                                            // or /p after /api_key gives Logon.
                                            settings.PersistedApiKey = parValue;
                                            worker.NeedCheckCredentials = CheckCredentialsMode.InitWithKey;
                                            break;
                                        case "u":
                                            settings.UserName = parValue;
                                            worker.NeedCheckCredentials = CheckCredentialsMode.Logon;
                                            break;
                                        case "p":
                                            worker.LoginWithPassword = parValue;
                                            worker.NeedCheckCredentials = CheckCredentialsMode.Logon;
                                            break;

                                        // Common options

                                        case "r":
                                            // /r adds an attachment that is already uploaded, by
                                            // its ID, so the FileData carries no source path.
                                            if (string.IsNullOrEmpty(parValue))
                                            {
                                                WriteError(Format("ERROR: attachmentID not specified with '{0}' ", arg), errorCode: ErrorCode.WrongParameters);
                                                return;
                                            }
                                            worker.AddFile(new FileData
                                                {
                                                    AttachmentID = parValue,
                                                });
                                            break;
                                        case "w":
                                            worker.WaitForAttachments = true;
                                            break;
                                        // Only the first letter of the value counts,
                                        // case-insensitively, so /c:s and /c:silent both give
                                        // Silent. An empty value or an unlisted letter leaves the
                                        // mode unchanged.
                                        case "c":
                                            if (string.IsNullOrEmpty(parValue))
                                                break;
                                            switch (char.ToLowerInvariant(parValue[0]))
                                            {
                                                case 's':
                                                    worker.Mode = ConsoleOutputMode.Silent;
                                                    break;
                                                case 'n':
                                                    worker.Mode = ConsoleOutputMode.NormalVerbose;
                                                    break;
                                                case 'v':
                                                    worker.Mode = ConsoleOutputMode.ExtendedVerbose;
                                                    break;
                                                case 'a':
                                                    worker.Mode = ConsoleOutputMode.AttachmentIdOnly;
                                                    break;
                                                case 'm':
                                                    worker.Mode = ConsoleOutputMode.MessageOnly;
                                                    break;
                                            }
                                            break;
                                        case "nochunk":
                                            // Clears chunking. Of /nochunk and /chunk, whichever
                                            // comes last decides ChunkLength.
                                            worker.ChunkLength = null;
                                            break;
                                        case "chunk":
                                            {
                                                long chunk;
                                                // The value is in kilobytes: /chunk:1024 gives 1024
                                                // * 1024 = 1048576 bytes. Zero, negative numbers and
                                                // non-numbers are rejected.
                                                if (long.TryParse(parValue, out chunk) && chunk > 0)
                                                {
                                                    worker.ChunkLength = chunk * 1024;
                                                }
                                                else
                                                {
                                                    WriteError(Format("ERROR {1}: value '{0}' is not a valid option for /chunk switch; you need to specify size of chunk in Kb, like /chunk:1024 for chunk upload of 1024", parValue, arg), errorCode: ErrorCode.WrongParameters);
                                                    return;
                                                }
                                            }
                                            break;
                                        case "save":
                                            // /save clears NoSave, so changed credentials may be
                                            // persisted. The FileDrop modes set NoSave back to
                                            // true during validation.
                                            worker.NoSave = false;
                                            break;
                                        case "getapikey":
                                            // Allowed only while the mode is still UploadAndSend
                                            // or already GetApiKey, and then forces GetApiKey. An
                                            // earlier command word for any other mode therefore
                                            // makes it an error.
                                            if (worker.WorkerMode != WorkerMode.UploadAndSend &&
                                                worker.WorkerMode != WorkerMode.GetApiKey)
                                            {
                                                WriteError(Format("ERROR: {0} is incompatible with mode {1}", parName, worker.WorkerMode), errorCode: ErrorCode.WrongParameters);
                                                return;
                                            }
                                            if (string.IsNullOrEmpty(parValue))
                                            {
                                                WriteError(Format("ERROR: specify non-empty value for {0}", parName), errorCode: ErrorCode.WrongParameters);
                                                return;
                                            }
                                            worker.GetApiKeyParameter = parValue;
                                            worker.WorkerMode = WorkerMode.GetApiKey;
                                            break;

                                        case "toleratereadsettingsfailure":
                                            worker.TolerateReadSettingsFailure = true;
                                            break;

                                        // Mode switches
                                        case "filerequest":
                                            // Switch form of the request_file command. It is
                                            // accepted in the same two modes and leaves
                                            // FileRequest set.
                                            if (worker.WorkerMode != WorkerMode.UploadAndSend &&
                                                worker.WorkerMode != WorkerMode.FileRequest)
                                            {
                                                WriteError(Format("ERROR: {0} is incompatible with mode {1}", parName, worker.WorkerMode), errorCode: ErrorCode.WrongParameters);
                                                return;
                                            }

                                            worker.WorkerMode = WorkerMode.FileRequest;

                                            break;

                                        case "filedrop_key":
                                            // The key is stored before the mode check. On a mode
                                            // conflict the run ends anyway; on success validation
                                            // later copies it into settings.OnetimeApiKey.
                                            keyForFiledrop = parValue;
                                            if (worker.WorkerMode != WorkerMode.UploadAndSend &&
                                                worker.WorkerMode != WorkerMode.FileDropAuthenticated)
                                            {
                                                WriteError(Format("ERROR: {0} is incompatible with mode {1}", parName, worker.WorkerMode), errorCode: ErrorCode.WrongParameters);
                                                return;
                                            }
                                            worker.WorkerMode = WorkerMode.FileDropAuthenticated;
                                            break;

                                        // Download parameters

                                        case "downloadoverwrite":
                                        case "downloadOverwrite":
                                            worker.DownloadOverwrite = true;
                                            break;
                                        case "downloaddelete":
                                        case "downloadDelete":
                                            worker.DownloadDelete = true;
                                            break;
                                        case "maxfolderlength":
                                        case "maxFolderLength":
                                            int maxLength;
                                            // NumberStyles.None rejects signs, spaces and
                                            // thousands separators, so only plain digits parse.
                                            if (!int.TryParse(parValue, NumberStyles.None, CultureInfo.InvariantCulture, out maxLength) || maxLength <= 5 || maxLength >= 250)
                                            {
                                                WriteError(Format("ERROR {0}: you need to specify integer value between 5 and 250 inclusive", arg), errorCode: ErrorCode.WrongParameters);
                                                return;
                                            }
                                            worker.DownloadMaxFolderLength = maxLength;
                                            break;
                                        case "downloadto":
                                        case "downloadTo":
                                            if (string.IsNullOrEmpty(parValue))
                                            {
                                                WriteError(Format("ERROR {0}: you need to specify value", arg), errorCode: ErrorCode.WrongParameters);
                                                return;
                                            }   
                                            // Setting a download location also turns UploadAndSend
                                            // into Download, so /downloadTo on its own is enough
                                            // to start a download. In any mode other than those
                                            // two it is an error.
                                            worker.DownloadLocation = parValue;
                                            if (worker.WorkerMode == WorkerMode.UploadAndSend)
                                                worker.WorkerMode = WorkerMode.Download;
                                            else if (worker.WorkerMode != WorkerMode.Download)
                                            {
                                                WriteError(Format("ERROR {0}: you can only specify /n or /downloadTo switch and not both", arg), errorCode: ErrorCode.WrongParameters);
                                                return;
                                            }
                                            break;

                                        // Send parameters

                                        case "n": 
                                            // /n is accepted only for uploads and file requests.
                                            // It lifts the recipient requirement that validation
                                            // checks later for UploadAndSend.
                                            if (worker.WorkerMode == WorkerMode.UploadAndSend || worker.WorkerMode == WorkerMode.FileRequest)
                                            {
                                                worker.NoSend = true;
                                            }
                                            else
                                            {
                                                WriteError(Format("ERROR {0}: parameter not compatible with mode {1}", arg, worker.WorkerMode), errorCode: ErrorCode.WrongParameters);
                                                return;
                                            }
                                            break;

                                        case "k":
                                            // Sets AllowInsecureHttps on the shared environment
                                            // object, the one stored in Utils.EnvironmentInfo, so
                                            // every later reader of that property sees it.
                                            environmentInfo.AllowInsecureHttps = true;
                                            break;

                                        // FileLink switches start here

                                        case "download_password":
                                            // Each FileLink switch needs the filelink command
                                            // earlier in the argument list.
                                            if (worker.WorkerMode != WorkerMode.FileLink)
                                            {
                                                WriteError(Format("ERROR {0}: parameter not compatible with mode {1}", arg, worker.WorkerMode), errorCode: ErrorCode.WrongParameters);
                                                return;
                                            }
                                            // The password is stored as given; an empty value is
                                            // not rejected here.
                                            worker.FileLinkParameters.Password = parValue;
                                            break;

                                        case "require_authentication":
                                            if (worker.WorkerMode != WorkerMode.FileLink)
                                            {
                                                WriteError(Format("ERROR {0}: parameter not compatible with mode {1}", arg, worker.WorkerMode), errorCode: ErrorCode.WrongParameters);
                                                return;
                                            }
                                            // A null from GetOnOffSwitch means an error was
                                            // already written, so the run ends here.
                                            worker.FileLinkParameters.RequireAuthentication = GetOnOffSwitch();
                                            if (!worker.FileLinkParameters.RequireAuthentication.HasValue)
                                                return;
                                            break;

                                        case "download_receipt":
                                            if (worker.WorkerMode != WorkerMode.FileLink)
                                            {
                                                WriteError(Format("ERROR {0}: parameter not compatible with mode {1}", arg, worker.WorkerMode), errorCode: ErrorCode.WrongParameters);
                                                return;
                                            }
                                            worker.FileLinkParameters.RequestDownloadReceipt = GetOnOffSwitch();
                                            if (!worker.FileLinkParameters.RequestDownloadReceipt.HasValue)
                                                return;
                                            break;

                                        case "validate_recipients":
                                            // Replaces the default of true set before parsing.
                                            settings.ValidateRecipientsOverride = GetOnOffSwitch();
                                            if (!settings.ValidateRecipientsOverride.HasValue)
                                                return;
                                            break;

                                        case "download_permission":
                                        case "secure":
                                            // Values are matched case-insensitively. The
                                            // documented name SelectedAndDomain maps to
                                            // SpecifiedAndDomainUsers, and /secure and
                                            // /download_permission set the same option.
                                            switch (parValue.ToLowerInvariant())
                                            {
                                                case "anyauthenticated":
                                                    sendMessageOptions.SecureOption = SecureOption.AnyAuthenticated;
                                                    break;
                                                case "anyone":
                                                    sendMessageOptions.SecureOption = SecureOption.Anyone;
                                                    break;
                                                case "selectedandlocal":
                                                    sendMessageOptions.SecureOption = SecureOption.SpecifiedAndLocal;
                                                    break;
                                                case "selectedonly":
                                                    sendMessageOptions.SecureOption = SecureOption.SpecifiedOnly;
                                                    break;
                                                case "selectedanddomain":
                                                    sendMessageOptions.SecureOption = SecureOption.SpecifiedAndDomainUsers;
                                                    break;
                                                default:
                                                    WriteError(Format("ERROR {1}: value '{0}' is not a valid option for /secure switch", parValue, arg), errorCode: ErrorCode.WrongParameters);
                                                    return;
                                            }
                                            break;

                                        case "expires":
                                            DateTime? expiryDate = null;
                                            // Six characters are read as YYMMDD, with 2000 added
                                            // to the first two digits, so 07 becomes 2007.
                                            // Non-digits make int.Parse throw, and an impossible
                                            // month or day makes the DateTime constructor throw.
                                            // Both are swallowed and leave expiryDate null, which
                                            // is reported below.
                                            if (parValue.Length == 6)
                                            {
                                                try
                                                {
                                                    expiryDate = new DateTime(2000 + int.Parse(parValue.Substring(0, 2)), int.Parse(parValue.Substring(2, 2)), int.Parse(parValue.Substring(4)));
                                                }
                                                catch
                                                {
                                                    // invalid values
                                                }
                                            }
                                            if (!expiryDate.HasValue)
                                            {
                                                WriteError(Format("ERROR {1}: value '{0}' is not a date in YYMMDD format", parValue, arg), errorCode: ErrorCode.WrongParameters);
                                                return;
                                            }
                                            sendMessageOptions.ExpiresAt = expiryDate.Value;
                                            // An explicit date zeroes the relative offset, so
                                            // ExpiresAt stays at midnight of that date. A /days
                                            // switch after /expires sets the offset again and it
                                            // is added to the date: /days:3 after /expires gives
                                            // three days past the given date.
                                            expiresAfter = TimeSpan.Zero;
                                            break;

                                        case "expires_after_downloads":

                                            int downloads;
                                            // Must be at least 1; the count goes to the message
                                            // options unchanged.
                                            if (!int.TryParse(parValue, out downloads) || downloads <= 0)
                                            {
                                                WriteError(Format("ERROR {1}: value '{0}' is not a positive number", parValue, arg), errorCode: ErrorCode.WrongParameters);
                                                return;
                                            }
                                            sendMessageOptions.ExpiresAfterDownloads = downloads;

                                            break;

                                        case "days":
                                            int days;
                                            // Zero is allowed and, without /expires, makes
                                            // ExpiresAt the current time. /days:7 gives now plus
                                            // seven days. After /expires the days are added to
                                            // that date instead.
                                            if (!int.TryParse(parValue, out days) || days < 0)
                                            {
                                                WriteError(Format("ERROR {1}: value '{0}' is not a non-negative number", parValue, arg), errorCode: ErrorCode.WrongParameters);
                                                return;
                                            }
                                            expiresAfter = TimeSpan.FromDays(days);
                                            break;

                                        case "f":
                                            // The value is split into a folder and a file-name
                                            // pattern, so wildcards work only in the last part.
                                            // For data\*.txt the folder data is searched for
                                            // *.txt, and a bare report.pdf is looked up in the
                                            // current folder. Subfolders are not searched.
                                            string dir = Path.GetDirectoryName(parValue);
                                            string pattern = Path.GetFileName(parValue);
                                            if (string.IsNullOrEmpty(dir))
                                                dir = ".";
                                            // Directory.GetFiles throws when the folder does not
                                            // exist. That exception reaches the general catch and
                                            // is reported as RuntimeError, not FileNotFound.
                                            string[] foundFiles = Directory.GetFiles(dir, pattern, SearchOption.TopDirectoryOnly);
                                            if (foundFiles.Length == 0)
                                            {
                                                WriteError(Format("ERROR {1}: file '{0}' not found", parValue, arg), errorCode: ErrorCode.FileNotFound);
                                                return;
                                            }
                                            // Each match becomes its own FileData, in the order
                                            // GetFiles returns them.
                                            foreach (string s in foundFiles)
                                            {
                                                FileData file = new FileData
                                                    {
                                                        SourceFilePath = s,
                                                    };
                                                worker.AddFile(file);
                                            }
                                            break;

                                        case "sent_in_the_last":
                                            // Download mode must already be set, by the download
                                            // command or an earlier /downloadTo.
                                            if (worker.WorkerMode != WorkerMode.Download)
                                            {
                                                WriteError(Format("ERROR: {0} is incompatible with mode {1}; mode must be Download",
                                                    parName, worker.WorkerMode), errorCode: ErrorCode.WrongParameters);
                                                return;
                                            }
                                            // sent_in_the_last and sent_after share one nullable
                                            // filter, so whichever of them comes second is
                                            // rejected.
                                            if (worker.DownloadMessageRequestFilter.HasValue)
                                            {
                                                WriteError(Format("ERROR: {0} cannot be specified as download filter parameter has already been set. Use either sent_in_the_last OR sent_after, not both",
                                                    parName), errorCode: ErrorCode.WrongParameters);
                                                return;
                                            }
                                            int hours;
                                            // Only positive whole hours are accepted:
                                            // /sent_in_the_last:24 sets LastHours to 24.
                                            if (string.IsNullOrEmpty(parValue) || !int.TryParse(parValue, out hours) || hours <= 0)
                                            {
                                                WriteError(Format("ERROR: {0} must be positive integer, cannot parse '{1}' as positive integer",
                                                    parName, parValue), errorCode: ErrorCode.WrongParameters);
                                                return;
                                            }
                                            worker.DownloadMessageRequestFilter = new MessageRequestFilter
                                            {
                                                LastHours = hours
                                            };
                                            break;

                                        case "sent_after":
                                            if (worker.WorkerMode != WorkerMode.Download)
                                            {
                                                WriteError(Format("ERROR: {0} is incompatible with mode {1}; mode must be Download",
                                                    parName, worker.WorkerMode), errorCode: ErrorCode.WrongParameters);
                                                return;
                                            }
                                            if (worker.DownloadMessageRequestFilter.HasValue)
                                            {
                                                WriteError(Format("ERROR: {0} cannot be specified as download filter parameter has already been set. Use either sent_in_the_last OR sent_after, not both",
                                                    parName), errorCode: ErrorCode.WrongParameters);
                                                return;
                                            }
                                            DateTime? sinceDate = null;
                                            string reason = null;
                                            // Needs exactly eight characters as YYYYMMDD, parsed
                                            // with the invariant culture. A parse or DateTime
                                            // exception message is kept in reason and shown to the
                                            // user next to the format hint.
                                            if ((parValue ?? "").Length == 8)
                                            {
                                                try
                                                {
                                                    sinceDate = new DateTime(
                                                        int.Parse(parValue.Substring(0, 4), CultureInfo.InvariantCulture),
                                                        int.Parse(parValue.Substring(4, 2), CultureInfo.InvariantCulture),
                                                        int.Parse(parValue.Substring(6), CultureInfo.InvariantCulture));
                                                }
                                                catch (Exception e)
                                                {
                                                    reason = e.Message;
                                                }
                                            }
                                            else
                                                reason = "Value must have 8 digits exactly";
                                            if (!sinceDate.HasValue)
                                            {
                                                WriteError(string.Format(CultureInfo.CurrentCulture,
                                                    "ERROR: {1} is not valid value for {0}; expected date in YYYYMMDD format. {2}",
                                                    parName, parValue, reason), errorCode: ErrorCode.WrongParameters);
                                                return;
                                            }
                                            worker.DownloadMessageRequestFilter = new MessageRequestFilter
                                            {
                                                SinceDate = sinceDate
                                            };
                                            break;

                                        case "a":
                                            // /a renames the latest entry in the file list,
                                            // whichever switch added it (/f, /r or /folder), and
                                            // only once per entry. If /f matched several files,
                                            // only the last match gets the alias.
                                            if (files.Count == 0)
                                            {
                                                WriteError(Format("ERROR {0}: no file has been specified. Use /f before /a", arg), errorCode: ErrorCode.FileNotFound);
                                                return;
                                            }
                                            var fi = files[files.Count - 1];
                                            if (!string.IsNullOrEmpty(fi.Alias))
                                            {
                                                WriteError(Format("ERROR {0}: file alias {1} has already been specified for source file '{2}'. Use /f before /a, and /a can only be used once per /f", arg, fi.Alias, fi.SourceFilePath), errorCode: ErrorCode.WrongParameters);
                                                return;
                                            }
                                            fi.Alias = parValue;
                                            break;
                                        case "deleteafterupload":
                                        case "deleteAfterUpload":
                                            worker.DeleteAfterUpload = true;
                                            break;
                                        case "folder":
                                            // A missing folder is skipped without an error, and
                                            // only files directly inside the folder are added.
                                            // anyFile records that an existing folder was named
                                            // even if it was empty, so validation can report an
                                            // empty folder rather than missing files.
                                            var di = new DirectoryInfo(parValue);
                                            if (di.Exists)
                                            {
                                                foreach (var file in di.GetFiles())
                                                {
                                                    FileData fd = new FileData
                                                    {
                                                        SourceFilePath = file.FullName,
                                                    };
                                                    worker.AddFile(fd);
                                                }
                                                anyFile = true;
                                            }
                                            break;
                                        case "from":
                                            // Each address switch replaces its previous value, so
                                            // repeating /to keeps only the last list.
                                            worker.EmailFrom = ClassFactory.Instance.EmailParser.ParseEmail(parValue);
                                            break;
                                        case "to":
                                            worker.EmailTo = ClassFactory.Instance.EmailParser.ParseEmails(parValue);
                                            break;
                                        case "cc":
                                            worker.EmailCc = ClassFactory.Instance.EmailParser.ParseEmails(parValue);
                                            break;
                                        case "bcc":
                                            worker.EmailBcc = ClassFactory.Instance.EmailParser.ParseEmails(parValue);
                                            break;
                                        case "subject":
                                            worker.Subject = parValue;
                                            break;
                                        case "msg":
                                            // A non-empty Message means /msg or /msgfile already
                                            // ran. An empty /msg value does not block a later one.
                                            if (!string.IsNullOrEmpty(worker.Message))
                                            {
                                                WriteError(Format("ERROR {0}: message has already been specified. Use /msg or /msgfile only once", arg), errorCode: ErrorCode.WrongParameters);
                                                return;
                                            }
                                            worker.Message = parValue;
                                            break;
                                        case "msgfile":
                                            if (!string.IsNullOrEmpty(worker.Message))
                                            {
                                                WriteError(Format("ERROR {0}: message has already been specified. Use /msg or /msgfile only once", arg), errorCode: ErrorCode.WrongParameters);
                                                return;
                                            }
                                            if (!File.Exists(parValue))
                                            {
                                                WriteError(Format("ERROR {1}: file '{0}' not found", parValue, arg), errorCode: ErrorCode.FileNotFound);
                                                return;
                                            }
                                            // The whole file becomes the message text, read by
                                            // File.ReadAllText with its default encoding
                                            // detection.
                                            worker.Message = File.ReadAllText(parValue);
                                            break;
                                        case "bcc_myself":
                                            worker.BccMyself = true;
                                            break;
                                        case "multiuse":
                                            worker.Multiuse = true;
                                            break;
                                        default:
                                            // In verbose mode the usage for the current raw worker
                                            // mode is printed before the error. Usage also writes
                                            // through WriteError with WrongParameters.
                                            if( worker.IsVerbose )
                                                Usage(worker.WorkerModeRaw);
                                            WriteError(Format("ERROR: unknown parameter {0}", arg), errorCode: ErrorCode.WrongParameters);
                                            return;
                                    }
                                }
                            }

                            // Verbose logging follows the console mode left after all /c switches.
                            environmentInfo.VerboseLoggingEnabled = worker.IsVerbose;

                            // Adds the relative offset exactly once to the base, which is either
                            // the start time or the /expires date.
                            sendMessageOptions.ExpiresAt = sendMessageOptions.ExpiresAt.Value.Add(expiresAfter);

                            // check parameters and change settings accordingly
                            bool needAnyFile = false;
                            // Per-mode checks run once all switches are known. Modes with no case
                            // here, such as GetApiKey and None after help, pass through with
                            // needAnyFile false.
                            switch (worker.WorkerMode)
                            {
                                case WorkerMode.Download:
                                    // check parameters for Download mode
                                    if (string.IsNullOrEmpty(worker.DownloadLocation))
                                    {
                                        WriteError(Format("ERROR: /downloadTo must be specified"), errorCode: ErrorCode.WrongParameters);
                                        return;
                                    }
                                    break;
                                case WorkerMode.FileDropAnonymous:
                                    if (filedropUrl == null)
                                    {
                                        WriteError(Format("ERROR: /url must be specified"), errorCode: ErrorCode.WrongParameters);
                                        return;
                                    }
                                    if (!worker.AllSenders.Any())
                                    {
                                        WriteError(Format("ERROR: /from must be specified as a valid email address"), errorCode: ErrorCode.WrongParameters);
                                        return;
                                    }
                                    // check parameters for FileDrop mode
                                    using (var uploader = new Uploader(ClassFactory.Instance))
                                    {
                                        worker.SetUploader(uploader);
                                        settings = uploader.GetFileDropInfo(filedropUrl);
                                    }
                                    settingsProvider = new SelveNor.Settings.SettingsProviderStatic(settings);
                                    // NoSave and NoCheck override any earlier /save or credential
                                    // switches for the anonymous drop.
                                    worker.NoSave = true;
                                    worker.NeedCheckCredentials = CheckCredentialsMode.NoCheck;
                                    needAnyFile = true;
                                    break;
                                case WorkerMode.FileLink:
                                    // check parameters for FileLink mode
                                    if (files.Count != 1)
                                    {
                                        WriteError(Format("ERROR: you need to specify one attachment only"), errorCode: ErrorCode.WrongParameters);
                                        return;
                                    }
                                    needAnyFile = true;
                                    break;
                                case WorkerMode.FileDropAuthenticated:
                                    // check parameters for FileDrop authenticated mode
                                    if (string.IsNullOrEmpty(keyForFiledrop))
                                    {
                                        WriteError(Format("Error: /filedrop_key must be specified"), errorCode: ErrorCode.AuthenticationFailed);
                                        return;
                                    }
                                    // The key goes into the settings object later handed to the
                                    // worker. NoCheck and NoSave override any earlier credential
                                    // or /save switches.
                                    settings.OnetimeApiKey = keyForFiledrop;
                                    worker.NeedCheckCredentials = CheckCredentialsMode.NoCheck;
                                    worker.NoSave = true;
                                    needAnyFile = true;
                                    break;
                                case WorkerMode.UploadAndSend:
                                    // Without /n at least one of /to, /cc or /bcc must be given;
                                    // these fields stay null until one of them is set.
                                    if (!worker.NoSend &&
                                        worker.EmailTo == null && worker.EmailCc == null && worker.EmailBcc == null)
                                    {
                                        WriteError(Format("ERROR: no emails specified. Specify at least one email with any of the following parameters: /to, /cc, /bcc"), errorCode: ErrorCode.WrongParameters);
                                        return;
                                    }
                                    needAnyFile = true;
                                    break;
                                case WorkerMode.FileRequest:
                                    // A file request needs exactly one /to address and a subject;
                                    // it needs no files.
                                    if (worker.EmailTo == null || worker.EmailTo.Length != 1)
                                    {
                                        WriteError(Format("ERROR: email not specified. Specify exactly one email with /to parameter"), errorCode: ErrorCode.WrongParameters);
                                        return;
                                    }
                                    if (string.IsNullOrEmpty(worker.Subject))
                                    {
                                        WriteError(Format("ERROR: subject not specified. Specify it with /subject parameter"), errorCode: ErrorCode.WrongParameters);
                                        return;
                                    }
                                    break;
                            }
                            // anyFile picks the message. True means /folder named existing but
                            // empty folders; false means no file switch was given at all.
                            if (needAnyFile && files.Count == 0)
                            {
                                if (!anyFile)
                                {
                                    WriteError(Format("ERROR: no files specified. Specify at least one source file with parameter /f, or attachment with /a, or folder with /folder"), errorCode: ErrorCode.WrongParameters);
                                }
                                else
                                {
                                    WriteError(Format("Specified upload folder is empty, no work will be done"), errorCode: ErrorCode.FileNotFound);
                                }
                                return;
                            }
                            // Checked for every mode, using the settings as they stand after /url
                            // or after the FileDrop replacement.
                            if (settings.ResolveUri() == null)
                            {
                                WriteError(Format("ERROR: server uri not specified. Please use /url parameter, or make sure you have specified default parameters through Windows Agent"), errorCode: ErrorCode.AuthenticationFailed);
                                return;
                            }

                            // check parameters end
                            if (worker.WorkerMode != WorkerMode.None)
                            {
                                worker.SendMessageOptions = sendMessageOptions;
                                // The options and settings are attached only now, after all
                                // switches and checks have changed them.
                                worker.Settings = settings;

                                // Only providers that implement ISettingsNoSave receive the NoSave
                                // flag.
                                var noSaveProvider = settingsProvider as ISettingsNoSave;
                                if (noSaveProvider != null)
                                    noSaveProvider.NoSave = worker.NoSave;
                                // The worker runs against a clone of the factory built on the
                                // chosen provider, which for anonymous FileDrop is the static one
                                // created above.
                                var factory2 = ((ClassFactory)ClassFactory.Instance).CloneWithSettings(settingsProvider);

                                worker.DoWork(factory2);
                                // Marks the run as handled so the closing usage banner is not
                                // printed.
                                helpOnly = true;
                            }
                        }
                    }
                }
            }

            catch (UploadException ue)
            {
                // Upload failures map to exit codes: API disabled gives 4, key or password
                // problems give 3, an invalid url gives 2, and any other code gives 98.
                switch (ue.ErrorCode)
                {
                    case UploadErrorCode.ApiDisabled:
                        WriteError(ue.Message, ErrorCode.APIDisabled);
                        break;
                    case UploadErrorCode.InvalidApiKey:
                    case UploadErrorCode.NoApiKey:
                    case UploadErrorCode.InvalidPassword:
                        WriteError(ue.Message, ErrorCode.AuthenticationFailed);
                        break;
                    case UploadErrorCode.InvalidUrl:
                        WriteError(ue.Message, ErrorCode.ServerConnectionError);
                    break;
                    default:
                        WriteError(ue.Message, ErrorCode.RuntimeError);
                        break;
                }
                helpOnly = true;
            }
            catch (WebException we)
            {
                // The full exception, with its stack, goes to the trace listeners; the console
                // gets only the message.
                Trace.TraceError(we.ToString());
                WriteError(we.Message, ErrorCode.ServerConnectionError);
                helpOnly = true;
            }
            catch (Exception ex)
            {
                // Anything else, including file-system errors from /f, /folder or /msgfile, ends
                // as RuntimeError.
                Trace.TraceError(ex.ToString());
                WriteError(ex.Message, ErrorCode.RuntimeError);
                helpOnly = true;
            }
            // Reached when there are no arguments and after any early return. It prints the banner
            // and command list and sets the exit code to WrongParameters through WriteError.
            if (!helpOnly)
            {
                WriteError(Format("{0}\r\n{1}", GetConsoleWelcomeString(), GetUseHelpString()), ErrorCode.WrongParameters);
            }
        }

        private static string GetUseHelpString()
        {
            // Joined with the platform newline. Different tab counts line up the descriptions
            // after command names of different lengths.
            return string.Join(Environment.NewLine, new[]
                {
                    "usage: ZendaRex <command> <args>",
                    "",
                    "List of commands:",
                    Format("\t{0}\t\t\tUpload and send file(s)", COMMAND_SEND),
                    Format("\t{0}\t\tUpload file to filedrop", COMMAND_FILEDROP),
                    Format("\t{0}\t\tCreate FileLink", COMMAND_FILELINK),
                    Format("\t{0}\t\tCreate file request", COMMAND_REQUESTFILE),
                    Format("\t{0}\t\tDownload files from appliance", COMMAND_DOWNLOAD),
                    Format("\t{0}\tGet API key for user", COMMAND_APIKEY),
                    "",
                    "Use ZendaRex help [command] for more information on a specific command.",
                });
            
        }

        /// <summary>
        /// Exact, case-sensitive match. Any other value, including null from an empty help
        /// lookahead, gives default(ParameterMode), whose WorkerMode has no value and whose IsHelp
        /// is false. Run treats that as an unknown command, or as help for all modes.
        /// </summary>
        private static ParameterMode FromCommand(string command)
        {
            switch (command)
            {
                case COMMAND_SEND:
                    return new ParameterMode { WorkerMode = WorkerMode.UploadAndSend };
                case COMMAND_REQUESTFILE:
                    return new ParameterMode { WorkerMode = WorkerMode.FileRequest };
                case COMMAND_FILEDROP:
                    return new ParameterMode { WorkerMode = WorkerMode.FileDropAnonymous };
                case COMMAND_FILEDROPAUTH:
                    return new ParameterMode { WorkerMode = WorkerMode.FileDropAuthenticated };
                case COMMAND_FILELINK:
                    return new ParameterMode { WorkerMode = WorkerMode.FileLink };
                case COMMAND_DOWNLOAD:
                    return new ParameterMode { WorkerMode = WorkerMode.Download };
                case COMMAND_APIKEY:
                    return new ParameterMode { WorkerMode = WorkerMode.GetApiKey };
                case COMMAND_HELP:
                    return new ParameterMode { IsHelp = true };
                default:
                    return default(ParameterMode);
            }
        }

        /// <summary>
        /// Always prints through Worker.WriteError. The default Success argument lets callers print
        /// text without touching the exit code.
        /// </summary>
        private static void WriteError(string msg, ErrorCode errorCode = ErrorCode.Success)
        {
            Worker.WriteError(msg);

            if (errorCode != ErrorCode.Success)
                errorCodeExit = errorCode;
        }

        /// <summary>
        /// The version comes from the metadata of the running assembly.
        /// </summary>
        private static string GetConsoleWelcomeString()
        {
            return
                string.Format("ZendaRex version {0}", Assembly.GetExecutingAssembly().GetName().Version);
        }

        /// <summary>
        /// Returns true only once the HTML page is written and Process.Start has been called
        /// without throwing. The using disposes the returned Process handle at once and does not
        /// wait for the viewer. Modes with no HTML, such as FileDropAuthenticated, return false, so
        /// Usage prints text.
        /// </summary>
        private static bool DisplayRichHelp(WorkerMode mode)
        {
            string filePath = null;
            try
            {
                string html = null;
                var parameter = COMMAND_HELP;
                switch (mode)
                {
                    case WorkerMode.UploadAndSend:
                        html = HtmlFile.ZendaRex_Send;
                        parameter = COMMAND_SEND;
                        break;
                    case WorkerMode.Download:
                        html = HtmlFile.ZendaRex_Download;
                        parameter = COMMAND_DOWNLOAD;
                        break;
                    case WorkerMode.FileDropAnonymous:
                        html = HtmlFile.ZendaRex_FileDrop;
                        parameter = COMMAND_FILEDROP;
                        break;
                    case WorkerMode.FileLink:
                        html = HtmlFile.ZendaRex_FileLink;
                        parameter = COMMAND_FILELINK;
                        break;
                    case WorkerMode.FileRequest:
                        html = HtmlFile.ZendaRex_FileRequest;
                        // FileRequest and GetApiKey pages are named after their switch names
                        // rather than command constants.
                        parameter = "filerequest";
                        break;
                    case WorkerMode.GetApiKey:
                        html = HtmlFile.ZendaRex_GetApiKey;
                        parameter = "getapikey";
                        break;
                }
                if (!string.IsNullOrEmpty(html))
                {
                    // Pages go to a fixed folder under the temp path, one file per name, for
                    // example send.html. An existing file is overwritten each time.
                    var folder = Path.Combine(Path.GetTempPath(), "HtmlHelp", "ZendaRex");

                    filePath = Path.Combine(folder, parameter + ".html");

                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }

                    File.WriteAllText(filePath, html);
                    if (File.Exists(filePath))
                    {
                        using (Process.Start(filePath))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors while writing or opening the page are printed and swallowed, and the
                // false return makes Usage fall back to text.
                Console.WriteLine(Format("Unable to execute help file: {0}. Help file path is '{1}'", e.Message, filePath));
            }
            return false;
        }

        private static void Usage(WorkerMode? mode)
        {
            // A specific mode tries the HTML page first and returns if it opened. A null mode
            // always prints every section as text.
            if (mode.HasValue && DisplayRichHelp(mode.Value))
                return;

            // Used only in the help text, as the documented default of /maxFolderLength.
            const int MaxFolderLength = 200;
            var sb = new StringBuilder();
            sb.AppendLine(GetConsoleWelcomeString());
            // A null mode prints every section; a given mode prints only the sections that match
            // it. The common authentication and common parameter blocks are printed in all cases.
            if (mode == null || mode == WorkerMode.Download)
            {
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "To download files: ZendaRex /downloadTo:folderMask [/maxFolderLength:{0}] [/url:url] [/api_key:api key] [/u:username] [/p:password] [/k] [/c:s[ilent]|v[erbose]] [/downloadOverwrite] [/downloadDelete] [/sent_in_the_last:HOURS]|[/sent_after:YYYYMMDD] ",
                    MaxFolderLength));
                sb.AppendLine();
            }
            if (mode == null || mode == WorkerMode.UploadAndSend)
            {
                sb.AppendLine(@"To send files: ZendaRex [/url:url] [/api_key:api key] [/u:username] [/p:password] /to:email [/cc:email] [/bcc:email] [/subject:subject] [/msg:message] [/msgfile:[drive:][path]filename] [/expires:YYMMDD] [/expires_after_downloads:N] [/days:D] [/secure:AnyAuthenticated|Anyone|SelectedAndLocal|SelectedAndDomain|SelectedOnly] [/k] [/n] [/validate_recipients:[on|off]] [/c:s[ilent]|v[erbose]|a[ttachment]|m[essage]] [/f:[drive:][path]filename [/a:alias]]|[/folder:[drive:][path]] [/deleteAfterUpload] [/r:attachmentid] [/f:[drive:][path]filename2 [/a:alias2]...] ");
                sb.AppendLine("Emails must be separated with comma or semicolon. You can also supply path to file containing emails, one per line.");
                sb.AppendLine();
            }
            if (mode == null || mode == WorkerMode.FileRequest)
            {
                sb.AppendLine(@"To send file request: ZendaRex /filerequest /to:email [/url:url] [/api_key:api key] [/u:username] [/p:password] /subject:subject [/msg:message] [/msgfile:[drive:][path]filename] [/expires:YYMMDD] [/multiuse] [/bcc_myself] [/k] [/n] [/c:s[ilent]|v[erbose]]");
                sb.AppendLine(@"/n - create url only, do not send message");
                sb.AppendLine();
            }
            if (mode == null || mode == WorkerMode.FileLink)
            {
                sb.AppendLine(@"To create FileLink: ZendaRex [/url:url] [/api_key:api key] [/u:username] [/p:password] [/expires:YYMMDD] [/days:D] [/k] [/download_password:password] [/download_receipt:[on|off]] [/require_authentication:[on|off]] [/c:m[inimal]|v[erbose]] [/f:[drive:][path]filename [/a:alias]]|[/folder:[drive:][path]] [/deleteAfterUpload]|[/r:attachmentid]] ");
                sb.AppendLine(@"By defaut, download_receipt and require_authentication parameters will be taken from group policy");
                sb.AppendLine(@"You have to specify one attachment only, either through upload process or through /r switch");
                sb.AppendLine();
            }
            if (mode == null || mode == WorkerMode.FileDropAnonymous)
            {
                sb.AppendLine(@"To send files through FileDrop: ZendaRex filedrop  /url:url /from:email  [/subject:subject] [/msg:message] [/msgfile:[drive:][path]filename] [/k] [/c:s[ilent]|v[erbose]|a[ttachment]|m[essage]] [/f:[drive:][path]filename [/a:alias]]|[/folder:[drive:][path]] [/deleteAfterUpload] [/r:attachmentid] [/f:[drive:][path]filename2 [/a:alias2]...] ");
                sb.AppendLine();
            }
            if (mode == null || mode == WorkerMode.GetApiKey)
            {
                sb.AppendLine("To get API key for specified user: ZendaRex /getapikey:user@domain.com [/url:url] [/api_key:api key] [/u:username] [/p:password] [/k] [/c:s[ilent]|v[erbose]]");
                sb.AppendLine();
            }
            sb.AppendLine(@"-- Common authentication parameters:");
            sb.AppendLine(@"/url: base url (optional, will use saved credentials if omitted)");
            sb.AppendLine(@"/api_key: api key (optional, will use saved credentials if omitted)");
            sb.AppendLine(@"/u: new user name (optional, will use saved credentials if omitted)");
            sb.AppendLine(@"/p: new password (optional, will use saved credentials if omitted)");
            sb.AppendLine(@"NOTE: new username and api key will be saved if used if you specify /save parameter");
            sb.AppendLine();

            sb.AppendLine(@"-- Common parameters:");
            sb.AppendLine(@"/k disable HTTPS validation");
            sb.AppendLine(@"/w wait for validation of uploaded files");
            sb.AppendLine(@"/c: what to write to console: [n]ormal, [s]ilent, v[erbose], [a]ttachments only, or [m]essage only");
            sb.AppendLine(@"/toleratereadsettingsfailure ignores any error while attempting to read settings from the server (and use cached settings)");
            sb.AppendLine();

            if (mode == null || mode == WorkerMode.Download)
            {
                sb.AppendLine(@"-- Download parameters:");
                sb.AppendLine("/downloadTo: folder to download, C:\\DOWNLOADS\\%YY%\\%MM%\\%DD%\\%DOMAIN:100%\\%SENDER:50%\\%SUBJECT:50%");
                sb.AppendLine("Escape literal % as %%");
                sb.AppendLine("YYYY=4 digits, YY,MM,DD= 2 digits (zero-padded), M,D = 1 or 2 digits (no padding)");
                sb.AppendLine("[DOMAIN|SENDER|SUBJECT]:XXX means cropping string to XXX digits (optional)");
                sb.AppendLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "/maxFolderLength: crop folder name to specified length (default is {0})", MaxFolderLength));
                sb.AppendLine("/downloadOverwrite overwrite any files while downloading");
                sb.AppendLine("/downloadDelete delete files from the server after they have been successfully downloaded");
                sb.AppendLine("/sent_after:YYYYMMDD only download files that have been uploaded after specified date in YYYYMMDD format");
                sb.AppendLine("/sent_in_the_last:HOURS only download files that have been upload in the last specified HOURS");
                sb.AppendLine();
            }
            if (mode == null || mode == WorkerMode.UploadAndSend)
            {
                sb.AppendLine(@"-- Send parameters:");
                sb.AppendLine(@"/f: file path to upload");
                sb.AppendLine(@"/a: set file name after uploading");
                sb.AppendLine(@"NOTE: you can use /f and /a as many times as necessary");
                sb.AppendLine(@"/folder: folder path to upload");
                sb.AppendLine(@"NOTE: you can use /folder as many times as necessary, but email will not be sent if they are all empty");
                sb.AppendLine(@"/deleteAfterUpload delete files after files have been uploaded");
                sb.AppendLine(@"NOTE: if email needs to be sent, files will be deleted after email has been sent, not after they've been uploaded");
                sb.AppendLine(@"/to: comma separated list of recipients -  address@domain.com,address2@domain.com");
                sb.AppendLine(@"/cc: comma separated list of CC'd recipients -  address@domain.com,address2@domain.com");
                sb.AppendLine(@"/bcc: comma separated list of BCC'd recipients -  address@domain.com,address2@domain.com");
                sb.AppendLine(@"NOTE: at least one recipient must be specified");
                sb.AppendLine(@"/subject: optional subject of the email message");
                sb.AppendLine(@"/msg: optional message of the email message");
                sb.AppendLine(@"/msgfile: read email message from the specified file, HTML");
                sb.AppendLine(@"NOTE: /msg and /msghtml are mutually exclusive");
                sb.AppendLine(@"/expires: date when attachments expire, in YYMMDD format");
                sb.AppendLine(@"/days: attachments will expire in specified days. By default, 14 days.");
                sb.AppendLine(@"/secure: level of security. Options: AnyAuthenticated, Anyone, SelectedAndLocal, SelectedAndDomain, SelectedOnly. By default, SelectedOnly");
                sb.AppendLine(@"/n - upload attachments only, do not send message");
                sb.AppendLine(@"/validate_recipients: - 'on' to execute call to the server, 'off' not to execute; default is 'on'");
            }

            // Help is written as an error with WrongParameters, so a text help run exits with 99.
            // An HTML help run that opened exits with whatever code was stored before.
            WriteError(sb.ToString(), ErrorCode.WrongParameters);
        }
    }
}
