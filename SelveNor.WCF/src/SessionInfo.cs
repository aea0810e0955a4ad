/*
 * Carries upload options for one session as a serializable value type. Its factory methods set
 * dialog and auto-removal defaults depending on whether the process runs as an email client.
 */
namespace SelveNor.WCF
{
    using System;
    using System.Runtime.Serialization;
    using static SelveNor.Utils;

    [DataContract]
    [Serializable]
    public struct SessionInfo
    {
        private bool _blockShowSendDialog;
        private DialogAfterUpload? _dialogAfterUpload;

        [DataMember]
        public Guid SessionId { get; set; }

        /// <summary>
        /// A default-constructed struct has an empty SessionId, so HasValue separates a real
        /// session from an unset one.
        /// </summary>
        public bool HasValue => SessionId != Guid.Empty;

        [DataMember]
        public string SessionName { get; set; }

        [DataMember]
        public bool? ZipFiles { get; set; }

        [Obsolete("Use ShowUpload property")]
        public bool BlockShowSendDialog
        {
            get { return _blockShowSendDialog; }
            set { _blockShowSendDialog = value; }
        }

        [DataMember]
        public DialogAfterUpload ShowDialog
        {
            // An explicitly set value wins. Otherwise the obsolete flag decides: true gives No,
            // and the default false gives Yes.
            get { return _dialogAfterUpload ?? (_blockShowSendDialog ? DialogAfterUpload.No : DialogAfterUpload.Yes); }
            set { _dialogAfterUpload = value; }
        }

        [DataMember]
        public int? AutoRemoveInMs { get; set; }

        public static SessionInfo Create()
        {
            return Create(Guid.NewGuid());
        }

        public static SessionInfo Create(Guid id)
        {
            SessionInfo session = new SessionInfo
            {
                SessionId = id,
                ShowDialog = EnvironmentInfo.IsEmailClient ? DialogAfterUpload.No : DialogAfterUpload.Yes,
            };
            // AutoRemoveInMs is set, to 0, only in an email client; elsewhere it stays null.
            if (EnvironmentInfo.IsEmailClient)
                session.AutoRemoveInMs = 0;
            return session;
        }
    }
}
