using System;
using System.Collections.Generic;

namespace SelveNor
{
    using SamlApiRelativeUrlDictionary = Dictionary<Tuple<SamlOperation, WebLoginFlowVersion>, Uri>;

    /// <summary>
    /// Gathers infomation regarding the login state and the server login status.
    /// </summary>
    internal struct LoginController // note: mutable struct - do not make readonly!
    {
        /// <summary>
        /// Null until the server version is known; ServerContacted, PerformSamlAutoLogin and the
        /// Supported properties all treat null as "not yet contacted".
        /// </summary>
        private bool? _serverUsesSessionKeys;
        private string _defaultBaseUrlFixed;
        private bool? performSamlAutoLoginSetting;
        private readonly EnabledLoginSequence enabledLoginSequence;
        private readonly WebLoginPreference? _optionWebLoginPreference;
        private ServerSAML _samlOption;
        private bool _enableSessionFlow;
        private bool _enableSAMLFlow;
        private readonly WebLoginFlowVersion? flowVersionFixed;
        private bool samlVersionExamined;
        private SamlApiRelativeUrlDictionary relativeUrls;

        public LoginController(SharedSettings settings)
        {
            // An explicit EnabledLoginSequence policy wins over the older DisableSamlLogin flag;
            // with neither set, both flows are enabled.
            var x = settings.GetEnumPolicySetting<EnabledLoginSequence>("EnabledLoginSequence");
            if (x.HasValue) { enabledLoginSequence = x.Value; }
            else if (settings.GetBoolPolicySetting("DisableSamlLogin").GetValueOrDefault(false)) { enabledLoginSequence = EnabledLoginSequence.SamlDisabled; }
            else { enabledLoginSequence = EnabledLoginSequence.BothEnabled; }

            performSamlAutoLoginSetting = settings.GetBoolPolicySetting("AutoSamlLogin");
            _optionWebLoginPreference = settings.GetEnumPolicySetting<WebLoginPreference>("SamlLoginPreference");
            flowVersionFixed = settings.GetEnumPolicySetting<WebLoginFlowVersion>("WebLoginFlowVersion");

            // Only a forced default base URL is kept; otherwise null, so callers can tell a fixed
            // URL from a mere default.
            _defaultBaseUrlFixed = settings.DefaultBaseUrlForced ? settings.DefaultBaseUrl : null;
            relativeUrls = new SamlApiRelativeUrlDictionary();
            // A policy-fixed flow version means the SAML version never needs examining.
            samlVersionExamined = flowVersionFixed.HasValue;

            _serverUsesSessionKeys = settings.GetBoolPolicySetting("IsVersion37");
            _samlOption = settings.GetEnumPolicySetting<ServerSAML>("ServerSAML").GetValueOrDefault(ServerSAML.CheckCapabilities);
            _enableSessionFlow = false;
            _enableSAMLFlow = false;
        }

        /// <summary>
        /// A persisted API key pins the flow it was obtained with; without a key, or with any other
        /// source, the policy-fixed version (possibly null) applies.
        /// </summary>
        public WebLoginFlowVersion? FlowByApiKey(SharedSettings settings)
        {
            if (!string.IsNullOrEmpty(settings.PersistedApiKey))
            {
                switch(settings.ApiKeySource)
                {
                    case ApiKeySource.Saml: return WebLoginFlowVersion.Saml;
                    case ApiKeySource.Session: return WebLoginFlowVersion.Session;
                }
            }

            return flowVersionFixed;
        }

        /// <summary>
        /// Null: File server or no admin panel installation
        /// True: Session based login
        /// False: Legacy SAML based login
        /// </summary>
        public bool? ServerUsesSessionKeys { get => _serverUsesSessionKeys; set => _serverUsesSessionKeys = value; }
        public string DefaultBaseUrlFixed { get => _defaultBaseUrlFixed; set => _defaultBaseUrlFixed = value; }

