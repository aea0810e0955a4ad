/*
 * Tracks progress windows by Outlook item id and connects the add-in to COM registration and
 * Outlook's send event. Forms are stored under an ItemId in progressWindows, and any that are also
 * IFormPresenter are subscribed to processor; Unregister removes them by value and unsubscribes
 * them. On send, ProcessSend runs, and a failure cancels the send and shows the error, while an
 * accepted send drops and releases the window for that item. The helpers that read Outlook's
 * active window, inspector or current item release each COM object they got in a finally block.
 */
namespace SelveNor
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using AddinExpress.MSO;
    using AddinExpress.OL;
    using Outlook = Microsoft.Office.Interop.Outlook;

    public sealed partial class AddinModule : AddinExpress.MSO.ADXAddinModule, IFormPresenter, IAddinHost
    {
        /// <summary>
        /// Creates the container only on the first call, so every later call returns that same
        /// instance.
        /// </summary>
        public override System.ComponentModel.IContainer GetContainer()
        {
            if (components == null)
                components = new System.ComponentModel.Container();
            return components;
        }

        [System.Runtime.InteropServices.ComRegisterFunction()]
        public static void AddinRegister(System.Type type)
        {
            AddinExpress.MSO.ADXAddinModule.ADXRegister(type);
        }
        [System.Runtime.InteropServices.ComUnregisterFunction()]
        public static void AddinUnregister(System.Type type)
        {
            AddinExpress.MSO.ADXAddinModule.ADXUnregister(type);
        }

        public override void UninstallControls()
        {
            base.UninstallControls();
        }

        /// <summary>
        /// The as cast yields null, not an exception, when the host is not an Outlook _Application.
        /// </summary>
        public Outlook._Application OutlookApp
        {
            get { return HostApplication as Outlook._Application; }
        }

        /// <summary>
        /// Empty ids are skipped; otherwise the entry is removed and ReleaseControl is called on
        /// the removed window through the callback.
        /// </summary>
        private void UnregisterAndRelease(ItemId itemID)
        {
            if (!itemID.IsEmpty)
            {
                progressWindows.Remove(itemID, w => w.ReleaseControl());
            }
        }

        internal bool IsRegistered(ItemId item)
        {
            return progressWindows.Pick(item) != null;
        }

        internal void Register(IProgressWindowInspector form, ItemId item)
        {
            // The trace and the presenter subscription happen only when Register returns true, so
            // a call that Register rejects does not subscribe the form a second time.
            if (progressWindows.Register(item, form))
            {
                Trace.TraceInformation("Registered ProgressWindow {0} by ItemID {1}", form.GetHashCode(), item);
                if (form is IFormPresenter presenter)
                {
                    processor.Subscribe(presenter);
                }
            }
        }

        /// <summary>
        /// An exception from id lookup or from Pick is swallowed, so callers get null just as they
        /// do for an empty id.
        /// </summary>
        internal IProgressWindow GetProgressWindow(object item, AddIdMode addMode)
        {
            try
            {
                var itemId = OutlookProcessingLogic.GetItemId(item, addMode);
                if (!itemId.IsEmpty)
                {
                    return progressWindows.Pick(itemId);
                }
            }
            catch { }
            return null;
        }

        internal IProgressWindow GetActiveProgressWindow(AddIdMode addMode)
        {
            // With no open inspector the method returns null at once; otherwise the current item
            // and the inspector are both released in finally, even when a window is found and
            // returned.
            var inspector = OutlookApp.ActiveInspector();
            if (inspector != null)
            {
                object item = null;
                try
                {
                    Trace.TraceInformation("Enter ActiveProgressWindow");
                    item = inspector.CurrentItem;
                    if (item != null)
                    {
                        return GetProgressWindow(item, addMode);
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception exc)
                {
                    Utils.Trace(exc);
                    return null;
                }
                finally
                {
                    if (item != null)
                        OutlookProcessingLogic.ReleaseComObject(item);
                    OutlookProcessingLogic.ReleaseComObject(inspector);
                    Trace.TraceInformation("Exit ActiveProgressWindow");
                }
            }
            return null;
        }

        internal void Unregister(IProgressWindowInspector form)
        {
            // Removal is by the form itself, so this works without knowing which ItemId the form
            // was registered under.
            progressWindows.RemoveByValue(form);
            if (form is IFormPresenter presenter)
            {
                // processor may be null here, so unsubscribing is skipped in that case.
                processor?.Unsubscribe(presenter);
            }
        }

        internal OutlookProcessingLogic Logic
        {
            get 
            {
                // Created once on first access and handed to Utils.RegisterDisposableService;
                // later reads return the same object.
                if (processingLogic == null)
                {
                    processingLogic = new OutlookProcessingLogic(this);
                    Utils.RegisterDisposableService(processingLogic);
                }
                return processingLogic; 
            }
        }

        private void adxOutlookEvents_ItemSend(object sender, ADXOlItemSendEventArgs e)
        {
            try
            {
                ProcessSend(e);
                System.Diagnostics.Trace.WriteLine("Send event processed");
                System.Diagnostics.Trace.Flush();
            }
            catch (Exception exc)
            {
                // Any exception from ProcessSend stops Outlook from sending the item.
                e.Cancel = true; // cancel send
                ShowEx(exc);
            }
            finally 
            {
                // Runs after both success and failure, but only for a send that was not cancelled,
                // whether ProcessSend set Cancel or the catch did; errors while unregistering are
                // ignored so they cannot change the send result.
                if (!e.Cancel)
                {
                    try
                    {            
                        //make sure we unregister any (accepted) item send
                        var itemID = OutlookProcessingLogic.GetItemId(e.Item, AddIdMode.READ_ONLY);
                        UnregisterAndRelease(itemID);
                    }
                    catch { }
                }
            }
        }
        /// <summary>
        /// Gives null when Outlook has no active window or when turning it into an IWin32Window
        /// fails, as all exceptions are swallowed.
        /// </summary>
        private IWin32Window ActiveWindow
        {
            get
            {
                IWin32Window wnd = null;
                try 
                {
                    var outlookWnd = OutlookApp.ActiveWindow();
                    if (outlookWnd != null)
                    {
                        wnd = WindowFromComWindow(outlookWnd);
                        OutlookProcessingLogic.ReleaseComObject(outlookWnd);
                    }
                }
                catch { }
                return wnd;
            }
        }

        public IntPtr ActiveWindowHandle
        {
            get
            {
                object outlookWnd = null;
                try
                {
                    // Unlike ActiveWindow, exceptions here reach the caller, but the COM window is
                    // still released first.
                    outlookWnd = OutlookApp.ActiveWindow();
                    if (outlookWnd != null)
                    {
                        return GetOutlookWindowHandle(outlookWnd);
                    }
                }
                finally
                {
                    if (outlookWnd != null)
                        OutlookProcessingLogic.ReleaseComObject(outlookWnd);
                }
                return IntPtr.Zero;
            }
        }

        private IWin32Window WindowFromComWindow(object wnd)
        {
            try
            {
                if (wnd != null)
                {
                    // Goes from the COM window to its native handle and then to a wrapper; any
                    // failure gives null.
                    return FormUtils.WindowFromHandle(GetOutlookWindowHandle(wnd));
                }
            }
            catch
            {
            }
            return null;
        }

        private SecureAttachActionTaken RunAutoSecureAttachOnSend(object comItem, SecureAttachMode runSecureAttachMode, bool autoUploadIndividualAttachmentsOnly)
        {
            object w;
            try
            {
                // A failure to read the active window counts as no window, so the method then
                // returns NoAction.
                w = OutlookApp.ActiveWindow();
            }
            catch
            {
                w = null;
            }

            SecureAttachActionTaken action = SecureAttachActionTaken.NoAction;
            if (w != null)
            {
                object item = null;
                try
                {
                    IOutlookItemContext oContext = GetContextWrapperFromComContext(w);
                    if (oContext != null)
                    {
                        item = oContext.GetCurrentItem();
                        // The == on two object values compares references, so secure attach runs
                        // only when the active window's current item is the same COM reference as
                        // the item being sent.
                        if (item != null && item == comItem)
                            action = RunSecureAttach(oContext, item, AttachFilesMode.ATTACH_FILES_SEND, runSecureAttachMode, autoUploadIndividualAttachmentsOnly);
                    }
                }
                catch (Exception exc)
                {
                    Utils.Trace(exc);
                    // An exception returns SecureUpload rather than NoAction; the finally block
                    // still releases the item and the window.
                    return SecureAttachActionTaken.SecureUpload;
                }
                finally
                {
                    if (item != null)
                        OutlookProcessingLogic.ReleaseComObject(item);
                    OutlookProcessingLogic.ReleaseComObject(w);
                }
            }
            return action;
        }
    }
}
