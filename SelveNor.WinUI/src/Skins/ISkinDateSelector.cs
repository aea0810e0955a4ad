using System;

namespace SelveNor.WinUI.Skins
{
    /// <summary>
    /// A skinned date picker limited to a range of dates.
    /// </summary>
    public interface ISkinDateSelector : ISkinControl
    {
        DateTime MinValue { get; set; }
        DateTime MaxValue { get; set; }
        DateTime SelectedDate { get; set; }
    }
}
