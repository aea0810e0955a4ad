namespace SelveNor.WinUI.Skins
{
    /// <summary>
    /// A skinned progress bar.
    /// </summary>
    public interface ISkinProgress : ISkinControl
    {
        /// <summary>
        /// Shows value percent (0-100); a null text removes the text shown with the bar.
        /// </summary>
        void SetProgress(int value, string text);
    }
}
