using System;

namespace SelveNor
{
    /// <summary>
    /// A request asking one recipient to send files; the nullable options leave their choice to
    /// the server when null.
    /// </summary>
    public class FileRequestParameters
    {
        public string Recipient { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public bool SendEmail { get; set; }
        public DateTime? ExpiresAt { get; set; }
        public bool? BccMyself { get; set; }
        public bool? Multiuse { get; set; }
    }
}
