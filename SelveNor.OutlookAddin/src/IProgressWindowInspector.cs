namespace SelveNor
{
    /// <summary>
    /// The progress panel shown beside one Outlook item, in the task pane or an external window.
    /// </summary>
    public interface IProgressWindowInspector : IProgressWindow
    {
        bool IsDisposed { get; }

        /// <summary>
        /// Binds the panel to the item; false when it could not be bound.
        /// </summary>
        bool Connect(object item);

        /// <summary>
        /// Unbinds the panel from its item and host.
        /// </summary>
        void ReleaseControl();
    }
}
