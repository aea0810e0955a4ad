/*
 * The options offered when resolving file errors: resolve, delete or ignore.
 */
namespace SelveNor
{
    public enum ResolveErrorOption
    {
        Resolve,
        Delete,
        Ignore
    }
}
