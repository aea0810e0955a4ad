/*
 * Data contract that carries To, Cc and Bcc address arrays and a sender string for a message.
 */
using System.Runtime.Serialization;

namespace SelveNor.WCF
{
    [DataContract]
    public struct RecipientsInfo
    {
        [DataMember]
        public string[] To { get; set; }

        [DataMember]
        public string[] Cc { get; set; }

        [DataMember]
        public string[] Bcc { get; set; }

        [DataMember]
        public string Sender { get; set; }
    }
}
