/*
 * Provides the current shared settings, updates them from server responses, saves them and exposes
 * an event for settings updates.
 */
using System;

namespace SelveNor
{
	#region interface ISettingsProvider

	public interface ISettingsProvider
	{
		SharedSettings CurrentSettings { get; }
		void UpdateFromServerResponse(IResponseContentParser response, Uri requestUri);
		ISettingsProviderWorker SettingsWorker { get; }
		void Save();
		event EventHandler SettingsUpdated;
		ISharedDataProvider SharedDataProvider { get; }
	}
	#endregion

	#region interface ISettingsProviderWorker

	/// <summary>
	/// A worker that applies an update to the given settings.
	/// </summary>
	public interface ISettingsProviderWorker
	{
		void Update(SharedSettings settings);
	}
	#endregion
}
