/*
 * Gives a SAML support level from 0 to 2, and every later name aliases one of these.
 */
namespace SelveNor {
	public enum ServerSAML {
		Unsupported,
		Supported,
		Required,
		NotSupported = Unsupported,
		Disabled = Unsupported,
		CheckCapabilities = Supported,
		Enabled = Required
	}
}
