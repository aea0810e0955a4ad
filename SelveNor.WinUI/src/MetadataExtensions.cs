using System;

namespace SelveNor
{
    /// <summary>
    /// Provide common extensions for metadata settings
    /// </summary>
    public static class MetadataExtensions
    {
        /// <summary>
        /// Check whether the a given <see cref="IFileItemMetadataProcessor"/> is finished or otherwise not running.
        /// </summary>
        /// <param name="processor">The item to check state against.</param>
        /// <returns>True if the given item has either errored, finished, or been cancelled; false otherwise.</returns>
        public static bool HasFinished(this IFileItemMetadataProcessor processor)
        {
            if (processor == null)
            {
                throw new ArgumentNullException(nameof(processor));
            }

            // NotStarted and InProgress are the only states counted as still running.
            return processor.State == ProcessingState.Error ||
                   processor.State == ProcessingState.Finished ||
                   processor.State == ProcessingState.Canceled;
        }
    }
}
