namespace SelveNor
{
    /// <summary>
    /// The Outlook window (inspector or explorer with an inline response) a ribbon command was
    /// pressed in, with the item it shows.
    /// </summary>
    public interface IOutlookItemContext : IHasProgressWindow
    {
        object ComWindow { get; }
        bool CanShowProgressPanel { get; }
        object GetCurrentItem();
        object GetWordEditor();
    }
}
