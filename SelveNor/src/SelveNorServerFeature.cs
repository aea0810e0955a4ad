/*
 * Names server capabilities as sequential values 0 to 14, not powers of two.
 */
namespace SelveNor {
	public enum SelveNorServerFeature {
		ValidateRecipients,
		AutoEncodeHtml,
		SecureMessage,
		PrivateMessage,
		UnattachedFiles,
		FileHashSHA256,
		SupportsUtf8mb4,
		AttachmentInfo,
		BinaryUploads,
		AttachmentScanInfo,
		AttachmentProcessedFlag,
		FileChunkState,
		UniformUploadUrl,
		MessageAttachmentUrl,
		ShowSecureDownloads,
		/// <summary>
		/// This alias of AttachmentInfo shares its value of 7.
		/// </summary>
		GetAttachmentInfo = AttachmentInfo,
	}
}
