namespace SelveNor.WinUI.Skins
{
    /// <summary>
    /// One skinned control that can be shown, hidden, enabled and disabled.
    /// </summary>
    public interface ISkinControl
    {
        void SetVisible(bool visible);
        void SetEnabled(bool enabled);
    }
}
