/*
 * A progress window contract. It exposes the native handle, the panels that are shown, and its
 * progress handler, upload state handler and session worker, and it can be centered relative to a
 * form.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SelveNor
{
    [ComVisibleAttribute(false)]
    public interface IProgressWindow
    {
        IntPtr WindowHandle { get; }
        PanelVisibilityStates PanelVisibility { get; set; }

        IProgressWindowHandler ProgressHandler { get; }

        IUploadStateHandler UploadStateHandler { get; }

        IUploaderSessionWorker SessionWorker { get; }

        void SetCenterManualPosition(Form processForm);
    }
}
