using Outlook = Microsoft.Office.Interop.Outlook;

namespace SelveNor.ItemContainers
{
    /// <summary>
    /// An explorer and the reply edited inline in its reading pane. The explorer cannot show the
    /// progress panel, so a progress window made for the reply opens the reply in its own
    /// inspector first, which then becomes this container's window.
    /// </summary>
    internal class OutlookItemContainerInlineResponse : OutlookItemContainerBase
    {
        /// <summary>
        /// A null explorer means Outlook's active explorer, which the container then releases on
        /// Dispose; a given one stays the caller's. With releaseCurrentItem the reply is released
        /// on Dispose, otherwise whoever took CurrentItem owns it.
        /// </summary>
        public OutlookItemContainerInlineResponse(AddinModule module, object explorer, bool releaseCurrentItem)
            : base(module, explorer ?? module.OutlookApp.ActiveExplorer(), explorer == null, releaseCurrentItem)
        {
        }

        /// <summary>
        /// When set, a reply that the explorer did not show yet is looked for again on each use
        /// of CurrentItem, instead of only once.
        /// </summary>
        public bool AutoCreateItem { get; set; }

        /// <summary>
        /// Whether the reply was opened in its own inspector, which closes it in the explorer.
        /// </summary>
        public bool NewWindowCreated { get; private set; }

        /// <summary>
        /// True while the explorer shows an inline reply (or the reply has its own window).
        /// </summary>
        public override bool HasWindow
        {
            get { return base.HasWindow && CurrentItem != null; }
        }

        protected override bool ReadMissingItemAgain
        {
            get { return AutoCreateItem; }
        }

        public override IProgressWindow GetProgressWindow(ProgressWindowCreationMode autoCreate, AddIdMode? createIdMode = null)
        {
            if (autoCreate != ProgressWindowCreationMode.None && InspectorWindow == null)
            {
                var item = CurrentItem;
                if (item != null)
                {
                    OutlookProcessingLogic.InvokeComMethod(item, "Display");
                    var inspector = OutlookProcessingLogic.GetComProperty(item, "GetInspector") as Outlook._Inspector;
                    if (inspector != null)
                    {
                        ReplaceComWindow(inspector);
                        NewWindowCreated = true;
                    }
                }

                // Without an inspector there is nothing to show a new panel beside: look up only.
                if (InspectorWindow == null)
                    autoCreate = ProgressWindowCreationMode.None;
            }

            return base.GetProgressWindow(autoCreate, createIdMode);
        }

        /// <summary>
        /// The explorer's active inline reply; null when it has none or cannot be reached.
        /// </summary>
        protected override object ReadCurrentItem()
        {
            var inspector = InspectorWindow;
            if (inspector != null)
                return inspector.CurrentItem;

            try
            {
                return ComWindow == null ? null : OutlookProcessingLogic.GetActiveInlineResponse(ComWindow);
            }
            catch
            {
                return null;
            }
        }

        protected override object ReadWordEditor()
        {
            var inspector = InspectorWindow;
            if (inspector != null)
                return inspector.WordEditor;

            return ComWindow == null ? null : OutlookProcessingLogic.GetComProperty(ComWindow, "ActiveInlineResponseWordEditor");
        }
    }
}
