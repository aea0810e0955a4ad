/*
 * Tests for and performs automatic sign-in from settings, each taking a UI-permission flag.
 */
namespace SelveNor.FTA {
	public interface ISettingsValidatorService {
		void AttemptAutoSignIn(ISettingsProvider settingsProvider, bool withUiPermission);
		bool CanAttemptAutoSignIn(ISettingsProvider settingsProvider, bool withUiPermission);
	}
}
