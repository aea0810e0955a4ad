/*
 * Holds the client's shared settings, which come from two sources: server policy keys named in the
 * ServerConfigurableSetting attributes, and user data stored as XML. Getters turn the raw stored
 * values into effective values. The server version sequence number decides which server features
 * count as supported, and several getters fall back to it when no explicit value exists. Enum
 * settings are marked XmlIgnore and are written through string wrapper properties that call
 * ToXmlEnum/FromXmlEnum. Policy keys that have no property are read through the injected Settings
 * provider. When the server lacks utf8mb4 support, nested sanitizer classes replace characters
 * above U+FFFF in outgoing text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace SelveNor
{
    public sealed class SharedSettings : SharedSettingsData, ISelveNorServiceRequestSettings, ISelveNorServiceRequestSettingsData, IEmailInjectSettings
    {
        /// <summary>
        /// Several of these constants appear both in field initializers and in DefaultValue
        /// attributes. XmlSerializer omits a value equal to its DefaultValue, so each pair must
        /// stay equal for a round trip to restore the same value.
        /// </summary>
        private const int overrideAttachFileDialogDefault = 2;
        private const bool allowChangeExpirationDefault = true;
        private const bool allowChangeSecureOptionsDefault = true;
        private const bool RememberLastBrowsedFolderDefault = true;
        private const bool canUseSpecifiedRecipientsDefault = true;
        private const bool canUseSpecifiedRecipientsAndLocalDefault = true;
        private const bool canUseAnyoneWithAuthenticationDefault = true;
        private const bool canUseSpecifiedRecipientsAndDomainsDefault = false;
        private const bool canUseAnyoneDefault = true;
        private const bool languageIdEnforcedDefault = true;
        private const string DefaultLanguages = "en,es,fr,de,is,it,nl,ru,sv";
        private const bool showButtonAttachFolderDefault = true;
        private const int connectWindowsAgentTimeoutDefault = 10;
        private const bool apiEnableSecureSendDefault = true;
        private const bool apiEnablePrivateMessageDefault = false;
        private const bool apiCanChangePrivateMessageDefault = false;
        private const bool apiDefaultPrivateMessageDefault = false;
        private const bool canUseFileLinksDefault = true;
        private const bool disableSetDownloadCountDefault = false;
        private const string TimespanFormat = "c";
        /// <summary>
        /// Same key path as the one on ServerVersionSequenceNumber below.
        /// </summary>
        public const string VersionNumericXPath = "user/version_numeric";
        /// <summary>
        /// ServerVersionSequenceNumber reports this number whenever no positive version was stored.
        /// Every feature threshold below it therefore passes in that case.
        /// </summary>
        public const int MAX_SERVER_SEQUENCE_NUMBER = 37000;
        private const int DEF_DAYS = 14;

        /// <summary>
        /// Backing fields start at their default constants. Fields without an initializer start at
        /// false, 0 or null.
        /// </summary>
        private int overrideAttachFileDialog = overrideAttachFileDialogDefault;
        private bool allowChangeExpiration = allowChangeExpirationDefault;
        private bool allowChangeSecureOptions = allowChangeSecureOptionsDefault;
        private bool canUseSpecifiedRecipients = canUseSpecifiedRecipientsDefault;
        private bool canUseSpecifiedRecipientsAndLocal = canUseSpecifiedRecipientsAndLocalDefault;
        private bool canUseAnyoneWithAuthentication = canUseAnyoneWithAuthenticationDefault;
        private bool canUseSpecifiedRecipientsAndDomains;
        private bool canUseAnyone = canUseAnyoneDefault;
        /// <summary>
        /// Named by TrackIsEnforcedVarName on LanguageId, so it records whether the forced language
        /// came from policy. languageIdEnforced on the next line is the separate
        /// DisallowChangeLanguageId setting.
        /// </summary>
        private bool _languageEnforced;
        private bool languageIdEnforced = languageIdEnforcedDefault;
        private string[] neverInlineExtensions;
        private string[] alwaysUploadAttachmentsRegexes;
        private string[] signatureImageRegexes;
        private string[] languages;
        private bool showButtonAttachFolder = showButtonAttachFolderDefault;
        private bool apiEnableSecureSend = apiEnableSecureSendDefault;
        private bool apiEnablePrivateMessage;
        private bool apiCanChangePrivateMessage;
        private bool apiDefaultPrivateMessage;
        private PrivateMessageMode _privateMessageMode;
        private bool canUseFileLinks = canUseFileLinksDefault;
        /// <summary>
        /// Created on first use by Sanitize and then kept for the life of this object.
        /// </summary>
        private SharedSettings.ITextSanitizerFactory sanitizerFactory;
        private bool disableSetDownloadCount;
        private int _maxFilesToDrop;
        /// <summary>
        /// Null means no policy seconds were given. AgentKeepSelectedFilesVisibleAfterEnforced
        /// tests exactly this.
        /// </summary>
        private int? agentKeepSelectedFilesVisibleSeconds;
        private TimeSpan? _keepSelectedFilesVisibleAfter;
        /// <summary>
        /// Raw stored version. Zero or negative means unknown, and the property getter maps that to
        /// MAX_SERVER_SEQUENCE_NUMBER.
        /// </summary>
        private int serverVersionSequenceNumber;
        private int defaultDaysExpiration = DEF_DAYS;
        private int _autoUploadInKb;
        /// <summary>
        /// Null until DefaultSecureOptions is assigned. Until then the getter derives the option
        /// from _secureDl.
        /// </summary>
        private SecureOption? _secureOptions;
        /// <summary>
        /// Starts true, so the derived default secure option is SpecifiedAndLocal until a setter
        /// changes it.
        /// </summary>
        private bool _secureDl = true;
        private bool _injectPositionEnforced;
        private InjectTextPosition? injectPosition;

        /// <summary>
        /// Collapses the nullable answer of IsFeatureSupportedRaw so that an unknown answer counts
        /// as unsupported.
        /// </summary>
        public bool IsFeatureSupported(SelveNorServerFeature feature)
        {
            return IsFeatureSupportedRaw(feature) ?? false;
        }

        /// <summary>
        /// Maps each feature to a minimum (or, for one feature, maximum) server sequence number. An
        /// enum value not listed here throws instead of returning false.
        /// </summary>
        public bool? IsFeatureSupportedRaw(SelveNorServerFeature feature)
        {
            if (ServerVersionSequenceNumber <= 0)
            {
                return null;
            }
            // Example: version 30200 passes ValidateRecipients (20309) and SupportsUtf8mb4 (30157)
            // but fails AttachmentInfo (30208) and BinaryUploads (30300).
            switch (feature)
            {
                case SelveNorServerFeature.ValidateRecipients:
                    return ServerVersionSequenceNumber >= 20309;
                case SelveNorServerFeature.AutoEncodeHtml:
                    return ServerVersionSequenceNumber >= 20310;
                case SelveNorServerFeature.SecureMessage:
                    return ServerVersionSequenceNumber >= 20350;
                case SelveNorServerFeature.PrivateMessage:
                case SelveNorServerFeature.ShowSecureDownloads:
                    return ServerVersionSequenceNumber >= 20461;
                case SelveNorServerFeature.UnattachedFiles:
                    return ServerVersionSequenceNumber >= 20604;
                case SelveNorServerFeature.FileHashSHA256:
                    return ServerVersionSequenceNumber >= 30056;
                case SelveNorServerFeature.SupportsUtf8mb4:
                    return ServerVersionSequenceNumber >= 30157;
                case SelveNorServerFeature.AttachmentInfo:
                    return ServerVersionSequenceNumber >= 30208;
                case SelveNorServerFeature.BinaryUploads:
                    return ServerVersionSequenceNumber >= 30300;
                case SelveNorServerFeature.AttachmentScanInfo:
                    return ServerVersionSequenceNumber >= 30405;
                case SelveNorServerFeature.AttachmentProcessedFlag:
                    return ServerVersionSequenceNumber >= 30446;
                case SelveNorServerFeature.FileChunkState:
                    // The comparison is reversed here. The feature holds up to and including
                    // 30500, so 30500 gives true and 30501 gives false.
                    return ServerVersionSequenceNumber <= 30500;
                case SelveNorServerFeature.UniformUploadUrl:
                case SelveNorServerFeature.MessageAttachmentUrl:
                    // True only at 37000 or above. Because the getter reports 37000 when no
                    // version was stored, these two features count as supported for an unversioned
                    // server.
                    return ServerVersionSequenceNumber <= 0 || ServerVersionSequenceNumber >= MAX_SERVER_SEQUENCE_NUMBER;
                default:
                    // Thrown so that a new enum member added without a threshold is noticed rather
                    // than silently treated as unsupported.
                    throw new ArgumentOutOfRangeException(nameof(feature), feature.ToString());
            }
        }

        /// <summary>
        /// Reads the TraceLevel policy string and compares it case-insensitively, so "verbose" also
        /// enables it. A missing policy gives false, because string.Equals with a null argument is
        /// false.
        /// </summary>
        public bool IsVerboseLoggingEnabled => string.Equals(GetStringPolicySetting("TraceLevel"), "Verbose", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Copies exactly four connection fields from data into this object and leaves every
        /// policy-derived setting untouched. A null argument throws before anything is copied.
        /// </summary>
        public void Import(ISelveNorServiceRequestSettingsData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            DefaultBaseUrl = data.DefaultBaseUrl;
            PersistedApiKey = data.PersistedApiKey;
            UserName = data.UserName;
            OnetimeApiKey = data.OnetimeApiKey;
        }

        /// <summary>
        /// Builds a fresh SharedSettingsData holding only five stored fields. The API key is copied
        /// through XmlPersistedApiKey, the serialized form, rather than PersistedApiKey.
        /// </summary>
        public SharedSettingsData CloneSerializablePart()
        {
            return new SharedSettingsData
            {
                ApiKeyStorage = ApiKeyStorage,
                DefaultBaseUrl = DefaultBaseUrl,
                XmlPersistedApiKey = XmlPersistedApiKey,
                UserName = UserName,
                OnetimeApiKey = OnetimeApiKey
            };
        }

        /// <summary>
        /// These typed readers all pass the injected Settings provider to SettingsHelper, so their
        /// results depend on Settings having been assigned first. Nullable results let a caller
        /// tell a missing key from a stored false or 0.
        /// </summary>
        public int? GetIntPolicySetting(string keyName) => SettingsHelper.GetIntPolicySetting(this.Settings, keyName);

        public T? GetEnumPolicySetting<T>(string keyName) where T : struct => SettingsHelper.GetEnumPolicySetting<T>(this.Settings, keyName);

        public string GetStringPolicySetting(string keyName) => SettingsHelper.GetStringPolicySetting(this.Settings, keyName);

        public string[] GetStringArrayPolicySetting(string keyName) => SettingsHelper.GetStringArrayPolicySetting(this.Settings, keyName);

        public string[] GetStringArrayPolicySetting(string keyName, string separators) => SettingsHelper.GetStringArrayPolicySetting(this.Settings, keyName, separators);

        public bool? GetBoolPolicySetting(string keyName) => SettingsHelper.GetBoolPolicySetting(this.Settings, keyName);

        #region dependency injected properties
        /// <summary>
        /// XmlIgnore keeps both injected services out of the persisted XML. They have to be
        /// supplied again after deserializing.
        /// </summary>
        [XmlIgnore]
        [DependencyInjection]
        public ISharedSettingsValueProvider Settings { get; set; }
        [XmlIgnore]
        [DependencyInjection]
        public SelveNor.FTA.ILocalFileProvider FileProvider { get; set; }

        #endregion
        /// <summary>
        /// InsertFileRequestTemplate used by add-ins.
        /// Avoid adding new properties unless they can be serialized
        /// </summary>
        [ServerConfigurableSetting]
        public string InsertFileRequestTemplate { get; set; }

        /// <summary>
        /// One of the int settings whose default lives in a constant, so the field initializer and
        /// the DefaultValue attribute cannot drift apart.
        /// </summary>
        [ServerConfigurableSetting("outlook/OverrideAttachFileDialog")]
        [System.ComponentModel.DefaultValue(overrideAttachFileDialogDefault)]
        public int OverrideAttachFileDialog { get => overrideAttachFileDialog; set => overrideAttachFileDialog = value; }

        [ServerConfigurableSetting]
        public bool UseInProcessLogin { get; set; }

        /// <summary>
        /// LegacyVersionData holds a number and an alternate key path separated by "|", alongside
        /// the current key.
        /// </summary>
        [ServerConfigurableSetting("user/message_can_change_expiration", LegacyVersionData = "30201|user/change_expiration")]
        [System.ComponentModel.DefaultValue(allowChangeExpirationDefault)]
        public bool AllowChangeAttachmentDateExpiration { get => allowChangeExpiration; set => allowChangeExpiration = value; }

        [ServerConfigurableSetting("user/message_can_change_authorization", LegacyVersionData = "30500|user/allow_users_to_change_authorization")]
        [System.ComponentModel.DefaultValue(allowChangeSecureOptionsDefault)]
        public bool AllowChangeSecureOptions { get => allowChangeSecureOptions; set => allowChangeSecureOptions = value; }
        [ServerConfigurableSetting]
        public string DefaultBrowseFilesFolder { get; set; }
        /// <summary>
        /// The property initializer matches the DefaultValue, so an unchanged true is left out of
        /// the XML and still reads back as true.
        /// </summary>
        [ServerConfigurableSetting]
        [System.ComponentModel.DefaultValue(RememberLastBrowsedFolderDefault)]
        public bool RememberLastBrowsedFolder { get; set; } = RememberLastBrowsedFolderDefault;

        /// <summary>
        /// Has no DefaultValue attribute, so the value 1 is always written to the XML.
        /// </summary>
        [ServerConfigurableSetting]
        public int MinDownloadsPerAnonymousRecipient { get; set; } = 1;

        [ServerConfigurableSetting("user/message_can_use_specified_recipients", LegacyVersionData = "30200|user/can_use_specified_recipients")]
        [System.ComponentModel.DefaultValue(canUseSpecifiedRecipientsDefault)]
        public bool CanUseSpecifiedRecipients { get => canUseSpecifiedRecipients; set => canUseSpecifiedRecipients = value; }

        [ServerConfigurableSetting("user/message_can_use_specified_recipients_and_local", LegacyVersionData = "30200|user/can_use_specified_recipients_and_local")]
        [System.ComponentModel.DefaultValue(canUseSpecifiedRecipientsAndLocalDefault)]
        public bool CanUseSpecifiedRecipientsAndLocal { get => canUseSpecifiedRecipientsAndLocal; set => canUseSpecifiedRecipientsAndLocal = value; }

        [ServerConfigurableSetting("user/message_can_use_anyone_with_auth", LegacyVersionData = "30200|user/can_use_anyone_with_auth")]
        [System.ComponentModel.DefaultValue(canUseAnyoneWithAuthenticationDefault)]
        public bool CanUseAnyoneWithAuthentication { get => canUseAnyoneWithAuthentication; set => canUseAnyoneWithAuthentication = value; }

        /// <summary>
        /// The only recipient option whose default is false. Its field has no initializer and
        /// starts at false, which matches the constant.
        /// </summary>
        [ServerConfigurableSetting("user/message_can_use_specified_recipients_and_domains")]
        [System.ComponentModel.DefaultValue(canUseSpecifiedRecipientsAndDomainsDefault)]
        public bool CanUseSpecifiedRecipientsAndDomains { get => canUseSpecifiedRecipientsAndDomains; set => canUseSpecifiedRecipientsAndDomains = value; }

        [ServerConfigurableSetting("user/message_can_use_anyone", LegacyVersionData = "30200|user/can_use_anyone")]
        [System.ComponentModel.DefaultValue(canUseAnyoneDefault)]
        public bool CanUseAnyone { get => canUseAnyone; set => canUseAnyone = value; }

        /// <summary>
        /// The size of the Upload panel.
        /// </summary>
        public int LastPanelWidth { get; set; }
        /// <summary>
        /// The size of the Upload panel.
        /// </summary>
        public int LastPanelHeight { get; set; }
        /// <summary>
        /// This preference is a user pref in the Outlook client
        /// </summary>
        [XmlIgnore]
        public PanelDockPosition LastPanelDock { get; set; }
        /// <summary>
        /// Persists LastPanelDock as a string element named "LastPanelDock". EditorBrowsable(Never)
        /// hides this wrapper from code completion. The setter receives the parsed enum through a
        /// callback.
        /// </summary>
        [XmlElement(ElementName = "LastPanelDock")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string LastPanelDockXmlSerialized
        {
            get => ToXmlEnum(LastPanelDock);
            set => FromXmlEnum<PanelDockPosition>(value, (v) => LastPanelDock = v);
        }

        [XmlIgnore]
        public bool LanguageIdEnforced { get => _languageEnforced && !string.IsNullOrEmpty(LanguageId) && DisallowChangeLanguageId; set => _languageEnforced = value; }

        /// <summary>
        /// Maps the server key "LanguageIdEnforced" and is XmlIgnore, so it always comes from
        /// policy and is never read back from stored user data.
        /// </summary>
        [ServerConfigurableSetting("LanguageIdEnforced")]
        [System.ComponentModel.DefaultValue(languageIdEnforcedDefault)]
        [XmlIgnore]
        public bool DisallowChangeLanguageId { get => languageIdEnforced; set => languageIdEnforced = value; }

        
        /// <summary>
        /// Serialized under the element name "LanguageID". The policy "ForceLanguageId" sets it and
        /// marks _languageEnforced through the tracking attribute.
        /// </summary>
        [XmlElement("LanguageID")]
        [ServerConfigurableSetting("ForceLanguageId", TrackIsEnforcedVarName = nameof(_languageEnforced), SetDefaultValue = false)]
        public string LanguageId { get; set; }

        /// <summary>
        /// Exclude the additional domains even if not using SpecifiedOnly or SpecifiedAndLocal secure option
        /// </summary>
        [ServerConfigurableStringArraySetting("AutoUploadRuleExcludeDomains", ValueSeparators = ";,")]
        public string[] AutoUploadRuleExcludeDomains { get; set; }
        
        /// <summary>
        /// Include the additional domains even if not using SpecifiedOnly or SpecifiedAndLocal secure option
        /// </summary>
        [ServerConfigurableStringArraySetting("AutoUploadRuleIncludeDomains", ValueSeparators = ";,")]
        public string[] AutoUploadRuleIncludeDomains { get; set; }
        /// <summary>
        /// Excludes these filetypes from using an inline (cid) attachment.
        /// </summary>
        [ServerConfigurableStringArraySetting("NeverInlineFileExtensions", ValueSeparators = ",;")]
        [System.ComponentModel.DefaultValue("PDF,ZIP")]
        public string[] NeverInlineFileExtensions { get => neverInlineExtensions ?? new[] { "PDF", "ZIP" }; set => neverInlineExtensions = value; }

        [ServerConfigurableStringArraySetting("AlwaysUploadAttachmentsRegexes", ValueSeparators = ",;")]
        [System.ComponentModel.DefaultValue("")]
        public string[] AlwaysUploadAttachmentsRegexes { get => alwaysUploadAttachmentsRegexes ?? new string[0]; set => alwaysUploadAttachmentsRegexes = value; }

        [ServerConfigurableStringArraySetting("SignatureImageRegexes", ValueSeparators = ",;")]
        [System.ComponentModel.DefaultValue("")]
        public string[] SignatureImageRegexes { get => signatureImageRegexes ?? new string[0]; set => signatureImageRegexes = value; }

        /// <summary>
        /// Splits the constant again on every access, giving a fresh nine-element array each time.
        /// </summary>
        private static string[] DefaultLanguageArray => DefaultLanguages.Split(',');

        /// <summary>
        /// A "*" entry stands for the default languages. The setter expands it in place, so stored
        /// data keeps the expanded list.
        /// </summary>
        [ServerConfigurableStringArraySetting("Languages", ValueSeparators = ",;")]
        [System.ComponentModel.DefaultValue(DefaultLanguages)]
        public string[] Languages
        {
            get
            {
                return languages ?? DefaultLanguageArray;
            }
            set
            {
                // Storing null makes the getter fall back to the defaults again.
                if (value == null)
                {
                    languages = value;
                    return;
                }
                // Only the first "*" is expanded. Any later "*" stays in the list as an ordinary
                // entry.
                var idxMarker = Array.IndexOf(value, "*");
                if (idxMarker >= 0)
                {
                    var newLanguages = new List<string>(value);
                    newLanguages.RemoveAt(idxMarker);
                    // The set holds every given entry, including "*", so defaults already listed
                    // are not added twice. The comparison is case-sensitive, so "EN" does not stop
                    // "en" from being added.
                    var dup = new HashSet<string>(value);
                    // Inserting in reverse at the same index leaves the defaults in their original
                    // order. Example: {"pl","*","de"} becomes
                    // {"pl","en","es","fr","is","it","nl","ru","sv","de"}, with "de" skipped
                    // because it is already present.
                    foreach (var def in DefaultLanguageArray.Reverse())
                    {
                        if (dup.Add(def))
                        {
                            newLanguages.Insert(idxMarker, def);
                        }
                    }
                    languages = newLanguages.ToArray();
                    return;
                }
                languages = value;
            }
        }

        /// <summary>
        /// Enum setting read from policy. Like the other enum settings, it is persisted through the
        /// string wrapper that follows.
        /// </summary>
        [ServerConfigurableSetting(nameof(AutoUploadRuleMode))]
        [System.ComponentModel.DefaultValue(AutoUploadRuleMode.None)]
        [XmlIgnore]
        public AutoUploadRuleMode AutoUploadRuleMode { get; set; }
        /// <summary>
        /// Round-trips AutoUploadRuleMode as a string element, using the same helpers as the other
        /// enum wrappers.
        /// </summary>
        [XmlElement(ElementName = "AutoUploadRuleMode")]
        public string AutoUploadRuleModeXmlSerialized
        {
            get => ToXmlEnum(AutoUploadRuleMode);
            set => FromXmlEnum<AutoUploadRuleMode>(value, v => this.AutoUploadRuleMode = v);
        }
        [ServerConfigurableSetting]
        [System.ComponentModel.DefaultValue(true)]
        public bool EarlyConvertMessageToHtml { get; set; }

        [ServerConfigurableSetting()]
        [System.ComponentModel.DefaultValue(false)]
        public bool DoNotRequireToRecipientsOnSecureSend { get; set; }

        [ServerConfigurableSetting("user/client_can_send_folders", LegacyVersionData = "30200|user/enable_send_folders")]
        [System.ComponentModel.DefaultValue(showButtonAttachFolderDefault)]
        public bool ShowButtonAttachFolder { get => showButtonAttachFolder; set => showButtonAttachFolder = value; }

        [ServerConfigurableSetting]
        [System.ComponentModel.DefaultValue(connectWindowsAgentTimeoutDefault)]
        public int ConnectWindowsAgentTimeout { get ; set; }

        [ServerConfigurableSetting("user/api_enable_secure_send")]
        [System.ComponentModel.DefaultValue(apiEnableSecureSendDefault)]
        [XmlIgnore]
        public bool ApiEnableSecureSend { get => apiEnableSecureSend; set => apiEnableSecureSend = value; }

        [ServerConfigurableSetting("user/can_change_private_message", LegacyVersionData = "30000|user/enable_private_message")]
        [System.ComponentModel.DefaultValue(apiEnablePrivateMessageDefault)]
        [XmlIgnore]
        public bool ApiEnablePrivateMessage { get => apiEnablePrivateMessage; set => apiEnablePrivateMessage = value; }

        [ServerConfigurableSetting("user/message_can_change_private_message", LegacyVersionData = "30200|user/can_change_private_message")]
        [XmlIgnore]
        [System.ComponentModel.DefaultValue(apiCanChangePrivateMessageDefault)]
        public bool ApiCanChangePrivateMessage { get => apiCanChangePrivateMessage; set => apiCanChangePrivateMessage = value; }

        [ServerConfigurableSetting("user/message_default_private_message", LegacyVersionData = "30200|user/default_private_message")]
        [XmlIgnore]
        [System.ComponentModel.DefaultValue(apiDefaultPrivateMessageDefault)]
        public bool ApiDefaultPrivateMessage { get => apiDefaultPrivateMessage; set => apiDefaultPrivateMessage = value; }

        /// <summary>
        /// A stored UseServer is downgraded on read when the server lacks PrivateMessage support
        /// (below 20461). Example: at 20400 it reads as UsePdfIgnoreInlineAttachments, and at 20461
        /// it stays UseServer.
        /// </summary>
        [ServerConfigurableSetting()]
        [XmlIgnore]
        public PrivateMessageMode PrivateMessageMode
        {
            get
            {
                // The backing field keeps UseServer. Only the value returned here changes, so a
                // newer server version restores UseServer.
                if (_privateMessageMode == PrivateMessageMode.UseServer && !IsFeatureSupported(SelveNorServerFeature.PrivateMessage))
                {
                    return PrivateMessageMode.UsePdfIgnoreInlineAttachments;
                }
                return _privateMessageMode;
            }
            set => _privateMessageMode = value;
        }
        /// <summary>
        /// Returns PrivateMessageMode with "UseServer" resolved to a valid mode that can be used by the agent.
        /// </summary>
        public PrivateMessageMode PrivateMessageModeResolved
        {
            get
            {
                var mode = PrivateMessageMode;
                // Starts from the downgraded property value and then maps any remaining UseServer
                // to UseMsgWithInlineAttachments. Every other mode passes through unchanged.
                switch (mode)
                {
                    case PrivateMessageMode.UseServer:
                        return PrivateMessageMode.UseMsgWithInlineAttachments;
                    default:
                        return mode;
                }
            }
        }
        /// <summary>
        /// The getter reads through the property, so the XML receives the downgraded mode rather
        /// than the raw field whenever the server lacks support.
        /// </summary>
        [XmlElement(ElementName = "PrivateMessageMode")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string PrivateMessageModeXmlSerialized
        {
            get => ToXmlEnum(PrivateMessageMode);
            set => FromXmlEnum<PrivateMessageMode>(value, v => PrivateMessageMode = v);
        }

        [ServerConfigurableSetting("user/can_use_filelinks")]
        [System.ComponentModel.DefaultValue(canUseFileLinksDefault)]
        public bool CanUseFileLinks { get => canUseFileLinks; set => canUseFileLinks = value; }

        [ServerConfigurableSetting("user/filelink_default_require_authentication")]
        [XmlIgnore]
        public bool? FileLinkDefaultRequireAuthenticationPolicy { get; set; }
        /// <summary>
        /// Without a policy value, authentication is required for every default secure option
        /// except Anyone.
        /// </summary>
        public bool FileLinkDefaultRequireAuthenticationResolved => FileLinkDefaultRequireAuthenticationPolicy ?? (this.DefaultSecureOptions != SecureOption.Anyone);

        [ServerConfigurableSetting("user/filelink_can_change_require_authentication")]
        [XmlIgnore]
        public bool? FileLinkCanChangeRequireAuthenticationPolicy { get; set; }
        /// <summary>
        /// The FileLink...Resolved properties share one pattern: the file-link-specific policy wins
        /// when present, and otherwise the general message setting applies.
        /// </summary>
        public bool FileLinkCanChangeRequireAuthenticationResolved => FileLinkCanChangeRequireAuthenticationPolicy ?? this.AllowChangeSecureOptions;

        [ServerConfigurableSetting("user/filelink_can_change_expiration")]
        [XmlIgnore]
        public bool? FileLinkCanChangeExpirationPolicy { get; set; }
        public bool FileLinkCanChangeExpirationResolved => FileLinkCanChangeExpirationPolicy ?? this.AllowChangeAttachmentDateExpiration;

        [ServerConfigurableSetting("user/filelink_default_expiration")]
        [XmlIgnore]
        public int? FileLinkDefaultExpirationDaysPolicy { get; set; }
        /// <summary>
        /// Starts from the file-link policy or DefaultDaysExpiration, then caps the result by the
        /// resolved maximum. Example: no policy, 14 days and a max policy of 7 give 7.
        /// </summary>
        public int FileLinkDefaultExpirationDaysResolved
        {
            get
            {
                // DefaultDaysExpiration is already capped by MaxDateExpiration. A file-link policy
                // value is capped only by the check that follows.
                int defValue = FileLinkDefaultExpirationDaysPolicy ?? DefaultDaysExpiration;
                var max = FileLinkMaxExpirationDaysResolved;
                // A null maximum means no cap, and the default is returned unchanged.
                if (max != null && max.Value < defValue)
                {
                    return max.Value;
                }
                return defValue;
            }
        }

        [ServerConfigurableSetting("user/filelink_max_expiration")]
        [XmlIgnore]
        public int? FileLinkMaxExpirationDaysPolicy { get; set;  }
        /// <summary>
        /// Null only when both the file-link policy and MaxDateExpiration are unset.
        /// </summary>
        public int? FileLinkMaxExpirationDaysResolved => FileLinkMaxExpirationDaysPolicy ?? this.MaxDateExpiration;

        [ServerConfigurableSetting]
        public bool? EnablePasswordOnFileLink { get; set; }
        /// <summary>
        /// Without a policy value, passwords are enabled from version 30305 upward. That includes
        /// an unversioned server, which reads as 37000.
        /// </summary>
        public bool EnablePasswordOnFileLinkResolved => EnablePasswordOnFileLink ?? (ServerVersionSequenceNumber >= 30305);

        /// <summary>
        /// Because of anti-spam rules primary smtp addres of the authenticating user is reverted back to on the server side, custom <FROM> aliases must be verified and registered on the server.
        /// </summary>
        [ServerConfigurableSetting("user/default_sender_alias")]
        public string DefaultSenderAlias { get; set; }
        
        [ServerConfigurableStringArraySetting("user/sender_aliases", ValueSeparators = ",; ")]
        public string[] SenderAliases { get; set; }

        /// <summary>
        /// Holds only what the ShowButtonSecureSend setter received. It is read solely in the
        /// getter's last fallback.
        /// </summary>
        private Boolean? initialButtonSecureSend;

        /// <summary>
        /// Which settings decide the button visibility depends on the server version band.
        /// </summary>
        [ServerConfigurableSetting()]
        public bool ShowButtonSecureSend
        {
            get
            {
                // From 30007 up, the button shows if private messages are on by default or the
                // user may change them. From 20500 to 30006, ApiEnablePrivateMessage decides.
                // Below that, ApiEnableSecureSend decides.
                if (ServerVersionSequenceNumber >= 30007)
                {
                    return this.ApiDefaultPrivateMessage || this.ApiCanChangePrivateMessage;
                }
                else if (ServerVersionSequenceNumber >= 20500)
                {
                    return this.ApiEnablePrivateMessage;
                }
                else if (ServerVersionSequenceNumber > 0)
                {
                    return this.ApiEnableSecureSend;
                }
                return initialButtonSecureSend ?? ApiEnablePrivateMessage;
            }
            // The assigned value does not override the version-based branches above. It is stored
            // only for the fallback.
            set
            {
                initialButtonSecureSend = value;
            }
        }

        /// <summary>
        /// Removes characters that need four-byte UTF-8 for servers without utf8mb4 support (below
        /// 30157). Text mode strips raw surrogate pairs. Other modes also replace numeric HTML
        /// entities above U+FFFF.
        /// </summary>
        public string Sanitize(string value, TextMode textMode)
        {
            // Null or empty input, or a server with utf8mb4 support, returns the input as it is
            // without creating the factory.
            if (String.IsNullOrEmpty(value) || IsFeatureSupported(SelveNorServerFeature.SupportsUtf8mb4))
            {
                return value;
            }
            // Lazy creation, so the trace line is written once per settings object.
            if (sanitizerFactory == null)
            {
                sanitizerFactory = new Utf8Mb4SanitizerFactory();
                Utils.TraceInformation("Using sanitizer:" + sanitizerFactory.ToString());
            }
            // The factory chooses the text-only sanitizer for TextMode.Text and the combined
            // text-plus-HTML sanitizer for every other mode.
            var sanitizer = sanitizerFactory.GetSanitizer(textMode);
            var sanitized = sanitizer.Sanitize(value);
            // Logs the original and sanitized strings together only when something changed. The
            // reference comparison of strings in C# is by value here, because == is overloaded for
            // string.
            if (sanitized != value)
            {
                Utils.TraceVerbose(String.Join(Environment.NewLine, "Sanitized string:", value, sanitized));
            }
            return sanitized;
        }

        

        [ServerConfigurableSetting("user/message_can_change_expires_after", LegacyVersionData = "30500|user/can_change_expires_after")]
        public bool? CanChangeExpiresAfterDownloadCount { get; set; }

        /// <summary>
        /// The server value wins when present, negated. For example,
        /// CanChangeExpiresAfterDownloadCount true gives false. Because !null stays null, an absent
        /// server value falls back to the stored local flag.
        /// </summary>
        [ServerConfigurableSetting()]
        [System.ComponentModel.DefaultValue(disableSetDownloadCountDefault)]
        public bool DisableSetDownloadCount { get => !CanChangeExpiresAfterDownloadCount ?? disableSetDownloadCount; set => disableSetDownloadCount = value; }


        [ServerConfigurableSetting()]
        public Boolean HideButtonOptions { get; set; }
        [ServerConfigurableSetting()]
        public Boolean HideButtonAttachFile { get; set; }
        [ServerConfigurableSetting()]
        public Boolean HideButtonAttachFolder { get; set; }
        [ServerConfigurableSetting()]
        public Boolean HideButtonAttachAll { get; set; }
        [ServerConfigurableSetting()]
        public Boolean HideButtonResend { get; set; }
        [ServerConfigurableSetting()]
        public Boolean HideButtonSecureSend { get; set; }
        [ServerConfigurableSetting()]
        public Boolean HideButtonFileRequest { get; set; }
        [ServerConfigurableSetting()]
        public Boolean HideButtonFileLink { get; set; }
        /// <summary>
        /// Hides the BrowseFilesUploadStrategy UploadStrategyNativeOutlook command Combobox control
        /// </summary>
        [ServerConfigurableSetting()]
        public Boolean HideControlsSend { get; set; }
        /// <summary>
        /// Overrides the default selected ribbon command when switching north tabs.
        /// </summary>
        [ServerConfigurableSetting()]
        [XmlIgnore]
        public JaldeTroRibbonCommand? OverrideDefaultRibbonCommand { get; set; }
        [XmlElement(ElementName = "OverrideDefaultRibbonCommand")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string OverrideDefaultRibbonCommandXmlSerialized
        {
            get => ToNullableXmlEnum(OverrideDefaultRibbonCommand);
            set => FromNullableXmlEnum<JaldeTroRibbonCommand>(value, (v) => OverrideDefaultRibbonCommand = v);
        }

        public bool EnableOnlyPrivateMessageWithPlugin => PrivateMessageMode != PrivateMessageMode.UseServer 
            && (GetBoolPolicySetting("EnableOnlySecureSendWithPlugin").GetValueOrDefault() || GetBoolPolicySetting(nameof(EnableOnlyPrivateMessageWithPlugin)).GetValueOrDefault());

        /// <summary>
        /// Serialized under "Agent_MaxFilesToDrop". The setter stores any value as given.
        /// </summary>
        [XmlElement("Agent_MaxFilesToDrop")]
        public int AgentMaxFilesToDrop
        {
            // Zero or negative reads as 999, so an unset value means a limit of 999 files.
            get => _maxFilesToDrop > 0 ? _maxFilesToDrop : 999;
            set => _maxFilesToDrop = value;
        }

        [ServerConfigurableSetting("Agent_MaxFilesToDropEnforced")]
        public bool AgentMaxFilesToDropEnforced { get; set; }

        /// <summary>
        /// XmlIgnore, so this comes only from policy. The time span below is the persisted form.
        /// </summary>
        [ServerConfigurableNumericSetting("Agent_KeepSelectedFilesVisibleSeconds")]
        [XmlIgnore]
        public int AgentKeepSelectedFilesVisibleSeconds
        {
            // Policy seconds win. Otherwise the persisted time span is truncated to whole seconds,
            // so 10.9 seconds reads as 10.
            get => agentKeepSelectedFilesVisibleSeconds ?? (int)AgentKeepSelectedFilesVisibleAfter.TotalSeconds;
            set => agentKeepSelectedFilesVisibleSeconds = value;
        }

        /// <summary>
        /// True only when policy seconds were assigned, even if they equal the default.
        /// </summary>
        public bool AgentKeepSelectedFilesVisibleAfterEnforced => agentKeepSelectedFilesVisibleSeconds != null;
        public TimeSpan AgentKeepSelectedFilesVisibleAfter
        {
            get
            {
                return _keepSelectedFilesVisibleAfter ?? TimeSpan.FromSeconds(10);
            }
            set
            {
                _keepSelectedFilesVisibleAfter = value;
            }
        }

        /// <summary>
        /// The TimeSpan is written with the invariant "c" format, so ten seconds becomes
        /// "00:00:10". An unset value is still written, because the getter returns the 10-second
        /// default.
        /// </summary>
        [XmlElement("Agent_KeepSelectedFilesVisibleAfter")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string KeepSelectedFilesVisibleAfterXml
        {
            get => AgentKeepSelectedFilesVisibleAfter.ToString(TimespanFormat, System.Globalization.CultureInfo.InvariantCulture);
            // A null value or one that fails exact parsing clears the field, so the getter falls
            // back to 10 seconds rather than throwing.
            set => _keepSelectedFilesVisibleAfter = value == null || !TimeSpan.TryParseExact(value, TimespanFormat, System.Globalization.CultureInfo.InvariantCulture, out var after) ? default(TimeSpan?) : after;
        }

        /// <summary>
        /// Always needs a base URL. Only the UriAndKey level, which is the default argument, also
        /// needs a non-empty ResolvedApiKey. Every other level checks the URL alone.
        /// </summary>
        public bool HasFullConnectionInfoAndKeys(CheckCredentialsLevel level = CheckCredentialsLevel.UriAndKey)
        {
            if (string.IsNullOrEmpty(DefaultBaseUrl))
            {
                return false;
            }
            if (level == CheckCredentialsLevel.UriAndKey && string.IsNullOrEmpty(ResolvedApiKey))
            {
                return false;
            }
            return true;
        }
        [ServerConfigurableSetting("user/api_version")]
        [System.ComponentModel.DefaultValue(1)]
        [AllowedRange(Min = 1)]
        public int ApiVersion { get; set; }

        /// <summary>
        /// Every version-gated getter in this class reads this property, not the raw field.
        /// </summary>
        [ServerConfigurableSetting("user/version_numeric")]
        public int ServerVersionSequenceNumber
        {
            get => serverVersionSequenceNumber > 0 ? serverVersionSequenceNumber
                /* If /user/version_numeric is missing (alpha/beta versions) then assume max support. The version must get overtaken by official versions though! */
                : MAX_SERVER_SEQUENCE_NUMBER;
            // The setter stores the raw value. Assigning 0 or a negative number makes the getter
            // report 37000 again.
            set => serverVersionSequenceNumber = value;
        }

        [ServerConfigurableSetting()]
        public string OverrideHelpUri { get; set; }

        /// <summary>
        /// Gets the Uri to the associated help page
        /// </summary>
        /// <param name="anchor">Optionally lead to a HTML bookmark after the help page is loaded.</param>
        /// <returns></returns>
        public Uri GetHelpUri(String anchor)
        {
            // The candidate is either an absolute override URI or null. A relative or malformed
            // override is discarded instead of throwing.
            Uri authHelpUri;
            if (!string.IsNullOrWhiteSpace(OverrideHelpUri))
            {
                if (!Uri.TryCreate(OverrideHelpUri, UriKind.Absolute, out authHelpUri))
                {
                    authHelpUri = null;
                }
            }
            else
            {
                authHelpUri = null;
            }
            if (authHelpUri == null)
            {
                // Falls back first to GetUri("/help") and then to a fixed user guide address.
                authHelpUri = GetUri("/help") ?? new Uri("http://man.example/userguide.html");
            }
            // The anchor is resolved relative to the chosen base. "#setup" appends a fragment to
            // the same page, while a plain name replaces the last path segment.
            return new Uri(authHelpUri, anchor);
        }

        [ServerConfigurableSetting("user/menubar_title")]
        public string MenuTitle { get; set; }
        [ServerConfigurableSetting("user/page_title")]
        public string ServiceTitle { get; set; }

        /// <summary>
        /// Replaces SelveNor to " + ServiceTitle with word boundaries
        /// </summary>
        public string ApplyBranding(string name)
        {
            // Null, empty or whitespace-only names are returned unchanged.
            if (String.IsNullOrWhiteSpace(name))
            {
                return name;
            }
            // A blank service title leaves the name "SelveNor", and then only the placeholder is
            // replaced.
            String composed = ServiceTitle;
            if (String.IsNullOrWhiteSpace(composed))
            {
                composed = "SelveNor";
            }
            // The placeholder is always replaced, even when the title falls back to "SelveNor".
            name = name.Replace("%SELVENOR%", composed);
            // Ordinal string comparison, so a title differing from "SelveNor" only in case still
            // runs the replacement below.
            if (composed != "SelveNor")
            {
                // The lookarounds only replace "SelveNor" when not inside a longer word, so
                // "SelveNorX" is left alone; the title is used as a replacement pattern, so a "$"
                // in it is read as a substitution.
                return Regex.Replace(name, @"(?<=\W|^)" + Regex.Escape("SelveNor") + "(?=\\W|$)", composed);
            }
            return name;
        }



        /// <summary>
        /// The stored value is kept as given. The getter applies a default and the server maximum.
        /// </summary>
        [ServerConfigurableSetting("user/message_default_expiration", LegacyVersionData = "30200|user/default_file_expiration")]
        [System.ComponentModel.DefaultValue(DEF_DAYS)]
        public int DefaultDaysExpiration {
            get
            {
                // Example: stored 30 with MaxDateExpiration 7 reads 7, and stored 0 with no
                // maximum reads 14.
                int retval = (defaultDaysExpiration <= 0) ? DEF_DAYS : defaultDaysExpiration;
                if (MaxDateExpiration.HasValue)
                {
                    if (MaxDateExpiration.Value < retval)
                    {
                        retval = MaxDateExpiration.Value;
                    }
                }
                return retval;
            }
            set
            {
                defaultDaysExpiration = value;
            }
        }
        [ServerConfigurableSetting()]
        public bool RequireExpirationDownload { get; set; }
        /// <summary>
        /// see <see cref="DefaultExpirationDownloadCountResolved"/>
        /// </summary>
        [ServerConfigurableSetting()]
        public int DefaultExpirationDownloadCount { get; set; }
        /// <summary>
        /// see <see cref="DefaultExpirationDownloadCountResolved"/>
        /// </summary>
        [ServerConfigurableSetting()]
        public int UseNumberOfDownloadsWhenBlank { get; set; }
        /// <summary>
        /// Resolved UseNumberOfDownloadsWhenBlank and DefaultExpirationDownloadCount
        /// </summary>
        public int DefaultExpirationDownloadCountResolved
        {
            // Picks DefaultExpirationDownloadCount when it is positive, and otherwise
            // UseNumberOfDownloadsWhenBlank. Either way the chosen source is traced.
            get
            {
                int downloadCount = DefaultExpirationDownloadCount;
                if (downloadCount > 0)
                {
                    Utils.TraceVerbose(String.Format(System.Globalization.CultureInfo.InvariantCulture, "Resolved expiration count to {0} policy value {1}", nameof(DefaultExpirationDownloadCount), downloadCount));
                    return downloadCount;
                }
                else
                {
                    // Returned without a range check, so zero or a negative number can come back
                    // from here.
                    downloadCount = UseNumberOfDownloadsWhenBlank;
                    Utils.TraceVerbose(String.Format(System.Globalization.CultureInfo.InvariantCulture, "Resolved expiration count to {0} policy value {1}", nameof(UseNumberOfDownloadsWhenBlank), downloadCount));
                    return downloadCount;
                }
            }
        }


        /// <summary>
        /// Legacy keys in this group use the same number|key form, with 30200 as the number.
        /// </summary>
        [ServerConfigurableSetting("user/message_max_expires_after", LegacyVersionData = "30200|user/max_expires_after")]
        public int MaxExpirationDownloadCount { get; set; }
        /// <summary>
        /// Nullable, so that "no maximum" differs from a maximum of 0. DefaultDaysExpiration caps
        /// against it only when it has a value.
        /// </summary>
        [ServerConfigurableSetting("user/message_max_expiration", LegacyVersionData = "30200|user/max_expiration")]
        public int? MaxDateExpiration { get; set; }
        private bool showSecureAttachmentRegion = true;
        [ServerConfigurableSetting(SetDefaultValue = true)]
        [System.ComponentModel.DefaultValue(true)]
        public bool ShowSecureAttachmentRegion { get => showSecureAttachmentRegion; set => showSecureAttachmentRegion = value; }

        /// <summary>
        /// Both MaxMbSize and MaxFileSizeInBytes describe one limit. The byte setter keeps the
        /// megabyte value in step.
        /// </summary>
        [ServerConfigurableSetting("user/message_max_size", LegacyVersionData = "30200|user/max_file_size")]
        public long MaxMbSize { get; set; }
        long maxFileSizeInBytes;

        /// <summary>
        /// XmlIgnore, so only MaxMbSize is persisted. After loading, the byte value comes from the
        /// megabytes.
        /// </summary>
        [XmlIgnore]
        public long MaxFileSizeInBytes
        {
            get
            {
                // With no positive byte value stored, the limit is MaxMbSize times 1,048,576. For
                // example, 25 MB gives 26,214,400 bytes.
                if (maxFileSizeInBytes <= 0)
                {
                    return MaxMbSize * 1024L * 1024L;
                }
                return maxFileSizeInBytes;
            }
            set
            {
                maxFileSizeInBytes = value;
                // Rounds up to whole mebibytes. For example, 1,500,000 bytes is about 1.43 MB and
                // becomes 2.
                var mb = (long)Math.Ceiling(value / 1024f / 1024f);
                // A zero or negative byte value leaves MaxMbSize unchanged.
                if (mb > 0)
                {
                    MaxMbSize = mb;
                }
            }
        }

        /// <summary>
        /// When true, ResolveAutoUpload returns 0 and AutoUploadSizeEnforced reports true
        /// regardless of size settings.
        /// </summary>
        [ServerConfigurableSetting()]
        [DefaultValue(false)]
        public bool AutoUploadAnySize { get => autoUploadAnySize; set => autoUploadAnySize = value; }

        private bool autoUploadAnySize;

        const int MinAutoUploadKb = 500;
        const int DefaultAutoUploadKb = 10240;

        /// <summary>
        /// Returns the auto-upload threshold in bytes, or 0 when AutoUploadAnySize is set.
        /// </summary>
        public long ResolveAutoUpload()
        {
            if (AutoUploadAnySize)
            {
                return 0;
            }
            var kb = this.AutoUploadInKb;
            // Values up to and including 500 KB, which covers unset zero, are replaced by 10,240
            // KB. So 500 yields 10,485,760 bytes, while 501 yields 513,024.
            if (kb <= MinAutoUploadKb)
            {
                kb = DefaultAutoUploadKb;
            }
            // The 1024L operand makes the multiplication long, so large KB values do not wrap
            // around as int.
            return kb * 1024L;
        }

        [ServerConfigurableSetting(DefaultValue = true)]
        public bool AutoUploadOnMeetings { get => autoUploadOnMeetings; set => autoUploadOnMeetings = value; }
        private bool autoUploadOnMeetings = true;

        [ServerConfigurableSetting()]
        public bool AutoUploadOnMeetingsEnforced { get; set; }

        /// <summary>
        /// Server size value. TrackIsEnforcedVarName names _autoUploadSizeEnforced, which
        /// AutoUploadInKb consults before falling back to it.
        /// </summary>
        [ServerConfigurableNumericSetting("user/client_size_override", LegacyVersionData = "20300|user/api_client_size_override", Factor = 1024, TrackIsEnforcedVarName = nameof(_autoUploadSizeEnforced))]
        [AllowedRange(Min = MinAutoUploadKb, DefaultValue = DefaultAutoUploadKb)]
        public int AutoUploadInKbAuto { get; set; }

        /// <summary>
        /// Nullable backing field, so that "no local policy" differs from an explicit 0. The
        /// property getter hides that difference by returning 0.
        /// </summary>
        int? _autoUploadInKbLocalPolicy;
        [XmlIgnore]
        [AllowedRange(Min = MinAutoUploadKb, DefaultValue = DefaultAutoUploadKb)]
        [ServerConfigurableSetting("AutoUploadInKb", SetDefaultValue = false)]
        public int AutoUploadInKbLocalPolicy { get => _autoUploadInKbLocalPolicy ?? 0; set => _autoUploadInKbLocalPolicy = value; }
        /// <summary>
        /// The getter resolves in four steps: a user value the user is allowed to override, then
        /// the enforced server value, then the local policy when no user value exists, and finally
        /// the user value.
        /// </summary>
        public int AutoUploadInKb
        {
            get
            {
                // Example: CanOverrideSize true with a stored 2048 returns 2048 even when the
                // server value is enforced.
                if (CanOverrideSize && _autoUploadInKb > 0)
                {
                    return _autoUploadInKb;
                }
                // Example: without override rights, enforcement with a server value of 4096
                // returns 4096 whatever the user stored.
                if (_autoUploadSizeEnforced)
                {
                    return AutoUploadInKbAuto;
                }
                // No positive user value exists here. The local policy wins if it was ever set,
                // and otherwise the non-positive stored value is returned.
                if (_autoUploadInKb <= 0)
                {
                    return _autoUploadInKbLocalPolicy ?? _autoUploadInKb;
                }
                return _autoUploadInKb;
            }
            // Writing the enforced server value stores 0 instead, so a later server change is not
            // pinned by a copied number.
            set
            {
                if (_autoUploadSizeEnforced && value == AutoUploadInKbAuto)
                {
                    _autoUploadInKb = 0;
                    return;
                }
                _autoUploadInKb = value;
            }
        }
        private bool _autoUploadSizeEnforced;
        /// <summary>
        /// True with AutoUploadAnySize, or when the server value is enforced and the user has no
        /// override rights. The setter writes only the tracked field.
        /// </summary>
        [XmlIgnore]
        public bool AutoUploadSizeEnforced { get => AutoUploadAnySize || (_autoUploadSizeEnforced && !CanOverrideSize); set => _autoUploadSizeEnforced = value; }
        [ServerConfigurableNumericSetting("user/client_can_override_size_limit", LegacyVersionData = "20300|user/can_override_size_limit")]
        public bool CanOverrideSize { get; set; }

        [ServerConfigurableSetting()]
        [XmlIgnore]
        public bool NoFileIcons { get; set; }
        private const int DEFAULT_CHUNK_MB = 100;

        [ServerConfigurableSetting()]
        [XmlIgnore]
        public int? UploadChunksKB { get; set; }

        /// <summary>
        /// Returns the upload chunk size in bytes, or null when no chunking applies.
        /// </summary>
        public long? ChunkLengthToUpload
        {
            get
            {
                // Example: UploadChunksKB 512 gives 524,288 bytes.
                if (UploadChunksKB != null)
                {
                    return UploadChunksKB.Value * 1024L;
                }
                else if (ServerVersionSequenceNumber >= 30500)
                {
                    // 100 MiB, which is 104,857,600 bytes. It applies from version 30500 upward,
                    // including an unversioned server that reads as 37000.
                    return DEFAULT_CHUNK_MB * 1024 * 1024L;
                }
                return null;
            }
        }
        

        

        /// <summary>
        /// Returns the first preference. Both branches of the preference list yield at least one
        /// option, so the throw below is reached only if that list changes.
        /// </summary>
        public SecureOption GetDefaultSecureOption()
        {
            foreach (var so in GetDefaultSecureOptionPreferences())
            {
                return so;
            }
            throw new InvalidOperationException();
        }

        /// <summary>
        /// The list depends on _secureDl, which starts true and is updated by the
        /// DefaultSecureOptions setter.
        /// </summary>
        public IEnumerable<SecureOption> GetDefaultSecureOptionPreferences()
        {
            return GetDefaultSecureOptionPreferences(_secureDl);
        }
        /// <summary>
        /// Lazy iterator holding the preference order. Secure downloads put SpecifiedAndLocal
        /// first, and otherwise Anyone comes first.
        /// </summary>
        static IEnumerable<SecureOption> GetDefaultSecureOptionPreferences(bool secureDL)
        {
            if (secureDL)
            {
                yield return SecureOption.SpecifiedAndLocal;
                yield return SecureOption.SpecifiedOnly;
                yield return SecureOption.AnyAuthenticated;
            }
            else
            {
                yield return SecureOption.Anyone;
                yield return SecureOption.SpecifiedAndLocal;
            }
        }
        
        /// <summary>
        /// Returns the explicitly assigned option when one exists, and otherwise the first
        /// preference for the current _secureDl.
        /// </summary>
        [ServerConfigurableSetting("user/message_default_authorization", LegacyVersionData = "30200|user/default_authorization")]
        [XmlIgnore]
        public SecureOption DefaultSecureOptions {
            get
            {
                if (_secureOptions != null)
                {
                    return _secureOptions.Value;
                }
                // With no option assigned, this yields SpecifiedAndLocal while _secureDl is true
                // and Anyone after it is cleared.
                foreach (var so in GetDefaultSecureOptionPreferences(_secureDl))
                {
                    return so;
                }
                return SecureOption.Anyone;
            }
            set
            {
                // Any option other than Anyone marks downloads as secure. This keeps the derived
                // preference list consistent with the assigned option.
                _secureDl = value != SecureOption.Anyone;
                _secureOptions = value;
            }
        }
        [XmlElement(ElementName = "DefaultSecureOptions")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string DefaultSecureOptionsXmlSerialized
        {
            get => ToXmlEnum(DefaultSecureOptions);
            set => FromXmlEnum<SecureOption>(value, (v) => DefaultSecureOptions = v);
        }
        // de facto defaults: DefaultSecureOptionMap { true: SpecifiedAndLocal, false: Anyone }

        [XmlIgnore]
        [ServerConfigurableSetting()]
        public bool InjectPositionEnforced { get => _injectPositionEnforced; set => _injectPositionEnforced = value; }
        [ServerConfigurableSetting()]
        public bool PreventInjectionOfIdIntoHtml { get; set; }
        [ServerConfigurableSetting()]
        [XmlIgnore]
        public bool NoInterceptDragDrop { get; set; }

        
        /// <summary>
        /// Unset reads fall back to InjectPositionDefault. Policy enforcement is recorded in
        /// _injectPositionEnforced through the tracking attribute.
        /// </summary>
        [ServerConfigurableSetting("user/injectPosition", SetDefaultValue = false, TrackIsEnforcedVarName = nameof(_injectPositionEnforced))]
        [XmlIgnore]
        public InjectTextPosition InjectPosition
        {
            get => injectPosition ?? InjectPositionDefault; set => injectPosition = value;
        }
        [XmlElement(ElementName = "InjectPosition")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string InjectPositionXmlSerialized
        {
            get => ToXmlEnum(InjectPosition);
            set => FromXmlEnum<InjectTextPosition>(value, (v) => InjectPosition = v);
        }

        [ServerConfigurableSetting]
        [System.ComponentModel.DefaultValue(2)]
        [XmlIgnore]
        public InjectTextPosition InjectPositionDefault { get; set; }



        private bool _uploadMessageBodyModeEnforced;
        private bool? _uploadMessageBodyModeEnforcedSpecified;

        [System.Diagnostics.Conditional("FALSE")]
        public void SetUploadMessageBodyModeEnforced(bool value)
        {
            _uploadMessageBodyModeEnforced = value;
        }

        /// <summary>
        /// An explicitly assigned value wins. Otherwise the getter returns the field recorded
        /// through the TrackIsEnforcedVarName of UploadMessageBodyMode.
        /// </summary>
        [XmlIgnore]
        [ServerConfigurableSetting(SetDefaultValue = false)]
        public bool UploadMessageBodyModeEnforced
        {
            get => _uploadMessageBodyModeEnforcedSpecified ?? _uploadMessageBodyModeEnforced;
            set => _uploadMessageBodyModeEnforcedSpecified = value;
        }

        [ServerConfigurableSetting("user/uploadMessageBodyMode", SetDefaultValue = false, TrackIsEnforcedVarName = nameof(_uploadMessageBodyModeEnforced))]
        [XmlIgnore]
        public UploadMessageBodyMode UploadMessageBodyMode { get; set; }
        [XmlElement(ElementName = "UploadMessageBodyMode")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string UploadMessageBodyModeXmlSerialized
        {
            get => ToXmlEnum(UploadMessageBodyMode);
            set => FromXmlEnum<UploadMessageBodyMode>(value, v => this.UploadMessageBodyMode = v);
        }

        [ServerConfigurableSetting("user/can_use_file_requests")]
        [XmlIgnore]
        public bool CanUseFileRequests { get; set; }

        [ServerConfigurableSetting("user/message_limit_recipients", LegacyVersionData = "30200|user/limit_recipient_domains")]
        public bool LimitRecipientsDomains { get; set; }

        
        private bool canSendToLocalUsers = true;

        [ServerConfigurableSetting("user/message_can_send_to_local_users", LegacyVersionData = "30200|can_send_to_local_users")]
        public bool CanSendToLocalUsers { get => canSendToLocalUsers; set => canSendToLocalUsers = value; }

        private bool enableSendMessages = true;
        [ServerConfigurableSetting("user/can_use_messages", LegacyVersionData = "30200|user/enable_send_messages")]
        public bool EnableSendMessages { get => enableSendMessages; set => enableSendMessages = value; }

        [ServerConfigurableSetting("exchange/use_pr_smtp_address")]
        public bool UsePrimarySmtpAddressFirst { get; set; }
        /// <summary>
        /// Default deny list of eight extensions, written without dots and in lowercase.
        /// </summary>
        private string[] _blockedExtensionsArray = new string[] { "exe", "vbs", "pif", "scr", "bat", "cmd", "com", "cpl" };
        /// <summary>
        /// The getter hands out a copy, so changing the returned array does not change the setting.
        /// A null stored array stays null.
        /// </summary>
        [ServerConfigurableStringArraySetting("user/blocked_extensions", ValueSeparators = ",; ")]
        public string[] BlockedExtensionsArray { get => Clone(_blockedExtensionsArray); set => _blockedExtensionsArray = value; }

        /// <summary>
        /// Element-wise copy that keeps null as null. The identity Select lets the same helper work
        /// for any element type.
        /// </summary>
        private static T[] Clone<T>(T[] source) => source?.Select(x => x).ToArray();

        /// <summary>
        /// True as soon as the lazy check yields anything for the single path. Enumeration stops at
        /// the first hit.
        /// </summary>
        public bool BlockedByExtension(string filePath)
        {
            foreach (var x in BlockedByExtension(new[] { filePath }))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Lazily yields every path blocked either by the deny list or by a non-empty allow list.
        /// It needs the injected FileProvider, which is used only once enumeration reaches a path.
        /// </summary>
        public IEnumerable<string> BlockedByExtension(IEnumerable<string> filePaths)
        {
            // Both lists are read when enumeration starts. The deny list is a copy, so it stays
            // fixed for the whole run.
            var denyList = BlockedExtensionsArray;
            var allowList = this.AcceptedFileTypes;
            // With both lists empty or null, nothing is blocked and no file is looked up.
            if ((denyList == null || denyList.Length == 0)
                && (allowList == null || allowList.Length == 0))
            {
                yield break;
            }
            foreach (var filePath in filePaths)
            {
                // Leading dots are trimmed and the result is lowercased. A path without an
                // extension gives "".
                var ext = (FileProvider.GetFile(filePath).FileExtension ?? "").TrimStart('.').ToLower();

                // The deny list wins. A denied extension is reported even when the allow list also
                // names it.
                if (denyList != null && denyList.Length > 0 && denyList.FirstOrDefault(s => String.Equals(s, ext, StringComparison.CurrentCultureIgnoreCase)) != null)
                {
                    yield return filePath;
                    continue;
                }
                // A non-empty allow list blocks everything it does not name. Example: allow
                // {"pdf"} blocks "a.docx" and "b" but lets "c.PDF" through.
                if (allowList != null && allowList.Length > 0 && allowList.FirstOrDefault(s => String.Equals(s, ext, StringComparison.CurrentCultureIgnoreCase)) == null)
                {
                    yield return filePath;
                    continue;
                }
            }
        }
        /// <summary>
        /// Accepts many separators, so "pdf:doc|txt" and "pdf, doc" both split into separate
        /// entries.
        /// </summary>
        [ServerConfigurableStringArraySetting("user/limited_extensions", LegacyVersionData = "30000|user/accepted_filetypes", ValueSeparators = ":|;, ")]
        public string[] AcceptedFileTypes { get; set; }
        [ServerConfigurableSetting()]
        public Int32 MaxFileSizeExcludeFromUpload { get; set; }
        [ServerConfigurableSetting()]
        public Boolean WarnOnSendToDistributionList { get; set; }

        /// <summary>
        /// Set only through the TrackIsEnforcedVarName on AutoUploadWhenSendEmail. The public
        /// property has no setter.
        /// </summary>
        private bool _autoUploadWhenSendEmailEnforced;
        public bool AutoUploadWhenSendEmailEnforced { get => _autoUploadWhenSendEmailEnforced; }
        [ServerConfigurableSetting()]
        public bool DoNotUseSendKeysToPasteLink { get; set; }

        [ServerConfigurableSetting(TrackIsEnforcedVarName = nameof(_autoUploadWhenSendEmailEnforced), SetDefaultValue = false)]
        [XmlIgnore]
        public AutoUploadWhenSendEmail AutoUploadWhenSendEmail { get; set; }
        [XmlElement(ElementName = "AutoUploadWhenSendEmail")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string AutoUploadWhenSendEmailXmlSerialized
        {
            get => ToXmlEnum(AutoUploadWhenSendEmail);
            set => FromXmlEnum<AutoUploadWhenSendEmail>(value, v => AutoUploadWhenSendEmail = v);
        }

        /// <summary>
        /// Each send threshold has a tracked enforcement flag exposed as a read-only property,
        /// following the same pattern.
        /// </summary>
        private bool _autoUploadWhenSendThresholdDisplayKbEnforced;
        public bool AutoUploadWhenSendThresholdDisplayKbEnforced { get => _autoUploadWhenSendThresholdDisplayKbEnforced; }
        [ServerConfigurableSetting(TrackIsEnforcedVarName = nameof(_autoUploadWhenSendThresholdDisplayKbEnforced), SetDefaultValue = false)]
        [DefaultValue(1024)]
        public int AutoUploadWhenSendThresholdDisplayKb { get; set; }

        private bool _autoUploadWhenSendThresholdAutoSendKbEnforced;
        public bool AutoUploadWhenSendThresholdAutoSendKbEnforced { get => _autoUploadWhenSendThresholdAutoSendKbEnforced; }
        [ServerConfigurableSetting(TrackIsEnforcedVarName = nameof(_autoUploadWhenSendThresholdAutoSendKbEnforced), SetDefaultValue = false)]
        [DefaultValue(10240)]
        public int AutoUploadWhenSendThresholdAutoSendKb { get; set; }


        /// <summary>
        /// Decides what to do with a file on send. Reaching the auto-upload limit allows automatic
        /// upload, reaching the display limit shows the form, and otherwise no action is taken.
        /// getFileLength is called at most once, and only when a positive threshold needs it.
        /// </summary>
        public AutoUploadWhenSendEmail ResolveAutoUploadOption(Func<long> getFileLength)
        {
            long? autoFileSize = null;
            // Only the AllowAutoUpload mode checks the auto-send threshold. A threshold of 0 means
            // every file qualifies without checking its length.
            if (this.AutoUploadWhenSendEmail == AutoUploadWhenSendEmail.AllowAutoUpload)
            {
                if (AutoUploadWhenSendThresholdAutoSendKb == 0)
                {
                    return AutoUploadWhenSendEmail.AllowAutoUpload;
                }
                else if (AutoUploadWhenSendThresholdAutoSendKb > 0)
                {
                    // The length is cached so that the display check below can reuse it.
                    autoFileSize = getFileLength();
                    // The check is strictly greater. Example: 10240 KB against a 10,485,760-byte
                    // file does not qualify and falls through to the display check.
                    if (AutoUploadWhenSendThresholdAutoSendKb * 1024 < autoFileSize.Value)
                    {
                        return AutoUploadWhenSendEmail.AllowAutoUpload;
                    }
                }
            }
            // Any mode other than None, AllowAutoUpload included, can still fall back to showing
            // the form.
            if (this.AutoUploadWhenSendEmail != AutoUploadWhenSendEmail.None)
            {
                // A display threshold of 0 shows the form for any size. A negative threshold skips
                // the size check and leads to NoAction.
                if (AutoUploadWhenSendThresholdDisplayKb == 0)
                {
                    return AutoUploadWhenSendEmail.AllowDisplayForm;
                }
                else if (AutoUploadWhenSendThresholdDisplayKb > 0)
                {
                    // Fetched here only when the auto-send branch did not already read it.
                    if (autoFileSize == null)
                    {
                        autoFileSize = getFileLength();
                    }
                    if (AutoUploadWhenSendThresholdDisplayKb * 1024 < autoFileSize.Value)
                    {
                        return AutoUploadWhenSendEmail.AllowDisplayForm;
                    }
                }

            }
            // Example: display threshold 1024 KB and a 500,000-byte file gives 1,048,576, which is
            // not below 500,000, so NoAction is returned.
            return AutoUploadWhenSendEmail.NoAction;
        }

        [ServerConfigurableSetting()]
        public bool NoSamlLogout { get; set; }

        [ServerConfigurableSetting()]
        public string SamlLogoutHtmlDetectPattern { get; set; }


        #region sanitizer

        /// <summary>
        /// Private nested contract. Only the sanitizer classes below implement it.
        /// </summary>
        private interface ITextSanitizer
        {
            String Sanitize(String input);
        }
        private interface ITextSanitizerFactory
        {
            SharedSettings.ITextSanitizer GetSanitizer(TextMode mode);
        }
        /// <summary>
        /// Serves as both the factory and the combined sanitizer, so that non-text modes get the
        /// two passes in one object.
        /// </summary>
        private class Utf8Mb4SanitizerFactory : ITextSanitizerFactory, ITextSanitizer
        {
            /// <summary>
            /// Text mode gets only the surrogate pass. Every other mode gets this object, which
            /// applies the surrogate pass and then the entity pass.
            /// </summary>
            public SharedSettings.ITextSanitizer GetSanitizer(TextMode mode)
            {
                switch (mode)
                {
                    case TextMode.Text:
                        return text;
                    default:
                        return this;
                }
            }
            /// <summary>
            /// Each pass is created once per factory. The factory is cached in sanitizerFactory, so
            /// the regexes are shared by later calls.
            /// </summary>
            readonly Utf8Mb4SanitizerText text = new Utf8Mb4SanitizerText();
            readonly Utf8Mb4SanitizerHtml html = new Utf8Mb4SanitizerHtml();

            /// <summary>
            /// Raw surrogate pairs are replaced first, and numeric entities in the result second.
            /// </summary>
            public string Sanitize(string input) => html.Sanitize(text.Sanitize(input));

        }
        /// <summary>
        /// Replaces characters stored in .NET strings as surrogate pairs, which are code points
        /// above U+FFFF that need four bytes in UTF-8.
        /// </summary>
        private class Utf8Mb4SanitizerText : ITextSanitizer
        {

            /// <summary>
            /// Matches a high surrogate directly followed by a low surrogate. An unpaired surrogate
            /// does not match and stays in the text.
            /// </summary>
            readonly Regex utf8mb4 = new Regex(@"[\uD800-\uDBFF][\uDC00-\uDFFF]");
            /// <summary>
            /// U+FFFD, the Unicode replacement character, as a one-character string.
            /// </summary>
            readonly String fallbackReplacement = new String('\uFFFD', 1);
            public Utf8Mb4SanitizerText()
            {
                if (utf8mb4.IsMatch(fallbackReplacement))
                {
                    fallbackReplacement = "?";
                }
            }

            /// <summary>
            /// Each matched pair, two UTF-16 chars, becomes one replacement character.
            /// </summary>
            public string Sanitize(string input)
            {
                return utf8mb4.Replace(input, this.fallbackReplacement);
            }
        }

        /// <summary>
        /// Handles numeric character references such as "&amp;#128512;", which would decode to a
        /// four-byte character even though the raw text has no surrogates.
        /// </summary>
        private class Utf8Mb4SanitizerHtml : ITextSanitizer
        {
            /// <summary>
            /// Matches "&amp;#", one or more word characters and ";". Named entities such as
            /// "&amp;amp;" do not match because they lack "#".
            /// </summary>
            readonly Regex detectHtmlRegex = new Regex(@"(?<ex>\&\#(?<e>\w+)\;)");

            public string Sanitize(string input)
            {
                return detectHtmlRegex.Replace(input, ReplaceUtf8Mb4Html);
            }
            /// <summary>
            /// Rewrites one matched entity, working on a local copy of the match text.
            /// </summary>
            private static string ReplaceUtf8Mb4Html(Match match)
            {
                var exlist = match.Groups["ex"].Captures;
                var value = match.Value;
                // Walks the captures backwards, so replacing a later one does not shift the
                // offsets of the earlier ones.
                for (int i = exlist.Count - 1; i >= 0; i--)
                {
                    Capture ex = exlist[i];
                    var exValue = ex.Value;
                    int toBase = 10;
                    string exDigit;
                    // Index 2 is the char after "&#"; an "x" or "X" there means hex, so digits
                    // start at 3 and the trailing ";" is cut off. Example: "&#x1F600;" gives
                    // "1F600" in base 16, which is 128512.
                    if (Char.ToUpperInvariant(exValue[2]) == 'X')
                    {
                        toBase = 0x10;
                        exDigit = exValue.Substring(3, exValue.Length - 4);
                    }
                    else
                    {
                        exDigit = exValue.Substring(2, exValue.Length - 3);
                    }
                    // Word characters also allow letters that are not digits of the base, such as
                    // "&#12ab;". Any conversion failure leaves the entity text as it was.
                    try
                    {
                        var utf32 = Convert.ToInt64(exDigit, toBase);
                        // Code points above 0xFFFF would become 4-byte UTF-8 once the entity is
                        // decoded, so the whole entity text is swapped for U+FFFD. "&#65535;"
                        // stays, "&#65536;" is replaced.
                        if (utf32 > ushort.MaxValue)
                        {
                            // Offset of the capture inside the match text. The entity is cut out
                            // and U+FFFD is put in its place.
                            var s = ex.Index - match.Index;
                            value = value.Substring(0, s) + "\uFFFD" + value.Substring(s + ex.Length);
                        }
                    }
                    catch (FormatException)
                    {

                    }
                    catch (OverflowException)
                    {

                    }
                    catch (ArgumentException)
                    {

                    }
                }
                // Entities at or below U+FFFF, and ones that fail to parse, are returned
                // unchanged.
                return value;
            }
        }
        #endregion

    }
}
