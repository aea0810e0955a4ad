namespace SelveNor {
	/// <summary>
	/// The error code of a failed upload attempt.
	/// </summary>
	public enum UploadErrorCode {
		/// <summary>
		/// None is the default value and means no error.
		/// </summary>
		None,
		InvalidApiKey,
		NoApiKey,
		InvalidUrl,
		InvalidPassword,
		ApiDisabled,
		ResourceNotFound,
		UnknownError,
		TokenExpired,
		AccessDenied,
		InvalidEmail,
		AccessTokenExpired,
		NotAuthorized = InvalidApiKey,
		NotFound = ResourceNotFound,
		Forbidden = ApiDisabled,
	}
}
