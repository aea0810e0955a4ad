/*
 * Lets the user pick files or a folder through a chain of dialogs, checks picked files against
 * blocked extensions, existence and a size limit, and can remember the last browsed folder in the
 * current user's registry. The instance SelectFiles starts a background settings refresh, then
 * hands a lazily built dialog sequence to the static SelectFiles, which shows each dialog in turn
 * until one is accepted. Dialogs registered by mode in a static table are shared by every
 * FileSelector and are tried before the standard open-file dialog. RefreshInfo runs on the thread
 * pool and guards itself with a static flag.
 */
namespace SelveNor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;

    using SelveNor.Settings;
    using SelveNor.WCF;

    using Microsoft.Win32;

    /// <summary>
    /// Wraps one open-file dialog and one folder dialog, both created once per instance and reused
    /// for every selection.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FileSelector : System.ComponentModel.Component
    {
        OpenFileDialog openFileDialog1;
        FolderBrowserDialog folderBrowserDialog1;
        /// <summary>
        /// Maps an attach-dialog mode to a replacement dialog; registering the same mode again
        /// replaces the earlier entry.
        /// </summary>
        private static readonly Dictionary<int, IFileDialogWithInitialFolder> overrideDialogs =
            new Dictionary<int, IFileDialogWithInitialFolder>();

        public FileSelector()
        {
            // Must run first, because ApplyResources writes to the dialog it creates.
            InitializeComponent();
            ApplyResources();
        }

        /// <summary>
        /// File existence is not checked by the dialog itself but in openFileDialog1_FileOk, which
        /// shows its own message and keeps the dialog open.
        /// </summary>
        private void InitializeComponent()
        {
            openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();

            openFileDialog1.CheckFileExists = false;
            openFileDialog1.Multiselect = true;
            openFileDialog1.FileOk += openFileDialog1_FileOk;
        }

        public void ApplyResources()
        {
            // Any failure while reading settings or branding leaves the dialog's default title.
            try
            {
                openFileDialog1.Title = MigrationUtils.Instance.CurrentSettings.ApplyBranding(Messages.SELECT_FILE);
            }
            catch { }
        }

        /// <summary>
        /// Checks the picked files in order and stops at the first one that fails; setting e.Cancel
        /// keeps the dialog open so the user can choose again. For a blocked list of "exe" and
        /// "bat", a file "setup.EXE" gives extension "EXE", which matches case-insensitively and
        /// cancels. If anything here throws, the exception is swallowed and the selection is
        /// accepted.
        /// </summary>
        private void openFileDialog1_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                var settings = MigrationUtils.Instance.CurrentSettings;
                var blockedExtensions = settings.BlockedExtensionsArray;

                foreach (var filename in this.openFileDialog1.FileNames)
                {
                    // A file with no extension yields an empty string and skips the
                    // blocked-extension test.
                    string extensionName = System.IO.Path.GetExtension(filename).TrimStart('.');
                    if (blockedExtensions != null && !string.IsNullOrEmpty(extensionName) && Array.Find(blockedExtensions, s => string.Equals(s, extensionName, StringComparison.CurrentCultureIgnoreCase)) != null)
                    {
                        e.Cancel = true;
                        FormUtils.ShowWarning(Utils.Format(Messages.ProhibitedExtensionWarning, extensionName, string.Join(";", blockedExtensions)));
                        break;
                    }

                    var file = new System.IO.FileInfo(filename);
                    if (!file.Exists)
                    {
                        e.Cancel = true;
                        FormUtils.ShowEx(null, Utils.Format(Messages.FileDoesNotExists, filename));
                        break;
                    }

                    // A limit of zero or less turns the size check off.
                    if (settings.MaxFileSizeInBytes > 0 && file.Length > settings.MaxFileSizeInBytes)
                    {
                        e.Cancel = true;
                        // The reported size is whole megabytes by integer division, so 5,500,000
                        // bytes shows as 5.
                        FormUtils.ShowEx(null, Utils.Format(Messages.MaximumFileSizeExceeded, settings.MaxMbSize, file.Name, file.Length / 1024 / 1024));
                        break;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Set while a refresh runs so a second queued call returns at once instead of overlapping.
        /// </summary>
        static bool isInRefreshInfo; // do not run in parallel

        /// <summary>
        /// Runs on a thread-pool thread, so its errors are shown from here rather than reaching the
        /// caller.
        /// </summary>
        static void RefreshInfo(object par)
        {
            if (isInRefreshInfo)
            {
                return; // Do not be in hurry. Nothing will happen in the fraction of second.
            }
            try
            {
                isInRefreshInfo = true;

                MigrationUtils.Instance.ActOnUploaderService(s => s.RefreshInfo());
            }
            catch (UploadException ex)
            {
                switch (ex.ErrorCode)
                {
                    // For these authorization errors the user is logged out, passing whether the
                    // token expired, and the configuration dialog is opened; every other upload
                    // error is only shown.
                    case UploadErrorCode.TokenExpired:
                    case UploadErrorCode.AccessDenied:
                    case UploadErrorCode.InvalidEmail:
                    case UploadErrorCode.AccessTokenExpired:
                        SharedSettingsData settings = MigrationUtils.Instance.SettingsProvider.CurrentSettings;
                        settings.Logout(ex.ErrorCode == UploadErrorCode.TokenExpired);
                        MigrationUtils.Instance.DisplayConfigDialog(false);
                        break;
                    default:
                        FormUtils.ShowEx(ex);
                        break;
                }
            }
            catch (Exception ex)
            {
                FormUtils.ShowEx(ex);
            }
            finally
            {
                // Cleared in finally so a failed refresh does not block later ones.
                isInRefreshInfo = false;
            }
        }

        /// <summary>
        /// Returns null when the configured folder, after environment expansion, does not exist or
        /// cannot be checked; an empty setting is returned unchanged.
        /// </summary>
        static string GetDefaultBrowseFilesFolder()
        {
            string folder = MigrationUtils.Instance.CurrentSettings.DefaultBrowseFilesFolder;
            if (!string.IsNullOrEmpty(folder))
            {
                folder = SettingsProviderFile.ResolveEnvironmentalPath(folder);
                try
                {
                    if (!Directory.Exists(folder))
                    {
                        folder = null;
                    }
                }
                catch
                {
                    folder = null;
                }
            }
            return folder;
        }

        /// <summary>
        /// A missing or zero policy value does nothing; any other value queues a refresh, and 2
        /// also clears the per-user registry value of the same name when it holds 2.
        /// </summary>
        public static void RunRefreshInfoOnPolicy()
        {
            int? onStart = MigrationUtils.Instance.CurrentSettings.GetIntPolicySetting("RefreshSettingsOnStartup");
            if (onStart.GetValueOrDefault(0) != 0)
            {
                RunRefreshInfo();
            }
            if (onStart.GetValueOrDefault(0) == 2)
            {
                using (var key = Registry.CurrentUser.OpenSubKey(@"Software\SelveNor\SFT", true))
                {
                    if (key != null)
                    {
                        try
                        {
                            if (Convert.ToInt32(key.GetValue("RefreshSettingsOnStartup")) == 2)
                            {
                                key.SetValue("RefreshSettingsOnStartup", 0);
                            }
                        }
                        catch (Exception ex)
                        {
                            FormUtils.ShowEx(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queues the refresh and returns without waiting for it.
        /// </summary>
        public static void RunRefreshInfo()
        {
            ThreadPool.QueueUserWorkItem(RefreshInfo);
        }

        /// <summary>
        /// Stores the last browsed folder under the current user's registry key.
        /// </summary>
        private class LastSelectedFolderProvider
        {
            private const string RelRegKeyPath = @"SelveNor\SFT";
            public const string RegKeyPath = @"Software\" + RelRegKeyPath;
            private const string LastSelectedFileFolderKey = "LastSelectedFileFolder";

            /// <summary>
            /// Yields only the current-user hive, marked writable; GetRegistryValue takes the first
            /// non-null value and SetPropertyValue writes to each writable root.
            /// </summary>
            private static IEnumerable<KeyValuePair<RegistryKey, bool>> AllRootKeys
            {
                get
                {
                    yield return new KeyValuePair<RegistryKey, bool>(Registry.CurrentUser, true);
                }
            }

            private object GetRegistryValue(string propertyName)
            {
                foreach (KeyValuePair<RegistryKey, bool> kvp in AllRootKeys)
                {
                    using (var checkKey = kvp.Key.OpenSubKey(RegKeyPath, false))
                    {
                        if (checkKey != null)
                        {
                            object value = checkKey.GetValue(propertyName);
                            if (value != null)
                            {
                                return value;
                            }
                        }
                    }
                }
                return null;
            }

            private void SetPropertyValue(string propertyName, object value)
            {
                foreach (KeyValuePair<RegistryKey, bool> kvp in AllRootKeys)
                {
                    if (kvp.Value)
                    {
                        var rootKey = kvp.Key;
                        // Creates the key when it is absent, so the first save also works.
                        var sftKey = rootKey.OpenSubKey(RegKeyPath, true) ?? rootKey.CreateSubKey(RegKeyPath);
                        using (sftKey)
                        {
                            // A null value deletes the stored entry instead of writing it.
                            if (value == null)
                            {
                                sftKey.DeleteValue(propertyName);
                                continue;
                            }
                            sftKey.SetValue(propertyName, value);
                        }
                    }
                }
            }

            public string LastSelectedFileFolder
            {
                get
                {
                    return GetRegistryValue(LastSelectedFileFolderKey) as string;
                }
                set
                {
                    SetPropertyValue(LastSelectedFileFolderKey, value);
                }
            }
        }

        /// <summary>
        /// Adapts the folder dialog so it can be used in the same dialog chain as file dialogs.
        /// </summary>
        private class BrowseFolderDialogWithInitialFolder : IFileDialogWithInitialFolder
        {
            private readonly FolderBrowserDialog _dialog;

            public BrowseFolderDialogWithInitialFolder(FolderBrowserDialog dialog)
            {
                _dialog = dialog;
            }

            public string InitialFolder
            {
                get
                {
                    // Returns the chosen folder itself, so that folder is what gets remembered
                    // after a successful pick.
                    return _dialog.SelectedPath;
                }

                set
                {
                    _dialog.SelectedPath = value;
                }
            }

            public bool ShowDialog(IWin32Window owner)
            {
                return _dialog.ShowDialog(owner) == DialogResult.OK;
            }

            public string[] SelectedFiles
            {
                get
                {
                    // Reports the single chosen folder as a one-element array.
                    return new[] { _dialog.SelectedPath };
                }
            }
        }

        public string[] SelectFiles(bool isFolder, IWin32Window parentWindow)
        {
            // Starts a background refresh but does not wait for it before showing the dialog.
            RunRefreshInfo();
            return SelectFiles(isFolder ? AsEnumerable<IFileDialogWithInitialFolder>(new BrowseFolderDialogWithInitialFolder(this.folderBrowserDialog1))
                : TryOpenFileDialogs(openFileDialog1), parentWindow);
        }
    
        public static string[] SelectFiles(OpenFileDialog fileDialog, IWin32Window parentWindow)
        {
            return SelectFiles(TryOpenFileDialogs(fileDialog), parentWindow);
        }

        public static void RegisterOpenFileDialog(int mode, IFileDialogWithInitialFolder overrideDialog)
        {
            overrideDialogs[mode] = overrideDialog;
        }

        /// <summary>
        /// The sequence is lazy, so the mode is read only when the caller starts enumerating. A
        /// registered null entry is skipped, and the standard dialog always comes last as the
        /// fallback.
        /// </summary>
        private static IEnumerable<IFileDialogWithInitialFolder> TryOpenFileDialogs(OpenFileDialog sourceDialog)
        {
            var mode = MigrationUtils.Instance.CurrentSettings.OverrideAttachFileDialog;
            if (overrideDialogs.ContainsKey(mode))
            {
                var overrideDialog = overrideDialogs[mode];
                if (overrideDialog != null)
                    yield return overrideDialog;
            }
            yield return new OpenFileDialogWithInitialFolder(sourceDialog);
        }

        /// <summary>
        /// Each dialog starts in the remembered folder, or in the default folder when none is
        /// remembered. A cancelled dialog moves on to the next one, so a cancelled override dialog
        /// falls through to the standard dialog. The first accepted dialog supplies the result and,
        /// when remembering is enabled, its folder is saved.
        /// </summary>
        private static string[] SelectFiles(IEnumerable<IFileDialogWithInitialFolder> fileDialogs, IWin32Window parentWindow)
        {
            var provider = MigrationUtils.Instance.CurrentSettings.RememberLastBrowsedFolder ? new LastSelectedFolderProvider() : null;

            string folder = provider == null ? null : provider.LastSelectedFileFolder;
            if (string.IsNullOrEmpty(folder))
            {
                folder = GetDefaultBrowseFilesFolder();
            }

            string[] selectedFiles = null;
            foreach (var fileDialog in fileDialogs)
            {
                if (!string.IsNullOrEmpty(folder))
                {
                    fileDialog.InitialFolder = folder;
                }
                if (fileDialog.ShowDialog(parentWindow))
                {
                    if (provider != null)
                    {
                        provider.LastSelectedFileFolder = fileDialog.InitialFolder;
                    }
                    selectedFiles = fileDialog.SelectedFiles;
                    break;
                }
            }
            // Gives an empty array, not null, when every dialog was cancelled.
            return selectedFiles ?? new string[0];
        }

        private class OpenFileDialogWithInitialFolder : IFileDialogWithInitialFolder
        {
            /// <summary>
            /// Static, so only the very first open-file dialog shown by the process is opened
            /// without the passed owner.
            /// </summary>
            static bool firstDialogCalled = false; // it blocks the entire app; SelveNor select files window should appear behind it

            readonly OpenFileDialog _dialog;

            public OpenFileDialogWithInitialFolder(OpenFileDialog dialog)
            {
                _dialog = dialog;
            }

            public string[] SelectedFiles
            {
                get { return _dialog.FileNames; }
            }

            public string InitialFolder
            {
                get
                {
                    // After a pick, FileName holds the first selected file, so "C:\Docs\a.txt"
                    // yields "C:\Docs". If that path has no directory part or cannot be parsed,
                    // InitialDirectory is returned instead.
                    if (!string.IsNullOrEmpty(_dialog.FileName))
                    {
                        try
                        {
                            var folder = System.IO.Path.GetDirectoryName(_dialog.FileName);
                            if (!string.IsNullOrEmpty(folder))
                                return folder;
                        }
                        catch { }
                    }
                    return _dialog.InitialDirectory;
                }
                set
                {
                    _dialog.InitialDirectory = value;
                }
            }

            public bool ShowDialog(IWin32Window owner)
            {
                if (!firstDialogCalled)
                {
                    firstDialogCalled = true;
                    // The parameterless overload is used here, so the dialog is not tied to the
                    // given owner window.
                    return _dialog.ShowDialog() == DialogResult.OK;
                }
                else
                    return _dialog.ShowDialog(owner) == DialogResult.OK;
            }
        }

        /// <summary>
        /// Wraps a single dialog as a one-item sequence so folder selection can use the same dialog
        /// loop.
        /// </summary>
        private static IEnumerable<T> AsEnumerable<T>(T value)
        {
            yield return value;
        }
    }

    /// <summary>
    /// Presents a raw window handle as an IWin32Window so it can be passed as a dialog owner.
    /// </summary>
    internal struct Win32Window : IWin32Window
    {
        public IntPtr handle;
        IntPtr IWin32Window.Handle
        {
            get { return handle; }
        }
    }
}
