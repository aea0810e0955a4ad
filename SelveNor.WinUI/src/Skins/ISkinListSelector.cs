namespace SelveNor.WinUI.Skins
{
    /// <summary>
    /// A skinned single-choice list, such as a drop-down of texts.
    /// </summary>
    public interface ISkinListSelector : ISkinControl
    {
        /// <summary>
        /// Index of the chosen row, -1 when none is chosen.
        /// </summary>
        int SelectedIndex { get; set; }

        /// <summary>
        /// Replaces all rows; the choice is cleared.
        /// </summary>
        void SetItems(string[] items);
    }
}
