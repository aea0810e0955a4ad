/*
 * Runs the sign-in dialog that gets a server URL and an API key into the shared settings. The
 * dialog works in one of three ways: automatic migration, a user name and password checked against
 * the server, or a web login (SAML or session) in an embedded or external browser. Typing or
 * confirming a URL starts a background poll of the server's capabilities, and the result decides
 * which sign-in buttons appear. Every successful path saves the settings and closes with
 * DialogResult.OK. Init must run before the form is shown, because OnLoad and ReapplyUiResources
 * read the controllers it sets. DoSamlLogout reuses the same browser machinery to sign out.
 */
namespace SelveNor
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.Diagnostics.Contracts;
	using System.Drawing;
	using System.Globalization;
	using System.IO;
	using System.Net;
	using System.Text.RegularExpressions;
	using System.Windows.Forms;
	using System.Xml;
	using System.Xml.Linq;
	using System.Threading.Tasks;
	using BrowserController;

	using SelveNor.FTA;
	using SelveNor.WinUI;
	using SelveNor.WinUI.Localization;

	/// <summary>
	/// Background workers report through shared completion handlers, and the SAML timer re-checks
	/// the embedded browser each second, so most state lives in the fields below.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "There's no IDisposable interface in ClassFactory. Compiler throws error when using IUploader instead of Uploader.")]
	public class frmConfig : Form
	{
		/// <summary>
		/// Browser shown on the SAML tab; its page loads and navigations drive the web login and
		/// logout detection.
		/// </summary>
		private IBrowserController webBrowserSamlController;
		/// <summary>
		/// Hidden browser in the split container's second panel, used only to render an unexpected
		/// HTML error response from the server.
		/// </summary>
		private IBrowserController webBrowserController;
		private LoginController loginController;
		/// <summary>
		/// Makes sure the Manual tab puts focus on the first empty field only the first time it is
		/// shown.
		/// </summary>
		private bool initializedManual;
		/// <summary>
		/// Stays Unknown until ShowConnect first runs; OnLoad skips its setup when a mode has
		/// already been chosen, as DoSamlLogout does.
		/// </summary>
		private ConnectMode currentMode;
		/// <summary>
		/// Last URL a capability poll was requested for; bgPollSaml_RunWorkerCompleted compares it
		/// with the URL box to decide whether to poll again.
		/// </summary>
		private Uri toPollSaml;
		/// <summary>
		/// Message of the last error shown, so the same failure is not shown twice in a row;
		/// cleared whenever a new attempt starts.
		/// </summary>
		private string lastErrorShown;
		/// <summary>
		/// Set after the first web login navigation so the form height is doubled only once.
		/// </summary>
		private bool samlResized;
		private Uri samlUri;
		/// <summary>
		/// Built lazily from the settings' logout pattern and then reused for every logout check.
		/// </summary>
		private Regex logoutDetectRegex;
		private WebLoginFlowVersion currentFlowVersion;
		/// <summary>
		/// API key returned by the external browser; while set, it is used in place of the key read
		/// from the embedded browser.
		/// </summary>
		private string externalApiKey;
		/// <summary>
		/// Started by DoSamlLogout when auto-close applies; the timer tick closes the form once its
		/// time exceeds the timeout policy.
		/// </summary>
		private Stopwatch autoClose;
		/// <summary>
		/// URL for which an automatic SAML login already began, so a repeated poll of the same URL
		/// does not navigate again.
		/// </summary>
		private Uri autoNavigatedSaml;
		/// <summary>
		/// Created on the external-login worker thread and kept for reuse; disposed on close, on
		/// failure, or when a busy external login must be ended.
		/// </summary>
		private ISessionApiKeyProvider apiKeyProviderBrowser;

		/// <summary>
		/// Designer-created controls and components; InitializeComponent builds and wires them.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private System.ComponentModel.BackgroundWorker bgCheck;
		private System.Windows.Forms.SplitContainer splitContainer;
		private Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
		private Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl tabPageAutomatic;
		private System.Windows.Forms.LinkLabel lnkAttemptAutoSignIn;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl tabPageManual;
		private System.Windows.Forms.LinkLabel lnkUseAutoSignIn;
		private System.Windows.Forms.TextBox UrlBox;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.ComboBox cmbProtocol;
		private System.Windows.Forms.Label lblPasswordHint;
		private System.Windows.Forms.Label lblAskUsername;
		private System.Windows.Forms.Label lblUsernameHint;
		private System.Windows.Forms.ProgressBar pbCheck;
		private System.Windows.Forms.Label lblServer;
		private System.Windows.Forms.TextBox UserNameBox;
		private System.Windows.Forms.Label lblServerHint;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.TextBox PasswordBox;
		private System.Windows.Forms.Label lblPleaseLogin;
		private System.Windows.Forms.LinkLabel lnkSignInManually;
		private System.ComponentModel.BackgroundWorker bgAutoSignIn;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutSignInOptions;
		private System.Windows.Forms.Button lnkUseSamlLogin;
		private Infragistics.Win.UltraWinTabControl.UltraTabPageControl tabPageSaml;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelSamlControl;
		private System.Windows.Forms.Button lnkSignInRestart;
		private System.Windows.Forms.Timer timerCheckSaml;
		private System.ComponentModel.BackgroundWorker bgPollSaml;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.ComponentModel.BackgroundWorker bgVerifyApiKey;
		private System.Windows.Forms.Button btnCloseSaml;
		private System.ComponentModel.BackgroundWorker bgSamlLoginExternal;
		private System.Windows.Forms.Button lnkSignInStandard;
		private System.Windows.Forms.Button lnkOpenDefaultBrowser;
		private System.Windows.Forms.Button btnConnect;
		private System.Windows.Forms.TableLayoutPanel pnlBottom;

		public frmConfig()
		{
			this.InitializeComponent();
			FormUtils.FixDpi(this);
		}

		/// <summary>
		/// Sets proper resources on controls - needed when performing dynamic update of files
		/// </summary>
		public void ReapplyUiResources()
		{
			// Reads both browser controllers, so this only works after Init has created them.
			using (var localizationHelper = FormUtils.Localize(this))
			{
				var localization = localizationHelper.ControlLocalization;
				localization.ApplyResources(this.splitContainer, "splitContainer");
				localization.ApplyResources(this.splitContainer.Panel1, "splitContainer.Panel1");
				localization.ApplyResources(this.splitContainer.Panel2, "splitContainer.Panel2");
				localization.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
				localization.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
				localization.ApplyResources(this.tabPageAutomatic, "tabPageAutomatic");
				localization.ApplyResources(this.lblPleaseLogin, "lblPleaseLogin");
				localization.ApplyResources(this.lnkSignInManually, "lnkSignInManually");
				localization.ApplyResources(this.lnkAttemptAutoSignIn, "lnkAttemptAutoSignIn");
				localization.ApplyResources(this.tabPageManual, "tabPageManual");
				localization.ApplyResources(this.lnkUseAutoSignIn, "lnkUseAutoSignIn");
				localization.ApplyResources(this.UrlBox, "UrlBox");
				localization.ApplyResources(this.lblVersion, "lblVersion");
				localization.ApplyResources(this.cmbProtocol, "cmbProtocol");
				localization.ApplyResources(this.lblPasswordHint, "lblPasswordHint");
				localization.ApplyResources(this.lblAskUsername, "lblAskUsername");
				localization.ApplyResources(this.lblUsernameHint, "lblUsernameHint");
				localization.ApplyResources(this.pbCheck, "pbCheck");
				localization.ApplyResources(this.lblServer, "lblServer");
				localization.ApplyResources(this.UserNameBox, "UserNameBox");
				localization.ApplyResources(this.lblServerHint, "lblServerHint");
				localization.ApplyResources(this.btnOK, "btnOK", ButtonCaptions.ButtonOkCaption);
				localization.ApplyResources(this.lblPassword, "lblPassword");
				localization.ApplyResources(this.PasswordBox, "PasswordBox");
				localization.ApplyResources(this.errorProvider, "errorProvider");
				localization.ApplyResources(this.lnkUseSamlLogin, "lnkUseSamlLogin");
				localization.ApplyResources(this.lnkSignInStandard, "lnkSignInStandard");
				localization.ApplyResources(this.lnkSignInRestart, "lnkSignInRestart");
				localization.ApplyResources(this.lnkOpenDefaultBrowser, "lnkOpenDefaultBrowser");
				localization.ApplyResources(this.btnCloseSaml, "btnCloseSaml", ButtonCaptions.ButtonOkCaption);
				localization.ApplyResources(this.btnCloseSaml, "btnCloseSaml", ButtonCaptions.ButtonOkCaption);
				localization.ApplyResources(this.webBrowserController.Control, "webBrowser");
				localization.ApplyResources(this.webBrowserSamlController.Control, "webBrowserSaml");
				localization.ApplyResources(this, "$this");
			}
		}

		/// <summary>
		/// Finds and initializes the browser controller to use for login/logout
		/// </summary>
		private IBrowserController CreateBrowserController()
		{
			// Tries the factory's controller first and pumps UI messages while it initializes; if
			// that controller is not ready, it is disposed and the built-in WebBrowser controller
			// takes its place, which must be ready at once or an exception is thrown.
			IBrowserController result;
			ClassFactory.Create(out result);
			this.WaitForTask(result.InitAsync());

			if (result.IsInitialized)
			{
				return result;
			}
			else
			{
				result.Dispose();
				var fallbackResult = new BrowserControllerWebBrowser();
				if (!fallbackResult.IsInitialized)
					throw new InvalidOperationException("fallback controller must be initialized");
				return fallbackResult;
			}
		}


		/// <summary>
		/// Creates two separate controllers so the error-display browser and the SAML browser never
		/// share state. The SAML one gets the load and navigation handlers that drive login
		/// detection. Must run before the form loads.
		/// </summary>
		internal void Init(LoginController controller)
		{
			this.webBrowserSamlController = this.CreateBrowserController();
			this.webBrowserController = this.CreateBrowserController();

			this.webBrowserController.Control.Dock = DockStyle.Fill;
			this.webBrowserController.Control.Visible = false;
			this.splitContainer.Panel2.Controls.Add(this.webBrowserController.Control);

			this.webBrowserSamlController.Control.Dock = DockStyle.Fill;
			this.tabPageSaml.Controls.Add(this.webBrowserSamlController.Control);
			this.webBrowserSamlController.DocumentLoaded += this.webBrowserSaml_DocumentCompleted;
			this.webBrowserSamlController.BeforeNavigating += this.webBrowserSaml_Navigating;

			this.ReapplyUiResources();
			this.loginController = controller;
		}

		/// <summary>
		/// Chooses which tab and default buttons ShowConnect shows; the two Browser modes also keep
		/// the SAML check timer running.
		/// </summary>
		private enum ConnectMode
		{
			Unknown,
			Automatic,
			Manual,
			BrowserLogin,
			BrowserLogout,
		}

		/// <summary>
		/// Selects the tab and Accept button for the mode, records the mode, turns the SAML timer
		/// on only in the browser modes, and refreshes button states without starting a new poll.
		/// </summary>
		private void ShowConnect(ConnectMode mode)
		{
			switch (mode)
			{
				case ConnectMode.Automatic:
					this.ultraTabControl1.SelectedTab = this.tabPageAutomatic.Tab;
					this.AcceptButton = this.lnkAttemptAutoSignIn;
					break;
				case ConnectMode.Manual:
					this.ultraTabControl1.SelectedTab = this.tabPageManual.Tab;
					this.AcceptButton = this.btnOK;

					if (!this.initializedManual)
					{
						this.initializedManual = true;

						TextBox focusBox = null;
						if (string.IsNullOrEmpty(this.UrlBox.Text) || Regex.IsMatch(this.UrlBox.Text.Trim(), @"^https?://$"))
							focusBox = this.UrlBox;
						else if (string.IsNullOrEmpty(this.UserNameBox.Text))
							focusBox = this.UserNameBox;
						else if (string.IsNullOrEmpty(this.PasswordBox.Text))
							focusBox = this.PasswordBox;
						if (focusBox != null)
						{
							this.ActiveControl = focusBox;
							focusBox.Focus();
							focusBox.Select(focusBox.Text.Length, 0);
						}
					}

					break;
				case ConnectMode.BrowserLogin:
				case ConnectMode.BrowserLogout:
					this.ultraTabControl1.SelectedTab = this.tabPageSaml.Tab;
					bool login = mode == ConnectMode.BrowserLogin;
					this.AcceptButton = login ? (IButtonControl)this.lnkSignInRestart : this.btnCloseSaml;
					// In logout mode the restart button is hidden, Escape and Enter both close the
					// form, and the button row is laid out right to left.
					if (!login)
					{
						this.CancelButton = this.btnCloseSaml;
						this.lnkSignInRestart.Visible = false;
						this.btnCloseSaml.Visible = true;
						this.flowLayoutPanelSamlControl.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
					}

					break;
				default:
					throw new NotImplementedException();
			}

			this.currentMode = mode;
			this.timerCheckSaml.Enabled = this.currentMode == ConnectMode.BrowserLogin || this.currentMode == ConnectMode.BrowserLogout;

			this.EnableRunButtonsWithPollingSaml(false);
		}

		/// <summary>
		/// Tries to end the session through the server API. Returns true when that settles the
		/// logout: no key is stored, DeleteSession succeeds, or the server answers NotAuthorized or
		/// NotFound. It returns false when the flow has no logout URL, when that URL is not
		/// relative, or on any other upload error code. Other exception types propagate to the
		/// caller.
		/// </summary>
		private bool ExecuteApiLogout(Uri baseUri, WebLoginFlowVersion webLoginFlow)
		{
			using (var uploader = new Uploader(ClassFactory.Instance, true))
			{
				var serverCapabilities = uploader.GetServerCapabilities(baseUri);
				string url;
				switch (webLoginFlow)
				{
					case WebLoginFlowVersion.Saml:
						url = serverCapabilities.SamlLogoutUrl;
						break;
					case WebLoginFlowVersion.Session:
						url = serverCapabilities.WebLogoutUrl;
						break;
					default:
						url = null;
						break;
				}

				if (!string.IsNullOrEmpty(url))
				{
					var settings = uploader.SettingsProvider.CurrentSettings;
					// Called before the key is read, so the logout is not blocked by an expired
					// key.
					settings.SuppressApiKeyExpiration();
					if (string.IsNullOrEmpty(settings.PersistedApiKey))
					{
						return true;
					}

					if (Uri.TryCreate(url, UriKind.Relative, out var urlValue))
					{
						uploader.SettingsProvider.CurrentSettings.RegisterUri("/session/api/logout", new Uri(baseUri, urlValue));
						try
						{
							uploader.DeleteSession();
							return true;
						} catch (UploadException e) 
						{
							switch (e.ErrorCode)
							{
								case UploadErrorCode.NotAuthorized:
								case UploadErrorCode.NotFound:
									return true;
								default:
									break;
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Performs a SAML logout.
		/// </summary>
		/// <param name="baseUri"></param>
		/// <param name="webLoginFlow"></param>
		/// <returns>true when a browser logout has been started; false otherwise.</returns>
		public bool DoSamlLogout(Uri baseUri, WebLoginFlowVersion webLoginFlow)
		{
			// Returns false when the API logout already worked, because then no browser is needed.
			// Any exception from the API path is ignored and the browser logout is tried instead.
			try
			{
				if (this.ExecuteApiLogout(baseUri, webLoginFlow))
				{
					return false;
				}
			} catch { /* ignore any exceptions on API logout */ }

			if (this.DoWebLoginFlowOperation(baseUri, webLoginFlow, SamlOperation.Logout))
			{
				// Auto-close is on unless the policy turns it off; the hide policy, off by
				// default, also removes the form from the taskbar and moves it to the fixed manual
				// location below.
				if (CurrentSettings.GetBoolPolicySetting("SAMLLogoutAutoClose") ?? true)
				{

					if (CurrentSettings.GetBoolPolicySetting("SAMLLogoutHide") ?? false)
					{
						this.ShowInTaskbar = false;
						this.StartPosition = FormStartPosition.Manual;
						this.Location = new Point(-32000, -3200);
					}
					this.autoClose = new Stopwatch();
					this.autoClose.Start();
				}

				return true;
			}
			return false;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// These visibilities are set before the early return, so they also apply when
			// DoSamlLogout already chose the mode.
			this.lnkUseSamlLogin.Visible = this.loginController.SamlSupported;
			this.lnkSignInStandard.Visible = this.loginController.SessionLoginSupported;

			if (this.currentMode != ConnectMode.Unknown)
			{
				// nothing to do
				return;
			}

			this.cmbProtocol.SelectedIndex = 0;
			var settingsData = CurrentSettings;

			// A saved base URL wins; the BaseUrl policy is only the fallback.
			var url = settingsData.DefaultBaseUrl;
			if (string.IsNullOrEmpty(url))
				url = settingsData.GetStringPolicySetting("BaseUrl");
			var suppressLoadProtocol = false;
			this.lnkUseSamlLogin.Visible = false;

			if (url != null)
			{
				var urlAndProtocol = UrlAndProtocol.Parse(url);
				// A protocol that is not in the list gives index -1, which Math.Max turns into 0,
				// meaning no forced protocol.
				this.cmbProtocol.SelectedIndex = Math.Max(this.cmbProtocol.Items.IndexOf(urlAndProtocol.Protocol), 0);
				this.UrlBox.Text = !string.IsNullOrEmpty(urlAndProtocol.Fragment) ? urlAndProtocol.Fragment : "https://";
				// A forced URL locks both URL controls, sends focus to the user name, and stops
				// the ForceHttps policy from changing the protocol.
				if (settingsData.DefaultBaseUrlForced)
				{
					this.cmbProtocol.Enabled = false;
					this.UrlBox.ReadOnly = true;
					this.UserNameBox.Focus();
					suppressLoadProtocol = true;
				}

				// With a known URL, the capability poll starts at once so the sign-in buttons
				// match the server.
				this.EnableRunButtonsWithPollingSaml(true);
			}
			else
			{
				this.UrlBox.Text = "https://";
			}

			if (!suppressLoadProtocol)
			{
				try
				{
					// The policy value is a protocol list index; it is used only when it is from 1
					// up to the last item, so "1" selects and locks index 1, while 0, out-of-range
					// or non-numeric values leave the list as it is.
					var policyCurrentProtocol = settingsData.GetStringPolicySetting("ForceHttps");
					if (policyCurrentProtocol != null)
					{
						var protocol = Convert.ToInt32(policyCurrentProtocol, CultureInfo.InvariantCulture);
						if (protocol > 0 && protocol < this.cmbProtocol.Items.Count)
						{
							this.cmbProtocol.SelectedIndex = protocol;
							this.cmbProtocol.Enabled = false;
						}
					}
				} catch 
				{
					// ignore any possible errors in the policies
				}
			}

			this.UserNameBox.Text = settingsData.UserName;

			try
			{
				this.DetermineVersion();
			} catch {
			}

			// Automatic sign-in is offered only when migration reports it can run; otherwise the
			// link back to it is hidden.
			if (MigrationUtils.Instance.CanAttemptAutoSignIn(true))
			{
				this.ShowConnect(ConnectMode.Automatic);
			}
			else
			{
				this.ShowConnect(ConnectMode.Manual);
				this.lnkUseAutoSignIn.Visible = false;
			}
		}

		private void DetermineVersion()
		{
			this.lblVersion.Text = Utils.Format(Messages.VersionNum, Utils.EnvironmentInfo.AppVersion);
		}

		/// <summary>
		/// Combines the URL box with the protocol list. An empty box returns the default value and,
		/// with setError, marks the box; an invalid URL is only marked, and the parsed value is
		/// still returned. Callers pass false for quiet checks such as enabling buttons.
		/// </summary>
		private UrlAndProtocol ParseUrl(bool setError)
		{
			var res = UrlAndProtocol.Parse(this.UrlBox.Text);
			// The protocol chosen in the list wins over the one typed, as in CollectLogOnParameters.
			if (this.cmbProtocol.SelectedIndex > 0)
				res = res.WithProtocol((string)this.cmbProtocol.SelectedItem);
			if (string.IsNullOrEmpty(this.UrlBox.Text))
			{
				if (setError)
					this.errorProvider.SetError(this.UrlBox, Messages.FillInValue);
				return default(UrlAndProtocol);
			}
			else if (setError && !res.IsValid())
			{
				this.errorProvider.SetError(this.UrlBox, Utils.Format(Messages.StringNotValidUrl, this.UrlBox.Text));
			}
			return res;
		}

		/// <summary>
		/// Builds log-on parameters from a copy of the settings, so the live settings change only
		/// when StoreConnectionInfo runs after success. With verifyLogin, an empty user name or
		/// password sets a field error and leaves Settings null, which HasData reports as false.
		/// </summary>
		private LogOnParameters CollectLogOnParameters(bool verifyLogin)
		{
			bool hasErrors = false;

			errorProvider.Clear();

			var baseUrl = ParseUrl(true);

			LogOnParameters pars = default(LogOnParameters);

			if (verifyLogin)
			{
				if (String.IsNullOrEmpty(this.UserNameBox.Text))
				{
					hasErrors = true;

					errorProvider.SetError(this.UserNameBox, Messages.FillInValue);
				}

				pars.Password = this.PasswordBox.Text;
				if (String.IsNullOrEmpty(pars.Password))
				{
					hasErrors = true;

					errorProvider.SetError(this.PasswordBox, Messages.FillInValue);
				}
			}

			if (!hasErrors)
			{
				var settings = CurrentSettings.CloneSerializablePart();
				settings.ApiKeySource = ApiKeySource.UserCredentials;
				settings.UserName = this.UserNameBox.Text;
				settings.DefaultBaseUrl = baseUrl.ToUri().OriginalString;
				// The stored base URL follows the protocol list when an entry is picked. Otherwise
				// the typed text is kept only if it already holds a scheme; "host.example" alone
				// stores null.
				if (this.cmbProtocol.SelectedIndex > 0)
				{
					baseUrl.Protocol = (string)this.cmbProtocol.SelectedItem;
					settings.DefaultBaseUrl = baseUrl.ToString();
				}
				else
				{
					if (this.UrlBox.Text.Contains("://"))
					{
						settings.DefaultBaseUrl = this.UrlBox.Text;
					}
					else
					{
						settings.DefaultBaseUrl = null;
					}
				}
				pars.Settings = settings;
			}
			return pars;
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			var pars = this.CollectLogOnParameters(true);
			if (pars.HasData)
			{
				// A click while a check is running is ignored; the buttons are disabled and the
				// wait cursor stays on until bgSignIn_RunWorkerCompleted handles the result.
				if (!this.bgCheck.IsBusy)
				{
					EnableRunButtons(false, false);
					this.UseWaitCursor = true;
					this.lastErrorShown = null;
					this.bgCheck.RunWorkerAsync(pars);
				}
			}
		}

		/// <summary>
		/// State false means a sign-in worker is running: links and fields are disabled and the
		/// progress bar shows. Login buttons also need a valid URL. User name and password controls
		/// appear only when the server allows API login. With pollSaml, a capability poll for the
		/// current URL is requested.
		/// </summary>
		private void EnableRunButtons(bool state, bool pollSaml)
		{
			this.lnkUseAutoSignIn.Enabled = state;
			this.lnkSignInManually.Enabled = state;
			this.lnkAttemptAutoSignIn.Enabled = state;

			var uri = this.ParseUrl(false);
			var paramsState = state && uri.IsValid();
			// Connect ignores state and depends only on a valid URL and no poll in progress.
			this.btnConnect.Enabled = uri.IsValid() && !this.bgPollSaml.IsBusy;

			this.lnkUseSamlLogin.Enabled = this.loginController.SamlSupported && paramsState;
			this.lnkSignInStandard.Enabled = this.loginController.SessionLoginSupported && paramsState;

			var hasUserPasswordApi = this.loginController.APILoginSupported;
			var paramsStateLogin = hasUserPasswordApi && state && uri.IsValid();
			this.UserNameBox.Enabled = paramsStateLogin;
			this.PasswordBox.Enabled = paramsStateLogin;
			this.lblAskUsername.Enabled = paramsStateLogin;
			this.lblPassword.Enabled = paramsStateLogin;

			this.UserNameBox.Visible = hasUserPasswordApi;
			this.PasswordBox.Visible = hasUserPasswordApi;
			this.lblAskUsername.Visible = hasUserPasswordApi;
			this.lblPassword.Visible = hasUserPasswordApi;
			this.lblUsernameHint.Visible = hasUserPasswordApi;
			this.lblPasswordHint.Visible = hasUserPasswordApi;

			this.btnOK.Enabled = paramsStateLogin;

			this.pbCheck.Visible = !state;

			if (pollSaml)
			{
				// detect SAML support
				this.toPollSaml = uri.ToUri();
				if (!this.bgPollSaml.IsBusy)
				{
					this.errorProvider.Clear();
					this.btnConnect.Enabled = false;
					this.bgPollSaml.RunWorkerAsync(this.toPollSaml);
				}
			}
		}

		/// <summary>
		/// HasData is false when validation failed; Password is used only by PerformLogOn.
		/// </summary>
		private struct LogOnParameters
		{
			public SharedSettingsData Settings;
			public string Password; // needed for checking log on only

			public bool HasData
			{
				get { return this.Settings != null; }
			}
		}

		/// <summary>
		/// Carries the settings used and any exception caught, so failures reach the completion
		/// handler as data rather than as e.Error.
		/// </summary>
		private struct LogOnResult : IHasException
		{
			public SharedSettingsData Settings { get; set; }
			public Exception Exception { get; set; }
		}

		[Serializable]
		private struct LoginExternalArgs
		{
			public SamlOperation SamlOperation { get; set; }
		}

		[Serializable]
		private struct QueryApiResultElement
		{
			public bool? Supported { get; set; }
			public string AuthUrl { get; set; }
			public string LogoutUrl { get; set; }
		}

		[Serializable]
		private struct QueryApiResult
		{
			// SAML support status
			//	Supported = Flow Enabled && SAML available
			//	NotSupported = Flow Disabled || SAML not available
			public bool ServerCapabilitiesSupported { get; set; }
			public ServerSAML SAMLSupport { get; set; }
			public Exception Exception { get; set; }
			public QueryApiResultElement SAML { get; set; }
			public QueryApiResultElement Session { get; set; }
		}

		/// <summary>
		/// Checks the user name and password through the uploader, which runs on the bgCheck
		/// worker.
		/// </summary>
		private static LogOnResult PerformLogOn(LogOnParameters pars)
		{
			return RunLogonCheck(pars, (u, a) => u.CheckLogOn(a, pars.Password));
		}

		/// <summary>
		/// Reads settings with an existing key; used by the auto sign-in and SAML key checks.
		/// </summary>
		private static LogOnResult PerformCheck(LogOnParameters pars)
		{
			return RunLogonCheck(pars, (u, a) => u.ReadSettings(a));
		}

		/// <summary>
		/// Runs the action with a fresh uploader and catches every exception into the result. The
		/// settings are returned either way, so the caller decides between saving and showing the
		/// error.
		/// </summary>
		private static LogOnResult RunLogonCheck(LogOnParameters pars, Action<Uploader, SharedSettingsData> a)
		{
			var settings = pars.Settings;

			using (var uploader = new Uploader(ClassFactory.Instance, true))
			{
				var ret = default(LogOnResult);
				try
				{
					a(uploader, settings);
				}
				catch (Exception ex)
				{
					ret.Exception = ex;
				}

				ret.Settings = settings;
				return ret;
			}
		}

		/// <summary>
		/// Runs on the worker thread; the argument comes from btnOK_Click.
		/// </summary>
		private void bgCheck_DoWork(object sender, DoWorkEventArgs e)
		{
			e.Result = PerformLogOn((LogOnParameters)e.Argument);
		}

		/// <summary>
		/// Pumps the message loop until the task finishes so the form stays responsive; returns
		/// false early if the form is disposed meanwhile.
		/// </summary>
		private bool WaitForTask(Task task)
		{
			while (!task.IsCompleted)
			{
				Application.DoEvents();
				if (this.IsDisposed)
				{
					return false;
				}
			}

			return true;
		}

		[SuppressMessage("Microsoft.Usage", "CA2000:DisposeObjectsBeforeLosingScope", MessageId = "2#", Justification = "Should not dispose objects.")]
		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", MessageId = "3#", Justification = "Should not dispose objects.")]
		private void bgSignIn_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			try
			{
				if (this.IsDisposed)
					return;
				LogOnResult result = FormUtils.SafeResult<LogOnResult>(e);

				this.EnableRunButtonsWithPollingSaml(false);

				var parent = this.IsDisposed ? null : this;
				if (result.Exception != null)
				{
					var ex = result.Exception;
					Utils.Trace(ex);

					UnexpectedResponseException urex = ex as UnexpectedResponseException;
					// An unexpected response with a body is shown once: the hidden browser panel
					// opens, the form widens by 300 pixels, and the message is shown. Later errors
					// get the usual dialog because the panel is then no longer collapsed.
					if (urex != null && !string.IsNullOrEmpty(urex.Response) && this.splitContainer.Panel2Collapsed)
					{
						try
						{
							if (this.webBrowserController == null || !this.webBrowserController.IsInitialized)
								return;
							this.webBrowserController.SetHtml(urex.Response);
							this.webBrowserController.Control.Visible = true;
							this.splitContainer.Panel2Collapsed = false;
							this.Width += 300;

							FormUtils.ShowEx(parent, Messages.SERVER_RETURNED_EXCEPTION + Environment.NewLine + Environment.NewLine + ex.Message);
							return;
						}
						catch { }
					}

					// The same message from two attempts in a row is shown only once; starting a
					// new attempt clears lastErrorShown.
					if (this.lastErrorShown != ex.Message)
					{
						this.lastErrorShown = ex.Message;
						FormUtils.ShowEx(parent, ex);
					}
				}
				else
				{
					StoreConnectionInfo(result.Settings);
					this.CloseWithConnectionInfo();
				}

				this.UseWaitCursor = false;
			}
			catch (Exception ex)
			{
				Utils.Trace(ex);
			}
		}

		private void frmConfig_FormClosed(object sender, FormClosedEventArgs e)
		{
			// The external-login provider is created lazily and is not part of components, so it
			// is disposed here.
			this.apiKeyProviderBrowser?.Dispose();
		}

		/// <summary>
		/// Trims the URL and requests a capability poll for it; reached when the URL box is
		/// validated or Connect is clicked.
		/// </summary>
		private void ValidateUrl()
		{
			this.UrlBox.Text = this.UrlBox.Text.Trim();

			this.EnableRunButtonsWithPollingSaml(true);
		}

		private void UrlBox_Validated(object sender, EventArgs e)
		{
			ValidateUrl();
		}

		/// <summary>
		/// Treats the form as idle only when neither sign-in worker is running.
		/// </summary>
		private void EnableRunButtonsWithPollingSaml(bool pollSaml)
		{
			EnableRunButtons(!this.bgCheck.IsBusy && !this.bgAutoSignIn.IsBusy, pollSaml);
		}

		private void UserNameBox_Validated(object sender, EventArgs e)
		{
			this.UserNameBox.Text = this.UserNameBox.Text.Trim();
		}

		private void UrlBox_TextChanged(object sender, EventArgs e)
		{
			var cur = this.UrlBox.Text;
			if (!String.IsNullOrEmpty(cur) && this.cmbProtocol.Enabled)
			{
				int pos = cur.IndexOf("://", StringComparison.Ordinal);
				if (pos > 0)
				{
					switch (cur.Substring(0, pos).ToUpperInvariant())
					{
						case "HTTP":
							this.cmbProtocol.SelectedIndex = 2;
							break;
						case "HTTPS":
							this.cmbProtocol.SelectedIndex = 1;
							break;
					}
				}
			}

			this.EnableRunButtonsWithPollingSaml(false);
		}

		private void cmbProtocol_SelectedIndexChanged(object sender, EventArgs e)
		{
		}

		private void lnkUseAutoSignIn_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			this.ShowConnect(ConnectMode.Automatic);
		}

		private void lnkSignInManually_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			this.ShowConnect(ConnectMode.Manual);
		}

		private void lnkAttemptAutoSignIn_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// If migration can no longer sign in, the form switches to Manual instead of starting
			// the worker.
			if (!this.bgAutoSignIn.IsBusy)
			{
				if (MigrationUtils.Instance.CanAttemptAutoSignIn(true))
				{
					EnableRunButtons(false, false);
					this.lastErrorShown = null;
					this.bgAutoSignIn.RunWorkerAsync();
				}
				else
				{
					this.ShowConnect(ConnectMode.Manual);
				}
			}
		}

		/// <summary>
		/// Runs migration on the worker thread and then checks the resulting settings. Those
		/// settings are the live CurrentSettings object, so the AutoMigrate source set after
		/// e.Result is still visible to the completion handler, which saves it.
		/// </summary>
		private void bgAutoSignIn_DoWork(object sender, DoWorkEventArgs e)
		{
			MigrationUtils.Instance.AttemptAutoSignIn(true);
			var settings = CurrentSettings;
			var res = PerformCheck(new LogOnParameters() { Settings = settings });
			e.Result = res;
			if (res.Exception == null)
			{
				res.Settings.ApiKeySource = ApiKeySource.AutoMigrate;
			}
		}

		/// <summary>
		/// A manual log-on fills a copy of the settings; its server, user and key are stored in
		/// the settings, which are saved.
		/// </summary>
		private static void StoreConnectionInfo(SharedSettingsData signedIn)
		{
			// The SAML and auto sign-in paths pass CurrentSettings itself, so only the save runs
			// for them.
			var settings = CurrentSettings;
			if (!ReferenceEquals(settings, signedIn))
			{
				settings.DefaultBaseUrl = signedIn.DefaultBaseUrl;
				settings.UserName = signedIn.UserName;
				settings.ApiKeySource = signedIn.ApiKeySource;
				settings.PersistedApiKey = signedIn.PersistedApiKey;
				settings.ApiKeyExpiresData = signedIn.ApiKeyExpiresData;
			}
			MigrationUtils.Instance.SettingsProvider.Save();
		}

		private void CloseWithConnectionInfo()
		{
			// Closes only when the settings now hold full connection info and keys; otherwise the
			// user is sent back to the Manual tab.
			if (CurrentSettings.HasFullConnectionInfoAndKeys())
			{
				Utils.TraceInformation("Closing the form as the connection info has been ingested.");
				this.DialogResult = DialogResult.OK;
				Close();
			}
			else
			{
				this.ShowConnect(ConnectMode.Manual);
			}
		}

		private void ExecuteWebLogin(WebLoginFlowVersion webLoginFlow)
		{
			// Nothing happens for an invalid URL other than the error mark that ParseUrl sets.
			var uri = ParseUrl(true);
			if (uri.IsValid())
				DoWebLoginFlowOperation(uri.ToUri(), webLoginFlow, SamlOperation.Login);
		}

		private void lnkUseSamlLogin_Click(object sender, EventArgs e)
		{
			this.ExecuteWebLogin(WebLoginFlowVersion.Saml);
		}

		/// <summary>
		/// Starts the external browser login or logout on its worker. If one is still busy, its
		/// provider is disposed and up to 5 seconds are allowed for it to finish; false is returned
		/// if it is still running. For logout, a stored logout URL that parses is first handed to
		/// the controller.
		/// </summary>
		private bool ExecuteExternalLogin(SamlOperation samlOperation)
		{
			/* There may be custom adjustments to apply to the link */
			if (samlOperation == SamlOperation.Logout && !string.IsNullOrEmpty(CurrentSettings.ApiLogoutUrl) && Uri.TryCreate(CurrentSettings.ApiLogoutUrl, UriKind.RelativeOrAbsolute, out var apiLogoutUri))
			{
				this.loginController.SetRelativeUrl(WebLoginFlowVersion.Session, SamlOperation.Logout, apiLogoutUri);
			}

			if (this.bgSamlLoginExternal.IsBusy)
			{
				if (this.apiKeyProviderBrowser != null)
				{
					this.apiKeyProviderBrowser?.Dispose();
					FormUtils.WaitUntil(this.bgSamlLoginExternal, this, TimeSpan.FromSeconds(5));
				}

				if (this.bgSamlLoginExternal.IsBusy)
					return false;
			}

			this.lastErrorShown = null;
			this.bgSamlLoginExternal.RunWorkerAsync(new LoginExternalArgs
			{
				SamlOperation = samlOperation,
			});

			return true;
		}

		/// <summary>
		/// Starts a web login or logout for the base URI and returns false when it could not start.
		/// An external browser is used when the flow prefers it, for login or for logout when
		/// ApiLogoutExternal is set. Otherwise the default-browser button is offered when the flow
		/// is supported. The embedded browser is then navigated and the matching browser mode is
		/// shown.
		/// </summary>
		private bool DoWebLoginFlowOperation(Uri uri, WebLoginFlowVersion flowVersion, SamlOperation samlOperation)
		{
			this.samlUri = uri;
			// Clears any key from an earlier external login so SamlApiKeyAsync reads this run's
			// key.
			this.externalApiKey = null;
			this.currentFlowVersion = flowVersion;
			this.lnkOpenDefaultBrowser.Visible = false;

			if (this.loginController.ExternalLoginSupported)
			{
				if (this.loginController.OptionWebLoginPreference(flowVersion) == WebLoginPreference.External
					&& (samlOperation == SamlOperation.Login || (CurrentSettings.ApiLogoutExternal ?? false)))
				{
					if (!this.ExecuteExternalLogin(samlOperation))
					{
						return false;
					}
				}
				else
				{
					switch (flowVersion)
					{
						case WebLoginFlowVersion.Saml:
							this.lnkOpenDefaultBrowser.Visible = this.loginController.SamlSupported;
							break;
						case WebLoginFlowVersion.Session:
							this.lnkOpenDefaultBrowser.Visible = this.loginController.SessionLoginSupported;
							break;
					}
				}
			}

			var ua = this.webBrowserSamlController.GetUserAgent();
			var newUa = SetUserAgent(ua, Utils.EnvironmentInfo);
			if (!(string.IsNullOrWhiteSpace(newUa)))
			{
				if (newUa != ua?.ToString())
				{
					this.webBrowserSamlController.SetUserAgent(newUa);
				}
			}

			// No URL for this flow and operation means nothing is navigated and the mode stays
			// unchanged.
			Uri url = this.loginController.ToSamlApi(this.samlUri, flowVersion, samlOperation);
			if (url == null)
				return false;

			if (!this.samlResized)
			{
				this.samlResized = true;
				this.Height *= 2;
			}

			// A session login on a server that uses session keys gets "/local" appended to the
			// login URL.
			if (flowVersion == WebLoginFlowVersion.Session && samlOperation == SamlOperation.Login)
			{
				if (this.loginController.ServerUsesSessionKeys == true)
				{
					url = new Uri(url.ToString() + "/local");
				}
			}
			this.webBrowserSamlController.Navigate(url);

			ConnectMode mode;
			switch (samlOperation)
			{
				case SamlOperation.Login:
					mode = ConnectMode.BrowserLogin;
					break;
				case SamlOperation.Logout:
					mode = ConnectMode.BrowserLogout;
					break;
				default:
					throw new NotImplementedException(samlOperation.ToString());
			}
			this.ShowConnect(mode);

			return true;
		}

		/// <summary>
		/// Adds " app/version" inside the first parenthesised part of the agent string, or at its
		/// end when there is no ')' after the first character. For example, app X and version 1.0
		/// turn "Mozilla/5.0 (Windows NT 10.0)" into "Mozilla/5.0 (Windows NT 10.0; X/1.0)".
		/// Nothing is added if either value is empty or the app name is already present.
		/// </summary>
		[SuppressMessage("Microsoft.Globalization", "CA1305:Specify IFormatProvider", Justification = "The format is displayed in the UI.")]
		private static void AppendAgentData(
			System.Text.StringBuilder stringBuilder, string app, string version)
		{
			if (!string.IsNullOrEmpty(app) && !string.IsNullOrEmpty(version) && !stringBuilder.ToString().Contains(app))
			{
				// avoid floating agent id problems. Append always with a space.
				var appended = string.Format(CultureInfo.InvariantCulture, " {0}/{1}", app, version);
				var pos = stringBuilder.ToString().IndexOf(')');
				if (pos <= 0)
				{
					stringBuilder.Append(appended);
				}
				else
				{
					stringBuilder.Insert(pos, ";" + appended);
				}
			}
		}

		/// <summary>
		/// Changes the builder in place, adding the agent token and then either the email client or
		/// the host app. It also passes the result to the IE user-agent setting. Strings that
		/// already have the token are left as they are, and null gives null.
		/// </summary>
		private static string SetUserAgent(System.Text.StringBuilder userAgentString, IEnvironmentInformation environmentInformation) 
		{
			if (userAgentString != null && !userAgentString.ToString().Contains("SelveNorWindowsAgent"))
			{

				AppendAgentData(userAgentString, "SelveNorWindowsAgent", environmentInformation.AppVersion.ToString());

				if (environmentInformation.IsEmailClient)
				{
					AppendAgentData(userAgentString, environmentInformation.EmailClientName, environmentInformation.EmailClientVersion);
				}
				else
				{
					AppendAgentData(userAgentString, environmentInformation.AppName, environmentInformation.AppVersionInformation);
				}
				// workaround to send a specific user agent.
				HttpsConfigurationServiceWindowsUtils.SetUserAgentIE(userAgentString.ToString());
			}

			return userAgentString?.ToString();
		}

		private async void lnkSignInRestart_Click(object sender, EventArgs e)
		{
			// Falls back to Manual when the check finds neither a key nor a finished logout.
			if (!await AnalyzeSamlBrowserAsync())
			{
				this.ShowConnect(ConnectMode.Manual);
			}
		}

		private async void webBrowserSaml_DocumentCompleted(object sender, EventArgs e)
		{
			await AnalyzeSamlBrowserAsync();
		}

		/// <summary>
		/// Called on each page load, each timer tick and on restart. In login mode it looks for an
		/// API key; in logout mode it closes the form once logout is detected. Any other mode
		/// returns false.
		/// </summary>
		private async Task<bool> AnalyzeSamlBrowserAsync()
		{
			switch (this.currentMode)
			{
				case ConnectMode.BrowserLogin:
					return await CollectSamlKeyAsync();
				case ConnectMode.BrowserLogout:
					if (await DetectSamlLogoutAsync())
					{
						Utils.TraceInformation("Closing the form on successful SAML logout");
						this.Close();
						return true;
					}
					break;
			}
			return false;
		}

		/// <summary>
		/// The live shared settings object; web and auto sign-in write into it directly, unlike the
		/// manual path's copy.
		/// </summary>
		private static SharedSettings CurrentSettings => MigrationUtils.Instance.CurrentSettings;

		/// <summary>
		/// An error page counts as a failed logout check. Otherwise the page body is matched
		/// against the configured pattern; with no pattern, the fallback regex can match no text,
		/// so logout is then found only through the error path or the auto-close timer.
		/// </summary>
		private async Task<bool> DetectSamlLogoutAsync()
		{
			if (await ShowSamlErrorAsync())
			{
				return false;
			}

			var htmlBody = await this.webBrowserSamlController.GetHtmlBodyAsync();
			if (!string.IsNullOrEmpty(htmlBody))
			{
				if (this.logoutDetectRegex == null)
				{
					var pattern = CurrentSettings.SamlLogoutHtmlDetectPattern;
					if (string.IsNullOrWhiteSpace(pattern))
						pattern = @"^\b$";
					this.logoutDetectRegex = new Regex(pattern, RegexOptions.IgnoreCase);
				}

				return this.logoutDetectRegex.IsMatch(htmlBody);
			}

			return false;
		}

		/// <summary>
		/// Stores the key found from the external browser or the page straight into the live
		/// settings, clears the user name and expiry, and records the logout URL and external flag
		/// for a later DoSamlLogout. The verify worker then checks it and its completion handler
		/// saves and closes. The IsBusy check stops repeated timer ticks from starting a second
		/// check.
		/// </summary>
		private async Task<bool> CollectSamlKeyAsync()
		{
			var apiKey = await this.SamlApiKeyAsync();
			// The literal text "null" is treated as no key, the same as an empty result.
			if (!string.IsNullOrEmpty(apiKey) && apiKey != "null")
			{
				var settings = CurrentSettings;
				settings.DefaultBaseUrl = this.samlUri.ToString();
				settings.PersistedApiKey = apiKey;
				settings.UserName = ""; // clear username.
				settings.ApiKeyExpiresData = "";
				settings.ApiKeySource = this.currentFlowVersion == WebLoginFlowVersion.Session ? ApiKeySource.WebLogin : ApiKeySource.Saml;
				settings.ApiLogoutUrl = this.loginController.ToSamlApi(this.samlUri, this.currentFlowVersion, SamlOperation.Logout)?.ToString();
				settings.ApiLogoutExternal = this.loginController.OptionWebLoginPreference(this.currentFlowVersion) == WebLoginPreference.External;

				if (!this.bgVerifyApiKey.IsBusy)
				{
					this.bgVerifyApiKey.RunWorkerAsync(new LogOnParameters { Settings = settings });
				}

				return true;
			}

			// With no key, an error page shown to the user ends the attempt and returns to Manual;
			// otherwise false lets the timer keep polling.
			if (await ShowSamlErrorAsync())
			{
				this.ShowConnect(ConnectMode.Manual);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns true whenever the page holds an error message, even if the form is already
		/// disposed. In logout mode the form closes; in login mode the message is shown under the
		/// page title, or the form title when the page has none.
		/// </summary>
		private async Task<bool> ShowSamlErrorAsync()
		{
			var errMsg = await CollectSamlErrorMessageAsync();
			if (!string.IsNullOrWhiteSpace(errMsg))
			{
				Utils.TraceError("SAML:" + errMsg);
				if (!this.IsDisposed)
				{
					if (this.currentMode == ConnectMode.BrowserLogout)
					{
						Utils.TraceInformation("Closing the form with error on SAML logout");
						this.Close();
					}
					else
					{
						var windowTitle = await this.webBrowserSamlController.GetTitleAsync();
						if (string.IsNullOrWhiteSpace(windowTitle))
							windowTitle = this.Text;
						MessageBox.Show(this, errMsg, windowTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Removes opening and closing img, input and hr tags, which have no closing pair in HTML
		/// and would break the XML parse.
		/// </summary>
		private static Regex replaceOrphanTags = new Regex(@"</?(img|input|hr).*?>", RegexOptions.IgnoreCase);
		/// <summary>
		/// Removes each opening tag whose name has no later closing tag; because . stops at line
		/// breaks, the closing tag is searched for only on the rest of the same line.
		/// </summary>
		private static Regex findAllUnclosedTags = new Regex(@"<(?<w>\w+)[^>]*>(?!.*</\k<w>)", RegexOptions.IgnoreCase);

		/// <summary>
		/// Wraps the cleaned body in &lt;html&gt; and parses it as XML with DTDs ignored and no
		/// resolver. It returns the text of every div whose classes include alert-danger but not
		/// hide, one per line. Parse failures are traced and give whatever was gathered, usually an
		/// empty string.
		/// </summary>
		private static string ParseAlert(string html)
		{
			// fix any open HTML tags that could cause issues to the XML parser to try to find the proper
			// error message in the XHtml.
			var sanitizedHtml = replaceOrphanTags.Replace(html, string.Empty);
			sanitizedHtml = findAllUnclosedTags.Replace(sanitizedHtml, string.Empty);
			var msgDanger = new System.Text.StringBuilder();
			Utils.ExecuteAndTraceError(() =>
			{
				var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null, IgnoreWhitespace = true };
				XDocument document;
				using (var reader = XmlReader.Create(new StringReader("<html>" + sanitizedHtml + "</html>"), readerSettings))
				{
					document = XDocument.Load(reader);
				}
				foreach (var element in document.Descendants("div"))
				{
					var classes = (element.Attribute("class")?.Value ?? "").Split(' ');
					if (Array.IndexOf(classes, "alert-danger") >= 0 && Array.IndexOf(classes, "hide") < 0)
					{
						msgDanger.AppendLine(element.Value);
					}
				}
			});
			return msgDanger.ToString();
		}

		/// <summary>
		/// The server's error page is recognised only at the root path "/" on the same host as the
		/// login URL, compared case-insensitively. Finding it stops the timer so the message is not
		/// read again on the next tick.
		/// </summary>
		private async Task<string> CollectSamlErrorMessageAsync()
		{
			var uri = this.webBrowserSamlController.Uri;
			if (string.Equals(uri?.Host, this.samlUri.Host, StringComparison.OrdinalIgnoreCase))
			{
				if (uri?.PathAndQuery == "/")
				{
					// error from server. Detect messages.
					this.timerCheckSaml.Enabled = false;
					return ParseAlert(await this.webBrowserSamlController.GetHtmlBodyAsync());
				}
			}

			return null;
		}

		private async Task<string> SamlApiKeyAsync()
		{
			if (!string.IsNullOrEmpty(this.externalApiKey))
			{
				return this.externalApiKey;
			}
			else
			{
				return await this.webBrowserSamlController.GetApiKeyAsync();
			}
		}

		/// <summary>
		/// With the default 5000 ms timeout and the 1000 ms timer interval, the form closes on the
		/// first tick at or after 5 seconds of logout.
		/// </summary>
		private async void timerCheckSaml_Tick(object sender, EventArgs e)
		{
			if (this.autoClose != null)
			{
				if (this.autoClose.ElapsedMilliseconds >= (CurrentSettings.GetIntPolicySetting("SAMLLogoutTimeout") ?? 5000))
				{
					Utils.TraceInformation("Closing the form with error on SAML logout timeout");
					Close();
					return;
				}
			}

			if (this.webBrowserSamlController != null && this.webBrowserSamlController.IsInitialized)
			{
				await this.AnalyzeSamlBrowserAsync();
			}
		}

		/// <summary>
		/// Logs how many addresses the host resolves to; a failed lookup throws, and the caller
		/// keeps that exception.
		/// </summary>
		private static void CheckAndLogDns(string host)
		{
			Utils.TraceInformation("Resolving DNS for host {0}.", host);
			var entry = Dns.GetHostEntry(host);
			Utils.TraceInformation("{0} resolved to {1} entries: {2}.", host, entry.AddressList.Length, string.Join("; ", Array.ConvertAll(entry.AddressList, a => a.ToString())));
		}

		/// <summary>
		/// Runs on the worker thread. Verbose logging first resolves DNS, then the capability API
		/// is tried, and the legacy SAML probe is used when that API is unsupported or throws. If
		/// the final result carries an error, an earlier saved exception such as a DNS failure
		/// replaces it, since it explains the problem better.
		/// </summary>
		private void bgPollSaml_DoWork(object sender, DoWorkEventArgs e)
		{
			var url = (Uri)e.Argument;
			QueryApiResult? result;
			Exception savedException = null;

			var verboseLogging = Utils.VerboseLoggingEnabled;
			if (verboseLogging)
			{
				try
				{
					CheckAndLogDns(url.DnsSafeHost);
				} 
				catch (Exception ex)
				{
					Utils.Trace(ex);
					savedException = ex;
				}
			}

			/* New API Version >= 2.0 */
			try
			{
				result = this.DetectWebLoginSupport(url);
			} 
			catch (Exception ex)
			{
				result = null;
				savedException = savedException ?? ex;
			}

			QueryApiResult queryResult;
			if (result != null)
			{
				queryResult = result.Value;
			}
			else
			{
				/* Detect legacy api*/
				queryResult = DetectLegacySaml(url);
			}

			if (queryResult.Exception != null && savedException != null)
			{
				queryResult.Exception = savedException;
			}

			e.Result = queryResult;
		}

		/// <summary>
		/// Returns null when the server does not report capabilities, which sends the caller to the
		/// legacy probe. Required SAML turns off session login; NotSupported turns off SAML.
		/// Otherwise missing SAML URLs default to "/saml" and "/saml/api/logout". A server with the
		/// API disabled gets a Forbidden exception attached to the result.
		/// </summary>
		private QueryApiResult? DetectWebLoginSupport(Uri baseUrl)
		{
			CurrentSettings.CloneSerializablePart().DefaultBaseUrl = baseUrl.ToString();
			using (var u = new Uploader(ClassFactory.Instance, true))
			{
				var sc = u.GetServerCapabilities(baseUrl);
				if (sc.Supported)
				{
					var res = new QueryApiResult()
					{
						ServerCapabilitiesSupported = true,
						SAMLSupport = sc.SAML,
					};
					if (res.SAMLSupport == ServerSAML.Required)
					{
						res.Session = new QueryApiResultElement { Supported = false };
					}
					else
					{
						res.Session = new QueryApiResultElement { Supported = true, AuthUrl = sc.WebAuthUrl, LogoutUrl = sc.WebLogoutUrl };
					}
					if (res.SAMLSupport == ServerSAML.NotSupported)
					{
						res.SAML = new QueryApiResultElement { Supported = false };
					}
					else
					{
						res.SAML = new QueryApiResultElement { Supported = true, AuthUrl = sc.SamlAuthUrl ?? "/saml", LogoutUrl = sc.SamlLogoutUrl ?? "/saml/api/logout" };
					}
					if (!sc.ApiEnabled)
					{
						var cr = new ErrorInfo { ErrorCode = UploadErrorCode.Forbidden, ErrorMessage = Messages.APIDisabled };
						res.Exception = ClassFactory.Instance.CreatePolicy<IExceptionFactory>().CreateUploadException(cr, null);
					}
					return res;
				}
			}

			return null;
		}

		/// <summary>
		/// Requests the SAML login URL and follows redirects. Landing on another host means the
		/// server sent the browser to an identity provider, so SAML is supported. A WebException
		/// marks SAML unsupported and keeps the error; other exceptions only keep the error.
		/// </summary>
		private static QueryApiResult DetectLegacySaml(Uri baseUri)
		{
			var result = default(QueryApiResultElement);
			var res = default(QueryApiResult);
			try
			{
				var request = (HttpWebRequest)WebRequest.Create(LoginController.ToSamlApi(baseUri, SamlOperation.Login, WebLoginFlowVersion.Saml));

				request.Method = "GET";
				request.Accept = "text/html";
				using (WebResponse webResponse = request.GetResponse())
				{
					if (webResponse.ResponseUri.Host != baseUri.Host)
					{
						// SAML got executed. Server is new.
						result.Supported = true;
						res.SAMLSupport = ServerSAML.Supported;
					}
					else
					{
						// no SAML, must be an old server. proceed with regular login.
						result.Supported = false;
					}
				}
			}
			catch (WebException ex)
			{
				// not found, old server. proceed with regular login.
				result.Supported = false;
				res.Exception = ex;
			}
			catch (Exception ex)
			{
				res.Exception = ex;
			}

			res.SAML = result;
			return res;
		}

		/// <summary>
		/// The result is applied unless the URL box has moved away from the last requested URL, in
		/// which case that stored URL is polled once more with toPollSaml cleared. Errors reset
		/// ServerUsesSessionKeys and mark the URL box; a null Supported value counts as enabled.
		/// </summary>
		private void bgPollSaml_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (!this.IsDisposed)
			{
				var uri = this.toPollSaml;
				if (uri != null)
				{
					var thisUri = this.ParseUrl(false);
					if (uri != thisUri.ToUri())
					{
						this.toPollSaml = null;
						this.bgPollSaml.RunWorkerAsync(uri);
						return;
					}
				}
				var res = e.Error == null ? (QueryApiResult?)e.Result : null;
				Exception ex = e.Error ?? res?.Exception;
				if (ex != null)
				{
					this.loginController.ServerUsesSessionKeys = null;
					this.errorProvider.SetError(this.UrlBox, ex.Message);
				}
				else
				{
					// detect api key support
					var qas = res.Value;
					this.loginController.ServerUsesSessionKeys = qas.ServerCapabilitiesSupported;
					this.loginController.SAMLOption = qas.SAMLSupport;
					this.loginController.EnableSAMLFlow = qas.SAML.Supported ?? true;
					this.loginController.EnableSessionFlow = qas.Session.Supported ?? true;
				}

				ShowSamlLoginButton(uri);
			}
		}

		/// <summary>
		/// Shows each web login button only when the server was contacted and the flow is both
		/// enabled and supported. With SAML auto-login it navigates once per URL, tracked by
		/// autoNavigatedSaml; otherwise it just refreshes button states.
		/// </summary>
		private void ShowSamlLoginButton(Uri uri)
		{
			var samlSupported = this.loginController.ServerContacted && this.loginController.EnableSAMLFlow && this.loginController.SamlSupported;
			var sessionSupported = this.loginController.ServerContacted && this.loginController.EnableSessionFlow && this.loginController.SessionLoginSupported;
			this.lnkUseSamlLogin.Visible = samlSupported;
			this.lnkSignInStandard.Visible = sessionSupported;
			if (samlSupported && this.loginController.PerformSamlAutoLogin && this.autoNavigatedSaml != uri)
			{
				this.autoNavigatedSaml = uri;
				this.DoWebLoginFlowOperation(uri, WebLoginFlowVersion.Saml, SamlOperation.Login);
			}
			else
			{
				this.EnableRunButtonsWithPollingSaml(false);
			}
		}

		/// <summary>
		/// Checks the key that CollectSamlKeyAsync stored; the result goes to the shared sign-in
		/// completion handler.
		/// </summary>
		private void bgVerifyApiKey_DoWork(object sender, DoWorkEventArgs e)
		{
			e.Result = PerformCheck((LogOnParameters)e.Argument);
		}

		private void btnCloseSaml_Click(object sender, EventArgs e)
		{
			Utils.TraceInformation("Closing the form in respone to user click");
			this.Close();
		}

		private void frmConfig_FormClosing(object sender, FormClosingEventArgs e)
		{
			Utils.TraceVerbose($"Closing Login form, reason {e.CloseReason}");
		}

		/// <summary>
		/// Runs off the UI thread. It opens the external window for the flow's URL; for login, Run
		/// waits and the provider's ApiKey becomes the result, while logout gives none. Any
		/// exception disposes and clears the provider, so the next attempt creates a new one and
		/// the result stays null.
		/// </summary>
		private void bgSamlLoginExternal_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				var args = (LoginExternalArgs)e.Argument;
				var samlOperation = args.SamlOperation;

				if (this.apiKeyProviderBrowser == null)
				{
					ClassFactory.Create(out this.apiKeyProviderBrowser);
				}

				this.apiKeyProviderBrowser.SetUri(this.loginController.ToSamlApi(this.samlUri, this.currentFlowVersion, samlOperation));
				this.apiKeyProviderBrowser.OpenExternalWindow();
				if (samlOperation == SamlOperation.Login)
				{
					this.apiKeyProviderBrowser.Run();
					e.Result = this.apiKeyProviderBrowser.ApiKey;
				}
			}
			catch
			{
				this.apiKeyProviderBrowser?.Dispose();
				this.apiKeyProviderBrowser = null;
			}
		}

		/// <summary>
		/// A non-empty key from the external browser goes through the same collect-and-verify path
		/// as a key read from the embedded page.
		/// </summary>
		private async void bgSamlLoginExternal_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error == null)
			{
				this.externalApiKey = e.Result as string;
				if (!string.IsNullOrEmpty(this.externalApiKey))
				{
					await this.CollectSamlKeyAsync();
				}
			}
		}

		private void lnkSignInStandard_Click(object sender, EventArgs e)
		{
			this.ExecuteWebLogin(WebLoginFlowVersion.Session);
		}

		/// <summary>
		/// During a session login, a jump to "/saml" switches the flow to SAML when SAML prefers
		/// the external browser. The embedded navigation is cancelled only if the external login
		/// actually started.
		/// </summary>
		private void webBrowserSaml_Navigating(object sender, BrowserBeforeNavigatingEventArgs e)
		{
			if (this.currentFlowVersion == WebLoginFlowVersion.Session && this.currentMode == ConnectMode.BrowserLogin && e.Uri.PathAndQuery == "/saml" && this.loginController.OptionWebLoginPreference(WebLoginFlowVersion.Saml) == WebLoginPreference.External)
			{
				this.currentFlowVersion = WebLoginFlowVersion.Saml;
				if (this.ExecuteExternalLogin(SamlOperation.Login))
				{
					// cancel this navigation: the desired URL has been opened externally
					e.Cancel = true;
				}
			}
		}

		private void lnkOpenDefaultBrowser_Click(object sender, EventArgs e)
		{
			// Repeats the current operation, logout or login, in the external browser.
			this.ExecuteExternalLogin(this.currentMode == ConnectMode.BrowserLogout ? SamlOperation.Logout : SamlOperation.Login);
		}

		private void btnConnect_Click(object sender, EventArgs e)
		{
			this.ValidateUrl();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the controls and wires the workers: bgCheck, bgAutoSignIn and bgVerifyApiKey
		/// share bgSignIn_RunWorkerCompleted, and the SAML timer ticks every 1000 ms. Tabs are
		/// added as automatic, manual, then browser. The error panel starts collapsed, and the
		/// dialog is fixed-size and top-most.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmConfig));
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab(true);
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab3 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			this.tabPageAutomatic = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.lblPleaseLogin = new System.Windows.Forms.Label();
			this.lnkSignInManually = new System.Windows.Forms.LinkLabel();
			this.lnkAttemptAutoSignIn = new System.Windows.Forms.LinkLabel();
			this.tabPageManual = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.lblServer = new System.Windows.Forms.Label();
			this.lblVersion = new System.Windows.Forms.Label();
			this.cmbProtocol = new System.Windows.Forms.ComboBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.pbCheck = new System.Windows.Forms.ProgressBar();
			this.lblPasswordHint = new System.Windows.Forms.Label();
			this.UrlBox = new System.Windows.Forms.TextBox();
			this.lblUsernameHint = new System.Windows.Forms.Label();
			this.lblAskUsername = new System.Windows.Forms.Label();
			this.PasswordBox = new System.Windows.Forms.TextBox();
			this.lblPassword = new System.Windows.Forms.Label();
			this.lblServerHint = new System.Windows.Forms.Label();
			this.UserNameBox = new System.Windows.Forms.TextBox();
			this.flowLayoutSignInOptions = new System.Windows.Forms.FlowLayoutPanel();
			this.lnkUseAutoSignIn = new System.Windows.Forms.LinkLabel();
			this.lnkUseSamlLogin = new System.Windows.Forms.Button();
			this.lnkSignInStandard = new System.Windows.Forms.Button();
			this.btnConnect = new System.Windows.Forms.Button();
			this.tabPageSaml = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.pnlBottom = new System.Windows.Forms.TableLayoutPanel();
			this.btnCloseSaml = new System.Windows.Forms.Button();
			this.flowLayoutPanelSamlControl = new System.Windows.Forms.FlowLayoutPanel();
			this.lnkSignInRestart = new System.Windows.Forms.Button();
			this.lnkOpenDefaultBrowser = new System.Windows.Forms.Button();
			this.splitContainer = new System.Windows.Forms.SplitContainer();
			this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
			this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.bgCheck = new System.ComponentModel.BackgroundWorker();
			this.bgAutoSignIn = new System.ComponentModel.BackgroundWorker();
			this.timerCheckSaml = new System.Windows.Forms.Timer(this.components);
			this.bgPollSaml = new System.ComponentModel.BackgroundWorker();
			this.bgVerifyApiKey = new System.ComponentModel.BackgroundWorker();
			this.bgSamlLoginExternal = new System.ComponentModel.BackgroundWorker();
			this.tabPageAutomatic.SuspendLayout();
			this.tabPageManual.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.flowLayoutSignInOptions.SuspendLayout();
			this.tabPageSaml.SuspendLayout();
			this.pnlBottom.SuspendLayout();
			this.flowLayoutPanelSamlControl.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
			this.splitContainer.Panel1.SuspendLayout();
			this.splitContainer.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
			this.ultraTabControl1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// tabPageAutomatic
			// 
			this.tabPageAutomatic.Controls.Add(this.lblPleaseLogin);
			this.tabPageAutomatic.Controls.Add(this.lnkSignInManually);
			this.tabPageAutomatic.Controls.Add(this.lnkAttemptAutoSignIn);
			resources.ApplyResources(this.tabPageAutomatic, "tabPageAutomatic");
			this.tabPageAutomatic.Name = "tabPageAutomatic";
			// 
			// lblPleaseLogin
			// 
			resources.ApplyResources(this.lblPleaseLogin, "lblPleaseLogin");
			this.lblPleaseLogin.Name = "lblPleaseLogin";
			// 
			// lnkSignInManually
			// 
			resources.ApplyResources(this.lnkSignInManually, "lnkSignInManually");
			this.lnkSignInManually.Name = "lnkSignInManually";
			this.lnkSignInManually.TabStop = true;
			this.lnkSignInManually.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkSignInManually_LinkClicked);
			// 
			// lnkAttemptAutoSignIn
			// 
			resources.ApplyResources(this.lnkAttemptAutoSignIn, "lnkAttemptAutoSignIn");
			this.lnkAttemptAutoSignIn.Name = "lnkAttemptAutoSignIn";
			this.lnkAttemptAutoSignIn.TabStop = true;
			this.lnkAttemptAutoSignIn.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkAttemptAutoSignIn_LinkClicked);
			// 
			// tabPageManual
			// 
			this.tabPageManual.Controls.Add(this.tableLayoutPanel1);
			resources.ApplyResources(this.tabPageManual, "tabPageManual");
			this.tabPageManual.Name = "tabPageManual";
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.lblServer, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.lblVersion, 2, 9);
			this.tableLayoutPanel1.Controls.Add(this.cmbProtocol, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.btnOK, 2, 8);
			this.tableLayoutPanel1.Controls.Add(this.pbCheck, 0, 8);
			this.tableLayoutPanel1.Controls.Add(this.lblPasswordHint, 1, 7);
			this.tableLayoutPanel1.Controls.Add(this.UrlBox, 2, 0);
			this.tableLayoutPanel1.Controls.Add(this.lblUsernameHint, 1, 5);
			this.tableLayoutPanel1.Controls.Add(this.lblAskUsername, 0, 4);
			this.tableLayoutPanel1.Controls.Add(this.PasswordBox, 1, 6);
			this.tableLayoutPanel1.Controls.Add(this.lblPassword, 0, 6);
			this.tableLayoutPanel1.Controls.Add(this.lblServerHint, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.UserNameBox, 1, 4);
			this.tableLayoutPanel1.Controls.Add(this.flowLayoutSignInOptions, 0, 9);
			this.tableLayoutPanel1.Controls.Add(this.lnkUseSamlLogin, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.lnkSignInStandard, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.btnConnect, 0, 1);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// lblServer
			// 
			resources.ApplyResources(this.lblServer, "lblServer");
			this.lblServer.Name = "lblServer";
			// 
			// lblVersion
			// 
			resources.ApplyResources(this.lblVersion, "lblVersion");
			this.lblVersion.Name = "lblVersion";
			// 
			// cmbProtocol
			// 
			this.cmbProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbProtocol.FormattingEnabled = true;
			this.cmbProtocol.Items.AddRange(new object[] {
			resources.GetString("cmbProtocol.Items"),
			resources.GetString("cmbProtocol.Items1"),
			resources.GetString("cmbProtocol.Items2")});
			resources.ApplyResources(this.cmbProtocol, "cmbProtocol");
			this.cmbProtocol.Name = "cmbProtocol";
			this.cmbProtocol.SelectedIndexChanged += new System.EventHandler(this.cmbProtocol_SelectedIndexChanged);
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.Name = "btnOK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// pbCheck
			// 
			resources.ApplyResources(this.pbCheck, "pbCheck");
			this.tableLayoutPanel1.SetColumnSpan(this.pbCheck, 2);
			this.pbCheck.Name = "pbCheck";
			this.pbCheck.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.pbCheck.Value = 11;
			// 
			// lblPasswordHint
			// 
			resources.ApplyResources(this.lblPasswordHint, "lblPasswordHint");
			this.tableLayoutPanel1.SetColumnSpan(this.lblPasswordHint, 2);
			this.lblPasswordHint.ForeColor = System.Drawing.SystemColors.ControlDark;
			this.lblPasswordHint.Name = "lblPasswordHint";
			// 
			// UrlBox
			// 
			resources.ApplyResources(this.UrlBox, "UrlBox");
			this.UrlBox.Name = "UrlBox";
			this.UrlBox.TextChanged += new System.EventHandler(this.UrlBox_TextChanged);
			this.UrlBox.Validated += new System.EventHandler(this.UrlBox_Validated);
			// 
			// lblUsernameHint
			// 
			resources.ApplyResources(this.lblUsernameHint, "lblUsernameHint");
			this.tableLayoutPanel1.SetColumnSpan(this.lblUsernameHint, 2);
			this.lblUsernameHint.ForeColor = System.Drawing.SystemColors.ControlDark;
			this.lblUsernameHint.Name = "lblUsernameHint";
			// 
			// lblAskUsername
			// 
			resources.ApplyResources(this.lblAskUsername, "lblAskUsername");
			this.lblAskUsername.Name = "lblAskUsername";
			// 
			// PasswordBox
			// 
			resources.ApplyResources(this.PasswordBox, "PasswordBox");
			this.tableLayoutPanel1.SetColumnSpan(this.PasswordBox, 2);
			this.PasswordBox.Name = "PasswordBox";
			this.PasswordBox.UseSystemPasswordChar = true;
			// 
			// lblPassword
			// 
			resources.ApplyResources(this.lblPassword, "lblPassword");
			this.lblPassword.Name = "lblPassword";
			// 
			// lblServerHint
			// 
			resources.ApplyResources(this.lblServerHint, "lblServerHint");
			this.tableLayoutPanel1.SetColumnSpan(this.lblServerHint, 2);
			this.lblServerHint.ForeColor = System.Drawing.SystemColors.ControlDark;
			this.lblServerHint.Name = "lblServerHint";
			// 
			// UserNameBox
			// 
			resources.ApplyResources(this.UserNameBox, "UserNameBox");
			this.tableLayoutPanel1.SetColumnSpan(this.UserNameBox, 2);
			this.UserNameBox.Name = "UserNameBox";
			this.UserNameBox.Validated += new System.EventHandler(this.UserNameBox_Validated);
			// 
			// flowLayoutSignInOptions
			// 
			resources.ApplyResources(this.flowLayoutSignInOptions, "flowLayoutSignInOptions");
			this.tableLayoutPanel1.SetColumnSpan(this.flowLayoutSignInOptions, 2);
			this.flowLayoutSignInOptions.Controls.Add(this.lnkUseAutoSignIn);
			this.flowLayoutSignInOptions.Name = "flowLayoutSignInOptions";
			// 
			// lnkUseAutoSignIn
			// 
			resources.ApplyResources(this.lnkUseAutoSignIn, "lnkUseAutoSignIn");
			this.lnkUseAutoSignIn.Name = "lnkUseAutoSignIn";
			this.lnkUseAutoSignIn.TabStop = true;
			this.lnkUseAutoSignIn.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkUseAutoSignIn_LinkClicked);
			// 
			// lnkUseSamlLogin
			// 
			resources.ApplyResources(this.lnkUseSamlLogin, "lnkUseSamlLogin");
			this.tableLayoutPanel1.SetColumnSpan(this.lnkUseSamlLogin, 3);
			this.lnkUseSamlLogin.Name = "lnkUseSamlLogin";
			this.lnkUseSamlLogin.Click += new System.EventHandler(this.lnkUseSamlLogin_Click);
			// 
			// lnkSignInStandard
			// 
			resources.ApplyResources(this.lnkSignInStandard, "lnkSignInStandard");
			this.tableLayoutPanel1.SetColumnSpan(this.lnkSignInStandard, 3);
			this.lnkSignInStandard.Name = "lnkSignInStandard";
			this.lnkSignInStandard.Click += new System.EventHandler(this.lnkSignInStandard_Click);
			// 
			// btnConnect
			// 
			resources.ApplyResources(this.btnConnect, "btnConnect");
			this.btnConnect.Name = "btnConnect";
			this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
			// 
			// tabPageSaml
			// 
			this.tabPageSaml.Controls.Add(this.pnlBottom);
			resources.ApplyResources(this.tabPageSaml, "tabPageSaml");
			this.tabPageSaml.Name = "tabPageSaml";
			// 
			// pnlBottom
			// 
			this.pnlBottom.Controls.Add(this.btnCloseSaml, 1, 0);
			this.pnlBottom.Controls.Add(this.flowLayoutPanelSamlControl, 0, 0);
			resources.ApplyResources(this.pnlBottom, "pnlBottom");
			this.pnlBottom.Name = "pnlBottom";
			// 
			// btnCloseSaml
			// 
			resources.ApplyResources(this.btnCloseSaml, "btnCloseSaml");
			this.btnCloseSaml.Name = "btnCloseSaml";
			this.btnCloseSaml.UseVisualStyleBackColor = true;
			this.btnCloseSaml.Click += new System.EventHandler(this.btnCloseSaml_Click);
			// 
			// flowLayoutPanelSamlControl
			// 
			this.flowLayoutPanelSamlControl.Controls.Add(this.lnkSignInRestart);
			this.flowLayoutPanelSamlControl.Controls.Add(this.lnkOpenDefaultBrowser);
			resources.ApplyResources(this.flowLayoutPanelSamlControl, "flowLayoutPanelSamlControl");
			this.flowLayoutPanelSamlControl.Name = "flowLayoutPanelSamlControl";
			// 
			// lnkSignInRestart
			// 
			resources.ApplyResources(this.lnkSignInRestart, "lnkSignInRestart");
			this.lnkSignInRestart.Name = "lnkSignInRestart";
			this.lnkSignInRestart.Click += new System.EventHandler(this.lnkSignInRestart_Click);
			// 
			// lnkOpenDefaultBrowser
			// 
			resources.ApplyResources(this.lnkOpenDefaultBrowser, "lnkOpenDefaultBrowser");
			this.lnkOpenDefaultBrowser.Name = "lnkOpenDefaultBrowser";
			this.lnkOpenDefaultBrowser.Click += new System.EventHandler(this.lnkOpenDefaultBrowser_Click);
			// 
			// splitContainer
			// 
			resources.ApplyResources(this.splitContainer, "splitContainer");
			this.splitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.splitContainer.Name = "splitContainer";
			this.splitContainer.Panel1.Controls.Add(this.ultraTabControl1);
			this.splitContainer.Panel2Collapsed = true;
			// 
			// ultraTabControl1
			// 
			this.ultraTabControl1.Controls.Add(this.tabPageAutomatic);
			this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
			this.ultraTabControl1.Controls.Add(this.tabPageManual);
			this.ultraTabControl1.Controls.Add(this.tabPageSaml);
			resources.ApplyResources(this.ultraTabControl1, "ultraTabControl1");
			this.ultraTabControl1.Name = "ultraTabControl1";
			this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
			this.ultraTabControl1.ShowPartialTabs = Infragistics.Win.DefaultableBoolean.False;
			this.ultraTabControl1.Style = Infragistics.Win.UltraWinTabControl.UltraTabControlStyle.Wizard;
			this.ultraTabControl1.TabLayoutStyle = Infragistics.Win.UltraWinTabs.TabLayoutStyle.SingleRowSizeToFit;
			ultraTab1.TabPage = this.tabPageAutomatic;
			resources.ApplyResources(ultraTab1, "ultraTab1");
			ultraTab1.ForceApplyResources = "";
			ultraTab2.TabPage = this.tabPageManual;
			resources.ApplyResources(ultraTab2, "ultraTab2");
			ultraTab2.ForceApplyResources = "";
			ultraTab3.TabPage = this.tabPageSaml;
			resources.ApplyResources(ultraTab3, "ultraTab3");
			ultraTab3.ForceApplyResources = "";
			this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
			ultraTab1,
			ultraTab2,
			ultraTab3});
			// 
			// ultraTabSharedControlsPage1
			// 
			resources.ApplyResources(this.ultraTabSharedControlsPage1, "ultraTabSharedControlsPage1");
			this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// bgCheck
			// 
			this.bgCheck.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgCheck_DoWork);
			this.bgCheck.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgSignIn_RunWorkerCompleted);
			// 
			// bgAutoSignIn
			// 
			this.bgAutoSignIn.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgAutoSignIn_DoWork);
			this.bgAutoSignIn.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgSignIn_RunWorkerCompleted);
			// 
			// timerCheckSaml
			// 
			this.timerCheckSaml.Interval = 1000;
			this.timerCheckSaml.Tick += new System.EventHandler(this.timerCheckSaml_Tick);
			// 
			// bgPollSaml
			// 
			this.bgPollSaml.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgPollSaml_DoWork);
			this.bgPollSaml.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgPollSaml_RunWorkerCompleted);
			// 
			// bgVerifyApiKey
			// 
			this.bgVerifyApiKey.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgVerifyApiKey_DoWork);
			this.bgVerifyApiKey.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgSignIn_RunWorkerCompleted);
			// 
			// bgSamlLoginExternal
			// 
			this.bgSamlLoginExternal.WorkerSupportsCancellation = true;
			this.bgSamlLoginExternal.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgSamlLoginExternal_DoWork);
			this.bgSamlLoginExternal.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgSamlLoginExternal_RunWorkerCompleted);
			// 
			// frmConfig
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.splitContainer);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmConfig";
			this.TopMost = true;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmConfig_FormClosing);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmConfig_FormClosed);
			this.tabPageAutomatic.ResumeLayout(false);
			this.tabPageAutomatic.PerformLayout();
			this.tabPageManual.ResumeLayout(false);
			this.tabPageManual.PerformLayout();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.flowLayoutSignInOptions.ResumeLayout(false);
			this.flowLayoutSignInOptions.PerformLayout();
			this.tabPageSaml.ResumeLayout(false);
			this.pnlBottom.ResumeLayout(false);
			this.flowLayoutPanelSamlControl.ResumeLayout(false);
			this.flowLayoutPanelSamlControl.PerformLayout();
			this.splitContainer.Panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
			this.splitContainer.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
			this.ultraTabControl1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
