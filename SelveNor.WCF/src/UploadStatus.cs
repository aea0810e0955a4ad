/*
 * Status data contracts: a global upload rate, and a per-session record of queued bytes, batch
 * outcome, session status, an optional footnote and per-file statuses.
 */
using System.Runtime.Serialization;

namespace SelveNor.WCF
{
    [DataContract]
    public struct UploadStatusGlobal
    {
        [DataMember]
        public long BytesPerSecond { get; set; }
    }

    [DataContract]
    public struct UploadStatusSession
    {
        [DataMember]
        public System.Guid SessionId { get; set; }
        
        [DataMember]
        public long BytesQueuedBeforeUpload { get; set; }

        [DataMember]
        public bool BatchSent { get; set; }

        [DataMember]
        public string BatchError { get; set; }

        [DataMember]
        public UploadStatusSessionStatus Status { get; set; }

        /// <summary>
        /// Nullable, so a session can carry no footnote.
        /// </summary>
        [DataMember]
        public FootnoteInfo? Footnote { get; set; }

        [DataMember]
        public UploadStatusFile[] Files { get; set; }
    }
}
