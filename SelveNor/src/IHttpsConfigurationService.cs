/*
 * Checks HTTPS request URIs, enables SSL and sets the user agent.
 */
using System;

namespace SelveNor
{
	public interface IHttpsConfigurationService
	{
		bool CheckHttpsRequestUri(Uri uri);
		void EnableSSL(Uri verificationUri);
		void SetUserAgent(IEnvironmentInformation environmentInformation);
	}
}
