using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SelveNor
{
    /// <summary>
    /// Receives the events of one Outlook item and hands each attachment added to it to the
    /// AutoAttachmentProcessor. The events come through the item's COM connection point; an item
    /// that has none (one that is not a COM object) raises no events here.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class OutlookItemEvents : OutlookItemEvents.IItemEvents, IDisposable
    {
        private object item;
        private bool releaseItem;
        private IConnectionPoint connectionPoint;
        private int cookie;

        /// <summary>
        /// The attachments go to the module's upload through AutoAttachmentProcessor, which finds
        /// the module itself.
        /// </summary>
        public OutlookItemEvents(AddinModule module)
        {
        }

        /// <summary>
        /// The item events act only where the automatic upload of attachments can work.
        /// </summary>
        public static bool CanBeActivated
        {
            get { return new AutoAttachmentProcessor().CanBeActivated; }
        }

        /// <summary>
        /// The window container of the item, through which a progress window is found or made for
        /// an attachment to upload; null leaves only the item's registered progress window.
        /// </summary>
        public IOutlookItemContainer BoundItemContainer { get; set; }

        /// <summary>
        /// Connects to the item's events, dropping any earlier connection. With releaseItem the
        /// item is released when the connection is removed.
        /// </summary>
        public void ConnectTo(object item, bool releaseItem)
        {
            RemoveConnection();
            this.item = item;
            this.releaseItem = releaseItem;

            var container = item as IConnectionPointContainer;
            if (container != null)
            {
                var iid = typeof(IItemEvents).GUID;
                container.FindConnectionPoint(ref iid, out connectionPoint);
                connectionPoint.Advise(this, out cookie);
            }
        }

        public void RemoveConnection()
        {
            if (connectionPoint != null)
            {
                connectionPoint.Unadvise(cookie);
                OutlookProcessingLogic.ReleaseComObject(connectionPoint);
                connectionPoint = null;
            }

            if (releaseItem)
            {
                OutlookProcessingLogic.ReleaseComObject(item);
            }

            item = null;
            releaseItem = false;
        }

        public void Dispose()
        {
            RemoveConnection();
        }

        void IItemEvents.AttachmentAdd(object attachment)
        {
            try
            {
                new AutoAttachmentProcessor().RemoveOnSuccess(item, attachment, BoundItemContainer);
            }
            catch (Exception ex)
            {
                Utils.Trace(ex);
            }
            finally
            {
                OutlookProcessingLogic.ReleaseComObject(attachment);
            }
        }

        /// <summary>
        /// With the policy RemoveAndCancel an attachment moved to the upload is not saved.
        /// </summary>
        void IItemEvents.BeforeAttachmentSave(object attachment, ref bool cancel)
        {
            try
            {
                var processor = new AutoAttachmentProcessor();
                if (processor.ProcessBeforeAttachmentSave == ProcessBeforeAttachmentSave.RemoveAndCancel
                    && processor.RemoveOnSuccess(item, attachment, BoundItemContainer))
                {
                    cancel = true;
                }
            }
            catch (Exception ex)
            {
                Utils.Trace(ex);
            }
            finally
            {
                OutlookProcessingLogic.ReleaseComObject(attachment);
            }
        }

        /// <summary>
        /// A closed item raises no more events, so the connection ends with it.
        /// </summary>
        void IItemEvents.Close(ref bool cancel)
        {
            RemoveConnection();
        }

        /// <summary>
        /// The part of Outlook's ItemEvents_10 event interface handled here, by dispatch id. It is
        /// imported, as in Outlook's interop assembly, so registering the add-in does not register
        /// it over Outlook's.
        /// </summary>
        [ComImport]
        [Guid("0006302B-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
        public interface IItemEvents
        {
            [DispId(0xF004)]
            void Close(ref bool cancel);

            [DispId(0xF00B)]
            void AttachmentAdd(object attachment);

            [DispId(0xF00D)]
            void BeforeAttachmentSave(object attachment, ref bool cancel);
        }
    }
}
