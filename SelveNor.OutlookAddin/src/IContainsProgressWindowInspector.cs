namespace SelveNor
{
    /// <summary>
    /// A task-pane control that holds the progress panel, created on demand.
    /// </summary>
    public interface IContainsProgressWindowInspector
    {
        object GetInspector(bool forceCreate);
    }
}
