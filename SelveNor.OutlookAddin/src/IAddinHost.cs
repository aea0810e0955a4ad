namespace SelveNor
{
    /// <summary>
    /// What the add-in module hands to the parts it creates.
    /// </summary>
    internal interface IAddinHost
    {
        OutlookProcessor Processor { get; }
    }
}
