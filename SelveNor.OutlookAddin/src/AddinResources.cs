using SelveNor.WinUI.Localization;

namespace SelveNor {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc. Once Register has
    ///   run, the texts are read through the add-in's localization (the loaders registered with
    ///   the class factory first, then AddinResources.resx).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class AddinResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static ILocalization localization;
        
        internal AddinResources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SelveNor.AddinResources", typeof(AddinResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Reads the texts through the localization from now on, so the localization loaders of
        ///   the factory (registered by the WinUI services) override the embedded texts.
        /// </summary>
        public static void Register(IClassFactory factory) {
            if (factory == null)
                throw new global::System.ArgumentNullException("factory");

            localization = LocalizationFactory.Instance.GetLocalization(typeof(AddinResources));
        }

        /// <summary>
        ///   Before Register, and for a name the localization does not know, the embedded text.
        /// </summary>
        private static string GetString(string name) {
            var current = localization;
            return (current == null ? null : current.GetString(name)) ?? ResourceManager.GetString(name);
        }

        /// <summary>
        ///   Looks up a localized string similar to Sends files and attachments securely from Outlook through SelveNor..
        /// </summary>
        public static string AddinDescription {
            get {
                return GetString("AddinDescription");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to SelveNor for Outlook.
        /// </summary>
        public static string AddinName {
            get {
                return GetString("AddinName");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to These attachments cannot be kept in the private message and will be removed:{0}
        ///
        ///Do you want to continue?.
        /// </summary>
        public static string ConfirmAbandonAttachments {
            get {
                return GetString("ConfirmAbandonAttachments");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} could not start:
        ///
        ///{1}
        ///
        ///The log files are in {2}..
        /// </summary>
        public static string FailedToInitialize {
            get {
                return GetString("FailedToInitialize");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to SelveNor.
        /// </summary>
        public static string MenuBarName {
            get {
                return GetString("MenuBarName");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The text of this message was sent by email and is not stored on SelveNor..
        /// </summary>
        public static string MessageBodySuppressed {
            get {
                return GetString("MessageBodySuppressed");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to All Files (*.*)|*.*.
        /// </summary>
        public static string openFileDialogReplaceOpenFilter {
            get {
                return GetString("openFileDialogReplaceOpenFilter");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Insert File.
        /// </summary>
        public static string openFileDialogReplaceOpenTitle {
            get {
                return GetString("openFileDialogReplaceOpenTitle");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please confirm "{0}"..
        /// </summary>
        public static string PleaseConfirm {
            get {
                return GetString("PleaseConfirm");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please enter a value for "{0}".
        /// </summary>
        public static string PleaseEnter {
            get {
                return GetString("PleaseEnter");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to SelveNor.
        /// </summary>
        public static string RibbonGroupCaption {
            get {
                return GetString("RibbonGroupCaption");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to SelveNor.
        /// </summary>
        public static string RibbonGroupScreenTip {
            get {
                return GetString("RibbonGroupScreenTip");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Send files and attachments securely with SelveNor..
        /// </summary>
        public static string RibbonGroupSuperTip {
            get {
                return GetString("RibbonGroupSuperTip");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to SelveNor.
        /// </summary>
        public static string TaskPaneTitle {
            get {
                return GetString("TaskPaneTitle");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to These attachments could not be removed, so the message is not sent as a private message:{0}.
        /// </summary>
        public static string UnableToRemoveAttachments {
            get {
                return GetString("UnableToRemoveAttachments");
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A file request goes to the one recipient in the To field; the recipients in the Cc field do not get it.
        ///
        ///Do you want to continue?.
        /// </summary>
        public static string WarnSingleAddressFileRequest {
            get {
                return GetString("WarnSingleAddressFileRequest");
            }
        }
    }
}
