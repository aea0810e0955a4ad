/*
 * Runs an upload session: start it, cancel it, ask whether it is uploading, and fetch the
 * SessionInfo.
 */
using SelveNor.WCF;
using System.Runtime.InteropServices;

namespace SelveNor
{
    [ComVisibleAttribute(false)]
    public interface IUploaderSessionWorker
    {
        SessionInfo GetSessionInfo();
        void CancelUpload();
        bool StartUpload();
        bool IsUploading { get; }
    }
}
