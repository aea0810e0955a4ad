/*
 * Declares a disposable source of shared folders: Open takes a root path and GetFolder returns a
 * folder by path.
 */
using System;

namespace SelveNor {
	public interface ISharedDataProvider : IDisposable {
		void Open(string rootPath);
		ISharedFolder GetFolder(string folderPath);
	}
}
