/*
 * The stages of a metadata processor run, from NotStarted to Finished, Canceled or Error.
 */
namespace SelveNor
{
    public enum ProcessingState
    {
        NotStarted,
        InProgress,
        Finished,
        Canceled,
        Error
    }
}
