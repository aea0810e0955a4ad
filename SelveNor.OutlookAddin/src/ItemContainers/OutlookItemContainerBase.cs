using System.Runtime.InteropServices;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace SelveNor.ItemContainers
{
    /// <summary>
    /// An Outlook window and the item it shows, held for one operation. The item is read once,
    /// on first use. On Dispose the container releases the window if it looked the window up
    /// itself, and the item if it was made to.
    /// </summary>
    internal abstract class OutlookItemContainerBase : IOutlookItemContainer, IOutlookItemContext
    {
        protected readonly AddinModule Module;
        private readonly bool releaseCurrentItem;
        private object comWindow;
        private bool releaseComWindow;
        private object currentItem;
        private bool currentItemRead;

        protected OutlookItemContainerBase(AddinModule module, object comWindow, bool releaseComWindow, bool releaseCurrentItem)
        {
            Module = module;
            this.comWindow = comWindow;
            this.releaseComWindow = releaseComWindow;
            this.releaseCurrentItem = releaseCurrentItem;
        }

        /// <summary>
        /// The window, when it is an inspector; null otherwise.
        /// </summary>
        public Outlook._Inspector InspectorWindow
        {
            get { return comWindow as Outlook._Inspector; }
        }

        /// <summary>
        /// The inspector or explorer window; null when there was none.
        /// </summary>
        public object ComWindow
        {
            get { return comWindow; }
        }

        public virtual bool HasWindow
        {
            get { return comWindow != null; }
        }

        public object CurrentItem
        {
            get
            {
                if (currentItem == null && (!currentItemRead || ReadMissingItemAgain))
                {
                    currentItemRead = true;
                    currentItem = ReadCurrentItem();
                }

                return currentItem;
            }
        }

        /// <summary>
        /// Whether a current item that was missing is looked for again on the next use.
        /// </summary>
        protected virtual bool ReadMissingItemAgain
        {
            get { return false; }
        }

        /// <summary>
        /// Reads the window's current item; the caller owns the reference.
        /// </summary>
        protected abstract object ReadCurrentItem();

        /// <summary>
        /// Reads the Word document that edits the item's body; null when there is none.
        /// </summary>
        protected abstract object ReadWordEditor();

        /// <summary>
        /// The id of the current item. A null idMode adds an id to an item without one only when
        /// addExternal is set; an empty id when there is no item.
        /// </summary>
        public ItemId GetCurrentItemId(bool addExternal, AddIdMode? idMode)
        {
            var item = CurrentItem;
            if (item == null)
                return default(ItemId);

            return OutlookProcessingLogic.GetItemId(item, idMode ?? (addExternal ? AddIdMode.Add : AddIdMode.NeverAdd));
        }

        /// <summary>
        /// Looks the item's progress window up; with a creation mode other than None, one is made
        /// beside the window (task pane, else a window of its own) when none is registered.
        /// </summary>
        public virtual IProgressWindow GetProgressWindow(ProgressWindowCreationMode autoCreate, AddIdMode? createIdMode = null)
        {
            if (autoCreate == ProgressWindowCreationMode.None)
            {
                var item = CurrentItem;
                return item == null ? null : Module.GetProgressWindow(item, createIdMode ?? AddIdMode.NeverAdd);
            }

            return Module.ForceGetProgressWindowByItemId(GetCurrentItemId(true, createIdMode), this, GetProgressWindowMode.CreateAllowExternal);
        }

        public IWordEditor GetWordEditor()
        {
            return ComWordEditor.Create(this);
        }

        /// <summary>
        /// Someone else keeps the window now; Dispose leaves it alone.
        /// </summary>
        public void DoNotReleaseComWindow()
        {
            releaseComWindow = false;
        }

        /// <summary>
        /// Makes window, which this container looked up itself, its window; the one it held is
        /// released if it was the container's to release.
        /// </summary>
        protected void ReplaceComWindow(object window)
        {
            if (releaseComWindow)
                Release(comWindow);
            comWindow = window;
            releaseComWindow = true;
        }

        public void Dispose()
        {
            if (releaseCurrentItem)
            {
                Release(currentItem);
                currentItem = null;
            }

            if (releaseComWindow)
            {
                Release(comWindow);
                releaseComWindow = false;
            }
        }

        private static void Release(object comObject)
        {
            if (comObject != null && Marshal.IsComObject(comObject))
                Marshal.ReleaseComObject(comObject);
        }

        bool IOutlookItemContext.CanShowProgressPanel
        {
            get { return InspectorWindow != null; }
        }

        object IOutlookItemContext.GetCurrentItem()
        {
            return ReadCurrentItem();
        }

        object IOutlookItemContext.GetWordEditor()
        {
            return ReadWordEditor();
        }
    }
}
