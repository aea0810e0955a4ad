using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Xml;

namespace SelveNor.FTA
{
    /// <summary>
    /// List of uploaded attachments
    /// </summary>
    [Serializable]
    [XmlRoot("attachments")]
    public class UploadedAttachments
    {
        /// <summary>
        /// Gets or Sets the Attachments collection
        /// </summary>
        [XmlElement("attachment")]
        public UploadedAttachmentInfo[] Attachments { get; set; }
    }

    /// <summary>
    /// List of uploaded chunks
    /// </summary>
    [Serializable]
    [XmlRoot("chunks")]
    public class ChunkData
    {
        /// <summary>
        /// Gets or Sets the Chunks collection
        /// </summary>
        [XmlElement("chunk")]
        public ChunkInfoElement[] Chunks { get; set; }
    }
}
