using System;
using System.Runtime.Serialization;

namespace SelveNor
{
    /// <summary>
    /// Options of a file link; a null value leaves the choice to the server.
    /// </summary>
    [DataContract]
    [Serializable]
    public struct FileLinkParameters
    {
        [DataMember]
        public bool? RequireAuthentication { get; set; }

        [DataMember]
        public bool? RequestDownloadReceipt { get; set; }

        [DataMember]
        public string Password { get; set; }
    }
}
