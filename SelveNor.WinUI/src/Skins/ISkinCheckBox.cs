namespace SelveNor.WinUI.Skins
{
    /// <summary>
    /// A skinned check box; its Action is a change of Selected.
    /// </summary>
    public interface ISkinCheckBox : ISkinControl, ISkinAction
    {
        bool Selected { get; set; }
    }
}
