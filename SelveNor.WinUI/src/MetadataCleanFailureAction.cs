/*
 * Chooses what to do when metadata cleaning fails: cancel, use the uncleaned file, or ask.
 */
namespace SelveNor
{
    public enum MetadataCleanFailureAction
    {
        CancelUpload,
        UseUncleanedFile,
        AskUser
    }
}
