using System.Windows.Forms;

namespace SelveNor
{
    /// <summary>
    /// The control of the add-in's task pane (ControlProgID "SelveNor.OutlookTaskPane"). It makes
    /// its progress panel only when one is asked for, so panes of items without uploads stay
    /// empty.
    /// </summary>
    public class OutlookTaskPane : UserControl, IContainsProgressWindowInspector
    {
        private ADXOlControl progressPanel;

        /// <summary>
        /// The pane instance this control is shown in; the progress panel gets it as its host.
        /// </summary>
        public IAdxControlHost AdxControlHost { get; set; }

        /// <summary>
        /// The progress panel (an ADXOlControl). With forceCreate a missing or disposed panel is
        /// replaced by a new one, which the add-in module initializes for the pane's inspector;
        /// otherwise it may be null or disposed.
        /// </summary>
        public object GetInspector(bool forceCreate)
        {
            if (forceCreate && (progressPanel == null || progressPanel.IsDisposed))
            {
                progressPanel = new ADXOlControl();
                progressPanel.Dock = DockStyle.Fill;
                progressPanel.ControlHost = AdxControlHost;
                Controls.Add(progressPanel);

                var module = AdxControlHost == null ? null : AdxControlHost.AddinModule as AddinModule;
                if (module != null)
                {
                    module.InitializeAdxControl(progressPanel);
                }
            }

            return progressPanel;
        }
    }
}
