namespace SelveNor.WinUI.Skins
{
    /// <summary>
    /// A window or panel whose controls are reached through skin interfaces, so logic does not
    /// depend on the control library that draws them.
    /// </summary>
    public interface ISkin
    {
        /// <summary>
        /// Applies the localized texts again, for example after the UI culture changed.
        /// </summary>
        void ReapplyUiResources();
    }
}
