/*
 * Data contract that bundles recipients, a subject and an HTML body for a message to send.
 */
using System.Runtime.Serialization;

namespace SelveNor.WCF
{
    [DataContract]
    public struct SendMessageInfo
    {
        [DataMember]
        public RecipientsInfo Recipients { get; set; }
        [DataMember]
        public string Subject { get; set; }
        [DataMember]
        public string HtmlBody { get; set; }
    }
}
