/*
 * Declares a callback that takes a file path and returns a flag.
 */
namespace SelveNor.FTA {
	public delegate bool CancelUploadHandler(string filePath);
}
