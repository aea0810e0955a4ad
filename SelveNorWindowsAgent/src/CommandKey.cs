namespace SelveNor
{
	/// <summary>
	/// Commands a queue row raises for its file.
	/// </summary>
	public enum CommandKey
	{
		Delete,
		SendMail
	}
}
