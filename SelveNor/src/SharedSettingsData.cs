using System.Collections.Generic;
using System;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using System.Linq;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SelveNor 
{
	/// <summary>
	/// Extension helpers that read one setting by key name from an ISharedSettingsValueProvider and
	/// convert it to a typed value. Every key name is wrapped in a ValueKey before the lookup.
	/// </summary>
	public static class SettingsHelper
	{
		/// <summary>
		/// Each character here is a separator on its own, so semicolon, comma and space all split a
		/// value.
		/// </summary>
		public const String DEFAULT_STRINGARRAY_SEPARATORS = ";, ";

		/// <summary>
		/// A missing value or one that cannot be converted comes back as null, not as the enum's
		/// default member.
		/// </summary>
		public static T? GetEnumPolicySetting<T>(this ISharedSettingsValueProvider settings, string keyName) where T : struct
		{
			return ParseAsEnum<T>(settings.GetValue(new ValueKey(keyName)).Value);
		}

		/// <summary>
		/// Strings are tried first with Enum.TryParse, which accepts member names and numeric text.
		/// Any other non-null value, including a string that TryParse rejected, gets a second try
		/// through Convert.ToInt32 with the invariant culture. A failure there is swallowed and
		/// gives null. Enum.ToObject does not check for a named member, so an int such as 99 comes
		/// back as (T)99.
		/// </summary>
		public static T? ParseAsEnum<T>(object val) where T : struct
		{
			string s = val as string;
			T result;
			if (s != null && Enum.TryParse<T>(s, out result)) return result;
			if (val != null)
			{
				try
				{
					return (T)Enum.ToObject(typeof(T), Convert.ToInt32(val, CultureInfo.InvariantCulture));
				}
				catch { }
			}
			return null;
		}

		public static Nullable<int> GetIntPolicySetting(this ISharedSettingsValueProvider settings, string keyName)
		{
			return settings.GetValueInt32(new ValueKey(keyName)).Value;
		}
		public static String GetStringPolicySetting(this ISharedSettingsValueProvider settings, string keyName)
		{
			return settings.GetValue(new ValueKey(keyName)).Value as String;
		}

		public static Nullable<bool> GetBoolPolicySetting(this ISharedSettingsValueProvider settings, string keyName)
		{
			return settings.GetValueBool(new ValueKey(keyName)).Value;
		}

		public static String[] GetStringArrayPolicySetting(this ISharedSettingsValueProvider settings, string keyName)
		{
			return GetStringArrayPolicySetting(settings, keyName, null);
		}

		/// <summary>
		/// This is an iterator, so the setting is read only when enumeration starts. A string[] or
		/// a non-blank string is split into items; each item is parsed, and items that fail are
		/// skipped silently. A value of any other kind is parsed as one enum. An empty string gives
		/// no items, because its Convert.ToInt32 attempt throws and yields null.
		/// </summary>
		public static IEnumerable<T> GetEnumArrayPolicySetting<T>(this ISharedSettingsValueProvider settings, string keyName) where T : struct
		{
			var val = settings.GetValue(new ValueKey(keyName)).Value;
			var list = ParseValueAsStringArray(val, null);
			if(list != null)
			{
				foreach(var item in list)
				{
					T? enumValue = ParseAsEnum<T>(item);
					if(enumValue != null) yield return enumValue.Value;
				}
			}
			else
			{
				T? enumValue = ParseAsEnum<T>(val);
				if(enumValue != null) yield return enumValue.Value;
			}
		}
		

		/// <summary>
		/// When separators is null or whitespace, DEFAULT_STRINGARRAY_SEPARATORS is used instead.
		/// </summary>
		public static String[] GetStringArrayPolicySetting(this ISharedSettingsValueProvider settings, string keyName, string separators)
		{
			var value = settings.GetValue(new ValueKey(keyName)).Value;
			return ParseValueAsStringArray(value, separators);
		}

		/// <summary>
		/// The checks run in order. A string[] is returned as the same array object. A non-blank
		/// string is split with empty entries removed, so "a; b,c" becomes ["a","b","c"]. Null,
		/// blank strings and values of any other type give null.
		/// </summary>
		private static String[] ParseValueAsStringArray(object value, string separators)
		{
			var arr = value as string[];
			if (arr != null) return arr;

			var strval = value as string;
			if (!String.IsNullOrWhiteSpace(strval))
			{
				var sep = (String.IsNullOrWhiteSpace(separators) ? DEFAULT_STRINGARRAY_SEPARATORS : separators).ToCharArray();
				return strval.Split(sep, StringSplitOptions.RemoveEmptyEntries);
			}
			return null;
		}
		
	}

    /// <summary>
    /// Holds connection and account settings that are written to XML. Properties that must not be
    /// persisted carry XmlIgnore, and the enum properties are written through string shadow
    /// properties.
    /// </summary>
    [Serializable]
	public class SharedSettingsData : ISelveNorServiceRequestSettingsData
	{
        private String defaultBaseUrl;
		private bool _defaultBaseUrlForced;

		/// <summary>
		/// Cached result of ApiKeyStorage.GetApiKey, along with the three inputs it was resolved
		/// from. PersistedApiKey compares those inputs to decide whether the cache is still valid.
		/// </summary>
		private string cachedPersistedApiKey;
		private string cachedApiKeyDependency_UrlFragment;
		private string cachedApiKeyDependency_UserName;
		private String cachedApiKeyDependency_PersistedApiKey;

        [ServerConfigurableSetting]
        public bool ValidateRecipients { get; set; }

        /// <summary>
        /// Per-path URI overrides for GetUri(String). Keys are matched on the exact relative path
        /// string.
        /// </summary>
        private Dictionary<string, Uri> overloadedUri = new Dictionary<string, Uri>();

        public SharedSettingsData()
        {
            ValidateRecipients = true;
        }

		[ServerConfigurableSetting("BaseUrl", SetDefaultValue = false, TrackIsEnforcedVarName = "_defaultBaseUrlForced")]
		public String DefaultBaseUrl
		{
			get { return defaultBaseUrl; }
			set { defaultBaseUrl = value; }
        }

		[ServerConfigurableSetting]
		[XmlIgnore]
		public String AutoSignInServiceUrl { get; set; }

		[ServerConfigurableSetting(DefaultValue = 5)]
		[XmlIgnore]
        public Int32 ApiKeyCutOffValidityMinutes { get; set; }

        public void SuppressApiKeyExpiration()
        {
            ApiKeyExpiresData = null;
        }

        /// <summary>
        /// A one-time key takes precedence over everything else. Otherwise the persisted key is
        /// returned unless the expiry, moved earlier by the cutoff, has already passed. Example:
        /// with an expiry of 12:00 UTC and a cutoff of 5, null is returned from 11:55 UTC onward.
        /// When there is no usable expiry data, the persisted key is returned unconditionally.
        /// </summary>
        public string ResolvedApiKey
        {
            get
            {
                if (!string.IsNullOrEmpty(OnetimeApiKey))
                {
                    return OnetimeApiKey;
                }
                DateTime? dateTime = ApiKeyExpiresUtc;
                if (dateTime.HasValue && dateTime.GetValueOrDefault().Subtract(TimeSpan.FromMinutes((double)ApiKeyCutOffValidityMinutes)) < DateTime.UtcNow)
                {
                    return null;   
                }
                return PersistedApiKey;
            }
        }

		[ServerConfigurableSetting("user/email")]
		public String DefaultUserEmail { get; set; }

		[ServerConfigurableSetting("user/message_recipient_domains", LegacyVersionData = "30200|user/recipients_domains")]
		public String[] AllowRecipientsDomains { get; set; }

		/// <summary>
		/// Because this is an iterator, the null check throws only on the first MoveNext, not when
		/// the method is called. An empty or null allowed list accepts every address. At most one
		/// message is yielded, because enumeration stops at the first address that fails. The
		/// domain is everything after the first '@', so "a@b@c" is checked as "b@c".
		/// </summary>
		public IEnumerable<string> ValidateEmailAddresses(IEnumerable<string> emailAddresses)
		{
			if(emailAddresses == null) throw new ArgumentNullException("emailAddresses");

			if (AllowRecipientsDomains == null || !AllowRecipientsDomains.Any()) yield break;

			foreach (var emailAddress in emailAddresses)
			{
				int idx = emailAddress.IndexOf('@');
				// idx is -1 when there is no '@' and 0 when the address starts with '@'; both
				// cases count as unparseable.
				if(idx <= 0)
				{
					yield return String.Format("Cannot parse domain from email address {0}", emailAddress);
					yield break;
				}

				string domain = emailAddress.Substring(idx + 1);
				if (!AllowRecipientsDomains.Any(d => String.Equals(d, domain, StringComparison.OrdinalIgnoreCase)))
				{
					yield return String.Format("Domain {0} is not in allowed domain list {1}", domain, String.Join(", ", AllowRecipientsDomains));
					yield break;	
				}
			}
		}

		[XmlIgnore]
		public bool DefaultBaseUrlForced { get { return _defaultBaseUrlForced; }
			set { _defaultBaseUrlForced = value; }
		}

		[ServerConfigurableSetting]
		public Boolean AuthenticateOnStartup { get; set; }

        [XmlIgnore]
        public bool? ValidateRecipientsOverride { get; set; }

        /// <summary>
        /// The override wins whenever it has a value, including false; otherwise the
        /// server-configured ValidateRecipients is used.
        /// </summary>
        public bool ResolveValidateRecipients()
        {
            return ValidateRecipientsOverride.GetValueOrDefault(ValidateRecipients);
        }

		/// <summary>
		/// The api key that was generated by the server during last successfull authentication.
		/// </summary>
		[XmlElement(ElementName = "PersistedApiKey")]
		public String XmlPersistedApiKey { get; set; }

		/// <summary>
		/// Must be set before PersistedApiKey is assigned, or read while XmlPersistedApiKey is
		/// non-empty, because both paths call it.
		/// </summary>
		[XmlIgnore]
		[DependencyInjection]
		public IApiKeyStorage ApiKeyStorage { get; set; }

		/// <summary>
		/// XmlPersistedApiKey holds whatever StoreApiKey returned, and the real key is recovered
		/// through GetApiKey using UrlFragment and UserName.
		/// </summary>
		[XmlIgnore]
		public String PersistedApiKey
		{
			get
			{
				// If the base URL, the user name or the stored value has changed since the last
				// lookup, the cache is discarded. UserName can turn null on its own once the
				// forget threshold passes, which also invalidates the cache.
				if (cachedApiKeyDependency_PersistedApiKey != XmlPersistedApiKey
					|| cachedApiKeyDependency_UrlFragment != UrlFragment
					|| cachedApiKeyDependency_UserName != UserName)
				{
					cachedPersistedApiKey = null;
				}
				// If storage returns null, the cache stays null, so every later read asks storage
				// again.
				if (cachedPersistedApiKey == null && !string.IsNullOrEmpty(XmlPersistedApiKey))
				{
				    cachedApiKeyDependency_PersistedApiKey = XmlPersistedApiKey;
					cachedApiKeyDependency_UserName = UserName;
					cachedApiKeyDependency_UrlFragment = UrlFragment;
					cachedPersistedApiKey = ApiKeyStorage.GetApiKey(cachedApiKeyDependency_UrlFragment, cachedApiKeyDependency_UserName, cachedApiKeyDependency_PersistedApiKey);
				}
				return cachedPersistedApiKey;
			}
			set
			{
				// Storage receives the current UrlFragment and UserName, so those must already be
				// set before assigning a key.
				XmlPersistedApiKey = ApiKeyStorage.StoreApiKey(UrlFragment, UserName, value);
				cachedPersistedApiKey = null;
			}
		}

		public String ApiLogoutUrl { get; set; }
		public Boolean? ApiLogoutExternal { get; set; }
		[ServerConfigurableSetting("user/api_key_expires_at")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public String ApiKeyExpiresData { get; set; }

		/// <summary>
		/// Only the exact pattern "yyyy-MM-dd HH:mm:ss" is accepted, and it is read as UTC. Any
		/// other text, or no text at all, gives null, which ResolvedApiKey and UserName both treat
		/// as no expiry.
		/// </summary>
		public DateTime? ApiKeyExpiresUtc
		{
			get
			{
				if (!String.IsNullOrEmpty(ApiKeyExpiresData))
				{
					DateTime dt;
					if(DateTime.TryParseExact(ApiKeyExpiresData, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out dt))
					{
						return dt.ToUniversalTime();
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Clearing the expiry data also switches off the UserName forget check. Even with
		/// removeName set, UserName can still return Email.
		/// </summary>
		public void Logout(Boolean removeName)
		{
			if (removeName) UserName = null;

			XmlPersistedApiKey = null;
			ApiKeySource = ApiKeySource.None;
			cachedPersistedApiKey = null;
			ApiLogoutExternal = null;
			ApiLogoutUrl = null;

			ApiKeyExpiresData = null;
		}
        
		#region Non settings data.

		[XmlIgnore]
		public String OnetimeApiKey { get; set; }

		[XmlIgnore]
		public bool IsNotUpdateable { get; set; }

		[ServerConfigurableSetting]
		[XmlIgnore]
		public FileRequestCcRecipientsMode FileRequestCcRecipientsMode { get; set; }

		/// <summary>
		/// Writes the numeric form of the enum, so a member with value 2 is serialized as "2".
		/// </summary>
		protected static string ToXmlEnum(object value)
		{
			return ((Enum) value).ToString("d");
		}

		/// <summary>
		/// Enum.TryParse accepts both member names and numeric strings, so values written by
		/// ToXmlEnum read back here.
		/// </summary>
		private static Nullable<T> ParseEnum<T>(string value) where T : struct
		{
			T r;
			if (Enum.TryParse(value, out r)) return r;
				
			int i;
			if (int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out i))
			{
				return r;
			}
			return null;
		}

		/// <summary>
		/// Empty or unparseable text leaves the current property value unchanged instead of
		/// resetting it.
		/// </summary>
		protected static void FromXmlEnum<T>(string value, Action<T> setter) where T : struct
		{
			if (!string.IsNullOrEmpty(value))
			{
				var parsed = ParseEnum<T>(value);
				if (parsed != null) setter((T) parsed);
			}
		}

		protected static string ToNullableXmlEnum(object value)
		{
			if (value == null) return null;
			return ToXmlEnum(value);
		}

		/// <summary>
		/// Unlike FromXmlEnum, both empty text and parse failures assign null.
		/// </summary>
		protected static void FromNullableXmlEnum<T>(string value, Action<T?> setter) where T : struct
		{
			if (string.IsNullOrEmpty(value))
			{
				setter(null);
				return;
			}
			setter(ParseEnum<T>(value));
		}

		[XmlElement(ElementName = "FileRequestCcRecipientsMode")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string FileRequestCcRecipientsModeXmlSerialized { get 
		{
			return ToXmlEnum(FileRequestCcRecipientsMode);
		} set 
		{ 
			FromXmlEnum<FileRequestCcRecipientsMode>(value, v => FileRequestCcRecipientsMode = v);
		} }

		public static Uri GetUri(Uri uri, String relativePath)
		{
			if (uri == null) throw new ArgumentNullException("uri");
			if (String.IsNullOrEmpty(relativePath)) return uri;
			return new Uri(uri, new Uri(relativePath.TrimStart(new []{'/'}), UriKind.Relative));
		}

		/// <summary>
		/// Returns null when DefaultBaseUrl is empty or cannot be parsed; a parse failure is traced
		/// rather than thrown. A base URL without a protocol gets https.
		/// </summary>
		public Uri ResolveUri()
		{
			try
			{
				if (!string.IsNullOrEmpty(DefaultBaseUrl))
				{
				    return UrlAndProtocol.Parse(DefaultBaseUrl).ToUri();
				}
			}
			catch (Exception ex)
			{
				Utils.TraceError(String.Format(CultureInfo.InvariantCulture, "Cannot parse DefaultBaseUrl {0}: {1}", DefaultBaseUrl, ex.Message));
			}
			return null;
		}

		/// <summary>
        /// Sets real URL for any relative path passed to GetUri. When <paramref name="uri"/> is not specified, it is removed from overload cache.
		/// </summary>
		/// <param name="relativePath"></param>
		/// <param name="uri"></param>
		public void RegisterUri(String relativePath, Uri uri)
		{
			// Overrides are returned by GetUri before any base URL is needed, so they work even
			// when DefaultBaseUrl is unset.
			if (relativePath == null) throw new ArgumentNullException("relativePath");
			if (uri == null)
			{
				overloadedUri.Remove(relativePath);
			}
			else
			{
				overloadedUri[relativePath] = uri;
			}
		}

		public Uri GetUri(String relativePath)
		{
		    // An override is returned exactly as registered, without combining it with the base.
		    if (overloadedUri.ContainsKey(relativePath)) return overloadedUri[relativePath];
			Uri uri = ResolveUri();
			// With no resolvable base URL and no override, this throws InvalidOperationException.
			if (uri == null) throw new InvalidOperationException();

            // For a base path under "/filedrop/", attachment paths lose their "message/" prefix,
            // so "message/attachments/5" becomes "attachments/5".
            if(uri.AbsolutePath.StartsWith("/filedrop/")
                && relativePath.StartsWith("message/attachments/") 
                )
            {
                relativePath = relativePath.Substring("message/".Length);
            }
            return GetUri(uri, relativePath);
		}

		/// <summary>
		/// Returns DefaultBaseUrl without its protocol, or an empty string when no base URL is set.
		/// It is one of the keys the API key storage is addressed by.
		/// </summary>
		public String UrlFragment
		{
			get
			{
			    return UrlAndProtocol.ParseInternal(DefaultBaseUrl ?? "").Fragment;
			}
		}

        [ServerConfigurableSetting(DefaultValue = defaultUsernameForgetDaysThreshold)]
        [XmlIgnore]
		[EditorBrowsable(EditorBrowsableState.Never)]
        public int UserNameForgetDaysThreshold { get; set; }
        /// <summary>
        /// Default value referenced by the attribute on UserNameForgetDaysThreshold above.
        /// </summary>
        private const int defaultUsernameForgetDaysThreshold = 30;

		[ServerConfigurableSetting("user/email")]
		[XmlIgnore]
		public String Email { get; set; }

        private String _userName;

		[XmlElement("Username")]
		public String UserName 
        { 
            get 
            {
				// The name is forgotten once the key's expiry plus the threshold in days has
				// passed. Example: with a threshold of 30, the name is null 30 days after expiry.
				// The stored name still exists and comes back if the expiry data changes.
				DateTime? dt = ApiKeyExpiresUtc;
				if (dt != null)
				{
					if (dt.Value.Add(TimeSpan.FromDays(UserNameForgetDaysThreshold)) < DateTime.UtcNow)
					{
						return null;
					}
				}
				// Falls back to Email when no user name has been stored.
				if (!String.IsNullOrEmpty(_userName)) return _userName;
				return Email;
            }
            set { _userName = value; }
        }

		[XmlIgnore]
		public ApiKeySource ApiKeySource { get; set; }

		[XmlElement(ElementName = "ApiKeySource")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string ApiKeySourceXmlSerialized
		{
			get
			{
				return ToXmlEnum(ApiKeySource);
			}
			set
			{
				FromXmlEnum<ApiKeySource>(value, v => ApiKeySource = v);
			}
		}
		#endregion
	}

	/// <summary>
	/// Reads the response of an IHttpRequestService, traces it, and decides from ExpectHttpStatus
	/// which HTTP statuses are returned and which become exceptions.
	/// </summary>
	public class UploadHttpReader
	{
		private readonly IExceptionFactory exceptionFactory;
		private readonly IContentEncodingService contentEncoding;
		private readonly IHttpRequestServiceFactory httpRequestServiceFactory;

		public UploadHttpReader(IExceptionFactory exceptionFactory, IContentEncodingService contentEncoding, IHttpRequestServiceFactory httpRequestServiceFactory)
		{
			this.exceptionFactory = exceptionFactory;
			this.contentEncoding = contentEncoding;
			this.httpRequestServiceFactory = httpRequestServiceFactory;

			this.ExpectHttpStatus = ExpectHttpStatus.ExpectHttpOK;
		}

		public ITraceFile Tracer { get; set; }

		public ExpectHttpStatus ExpectHttpStatus { get; set; }

		/// <summary>
		/// Failures can reach the catch either as a thrown request error or as an exception from
		/// ReadResponseInner. In the catch, GetErrorResponse may recover the response. Under
		/// AllowHttp404 a 404 is returned, and under NoVerification any recovered response is
		/// returned. Otherwise a parsed error turns into an upload exception, and anything else
		/// rethrows the original exception.
		/// </summary>
		public HttpResponseData ReadResponseData(IHttpRequestService request)
		{
			string toTrace = null;
			try
			{
				return ReadResponseInner(request);
			}
			catch (Exception ex)
			{
				var response = request.GetErrorResponse(ex);
				if (response != null)
				{
					switch (ExpectHttpStatus)
					{
						case ExpectHttpStatus.AllowHttp404:
							if (response.Value.StatusCode == (int) HttpStatusCode.NotFound) return response.Value;
							break;

						case ExpectHttpStatus.NoVerification:
							return response.Value;
					}

					var error = GetDetailsFromErrorResponse(response.Value, ex);
					if (error.HasValue)
					{
						var msg = error.ErrorMessage;
						// toTrace is set before throwing so the finally block logs the message
						// exactly once for either throw path.
						toTrace = !String.IsNullOrEmpty(msg) ? msg : ex.ToString();
						throw exceptionFactory.CreateUploadException(error, ex);
					}
				}
				if (toTrace == null) toTrace = ex.ToString();
				throw;
			}
			finally
			{
				if (!String.IsNullOrEmpty(toTrace))
				{
					Tracer?.WriteErrorInfo(toTrace);
				}
			}
		}

		/// <summary>
		/// Response content is traced before any status check, so failed responses are logged too.
		/// </summary>
		private HttpResponseData ReadResponseInner(IHttpRequestService request)
		{
			var responseData = request.GetResponseContent();
			{
				var data = responseData.Data;
				if (!string.IsNullOrEmpty(data.Response))
				{
					Tracer?.WriteTraceContent(data.Response);
				}
			}
			if (ExpectHttpStatus == ExpectHttpStatus.NoVerification)
			{
				return responseData.Data;
			}
			var response = responseData.Data;
			// Every status below 400, including redirects, counts as success.
			if (response.StatusCode < (int) HttpStatusCode.BadRequest)
			{
				return responseData.Data;
			}

			var statusCode = (HttpStatusCode) response.StatusCode;
			if (statusCode == HttpStatusCode.NotFound && ExpectHttpStatus == ExpectHttpStatus.AllowHttp404)
			{
				// notfound is allowed here
				return responseData.Data;
			}

			// The response's own exception is preferred. Only when it returns null is a generic
			// exception built from the status, the method and the request URI.
			Exception ex = responseData.CreateResponseException();
			if (ex != null) throw ex;

			var message = string.Format(CultureInfo.CurrentCulture, Properties.Resources.ErrorLocationMask, 
				Utils.Format(Messages.InvalidResponse, statusCode, response.StatusDescription), request.Method, request.RequestUri);
			throw exceptionFactory.CreateTransparentException(message, ExceptionType.TransparentException);
		}

		/// <summary>
		/// Starts from UnknownError. A 401 maps to NoApiKey, a 403 to InvalidApiKey and a 415 to
		/// ApiDisabled; any other status reads the "error/code" element from the body. Any
		/// exception during parsing is swallowed, and whatever was set so far is kept.
		/// </summary>
		private ErrorInfo GetDetailsFromErrorResponse(HttpResponseData responseData, Exception rootEx)
		{
			var result = new ErrorInfo { ErrorCode = UploadErrorCode.UnknownError };
			var responseContent = responseData.Response;
			if(!string.IsNullOrEmpty(responseContent))
			{
				try
				{
					var parser = contentEncoding.CreateParser(responseData);
					var httpStatusCode = (HttpStatusCode) responseData.StatusCode;
					UploadErrorCode errorCode;
					switch (httpStatusCode)
					{
						case HttpStatusCode.Unauthorized:
							errorCode = UploadErrorCode.NoApiKey;
							break;
						case HttpStatusCode.Forbidden:
							errorCode = UploadErrorCode.InvalidApiKey;
							break;
						case HttpStatusCode.UnsupportedMediaType:
							errorCode = UploadErrorCode.ApiDisabled;
							break;
						default:
							errorCode = UploadErrorCode.None;
							string errorCodeXmlForm = parser.GetData("error/code");
							// A missing element or text that does not name a member leaves
							// errorCode at None.
							if (errorCodeXmlForm != null && !Enum.TryParse(errorCodeXmlForm.Trim(), out errorCode))
							{
								errorCode = UploadErrorCode.None;
							}
							break;
					}

					string[] errors = parser.ReadErrors();
					if(errors != null)
					{
						foreach (var errorLine in errors)
						{
							// Once a code is known, the regex scan stops, but all error lines are
							// still joined into the message below.
							if (errorCode != UploadErrorCode.None) break;

							if (Regex.IsMatch(errorLine, Properties.Resources.CaptureRegexInvalidApiKeyServerResponse, RegexOptions.IgnoreCase))
							{
								errorCode = UploadErrorCode.InvalidApiKey;
							}
							else if (Regex.IsMatch(errorLine, Properties.Resources.CaptureRegexInvalidPasswordServerResponse, RegexOptions.IgnoreCase))
							{
								errorCode = UploadErrorCode.InvalidPassword;
							}

						}

						result.ErrorMessage = string.Join(Environment.NewLine, errors);
					}

					if (errorCode != UploadErrorCode.None)
					{
						result.ErrorCode = errorCode;
					}
				}
				catch (Exception)
				{
				}
			}

			// Without parsed error lines, the message is the root exception's message, combined
			// with the raw body when there is one.
			if (string.IsNullOrWhiteSpace(result.ErrorMessage))
			{
				result.ErrorMessage = string.IsNullOrEmpty(responseContent) ? rootEx.Message :
					Utils.Format(Messages.FullDetailsMask, rootEx.Message, responseContent);
			}

			// Reached with UnknownError when parsing threw before a code was stored. Example: a
			// 401 whose body cannot be parsed ends up as InvalidPassword rather than NoApiKey.
			if (result.ErrorCode == UploadErrorCode.None || result.ErrorCode == UploadErrorCode.UnknownError)
			{
				var httpStatusCode = (HttpStatusCode)responseData.StatusCode;
				switch (httpStatusCode)
				{
					case HttpStatusCode.Unauthorized:
						result.ErrorCode = UploadErrorCode.InvalidPassword;
						break;
					case HttpStatusCode.NotFound:
						result.ErrorCode = UploadErrorCode.ResourceNotFound;
						break;
				}
			}
			return result;
		}

	}

    /// <summary>
    /// Splits a URL into its protocol and the remainder ("fragment"). Combine() and ToUri() default
    /// a missing protocol to https, while ToString() leaves it out.
    /// </summary>
    public struct UrlAndProtocol
    {
        public String Protocol { get; set; }
        public String Fragment { get; set; }

        /// <summary>
        /// Valid means the fragment is non-blank and the combined text, with https as the default
        /// protocol, forms an absolute URI.
        /// </summary>
        public bool IsValid()
        {
            if(string.IsNullOrWhiteSpace(Fragment)) return false;
            Uri result;
            if(!Uri.TryCreate(this.Combine(), UriKind.Absolute, out result)) return false;
            return result != null;
        }

        private static String Combine(String protocol, String urlFragment)
        {
            if (!string.IsNullOrEmpty(protocol))
            {
                return protocol + "://" + urlFragment;
            }
            return urlFragment;
        }

        private String ProtocolOrDefault
        {
            get
            {
                if (!string.IsNullOrEmpty(Protocol)) return Protocol;
                return "https";
            }
        }

        public String Combine()
        {
            return Combine(this.ProtocolOrDefault, this.Fragment);
        }

        public override string ToString()
        {
            return Combine(Protocol, Fragment);
        }

        public Uri ToUri()
        {
            return new Uri(Combine());
        }

        public UrlAndProtocol WithProtocol(string protocol)
        {
            // The struct is copied, so the original value keeps its protocol.
            var p = this;
            p.Protocol = protocol;
            return p;
        }

        public static UrlAndProtocol Parse(string value)
        {
            // Only Parse rejects null; ParseInternal relies on callers such as UrlFragment to pass
            // "" instead.
            if (value == null) throw new ArgumentNullException("value");
            return ParseInternal(value);
        }

        internal static UrlAndProtocol ParseInternal(string value)
        {
            var protoIndex = value.IndexOf("://", StringComparison.Ordinal);
            // protoIndex must be above 0, so text starting with "://" keeps its whole content as
            // the fragment and gets an empty protocol.
            string proto = protoIndex > 0 ? value.Substring(0, protoIndex) : "";
            string fragment = protoIndex > 0 ? value.Substring(protoIndex + 3) : value;

            // Trailing slashes are removed only when no "/" is followed by another character. So
            // "host/" becomes "host", while "host/app/" keeps its slash.
            if (!Regex.IsMatch(fragment, "/."))
            {
                fragment = fragment.TrimEnd('/');
            }

            return new UrlAndProtocol
            {
                Fragment = fragment.Trim(),
                Protocol = proto,
            };
        }
    }

}
