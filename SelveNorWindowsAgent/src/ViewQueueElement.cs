/*
 * Shows one queued upload as a 32-pixel row: the file name with its full path as tooltip, a
 * byte-progress and status line, a progress bar, a file-type icon, and delete and send buttons.
 * Assigning BatchElement fills every part. ApplyResources reads the stored file item, so a
 * BatchElement must be assigned before it is called. The buttons only raise CommandRequested with
 * a CommandKey, and the containing list acts on them.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SelveNor.WCF;
using SelveNor.WinUI.Localization;

namespace SelveNor
{
    public partial class ViewQueueElement : UserControl
    {
        /// <summary>
        /// Extension of the last icon loaded; it starts as null, so the first assignment always
        /// loads an icon.
        /// </summary>
        private string _lastExt;
        private BatchElement _batchElement;
        private FileItem fileItem;
        private readonly ILocalization agentStringsLocalization = LocalizationFactory.Instance.GetLocalization(typeof (AgentStrings));

        public ViewQueueElement()
        {
            InitializeComponent();
            FormUtils.FixDpi(this);

        }


        protected override Point ScrollToControl(Control activeControl)
        {
            return base.ScrollToControl(activeControl);
        }


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public BatchElement BatchElement
        {
            get { return _batchElement; }
            // Both value and its FileItem must not be null, since both are dereferenced.
            set
            {
                fileItem = value.FileItem;
                _batchElement = value;

                lblFileName.Text = Path.GetFileName(fileItem.FullFileName);
                toolTip.SetToolTip(lblFileName, fileItem.FullFileName);
                switch (fileItem.State)
                {
                    case UploadingState.Running:
                    case UploadingState.Created:
                        // Taking the larger of uploaded and total keeps the percentage within
                        // 0–100. For example, 30 of 120 bytes gives 25, while 150 uploaded against
                        // a stated 120 gives 100. A total of zero shows 0.
                        var total = Math.Max(fileItem.BytesUploaded, fileItem.BytesTotal);
                        if (total > 0)
                            pBar.Value = (int) (fileItem.BytesUploaded*100/total);
                        else
                            pBar.Value = 0;
                        pBar.Visible = true;
                        break;
                    case UploadingState.Uploaded:
                        pBar.Value = 100;
                        pBar.Visible = true;
                        break;
                    default:
                        pBar.Visible = false;
                        break;
                }
                // The send button depends on the batch element's BatchState, not on this file's
                // own upload state.
                cmdSend.Enabled = _batchElement.BatchState == BatchState.Uploaded;
                ApplyResources();
                // A file with no extension gives an empty string, and ".PDF" gives "PDF". The
                // comparison is case-sensitive, so a change from "PDF" to "pdf" reloads the icon.
                var ext = (Path.GetExtension(fileItem.FullFileName) ?? "").TrimStart('.');
                if (ext != _lastExt)
                {
                    _lastExt = ext;
                    // The using captures the old image before the new one is assigned and disposes
                    // it afterwards; a null old image is allowed.
                    using (pictureBox1.Image)
                    {
                        pictureBox1.Image = ShellIcon.GetLargeIcon(fileItem.FullFileName);
                    }
                    Debug.Print("Icon refreshed");
                }
            }
        }

        public event EventHandler<CommandEventArgs> CommandRequested;

        private void RaiseCommandRequested(CommandKey key)
        {
            var args = new CommandEventArgs() {CommandKey = key};
            RaiseCommandRequested(args);
        }

        protected void RaiseCommandRequested(CommandEventArgs args)
        {
            // Raising the event does nothing when there are no subscribers.
            if (CommandRequested != null)
            {
                CommandRequested(this, args);
            }
        }


        private void cmdDel_Click(object sender, EventArgs e)
        {
            RaiseCommandRequested(CommandKey.Delete);
        }

        private void cmdSend_Click(object sender, EventArgs e)
        {
            RaiseCommandRequested(CommandKey.SendMail);
        }

        /// <summary>
        /// Builds the status text from the file's state, using the batch state for uploaded files,
        /// and marks errors in pink. Failed shows the error message, or the canceled text if there
        /// is none. Uploaded shows sending, sent, error or uploaded. Zipped shows its own text.
        /// Other states show the remaining time, or an unknown-time text when Remaining has no
        /// value.
        /// </summary>
        public void ApplyResources()
        {
            var isError = false;
            string status;
            switch (fileItem.State)
            {
                case UploadingState.Failed:
                    if (string.IsNullOrEmpty(fileItem.ErrorMessage))
                    {
                        status = agentStringsLocalization.GetString("Status_Canceled");
                    }
                    else
                    {
                        status = fileItem.ErrorMessage;
                    }
                    isError = true;
                    break;
                case UploadingState.Uploaded:
                    switch (BatchElement.BatchState)
                    {
                        case BatchState.Sending:
                            status = agentStringsLocalization.GetString("Status_Sending");
                            break;
                        case BatchState.Sent:
                            status = agentStringsLocalization.GetString("Status_Sent");
                            break;
                        case BatchState.Error:
                            status = string.IsNullOrEmpty(fileItem.ErrorMessage)
                                         ? agentStringsLocalization.GetString("Status_Error")
                                         : fileItem.ErrorMessage;
                            isError = true;
                            break;
                        default:
                            status = agentStringsLocalization.GetString("Status_Uploaded");
                            break;
                    }
                    break;
                case UploadingState.Zipped:
                    status = agentStringsLocalization.GetString("Status_Zipped");
                    break;
                default:
                    var rem = fileItem.Remaining;
                    status = rem == null
                                 ? AgentUtils.GetResourceString("TimeRemainingUnknown")
                                 : Utils.Format(AgentUtils.GetResourceString("TimeRemaining"), Utils.ToString(rem.Value));
                    break;
            }
                    
            // Color.Empty clears the row's own back color, so the parent's color shows again once
            // an error is gone.
            BackColor = isError ? Color.LightPink : Color.Empty;
            
            // ProgressMask receives four arguments in order: uploaded bytes, total bytes, the
            // status chosen above and bytes per second.
            lblProgress.Text = Utils.Format(
                    agentStringsLocalization.GetString("ProgressMask"),
                    Utils.BytesToString(fileItem.BytesUploaded, 1, 1),
                    Utils.BytesToString(fileItem.BytesTotal, 1, 1),
                    status,
                    Utils.BytesToString(fileItem.UploadStatistics.BytesPerSecond, 0, 0)
                );
                    
        }
    }


    [Serializable]
    public class CommandEventArgs : EventArgs
    {
        /// <summary>
        /// The internal setter means only code in this assembly can set the key.
        /// </summary>
        public CommandKey CommandKey { get; internal set; }
    }
}
