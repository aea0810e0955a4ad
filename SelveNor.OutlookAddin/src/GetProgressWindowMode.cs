namespace SelveNor
{
    /// <summary>
    /// How far a progress-window lookup may go when none is registered for the item.
    /// </summary>
    public enum GetProgressWindowMode
    {
        /// <summary>
        /// Look up only; no item id is added.
        /// </summary>
        NoCreate = 0,
        NoCreateNoExternalCanRegister,
        CreateRegisterOnly,
        CreateAllowExternal
    }
}
