// Stand-in for the host (Add-in Express): the component that passes on Outlook's application events,
// written from the add-in's calls (SelveNor.OutlookAddin's AddinModule). The host program raises the events; none is
// raised while Enabled is off.
using System;
using System.ComponentModel;

namespace AddinExpress.MSO
{
	public delegate void ADXOlItemSend_EventHandler(object sender, ADXOlItemSendEventArgs e);
	public delegate void ADXOlInspector_EventHandler(object sender, object inspector, string folderName);
	public delegate void ADXOlExplorer_EventHandler(object sender, object explorer);
	public delegate void ADXOlExplorerInlineResponse_EventHandler(object sender, object itemObject);
	public delegate void ADXOlSyncObjectEnd_EventHandler(object sender, object syncObject);

	/// <summary>
	/// An item about to be sent; Cancel keeps it from going out.
	/// </summary>
	public class ADXOlItemSendEventArgs : CancelEventArgs
	{
		public ADXOlItemSendEventArgs(object item)
		{
			Item = item;
		}

		public object Item { get; }
	}

	public class ADXOutlookAppEvents : Component
	{
		public ADXOutlookAppEvents(IContainer container)
		{
			container?.Add(this);
		}

		public event ADXOlItemSend_EventHandler ItemSend;
		public event EventHandler Quit;
		public event ADXOlInspector_EventHandler InspectorActivate;
		public event ADXOlInspector_EventHandler InspectorDeactivate;
		public event ADXOlInspector_EventHandler InspectorClose;
		public event ADXOlExplorer_EventHandler ExplorerActivate;
		public event ADXOlExplorer_EventHandler ExplorerSelectionChange;
		public event EventHandler AutoDiscoverComplete;
		public event ADXOlSyncObjectEnd_EventHandler SyncEnd;
		public event ADXOlExplorerInlineResponse_EventHandler ExplorerInlineResponse;
		public event EventHandler ExplorerInlineResponseClose;
		public bool Enabled { get; set; } = true;

		public void RaiseInspectorActivate(object inspector, string folderName)
		{
			if (Enabled)
				InspectorActivate?.Invoke(this, inspector, folderName);
		}

		public void RaiseItemSend(ADXOlItemSendEventArgs e)
		{
			if (Enabled)
				ItemSend?.Invoke(this, e);
		}

		public void RaiseInspectorClose(object inspector, string folderName)
		{
			if (Enabled)
				InspectorClose?.Invoke(this, inspector, folderName);
		}

		public void RaiseQuit()
		{
			if (Enabled)
				Quit?.Invoke(this, EventArgs.Empty);
		}
	}
}
