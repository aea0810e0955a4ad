// Stand-in for the host (Add-in Express): the custom task pane and its per-window instances, written
// from the add-in's calls (SelveNor.OutlookAddin's AddinModule). They hold what the add-in sets; the host here opens no
// panes in its windows, so a window has no pane instance.
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace AddinExpress.MSO
{
	public delegate void ADXTaskPaneBeforeCreate_EventHandler(object sender, ADXTaskPaneCreateEventArgs e);
	public delegate void ADXTaskPaneAfterCreate_EventHandler(object sender, ADXTaskPane.ADXCustomTaskPaneInstance instance, object control);
	public delegate void ADXTaskPaneBeforeShow_EventHandler(object sender, ADXTaskPaneShowEventArgs e);
	public delegate void ADXTaskPaneAfterShow_EventHandler(object sender, ADXTaskPane.ADXCustomTaskPaneInstance instance);
	public delegate void ADXTaskPaneBeforeDestroy_EventHandler(object sender, ADXTaskPane.ADXCustomTaskPaneInstance instance);

	/// <summary>
	/// The window edge a pane is docked to. The add-in spells the top edge both ways.
	/// </summary>
	public enum ADXCTPDockPosition
	{
		msoCTPDockPositionLeft,
		msoCTPDockPositionTop,
		msoCTPDockPositionRight,
		msoCTPDockPositionBottom,
		ADXCTPDockPositionTop = msoCTPDockPositionTop
	}

	public enum ADXCTPDockPositionRestrict
	{
		msoCTPDockPositionRestrictNone
	}

	/// <summary>
	/// The Outlook windows a pane is shown in.
	/// </summary>
	public enum ADXCTPOutlookWindow
	{
		ADXCTPOutlookWindow_MainWindow
	}

	public class ADXTaskPaneCreateEventArgs
	{
	}

	/// <summary>
	/// A pane instance about to be shown; Cancel keeps it hidden.
	/// </summary>
	public class ADXTaskPaneShowEventArgs : CancelEventArgs
	{
		public ADXTaskPaneShowEventArgs(ADXTaskPane.ADXCustomTaskPaneInstance instance)
		{
			Instance = instance;
		}

		public ADXTaskPane.ADXCustomTaskPaneInstance Instance { get; }
	}

	/// <summary>
	/// The module's task panes.
	/// </summary>
	public class ADXTaskPaneCollection : Collection<ADXTaskPane>
	{
	}

	/// <summary>
	/// The pane's parent custom task pane, whose updates can be locked while it is moved.
	/// </summary>
	public class ADXTaskPaneCTP
	{
		public bool LockUpdates { get; set; }
	}

	public class ADXTaskPaneParent
	{
		public ADXTaskPaneCTP AsCTP { get; } = new ADXTaskPaneCTP();
	}

	/// <summary>
	/// A custom task pane: the control (ControlProgID) Outlook shows docked in its windows.
	/// </summary>
	public class ADXTaskPane : Component
	{
		public ADXTaskPane(IContainer container)
		{
			container?.Add(this);
		}

		public string ControlProgID { get; set; }
		public string Title { get; set; }
		public bool Visible { get; set; }
		public ADXCTPDockPosition DockPosition { get; set; }
		public ADXCTPOutlookWindow OutlookWindows { get; set; }
		public ADXOfficeHostApp SupportedApps { get; set; }

		/// <summary>
		/// The pane's instance in an Outlook window: none here, as the host opens no panes.
		/// </summary>
		public ADXCustomTaskPaneInstance this[object window] => null;

		/// <summary>
		/// The pane in one window: its control, the window and where and how large it is docked.
		/// </summary>
		public class ADXCustomTaskPaneInstance
		{
			public object Control { get; set; }
			public object Window { get; set; }
			public bool Visible { get; set; }
			public int Height { get; set; }
			public int Width { get; set; }
			public ADXCTPDockPosition DockPosition { get; set; }
			public ADXCTPDockPositionRestrict DockPositionRestrict { get; set; }
			public ADXTaskPaneParent Parent { get; } = new ADXTaskPaneParent();
		}
	}
}
