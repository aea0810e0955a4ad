/*
 * Hands out FileSystemSharedDataFolder objects for subfolders of a root path. Open must set the
 * root before GetFolder is called, and Dispose releases nothing.
 */
using System;
using System.IO;

namespace SelveNor
{
	public sealed class FileSystemSharedDataProvider : ISharedDataProvider, IDisposable
	{
		private string _rootFolderPath;

		public ISharedFolder GetFolder(string folderPath)
		{
			return new FileSystemSharedDataFolder(Path.Combine(_rootFolderPath, folderPath));
		}

		public void Open(string rootPath)
		{
			_rootFolderPath = rootPath;
		}

		public void Dispose()
		{
			/* NOOP */
		}
	}
}
