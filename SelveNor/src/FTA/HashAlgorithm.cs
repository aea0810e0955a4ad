/*
 * Names two hash choices: SHA1 is 0 and SHA256 is 1.
 */
namespace SelveNor.FTA {
	public enum HashAlgorithm {
		SHA1,
		SHA256
	}
}
