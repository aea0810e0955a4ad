namespace SelveNor {
	/// <summary>
	/// Zipped is a separate state after an item has been packed into an archive.
	/// </summary>
	public enum UploadingState {
		NotUploaded,
		InProgress,
		Uploaded,
		Canceled,
		Zipped
	}
}
