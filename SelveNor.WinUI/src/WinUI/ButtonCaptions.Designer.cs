namespace SelveNor.WinUI {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ButtonCaptions {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal ButtonCaptions() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SelveNor.WinUI.ButtonCaptions", typeof(ButtonCaptions).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Attach Folder.
        /// </summary>
        public static string AttachFolderCaption {
            get {
                return ResourceManager.GetString("AttachFolderCaption");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Abort.
        /// </summary>
        public static string ButtonAbortCaption {
            get {
                return ResourceManager.GetString("ButtonAbortCaption");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        public static string ButtonCancelCaption {
            get {
                return ResourceManager.GetString("ButtonCancelCaption");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        public static string ButtonOkCaption {
            get {
                return ResourceManager.GetString("ButtonOkCaption");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Send.
        /// </summary>
        public static string ButtonSendCaption {
            get {
                return ResourceManager.GetString("ButtonSendCaption");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to File Link.
        /// </summary>
        public static string FileLinkCaption {
            get {
                return ResourceManager.GetString("FileLinkCaption");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Access restriction:.
        /// </summary>
        public static string LabelAccessRestriction {
            get {
                return ResourceManager.GetString("LabelAccessRestriction");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Files expire:.
        /// </summary>
        public static string LabelFilesExpire {
            get {
                return ResourceManager.GetString("LabelFilesExpire");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Downloads:.
        /// </summary>
        public static string LabelNumberOfDownloadsShort {
            get {
                return ResourceManager.GetString("LabelNumberOfDownloadsShort");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Password:.
        /// </summary>
        public static string PasswordLabel {
            get {
                return ResourceManager.GetString("PasswordLabel");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Resend Files.
        /// </summary>
        public static string ResendFilesCaption {
            get {
                return ResourceManager.GetString("ResendFilesCaption");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Secure Attach.
        /// </summary>
        public static string SecureAttachCaption {
            get {
                return ResourceManager.GetString("SecureAttachCaption");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Secure Send.
        /// </summary>
        public static string SecureSendCaption {
            get {
                return ResourceManager.GetString("SecureSendCaption");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Send the message with its attachments through the secure file transfer..
        /// </summary>
        public static string SecureSendScreenTip {
            get {
                return ResourceManager.GetString("SecureSendScreenTip");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Attach File.
        /// </summary>
        public static string AttachFileCaption {
            get {
                return ResourceManager.GetString("AttachFileCaption");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Attach File.
        /// </summary>
        public static string AttachFileScreenTip {
            get {
                return ResourceManager.GetString("AttachFileScreenTip");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Attach files to this item..
        /// </summary>
        public static string AttachFileSuperTip {
            get {
                return ResourceManager.GetString("AttachFileSuperTip");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Include.
        /// </summary>
        public static string IncludeGroupCaption {
            get {
                return ResourceManager.GetString("IncludeGroupCaption");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Secure Attach.
        /// </summary>
        public static string SecureAttachScreenTip {
            get {
                return ResourceManager.GetString("SecureAttachScreenTip");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Upload files securely and put links to them into the message..
        /// </summary>
        public static string SecureAttachSuperTip {
            get {
                return ResourceManager.GetString("SecureAttachSuperTip");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Attach Folder.
        /// </summary>
        public static string AttachFolderScreenTip {
            get {
                return ResourceManager.GetString("AttachFolderScreenTip");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Upload the files of a folder securely and put links to them into the message..
        /// </summary>
        public static string AttachFolderSuperTip {
            get {
                return ResourceManager.GetString("AttachFolderSuperTip");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Upload All Attachments.
        /// </summary>
        public static string SecureAttachAllCaption {
            get {
                return ResourceManager.GetString("SecureAttachAllCaption");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Upload All Attachments.
        /// </summary>
        public static string SecureAttachAllScreenTip {
            get {
                return ResourceManager.GetString("SecureAttachAllScreenTip");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Upload the attachments of this message securely and replace them with links..
        /// </summary>
        public static string SecureAttachAllSuperTip {
            get {
                return ResourceManager.GetString("SecureAttachAllSuperTip");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Options.
        /// </summary>
        public static string OptionsLauncherCaption {
            get {
                return ResourceManager.GetString("OptionsLauncherCaption");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Options.
        /// </summary>
        public static string OptionsLauncherScreenTip {
            get {
                return ResourceManager.GetString("OptionsLauncherScreenTip");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Change the account and the upload settings..
        /// </summary>
        public static string OptionsLauncherSuperTip {
            get {
                return ResourceManager.GetString("OptionsLauncherSuperTip");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Resend Files.
        /// </summary>
        public static string ResendFilesScreenTip {
            get {
                return ResourceManager.GetString("ResendFilesScreenTip");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Send links to files uploaded earlier, without uploading them again..
        /// </summary>
        public static string ResendFilesSuperTip {
            get {
                return ResourceManager.GetString("ResendFilesSuperTip");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Send the message and its attachments as a private message through the server..
        /// </summary>
        public static string SecureSendSuperTip {
            get {
                return ResourceManager.GetString("SecureSendSuperTip");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Request Files.
        /// </summary>
        public static string FileRequestCaption {
            get {
                return ResourceManager.GetString("FileRequestCaption");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Request Files.
        /// </summary>
        public static string FileRequestScreenTip {
            get {
                return ResourceManager.GetString("FileRequestScreenTip");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Put a link into the message through which the recipient can upload files to you..
        /// </summary>
        public static string FileRequestSuperTip {
            get {
                return ResourceManager.GetString("FileRequestSuperTip");
            }
        }
    }
}
