using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SelveNor.WCF;

namespace SelveNor
{
    /// <summary>
    /// Carries out the secure commands of the presenters it is subscribed to: it picks files and
    /// folders, adds them (or the item's attachments, or earlier uploads to resend) to the upload
    /// of a progress window, shows the configuration and keeps the settings signed in.
    /// </summary>
    public class ProcessorBase
    {
        private readonly FileSelector _selector;

        public ProcessorBase(FileSelector selector)
        {
            _selector = selector;
        }

        public virtual void Subscribe(IFormPresenter presenter)
        {
            presenter.SecureAttachCommand += presenter_SecureAttachCommand;
            presenter.SecureAttachFolderCommand += presenter_SecureAttachCommand;
            presenter.SecureResendCommand += presenter_SecureResendCommand;
            presenter.ConfigurationCommand += presenter_ConfigurationCommand;
            presenter.ShowAttachmentsPaneCommand += presenter_ShowAttachmentsPaneCommand;
            presenter.SavePreferencesCommand += presenter_SavePreferencesCommand;
        }

        public virtual void Unsubscribe(IFormPresenter presenter)
        {
            presenter.SecureAttachCommand -= presenter_SecureAttachCommand;
            presenter.SecureAttachFolderCommand -= presenter_SecureAttachCommand;
            presenter.SecureResendCommand -= presenter_SecureResendCommand;
            presenter.ConfigurationCommand -= presenter_ConfigurationCommand;
            presenter.ShowAttachmentsPaneCommand -= presenter_ShowAttachmentsPaneCommand;
            presenter.SavePreferencesCommand -= presenter_SavePreferencesCommand;
        }

        /// <summary>
        /// Gives the presenter the current settings.
        /// </summary>
        protected virtual void UpdateByProperty(IFormPresenter presenter)
        {
            presenter.OnSettingsUpdate(MigrationUtils.Instance.CurrentSettings);
        }

        /// <summary>
        /// The progress window of the active item; none here, a host that has items overrides it.
        /// </summary>
        public virtual IProgressWindow GetActiveProgressWindow(AddIdMode addMode)
        {
            return null;
        }

        /// <summary>
        /// The window given, or else the one of the active item; null when there is neither.
        /// </summary>
        protected IProgressWindow EnsureProgressWindow(IProgressWindow window)
        {
            return window ?? GetActiveProgressWindow(AddIdMode.None);
        }

        /// <summary>
        /// Returns the files picked, or an empty array when the dialog is cancelled.
        /// </summary>
        public string[] SelectFiles(IWin32Window owner)
        {
            return _selector.SelectFiles(false, owner);
        }

        /// <summary>
        /// Returns the folder picked as a one-path array, or an empty array when the dialog is
        /// cancelled.
        /// </summary>
        public string[] SelectFolderPath(IWin32Window owner)
        {
            return _selector.SelectFiles(true, owner);
        }

        /// <summary>
        /// Shows the panels of a window that shows none.
        /// </summary>
        public void ShowPanel(IProgressWindow window)
        {
            if (window.PanelVisibility == PanelVisibilityStates.NotVisible)
            {
                window.PanelVisibility = PanelVisibilityStates.Visible;
            }
        }

        /// <summary>
        /// Adds the paths to the window's upload: with FolderContents the files of each folder
        /// (not its subfolders), otherwise each path itself, a folder then going as one zip.
        /// </summary>
        public void AttachFiles(AttachFilesMode mode, IProgressWindow window, string[] files)
        {
            var handler = window.UploadStateHandler;
            if (mode == AttachFilesMode.FolderContents)
            {
                handler.AddAttachments(files.Select(path => new FileSourceInfo(path)).ToArray(), null, null);
                return;
            }

            foreach (var path in files)
            {
                handler.AddFile(Directory.Exists(path) ? (FileSystemInfo)new DirectoryInfo(path) : new FileInfo(path), false);
            }
        }