        /// <summary>
        /// An explicit AutoSamlLogin policy wins; otherwise auto login is assumed only for legacy
        /// SAML servers (ServerUsesSessionKeys == false), and never while the server is unknown.
        /// </summary>
        private bool performSamlAutoLogin
        {
            get
            {
                if (performSamlAutoLoginSetting.HasValue) { return performSamlAutoLoginSetting.Value; }
                if (ServerUsesSessionKeys.HasValue) { return !ServerUsesSessionKeys.Value; } 
                return false;
            }
        }

        /// <summary>
        /// Returns true if SAML login should be attempted automatically; false while the server version is unknown.
        /// </summary>
        public bool PerformSamlAutoLogin
        {
            get
            {
                // No decision is made before the server version is known, even when SAML is
                // enforced or the policy says true.
                if (!ServerUsesSessionKeys.HasValue)
                {
                    return false;
                }

                // SAML policies may not participate in client options, and are always strictly enforced
                if (SAMLOption == ServerSAML.Enabled) { return true; }

                if (performSamlAutoLoginSetting.HasValue) { return performSamlAutoLoginSetting.Value; }

                // password login takes precedence when available
                if (APILoginSupported) { return false; }

                // SAML auto login only when the SAML flow is reachable and supported, and the
                // session flow cannot serve instead.
                return EnableSAMLFlow && SamlSupported && (!EnableSessionFlow || !SessionLoginSupported);
            }
        }

        public WebLoginPreference OptionWebLoginPreference(WebLoginFlowVersion loginFlow)
        {
            return OptionWebLoginPreferenceIfKnown(loginFlow) ?? WebLoginPreference.Disabled;
        }

        /// <summary>
        /// Returns null only when neither policy nor server version is known, letting callers tell
        /// "unknown" from "disabled".
        /// </summary>
        private WebLoginPreference? OptionWebLoginPreferenceIfKnown(WebLoginFlowVersion loginFlow)
        {
            if (_optionWebLoginPreference.HasValue) { return _optionWebLoginPreference.Value; }
            if (!ServerUsesSessionKeys.HasValue) { return null; }

            // Session-key servers offer SAML in an external browser and session login embedded;
            // legacy servers offer only embedded SAML.
            if (ServerUsesSessionKeys.Value)
            {
                // version 3.7 or later
                switch(loginFlow)
                {
                    case WebLoginFlowVersion.Saml: return WebLoginPreference.External;  // offer async external browser login
                    case WebLoginFlowVersion.Session: return  WebLoginPreference.Internal; // offer browser embedded login 
                    default: return  WebLoginPreference.Disabled;
                }
            }

            // version 3.6
            if (loginFlow == WebLoginFlowVersion.Saml) { return  WebLoginPreference.Internal; } // offer browser embedded login
            return WebLoginPreference.Disabled;
        }

        private bool CanSupportFlowByLoginPreference(WebLoginFlowVersion flow)
        {
            // an unknown preference does not rule out the flow; only an explicitly disabled one does
            var opt = OptionWebLoginPreferenceIfKnown(flow);
            return (opt == null || opt != WebLoginPreference.Disabled);
        }

        /// <summary>
        /// Returns true once the server version has been determined
        /// </summary>
        public bool ServerContacted
        {
            get { return ServerUsesSessionKeys.HasValue; }
        }

        /// <summary>
        /// Returns true if the SAML based authentication against the server is supported, which the server may have disabled
        /// </summary>
        public bool SamlSupported
        {
            get
            {
                // Each of sequence policy, login preference and server SAML option can veto SAML;
                // an unknown preference does not.
                return enabledLoginSequence != EnabledLoginSequence.SamlDisabled && CanSupportFlowByLoginPreference(WebLoginFlowVersion.Saml) && SAMLOption != ServerSAML.Disabled;
            }
        }

        /// <summary>
        /// Returns true if the SESSION based authentication against the server is supported, which the server may have disabled
        /// </summary>
        public bool SessionLoginSupported
        {
            get
            {
                // Requires a contacted session-key server; an enforced SAML option
                // (ServerSAML.Enabled) rules session login out.
                return (ServerUsesSessionKeys ?? false)
                    && enabledLoginSequence != EnabledLoginSequence.SamlOnly
                    && CanSupportFlowByLoginPreference(WebLoginFlowVersion.Session)
                    && SAMLOption != ServerSAML.Enabled;
            }
        }

