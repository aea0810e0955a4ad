using Outlook = Microsoft.Office.Interop.Outlook;

namespace SelveNor
{
    /// <summary>
    /// Late-bound access to an Outlook mail, meeting or appointment item.
    /// </summary>
    public interface IComItemWrapper
    {
        bool IsSent { get; }
        bool Available { get; }
        string Body { get; set; }
        string Subject { get; set; }
        Outlook.Attachments Attachments { get; }
        void SaveAs(string path, Outlook.OlSaveAsType type);
        void Save();
        void Send();
        void Release();

        /// <summary>
        /// The appointment of a meeting request, or null.
        /// </summary>
        IComItemWrapper GetAssociatedItem();
    }
}
