/*
 * Manages one wait window: Show opens it modeless and ShowDialog opens it modal, and either one
 * first centers it over the parent window and passes it the completion callback. SetCompleted must
 * come before Show or ShowDialog, because the callback is read only when the window is created.
 * Once the window exists, further Show calls do nothing and ShowDialog returns false.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace SelveNor
{
    internal sealed class WaitFormDialog : IWaitDialog, IDisposable
    {
        private frmWait form;
        private Func<bool> _completed;

        public void Show(IWin32Window parentWindow)
        {
            if (form == null)
            {
                CreateForm(parentWindow);

                form.Show(parentWindow);
            }
        }

        public void SetCompleted(Func<bool> completed)
        {
            _completed = completed;
        }

        private void CreateForm(IWin32Window parentWindow)
        {
            // create form
            form = new frmWait();

            // find the parent window handle
            IntPtr hWndParent = Environment.OSVersion.Platform != PlatformID.Win32NT ? IntPtr.Zero : (parentWindow == null) ? NativeMethods.GetForegroundWindow() : parentWindow.Handle;

            // set startup position
            form.StartPosition = FormStartPosition.CenterScreen;

            // A zero handle, which on non-NT platforms is always the case, keeps CenterScreen;
            // with no parentWindow, the foreground window is used instead.
            if (hWndParent != IntPtr.Zero)
            {
                // get parent window rect
                WINDOWPLACEMENT wpl = WINDOWPLACEMENT.Default;
                if (NativeMethods.GetWindowPlacement(hWndParent, ref wpl))
                {
                    // set child position == center of parent
                    int top = wpl.rcNormalPosition.Top + (wpl.rcNormalPosition.Height - form.Height)/2;
                    // For a parent at (100,50) sized 800x600 and a 300x100 form: left = 100 + 250
                    // = 350, top = 50 + 250 = 300.
                    int left = wpl.rcNormalPosition.Left + (wpl.rcNormalPosition.Width - form.Width)/2;

                    form.Location = new Point(left, top);
                }
            }

            form.InitCheck(_completed);
        }

        public bool ShowDialog(IWin32Window parentWindow)
        {
            if (form == null)
            {
                CreateForm(parentWindow);
                // Any result other than Cancel counts as success.
                return (form.ShowDialog(parentWindow) != DialogResult.Cancel);
            }
            return false;
        }

        public bool IsCanceled
        {
            get
            {
                // Before the window is created, this is false.
                return (form != null && form.DialogResult == DialogResult.Cancel);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // The field is never cleared, so after Dispose the window is not recreated.
            if (form != null && !form.IsDisposed)
            {
                form.Visible = false;
                form.NoCancel = false;
                form.Close();
            }
        }

        #endregion
    }
}
