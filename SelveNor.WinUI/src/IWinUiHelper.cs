/*
 * Extends IUiHelper with showing the configuration UI, limited to incomplete or sync items or
 * forced modal, and with getting SharedSettings through a reset handler.
 */
using Infragistics.Win;
using Infragistics.Win.UltraWinEditors;
using Infragistics.Win.UltraWinTabControl;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Messaging;

namespace SelveNor
{
    public interface IWinUiHelper : IUiHelper
    {
        ShowConfigResult ShowConfig(ISettingsProvider settingsProvider, bool incompleteOnly, bool syncOnly, bool forceModal);
        SharedSettings EnsureSettings(IResetHandler handler);
    }
}
