/*
 * Options for sending a message: expiry by download count or time, a security option, recipient
 * notification and privacy.
 */
using System;

namespace SelveNor.FTA
{
	public struct SendMessageOptions
	{
	    public Int32 ExpiresAfterDownloads { get; set; }
		public DateTime? ExpiresAt { get; set; }
		public SecureOption? SecureOption { get; set; }
		public NotifyRecipientMode NotifyRecipients { get; set; }
		public bool PrivateMessage { get; set; }
	}
}
