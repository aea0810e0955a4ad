/*
 * Binds a progress window to a compose window, then waits on the upload for given recipients,
 * subject and HTML body, returning an UploadMode.
 */
using SelveNor.WCF;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SelveNor
{
    [ComVisibleAttribute(false)]
    public interface IProgressWindowAction
    {
        IProgressWindow Window { get; set; }
        IWin32Window ComposeWindow { get; set; }

        FootnoteInfo Footnote { get; }

        UploadMode WaitForUploadComplete(RecipientsInfo recipients, string subject, string htmlBody, UploadOptions presenter);
    }
}
