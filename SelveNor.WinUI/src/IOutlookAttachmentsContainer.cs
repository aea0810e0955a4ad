/*
 * Reports whether any attachments exist and enumerates the file attachments as
 * IOutlookAttachmentInfo.
 */
using System.Collections.Generic;

namespace SelveNor
{
    public interface IOutlookAttachmentsContainer
    {
        bool HasAttachments();

        IEnumerable<IOutlookAttachmentInfo> GetFileAttachments();
    }
}
