using AddinExpress.OL;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace SelveNor
{
    /// <summary>
    /// Where a progress panel lives: a task-pane instance or an external window beside the
    /// inspector.
    /// </summary>
    public interface IAdxControlHost
    {
        object AddinModule { get; }
        Outlook._Inspector InspectorObj { get; }
        void SetVisible(bool state);
        void SetHeight(int height);
        void SetRegionState(ADXRegionState state);
    }
}
