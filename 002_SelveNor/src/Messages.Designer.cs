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
    }
}
