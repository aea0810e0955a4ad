namespace SelveNor {
	/// <summary>
	/// Identifies the type of the request.
	/// </summary>
	public enum RequestType {
		/// <summary>
		/// This is a normal request and no special action is required.
		/// </summary>
		NormalRequest,

		/// <summary>
		/// This request is for uploading attachment(s) to the
		/// SelveNor server; there may be little or no data in
		/// the request content.
		/// </summary>
		UploadAttachments,

		/// <summary>
		/// This is an attempt to connect to the server; the
		/// request content will be largely empty.
		/// </summary>
		TryConnectAttempt,

		/// <summary>
		/// This is the last retry of TryConnectAttempt.
		/// </summary>
		TryConnectLastAttempt,

		ShortAuthenticate = TryConnectAttempt,

		ActualAuthenticate = TryConnectLastAttempt,
	}
}
