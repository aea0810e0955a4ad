/*
 * Seven UI commands, and every later name is an alias, so SecureMessage and SendUnprotected both
 * equal SecureSend.
 */
namespace SelveNor
{
    public enum JaldeTroUiCommand
    {
        AttachFile,
        AttachFolder,
        AttachAll,
        SecureSend,
        Resend,
        FileRequest,
        Options,
        ShowOptions = Options,
        SecureMessage = SecureSend,
        SendUnprotected = SecureSend,
        InsertFileRequest = FileRequest,
        ResendFiles = Resend
    }
}
