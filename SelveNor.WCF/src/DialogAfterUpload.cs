/*
 * Three choices for what follows an upload, plus alias names that share those three values.
 */
namespace SelveNor.WCF
{
    public enum DialogAfterUpload
    {
        NoDialog,
        SendEmail,
        CreateFileLink,
        No = NoDialog,
        Yes = SendEmail,
        Skip = NoDialog,
        ShowCheckLinkDialog = SendEmail,
        ShowUploadComplete = CreateFileLink
    }
}
