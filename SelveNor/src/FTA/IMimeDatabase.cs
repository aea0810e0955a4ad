/*
 * Looks up a MIME type string from either an extension or a whole file path.
 */
namespace SelveNor.FTA {
	public interface IMimeDatabase {
		string GetMimeTypeByExtension(string fileExtension);
		string GetMimeTypeByFilePath(string filePath);
	}
}
