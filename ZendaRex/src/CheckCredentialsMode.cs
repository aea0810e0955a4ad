namespace SelveNor
{
	/// <summary>
	/// How Worker checks the credentials before the job. NoCheck is None: no credential check,
	/// only Init.
	/// </summary>
	public enum CheckCredentialsMode
	{
		None,
		NoCheck = None,
		InitWithKey,
		Logon
	}
}
