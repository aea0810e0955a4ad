/*
 * Gives the outcome of showing configuration, where OK, NotShown and Cancel alias the first three
 * values.
 */
namespace SelveNor {
	public enum ShowConfigResult {
		ConfigChanged,
		ConfigNotChanged,
		UserCanceled,
		OK = ConfigChanged,
		NotShown = ConfigNotChanged,
		Cancel = UserCanceled
	}
}
