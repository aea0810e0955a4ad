/*
 * Four modes for installing a UI context; Default is an alias for Legacy.
 */
namespace SelveNor
{
    internal enum InstallUiContextMode
    {
        Legacy,

        AlwaysOnInitialize,

        Always,

        Never,
        Default = Legacy
    }
}
