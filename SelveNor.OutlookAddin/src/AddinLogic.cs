using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace SelveNor
{
    /// <summary>
    /// Hooks the items of the inspectors Outlook opens: each new inspector's mail, meeting or
    /// appointment gets an OutlookItemEvents, which lives until the item closes. The
    /// inspectors' NewInspector event comes through a COM connection point, so only a COM
    /// Outlook is hooked.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class AddinLogic : AddinLogic.IInspectorsEvents, IDisposable
    {
        private readonly OutlookProcessingLogic logic;
        private object inspectors;
        private IConnectionPoint connectionPoint;
        private int cookie;

        internal AddinLogic(OutlookProcessingLogic logic)
        {
            this.logic = logic;
        }

        /// <summary>
        /// Connects to NewInspector once; later calls do nothing.
        /// </summary>
        public void Install()
        {
            var app = logic.Module.OutlookApp;
            if (connectionPoint != null || app == null || !Marshal.IsComObject(app))
            {
                return;
            }

            inspectors = OutlookProcessingLogic.GetComProperty(app, "Inspectors");
            var container = inspectors as IConnectionPointContainer;
            if (container != null)
            {
                var iid = typeof(IInspectorsEvents).GUID;
                container.FindConnectionPoint(ref iid, out connectionPoint);
                connectionPoint.Advise(this, out cookie);
            }
        }

        public void Dispose()
        {
            if (connectionPoint != null)
            {
                connectionPoint.Unadvise(cookie);
                OutlookProcessingLogic.ReleaseComObject(connectionPoint);
                connectionPoint = null;
            }

            OutlookProcessingLogic.ReleaseComObject(inspectors);
            inspectors = null;
        }

        void IInspectorsEvents.NewInspector(object inspector)
        {
            try
            {
                if (OutlookItemEvents.CanBeActivated)
                {
                    var item = OutlookProcessingLogic.GetComProperty(inspector, "CurrentItem");
                    if (OutlookProcessingLogic.WrapItem(item) != null)
                    {
                        // The connection holds the sink and the item; both go when the item closes.
                        new OutlookItemEvents(logic.Module).ConnectTo(item, true);
                    }
                    else
                    {
                        OutlookProcessingLogic.ReleaseComObject(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Trace(ex);
            }
            finally
            {
                OutlookProcessingLogic.ReleaseComObject(inspector);
            }
        }

        /// <summary>
        /// Outlook's InspectorsEvents event interface, by dispatch id, imported as in Outlook's
        /// interop assembly.
        /// </summary>
        [ComImport]
        [Guid("00063079-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
        public interface IInspectorsEvents
        {
            [DispId(0xF001)]
            void NewInspector(object inspector);
        }
    }
}
