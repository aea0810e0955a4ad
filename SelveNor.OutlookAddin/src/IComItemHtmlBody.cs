namespace SelveNor
{
    /// <summary>
    /// An item that has an HTML body.
    /// </summary>
    public interface IComItemHtmlBody
    {
        bool IsInHtmlFormat { get; }
        string HTMLBody { get; set; }
        void ConvertToHtml();
    }
}
