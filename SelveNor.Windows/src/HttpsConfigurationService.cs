using System;
using System.Net;
using System.Text;

namespace SelveNor
{
	/// <summary>
	/// Sets up HTTPS for the requests of this process and the user agent of its embedded browser.
	/// </summary>
	public class HttpsConfigurationService : IHttpsConfigurationService
	{
		/// <summary>
		/// True when the URI is an HTTPS URI, which needs <see cref="EnableSSL"/> before it is requested.
		/// </summary>
		public bool CheckHttpsRequestUri(Uri uri)
		{
			return uri != null && uri.Scheme == Uri.UriSchemeHttps;
		}

		/// <summary>
		/// Enables TLS 1.0 to 1.2; certificate checks are skipped only when the environment allows
		/// insecure HTTPS (VerifySSL=false, or /k of the command line).
		/// </summary>
		public void EnableSSL(Uri verificationUri)
		{
			ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
			if (Utils.EnvironmentInfo.AllowInsecureHttps)
			{
				ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
			}
			else
			{
				ServicePointManager.ServerCertificateValidationCallback = null;
			}
		}

		/// <summary>
		/// Adds "AppName/AppVersion" to the user agent of the embedded browser once.
		/// </summary>
		public void SetUserAgent(IEnvironmentInformation environmentInformation)
		{
			string token = environmentInformation.AppName + "/" + environmentInformation.AppVersion;
			try
			{
				StringBuilder userAgent = HttpsConfigurationServiceWindowsUtils.UserAgentIE;
				if (!userAgent.ToString().Contains(token))
				{
					HttpsConfigurationServiceWindowsUtils.SetUserAgentIE(userAgent.Append(" ").Append(token).ToString());
				}
			}
			catch (DllNotFoundException ex)
			{
				// No embedded browser outside Windows (urlmon is missing under Mono).
				Utils.Trace(ex);
			}
		}
	}
}
