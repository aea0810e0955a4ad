/*
 * Chooses whether attachment lengths are checked, and whether check errors fail.
 */
namespace SelveNor
{
    internal enum CheckAttachmentLengthPolicy
    {
        DoNotCheck,
        CheckAndIgnoreErrors,
        CheckAndFailOnError
    }
}
