/*
 * Creates an HTTP request service for a URI and settings, optionally with a default protocol
 * version.
 */
using System;

namespace SelveNor
{
	public interface IHttpRequestServiceFactory
	{
		IHttpRequestService Create(Uri uri, ISharedSettingsValueProvider settings);
		IHttpRequestService Create(Uri uri, ISharedSettingsValueProvider settings, Version defaultProtocolVersion);
	}
}
