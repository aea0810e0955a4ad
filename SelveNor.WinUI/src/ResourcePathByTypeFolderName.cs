namespace SelveNor
{
    /// <summary>
    /// Controls how resource folder for embedded resources is named.
    /// </summary>
    public enum ResourcePathByTypeFolderName
    {
        /// <summary>
        /// Use the type's FullName (including the namespace) with dots replaced by slashes (Default).
        /// </summary>
        FullName = 0x0,

        /// <summary>
        /// Use only the type's namespace with dots replaced by slashes.
        /// </summary>
        NamespaceOnly = 0x1
    }
}
