using System;

namespace SelveNor
{
    /// <summary>
    /// An upload error: its code and the message to show.
    /// </summary>
    [Serializable]
    public struct ErrorInfo
    {
        public UploadErrorCode ErrorCode { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// False for an empty error (no code and no message).
        /// </summary>
        public bool HasValue => ErrorCode != UploadErrorCode.None || !string.IsNullOrEmpty(ErrorMessage);
    }
}
