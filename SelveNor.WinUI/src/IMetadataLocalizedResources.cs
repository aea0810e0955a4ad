/*
 * Supplies localized texts for a failed metadata clean and the fallback choice.
 */
namespace SelveNor
{
    public interface IMetadataLocalizedResources
    {
        string MetadataCleaningFailed { get; }

        string UseOriginalFileWithMetadata { get; }
    }
}
