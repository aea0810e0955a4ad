/*
 * Decides whether an Outlook item's file attachments should be moved out of the message by
 * automatic upload, and runs that upload. The entry points, RemoveOnSuccess and
 * AutoUploadAttachmentOnExceedThreshold, check a series of gates before anything is uploaded:
 * activation, recipient domain rules, the item type, a blocked extension and an always-upload
 * filename pattern. Next they compare the selected attachment's size against the resolved
 * auto-upload threshold. Then UploadIfAttachmentSizeExceedsAuto walks all attachments on the item,
 * adds up the non-inline ones and uploads the whole set once the total reaches the remaining
 * threshold. The progress window's UploadStateHandler.AutoUploadAllFiles flag is shared between
 * calls, so once it is set every later attachment on the same message is uploaded without a size
 * check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using AddinExpress.MSO;
using SelveNor.ItemContainers;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace SelveNor
{
    internal class AutoAttachmentProcessor
    {
        private SharedSettings _setting;

        /// <summary>
        /// Policy value read from the current settings, falling back to RemoveAndCancel when the
        /// policy leaves it unset.
        /// </summary>
        public ProcessBeforeAttachmentSave ProcessBeforeAttachmentSave
        {
            get
            { 
                return CurrentSettings.GetEnumPolicySetting<ProcessBeforeAttachmentSave>("ProcessBeforeAttachmentSave") ?? SelveNor.ProcessBeforeAttachmentSave.RemoveAndCancel; 
            }
        }

        /// <summary>
        /// Returns true and uploads every collected attachment when the summed size reaches
        /// autoUpload. The sum starts from selectedAttachmentSize, and each non-inline attachment
        /// other than the selected one adds its own size. Passing -1 for both sizes makes the test
        /// always pass, because the total starts at -1 and only grows. With autoUpload 6 MB, a
        /// selected attachment of 4 MB and another of 3 MB, the total is 7 MB and both are
        /// uploaded. Sets selectedAttachment to null through the ref when the loop reaches it.
        /// </summary>
        private bool UploadIfAttachmentSizeExceedsAuto(ref IProgressWindow pw,
            IOutlookItemContainer pwContainer, object itemObj, ref Outlook.Attachment selectedAttachment,
            long selectedAttachmentSize, long autoUpload, bool selectedAttachmentUploaded)
        {
            var result = false;
            // Prefers the container's current item over the passed object, so the attachment list
            // matches what the progress window is tracking.
            var item = (pwContainer != null ? pwContainer.CurrentItem : null) ?? itemObj;
            Outlook.Attachments attachments = (Outlook.Attachments)OutlookProcessingLogic.GetComProperty(item, "Attachments");
            if (attachments != null)
            {
                int attachmentCount = attachments.Count;
                var moveList = new List<Outlook.Attachment>();
                var attachmentsToProcess = new List<Outlook.Attachment>();
                long totalSize = selectedAttachmentSize;
                var isHtmlMessage = OutlookProcessingLogic.IsFormatHtml(item);
                int autoUploadExcludeMaxFileSize = CurrentSettings.MaxFileSizeExcludeFromUpload;
                // Outlook collections are 1-based, so the loop runs from 1 to Count inclusive.
                for (int i = 1; i <= attachmentCount; i++)
                {
                    Outlook.Attachment attachment;
                    try
                    {
                        attachment = attachments.Item(i);
                    }
                    catch
                    {
                        // An attachment that can't be fetched is skipped instead of ending the
                        // whole scan.
                        attachment = null;
                    }

                    if (attachment == null)
                    {
                        continue;
                    }

                    var isInline = OutlookProcessor.IsInlineAttachment(attachment, isHtmlMessage);
                    if (isInline.GetValueOrDefault(false))
                    {
                        // Inline attachments, such as pictures in an HTML body, are released at
                        // once and never counted or uploaded.
                        OutlookProcessingLogic.ReleaseComObject(attachment);
                    }
                    else
                    {
                        // Added before the size filter below, so excluded attachments are still
                        // released in the cleanup loop at the end.
                        moveList.Add(attachment);

                        // if (we're not processing the selected attachment)
                        if (attachment != selectedAttachment)
                        {
                            // An unknown size counts as 0, so with a non-negative exclusion limit
                            // such an attachment is excluded.
                            long fileSize = mdl.Logic.GetAttachmentSizeApi(attachment).GetValueOrDefault(0L);
                            if (fileSize <= autoUploadExcludeMaxFileSize)
                            {
                                Utils.TraceInformation(Utils.Format(
                                    "Attachment {0} has size of {1:#,##0} and is excluded; threshold is {2:#,##0}",
                                    attachment.FileName, fileSize, autoUploadExcludeMaxFileSize));
                                // Small attachments are left in the message and don't add to
                                // totalSize, so they can't push the total over the threshold.
                                continue;
                            }

                            attachmentsToProcess.Add(attachment);
                            totalSize += fileSize;
                        }
                        else // we're already processing the selected attachment
                        {
                            // The selected attachment's size is already in totalSize from the
                            // parameter, so it is only queued, and only when the caller has not
                            // uploaded it already.
                            selectedAttachment = null;
                            if (!selectedAttachmentUploaded)
                            {
                                attachmentsToProcess.Add(attachment);
                            }
                        }
                    }
                }

                // Uses >=, so a total exactly equal to the threshold triggers the upload.
                if (totalSize >= autoUpload)
                {
                    result = true;
                    Utils.TraceInformation(Utils.Format(
                        "Attachment total length is {0:#,##0}, adjusted auto upload threshold is {1:#,##0}",
                        totalSize, autoUpload));
                    foreach (var attachment in attachmentsToProcess)
                    {
                        mdl.Logic.SaveAndDelete(attachment, ref pw, pwContainer, null, false);
                    }

                    if (pw != null && pw.UploadStateHandler != null)
                    {
                        // Marks the message so later attachments skip the size checks and upload
                        // directly.
                        pw.UploadStateHandler.AutoUploadAllFiles = true;
                    }
                }

                // Releases every non-inline COM attachment collected above, whether it was
                // uploaded or not, and then the collection itself.
                foreach (var attachmentToRelease in moveList)
                    OutlookProcessingLogic.ReleaseComObject(attachmentToRelease);
                OutlookProcessingLogic.ReleaseComObject(attachments);
            }

            return result;
        }

        /// <summary>
        /// Address entry type that marks an Exchange address; it is also the keyword domain rules
        /// use to match Exchange recipients.
        /// </summary>
        public const string DOMAINID_EXCHANGE = "EX";

        private static AddinModule mdl
        {
            get { return (AddinModule)ADXAddinModule.CurrentInstance; }
        }

        private SharedSettings CurrentSettings
        {
            // Loaded lazily on first access and cached in _setting for the lifetime of this
            // processor.
            get { return _setting = _setting ?? MigrationUtils.Instance.CurrentSettings; }
        }

        public bool CanBeActivated
        {
            get
            {
                var settings = CurrentSettings;
                // Activation needs a resolved API key and must not be limited to private messages
                // sent through the plugin.
                return !settings.EnableOnlyPrivateMessageWithPlugin &&
                       !string.IsNullOrEmpty(settings.ResolvedApiKey);
            }
        }

        /// <summary>
        /// Holds one list of domain rules. A null or empty list never matches anything.
        /// </summary>
        struct RuleChecker
        {
            private readonly string[] _domainRules;

            public string[] DomainRules
            {
                get { return _domainRules; }
            }

            public RuleChecker(string[] domains)
            {
                _domainRules = domains;
            }

            public bool HasRules
            {
                get { return _domainRules != null && _domainRules.Length != 0; }
            }

            /// <summary>
            /// True when any domain matches any rule; the loops stop at the first hit.
            /// </summary>
            public bool HasMatch(IEnumerable<string> domains)
            {
                if (_domainRules != null)
                {
                    foreach (var domain in domains)
                    {
                        foreach (var domainRule in _domainRules)
                        {
                            if (IsRuleMatch(domainRule, domain))
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }

            public bool HasMatch(string domain)
            {
                if (_domainRules != null)
                {
                    foreach (var domainRule in _domainRules)
                    {
                        if (IsRuleMatch(domainRule, domain))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True when the rule matches at least one of the given domains.
        /// </summary>
        private static bool IsRuleMatch(string domainRule, HashSet<string> existingDomains)
        {
            foreach (var domain in existingDomains)
            {
                if (IsRuleMatch(domainRule, domain))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Address reader that can replace every Exchange entry's addresses with one fixed string.
        /// </summary>
        class DomainAddressProcessor : SmtpAddressProcessor
        {
            public string SubstituteExchangeAddresses { get; set; }

            protected override IEnumerable<string> GetAddresses(Outlook.AddressEntry addressEntry, Outlook.Recipient r)
            {
                // When a substitute is set, an entry of type "EX" yields that string. The string
                // has no '@', so GetRecipientDomains passes it through whole and it can match an
                // "EX" rule.
                if (!string.IsNullOrEmpty(this.SubstituteExchangeAddresses) && (addressEntry.Type == DOMAINID_EXCHANGE))
                {
                    return new string[] { this.SubstituteExchangeAddresses };
                }
                return base.GetAddresses(addressEntry, r);
            }
        }

        /// <summary>
        /// A rule starting with "*." matches the bare domain and any subdomain. For example,
        /// "*.example.com" matches "example.com" and "mail.example.com" but not "badexample.com".
        /// Any other rule, including a bare "*", needs an exact case-insensitive match.
        /// </summary>
        private static bool IsRuleMatch(string domainRule, string domain)
        {
            if (domainRule.StartsWith("*.", StringComparison.OrdinalIgnoreCase))
            {
                string subdomainRule = domainRule.Substring(2);
                return (string.Equals(subdomainRule, domain, StringComparison.OrdinalIgnoreCase) ||
                        domain.EndsWith("." + subdomainRule, StringComparison.OrdinalIgnoreCase));
            }

            return string.Equals(domainRule, domain, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Applies the include and exclude domain lists to the item's recipients. Only the Include
        /// and Exclude modes check rules; any other mode allows upload. The mode also sets the
        /// answer when the item has no recipient domains: Include allows, Exclude refuses.
        /// </summary>
        public bool AllowAutoUploadBasedOnRecipients(object itemObj)
        {
            SharedSettings settings = CurrentSettings;
            bool includeRule;
            switch (settings.AutoUploadRuleMode)
            {
                case AutoUploadRuleMode.Include:
                    includeRule = true;
                    break;

                case AutoUploadRuleMode.Exclude:
                    includeRule = false;
                    break;

                default:
                    return true;
            }

            var include = new RuleChecker(settings.AutoUploadRuleIncludeDomains);
            var exclude = new RuleChecker(settings.AutoUploadRuleExcludeDomains);
            bool hasIncludeRules = include.HasRules;
            bool hasExcludeRules = exclude.HasRules;

            if (!hasIncludeRules && !hasExcludeRules)
            {
                // inclusion and exclusion rules are empty : no rule to check
                return true;
            }

            // does any auto-upload or auto-exclusion rule contain the Exchange keyword?
            bool hasExchangeRule = include.HasMatch(DOMAINID_EXCHANGE) || exclude.HasMatch(DOMAINID_EXCHANGE);

            // get set of recipient domains
            var recipientDomains = new HashSet<string>(GetRecipientDomains(itemObj, hasExchangeRule ? DOMAINID_EXCHANGE : null), StringComparer.OrdinalIgnoreCase);
            if (recipientDomains.Count == 0)
            {
                // if no recipient, return default value
                return includeRule;
            }

            // a domain rule "*" always match
            bool matchAll = (!hasIncludeRules || include.HasMatch("*"));

            // specific tests/code to handle the common case where rules either contains only "yourdomain.com" or are empty
            // the generic code "return match(include, recipientDomains) && !match(exclude, recipientDomains);" could have been used instead

            if (matchAll && !exclude.HasMatch("*"))
            {
                // ONLY exclusion rules => email can be auto uploaded if at least one recipient domain does not match exclusion rules
                foreach (var recipientDomain in recipientDomains)
                {
                    if (!exclude.HasMatch(recipientDomain))
                    {
                        return true;
                    }
                }
                return false;
            }

            // any exclusion rule match domains
            bool excludeRulesMatch = exclude.HasMatch(recipientDomains);

            // only inclusion rules; exclude rules are always false (i.e. empty); or '*' exclusion rule is reverted by an explicit inclusion rule
            if (hasIncludeRules)
            {
                // email can be auto uploaded iff at least one recipient domain matches an inclusion rule; and no recipient domain matches an exclusion rule
                return include.HasMatch(recipientDomains) && !excludeRulesMatch;
            }

            // no inclusion rule

            // email cannot be auto uploaded if an exclusion rule is '*'
            bool excludeRuleIsEverything = exclude.HasMatch("*");
            if (excludeRuleIsEverything)
            {
                // => no auto upload
                return false;
            }

            // common case
            // ONLY exclusion rules => email can be auto uploaded iff no recipient domain matches exclusion rules
            return !excludeRulesMatch;
        }

        private static IEnumerable<string> GetRecipientDomains(object itemObj, string overrideExchangeDomain)
        {
            var domainProcessor = new DomainAddressProcessor() { SubstituteExchangeAddresses = overrideExchangeDomain };
            foreach (var r in domainProcessor.GetRecipients(itemObj, true))
            {
                foreach (var address in domainProcessor.GetAddresses(r.Key))
                    if (!string.IsNullOrEmpty(address))
                    {
                        int atSignIndex = address.IndexOf('@');
                        yield return (0 <= atSignIndex && atSignIndex < address.Length - 1) ? address.Substring(atSignIndex + 1) : address;
                    }
            }
        }

        /// <summary>
        /// Decides whether the selected attachment, and with it the other attachments, must be
        /// uploaded. Returns true when an upload happened or an always-upload pattern matched.
        /// newFileSize is the size to test against the threshold; RemoveOnSuccess passes 0.
        /// </summary>
        public bool AutoUploadAttachmentOnExceedThreshold(ref IProgressWindow pw,
            IOutlookItemContainer pwContainer, object itemObj, ref Outlook.Attachment selectedAttachment, long newFileSize)
        {
            if ((!OutlookItemEvents.CanBeActivated))
            {
                return false;
            }
            // Everything below runs inside the instrumentation scope, which is disposed on every
            // return path.
            using (FormUtils.GetInstrumentation())
            {
                if (!AllowAutoUploadBasedOnRecipients(itemObj))
                {
                    return false;
                }
                // Non-mail items, such as meetings, are handled only when the AutoUploadOnMeetings
                // setting allows it.
                if (!(itemObj is Outlook._MailItem) && !CurrentSettings.AutoUploadOnMeetings)
                {
                    return false;
                }
                if (selectedAttachment != null)
                {
                    try
                    {
                        string pathName = selectedAttachment.PathName;
                        // Falls back to the display file name when Outlook gives no path, so the
                        // extension and pattern checks still have a name to test.
                        if (string.IsNullOrEmpty(pathName))
                        {
                            pathName = selectedAttachment.FileName;
                        }
                        if (!string.IsNullOrEmpty(pathName))
                        {
                            if (CurrentSettings.BlockedByExtension(pathName))
                            {
                                return false;
                            }

                            var regexes = MigrationUtils.Instance.SettingsProvider.CurrentSettings.AlwaysUploadAttachmentsRegexes;
                            if (regexes.Length > 0)
                            {
                                var fileName = Path.GetFileName(pathName);
                                var compiledRegexes = regexes.Select(
                                    (regexString) => OutlookProcessor.GetCompiledRegex(regexString));
                                // A match on the file name alone returns true at once, before the
                                // progress window, size checks or upload steps below run.
                                if (compiledRegexes.Any((regex) => regex.IsMatch(fileName)))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    catch (COMException)
                    {
                        // Reading the attachment's properties can throw from COM; that case is
                        // treated as "don't upload".
                        return false;
                    }
                }
                if ((pw == null) && (pwContainer != null))
                {
                    // Creates a progress window for the container when none was passed, so upload
                    // state can be stored on it.
                    pw = pwContainer.GetProgressWindow(ProgressWindowCreationMode.CreateIfNotPresent, AddIdMode.None);
                }

                bool doUploadSelectedAttachment = false;
                long auto = this.CurrentSettings.ResolveAutoUpload();
                if (auto <= newFileSize)
                {
                    doUploadSelectedAttachment = true;
                    Utils.TraceInformation(Utils.Format("The file is going to be uploaded. File size {0:#,##0}, auto threshold {1:#,##0}", newFileSize, auto));
                }
                else if ((pw != null) && (pw.UploadStateHandler != null) && (pw.UploadStateHandler.AutoUploadAllFiles == true))
                {
                    doUploadSelectedAttachment = true;
                    Utils.TraceInformation("All files are going to be uploaded for this message");
                }
                else
                {
                    // Not over the threshold yet: the remaining threshold drops by this file's
                    // size for the checks that follow. For example, a threshold of 10 MB and a 4
                    // MB file leave 6 MB.
                    auto -= newFileSize;
                }
                bool selectedAttachmentUploaded = false;
                if (!doUploadSelectedAttachment && (selectedAttachment != null))
                {
                    if ((pw == null) || (pw.UploadStateHandler.AutoUploadAllFiles == false))
                    {
                        // The predicate decides from the length SaveAndDelete reports whether this
                        // attachment goes. It compares against the reduced threshold captured in
                        // auto.
                        doUploadSelectedAttachment = mdl.Logic.SaveAndDelete(selectedAttachment, ref pw, pwContainer, fileLen =>
                        {
                            Utils.TraceInformation(Utils.Format(
                                "Attachment length is {0:#,##0}, auto upload threshold is {1:#,##0}", fileLen, auto));
                            return fileLen >= auto;
                        }, true);
                        if (doUploadSelectedAttachment)
                        {
                            selectedAttachmentUploaded = true;
                            try
                            {
                                // Removal from the item after a successful upload; a failure here
                                // is ignored so the upload still counts.
                                selectedAttachment.Delete();
                            }
                            catch (System.Exception)
                            {
                            }
                        }
                    }
                }

                bool result;
                if (doUploadSelectedAttachment)
                {
                    // Passing -1 for both sizes forces all remaining attachments to upload. The
                    // selected one is skipped if it was already uploaded.
                    UploadIfAttachmentSizeExceedsAuto(ref pw, pwContainer, itemObj, ref selectedAttachment, -1, -1, selectedAttachmentUploaded);
                    if (pw != null)
                    {
                        pw.UploadStateHandler.AutoUploadAllFiles = true;
                    }
                    result = true;
                }
                else
                {
                    // With no selected attachment the starting total is 1, so an item whose other
                    // attachments sum to auto - 1 still reaches the threshold.
                    long thisFileSize = (selectedAttachment == null) ? 1 : mdl.Logic.GetAttachmentSizeApi(selectedAttachment).GetValueOrDefault(0);
                    result = UploadIfAttachmentSizeExceedsAuto(ref pw, pwContainer, itemObj, ref selectedAttachment, thisFileSize, auto, false);
                }

                if (result)
                {
                    // After any upload the item is given an id, with AddIdMode.Always, so it can
                    // be linked to the uploaded files.
                    OutlookProcessingLogic.GetItemId(OutlookProcessingLogic.WrapItem(itemObj), AddIdMode.Always);
                }
                return result;
            }
        }

        /// <summary>
        /// Looks up or creates the item's progress window, then runs the threshold check with a
        /// file size of 0. It needs either a window or a container, and any exception is traced and
        /// turned into false.
        /// </summary>
        public bool RemoveOnSuccess(object itemObj, object attachment, IOutlookItemContainer pwContainer)
        {
            var pw = ((AddinModule)ADXAddinModule.CurrentInstance).GetProgressWindow(itemObj, AddIdMode.IfMissing);
            if (pw != null || pwContainer != null)
            {
                var a = (Outlook.Attachment)attachment;
                try
                {
                    return AutoUploadAttachmentOnExceedThreshold(ref pw, pwContainer, itemObj, ref a, 0);
                }
                catch (Exception ex)
                {
                    Trace.TraceError(ex.ToString());
                    return false;
                }
            }

            return false;
        }
    }
}
