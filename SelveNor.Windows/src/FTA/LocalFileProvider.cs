/*
 * Creates local file and directory wrappers from path strings, returning null instead of a wrapper
 * for null or empty paths; a directory wrapper lists its top-level files lazily as LocalFileInfo
 * objects.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SelveNor.FTA
{
    internal class LocalFileProvider : ILocalFileProvider
    {
        public ILocalFileInfo GetFile(string sourceFilePath)
        {
            return !String.IsNullOrEmpty(sourceFilePath) ? new LocalFileInfo(new FileInfo(sourceFilePath)) : null;
        }

        public IDirectoryFileInfo GetDirectory(string sourceDirectoryPath)
        {
            return !String.IsNullOrEmpty(sourceDirectoryPath) ? new LocalDirectoryFileInfo(new DirectoryInfo(sourceDirectoryPath)) : null;
        }
    }

    internal class LocalDirectoryFileInfo : IDirectoryFileInfo
    {
        private readonly DirectoryInfo _info;

        public LocalDirectoryFileInfo(DirectoryInfo di)
        {
            _info = di;
        }

        public bool Exists
        {
            get { return _info.Exists; }
        }

        public IEnumerable<ILocalFileInfo> GetFiles()
        {
            // Deferred: the directory is read only when the caller iterates, so a missing
            // directory fails there rather than when GetFiles is called.
            foreach (FileInfo f in _info.EnumerateFiles())
            {
                yield return new LocalFileInfo(f);
            }
        }
    }
}
