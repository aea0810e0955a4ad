namespace SelveNor {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Messages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal Messages() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SelveNor.Messages", typeof(Messages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to SelveNor.
        /// </summary>
        public static string ApplicationName {
            get {
                return ResourceManager.GetString("ApplicationName");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The server response could not be read:\n{0}.
        /// </summary>
        public static string CannotParseXmlResponseNoReason {
            get {
                return ResourceManager.GetString("CannotParseXmlResponseNoReason");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The server response could not be read ({0}):\n{1}.
        /// </summary>
        public static string CannotParseXmlResponseWithReason {
            get {
                return ResourceManager.GetString("CannotParseXmlResponseWithReason");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please find the attached files..
        /// </summary>
        public static string DefaultMessageBody {
            get {
                return ResourceManager.GetString("DefaultMessageBody");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Files sent to you.
        /// </summary>
        public static string DefaultSubjectLine {
            get {
                return ResourceManager.GetString("DefaultSubjectLine");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} bytes.
        /// </summary>
        public static string FileSize_Bytes {
            get {
                return ResourceManager.GetString("FileSize_Bytes");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0:0X} KB.
        /// </summary>
        public static string FileSize_KB {
            get {
                return ResourceManager.GetString("FileSize_KB");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0:0X} MB.
        /// </summary>
        public static string FileSize_MB {
            get {
                return ResourceManager.GetString("FileSize_MB");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0}\n\nServer response:\n{1}.
        /// </summary>
        public static string FullDetailsMask {
            get {
                return ResourceManager.GetString("FullDetailsMask");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The server returned an invalid response: {0} {1}.
        /// </summary>
        public static string InvalidResponse {
            get {
                return ResourceManager.GetString("InvalidResponse");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} h {1} min.
        /// </summary>
        public static string TimeLeft_HoursMin {
            get {
                return ResourceManager.GetString("TimeLeft_HoursMin");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} min.
        /// </summary>
        public static string TimeLeft_Min {
            get {
                return ResourceManager.GetString("TimeLeft_Min");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0:0} sec.
        /// </summary>
        public static string TimeLeft_Sec {
            get {
                return ResourceManager.GetString("TimeLeft_Sec");
            }
        }
    

        /// <summary>
        ///   Looks up a localized string similar to The file is still uploading. Do you want to stop the upload and close?.
        /// </summary>
        public static string AbortUploadingFileQuestion {
            get {
                return ResourceManager.GetString("AbortUploadingFileQuestion");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The API is disabled on this server..
        /// </summary>
        public static string APIDisabled {
            get {
                return ResourceManager.GetString("APIDisabled");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Do you want to cancel the upload?.
        /// </summary>
        public static string CancelUpload {
            get {
                return ResourceManager.GetString("CancelUpload");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The file {0} cannot be opened..
        /// </summary>
        public static string CannotOpenTempFile {
            get {
                return ResourceManager.GetString("CannotOpenTempFile");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The link has not been copied to the clipboard. Do you want to close anyway?.
        /// </summary>
        public static string ClipboardNotSetWithLinkQuestion {
            get {
                return ResourceManager.GetString("ClipboardNotSetWithLinkQuestion");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Do you want to remove the {0} selected files?.
        /// </summary>
        public static string DeleteMultipleFiles {
            get {
                return ResourceManager.GetString("DeleteMultipleFiles");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Do you want to send it anyway?.
        /// </summary>
        public static string DoYouWantToSendAnyway {
            get {
                return ResourceManager.GetString("DoYouWantToSendAnyway");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Files with the extension {0} cannot be sent..
        /// </summary>
        public static string Error_BlockedByExtension {
            get {
                return ResourceManager.GetString("Error_BlockedByExtension");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Enter at least one e-mail address..
        /// </summary>
        public static string Error_EnterAtLeastOneEmailAddress {
            get {
                return ResourceManager.GetString("Error_EnterAtLeastOneEmailAddress");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Enter a value..
        /// </summary>
        public static string Error_EnterValue {
            get {
                return ResourceManager.GetString("Error_EnterValue");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The file {0} does not exist..
        /// </summary>
        public static string FileDoesNotExists {
            get {
                return ResourceManager.GetString("FileDoesNotExists");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Fill in this value..
        /// </summary>
        public static string FillInValue {
            get {
                return ResourceManager.GetString("FillInValue");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The server returned an error..
        /// </summary>
        public static string GenericHttpError {
            get {
                return ResourceManager.GetString("GenericHttpError");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Total: {0}.
        /// </summary>
        public static string LabelTotalFormat {
            get {
                return ResourceManager.GetString("LabelTotalFormat");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The link has been copied to the clipboard..
        /// </summary>
        public static string LinkCopiedToClipboard {
            get {
                return ResourceManager.GetString("LinkCopiedToClipboard");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Files larger than {0} MB cannot be sent: {1} has {2} MB..
        /// </summary>
        public static string MaximumFileSizeExceeded {
            get {
                return ResourceManager.GetString("MaximumFileSizeExceeded");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to (no attachments).
        /// </summary>
        public static string NO_ATTACHMENTS {
            get {
                return ResourceManager.GetString("NO_ATTACHMENTS");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The user name or password is not valid..
        /// </summary>
        public static string NotValidUsername {
            get {
                return ResourceManager.GetString("NotValidUsername");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Do you want to open the {0} selected files?.
        /// </summary>
        public static string OpenMultipleFiles {
            get {
                return ResourceManager.GetString("OpenMultipleFiles");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Files with the extension {0} cannot be sent. Blocked extensions: {1}.
        /// </summary>
        public static string ProhibitedExtensionWarning {
            get {
                return ResourceManager.GetString("ProhibitedExtensionWarning");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} is sent again from the server..
        /// </summary>
        public static string ResendingFile {
            get {
                return ResourceManager.GetString("ResendingFile");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Select files.
        /// </summary>
        public static string SELECT_FILE {
            get {
                return ResourceManager.GetString("SELECT_FILE");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The message has no subject. Do you want to send it anyway?.
        /// </summary>
        public static string SendEmailWithoutSubject {
            get {
                return ResourceManager.GetString("SendEmailWithoutSubject");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The server returned an error:.
        /// </summary>
        public static string SERVER_RETURNED_EXCEPTION {
            get {
                return ResourceManager.GetString("SERVER_RETURNED_EXCEPTION");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} is not a valid URL..
        /// </summary>
        public static string StringNotValidUrl {
            get {
                return ResourceManager.GetString("StringNotValidUrl");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The upload has already started..
        /// </summary>
        public static string UploadStarted {
            get {
                return ResourceManager.GetString("UploadStarted");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The operation was canceled by the user..
        /// </summary>
        public static string UserCanceled {
            get {
                return ResourceManager.GetString("UserCanceled");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Version {0}.
        /// </summary>
        public static string VersionNum {
            get {
                return ResourceManager.GetString("VersionNum");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Only the recipients.
        /// </summary>
        public static string _SelectSecure_Option1_SelectedOnly {
            get {
                return ResourceManager.GetString("_SelectSecure_Option1_SelectedOnly");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The recipients and users of this server.
        /// </summary>
        public static string _SelectSecure_Option2_SelectedAndLocal {
            get {
                return ResourceManager.GetString("_SelectSecure_Option2_SelectedAndLocal");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The recipients and users of their domain.
        /// </summary>
        public static string _SelectSecure_Option21_SelectedAndDomain {
            get {
                return ResourceManager.GetString("_SelectSecure_Option21_SelectedAndDomain");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Anyone signed in.
        /// </summary>
        public static string _SelectSecure_Option3_AnyAuthenticated {
            get {
                return ResourceManager.GetString("_SelectSecure_Option3_AnyAuthenticated");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Anyone with the link.
        /// </summary>
        public static string _SelectSecure_Option4_Anyone {
            get {
                return ResourceManager.GetString("_SelectSecure_Option4_Anyone");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Upload files of up to {0} MB securely and send links to them.
        /// </summary>
        public static string SecureAttachSize {
            get {
                return ResourceManager.GetString("SecureAttachSize");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to unlimited.
        /// </summary>
        public static string Unlimited {
            get {
                return ResourceManager.GetString("Unlimited");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The {BC:LabelNumberOfDownloadsShort} ({0}) is less than the number of recipients ({1}). Recipients may be unable to download the files. Press OK to send anyway, or {BC:Cancel} to change the {BC:LabelNumberOfDownloadsShort} or the {BC:LabelAccessRestriction} (for example to &quot;{_SelectSecure_Option4_Anyone}&quot;)..
        /// </summary>
        public static string NotEnoughDownloadsForRecipients {
            get {
                return ResourceManager.GetString("NotEnoughDownloadsForRecipients");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please enter at least one recipient in the To field..
        /// </summary>
        public static string NoRecipientsSpecified {
            get {
                return ResourceManager.GetString("NoRecipientsSpecified");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The upload was cancelled; the message was not sent..
        /// </summary>
        public static string SEND_MESSAGE_Canceled {
            get {
                return ResourceManager.GetString("SEND_MESSAGE_Canceled");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The links to the uploaded files could not be put into the message. Do you want to send it anyway?.
        /// </summary>
        public static string DoYouWantToContinueOnFailure {
            get {
                return ResourceManager.GetString("DoYouWantToContinueOnFailure");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A file request can be sent to one recipient only. Please enter a single recipient in the To field..
        /// </summary>
        public static string FileRequestNeedsSingleRecipient {
            get {
                return ResourceManager.GetString("FileRequestNeedsSingleRecipient");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The format {0} is not supported..
        /// </summary>
        public static string NotSupportedFormat {
            get {
                return ResourceManager.GetString("NotSupportedFormat");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to This is a private message. Please download the attached file to read it..
        /// </summary>
        public static string PleaseDownloadAndCheck {
            get {
                return ResourceManager.GetString("PleaseDownloadAndCheck");
            }
        }
    }
}
