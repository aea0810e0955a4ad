using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SelveNor.ItemContainers;
using SelveNor.WinUI;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace SelveNor
{
    /// <summary>
    /// The add-in's work on Outlook items: late-bound access to items, their ids and bodies, and
    /// moving files and attachments into the secure upload.
    /// </summary>
    internal class OutlookProcessingLogic : IDisposable
    {
        /// <summary>
        /// OlBodyFormat.olFormatHTML.
        /// </summary>
        private const int OlFormatHtml = 2;

        /// <summary>
        /// OlObjectClass values: olAppointment, and olMeetingRequest through
        /// olMeetingResponseTentative.
        /// </summary>
        private const int OlAppointment = 26;
        private const int OlMeetingRequest = 53;
        private const int OlMeetingResponseTentative = 57;

        private const int DISP_E_UNKNOWNNAME = unchecked((int)0x80020006);

        private readonly AddinModule module;
        private readonly SmtpAddressProcessor addressProcessor = new SmtpAddressProcessor();

        public OutlookProcessingLogic(AddinModule module)
        {
            this.module = module;
        }

        internal AddinModule Module
        {
            get { return module; }
        }

        public SmtpAddressProcessor AddressProcessor
        {
            get { return addressProcessor; }
        }

        /// <summary>
        /// Set when the address processor warned the user that a recipient's address could not be
        /// found; the callers clear it before each recipient.
        /// </summary>
        public bool WarnedOnFailure
        {
            get { return addressProcessor.WarnedOnFailure; }
            set { addressProcessor.WarnedOnFailure = value; }
        }

        /// <summary>
        /// Outlook 2007 and later show the ribbon; older versions have command bars only.
        /// </summary>
        public bool IsRibbonInterface
        {
            get { return module.HostMajorVersion >= 12; }
        }

        /// <summary>
        /// A mail gets a wrapper with an HTML body; an appointment or a meeting item gets one
        /// without. Anything else, null included, gives null.
        /// </summary>
        public static IComItemWrapper WrapItem(object item)
        {
            if (item is Outlook._MailItem)
            {
                return new ComMailItemWrapper(item);
            }

            if (item == null)
            {
                return null;
            }

            int itemClass;
            try
            {
                itemClass = Convert.ToInt32(GetComProperty(item, "Class"), CultureInfo.InvariantCulture);
            }
            catch (COMException)
            {
                return null;
            }

            if (itemClass == OlAppointment)
            {
                return new ComItemWrapper(item, true);
            }

            if (itemClass >= OlMeetingRequest && itemClass <= OlMeetingResponseTentative)
            {
                return new ComItemWrapper(item, false);
            }

            return null;
        }

        /// <summary>
        /// Reads the id without adding one.
        /// </summary>
        public static ItemId GetItemId(object item)
        {
            return GetItemId(item, AddIdMode.NeverAdd);
        }

        /// <summary>
        /// The item's id: the add-in's id kept in its Mileage property, and its EntryID. Unless
        /// the mode is NeverAdd, an item without the add-in's id gets a new one; with
        /// AddIfOverridden an item that refuses the write keeps the id it has. The item may be
        /// given as its wrapper.
        /// </summary>
        public static ItemId GetItemId(object item, AddIdMode mode)
        {
            var wrapper = item as ComItemWrapper;
            if (wrapper != null)
            {
                item = wrapper.Item;
            }

            var mileage = GetComProperty(item, "Mileage") as string;
            if (string.IsNullOrEmpty(mileage) && mode != AddIdMode.NeverAdd)
            {
                var newMileage = Guid.NewGuid().ToString();
                try
                {
                    SetComProperty(item, "Mileage", newMileage);
                    mileage = newMileage;
                }
                catch (Exception ex) when (mode == AddIdMode.AddIfOverridden)
                {
                    Utils.Trace(ex);
                }
            }

            return new ItemId(mileage, GetComProperty(item, "EntryID") as string);
        }

        public static object GetComProperty(object target, string name, params object[] args)
        {
            return Invoke(target, name, BindingFlags.GetProperty, args);
        }

        public static void SetComProperty(object target, string name, object value)
        {
            Invoke(target, name, BindingFlags.SetProperty, new[] { value });
        }

        public static object InvokeComMethod(object target, string name, params object[] args)
        {
            return Invoke(target, name, BindingFlags.InvokeMethod, args);
        }

        /// <summary>
        /// Calls the member by name, through IDispatch on a COM object and through reflection on
        /// any other object. Errors come out as the member raised them; a member the object does
        /// not have is reported as COM does, with DISP_E_UNKNOWNNAME.
        /// </summary>
        private static object Invoke(object target, string name, BindingFlags flags, object[] args)
        {
            try
            {
                return target.GetType().InvokeMember(name, flags, null, target, args, CultureInfo.InvariantCulture);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
            catch (MissingMemberException ex)
            {
                throw new COMException(ex.Message, DISP_E_UNKNOWNNAME);
            }
        }

        /// <summary>
        /// Releases the object when it is a COM object; other objects need no release.
        /// </summary>
        internal static void ReleaseComObject(object o)
        {
            if (o != null && Marshal.IsComObject(o))
            {
                Marshal.ReleaseComObject(o);
            }
        }

        /// <summary>
        /// Saves the item, so it has an entry id and its window's content is stored.
        /// </summary>
        public static void EnsureItemSaved(object item)
        {
            InvokeComMethod(item, "Save");
        }

        /// <summary>
        /// The item of the reply being written in the explorer's reading pane, or null.
        /// </summary>
        public static object GetActiveInlineResponse(object explorer)
        {
            return GetComProperty(explorer, "ActiveInlineResponse");
        }

        /// <summary>
        /// Replaces the div whose id is the item's id (the placeholder for the links) by content.
        /// Null when the body has no such div.
        /// </summary>
        public static string ReplaceHtmlIdDivWithContent(string html, string content, ItemId id)
        {
            if (string.IsNullOrEmpty(html) || id.IsEmpty)
            {
                return null;
            }

            var placeholder = new Regex(
                @"<div\b[^>]*?\sid\s*=\s*([""']?)" + Regex.Escape(id.Key) + @"\1(?=[\s/>])[^>]*>.*?</div\s*>",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!placeholder.IsMatch(html))
            {
                return null;
            }

            return placeholder.Replace(html, m => content, 1);
        }

        /// <summary>
        /// Null when the body format cannot be read.
        /// </summary>
        public static bool? IsFormatHtml(object item)
        {
            try
            {
                return Convert.ToInt32(GetComProperty(item, "BodyFormat"), CultureInfo.InvariantCulture) == OlFormatHtml;
            }
            catch (COMException)
            {
                return null;
            }
        }

        public static Outlook.OlBodyFormat GetBodyFormat(IComItemWrapper item)
        {
            return (Outlook.OlBodyFormat)Convert.ToInt32(
                GetComProperty(((ComItemWrapper)item).Item, "BodyFormat"), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The attachment's Size as Outlook reports it, or null when it cannot be read.
        /// </summary>
        public static long? GetAttachmentSizeApiInner(Outlook.Attachment attachment)
        {
            try
            {
                return Convert.ToInt64(GetComProperty(attachment, "Size"), CultureInfo.InvariantCulture);
            }
            catch (COMException)
            {
                return null;
            }
        }

        /// <summary>
        /// Null on hosts before Outlook 2007, whose attachments have no Size.
        /// </summary>
        public long? GetAttachmentSizeApi(Outlook.Attachment attachment)
        {
            return module.HostMajorVersion >= 12 ? GetAttachmentSizeApiInner(attachment) : null;
        }

        /// <summary>
        /// Puts the files into the item: into the secure upload when the auto-upload rules say so
        /// (after the user's OK when requireUserPermission is set), otherwise as attachments when
        /// attachNotUploaded is set. False when the files were left for Outlook to attach.
        /// </summary>
        public bool ExecuteAttachFiles(string[] files, IOutlookItemContainer container, bool attachNotUploaded, bool requireUserPermission)
        {
            var item = container.CurrentItem;
            if (item == null)
            {
                return false;
            }

            var newFilesSize = files.Where(File.Exists).Sum(f => new FileInfo(f).Length);
            IProgressWindow pw = null;
            Outlook.Attachment noAttachment = null;
            if (new AutoAttachmentProcessor().AutoUploadAttachmentOnExceedThreshold(ref pw, container, item, ref noAttachment, newFilesSize)
                && pw != null
                && (!requireUserPermission || FormUtils.ShowOkCancel(FormUtils.WindowFromHandle(pw),
                        string.Format(CultureInfo.CurrentCulture, AddinResources.PleaseConfirm, ButtonCaptions.SecureAttachCaption))))
            {
                foreach (var file in files)
                {
                    pw.UploadStateHandler.AddFile(File.Exists(file) ? new FileInfo(file) : (FileSystemInfo)new DirectoryInfo(file), false);
                }

                return true;
            }

            if (!attachNotUploaded)
            {
                return false;
            }

            var attachments = (Outlook.Attachments)GetComProperty(item, "Attachments");
            try
            {
                foreach (var file in files)
                {
                    ReleaseComObject(attachments.Add(file));
                }
            }
            finally
            {
                ReleaseComObject(attachments);
            }

            return true;
        }

        /// <summary>
        /// Takes a paste of files into the window of context (the active window when null), as a
        /// drop of the same files. False leaves the paste to Outlook.
        /// </summary>
        public bool OnPaste(object context)
        {
            if (!OutlookItemEvents.CanBeActivated || !Clipboard.ContainsFileDropList())
            {
                return false;
            }

            var files = Clipboard.GetFileDropList().Cast<string>().ToArray();
            var window = context ?? module.OutlookApp.ActiveWindow();
            if (window == null)
            {
                return false;
            }

            try
            {
                if (window is Outlook._Inspector)
                {
                    using (var container = new OutlookItemContainerInspector(module, window, true))
                    {
                        return container.HasWindow && ExecuteAttachFiles(files, container, false, true);
                    }
                }

                using (var container = new OutlookItemContainerInlineResponse(module, window, true))
                {
                    return container.HasWindow && ExecuteAttachFiles(files, container, false, true);
                }
            }
            finally
            {
                if (context == null)
                {
                    ReleaseComObject(window);
                }
            }
        }

        /// <summary>
        /// Saves the attachment to a temp file of its own name and adds the file to the progress
        /// window's upload, creating the window through pwContainer when there is none; then
        /// deletes the attachment from the item, unless keepAttachment is set (the caller deletes
        /// it). False, with the attachment left in place, when acceptLength refuses the file's
        /// length or there is no progress window.
        /// </summary>
        public bool SaveAndDelete(Outlook.Attachment attachment, ref IProgressWindow pw, IOutlookItemContainer pwContainer, Func<long, bool> acceptLength, bool keepAttachment)
        {
            var path = MigrationUtils.Instance.TempFiles.CreateTempFilePath(Guid.NewGuid().ToString("N"), attachment.FileName);
            attachment.SaveAsFile(path);
            var file = new FileInfo(path);

            if (acceptLength != null && !acceptLength(file.Length))
            {
                file.Delete();
                return false;
            }

            if (pw == null && pwContainer != null)
            {
                pw = pwContainer.GetProgressWindow(ProgressWindowCreationMode.CreateIfNotPresent, AddIdMode.Add);
            }

            if (pw == null)
            {
                file.Delete();
                return false;
            }

            pw.UploadStateHandler.AddFileFromUniqueFolder(file);
            if (!keepAttachment)
            {
                attachment.Delete();
            }

            return true;
        }

        public void Dispose()
        {
            addressProcessor.ResetWarnings(null);
        }
    }
}
