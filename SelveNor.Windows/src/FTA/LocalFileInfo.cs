/*
 * Wraps a file on local disk behind ILocalFileInfo, exposing its name, path, size and extension
 * and opening it for reading while other processes may still read or write it. PickAttachment
 * matches the file against already-uploaded attachment records. A record is a candidate only when
 * its size and exact file name agree with the file. Only then is the file hashed with that
 * record's algorithm and the hex digest compared to the record's checksum.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace SelveNor.FTA
{
    internal class LocalFileInfo : ILocalFileInfo
    {
        private readonly System.IO.FileInfo _fileInfo;

        public LocalFileInfo(System.IO.FileInfo fileInfo)
        {
            _fileInfo = fileInfo;
        }

        /// <summary>
        /// Maps the record's hash algorithm to a new .NET instance that the caller must dispose;
        /// any value other than SHA1 or SHA256 yields null, which the using block in PickAttachment
        /// accepts.
        /// </summary>
        private static System.Security.Cryptography.HashAlgorithm CreateHashAlgorithm(HashAlgorithm algorithm)
        {
            switch (algorithm)
            {
                case HashAlgorithm.SHA1:
                    return SHA1.Create();
                case HashAlgorithm.SHA256:
                    return SHA256.Create();
                default:
                    return null;
            }
        }

        public UploadedAttachmentInfo PickAttachment(IEnumerable<UploadedAttachmentInfo> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // Read once before the loop; FileInfo.Length throws if the file does not exist.
            long fileSize = _fileInfo.Length;
            // Records are checked in source order and the first match is returned, so hashing
            // happens only for size-and-name candidates.
            foreach (UploadedAttachmentInfo aaInfo in source)
            {
                if (aaInfo.Size == fileSize && String.Equals(FileName, aaInfo.FileName, StringComparison.Ordinal))
                {
                    string hash;

                    using (System.Security.Cryptography.HashAlgorithm hashAlg = CreateHashAlgorithm(aaInfo.HashAlgorithm))
                    {
                        if (hashAlg == null)
                        {
                            hash = null;
                        }
                        else
                        {
                            using (Stream data = System.IO.File.Open(_fileInfo.FullName, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite))
                            {
                                // The digest becomes uppercase hex without separators, e.g. bytes
                                // 0x0A,0xFF give "0A-FF" and then "0AFF"; the comparison below
                                // ignores case.
                                hash = BitConverter.ToString(hashAlg.ComputeHash(data)).Replace("-", String.Empty);
                            }
                        }
                    }

                    if (String.Equals(hash, aaInfo.Checksum, StringComparison.OrdinalIgnoreCase))
                    {
                        return aaInfo;
                    }
                }
            }

            return null;
        }

        public Stream OpenRead()
        {
            return System.IO.File.Open(_fileInfo.FullName, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite);
        }

        public bool Exists
        {
            get { return _fileInfo.Exists; }
        }

        public long Length
        {
            get { return _fileInfo.Length; }
        }

        public string FileName
        {
            get { return _fileInfo.Name; }
        }

        public string FilePath
        {
            get { return _fileInfo.FullName; }
        }

        public string FileExtension
        {
            get { return _fileInfo.Extension; }
        }
    }
}