        /// <summary>
        /// Lets the user pick files uploaded before, leaving out those the window already holds,
        /// and adds them to the window's upload as resends; they go with the window's next upload.
        /// </summary>
        public void SecureResend(IProgressWindow window)
        {
            if (!AutoSignInSettings())
            {
                return;
            }

            var handler = window.UploadStateHandler;
            using (var form = new ShowExistingFilesForm())
            {
                form.SetExcludeFiles(handler.Files
                    .Select(item => new ResendFileInfo { AttachmentId = item.AttachmentId, Alias = item.Alias, FileSize = item.BytesTotal }).ToArray());
                form.ShowDialog(FormUtils.WindowFromHandle(window));

                var selected = form.GetSelectedFiles();
                if (selected.Length != 0)
                {
                    handler.AddAttachments(null, selected, null);
                }
            }
        }

        /// <summary>
        /// Makes sure the settings are signed in: an automatic sign-in first and, when that is not
        /// enough, the sign-in dialog. Returns whether the settings are then complete.
        /// </summary>
        public bool AutoSignInSettings()
        {
            var provider = MigrationUtils.Instance.SettingsProvider;
            if (!provider.CurrentSettings.HasFullConnectionInfoAndKeys(CheckCredentialsLevel.Complete))
            {
                MigrationUtils.Instance.AttemptAutoSignIn(false);
                if (!provider.CurrentSettings.HasFullConnectionInfoAndKeys(CheckCredentialsLevel.Complete))
                {
                    MigrationUtils.Instance.DisplayConfigDialog(true);
                }
            }

            return provider.CurrentSettings.HasFullConnectionInfoAndKeys(CheckCredentialsLevel.Complete);
        }

        /// <summary>
        /// Files come from the event or, when it has none, from the file or folder dialog; with
        /// ScanAttachments the item's attachments are saved to temporary files, added and removed
        /// from the item.
        /// </summary>
        private void presenter_SecureAttachCommand(object sender, ProgressWindowFilesEventArgs e)
        {
            var window = EnsureProgressWindow(e.EnsureProgressWindow());
            if (window == null)
            {
                return;
            }

            var owner = FormUtils.WindowFromHandle(window);
            var files = e.Files;
            if (files == null)
            {
                if (e.AttachMode == AttachFilesMode.FolderContents)
                {
                    files = SelectFolderPath(owner);
                }
                else if (e.AttachMode == AttachFilesMode.SpecifiedFilesOnly)
                {
                    files = SelectFiles(owner);
                }
            }

            if (e.AttachMode == AttachFilesMode.ScanAttachments && e.ActiveItem != null)
            {
                ShowPanel(window);
                AttachItemAttachments(e.ActiveItem, window);
            }

            if (files != null && files.Length != 0)
            {
                ShowPanel(window);
                AttachFiles(e.AttachMode, window, files);
            }
            e.Handled = true;
        }

        /// <summary>
        /// The container keeps the attachments it gives, so they are not disposed here.
        /// </summary>
        private static void AttachItemAttachments(IOutlookAttachmentsContainer item, IProgressWindow window)
        {
            var attachments = new List<IOutlookAttachmentInfo>(item.GetFileAttachments());
            foreach (var attachment in attachments)
            {
                var path = MigrationUtils.Instance.TempFiles.CreateTempFilePath(attachment.FileName);
                attachment.Save(path);
                window.UploadStateHandler.AddFile(new FileInfo(path), true);
                attachment.Delete();
            }
        }

        private void presenter_SecureResendCommand(object sender, ProgressWindowEventArgs e)
        {
            var window = EnsureProgressWindow(e.EnsureProgressWindow());
            if (window == null)
            {
                return;
            }

            ShowPanel(window);
            SecureResend(window);
            e.Handled = true;
        }

        private void presenter_ConfigurationCommand(object sender, EventArgs e)
        {
            MigrationUtils.Instance.DisplayConfigDialog(false);

            var presenter = sender as IFormPresenter;
            if (presenter != null)
            {
                UpdateByProperty(presenter);
            }
        }

        private void presenter_ShowAttachmentsPaneCommand(object sender, ProgressWindowEventArgs e)
        {
            var window = EnsureProgressWindow(e.EnsureProgressWindow());
            if (window != null)
            {
                ShowPanel(window);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Stores the settings the presenter changed and passes them on to the presenters.
        /// </summary>
        private void presenter_SavePreferencesCommand(object sender, ProgressWindowEventArgs e)
        {
            MigrationUtils.Instance.SettingsProvider.Save();

            var presenter = sender as IFormPresenter;
            if (presenter != null)
            {
                UpdateByProperty(presenter);
            }
            e.Handled = true;
        }
    }
}
