/*
 * Describes one file to upload as a data contract: its path, an optional element id, and a display
 * alias derived from the path through the local file provider.
 */
using System;
using System.Runtime.Serialization;
using SelveNor.FTA;

namespace SelveNor.WCF
{
    [DataContract]
    public struct FileSourceInfo
    {
        private Guid? _elementId;
        private string _filePath;
        private string _alias;

        /// <summary>
        /// Provides the source of each file.
        /// </summary>
        public FileSourceInfo(string path) : this(path, null)
        {
        }
        public FileSourceInfo(string path, Guid? id)
        {
            _filePath = path;
            _alias = GetFileName(path);
            _elementId = id;
        }

        /// <remarks />
        [DataMember]
        public Guid? ElementId { get { return _elementId; } set { _elementId = value; } }

        /// <remarks />
        [DataMember]
        public string FilePath { get { return _filePath; } set { _filePath = value; } }

        private static string GetFileName(string filePath)
        {
            return ClassFactory.Instance.CreatePolicy<ILocalFileProvider>().GetFile(filePath).FileName;
        }

        /// <summary>
        /// A null or empty alias is never returned as such: it is recomputed from the current
        /// FilePath on each read, so clearing it brings back the derived name.
        /// </summary>
        [DataMember]
        public string Alias { get { return string.IsNullOrEmpty(_alias) ? GetFileName(FilePath) : _alias; } set { _alias = value; } }
    }
}
