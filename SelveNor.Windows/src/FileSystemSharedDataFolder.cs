/*
 * Exposes one directory on disk as a shared folder. Paths are built by joining file names to the
 * directory's full path, and file lists come from a top-level search that returns bare names. Open
 * returns a read-only stream that lets other handles keep writing, or null when the file is
 * absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace SelveNor
{
	public class FileSystemSharedDataFolder : ISharedFolder
	{
		private readonly DirectoryInfo _folder;

		public FileSystemSharedDataFolder(string folderPath)
		{
			_folder = new DirectoryInfo(folderPath);
		}

		public string GetLocalPath(string fileName)
		{
			return Path.Combine(_folder.FullName, fileName);
		}

		public string FullName
		{
			get { return _folder.FullName; }
		}

		public IEnumerable<string> EnumerateFilesWithSubExtensions(string fileName, string extension)
		{
			// With fileName "data" and extension "log", the pattern becomes "data.*.log", so the
			// wildcard sits between the name and the extension.
			return EnumerateFiles(fileName, "*." + extension.TrimStart('.'));
		}

		public IEnumerable<string> EnumerateFiles(string fileName, string extension)
		{
            if (extension == null)
                throw new ArgumentNullException("extension");
			// Only file names are returned, not full paths; subdirectories are not searched.
			return from file in _folder.EnumerateFiles(fileName + "." + extension.TrimStart('.'), SearchOption.TopDirectoryOnly)
				   select file.Name;
		}

		public bool Exists
		{
			get { return _folder.Exists; }
		}

		public Stream Open(string fileName)
		{
			var file = new FileInfo(GetLocalPath(fileName));
			return file.Exists ? file.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite) : null;
		}
	}
}
