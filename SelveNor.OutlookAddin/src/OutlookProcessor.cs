/*
 * Runs the Outlook side of sending a message as a private message. Presenters subscribe to get
 * property updates and to raise SecureSendCommand. When a presenter raises it, the processor finds
 * a progress window and the current item and asks the user to confirm. Unless policy allows only
 * server-side private messages, it then converts the message: it uploads file attachments and
 * saves the message to a temp file, trying MSG, PDF, DOC, RTF, HTML and text in turn. It then
 * removes all attachments, queues that file for upload and replaces the body with a notice. Static
 * helpers decide whether an attachment is inline, first from configured name rules and then from
 * MAPI properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using SelveNor.ItemContainers;

using Outlook = Microsoft.Office.Interop.Outlook;

using IDropTargetCallback = SelveNor.AddinModule.IDropTargetCallback;

namespace SelveNor
{
    internal class OutlookProcessor : ProcessorBase
    {
        /// <summary>
        /// Maps the save type to an extension, builds a temp path from the base name and has the
        /// item save itself there. An unsupported type throws. A failed save is traced and returns
        /// null, which callers take as the cue to try the next format.
        /// </summary>
        private static string SaveAs(IComItemWrapper m, string fileCoreName, Outlook.OlSaveAsType t)
        {
            string ext;
            switch (t)
            {
                case Outlook.OlSaveAsType.olDoc:
                    ext = "doc";
                    break;
                case Outlook.OlSaveAsType.olHTML:
                    ext = "html";
                    break;
                case Outlook.OlSaveAsType.olMSG:
                    ext = "msg";
                    break;
                case Outlook.OlSaveAsType.olTXT:
                    ext = "txt";
                    break;
                case Outlook.OlSaveAsType.olRTF:
                    ext = "rtf";
                    break;
                default:
                    throw new NotSupportedException(Utils.Format(Messages.NotSupportedFormat, t.ToString()));
            }
            // Path.ChangeExtension replaces whatever follows the last dot, so base name
            // "Q3.report" with olMSG becomes "Q3.msg".
            var path = MigrationUtils.Instance.TempFiles.CreateTempFilePath(Path.ChangeExtension(fileCoreName, ext));
            try
            {
                m.SaveAs(path, t);
                return path;
            }
            catch (Exception ex)
            {
                Utils.Trace(ex);
                return null;
            }
        }

        /// <summary>
        /// Unlike SaveAs, this lets export errors propagate. ConvertToSecureSend catches them and
        /// falls back to DOC.
        /// </summary>
        private static string ExportAsPdf(IWordEditor wordEditor, string fileCoreName)
        {
            var f = MigrationUtils.Instance.TempFiles.CreateTempFilePath(Path.ChangeExtension(fileCoreName, "pdf"));
            wordEditor.ExportAsPdf(f);
            return f;
        }

        private readonly AddinModule _mdl;
        private readonly List<IFormPresenter> _presenters = new List<IFormPresenter>();

        /// <summary>
        /// Updates the presenter that triggered the change, then every other subscribed presenter,
        /// skipping the source so it is not updated twice.
        /// </summary>
        protected override void UpdateByProperty(IFormPresenter presenter)
        {
            base.UpdateByProperty(presenter);

            foreach (var localPresenter in _presenters)
            {
                if (presenter != localPresenter)
                {
                    base.UpdateByProperty(localPresenter);
                }
            }
        }

        /// <summary>
        /// Undoes Subscribe. List.Remove ignores a presenter that is not in the list.
        /// </summary>
        public override void Unsubscribe(IFormPresenter presenter)
        {
            if (presenter == null)
            {
                throw new ArgumentNullException("presenter");
            }

            base.Unsubscribe(presenter);

            presenter.SecureSendCommand -= presenter_SecureSendCommand;
            _presenters.Remove(presenter);
        }

        public OutlookProcessor(AddinModule mdl)
            : base(mdl.logicProcessor)
        {
            _mdl = mdl;
        }

        /// <summary>
        /// Duplicate subscriptions are ignored, so the command handler is attached at most once per
        /// presenter.
        /// </summary>
        public override void Subscribe(IFormPresenter presenter)
        {
            if (presenter == null)
            {
                throw new ArgumentNullException("presenter");
            }

            if (!_presenters.Contains(presenter))
            {
                base.Subscribe(presenter);
                presenter.SecureSendCommand += presenter_SecureSendCommand;
                _presenters.Add(presenter);
            }
        }

        /// <summary>
        /// Compiled patterns keyed by the pattern text, shared by all instances.
        /// </summary>
        private static Dictionary<string, Regex> cachedSigRegexes = new Dictionary<string, Regex>();

        /// <summary>
        /// Blank input returns null and is not cached. A pattern that fails to compile is traced
        /// and cached as null, so later calls get null from the cache instead of compiling it
        /// again.
        /// </summary>
        internal static Regex GetCompiledRegex(string value)
        {
            Regex r = null;
            if (!string.IsNullOrWhiteSpace(value)
                && !cachedSigRegexes.TryGetValue(value, out r))
            {
                Utils.ExecuteAndTraceError(delegate
                {
                    r = new Regex(value, RegexOptions.IgnoreCase);
                });
                cachedSigRegexes[value] = r;
            }
            return r;
            
        }

        /// <summary>
        /// Returns false when the extension is on the never-inline list and true when a
        /// signature-image regex matches the name. It returns null when neither rule decides. The
        /// name comes through a delegate, so it is read only when a rule needs it. Example: with
        /// PDF on the list, "Plan.pdf" gives extension "PDF" and returns false before any regex
        /// runs.
        /// </summary>
        private static bool? DetectInlineAttachmentByName(Func<string> getAttachmentName)
        {
            var textPatterns = MigrationUtils.Instance.SettingsProvider.CurrentSettings.NeverInlineFileExtensions;
            if (textPatterns != null
                && textPatterns.Any())
            {
                // The extension loses its dot and is upper-cased, so "photo.Png" is looked up as
                // "PNG".
                var extension = Path.GetExtension(getAttachmentName()).TrimStart('.').ToUpperInvariant();
                if (textPatterns.Contains(extension))
                {
                    return false;
                }
            }

            var regexPatterns = MigrationUtils.Instance.SettingsProvider.CurrentSettings.SignatureImageRegexes;
            if (regexPatterns != null)
            {
                foreach (var si in regexPatterns)
                {
                    var regex = GetCompiledRegex(si);
                    if (regex != null && regex.IsMatch(getAttachmentName()))
                    {
                        return true;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reads three MAPI properties through the attachment's PropertyAccessor. A non-empty first
        /// property marks the attachment inline at once. The second is checked only when the body
        /// may be HTML (true or unknown), and the third only when it may not be (false or unknown).
        /// Each is compared to a fixed value. Read errors on the second and third are swallowed,
        /// while an error on the first propagates to IsInlineAttachment. Having no accessor, or no
        /// match, gives false.
        /// </summary>
        private static bool DetectInlineAttachmentWithPropertyAccessor(Outlook.Attachment a, bool? isFormatHtml)
        {
            var pa = OutlookProcessingLogic.GetComProperty(a, "PropertyAccessor");
            if (pa != null)
            {
                try
                {
                    if (!string.IsNullOrEmpty(OutlookProcessingLogic.InvokeComMethod(
                        pa,
                        "GetProperty",
                        "http://schemas.microsoft.com/mapi/proptag/0x3712001F") as string))
                    {
                        return true;
                    }

                    if (isFormatHtml != false)
                    {
                        try
                        {
                            if (Convert.ToInt32(
                                OutlookProcessingLogic.InvokeComMethod(
                                    pa,
                                    "GetProperty",
                                    "http://schemas.microsoft.com/mapi/proptag/0x37140003"),
                                System.Globalization.CultureInfo.InvariantCulture) == 4)
                            {
                                return true;
                            }
                        }
                        catch
                        {
                        }
                    }

                    if (isFormatHtml != true)
                    {
                        try
                        {
                            if (Convert.ToInt32(
                                OutlookProcessingLogic.InvokeComMethod(
                                    pa,
                                    "GetProperty",
                                    "http://schemas.microsoft.com/mapi/proptag/0x37050003"),
                                System.Globalization.CultureInfo.InvariantCulture) == 6)
                            {
                                return true;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                finally
                {
                    // The accessor is its own COM object and is released on every path out of the
                    // try.
                    OutlookProcessingLogic.ReleaseComObject(pa);
                }
            }

            return false;
        }

        /// <summary>
        /// Combines both detectors: a deciding name rule wins, otherwise the property check
        /// answers. True means inline and false means a regular file. Null means some exception
        /// other than a failed name read was traced. Callers test with != true, so null is handled
        /// like a file.
        /// </summary>
        public static bool? IsInlineAttachment(Outlook.Attachment a, bool? isFormatHtml)
        {
            try
            {
                try
                {
                    // The closure caches the name, so a.FileName is read at most once even when
                    // both rules need it. A null name becomes an empty string.
                    string attachmentName = null;
                    var byFileName = DetectInlineAttachmentByName(delegate
                    {
                        var nm = attachmentName ?? a.FileName ?? "";
                        attachmentName = nm;
                        return nm;
                    });
                    if (byFileName != null)
                    {
                        return byFileName.Value;
                    }
                }
                catch (COMException)
                {
                    // we are not able to obtain a.FileName
                    return true;
                }

                return DetectInlineAttachmentWithPropertyAccessor(a, isFormatHtml);
            }
            catch (Exception ex)
            {
                Utils.Trace(ex);
                return null;
            }
        }

        /// <summary>
        /// Turns the message into a private one. It uploads non-inline attachments with
        /// SaveAndDelete and builds a file-safe base name from the subject. It decides whether to
        /// save the whole item as MSG or render it to a document, and confirms before attachments
        /// would be lost. It falls back through PDF, DOC, RTF, HTML and text until a file exists.
        /// Finally it deletes all attachments and queues the file on the progress window. Returns
        /// false when the user cancels or attachments cannot be removed.
        /// </summary>
        private bool ConvertToSecureSend(IComItemWrapper m, IWordEditor wordEditor, IProgressWindow wnd)
        {
            var mode = MigrationUtils.Instance.CurrentSettings.PrivateMessageModeResolved;
            // A server-side-only policy cannot use this client-side conversion, so it throws
            // instead of returning false.
            if (mode == PrivateMessageMode.ServerSide)
            {
                throw new InvalidOperationException("Your current policies only allow to use server-side private message. Please use checkbox to send a private message.");
            }

            var itemHtml = m as IComItemHtmlBody;
            var isFormatHtml = itemHtml != null && itemHtml.IsInHtmlFormat;

            var checkAttachments = m.Attachments;

            var filesToUpload = new List<Outlook.Attachment>();
            var attCount = checkAttachments.Count;
            // Uses 1-based indices. A failing item is skipped so the rest are still checked.
            // Inline items are released at once, and kept ones after their upload.
            for (int idx = 1; idx <= attCount; idx++)
            {
                try
                {
                    var itm = checkAttachments.Item(idx);
                    if (IsInlineAttachment(itm, isFormatHtml) != true)
                    {
                        filesToUpload.Add(itm);
                    }
                    else
                    {
                        OutlookProcessingLogic.ReleaseComObject(itm);
                    }
                }
                catch
                {
                    // ignore failed to map item member COM call errors
                }
            }

            var mustRedirect = false;
            foreach (var fileToUpload in filesToUpload)
            {
                try
                {
                    // A false result or any exception means that attachment was not handled. That
                    // forces the whole item to be saved as MSG later. The size callback accepts
                    // every size.
                    if (!_mdl.Logic.SaveAndDelete(fileToUpload, ref wnd, null, delegate(long l)
                    {
                        // we agree to redirect any external attachment since celebrating all the attachments will go to the private message bodies
                        return true;
                    }, false))
                    {
                        mustRedirect = true;
                    }
                }
                catch (Exception ex)
                {
                    Utils.Trace(ex);
                    mustRedirect = true;
                }
                finally
                {
                    OutlookProcessingLogic.ReleaseComObject(fileToUpload);
                }
            }
            OutlookProcessingLogic.ReleaseComObject(checkAttachments);

            // Base name: the trimmed subject, or "message" if it is empty, cut to 32 characters.
            // Example: "Q3: plan/budget" becomes "Q3_ plan_budget" once the invalid characters are
            // replaced.
            var fileCoreName = (m.Subject ?? "").Trim();
            if (fileCoreName.Length == 0)
            {
                fileCoreName = "message";
            }
            if (fileCoreName.Length > 32)
            {
                fileCoreName = fileCoreName.Substring(0, 32);
            }

            // Each pass replaces every occurrence of the first invalid character found. The loop
            // ends when none remain.
            while (true)
            {
                var invalidChars = Path.GetInvalidFileNameChars();
                var idx = fileCoreName.IndexOfAny(invalidChars);
                if (idx < 0)
                {
                    break;
                }
                var invalidChar = fileCoreName[idx];
                fileCoreName = fileCoreName.Replace(invalidChar, '_');
            }

            // Strips leading and trailing underscores and spaces and collapses runs of dots into
            // one, so "a..b" becomes "a.b".
            fileCoreName = Regex.Replace(fileCoreName.Trim('_', ' '), @"\.{2,}", ".");

            string fileToAttach;
            // The collection is fetched again here, after the uploads above.
            checkAttachments = m.Attachments;
            try
            {
                // Any attachment still present after the uploads also forces the MSG route.
                if (!mustRedirect && checkAttachments.Count > 0)
                {
                    mustRedirect = true;
                }

                // While this stays true, the user is asked before attachments are dropped. It
                // turns false once they are kept inside a saved MSG.
                var canDiscardAttachments = true;
                if (mustRedirect)
                {
                    var hasNonInlineAttachment = true;
                    // In Hybrid mode an MSG is made only if a non-inline attachment remains. If
                    // only inline ones are left, no MSG is saved, canDiscardAttachments stays
                    // false and no confirmation is shown. In other modes hasNonInlineAttachment
                    // stays true, so an MSG is always attempted.
                    if (mode == PrivateMessageMode.Hybrid)
                    {
                        canDiscardAttachments = false;
                        hasNonInlineAttachment = false;
                        for (int attachIdx = 1; attachIdx <= checkAttachments.Count; attachIdx++)
                        {
                            var attachItem = checkAttachments.Item(attachIdx);
                            try
                            {
                                if (IsInlineAttachment(attachItem, isFormatHtml) != true)
                                {
                                    hasNonInlineAttachment = true;
                                    canDiscardAttachments = true;
                                    break;
                                }
                            }
                            finally
                            {
                                OutlookProcessingLogic.ReleaseComObject(attachItem);
                            }
                        }
                    }

                    if (hasNonInlineAttachment)
                    {
                        fileToAttach = SaveAs(m, fileCoreName, Outlook.OlSaveAsType.olMSG);
                        if (!string.IsNullOrEmpty(fileToAttach))
                        {
                            // A saved MSG holds every attachment, so no discard warning is needed.
                            canDiscardAttachments = false;
                        }
                    }
                    else
                    {
                        fileToAttach = null;
                    }
                }
                else
                {
                    fileToAttach = null;
                }

                // Asked only when attachments exist and will not be kept. Cancel is the default
                // button, and anything but OK returns false.
                if ((checkAttachments.Count > 0)
                    && canDiscardAttachments)
                {
                    var attFileNames = GetListOfAttachments(checkAttachments);
                    if (MessageBox.Show(
                        FormUtils.WindowFromHandle(wnd),
                        string.Format(System.Globalization.CultureInfo.InvariantCulture, AddinResources.ConfirmAbandonAttachments, attFileNames),
                        _mdl.AddinName,
                        MessageBoxButtons.OKCancel,
                        MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button2) != DialogResult.OK)
                    {
                        return false;
                    }
                }

                // Without an MSG the message is rendered: as PDF through the Word editor when one
                // exists, and as DOC if there is no editor or export fails.
                if (string.IsNullOrEmpty(fileToAttach))
                {
                    if (wordEditor != null)
                    {
                        try
                        {
                            fileToAttach = ExportAsPdf(wordEditor, fileCoreName);
                        }
                        catch (Exception ex)
                        {
                            Utils.Trace(ex);
                        }
                    }

                    if (string.IsNullOrEmpty(fileToAttach))
                    {
                        fileToAttach = SaveAs(m, fileCoreName, Outlook.OlSaveAsType.olDoc);
                    }
                }

                // Remaining fallbacks in order: RTF (only for rich-text bodies), an HTML save, the
                // raw HTMLBody written to a file, a TXT save, and finally the plain Body written
                // to a file.
                if (string.IsNullOrEmpty(fileToAttach))
                {
                    Outlook.OlBodyFormat f;
                    try
                    {
                        f = OutlookProcessingLogic.GetBodyFormat(m);
                    }
                    catch
                    {
                        f = Outlook.OlBodyFormat.olFormatUnspecified;
                    }

                    if (f == Outlook.OlBodyFormat.olFormatRichText)
                    {
                        fileToAttach = SaveAs(m, fileCoreName, Outlook.OlSaveAsType.olRTF);
                    }

                    if (string.IsNullOrEmpty(fileToAttach))
                    {
                        fileToAttach = SaveAs(m, fileCoreName, Outlook.OlSaveAsType.olHTML);
                    }

                    if (string.IsNullOrEmpty(fileToAttach))
                    {
                        string html;
                        try
                        {
                            html = itemHtml == null ? null : itemHtml.HTMLBody;
                        }
                        catch
                        {
                            html = null;
                        }
                        if (!string.IsNullOrEmpty(html))
                        {
                            fileToAttach = MigrationUtils.Instance.TempFiles.CreateTempFilePath(Path.ChangeExtension(fileCoreName, "html"));
                            File.WriteAllText(fileToAttach, html);
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(fileToAttach))
                            {
                                fileToAttach = SaveAs(m, fileCoreName, Outlook.OlSaveAsType.olTXT);
                                if (string.IsNullOrEmpty(fileToAttach))
                                {
                                    fileToAttach = MigrationUtils.Instance.TempFiles.CreateTempFilePath(Path.ChangeExtension(fileCoreName, "txt"));
                                    File.WriteAllText(fileToAttach, m.Body);
                                }
                            }
                        }
                    }
                }

                // Every attachment is deleted, from the last index down.
                RemoveAllAttachments(checkAttachments);

                // Anything still listed could not be deleted, so the user is told and the
                // conversion stops with false.
                var remainingAttachments = GetListOfAttachments(checkAttachments);
                if (!string.IsNullOrEmpty(remainingAttachments))
                {
                    MessageBox.Show(
                        FormUtils.WindowFromHandle(wnd),
                        string.Format(System.Globalization.CultureInfo.InvariantCulture, AddinResources.UnableToRemoveAttachments, remainingAttachments),
                        _mdl.AddinName,
                        MessageBoxButtons.OKCancel,
                        MessageBoxIcon.Error);
                    return false;
                }

            }
            finally
            {
                OutlookProcessingLogic.ReleaseComObject(checkAttachments);
            }

            // The produced file is queued for upload on the progress window, after the attachments
            // collection has been released.
            wnd.UploadStateHandler.AddFile(new FileInfo(fileToAttach), true);
            return true;
        }

        /// <summary>
        /// Deletes from the highest index down so each deletion leaves the indices still to visit
        /// unchanged. A COM error on one item is traced and the loop goes on.
        /// </summary>
        private static void RemoveAllAttachments(Outlook.Attachments checkAttachments)
        {
            for (int attCount = checkAttachments.Count; attCount >= 1; attCount--)
            {
                Outlook.Attachment a = null;
                try
                {
                    a = checkAttachments.Item(attCount);
                    if (a != null)
                    {
                        a.Delete();
                    }
                }
                catch (COMException ex)
                {
                    Utils.Trace(ex);
                }
                finally
                {
                    if (a != null)
                    {
                        OutlookProcessingLogic.ReleaseComObject(a);
                    }
                }
            }
        }

        /// <summary>
        /// Lists each attachment on its own line, using FileName or DisplayName when FileName is
        /// empty, plus a readable size when it is known and positive. A newline goes before each
        /// entry, so an empty collection gives an empty string, which callers read as none.
        /// </summary>
        private string GetListOfAttachments(Outlook.Attachments checkAttachments)
        {
            var sb = new System.Text.StringBuilder();
            for (var idx = 1; idx <= checkAttachments.Count; idx++)
            {
                sb.AppendLine();
                var a = checkAttachments.Item(idx);
                try
                {
                    var fileName = a.FileName;
                    if (string.IsNullOrEmpty(fileName))
                    {
                        fileName = a.DisplayName;
                    }
                    sb.Append(fileName);
                    var fileLength = _mdl.Logic.GetAttachmentSizeApi(a);
                    if (fileLength != null && fileLength.Value > 0)
                    {
                        sb.Append(" ");
                        sb.Append(Utils.GetFileSize(fileLength.Value));
                    }
                }
                catch (COMException)
                {
                }
                finally
                {
                    OutlookProcessingLogic.ReleaseComObject(a);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Handles a presenter's secure-send request. It gets the active progress window and its
        /// current item; if there is no window, it uses the explorer's active inline response
        /// instead. The context is disposed and the current item released after processing.
        /// </summary>
        private void presenter_SecureSendCommand(object sender, ProgressWindowEventArgs e)
        {
            object currentItem;
            var activeWin = _mdl.ForceGetProgressWindow(null, out currentItem, false, GetProgressWindowMode.CreateAllowExternal);
            var window = EnsureProgressWindow(activeWin);

            // The context from the event may be null. It is replaced by the inline-response
            // container when no window is found.
            var context = e.WindowContainer as IOutlookItemContainer;

            if (window == null)
            {
                context = _mdl.CreateItemContainerOnActiveInlineResponse();
                if (context != null)
                {
                    currentItem = context.CurrentItem;
                }
            }

            using (context)
            {
                if (currentItem != null)
                {
                    try
                    {
                        ProcessSecureSendCommandInner(currentItem, window, context, e);
                    }
                    finally
                    {
                        OutlookProcessingLogic.ReleaseComObject(currentItem);
                    }
                }
            }
        }

        /// <summary>
        /// Works only with a window, or a container to get one from. If the private-message box is
        /// already selected, server-side mode ensures an item id and shows the panel, and other
        /// modes do nothing. Otherwise the user confirms, and in non-server-side modes the message
        /// is converted and its body replaced. The box is then selected, and in those modes a
        /// second confirmation sends the message.
        /// </summary>
        private void ProcessSecureSendCommandInner(object currentItem, IProgressWindow wnd, IOutlookItemContainer windowContainer, ProgressWindowEventArgs e)
        {
            if (wnd != null || windowContainer != null)
            {
                var m = OutlookProcessingLogic.WrapItem(currentItem);
                if (m != null)
                {
                    if (wnd == null)
                    {
                        wnd = windowContainer.GetProgressWindow(ProgressWindowCreationMode.EnsureProgressPanel, null);
                    }
                    if (wnd != null)
                    {
                        var privateMessageMode = MigrationUtils.Instance.CurrentSettings.PrivateMessageModeResolved;
                        var privateMessageBox = wnd.ProgressHandler.Skin.PrivateMessageBox;
                        // Already marked private: server-side mode only needs an item id and the
                        // visible panel, so no conversion runs.
                        if (privateMessageBox != null && privateMessageBox.Selected)
                        {
                            if (privateMessageMode == PrivateMessageMode.ServerSide)
                            {
                                OutlookProcessingLogic.GetItemId(m, AddIdMode.AddIfMissing);
                                wnd.PanelVisibility = PanelVisibilityStates.Visible;
                                e.Handled = true;
                            }
                            return;
                        }
                        // From here the command counts as handled, even if the user cancels below.
                        e.Handled = true;
                        var owner = FormUtils.WindowFromHandle(wnd);
                        if (MessageBox.Show(
                            owner,
                            string.Format(System.Globalization.CultureInfo.CurrentCulture, AddinResources.PleaseConfirm, SelveNor.WinUI.ButtonCaptions.SecureSendCaption),
                            AddinModule.CurrentInstance.AddinName,
                            MessageBoxButtons.OKCancel,
                            MessageBoxIcon.Question) != DialogResult.OK)
                        {
                            return;
                        }

                        if (wnd.PanelVisibility == PanelVisibilityStates.NotVisible)
                        {
                            // A hidden panel is switched to AutoLock before conversion starts.
                            wnd.PanelVisibility = PanelVisibilityStates.AutoLock;
                        }

                        // Policy is read again after the dialog instead of reusing the earlier
                        // value.
                        var privateMessageModeAfterConfirm = MigrationUtils.Instance.CurrentSettings.PrivateMessageModeResolved;
                        if (privateMessageModeAfterConfirm != PrivateMessageMode.ServerSide)
                        {
                            // Uses the container's Word editor first, otherwise one built from the
                            // event's context. The editor is disposed after conversion. A null
                            // editor is fine, since ConvertToSecureSend then skips PDF.
                            var wordEditor = windowContainer == null ? null : windowContainer.GetWordEditor();
                            if (wordEditor == null)
                            {
                                wordEditor = ComWordEditor.Create(e.WindowContainer as IOutlookItemContext);
                            }

                            using (wordEditor)
                            {
                                if (!ConvertToSecureSend(m, wordEditor, wnd))
                                {
                                    return;
                                }
                            }

                            m.Body = Utils.LocalizeString(Messages.PleaseDownloadAndCheck);
                        }

                        if (privateMessageBox != null)
                        {
                            privateMessageBox.Selected = true;
                        }

                        // The send confirmation is shown only for non-server-side modes, after
                        // conversion succeeded.
                        if (privateMessageModeAfterConfirm != PrivateMessageMode.ServerSide
                            && MessageBox.Show(
                            owner,
                            string.Format(System.Globalization.CultureInfo.CurrentCulture, AddinResources.PleaseConfirm, SelveNor.WinUI.ButtonCaptions.ButtonSendCaption),
                            AddinModule.CurrentInstance.AddinName,
                            MessageBoxButtons.OKCancel,
                            MessageBoxIcon.Question) == DialogResult.OK)
                        {
                            try
                            {
                                // A failed send is only traced, and no message is shown to the
                                // user.
                                m.Send();
                            }
                            catch (Exception ex)
                            {
                                Utils.Trace(ex);
                            }
                        }
                    }
                }
            }
        }

        public override IProgressWindow GetActiveProgressWindow(AddIdMode addMode)
        {
            // Delegates to the module, which tracks the active progress window.
            return _mdl.GetActiveProgressWindow(addMode);
        }
    }
}
