/*
 * Handles the add-in's ribbon clicks and several Outlook explorer and inspector events. A clicked
 * control's id is turned into an action and routed either to the secure-attach flow or to plain
 * file attachment. The secure-attach flow gathers picked files or the current item's attachments
 * and hands them to a registered progress-window handler. Plain file attachment goes through a
 * Word or Windows Forms file dialog. Each inline-response compose pane gets an event wrapper and
 * container stored in inlineResponses, and selection changes and close events prune entries that
 * are no longer active in any explorer. Task pane dock side and size are saved to settings when an
 * inspector deactivates and reapplied before a pane is shown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using AddinExpress.MSO;
using CustomForms = System.Windows.Forms;
using Resources = SelveNor.AddinResources;
using Outlook = Microsoft.Office.Interop.Outlook;
using SelveNor.ItemContainers;
using Path = System.IO.Path;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Security;

namespace SelveNor
{
	public sealed partial class AddinModule : ADXAddinModule, IFormPresenter, IAddinHost
	{
		#region Event handlers
		#region Ribbon events
        /// <summary>
        /// Builds a container for the active inspector (null explorer, third argument true). A
        /// container that finds no window is disposed and null is returned, so callers such as the
        /// ExecuteAttachFile factory path must accept null.
        /// </summary>
        private IOutlookItemContainer CreateItemContainerOnActiveInspector()
        {
            var result = new OutlookItemContainerInspector(this, null, true);
            if (!result.HasWindow)
            {
                result.Dispose();
                return null;
            }

            return result;
        }

        /// <summary>
        /// Finds the stored inline-response entry for a COM item by computing the item's id with
        /// AddIdMode.None and comparing it with each entry's container. Returns
        /// default(InlineItemContainerInfo) when the id is empty or no entry matches;
        /// RefineInlineResponses reads KeyObject from whatever this returns.
        /// </summary>
        InlineItemContainerInfo GetActiveContainerOnInlineResponseCleanup(object comItem)
        {
            var itemId = OutlookProcessingLogic.GetItemId(comItem, AddIdMode.None);
            if (!itemId.IsEmpty)
            {
                // The first entry wins if its current item is the very same object reference, or
                // if the lookup id can originate from the entry's current item id; the order of
                // inlineResponses therefore decides between several candidates.
                foreach (var container in inlineResponses)
                    if (container.ItemContainer.CurrentItem == comItem ||
                        itemId.CanOriginateFrom(container.ItemContainer.GetCurrentItemId(false, AddIdMode.None)))
                    {
                        return container;
                    }
            }

            return default(InlineItemContainerInfo);
        }

        /// <summary>
        /// Same pattern as the inspector factory but bound to a given explorer and created with the
        /// third argument false; without a window the container is disposed and null is returned.
        /// </summary>
        internal IOutlookItemContainer CreateItemContainerOnInlineResponse(Outlook._Explorer explorer)
        {
            var result = new OutlookItemContainerInlineResponse(this, explorer, false);
            if (!result.HasWindow)
            {
                result.Dispose();
                return null;
            }

            return result;
        }

        /// <summary>
        /// Targets the active inline response, enabling AutoCreateItem only after the window check
        /// succeeds. The try/catch disposes the container if any step throws before it is handed
        /// back, then rethrows the original exception.
        /// </summary>
        internal IOutlookItemContainer CreateItemContainerOnActiveInlineResponse()
        {
            var result = new OutlookItemContainerInlineResponse(this, null, true);
            try
            {
                if (!result.HasWindow)
                {
                    result.Dispose();
                    return null;
                }

                result.AutoCreateItem = true;

                return result;
            }
            catch
            {
                result.Dispose();
                throw;
            }
        }

        /// <summary>
        /// ExecuteAttachFile returns true whenever it took over the command, even if the user
        /// picked nothing, and that value is stored in e.Cancel. When it returns false, e.Cancel
        /// stays false. An event that arrives already cancelled is left alone. Errors are shown to
        /// the user rather than rethrown into the ribbon.
        /// </summary>
        void ribbonCmdAttach_OnAction(Object sender, AddinExpress.MSO.IRibbonControl control, bool pressed, ADXCancelEventArgs e)
		{
			try
			{
                if (!e.Cancel)
                    e.Cancel = ExecuteAttachFile(CreateItemContainerOnActiveInspector);
			}
			catch(Exception ex)
			{
				ShowEx(ex);
			}
		}

        /// <summary>
        /// Starts Word through late-bound COM and shows its file dialog for choosing files. Returns
        /// true once the dialog was shown and released, whether or not the user confirmed;
        /// filePaths stays null on cancel. An exception before that point is traced and yields
        /// false, which makes ExecuteAttachFile fall back to its own dialog.
        /// </summary>
        internal static bool DisplayAttachFilesDialogMsWord(string startFolder, out string[] filePaths)
        {
            bool result = false;
            filePaths = null;

            try
            {
                var typeFound = Type.GetTypeFromProgID("Word.Application");
                if (typeFound != null)
                {
                    var word = Activator.CreateInstance(typeFound);
                    if (word != null)
                    {
                        var dlg = OutlookProcessingLogic.GetComProperty(word, "FileDialog", msoFileDialogOpen);
                        // The button caption, multi-select and start folder are each set in their
                        // own try block, so a property Word rejects does not stop the dialog from
                        // being shown.
                        try 
                        {
                            OutlookProcessingLogic.SetComProperty(dlg, "ButtonName", "Insert");
                        }
                        catch {}
                        try 
                        {
                            OutlookProcessingLogic.SetComProperty(dlg, "UseMultiSelect", true);
                        }
                        catch { }
                        try
                        {
                            if (!String.IsNullOrEmpty(startFolder))
                            {
                                // A trailing separator is appended so the value names the folder
                                // itself, for example C:\Docs becomes C:\Docs\; a folder that
                                // already ends with the separator is passed unchanged.
                                if (startFolder[startFolder.Length - 1] != Path.DirectorySeparatorChar)
                                    startFolder += Path.DirectorySeparatorChar;
                                OutlookProcessingLogic.SetComProperty(dlg, "InitialFileName", startFolder);
                            }
                        }
                        catch { }
                        // A nonzero Show result means the user confirmed; zero skips reading the
                        // selection, leaving filePaths null while the method still returns true.
                        if (Convert.ToInt32(OutlookProcessingLogic.InvokeComMethod(dlg, "Show"), System.Globalization.CultureInfo.InvariantCulture) != 0)
                        {
                            var selected = OutlookProcessingLogic.GetComProperty(dlg, "SelectedItems");
                            var count = (int)OutlookProcessingLogic.GetComProperty(selected, "Count");
                            var buffer = new List<string>();
                            // SelectedItems is a one-based COM collection, so the loop runs from 1
                            // through Count inclusive; null or empty entries are dropped, so
                            // filePaths can be shorter than Count.
                            for (int i = 1; i <= count; i++)
                            {
                                var item = OutlookProcessingLogic.InvokeComMethod(selected, "Item", i) as string;
                                if (!String.IsNullOrEmpty(item))
                                    buffer.Add(item);
                            }
                            filePaths = buffer.ToArray();
                            OutlookProcessingLogic.ReleaseComObject(selected);
                        }
                        OutlookProcessingLogic.ReleaseComObject(dlg);
                        result = true;
                        // Word is quit through reflection on the COM type obtained from the
                        // ProgID, and only then is the Word reference released.
                        typeFound.InvokeMember("Quit", System.Reflection.BindingFlags.InvokeMethod, Type.DefaultBinder, word, null, System.Globalization.CultureInfo.InvariantCulture);
                        OutlookProcessingLogic.ReleaseComObject(word);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Trace(ex);
            }

            return result;
        }

        /// <summary>
        /// Picks a file dialog from the OverrideAttachFileDialog setting and attaches the chosen
        /// files to a container from the factory. Mode 1 tries Word's dialog and drops to mode 2 if
        /// that fails; any other nonzero mode goes straight to mode 2, the FileSelector dialog. It
        /// returns false only when the mode resolves to 0, leaving the command to the host;
        /// otherwise it returns true even if nothing was picked.
        /// </summary>
        bool ExecuteAttachFile(Func<IOutlookItemContainer> createItemContainer, int defaultMode = 0)
        {
            var attachFileDialogMode = MigrationUtils.Instance.CurrentSettings.OverrideAttachFileDialog;

            // When item events cannot be activated the setting is ignored, so only a nonzero
            // defaultMode can still enable the dialog override.
            if (!OutlookItemEvents.CanBeActivated)
                attachFileDialogMode = 0;

		    if (attachFileDialogMode == 0)
		    {
		        if (defaultMode != 0)
		            attachFileDialogMode = defaultMode;
		        else
		            return false;
		    }

            string[] filePaths = null;

            // Example: with setting 1, if Word cannot be started the helper returns false and mode
            // becomes 2, showing the FileSelector dialog. If Word showed its dialog and the user
            // cancelled, it returns true with null paths, so no second dialog appears.
            if (attachFileDialogMode == 1)
            {
                if (!DisplayAttachFilesDialogMsWord(this.openFileDialogReplaceOpen.InitialDirectory, out filePaths))
                    attachFileDialogMode = 2;
            }
            else
                attachFileDialogMode = 2;

            if (attachFileDialogMode == 2)
                filePaths = FileSelector.SelectFiles(this.openFileDialogReplaceOpen, FormUtils.WindowFromHandle(ActiveWindowHandle));

            if (filePaths != null && filePaths.Length > 0)
            {
                // The container is created only after files were chosen and is disposed right
                // after attaching; a null container (no window found) silently skips the attach.
                using (var container = createItemContainer())
                    if (container != null)
                        Logic.ExecuteAttachFiles(filePaths, container, true, false);
            }

            return true;
        }

		private void AddinModule_OnTaskPaneBeforeCreate(object sender, AddinExpress.MSO.ADXTaskPaneCreateEventArgs e)
		{
		}

        /// <summary>
        /// Persists the layout of this inspector's task pane instance, but only while the pane is
        /// visible; a missing pane or instance does nothing.
        /// </summary>
        private void SavePosition(Outlook._Inspector inspector)
        {
            if (this.adxTaskPane != null)
            {
                var taskPaneInstance = this.adxTaskPane[inspector];

                if (taskPaneInstance != null && taskPaneInstance.Visible)
                {
                    SavePosition(taskPaneInstance);
                }
            }
        }

        /// <summary>
        /// Converts the Office dock side to PanelDockPosition and records only the dimension that
        /// side controls: height for top or bottom, width for left or right. Any other dock
        /// position returns without saving anything.
        /// </summary>
        private static void SavePosition(ADXTaskPane.ADXCustomTaskPaneInstance instance)
        {
            int height = 0;
            int width = 0;
            var position = default(PanelDockPosition);
            switch (instance.DockPosition)
            {
                case ADXCTPDockPosition.msoCTPDockPositionTop:
                    position = PanelDockPosition.Top;
                    height = instance.Height;
                    break;
                case ADXCTPDockPosition.msoCTPDockPositionBottom:
                    position = PanelDockPosition.Bottom;
                    height = instance.Height;
                    break;
                case ADXCTPDockPosition.msoCTPDockPositionLeft:
                    position = PanelDockPosition.Left;
                    width = instance.Width;
                    break;
                case ADXCTPDockPosition.msoCTPDockPositionRight:
                    position = PanelDockPosition.Right;
                    width = instance.Width;
                    break;
                default:
                    return;
            }

            var provider = MigrationUtils.Instance.SettingsProvider;
            var settings = provider.CurrentSettings;

            // Any exception while reading or saving settings is swallowed, so saving the layout
            // cannot disturb the inspector event that triggered it.
            try
            {
                // Settings are written and saved only when something changed, and a zero dimension
                // never counts as a change. Example: a pane docked right at width 300 with stored
                // dock Right and width 280 saves width 300 and leaves the stored height untouched.
                if (!settings.LastPanelDock.Equals(position) ||
                    (height > 0 && !settings.LastPanelHeight.Equals(height)) ||
                    (width > 0 && !settings.LastPanelWidth.Equals(width)))
                {
                    settings.LastPanelDock = position;

                    if (height > 0)
                    {
                        settings.LastPanelHeight = height;
                    }

                    if (width > 0)
                    {
                        settings.LastPanelWidth = width;
                    }

                    provider.Save();
                }
            }
            catch { }
        }

		/// <summary>
		/// Cancel is set unconditionally before the instance is adjusted; the saved dock side and
		/// size are then applied through UpdateTaskPaneInstance.
		/// </summary>
		private void AddinModule_OnTaskPaneBeforeShow(object sender, AddinExpress.MSO.ADXTaskPaneShowEventArgs e)
		{
            e.Cancel = true;

            var instance = e.Instance as ADXTaskPane.ADXCustomTaskPaneInstance;
            if (instance != null)
            {
                UpdateTaskPaneInstance(instance);
            }
		}

        /// <summary>
        /// Maps the saved PanelDockPosition back to the Office dock value and moves the pane only
        /// if the side differs. An unrecognised saved value keeps the current side but still
        /// applies the stored size for whatever side is in effect.
        /// </summary>
        private static void UpdateTaskPaneInstance(ADXTaskPane.ADXCustomTaskPaneInstance instance)
        {
            var settings = MigrationUtils.Instance.CurrentSettings;

            if (instance != null)
            {
                ADXCTPDockPosition? position;
                switch (settings.LastPanelDock)
                {
                    case PanelDockPosition.Right:
                        position = ADXCTPDockPosition.msoCTPDockPositionRight;
                        break;
                    case PanelDockPosition.Top:
                        position = ADXCTPDockPosition.msoCTPDockPositionTop;
                        break;
                    case PanelDockPosition.Left:
                        position = ADXCTPDockPosition.msoCTPDockPositionLeft;
                        break;
                    case PanelDockPosition.Bottom:
                        position = ADXCTPDockPosition.msoCTPDockPositionBottom;
                        break;
                    default:
                        position = null;
                        break;
                }

                if (position.HasValue && position.Value != instance.DockPosition)
                {
                    // Locked updates are released for the move and relocked in finally, so the
                    // original lock state is restored even if changing the dock side throws.
                    bool wasLocked = instance.Parent.AsCTP.LockUpdates;
                    if (wasLocked)
                        instance.Parent.AsCTP.LockUpdates = false;
                    try
                    {
                        // Any dock restriction is lifted before setting the new side and put back
                        // afterwards; a failure to restore it is ignored so the completed move is
                        // kept.
                        var restriction = instance.DockPositionRestrict;
                        if (restriction != ADXCTPDockPositionRestrict.msoCTPDockPositionRestrictNone)
                            instance.DockPositionRestrict = ADXCTPDockPositionRestrict.msoCTPDockPositionRestrictNone;
                        instance.DockPosition = position.Value;
                        if (restriction != ADXCTPDockPositionRestrict.msoCTPDockPositionRestrictNone)
                        {
                            try
                            {
                                instance.DockPositionRestrict = restriction;
                            }
                            catch
                            {
                            }
                        }
                    }
                    finally
                    {
                        if (wasLocked)
                            instance.Parent.AsCTP.LockUpdates = true;
                    }
                }

                // The size follows the side actually in effect after the move: stored height for
                // top or bottom, stored width for left or right; other positions get neither.
                switch (instance.DockPosition)
                {
                    case ADXCTPDockPosition.msoCTPDockPositionTop:
                    case ADXCTPDockPosition.msoCTPDockPositionBottom:
                        instance.Height = settings.LastPanelHeight;
                        break;
                    case ADXCTPDockPosition.msoCTPDockPositionLeft:
                    case ADXCTPDockPosition.msoCTPDockPositionRight:
                        instance.Width = settings.LastPanelWidth;
                        break;
                }
            }
        }

        /// <summary>
        /// Saves pane layout when an inspector loses focus. The argument is cast to an Outlook
        /// inspector, and any error, including a failed cast, is only traced.
        /// </summary>
        private void adxOutlookEvents_InspectorDeactivate(object sender, object inspector, string folderName)
        {
            try
            {
                SavePosition((Outlook._Inspector) inspector);
            }
            catch (Exception ex)
            {
                Utils.Trace(ex);
            }
        }

        /// <summary>
        /// Only AttachAll needs the current item, so it is fetched only in that mode. It is
        /// released in finally after the main overload returns, with individual-only auto upload
        /// turned off.
        /// </summary>
        private SecureAttachActionTaken RunSecureAttach(IOutlookItemContext wrapper, AttachFilesMode attachMode, SecureAttachMode sendRoutine)
 		{
            object outlookComItem = null;
            try
            {
                if (attachMode == AttachFilesMode.AttachAll)
                    outlookComItem = wrapper.GetCurrentItem();
                return RunSecureAttach(wrapper, outlookComItem, attachMode, sendRoutine, false);
            }
            finally
            {
                if (outlookComItem != null)
                    OutlookProcessingLogic.ReleaseComObject(outlookComItem);
            }
		}

        /// <summary>
        /// Runs one secure-attach command. Without a handler registered under the mode's event key
        /// it returns NoAction. Otherwise it gathers input by mode: a folder picker, a file picker,
        /// or, for AttachAll, the item's attachments reviewed in frmAskUploadAttachments. When
        /// anything is chosen, it requires auto sign-in, gets a progress window and raises the
        /// handler, returning SecureUpload. A failed sign-in, a missing window or a prompt
        /// cancelled during a send returns Abort.
        /// </summary>
        private SecureAttachActionTaken RunSecureAttach(IOutlookItemContext wrapper, object outlookComItem, AttachFilesMode attachMode, SecureAttachMode sendRoutine, bool autoUploadIndividualAttachmentsOnly)
        {
            var targetEvents = (attachMode == AttachFilesMode.AttachFolder)
                                    ? SecureAttachFolderCommandEventKey
                                    : SecureAttachCommandEventKey;
            // Handlers live in the component's Events list: AttachFolder uses its own key, and
            // every other mode shares SecureAttachCommandEventKey.
            var handler = (EventHandler<ProgressWindowFilesEventArgs>)Events[targetEvents];
            if (handler != null)
            {
                string[] filePaths;

                OutlookItemRef commandCallerItem = null;
                switch (attachMode)
                {
                    case AttachFilesMode.AttachFolder:
                        filePaths = processor.SelectFolderPath(WindowFromComWindow(wrapper.ComWindow));
                        break;
                    case AttachFilesMode.AttachFile:
                        filePaths = processor.SelectFiles(WindowFromComWindow(wrapper.ComWindow));
                        break;
                    case AttachFilesMode.AttachAll:
                        filePaths = null;
                        // For any routine other than UserAction, recipients that do not allow
                        // automatic upload end the command with NoAction before the item is saved
                        // or wrapped.
                        if (sendRoutine != SecureAttachMode.UserAction && !new AutoAttachmentProcessor().AllowAutoUploadBasedOnRecipients(outlookComItem))
                            return SecureAttachActionTaken.NoAction;
                        if (outlookComItem != null)
                        {
                            // The item is saved before its attachments are wrapped.
                            // FileAttachmentsOnly is true for every routine except a private
                            // message.
                            OutlookProcessingLogic.EnsureItemSaved(outlookComItem);
                            commandCallerItem = new OutlookItemRef(outlookComItem)
                                {
                                    FileAttachmentsOnly = sendRoutine != SecureAttachMode.PrivateMessage
                                };
                        }
                        break;
                    default:
                        filePaths = null;
                        break;
                }

                // A using statement on a null reference is legal in C# and simply skips Dispose,
                // which covers all modes other than AttachAll.
                using (commandCallerItem) //may be null
                {
                    var havePaths = false;
                    IOutlookAttachmentsContainer container = null;

                    if (commandCallerItem != null)
                    {
                        using (frmAskUploadAttachments frm = new frmAskUploadAttachments())
                        {
                            // Init decides whether there is anything to review. When it returns
                            // false no upload follows from this branch, because havePaths stays
                            // false and AttachAll has no file paths. A user-started command opens
                            // the settings form instead.
                            if (frm.Init(commandCallerItem, settingsProviderFile, autoUploadIndividualAttachmentsOnly, sendRoutine != SecureAttachMode.UserAction))
                            {
                                bool actionTaken = false;
                                // During a send the form offers a cancel-send option.
                                // Individual-only auto upload skips the dialog and proceeds if any
                                // attachment is selected; otherwise the size-based auto-upload
                                // option decides.
                                if (sendRoutine != SecureAttachMode.UserAction)
                                {
                                    frm.EnableCancelSend();
                                    if (autoUploadIndividualAttachmentsOnly)
                                    {
                                        havePaths = frm.GetAttachments(true).Any();
                                        actionTaken = true;
                                    }
                                    else
                                    {
                                        var autoUploadOption = settingsProviderFile.CurrentSettings.ResolveAutoUploadOption(frm.CalculateSelectedAttachmentSize);
                                        switch (autoUploadOption)
                                        {
                                            // Automatic upload skips the dialog only after an
                                            // earlier confirmation set confirmedAutoUpload or when
                                            // the setting is enforced; until then the dialog opens
                                            // with its settings already shown.
                                            case AutoUploadWhenSendEmail.Automatic:
                                                if (!confirmedAutoUpload && !settingsProviderFile.CurrentSettings.AutoUploadWhenSendEmailEnforced)
                                                    frm.ShowSettingsOnLoad();
                                                else
                                                    havePaths = true;
                                                break;
                                            // Never ends ordinary sends with no upload and no
                                            // dialog. A private message still falls through to the
                                            // dialog below.
                                            case AutoUploadWhenSendEmail.Never:
                                                if (sendRoutine != SecureAttachMode.PrivateMessage)
                                                {
                                                    actionTaken = true;
                                                    filePaths = null;
                                                }
                                                break;
                                        }
                                    }
                                }
                                // Example: the user presses OK with two attachments selected and
                                // the option resolves to Automatic, so confirmedAutoUpload becomes
                                // true and later automatic sends can skip the dialog. Cancel
                                // during a send returns Abort; Cancel on a user command ends with
                                // NoAction.
                                if (!havePaths && !actionTaken)
                                {
                                    var dialogResult = frm.ShowDialog(GetNativeWindow(wrapper));
                                    if (dialogResult == CustomForms.DialogResult.OK)
                                    {
                                        if (frm.GetAttachments(true).Any())
                                        {
                                            if (settingsProviderFile.CurrentSettings.ResolveAutoUploadOption(frm.CalculateSelectedAttachmentSize) == AutoUploadWhenSendEmail.Automatic)
                                                confirmedAutoUpload = true;
                                            havePaths = true;
                                        }
                                    }
                                    else if (sendRoutine != SecureAttachMode.UserAction)
                                        return SecureAttachActionTaken.Abort;
                                }
                            }
                            else if (sendRoutine == SecureAttachMode.UserAction)
                                frm.ShowSettings(GetNativeWindow(wrapper));

                            // Selected attachments become the container handed to the handler; the
                            // unselected ones from GetAttachments(false) are disposed immediately.
                            container = new OutlookItemAttachments(frm.GetAttachments(true).ToArray());
                            foreach (var it in frm.GetAttachments(false))
                                ((IDisposable)it).Dispose();
                        }
                    }

                    // When both are null nothing is disposed; otherwise the container is disposed
                    // as this block ends, which is after the handler call has returned.
                    using (container == commandCallerItem ? null : (IDisposable)container)
                    {
                        // File and folder pickers turn on havePaths here; a null or empty array
                        // counts as nothing chosen.
                        if (filePaths != null && filePaths.Length != 0) //paths calculated from a command other than attachment of the current item
                            havePaths = true;

                        if (havePaths)
                        {
                            // Whole-item runs save the item once more right before upload;
                            // individual-only automatic runs skip this save.
                            if (attachMode == AttachFilesMode.AttachAll && !autoUploadIndividualAttachmentsOnly)
                            {
                                if (outlookComItem != null)
                                    OutlookProcessingLogic.EnsureItemSaved(outlookComItem);
                            }

                            if (!processor.AutoSignInSettings())
                                return SecureAttachActionTaken.Abort;

                            // An existing hidden progress window is reused first. Otherwise a new
                            // one is created: minimized for automatic runs, normal for user
                            // commands.
                            var progressWindow = wrapper.GetProgressWindow(ProgressWindowCreationMode.PresentHidden, AddIdMode.Relaxed) ??
                                                 wrapper.GetProgressWindow(sendRoutine != SecureAttachMode.UserAction ? ProgressWindowCreationMode.CreateMinimized : ProgressWindowCreationMode.CreateNew, default(AddIdMode?));
                            if (progressWindow != null)
                            {
                                handler(this, new ProgressWindowFilesEventArgs(container, progressWindow, wrapper, attachMode, filePaths));
                                return SecureAttachActionTaken.SecureUpload;
                            }

                            //cancel commands from attempting to continue to process
                            return SecureAttachActionTaken.Abort;
                        }
                    }
                }
            }

            return SecureAttachActionTaken.NoAction;
        }

        /// <summary>
        /// Looks for the inline response COM object whose reference equals itemObject, checking the
        /// active explorer first and then each other explorer. Returns that object or, when none
        /// matches, the active explorer's response, which may be null. Failures getting the active
        /// explorer or a response are swallowed. Non-matching responses from other explorers and
        /// every explorer are released; the active response is released only when a different match
        /// is returned.
        /// </summary>
        private object FindInlineResponse(object itemObject)
        {
            if (itemObject == null)
                return null;

            Outlook._Explorer activeExplorer;

            try
            {
                activeExplorer = OutlookApp.ActiveExplorer();
            }
            catch
            {
                activeExplorer = null;
            }

            object activeInlineResponse = null;
            if (activeExplorer != null)
            {
                try
                {
                    activeInlineResponse = OutlookProcessingLogic.GetActiveInlineResponse(activeExplorer);
                }
                catch
                {
                }
            }

            object result = null;
            if (activeInlineResponse == itemObject)
                result = activeInlineResponse;
            else
            {
                var explorers = OutlookApp.Explorers;
                // Explorers is one-based, and the loop stops at the first match because result is
                // no longer null.
                for (int i = 1; i <= explorers.Count && result == null; i++)
                {
                    var curExplorer = explorers.Item(i);

                    if (curExplorer != activeExplorer)
                    {
                        try
                        {
                            var curInlineResponse = OutlookProcessingLogic.GetActiveInlineResponse(curExplorer);
                            if (curInlineResponse != null)
                            {
                                if (curInlineResponse == itemObject)
                                    result = curInlineResponse;
                                else
                                    OutlookProcessingLogic.ReleaseComObject(curInlineResponse);
                            }
                        }
                        catch
                        {
                        }
                    }

                    // Each explorer reference is released every pass, whether or not its inline
                    // response matched.
                    OutlookProcessingLogic.ReleaseComObject(curExplorer);
                }
                OutlookProcessingLogic.ReleaseComObject(explorers);
            }

            if (activeExplorer != null)
                OutlookProcessingLogic.ReleaseComObject(activeExplorer);

            if (result != null && activeInlineResponse != null && activeInlineResponse != result)
            {
                OutlookProcessingLogic.ReleaseComObject(activeInlineResponse);
            }

            return result ?? activeInlineResponse;
        }

		/// <summary>
		/// Wraps the inline-response setup so an exception is traced instead of escaping into the
		/// Outlook event.
		/// </summary>
		private void adxOutlookEvents_ExplorerInlineResponse(object sender, object itemObject)
		{
		    Utils.TraceVerbose("ExplorerInlineResponse_Start");
		    try
		    {
                OnExplorerInlineResponse(itemObject);
		    }
		    catch (Exception ex)
		    {
		        Utils.Trace(ex);
		    }
            Utils.TraceVerbose("ExplorerInlineResponse_End");
        }

        /// <summary>
        /// Computed once from the host major version (16 or higher) and cached in _isOl2019 for
        /// later reads.
        /// </summary>
        bool SupportOutlook2019
        {
            get
            {
                if (!this._isOl2019.HasValue)
                    _isOl2019 = base.HostMajorVersion >= 16;
                return _isOl2019.Value;
            }
        }

        /// <summary>
        /// Runs only when item events can be activated. Unless NoInterceptDragDrop is set, it hooks
        /// drag-and-drop on the active explorer's window. It then registers an event-bound
        /// container for the new inline response. Each call adds one entry to inlineResponses;
        /// RefineInlineResponses later removes entries that are no longer active.
        /// </summary>
        private void OnExplorerInlineResponse(object itemObject)
        {
            if (OutlookItemEvents.CanBeActivated)
            {
                if (!MigrationUtils.Instance.CurrentSettings.NoInterceptDragDrop)
                {
                    var currentExplorer = OutlookApp.ActiveExplorer();
                    if (currentExplorer != null)
                        try
                        {
                            IntPtr hwnd;
                            try
                            {
                                // A failed handle lookup becomes zero, which skips hooking without
                                // affecting the container registration below.
                                hwnd = base.GetOutlookWindowHandle(currentExplorer);
                            }
                            catch
                            {
                                hwnd = IntPtr.Zero;
                            }
                            if (hwnd != IntPtr.Zero)
                            {
                                // Each window handle is hooked once; later inline responses in the
                                // same window only refresh the existing hook.
                                if (!inspectorsHooked.ContainsKey(hwnd))
                                {
                                    Trace.TraceInformation("Hooking drag-and-drop for inline response window: 0x{0:X}", hwnd);
                                    this.HookInspector(() => new Outlook2013InlineResponseTarget(hwnd, new InlineResponseDropFileCallback(currentExplorer, this), SupportOutlook2019));
                                }
                                else
                                    inspectorsHooked[hwnd].Refresh();
                            }
                        }
                        finally
                        {
                            OutlookProcessingLogic.ReleaseComObject(currentExplorer);
                        }
                }

                OutlookItemEvents explorerEvents = null;
                // The container and event wrapper are created first and nulled once stored in
                // inlineResponses, so the finally block disposes them only when a step before
                // storing failed.
                var inlineResponse = new OutlookItemContainerInlineResponse(this, null, true);
                try
                {
                    inlineResponse.AutoCreateItem = true;
                    explorerEvents = new OutlookItemEvents(this);
                    explorerEvents.BoundItemContainer = inlineResponse;
                    var currentInlineComResponse = FindInlineResponse(itemObject);
                    // FindInlineResponse returns null only when nothing matched and no explorer
                    // had an active response; the event's own object is then used.
                    if (currentInlineComResponse == null)
                    {
                        //subobject, so may outlive the original event object, hence add reference - will dispose explicitly
                        Marshal.AddRef(Marshal.GetIUnknownForObject(itemObject));
                        currentInlineComResponse = itemObject;
                    }
                    explorerEvents.ConnectTo(currentInlineComResponse, true);
                    inlineResponses.Add(new InlineItemContainerInfo
                    {
                        EventHandler = explorerEvents,
                        ItemContainer = inlineResponse
                    });
                    explorerEvents = null;
                    inlineResponse = null;
                }
                finally
                {
                    if (explorerEvents != null)
                        explorerEvents.Dispose();
                    if (inlineResponse != null)
                        inlineResponse.Dispose();
                }

            }
        }

        /// <summary>
        /// Gathers, for each explorer with an active inline response, the KeyObject of the stored
        /// entry matching it. It then disposes and removes every stored entry not in that set,
        /// walking backwards so removals keep later indices valid. Example: with three stored
        /// entries and one explorer whose active response matches the second, the first and third
        /// are disposed.
        /// </summary>
        void RefineInlineResponses()
        {
            if (OutlookItemEvents.CanBeActivated && inlineResponses.Count > 0)
            {
                var activeResponses = new List<object>();
                var explorers = OutlookApp.Explorers;
                for (int i = 1; i <= explorers.Count; i++)
                {
                    var explorer = explorers.Item(i);
                    var activeInlineResponse = OutlookProcessingLogic.GetActiveInlineResponse(explorer);
                    if (activeInlineResponse != null)
                    {
                        var container = GetActiveContainerOnInlineResponseCleanup(activeInlineResponse);
                        if (container.KeyObject != null)
                            activeResponses.Add(container.KeyObject);
                        OutlookProcessingLogic.ReleaseComObject(activeInlineResponse);
                    }
                    OutlookProcessingLogic.ReleaseComObject(explorer);
                }
                OutlookProcessingLogic.ReleaseComObject(explorers);
                for (int i = inlineResponses.Count - 1; i >= 0; i--)
                {
                    var c = inlineResponses[i];
                    if (!activeResponses.Contains(c.KeyObject))
                    {
                        c.Dispose();
                        inlineResponses.RemoveAt(i);
                    }
                }
            }
        }

        private void adxOutlookEvents_ExplorerInlineResponseClose(object sender, EventArgs e)
		{
		    Utils.TraceVerbose("ExplorerInlineResponseClose_Start");
		    RefineInlineResponses();
            Utils.TraceVerbose("ExplorerInlineResponseClose_End");
        }

		/// <summary>
		/// Same dialog override as the inspector command, but attached files go to a container for
		/// the active inline response, created with AutoCreateItem.
		/// </summary>
		private void ribbonCmdAttachOnInlineResponse_OnAction(Object sender, AddinExpress.MSO.IRibbonControl control, bool pressed, ADXCancelEventArgs e)
		{
			try
			{
                if (!e.Cancel)
                    e.Cancel = ExecuteAttachFile(CreateItemContainerOnActiveInlineResponse);
			}
			catch(Exception ex)
			{
				ShowEx(ex);
			}
		}

        IOutlookItemContext GetContextWrapper(IRibbonControl control)
        {
            return GetContextWrapperFromComContext(control.Context);
        }

        /// <summary>
        /// On hosts with major version 15 or later an explorer context gets an inline-response
        /// wrapper. An inspector context gets an inspector wrapper on any version. Anything else
        /// yields null, which DispatchClick treats as having no item to act on.
        /// </summary>
        IOutlookItemContext GetContextWrapperFromComContext(object comContext)
        {
            if (base.HostMajorVersion >= 15)
            {
                var explorerContext = comContext as Outlook._Explorer;
                if (explorerContext != null)
                    return new InlineResponseContextWrapper(explorerContext, this);
            }
            var inspectorContext = comContext as Outlook._Inspector;
            if (inspectorContext != null)
                return new InspectorContextWrapper(inspectorContext, this);

            return null;
        }

        /// <summary>
        /// Errors from ActiveInspector are swallowed and give null, the same as having no open
        /// inspector.
        /// </summary>
        IOutlookItemContext GetCurrentInspectorContextWrapper()
        {
            try
            {
                var ins = OutlookApp.ActiveInspector();
                if (ins != null)
                    return new InspectorContextWrapper(ins, this);
            }
            catch 
            { }
            return null;
        }

        static RibbonCommandAction GetRibbonAction(string controlId)
        {
            // The id is split on '_' and must start with "SelveNor". Segments are scanned from the
            // last one backwards, so the last known token wins. For example,
            // "SelveNor_Menu_OptionAttach" maps to AttachFile.
            string[] split = controlId.Split('_');
            // An id whose first segment is not the prefix, or that has no recognised segment after
            // it, maps to Unknown; the prefix segment itself is never matched as a token.
            if (split.Length >= 0 && split[0] == "SelveNor")
                for (int i = split.Length - 1; i >= 1; i--)
                {
                    switch (split[i])
                    {
                        case "OptionAttach":
                            return RibbonCommandAction.AttachFile;
                        case "OptionAttachFolder":
                            return RibbonCommandAction.AttachFolder;
                        case "OptionFileRequest":
                            return RibbonCommandAction.InsertFileRequest;
                        case "OptionPrivateMessage":
                            return RibbonCommandAction.PrivateMessage;
                        case "OptionResend":
                            return RibbonCommandAction.Resend;
                        case "OptionAttachAll":
                            return RibbonCommandAction.AttachAll;
                        case "OptionSetup":
                        case "OptionSetup2":
                        case "Setup":
                        case "Setup2":
                            return RibbonCommandAction.ShowSetup;
                    }
                }
            return RibbonCommandAction.Unknown;
        }

        /// <summary>
        /// Handles actions that need no item context. Only ShowSetup is handled here; false for all
        /// others tells the caller to build a context and try again.
        /// </summary>
        private static bool DispatchClick(RibbonCommandAction action)
        {
            switch (action)
            {
                case RibbonCommandAction.ShowSetup:
                    LaunchSetup();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Every item action returns true even when the secure-attach run takes no action. For
        /// PrivateMessage, secure send is tried first, and AttachAll runs only when FireSecureSend
        /// returns false. Unlisted actions fall back to the context-free overload.
        /// </summary>
        private bool DispatchClick(RibbonCommandAction action, IOutlookItemContext itemContext)
        {
            switch (action)
            {
                case RibbonCommandAction.AttachFile:
                    RunSecureAttach(itemContext, AttachFilesMode.AttachFile, SecureAttachMode.UserAction);
                    break;
                case RibbonCommandAction.AttachFolder:
                    RunSecureAttach(itemContext, AttachFilesMode.AttachFolder, SecureAttachMode.UserAction);
                    break;
                case RibbonCommandAction.InsertFileRequest:
                    InsertFileRequest(itemContext);
                    break;
                case RibbonCommandAction.Resend:
                    FireSecureResend(itemContext);
                    break;
                case RibbonCommandAction.PrivateMessage:
                    {
                        if (!FireSecureSend(itemContext))
                            RunSecureAttach(itemContext, AttachFilesMode.AttachAll, SecureAttachMode.UserAction);
                    }
                    break;
                case RibbonCommandAction.AttachAll:
                    RunSecureAttach(itemContext, AttachFilesMode.AttachAll, SecureAttachMode.UserAction);
                    break;
                default:
                    return DispatchClick(action);
            }
            return true;
        }

        /// <summary>
        /// For a split button the id of the button chosen by PickActionButton is used, and for a
        /// plain button its own id; any other sender gives null, so the control id decides.
        /// </summary>
        static string PickOverrideId(object sender)
        {
            var split = sender as ADXRibbonSplitButton;
            var button = split != null ? PickActionButton(split) : sender as ADXRibbonButton;
            return button != null ? button.Id : null;
        }

        /// <summary>
        /// Resolves the action from the override id or the control id, tries context-free dispatch,
        /// then dispatches with an item context. Returns false for an unknown action, a missing
        /// context or an exception, which is shown to the user.
        /// </summary>
        private bool DispatchClick(object sender, IRibbonControl control)
        {
            try
            {
                var action = GetRibbonAction(PickOverrideId(sender) ?? control.Id);
                if (action != RibbonCommandAction.Unknown)
                {
                    if (DispatchClick(action))
                        return true;
                    var itemContext = GetContextWrapper(control);
                    if (itemContext != null)
                        return DispatchClick(action, itemContext);
                }
            }
            catch (Exception ex)
            {
                ShowEx(ex);
            }
            return false;
        }

        #endregion Ribbon events

		#region OtlConnection events

        /// <summary>
        /// Stale inline-response entries are pruned on every selection change; errors are only
        /// traced, and the end trace is written in finally.
        /// </summary>
        private void adxOutlookEvents_ExplorerSelectionChange(object sender, object explorer)
        {
            try
            {
                Utils.TraceVerbose("ExplorerSelectionChange_Start");
                RefineInlineResponses();
            }
            catch (Exception ex)
            {
                Utils.Trace(ex);
            }
            finally
            {
                Utils.TraceVerbose("ExplorerSelectionChange_End ");
            }
        }

		/// <summary>
		/// Outlook policies are overridden again once autodiscover completes.
		/// </summary>
		private void adxOutlookEvents_AutoDiscoverComplete(object sender, System.EventArgs e)
		{
		    Utils.TraceVerbose("AutoDiscoverComplete_Start");
		    OverrideOutlookPolicies();
            Utils.TraceVerbose("AutoDiscoverComplete_End");
        }

		/// <summary>
		/// Outlook policies are also overridden again at the end of each sync.
		/// </summary>
		private void adxOutlookEvents_SyncEnd(object sender, object syncObject)
		{
		    Utils.TraceVerbose("SyncEnd_Start");
		    OverrideOutlookPolicies();
		    Utils.TraceVerbose("SyncEnd_End");
        }

        #endregion OtlConnection events
		#endregion Event handlers
       
        #region Internal methods and properties

        /// <summary>
        /// Feeds every address of every recipient into a SingleRecipientEvaluator and returns its
        /// single address, or null when the run was stopped. The scan stops at the first address
        /// the evaluator rejects, or as soon as a lookup sets Logic.WarnedOnFailure. A single
        /// recipient with CC passes silently in Copy mode and asks OK/Cancel in the default or
        /// Prompt mode. Other outcomes warn unless a failure warning was already shown.
        /// </summary>
        string GetSingleRecipientOfMessage(object comObject)
        {
            var evaluator = new SingleRecipientEvaluator();
            bool wasWarned = false;

            // WarnedOnFailure is reset before collecting recipients and again per recipient, so
            // only the current lookup's failure stops the scan.
            Logic.WarnedOnFailure = false;
            foreach (var recipientInfo in Logic.AddressProcessor.GetRecipients(comObject, true))
            {
                Logic.WarnedOnFailure = false;
                foreach (var addr in Logic.AddressProcessor.GetAddresses(recipientInfo.Key))
                {
                    if (!evaluator.AddRecipient(addr, recipientInfo.Value) || Logic.WarnedOnFailure)
                    {
                        wasWarned = true;
                        break;
                    }
                }
                if (wasWarned)
                    break;
            }

            var result = evaluator.Result;
            // Any result other than SingleRecipient starts out needing a warning; only the
            // SingleWithCc case below can clear it.
            var shouldWarnNumRecipients = result != SingleRecipientEvaluationResults.SingleRecipient;
            switch (result)
            {
                case SingleRecipientEvaluationResults.SingleWithCc:
                    var ccRecipientsMode = settingsProviderFile.CurrentSettings.FileRequestCcRecipientsMode;
                    if (ccRecipientsMode == FileRequestCcRecipientsMode.Copy)
                    {
                        shouldWarnNumRecipients = false;
                    }
                    else if (ccRecipientsMode == default(FileRequestCcRecipientsMode) || ccRecipientsMode == FileRequestCcRecipientsMode.Prompt)
                    {
                        shouldWarnNumRecipients = false;
                        if (!FormUtils.ShowOkCancel(null, Resources.WarnSingleAddressFileRequest))
                            wasWarned = true;
                    }
                    break;
            }

            if (!Logic.WarnedOnFailure && shouldWarnNumRecipients)
                FormUtils.ShowWarning(Messages.FileRequestNeedsSingleRecipient);

            // Example: one To and one CC recipient in Prompt mode; if the user cancels, wasWarned
            // becomes true and null is returned even though the evaluator holds an address.
            return !wasWarned ? evaluator.SingleAddress() : null;
        }

        /// <summary>
        /// Returns null for a null COM window. If the handle lookup fails, the zero handle is still
        /// passed on to FormUtils.WindowFromHandle.
        /// </summary>
        System.Windows.Forms.IWin32Window GetNativeWindowForComWindow(object comWindow)
        {
            IntPtr windowHandle = IntPtr.Zero;

            if (comWindow != null)
            {
                try
                {
                    windowHandle = base.GetOutlookWindowHandle(comWindow);
                }
                catch 
                {}
                
                return FormUtils.WindowFromHandle(windowHandle);
            }

            return null;
        }

        #endregion
    }
}
