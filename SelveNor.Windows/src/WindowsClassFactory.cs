/*
 * Keeps a shared static instance that builds one file settings provider around its own settings
 * worker and exposes both through read-only properties.
 */
using SelveNor.FTA;
using SelveNor.Settings;

namespace SelveNor
{
	// ReSharper disable once InconsistentNaming
	public class WindowsClassFactory
	{
		private static readonly WindowsClassFactory instance = new WindowsClassFactory();

		private readonly SettingsProviderFile _settingsProvider;
		private readonly SettingsProviderWorker _settingsProviderWorker = new SettingsProviderWorker();

		public static WindowsClassFactory Instance
		{
			get { return instance; }
		}

		public WindowsClassFactory()
		{
			// Field initializers run before this body, so the worker passed here already exists
			// and is the same object the worker property returns.
			_settingsProvider = new SettingsProviderFile(_settingsProviderWorker);
		}

		/// <summary>
		///   Gets the settingsprovider
		/// </summary>
		public SettingsProviderFile SettingsProvider
		{
			get { return _settingsProvider; }
		}

		/// <summary>
		///   Gets the settings provider worker
		/// </summary>
		public SettingsProviderWorker SettingsProviderWorker
		{
			get { return _settingsProviderWorker; }
		}
	}
}
