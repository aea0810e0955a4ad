namespace SelveNor
{
	#region interface ISelveNorerviceRequestSettings

	/// <summary>
	/// Interface to access service main data.
	/// </summary>
	public interface ISelveNorerviceRequestSettings : ISelveNorerviceRequestSettingsData
	{
		/// <summary>
		/// Copies request data from another settings source into this one.
		/// </summary>
		void Import(ISelveNorerviceRequestSettingsData data);
		bool? GetBoolPolicySetting(string keyName);
		int? GetIntPolicySetting(string keyName);
		ISharedSettingsValueProvider Settings {get;}
		/// <summary>
		/// Compared against thresholds such as 30446 to choose response formats.
		/// </summary>
		int ApiVersion { get; set; }
		bool IsFeatureSupported(SelveNorerverFeature feature);
		/// <summary>
		/// Null means no chunk size is configured.
		/// </summary>
		long? ChunkLengthToUpload { get; }
		string Sanitize(string value, TextMode textMode);
	}

	#endregion
}
