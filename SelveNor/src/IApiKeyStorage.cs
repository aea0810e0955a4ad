/*
 * Gets and stores API keys per server base URI and user name.
 */
namespace SelveNor
{
	public interface IApiKeyStorage
	{
		string GetApiKey(string baseUri, string userName, string storedKey);
		string StoreApiKey(string baseUri, string userName, string rawKey);
	}
}
