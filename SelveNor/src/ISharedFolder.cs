/*
 * Represents one shared folder: whether it exists and its full name. It opens a file as a stream,
 * lists files by name and extension with a sub-extension variant, and maps a file name to a local
 * path.
 */
using System.Collections.Generic;
using System.IO;

namespace SelveNor {
	public interface ISharedFolder {
		Stream Open(string fileName);
		bool Exists {
			get;
		}
		string FullName {
			get;
		}
		IEnumerable<string> EnumerateFiles(string fileName, string extension);
		IEnumerable<string> EnumerateFilesWithSubExtensions(string fileName, string extension);
		string GetLocalPath(string fileName);
	}
}
