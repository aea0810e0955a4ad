namespace SelveNor.ItemContainers
{
    /// <summary>
    /// An inspector and the item it shows.
    /// </summary>
    internal class OutlookItemContainerInspector : OutlookItemContainerBase
    {
        /// <summary>
        /// A null inspector means Outlook's active inspector, which the container then releases
        /// on Dispose; a given one stays the caller's. With releaseCurrentItem the item is
        /// released on Dispose, otherwise whoever took CurrentItem owns it.
        /// </summary>
        public OutlookItemContainerInspector(AddinModule module, object inspector, bool releaseCurrentItem)
            : base(module, inspector ?? module.OutlookApp.ActiveInspector(), inspector == null, releaseCurrentItem)
        {
        }

        protected override object ReadCurrentItem()
        {
            var inspector = InspectorWindow;
            return inspector == null ? null : inspector.CurrentItem;
        }

        protected override object ReadWordEditor()
        {
            var inspector = InspectorWindow;
            return inspector == null ? null : inspector.WordEditor;
        }
    }
}
