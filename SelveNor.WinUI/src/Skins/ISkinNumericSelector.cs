namespace SelveNor.WinUI.Skins
{
    /// <summary>
    /// A skinned whole-number editor limited to a range; a null value leaves the box empty.
    /// </summary>
    public interface ISkinNumericSelector : ISkinControl
    {
        int MinValue { get; set; }
        int MaxValue { get; set; }
        int? Value { get; set; }
    }
}
