namespace SelveNor
{
    /// <summary>
    /// Where WindowsFormUtilities.AdjustPosition places a form against its owner window.
    /// </summary>
    public enum FormRelativePosition
    {
        /// <summary>
        /// Inside the owner's right edge, level with its top.
        /// </summary>
        RightEdge
    }
}
