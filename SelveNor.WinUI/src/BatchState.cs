/*
 * Lists the states a batch passes through; Uploaded is an alias for Ready.
 */
namespace SelveNor
{
    public enum BatchState
    {
        Unknown,
        Queued,
        InProgress,
        Ready,
        Sending,
        Sent,
        NotRequired,
        Error,
        Uploaded = Ready
    }
}
