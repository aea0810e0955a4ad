/*
 * Looks up a MIME type for a file extension in the Windows registry's HKEY_CLASSES_ROOT, falling
 * back to application/octet-stream when the extension is empty, unregistered or has no Content
 * Type value, and traces which outcome occurred.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace SelveNor.FTA
{
    internal class MimeDatabase : IMimeDatabase
    {
        private const string DefaultMimeType = "application/octet-stream";

        public string GetMimeTypeByExtension(string fileExtension)
        {
            string type = null;
            if (!String.IsNullOrEmpty(fileExtension))
            {
                // Registry extension keys include the dot, so "pdf" becomes ".pdf" before lookup.
                if (fileExtension[0] != '.')
                {
                    fileExtension = "." + fileExtension;
                }

                using (RegistryKey localKey = Registry.ClassesRoot)
                {
                    using (RegistryKey fileKey = localKey.OpenSubKey(fileExtension, false))
                    {
                        if (fileKey != null)
                        {
                            type = (string)fileKey.GetValue("Content Type", DefaultMimeType);
                        }
                    }
                }
            }

            if (String.IsNullOrEmpty(type))
            {
                Utils.TraceVerbose(Utils.Format("MIME type not found for extension '{0}'", fileExtension));
                return DefaultMimeType;
            }

            Utils.TraceVerbose(Utils.Format("MIME type {1} found for extension {0}", fileExtension, type));
            return type;
        }

        public string GetMimeTypeByFilePath(string filePath)
        {
            // Path.GetExtension returns an empty string for a path without an extension, which
            // leads to the default type.
            return GetMimeTypeByExtension(Path.GetExtension(filePath));
        }
    }
}
