namespace SelveNor
{
	/// <summary>
	/// Settings provider whose Save can be switched off, so changes stay in memory only.
	/// </summary>
	public interface ISettingsNoSave
	{
		/// <summary>
		/// When true, Save writes nothing.
		/// </summary>
		bool NoSave { get; set; }
	}
}
