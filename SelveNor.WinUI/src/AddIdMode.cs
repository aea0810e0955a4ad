/*
 * Defines three values, and every other name is an alias of one of them, so READ_ONLY equals
 * NeverAdd and Always equals Add.
 */
namespace SelveNor
{
    public enum AddIdMode
    {
        NeverAdd,
        AddIfOverridden,
        Add,
        /// <summary>
        /// Aliases share their number, so a value can print under either name.
        /// </summary>
        READ_ONLY = NeverAdd,
        None = NeverAdd,
        DoNotAdd = NeverAdd,
        Relaxed = AddIfOverridden,
        AddIfMissing = Add,
        IfMissing = Add,
        Always = Add
    }
}
