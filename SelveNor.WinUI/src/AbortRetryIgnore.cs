/*
 * Enumerates the three answers to a failed operation: abort, retry or ignore;
 * IFormLogicServices.ResolveErrors returns one.
 */
namespace SelveNor
{
    /// <summary>
    /// Abort/retry/ignore
    /// </summary>
    public enum AbortRetryIgnore
    {
        Abort,
        Retry,
        Ignore
    }
}
