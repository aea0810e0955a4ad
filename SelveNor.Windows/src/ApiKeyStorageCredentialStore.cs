/*
 * Keeps API keys in the credential store rather than in the caller's own storage. StoreApiKey
 * saves the raw key under a target built from the base URI and hands back a fixed marker for the
 * caller to keep. GetApiKey reads the key back only when given that marker, and otherwise returns
 * an empty string. Both methods reuse one credential object, setting its target and user name
 * before each Save or Load.
 */
using System;

namespace SelveNor
{
	public class ApiKeyStorageCredentialStore : IApiKeyStorage
	{
		private const String MARK_PREFIX = "SELVENOR_WINAPI_V2";

		private readonly CredentialStore.Credential credential = new CredentialStore.Credential
		{
			Type = CredentialStore.CredentialType.Generic,
			PersistanceType = CredentialStore.PersistanceType.Enterprise
		};

		public string GetApiKey(string baseUri, string userName, string storedKey)
		{
			if (storedKey == MARK_PREFIX)
			{
				credential.Target = LFTarget(baseUri);
				credential.Username = userName;
				credential.Load();
				return credential.Password;
			}
			return "";
		}

		private static string LFTarget(string baseUri)
		{
			return "SELVENOR_WINAPI_V2_" + baseUri;
		}

		public string StoreApiKey(string baseUri, string userName, string rawKey)
		{
			credential.Target = LFTarget(baseUri);
			credential.Username = userName;
			credential.Password = rawKey;
			credential.Save();

			return MARK_PREFIX;
		}
	}
}
