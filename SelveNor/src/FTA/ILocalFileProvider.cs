/*
 * Maps path strings to the file and directory abstractions declared alongside it.
 */
namespace SelveNor.FTA {
	public interface ILocalFileProvider {
		ILocalFileInfo GetFile(string sourceFilePath);
		IDirectoryFileInfo GetDirectory(string sourceDirectoryPath);
	}
}
