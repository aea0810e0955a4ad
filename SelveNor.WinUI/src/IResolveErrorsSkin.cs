/*
 * A skin for resolving file errors, with buttons to open or delete selected items, a selector over
 * FileItems, the last error shown and the chosen option.
 */
using SelveNor.WinUI.Skins;
using System;

namespace SelveNor
{
    public interface IResolveErrorsSkin : ISkin
    {
        ISkinButton OpenSelected { get; }
        ISkinButton DeleteSelected { get; }
        ISkinMultipleSelector ItemsSelector { get; }
        void SetItems(FileItem[] items);
        void SetLastError(Exception ex);
        ResolveErrorOption SelectedOption { get; }
    }
}
