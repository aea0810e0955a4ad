using System;

namespace SelveNor.WinUI.Skins.Controls
{
    /// <summary>
    /// Skin of the attachments and progress panel. Any element may be null when a skin does not
    /// show it; ItemsSelector is always present.
    /// </summary>
    public interface IProgressControlSkin : ISkin
    {
        ISkinMultipleSelector ItemsSelector { get; }
        ISkinListSelector SecurityModeSelector { get; }

        ISkinProgress ProgressTotal { get; }
        ISkinProgress ProgressCurrent { get; }
        bool ProgressPanelVisible { get; set; }
        /// <summary>
        /// Shows the text of the total size, such as "Total: 3 MB".
        /// </summary>
        void SetProgressTotal(string text);

        /// <summary>
        /// Raised when the user asks to open the selected items.
        /// </summary>
        event EventHandler DoOpen;
        /// <summary>
        /// Raised when the user asks to remove the selected items.
        /// </summary>
        event EventHandler DoDelete;

        ISkinButton SendBox { get; }
        ISkinButton SecureSendBox { get; }
        ISkinButton OptionsBox { get; }
        ISkinButton SecureAttachBox { get; }
        ISkinButton SecureAttachFolderBox { get; }
        ISkinButton ResendFilesBox { get; }
        ISkinButton ClosePanel { get; }

        ISkinCheckBox PrivateMessageBox { get; }
        ISkinCheckBox AutoStartSend { get; }
        ISkinCheckBox ZipFile { get; }

        ISkinDateSelector ExpirationDate { get; }
        ISkinNumericSelector ExpirationCount { get; }
    }
}
