namespace SelveNor
{
    /// <summary>
    /// Office versions by their major version number.
    /// </summary>
    public enum MsOfficeVersion
    {
        Office2003 = 11,
        Office2007 = 12,
        Office2010 = 14,
        Office2013 = 15,
        Office2016 = 16
    }
}
