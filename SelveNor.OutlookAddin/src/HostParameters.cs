namespace SelveNor
{
    /// <summary>
    /// What the add-in knows of the Office application that hosts it.
    /// </summary>
    public static class HostParameters
    {
        /// <summary>
        /// The host's major version, set once the add-in has started.
        /// </summary>
        public static MsOfficeVersion MsOfficeHostMajorVersion { get; set; }
    }
}
