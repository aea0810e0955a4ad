/*
 * Upload outcomes, where Success, Ignore and Cancel alias Ready, UploadNotRequired and Canceled.
 */
namespace SelveNor
{
    public enum UploadMode
    {
        UploadNotRequired,
        Ready,
        Canceled,
        Success = Ready,
        Ignore = UploadNotRequired,
        Cancel = Canceled
    }
}
