/*
 * Starts the desktop agent and routes command-line requests to one uploader service over WCF. Main
 * bootstraps the class factory and tracing, then calls ProcessArgs to hand the arguments to an
 * already reachable service; when that reports success the process ends at once. Otherwise it
 * hosts its own UploaderService, may run sign-in or the configuration dialog, starts the service,
 * calls ProcessArgs again on a thread-pool thread and runs a WinForms message loop with or without
 * the queue window. The static MainForm and UploaderService are read by the
 * environment-information initializer and by the debug helpers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using SelveNor.WCF;

namespace SelveNor
{
    static class Program
    {
        /// <summary>
        /// Assigned in Main before the service host is built, and in DebugShowProgressControl.
        /// </summary>
        internal static UploaderService UploaderService { get; private set; }

        /// <summary>
        /// The main form, if present.
        /// </summary>
        public static Form MainForm
        {
            get
            {
                return mainForm;
            }
        }

        /// <summary>
        /// Set by the using statement in Main; stays null until then.
        /// </summary>
        private static Form mainForm;

        [DllImport("user32.dll")]
        static extern bool SetProcessDPIAware();

        /// <summary>
        /// Returns true when the arguments were dealt with by a reachable service or an exit was
        /// requested, so the caller need not host a service itself. Any failure, including no
        /// endpoint, yields false unless an exit switch was seen.
        /// </summary>
        private static bool ProcessArgs(string[] args, bool treatEmptyParametersAsNonSilent)
        {
            IUploaderService uploaderService = null;
            bool exiting = false;
            bool handled = false;
            using (var wcfHelper = ClassFactory.Instance.CreatePolicy<WcfHelper>())
            {
                wcfHelper.UploaderFactory = ClassFactory.Instance.CreatePolicy<ConnectUploaderServiceFactory>();
                try
                {
                    uploaderService = wcfHelper.GetCachedUploaderService();
                    ArgProcessMode mode = ArgProcessMode.File;
                    var fileList = new List<FileSourceInfo>();
                    bool zipFiles = false;
                    bool? silentPointer = null;
                    // With the flag set and no arguments, silentPointer becomes false so a plain
                    // launch shows the interface; e.g. args = [] with true leads to ShowInterface.
                    if (!treatEmptyParametersAsNonSilent || args.Length != 0)
                    {
                        foreach (var arg in args)
                        {
                            if (String.IsNullOrEmpty(arg))
                                continue;
                            if (arg[0] == '/')
                            {
                                // Switches change how the following plain argument is read.
                                // "/sendto" makes the next plain argument be skipped; any unknown
                                // switch resets to File. E.g. "/sendto a.txt b.txt" adds only
                                // b.txt.
                                switch (arg.Substring(1))
                                {
                                    case "silent":
                                        silentPointer = true;
                                        break;
                                    case "exit":
                                    case "exit:all":
                                        // Set before TerminateAgent, so an exit request still
                                        // counts as handled if that call throws.
                                        handled = true;
                                        uploaderService.TerminateAgent();
                                        break;
                                    case "sendto":
                                        mode = ArgProcessMode.SendTo;
                                        break;
                                    case "zip":
                                        zipFiles = true;
                                        break;
                                    default:
                                        mode = ArgProcessMode.File;
                                        break;
                                }
                            }
                            else
                            {
                                switch (mode)
                                {
                                    case ArgProcessMode.File:
                                        fileList.Add(new FileSourceInfo { FilePath = arg });
                                        break;
                                    case ArgProcessMode.SendTo:
                                        break;
                                }
                                // Mode applies to one plain argument only.
                                mode = ArgProcessMode.File;
                            }
                        }
                    }
                    else
                    {
                        silentPointer = false;
                    }
                    // Any failure reaching the service lands in the catch blocks below and gives
                    // false.
                    uploaderService.Ping();
                    if (fileList.Count > 0)
                    {
                        var processed = false;
                        try
                        {
                            // File links are tried first; processed becomes true only if
                            // CreateFileLinkSession returns without throwing, otherwise the
                            // attachment upload below is tried.
                            if (MigrationUtils.Instance.CurrentSettings.CanUseFileLinks)
                            {
                                using (var wcfHelper2 = ClassFactory.Instance.CreatePolicy<WcfHelper>())
                                    wcfHelper2.GetCachedUploaderService().CreateFileLinkSession(fileList.ToArray(), null);
                                processed = true;
                            }
                        }
                        catch
                        {
                        }
                        try
                        {
                            // Attachments are sent only when links were not used, sending messages
                            // is enabled and messages are not limited to the plugin; each call
                            // gets a new session id and the /zip flag.
                            if (!processed && !MigrationUtils.Instance.CurrentSettings.EnableOnlyPrivateMessageWithPlugin && MigrationUtils.Instance.CurrentSettings.EnableSendMessages)
                                using (var wcfHelper2 = ClassFactory.Instance.CreatePolicy<WcfHelper>())
                                    wcfHelper2.GetCachedUploaderService().UploadAttachments(
                                        new SessionInfo
                                            {
                                                SessionId = Guid.NewGuid(), ZipFiles = zipFiles,
                                            }, fileList.ToArray(), (ResendFileInfo[])null);
                        }
                        catch
                        {
                        }
                        // Files without an explicit /silent make the interface appear.
                        if (silentPointer == null)
                            silentPointer = false;
                    }
                    // An unset flag counts as silent: e.g. the thread-pool call from Main with no
                    // arguments ends here with true and shows nothing.
                    if (silentPointer ?? true)
                    {
                        exiting = true;
                    }
                    else
                    {
                        try
                        {
                            // The service decides whether this process may exit; a disposed object
                            // leaves exiting false.
                            exiting = uploaderService.ShowInterface();
                        }
                        catch (ObjectDisposedException)
                        {
                        }
                    }
                }
                catch (EndpointNotFoundException)
                {
                    // No endpoint means no service is listening, so Main goes on to host one.
                    exiting = false;
                }
                catch (Exception ex)
                {
                    Trace.TraceError(ex.ToString());
                    exiting = false;
                }
            }
            // Non-short-circuit OR: "/exit" followed by a failing Ping still returns true because
            // handled stays set.
            return exiting | handled;
        }

        /// <summary>
        /// Calls to this method, and their argument evaluation, are removed unless DEBUG is
        /// defined.
        /// </summary>
        [Conditional("DEBUG")]
        private static void DebugShowConfigureDrop(string[] args)
        {
            FormUtils.Install();
            UiHelperWinForm.Register();
            var filenames = new List<string>(Directory.EnumerateFiles(@"c:\"));
            // Blocks the extension of the first file in the root of C:, so that file appears
            // blocked in the dialog.
            ClassFactory.Instance.SettingsProvider.CurrentSettings.BlockedExtensionsArray = new[] { Path.GetExtension(filenames[0]).TrimStart('.') };
            frmConfigureDrop.Create(filenames.ToArray(), default(SessionInfo)).ShowDialog();
        }

        [Conditional("DEBUG")]
        private static void DebugShowProgressControl(string[] args)
        {
            FormUtils.Install();
            UiHelperWinForm.Register();
            var form = new Form();
            ((GenericEnvironmentInformation)(object)Utils.EnvironmentInfo).ActiveWindowHandle = form.Handle;
            var control = new ProgressControl();
            control.ProgressWindowInitializer = w => w.ShowControls = true;
            form.Size = new System.Drawing.Size(1200,400);
            control.Dock = DockStyle.Fill;
            control.Init();
            form.Controls.Add(control);
            new ProcessorBase(new FileSelector()).Subscribe(control);
            UploaderService = new UploaderService();
            // Registered before Start so the class factory resolves IUploaderService to this
            // instance.
            ClassFactory.Instance.Register<IUploaderService>(cf => UploaderService);
            UploaderService.Start();
            form.ShowDialog();
        }

        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // SetProcessDPIAware exists only from Windows Vista (major version 6) onward.
                if (Environment.OSVersion.Version.Major >= 6)
                    SetProcessDPIAware();
                Application.SetCompatibleTextRenderingDefault(false);
                var bootstrapper = new Bootstrapper
                    {
                        RunArgs = args,
                    };
                ClassFactory.Bootstrap(bootstrapper);
                // IsVerbose reads "/verbose" from RunArgs, set just above.
                ClassFactory.Instance.TracingModule.AssumeVerbose = bootstrapper.IsVerbose;
                using (ClassFactory.Instance.TracingModule.StartTracing(new HostObject()))
                {
                    // True means a reachable service took the arguments or an exit was requested,
                    // so no second host is started.
                    if (ProcessArgs(args, true))
                        return;
                    Application.EnableVisualStyles();
                    try
                    {
                        // Assigning mainForm here makes the window-handle accessor in
                        // BootstrapperInner return this form's handle from now on.
                        using (mainForm = new frmViewQueue())
                        {
                            FormUtils.Install();
                            UiHelperWinForm.Register();
                            UploaderService = new UploaderService();
                            using (var sh = UploaderServiceCommon.CreateServiceHost(UploaderService))
                            {
                                sh.Open();
                                Trace.TraceInformation("Service host opened at {0}", DateTime.Now);
                                var settingsProvider = MigrationUtils.Instance.SettingsProvider;
                                var settings = settingsProvider.CurrentSettings;
                                // "/config" also reaches ProcessArgs, where it falls into the
                                // default switch case.
                                bool config = args != null && Array.IndexOf(args, "/config") >= 0;
                                // whether silent or not, if there is no server set, we must pop up the config window
                                if (!settings.HasFullConnectionInfoAndKeys() || config)
                                {
                                    try
                                    {
                                        // Sign-in failures are only logged; the settings checks
                                        // below decide what happens next.
                                        MigrationUtils.Instance.AttemptAutoSignIn(false);
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.TraceError(ex.ToString());
                                    }
                                    // With "/config" the agent never starts the service: it shows
                                    // the dialog only when connection info or keys are missing,
                                    // then returns.
                                    if (config)
                                    {
                                        // must show config
                                        if (!settings.HasFullConnectionInfoAndKeys())
                                        {
                                            // can not show without valid server.
                                            MigrationUtils.Instance.UiHelper.ShowConfig(settingsProvider, false, true, true);
                                        }
                                        return;
                                    }
                                    // not forced silent operation
                                    if (!settings.HasFullConnectionInfoAndKeys()
                                        && settings.AuthenticateOnStartup)
                                    {
                                        // must show config
                                        MigrationUtils.Instance.UiHelper.ShowConfig(settingsProvider, true, true, false);
                                        if (!settings.HasFullConnectionInfoAndKeys())
                                            return;
                                    }
                                }
                                UploaderService.Start();
                                // Passing false means empty arguments leave the silent flag unset,
                                // so this call shows no interface; file arguments still open it.
                                ThreadPool.QueueUserWorkItem(obj => ProcessArgs((string[])obj, false), args);
                                bool showMainForm = false;
                                if (args != null && args.Length > 0)
                                {
                                    foreach (var arg in args)
                                    {
                                        if (arg == "/show")
                                        {
                                            showMainForm = true;
                                            break;
                                        }
                                    }
                                }
                                // Application.Run() without a form keeps the message loop alive
                                // until Application.Exit is called.
                                if (showMainForm)
                                    Application.Run(MainForm);
                                else
                                    Application.Run();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
                // Errors from bootstrapping or tracing setup reach only this outer handler, which
                // also shows a message box.
                MessageBox.Show(Utils.Format(AgentStrings.UnableToStart, ex.ToString()));
            }
        }

        private class HostObject
        {
        }

        private class Bootstrapper : IClassFactoryBootstrapper
        {
            /// <summary>
            /// Recomputed from RunArgs on each read, so RunArgs must be set before it is used.
            /// </summary>
            public bool IsVerbose
            {
                get
                {
                    return Utils.FindArg(this.RunArgs, "/verbose");
                }
            }

            public string[] RunArgs { get; set; }

            /// <summary>
            /// Yields the inner bootstrapper before the Windows UI one, building new instances on
            /// each enumeration.
            /// </summary>
            public IEnumerable<IClassFactoryBootstrapper> Dependencies
            {
                get
                {
                    var inner = new BootstrapperInner
                        {
                            IsVerbose = IsVerbose,
                        };
                    yield return inner;
                    var ui = new WindowsUiBootstrapper();
                    yield return ui;
                }
            }

            /// <summary>
            /// Contributes no assembly services of its own; BootstrapperInner supplies one through
            /// Dependencies.
            /// </summary>
            public IEnumerable<IClassFactoryAssemblyService> AllFactoryAssemblyServices
            {
                get
                {
                    yield break;
                }
            }
        }

        /// <summary>
        /// ProcessArgs switches between File and SendTo.
        /// </summary>
        private enum ArgProcessMode
        {
            None,
            File,
            SendTo,
        }

        private class BootstrapperInner : IClassFactoryBootstrapper, IClassFactoryAssemblyService
        {
            public IEnumerable<IClassFactoryBootstrapper> Dependencies
            {
                get
                {
                    yield break;
                }
            }

            public IEnumerable<IClassFactoryAssemblyService> AllFactoryAssemblyServices
            {
                get
                {
                    // Registers itself as the assembly service, so the class factory calls
                    // Register on this instance.
                    yield return this;
                }
            }

            public void Preregister()
            {
            }

            public void Register(IClassFactory factory)
            {
                // The initializer runs for IEnvironmentInformation instances the factory creates.
                factory.RegisterInitializer<IEnvironmentInformation>(this.InitializeGenericEnvironmentInformation);
            }

            private void InitializeGenericEnvironmentInformation(IClassFactory classFactory, IEnvironmentInformation info)
            {
                // Instances of other types are left untouched.
                GenericEnvironmentInformation inf = info as GenericEnvironmentInformation;
                if (inf != null)
                {
                    inf.IsStandAloneApplication = true;
                    // Reads Program.MainForm on each call, so it gives null before Main assigns
                    // the form and the form's handle afterwards.
                    inf.ActiveWindowHandleAccessor = () =>
                        {
                            var form = Program.MainForm;
                            if (form == null)
                                return null;
                            return form.Handle;
                        };
                    // Carries "/verbose" from Bootstrapper into the environment information.
                    if (this.IsVerbose)
                        inf.VerboseLoggingEnforced = true;
                }
            }

            public bool IsVerbose { get; set; }
        }
    }
}
