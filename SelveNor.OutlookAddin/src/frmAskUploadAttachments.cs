using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SelveNor.Settings;
using SelveNor.WinUI;

namespace SelveNor
{
    /// <summary>
    /// Asks which attachments of a message are uploaded securely: a checked list of the
    /// attachments with the total of the checked ones, and the settings for sending messages with
    /// attachments (AutoUploadWhenSendEmail and its thresholds), which are saved on OK.
    /// </summary>
    internal partial class frmAskUploadAttachments : Form
    {
        private readonly List<AttachmentEntry> entries = new List<AttachmentEntry>();
        private SettingsProviderFile settingsProvider;
        private bool settingsVisible;
        private bool settingsOnly;
        private bool loadingSettings;
        private bool settingsChanged;

        public frmAskUploadAttachments()
        {
            InitializeComponent();
            FormUtils.FixDpi(this);
            this.btnOk.Text = ButtonCaptions.ButtonOkCaption;
            this.btnCancel.Text = ButtonCaptions.ButtonCancelCaption;
        }

        /// <summary>
        /// Lists the file attachments of the item and reads the settings. The attachments checked
        /// at first are all of them for a command of the user; on a send, those not blocked by
        /// their extension and larger than MaxFileSizeExcludeFromUpload; with
        /// individualAttachmentsOnly, those matching AlwaysUploadAttachmentsRegexes and not
        /// blocked. Returns false when the item has no file attachment.
        /// </summary>
        public bool Init(IOutlookAttachmentsContainer item, SettingsProviderFile settingsProviderFile, bool individualAttachmentsOnly, bool fromSend)
        {
            this.settingsProvider = settingsProviderFile;
            var settings = settingsProviderFile.CurrentSettings;
            LoadSettings(settings);

            foreach (var attachment in item.GetFileAttachments())
            {
                var entry = new AttachmentEntry(attachment, attachment.GetFileLength(false));
                if (individualAttachmentsOnly)
                {
                    entry.Selected = !settings.BlockedByExtension(entry.FileName) &&
                        settings.AlwaysUploadAttachmentsRegexes
                            .Select(OutlookProcessor.GetCompiledRegex)
                            .Any(regex => regex != null && regex.IsMatch(entry.FileName));
                }
                else if (fromSend)
                {
                    entry.Selected = !settings.BlockedByExtension(entry.FileName) &&
                        entry.Size > settings.MaxFileSizeExcludeFromUpload;
                }
                else
                {
                    entry.Selected = true;
                }
                entries.Add(entry);
                lstAttachments.Items.Add(entry, entry.Selected);
            }

            UpdateTotal();
            return entries.Count != 0;
        }

        /// <summary>
        /// Shows a Cancel Send button in place of Cancel; the dialog then ends with Cancel only
        /// when the send is to be cancelled.
        /// </summary>
        public void EnableCancelSend()
        {
            btnCancelSend.Visible = true;
            btnCancel.Visible = false;
            this.CancelButton = btnCancelSend;
        }

        /// <summary>
        /// The checked attachments (true) or the others (false).
        /// </summary>
        public IEnumerable<IOutlookAttachmentInfo> GetAttachments(bool selected)
        {
            return entries.Where(entry => entry.Selected == selected).Select(entry => entry.Attachment).ToArray();
        }

        public long CalculateSelectedAttachmentSize()
        {
            return entries.Where(entry => entry.Selected).Sum(entry => entry.Size);
        }

        /// <summary>
        /// Opens the dialog with its settings part shown.
        /// </summary>
        public void ShowSettingsOnLoad()
        {
            settingsVisible = true;
        }

        /// <summary>
        /// Shows the settings part alone, as a dialog of its own.
        /// </summary>
        public void ShowSettings(IWin32Window owner)
        {
            settingsOnly = true;
            settingsVisible = true;
            ShowDialog(owner);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            UpdateLayout();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (!e.Cancel && DialogResult == DialogResult.OK && settingsChanged)
            {
                SaveSettings();
            }
        }

