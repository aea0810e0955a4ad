/*
 * Implements the add-in's ribbon, keyboard and timer handlers, plus the nested helper classes they
 * rely on. A file-request command reads the open message's address, subject and body, then creates
 * the request on a thread-pool thread while a wait dialog is shown. It then inserts the returned
 * link through the Word editor, falls back to keystrokes, and finally falls back to a dialog
 * showing the link. Work meant for the UI thread is queued under a lock and drained by a timer. A
 * watch timer checks for modal inspectors and can start automatic attachment upload. The nested
 * classes apply branded ribbon resources, register environment information, host task panes and
 * map ribbon button ids.
 */
namespace SelveNor
{
    using AddinExpress.MSO;
    using AddinExpress.OL;
    using SelveNor.ItemContainers;
    using SelveNor.Settings;
    using SelveNor.WCF;
    using Microsoft.Win32;
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;
    using System.Text.RegularExpressions;
    using Outlook = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// Represents the Add-in Express module.
    /// </summary> 
    /// <remarks>Add-in Express Outlook Add-in</remarks>
    public sealed partial class AddinModule : ADXAddinModule, IFormPresenter, IAddinHost
    {
        private static bool tracerInitialized = false;

        #region Events
        /// <summary>
        /// Each key is a distinct object instance, so only reference identity tells the keys apart.
        /// </summary>
        private static readonly object SecureAttachCommandEventKey = new object();
        private static readonly object SecureAttachFolderCommandEventKey = new object();
        private static readonly object SecureResendCommandEventKey = new object();
        private static readonly object ConfigurationCommandEventKey = new object();
        private static readonly object SecureSendCommandEventKey = new object();
        private static readonly object SavePreferencesCommandKey = new object();
        private static readonly object ShowAttachmentsPaneCommandKey = new object();
        #endregion

        /// <summary>
        /// Split-button id mapped to its default button's id from the ribbon XML and the id that
        /// default button maps to among the known ids (the same id when none is known).
        /// </summary>
        private static readonly Dictionary<string, Tuple<string, string>> defaultRibbonButtons = new Dictionary<string, Tuple<string, string>>();

        /// <summary>
        /// Any exception while resolving the COM window gives null instead of propagating, so
        /// callers must accept a null owner.
        /// </summary>
        private IWin32Window GetNativeWindow(IOutlookItemContext contextWrapper)
        {
            try
            {
                return GetNativeWindowForComWindow(contextWrapper.ComWindow);
            }
            catch
            {
                return null;
            }
        }

        #region File request

