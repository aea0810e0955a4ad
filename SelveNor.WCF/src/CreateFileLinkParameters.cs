using System;
using System.Runtime.Serialization;

namespace SelveNor.WCF
{
    /// <summary>
    /// Data contract for requesting a file link for one attachment, with its expiry and link
    /// parameters.
    /// </summary>
    [Serializable]
    public class CreateFileLinkParameters
    {
        /// <remarks /> serialized for wcf.
        [DataMember]
        public string AttachmentId { get; set; }

        /// <remarks /> serialized for wcf.
        [DataMember]
        public DateTime Expiration { get; set; }

        /// <remarks /> serialized for wcf.
        [DataMember]
        public FileLinkParameters FileLinkParameters { get; set; }
    }
}
