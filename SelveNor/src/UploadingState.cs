/*
 * Lists seven upload states numbered 0 to 6, with PendingZipping last at 6, after Zipped and
 * Error.
 */
namespace SelveNor {
	public enum UploadingState {
		NotUploaded,
		InProgress,
		Uploaded,
		Canceled,
		Zipped,
		Error,
		PendingZipping,
		/// <summary>
		/// These aliases reuse the seven values, so Enum.ToString may return either spelling.
		/// </summary>
		Waiting = NotUploaded,
		Created = NotUploaded,
		Pending = NotUploaded,
		Uploading = InProgress,
		Running = InProgress,
		Completed = Uploaded,
		Processed = Uploaded,
		Cancelled = Canceled,
		Failed = Error
	}
}
