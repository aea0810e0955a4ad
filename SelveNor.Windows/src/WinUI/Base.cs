namespace SelveNor.WinUI.Base
{
	/// <summary>
	/// Named by the Messages aliases in this assembly. The message texts themselves are read from
	/// SelveNor.Messages, which the code inside namespace SelveNor resolves first.
	/// </summary>
	public static class Messages
	{
	}

	/// <summary>
	/// Named by the WinUiSettings aliases in this assembly; no members are read through it.
	/// </summary>
	public static class Settings
	{
	}
}
