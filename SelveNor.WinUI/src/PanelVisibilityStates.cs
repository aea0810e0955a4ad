/*
 * Bit flags for two panels: Visible is 0x3, with both bits set, and None means neither panel is
 * shown.
 */
using System;

namespace SelveNor
{
    [Flags]
    public enum PanelVisibilityStates
    {
        None = 0x0,
        ControlPanel = 0x1,
        UploadPanel = 0x2,
        Hidden = None,
        NotVisible = None,
        AutoLock = UploadPanel,
        Visible = ControlPanel | UploadPanel
    }
}
