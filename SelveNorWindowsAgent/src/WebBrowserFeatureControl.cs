using Microsoft.Win32;

namespace SelveNor.Windows
{
	/// <summary>
	/// Makes the Internet Explorer browser control run in the current IE mode for this program,
	/// instead of the IE 7 emulation it uses by default.
	/// </summary>
	internal static class WebBrowserFeatureControl
	{
		private const string BrowserEmulationKey = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
		private const int InternetExplorer11 = 11001;

		public static void SetBrowserFeatureControl(string exeName)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(BrowserEmulationKey))
			{
				key.SetValue(exeName, InternetExplorer11, RegistryValueKind.DWord);
			}
		}
	}
}
