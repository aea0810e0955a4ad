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
    }
}
