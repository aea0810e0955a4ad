/*
 * Is the entry point of a tray agent that first offers its command-line arguments to an agent
 * already running, over WCF, and ends if that agent takes them. Otherwise it bootstraps the class
 * factory, builds the hidden main form and opens a service host for its own UploaderService. It
 * may then sign in or show configuration, and it starts the service. The same arguments then go
 * through ProcessArgs again on a pool thread before the message loop runs. ProcessArgs parses
 * switches and paths, sends files as file links or attachments, and decides whether the agent's
 * interface is shown.
 */
namespace SelveNor
{
	using SelveNor.BrowserController;
	using SelveNor.WCF;
	using SelveNor.Windows;
	using SelveNor.WinHTTP;
	using Microsoft.Win32;
	using Newtonsoft.Json;
	using System;
	using System.Collections.Generic;
	using System.Configuration;
	using System.Diagnostics;
	using System.IO;
	using System.Net.Http;
	using System.Net.Http.Headers;
	using System.Runtime.InteropServices;
	using System.Security.Permissions;
	using System.ServiceModel;
	using System.ServiceModel.Channels;
	using System.Threading;
	using System.Windows.Forms;

	static partial class Program
	{
		[DllImport("user32.dll")]
		static extern bool SetProcessDPIAware();

		/// <summary>
		/// Sets how the argument after a switch is read.
		/// </summary>
		enum ArgProcessMode
		{
			None,
			File,
			SendTo
		}

		/// <summary>
		/// Returns true when the running agent handled the call or an exit switch was sent.
		/// Example: {"/silent","a.txt"} sends a.txt and returns true without UI, and an empty args
		/// array with treatEmptyParametersAsNonSilent set asks the agent to show its interface.
		/// </summary>
		static bool ProcessArgs(string[] args, bool treatEmptyParametersAsNonSilent)
		{
			SelveNor.WCF.IUploaderService agentService = null;
			bool handledByRunningAgent = false;
			bool agentClosed = false;

			using ( SelveNor.WCF.WcfHelper wcfHelper = ClassFactory.Instance.CreatePolicy<SelveNor.WCF.WcfHelper>() )
			{
				wcfHelper.UploaderFactory = ClassFactory.Instance.CreatePolicy<SelveNor.WCF.ConnectUploaderServiceFactory>();

				try
				{
					agentService = wcfHelper.GetCachedUploaderService();

					ArgProcessMode mode = ArgProcessMode.File;
					List<SelveNor.WCF.FileSourceInfo> filesToSend = new List<SelveNor.WCF.FileSourceInfo>();
					bool zip = false;
					// A null value means no switch decided it: sending files turns it to false,
					// and otherwise it counts as silent.
					bool? silent;

					if ( treatEmptyParametersAsNonSilent && args.Length == 0 )
					{
						silent = false;
					}
					else
					{
						silent = null;

						for ( int i = 0; i < args.Length; ++i )
						{
							string arg = args[i];

							if ( !string.IsNullOrEmpty(arg) )
							{
								// Switches change how the next argument is read. /sendto makes the
								// next path ignored, and an unknown switch resets to File. /zip
								// applies to all files wherever it appears. An absolute Unix path also
								// starts with '/', so an argument naming an existing file or folder is a path.
								if ( arg[0] == '/' && !File.Exists(arg) && !Directory.Exists(arg) )
								{
									// special command
									switch ( arg.Substring(1) )
									{
									case "silent":
										silent = true;
										continue;
									case "exit":
									case "exit:all":
										agentClosed = true;
										// The exit is sent to the running agent and parsing goes
										// on with the next argument.
										agentService.TerminateAgent();
										continue;
									case "sendto":
										mode = ArgProcessMode.SendTo;
										continue;
									case "zip":
										zip = true;
										continue;
									default:
										mode = ArgProcessMode.File;
										continue;
									}
								}

								// any other argumnet is a file

								switch ( mode )
								{
								case ArgProcessMode.File:
									filesToSend.Add(new SelveNor.WCF.FileSourceInfo { FilePath = arg });
									break;
								case ArgProcessMode.SendTo:
									// not supported yet
									break;
								}
								mode = ArgProcessMode.File;
							}
						}
					}

					// Ping runs before any file is sent, so if it throws, the catch blocks below
					// return false, or true if an exit switch was already sent.
					agentService.Ping();

					if ( filesToSend.Count > 0 )
					{
						bool sentAsFileLinks = false;

						try
						{
							// File links are tried first. sentAsFileLinks is set only if the call
							// returns, so any error falls back to attachments when settings allow
							// messages.
							if ( MigrationUtils.Instance.CurrentSettings.CanUseFileLinks )
							{
								using ( SelveNor.WCF.WcfHelper fileLinkHelper = ClassFactory.Instance.CreatePolicy<SelveNor.WCF.WcfHelper>() )
								{
									fileLinkHelper.GetCachedUploaderService().CreateFileLinkSession(filesToSend.ToArray(), null);
								}
								sentAsFileLinks = true;
							}
						}
						catch
						{ }

						try
						{
							// Attachments are sent only when file links were not,
							// private-message-only-with-plugin is off and sending messages is
							// enabled; any error here is ignored.
							if ( !sentAsFileLinks && !(MigrationUtils.Instance.CurrentSettings.EnableOnlyPrivateMessageWithPlugin) && MigrationUtils.Instance.CurrentSettings.EnableSendMessages )
							{
								using ( SelveNor.WCF.WcfHelper attachmentHelper = ClassFactory.Instance.CreatePolicy<SelveNor.WCF.WcfHelper>() )
								{
									attachmentHelper.GetCachedUploaderService().UploadAttachments(
										new SelveNor.WCF.SessionInfo {
											SessionId = Guid.NewGuid(),
											ZipFiles = zip
										},
										filesToSend.ToArray(), null
									);
								}
							}
						}
						catch
						{ }

						// Files sent without /silent lead to the interface being shown.
						if ( !silent.HasValue )
						{
							silent = false;
						}
					}

					// Example: {"/zip"} alone leaves silent null, so the call counts as handled
					// and nothing is shown.
					if ( silent ?? true )
					{
						handledByRunningAgent = true;
					}
					else
					{
						try
						{
							// ObjectDisposedException leaves handledByRunningAgent false, so this process
							// starts its own agent.
							handledByRunningAgent = agentService.ShowInterface();
						}
						catch ( ObjectDisposedException )
						{ }
					}
				}
				catch ( EndpointNotFoundException )
				{
					handledByRunningAgent = false;
				}
				catch ( Exception ex )
				{
					Trace.TraceError(ex.ToString());
					handledByRunningAgent = false;
				}
			}

			// An exit request makes the process end even when a later step failed.
			return handledByRunningAgent || agentClosed;
		}