        /// <summary>
        /// Returns true if the direct password based authentication against the server is supported, if not SAML
        /// </summary>
        public bool APILoginSupported
        {
            get
            {
                // Only a contacted legacy server offers password login; unknown (null) counts as
                // not supported.
                return !(ServerUsesSessionKeys ?? true) 
                    && !(enabledLoginSequence == EnabledLoginSequence.SamlOnly); 
            }
        }

        /// <summary>
        /// Returns true if the external LS server instance seems to support external login flows, based on the 
        /// JSON config containing <code>isVersion37</code> - if any received yet at all
        /// </summary>
        public bool ExternalLoginSupported
        {
            get { return ServerUsesSessionKeys ?? false; }
        }

        /// <summary>
        /// The SAML option set on a file server or server set policy if any
        /// </summary>
        public ServerSAML SAMLOption { get => _samlOption; set => _samlOption = value; }

        /// <summary>
        /// Set once the chosen BaseUrl can be flagged end-to-end reachable by our caller
        /// </summary>
        public bool EnableSessionFlow { get => _enableSessionFlow; set => _enableSessionFlow = value; }

        /// <summary>
        /// Set once the chosen BaseUrl can be flagged end-to-end reachable by our caller
        /// </summary>
        public bool EnableSAMLFlow { get => _enableSAMLFlow; set => _enableSAMLFlow = value; }

        /// <summary>
        /// Logout path differs by flow, e.g. session gives "api/logout" and SAML gives "logout";
        /// unknown operations throw.
        /// </summary>
        private static string SamlOperationUrl(SamlOperation samlOperation, WebLoginFlowVersion samlFlowVersion)
        {
             switch(samlOperation)
            {
                case SamlOperation.Login: return "api";
                case SamlOperation.Logout: return samlFlowVersion == WebLoginFlowVersion.Session ? "api/logout" : "logout";
                default: throw new NotSupportedException(samlOperation.ToString());
            }
        }

        /// <summary>
        /// Null is allowed here; SetRelativeUrl recreates the dictionary and ToSamlApi falls back
        /// to the built-in paths.
        /// </summary>
        public void ClearRelativeUrls()
        {
            relativeUrls = null;
        }

        public void SetRelativeUrl(WebLoginFlowVersion version, SamlOperation operation, Uri relativeUri)
        {
            if (relativeUrls == null) { relativeUrls = new SamlApiRelativeUrlDictionary(); }
            // Keyed by (operation, version); a later call for the same pair replaces the earlier
            // URL.
            relativeUrls[Tuple.Create(operation, version)] = relativeUri;
        }

        /// <summary>
        /// Returns the SAML API url for the operation and flow version, or null for an unknown flow version
        /// </summary>
        public static Uri ToSamlApi(Uri samlUri, SamlOperation samlOperation, WebLoginFlowVersion samlFlowVersion)
        {
            string v;
            switch(samlFlowVersion)
            {
                case WebLoginFlowVersion.Saml: v = "saml"; break;
                case WebLoginFlowVersion.Session: v = "session"; break;
                default: return null;
            }
            // Relative to samlUri, e.g. Session + Logout gives "session/api/logout". Without a
            // trailing slash on samlUri its last segment is replaced.
            return new Uri(samlUri, v + "/" + SamlOperationUrl(samlOperation, samlFlowVersion));
        }

        public Uri ToSamlApi(Uri samlUri, WebLoginFlowVersion flowVersion, SamlOperation samlOperation)
        {
            var k = Tuple.Create(samlOperation, flowVersion);

            // A URL registered via SetRelativeUrl overrides the built-in path and the session-key
            // check below.
            if (relativeUrls != null && relativeUrls.ContainsKey(k))
            {
                var r = relativeUrls[k];
                // Absolute registered URLs are used as is; relative ones resolve against samlUri.
                return r.IsAbsoluteUri ? r : new Uri(samlUri, r);
            }

            // the session flow is only available on servers using session keys
            if (flowVersion == WebLoginFlowVersion.Session && !(ServerUsesSessionKeys ?? false)) { return null; }
            return ToSamlApi(samlUri, samlOperation, flowVersion);
        }
    }
}
