/*
 * Implements the UI helper for Windows Forms. It shows errors through FormUtils and makes sure the
 * connection settings are complete: first by trying automatic sign-in, then by showing the
 * configuration dialog, and it throws if they are still incomplete. At startup it registers the
 * skin factories, the UI culture and the shell-icon policy. ShowConfig runs its dialogs through
 * FormUtils' UI-thread helper. It opens the options form while the settings are complete and the
 * configuration form otherwise. A background caller that asks for a synchronous result is blocked
 * until the dialog work has finished.
 */
#region usings

using System;
using System.Threading;
using System.Windows.Forms;
using SelveNor.WinUI.Skins;

#endregion

namespace SelveNor
{
    #region Using Directives

    #endregion

    /// <summary>
    /// Summary description for UiHelper.
    /// </summary>
    public class UiHelperWinForm : IWinUiHelper, IUiHelper
    {
        /// <summary>
        /// Displays a notification dialog with the message.
        /// </summary>
        /// <param name="message"></param>
        public void UiNotifyError(string message)
        {
            FormUtils.ShowEx(null, message);
        }

        /// <summary>
        /// Displays a notification dialog with the exception.
        /// </summary>
        /// <param name="ex"></param>
        public void UiNotifyError(Exception ex)
        {
            FormUtils.ShowEx(null, ex);
        }

        /// <summary>
        /// Ensures complete connection settings, showing the configuration dialog when needed.
        /// </summary>
        public SharedSettings EnsureSettings(IResetHandler handler = null)
        {
            var prov = MigrationUtils.Instance.SettingsProvider;
            SharedSettings settings = prov.CurrentSettings;
            // Settings that are already complete are returned at once, without sign-in, a dialog
            // or a handler reset.
            if (!settings.HasFullConnectionInfoAndKeys(CheckCredentialsLevel.Complete))
            {
                MigrationUtils.Instance.AttemptAutoSignIn(false);
                // This checks the same settings object as before, so it sees the sign-in result
                // only if that call updated this object in place.
                if (!settings.HasFullConnectionInfoAndKeys(CheckCredentialsLevel.Complete))
                {
                    ShowConfigResult result = MigrationUtils.Instance.DisplayConfigDialog(true);
                    // The settings are read again from the provider, so the check sees whatever
                    // object the provider holds once the dialog has closed.
                    settings = prov.CurrentSettings;
                    if (!settings.HasFullConnectionInfoAndKeys(CheckCredentialsLevel.Complete))
                    {
                        // A cancelled dialog and a dialog that ended without valid credentials
                        // lead to different localized messages.
                        if (result == ShowConfigResult.Cancel)
                            throw new TransparentException(Utils.LocalizeString(Messages.UserCanceled));
                        throw new TransparentException(Utils.LocalizeString(Messages.NotValidUsername));
                    }
                }
                // The handler is reset only when the settings had to be completed here.
                if (handler != null)
                    handler.Reset();
            }

            return settings;
        }

        public static void Register()
        {
            SelveNor.WinUI.Skins.WindowsFormsSkinFactory.Register();
            SelveNor.WinUI.Skins.InfragisticsFormSkinFactory.Register();

            // The UI culture is set after both skin factories have been registered.
            MigrationUtils.Instance.SettingsLoader.SetUiCulture();

            // If the policy is not set, shell icons are enabled in 32-bit processes and disabled
            // in 64-bit ones.
            ShellIcon.EnableGetIcon = MigrationUtils.Instance.CurrentSettings
                .GetBoolPolicySetting("EnableShellIcons").GetValueOrDefault(!Environment.Is64BitProcess);
        }

        /// <summary>
        /// Shows the options dialog when settings are complete, otherwise the configuration dialog
        /// </summary>
        /// <returns>OK if ok was pressed</returns>
        public ShowConfigResult ShowConfig(ISettingsProvider settingsProvider, bool incompleteOnly, bool syncOnly, 
            bool forceModal)
        {
            // The callback writes these captured locals when it finishes. NotShown remains when
            // incompleteOnly returns early on complete settings.
            ShowConfigResult result = ShowConfigResult.NotShown;
            bool actionDone = false;
            FormUtils.ExecuteOnUiThreadWithDirectOption(new SendOrPostCallback((obj) =>
            {
                ShowConfigResult showResult = ShowConfigResult.Cancel;
                try
                {
                    // The loop keeps reopening the options form while the settings stay complete.
                    // Retry sets showResult to OK, so a later cancel still reports OK; for
                    // example, Retry and then Cancel gives OK. If the settings become incomplete
                    // after a Retry, the loop exits and the configuration form is shown instead.
                    while (settingsProvider.CurrentSettings.HasFullConnectionInfoAndKeys(CheckCredentialsLevel.Complete))
                    {
                        if (incompleteOnly)
                            return;

                        using (frmOptions optionsForm = new frmOptions())
                        {
                            if (forceModal)
                            {
                                optionsForm.TopMost = true;
                            }

                            optionsForm.Init(settingsProvider);
                            switch (optionsForm.ShowDialog())
                            {
                                case DialogResult.OK:
                                    result = ShowConfigResult.OK;
                                    return;

                                case DialogResult.Retry:
                                    showResult = ShowConfigResult.OK;
                                    continue;

                                default:
                                    result = showResult;
                                    return;
                            }
                        }
                    }

                    using (frmConfig configForm = new frmConfig())
                    {
                        configForm.Init(new LoginController(settingsProvider.CurrentSettings));
                        // A CenterParent position is changed to CenterScreen before the form is
                        // shown.
                        if (configForm.StartPosition == FormStartPosition.CenterParent)
                            configForm.StartPosition = FormStartPosition.CenterScreen;
                        if (configForm.ShowDialog() == DialogResult.OK)
                        {
                            result = ShowConfigResult.OK;
                            return;
                        }

                        result = showResult;
                        return;
                    }
                }
                finally
                {
                    // The flag is set on every return path and on exceptions, so the polling loop
                    // below always ends once the callback has run.
                    actionDone = true;
                }
            }));

            // keep blocking until returning result
            if (syncOnly && Thread.CurrentThread.IsBackground)
                while (!actionDone)
                    Thread.Sleep(500);

            return result;
        }
    }
}
