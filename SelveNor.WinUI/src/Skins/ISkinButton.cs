namespace SelveNor.WinUI.Skins
{
    /// <summary>
    /// A skinned button or menu item; its Action is the click.
    /// </summary>
    public interface ISkinButton : ISkinControl, ISkinAction
    {
    }
}
