/*
 * Turns a list of paths into upload source descriptors, expanding each path that names an existing
 * directory into one entry per file that GetFiles returns and treating any other path as a single
 * file. All path lookups go through the provider given to the constructor, and entries are
 * produced lazily as the caller enumerates.
 */
namespace SelveNor.WCF
{
    using System;
    using System.Collections.Generic;
    using SelveNor.FTA;

    public class FileSourceInfoFactory
    {
        private readonly ILocalFileProvider _fileProvider;

        public FileSourceInfoFactory(ILocalFileProvider fileProvider)
        {
            _fileProvider = fileProvider;
        }

        /// <summary>
        /// Because this is an iterator, the null check runs only when enumeration starts, not when
        /// the method is called. A path that is neither an existing directory nor an existing file
        /// yields nothing.
        /// </summary>
        public IEnumerable<FileSourceInfo> FromFilePaths(IEnumerable<string> filePaths)
        {
            if (filePaths == null)
                throw new ArgumentNullException("filePaths");
            foreach (var path in filePaths)
            {
                var directory = _fileProvider.GetDirectory(path);
                if (directory.Exists)
                {
                    foreach (var file in directory.GetFiles())
                        yield return FromFile(file);
                }
                else
                {
                    var file = _fileProvider.GetFile(path);
                    if (file.Exists)
                        yield return FromFile(file);
                }
            }
        }
        
        static FileSourceInfo FromFile(ILocalFileInfo file)
                                   {
                                       return new FileSourceInfo
                                                  {
                                                      Alias = file.FileName,
                                                      FilePath = file.FilePath,
                                                      ElementId = null
                                                  };
                                   }
    }
}
