using System;
using System.Runtime.Serialization;

namespace SelveNor
{
    /// <summary>
    /// Footnote text returned by the server for a sent message, as plain text and as HTML.
    /// </summary>
    [DataContract]
    [Serializable]
    public struct FootnoteInfo
    {
        [DataMember]
        public string Plaintext { get; set; }

        [DataMember]
        public string Html { get; set; }

        public override string ToString()
        {
            return Plaintext ?? Html;
        }
    }
}
