/*
 * Shows the upload queue as a stack of ViewQueueElement rows, 32 pixels apart, inside pnlContent,
 * under a strip of buttons for attaching files or a folder, resending earlier files and creating
 * file links. UpdateWith rebuilds the rows from the uploader logic's pending items. It is reached
 * from a 250 ms polling timer while the control is visible, from becoming visible, from a one-shot
 * 200 ms timer started by queue status events, and after a row is deleted. Rows report delete and
 * send requests back through CommandRequested, which is handled here. New uploads get a
 * SessionInfo built from the zip checkbox and the current settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Security.Permissions;
using System.Windows.Forms;

using SelveNor.WCF;
using SelveNor.WinUI;
using SelveNor.WinUI.Localization;

// ReSharper disable LocalizableElement
// ReSharper disable InconsistentNaming

namespace SelveNor
{
    public partial class ViewQueue : UserControl
    {
        public ViewQueue()
        {
            InitializeComponent();
            // Called after InitializeComponent, once the designer-created controls exist.
            FormUtils.FixDpi(this);
        }

        /// <summary>
        /// Re-applies localized captions to the buttons, the checkbox, the file selector and every
        /// existing row, then sets which buttons show from the current settings.
        /// </summary>
        public void ApplyResources()
        {
            using (var x = AgentUtils.Localize(this))
            {
                var loc = x.ControlLocalization;
                cmdFileLink.Text = ButtonCaptions.FileLinkCaption;
                cmdSecureAttach.Text = ButtonCaptions.SecureAttachCaption;
                cmdSecureAttachFolder.Text = ButtonCaptions.AttachFolderCaption;
                cmdResendFiles.Text = ButtonCaptions.ResendFilesCaption;
                loc.ApplyResources(chkZip, "chkZip");
                fileSelector.ApplyResources();

                foreach (var c in AllElements)
                {
                    c.ApplyResources();
                }

                var s = MigrationUtils.Instance.CurrentSettings;

                cmdFileLink.Visible = s.CanUseFileLinks;
                // The attach, resend and zip controls share one condition: sending must be enabled
                // and not limited to private messages through the plugin. The folder button also
                // needs ShowButtonAttachFolder.
                var showSendButtons = !s.EnableOnlyPrivateMessageWithPlugin && s.EnableSendMessages;

                cmdSecureAttach.Visible = showSendButtons;
                cmdSecureAttachFolder.Visible = showSendButtons && s.ShowButtonAttachFolder;
                cmdResendFiles.Visible = showSendButtons;
                chkZip.Visible = showSendButtons;

                // When neither the send controls nor file links are allowed, the whole top strip
                // is hidden and no button widths are measured.
                if (showSendButtons || s.CanUseFileLinks)
                {
                    pnlTopContainer.Visible = true;
                    AdjustWidth(cmdFileLink);
                    AdjustWidth(cmdResendFiles);
                    AdjustWidth(cmdSecureAttach);
                    AdjustWidth(cmdSecureAttachFolder);
                }
                else
                {
                    pnlTopContainer.Visible = false;
                }
            }
            Refresh();
        }

        /// <summary>
        /// Sizes a button to its caption: the measured text width, truncated, plus 30 pixels. For
        /// example, a caption measuring 84.6 pixels gives a width of 114. Reading Handle creates
        /// the button's window if it has none yet.
        /// </summary>
        private static void AdjustWidth(Button button)
        {
            using (var g1 = Graphics.FromHwnd(button.Handle))
            {
                var sz2 = g1.MeasureString(button.Text, button.Font);
                button.Width = (int)sz2.Width + 30;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected override void CreateHandle()
        {
            base.CreateHandle();
            // Subscribing here and unsubscribing in DestroyHandle ties the queue event to the
            // window's lifetime. The handler, which starts a WinForms timer, then only runs while
            // a handle exists, and a recreated handle stays subscribed once.
            Program.UploaderService.Logic.QueueStatusChanged += Logic_QueueStatusChanged;
        }

        [UIPermission(SecurityAction.LinkDemand, Window = UIPermissionWindow.AllWindows)]
        protected override void DestroyHandle()
        {
            base.DestroyHandle();
            Program.UploaderService.Logic.QueueStatusChanged -= Logic_QueueStatusChanged;
        }

        private void Logic_QueueStatusChanged(object sender, EventArgs e)
        {
            // Only starts the one-shot timer and does not refresh here. The refresh runs on the
            // timer's tick, and further events before that tick lead to the same single refresh.
            timer2.Start();
        }


        /// <summary>
        /// Yields only the ViewQueueElement rows among the panel's children. Enumeration is lazy,
        /// so UpdateWith copies the rows into a dictionary before it adds or removes any control.
        /// </summary>
        private IEnumerable<ViewQueueElement> AllElements
        {
            get
            {
                if (pnlContent.Controls != null)
                    foreach (var e in pnlContent.Controls)
                    {
                        var pe = e as ViewQueueElement;
                        if (pe != null)
                            yield return pe;
                    }
            }
        }

        private Control ContentPanel
        {
            get { return pnlContent; }
        }

        /// <summary>
        /// Reconciles the rows with items, matched by FileItem.ElementId. An existing row is reused
        /// and given the new item, a missing row is created, and rows whose id is no longer present
        /// are removed and disposed. Redraw and layout are suspended only once a row must be added
        /// or removed, so a pure progress update repaints the rows in place. Any exception is
        /// traced and not rethrown, and the finally block restores layout and redraw if they were
        /// suspended.
        /// </summary>
        public void UpdateWith(IEnumerable<BatchElement> items)
        {
            IDisposable b = null;
            try
            {
                Utils.TraceVerbose("updatewith enter");
                // Rows without a FileItem stay out of the map, so they are neither reused nor
                // removed.
                var dict = new Dictionary<Guid, ViewQueueElement>();
                foreach (var e in AllElements)
                {
                    if (e.BatchElement.FileItem != null)
                    {
                        dict[e.BatchElement.FileItem.ElementId] = e;
                    }
                }

                var index = 0;
                var controlCollection = ContentPanel.Controls;
                var sortedItems = new List<BatchElement>(items);

                var laststarted = sortedItems.Count - 1;
                Utils.TraceVerbose("sorteditems count:" + sortedItems.Count.ToString());
                // Walking backwards, each Zipped item is appended and its old slot removed, so the
                // count never changes and laststarted stays at the last index. For example, [A
                // zipped, B, C zipped] gives [B, C, A], because C is already last and is skipped.
                // [A zipped, B zipped, C] gives [C, B, A], so zipped items end up at the tail in
                // reverse of their incoming order.
                for (var j = sortedItems.Count - 1; j >= 0; j--)
                {
                    var x = sortedItems[j];
                    if (x.FileItem.State == UploadingState.Zipped)
                    {
                        if (j != laststarted)
                        {
                            if (laststarted < sortedItems.Count - 1)
                            {
                                sortedItems.Insert(laststarted, x);
                            }
                            else
                            {
                                sortedItems.Add(x);
                            }
                            sortedItems.RemoveAt(j);
                        }
                    }
                }

                foreach (var item in sortedItems)
                {
                    var elementId = item.FileItem.ElementId;

                    ViewQueueElement c;
                    // If an id appears twice in items, the first occurrence takes the existing row
                    // out of the map and later occurrences get new rows.
                    if (dict.ContainsKey(elementId))
                    {
                        c = dict[elementId];
                        dict.Remove(elementId);
                    }
                    else
                    {
                        // b also serves as the flag that suspension has started, so the panel is
                        // suspended at most once per call.
                        if (b == null)
                        {
                            b = FormUtils.SuspendRedraw(ContentPanel);
                            ContentPanel.SuspendLayout();                            
                        }

                        c = new ViewQueueElement();
                        c.CommandRequested += c_CommandRequested;
                        Utils.TraceVerbose("before add");
                        // A new row takes this control's width and stretches with it horizontally;
                        // the row at index 2, for example, is placed at y = 64.
                        c.Width = Width;
                        c.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
                        c.Location = new Point(0, 32 * index);
                        controlCollection.Add(c);
                        Utils.TraceVerbose("after add");
                    }


                    // TabIndex follows the list order. The z-order position changes only when it
                    // differs from index, and the row is then moved to y = 32 × index. Rows
                    // already at the right child index keep their location.
                    c.TabIndex = index;
                    var childindex = controlCollection.GetChildIndex(c);
                    Utils.TraceVerbose("childindex: {0}", childindex);
                    if (childindex != index)
                    {
                        Utils.TraceVerbose("set childindex: {0}", index);
                        controlCollection.SetChildIndex(c, index);
                        //ReLocate the View without changing the indexes
                        c.Location = new Point(0, 32 * index);
                    }
                    // Assigning BatchElement refreshes the row's name, progress, status and icon
                    // from the item.
                    c.BatchElement = item;
                    index++;
                }

                // Anything left in the map had no matching item this time. It is detached from the
                // panel, its handler is unsubscribed and it is disposed.
                foreach (var c in dict.Values)
                {
                    if (b == null)
                    {
                        b = FormUtils.SuspendRedraw(ContentPanel);
                        ContentPanel.SuspendLayout();
                    }
                    Utils.TraceVerbose("before remove");
                    controlCollection.Remove(c);
                    c.CommandRequested -= c_CommandRequested;
                    c.Dispose();
                }
            }
            catch (Exception ex)
            {
                Utils.Trace(ex);
            }
            finally
            {
                Utils.TraceVerbose("updatewith exit");
                if (b != null)
                {
                    ContentPanel.ResumeLayout();
                    b.Dispose();
                }
                Utils.TraceVerbose("updatewith cleared");
            }
        }
        
        /// <summary>
        /// Ignores the request once this control is disposed or when the row has no FileItem.
        /// Delete asks for confirmation showing the file's alias and, on OK, cancels the upload by
        /// element id and refreshes at once instead of waiting for a timer. SendMail looks up the
        /// row's session and, if one is found, opens a form with the session's info and its items.
        /// Exceptions are only traced.
        /// </summary>
        void c_CommandRequested(object sender, CommandEventArgs e)
        {
            try
            {
                if (!IsDisposed)
                {
                    var grid = sender as ViewQueueElement;
                    if (grid != null)
                    {
                        var fItem = grid.BatchElement.FileItem;
                        if (fItem != null)
                        {
                            switch (e.CommandKey)
                            {
                                case CommandKey.Delete:
                                    if (
                                        MessageBox.Show(this,
                                                        Utils.Format(AgentUtils.GetResourceString("RemoveFileFromQueue"),
                                                                     fItem.Alias),
                                                        AgentUtils.GetResourceString("ConfirmRemoveFile"),
                                                        MessageBoxButtons.OKCancel,
                                                        MessageBoxIcon.Question) == DialogResult.OK)
                                    {
                                        Program.UploaderService.CancelUpload(fItem.ElementId);
                                        UpdateData();
                                    }
                                    break;
                                case CommandKey.SendMail:
                                    var session = UploadQueueLogic.Instance.GetSession(grid.BatchElement.SessionId, false);
                                    if (session != null)
                                    {
                                        FormUtils.ShowForm(session.SessionInfo, session.ToArray(), true);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Trace(ex);
            }
        }

        /// <summary>
        /// Skips the refresh while hidden, so the 250 ms polling does no work then.
        /// </summary>
        private void UpdateIfVisible()
        {
            try
            {
                if (Visible)
                {
                    UpdateData();
                }
            }
            catch (Exception ex)
            {
                Utils.Trace(ex);
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            UpdateIfVisible();
        }

        /// <summary>
        /// Refreshes as soon as the control is shown, so the list is current before the next timer
        /// tick; hiding fires this too but UpdateIfVisible skips it.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            UpdateIfVisible();
        }

        /// <summary>
        /// The single path that every refresh trigger takes.
        /// </summary>
        private void UpdateData()
        {
            UpdateWith(Program.UploaderService.Logic.GetPendingItems());
        }

        private void timer2_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stopping first makes timer2 fire once per Start.
                timer2.Stop();
                UpdateData();
            }
            catch (Exception ex)
            {
                Utils.Trace(ex);
            }
        }

        private void ViewQueue_DragOver(object sender, DragEventArgs e)
        {
        }

        private void ViewQueue_DragEnter(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// Uses a new Guid on each call, so each selection becomes its own session. AutoRemoveInMs
        /// is the setting's TimeSpan in whole milliseconds, truncated; 30 seconds gives 30000.
        /// </summary>
        public SessionInfo CreateSessionInfo()
        {
            return new SessionInfo()
                       {
                           SessionId = Guid.NewGuid(),
                           ZipFiles = chkZip.Checked,
                           AutoRemoveInMs =
                               (int)MigrationUtils.Instance.CurrentSettings.AgentKeepSelectedFilesVisibleAfter.TotalMilliseconds
                       };
        }

        /// <summary>
        /// isFolder chooses between file and folder selection. An empty selection, such as a
        /// cancelled dialog, starts no upload.
        /// </summary>
        private void DoSelectFiles(bool isFolder)
        {
            
            var files = fileSelector.SelectFiles(isFolder, this).ToArray();
            if (files.Length > 0)
            {
                frmViewQueue.UploadAttachments(files, CreateSessionInfo());
            }
        }

        /// <summary>
        /// Returning the current display origin leaves the scroll offset unchanged when a row gains
        /// focus.
        /// </summary>
        protected override Point ScrollToControl(Control activeControl)
        {
            // disabled because of the focus-scrolling
            return DisplayRectangle.Location;
        }


        #region FileLink

        /// <summary>
        /// Checks CanUseFileLinks again against the current settings. Each selected file gets its
        /// own file-link session holding a single FileSourceInfo, and all of them share
        /// targetPoint. Errors are shown to the user.
        /// </summary>
        private void DoCreateFileLink(Point targetPoint)
        {
            try
            {
                var settings = MigrationUtils.Instance.CurrentSettings;
                if (settings.CanUseFileLinks)
                {
                    var files = fileSelector.SelectFiles(false, this);
                    foreach (var file in files)
                    {
                        Program.UploaderService.CreateFileLinkSession(new[] {new FileSourceInfo(file)}, targetPoint);
                    }
                }
            }
            catch (Exception ex)
            {
                FormUtils.ShowEx(ex);
            }
        }

        #endregion

        #region Send buttons


        private void cmdSecureAttach_Click(object sender, EventArgs e)
        {
            DoSelectFiles(false);
        }

        private void cmdSecureAttachFolder_Click(object sender, EventArgs e)
        {
            DoSelectFiles(true);
        }

        /// <summary>
        /// Needs settings with full connection info and keys; otherwise the click does nothing.
        /// Files already pending are passed in as exclusions, each mapped to its attachment id,
        /// alias and total bytes. A null selection after the dialog closes uploads nothing.
        /// Otherwise the chosen files go up in a new session, with null as the second argument.
        /// Errors are shown to the user.
        /// </summary>
        private void cmdResendFiles_Click(object sender, EventArgs e)
        {
            try
            {
               
                var settings = MigrationUtils.Instance.UiHelper.EnsureSettings();
                if (settings.HasFullConnectionInfoAndKeys(CheckCredentialsLevel.Full))
                {
                    using (var form = new ShowExistingFilesForm())
                    {
                        // The files already in the queue are left out of the list.
                        form.SetExcludeFiles(Program.UploaderService.Logic.GetPendingItems()
                            .Select(b => new ResendFileInfo { AttachmentId = b.FileItem.AttachmentId, Alias = b.FileItem.Alias, FileSize = b.FileItem.BytesTotal }).ToArray());
                        form.ShowDialog(this);
                        var fileInfos = form.GetSelectedFiles();
                        if (fileInfos != null)
                        {
                            Program.UploaderService.UploadAttachments(CreateSessionInfo(), null,fileInfos);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                FormUtils.ShowEx(this, x);
            }
        }


        #endregion

        private void cmdFileLink_Click(object sender, EventArgs e)
        {
            // Passes the button's Location, converted by this control's PointToScreen, as the
            // target point.
            DoCreateFileLink(PointToScreen(cmdFileLink.Location));
        }
    }

    /// <summary>
    /// this control is set so that it does not scroll to controls with focus
    /// </summary>
    class CustomPanel : Panel
    {
        protected override Point ScrollToControl(Control activeControl)
        {
            return DisplayRectangle.Location;
        }
    }

}
