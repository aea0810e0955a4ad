using System;

namespace SelveNor.WinUI.Skins.Controls
{
    /// <summary>
    /// Steps of painting one list row that a custom draw handler can take over; one call may
    /// carry several.
    /// </summary>
    [Flags]
    public enum DrawPhase
    {
        None = 0x0,
        BeforeDrawBackground = 0x1,
        /// <summary>
        /// The row is selected, so the selection cue is drawn after the background.
        /// </summary>
        BeforeDrawFocus = 0x2
    }
}
