namespace SelveNor
{
    /// <summary>
    /// Controls the way the client login operation window handles the SelveNor Web login process.
    /// </summary>
    public enum WebLoginFlowVersion
    {
        /// <summary>
        /// The values are fixed, so stored settings keep their meaning if members are reordered.
        /// </summary>
        Saml=0,
        Session=1
    }

    /// <summary>
    /// Controls when the SelveNor web login is attempted.
    /// </summary>
    public enum WebLoginPreference
    {
        /// <summary>
        /// Never use Web Login.
        /// </summary>
        Disabled=0,
        /// <summary>
        /// Use Web Login only when an external login page is specified.
        /// </summary>
        External=1,
        /// <summary>
        /// Always use Web Login; use the default Web Login page if no external login page is specified. 
        /// </summary>
        Internal=2
    }
}