		static void ConfigureWebBrowser()
		{
			string exeName = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);

			// skip when hosted by the designer
			if ( string.Compare(exeName, "devenv.exe", true) == 0 || string.Compare(exeName, "XDesProc.exe", true) == 0 )
			{
				return;
			}

			// The feature control is keyed by the running executable's file name.
			WebBrowserFeatureControl.SetBrowserFeatureControl(exeName);
		}

		internal static UploaderService UploaderService { get; private set; }

		/// <summary>
		/// Set in Main before the service starts; the environment accessors read it through
		/// MainForm and get null until then.
		/// </summary>
		static frmViewQueue mainForm;

		public static Form MainForm
		{
			get
			{
				return mainForm;
			}
		}

		/// <summary>
		/// Empty instance handed to StartTracing.
		/// </summary>
		class HostObject
		{ }

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
			try
			{
				// SetProcessDPIAware exists only on Windows, from Vista (major version 6).
				if ( Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6 )
				{
					SetProcessDPIAware();
				}

				Application.SetCompatibleTextRenderingDefault(false);

				Utils.ExecuteAndTraceError(ConfigureWebBrowser);

				Bootstrapper bootstrapper = new Bootstrapper { RunArgs = args };
				// Bootstrapping must come before any use of ClassFactory.Instance, including the
				// first ProcessArgs pass.
				ClassFactory.Bootstrap(bootstrapper);
				ClassFactory.Instance.TracingModule.AssumeVerbose = bootstrapper.IsVerbose;

				using ( ClassFactory.Instance.TracingModule.StartTracing(new HostObject()) )
				{
					// First pass: a running agent took the arguments, or an exit was requested, so
					// this process ends without UI.
					if ( ProcessArgs(args, true) )
					{
						return;
					}

					Application.EnableVisualStyles();

					try
					{

						// The service host is nested inside the form's using, so the host is
						// disposed before the form.
						using ( frmViewQueue form = new frmViewQueue() )
						{
							mainForm = form;

							FormUtils.Install();
							UiHelperWinForm.Register();

							// Assigned before the host opens, so frmViewQueue.UploadAttachments
							// finds the service once drops can arrive.
							UploaderService = new UploaderService();

							using ( ServiceHost serviceHost = UploaderServiceCommon.CreateServiceHost(UploaderService) )
							{
								serviceHost.Open();

								Trace.TraceInformation("Service host opened at {0}", DateTime.Now);

								ISettingsProvider settingsProvider = MigrationUtils.Instance.SettingsProvider;
								SharedSettings settings = settingsProvider.CurrentSettings;

								// Only an exact "/config" argument counts.
								bool argConfig = args != null && Array.IndexOf(args, "/config") >= 0;

								// try to connect server immediately
								if ( !settings.HasFullConnectionInfoAndKeys(CheckCredentialsLevel.UseOrCacheExistingActivationKey) || argConfig )
								{
									try
									{
										if ( argConfig || settings.AuthenticateOnStartup )
										{
											MigrationUtils.Instance.AttemptAutoSignIn(false);
											// Re-read from the provider so the checks below see
											// the state after sign-in.
											settings = settingsProvider.CurrentSettings;
											if ( settings.HasFullConnectionInfoAndKeys(CheckCredentialsLevel.UseOrCacheExistingActivationKey) )
											{
												// The uploader only reads the signed-in settings and
												// is disposed before the settings are saved.
												using ( SelveNor.FTA.Uploader uploader = new SelveNor.FTA.Uploader(ClassFactory.Instance) )
												{
													uploader.ReadSettings(settings);
												}
												settingsProvider.Save();
											}
										}
									}
									catch ( Exception loadEx )
									{
										Trace.TraceError(loadEx.ToString());
									}

									// close server
									if ( argConfig )
									{
										// if there is no valid connection info and keys, force the password to be retyped
										if ( !settings.HasFullConnectionInfoAndKeys(CheckCredentialsLevel.UseOrCacheExistingActivationKey) )
										{
											// With /config the process only configures: the dialog
											// appears when credentials are still incomplete, then
											// Main returns without starting the service.
											MigrationUtils.Instance.UiHelper.ShowConfig(settingsProvider, false, true, true);
										}

										// close
										return;
									}

									// this is the first time the app is run so ask for password
									if ( !settings.HasFullConnectionInfoAndKeys(CheckCredentialsLevel.UseOrCacheExistingActivationKey) && settings.AuthenticateOnStartup )
									{
										// On first run without credentials the config dialog is
										// shown, and the process ends if they are still
										// incomplete.
										MigrationUtils.Instance.UiHelper.ShowConfig(settingsProvider, true, true, false);
										if ( !settings.HasFullConnectionInfoAndKeys(CheckCredentialsLevel.UseOrCacheExistingActivationKey) )
										{
											return;
										}
									}
								}

								// Started only after the host is open and credentials were
								// checked.
								UploaderService.Start();

								// Second pass, now that this process hosts the service: with
								// treatEmptyParametersAsNonSilent false, empty args show nothing.
								// The result is ignored.
								ThreadPool.QueueUserWorkItem((obj) => ProcessArgs((string[])obj, false), args);

								bool showMainWindow = false;

								if ( args != null && args.Length > 0 )
								{
									foreach ( string arg in args )
									{
										// Only an exact "/show" argument opens the main window at
										// start.
										if ( arg == "/show" )
										{
											showMainWindow = true;
											break;
										}
									}
								}

								if ( showMainWindow )
								{
									Application.Run(mainForm);
								}
								else
								{
									// With no main form the loop runs until Application.Exit,
									// which frmViewQueue calls from its Exit item and when it
									// closes.
									Application.Run();
								}
							}
						}
					}
					catch ( Exception ex )
					{
						Trace.TraceError(ex.ToString());

					}
				}
			}
			catch ( Exception ex )
			{
				Trace.TraceError(ex.ToString());
				// Errors outside the inner try reach the user in a message box; errors inside it
				// are only traced.
				MessageBox.Show(Utils.Format(AgentStrings.UnableToStart, ex.ToString()));
			}
		}

		/// <summary>
		/// Root bootstrapper: its dependencies are the Windows UI bootstrapper and
		/// BootstrapperInner, which gets the /verbose flag, and it adds no assembly services
		/// itself.
		/// </summary>
		class Bootstrapper : IClassFactoryBootstrapper
		{
			public bool IsVerbose { get { return Utils.FindArg(this.RunArgs, @"/verbose"); } }

			public string[] RunArgs { get; set; }

			public IEnumerable<IClassFactoryBootstrapper> Dependencies
			{
				get
				{
					yield return new WindowsUiBootstrapper();
					yield return new BootstrapperInner { IsVerbose = IsVerbose };
				}
			}

			public IEnumerable<IClassFactoryAssemblyService> AllFactoryAssemblyServices
			{
				get
				{
					yield break;
				}
			}
		}

		/// <summary>
		/// Serves as its own single assembly service, registering the environment initializer, the
		/// WinHTTP request factory and the WebView2 browser controller.
		/// </summary>
		class BootstrapperInner : IClassFactoryBootstrapper, IClassFactoryAssemblyService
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
					yield return this;
				}
			}

			public void Preregister()
			{
			}

			public void Register(IClassFactory factory)
			{
				factory.RegisterInitializer<IEnvironmentInformation, GenericEnvironmentInformation>(this.InitializeGenericEnvironmentInformation);
				factory.Register<IHttpRequestServiceFactory>(new WinHttpRequestFactory());
				factory.Register<IBrowserController, BrowserControllerWebView2>();
			}

			void InitializeGenericEnvironmentInformation(IClassFactory classFactory, GenericEnvironmentInformation genericEnvironment)
			{
				genericEnvironment.IsStandAloneApplication = true;
				// The accessors run later, so they see mainForm once Main has set it and yield
				// null before.
				genericEnvironment.ActiveWindowHandleAccessor = () => Program.MainForm?.Handle;
				genericEnvironment.AppNameAccessor = () => Program.MainForm?.Text;
				genericEnvironment.AppID = "SelveNor Windows Agent";

				if ( IsVerbose )
				{
					// Verbose logging is only switched on here, never off.
					genericEnvironment.VerboseLoggingEnforced = true;
				}
			}

			public bool IsVerbose { get; set; }
		}
	}
}
