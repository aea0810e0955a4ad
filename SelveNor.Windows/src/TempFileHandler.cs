using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace SelveNor
{
    /// <summary>
    /// Owns one folder under the system temp path, which it empties on construction and deletes on
    /// disposal.
    /// </summary>
    public class TempFileHandler : IDisposable, ITempFileHandler
    {
        private readonly string _tempPath;
        
        public static string DefaultSubfolder()
        {
            // A configured subfolder name wins; otherwise the entry assembly name plus ".dir" is
            // used, so "Uploader.exe" gives "Uploader.dir".
            string folderName = Utils.EnvironmentInfo.TempSubfolder;
            if (string.IsNullOrEmpty(folderName))
            {
                folderName = Assembly.GetEntryAssembly().GetName().Name + ".dir";
            }
            return folderName;
        }
        
        // Creates a temp directory based on the executable path.
        public TempFileHandler()
            : this(DefaultSubfolder())
        {
        }
        
        // Creates a temp directory based on the specified name.
        public TempFileHandler(string subfolderName)
        {
            _tempPath = Path.Combine(Path.GetTempPath(), subfolderName);
            // Starts from an empty folder so files left by an earlier run cannot collide with new
            // names.
            ClearFolder(true);
        }

        // Gets a unique temp file path in the temp folder of the application.
        public string CreateTempFilePath(string fileName)
        {
            return CreateTempFilePath(null, fileName);
        }
        
        /// <summary>
        /// Gets a new temp filepath to an existing file.
        /// Create a new directory with targetFolderName under the temp directory
        /// maintained by TempFileHandler. Automatically add a serial number
        /// to the file name until we find a file that does not exist.
        /// </summary>
        /// <param name="targetFolderName">Name of the folder to create and add file.</param>
        /// <param name="fileName">The name of the file with extension. Do not include any folders here.</param>
        /// <returns></returns>
        public string CreateTempFilePath(string targetFolderName, string fileName)
        {
            var tempPath = _tempPath;
            // A null or empty folder name puts the file directly in the private temp folder.
            if (!String.IsNullOrEmpty(targetFolderName))
            {
                tempPath = Path.Combine(tempPath, targetFolderName);
            }
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }
            
            string name = Path.GetFileNameWithoutExtension(fileName);
            string ext = Path.GetExtension(fileName);

            int serial = 1;
            while (true)
            {
                // The first try has no suffix, so "report.pdf" gives "report.pdf", then
                // "report_2.pdf", "report_3.pdf" and so on.
                var filePath = Path.Combine(tempPath, (serial > 1 
                                    ? name + "_" + serial.ToString(CultureInfo.InvariantCulture)
                                    : name) + ext);
                // A name taken by a directory counts as used too. At serial 100 the path is
                // returned even if it exists, so the loop always ends.
                if (serial >= 100 || !File.Exists(filePath) && !Directory.Exists(filePath))
                {
                    return filePath;
                }
                serial++;
            }
        }
        
        // Clear the private temp folder, removing all files and recreate it needed.
        private void ClearFolder(bool create)
        {
            // A plain file with the folder's name would prevent the folder from being created.
            if (File.Exists(_tempPath))
            {
                File.Delete(_tempPath);
            }
            
            if (Directory.Exists(_tempPath))
            {
                foreach (string file in Directory.GetFiles(_tempPath, "*.*", SearchOption.AllDirectories))
                {
                    File.Delete(file);
                }
                
                // Files go first, then each subfolder is removed recursively.
                foreach (string folder in Directory.GetDirectories(_tempPath))
                {
                    Directory.Delete(folder, true);
                }
                
                // When create is true the emptied folder is kept; otherwise it is removed as well.
                if (!create)
                {
                    Directory.Delete(_tempPath, true);
                }
            }
            else 
            {
                if (create)
                {
                    Directory.CreateDirectory(_tempPath);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose([SuppressMessage("Microsoft.Design", "CA1801:ReviewUnusedParameters", MessageId = "isDisposing", Justification = "Generated code")] bool isDisposing)
        {
            try
            {
                // Only IOException and UnauthorizedAccessException are caught; other exceptions
                // still propagate, also from the finalizer.
                ClearFolder(false);
            }
            catch (IOException)
            {
                // If we can not delete the temp directory we just ignore this.
                // Later upgrades of the application or the external tools
                // will suffer from this, but that is not our problem right now.
            }
            catch (UnauthorizedAccessException)
            {
                // A read-only or locked entry is ignored the same way.
            }
        }

        ~TempFileHandler()
        {
            Dispose(false);
        }
    }
}
