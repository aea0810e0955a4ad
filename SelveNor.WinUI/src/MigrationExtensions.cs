using System.IO;

using System.Collections.Generic;
using SelveNor.WCF;

namespace SelveNor
{
    public static class MigrationExtensions
    {
        /// <summary>
        /// Returns the file itself if the path names a file, otherwise the files of the folder it names.
        /// </summary>
        public static IEnumerable<FileInfo> EnumerateFiles(this FileSourceInfo file)
        {
            var filePath = file.FilePath;
            var fix = new FileInfo(filePath);
            // An existing file wins over a folder of the same path; a path naming neither yields
            // nothing. Subfolders are not searched.
            if (fix.Exists) { yield return fix; yield break; }

            var d1 = new DirectoryInfo(filePath);
            if (!d1.Exists) { yield break; }
            foreach (var fi in d1.GetFiles()) { yield return fi; }
        }
    }
}
