/*
 * Callback contract through which per-file upload status changes arrive, one-way.
 */
using System.ServiceModel;

namespace SelveNor.WCF
{
    public interface IUploaderServiceCallback
    {
        [OperationContract(IsOneWay = true)]
        void NotifyStatusChanged(UploadStatusFile currentFile);
    }
}
