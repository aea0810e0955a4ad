/*
 * Selects how to treat a missing local file: allow it, return null, or throw.
 */
namespace SelveNor.FTA {
	public enum LocalFileNotFoundBehavior {
		Allow,
		ReturnNull,
		ThrowFileNotFound
	}
}