        /// <summary>
        /// Does nothing unless sign-in settings succeed and the current item yields a non-empty
        /// address from GetSingleRecipientOfMessage. A server failure is rethrown to the caller
        /// after the wait dialog closes. A link that cannot be pasted is shown in a dialog.
        /// </summary>
        private void InsertFileRequest(IOutlookItemContext contextWrapper)
        {
            if (!Processor.AutoSignInSettings())
            {
                return;
            }

            string useAddress = null;
            string subject = null;
            string plainBody = null;

            object item = contextWrapper.GetCurrentItem();
            if (item != null)
            {
                // The item is saved before its properties are read. Subject and body are read only
                // after an address was found, since nothing happens without one.
                OutlookProcessingLogic.EnsureItemSaved(item);
                try
                {
                    useAddress = GetSingleRecipientOfMessage(item);
                    if (!string.IsNullOrEmpty(useAddress))
                    {
                        subject = OutlookProcessingLogic.GetComProperty(item, "Subject") as string;
                        plainBody = OutlookProcessingLogic.GetComProperty(item, "Body") as string;
                    }
                }
                finally
                {
                    // Released in finally so the COM reference is freed even when reading a
                    // property throws; the strings already read stay usable.
                    OutlookProcessingLogic.ReleaseComObject(item);
                }
            }

            if (string.IsNullOrEmpty(useAddress))
            {
                return;
            }

            string insertLink = null;
            Exception showEx = null;
            bool doneOperation = false;
            // The owner window is resolved on the calling thread before the worker starts and is
            // reused for the wait dialog and any URL dialog.
            IWin32Window owner = GetNativeWindow(contextWrapper);

            using (IWaitDialog waitDialog = FormUtils.CreateWaitDialog())
            {
                // The dialog gets a delegate over the captured doneOperation flag. The worker sets
                // the flag in finally, so it becomes true whether the request succeeds or throws.
                waitDialog.SetCompleted(new Func<bool>(() => doneOperation));

                // The worker catches every exception into showEx, because an unhandled exception
                // on a thread-pool thread would end the process; the captured exception is
                // rethrown after the dialog closes.
                ThreadPool.QueueUserWorkItem(state =>
                {
                    // SendEmail is false; the returned link is placed into the open message by the
                    // code below. Multiuse comes straight from policy and may be null.
                    FileRequestParameters parameters = new FileRequestParameters
                    {
                        Recipient = useAddress,
                        Subject = subject,
                        Message = plainBody,
                        SendEmail = false,
                        Multiuse = MigrationUtils.Instance.CurrentSettings.GetBoolPolicySetting("FileRequestMultiuse")
                    };

                    // Only a positive policy value sets an expiry; null, zero or a negative value
                    // leave ExpiresAt unset. For example, 7 gives midnight today plus seven days.
                    int? expirationDays = MigrationUtils.Instance.CurrentSettings.GetIntPolicySetting("FileRequestExpirationDays");
                    if (expirationDays.GetValueOrDefault(0) > 0)
                    {
                        parameters.ExpiresAt = DateTime.Today.AddDays(expirationDays.Value);
                    }

                    try
                    {
                        // A fresh uploader is created for this single call and disposed right
                        // after it.
                        using (FTA.Uploader uploader = new FTA.Uploader(ClassFactory.Instance))
                        {
                            insertLink = uploader.CreateFileRequest(parameters);
                        }
                    }
                    catch (Exception ex)
                    {
                        showEx = ex;
                    }
                    finally
                    {
                        doneOperation = true;
                    }
                });

                waitDialog.ShowDialog(owner);
            }

            if (showEx != null)
            {
                throw showEx;
            }

            // An empty or null link ends the command quietly, with no paste and no dialog.
            if (string.IsNullOrEmpty(insertLink))
            {
                return;
            }

            // The template replaces the bare link only if the result still contains the link. With
            // template "Upload: %LINK%" and link L the inserted text is "Upload: L". A template
            // without the placeholder normally leaves the bare link in use.
            string template = MigrationUtils.Instance.CurrentSettings.InsertFileRequestTemplate;
            if (!string.IsNullOrWhiteSpace(template))
            {
                string formatted = template.Replace("%LINK%", insertLink);
                if (formatted.Contains(insertLink))
                {
                    insertLink = formatted;
                }
            }

            // Three insertion strategies are tried in order: the Word object model, then
            // synthesized keystrokes unless settings forbid them, then a dialog showing the text.
            bool pasted = false;
            Exception pasteError = null;

            // A Word API failure is kept, not thrown, so the keystroke fallback can still run and
            // the error can reach the URL dialog.
            try
            {
                pasted = PasteThroughWordApi(contextWrapper, insertLink);
            }
            catch (Exception ex)
            {
                pasteError = ex;
            }

            // The keystroke path runs only for a window tracked in inspectorsHooked that has an
            // HTML editor sub-window. The window is activated and the editor focused, with message
            // pumping between steps so each focus change takes effect before the keys are sent.
            if (!pasted && !settingsProviderFile.CurrentSettings.DoNotUseSendKeysToPasteLink)
            {
                object currentItem = null;
                try
                {
                    object comWindow = contextWrapper.ComWindow;
                    IntPtr windowHandle = GetOutlookWindowHandle(comWindow);
                    if (windowHandle != IntPtr.Zero && inspectorsHooked.ContainsKey(windowHandle))
                    {
                        IntPtr editorHandle = inspectorsHooked[windowHandle].GetSubWindow(SubWindowType.HtmlEditor);
                        if (editorHandle != IntPtr.Zero)
                        {
                            OutlookProcessingLogic.InvokeComMethod(comWindow, "Activate");
                            NativeMethods.SetForegroundWindow(windowHandle);
                            Application.DoEvents();
                            NativeMethods.SetFocus(editorHandle);
                            Application.DoEvents();
                            SendKeys.SendWait(EscapeForSendKeys(insertLink));
                            Application.DoEvents();

                            // Success is judged by re-reading the item body and checking that it
                            // contains the inserted text; a missing wrapper leaves pasted false.
                            currentItem = contextWrapper.GetCurrentItem();
                            IComItemWrapper wrapper = OutlookProcessingLogic.WrapItem(currentItem);
                            if (wrapper != null)
                            {
                                pasted = (wrapper.Body ?? "").Contains(insertLink);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // If the Word path already failed, both errors are kept together in an
                    // AggregateException rather than one replacing the other.
                    if (pasteError == null)
                    {
                        pasteError = ex;
                    }
                    else
                    {
                        pasteError = new AggregateException(pasteError, ex);
                    }
                }
                finally
                {
                    if (currentItem != null)
                    {
                        OutlookProcessingLogic.ReleaseComObject(currentItem);
                    }
                }
            }

            // Reached when neither strategy is confirmed; the text and any collected error go to a
            // URL dialog owned by the message window.
            if (!pasted)
            {
                IShowUrlDialog urlDialog = FormUtils.CreateShowUrlDialog();
                urlDialog.Init(insertLink, pasteError);
                urlDialog.Adjust(owner);
                urlDialog.Show(owner);
            }
        }

        /// <summary>
        /// Wraps each SendKeys control character in braces so it is typed literally. For example,
        /// "a+b(1)" becomes "a{+}b{(}1{)}".
        /// </summary>
        private static string EscapeForSendKeys(string text)
        {
            return Regex.Replace(text, @"[+^%~(){}\[\]]", "{$0}");
        }

        /// <summary>
        /// Walks from the inspector's Word editor to its Application and then its Selection, and
        /// inserts the text after the selection. Returns true once InsertAfter was invoked and
        /// false if any link in the chain is null. Exceptions propagate to the caller, and finally
        /// releases every COM object obtained, including on the early return.
        /// </summary>
        private static bool PasteThroughWordApi(IOutlookItemContext contextWrapper, string insertLink)
        {
            object wordApplication = null;
            object selection = null;
            object wordEditor = null;

            try
            {
                wordEditor = contextWrapper.GetWordEditor();
                if (wordEditor != null)
                {
                    wordApplication = OutlookProcessingLogic.GetComProperty(wordEditor, "Application");
                    if (wordApplication != null)
                    {
                        selection = OutlookProcessingLogic.GetComProperty(wordApplication, "Selection");
                        if (selection != null)
                        {
                            OutlookProcessingLogic.InvokeComMethod(selection, "InsertAfter", new object[] { insertLink });
                            return true;
                        }
                    }
                }

                return false;
            }
            finally
            {
                if (wordEditor != null)
                {
                    OutlookProcessingLogic.ReleaseComObject(wordEditor);
                }

                if (wordApplication != null)
                {
                    OutlookProcessingLogic.ReleaseComObject(wordApplication);
                }

                if (selection != null)
                {
                    OutlookProcessingLogic.ReleaseComObject(selection);
                }
            }
        }

        #endregion

        #region UI update queue

        /// <summary>
        /// Guards replacement of updateUiActions so that adding an action and swapping the
        /// collection never interleave.
        /// </summary>
        private readonly object updateUiActionsSync = new object();

        /// <summary>
        /// The timer is disabled first, so each batch runs once. The queue is snapshotted and
        /// swapped for a new collection under the lock, so actions registered while this batch runs
        /// go into the new collection and re-enable the timer. Each action runs in its own try, so
        /// one failure is traced without skipping the rest.
        /// </summary>
        private void tmrUpdateUI_Tick(object sender, EventArgs e)
        {
            tmrUpdateUI.Enabled = false;

            Action[] actions;
            lock (updateUiActionsSync)
            {
                actions = updateUiActions.ToArray();
                if (updateUiActions != null)
                {
                    updateUiActions.Dispose();
                }

                updateUiActions = new BlockingCollection<Action>();
            }

            foreach (Action action in actions)
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Utils.Trace(ex);
                }
            }
        }

        /// <summary>
        /// Adding under the same lock means an action cannot land in a collection that is being
        /// disposed. Enabling the timer afterwards ensures a tick will drain it.
        /// </summary>
        private void RegisterUpdateUiAction(Action action)
        {
            lock (updateUiActionsSync)
            {
                updateUiActions.Add(action);
            }
            tmrUpdateUI.Enabled = true;
        }

        #endregion

        #region Command handlers

        private void adxSecureAttach_Click(object sender)
        {
            // Each fixed ribbon button dispatches its own RibbonCommandAction against the
            // currently active inspector's context.
            DispatchClick(RibbonCommandAction.AttachFile, GetCurrentInspectorContextWrapper());
        }

        private void adxSecureFolder_Click(object sender)
        {
            DispatchClick(RibbonCommandAction.AttachFolder, GetCurrentInspectorContextWrapper());
        }

        private void adxResendFiles_Click(object sender)
        {
            DispatchClick(RibbonCommandAction.Resend, GetCurrentInspectorContextWrapper());
        }

        private void ConfigurableRibbonClick_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // Configurable buttons pass the sender and control on, so the dispatcher works out the
            // action from the control.
            DispatchClick(sender, control);
        }

