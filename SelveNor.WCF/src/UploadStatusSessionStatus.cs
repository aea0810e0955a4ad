/*
 * Session states: without send info, with send info, batch failed, batch sent.
 */
namespace SelveNor.WCF
{
    public enum UploadStatusSessionStatus
    {
        NoSendInfo,
        HasSendInfo,
        BatchError,
        BatchSent
    }
}
