namespace SelveNor
{
	/// <summary>
	/// The job Worker runs; chosen by a command word or a mode switch. None is set by help, so
	/// nothing runs.
	/// </summary>
	public enum WorkerMode
	{
		None,
		UploadAndSend,
		FileRequest,
		FileDropAnonymous,
		FileDropAuthenticated,
		FileLink,
		Download,
		GetApiKey
	}
}
