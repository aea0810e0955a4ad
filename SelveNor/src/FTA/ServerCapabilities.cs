namespace SelveNor.FTA
{
	/// <summary>
	/// What a server reports about how users log on to it: whether it reports capabilities at all
	/// (a server that uses session keys and web log-on), its SAML support, the relative paths of
	/// its web and SAML log-on and log-out pages, and whether its API is enabled.
	/// </summary>
	public class ServerCapabilities
	{
		public bool Supported { get; set; }
		public ServerSAML SAML { get; set; }
		public string WebAuthUrl { get; set; }
		public string WebLogoutUrl { get; set; }
		public string SamlAuthUrl { get; set; }
		public string SamlLogoutUrl { get; set; }
		public bool ApiEnabled { get; set; }
	}
}
