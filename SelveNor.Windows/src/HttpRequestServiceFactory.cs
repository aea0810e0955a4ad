/*
 * Creates HttpRequestService instances over an HttpWebRequest and picks the HTTP protocol version
 * from policy settings. Settings named "HttpVersion_" plus a host mask are tried from the most
 * specific host down to the "*" wildcard. The UploadUseHttpVersion10 flag is the fallback when no
 * mask yields a version.
 */
using System;
using System.Net;

namespace SelveNor
{
    public class HttpRequestServiceFactory : IHttpRequestServiceFactory
    {
        public IHttpRequestService Create(Uri uri, ISharedSettingsValueProvider settings)
        {
            var version = OverrideProtocolVersion(uri, settings);
            // Only 1.x overrides are kept. For example, a setting of "2" parses to 2.0, becomes
            // null here, and null is passed on.
            if (version != null && version.Major != 1) version = null;
            return Create(uri, settings, version);
        }

        public IHttpRequestService Create(Uri uri, ISharedSettingsValueProvider settings, Version protocolVersion)
        {
            return new HttpRequestService
            {
                WebRequest = (HttpWebRequest)WebRequest.Create(uri),
                SharedSettings = settings,
                ProtocolVersion = protocolVersion
            };
        }

        private static bool HttpVersionIsValid(Uri uri, Version protocolVersion)
        {
            if (protocolVersion.Major > 1 && String.Equals("http", uri.Scheme, StringComparison.OrdinalIgnoreCase)) return false;
            return true;
        }

        public static Version OverrideProtocolVersion(Uri uri, ISharedSettingsValueProvider settings)
        {
            Version result = null;
            // Stops at the first mask whose value parses and is valid for the scheme. When none
            // does, result keeps whatever the final "*" mask produced, which may be an invalid
            // version that Create then drops.
            foreach (var host in GetHostMasks(uri.DnsSafeHost))
            {
                result = ParseProtocolVersion(SettingsHelper.GetStringPolicySetting(settings, "HttpVersion_" + host));
                if (result != null && HttpVersionIsValid(uri, result)) break;
            }

            if (result == null)
            {
                var read = SettingsHelper.GetBoolPolicySetting(settings, "UploadUseHttpVersion10");
                // true selects 1.0 and false selects 1.1; an unset flag leaves null.
                if (read.HasValue) result = read.Value ? HttpVersion.Version10 : HttpVersion.Version11;
            }
            return result;
        }

        /// <summary>
        /// For "a.b.com" this yields "a.b.com", "*.a.b.com", "b.com", "*.b.com", "com", "*.com",
        /// then "*". An IP address or other non-DNS host yields only itself and "*".
        /// </summary>
        private static System.Collections.Generic.IEnumerable<string> GetHostMasks(string host)
        {
            yield return host;
            if (Uri.CheckHostName(host) == UriHostNameType.Dns)
            {
                yield return "*." + host;
                var parts = System.Linq.Enumerable.ToList(host.Split('.'));
                parts.RemoveAt(0);
                while (System.Linq.Enumerable.Any(parts))
                {
                    var nonStarPart = string.Join(".", parts);
                    yield return nonStarPart;
                    yield return "*." + nonStarPart;
                    parts.RemoveAt(0);
                }
            }

            yield return "*";
        }

        private static Version ParseProtocolVersion(string version)
        {
            if (string.IsNullOrWhiteSpace(version)) return null;

            Version result;
            // Version.TryParse needs at least two parts, so "2" falls through to the integer
            // branch and becomes 2.0. Zero, negative numbers and text give null.
            if (Version.TryParse(version, out result)) return result;

            int simpleVersion;
            if (int.TryParse(version, out simpleVersion) && simpleVersion > 0)
            {
                return new Version(simpleVersion, 0);
            }

            return null;
        }
    }
}
