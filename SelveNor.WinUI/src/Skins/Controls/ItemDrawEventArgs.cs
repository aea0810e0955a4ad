using System;
using System.Drawing;

namespace SelveNor.WinUI.Skins.Controls
{
    /// <summary>
    /// Raised before a list row is painted; a handler that paints the phases itself sets Handled,
    /// and the list then draws only the row's image and text over it.
    /// </summary>
    public class ItemDrawEventArgs : EventArgs
    {
        public ItemDrawEventArgs(object item, DrawPhase phases, Graphics graphics, Rectangle bounds)
        {
            Item = item;
            Phases = phases;
            Graphics = graphics;
            Bounds = bounds;
        }

        public object Item { get; private set; }
        public DrawPhase Phases { get; private set; }
        public Graphics Graphics { get; private set; }
        public Rectangle Bounds { get; private set; }
        public bool Handled { get; set; }
    }
}