        #endregion

        /// <summary>
        /// The queue is disposed and nulled first. Every later cleanup step has its own empty
        /// catch, so a failing step cannot stop the rest or prevent base.Dispose from running.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (updateUiActions != null)
            {
                updateUiActions.Dispose();
                updateUiActions = null;
            }

            Trace.WriteLine("AddinModule::Dispose");

            try
            {
                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }
            }
            catch
            {
            }

            try
            {
                DisposeHookLogic();
            }
            catch
            {
            }

            try
            {
                Utils.ShutdownSession();
            }
            catch
            {
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Acts only when Outlook reports fast shutdown. The module then runs its begin-shutdown
        /// and finalize steps itself and clears the current module instance; in any other mode the
        /// event is only traced.
        /// </summary>
        private void adxOutlookEvents_Quit(object sender, EventArgs e)
        {
            try
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "adxOutlookEvents_Quit, OutlookShutdownBehavior={0}", OutlookShutdownBehavior));

                if (OutlookShutdownBehavior == OutlookShutdownBehavior.Fast)
                {
                    OnBeginShutdown();
                    OnFinalize();
                    ADXAddinModule.CurrentInstance = null;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// The timer is stopped while checking. It restarts unless a window was found and the
        /// WatchInspectorOnce policy is true or unset; an unset policy counts as true. When
        /// CheckForModalInspector throws, the exception is traced and keepWatching stays true, so
        /// watching continues.
        /// </summary>
        private void timerWatchForInspector_Tick(object sender, EventArgs e)
        {
            timerWatchForInspector.Enabled = false;
            bool keepWatching = true;

            try
            {
                if (CheckForModalInspector()
                    && MigrationUtils.Instance.CurrentSettings.GetBoolPolicySetting("WatchInspectorOnce").GetValueOrDefault(true))
                {
                    keepWatching = false;
                }
            }
            catch (Exception ex)
            {
                Utils.Trace(ex);
            }
            finally
            {
                timerWatchForInspector.Enabled = keepWatching;
            }
        }

        /// <summary>
        /// Creates and loads the startup helper only on the first call; later calls do nothing
        /// while the field is set.
        /// </summary>
        private void LoadUploaderDaemon()
        {
            if (uploaderDaemonStartup == null)
            {
                uploaderDaemonStartup = new UploaderDaemonStartup();
                uploaderDaemonStartup.Load();
            }
        }

        /// <summary>
        /// Returns true when Outlook has an active window, except when that window is a modal
        /// inspector whose unsent item has null Attachments. For a modal window it runs activation
        /// handling. For an unsent inspector item with at least one attachment it starts the
        /// threshold-based automatic upload. No active window, or an exception before one is found,
        /// returns false.
        /// </summary>
        private bool CheckForModalInspector()
        {
            object activeWindow = null;
            object currentItem = null;
            bool foundWindow = false;
            Outlook.Attachments attachments = null;

            try
            {
                activeWindow = OutlookApp.ActiveWindow();
                if (activeWindow != null)
                {
                    foundWindow = true;

                    if (NativeMethods.IsModal(GetOutlookWindowHandle(activeWindow)))
                    {
                        OnWindowActivate();

                        if (activeWindow is Outlook._Inspector)
                        {
                            // The container is disposed at the end of the block, but the item it
                            // returned is released separately in finally.
                            using (OutlookItemContainerInspector container = new OutlookItemContainerInspector(this, activeWindow, false))
                            {
                                if (container.HasWindow)
                                {
                                    currentItem = container.CurrentItem;
                                    if (currentItem != null)
                                    {
                                        IComItemWrapper wrapper = OutlookProcessingLogic.WrapItem(currentItem);
                                        if (wrapper != null && !wrapper.IsSent)
                                        {
                                            attachments = wrapper.Attachments;
                                            if (attachments == null)
                                            {
                                                foundWindow = false;
                                            }
                                            else if (attachments.Count > 0)
                                            {
                                                Outlook.Attachment attachment = null;
                                                IProgressWindow progressWindow = null;
                                                // The progress window and attachment start as null
                                                // locals passed by reference; their updated values
                                                // are not used afterwards.
                                                new AutoAttachmentProcessor().AutoUploadAttachmentOnExceedThreshold(ref progressWindow, container, currentItem, ref attachment, 0L);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Trace(ex);
            }
            finally
            {
                // Release runs for whichever COM objects were obtained before any exception, so a
                // partial walk does not leak references.
                if (currentItem != null)
                {
                    OutlookProcessingLogic.ReleaseComObject(currentItem);
                }

                if (activeWindow != null)
                {
                    OutlookProcessingLogic.ReleaseComObject(activeWindow);
                }

                if (attachments != null)
                {
                    OutlookProcessingLogic.ReleaseComObject(attachments);
                }
            }

            return foundWindow;
        }

        /// <summary>
        /// Skips work when another handler already cancelled the command. Otherwise the attach
        /// result decides whether the built-in command is cancelled. The container factory is
        /// invoked later by ExecuteAttachFile and picks an inspector or inline-response container
        /// from the control's context type.
        /// </summary>
        private void adxRibbonCommandBrowseToAttachOnInspector_OnAction(object sender, IRibbonControl control, bool pressed, ADXCancelEventArgs e)
        {
            try
            {
                if (!e.Cancel)
                {
                    e.Cancel = ExecuteAttachFile(new Func<IOutlookItemContainer>(() =>
                    {
                        if (control.Context is Outlook._Inspector)
                        {
                            return new OutlookItemContainerInspector(this, control.Context, true);
                        }

                        return new OutlookItemContainerInlineResponse(this, control.Context, true);
                    }), 0);
                }
            }
            catch (Exception ex)
            {
                ShowEx(ex);
            }
        }

        private void AddinModule_OnTaskPaneAfterShow(object sender, ADXTaskPane.ADXCustomTaskPaneInstance instance)
        {
        }

        #region Paste handling

        /// <summary>
        /// Passes Ctrl+V in SendKeys notation so HandlePaste can replay the original keystroke if
        /// nothing else takes the paste.
        /// </summary>
        private void adxKeyboardShortcutPasteCtrlV_Action(object sender)
        {
            HandlePaste("^{v}");
        }

        /// <summary>
        /// Gives Logic.OnPaste the first chance. If it declines, WM_PASTE (the standard Windows
        /// paste message) is sent to the module's native window, and a non-negative result counts
        /// as handled. As a last resort the original combination is replayed with shortcut handling
        /// switched off, so the replayed keys are not caught again by these handlers. finally turns
        /// handling back on in every case.
        /// </summary>
        private void HandlePaste(string resendCombination)
        {
            const uint WM_PASTE = 0x0302;

            try
            {
                IntPtr windowHandle = NativeWindowHandle;

                if (!Logic.OnPaste(null))
                {
                    bool handled = false;

                    if (windowHandle != IntPtr.Zero)
                    {
                        handled = NativeMethods.SendMessageInternal(windowHandle, WM_PASTE, IntPtr.Zero, IntPtr.Zero) >= 0;
                    }

                    if (!handled)
                    {
                        HandleShortcuts = false;
                        SendKeys.SendWait(resendCombination);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Trace(ex);
            }
            finally
            {
                HandleShortcuts = true;
            }
        }

        /// <summary>
        /// Same flow as Ctrl+V, replaying Shift+Insert in SendKeys notation.
        /// </summary>
        private void adxKeyboardShortcutPasteShiftIns_Action(object sender)
        {
            HandlePaste("+{INS}");
        }

        /// <summary>
        /// Cancels the built-in paste only when the add-in's paste logic reports it handled the
        /// paste for this control's context; otherwise Outlook's own paste proceeds.
        /// </summary>
        private void adxRibbonCommandPaste_OnAction(object sender, IRibbonControl control, bool pressed, ADXCancelEventArgs e)
        {
            try
            {
                if (Logic.OnPaste(control.Context))
                {
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                ShowEx(ex);
            }
        }

        #endregion

        /// <summary>
        /// Only the Visible property is decided here. The group shows while a progress window
        /// exists for the context; otherwise it follows the current item's Available flag, and with
        /// no item it is hidden.
        /// </summary>
        private void adxRibbonGroupSecureSend_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            try
            {
                if (e.PropertyType == ADXRibbonControlPropertyType.Visible)
                {
                    IOutlookItemContext context = GetContextWrapperFromComContext(e.Context);

                    if (context.GetProgressWindow(ProgressWindowCreationMode.DoNotCreate, AddIdMode.None) != null)
                    {
                        e.Value = true;
                    }
                    else
                    {
                        object item = context.GetCurrentItem();
                        if (item == null)
                        {
                            e.Value = false;
                        }
                        else
                        {
                            e.Value = OutlookProcessingLogic.WrapItem(item).Available;
                            OutlookProcessingLogic.ReleaseComObject(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error is traced only when reportedErrors.Add reports its text as new, so a
                // failure repeated on every ribbon refresh is logged once.
                if (reportedErrors.Add(ex.ToString()))
                {
                    Utils.TraceError(ex.ToString());
                }
            }
        }

        private void adxOutlookEvents_ExplorerActivate(object sender, object explorer)
        {
            Utils.TraceVerbose("ExplorerActivate_Start");
            // Explorer activation shares the same activation handling that CheckForModalInspector
            // uses for modal windows.
            OnWindowActivate();
            Utils.TraceVerbose("ExplorerActivate_End");
        }

        private void tmrRefreshRibbon_Tick(object sender, EventArgs e)
        {
            // Each tick reapplies the current settings to the ribbon, passing true.
            ApplyCurrentSettings(true);
        }

        /// <summary>
        /// Uses the active inspector as container; the value 2 is passed through to
        /// ExecuteAttachFile unchanged.
        /// </summary>
        private void adxRibbonButtonAttachFile_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            try
            {
                ExecuteAttachFile(new Func<IOutlookItemContainer>(CreateItemContainerOnActiveInspector), 2);
            }
            catch (Exception ex)
            {
                ShowEx(ex);
            }
        }

        #region Class UploaderDaemonStartup

        /// <summary>
        /// Looks up the uploader service away from the UI thread; Load returns immediately after
        /// queuing the work.
        /// </summary>
        private class UploaderDaemonStartup
        {
            public void Load()
            {
                ThreadPool.QueueUserWorkItem(EnsureUploaderServiceCallback);
            }

            // This is done in a background thread because we don't want to hang
            // up outlook if the service is not available.
            private void EnsureUploaderServiceCallback(object state)
            {
                try
                {
                    wcfHelper.GetCachedUploaderService();
                }
                catch (Exception ex)
                {
                    // We don't want to show this error if it's being fired on shutdown.
                    if (RunningState != RunningStateEnum.Initialized)
                    {
                        return;
                    }

                    FormUtils.ShowEx(ex);
                }
            }

            /// <summary>
            /// Initialized when the startup object is constructed, so the helper is captured on the
            /// thread that created it, before the background lookup runs.
            /// </summary>
            private readonly WcfHelper wcfHelper = MigrationUtils.Instance.WcfHelper;
        }

        #endregion

        #region Class UpdateResourceWorker 

        /// <summary>
        /// Applies branded captions and tips and sets visibility on ribbon and command bar
        /// controls. When VisibilityOnly is set, text and images are left alone, but the overloads
        /// that set Visible still do so.
        /// </summary>
        [Serializable]
        private class UpdateResourceWorker : UpdateVisibilityWorker
        {
            public bool VisibilityOnly
            {
                get;
                set;
            }

            public bool ReloadAfterAction
            {
                get;
                set;
            }

            /// <summary>
            /// Groups and menus both take the ribbon group resources, each passed through branding.
            /// </summary>
            public void ApplyResources(ADXRibbonGroup group)
            {
                if (VisibilityOnly)
                {
                    return;
                }

                group.Caption = settings.ApplyBranding(AddinResources.RibbonGroupCaption);
                group.ScreenTip = settings.ApplyBranding(AddinResources.RibbonGroupScreenTip);
                group.SuperTip = settings.ApplyBranding(AddinResources.RibbonGroupSuperTip);
            }

            public void ApplyResources(ADXRibbonMenu menu)
            {
                if (VisibilityOnly)
                {
                    return;
                }

                menu.Caption = settings.ApplyBranding(AddinResources.RibbonGroupCaption);
                menu.ScreenTip = settings.ApplyBranding(AddinResources.RibbonGroupScreenTip);
                menu.SuperTip = settings.ApplyBranding(AddinResources.RibbonGroupSuperTip);
            }

            public ISharedSettingsValueProvider SharedSettings
            {
                get
                {
                    return settings.Settings;
                }
            }

            #region Ribbon Select Action

            /// <summary>
            /// The three lookups cover the same seven commands; any other value throws
            /// ArgumentOutOfRangeException, so a new command needs a case in each of them.
            /// </summary>
            private static string GetCaption(JaldeTroUiCommand cmd)
            {
                switch (cmd)
                {
                    case JaldeTroUiCommand.AttachFile: return WinUI.ButtonCaptions.SecureAttachCaption;
                    case JaldeTroUiCommand.AttachFolder: return WinUI.ButtonCaptions.AttachFolderCaption;
                    case JaldeTroUiCommand.AttachAll: return WinUI.ButtonCaptions.SecureAttachAllCaption;
                    case JaldeTroUiCommand.Options: return WinUI.ButtonCaptions.OptionsLauncherCaption;
                    case JaldeTroUiCommand.ResendFiles: return WinUI.ButtonCaptions.ResendFilesCaption;
                    case JaldeTroUiCommand.SendUnprotected: return WinUI.ButtonCaptions.SecureSendCaption;
                    case JaldeTroUiCommand.FileRequest: return WinUI.ButtonCaptions.FileRequestCaption;
                    default: throw new ArgumentOutOfRangeException("cmd");
                }
            }

            private static string GetScreenTip(JaldeTroUiCommand cmd)
            {
                switch (cmd)
                {
                    case JaldeTroUiCommand.AttachFile: return WinUI.ButtonCaptions.SecureAttachScreenTip;
                    case JaldeTroUiCommand.AttachFolder: return WinUI.ButtonCaptions.AttachFolderScreenTip;
                    case JaldeTroUiCommand.AttachAll: return WinUI.ButtonCaptions.SecureAttachAllScreenTip;
                    case JaldeTroUiCommand.Options: return WinUI.ButtonCaptions.OptionsLauncherScreenTip;
                    case JaldeTroUiCommand.ResendFiles: return WinUI.ButtonCaptions.ResendFilesScreenTip;
                    case JaldeTroUiCommand.SendUnprotected: return WinUI.ButtonCaptions.SecureSendScreenTip;
                    case JaldeTroUiCommand.FileRequest: return WinUI.ButtonCaptions.FileRequestScreenTip;
                    default: throw new ArgumentOutOfRangeException("cmd");
                }
            }

            private static string GetSuperTip(JaldeTroUiCommand cmd)
            {
                switch (cmd)
                {
                    case JaldeTroUiCommand.AttachFile: return WinUI.ButtonCaptions.SecureAttachSuperTip;
                    case JaldeTroUiCommand.AttachFolder: return WinUI.ButtonCaptions.AttachFolderSuperTip;
                    case JaldeTroUiCommand.AttachAll: return WinUI.ButtonCaptions.SecureAttachAllSuperTip;
                    case JaldeTroUiCommand.Options: return WinUI.ButtonCaptions.OptionsLauncherSuperTip;
                    case JaldeTroUiCommand.ResendFiles: return WinUI.ButtonCaptions.ResendFilesSuperTip;
                    case JaldeTroUiCommand.SendUnprotected: return WinUI.ButtonCaptions.SecureSendSuperTip;
                    case JaldeTroUiCommand.FileRequest: return WinUI.ButtonCaptions.FileRequestSuperTip;
                    default: throw new ArgumentOutOfRangeException("cmd");
                }
            }

            /// <summary>
            /// Applies the proper settings to the ribbon button and all the children
            /// items according to the current user settings and configuration.
            /// </summary>
            public void ApplyResources(ADXRibbonSplitButton button)
            {
                // Stays false when PickActionButton returns null, which hides the split button
                // entirely.
                bool visible = false;

                ADXRibbonButton actionButton = PickActionButton(button);

                if (actionButton != null)
                {
                    if (!VisibilityOnly)
                    {
                        // Image list, image and built-in image are copied together so the split
                        // button's face matches the chosen child button.
                        button.ImageList = actionButton.ImageList;
                        button.Image = actionButton.Image;
                        button.ImageMso = actionButton.ImageMso;
                        button.Caption = actionButton.Caption;
                        button.ScreenTip = actionButton.ScreenTip;
                        button.SuperTip = actionButton.SuperTip;
                    }

                    visible = true;
                }

                button.Visible = visible;
            }

            public void ApplyResources(ADXRibbonButton button, JaldeTroUiCommand cmd)
            {
                if (!VisibilityOnly)
                {
                    button.Caption = settings.ApplyBranding(GetCaption(cmd));
                    button.ScreenTip = settings.ApplyBranding(GetScreenTip(cmd));
                    button.SuperTip = settings.ApplyBranding(GetSuperTip(cmd));
                }
                // Visibility comes from GetVisibility(cmd) even in VisibilityOnly mode.
                button.Visible = GetVisibility(cmd);
            }

            public void ApplyResources(ADXRibbonDialogBoxLauncher launcher)
            {
                if (!VisibilityOnly)
                {
                    // The launcher always uses the Options resources and never has its visibility
                    // changed here.
                    launcher.ScreenTip = settings.ApplyBranding(GetScreenTip(JaldeTroUiCommand.Options));
                    launcher.SuperTip = settings.ApplyBranding(GetSuperTip(JaldeTroUiCommand.Options));
                }
            }

            public void ApplyResources(ADXCommandBarControl control, JaldeTroUiCommand cmd)
            {
                if (!VisibilityOnly)
                {
                    // Command bar controls map the screen tip to TooltipText and the super tip to
                    // DescriptionText.
                    control.Caption = settings.ApplyBranding(GetCaption(cmd));
                    control.TooltipText = settings.ApplyBranding(GetScreenTip(cmd));
                    control.DescriptionText = settings.ApplyBranding(GetSuperTip(cmd));
                }
                control.Visible = GetVisibility(cmd);
            }

            public string ApplyBranding(string value)
            {
                return settings.ApplyBranding(value);
            }

            #endregion
        }

        #endregion

        #region Ribbon Bootstrapper
        /// <summary>
        /// Registers itself as the only assembly service and declares a dependency on the Windows
        /// UI bootstrapper. Register publishes one PluginInfo both to the factory and to
        /// Utils.EnvironmentInfo.
        /// </summary>
        private class PluginBootstrapper : IClassFactoryBootstrapper, IClassFactoryAssemblyService
        {
            #region Class PluginInfo

            /// <summary>
            /// Describes the host for shared code. The legacy mode flag is the inverse of the
            /// module's ribbon flag, and the version is the host's.
            /// </summary>
            private class PluginInfo : GenericEnvironmentInformation, IEnvironmentInformation2
            {
                private readonly AddinModule _module;

                public PluginInfo(AddinModule module)
                {
                    _module = module;
                    IsStandAloneApplication = false;
                    AppName = _module.AddinName;
                    AppID = "SelveNor Outlook Plugin for Windows";
                    ModeOutlook2003 = !module.isRibbonInterface;
                    IsEmailClient = true;
                    EmailClientName = "Microsoft Outlook";
                    EmailClientVersion = _module.HostVersion;
                    TempSubfolder = "VeltaRel.dll.dir";
                }
                /// <summary>
                /// Always reads the module's current active window; assigned values are discarded.
                /// </summary>
                public override IntPtr ActiveWindowHandle
                {
                    get
                    {
                        return _module.ActiveWindowHandle;
                    }
                    set
                    {
                        // Do nothing.
                    }
                }
            }
            #endregion

            private readonly AddinModule _module;

            public PluginBootstrapper(AddinModule module)
            {
                _module = module;
            }

            public IEnumerable<IClassFactoryAssemblyService> AllFactoryAssemblyServices
            {
                get
                {
                    yield return this;
                }
            }

            public IEnumerable<IClassFactoryBootstrapper> Dependencies
            {
                get
                {
                    // Being an iterator, each enumeration creates a new WindowsUiBootstrapper.
                    yield return new WindowsUiBootstrapper();
                }
            }

            public void Preregister()
            {
            }

            public void Register(IClassFactory factory)
            {
                // A null factory throws before any environment information is created or
                // published.
                if (factory == null)
                {
                    throw new ArgumentNullException("factory");
                }

                PluginInfo info = new PluginInfo(_module);
                factory.Register<IEnvironmentInformation>(info);
                Utils.EnvironmentInfo = info;
            }
        }
        #endregion

        #region Class TaskPaneControlHost

        /// <summary>
        /// Holds the task pane instance weakly, so the host does not keep it alive. SetVisible and
        /// SetHeight dereference the target directly and so assume the instance still exists.
        /// </summary>
        private class TaskPaneControlHost : IAdxControlHost, IDisposable
        {
            private Outlook._Inspector _currentInspector;
            private readonly AddinModule _mdl;
            private readonly WeakReference _instance;

            public ADXTaskPane.ADXCustomTaskPaneInstance ADXCustomTaskPaneInstance
            {
                get
                {
                    return (ADXTaskPane.ADXCustomTaskPaneInstance)_instance.Target;
                }
            }

            public void SetVisible(bool state)
            {
                ADXCustomTaskPaneInstance.Visible = state;
            }

            public void SetHeight(int height)
            {
                ADXCustomTaskPaneInstance.Height = height;
            }

            public TaskPaneControlHost(AddinModule module, ADXTaskPane.ADXCustomTaskPaneInstance instance)
            {
                Trace.TraceInformation("TaskPaneControlHost::ctor");
                _mdl = module;
                _instance = new WeakReference(instance);
            }

            #region IAdxControlHost Members

            public object AddinModule
            {
                get { return _mdl; }
            }
            #endregion

            #region IDisposable Members
            public void Dispose()
            {
                if (_currentInspector != null)
                {
                    OutlookProcessingLogic.ReleaseComObject(_currentInspector);
                    _currentInspector = null;
                }

                Trace.TraceInformation("TaskPaneControlHost::Dispose completed");
            }
            #endregion

            /// <summary>
            /// Casts the pane's window to an inspector on first access and caches it; Dispose
            /// releases the cached reference and clears it, so a later access would fetch it again.
            /// </summary>
            public Outlook._Inspector InspectorObj
            {
                get
                {
                    if (_currentInspector == null)
                    {
                        _currentInspector = (Outlook._Inspector)this.ADXCustomTaskPaneInstance.Window;
                    }

                    return _currentInspector;
                }
            }

            /// <summary>
            /// Only the Normal state shows the pane; every other region state hides it.
            /// </summary>
            public void SetRegionState(ADXRegionState state)
            {
                this.SetVisible(state == ADXRegionState.Normal);
            }
        }

        #endregion

        #region Window hooking support

        private partial class ButtonIdCollection
        {
            /// <summary>
            /// Ids that map to no action are ignored. Each action keeps a list of equivalence
            /// groups: the id joins the first group that accepts it, or starts a new group when
            /// none does.
            /// </summary>
            public void Register(string id)
            {
                RibbonCommandAction action = GetRibbonAction(id);
                if (action == RibbonCommandAction.None) return;

                List<EquivalentComponents> actionComponents;
                if (collectedComponents.ContainsKey(action))
                {
                    actionComponents = collectedComponents[action];
                }
                else
                {
                    actionComponents = new List<EquivalentComponents>();
                    collectedComponents.Add(action, actionComponents);
                }

                bool fRegistered = false;

                foreach (EquivalentComponents component in actionComponents)
                {
                    if (component.Register(id))
                    {
                        fRegistered = true;
                        break;
                    }
                }

                if (!fRegistered)
                {
                    actionComponents.Add(new EquivalentComponents(id));
                }
            }

            /// <summary>
            /// Results are cached per source id, null included, so a later Register does not change
            /// an answer already given. The new id comes from the first group registered for the
            /// action.
            /// </summary>
            public string PickId(string sourceId)
            {
                if (cachedPickedIds.ContainsKey(sourceId))
                {
                    return cachedPickedIds[sourceId];
                }

                String ribbonId = GetRibbonId(sourceId);
                RibbonCommandAction action = GetRibbonAction(ribbonId);

                String result = null;
                if (action != RibbonCommandAction.None && collectedComponents.ContainsKey(action))
                {
                    result = collectedComponents[action][0].GenerateNewId();
                }

                cachedPickedIds.Add(sourceId, result);

                return result;
            }

            private void CollectKnownIds(string id)
            {
                // Delegates to the two-argument overload with null as the second argument.
                CollectKnownIds(id, null);
            }
        }

        #endregion
    }
}
