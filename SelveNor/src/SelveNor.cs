using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace SelveNor {
    /// <summary>
    /// Generic implementation of IFormatter. 
    /// </summary>
    class FormatUtils : IFormatter {
        readonly ITraceWriter trace;
        public FormatUtils(ITraceWriter trace) { this.trace = trace; }
        public string LocalizeString(string value) {
            if (string.IsNullOrEmpty(value)) return value;
            // Only the two-character escape sequences "\n" and "\r" in the text are turned into
            // real line breaks. Null and empty text are returned as they are.
            return value.Replace("\\n", "\n").Replace("\\r", "\r");
        }

        /// <summary>
        /// Gets the default text of the format value.
        /// </summary>
        public string LocalizeString(FormatString value) { return value.DefaultValue; }

        /// <summary>
        /// Applies a single argument to the format string and localizes the result.
        /// </summary>
        /// <param name="formatValue">Localizable format value</param>
        /// <param name="par">Parameter (argument)</param>
        /// <returns>Localized, formatted message text</returns>
        public string Format(FormatString formatValue, object par) {
            string msg = LocalizeString(formatValue);
            try {
                return string.Format(CultureInfo.CurrentCulture, msg, par);
            } catch (FormatException) {
                // The error text is formatted through the string overload, and if that also fails
                // it only traces again and returns the raw text. The unformatted message is
                // returned so the user still sees something.
                TraceError(Format("Invalid format mask: {0} from formatValue {1}", msg, formatValue));
                return msg;
            }
        }
        void TraceError(string msg) {
            // Tracing failures are swallowed so that reporting a bad mask can never turn a
            // formatting fallback into an exception.
            try { trace.TraceError(msg); } catch { }
        }

        /// <summary>
        /// Formats the two supplied arguments on the format string and localizes the result.
        /// </summary>
        /// <param name="formatValue">Localizable format value</param>
        /// <param name="par1">Parameter 1 (argument)</param>
        /// <param name="par2">Parameter 2 (argument)</param>
        /// <returns>Localized, formatted message text</returns>
        public string Format(FormatString formatValue, object par1, object par2) {
            string msg = LocalizeString(formatValue);
            try {
                return string.Format(CultureInfo.CurrentCulture, msg, par1, par2);
            } catch (FormatException) {
                TraceError(Format("Invalid format mask: {0} from formatValue {1}", msg, formatValue));
                return msg;
            }
        }

        /// <summary>
        /// Localizes multiple arguments on the format string and localizes the result.
        /// </summary>
        /// <param name="formatValue">Localizable format value</param>
        /// <param name="pars">Any number of parameters (arguments)</param>
        /// <returns>Localized, formatted message text</returns>
        public string Format(FormatString formatValue, params object[] pars) {
            string msg = LocalizeString(formatValue);
            try {
                return string.Format(CultureInfo.CurrentCulture, msg, pars);
            } catch (FormatException) {
                TraceError(Format("Invalid format mask: {0} from formatValue {1}", msg, formatValue));
                return msg;
            }
        }

        /// <summary>
        /// Applies the supplied argument to the format string.
        /// </summary>
        /// <param name="formatValue">Format value</param>
        /// <param name="par">Parameter (argument)</param>
        /// <returns>Formatted message text</returns>
        public string Format(string formatValue, object par) {
            try {
                // Escape sequences are expanded before formatting, but on failure the original,
                // unexpanded text is returned.
                return string.Format(CultureInfo.CurrentCulture, LocalizeString(formatValue), par);
            } catch (FormatException) {
                TraceError(Format("Invalid format mask: {0}", formatValue));
                return formatValue;
            }
        }

        /// <summary>
        /// Applies the two specified arguments and localizes the result.
        /// </summary>
        /// <param name="formatValue">Format value</param>
        /// <param name="par1">Parameter 1 (argument)</param>
        /// <param name="par2">Parameter 2 (argument)</param>
        /// <returns>Localized, formatted message text</returns>
        public string Format(string formatValue, object par1, object par2) {
            try {
                return string.Format(CultureInfo.CurrentCulture, LocalizeString(formatValue), par1, par2);
            } catch (FormatException) {
                TraceError(Format("Invalid format mask: {0}", formatValue));
                return formatValue;
            }
        }

        /// <summary>
        /// Applies multiple arguments and localizes the result.
        /// </summary>
        /// <param name="formatValue">Format value</param>
        /// <param name="pars">List of parameters (arguments)</param>
        /// <returns>Localized, formatted message text</returns>
        public string Format(string formatValue, params object[] pars) {
            try {
                return string.Format(CultureInfo.CurrentCulture, LocalizeString(formatValue), pars);
            } catch (FormatException) {
                TraceError(Format("Invalid format mask: {0}", formatValue));
                return formatValue;
            }
        }

        /// <summary>
        /// Localizes a number of bytes into a string describing the file size.
        /// </summary>
        /// <param name="bytes">Number of bytes</param>
        /// <returns>Formatted file size string</returns>
        public string GetFileSize(long bytes) {
            return BytesToString(bytes, 1, 1);
        }

        private static string GetDecimalMask(int decimals) {
            // Zero or negative decimals produce an empty mask, which gives whole numbers.
            if (decimals > 0) return "." + new string('0', decimals);
            return "";
        }

        /// <summary>
        /// Localizes a TimeSpan into a string, rounded to seconds level.
        /// </summary>
        public string ToString(TimeSpan? timeSpan) {
            if (!timeSpan.HasValue) return null;
            return ToString(timeSpan.Value);
        }
        /// <summary>
        /// Localizes a TimeSpan into a string, rounded to seconds level.
        /// </summary>
        public string ToString(TimeSpan timeSpan) {
            // From one hour upward, total hours are truncated and only the remaining minutes are
            // shown. Seconds are dropped, so 1:59:59 shows as 1 h 59 min.
            if (timeSpan.TotalHours >= 1) return Format(Messages.TimeLeft_HoursMin, (int)timeSpan.TotalHours, timeSpan.Minutes);
            if (timeSpan.TotalMinutes >= 1) return Format(Messages.TimeLeft_Min, timeSpan.Minutes);
            // Below one minute the fractional TotalSeconds is passed through, so rounding depends
            // on the message's own format mask.
            return Format(Messages.TimeLeft_Sec, timeSpan.TotalSeconds);
        }

        /// <summary>
        /// Localizes a byte count to a string.
        /// </summary>
        public string BytesToString(long bytes, int mbDecimals, int kbDecimals) {
            // The limits are strict, so exactly 1024 bytes shows as bytes and exactly 1048576
            // bytes shows as KB. The "X" in the message is replaced by the decimal mask: with 1
            // decimal, "X" becomes ".0", so 1572864 bytes shows as 1.5 MB.
            if (bytes > 1024 * 1024) return Format(Messages.FileSize_MB.Replace("X", GetDecimalMask(mbDecimals)), bytes / 1024d / 1024);
            if (bytes > 1024) return Format(Messages.FileSize_KB.Replace("X", GetDecimalMask(kbDecimals)), bytes / 1024d);
            return Format(Messages.FileSize_Bytes, bytes);
        }
    }

    /// <summary>
    /// Basic environment information implementation of IEnvironmentInformation. An host, plugin or other entity may choose to
    /// derive this with its own subclass.
    /// </summary>
    public class GenericEnvironmentInformation : IEnvironmentInformation, IEnvironmentInformation2 {
        /// <summary>
        /// A value indicating whether this module is a stand-alone application or a plugin to another host. False indicates a plugin.
        /// </summary>
        public bool IsStandAloneApplication { get; set; }

        /// <summary>
        /// Indicates if this is a stand-alone application (i.e. SelveNor TransferTool) and not a plugin for some host application.
        /// </summary>
        public GenericEnvironmentInformation() { IsStandAloneApplication = true; }

        /// <summary>
        /// Gets or sets the application ID string.
        /// </summary>
        public string AppID { get; set; }

        /// <summary>
        /// Gets or sets the application name.
        /// </summary>
        string appName = null;
        /// <summary>
        /// Resolution order is the explicit value, then the delegate, then the built-in name. A
        /// delegate returning null also falls through to the built-in name.
        /// </summary>
        public string AppName { get { return appName ?? AppNameAccessor?.Invoke() ?? Messages.ApplicationName; } set { appName = value; } }

        /// <summary>
        /// An optional delegate for retreiving the applicatinon name.
        /// </summary>
        public Func<string> AppNameAccessor { get; set; }

        /// <summary>
        /// Almost deprecated: Do not use this event but rather isntruct the user to use the manual logging file instead.
        /// </summary>
        bool verboseLoggingEnabled = false;

        /// <summary>
        /// A value indicating whether the integration should operate and trace in verbose mode.
        /// </summary>
        public virtual bool VerboseLoggingEnabled { get { return verboseLoggingEnabled || VerboseLoggingEnforced; } set { verboseLoggingEnabled = value; } }

        /// <summary>
        /// If a module manages to get the logging setting from a central place, this flag may be set.
        /// </summary>
        public bool VerboseLoggingEnforced { get; set; }

        /// <summary>
        /// Gets or sets the email client name.
        /// </summary>
        public string EmailClientName { get; set; }

        /// <summary>
        /// Gets or sets the email client version string.
        /// </summary>
        public string EmailClientVersion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the current client application is a known email client.
        /// </summary>
        public bool IsEmailClient { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the application operates in Outlook 2003 compatibility mode (some features require newer Outlook)
        /// </summary>
        public bool ModeOutlook2003 { get; set; }

        /// <summary>
        /// Gets or sets the handle to the main window of the host application.
        /// Often it isi sufficient to query the foreground window handle.
        /// </summary>
        System.IntPtr? presetHandle = null;
        /// <summary>
        /// A preset handle wins over the callback. With neither set, the result is IntPtr.Zero
        /// rather than null.
        /// </summary>
        public virtual IntPtr ActiveWindowHandle { get => presetHandle ?? ActiveWindowHandleAccessor?.Invoke() ?? default(IntPtr); set => presetHandle = value; }

        /// <summary>
        /// Optional client callback to query the active invoking application's main window handle.
        /// </summary>
        public Func<IntPtr?> ActiveWindowHandleAccessor { get; set; }

        /// <summary>
        /// Gets or sets the temp subfolder (appended to the system Temp folder).
        /// </summary>
        public string TempSubfolder { get; set; }

        /// <summary>
        /// Gets or sets the version of the application that loads this plug-in.
        /// Should not be set from the Book lifecycle method.
        /// </summary>
        Version version = null;
        /// <summary>
        /// An unset version reads as 0.0, so version checks never receive null.
        /// </summary>
        public Version AppVersion { get => version ?? new Version(0, 0); set => version = value; }

        /// <summary>
        /// Gets or sets the application version details for display.
        /// </summary>
        public string AppVersionInformation { get; set; }

        /// <summary>
        /// If true, WebRequest(s) are allowed to comply with invalid HTTPS server certificates.
        /// This means no certificate validation. 
        /// </summary>
        public bool AllowInsecureHttps { get; set; } = false;
    }

    /// <summary>
    /// A simple API Key storage that does not in any way encrypt or scramble the key.
    /// Inject a different <see cref="IApiKeyStorage"/> object to change the encoding of keys.
    /// </summary>
    class PlainApiKeyStorage : IApiKeyStorage {
        public string GetApiKey(string baseUri, string userName, string storedKey) {
            // The stored text is the key itself, and both directions return their input unchanged,
            // including null.
            return storedKey;
        }
        public string StoreApiKey(string baseUri, string userName, string rawKey) {
            return rawKey;
        }
    }

    /// <summary>
    /// A basic implementation of <see cref="IVersionCompatibilityChecker"/>.
    /// </summary>
    public class VersionCompatibilityCheckerSameBuild : IVersionCompatibilityChecker {
        public bool IsCompatible(IEnvironmentInformation source, string versionInformation, AppModule module) {
            Version exportedVersion;
            if (versionInformation != null && Version.TryParse(versionInformation, out exportedVersion)) {
                Version current = source.AppVersion;
                // Revision is ignored, so saved data from the same major.minor.build is accepted
                // regardless of revision. Unparsable or null version text is always reported as
                // incompatible.
                return exportedVersion.Major == current.Major && exportedVersion.Minor == current.Minor && exportedVersion.Build == current.Build;
            }
            return false;
        }
    }

    /// <summary>
    /// Collects extension/convenience methods for the basic type ContentSerializer.
    /// </summary>
    public static class ContentSerializerExtensions {
        /// <summary>
        /// Extension that forwards TextMode.PlainText behavior to <see cref="IContentSerializer.WriteField(string,string,TextMode)"/>.
        /// </summary>
        /// <param name="serializer">The calling content serializer</param>
        /// <param name="fieldName">The field name for which to write the value.</param>
        /// <param name="value">The text content value</param>
        public static void WriteField(this IContentSerializer serializer, string fieldName, string value) { serializer.WriteField(fieldName, value, TextMode.PlainText); }

        /// <summary>
        /// Writes the value of a boolean nullable value to a serializer if it has a value.
        /// Does nothing if value==null
        /// </summary>
        public static void WriteField(this IContentSerializer serializer, string fieldName, bool? value) {
            if (value.HasValue) serializer.WriteField(fieldName, value.Value);
        }

        /// <summary>
        /// Writes the value of a nullable date value to a serializer if it has a value.
        /// Does nothing if value==null
        /// </summary>
        public static void WriteField(this IContentSerializer serializer, string fieldName, DateTime? value) {
            // The date is written as an invariant "yyyy-MM-dd" with no time part, so any time of
            // day is lost.
            if (value.HasValue) WriteField(serializer, fieldName, value.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Gets a data text parsed as bool? value from the parser.
        /// </summary>
        public static bool? GetDataBool(this IResponseContentParser parser, string path) {
            var strValue = parser.GetData(path);
            // Only "true" or "false" text, in any case, yields a value; anything else, including
            // missing data, gives null.
            if (strValue != null && bool.TryParse(strValue, out bool bv)) return bv;
            return null;
        }

        /// <summary>
        /// Gets a data text parsed as DateTime? value from the parser.
        /// </summary>
        public static DateTime? GetDataDateLocal(this IResponseContentParser parser, string path) {
            var strValue = parser.GetData(path);
            // The offset in the text is honoured and converted to the local time zone. Text
            // without an offset is read as local time, and Kind information is discarded through
            // .DateTime.
            if (!string.IsNullOrEmpty(strValue) && DateTimeOffset.TryParse(strValue, out DateTimeOffset dt)) return dt.ToLocalTime().DateTime;
            return null;
        }
    }

    /// <summary>
    /// Session object to track encryption keys.
    /// </summary>
    public class KeySession : IResetHandler {
        /// <summary>
        /// Gets or sets the current value key (raw).
        /// </summary>
        public string CurrentKey { get; set; }
        /// <summary>
        /// Clearing the key on reset keeps it from surviving into the next session.
        /// </summary>
        public void Reset() { this.CurrentKey = null; }
    }

    /// <summary>
    /// Marker attribute for declarations that are updated on studio start based on policy values, if set
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = false)]
    public sealed class PolicyAttribute : Attribute {
        /// <summary>
        /// Initializes a new instance of the <see cref="PolicyAttribute"/> class.
        /// </summary>
        public PolicyAttribute() { }
    }
    /// <summary>
    /// Implementation of <see cref="IPolicyWorker"/> for generic environments.
    /// </summary>
    class PolicyWorker : IPolicyWorker {
        readonly ITraceWriter trace;
        readonly IFormatter formatter;
        public PolicyWorker(ITraceWriter trace, IFormatter formatter) {
            this.trace = trace;
            this.formatter = formatter;
        }

        /// <summary>
        /// Gets or sets access to the Settings object.
        /// </summary>
        public ISharedSettingsValueProvider Settings { get; set; }

        /// <summary>
        /// Yields the type and its base types whose properties are inspected.
        /// </summary>
        static IEnumerable<Type> EnumerateBaseTypes(Type t) {
            while (t != null) {
                yield return t;
                t = t.BaseType;
            }
        }

        /// <summary>
        /// Applies the policies on the specified settings object.
        /// </summary>
        /// <param name="targetObject">The target settings object. This object is not a Settings instance! This must be an instance of a class with [AddInSetting] attributes applied to its properties.</param>
        public void UpdateSettingsFromPolicies(object targetObject) {
            // Settings must also be set before this call, because it is dereferenced without a
            // check.
            if (targetObject == null) throw new ArgumentNullException(nameof(targetObject));

            // A new state is created for each call, so nothing read during a previous update is
            // reused.
            var state = new PolicyWorkerStateful(Settings);
            // BeginInit and EndInit bracket the whole pass. The finally block ensures EndInit runs
            // even if an exception escapes the internal loop.
            Settings.BeginInit();
            try {
                UpdateSettingsFromPoliciesInternal(state, targetObject);
            } finally {
                Settings.EndInit();
            }
        }

        void UpdateSettingsFromPoliciesInternal(PolicyWorkerStateful state, object targetObject) {
            // The runtime type and each base type are yielded here; only properties declared on
            // each type are read, so inherited private properties are included once.
            foreach (Type t in EnumerateBaseTypes(targetObject.GetType())) {
                foreach (var propInfo in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    // Read-only properties cannot receive a policy value.
                    if (!propInfo.CanWrite) continue;
                    IHasValue selectedValue = null;
                    try {
                        var targetType = propInfo.PropertyType;
                        bool targetNullable;
                        // For Nullable<T> the underlying T drives conversion, and targetNullable
                        // records that null is an acceptable result.
                        if (targetType.IsGenericType && targetType.GetGenericTypeDefinition() == typeof(Nullable<>)) {
                            targetType = Nullable.GetUnderlyingType(targetType);
                            targetNullable = true;
                        } else targetNullable = false;
                        ValueKey valueKey = default(ValueKey);
                        bool mayNeedConvert = false;
                        AllowedRangeAttribute rangeAttribute = null;
                        bool rangeAttributeLoaded = false;
                        object defValue = null;
                        Attribute defValueAttribute = null;
                        FieldInfo trackEnforced = null;
                        // A property's own DefaultValueAttribute takes precedence over the
                        // ServerConfigurableSettingAttribute default, which is used only when this
                        // one is absent or null.
                        var defaultValueAttributes = propInfo.GetCustomAttributes(typeof(DefaultValueAttribute), false);
                        if (defaultValueAttributes.Length > 0) {
                            defValueAttribute = (Attribute)defaultValueAttributes[0];
                            defValue = ((DefaultValueAttribute)defValueAttribute).Value;
                        }
                        PickValue(propInfo,
                                  ref selectedValue,
                                  ref mayNeedConvert,
                                  ref valueKey,
                                  ref trackEnforced,
                                  ref rangeAttributeLoaded,
                                  ref rangeAttribute,
                                  out ServerConfigurableSettingAttribute selectedAttribute,
                                  targetType,
                                  targetNullable,
                                  defValue,
                                  state);
                        bool hasValue;
                        object value;
                        bool wasDefault = false;
                        if (selectedValue != null && selectedValue.HasValue) {
                            value = selectedValue.Value;
                            hasValue = true;
                        } else {
                            // If a DefaultValueAttribute was specified and SetDefaultValue specified, we assume that the default is the correct value.
                            // Also, if a ServerConfigurableSettingAttribute has been specified and the value is null, we assume that the user wants to see 'default checked' for 'blank values'
                            if (selectedAttribute != null && selectedAttribute.SetDefaultValue) {
                                // Without any default, a non-nullable target gets "" for string or
                                // the zero value of a value type, so SetValue does not receive
                                // null for a value type.
                                if (defValue == null) {
                                    defValueAttribute = selectedAttribute;
                                    defValue = selectedAttribute.DefaultValue;

                                    if (!targetNullable && defValue == null) {
                                        if (targetType == typeof(string)) defValue = "";
                                        else if (targetType.IsValueType) defValue = Activator.CreateInstance(targetType);
                                    }
                                }
                                hasValue = true;
                                value = defValue;
                                wasDefault = true;
                            } else {
                                hasValue = false;
                                value = null;
                            }

                            // Here defValueAttribute is never null: either the property's
                            // DefaultValueAttribute set it, or it was replaced by
                            // selectedAttribute above.
                            if (hasValue) {
                                // Defaults from attributes may be of a different type than the
                                // property, for example a string for an enum, so conversion is
                                // forced.
                                mayNeedConvert = true;
                                trace.TraceInformation(formatter.Format("Setting value of property '{0}'/ValueKey '{1}' to '{2}', source policy '{3}'",
                                                                                    propInfo.Name,
                                                                                    valueKey,
                                                                                    value,
                                                                                    defValueAttribute.GetType().FullName));
                            }
                        }

                        if (hasValue) {
                            if (mayNeedConvert && value != null) {
                                if (targetType.IsEnum) {
                                    // Enum names are parsed without regard to case. Any other
                                    // value not already of the enum type goes through
                                    // Enum.ToObject, and a failure there leaves the value
                                    // unchanged.
                                    if (value is string s) value = Enum.Parse(targetType, s, true);
                                    else if (!targetType.IsAssignableFrom(value.GetType())) {
                                        // Changed to ToObject 2.1.15
                                        try {
                                            value = Enum.ToObject(targetType, value);
                                        } catch (Exception ex2) {
                                            trace.WriteLine(ex2.ToString());
                                        }
                                    }
                                } else if (!targetType.IsAssignableFrom(value.GetType())) {
                                    // A string array is joined with line breaks before the general
                                    // conversion, so multi-valued policies can fill a string
                                    // property.
                                    if (value is string[] lst) value = string.Join(Environment.NewLine, lst);
                                    // A text default of a string array property, e.g. "PDF,ZIP", is split the same way.
                                    else if (value is string text && targetType == typeof(string[])) value = text.Split(SettingsHelper.DEFAULT_STRINGARRAY_SEPARATORS.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                                    // General fail back - try convert type.
                                    if (!targetType.IsAssignableFrom(value.GetType()))
                                        value = Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
                                }
                            }

                            propInfo.SetValue(targetObject, value, null);
                            // The enforced flag is set only for a real policy value, never for a
                            // fallback default, and only if the tracking field was found.
                            if (!wasDefault && trackEnforced != null) trackEnforced.SetValue(targetObject, true);
                        }
                    } catch (Exception ex) {
                        // One bad property is logged and skipped, so the remaining properties are
                        // still applied.
                        trace.TraceError(formatter.Format("Error setting property {0}, value {1}: {2}", propInfo.Name, selectedValue, ex.Message));
                    }
                }
            }
        }

        void PickValue(PropertyInfo propInfo,
            ref IHasValue selectedValue,
            ref bool mayNeedConvert,
            ref ValueKey valueKey,
            ref FieldInfo trackEnforced,
            ref bool rangeAttributeLoaded,
            ref AllowedRangeAttribute rangeAttribute,
            out ServerConfigurableSettingAttribute selectedAttribute,
            Type targetType, bool targetNullable, object propDefaultValue,
            PolicyWorkerStateful state) {
            selectedAttribute = null;

            ServerConfigurableSettingAttribute firstAttribute = null;
            foreach (ServerConfigurableSettingAttribute attr in propInfo.GetCustomAttributes(typeof(ServerConfigurableSettingAttribute), true)) {
                // Only the first attribute returned is kept as the fallback; if no attribute
                // yields a value, the caller still uses it for its SetDefaultValue and
                // DefaultValue.
                if (firstAttribute == null) firstAttribute = attr; // The first configured attribute is the default for this value
                // If a legacyversion existed and there is a matching version - use that value. Otherwise, continue with the server's configured value.
                var legacyVersionData = attr.LegacyVersionData;

                string xpath = null;
                if (string.IsNullOrEmpty(legacyVersionData)) { } // Nothing to do here
                else {
                    var ver = state.Version;

                    if (ver > 0) {
                        // LegacyVersionData is a '|'-separated list of version/XPath pairs. The
                        // list must have an even number of parts; otherwise it is ignored and the
                        // plain XPath applies.
                        var legacyParts = legacyVersionData.Split('|');
                        if (legacyParts.Length % 2 == 0) {
                            // Pairs are checked from the last to the first, and the first pair
                            // whose version is greater than state.Version wins. With "5|a|10|b"
                            // and version 7, the pair "10|b" is checked first and 10 > 7, so "b"
                            // is used. With version 3, "b" would still win, so later pairs take
                            // precedence.
                            for (int i = legacyParts.Length - 2; i >= 0; i -= 2) {
                                // NumberStyles.None rejects signs, spaces and separators, so a
                                // pair whose version part is not a plain digit string is skipped.
                                if (int.TryParse(legacyParts[i], NumberStyles.None, CultureInfo.InvariantCulture, out int pairVersion) && pairVersion > ver) {
                                    xpath = legacyParts[i + 1];
                                    break;
                                }
                            }
                        }
                    }
                }
                // With no matching legacy pair, or an empty legacy XPath, the attribute's current
                // XPath is used.
                if (string.IsNullOrEmpty(xpath)) xpath = attr.XPath;
                valueKey = new ValueKey(propInfo.Name, xpath);

                // Reset before each lookup so a conversion flag from an earlier attribute does not
                // carry over to this one.
                mayNeedConvert = false;
                state.FindSelectedValue(propInfo, valueKey, targetNullable, targetType, ref selectedValue, ref mayNeedConvert, ref rangeAttributeLoaded, ref rangeAttribute, attr, propDefaultValue);

                // The first attribute that produces a value wins, and later attributes are not
                // consulted.
                if (selectedValue != null && selectedValue.HasValue) {
                    if (!string.IsNullOrEmpty(attr.TrackIsEnforcedVarName)) {
                        // The tracking field is looked up only on the declaring type and only
                        // among non-public instance fields. If the name does not match, the result
                        // is null and no enforced flag is set.
                        trackEnforced = propInfo.DeclaringType.GetField(attr.TrackIsEnforcedVarName, BindingFlags.NonPublic | BindingFlags.Instance);
                    }
                    trace.TraceInformation(formatter.Format("Setting value of property '{0}'/ValueKey '{1}' to '{2}', source policy '{3}'",
                                                                            propInfo.Name,
                                                                            valueKey,
                                                                            selectedValue.Value is string[] ? string.Join(";", (string[])selectedValue.Value) : selectedValue.Value,
                                                                            ((IHasSourceInfo)selectedValue).SourceInfo));
                    selectedAttribute = attr;
                    break;
                }
            }

            // When nothing matched, the first attribute is returned so the caller can still apply
            // its default.
            if (selectedAttribute == null) selectedAttribute = firstAttribute;
        }
    }
}
