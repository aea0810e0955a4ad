using System;
using System.Runtime.Serialization;

namespace SelveNor
{
    /// <summary>
    /// An attachment already on the server, offered to be sent again.
    /// </summary>
    [DataContract]
    [Serializable]
    public struct ResendFileInfo
    {
        [DataMember]
        public string AttachmentId { get; set; }

        [DataMember]
        public string Alias { get; set; }

        [DataMember]
        public long FileSize { get; set; }

        [DataMember]
        public DateTime? CreatedAt { get; set; }

        public bool IsEmpty => string.IsNullOrEmpty(AttachmentId);
    }
}
