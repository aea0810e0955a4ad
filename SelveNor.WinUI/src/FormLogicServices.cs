using System;
using System.Linq;
using System.Windows.Forms;

namespace SelveNor
{
    /// <summary>
    /// Asks the user, in the resolve errors dialog, how to go on after an upload failed.
    /// </summary>
    public class FormLogicServices : IFormLogicServices
    {
        /// <summary>
        /// Closing the dialog without OK aborts. Delete takes the failed files out of the upload
        /// and retries the rest; Resolve retries all; Ignore goes on without the failed files.
        /// </summary>
        public AbortRetryIgnore ResolveErrors(IProgressWindow window, Exception ex)
        {
            if (window == null)
                throw new ArgumentNullException("window");

            var handler = window.UploadStateHandler;

            using (var form = new frmResolveErrors())
            {
                IResolveErrorsSkin skin = form;
                skin.SetItems(handler.Files.ToArray());
                skin.SetLastError(ex);

                if (form.ShowDialog(FormUtils.WindowFromHandle(window)) != DialogResult.OK)
                    return AbortRetryIgnore.Abort;

                switch (skin.SelectedOption)
                {
                    case ResolveErrorOption.Delete:
                        foreach (var item in handler.Files.Where(frmResolveErrors.HasError).ToArray())
                            handler.CancelUpload(item.ElementId);
                        return AbortRetryIgnore.Retry;
                    case ResolveErrorOption.Ignore:
                        return AbortRetryIgnore.Ignore;
                    default:
                        return AbortRetryIgnore.Retry;
                }
            }
        }
    }
}
