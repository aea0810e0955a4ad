/*
 * Holds the add-in module's nested helper types. OutlookItemRef lazily yields an item's
 * attachments, optionally skipping inline ones, and wraps each in an OutlookAttachmentInfo that
 * owns its COM attachment until disposed. Two IOutlookItemContext wrappers give the current item,
 * Word editor and progress window, one for an inspector window and one for a reply written inline
 * in an explorer. SingleRecipientEvaluator classifies recipients that are added one at a time. The
 * enums name ribbon commands and attributes, running states, secure-attach choices and
 * inspector-watch policies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using SelveNor.ItemContainers;

using Outlook = Microsoft.Office.Interop.Outlook;

namespace SelveNor
{
    public sealed partial class AddinModule : AddinExpress.MSO.ADXAddinModule, IFormPresenter, IAddinHost
    {
        private sealed partial class OutlookItemRef : IOutlookAttachmentsContainer, IDisposable
        {
            /// <summary>
            /// Walks the Attachments collection lazily with Outlook's 1-based indexing, re-reading
            /// Count on each pass. When FileAttachmentsOnly is set, attachments that
            /// IsInlineAttachment reports as inline (true) are released and skipped. Results of
            /// false and null (undetermined) are both kept, so a failed check treats the attachment
            /// as a file. Every yielded attachment becomes the caller's to release.
            /// </summary>
            private IEnumerable<Outlook.Attachment> GetInnerAttachments()
            {
                var attachments = Attachments;
                if (attachments == null)
                {
                    // A missing collection gives an empty sequence rather than an exception.
                    yield break;
                }

                // The body format is read once before the loop and reused for every attachment's
                // inline check.
                var isHtml = OutlookProcessingLogic.IsFormatHtml(comItem);
                for (int idx = 1; idx <= attachments.Count; idx++)
                {
                    var attachment = attachments[idx];
                    if (FileAttachmentsOnly)
                    {
                        if (OutlookProcessor.IsInlineAttachment(attachment, isHtml) != true)
                        {
                            yield return attachment;
                        }
                        else
                        {
                            // Skipped attachments never reach the caller, so their COM reference
                            // has to be released here.
                            OutlookProcessingLogic.ReleaseComObject(attachment);
                        }

                        continue;
                    }

                    yield return attachment;
                }
            }

            /// <summary>
            /// Wraps each attachment as it is produced. Disposing a wrapper releases its COM
            /// attachment, so every IOutlookAttachmentInfo received should be disposed.
            /// </summary>
            public IEnumerable<IOutlookAttachmentInfo> GetFileAttachments()
            {
                foreach (var att in GetInnerAttachments())
                {
                    yield return new OutlookAttachmentInfo(att);
                }
            }

            /// <summary>
            /// Owns one COM attachment for its lifetime. Dispose releases it, and the other members
            /// use that same object.
            /// </summary>
            private sealed class OutlookAttachmentInfo : IOutlookAttachmentInfo, IDisposable
            {
                private readonly Outlook.Attachment attachment;

                public OutlookAttachmentInfo(Outlook.Attachment attachment)
                {
                    this.attachment = attachment;
                }

                public string FileName
                {
                    get
                    {
                        try
                        {
                            return attachment.FileName;
                        }
                        catch (COMException)
                        {
                            // If reading the name raises a COM error, the fixed name "attachment"
                            // is returned so callers still get a usable string.
                            return "attachment";
                        }
                    }
                }

                public void Delete()
                {
                    attachment.Delete();
                }

                public void Dispose()
                {
                    OutlookProcessingLogic.ReleaseComObject(attachment);
                }

                public long GetFileLength(bool okToSave)
                {
                    // okToSave is not used here. The size comes from the attachment API, and an
                    // unavailable size (null) is reported as 0.
                    return OutlookProcessingLogic.GetAttachmentSizeApiInner(attachment) ?? 0L;
                }

                public void Save(string filePath)
                {
                    attachment.SaveAsFile(filePath);
                }
            }
        }

        /// <summary>
        /// Item context for a separate inspector window: the inspector supplies the current item
        /// and Word editor, and it can show a progress panel.
        /// </summary>
        private sealed class InspectorContextWrapper : IOutlookItemContext, IHasProgressWindow
        {
            private readonly Outlook._Inspector _inspector;
            private readonly AddinModule _mdl;

            public InspectorContextWrapper(Outlook._Inspector inspector, AddinModule mdl)
            {
                _inspector = inspector;
                _mdl = mdl;
            }

            public object ComWindow
            {
                get
                {
                    return _inspector;
                }
            }

            public bool CanShowProgressPanel
            {
                get
                {
                    return true;
                }
            }
            /// <summary>
            /// Only ShowProgressPanel looks the window up through the current item. Every other
            /// mode asks the module for the inspector's window and allows external creation. A null
            /// createIdMode becomes DoNotAdd.
            /// </summary>
            public IProgressWindow GetProgressWindow(ProgressWindowCreationMode windowMode, AddIdMode? createIdMode)
            {
                if (windowMode != ProgressWindowCreationMode.ShowProgressPanel)
                {
                    return _mdl.ForceGetProgressWindowByInspector(_inspector, GetProgressWindowMode.CreateAllowExternal);
                }

                var newItem = GetCurrentItem();
                if (newItem == null)
                {
                    // With no current item in the inspector there is no progress window to return.
                    return null;
                }

                try
                {
                    return _mdl.GetProgressWindow(newItem, createIdMode ?? AddIdMode.DoNotAdd);
                }
                finally
                {
                    // The item is needed only for the lookup, so it is released even if
                    // GetProgressWindow throws.
                    OutlookProcessingLogic.ReleaseComObject(newItem);
                }
            }

            public object GetWordEditor()
            {
                return _inspector.WordEditor;
            }

            public object GetCurrentItem()
            {
                return _inspector.CurrentItem;
            }
        }

        /// <summary>
        /// Item context for a reply written inline in the explorer rather than in an inspector.
        /// CanShowProgressPanel is always false for it.
        /// </summary>
        private sealed class InlineResponseContextWrapper : IOutlookItemContext, IHasProgressWindow
        {
            private readonly Outlook._Explorer _explorer;
            private readonly AddinModule _module;

            public object ComWindow
            {
                get
                {
                    return _explorer;
                }
            }

            public InlineResponseContextWrapper(Outlook._Explorer explorer, AddinModule module)
            {
                _explorer = explorer;
                _module = module;
            }

            /// <summary>
            /// Any failure while reading the inline response gives null.
            /// </summary>
            public object GetCurrentItem()
            {
                try
                {
                    return OutlookProcessingLogic.GetActiveInlineResponse(_explorer);
                }
                catch
                {
                    return null;
                }
            }

            public object GetWordEditor()
            {
                try
                {
                    // The inline-response Word editor is only requested when the host major
                    // version is 15 or higher. Older hosts and any COM error give null.
                    if (_module.HostMajorVersion >= 15)
                    {
                        return OutlookProcessingLogic.GetComProperty(_explorer, "ActiveInlineResponseWordEditor");
                    }
                }
                catch
                {
                }

                return null;
            }

            public bool CanShowProgressPanel
            {
                get
                {
                    return false;
                }
            }

            public IProgressWindow GetProgressWindow(ProgressWindowCreationMode windowMode, AddIdMode? createIdMode)
            {
                // Builds a temporary item container for the inline response and delegates to it.
                // The container is disposed as soon as the window is returned.
                using (var container = _module.CreateItemContainerOnInlineResponse(_explorer))
                {
                    return container.GetProgressWindow(windowMode, createIdMode);
                }
            }
        }

        /// <summary>
        /// Result a drop-target callback reports after handling dropped files.
        /// </summary>
        internal enum DropTargetProcessActionTaken
        {
            None = 0,
            Processed = 1,
            /// <summary>Processed and destroy the drop target.</summary>
            ProcessedAndTargetDestroyed = 2
        }

        /// <summary>
        /// Implemented by drop targets that take a list of dropped file paths. ComVisible(false)
        /// keeps the interface from being exposed to COM.
        /// </summary>
        [ComVisible(false)]
        internal interface IDropTargetCallback
        {
            DropTargetProcessActionTaken ProcessDropFiles(IEnumerable<string> files);
            bool CanProcessDropFiles { get; }
        }

        /// <summary>
        /// Collects recipient addresses without regard to case and classifies them, counting
        /// duplicates once. Example: To a@x plus Cc b@x gives two distinct addresses overall and
        /// one To address, so Result is SingleWithCc and SingleAddress returns a@x.
        /// </summary>
        private class SingleRecipientEvaluator
        {
            private readonly HashSet<string> toAddresses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            private readonly HashSet<string> toCcBccAddresses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            public string SingleAddress()
            {
                // SingleRecipient returns the only address of any type, and SingleWithCc returns
                // the sole To address. Any other result returns null.
                switch (Result)
                {
                    case SingleRecipientEvaluationResults.SingleRecipient:
                        return toCcBccAddresses.Single();
                    case SingleRecipientEvaluationResults.SingleWithCc:
                        return toAddresses.Single();
                    default:
                        return null;
                }
            }

            /// <returns>false if more than one distinct To recipient has been added</returns>
            public bool AddRecipient(string address, Outlook.OlMailRecipientType type)
            {
                // Every address goes into the combined set, whatever its type.
                toCcBccAddresses.Add(address);
                // Only non-CC, non-BCC recipients enter toAddresses. The method returns false only
                // when a new distinct To address lifts that count above one. Re-adding a known To
                // address, or adding any CC or BCC, returns true.
                if ((type != Outlook.OlMailRecipientType.olBCC)
                    && (type != Outlook.OlMailRecipientType.olCC)
                    && toAddresses.Add(address)
                    && toAddresses.Count > 1)
                {
                    return false;
                }
                return true;
            }

            public SingleRecipientEvaluationResults Result
            {
                get
                {
                    // Checks run in this order: no addresses at all, exactly one distinct address
                    // overall, then exactly one To address among several. A lone BCC address
                    // therefore counts as SingleRecipient.
                    if (toCcBccAddresses.Count == 0)
                    {
                        return SingleRecipientEvaluationResults.NoRecipients;
                    }

                    if (toCcBccAddresses.Count == 1)
                    {
                        return SingleRecipientEvaluationResults.SingleRecipient;
                    }

                    if (toAddresses.Count == 1)
                    {
                        return SingleRecipientEvaluationResults.SingleWithCc;
                    }
                    
                    // Several addresses with no To address (only CC and BCC) also end up here.
                    return SingleRecipientEvaluationResults.MultipleRecipients;
                }
            }
        }

        private enum RibbonCommandAction
        {
            Unknown = 0,
            /// <summary>
            /// None is an alias for Unknown, so both have the value 0.
            /// </summary>
            None = Unknown,
            AttachFile,
            AttachFolder,
            InsertFileRequest,
            PrivateMessage,
            Resend,
            AttachAll,
            ShowSetup
        }

        /// <summary>
        /// Bit flags, so several ribbon attributes can be combined in one value. Common (0) sets no
        /// flag.
        /// </summary>
        [Flags]
        private enum RibbonElementAttributes
        {
            Common = 0,
            Action = 1 << 0,
            Label = 1 << 1,
            Description = 1 << 2,
            Image = 1 << 3,
            Visible = 1 << 4,
            Tips = 1 << 5,
            Size = 1 << 6
        }

        private enum RunningStateEnum
        {
            Unknown = 0,
            /// <summary>
            /// None aliases Unknown, so both have the value 0.
            /// </summary>
            None = Unknown,
            Initializing,
            Initialized,
            ShutdownBegun,
            Finalized
        }

        private enum SecureAttachActionTaken
        {
            NoAction = 0,
            /// <summary>
            /// None aliases NoAction, so both have the value 0.
            /// </summary>
            None = NoAction,
            SecureUpload = 1,
            Abort = 2
        }

        private enum SecureAttachMode
        {
            UserAction = 0,
            FromSendInitial = 1,
            PrivateMessage = 2
        }

        private enum SingleRecipientEvaluationResults
        {
            NoRecipients = 0,
            SingleRecipient,
            SingleWithCc,
            MultipleRecipients
        }

        private enum SubWindowType
        {
            Unknown = 0,
            /// <summary>
            /// None aliases Unknown, so both have the value 0.
            /// </summary>
            None = Unknown,
            HtmlEditor,
            AttachmentBox,
            OuterFrame
        }

        private enum WatchInspectorMode
        {
            /// <summary>
            /// inspector events are hooked on initialization
            /// </summary>
            Always = 0,

            /// <summary>
            /// inspector events are hooked only if the plugin has been explicitly activated by the user
            /// </summary>
            ProgrammaticStartOnly = 1,

            /// <summary>
            /// inspector events are all disabled
            /// </summary>
            Never = 2
        }
    }
}
