/*
 * Data contract of per-upload options: an expiry time, an expiry after a number of downloads, a
 * security option, a private-message flag and a recipient notification mode. ToSendMessageOptions
 * copies these options into a new SendMessageOptions.
 */
using System;
using System.Runtime.Serialization;
using SelveNor.FTA;

namespace SelveNor.WCF
{
    [DataContract]
    public struct UploadOptions
    {
        /// <remarks />
        [DataMember]
        public DateTime ExpiresAt { get; set; }

        /// <remarks />
        [DataMember]
        public int ExpiresAfterDownloads { get; set; }

        /// <remarks />
        [DataMember]
        public SecureOption SecureOptions { get; set; }

        /// <remarks />
        [DataMember]
        public bool PrivateMessage { get; set; }
        
        /// <remarks/>
        [DataMember]
        public NotifyRecipientMode NotifyRecipientMode { get;set; }

        /// <summary>
        /// Copies the values field by field; only SecureOptions and NotifyRecipientMode change
        /// name, becoming SecureOption and NotifyRecipients.
        /// </summary>
        public SendMessageOptions ToSendMessageOptions()
        {
            return new SendMessageOptions
            {
                ExpiresAt = ExpiresAt,
                SecureOption = SecureOptions,
                NotifyRecipients = NotifyRecipientMode,
                ExpiresAfterDownloads = ExpiresAfterDownloads,
                PrivateMessage = PrivateMessage
            };
        }
    }
}
