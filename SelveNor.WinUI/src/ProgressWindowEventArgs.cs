/*
 * Carries either an existing progress window or a container that can create one, together with a
 * creation mode that starts as AllowFull and a Handled flag that handlers may set.
 * EnsureProgressWindow returns the supplied window if there is one. Otherwise it asks the
 * container, using the current mode, and it returns null when neither was given.
 */
using System;

namespace SelveNor
{
    public class ProgressWindowEventArgs : EventArgs
    {
        private readonly IProgressWindow _wnd;
        private readonly IHasProgressWindow _container;

        public ProgressWindowEventArgs(IProgressWindow window)
            : this(window, null)
        {
        }
        public bool Handled { get; set; }

        public ProgressWindowEventArgs(IProgressWindow window, IHasProgressWindow container)
        {
            _wnd = window;
            _container = container;
            ProgressWindowCreationMode = SelveNor.ProgressWindowCreationMode.AllowFull;
        }

        public IHasProgressWindow WindowContainer
        {
            get { return _container; }
        }

        public IProgressWindow ProgressWindow
        {
            get { return _wnd; }
        }

        public ProgressWindowCreationMode ProgressWindowCreationMode { get; set; }

        /// <summary>
        /// Set ProgressWindowCreationMode before calling, because the container call reads it only
        /// at this moment.
        /// </summary>
        public IProgressWindow EnsureProgressWindow()
        {
            if (ProgressWindow != null)
            {
                return ProgressWindow;
            }
            if (WindowContainer != null)
            {
                return WindowContainer.GetProgressWindow(ProgressWindowCreationMode);
            }
            return null;
        }
    }
}
