/*
 * Decides whether each command button is shown, based on flags in the shared settings. The
 * private-message-only mode hides the attach, resend and file-request buttons, but it makes the
 * secure-send button visible even when its show flag is off. A matching hide flag always wins.
 * Settings are taken from the constructor or, failing that, loaded lazily from the current global
 * settings.
 */
#region usings

using System;

#endregion

namespace SelveNor
{
    #region Using Directives

    #endregion

    /// <summary>
    /// Summary description for UpdateVisibilityWorker.
    /// </summary>
    [Serializable()]
    public class UpdateVisibilityWorker
    {
        /// <summary>
        /// The settings are not serialized, so a deserialized worker starts with null and the
        /// property below loads the current settings on first use.
        /// </summary>
        [NonSerialized()]
        private SharedSettings _settings = null;

        public UpdateVisibilityWorker()
        {
        }
        public UpdateVisibilityWorker(SharedSettings settings)
        {
            _settings = settings;
        }

        protected SharedSettings settings
        {
            get
            {
                // Casting to object forces a reference comparison, bypassing any == operator that
                // SharedSettings might define.
                if ((object)_settings == null)
                    _settings = MigrationUtils.Instance.CurrentSettings;

                return _settings;
            }
        }

        /// <summary>
        /// Check the visibility for the given JaldeTroUiCommand.
        /// </summary>
        /// <param name="cmd">JaldeTroUiCommand for visibility check</param>
        /// <returns>Visibility state</returns>
        public bool GetVisibility(JaldeTroUiCommand cmd)
        {
            switch (cmd)
            {
                case JaldeTroUiCommand.Options:
                    return !settings.HideButtonOptions;

                case JaldeTroUiCommand.AttachFile:
                    return !settings.EnableOnlyPrivateMessageWithPlugin && !settings.HideButtonAttachFile;

                case JaldeTroUiCommand.AttachFolder:
                    return !settings.EnableOnlyPrivateMessageWithPlugin && settings.ShowButtonAttachFolder &&
                           !settings.HideButtonAttachFolder;

                case JaldeTroUiCommand.AttachAll:
                    return !settings.EnableOnlyPrivateMessageWithPlugin && !settings.HideButtonAttachAll;

                case JaldeTroUiCommand.Resend:
                    return !settings.EnableOnlyPrivateMessageWithPlugin && !settings.HideButtonResend;

                // For example, with private-message-only mode on and HideButtonSecureSend off, the
                // button is visible whatever ShowButtonSecureSend says.
                case JaldeTroUiCommand.SecureSend:
                    return (settings.EnableOnlyPrivateMessageWithPlugin || settings.ShowButtonSecureSend) &&
                           !settings.HideButtonSecureSend;

                case JaldeTroUiCommand.FileRequest:
                    return !settings.EnableOnlyPrivateMessageWithPlugin && settings.CanUseFileRequests &&
                           !settings.HideButtonFileRequest;

                default:
                    // Commands without a case here throw NotSupportedException rather than
                    // defaulting to visible or hidden.
                    throw new NotSupportedException(cmd.ToString());
            }
        }
    }
}
