/*
 * Tries to fetch an API key and user email from the configured auto sign-in service with Windows
 * login credentials, and stores them in the settings. CanAttemptAutoSignIn is the gate, and
 * AttemptAutoSignIn calls it first. The attempt then skips users who already have a persisted key
 * and name, throttles repeated background attempts to the same URL, checks that the host resolves
 * in DNS, then requests and parses the response. The two static fields hold the throttle state and
 * are shared by every instance.
 */
namespace SelveNor.FTA {
    using System;
    using System.Net;
    using System.Security.Cryptography;
    public class SettingsValidatorService : ISettingsValidatorService {
        private readonly IContentEncodingService contentEncoding;
        private readonly IHttpRequestServiceFactory requestFactory;
        /// <summary>
        /// Set before each request, together with nextAllowedSignInAttempt, so repeated background
        /// calls for the same URL are held back.
        /// </summary>
        static string lastAttemptedSignInUrl;
        static DateTime nextAllowedSignInAttempt;

        public SettingsValidatorService(IHttpRequestServiceFactory requestFactory, IContentEncodingService contentEncoding) {
            this.requestFactory = requestFactory;
            this.contentEncoding = contentEncoding;
        }

        static bool HasUsedClientLicense(SharedSettings settings){
            return !string.IsNullOrEmpty(settings.ResolvedApiKey);
        }

        public bool CanAttemptAutoSignIn(SelveNor.ISettingsProvider settingsProvider, bool withUiPermission) {
            if (settingsProvider == null) throw new ArgumentNullException(nameof(settingsProvider));
            var settings = settingsProvider.CurrentSettings;
            if (string.IsNullOrEmpty(settings.AutoSignInServiceUrl))
                return false;
            // With a URL set, any one condition is enough; with no UI permission,
            // AuthenticateOnStartup false and an empty ResolvedApiKey the result is false.
            return withUiPermission || settings.AuthenticateOnStartup || HasUsedClientLicense(settings);
        }

        public void AttemptAutoSignIn(SelveNor.ISettingsProvider settingsProvider, bool withUiPermission) {
            if (settingsProvider == null) throw new ArgumentNullException(nameof(settingsProvider));
            if (this.CanAttemptAutoSignIn(settingsProvider, withUiPermission)){
                var settings = settingsProvider.CurrentSettings;
                // Only when both a persisted key and a user name exist is the request skipped; a
                // key with no name still goes on to query the service.
                if (!string.IsNullOrEmpty(settings.PersistedApiKey)){
                    if (!string.IsNullOrEmpty(settings.UserName)){
                        return;
                    }
                }
                var url = settings.AutoSignInServiceUrl;
                try{
                    var now = DateTime.UtcNow;
                    // UI-triggered calls ignore the throttle. Because this return is inside the
                    // try, the finally block still runs and pushes the window to one minute after
                    // this skipped call.
                    if (!withUiPermission && lastAttemptedSignInUrl == url && nextAllowedSignInAttempt >= now)
                        return;

                    // Recorded before the request, so a failed attempt also counts toward the
                    // throttle.
                    lastAttemptedSignInUrl = url;

                    Uri uri;
                    if (Uri.TryCreate(url, UriKind.Absolute, out uri)) {
                        // A host that does not resolve throws into the catch below; an empty
                        // address list just ends the attempt with nothing requested.
                        var address = Dns.GetHostEntry(uri.DnsSafeHost);
                        if (address != null && address.AddressList != null && address.AddressList.Length > 0) {
                            var request = this.requestFactory.Create(new Uri(url),
                                settings.Settings, HttpVersion.Version10);
                            request.UseWindowsLoginCredentials = true;
                            request.Accept = this.contentEncoding.RequestContentType;
                            IResponseContentParser parser;
                            var content = request.GetResponseContent().Data;
                            parser = this.contentEncoding.CreateParser(content);
                            string apiKey = parser.GetData("ApiKeyData/ApiKey");
                            // A key with an empty email saves nothing and raises no error.
                            if (!string.IsNullOrEmpty(apiKey)) {
                                string email = parser.GetData("ApiKeyData/Email");
                                if (!string.IsNullOrEmpty(email)) {
                                    settings.UserName = email;
                                    settings.PersistedApiKey = apiKey;

                                    string assignedLookupServer = parser.GetData("ApiKeyData/ServerUrl");
                                    if (!string.IsNullOrEmpty(assignedLookupServer)) {
                                        settings.DefaultBaseUrlForced = true;
                                        settings.DefaultBaseUrl = assignedLookupServer;
                                    }

                                    // Saving happens only when both key and email were returned.
                                    settingsProvider.Save();
                                }
                            }
                            else {
                                // The service's error text becomes an exception, which the catch
                                // below traces and rethrows only for UI-triggered calls.
                                string errorMessage = parser.GetData("ApiKeyData/Error");
                                if (!string.IsNullOrEmpty(errorMessage))
                                    throw new TransparentException(errorMessage);
                            }
                        }
                    }
                }catch (Exception ex){
                    Utils.TraceError("Error while querying " + url);
                    Utils.Trace(ex);
                    if (withUiPermission)
                        throw;
                }
                finally{
                    // Runs on success, failure and throttled return alike; the deadline only ever
                    // moves later, never earlier.
                    var nextAllowedAttempt = DateTime.UtcNow.AddMinutes(1);
                    if (nextAllowedSignInAttempt < nextAllowedAttempt)
                        nextAllowedSignInAttempt = nextAllowedAttempt;
                }
            }
        }
    }
}
