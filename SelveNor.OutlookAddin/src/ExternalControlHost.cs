using System.Windows.Forms;
using AddinExpress.OL;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace SelveNor
{
    /// <summary>
    /// Hosts a progress panel in a window of its own beside the inspector
    /// (ExternalWindowProgressHost), when the inspector has no task pane for it.
    /// </summary>
    internal class ExternalControlHost : IAdxControlHost
    {
        public object AddinModule { get; set; }

        /// <summary>
        /// The window that holds the panel; showing and sizing the panel shows and sizes it.
        /// </summary>
        public Form Form { get; set; }

        /// <summary>
        /// The inspector the window stands beside; the window closes once it has no item.
        /// </summary>
        public Outlook._Inspector InspectorObj { get; set; }

        public void SetVisible(bool state)
        {
            Form.Visible = state;
        }

        public void SetHeight(int height)
        {
            Form.Height = height;
        }

        public void SetRegionState(ADXRegionState state)
        {
            SetVisible(state == ADXRegionState.Normal);
        }
    }
}
