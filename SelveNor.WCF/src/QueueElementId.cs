/*
 * Data contract that pairs an element Guid with a session Guid.
 */
using System;
using System.Runtime.Serialization;

namespace SelveNor.WCF
{
    [DataContract]
    public struct QueueElementId
    {
        [DataMember]
        public Guid ElementId { get; set; }

        [DataMember]
        public Guid SessionId { get; set; }
    }
}
