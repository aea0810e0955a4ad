/*
 * A presenter contract for the form. It raises commands to attach files or a folder securely,
 * resend, send, open configuration, show the attachments pane and save preferences. It also
 * exposes the upload options and whether the private message box is visible, and it takes settings
 * updates.
 */
using SelveNor.WCF;
using System;
using System.Runtime.InteropServices;

namespace SelveNor
{
    /// <summary>
    /// Not exposed to COM, even when the assembly itself is COM-visible.
    /// </summary>
    [ComVisible(false)]
    public interface IFormPresenter
    {
        event EventHandler<ProgressWindowFilesEventArgs> SecureAttachCommand;
        event EventHandler<ProgressWindowFilesEventArgs> SecureAttachFolderCommand;
        event EventHandler<ProgressWindowEventArgs> SecureResendCommand;
        UploadOptions UploadOptions { get; }
        bool PrivateMessageBoxVisible { get; }
        event EventHandler ConfigurationCommand;
        event EventHandler<ProgressWindowEventArgs> ShowAttachmentsPaneCommand;
        event EventHandler<ProgressWindowEventArgs> SavePreferencesCommand;
        event EventHandler<ProgressWindowEventArgs> SecureSendCommand;
        void OnSettingsUpdate(SharedSettings settings);
    }
}
