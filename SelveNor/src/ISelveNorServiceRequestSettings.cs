/*
 * Adds to the service data the import of other settings data, policy lookups, the API version and
 * feature checks, the chunk length and text sanitizing.
 */
namespace SelveNor
{
	#region interface ISelveNorServiceRequestSettings

	/// <summary>
	/// Interface to access service main data.
	/// </summary>
	public interface ISelveNorServiceRequestSettings : ISelveNorServiceRequestSettingsData
	{
		void Import(ISelveNorServiceRequestSettingsData data);
		bool? GetBoolPolicySetting(string keyName);
		int? GetIntPolicySetting(string keyName);
		ISharedSettingsValueProvider Settings {get;}
		int ApiVersion { get; set; }
		bool IsFeatureSupported(SelveNorServerFeature feature);
		long? ChunkLengthToUpload { get; }
		string Sanitize(string value, TextMode textMode);
	}

	#endregion
}
