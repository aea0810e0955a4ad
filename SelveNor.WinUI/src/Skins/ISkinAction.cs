using System;

namespace SelveNor.WinUI.Skins
{
    /// <summary>
    /// A skinned control that raises an action: a click for a button, a change of selection for
    /// a list.
    /// </summary>
    public interface ISkinAction
    {
        event EventHandler Action;

        /// <summary>
        /// Raises Action as if the user had done it, so listeners refresh from the current state.
        /// </summary>
        void FireAction();
    }
}
