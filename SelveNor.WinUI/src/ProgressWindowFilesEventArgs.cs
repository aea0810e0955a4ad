/*
 * Event data for progress-window actions that attach files to an Outlook item. It adds the active
 * item, the attach mode and the file list to the window and container held by the base class.
 * Every constructor chains into the five-argument one.
 */
using System;
using SelveNor.WinUI.Skins;
using Action=System.Action;

namespace SelveNor
{
    public class ProgressWindowFilesEventArgs : ProgressWindowEventArgs
    {
        private readonly IOutlookAttachmentsContainer _activeItem;
        private readonly AttachFilesMode _attachMode;
        private readonly string[] _files;

        /// <summary>
        /// Passes a null container, and the overload it chains to then sets
        /// AttachFilesMode.SpecifiedFilesOnly.
        /// </summary>
        public ProgressWindowFilesEventArgs(IOutlookAttachmentsContainer currentOutlookItem, IProgressWindow window, string[] files)
            : this(currentOutlookItem, window, null, files)
        {
        }

        /// <summary>
        /// Leaves Files null, so only the attach mode describes what to attach.
        /// </summary>
        public ProgressWindowFilesEventArgs(IOutlookAttachmentsContainer activeItem, IProgressWindow window, IHasProgressWindow container, AttachFilesMode attachMode)
            : this(activeItem, window, container, attachMode, null)
        {
        }

        /// <summary>
        /// Supplying an explicit file list always sets SpecifiedFilesOnly.
        /// </summary>
        public ProgressWindowFilesEventArgs(IOutlookAttachmentsContainer activeItem, IProgressWindow window, IHasProgressWindow container, string[] files)
            : this(activeItem, window, container, AttachFilesMode.SpecifiedFilesOnly, files)
        {
        }

        public ProgressWindowFilesEventArgs(IOutlookAttachmentsContainer activeItem, IProgressWindow window, IHasProgressWindow container, AttachFilesMode attachMode, string[] files)
            : base(window, container)
        {
            _files = files;
            _attachMode = attachMode;
            _activeItem = activeItem;
        }

        public IOutlookAttachmentsContainer ActiveItem
        {
            get { return _activeItem; }
        }

        public AttachFilesMode AttachMode
        {
            get { return _attachMode; }
        }

        /// <summary>
        /// Returns the array as it was passed in, which may be null.
        /// </summary>
        public string[] Files
        {
            get { return _files; }
        }
    }
}
