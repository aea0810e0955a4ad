/*
 * Serializable record of one file at the start of an upload: its source path, an element id, an
 * error text and its uploading state.
 */
using System;
using System.Runtime.Serialization;

namespace SelveNor.WCF
{
    [Serializable]
    public struct UploadInitializedStatusFile
    {
        [DataMember]
        public string SourceFilePath { get; set; }

        [DataMember]
        public Guid ElementId { get; set; }

        [DataMember]
        public string Error { get; set; }

        [DataMember]
        public UploadingState State { get; set; }
    }
}
