/*
 * Serializable snapshot of a session: its session info, its resend entries and its source files.
 */
using System;

namespace SelveNor.WCF
{
    [Serializable]
    public struct UploadSessionInfo
    {
        public SessionInfo SessionInfo { get; set; }

        public ResendFileInfo[] ResendFiles { get; set; }

        public FileSourceInfo[] Files { get; set; }
    }
}
