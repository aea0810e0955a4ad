/*
 * Reads an address as an array of text lines. An absolute URI with a scheme other than file is
 * downloaded with WebClient when internet addresses are allowed. A file URI, or any string that is
 * not an absolute URI, is read from disk, but only when local file system access is allowed and
 * the file exists. In every other case the result is null.
 */
using System;
using System.IO;
using System.Net;

namespace SelveNor {
    public class LocalFileSystemContentDownloader : IFileContentDownloader {
        public bool AllowLocalFileSystem { get; set; }
        /// <summary>
        /// Internet downloads are on by default. Local file access starts off false until it is
        /// set.
        /// </summary>
        private bool allowInternetAddress = true;
        public bool AllowInternetAddresses { get { return allowInternetAddress; } set { this.allowInternetAddress = value; } }

        public string[] DownloadStringContent(string address) {
            Uri uri;
            bool localPath = false;
            string[] result = null;
            if (Uri.TryCreate(address, UriKind.Absolute, out uri)) {
                if (!uri.Scheme.Equals("file", StringComparison.OrdinalIgnoreCase)) {
                    if (this.AllowInternetAddresses) {
                        using (WebClient client = new WebClient()) {
                            // Splitting on both CR and LF leaves empty entries between CRLF pairs,
                            // so "a\r\nb" gives "a", "" and "b".
                            result = client.DownloadString(uri).Split('\r', '\n');
                        }
                    }
                } else {
                    localPath = true;
                    // Turns the file URI into a plain path so that File.Exists and
                    // File.ReadAllLines can use it.
                    address = uri.LocalPath;
                }
            } else {
                // Relative paths and other strings that do not parse as URIs are treated as paths
                // on disk.
                localPath = true;
            }
            if (localPath && this.AllowLocalFileSystem) {
                if (File.Exists(address)) {
                    result = File.ReadAllLines(address);
                }
            }
            return result;
        }
    }
}
