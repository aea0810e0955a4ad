using System;
using System.Drawing;
using SelveNor.WinUI.Skins.Controls;

namespace SelveNor.WinUI.Skins
{
    /// <summary>
    /// A skinned list of objects where several rows can be selected. Its adapters are also an
    /// ISkinAction, raised when the selection changes.
    /// </summary>
    public interface ISkinMultipleSelector : ISkinControl
    {
        /// <summary>
        /// The objects of all rows, in row order.
        /// </summary>
        object[] GetItems();
        object[] GetSelectedItems();

        /// <summary>
        /// Adds a row for item. The image factory may be null; it is called only when the list
        /// has no image for the row's text yet.
        /// </summary>
        void AddItem(string text, string toolTip, object item, Func<Image> imageFactory);
        void RemoveItem(object item);
        void SetSelected(object item, bool selected);

        /// <summary>
        /// When true, ItemCustomDraw is raised for each row before it is painted.
        /// </summary>
        bool EnableCustomDraw { set; }
        event EventHandler<ItemDrawEventArgs> ItemCustomDraw;
    }
}
