/*
 * Handles an Outlook item that is about to be sent, and also starts up, refreshes and shuts down
 * the add-in module and raises its custom command events. On send, ProcessSend runs the automatic
 * secure-attach checks and finds the progress window matched to the item's id. It then settles the
 * private-message and download-limit policy, collects recipients, waits for the upload through a
 * policy object, and writes the returned footnote into the message body as HTML or plain text. Any
 * step can stop the send by setting e.Cancel and returning, so later steps check e.Cancel again.
 * At startup StartInitializePlugin runs before Init, so the class factory and settings provider
 * exist before settings are applied and the processor subscribes; shutdown unsubscribes the
 * processor, stops the inspector timer and disposes hook logic before the class factory shuts
 * down.
 */
using System;
using System.Runtime.InteropServices;
using AddinExpress.MSO;

using ADDIN_HS = AddinExpress.MSO.ADXHostStartMode;
using SelveNor.WinUI;
using System.ServiceModel.Security;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.ServiceModel;
using SelveNor.WCF;
using System.IO;
using System.Linq;
using System.Globalization;
using SelveNor.Settings;
using Outlook = Microsoft.Office.Interop.Outlook;
using AddinExpress.OL;
using System.Text.RegularExpressions;

namespace SelveNor
{
    /// <summary>
    ///   Add-in Express Outlook Add-in Module
    /// </summary>
    public sealed partial class AddinModule : ADXAddinModule, IFormPresenter, IAddinHost
    {
        /// <summary>
        /// Runs for an item Outlook is about to send and cancels only by setting e.Cancel; an early
        /// return that leaves e.Cancel unset lets Outlook go on sending the item without the
        /// upload.
        /// </summary>
        private void ProcessSend(ADXOlItemSendEventArgs e)
        {
            // Items that cannot be wrapped, or that are already marked as sent, are left alone and
            // sent with no upload or body change.
            var item = OutlookProcessingLogic.WrapItem(e.Item);
            if (item == null || item.IsSent)
            {
                return;
            }
            
            var settings = settingsProviderFile.CurrentSettings;

            // The first pass calls the auto secure-attach check with its last argument true, and
            // any action it takes cancels the send. A second pass with false runs only when the
            // auto-upload-on-send policy is not None, and any action it takes cancels too.
            SecureAttachActionTaken autoSecureAttachAction = RunAutoSecureAttachOnSend(
                e.Item, SecureAttachMode.FromSendInitial, true);

            if (autoSecureAttachAction != SecureAttachActionTaken.None)
            {
                e.Cancel = true;
            }
            else if (settings.AutoUploadWhenSendEmail != AutoUploadWhenSendEmail.None)
            {
                // Traces the three auto-upload settings and their three enforced flags as
                // name=value pairs, so the policy behind the second pass can be checked in the
                // log.
                System.Diagnostics.Trace.WriteLine(String.Format(
                    @"{0}={1},
                        {2}={3},
                        {4}={5},
                        {6}={7},
                        {8}={9},
                        {10}={11},
                    ",
                    "AutoUploadWhenSendEmail",
                    settings.AutoUploadWhenSendEmail,
                    "AutoUploadWhenSendEmailEnforced",
                    settings.AutoUploadWhenSendEmailEnforced,
                    "AutoUploadWhenSendThresholdAutoSendKb",
                    settings.AutoUploadWhenSendThresholdAutoSendKb,
                    "AutoUploadWhenSendThresholdAutoSendKbEnforced",
                    settings.AutoUploadWhenSendThresholdAutoSendKbEnforced,
                    "AutoUploadWhenSendThresholdDisplayKb",
                    settings.AutoUploadWhenSendThresholdDisplayKb,
                    "AutoUploadWhenSendThresholdDisplayKbEnforced",
                    settings.AutoUploadWhenSendThresholdDisplayKbEnforced));

                autoSecureAttachAction = RunAutoSecureAttachOnSend(
                    e.Item, SecureAttachMode.FromSendInitial, false);

                if (autoSecureAttachAction != SecureAttachActionTaken.None)
                {
                    e.Cancel = true;
                }
            }

            // Both auto secure-attach passes share this exit: once either has acted, none of the
            // upload, recipient or body logic below runs for this send.
            if (e.Cancel)
            {
                System.Diagnostics.Trace.WriteLine("ProcessSend has been canceled");
                return;
            }

            // The id is the key that links the outgoing item to its progress window. Without a
            // usable id no window can be matched, so the item is sent without the upload.
            var id = OutlookProcessingLogic.GetItemId(item);
            if (id.IsEmpty)
            {
                System.Diagnostics.Trace.WriteLine(
                    "Cannot obtain id for email being sent");
                return;
            }

            UploadOptions options;

            // A null result from Pick means no progress window is held for this id; the item then
            // sends normally after the keys are traced.
            var progressWindow = progressWindows.Pick(id);

            System.Diagnostics.Trace.WriteLine(
                                string.Format(CultureInfo.CurrentCulture,
                                    "Sending message: SearchKey={0}, mileage={1}, EntryId={2}",
                                    id.Key, id.MileageId, id.EntryId));

            if (progressWindow == null)
            {
                // Joining every held key with semicolons puts the SearchKey traced above next to
                // the stored keys, so a mismatch can be seen in the log.
                string s = string.Join(";", progressWindows.Keys);
                System.Diagnostics.Trace.WriteLine(
                    string.Format(CultureInfo.CurrentCulture,
                        "Match not found; all avaiable keys are:\r\n{0}", s));
                return;
            }

            // Only AlwaysCheck keeps a private-message request, after confirmation. Disable and
            // any other value clear PrivateMessage through the shared default branch, so the
            // upload is treated as a normal one.
            var behavior = settingsProviderFile.CurrentSettings.PrivateMessageModeResolved;

            // The progress window is cast to IFormPresenter to read the upload options the user
            // chose for this message and to check its private-message box.
            var formPresenter  =(IFormPresenter) progressWindow;
            options = formPresenter.UploadOptions;
            if (!e.Cancel && options.PrivateMessage)
            {
                switch (behavior)
                {
                    case PrivateMessageMode.Disable:
                    default:
                        options.PrivateMessage = false;
                        break;
                    case PrivateMessageMode.AlwaysCheck:
                        {
                            // The confirmation box is skipped when the presenter reports its own
                            // private-message box as visible, and the private message is then kept
                            // as chosen.
                            if (!formPresenter.PrivateMessageBoxVisible)
                            {
                                // Yes/No/Cancel is offered only when the API may change the
                                // private-message choice; otherwise OK/Cancel can only confirm or
                                // cancel.
                                var buttons = settings.ApiCanChangePrivateMessage ?
                                    MessageBoxButtons.YesNoCancel : MessageBoxButtons.OKCancel;

                                // MessageBox must specify an owner the user is currently working
                                // with or otherwise it will not obtain focus.
                                var result = MessageBox.Show(ActiveWindow, 
                                    string.Format(CultureInfo.CurrentCulture,
                                            AddinResources.PleaseConfirm, ButtonCaptions.SecureSendCaption),
                                    ADXAddinModule.CurrentInstance.AddinName,
                                    buttons, MessageBoxIcon.Question);

                                // OK or Yes keeps the private message and No falls back to a
                                // normal upload. Cancel, or any other result, cancels the send and
                                // returns at once.
                                switch(result )
                                {
                                    case DialogResult.OK:
                                    case DialogResult.Yes:
                                        break;
                                    case DialogResult.No:
                                        options.PrivateMessage = false;
                                        break;
                                    default:
                                        e.Cancel = true;
                                        return;
                                }
                            }
                            break;
                        }
                }
            }
  
            var factory = ClassFactory.Instance;

            // email is null when the wrapped item does not implement IComItemHtmlBody. HTML
            // reading and HTML footnote injection are then skipped, and only the plain-text path
            // can update the body.
            var email = item as IComItemHtmlBody;

            
            var classUtilities = new ClassUtilities(factory);

            /* We may get here twice, for example, when a
             * confirmation MessageBox above is displayed.
             * In such scenario, do not rerun the following logic next time.
             */
            if (e.Cancel)
            {
                return;
            }

            // A private message gets one more secure-attach pass in PrivateMessage mode. Only an
            // Abort result cancels; any other result lets the send continue.
            if(options.PrivateMessage)
            {
                autoSecureAttachAction = RunAutoSecureAttachOnSend(
                    e.Item, SecureAttachMode.PrivateMessage, false);

                if (autoSecureAttachAction == SecureAttachActionTaken.Abort)
                {
                    e.Cancel = true;
                    return;
                }
            }
            else
            {
                // if not private message then require at least one file to upload
                bool anyFiles = false;
                // A normal upload needs at least one non-null file in the window. With none, the
                // method returns without cancelling, so the item is sent as it is.
                foreach (var f in progressWindow.UploadStateHandler.Files)
                {
                    if (f != null)
                    {
                        anyFiles = true;
                        break;
                    }
                }
                if (!anyFiles) 
                {
                    return;
                }
            }

            // Addresses are split into To, Cc and Bcc lists because the upload takes exactly these
            // three; the originator is left out.
            var toRecipients = new List<String>();
            var ccRecipients = new List<String>();
            var bccRecipients = new List<String>();

            // The progress window owns the distribution-list warnings only when the policy asks
            // for them. The finally block below resets the owner to null even if address lookup
            // throws.
            Logic.AddressProcessor.ResetWarnings(
                            settings.WarnOnSendToDistributionList ?
                                FormUtils.WindowFromHandle(progressWindow) :
                                null);

            try
            {
                // The loop stops taking recipients as soon as a lookup has set e.Cancel, so no
                // further addresses are resolved after the user stops.
                foreach (var kv in Logic.AddressProcessor.GetRecipients(e.Item, processDlists: true))
                {
                    if (e.Cancel)
                    {
                        break;
                    }

                    List<string> collector;

                    // Example: a recipient whose type is neither originator, To nor CC, such as
                    // olBCC, is collected into bccRecipients.
                    switch (kv.Value)
                    {
                        case Outlook.OlMailRecipientType.olOriginator:
                            collector = null;
                            break;
                        case Outlook.OlMailRecipientType.olTo:
                            collector = toRecipients;
                            break;
                        case Outlook.OlMailRecipientType.olCC:
                            collector = ccRecipients;
                            break;
                        // We support all, but the API supports only  three. The rest is bcc.
                        default:
                            collector = bccRecipients;
                            break;
                    }

                    if (collector != null)
                    {
                        // WarnedOnFailure is cleared before each recipient. A warning raised while
                        // resolving this recipient, or a stop request from the address processor,
                        // then cancels the send.
                        Logic.WarnedOnFailure = false;
                        collector.AddRange(Logic.AddressProcessor.GetAddresses(kv.Key));
                        
                        // check if the user has changed his/her mind after
                        // aborting on failure to retrieve address
                        if (Logic.WarnedOnFailure || Logic.AddressProcessor.NeedStop)
                        {
                            e.Cancel = true;
                        }
                    }

                } // end of foreach (var kv in ...
            }
            finally
            {
                Logic.AddressProcessor.ResetWarnings(null);
            }

            // A recipient lookup that set e.Cancel ends processing here, after the finally block
            // has already reset the warning owner.
            if (e.Cancel)
            {
                return;
            }

            // The total counts collected addresses rather than recipient entries, so an expanded
            // distribution list adds one per member; it feeds both anonymous download checks
            // below.
            var recipientCount = toRecipients.Count + ccRecipients.Count + 
                                        bccRecipients.Count;

            var sharedSettings = settingsProviderFile.CurrentSettings;

            // When policy requires a download limit and none was set (zero or less), a policy
            // default fills it in. With no default, the user is sent back to enter a number.
            if (sharedSettings.RequireExpirationDownload &&
                options.ExpiresAfterDownloads <= 0)
            {
                var defaultDownloadSettingsForEmpty = sharedSettings.UseNumberOfDownloadsWhenBlank;

                if (defaultDownloadSettingsForEmpty > 0)
                {
                    // For anonymous access the default applies per recipient. With
                    // UseNumberOfDownloadsWhenBlank 3 and 4 recipients, the limit becomes 12; for
                    // other secure options it stays 3.
                    if (options.SecureOptions == SecureOption.AnyOne) // anonymous recipients
                    {
                        // anonymous recipients * downloads = total downloads
                        defaultDownloadSettingsForEmpty *= recipientCount;

                        Utils.TraceInformation(
                            string.Format(
                                "{0} policy sets number of downloads to {1} per {2} recipients to the",
                                "UseNumberOfDownloadsWhenBlank", sharedSettings.UseNumberOfDownloadsWhenBlank, recipientCount) +

                            string.Format(
                                " total of {0} downloads, because of anonymous {1}",
                                    defaultDownloadSettingsForEmpty, "SecureOption"));
                    }
                    else
                    {
                        Utils.TraceInformation(
                                string.Format(
                                    "UseNumberOfDownloadsWhenBlank policy sets number of downloads to {0}",
                                    defaultDownloadSettingsForEmpty
                            ));
                    }
                        
                    options.ExpiresAfterDownloads = defaultDownloadSettingsForEmpty;
                }
                else
                {
                    // With no usable default the warning asks for a number of downloads, and the
                    // send is cancelled so the user can type it in the window.
                    MessageBox.Show(ActiveWindow,
                        String.Format(AddinResources.PleaseEnter,
                            ButtonCaptions.LabelNumberOfDownloadsShort),
                            AddinName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);

                    // let the user enter the value
                    e.Cancel = true;
                    return;
                }
            }

            // Anonymous links need at least max(1, MinDownloadsPerAnonymousRecipient) downloads
            // per recipient. Example: a minimum of 2, 3 recipients and a limit of 5 give 5 < 6, so
            // the user is warned.
            if (!e.Cancel &&
                    options.ExpiresAfterDownloads > 0 &&
                    options.SecureOptions == SecureOption.AnyOne && // anonymous recipients
                    options.ExpiresAfterDownloads < Math.Max(
                            1 /* one by default*/,
                            sharedSettings.MinDownloadsPerAnonymousRecipient) *  recipientCount)
            {
                // Caption placeholders in the message text are replaced before it is formatted
                // with the limit and recipient count. Cancel is the default button, and any answer
                // but OK cancels the send.
                bool cancel = MessageBox.Show(
                        Utils.Format(
                            Messages.NotEnoughDownloadsForRecipients
                                // Replace the captions
                                .Replace(
                                        "{BC:LabelNumberOfDownloadsShort}",
                                        ButtonCaptions.LabelNumberOfDownloadsShort)
                                .Replace(
                                        "{BC:LabelAccessRestriction}",
                                            ButtonCaptions.LabelAccessRestriction)
                                .Replace(
                                        "{BC:Cancel}",
                                            ButtonCaptions.ButtonCancelCaption)
                                // Replace reference to the captions in the resources themselves
                                .Replace("{_SelectSecure_Option4_Anyone}",
                                    Messages._SelectSecure_Option4_Anyone)
                                ,
                            options.ExpiresAfterDownloads,
                            recipientCount),
                        AddinName,
                        MessageBoxButtons.OKCancel,
                        MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button2,
                        MessageBoxOptions.DefaultDesktopOnly)
                    != DialogResult.OK;

                if (cancel)
                {
                    // let the user enter the value
                    e.Cancel = true;
                    return;
                }
            }

            bool isNoReceipientsSpecified;
            // By default at least one To recipient is needed. With
            // DoNotRequireToRecipientsOnSecureSend set, any single To, Cc or Bcc address is
            // enough.
            if (!settingsProviderFile.CurrentSettings.DoNotRequireToRecipientsOnSecureSend)
            {
                // Outlook requires at least one recipient in  "to" field
                isNoReceipientsSpecified = (toRecipients.Count == 0);
            }
            else
            {
                isNoReceipientsSpecified = (toRecipients.Count == 0) &&
                    (bccRecipients.Count == 0) &&
                    (ccRecipients.Count == 0);
            }

            if (isNoReceipientsSpecified)
            {
                MessageBox.Show(Messages.NoRecipientsSpecified,
                    AddinName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Stop,
                    MessageBoxDefaultButton.Button1,
                    MessageBoxOptions.DefaultDesktopOnly);
                e.Cancel = true;
                return;
            }

            // strHtml stays null when there is no HTML-capable item or reading the body fails.
            // Later, that makes UseHtml fall back to plain text, and the footnote replaces the
            // whole HTML body.
            string strHtml = null;
            IEmailInjectSettings injectSettings = factory.EmailInjectSettings;

            try
            {
                if (email != null)
                {
                    // Non-HTML items are converted first so that HTMLBody reflects the message. A
                    // failure in either call is swallowed and leaves strHtml null.
                    if (!email.IsInHtmlFormat)
                    {
                        email.ConvertToHtml();
                    }
                    strHtml = email.HTMLBody;
                }
            }
            catch
            {
                // Swallow exception
            }

            // A null plain body becomes an empty string, so the split below and the later text
            // injection always work on a string.
            var strText = item.Body ?? "";

            var additionalMessageText = "";
            var plaintextBodyMode = false;

            // UseHtml uploads the HTML body and falls back to plain text when it is empty;
            // QuoteAndEncodePlainText always uses plain text. Any other mode leaves the text
            // empty, so the default body below is uploaded.
            switch (injectSettings.UploadMessageBodyMode)
            {
                case UploadMessageBodyMode.UseHtml:
                    additionalMessageText = strHtml;
                    if (string.IsNullOrEmpty(additionalMessageText))
                    {
                        plaintextBodyMode = true;
                    }
                    break;
                case UploadMessageBodyMode.QuoteAndEncodePlainText:
                    plaintextBodyMode = true;
                    break;
            }

            if (plaintextBodyMode)
            {
                // Splitting on both CR and LF with RemoveEmptyEntries drops blank lines. Each
                // remaining line is HTML-encoded and ended with <br>, so the lines a, blank, b
                // become a<br>b<br>.
                string[] messageLines = strText.Split(
                    Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                var sb = new StringBuilder();

                foreach (string ml in messageLines)
                {
                    sb.Append(Utils.HtmlEncode(ml) + "<br>");
                }

                additionalMessageText = sb.ToString();

                if (!string.IsNullOrEmpty(additionalMessageText))
                {
                    Utils.TraceInformation(
                        "Uploading plain text body to the server as sending message {0}", id);
                }
            }

            // An empty upload body, including plain text made only of blank lines, is replaced by
            // the branded suppressed-body message.
            if (string.IsNullOrEmpty(additionalMessageText))
            {
                additionalMessageText = new UpdateResourceWorker().ApplyBranding(AddinResources.MessageBodySuppressed);

                Utils.TraceInformation(
                        "Uploading DEFAULT message body to the server as sending message {0}", id);
            }

            // When the TraceChangingBody policy is set, the HTML body is written to trace files
            // before injection, before the change and after it.
            var traceChangingBody =
                MigrationUtils.Instance.CurrentSettings.GetBoolPolicySetting(
                            "TraceChangingBody").GetValueOrDefault();

            // The policy object runs the upload against the progress window and the active compose
            // window. After the upload it supplies the footnote that is added to the message.
            IProgressWindowAction policy;
            classUtilities.CreatePolicy(out policy);
            policy.Window = progressWindow;
            policy.ComposeWindow = ActiveWindow;

            try
            {
                try
                { // Trace HTML
                    // Writes the uploaded body to a trace file when tracing supplies one. Any
                    // failure here is ignored, so tracing cannot stop the send.
                    var traceFile = factory.TracingModule.GetWriteTraceFile("UploadHtml", "");
                    if (traceFile != null)
                    {
                        traceFile.WriteTraceContent(additionalMessageText);
                    }
                }
                catch
                {

                }
                var subject = item.Subject;

                var recipient = new RecipientsInfo()
                {
                    To = toRecipients.ToArray(),
                    Cc = ccRecipients.ToArray(),
                    Bcc = bccRecipients.ToArray()
                };

                // With aliases configured, the first resolved sender address that matches a
                // non-blank alias, ignoring case and spaces around the alias, is sent as Sender.
                // Otherwise Sender stays unset.
                var senderAliases = sharedSettings.SenderAliases;

                if (senderAliases != null && senderAliases.Length > 0)
                {
                    if (Utils.VerboseLoggingEnabled)
                    {
                        Utils.TraceVerbose(
                                "Settings indicate {0} sender aliases, trying to match {1}.",
                                    senderAliases.Length, string.Join(",", senderAliases));
                    }

                    // build case insensitive HashSet, trim
                    try
                    {
                        var set = new HashSet<string>(
                                        from s in senderAliases
                                        where !string.IsNullOrWhiteSpace(s)
                                        select s.Trim(),
                                        StringComparer.OrdinalIgnoreCase);

                        foreach (var address in Logic.AddressProcessor.ResolveSenderEmailAddress(e.Item))
                        {
                            if (set.Contains(address))
                            {
                                recipient.Sender = address;
                                break;
                            }
                        }
                    }
                    catch(COMException ex)
                    {
                        // A COM failure while resolving the sender is only traced, and the upload
                        // goes on without a sender.
                        Utils.Trace( ex);
                        // no recipient
                    }

                    if (!string.IsNullOrEmpty(recipient.Sender))
                    {
                        Utils.TraceInformation("Sender resolved to {0}", recipient.Sender);
                    }
                }

                // doAgain set to true ends the loop: Success and Ignore finish it, and Cancel
                // warns the user and cancels the send. A result with no matching case, or an
                // upload error the user retries, runs the upload again.
                bool doAgain;
                do
                {
                    doAgain = false;
                    Exception problem = null;

                    try
                    {
                        var reAction = policy.WaitForUploadComplete(recipient, subject, additionalMessageText, options);
                        switch (reAction)
                        {
                            case UploadMode.Success:
                            case UploadMode.Ignore:
                                doAgain = true;
                                break;
                            case UploadMode.Cancel:
                                MessageBox.Show(Messages.SEND_MESSAGE_Canceled,
                                        AddinName, MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning,
                                        MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                                e.Cancel = true;
                                return;
                        }
                    }
                    // before I was only catching a derived exception so need to use any other exceptions that propagate from communications code
                    // don't want to catch all b/c don't want to mask underlying shutdown or other real exception issues
                    catch (AggregateException exx)
                    {
                        // only if derived from this exception
                        if (exx.InnerExceptions.All((a => a is RemoteStorageUploadException)))
                        {
                            problem = exx;
                        }
                        else
                        {
                            // An aggregate that holds anything other than upload exceptions is
                            // rethrown; the outer catch then wraps it as a generic cannot-send
                            // error.
                            throw;
                        }
                    }
                    catch (RemoteStorageUploadException ex)
                    {
                        problem = ex;
                    }

                    if (problem != null)
                    {
                        var resolution = FormUtils.FormLogicServices.ResolveErrors(progressWindow, problem);

                        // Abort cancels the send. Ignore leaves the loop as if the upload had
                        // finished, so the footnote step still runs. Retry, or any other value,
                        // repeats the upload.
                        switch(resolution)
                        {
                            case AbortRetryIgnore.Abort:
                                e.Cancel = true;
                                return;
                            case AbortRetryIgnore.Ignore:
                                doAgain = true;
                                continue;
                            default:
                                continue;
                        }
                    }
                } while (!doAgain);


            } // end of try
            catch (FaultException serviceError)
            {
                // A service fault becomes a RemoteStorageUploadException that carries the
                // ApplicationFault's message when one can be read. Otherwise a generic cannot-send
                // error wraps the fault.
                RemoteStorageUploadException newEx = null;
                try
                {
                    var errorDetail = serviceError.CreateMessageFault()
                        .GetDetail<ApplicationFault>();

                    if (null != errorDetail)
                    {
                        var msg = errorDetail.ErrorMessage;

                        if (!string.IsNullOrEmpty(msg))
                        {
                            newEx = new RemoteStorageUploadException(msg, serviceError);
                        }
                    }
                }
                catch (RemoteStorageUploadException)
                {
                    throw;
                }
                catch
                {
                    // Swallow exception
                }
                if (newEx != null)
                {
                    throw newEx;
                }
                throw RemoteStorageUploadException.CreateWithTextStack(
                    AddinStrings.CannotSendEmail, serviceError);
            }
            catch(TransparentException)
            {
                // TransparentException and ApplicationException pass out unchanged; any other
                // exception from the upload is wrapped as a cannot-send error.
                throw;
            }
            catch(ApplicationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw RemoteStorageUploadException.CreateWithTextStack(
                    AddinStrings.CannotSendEmail, ex);
            }

            // When the footnote has only plain text, HTML is built by encoding it, turning URLs
            // into links and line breaks into <BR>.
            var footnote = policy.Footnote;

            string plainText = footnote.Plaintext;
            string html = footnote.Html;

            if (string.IsNullOrEmpty(html) && !string.IsNullOrEmpty(plainText))
            {
                html = Regex.Replace(
                    Utils.HtmlEncode(plainText),
                    @"\w+://[\w-.:@]+/[\w\.?=%&=\-@/$,]*",
                    "<a href=\"$0\">$0</a>").Replace("\r", "").Replace("\n", "<BR>");
            }

            // updatedMessage records whether the footnote reached the body. If neither path
            // updates it, the user must confirm sending anyway.
            bool updatedMessage = false;

            if (!string.IsNullOrEmpty(html) && email != null) // markup text
            {
                try 
                {
                    if (options.PrivateMessage || string.IsNullOrEmpty(strHtml))
                    {
                        // When only message footnote then sending private message,
                        // just replace the whole body with the company message
                        email.HTMLBody = html;
                        
                        updatedMessage = true;
                    }
                    else
                    {
                        // traceAction exists only when TraceChangingBody is on. Each call fetches
                        // its content only then and writes it to a named trace file through
                        // ExecuteAndTraceError.
                        Action<string, Func<string>> traceAction;

                        if (traceChangingBody)
                        {
                            traceAction = (fileName, data) =>
                            {
                                Utils.ExecuteAndTraceError(() =>
                                {
                                    var f = factory.TracingModule.GetWriteTraceFile(fileName, "");
                                    if (null != f)
                                    {
                                        f.WriteTraceContent(data());
                                    }
                                });
                            };
                        }
                        else
                        {
                            traceAction = null;
                        }

                        if (traceAction != null)
                        {
                            traceAction("BeforeInject", () => strHtml);
                        }

                        // see if the HTML body has content placeholders
                        string newHtml = OutlookProcessingLogic.ReplaceHtmlIdDivWithContent(strHtml,
                            html, id);

                        // A null result means the HTML had no placeholder for this id. The
                        // footnote is then injected at the configured InjectPosition instead.
                        if (newHtml == null)
                        {
                            var injector = new OutlookHtmlBlockInjector(settingsProviderFile);

                            newHtml = injector.InjectHtml(strHtml, html,
                                MigrationUtils.Instance.CurrentSettings.InjectPosition, false);
                        }

                        // The body is written only when injection produced a different, non-blank
                        // result. Otherwise updatedMessage stays false, and the plain-text path is
                        // tried.
                        if (newHtml != strHtml &&
                            !string.IsNullOrWhiteSpace(newHtml))
                        {

                            if (traceAction != null)
                            {
                                traceAction("ChangingBody", () => newHtml);
                            }

                            email.HTMLBody = newHtml;

                            if (traceAction != null)
                            {
                                traceAction("ChangedBody", () => email.HTMLBody);
                            }

                            updatedMessage = true;
                        }
                    }
                }
                catch(Exception ex)
                {
                    // An HTML update failure is shown to the user and leaves updatedMessage false,
                    // so the plain-text path is tried next.
                    ShowEx(ex);
                }
            }

            if (!updatedMessage && !string.IsNullOrEmpty(plainText)) // plain text
            {
                try
                {
                    // A private message drops the original text, so the first item's body holds
                    // only the footnote.
                    if( options.PrivateMessage )
                    {
                        strText = "";
                    }

                    // dive into associated mail items too
                    for (var c = item; null != c;)
                    {
                        // Each item in the associated chain gets the footnote: the current item is
                        // updated, then its associated item is fetched. Every wrapper except the
                        // original item is released in the finally, even when the update throws.
                        IComItemWrapper asso = null;
                        try
                        {
                            UpdateMessageText(c, strText, plainText);

                            asso = c.GetAssociatedItem();
                        }
                        finally
                        {
                            if (c != item)
                            {
                                c.Release();
                            }
                        }
                        c = asso;
                        // Associated items keep their own body text, so blanking for a private
                        // message applies only to the first item.
                        strText = c == null ? null : c.Body;
                    }
                    updatedMessage = true;
                }
                catch(Exception ex)
                {
                    ShowEx(ex);
                }
            }

            // The user is asked only when the footnote could not be added. No, the default button,
            // cancels the send.
            if (!updatedMessage && (
                    DialogResult.Yes!= MessageBox.Show(Messages.DoYouWantToContinueOnFailure,
                        AddinName, MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button2, MessageBoxOptions.DefaultDesktopOnly) 
                        ))
            {
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Adds addPlainText to the plain body at the configured position, applies the optional
        /// subject transformation, and saves the item.
        /// </summary>
        static void UpdateMessageText(IComItemWrapper mi,
            string plainText, string addPlainText)
        {
            var inject = MigrationUtils.Instance.CurrentSettings.InjectPosition;

            // Example: at Start, a body of Hi and a footnote F give F, two newlines, Hi. At any
            // other position F is appended with no separator, giving HiF; a null body gives just
            // F.
            if (inject == InjectTextPosition.Start)
            {
                if (!string.IsNullOrEmpty(plainText))
                {
                    plainText = addPlainText + Environment.NewLine +
                            Environment.NewLine + plainText;
                }
                else
                {
                    plainText = addPlainText;
                }
            }
            else
            {
                plainText += addPlainText;
            }

            mi.Body = plainText;

            // A failure in the subject transformation is only traced, so the body change is still
            // saved. A null policy leaves the subject unchanged.
            try
            {
                var s = mi.Subject;
                var t = ClassFactory.Instance.CreatePolicy<IEmailTransformation>();
                if ( null != t)
                {
                    var ts = t.TransformSubjectLine(s);
                    if (ts != s)
                    {
                        mi.Subject = ts;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Trace(ex);
            }

            // Pending window messages are processed before and after Save.
            Application.DoEvents();

            mi.Save();

            Application.DoEvents();
        }

        /// <summary>
        /// Init can run more than once. The tracer starts only on the first call, and the processor
        /// and its settings subscription are created only while processor is null. UI helper
        /// registration runs on every call, and its errors are only traced.
        /// </summary>
        private void Init()
        {
            if (!tracerInitialized)
            {
                tracerInitialized = true;

                // derived tracers should not care about sessions/isolation/shutdown, if they do they too will need registrations
                Utils.RegisterNoAutoDispose(ClassFactory.Instance.TracingModule.StartTracing(this));
            }

            if (null == processor)
            {
                try
                {
                    Application.EnableVisualStyles();
                }
                catch
                {

                }

                processor = new OutlookProcessor(this);

                // Subscribing inside the processor check adds OnSettingsUpdated once for each
                // processor created.
                MigrationUtils.Instance.SettingsProvider.SettingsUpdated += OnSettingsUpdated;
            }

            try
            {
                UiHelperWinForm.Register();
            }
            catch(Exception ex)
            {
                Utils.Trace( ex);
            }
        }

        /// <summary>
        /// A culture change reloads all resources; ApplyCurrentSettings updates visibility only.
        /// </summary>
        private void SharedSettings_CultureChanged(object sender, EventArgs e)
        {
            ApplyResources(new UpdateResourceWorker()
            {
                ReloadAfterAction = true
            });
        }

        /// <summary>
        /// The three tabs are invalidated only after the ribbon has loaded; an earlier call does
        /// nothing.
        /// </summary>
        private void ReloadRibbon()
        {
            if (_ribbonLoaded)
            {
                adxRibbonTabMeetings.Invalidate();
                adxRibbonTabSendMsg.Invalidate();
                adxRibbonTabInlineResponse.Invalidate();
            }
        }

        /// <summary>
        /// The Secure send button dispatches a private-message command for the current inspector's
        /// context.
        /// </summary>
        private void cmdSecureSend_Click(object sender)
        {
            DispatchClick(RibbonCommandAction.PrivateMessage, GetCurrentInspectorContextWrapper());
        }

        private void ApplyCurrentSettings(bool reloadRibbon)
        {
            ApplyResources(new UpdateResourceWorker()
            {
                VisibilityOnly = true,
                ReloadAfterAction = reloadRibbon
            });
        }

        /// <summary>
        /// Startup runs only from the None or Finalized state, so a call while initializing or
        /// running does nothing. A failure is shown to the user and leaves RunningState at
        /// Initializing.
        /// </summary>
        private void StartInitializePlugin()
        {
            if (RunningState == RunningStateEnum.None ||
                RunningState == RunningStateEnum.Finalized)
            {
                Utils.StartSession();

                RunningState = RunningStateEnum.Initializing;

                try
                {
                    try
                    {
                        Application.EnableVisualStyles();
                    }
                    catch
                    {

                    }
                    Utils.RegisterNoAutoDispose(this);

                    // The class factory is bootstrapped before settingsProviderFile is created
                    // from it; ProcessSend reads its current settings.
                    ClassFactory.Bootstrap(new PluginBootstrapper(this));
                    logicProcessor = new FileSelector();

                    ClassFactory.Create(out settingsProviderFile);
                }
                catch (Exception ex)
                {
                    ShowInitializationError(ex);
                }
            }
        }

        /// <summary>
        /// Reports a startup failure without ever throwing. It finds the trace folder, shows the
        /// error with that folder, opens the folder through the shell and traces the exception;
        /// each step's failure is swallowed.
        /// </summary>
        static void ShowInitializationError(Exception ex)
        {
            try
            {
                string logFolder = null;
               try
               {
                   logFolder = ClassFactory.Instance.CreatePolicy<ITracingModule>().CoreTraceFolder;
               }
               catch
               {
                   // Swallow exception
               }

                // When no trace folder is known, the first default log path is named instead.
                if (string.IsNullOrEmpty(logFolder))
               {
                   logFolder = WindowsTraceWriter.DefaultLogPaths.First();
               }

                MessageBox.Show(
                    Utils.Format(
                        AddinResources.FailedToInitialize,
                        AddinResources.AddinName,
                        ex.Message,
                        logFolder
                    )
                );

                try
                {
                    if (!string.IsNullOrEmpty(logFolder))
                    {
                        // The process returned by Start is disposed at once, and the opened folder
                        // is not waited for.
                        using (System.Diagnostics.Process.Start(logFolder))
                        {
                        }
                    }
                }
                catch
                {
                    // Swallow exception
                }

                Utils.TraceError(ex.ToString());
            }
            catch
            {
                // Swallow exception
            }
        }

        /// <summary>
        /// Core startup, settings, event subscriptions and registrations run in one try, and Init
        /// with the ribbon size update runs in a second. A failure in the first is shown to the
        /// user and does not skip the second, whose failures are only traced.
        /// </summary>
        private void AddinModule_AddinInitialize(object sender, EventArgs e)
        {
            try
            {
                StartInitializePlugin();

                ApplyCurrentSettings(false);

                MigrationUtils.Instance.CultureChanged += SharedSettings_CultureChanged;
                MigrationUtils.Instance.SettingsProvider.SettingsUpdated += OnSharedSettingsUpdated;
                UiHelperWinForm.Register();
                AddinResources.Register(ClassFactory.Instance);
            }
            catch (Exception ex)
            {
                ShowInitializationError(ex);
            }
            try
            {
                Init();
                UpdateRibbonMaxMbSize(null);
            }
            catch (Exception ex)
            {
                Utils.Trace(ex);
            }

            FileSelector.RegisterOpenFileDialog(1, new OpenFileInWordDialog());

            // A shared setting can replace the tab caption. Clearing IdMso detaches the meeting
            // and send-message tabs from their built-in ids, so the custom caption is shown.
            var scriptedTabLabel = ((ValueSet<object>)ClassFactory.Instance.CreatePolicy<ISharedSettingsValueProvider>()
                .GetValue(new ValueKey("OutlookRibbonTabCaption"))).Value as string;

            if (!string.IsNullOrEmpty(scriptedTabLabel))
            {
                adxRibbonTabMeetings.IdMso = "";
                adxRibbonTabMeetings.Caption = scriptedTabLabel;
                adxRibbonTabSendMsg.IdMso = "";
                adxRibbonTabSendMsg.Caption = scriptedTabLabel;
            }

            // Tells the form logic whether Outlook started the add-in in mail-compose mode.
            FormUtils.OnPluginInitialize(HostStartMode == ADDIN_HS.MailCompose);
        }

        /// <summary>
        /// A shared settings change updates visibility and reloads the ribbon.
        /// </summary>
        private void OnSharedSettingsUpdated(object sender, EventArgs e)
        {
            ApplyCurrentSettings(true);
        }

        #region Declaration of custom events. These events are risen in managed environment only.
        // Developers can add as many custom parameters to the events as they want.

        /// <summary>
        /// Occurs when "Secure send file" button is clicked
        /// </summary>
        public event EventHandler<ProgressWindowFilesEventArgs> SecureAttachCommand
        {
            add
            {
                // Handlers are stored in the component's Events list under a key for each event,
                // and they are added and removed through that key.
                Events.AddHandler(SecureAttachCommandEventKey, value);
            }
            remove
            {
                Events.RemoveHandler(SecureAttachCommandEventKey, value);
            }
        }

        /// <summary>
        /// Occurs when "Secure send folder" button is clicked
        /// </summary>
        public event EventHandler<ProgressWindowFilesEventArgs> SecureAttachFolderCommand
        {
            add
            {
                Events.AddHandler(SecureAttachFolderCommandEventKey, value);
            }
            remove
            {
                Events.RemoveHandler(SecureAttachFolderCommandEventKey, value);
            }
        }

        /// <summary>
        /// Occurs when "Resend email" button is clicked
        /// </summary>
        public event EventHandler<ProgressWindowEventArgs> SecureResendCommand
        {
            add
            {
                Events.AddHandler(SecureResendCommandEventKey, value);
            }
            remove
            {
                Events.RemoveHandler(SecureResendCommandEventKey, value);
            }
        }

        private void FireSecureResend(IOutlookItemContext wrapper)
        {
            // The handled flag is discarded here, unlike FireSecureSend, which returns it.
            FireProgressWindowEvent(SecureResendCommandEventKey, wrapper);
        }

        /// <summary>
        /// Occurs when "Setup" button is clicked
        /// </summary>
        public event EventHandler ConfigurationCommand
        {
            add
            {
                Events.AddHandler(ConfigurationCommandEventKey, value);
            }
            remove
            {
                Events.RemoveHandler(ConfigurationCommandEventKey, value);
            }
        }

        /// <summary>
        /// Occurs when "Secure send" button is clicked
        /// </summary>
        public event EventHandler<ProgressWindowEventArgs> SecureSendCommand
        {
            add
            {
                Events.AddHandler(SecureSendCommandEventKey, value);
            }
            remove
            {
                Events.RemoveHandler(SecureSendCommandEventKey, value);
            }
        }

        private bool FireSecureSend(IOutlookItemContext wrapper)
        {
            // Returns true only when a subscriber marked the send command handled.
            return FireProgressWindowEvent(SecureSendCommandEventKey, wrapper);
        }

        public event EventHandler<ProgressWindowEventArgs> SavePreferencesCommand
        {
            add
            {
                Events.AddHandler(SavePreferencesCommandKey, value);
            }
            remove
            {
                Events.RemoveHandler(SavePreferencesCommandKey, value);
            }
        }

        public event EventHandler<ProgressWindowEventArgs> ShowAttachmentsPaneCommand
        {
            add
            {
                Events.AddHandler(ShowAttachmentsPaneCommandKey, value);
            }
            remove
            {
                Events.RemoveHandler(ShowAttachmentsPaneCommandKey, value);
            }
        }

        /// <summary>
        /// Raises ShowAttachmentsPaneCommand
        /// </summary>
        private void FireShowAttachmentsPane(IHasProgressWindow windowContainer)
        {
            FireProgressWindowEvent(ShowAttachmentsPaneCommandKey, windowContainer);
        }

        /// <summary>
        /// Calls the handler stored under key with new ProgressWindowEventArgs for the window
        /// container. It returns the Handled flag, or false when no handler is subscribed.
        /// </summary>
        private bool FireProgressWindowEvent(object key, IHasProgressWindow windowContainer)
        {
            var h = (EventHandler<ProgressWindowEventArgs>)Events[key];

            if (null != h)
            {
                var ev = new ProgressWindowEventArgs(null, windowContainer);
                h(this, ev);
                return ev.Handled;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Marks the ribbon as loaded so ReloadRibbon can invalidate it, and applies resources now
        /// if applyResourcesAfterRibbonLoad was set.
        /// </summary>
        private void AddinModule_OnRibbonLoaded(object sender, IRibbonUI ribbon)
        {
            _ribbonLoaded = true;

            if (applyResourcesAfterRibbonLoad)
            {
                ApplyResources();
            }
        }

        /// <summary>
        /// Shutdown marks the state first, then unsubscribes the processor, stops the inspector
        /// timer and disposes hook logic, all before the class factory shuts down.
        /// </summary>
        void OnBeginShutdown()
        {
            RunningState = RunningStateEnum.ShutdownBegun;

            processor.Unsubscribe(this);

            timerWatchForInspector.Enabled = false;

            DisposeHookLogic();

            ClassFactory.Shutdown();
        }

        private void DisposeHookLogic()
        {
            // Setting hookLogic to null after Dispose makes a repeated call do nothing.
            if (hookLogic != null)
            {
                hookLogic.Dispose();
                hookLogic = null;
            }
        }

        private void AddinModule_AddinBeginShutdown(object sender, EventArgs e)
        {
            OnBeginShutdown();
        }
    } // end of public sealed class AddinModule : ADXAddinModule
} // end of namespace
