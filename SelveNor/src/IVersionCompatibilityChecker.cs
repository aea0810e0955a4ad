/*
 * Decides whether version text from an environment suits an application module.
 */
namespace SelveNor {
	public interface IVersionCompatibilityChecker {
		bool IsCompatible(IEnvironmentInformation source, string versionInformation, AppModule module);
	}
}
