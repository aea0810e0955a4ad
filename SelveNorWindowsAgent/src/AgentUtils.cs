using System.Windows.Forms;
using SelveNor.WinUI;
using SelveNor.WinUI.Localization;

namespace SelveNor
{
	/// <summary>
	/// Localization of the agent's controls; its texts are the AgentStrings resources.
	/// </summary>
	internal static class AgentUtils
	{
		public static ControlLocalizationHelper Localize(Control control)
		{
			return WindowsFormUtilities.Localize(control, typeof(AgentStrings));
		}

		public static string GetResourceString(string name)
		{
			return LocalizationFactory.Instance.GetLocalization(typeof(AgentStrings)).GetString(name);
		}
	}
}