        private void LoadSettings(SharedSettings settings)
        {
            loadingSettings = true;
            try
            {
                switch (settings.AutoUploadWhenSendEmail)
                {
                    case AutoUploadWhenSendEmail.AllowAutoUpload:
                        optAutomatic.Checked = true;
                        break;
                    case AutoUploadWhenSendEmail.AllowDisplayForm:
                        optAsk.Checked = true;
                        break;
                    default:
                        optNever.Checked = true;
                        break;
                }
                numDisplayKb.Value = Clamp(numDisplayKb, settings.AutoUploadWhenSendThresholdDisplayKb);
                numAutoSendKb.Value = Clamp(numAutoSendKb, settings.AutoUploadWhenSendThresholdAutoSendKb);

                optNever.Enabled = optAsk.Enabled = optAutomatic.Enabled = !settings.AutoUploadWhenSendEmailEnforced;
                numDisplayKb.Enabled = !settings.AutoUploadWhenSendThresholdDisplayKbEnforced;
                numAutoSendKb.Enabled = !settings.AutoUploadWhenSendThresholdAutoSendKbEnforced;
            }
            finally
            {
                loadingSettings = false;
            }
        }

        private static decimal Clamp(NumericUpDown control, int value)
        {
            return Math.Min(control.Maximum, Math.Max(control.Minimum, value));
        }

        /// <summary>
        /// Enforced values are left as they are.
        /// </summary>
        private void SaveSettings()
        {
            var settings = settingsProvider.CurrentSettings;
            if (!settings.AutoUploadWhenSendEmailEnforced)
            {
                settings.AutoUploadWhenSendEmail = optAutomatic.Checked ? AutoUploadWhenSendEmail.AllowAutoUpload
                    : optAsk.Checked ? AutoUploadWhenSendEmail.AllowDisplayForm
                    : AutoUploadWhenSendEmail.NoAction;
            }
            if (!settings.AutoUploadWhenSendThresholdDisplayKbEnforced)
            {
                settings.AutoUploadWhenSendThresholdDisplayKb = (int)numDisplayKb.Value;
            }
            if (!settings.AutoUploadWhenSendThresholdAutoSendKbEnforced)
            {
                settings.AutoUploadWhenSendThresholdAutoSendKb = (int)numAutoSendKb.Value;
            }
            settingsProvider.Save();
        }

        /// <summary>
        /// Places the parts shown one under the other and fits the dialog to them.
        /// </summary>
        private void UpdateLayout()
        {
            lblPrompt.Visible = lstAttachments.Visible = lblTotal.Visible = lnkSettings.Visible = !settingsOnly;
            grpSettings.Visible = settingsVisible;

            var top = settingsOnly ? lblPrompt.Top : lblTotal.Bottom + 6;
            if (settingsVisible)
            {
                grpSettings.Top = top;
                top = grpSettings.Bottom + 8;
            }
            btnOk.Top = btnCancel.Top = btnCancelSend.Top = top;
            ClientSize = new Size(ClientSize.Width, btnOk.Bottom + 12);
        }

        private void UpdateTotal()
        {
            lblTotal.Text = Utils.Format(Messages.LabelTotalFormat, Utils.GetFileSize(CalculateSelectedAttachmentSize()));
        }

        private void lstAttachments_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // ItemCheck comes before the list changes, so the new state is taken from the event.
            ((AttachmentEntry)lstAttachments.Items[e.Index]).Selected = e.NewValue == CheckState.Checked;
            UpdateTotal();
        }

        private void lnkSettings_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            settingsVisible = !settingsVisible;
            UpdateLayout();
        }

        private void settings_Changed(object sender, EventArgs e)
        {
            if (!loadingSettings)
            {
                settingsChanged = true;
            }
        }

        /// <summary>
        /// One row of the list: the attachment, its size and whether it is checked.
        /// </summary>
        private sealed class AttachmentEntry
        {
            public AttachmentEntry(IOutlookAttachmentInfo attachment, long size)
            {
                Attachment = attachment;
                FileName = attachment.FileName;
                Size = size;
            }

            public IOutlookAttachmentInfo Attachment { get; private set; }

            public string FileName { get; private set; }

            public long Size { get; private set; }

            public bool Selected { get; set; }

            public override string ToString()
            {
                return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} ({1})", FileName, Utils.GetFileSize(Size));
            }
        }
    }
}
