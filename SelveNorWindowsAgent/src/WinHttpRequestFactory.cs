namespace SelveNor.WinHTTP
{
	/// <summary>
	/// The agent's HTTP request factory. The WinHTTP transport it is named for is not in the code;
	/// requests go through the framework's HTTP stack with the same per-host protocol policies.
	/// </summary>
	public class WinHttpRequestFactory : HttpRequestServiceFactory
	{
	}
}
